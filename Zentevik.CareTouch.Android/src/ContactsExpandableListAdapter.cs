namespace Zentevik.CareTouch.Android
{
    using System;
    using System.Collections.Generic;
    using AndroidX.AppCompat.View;
    using AndroidX.Fragment.App;
    using global::Android.Content;
    using global::Android.Graphics;
    using global::Android.Util;
    using global::Android.Views;
    using global::Android.Widget;
    using Zentevik.CareTouch.Business;
    using Zentevik.CareTouch.Business.Resources.Resx;
    using global::CareEvent.EventCommunication.Model;
    using Zentevik.Platform;
    using Zentevik.Platform.Android;

    /// <summary>
    /// Provides an implementation of the <see cref="BaseExpandableListAdapter" /> class that is specific to all contacts.
    /// </summary>
    public class ContactsExpandableListAdapter : BaseExpandableListAdapter
    {
        /// <summary>
        /// Combined ids pack the group position and the child position into one long, so each group
        /// may hold at most 9999 children before its ids run into the next group's. Group 2, child
        /// 5 gives 2 * 10000 + 5 + 1 = 20006.
        /// </summary>
        private const long MaxChildCount = 10000;

        /// <summary>
        /// Replaced wholesale by Set, so this adapter reads the caller's dictionary directly rather
        /// than a copy it owns.
        /// </summary>
        private OrderedDictionary<ExtendedEventZone, EventUserList> _contacts = new OrderedDictionary<ExtendedEventZone, EventUserList>();
        /// <summary>
        /// Selection is tracked by user id rather than by position, so it survives reordering and
        /// regrouping of the list.
        /// </summary>
        private readonly GuidHashSet _selectedContacts = new GuidHashSet();
        private ContactsFragment _context;
        private LayoutInflater _inflater;
        private AndroidX.AppCompat.View.ActionMode _actionMode;
        private readonly ContactsExpandableListActionCallback _actionCallback;
        private readonly int _checkableAreaInPixels;
        private readonly List<GenericViewHolder> _viewHolders = new List<GenericViewHolder>();

        /// <summary>
        /// Initializes an instance of the <see cref="ContactsExpandableListAdapter" /> class.
        /// </summary>
        /// <param name="context">The view context.</param>
        public ContactsExpandableListAdapter(ContactsFragment context)
        {
            _context = context;
            _inflater = (LayoutInflater)_context.Activity.GetSystemService("layout_inflater");
            // The extra touch width for the row checkbox, in pixels: 50 dp, which is 100 px on a
            // screen with density 2.0.
            _checkableAreaInPixels = (int)TypedValue.ApplyDimension(ComplexUnitType.Dip, 50f, context.Resources.DisplayMetrics);
            _actionCallback = new ContactsExpandableListActionCallback(this);
        }

        /// <summary>
        /// Keeps the action bar in step with the selection. An empty selection or a temporary close
        /// ends the action mode and reports zero. Otherwise it starts the action mode if needed,
        /// updates its title with the count, and reports that count.
        /// </summary>
        private void NotifySelectedContactsChanged()
        {
            if (_selectedContacts.Count == 0 || _isActionModeTemprarilyClosed)
            {
                if (_actionMode != null)
                {
                    _actionMode.Finish();
                    _actionMode = null;
                }

                SelectedContactsAmountChanged.Fire(this, new IntEventArgs(0));
            }
            else
            {
                if (_actionMode == null)
                {
                    // The action mode is started only once and then reused, so repeated toggles
                    // only update its title.
                    _actionMode = _context.BaseActivity.StartSupportActionMode(_actionCallback);
                }

                // The plural format is used only for two or more selected contacts.
                string stringFormat = _selectedContacts.Count > 1 ? AppResx.ListViewSelectedItemCountTitlePlural : AppResx.ListViewSelectedItemCountTitle;
                _actionMode.Title = StringHelper.Format(stringFormat, _selectedContacts.Count);

                SelectedContactsAmountChanged.Fire(this, new IntEventArgs(_selectedContacts.Count));
            }
        }

        #region IDisposable implementation
        bool _isDisposed;

        /// <summary>
        /// Disposes the allocated resources used in the container, if any.
        /// </summary>
        /// <param name="disposing">Iff true, disposes the managed resources.</param>
        protected override void Dispose(bool disposing)
        {
            // Guards against a second dispose finishing the action mode or disposing the view
            // holders twice.
            if (!_isDisposed)
            {
                _context = null;
                _inflater = null;

                // This must be called explicitly because the disposing of the list handlers does not dispose the views inside the viewholder.
                foreach (GenericViewHolder viewHolder in _viewHolders)
                {
                    viewHolder.Dispose();
                }

                if (_actionMode != null)
                {
                    _actionMode.Finish();
                    _actionMode = null;
                }

                _actionCallback.Dispose();

                _isDisposed = true;
            }

            base.Dispose(disposing);
        }
        #endregion

        /// <summary>
        /// Provides public access to the <see cref="SelectedContactsAmountChanged" /> event.
        /// </summary>
        public event EventHandler<IntEventArgs> SelectedContactsAmountChanged;

        /// <summary>
        /// Gets a value indicating whether the ActionMode bar associated with the parent fragment is being displayed.
        /// </summary>
        public bool IsActionModeDisplayed
        {
            get { return (_actionMode != null); }
        }

        private bool _isInstitutionNameVisible;
        /// <summary>
        /// Gets and sets the visibility of institution name.
        /// </summary>
        public bool IsInstitutionNameVisible
        {
            get { return _isInstitutionNameVisible; }
            set { _isInstitutionNameVisible = value; }
        }

        /// <summary>
        /// Updates the zone contacts and selection lists based on the new information.
        /// <remarks>
        /// Notifies view that its content has been updated.
        /// </remarks>
        /// </summary>
        /// <param name="zonesToUsers">List of all zones and theirs users.</param>
        /// <param name="userIds">List of all user ids.</param>
        public void Set(OrderedDictionary<ExtendedEventZone, EventUserList> zonesToUsers, GuidHashSet userIds)
        {
            // Drops selected ids whose users are no longer listed, so the action mode count and a
            // later conversation only cover contacts that still exist. If the intersection empties
            // the selection, the action mode closes.
            if (_selectedContacts.Count > 0)
            {
                _selectedContacts.IntersectWith(userIds);
                NotifySelectedContactsChanged();
            }

            // The selection is pruned before the data is swapped, so the redraw that follows
            // already sees the pruned selection.
            _contacts = zonesToUsers;
            NotifyDataSetChanged();
        }

        /// <summary>
        /// Gets a user that was stored at the specified indices.
        /// </summary>
        /// <param name="groupPos">Index of specified group.</param>
        /// <param name="childPos">Index of specified child.</param>
        /// <returns>User</returns>
        public EventUser GetUserAt(int groupPos, int childPos)
        {
            EventUserList users = _contacts[groupPos].Value;
            return users[childPos];
        }

        /// <summary>
        /// Toggles current selection state of the item at the specified indices.
        /// </summary>
        /// <param name="group">Index of specified group.</param>
        /// <param name="position">Index of specified child.</param>
        public void ToggleSelectedAt(int group, int position)
        {
            EventUser user = _contacts[group].Value[position];
            Guid userId = user.Id;
            // Remove returns false when the id was not selected, so a single lookup both deselects
            // and decides whether to add.
            if (!_selectedContacts.Remove(userId))
            {
                _selectedContacts.Add(userId);
            }
            NotifySelectedContactsChanged();
            // A full redraw is needed because checkbox visibility on every row depends on whether
            // anything is selected at all.
            NotifyDataSetChanged();
        }

        /// <summary>
        /// Clears selected items.
        /// </summary>
        public void ClearSelected()
        {
            // While the action mode is only temporarily closed, the selection is kept so
            // RestoreActionMode can bring it back.
            if (!_isActionModeTemprarilyClosed)
            {
                _selectedContacts.Clear();
                NotifySelectedContactsChanged();
                NotifyDataSetChanged();
            }
        }

        /// <summary>
        /// Clears all the data.
        /// </summary>
        public void Clear(bool clearSelected = true)
        {
            // This clears the dictionary passed in to Set, not a private copy.
            _contacts.Clear();

            if (clearSelected)
            {
                _selectedContacts.Clear();
                NotifySelectedContactsChanged();
            }

            NotifyDataSetChanged();
        }

        /// <summary>
        /// Starts a conversation with selected contacts.
        /// </summary>
        public void StartConversationWithSelectedContacts()
        {
            var users = new GuidList();
            // The ids are copied out before CloseActionMode clears the set, so the conversation
            // still gets the full list.
            users.AddRange(_selectedContacts);
            _context.DisplayConversationWithUsers(users);
            CloseActionMode();
        }

        /// <summary>
        /// While true, NotifySelectedContactsChanged hides the action mode and reports zero, even
        /// though the selected ids remain.
        /// </summary>
        bool _isActionModeTemprarilyClosed;
        /// <summary>
        /// Temporarily closes the subordinated ActionMode without discarding its selection.
        /// </summary>
        public void TemporarilyCloseActionMode()
        {
            // Only sets the flag when an action mode is showing, so a later restore never opens
            // one that was never there.
            if (_actionMode != null)
            {
                _isActionModeTemprarilyClosed = true;
                NotifySelectedContactsChanged();
            }
        }

        /// <summary>
        /// Restore ActionMode closed by TemporarilyCloseActionMode back it its original state.
        /// </summary>
        public void RestoreActionMode()
        {
            if (_isActionModeTemprarilyClosed)
            {
                _isActionModeTemprarilyClosed = false;
                NotifySelectedContactsChanged();
            }
        }

        /// <summary>
        /// Closes ActionMode and discards selection.
        /// </summary>
        public void CloseActionMode()
        {
            _selectedContacts.Clear();
            NotifySelectedContactsChanged();
        }

        /// <summary>
        /// Determines if the id is for a group (zone).
        /// </summary>
        /// <param name="id">Id to verify.</param>
        /// <returns>True if the id is a group.</returns>
        public static bool IsGroupId(long id)
        {
            // Group combined ids are exact multiples of 10000, while child ids are offset by 1 to
            // 9999. For example, 30000 is a group and 30001 is a child.
            return (id % MaxChildCount) == 0;
        }

        /// <summary>
        /// Gets a child position from the combined id.
        /// </summary>
        /// <param name="childId">Combined id.</param>
        /// <returns>Child position.</returns>
        public static int GetChildPosition(long childId)
        {
            // Undoes the +1 offset from GetCombinedChildId. For example, 20006 gives (20005 %
            // 10000) = 5.
            return (int)((childId - 1) % MaxChildCount);
        }

        /// <summary>
        /// Gets a group position from the combined id.
        /// </summary>
        /// <param name="childId">Combined id.</param>
        /// <returns>Group position.</returns>
        public static int GetGroupPosition(long childId)
        {
            // For example, 20006 gives floor(20005 / 10000) = 2. The divisor must stay equal to
            // MaxChildCount.
            return (int)Math.Floor(((double)childId - 1) / MaxChildCount);
        }

        #region BaseExpandableListAdapter Overrides

        /// <summary>
        /// Gets the data associated with the specified child within the particular group.
        /// </summary>
        /// <param name="groupPosition"></param>
        /// <param name="childPosition"></param>
        /// <returns>Child object</returns>
        /// <remarks>
        /// This is here to comply with overriden method and we don't currently need it.
        /// </remarks>
        public override Java.Lang.Object GetChild(int groupPosition, int childPosition)
        {
            return null;
        }

        /// <summary>
        /// Gets the number of children in a specified group.
        /// </summary>
        /// <param name="groupPosition">Group position index.</param>
        /// <returns>Number of children in particular group position.</returns>
        public override int GetChildrenCount(int groupPosition)
        {
            return _contacts[groupPosition].Value.Count;
        }

        /// <summary>
        /// Gets the group at the specified position.
        /// </summary>
        /// <param name="groupPosition">Group position.</param>
        /// <returns>Group object.</returns>
        /// <remarks>
        /// This is here to comply with overriden method and we don't currently need it.
        /// </remarks>
        public override Java.Lang.Object GetGroup(int groupPosition)
        {
            return null;
        }

        /// <summary>
        /// Gets the id for the specified child.
        /// </summary>
        /// <param name="groupPosition">Group position index.</param>
        /// <param name="childPosition">Group position index.</param>
        /// <returns>Child Id.</returns>
        /// <remarks>
        /// IDs are unique within a single Adapter only.
        /// </remarks>
        public override long GetChildId(int groupPosition, int childPosition)
        {
            // The child id is only its position. Uniqueness across groups comes from
            // GetCombinedChildId.
            return childPosition;
        }

        /// <summary>
        /// Gets the id for the specified group.
        /// </summary>
        /// <param name="groupPosition">Group position index.</param>
        /// <returns>Group Id.</returns>
        /// <remarks>
        /// IDs are unique within a single Adapter only.
        /// </remarks>
        public override long GetGroupId(int groupPosition)
        {
            return groupPosition;
        }

        /// <summary>
        /// Gets the number of groups.
        /// </summary>
        public override int GroupCount
        {
            get { return _contacts.Count; }
        }

        /// <summary>
        /// Indicates if the group and child ids are stable
        /// </summary>
        public override bool HasStableIds
        {
            // Ids are derived from positions, so they stay stable only as long as the same user
            // remains at the same position after a data change.
            get { return true; }
        }

        /// <summary>
        /// Whether or not the specified child is selectable
        /// </summary>
        /// <param name="groupPosition">Group position index.</param>
        /// <param name="childPosition">Child Position index.</param>
        /// <returns>True if it's selectable, false otherwise.</returns>
        public override bool IsChildSelectable(int groupPosition, int childPosition)
        {
            return true;
        }

        ///<summary>
        /// Generates a unique combined child id from the given group and child id.
        ///</summary>
        /// <param name="groupId">The group id.</param>
        /// <param name="childId">The child id.</param>
        /// <returns>A combined id that is guaranteed to be unique across all groups and children.</returns>
        public override long GetCombinedChildId(long groupId, long childId)
        {
            // The +1 keeps child 0 from colliding with its own group id. For example, group 1,
            // child 0 gives 10001, not 10000.
            return GetCombinedGroupId(groupId) + childId + 1;
        }

        ///<summary>
        /// Generates a unique combined group id from the given group id.
        ///</summary>
        /// <param name="groupId">The group id.</param>
        /// <returns>A combined id (with the first bit reserved) that is guaranteed to be unique across all groups.</returns>
        public override long GetCombinedGroupId(long groupId)
        {
            // The child id is not range-checked here, so a group with 10000 or more children would
            // produce combined ids that overlap the next group's.
            return groupId * MaxChildCount;
        }

        /// <summary>
        /// Gets the view object which represents the header view for a group item.
        /// </summary>
        /// <param name="groupPosition">Group position to display.</param>
        /// <param name="isExpanded">True if the group item is expanded, otherwise false.</param>
        /// <param name="convertView">View to the previous row.</param>
        /// <param name="parent">Parent viewgroup of the list</param>
        /// <returns>View of the header</returns>
        public override View GetGroupView(int groupPosition, bool isExpanded, View convertView, ViewGroup parent)
        {
            ExtendedEventZone zone = _contacts[groupPosition].Key;

            GenericViewHolder vh;
            // New views are inflated and their holders tracked for disposal. Recycled views reuse
            // the holder stored in Tag.
            if (convertView == null) // reusing converted view ?
            {
                convertView = _inflater.Inflate(Resource.Layout.zone_item, null);
                vh = new GenericViewHolder();
                vh.AddView(convertView, Resource.Id.contacts_zone_item_institution_name);
                vh.AddView(convertView, Resource.Id.contacts_zone_item_name);
                vh.AddView(convertView, Resource.Id.contacts_zone_expand_image);
                convertView.Tag = vh;
                _viewHolders.Add(vh);
            }
            else
            {
                vh = (GenericViewHolder)convertView.Tag;
            }

            if (isExpanded)
            {
                vh.GetView<ImageView>(Resource.Id.contacts_zone_expand_image).SetImageResource(Resource.Drawable.expander_group_expanded);
            }
            else
            {
                vh.GetView<ImageView>(Resource.Id.contacts_zone_expand_image).SetImageResource(Resource.Drawable.expander_group_collapsed);
            }

            vh.GetView<TextView>(Resource.Id.contacts_zone_item_institution_name).Text = zone.InstitutionName;
            vh.GetView<TextView>(Resource.Id.contacts_zone_item_name).Text = zone.Name;
            // Hidden views use Gone, so the zone name moves up into the freed space.
            vh.GetView<TextView>(Resource.Id.contacts_zone_item_institution_name).SetIsVisible(IsInstitutionNameVisible, ViewStates.Gone);

            return convertView;
        }

        /// <summary>
        /// Gets the view object which represents the view for a child item.
        /// </summary>
        /// <param name="groupPosition">Group position to display.</param>
        /// <param name="childPosition">Child position to display.</param>
        /// <param name="isLastChild">
        /// True for last child item in the group, otherwise false.
        /// This parameter is here just to comply with overriden method and we don't currently need it.
        /// </param>
        /// <param name="convertView">View to the previous row.</param>
        /// <param name="parent">Parent viewgroup of the list</param>
        /// <returns>View of the child</returns>
        public override View GetChildView(int groupPosition, int childPosition, bool isLastChild, View convertView, ViewGroup parent)
        {
            // The user is captured here for the handlers below, so they act on the user this row
            // currently shows rather than the one it showed before recycling.
            EventUser userAtGroupChild = GetUserAt(groupPosition, childPosition);

            GenericViewHolder vh;
            if (convertView == null) // reusing converted view ?
            {
                vh = new GenericViewHolder();
                convertView = _inflater.Inflate(Resource.Layout.contact_item, null);
                vh.AddView(convertView, Resource.Id.contacts_listitem_name);
                vh.AddView(convertView, Resource.Id.contacts_listitem_marker);
                vh.AddView(convertView, Resource.Id.contacts_listitem_callback);
                vh.AddView(convertView, Resource.Id.contacts_listitem_checkbox);
                convertView.Tag = vh;
                _viewHolders.Add(vh);

                // Widen the touch area of the checkbox
                Rect touchDelegateRect = new Rect();
                int verticalPartLayerList = 1000;
                touchDelegateRect.Top -= verticalPartLayerList;
                touchDelegateRect.Bottom += verticalPartLayerList;
                touchDelegateRect.Left -= verticalPartLayerList;
                touchDelegateRect.Right += _checkableAreaInPixels;
                convertView.TouchDelegate = new TouchDelegate(touchDelegateRect, vh.GetView<CheckBox>(Resource.Id.contacts_listitem_checkbox));
            }
            else
            {
                vh = (GenericViewHolder)convertView.Tag;
            }

            // Toggling
            vh.RotateEventHandler(Resource.Id.contacts_listitem_checkbox, 
                delegate(object sender, EventArgs args)
                {
                    if (((CheckBox)sender).Checked)
                    {
                        _selectedContacts.Add(userAtGroupChild.Id);
                    }
                    else
                    {
                        _selectedContacts.Remove(userAtGroupChild.Id);
                    }
                    NotifySelectedContactsChanged();
                    NotifyDataSetChanged();
                });

            vh.GetView<TextView>(Resource.Id.contacts_listitem_name).Text = userAtGroupChild.DisplayName;
            CheckBox checkbox = vh.GetView<CheckBox>(Resource.Id.contacts_listitem_checkbox);
            // Checked state is set after the handler is attached, so whether this fires the
            // handler depends on how the checkbox raises its change event.
            checkbox.Checked = _selectedContacts.Contains(userAtGroupChild.Id);
            if (checkbox.Checked)
            {
                convertView.SetBackgroundColor(Color.LightSeaGreen);
            }
            else
            {
                convertView.SetBackgroundColor(Color.Transparent);
            }

            // Checkboxes appear on every row only while at least one contact is selected.
            checkbox.SetIsVisible(_selectedContacts.Count > 0, ViewStates.Gone);

            // Settings Marker      
            if (userAtGroupChild.IsConnected)
            {
                switch (userAtGroupChild.UserStatus)
                {
                    case UserStatuses.Available: vh.GetView<ImageView>(Resource.Id.contacts_listitem_marker).SetImageResource(Resource.Drawable.online); break;
                    case UserStatuses.Busy: vh.GetView<ImageView>(Resource.Id.contacts_listitem_marker).SetImageResource(Resource.Drawable.busy); break;
                    default: vh.GetView<ImageView>(Resource.Id.contacts_listitem_marker).SetImageResource(Resource.Drawable.offline); break;
                }
            }
            else
            {
                vh.GetView<ImageView>(Resource.Id.contacts_listitem_marker).SetImageResource(Resource.Drawable.offline);
            }

            // Handling Call button display
            if (string.IsNullOrEmpty(userAtGroupChild.Number))
            {
                vh.GetView<ImageButton>(Resource.Id.contacts_listitem_callback).Visibility = ViewStates.Gone;
            }
            else
            {
                vh.GetView<ImageButton>(Resource.Id.contacts_listitem_callback).Visibility = ViewStates.Visible;

                // The call handler is attached only when a number exists. The button is hidden
                // otherwise, so a stale handler on a recycled row cannot be clicked.
                vh.RotateEventHandler(Resource.Id.contacts_listitem_callback, (sender, args) =>
                {
                    VoiceCommunicationHelper.StartVoiceCall(_context.Activity, userAtGroupChild.Number);
                });
            }

            return convertView;
        }
        #endregion
    }

    public class LocationAssignmentsViewHolder : Java.Lang.Object
    {
        #region Implementation IDisposable

        private bool _isDisposed;

        protected override void Dispose(bool disposing)
        {
            if (!_isDisposed)
            {
                _numericsView?.Dispose();
                _locationAssignmentsLayout.Dispose();
                _patientNameView.Dispose();
                _rolesView.Dispose();
                _alarmBannerLayout.Dispose();
                _statusTextView.Dispose();

                _isDisposed = true;
            }
            base.Dispose(disposing);
        }

        #endregion


        private LinearLayout _locationAssignmentsLayout;
        public LinearLayout LocationAssignmentsLayout
        {
            get
            {
                return _locationAssignmentsLayout;
            }
            set
            {
                _locationAssignmentsLayout = value;
            }
        }

        private TextView _patientNameView;
        public TextView PatientNameView
        {
            get
            {
                return _patientNameView;
            }
            set
            {
                _patientNameView = value;
            }
        }

        private TextView _rolesView;
        public TextView RolesView
        {
            get
            {
                return _rolesView;
            }
            set
            {
                _rolesView = value;
            }
        }

        private MultiPhysioNumericsView _numericsView;
        public MultiPhysioNumericsView LiveNumericsView
        {
            get
            {
                return _numericsView;
            }
            set
            {
                _numericsView = value;
            }
        }

        private TextView _statusTextView;
        public TextView StatusTextView
        {
            get
            {
                return _statusTextView;
            }
            set
            {
                _statusTextView = value;
            }
        }

        private AlarmBannerLayout _alarmBannerLayout;
        public AlarmBannerLayout AlarmBannerLayout
        {
            get
            {
                return _alarmBannerLayout;
            }
            set
            {
                _alarmBannerLayout = value;
            }
        }
    }

    public class SortOptionsViewHolder : Java.Lang.Object
    {
        #region Implementation IDisposable

        private bool _isDisposed;

        protected override void Dispose(bool disposing)
        {
            if (!_isDisposed)
            {
                _sortOptionTextView.Dispose();
                _sortIconImageView.Dispose();

                _isDisposed = true;
            }
            base.Dispose(disposing);
        }

        #endregion

        private TextView _sortOptionTextView;
        public TextView SortOptionTextView
        {
            get
            {
                return _sortOptionTextView;
            }
            set
            {
                _sortOptionTextView = value;
            }
        }

        private ImageView _sortIconImageView;
        public ImageView SortIconImageView
        {
            get
            {
                return _sortIconImageView;
            }
            set
            {
                _sortIconImageView = value;
            }
        }
    }
}
