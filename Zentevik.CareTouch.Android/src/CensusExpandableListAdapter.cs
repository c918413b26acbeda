/*
 * Expandable list adapter whose groups are units and whose children are each unit's patients. It
 * keeps two ordered maps: the full data set and the filtered copy actually shown. Set replaces the
 * full map and SetSearchText changes the filter; both rebuild the displayed map through
 * EventMessageHelper.FilterLocations and then notify the list. Every position indexes the
 * displayed map. Each view holder created is kept so Dispose can release them once.
 */
using System.Collections.Generic;
using Android.Views;
using Android.Widget;
using Zentevik.CareTouch.Business;
using Zentevik.iX.MobilePhysioData;
using Zentevik.Platform;
using Zentevik.Platform.Android;

namespace Zentevik.CareTouch.Android
{
    public class CensusExpandableListAdapter : BaseExpandableListAdapter
    {
        private CareTouchFragment _context;
        /// <summary>
        /// Unfiltered source from the last Set call. It is only read as input to FilterLocations.
        /// </summary>
        private OrderedDictionary<MobileUnit, MobilePatientList> _unitToPatientsFull = new OrderedDictionary<MobileUnit, MobilePatientList>();
        /// <summary>
        /// Filtered result written by FilterLocations through ref. Group and child positions refer
        /// to this map.
        /// </summary>
        private OrderedDictionary<MobileUnit, MobilePatientList> _unitToPatientsDisplayed = new OrderedDictionary<MobileUnit, MobilePatientList>();
        private string _searchText = string.Empty;
        private bool _isInstitutionNameVisible;
        /// <summary>
        /// Every holder created in GetGroupView or GetChildView is kept here so Dispose can release
        /// it.
        /// </summary>
        private readonly List<GenericViewHolder> _viewHolders = new List<GenericViewHolder>();
        private bool _isDisposed;

        // Meant to be called only by the UI thread
        protected override void Dispose(bool disposing)
        {
            // The flag makes repeated Dispose calls release holders only once. Clearing _context
            // drops the reference to the fragment.
            if (!_isDisposed)
            {
                foreach (GenericViewHolder h in _viewHolders)
                {
                    h.Dispose();
                }
                _context = null;
                _isDisposed = true;
            }
            base.Dispose(disposing);
        }

        public string SearchText
        {
            get { return _searchText; }
            // Assigning here only stores the text. Unlike SetSearchText, it neither refilters nor
            // refreshes the list.
            set { _searchText = value; }
        }
        public bool IsInstitutionNameVisible
        {
            get { return _isInstitutionNameVisible; }
            set { _isInstitutionNameVisible = value; }
        }

        public CensusExpandableListAdapter(CareTouchFragment context)
        {
            _context = context;
        }

        public MobilePatient GetPatientAt(int groupPos, int childPos)
        {
            return _unitToPatientsDisplayed[groupPos].Value[childPos];
        }
        public MobileUnit GetUnitAt(int groupPos)
        {
            return _unitToPatientsDisplayed[groupPos].Key;
        }

        public void SetSearchText(string searchText)
        {
            // Passes both the new and the previous text before storing the new one, so
            // FilterLocations can see the change.
            EventMessageHelper.FilterLocations(_unitToPatientsFull, searchText, _searchText, ref _unitToPatientsDisplayed);
            _searchText = searchText;
            NotifyDataSetChanged();
        }

        public void Set(OrderedDictionary<MobileUnit, MobilePatientList> unitsToPatients)
        {
            _unitToPatientsFull = unitsToPatients;
            // The current text is passed as both new and old, which reapplies the existing filter
            // to the new data.
            EventMessageHelper.FilterLocations(_unitToPatientsFull, _searchText, _searchText, ref _unitToPatientsDisplayed);
            this.NotifyDataSetChanged();
        }

        public override Java.Lang.Object GetChild(int groupPosition, int childPosition)
        {
            // Returns null; item data is reached through GetPatientAt and GetUnitAt instead.
            return null;
        }

        public override long GetChildId(int groupPosition, int childPosition)
        {
            return childPosition;
        }

        public override int GetChildrenCount(int groupPosition)
        {
            return _unitToPatientsDisplayed[groupPosition].Value.Count;
        }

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
            get { return _unitToPatientsDisplayed.Count; }
        }

        public override bool HasStableIds
        {
            get { return true; }
        }

        public override bool IsChildSelectable(int groupPosition, int childPosition)
        {
            return true;
        }

        public override long GetCombinedChildId(long groupId, long childId)
        {
            return GetCombinedGroupId(groupId) + childId;
        }

        public override long GetCombinedGroupId(long groupId)
        {
            // Spaces groups 10000 apart so a child id can be added to them. Group 3 gives 30000,
            // and child 7 in it gives 30007.
            return groupId * 10000;
        }

        public override View GetGroupView(int groupPosition, bool isExpanded, View convertView, ViewGroup parent)
        {
            MobileUnit unit = GetUnitAt(groupPosition);
            GenericViewHolder h;

            // A recycled view already carries its holder in Tag. Only new views are inflated and
            // have their subviews looked up.
            if (convertView == null)
            {
                convertView = _context.InflateWithLightTheme(Resource.Layout.CensusGroupLayout, parent);
                h = new GenericViewHolder();
                h.AddView(convertView, Resource.Id.group_InstitutionName);
                h.AddView(convertView, Resource.Id.group_unitName);
                h.AddView(convertView, Resource.Id.group_dropDown);
                h.AddView(convertView, Resource.Id.infoPlusBtnGroup);
                h.GetView<View>(Resource.Id.infoPlusBtnGroup).Visibility = ViewStates.Visible;

                convertView.Tag = h;
                _viewHolders.Add(h);
            }
            else
            {
                h = (GenericViewHolder)convertView.Tag;
            }

            // The arrow image follows expansion state: down when expanded, right when collapsed.
            if (isExpanded)
            {
                h.GetView<ImageView>(Resource.Id.group_dropDown).SetImageResource(Resource.Drawable.down);
            }
            else
            {
                h.GetView<ImageView>(Resource.Id.group_dropDown).SetImageResource(Resource.Drawable.right);
            }

            h.GetView<TextView>(Resource.Id.group_InstitutionName).Text = unit.InstitutionName;
            h.GetView<TextView>(Resource.Id.group_unitName).Text = unit.Name;
            // Hidden institution names use Gone, so the row closes up instead of leaving blank
            // space.
            h.GetView<TextView>(Resource.Id.group_InstitutionName).SetIsVisible(IsInstitutionNameVisible, ViewStates.Gone);

            // Registered on every bind with the unit at this position captured. The info button
            // then opens the unit info screen through the activity's navigation manager.
            h.RotateEventHandler(Resource.Id.infoPlusBtnGroup, (sender, args) =>
            {
                _context.BaseActivity.NavigationMgr.DisplayUnitInfoScreen(unit.Name, unit.InstitutionName);
            });

            return convertView;
        }

        public override View GetChildView(int groupPosition, int childPosition, bool isLastChild, View convertView, ViewGroup parent)
        {
            MobilePatient patient = GetPatientAt(groupPosition, childPosition);
            GenericViewHolder h;

            if (convertView == null)
            {
                h = new GenericViewHolder();
                convertView = _context.InflateWithLightTheme(Resource.Layout.CensusChildLayout, parent);
                h.AddView(convertView, Resource.Id.child_infoBtnBg);
                h.AddView(convertView, Resource.Id.child_bedLabel);
                h.AddView(convertView, Resource.Id.child_patientName);
                h.AddView(convertView, Resource.Id.child_patientSelectedCheckbox);
                h.AddView(convertView, Resource.Id.child_rightBorder);

                var newView = h.GetView<CheckBox>(Resource.Id.child_patientSelectedCheckbox);
                // The selection checkbox and right border are hidden for every census row.
                newView.Visibility = ViewStates.Gone;
                h.GetView<View>(Resource.Id.child_rightBorder).Visibility = ViewStates.Gone;

                convertView.Tag = h;
                _viewHolders.Add(h);
            }
            else
            {
                h = (GenericViewHolder)convertView.Tag;
            }

            string bedLabel = patient.Bed.GetDisplayBedLabel();
            // The colon is added only when a name follows. A label of 12 with the name Smith shows
            // "12:" beside Smith; with no name it shows "12".
            if (!string.IsNullOrEmpty(patient.Info.DisplayName))
                bedLabel += ":";

            h.GetView<TextView>(Resource.Id.child_bedLabel).Text = bedLabel;
            h.GetView<TextView>(Resource.Id.child_patientName).Text = patient.Info.DisplayName;

            return convertView;
        }
    }
}
