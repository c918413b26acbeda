/*
 * Simulates a server connection for demo mode, with no network traffic, by raising the same events
 * a real connection would. Start starts a timer built with a 10 000 ms value and then calls
 * MaintainConnection, which the timer callback also calls. The first call raises an Open status
 * and a lockdown access response. Later calls count down three counters to emit random events,
 * chat traffic and lab results, then raise a ping. SendMessage queues each outgoing request onto a
 * thread pool queue, where canned replies from CareTouchDemoDataMgr are built and delivered
 * through BroadcastReceivedMessage. The user's status, the delegate, the cached delegate list and
 * the unread chats are shared between the timer path and the queued path; Dispose resets part of
 * that state and raises Closed.
 */
using System;
using Zentevik.Platform;
using CareEvent.EventCommunication.Client;
using CareEvent.EventCommunication.Model;
using ReactiveUI;
using System.Net.Sockets;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;
using Zentevik.CareTouch.InfoObjects;

namespace Zentevik.CareTouch.Business
{
    public class CareTouchDemoCommunicationMgr : ICommunicationMgr, IDisposable
    {
        public string Hostname { get { return _hostname; } }
        public int Port { get { return _port; } }
        /// <summary>
        /// Hard-wired to true, so callers can tell this manager apart from a live connection.
        /// </summary>
        public bool IsDemoMode { get { return true; } }
        public bool ValidatePingResponse
        {
            get { return _validatePingResponse; }
            set { _validatePingResponse = value; }
        }
        public event EventHandler<GenericEventArgs<IEventMessage>> MessageReceived;
        public event EventHandler<ConnectionUpdateArgs> ConnectionStatusChanged;
        public event EventHandler<EventArgs> PingResponseReceived;
        /// <summary>
        /// Empty accessors discard every handler, so this event and the two with the same accessor
        /// form below never reach a subscriber.
        /// </summary>
        public event EventHandler<StringEventArgs> InvalidMessageReceived { add { } remove { } }
        public event EventHandler<EventArgs> NetworkPacketReceived;
        public event EventHandler<GenericEventArgs<X509Certificate, SslPolicyErrors, X509Chain>> SllPolicyErrorOccurred { add { } remove { } }
        public event EventHandler<ConnectionUpdateArgs> DisconnectNotificationAnnounced{ add { } remove { } }
        private readonly string _hostname = string.Empty;
        private readonly int _port;
        private EventUserList _availableDelegates = new EventUserList();
        private readonly EventUserSettingsResponse _currentUserSettings = new EventUserSettingsResponse();
        private readonly ChatMessageList _unreadChatMessages = new ChatMessageList();
        private readonly ThreadPoolFunctionQueue _functionQueue = new ThreadPoolFunctionQueue(); // gives responsiveness to sent messages
        private readonly CareTouchDemoDataMgr _demoDataMgr;
        private bool _validatePingResponse = true;
        /// <summary>
        /// Set true by the first MaintainConnection call, which selects the connect branch only
        /// once; Dispose sets it back to false.
        /// </summary>
        private bool _isDemoModeConnected;
        private readonly TimerEx _dataSimulatorTimer;
        // Simulated Data counters
        private int _nextSimulatedEventCountdown = 3;
        /// <summary>
        /// The chat and lab countdowns start later than the event countdown (3), so the three kinds
        /// of simulated traffic first appear on different ticks.
        /// </summary>
        private int _nextSimulatedChatCountdown = 6;
        private int _nextSimulatedLabCountdown = 9;
        private readonly System.Reactive.Disposables.CompositeDisposable _disposables = new System.Reactive.Disposables.CompositeDisposable();
        /// <summary>
        /// Guards _unreadChatMessages, which the queued SendMessage work adds to and the
        /// timer-driven MaintainConnection reads and clears.
        /// </summary>
        private readonly object _lock = new object();

        /// <summary>
        /// Uses a fresh demo data manager and the shared AuthenticationMgr instance.
        /// </summary>
        public CareTouchDemoCommunicationMgr(string hostname, int port) : this(hostname, port, new CareTouchDemoDataMgr(), AuthenticationMgr.Instance)
        {
        }

        public CareTouchDemoCommunicationMgr(string hostname, int port, CareTouchDemoDataMgr demoDataMgr, AuthenticationMgr authMgr)
        {
            _demoDataMgr = demoDataMgr;
            // Starting with no delegate makes AssignmentRequest report hasDelegate false until a
            // UserSettingsUpdate sets one.
            _currentUserSettings.Delegate = null;
            _hostname = hostname;
            _port = port;

            const int demoUpdateTimeInMilliseconds = 10*1000;
            // The timer is only constructed here; Start is what starts it.
            _dataSimulatorTimer = new TimerEx(OnSimulateDataTimer, null, demoUpdateTimeInMilliseconds);

            // WhenAnyValue emits the current Username at once and then on each change. The Do step
            // runs for every value, including the first, and rebuilds the default topology.
            // Skip(1) keeps the Subscribe step from seeing that first value, so
            // SetupDataForNewUser runs only when the username changes later. The subscription ends
            // when Dispose disposes _disposables.
            authMgr.WhenAnyValue(x => x.Username).Do((username) =>
            {
                if (!string.IsNullOrEmpty(username))
                {
                    // A username of "NoNotification" turns off the simulated events and labs that
                    // MaintainConnection would otherwise send.
                    _demoDataMgr.NotificationsIncluded = !StringHelper.IsEqual(username, "NoNotification");
                    _demoDataMgr.CreateDefaultTopology();
                   
                }
            }).Skip(1).Subscribe((username) =>
            {
                if (!string.IsNullOrEmpty(username))
                {
                    _demoDataMgr.IsPerformanceMode = StringHelper.IsEqual(username, "Performance");
                    _demoDataMgr.SetupDataForNewUser();
                }
            }).DisposeWith(_disposables);
        }

        /// <summary>
        /// Calls MaintainConnection directly so the Open status is raised immediately rather than
        /// on the first timer tick.
        /// </summary>
        public void Start()
        {
            if (_dataSimulatorTimer != null)
            {
                _dataSimulatorTimer.Start();
            }

            MaintainConnection();
        }

        /// <summary>
        /// Called once by Start and then by each timer tick. The first call acts as the connect
        /// step; every later call acts as a server heartbeat.
        /// </summary>
        public void MaintainConnection()
        {
            if (!_isDemoModeConnected)
            {
                _isDemoModeConnected = true;
                
                DelegateHelper.Fire(ConnectionStatusChanged, this, new ConnectionUpdateArgs(ConnectionStatuses.Open, ConnectionCloseReasons.Unknown, SocketError.SocketError, string.Empty));

                // The challenge comes from the demo data manager, and the empty EventResult stands
                // for a successful result.
                var lockdownAccessResponse = new EventLockdownAccessResponse(string.Empty, CareTouchInterfaceInfo.PIC_4_2, _demoDataMgr.GenerateChallenge(), new EventResult());
                BroadcastReceivedMessage(lockdownAccessResponse);
            }
            else // ie: already connected but using demoMode to simulate response
            {
                // Each counter is decremented on every call until it reaches 0, and the next call
                // emits. Tracing the starting value 3 over the calls after connect: 3→2, 2→1, 1→0,
                // then the fourth call emits and reloads the counter from
                // GenerateIntervalBetweenEvents.
                if (_nextSimulatedEventCountdown == 0)
                {
                    // Events need the Available status as well as notifications. The counter
                    // reloads either way, so a skipped slot is not retried early.
                    if (_currentUserSettings.UserStatus == UserStatuses.Available && _demoDataMgr.NotificationsIncluded)
                    {
                        var eventInfo = _demoDataMgr.GenerateRandomEvent(DemoEventType.EventInfo, false, true);
                        if (eventInfo != null)
                        {
                            BroadcastReceivedMessage(eventInfo);
                        }
                    }
                    _nextSimulatedEventCountdown = _demoDataMgr.GenerateIntervalBetweenEvents();
                }
                else
                {
                    _nextSimulatedEventCountdown--;
                }

                // The Read updates are broadcast while _lock is held, so MessageReceived handlers
                // run inside the lock. Clearing the list afterwards means each sent message is
                // marked Read once, on the first chat tick after it was sent.
                if (_nextSimulatedChatCountdown == 0)
                {
                    // first mark all unread chats as read by their recipients
                    lock (_lock)
                    {
                        foreach (ChatMessage message in _unreadChatMessages)
                        {
                            foreach (Guid recipient in message.Recipients)
                            {
                                ChatMessageUpdate update = _demoDataMgr.CreateChatMessageUpdate(message.Id, recipient, message.ConversationId, message.SequenceId, MessageStatuses.Read);
                                BroadcastReceivedMessage(update);
                            }
                        }

                        _unreadChatMessages.Clear();
                    }

                    // A status cast to -1 is treated the same as Offline, meaning no known status;
                    // a new incoming chat needs a status that is neither.
                    if (_currentUserSettings.UserStatus != UserStatuses.Offline && (int) _currentUserSettings.UserStatus != -1)
                    {
                        // now send a new message request
                        ChatMessage chatMessage = _demoDataMgr.GenerateRandomChatMessage();
                        BroadcastReceivedMessage(chatMessage);
                    }

                    _nextSimulatedChatCountdown = _demoDataMgr.GenerateIntervalBetweenChats();
                }
                else
                {
                    _nextSimulatedChatCountdown--;
                }

                if (_nextSimulatedLabCountdown == 0)
                {
                    // Labs need only a status that is not Offline or -1, plus notifications. This
                    // is looser than events, which require the Available status.
                    if (_currentUserSettings.UserStatus != UserStatuses.Offline && (int) _currentUserSettings.UserStatus != -1 && _demoDataMgr.NotificationsIncluded)
                    {
                        var labInfo = _demoDataMgr.GenerateRandomEvent(DemoEventType.LabInfo, false, true);
                        if (labInfo != null)
                        {
                            BroadcastReceivedMessage(labInfo);
                        }
                    }

                    _nextSimulatedLabCountdown = _demoDataMgr.GenerateIntervalBetweenLabs();
                }
                else
                {
                    _nextSimulatedLabCountdown--;
                }

                // Raised on every call after connect, even when no traffic was emitted, so a ping
                // listener sees a steady heartbeat.
                DelegateHelper.Fire(PingResponseReceived);
            }
        }

        /// <summary>
        /// Returns at once; the switch runs later on the queue's thread, and all events it raises
        /// fire on that thread. Message types with no case produce no reply. Because only the
        /// enqueued work touches the settings, a quick series of sends is processed in queue order.
        /// </summary>
        public void SendMessage(IEventMessage message)
        {
            _functionQueue.Enqueue(()=> // queue message for a different thread so that sent messages will not freeze the UI
            {
                IEventMessage response = null;
                EventUserSettingsResponse unsolicitedResponse = null;

                switch (message.Type)
                {
                    case EventMessages.AuthenticationRequest:
                        var request = message as EventAuthenticationRequest;
                        EventAuthenticationResponse authResponse = _demoDataMgr.GenerateAuthenticationResponse(request);

                        // On a successful login, a user with no status (Offline or -1) becomes
                        // Available and gains IsProvider. Existing permissions are kept because
                        // the flag is OR-ed in.
                        if (authResponse.Result.Result == EventResults.Success)
                        {
                            if (_currentUserSettings.UserStatus == UserStatuses.Offline || (int)_currentUserSettings.UserStatus == -1)
                            {
                                _currentUserSettings.UserStatus = UserStatuses.Available;
                                _currentUserSettings.UserPermissions |= UserPermissions.IsProvider;
                            }

                            // This copy of the settings is broadcast after the authentication
                            // response (see the end of the method), as an unsolicited update.
                            unsolicitedResponse = new EventUserSettingsResponse();
                            unsolicitedResponse.UserStatus = _currentUserSettings.UserStatus;
                            unsolicitedResponse.Delegate = _currentUserSettings.Delegate;
                            unsolicitedResponse.UserPermissions = _currentUserSettings.UserPermissions;
                        }

                        response = authResponse;

                        break;
                    case EventMessages.StatusUpdate:
                        var statusUpdate = (EventStatusUpdate) message;
                        response = new EventStatusResponse(statusUpdate.RequestId, new EventResult()) {Action = statusUpdate.Action, EventId = statusUpdate.EventId};

                        // The update is echoed back as a received message before the status
                        // response, because the response is only broadcast after the switch.
                        BroadcastReceivedMessage(statusUpdate);
                        break;
                    case EventMessages.AssignmentRequest:
                        // Both a null delegate and one whose Id is Guid.Empty count as no
                        // delegate.
                        bool hasDelegate = (_currentUserSettings.Delegate != null && _currentUserSettings.Delegate.Id != Guid.Empty);
                        response = _demoDataMgr.GenerateAssignmentResponse(message.RequestId, hasDelegate);
                        break;
                    case EventMessages.GetAvailableDelegates:
                        GetAvailableDelegatesResponse usersAreaResponse = _demoDataMgr.GenerateAvailableUsersResponse(message.RequestId);
                        // Caches the delegate list; UserSettingsUpdate accepts only ids from the
                        // last list returned here, so a delegate cannot be chosen before this
                        // request has run.
                        _availableDelegates = usersAreaResponse.Delegates;
                        response = usersAreaResponse;
                        break;
                    case EventMessages.UploadLogRequest:
                        response = new EventLogResponse(message.RequestId);
                        break;
                    case EventMessages.AudioSyncRequest:
                        response = new AudioSyncResponse(message.RequestId);
                        break;
                    case EventMessages.SettingsRequest:
                        var settingsRequest = (EventSettingsRequest) message;
                        response = _demoDataMgr.GenerateSettingsResponse(settingsRequest);
                        break;
                    case EventMessages.UserSettingsUpdate:
                        var updateRequest = (EventUserSettingsUpdate) message;
                        EventResult userSettingsResult = new EventResult();

                        // A delegate whose Id is Guid.Empty clears the current one. An unknown id
                        // sets InvalidDelegateId and leaves the current delegate unchanged. A null
                        // delegate leaves it untouched.
                        if (updateRequest.Delegate != null)
                        {
                            if (updateRequest.Delegate.Id == Guid.Empty)
                            {
                                _currentUserSettings.Delegate = null;
                            }
                            else
                            {
                                EventUser newDelegate = _availableDelegates.Find(x => x.Id == updateRequest.Delegate.Id);
                                if (newDelegate == null)
                                {
                                    userSettingsResult.Result = EventResults.InvalidDelegateId;
                                    userSettingsResult.ResultText = "The requested delegate id does not exist.";
                                }
                                else
                                {
                                    _currentUserSettings.Delegate = newDelegate;
                                }
                            }
                        }

                        // The status is changed only when the delegate step succeeded and the
                        // request gives a real status (not -1). A rejected delegate therefore also
                        // blocks the status change sent in the same request.
                        if (userSettingsResult.Result == EventResults.Success && (int)updateRequest.UserStatus != -1)
                        {
                            _currentUserSettings.UserStatus = updateRequest.UserStatus;
                        }

                        // The reply always carries the current settings, so on failure the client
                        // receives the unchanged values along with the error result.
                        EventUserSettingsResponse userSettingsResponse = new EventUserSettingsResponse(message.RequestId, userSettingsResult);
                        userSettingsResponse.UserStatus = _currentUserSettings.UserStatus;
                        userSettingsResponse.Delegate = _currentUserSettings.Delegate;
                        if (userSettingsResponse.Delegate != null)
                        {
                            userSettingsResponse.DelegateStatus = DelegationStatuses.Online;
                        }
                        userSettingsResponse.UserPermissions = _currentUserSettings.UserPermissions;

                        response = userSettingsResponse;
                        break;
                    case EventMessages.GetUsersRequest:
                        var getUsers = (GetUsersRequest)message;
                        response = _demoDataMgr.GenerateGetUsersResponse(getUsers);
                        break;
                    case EventMessages.ChatMessageRequest:
                        ChatMessage sentMessage = (ChatMessage) message;
                        // The message object itself is given a sequence id and, if needed, a new
                        // conversation id. It is then stored, so the later Read updates use the
                        // same ids.
                        sentMessage.SequenceId = CareTouchProvider.Instance.GetNextSequenceId();

                        if (sentMessage.ConversationId == Guid.Empty)
                        {
                            sentMessage.ConversationId = Guid.NewGuid();
                        }
                        
                        // One Sent update for the sender and one Delivered update per recipient
                        // are broadcast at once. No response object is set, so nothing else is
                        // sent for this request; Read follows on a later chat tick.
                        ChatMessageUpdate update = _demoDataMgr.CreateChatMessageUpdate(sentMessage.Id, sentMessage.SenderId, sentMessage.ConversationId, sentMessage.SequenceId, MessageStatuses.Sent);
                        BroadcastReceivedMessage(update);

                        foreach (Guid recipientId in sentMessage.Recipients)
                        {
                            update = _demoDataMgr.CreateChatMessageUpdate(sentMessage.Id, recipientId, sentMessage.ConversationId, sentMessage.SequenceId, MessageStatuses.Delivered);
                            BroadcastReceivedMessage(update);
                        }

                        lock (_lock)
                        {
                            _unreadChatMessages.Add(sentMessage);
                        }
                        break;
                    case EventMessages.ProviderNoteLocationsRequest:
                        response = _demoDataMgr.GenerateProviderNoteLocationsResponse(message.RequestId);
                        break;
                    case EventMessages.PatientEventsRequest:
                        // Performance mode is worked out here from the current username rather
                        // than from the flag set by the username subscription.
                        bool isPerformanceMode = StringHelper.IsEqual(AuthenticationMgr.Instance.Username, "Performance");

                        response = _demoDataMgr.GeneratePatientsEventsResponse(message as  PatientEventsRequest, isPerformanceMode);
                        break;
                    case EventMessages.GenericRequest:
                        var genericRequest = (GenericRequest)message;
                        response = _demoDataMgr.HandleGenericRequest(genericRequest, _currentUserSettings.Delegate);
                        break;

                    case EventMessages.StaffAssignmentsGetRequest:
                        var staffDevicesGetRequest = (StaffAssignmentsGetRequest)message;
                        response = _demoDataMgr.GenerateStaffAssignmentsResponse(staffDevicesGetRequest);
                        break;

                    case EventMessages.StaffAssignmentsUpdateRequest:
                        
                        var staffDevicesUpdateRequest = (StaffAssignmentsUpdateRequest)message;
                        response = _demoDataMgr.GenerateStaffAssignmentsResponse(staffDevicesUpdateRequest);
                        break;

                    case EventMessages.StaffAssignmentsClearRequest:
                        
                        var staffDevicesClearRequest = (StaffAssignmentsClearRequest)message;
                        response = _demoDataMgr.GenerateStaffAssignmentsResponse(staffDevicesClearRequest);
                        break;

                    case EventMessages.LocationSettingsGetRequest:
                        var locationSettingsRequest = (LocationSettingsGetRequest)message;
                        // The video tab is always reported as unavailable.
                        response = new LocationSettingsResponse()
                        {
                            RequestId = locationSettingsRequest.RequestId,
                            IsVideoTabAvailable = false,
                        };
                        break;

                    case EventMessages.NeolookVideoGetRequest:
                        var neolookVideoRequest = (NeolookVideoGetRequest)message;
                        response = _demoDataMgr.GenerateNeolookVideoResponse(neolookVideoRequest);
                        break;
                }

                // The direct reply is raised before any unsolicited settings update, so listeners
                // see the login result before the status change.
                if (response != null)
                {
                    BroadcastReceivedMessage(response);
                }

                if (unsolicitedResponse != null)
                {
                    BroadcastReceivedMessage(unsolicitedResponse);
                }
            });
        }

        /// <summary>
        /// NetworkPacketReceived fires before MessageReceived for every delivered message, on
        /// whichever thread called this method.
        /// </summary>
        private void BroadcastReceivedMessage(IEventMessage message)
        {
            DelegateHelper.Fire(NetworkPacketReceived);
            DelegateHelper.Fire(MessageReceived, this, new GenericEventArgs<IEventMessage>(message));
        }

        private void OnSimulateDataTimer(object sender, EventArgs args)
        {
            MaintainConnection();
        }

        /// <summary>
        /// Does the cleanup only when called with true. It drops queued sends and marks the
        /// connection closed, so a later MaintainConnection would connect again. It sets the status
        /// to Offline, which blocks chats and labs, then stops the timer and the username
        /// subscription and raises Closed. Only the event countdown is reset; the chat and lab
        /// countdowns keep their values.
        /// </summary>
        protected virtual void Dispose(bool isCalledByUser)
        {
            if (isCalledByUser)
            {
                _functionQueue.Clear();
            
                _isDemoModeConnected = false;
                _nextSimulatedEventCountdown = 0;
                _currentUserSettings.UserStatus = UserStatuses.Offline;

                if (_dataSimulatorTimer != null)
                {
                    _dataSimulatorTimer.Dispose();
                }
                _disposables.Dispose();

                DelegateHelper.Fire(ConnectionStatusChanged, this, new ConnectionUpdateArgs(ConnectionStatuses.Closed, ConnectionCloseReasons.None, SocketError.SocketError, string.Empty));
            }
        }

        /// <summary>
        /// Suppressing finalization has no effect on its own here, since the class declares no
        /// finalizer.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
