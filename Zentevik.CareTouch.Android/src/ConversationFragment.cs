/*
 * Shows one chat conversation: the message list, a compose bar that can carry one attached event,
 * a header with recipient names and status, and a way into provider notes. OnCreate finds or
 * builds the ChatConversationDetails from JSON arguments. OnStart subscribes to the communication
 * service streams, which are released when the fragment stops, then asks for fresh details,
 * restores any stored draft and refreshes the screen. Outgoing text lives in _pendingMessage,
 * which is stored locally on send and on stop, and is confirmed when a ChatMessageUpdate with the
 * same Id arrives. A temporary conversation takes its real id from that update, from an incoming
 * message or from group details. Read receipts are built differently for servers at version 6 or
 * above.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CareEvent.EventCommunication.Model;
using CareEvent.EventCommunication.Client;
using Zentevik.CareTouch.Business;
using Zentevik.CareTouch.Business.Resources.Resx;
using Zentevik.CareTouch.InfoObjects;
using Zentevik.Platform;
using AlertDialog = Android.App.AlertDialog;
using Android.Content;
using Android.Content.Res;
using Android.OS;
using Android.Provider;
using Android.Runtime;
using Android.Text;
using Android.Views;
using Android.Widget;
using AndroidX.Fragment.App;
using AndroidX.RecyclerView.Widget;
using Zentevik.Platform.Android;
using Newtonsoft.Json;
using Xamarin.Essentials;
using Bundle = Android.OS.Bundle;
using View = Android.Views.View;
using AndroidX.DrawerLayout.Widget;
using ReactiveUI;
using SkiaSharp;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using FragmentManager = AndroidX.Fragment.App.FragmentManager;

namespace Zentevik.CareTouch.Android
{
    using InfoObjects;
    /// <summary>
    /// Reactive fragment bound to ConversationViewModel. OnCreate sets up data and the adapter, and
    /// OnCreateView builds views and the view model. OnStart and OnStop hold the subscriptions and
    /// save the draft, while OnDestroyView and OnDestroy release the views and the adapter.
    /// </summary>
    public class ConversationFragment : CareTouchFragmentReactive<ConversationViewModel>
    {
        /// <summary>
        /// Bundle key under which the conversation id's bytes are handed to ProviderNoteFragment in
        /// DisplayProviderNoteForm.
        /// </summary>
        public const string ConversationIdKey = "ConversationFragment.ConversationIdKey";

        /// <summary>
        /// Shared application state. CurrentlyDisplayedConversationId is set to this conversation
        /// while started and reset to Guid.Empty in OnStop.
        /// </summary>
        private readonly ApplicationState _appState = ApplicationState.Instance;
        /// <summary>
        /// Filled once in OnCreate from RecipientUserIds and passed to read updates, pending
        /// messages and requests. UpdateConversationDetails does not refill it.
        /// </summary>
        private readonly GuidList _recepients = new GuidList();
        private MessageListAdapter _messageListAdapter;

        private LinearLayoutManager _layoutManager;
        private RecyclerView _messagesListView;
        private EditText _composeMessageEditText;
        private ImageButtonEx _sendButton;
        private ImageButton _attachButton;
        private ImageButton _providerNoteButton;
        private LinearLayout _composeMessageLayout;
        private LinearLayout _attachedContentLinearLayout;
        private TextView _attachedContentTextView;
        private ProgressDialogEx _messageProgressDialog;
        private ProgressDialogEx _providerNoteProgressDialog;
        private SimpleDialogFragmentEx _contactsDisplayDialog;
        private ViewGlobalLayoutListener _globalLayoutListener;
        private IMenuItem _callMenuItem;
        private TextView _headerTitleView;
        private ImageView _headerStatusView;

        /// <summary>
        /// Current conversation data. OnStart and UpdateConversationDetails replace it, and its
        /// ConversationId changes when a temporary conversation receives its server id.
        /// </summary>
        private ChatConversationDetails _chatDetails;
        private Guid _currentUserId = Guid.Empty;
        private string _senderName = string.Empty;
        /// <summary>
        /// Draft or in-flight outgoing message; null means there is none. It keeps its Id,
        /// ContentType and Content across CreateOrUpdateCurrentPendingChatMessage calls.
        /// </summary>
        private ChatMessage _pendingMessage;
        /// <summary>
        /// Compared against the RequestId of each provider note locations response in
        /// OnProviderNoteLocationsReceived.
        /// </summary>
        private readonly string _providerNoteRequestId = string.Empty;
        /// <summary>
        /// Event handed in through the screen arguments. OnCreateView attaches it, and OnStop
        /// clears it so a later view recreation does not attach it again.
        /// </summary>
        private EventInfo _preattachedEvent;


        /// <summary>
        /// Reloads messages through GetMessages starting from lastSequenceId, where callers pass -1
        /// for a full refresh. It then sends read receipts, marks local chats read, pushes the list
        /// to the adapter and optionally scrolls to the last item.
        /// </summary>
        private void UpdateConversationWindowUI(bool scrollToBottom = false, long lastSequenceId = -1)
        {
            var messages = CareTouchProvider.Instance.GetMessages(_chatDetails.ConversationId, lastSequenceId);
            // Automatic scrolling only applies to full refreshes the caller did not already ask to
            // scroll. The list scrolls when more messages came back than the adapter holds: with
            // 10 items shown and 12 loaded, it scrolls to the bottom.
            if (!scrollToBottom && lastSequenceId == -1)
            {
                scrollToBottom = messages.Count > _messageListAdapter.ItemCount;
            }

            // On version 6 or above a single Read update is sent for the last message received
            // from others. This happens only when the provider reports no stored last sequence id
            // (-1).
            if (CareTouchCommunicationService.Instance.ServerVersion >= 6)
            {
                if (messages.Count > 0)
                {
                    var currentStoredSequenceId = CareTouchProvider.Instance.GetStoredLastMessageSequenceId();
                    if (currentStoredSequenceId == -1)
                    {
                        var lastMessageReceived = EventMessageHelper.GetLastReceivedMessage(messages, _currentUserId);
                        if (lastMessageReceived != null)
                        {
                            // Addressed by message Id and conversation (GroupId) and sent to every
                            // recipient, with the current user as the sender of the receipt.
                            var readUpdate = new ChatMessageUpdate()
                            {
                                Id = lastMessageReceived.Id,
                                GroupId = lastMessageReceived.ConversationId,
                                SenderId = _currentUserId,
                                UpdateType = MessageStatuses.Read,
                                RecipientIds = _recepients,
                            };
                            CareTouchCommunicationService.Instance.SendMessage(readUpdate);
                        }
                    }
                }
            }
            else
            {
                // For older servers, unread messages from other senders are grouped by sender, and
                // each loaded message is marked Read locally. Example: A sent m1 and m2 and B sent
                // m3, all unread, which gives A→[m1,m2] and B→[m3].
                var updateMessages = new Dictionary<Guid, GuidList>();
                foreach (var message in messages)
                {
                    if (message.SenderId != _currentUserId && message.Status != MessageStatuses.Read)
                    {
                        message.Status = MessageStatuses.Read;
                        if (updateMessages.ContainsKey(message.SenderId))
                        {
                            updateMessages[message.SenderId].Add(message.Id);
                        }
                        else
                        {
                            var messageList = new GuidList();
                            messageList.Add(message.Id);
                            updateMessages[message.SenderId] = messageList;
                        }
                    }
                }
                // One Version 1 update per original sender. RecipientId is the reader (the current
                // user) and SenderId is the author whose messages were read.
                foreach (var updateMessage in updateMessages)
                {
                    var messageUpdate = new ChatMessageUpdate()
                    {
                        Version = 1,
                        MessageIds = updateMessage.Value,
                        RecipientId = _currentUserId,
                        SenderId = updateMessage.Key,
                        UpdateType = MessageStatuses.Read,
                    };
                    CareTouchCommunicationService.Instance.SendMessage(messageUpdate);
                }
            }
            // Runs for both server paths, after any receipts have been sent.
            CareTouchProvider.Instance.SetLocalChatsAsRead(_chatDetails.ConversationId, _currentUserId);

            _messageListAdapter.Update(messages);
            if (scrollToBottom)
            {
                _messagesListView.ScrollToPosition(_messageListAdapter.ItemCount - 1);
            }
        }

        /// <summary>
        /// Syncs the compose bar with _pendingMessage: the send button's state, the text box
        /// content, and whether the attachment row and cancel icon are shown.
        /// </summary>
        private void UpdateNonConversationWindowUI()
        {
            var hasAttachedMessage = _pendingMessage != null && _pendingMessage.ContentType != MessageContentTypes.Default;
            // Text that is only whitespace, for example "   ", leaves send disabled unless an
            // event is attached. OnComposeTextChanged applies the same rule.
            _sendButton.Enabled = !string.IsNullOrEmpty(_composeMessageEditText.Text.Trim()) || hasAttachedMessage;
            // Replacing the text raises AfterTextChanged, so OnComposeTextChanged re-evaluates the
            // send button after this assignment.
            if (_pendingMessage == null)
            {
                _composeMessageEditText.Text = string.Empty;
            }
            else
            {
                _composeMessageEditText.Text = _pendingMessage.Message;
            }

            if (hasAttachedMessage)
            {
                // Content is the Base64 of the parser's binary form of an EventInfo, written by
                // OnEventSelectedToAttach. It is decoded here only to show the event's Text. The
                // cancel icon makes the next OnAttachClicked remove the attachment.
                var eventInfo = Singleton.Parser.GetEventObject(Convert.FromBase64String(_pendingMessage.Content), out _) as EventInfo;
                _attachedContentLinearLayout.Visibility = ViewStates.Visible;
                _attachedContentTextView.Text = eventInfo.Text;
                _attachButton.SetImageResource(Resource.Drawable.ic_cancel_selection_24dp);
            }
            else
            {
                _attachedContentLinearLayout.Visibility = ViewStates.Gone;
                _attachButton.SetImageResource(Resource.Drawable.ic_messages_attach);
            }
        }

        /// <summary>
        /// Header work is deferred to the title view's next global layout pass, because fitting the
        /// display names uses that view. Any earlier listener is disposed first so only one is
        /// pending. It runs again after menu creation, configuration changes and detail reloads.
        /// </summary>
        private void UpdateHeaderUI()
        {
            _globalLayoutListener?.Dispose();
            _globalLayoutListener = new ViewGlobalLayoutListener(_headerTitleView, () =>
            {
                var recipientUsers = _chatDetails.RecipientUsers;
                // A single recipient shows that user's status icon. Group conversations hide it.
                if (recipientUsers.Count == 1)
                {
                    _headerStatusView.Visibility = ViewStates.Visible;
                    var statusResourceId = ResourceHelper.GetUserStatusResource(recipientUsers.First().UserStatus, recipientUsers.First().IsConnected, false);
                    _headerStatusView.SetImageResource(statusResourceId);
                }
                else
                {
                    _headerStatusView.Visibility = ViewStates.Gone;
                }

                if (_callMenuItem != null)
                {
                    // The call item shows only for exactly one recipient with a non-empty Number.
                    // OnOptionsItemSelected relies on this when it takes RecipientUsers.First().
                    _callMenuItem.SetVisible(recipientUsers.Count == 1 && !string.IsNullOrEmpty(recipientUsers.First().Number));
                }

                if (recipientUsers.Count > 0)
                {
                    var displayNames = _chatDetails.UsersDisplayNames;
                    // Passes the display names by ref together with the recipient count, so the
                    // helper can shorten the title to fit the view's width.
                    _headerTitleView.Text = ChatsListAdapter.GetDisplayNameStringToFitView(_headerTitleView, ref displayNames, _recepients.Count);
                }
                else
                {
                    _headerTitleView.Text = AppResx.ConversationFragmentUnknownUser;
                }
            });
            _headerTitleView.ViewTreeObserver.AddOnGlobalLayoutListener(_globalLayoutListener);
        }

        /// <summary>
        /// Creates the draft if it is missing, then overwrites its routing fields, text, Status
        /// (Sending) and timestamp from the current state. Id, ContentType and Content are left as
        /// they were. Called before sending, storing on stop and attaching an event.
        /// </summary>
        private void CreateOrUpdateCurrentPendingChatMessage()
        {
            if (_pendingMessage == null)
            {
                _pendingMessage = new ChatMessage();
            }

            _pendingMessage.ConversationId = _chatDetails.ConversationId;
            _pendingMessage.Message = _composeMessageEditText.Text;
            _pendingMessage.Recipients = _recepients;
            _pendingMessage.SenderId = _currentUserId;
            _pendingMessage.SenderName = _senderName;
            _pendingMessage.Status = MessageStatuses.Sending;
            _pendingMessage.DateTime = DateTimeOffset.Now;
        }

        /// <summary>
        /// Opens ProviderNoteFragment as a temporary fragment. It passes the conversation id bytes
        /// and the serialized locations response, and requires the host activity to be
        /// CareTouchMainActivity.
        /// </summary>
        private void DisplayProviderNoteForm(GetProviderNoteLocationsResponse providerNoteLocationsResponse)
        {
            var bundle = new Bundle();
            bundle.PutByteArray(ConversationIdKey, _chatDetails.ConversationId.ToByteArray());
            bundle.PutByteArray("ConversationFragment.ProviderNoteLocationsKey", Singleton.Parser.GetEventObjectBinary(providerNoteLocationsResponse, false));
            var fragment = new ProviderNoteFragment()
            {
                Arguments = bundle
            };
            ((CareTouchMainActivity)Activity).NavigationMgr.DisplayTemporaryFragment(fragment);
        }

        /// <summary>
        /// On servers below version 6, or while the conversation is temporary, there is no server
        /// conversation to query, so the recipients are requested instead; the answer arrives in
        /// OnUserUpdateReceived. Otherwise conversation details are requested by id.
        /// </summary>
        private void RequestLatestConversationDetails()
        {
            if (CareTouchCommunicationService.Instance.ServerVersion < 6 || _chatDetails.IsTemporary)
            {
                var request = new GetUsersRequest()
                {
                    RequestType = UsersRequestTypes.GetSelectedUsers,
                    SelectedUsers = _recepients,
                };
                CareTouchCommunicationService.Instance.SendMessage(request);
                return;
            }

            var genericRequest = new GenericRequest()
            {
                RequestType = GenericRequestTypes.GetConversationDetails,
                Id = _chatDetails.ConversationId
            };

            CareTouchCommunicationService.Instance.SendMessage(genericRequest);
        }

        /// <summary>
        /// Reloads the details from the local provider and pushes them to the adapter, the header
        /// and any open contacts dialog. Callers use it after user, group, sync or conversation id
        /// changes.
        /// </summary>
        private void UpdateConversationDetails()
        {
            // Update our copy incase one of the other users has changed their name.
            _chatDetails = CareTouchProvider.Instance.GetConversationDetails(_chatDetails.ConversationId, AuthenticationMgr.Instance.UserId);
            _messageListAdapter.SetChatDetails(_chatDetails);

            if (_appState.CurrentlyDisplayedConversationId != _chatDetails.ConversationId)
            {
                // If it change then update the app state so we don't get notifications.
                _appState.CurrentlyDisplayedConversationId = _chatDetails.ConversationId;
                CareTouchCommunicationService.Instance.NotificationMgr.ClearLocalNotification(LocalNotificationTypes.Chat, _chatDetails.ConversationId);
            }

            UpdateHeaderUI();
            // Refreshes the open contacts dialog's list in place from UsersInConversation.
            if (_contactsDisplayDialog != null)
            {
                var userList = _chatDetails.UsersInConversation.Values.ToList();
                ((EventUserListAdapter)_contactsDisplayDialog.RecyclerAdapter).Set(userList);
            }
        }

        /// <summary>
        /// Resolves the conversation from the JSON arguments stored under
        /// "IntentKeys.JsonSerializedArguments". An empty id is looked up from the user set. If no
        /// stored details exist, new ones are built, marked temporary on version 6 or above so the
        /// server can assign the real id later.
        /// </summary>
        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            _currentUserId = AuthenticationMgr.Instance.UserId;
            _senderName = AuthenticationMgr.Instance.DisplayName;

            var arguments = JsonConvert.DeserializeObject<ConversationScreenArguments>(Arguments.GetString("IntentKeys.JsonSerializedArguments"));
            if (arguments.ConversationId == Guid.Empty)
            {
                arguments.ConversationId = CareTouchProvider.Instance.GetConversationId(arguments.UsersInConversation);
            }

            _chatDetails = CareTouchProvider.Instance.GetConversationDetails(arguments.ConversationId, AuthenticationMgr.Instance.UserId);
            if (_chatDetails == null)
            {
                if (arguments.ConversationId == Guid.Empty)
                {
                    arguments.ConversationId = Guid.NewGuid();
                }
                _chatDetails = new ChatConversationDetails(AuthenticationMgr.Instance.UserId)
                {
                    ConversationId = arguments.ConversationId,
                    IsTemporary = CareTouchCommunicationService.Instance.ServerVersion >= 6,
                };
                // With users given, known users are loaded from the provider and the current user
                // is added if absent, so the details always include the viewer.
                if (arguments.UsersInConversation.Count != 0)
                {
                    _chatDetails.UsersInConversation = CareTouchProvider.Instance.GetSelectedUsers(arguments.UsersInConversation);
                    if (!_chatDetails.UsersInConversation.ContainsKey(_chatDetails.CurrentUserId))
                    {
                        _chatDetails.UsersInConversation[_chatDetails.CurrentUserId] = new EventUser { Id = _chatDetails.CurrentUserId };
                    }

                    // If the provider knows fewer or more of the other users than were requested,
                    // every requested id gets an unknown-user placeholder instead. For example, 3
                    // requested others against 2 known replaces the whole dictionary, keyed only
                    // by the argument ids.
                    if (arguments.UsersInConversation.Count(x => x != _currentUserId) != _chatDetails.UsersInConversation.Keys.Count(x => x != _currentUserId))
                    {
                        var unknownString = AppResx.ConversationFragmentUnknownUser;
                        _chatDetails.UsersInConversation = arguments.UsersInConversation.ToDictionary(
                            x => x,
                            x => new EventUser { Id = x, DisplayName = unknownString });
                    }

                    // make local copy so we know what users are in this conversation
                    CareTouchProvider.Instance.StoreConversationDetails(_chatDetails);
                }
            }

            _preattachedEvent = arguments.AttachedEvent;

            // Recipients and the adapter are set up here, so they survive view recreation. The
            // adapter is disposed only in OnDestroy.
            _recepients.AddRange(_chatDetails.RecipientUserIds);
            _messageListAdapter = new MessageListAdapter(this);
            _messageListAdapter.SetChatDetails(_chatDetails);
        }

        /// <summary>
        /// Inflates the layout and the custom header, finds the views, and wires handlers that
        /// OnDestroyView unhooks in mirror order. It also builds both progress dialogs, applies any
        /// preattached event once the views exist, and creates the view model whose bindings drive
        /// button and compose bar visibility.
        /// </summary>
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = InflateWithLightTheme(Resource.Layout.fragment_conversation, container);

            // Replace header view to include custom elements (ie. name and status)
            var customHeader = LayoutInflater.From(Activity).Inflate(Resource.Layout.header_conversation_view, null);
            SetCustomHeaderView(customHeader);

            _headerStatusView = CustomHeaderView.FindViewById<ImageView>(Resource.Id.conversation_status_view);
            _headerTitleView = CustomHeaderView.FindViewById<TextView>(Resource.Id.conversation_title_view);

            _messagesListView = view.FindViewById<RecyclerView>(Resource.Id.messages_list_conversation);
            _composeMessageEditText = view.FindViewById<EditText>(Resource.Id.compose_message_edit_text);
            _composeMessageEditText.Hint = AppResx.ConversationFragmentEditViewComposeHint;
            _sendButton = view.FindViewById<ImageButtonEx>(Resource.Id.send_button);
            _attachButton = view.FindViewById<ImageButton>(Resource.Id.attach_button);
            _providerNoteButton = view.FindViewById<ImageButton>(Resource.Id.ProviderNoteButton);
            _attachedContentLinearLayout = view.FindViewById<LinearLayout>(Resource.Id.AttachedContentLinearLayout);
            _attachedContentTextView = view.FindViewById<TextView>(Resource.Id.AttachedContentTextView);
            _composeMessageLayout = view.FindViewById<LinearLayout>(Resource.Id.compose_message_layout);

            _messagesListView.SetAdapter(_messageListAdapter);
            _composeMessageEditText.AfterTextChanged += OnComposeTextChanged;
            _sendButton.Click += OnSendClicked;
            _attachButton.Click += OnAttachClicked;
            _providerNoteButton.Click += OnProviderNoteClicked;
            CustomHeaderView.Click += OnDisplayAllUsersInConversation;

            _layoutManager = new LinearLayoutManager(Activity);
            // Anchors the list to the bottom so short conversations sit next to the compose bar.
            _layoutManager.StackFromEnd = true;
            _messagesListView.SetLayoutManager(_layoutManager);
            _messageListAdapter.SetLayoutManager(_layoutManager);

            var permissions = AuthenticationMgr.Instance.Permissions;
            // Provider notes are hidden on servers below version 4 or without the ProviderNoting
            // permission. The view model binding below also sets this button's visibility.
            if (CareTouchCommunicationService.Instance.ServerVersion < 4 || !permissions.HasFlag(UserPermissions.ProviderNoting))
            {
                _providerNoteButton.Visibility = ViewStates.Gone;
            }

            _messageProgressDialog = new ProgressDialogEx(Activity, 5000);
            _messageProgressDialog.SetTitle(AppResx.EventDetailsActivityProgressDialogTitle);
            _messageProgressDialog.SetMessage(AppResx.EventDetailsActivityProgressDialogDetails);
            _messageProgressDialog.Dismissed += OnMessageDialogDismissed;

            _providerNoteProgressDialog = new ProgressDialogEx(Activity, 5000);
            _providerNoteProgressDialog.SetTitle(AppResx.EventDetailsActivityProgressDialogTitle);
            _providerNoteProgressDialog.SetMessage(AppResx.EventDetailsActivityProgressDialogDetails);
            _providerNoteProgressDialog.Dismissed += OnProviderNoteDialogDismissed;

            // Must come after the views are found, because attaching refreshes the compose bar
            // through UpdateNonConversationWindowUI.
            if (_preattachedEvent != null)
            {
                OnEventSelectedToAttach(_preattachedEvent);
            }

            HasOptionsMenu = true;

            // A new view model is made per view creation. Its bindings are disposed with
            // ViewModel.Disposables when OnDestroyView disposes it.
            ViewModel = new ConversationViewModel();

            this.OneWayBind(ViewModel, vm => vm.IsProviderNotesButtonVisible, view => view._providerNoteButton.Visibility, value => value ? ViewStates.Visible : ViewStates.Gone)
            .DisposeWith(ViewModel.Disposables);

            this.OneWayBind(ViewModel, vm => vm.IsAttachEventsButtonVisible, view => view._attachButton.Visibility, value => value ? ViewStates.Visible : ViewStates.Gone)
            .DisposeWith(ViewModel.Disposables);

            this.OneWayBind(ViewModel, vm => vm.IsMessagingBarVisible, view => view._composeMessageLayout.Visibility, value => value ? ViewStates.Visible : ViewStates.Gone)
            .DisposeWith(ViewModel.Disposables);

            return view;
        }

        /// <summary>
        /// A temporary conversation may have been created on the server while this fragment was
        /// stopped. If the provider now has non-temporary details for the same users, they replace
        /// the local ones before subscribing.
        /// </summary>
        public override void OnStart()
        {
            base.OnStart();

            if (_chatDetails.IsTemporary)
            {
                var existingChatDetails = CareTouchProvider.Instance.GetConversationDetails(_chatDetails.UserIds, AuthenticationMgr.Instance.UserId);
                if (existingChatDetails != null && !existingChatDetails.IsTemporary)
                {
                    _chatDetails = existingChatDetails;
                }
            }
            _appState.CurrentlyDisplayedConversationId = _chatDetails.ConversationId;

            // Each subscription is disposed with OnStopDisposables, so handlers run only between
            // OnStart and OnStop.
            CareTouchCommunicationService.Instance.ChatMessageReceived.Subscribe(OnNewChatMessageReceived).DisposeWith(OnStopDisposables);
            CareTouchCommunicationService.Instance.ChatMessageUpdateReceived.Subscribe(OnChatMessageUpdateReceived).DisposeWith(OnStopDisposables);
            CareTouchCommunicationService.Instance.GetUsersResponseReceived.Subscribe(OnUserUpdateReceived).DisposeWith(OnStopDisposables);
            CareTouchCommunicationService.Instance.ProviderNoteLocationsReceived.Subscribe(OnProviderNoteLocationsReceived).DisposeWith(OnStopDisposables);
            CareTouchCommunicationService.Instance.EventStatusUpdateReceived.Subscribe(OnEventStatusUpdateReceived).DisposeWith(OnStopDisposables);
            CareTouchCommunicationService.Instance.GroupDetailsResponseReceived.Subscribe(OnGroupDetailsReceived).DisposeWith(OnStopDisposables);
            CareTouchCommunicationService.Instance.ChatSyncResponseReceived.Subscribe(OnChatSyncReceived).DisposeWith(OnStopDisposables);
            CareTouchCommunicationService.Instance.AuthenticationResponseReceived.Subscribe(OnAuthResponseReceived).DisposeWith(OnStopDisposables);
            CareTouchCommunicationService.Instance.ConnectionStatusChanged.Subscribe(OnConnectionStatusChanged).DisposeWith(OnStopDisposables);

            RequestLatestConversationDetails();
            CareTouchCommunicationService.Instance.NotificationMgr.ClearLocalNotification(LocalNotificationTypes.Chat, _chatDetails.ConversationId);

            var pendingMessage = CareTouchProvider.Instance.GetPendingMessage(_chatDetails.ConversationId);
            // When both an in-memory and a stored draft exist, the in-memory object keeps its
            // attachment but takes the stored Id and text.
            if (_pendingMessage != null && pendingMessage != null)
            {
                _pendingMessage.Id = pendingMessage.Id;
                _pendingMessage.Message = pendingMessage.Message;
            }
            else if (_pendingMessage == null || CareTouchProvider.Instance.GetMessage(_pendingMessage.Id) != null)
            {
                // If we don't have one then pickup any stored one, 
                // if we do have one and it is in the database then it is a sent message waiting to be confirmed 
                // so pickup any new one. If we do have one and it is not in the database then it is waiting to be
                // saved so don't pickup new one yet... unless we already had one.
                _pendingMessage = pendingMessage;
            }

            // A full refresh from sequence -1, followed by the compose bar.
            UpdateConversationWindowUI(false, -1);
            UpdateNonConversationWindowUI();
        }

        /// <summary>
        /// Clears the displayed conversation and dismisses the send dialog as Success, so
        /// OnMessageDialogDismissed shows nothing. It then closes the contacts dialog, allowing
        /// state loss, and stores the current draft.
        /// </summary>
        public override void OnStop()
        {
            base.OnStop();
            _appState.CurrentlyDisplayedConversationId = Guid.Empty;
            _messageProgressDialog.Dismiss(DialogDismissStatuses.Success);

            if (_contactsDisplayDialog != null)
            {
                _contactsDisplayDialog.DismissAllowingStateLoss();
            }

            _preattachedEvent = null;
            CreateOrUpdateCurrentPendingChatMessage();
            // Passed by ref, so the provider may replace the draft reference.
            CareTouchProvider.Instance.StoreChatMessage(ref _pendingMessage, AuthenticationMgr.Instance.UserId);
        }

        /// <summary>
        /// Disposes the view model and its bindings, unhooks every handler added in OnCreateView,
        /// and disposes the Java-backed views and dialogs. The adapter, which outlives the view, is
        /// detached from the layout manager before that manager is disposed.
        /// </summary>
        public override void OnDestroyView()
        {
            ViewModel.Dispose();
            _composeMessageEditText.AfterTextChanged -= OnComposeTextChanged;
            _sendButton.Click -= OnSendClicked;
            _attachButton.Click -= OnAttachClicked;
            _providerNoteButton.Click -= OnProviderNoteClicked;
            CustomHeaderView.Click -= OnDisplayAllUsersInConversation;
            _messageProgressDialog.Dismissed -= OnMessageDialogDismissed;
            _providerNoteProgressDialog.Dismissed -= OnProviderNoteDialogDismissed;

            if (_globalLayoutListener != null)
            {
                Dispose(_globalLayoutListener);
                _globalLayoutListener = null;
            }

            _messageListAdapter.SetLayoutManager(null);
            Dispose(_messagesListView);
            Dispose(_composeMessageEditText);
            Dispose(_sendButton);
            Dispose(_attachButton);
            Dispose(_providerNoteButton);
            Dispose(_attachedContentLinearLayout);
            Dispose(_attachedContentTextView);
            Dispose(_messageProgressDialog);
            Dispose(_providerNoteProgressDialog);
            Dispose(_layoutManager);

            Dispose(_headerStatusView);
            Dispose(_headerTitleView);
            if (_callMenuItem != null)
            {
                Dispose(_callMenuItem);
            }

            base.OnDestroyView();
        }

        /// <summary>
        /// Strips any attachment before the final store, so only the text draft persists past
        /// destruction. Then it releases the contacts dialog and the adapter.
        /// </summary>
        public override void OnDestroy()
        {
            if (_pendingMessage != null)
            {
                _pendingMessage.ContentType = MessageContentTypes.Default;
                _pendingMessage.Content = string.Empty;
                CareTouchProvider.Instance.StoreChatMessage(ref _pendingMessage, AuthenticationMgr.Instance.UserId);
            }

            if (_contactsDisplayDialog != null)
            {
                Dispose(_contactsDisplayDialog);
            }

            Dispose(_messageListAdapter);
            base.OnDestroy();
        }

        /// <summary>
        /// Captures the call item and reruns UpdateHeaderUI, because the call item's visibility can
        /// only be set once the item exists.
        /// </summary>
        public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
            inflater.Inflate(Resource.Menu.menu_view_event, menu);
            _callMenuItem = menu.FindItem(Resource.Id.menu_item_call);
            _callMenuItem.SetTitle(AppResx.EventDetailsActivityButtonCallback);
            UpdateHeaderUI();
            base.OnCreateOptionsMenu(menu, inflater);
        }

        /// <summary>
        /// Calls the single recipient's number. The menu item is visible only when there is exactly
        /// one recipient with a number.
        /// </summary>
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item.ItemId == Resource.Id.menu_item_call)
            {
                var firstUser = _chatDetails.RecipientUsers.First();
                VoiceCommunicationHelper.StartVoiceCall(BaseActivity, firstUser.Number);
                return true;
            }

            return base.OnOptionsItemSelected(item);
        }

        /// <summary>
        /// A new configuration can change the header width, so the title is fitted again.
        /// </summary>
        public override void OnConfigurationChanged(Configuration newConfig)
        {
            base.OnConfigurationChanged(newConfig);
            UpdateHeaderUI();
        }

        /// <summary>
        /// The draft is stored with its local conversation id before sending. For a temporary
        /// conversation, the sent object's ConversationId is cleared to Guid.Empty after storing.
        /// The progress dialog ends when OnChatMessageUpdateReceived sees this Id, or on a timeout
        /// or connection failure.
        /// </summary>
        private void OnSendClicked(object sender, EventArgs args)
        {
            CreateOrUpdateCurrentPendingChatMessage();
            CareTouchProvider.Instance.StoreChatMessage(ref _pendingMessage, AuthenticationMgr.Instance.UserId);
            if (_chatDetails.IsTemporary)
            {
                _pendingMessage.ConversationId = Guid.Empty;
            }

            CareTouchCommunicationService.Instance.SendMessage(_pendingMessage);
            _messageProgressDialog.Start();
        }

        /// <summary>
        /// Toggles the attachment. With none, it opens the event picker, which reports back to
        /// OnEventSelectedToAttach. With one, it drops the content and keeps the typed text.
        /// </summary>
        private void OnAttachClicked(object sender, EventArgs args)
        {
            if (_pendingMessage == null || _pendingMessage.ContentType == MessageContentTypes.Default)
            {
                ((CareTouchMainActivity)Activity).NavigationMgr.DisplaySelectEventFragment(OnEventSelectedToAttach);
                return;
            }

            _pendingMessage.ContentType = MessageContentTypes.Default;
            _pendingMessage.Content = string.Empty;
            _pendingMessage.Message = _composeMessageEditText.Text;
            UpdateNonConversationWindowUI();
        }

        /// <summary>
        /// The dialog starts before the request is sent. The reply is handled in
        /// OnProviderNoteLocationsReceived, and failures surface through
        /// OnProviderNoteDialogDismissed.
        /// </summary>
        private void OnProviderNoteClicked(object sender, EventArgs args)
        {
            var request = new GetProviderNoteLocationsRequest
            {
                Recepients = _recepients,
            };
            _providerNoteProgressDialog.Start();
            CareTouchCommunicationService.Instance.SendMessage(request);
        }

        /// <summary>
        /// Same enable rule as UpdateNonConversationWindowUI: non-blank text or an attached event.
        /// </summary>
        private void OnComposeTextChanged(object sender, AfterTextChangedEventArgs e)
        {
            var hasAttachedMessage = _pendingMessage != null && _pendingMessage.ContentType != MessageContentTypes.Default;
            _sendButton.Enabled = !string.IsNullOrWhiteSpace(_composeMessageEditText.Text) || hasAttachedMessage;
        }

        /// <summary>
        /// Ignores messages for other conversations. It adopts a non-empty differing conversation
        /// id, which is how a temporary id is replaced. Replies to GetMessageDetails update that
        /// single entry without receipts or scrolling, while other messages trigger a refresh from
        /// their sequence id with scrolling.
        /// </summary>
        private void OnNewChatMessageReceived(ChatMessage newMessage)
        {
            if (newMessage == null || !EventMessageHelper.DoesMessageBelongToConversation(_chatDetails, newMessage))
            {
                return;
            }

            if (_chatDetails.ConversationId != newMessage.ConversationId &&
                newMessage.ConversationId != Guid.Empty)
            {
                _chatDetails.ConversationId = newMessage.ConversationId;
                UpdateConversationDetails();
            }

            if (StringHelper.IsEqual(newMessage.RequestId, "GenericRequest.GetMessageDetails"))
            {
                _messageListAdapter.Update(new ChatMessageList { newMessage });
                return;
            }

            UpdateConversationWindowUI(true, newMessage.SequenceId);
        }

        /// <summary>
        /// On version 6 or above, Read updates sent by this user are skipped. An update whose Id
        /// matches the draft confirms the send: a temporary conversation takes GroupId as its real
        /// id, and the draft is cleared if the send dialog is still showing. Otherwise the draft is
        /// refreshed and given a new Id so it stays separate from the confirmed message.
        /// </summary>
        private void OnChatMessageUpdateReceived(ChatMessageUpdate messageUpdate)
        {
            if (CareTouchCommunicationService.Instance.ServerVersion >= 6)
            {
                if (messageUpdate.SenderId == _currentUserId && messageUpdate.UpdateType == MessageStatuses.Read)
                {
                    return;
                }
            }

            var needUIUpdate = false;

            if (_pendingMessage != null)
            {
                if (messageUpdate.Id.Equals(_pendingMessage.Id))
                {
                    if (_chatDetails.IsTemporary)
                    {
                        _chatDetails.ConversationId = messageUpdate.GroupId;
                        _chatDetails.IsTemporary = false;
                        CareTouchProvider.Instance.StoreConversationDetails(_chatDetails);
                        UpdateConversationDetails();
                    }

                    needUIUpdate = true;
                    if (_messageProgressDialog.IsShowing)
                    {
                        _pendingMessage = null;
                        UpdateNonConversationWindowUI();
                        _messageProgressDialog.Dismiss(DialogDismissStatuses.Success);
                    }
                    else
                    {
                        CreateOrUpdateCurrentPendingChatMessage();
                        _pendingMessage.Id = Guid.NewGuid();
                    }
                }
            }

            // Finds the lowest sequence id among the listed messages in this conversation. Ids
            // mapping to sequences 40 and 37 refresh from 37. If none match, the value stays at
            // long.MaxValue and nothing is refreshed.
            var refreshSequenceId = long.MaxValue;
            foreach (var messageId in messageUpdate.MessageIds)
            {
                var message = CareTouchProvider.Instance.GetMessage(messageId);
                if (message != null && message.ConversationId == _chatDetails.ConversationId && refreshSequenceId > message.SequenceId)
                {
                    refreshSequenceId = message.SequenceId;
                }
            }
            if (refreshSequenceId != long.MaxValue)
            {
                // A reload is needed after a confirmed send or on older servers. Otherwise only
                // the status of the listed messages changes in the adapter.
                if (needUIUpdate || CareTouchCommunicationService.Instance.ServerVersion < 6)
                {
                    UpdateConversationWindowUI(needUIUpdate, refreshSequenceId);
                }
                else
                {
                    _messageListAdapter.UpdateChatMessageStatus(messageUpdate);
                }
            }
        }

        /// <summary>
        /// Re-renders only the visible messages whose attached provider note is the updated event.
        /// </summary>
        private void OnEventStatusUpdateReceived(EventStatusUpdate eventUpdate)
        {
            foreach (var message in _messageListAdapter.GetVisibleMessages())
            {
                if (eventUpdate.EventId == message.AttachedProviderNoteId)
                {
                    _messageListAdapter.Update(new ChatMessageList { message });
                }
            }
        }

        /// <summary>
        /// Reloads details only if the response mentions at least one recipient.
        /// </summary>
        private void OnUserUpdateReceived(GetUsersResponse usersResponse)
        {
            if (usersResponse.Users.Any(x => _recepients.Contains(x.Id)))
            {
                UpdateConversationDetails();
            }
        }

        /// <summary>
        /// A matching group id means its details changed. For a temporary conversation, the
        /// provider is asked again for the id of this user set. If the id changed, both the details
        /// and the messages are reloaded under the new id.
        /// </summary>
        private void OnGroupDetailsReceived(GroupDetailsResponse groupDetails)
        {
            if (_chatDetails.ConversationId == groupDetails.GroupId)
            {
                UpdateConversationDetails();
                return;
            }

            if (_chatDetails.IsTemporary)
            {
                var convertedConversationId = CareTouchProvider.Instance.GetConversationId(_chatDetails.UserIds);
                if (_chatDetails.ConversationId != convertedConversationId)
                {
                    _chatDetails.ConversationId = convertedConversationId;
                    UpdateConversationDetails();

                    UpdateConversationWindowUI(false, -1);
                }
            }
        }

        /// <summary>
        /// A sync can change both users and messages, so both are reloaded from the provider.
        /// </summary>
        private void OnChatSyncReceived(SyncMessagesResponse response)
        {
            UpdateConversationDetails();
            UpdateConversationWindowUI(false, -1);
        }

        /// <summary>
        /// After a successful authentication, conversation details are requested again.
        /// </summary>
        private void OnAuthResponseReceived(EventAuthenticationResponse authResponse)
        {
            if (authResponse.Result.Result == EventResults.Success)
            {
                RequestLatestConversationDetails();
            }
        }

        /// <summary>
        /// Success and NoLocation both open the provider note form. If a stored provider note draft
        /// exists, the user chooses to restore it or discard it, and discarding deletes the stored
        /// message before the form opens. Any other result dismisses as Failed with the server's
        /// text.
        /// </summary>
        private void OnProviderNoteLocationsReceived(GetProviderNoteLocationsResponse response)
        {
            if (StringHelper.IsEqual(response.RequestId, _providerNoteRequestId))
            {
                if (response.Result.Result == EventResults.Success || response.Result.Result == EventResults.NoLocation)
                {
                    _providerNoteProgressDialog.Dismiss(DialogDismissStatuses.Success);
                    var pendingProviderNoteChat = CareTouchProvider.Instance.GetPendingProviderNoteMessage(_chatDetails.ConversationId);
                    if (pendingProviderNoteChat == null)
                    {
                        DisplayProviderNoteForm(response);
                    }
                    else
                    {
                        var clearDialogArgs = new SimpleDialogFragmentArgs()
                        {
                            TitleString = ViewModel.ConversationFragmentProviderNoteContinueTitle,
                            MessageString = ViewModel.ConversationFragmentProviderNoteContinueMessage,
                            PositiveButtonString = ViewModel.ConversationFragmentProviderNoteContinueRestore,
                            NegativeButtonString = ViewModel.ConversationFragmentProviderNoteContinueDiscard
                        };
                        var dialog = new SimpleDialogFragmentEx(clearDialogArgs);
                        dialog.SetNegativeHandler((obj, e) =>
                        {
                            CareTouchProvider.Instance.DeleteChatMessage(pendingProviderNoteChat.Id);
                            DisplayProviderNoteForm(response);
                        });
                        dialog.SetPositiveHandler((obj, e) =>
                        {
                            DisplayProviderNoteForm(response);
                        });
                        dialog.Show(ParentFragmentManager, "SimpleDialogFragmentEx");
                    }
                }
                else
                {
                    _providerNoteProgressDialog.Dismiss(DialogDismissStatuses.Failed, response.Result.ResultText);
                }
            }
        }

        /// <summary>
        /// Success needs no dialog. On timeout the draft gets a new Id, so a late confirmation of
        /// the timed-out send no longer matches it and a retry goes out as a distinct message.
        /// </summary>
        private void OnMessageDialogDismissed(object sender, DismissedStatusEventArgs args)
        {
            switch (args.Status)
            {
                case DialogDismissStatuses.Timeout:
                    var timeoutDialog = new SimpleDialogFragmentEx(
                        ViewModel.ApplicationError,
                        ViewModel.ErrorsNoResponse,
                        ViewModel.ApplicationOk);
                    timeoutDialog.Show(ParentFragmentManager, "SimpleDialogFragmentEx");

                    if (_pendingMessage != null)
                    {
                        _pendingMessage.Id = Guid.NewGuid();
                    }
                    break;

                case DialogDismissStatuses.Failed:
                    var failedDialog = new SimpleDialogFragmentEx(
                        ViewModel.ApplicationError,
                        ViewModel.ErrorsUnableToSend,
                        ViewModel.ApplicationOk);
                    failedDialog.Show(ParentFragmentManager, "SimpleDialogFragmentEx");
                    break;
            }
        }

        /// <summary>
        /// Text from a server result is shown as it is. Without text, the generic message depends
        /// on status, and Failed means no locations were found.
        /// </summary>
        private void OnProviderNoteDialogDismissed(object sender, DismissedStatusEventArgs args)
        {
            if (string.IsNullOrEmpty(args.DismissText))
            {
                switch (args.Status)
                {
                    case DialogDismissStatuses.Timeout:
                        var timeoutDialog = new SimpleDialogFragmentEx(
                            ViewModel.ApplicationError,
                            ViewModel.ErrorsNoResponse,
                            ViewModel.ApplicationOk);
                        timeoutDialog.Show(ParentFragmentManager, "SimpleDialogFragmentEx");
                        break;

                    case DialogDismissStatuses.Failed:
                        var failedDialog = new SimpleDialogFragmentEx(
                            ViewModel.ApplicationError,
                            ViewModel.ErrorsNoLocationsFound,
                            ViewModel.ApplicationOk);
                        failedDialog.Show(ParentFragmentManager, "SimpleDialogFragmentEx");
                        break;
                }
            }
            else
            {
                var specificErrorDialog = new SimpleDialogFragmentEx(
                    ViewModel.ApplicationError,
                    args.DismissText,
                    ViewModel.ApplicationOk);
                specificErrorDialog.Show(ParentFragmentManager, "SimpleDialogFragmentEx");
            }
        }

        /// <summary>
        /// An unhealthy or failed connection dismisses both progress dialogs as Failed, which
        /// raises their error dialogs.
        /// </summary>
        private void OnConnectionStatusChanged(ConnectionUpdateArgs args)
        {
            if (args.Status == ConnectionStatuses.Unhealthy || args.Status == ConnectionStatuses.Error)
            {
                _messageProgressDialog.Dismiss(DialogDismissStatuses.Failed);
                _providerNoteProgressDialog.Dismiss(DialogDismissStatuses.Failed);
            }
        }

        /// <summary>
        /// Marks the draft as carrying an event and stores the event's binary form as Base64 in
        /// Content. For servers below version 5, the passed EventInfo's Version is set to 3.1
        /// before serializing.
        /// </summary>
        private void OnEventSelectedToAttach(EventInfo eventInfo)
        {
            CreateOrUpdateCurrentPendingChatMessage();
            _pendingMessage.ContentType = MessageContentTypes.AttachedEvent;
            if (CareTouchCommunicationService.Instance.ServerVersion < 5)
            {
                eventInfo.Version = 3.1;
            }
            _pendingMessage.Content = Convert.ToBase64String(Singleton.Parser.GetEventObjectBinary(eventInfo, false));
            UpdateNonConversationWindowUI();
        }

        /// <summary>
        /// Lists the recipients in a dialog. The reference is kept so UpdateConversationDetails can
        /// refresh the list and OnStop and OnDestroy can close it.
        /// </summary>
        private void OnDisplayAllUsersInConversation(object sender, EventArgs args)
        {
            var eventUserList = new EventUserListAdapter(BaseActivity);
            eventUserList.Set(_chatDetails.RecipientUsers.ToList());
            _contactsDisplayDialog = new SimpleDialogFragmentEx(
                ViewModel.ContactsFragmentTitle,
                string.Empty,
                ViewModel.ApplicationOk);
            _contactsDisplayDialog.Dismissed += OnContactsDialogDismissed;
            _contactsDisplayDialog.RecyclerAdapter = eventUserList;
            _contactsDisplayDialog.Show(ParentFragmentManager, "SimpleDialogFragmentEx");
        }

        /// <summary>
        /// Clears the field only if it still refers to this dialog, so dismissing an older dialog
        /// does not drop a newer one.
        /// </summary>
        private void OnContactsDialogDismissed(object sender, EventArgs e)
        {
            var simpleDialog = (SimpleDialogFragmentEx)sender;
            simpleDialog.Dismissed -= OnContactsDialogDismissed;
            if (_contactsDisplayDialog == simpleDialog)
            {
                _contactsDisplayDialog = null;
            }
        }
    }
}
