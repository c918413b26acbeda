/*
 * Backs an Android expandable list whose groups are units and whose children are patients, with a
 * "my beds" group pinned at index 0 holding the patients whose beds the user has assigned. Two
 * ordered maps hold the data: _unitToPatientsFull holds every unit plus the my-beds group, and
 * _unitToPatients is the filtered result of EventMessageHelper.FilterLocations that all list
 * positions index. Set replaces the data and rebuilds my beds from bed ids, SetSearchText
 * refilters, and row taps edit the my-beds list inside the full map and refilter. Row views are
 * recycled through GenericViewHolder tags, and every holder created is kept so Dispose can release
 * it.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Views;
using Android.Widget;
using CareEvent.EventCommunication.Model;
using Zentevik.CareTouch.Business;
using Zentevik.CareTouch.Business.Resources.Resx;
using Zentevik.CareTouch.InfoObjects;
using Zentevik.iX.MobilePhysioData;
using Zentevik.Platform;
using Zentevik.Platform.Android;
using AndroidX.Fragment.App;

namespace Zentevik.CareTouch.Android
{
    public class AllBedsExpandableListAdapter : BaseExpandableListAdapter
    {
        #region Constructors
        public AllBedsExpandableListAdapter(Context context)
        {
            _inflater = (LayoutInflater)context.GetSystemService(Context.LayoutInflaterService);
            _myBedsDefaultGroup = new MobileUnit
            {
                Id = Guid.NewGuid(),
                Name = AppResx.AllBedsScreenMyBeds
            };

            // Group 0 of the full map is my beds from construction on, because
            // GetCurrentAssignedBedIds and GetChildView read index 0 directly; the filtered map
            // stays empty, so GroupCount is 0 until Set or SetSearchText runs.
            _unitToPatientsFull.Insert(0, _myBedsDefaultGroup, new MobilePatientList());
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// The current search text
        /// </summary>
        public string SearchText
        {
            get { return _searchText; }
            set { _searchText = value; }
        }

        /// <summary>
        /// Get the patient for at the given indices
        /// </summary>
        public MobilePatient GetPatientAt(int groupPos, int childPos)
        {
            // Positions index the filtered map, so they match the rows the list is showing under
            // the current search, not the full data.
            return _unitToPatients[groupPos].Value[childPos];
        }

        /// <summary>
        /// Get the unit at given index
        /// </summary>
        public MobileUnit GetUnitAt(int groupPos)
        {
            return _unitToPatients[groupPos].Key;
        }

        /// <summary>
        /// Get the unit object corresponding to the patient
        /// </summary>
        private MobileUnit GetUnitForPatient(MobilePatient patient)
        {
            // Skip my beds group
            for (var i = 1; i < _unitToPatientsFull.Count; i++)
            {
                // The loop starts at 1 because a patient in my beds also sits in its real unit,
                // and only the real unit is wanted; the full map is searched so the lookup works
                // even when the unit is filtered out. It returns the first unit whose list
                // contains the patient, or null when none does.
                var kvp = _unitToPatientsFull[i];

                if(kvp.Value.Contains(patient))
                    return kvp.Key;
            }

            return null;
        }

        /// <summary>
        /// Set the unit patient mappings.
        /// </summary>
        public void Set(Dictionary<MobileUnit, MobilePatientList> unitsToPatients, List<string> assignedBeds)
        {
            // The result becomes the full map, and my beds is inserted into it rather than into
            // the caller's unitsToPatients.
            _unitToPatientsFull = EventMessageHelper.CreateMemberwiseCopy(unitsToPatients);

            // Set my beds to the ones that were previously assigned
            var myPatients = new MobilePatientList();
            // The caller's lists are scanned, and a patient is added once for each unit list it
            // appears in whose bed id is in assignedBeds; for example assignedBeds ["B1"] with bed
            // B1 in unit A gives my beds holding that one patient.
            foreach (var patientList in unitsToPatients.Values)
                foreach (var patient in patientList)
                {
                    if(assignedBeds.Contains(patient.Bed.Id))
                        myPatients.Add(patient);
                }

            // Sort my bed list
            myPatients.Sort((x, y) => StringHelper.AlphaNumericCompare(x.Bed.GetDisplayBedLabel(), y.Bed.GetDisplayBedLabel()));

            // The same _myBedsDefaultGroup instance is reused as the key on every Set, so group 0
            // keeps one identity and name across reloads.
            _unitToPatientsFull.Insert(0, _myBedsDefaultGroup, myPatients);

            // Rebuild the full unit to patient lists that will show upon successful search
            EventMessageHelper.FilterLocations(_unitToPatientsFull, _searchText, _searchText, ref _unitToPatients);
            // FilterLocations was given _searchText as both the new and the previous text, so the
            // existing search is applied again over the new data before the list is told to
            // redraw.
            NotifyDataSetChanged();
        }

        /// <summary>
        /// Get the current list of assigned beds.
        /// </summary>
        public StringList GetCurrentAssignedBedIds()
        {
            var bedList = new StringList();

            // Reads the full map, so beds hidden by the current search are still returned.
            foreach (var patient in _unitToPatientsFull[0].Value)
            {
                bedList.Add(patient.Bed.Id);
            }

            return bedList;
        }

        /// <summary>
        /// Filter the matching search results
        /// </summary>
        public void SetSearchText(string searchText)
        {
            // The old _searchText is passed as the previous text, which is why it is overwritten
            // only after the filter runs.
            EventMessageHelper.FilterLocations(_unitToPatientsFull, searchText, _searchText, ref _unitToPatients);
            _searchText = searchText;

            NotifyDataSetChanged();
        }
        #endregion

        #region GetChild
        public override Java.Lang.Object GetChild(int groupPosition, int childPosition)
        {
            // No Java object is exposed for a child; rows get their patient through GetPatientAt
            // in GetChildView.
            return null;
        }

        public override long GetChildId(int groupPosition, int childPosition)
        {
            // Child ids are positions, so an id names a slot in the filtered list, not a
            // particular patient.
            return childPosition;
        }

        public override int GetChildrenCount(int groupPosition)
        {
            return _unitToPatients[groupPosition].Value.Count;
        }
        #endregion GetChild

        #region GetGroup
        public override Java.Lang.Object GetGroup(int groupPosition)
        {
            return null;
        }

        public override long GetGroupId(int groupPosition)
        {
            return groupPosition;
        }

        public override int GroupCount
        {
            get { return _unitToPatients.Count; }
        }

        public override bool HasStableIds
        {
            get { return true; }
        }

        public override bool IsChildSelectable(int groupPosition, int childPosition)
        {
            // Both bounds are checked against the filtered map, the one the list is currently
            // showing.
            return (groupPosition < GroupCount) && (childPosition < GetChildrenCount(groupPosition));
        }

        public override long GetCombinedChildId(long groupId, long childId)
        {
            // Combined child id = groupId * 10000 + childId; group 2, child 5 gives 20005. Ids
            // stay distinct only while a group has fewer than 10000 children.
            return GetCombinedGroupId(groupId) + childId;
        }

        public override long GetCombinedGroupId(long groupId)
        {
            return groupId * 10000;
        }

        public override View GetGroupView(int groupPosition, bool isExpanded, View convertView, ViewGroup parent)
        {
            GenericViewHolder holder;
            var unit = GetUnitAt(groupPosition);

            if (convertView == null)
            {
                convertView = _inflater.Inflate(Resource.Layout.all_beds_expandable_list_header, null);
                holder = new GenericViewHolder();
                holder.AddView(convertView, Resource.Id.label);
                holder.AddView(convertView, Resource.Id.imageView);
                convertView.Tag = holder;

                // Holders are tracked so Dispose can release them; recycled views reuse the holder
                // stored in Tag.
                _groupViewHolders.Add(holder);
            }
            else
            {
                holder = (GenericViewHolder)convertView.Tag;
            }

            // The arrow shows the expanded state: up when open, down when closed.
            if (isExpanded)
            {
                holder.GetView<ImageView>(Resource.Id.imageView).SetImageResource(Resource.Drawable.up_arrow);
            }
            else
            {
                holder.GetView<ImageView>(Resource.Id.imageView).SetImageResource(Resource.Drawable.down_arrow);
            }

            holder.GetView<TextView>(Resource.Id.label).Text = unit.Name;

            return convertView;
        }

        public override View GetChildView(int groupPosition, int childPosition, bool isLastChild, View convertView, ViewGroup parent)
        {
            var patient = GetPatientAt(groupPosition, childPosition);
            GenericViewHolder viewHolder;

            if (convertView == null)
            {
                viewHolder = new GenericViewHolder();
                convertView = _inflater.Inflate(Resource.Layout.all_beds_child, null);

                viewHolder.AddView(convertView, Resource.Id.imageViewAlerts);
                viewHolder.AddView(convertView, Resource.Id.deviceStatusImageView);
                viewHolder.AddView(convertView, Resource.Id.patientIdentifierTextView);
                viewHolder.AddView(convertView, Resource.Id.patientNameTextView);
                viewHolder.AddView(convertView, Resource.Id.bedCheckbox);

                viewHolder.AddView(convertView, Resource.Id.videoImageView);

                // Margins are reset once when the row is created, not on every rebind.
                ViewHelper.SetMargins(viewHolder.GetView<View>(Resource.Id.deviceStatusImageView), 0, 0, 0, 0);

                convertView.Tag = viewHolder;

                _viewHolders.Add(viewHolder);
            }
            else
            {
                viewHolder = (GenericViewHolder)convertView.Tag;
            }

            var patientIdentifier = string.Empty;
            var patientName = string.Empty;

            MobilityServerMessageHelper.GetPatientInfoString(patient, out patientIdentifier, out patientName);
            if (!string.IsNullOrEmpty(patientName))
            {
                // The colon separates identifier and name, so "1234" followed by a name displays
                // as "1234:" and the name; without a name the identifier stays bare.
                patientIdentifier += ":";
            }

            viewHolder.GetView<TextView>(Resource.Id.patientIdentifierTextView).Text = patientIdentifier;
            viewHolder.GetView<TextView>(Resource.Id.patientNameTextView).Text = patientName;

            var checkBox = viewHolder.GetView<CheckBox>(Resource.Id.bedCheckbox);
            // This is the live my-beds list inside the full map, and the handlers below change it
            // in place.
            var assignedPatients = _unitToPatientsFull[0].Value;
            checkBox.Checked = assignedPatients.Contains(patient);

            // The local function captures this binding's patient and checkBox and is registered
            // through RotateEventHandler on the alerts image, not on the checkbox itself.
            void ClickCheckboxHandler(object sender, EventArgs args)
            {
                // Update the assigned bed list
                if (checkBox.Checked)
                {
                    // Checked still holds the value set at binding, so checked means already
                    // assigned and the patient is removed; the rebind after NotifyDataSetChanged
                    // sets the box again from the updated list.
                    assignedPatients.Remove(patient);
                }
                else
                {
                    // After adding, the list is sorted the same way Set sorts it, so bed order
                    // stays by display label.
                    assignedPatients.Add(patient);
                    // Sort my bed list
                    assignedPatients.Sort((x, y) => StringHelper.AlphaNumericCompare(x.Bed.GetDisplayBedLabel(), y.Bed.GetDisplayBedLabel()));
                }

                // Refresh the bed filter (filter does a bunch of expensive dictionary copies so not calling it repeatedly)
                EventMessageHelper.FilterLocations(_unitToPatientsFull, _searchText, _searchText, ref _unitToPatients);
                // The filter is rerun with unchanged text so the filtered my-beds group reflects
                // the change before the redraw.
                NotifyDataSetChanged();
            }

            void OpenLiveView(object sender, EventArgs args)
            {
                // The unit comes from the full map, because group 0 (my beds) is no real unit and
                // carries no institution.
                var unit = GetUnitForPatient(patient);
                var bedInfo = new BedSubscriptionInfo
                {
                    BedLabel = patient.Bed.Label,
                    MobileBedLabel = patient.Bed.MobileBedLabel,
                    UnitLabel = unit.Name,
                    InstitutionName = unit.InstitutionName
                };

                LiveViewLocationClicked.Fire(this, new GenericEventArgs<BedSubscriptionInfo>(bedInfo));
            }

            viewHolder.RotateEventHandler(Resource.Id.imageViewAlerts, ClickCheckboxHandler);
            viewHolder.RotateEventHandler(Resource.Id.videoImageView, OpenLiveView);

            return convertView;
        }

        /// <summary>
        /// Event handler used to propogate the individual patient clicked on the full map.
        /// </summary>
        public event EventHandler<GenericEventArgs<BedSubscriptionInfo>> LiveViewLocationClicked;
        #endregion GetGroup

        private LayoutInflater _inflater;

        /// <summary>
        /// All units and patients, with my beds at index 0; the filtered map is always rebuilt from
        /// it.
        /// </summary>
        private OrderedDictionary<MobileUnit, MobilePatientList> _unitToPatientsFull = new OrderedDictionary<MobileUnit, MobilePatientList>();
        /// <summary>
        /// The filtered copy that every group and child position refers to.
        /// </summary>
        private OrderedDictionary<MobileUnit, MobilePatientList> _unitToPatients = new OrderedDictionary<MobileUnit, MobilePatientList>();
        private readonly MobileUnit _myBedsDefaultGroup;

        /// <summary>
        /// The last applied search text, passed as the previous text on the next filter.
        /// </summary>
        private string _searchText = string.Empty;

        private readonly List<GenericViewHolder> _groupViewHolders = new List<GenericViewHolder>();
        private readonly List<GenericViewHolder> _viewHolders = new List<GenericViewHolder>();
        private bool _isDisposed;

        /// <summary>
        /// The _isDisposed flag makes the holders and inflater get released only once, even when
        /// Dispose is called again.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!_isDisposed)
            {
                foreach (var holder in _groupViewHolders)
                    holder.Dispose();
                foreach (var holder in _viewHolders)
                    holder.Dispose();
                _inflater = null;
                _isDisposed = true;
            }
            base.Dispose(disposing);
        }
    }
}
