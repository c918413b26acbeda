/*
 * A RecyclerView adapter that flattens role assignments into a single list: each role row is
 * followed by its users, and where a role has a delegate for a user, the delegate row comes before
 * that user. Position 0 is a header and the final position a footer, so GetItemAt shifts every
 * position back by one before reading _itemList. Binding fills role rows with a message-all button
 * and a no-users note, and user rows with status, delegate marker, message and voice call buttons,
 * hiding actions on the current user's own row. Every holder created is kept in _viewHolders so
 * ClearViews or Dispose can release it.
 */
using System;
using System.Collections.Generic;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using CareEvent.EventCommunication.Model;
using Zentevik.CareTouch.Business;
using Zentevik.CareTouch.Business.Resources.Resx;
using Zentevik.Platform;
using Zentevik.Platform.Android;
using AndroidX.Fragment.App;

namespace Zentevik.CareTouch.Android
{
    public class AssignmentsRecyclerViewAdapter : RecyclerView.Adapter
    {
        #region Constants
        private const int HeaderViewType = 0;
        private const int FooterViewType = 1;
        private const int RoleViewType = 2;
        private const int UserViewType = 3;
        #endregion

        #region Constructor
        public AssignmentsRecyclerViewAdapter(CareTouchFragment context)
        {
            // Text messaging is checked once here; rows bound later do not see a change to the
            // disabled features.
            _isTextEnabled = !AuthenticationMgr.Instance.DisabledFeatures.HasFlag(ExcludedFeatures.TextMessaging);
            _padding = (int)context.Resources.GetDimension(Resource.Dimension.medium_padding);
            _context = context;
            _currentUserId = AuthenticationMgr.Instance.UserId;
        }
        #endregion

        #region Overrides
        /// <summary>
        /// Two extra positions go to the header and footer; 3 items give 5 positions: 0 header, 1
        /// to 3 items, 4 footer.
        /// </summary>
        public override int ItemCount => _itemList.Count + 2;

        public override int GetItemViewType(int position)
        {
            if (position == 0)
                return HeaderViewType;

            var obj = GetItemAt(position);

            if (obj is EventRole)
            {
                return RoleViewType;
            }

            if (obj is EventUser)
            {
                return UserViewType;
            }

            // Any position that holds neither a role nor a user, including the last position where
            // GetItemAt returns null, is a footer.
            return FooterViewType;
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            if (viewType == RoleViewType)
            {
                var rowView = _context.InflateWithLightTheme(Resource.Layout.assignments_row, parent);

                var roleHolder = new GenericRecyclerViewHolder(rowView);

                roleHolder.AddView(Resource.Id.jobRoleTitleTextView);
                roleHolder.AddView(Resource.Id.assignedRoleTextView);
                roleHolder.AddView(Resource.Id.messageRoleImageButton);
                roleHolder.AddView(Resource.Id.noUsersAssignedTextView);

                _viewHolders.Add(roleHolder);

                return roleHolder;
            }
            else if (viewType == UserViewType)
            {
                var userView = _context.InflateWithLightTheme(Resource.Layout.assigned_user_row, parent);
                userView.SetBackgroundColor(Color.White);
                userView.Elevation = Utils.GetPixelsFromDp(_context.Activity, 3F);

                var userHolder = new GenericRecyclerViewHolder(userView);

                userHolder.AddView(Resource.Id.userTypeTextView);
                userHolder.AddView(Resource.Id.statusImageView);
                userHolder.AddView(Resource.Id.userFullNameTextView);
                userHolder.AddView(Resource.Id.videoUserImageButton);
                userHolder.AddView(Resource.Id.messageUserImageButton);
                userHolder.AddView(Resource.Id.delegateImageView);

                userHolder.GetView<TextView>(Resource.Id.userFullNameTextView).SetTextColor(Color.Black);

                _viewHolders.Add(userHolder);

                return userHolder;
            }

            // Header and footer use the views set through SetHeaderView and SetFooterView, and an
            // empty View when none is set.
            var view = viewType == HeaderViewType ? _headerView : _footerView;
            var fillerView = view ?? new View(_context.Activity);
            var fillerHolder = new GenericRecyclerViewHolder(fillerView);

            _viewHolders.Add(fillerHolder);

            return fillerHolder;
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            var vh = holder as GenericRecyclerViewHolder;
            var itemAt = GetItemAt(position);
            var bottomPadding = 0;

            // Item positions start at 1, so position equal to _itemList.Count is the last item;
            // with 3 items, position 3 gets the bottom padding.
            if (position == _itemList.Count)
                bottomPadding = _padding;

            // Evaluate the view type and set the correct content
            if (itemAt is EventRole)
            {
                var role = itemAt as EventRole;

                // The ids exclude the current user, so the message button counts only other
                // people.
                var assignedUserIds = GetAllAssignedUserIds(role);

                // Allow message role if there are at least two other users in the assignment list
                var shouldShowMessageRoleButton = assignedUserIds.Count > 1 && _isTextEnabled;
                ViewHelper.SetIsVisible(vh.GetView<ImageButton>(Resource.Id.messageRoleImageButton), shouldShowMessageRoleButton, ViewStates.Gone);
                // The handler captures the id list built at this binding, so it messages the users
                // assigned when the row was last bound.
                vh.RotateEventHandler(Resource.Id.messageRoleImageButton, (sender, args) =>
                {
                    var conversationArgs = new ConversationScreenArguments();
                    conversationArgs.UsersInConversation.AddRange(assignedUserIds);

                    _context.BaseActivity.NavigationMgr.DisplayConversation(conversationArgs);
                });

                ViewHelper.SetIsVisible(vh.GetView<TextView>(Resource.Id.noUsersAssignedTextView), role.UserList.Count == 0, ViewStates.Gone);
                vh.GetView<TextView>(Resource.Id.noUsersAssignedTextView).Text = AppResx.BedInfoScreenAssignmentsNoAssignedUsers;
                vh.GetView<TextView>(Resource.Id.assignedRoleTextView).Text = role.Name;
                ViewHelper.SetMargins(vh.MainView, _padding, 0, _padding, bottomPadding);
            }
            else if (itemAt is EventUser)
            {
                // The role is found by walking back from this user row to the nearest role row
                // above it.
                var role = GetLastRole(position);
                var assignedUser = itemAt as EventUser;
                if (IsLastChild(position))
                {
                    // Extra padding for the  last of the appended ListItems (users) in a cell
                    ViewHelper.SetMargins(vh.MainView, _padding, 0, _padding, bottomPadding);
                    // The last user under a role gets bottom padding of twice _padding to separate
                    // it from the next role.
                    vh.MainView.SetPadding(0, 0, 0, _padding * 2);
                }
                else
                {
                    ViewHelper.SetMargins(vh.MainView, _padding, 0, _padding, bottomPadding);
                    vh.MainView.SetPadding(0, 0, 0, 0);
                }

                // True when this row's user id is a key of role.Delegates; a null role gives
                // false.
                var isDelegate = role !=null && role.Delegates.ContainsKey(assignedUser.Id);
                var userStatusResource = ResourceHelper.GetUserStatusResource(assignedUser.UserStatus, assignedUser.IsConnected, isDelegate);

                ViewHelper.SetIsVisible(vh.GetView<ImageView>(Resource.Id.delegateImageView), isDelegate, ViewStates.Gone);

                vh.GetView<ImageView>(Resource.Id.statusImageView).SetImageResource(userStatusResource);
                var fullName = assignedUser.DisplayName;
                if (isDelegate)
                    fullName = $"({fullName})";
                vh.GetView<TextView>(Resource.Id.userFullNameTextView).Text = fullName;

                // Message and call buttons are hidden on the current user's own row and for users
                // on a standard device.
                var showUserActions = assignedUser.Id != _currentUserId && assignedUser.DeviceType != MobileDeviceTypes.StandardDevice;
                // A status cast to -1 counts as unavailable as well as UserStatuses.Unavailable.
                var isUserUnavailable = assignedUser.UserStatus == UserStatuses.Unavailable || (int)assignedUser.UserStatus == -1;

                ViewHelper.SetIsVisible(vh.GetView<View>(Resource.Id.messageUserImageButton), showUserActions && !isUserUnavailable && _isTextEnabled, ViewStates.Gone);
                vh.RotateEventHandler(Resource.Id.messageUserImageButton, (sender, args) =>
                {
                    var conversationArgs = new ConversationScreenArguments();
                    conversationArgs.UsersInConversation.Add(assignedUser.Id);

                    _context.BaseActivity.NavigationMgr.DisplayConversation(conversationArgs);
                });

                // Unlike messaging, the call button ignores availability and the text feature,
                // needing only a number and showUserActions.
                var showVideoAction = !string.IsNullOrEmpty(assignedUser.Number) & showUserActions;
                ViewHelper.SetIsVisible(vh.GetView<ImageButton>(Resource.Id.videoUserImageButton), showVideoAction, ViewStates.Gone);
                vh.RotateEventHandler(Resource.Id.videoUserImageButton, (sender, args) => VoiceCommunicationHelper.StartVoiceCall(_context.Activity, assignedUser.Number));
            }
        }
        #endregion

        #region Public Functions
        public void SetAssignments(EventRoleList assignments)
        {
            var itemList = new ObjectList();

            foreach (var role in assignments)
            {
                itemList.Add(role);

                foreach (var user in role.UserList)
                {
                    // The delegate stored under a user's id is added before that user, so it shows
                    // just above the user it stands in for.
                    if (role.Delegates.TryGetValue(user.Id, out var eventUser))
                        itemList.Add(eventUser);

                    itemList.Add(user);
                }
            }

            // The list is replaced whole, then NotifyDataSetChanged rebinds every row.
            _itemList = itemList;

            // Update the recyclerView
            NotifyDataSetChanged();
        }

        public void SetHeaderView(View headerView)
        {
            _headerView = headerView;

            NotifyDataSetChanged();
        }

        public void SetFooterView(View footerView)
        {
            _footerView = footerView;

            // Update the recyclerview
            NotifyDataSetChanged();
        }

        /// <summary>
        /// A hash set joins the ids of all roles, so a user assigned to several roles appears once,
        /// and the current user is removed from each role's set.
        /// </summary>
        public GuidList GetAllAssignedUserIds(bool includeStandardDevices = false)
        {
            var userIdsSet = new GuidHashSet();
            foreach (var item in _itemList)
            {
                if (item is EventRole role)
                {
                    userIdsSet.UnionWith(GetAllAssignedUserIds(role, includeStandardDevices));
                }
            }

            var userIdsList = new GuidList();
            userIdsList.AddRange(userIdsSet);

            return userIdsList;
        }

        public void ClearViews()
        {
            // Disposes the tracked holders and empties the list; holders created afterwards are
            // tracked again.
            _viewHolders.ForEach(x => x.Dispose());
            _viewHolders.Clear();
        }
        #endregion

        #region Private Functions
        private bool IsLastChild(int position)
        {
            // The next row being a role, the footer, or out of range (GetItemAt returns null) all
            // make this the last user of its group.
            return !(GetItemAt(position + 1) is EventUser);
        }

        private EventRole GetLastRole(int position)
        {
            // Decrementing turns the adapter position into this row's index in _itemList; for
            // items [R, U1, U2] and position 3, it checks index 2, then 1, then 0 and returns R.
            position--;

            while (position >= 0)
            {
                if (_itemList[position] is EventRole role)
                {
                    return role;
                }

                position--;
            }

            return null;
        }

        private object GetItemAt(int position)
        {
            // Removes the header offset; position 0 and the footer fall outside the list and give
            // null.
            position--;

            if (position < 0 || position >= _itemList.Count)
                return null;

            return _itemList[position];
        }

        private GuidHashSet GetAllAssignedUserIds(EventRole role, bool includeStandardDevices = false)
        {
            var assignedUserIds = EventMessageHelper.GetAllAssignedUserIds(role, includeStandardDevices);
            // The current user is removed so role actions never include the user themselves.
            assignedUserIds.Remove(_currentUserId);
            return assignedUserIds;
        }
        #endregion

        #region Dispose
        protected override void Dispose(bool disposing)
        {
            if (!_isDisposed)
            {
                foreach (var holder in _viewHolders)
                    holder.Dispose();

                // The fragment reference is cleared so this adapter no longer holds it after
                // disposal.
                _context = null;

                _isDisposed = true;
            }
            
            base.Dispose(disposing);
        }
        #endregion

        #region Private Variables
        private CareTouchFragment _context;

        private ObjectList _itemList = new ObjectList();

        private View _headerView;
        private View _footerView;
        private readonly List<GenericRecyclerViewHolder> _viewHolders = new List<GenericRecyclerViewHolder>();

        private readonly bool _isTextEnabled;
        private readonly int _padding;
        /// <summary>
        /// Set in the constructor from AuthenticationMgr and compared against each user row and
        /// role id set.
        /// </summary>
        private Guid _currentUserId = Guid.Empty;

        private bool _isDisposed;
        #endregion
    }
}
