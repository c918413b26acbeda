/*
 * Represents a unit assignment row in an assignment list. Rows are ordered alphanumerically by
 * institution, then by unit name. They can be compared with other unit rows and with bed sector
 * rows, which use their subscription's institution and unit label.
 */
using System;
using System.Collections.Generic;
using Zentevik.Platform;

namespace Zentevik.CareTouch.Business {

    public class AssignedUnitItemViewModel : IMyAssignmentsItemViewModel, IComparable {

        public MyAssignmentListItemType ItemType => MyAssignmentListItemType.UnitAssignment;

        public bool IsInstitutionNameVisible { get; set; }

        public string UnitName { get; set; } = string.Empty;

        public string Institution { get; set; } = string.Empty;

        public List<string> AssignedRoles { get; set; } = new List<string>();

        public int CompareTo( object obj ) {
            var model = obj as AssignedUnitItemViewModel;
            if (model != null) {
                var instCompare = StringHelper.AlphaNumericCompare(Institution, model.Institution);
                if (instCompare != 0) { return instCompare; }

                var nameCompare = StringHelper.AlphaNumericCompare(UnitName, model.UnitName);
                // A name tie returns 1, never 0, so two units with equal institution and name
                // never compare as equal.
                if (nameCompare == 0)
                    return 1;
                return nameCompare;
            }

            var bedSectorModel = obj as BedSectorItemViewModel;
            if (bedSectorModel != null) {
                var instCompare = StringHelper.AlphaNumericCompare(Institution, bedSectorModel.SubscriptionInfo.InstitutionName);
                if (instCompare != 0) { return instCompare; }

                var nameCompare = StringHelper.AlphaNumericCompare(UnitName, bedSectorModel.SubscriptionInfo.UnitLabel);
                // With the same institution and unit, this unit row sorts before the bed sector
                // row.
                if (nameCompare == 0)
                    return -1;
                return nameCompare;
            }
            // Null or any other type makes this row sort after it.
            return 1;
        }
    }
}
