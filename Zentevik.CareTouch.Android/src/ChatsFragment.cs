/*
 * Shows the latest chat message of each conversation and refreshes that list from
 * CareTouchProvider whenever the communication service reports a new chat message, a users
 * response or a chat sync response. These subscriptions are made in OnStart and registered with
 * OnStopDisposables, so updates arrive only between start and stop. On start it also asks the
 * server for fresh attributes of every conversation participant, and the reply redraws the rows.
 * Tapping a row opens the conversation screen with its participants, its id and the event taken
 * from the fragment's JSON arguments. The adapter lives from OnCreate to OnDestroy, while the
 * views live from OnCreateView to OnDestroyView.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Disposables;

using Android.OS;
using Android.Views;
using Android.Widget;

using Newtonsoft.Json;
using Zentevik.CareTouch.Business;
using Zentevik.CareTouch.Business.Resources.Resx;
using Zentevik.CareTouch.InfoObjects;
using Zentevik.Platform;

using CEModel = CareEvent.EventCommunication.Model;

namespace Zentevik.CareTouch.Android
{
    public class ChatsFragment : CareTouchFragment
    {
        #region Private Fields

        /// <summary>
        /// Read from the JSON arguments in OnCreateView and passed unchanged to every conversation
        /// opened from this list.
        /// </summary>
        private CEModel.EventInfo _attachedEvent;
        private ChatsListAdapter _chatsListAdapter;
        private ListView _conversationsList;
        private TextView _emptyTextView;

        #endregion

        #region Private Methods

        /// <summary>
        /// Resolves every participant id to its EventUser, keyed by id, and hands that map to the
        /// adapter together with the last messages so each row can show sender details. The
        /// empty-list text shows only when there are no messages: 0 messages gives Visible and 3
        /// gives Gone.
        /// </summary>
        private void UpdateFragmentUI()
        {
            GuidList userIds = CareTouchProvider.Instance.GetAllUsersInConversation();
            Dictionary<Guid, CEModel.EventUser> users = CareTouchProvider.Instance.GetSelectedUsers(userIds);

            CEModel.ChatMessageList chatList = CareTouchProvider.Instance.GetLastChatMessagesForUser();
            _emptyTextView.Visibility = chatList.Count == 0 ? ViewStates.Visible : ViewStates.Gone;
            _chatsListAdapter.Set(chatList, users);
        }

        #endregion

        #region Public Methods

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // Created here rather than in OnCreateView so one adapter survives view recreation; it
            // is disposed only in OnDestroy.
            _chatsListAdapter = new ChatsListAdapter(Activity);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View root = InflateWithLightTheme(Resource.Layout.fragment_chats, container);

            _conversationsList = root.FindViewById<ListView>(Resource.Id.conversations_list_view);
            _emptyTextView = root.FindViewById<TextView>(Resource.Id.no_chats_text);
            _emptyTextView.Text = AppResx.ApplicationEmptyList;

            _conversationsList.Adapter = _chatsListAdapter;
            _conversationsList.ItemClick += OnConversationClicked;

            // Requires a JSON string under the JsonSerializedArguments key in the fragment
            // arguments.
            TextMessagesScreenArguments args = JsonConvert.DeserializeObject<TextMessagesScreenArguments>(Arguments.GetString(IntentKeys.JsonSerializedArguments));
            _attachedEvent = args.AttachedEvent;

            return root;
        }

        public override void OnStart()
        {
            base.OnStart();

            // Each handler ends in UpdateFragmentUI. Disposing through OnStopDisposables stops
            // redraws once the fragment is stopped.
            CareTouchCommunicationService.Instance.ChatMessageReceived.Subscribe(OnNewChatMessageReceived)
                                                                      .DisposeWith(OnStopDisposables);

            CareTouchCommunicationService.Instance.GetUsersResponseReceived.Subscribe(OnUpdatedUserInformationReceived)
                                                                           .DisposeWith(OnStopDisposables);

            CareTouchCommunicationService.Instance.ChatSyncResponseReceived.Subscribe(OnChatSyncReceived)
                                                                           .DisposeWith(OnStopDisposables);

            // Request all users in conversations so updated information is displayed
            var usersRequest = new CEModel.GetUsersRequest();
            // Asks only for user attributes; the reply comes back through
            // OnUpdatedUserInformationReceived.
            usersRequest.RequestType = CEModel.UsersRequestTypes.Attributes;
            usersRequest.SelectedUsers = CareTouchProvider.Instance.GetAllUsersInConversation();

            if (usersRequest.SelectedUsers.Count != 0) // Avoid problem where CPE receives a GetUsersRequest but cannot respond because UserIds are empty
            {
                CareTouchCommunicationService.Instance.SendMessage(usersRequest);
            }

            // Draws at once from cached data instead of waiting for the users response.
            UpdateFragmentUI();
        }

        public override void OnResume()
        {
            // Clears pending text-message notifications now that the chat list is in front of the
            // user.
            CareTouchCommunicationService.Instance.NotificationMgr.ClearLocalNotification(LocalNotificationTypes.TextMessageReceived, new Guid());

            base.OnResume();
        }

        public override void OnDestroyView()
        {
            // Releases the adapter's row views before the list they belong to is disposed.
            _chatsListAdapter.ClearViews();

            _conversationsList.ItemClick -= OnConversationClicked;
            Dispose(_conversationsList);
            Dispose(_emptyTextView);

            base.OnDestroyView();
        }

        public override void OnDestroy()
        {
            base.OnDestroy();

            // The adapter outlives the views, so it is disposed last, after base.OnDestroy.
            Dispose(_chatsListAdapter);
        }

        #endregion

        #region Private Methods

        private void OnNewChatMessageReceived(CEModel.ChatMessage msg)
        {
            // Notifications are cleared only while the fragment is resumed. Between start and
            // resume the list still refreshes, but the notification stays.
            if (IsResumed)
            {
                CareTouchCommunicationService.Instance.NotificationMgr.ClearLocalNotification(LocalNotificationTypes.TextMessageReceived, new Guid());
            }
            UpdateFragmentUI();
        }

        private void OnUpdatedUserInformationReceived(CEModel.GetUsersResponse usersResponse)
        {
            UpdateFragmentUI();
        }

        private void OnConversationClicked(Object sender, AdapterView.ItemClickEventArgs args)
        {
            // The click position maps straight to the adapter's conversation row.
            CEModel.ChatMessage chatMessage = _chatsListAdapter.GetConversationAt(args.Position);

            var conversationScreenArgs = new ConversationScreenArguments();
            conversationScreenArgs.UsersInConversation = EventMessageHelper.GetConversationGroup(chatMessage, false);
            conversationScreenArgs.ConversationId = chatMessage.ConversationId;
            conversationScreenArgs.AttachedEvent = _attachedEvent;

            BaseActivity.NavigationMgr.DisplayConversation(conversationScreenArgs);
        }

        private void OnChatSyncReceived(CEModel.SyncMessagesResponse chatSync)
        {
            UpdateFragmentUI();
        }

        #endregion
    }
}
