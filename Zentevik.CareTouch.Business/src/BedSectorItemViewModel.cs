/*
 * Holds one bed entry in the my-assignments list: its event location and its bed subscription
 * info. Both properties start as new empty instances, so they are not null unless replaced.
 * CompareTo sorts beds among beds and unit rows using the subscription labels.
 */
using System;
using CareEvent.EventCommunication.Model;
using Zentevik.Platform;
using Zentevik.CareTouch.InfoObjects;

namespace Zentevik.CareTouch.Business
{
	public class BedSectorItemViewModel : IMyAssignmentsItemViewModel
	{
        public MyAssignmentListItemType ItemType
        {
            get { return MyAssignmentListItemType.BedSector; }
        }

        // Implement IComparable to enable sorting
        public int CompareTo(object obj)
        {
            // Among beds, the order is institution name, then unit label, then bed label, each
            // compared alphanumerically.
            if (obj is BedSectorItemViewModel bedElement)
            {
                var instNameCmpResult = StringHelper.AlphaNumericCompare(SubscriptionInfo.InstitutionName, bedElement.SubscriptionInfo.InstitutionName);
                if (instNameCmpResult == 0)
                {
                    var unitNameCmpResult = StringHelper.AlphaNumericCompare(SubscriptionInfo.UnitLabel, bedElement.SubscriptionInfo.UnitLabel);
                    return unitNameCmpResult == 0 ? StringHelper.AlphaNumericCompare(SubscriptionInfo.BedLabel, bedElement.SubscriptionInfo.BedLabel) : unitNameCmpResult;
                }
                else
                {
                    return instNameCmpResult;
                }
            }
            else if (obj is AssignedUnitItemViewModel unitViewModel)
            {
                var instNameCmpResult = StringHelper.AlphaNumericCompare(SubscriptionInfo.InstitutionName, unitViewModel.Institution);
                if (instNameCmpResult == 0)
                {
                    var unitNameCmpResult = StringHelper.AlphaNumericCompare(SubscriptionInfo.UnitLabel, unitViewModel.UnitName);
                    // Example: a bed whose institution and unit match a unit row returns 1, so it
                    // sorts below that unit.
                    return unitNameCmpResult == 0 ? 1 : unitNameCmpResult;
                }
                else
                {
                    return instNameCmpResult;
                }
            }
            else
            {
                // Any other type, including null, compares as greater.
                return 1;
            }
        }

        public EventLocation Location { get; set; } = new EventLocation();

        public BedSubscriptionInfo SubscriptionInfo { get; set; } = new BedSubscriptionInfo();
    }
}
