/*
 * Shows the user's contacts in an expandable list grouped by institution and zone, and opens a
 * conversation when a contact is tapped. On start it subscribes to drawer, users-response and
 * authentication-response streams, which are disposed on stop, and sends an all-users request. The
 * response goes through MethodHelper.AsyncInvoke to SortAndUpdateContacts, which groups the users
 * and pushes them to the adapter on the UI thread. The adapter's selection (action) mode is closed
 * when the fragment stops or the drawer opens, and restored on start or when the drawer closes.
 * The _isInitialLoad flag, shared by OnCreate, OnCreateView and the UI update, controls the
 * progress bar and the first-group expansion.
 */
using System;
using System.Linq;
using System.Reactive.Disposables;
using Android.OS;
using Android.Views;
using Android.Widget;
using CareEvent.EventCommunication.Model;
using JetBrains.Annotations;
using Newtonsoft.Json;
using Zentevik.CareTouch.Business;
using Zentevik.CareTouch.Android.Imprivata;
using Zentevik.Platform;
using Zentevik.Platform.Android;

namespace Zentevik.CareTouch.Android
{
    public class ContactsFragment : CareTouchFragment
    {
        /// <summary>
        /// Event carried into any conversation opened from this screen; read from the fragment
        /// arguments in OnCreateView.
        /// </summary>
        private EventInfo _attachedEvent;
        private ExpandableListView _contactsList;
        private ProgressBar _progressBar;
        private TextView _emptyView;
        private ContactsExpandableListAdapter _contactsAdapater;
        /// <summary>
        /// Stays true until the first users response is applied to the adapter; after that,
        /// recreated views skip the spinner and group 0 is not auto-expanded again.
        /// </summary>
        private bool _isInitialLoad = true;

        private void RequestLatestData()
        {
            var requestUsers = new GetUsersRequest { RequestType = UsersRequestTypes.AllUsers };
            CareTouchCommunicationService.Instance.SendMessage(requestUsers);
        }

        private void SortAndUpdateContacts([NotNull] GetUsersResponse usersResponse)
        {
            // Responses for any other request type are ignored.
            if (usersResponse.RequestType == UsersRequestTypes.AllUsers)
            {
                var zonesToUsers =
                    EventMessageHelper.OrderByInstitutionsAndZones(usersResponse.Users, AuthenticationMgr.Instance.UserId);
                // Ids are gathered across every group before the UI work, then handed to the
                // adapter together with the groups.
                var newContactIds = new GuidHashSet();

                // Get the ids of the newly retrieved contacts
                foreach (var users in zonesToUsers.Values)
                {
                    foreach (var item in users)
                    {
                        newContactIds.Add(item.Id);
                    }
                }

                // The adapter and views are only touched on the UI thread.
                RunOnUiThread(
                    () =>
                    {
                        // Now update the UI with the new contacts
                        _progressBar.Visibility = ViewStates.Gone;
                        // Institution names are shown only when the groups span more than one
                        // distinct institution; two zones in the same institution give one key
                        // group, so the names stay hidden.
                        _contactsAdapater.IsInstitutionNameVisible = zonesToUsers.GroupBy(x => x.Key.InstitutionName).ToList().Count() > 1;
                        _contactsAdapater.Set(zonesToUsers, newContactIds);
                        // The first group is expanded only on the initial load, so later refreshes
                        // leave the user's expand state alone.
                        if (zonesToUsers.Count > 0 && _isInitialLoad)
                        {
                            _contactsList.ExpandGroup(0);
                        }

                        // The empty-list text is shown only when the adapter ends up with no
                        // groups.
                        _emptyView.SetIsVisible(_contactsAdapater.GroupCount == 0, ViewStates.Gone);
                        _isInitialLoad = false;
                    });
            }
        }

        #region CareTouchFragment overrides

        public override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);

			_contactsAdapater = new ContactsExpandableListAdapter(this);
            // A new instance starts over with the spinner visible and the first group expanded on
            // load.
            _isInitialLoad = true;
		}

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			var view = InflateWithLightTheme(Resource.Layout.ContactsFragment, container);
			
			_contactsList = view.FindViewById<ExpandableListView>(Resource.Id.contacts_expandable_list);
			_progressBar = view.FindViewById<ProgressBar>(Resource.Id.progressbar);
			_emptyView = view.FindViewById<TextView>(Resource.Id.txtEmptyList);
			_emptyView.Text = Business.Resources.Resx.AppResx.ApplicationEmptyList;

            // The view is being recreated after contacts were already loaded into the adapter, so
            // the spinner is hidden at once.
            if (!_isInitialLoad)
            {
                _progressBar.Visibility = ViewStates.Gone;
            }

            _contactsList.SetAdapter(_contactsAdapater);
            _contactsList.ChildClick += OnContactClicked;
            _contactsList.ItemLongClick += OnContactLongClicked;

		    // Arguments are expected to hold serialized TextMessagesScreenArguments under this
		    // key; only the attached event is kept.
		    var args = JsonConvert.DeserializeObject<TextMessagesScreenArguments>(Arguments.GetString("IntentKeys.JsonSerializedArguments"));
		    _attachedEvent = args.AttachedEvent;
			
			return view;
		}

		public override void OnStart()
		{
			base.OnStart();

			// Subscriptions are added to OnStopDisposables, so they live only between OnStart and
			// OnStop and are made again on each start.
			BaseActivity.NavigationDrawerStateChanged
				.Subscribe(OnNavigationDrawerStateChanged)
				.DisposeWith(OnStopDisposables);

			CareTouchCommunicationService.Instance.GetUsersResponseReceived
				.Subscribe(OnGetUsersResponseReceived)
				.DisposeWith(OnStopDisposables);

			CareTouchCommunicationService.Instance.AuthenticationResponseReceived
				.Subscribe(OnAuthenticationResponseReceived)
				.DisposeWith(OnStopDisposables);

            // Restores the action mode closed in OnStop, then asks for a fresh list whose response
            // arrives through the subscription above.
            _contactsAdapater.RestoreActionMode();
            RequestLatestData();
        }

        protected override void OnRefreshView()
        {
            RequestLatestData();
            base.OnRefreshView();
        }

        public override void OnStop()
        {
            base.OnStop();
            // Counterpart of RestoreActionMode in OnStart.
            _contactsAdapater.TemporarilyCloseActionMode();
        }

		public override void OnDestroyView()
		{
			// Handlers are detached before the list is disposed and cleared.
			_contactsList.ChildClick -= OnContactClicked;
		    _contactsList.ItemLongClick -= OnContactLongClicked;
			Dispose(_contactsList);
			_contactsList = null;
			Dispose(_progressBar);

			base.OnDestroyView();
		}

		public override void OnDestroy()
		{
            // The adapter is created in OnCreate and outlives individual views, so it is disposed
            // here rather than in OnDestroyView.
            Dispose(_contactsAdapater);
            base.OnDestroy();
		}
		#endregion

		public void DisplayConversationWithUsers(GuidList userIds)
		{
			var arguments = new ConversationScreenArguments {UsersInConversation = userIds, AttachedEvent = _attachedEvent};
			BaseActivity.NavigationMgr.DisplayConversation(arguments);
		}

		#region Event handlers

		private void OnGetUsersResponseReceived(GetUsersResponse userResponse)
		{
            // Sorting is started through AsyncInvoke; SortAndUpdateContacts marshals its own UI
            // updates.
            MethodHelper.AsyncInvoke(method: () => SortAndUpdateContacts(userResponse));
        }

		private void OnContactClicked(object sender, ExpandableListView.ChildClickEventArgs args)
		{
            // In selection mode a tap toggles the contact's selection; otherwise it opens a
            // one-to-one conversation with the tapped user.
            if (_contactsAdapater.IsActionModeDisplayed)
            {
                _contactsAdapater.ToggleSelectedAt(args.GroupPosition, args.ChildPosition);
            }
            else
            {
                var userIds = new GuidList();
                var user = _contactsAdapater.GetUserAt(args.GroupPosition, args.ChildPosition);
                userIds.Add(user.Id);

                DisplayConversationWithUsers(userIds);
            }
		}

        private void OnContactLongClicked(object sender, AdapterView.ItemLongClickEventArgs args)
        {
            // The long-click id encodes group and child positions; long presses on group headers
            // are ignored, and on contacts they toggle selection.
            if (!ContactsExpandableListAdapter.IsGroupId(args.Id))
            {
                var position = ContactsExpandableListAdapter.GetGroupPosition(args.Id);
                var childPosition = ContactsExpandableListAdapter.GetChildPosition(args.Id);

                _contactsAdapater.ToggleSelectedAt(position, childPosition);
            }
        }

		private void OnNavigationDrawerStateChanged(NavigationDrawerState state)
		{
			// Drawer states other than Opened and Closed leave the action mode unchanged.
			if (state == NavigationDrawerState.Opened)
			{
		        _contactsAdapater.TemporarilyCloseActionMode();
			}
            else if (state == NavigationDrawerState.Closed)
			{
                _contactsAdapater.RestoreActionMode();
            }
		}

		private void OnAuthenticationResponseReceived(EventAuthenticationResponse authResponse)
		{
			// Only a successful authentication triggers a reload of the contacts.
			if (authResponse.Result.Result == EventResults.Success)
			{
				RequestLatestData();
			}
		}

		#endregion
	}
}
