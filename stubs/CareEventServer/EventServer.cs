// Stand-in for the hospital's CareEvent server: takes CareTouch clients on a plain TCP port (no SSL)
// and answers the CareEvent protocol from its data file and its own
// state, with the project's EventInfoParser, communicators, receiver, sender and message classes.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using CareEvent.EventCommunication.Client;
using CareEvent.EventCommunication.Model;
using Zentevik.iX.Security;
using Zentevik.Platform;

namespace CareEventServer
{
    public sealed partial class EventServer : IDisposable
    {
        private readonly object _lock = new object();
        private readonly ServerData _data;
        private readonly EventInfoParser _parser;
        private readonly PasswordHasher _hasher = new PasswordHasher();
        private readonly Dictionary<Guid, string> _passwordHashes = new Dictionary<Guid, string>();
        private readonly List<Connection> _connections = new List<Connection>();
        private readonly Dictionary<Guid, Connection> _online = new Dictionary<Guid, Connection>();
        private readonly Dictionary<Guid, Guid> _delegates = new Dictionary<Guid, Guid>();
        private readonly Dictionary<string, DeviceSettingsToValueDictionary> _deviceSettings = new Dictionary<string, DeviceSettingsToValueDictionary>();
        private readonly EventInfoList _events = new EventInfoList();
        private readonly Dictionary<Guid, HashSet<Guid>> _eventSentTo = new Dictionary<Guid, HashSet<Guid>>();
        private readonly HashSet<Guid> _escalated = new HashSet<Guid>();
        private readonly ChatMessageList _messages = new ChatMessageList();
        private readonly Dictionary<Guid, List<Guid>> _groups = new Dictionary<Guid, List<Guid>>();
        private readonly List<KeyValuePair<long, ChatMessageUpdate>> _messageUpdates = new List<KeyValuePair<long, ChatMessageUpdate>>();
        private readonly HashSet<(Guid Message, Guid User)> _undelivered = new HashSet<(Guid Message, Guid User)>();
        private long _sequence;
        private TcpListener _listener;

        public EventServer(ServerData data, string key)
        {
            _data = data;
            _parser = new EventInfoParser(key);
            foreach (var (id, hash) in data.Users.AsParallel().Select(u => (u.Id, _hasher.Hash(u.Password))).ToList())
            {
                _passwordHashes[id] = hash;
            }
            foreach (var e in data.Events)
            {
                var (institution, unit, bed) = FindBed(null, null, e.Bed);
                if (bed == null)
                {
                    throw new InvalidOperationException($"The data file names an event on an unknown bed: {e.Bed}");
                }
                AddEvent(institution, unit, bed, e.Severity, e.Kind, e.Text, e.Header, e.Priority);
            }
        }

        public int Port { get; private set; }

        public void Start(string host, int port)
        {
            var address = IPAddress.TryParse(host, out var ip) ? ip : Dns.GetHostAddresses(host)[0];
            _listener = new TcpListener(address, port);
            _listener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            _listener.Start();
            Port = ((IPEndPoint)_listener.LocalEndpoint).Port;
            Task.Run(AcceptClients);
        }

        /// <summary>
        /// Raises an event from a line "bed, severity, text[, priority[, kind]]" (standard input): it goes
        /// to the users holding a role on that bed. Priority 1 and kind Urgent when left out; the text may
        /// hold commas.
        /// </summary>
        public string RaiseEvent(string line)
        {
            var parts = line.Split(',').ToList();
            if (parts.Count < 3 || !Enum.TryParse(parts[1].Trim(), true, out EventSeverities severity))
            {
                return "expected: bed, severity, text[, priority[, kind]] (severity: Low, Medium, High, Critical, ... or a number; kind: Urgent, Lab, ...)";
            }
            var kind = EventKinds.Urgent;
            if (parts.Count > 4 && int.TryParse(parts[parts.Count - 2], out _) && Enum.TryParse(parts[parts.Count - 1].Trim(), true, out EventKinds typedKind))
            {
                kind = typedKind;
                parts.RemoveAt(parts.Count - 1);
            }
            var priority = 1;
            if (parts.Count > 3 && int.TryParse(parts[parts.Count - 1], out var typedPriority))
            {
                priority = typedPriority;
                parts.RemoveAt(parts.Count - 1);
            }
            lock (_lock)
            {
                var (institution, unit, bed) = FindBed(null, null, parts[0].Trim());
                if (bed == null)
                {
                    return $"no bed {parts[0].Trim()}";
                }
                var e = AddEvent(institution, unit, bed, severity, kind, string.Join(",", parts.Skip(2)).Trim(), string.Empty, priority);
                return $"event {e.EventId} on {bed.Label} sent to {_eventSentTo[e.EventId].Count} connected user(s)";
            }
        }

        public void Dispose()
        {
            _listener?.Stop();
            List<Connection> connections;
            lock (_lock)
            {
                connections = _connections.ToList();
            }
            foreach (var connection in connections)
            {
                Close(connection);
            }
        }

        #region Connections

        private sealed class Connection
        {
            public Connection(string name, IMobileTcpCommunicator communicator, EventInfoParser parser)
            {
                Name = name;
                Receiver = new CareTouchEventReceiver(communicator, parser);
                Sender = new CareTouchEventSender(communicator, parser);
            }

            public string Name { get; }

            public CareTouchEventReceiver Receiver { get; }

            public CareTouchEventSender Sender { get; }

            public string SessionKey { get; set; }

            public UserData User { get; set; }

            public string DeviceId { get; set; } = string.Empty;
        }

        private async Task AcceptClients()
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = await _listener.AcceptTcpClientAsync();
                }
                catch (Exception)
                {
                    return; // stopped
                }
                _ = Task.Run(() => Admit(client));
            }
        }

        private void Admit(TcpClient client)
        {
            var name = client.Client.RemoteEndPoint.ToString();
            if (!IsPlainTextClient(client.Client))
            {
                Console.WriteLine($"{name}: closed, it did not start with a plain-text message (this server offers no TLS)");
                client.Close();
                return;
            }
            var communicator = new StandardMobileTcpCommunicator(new TcpClientWrapper(client));
            var connection = new Connection(name, communicator, _parser);
            connection.Receiver.MessageReceived += (sender, args) => OnMessage(connection, args.Object);
            connection.Receiver.InvalidMessageReceived += (sender, args) => OnInvalidMessage(connection, args.Message);
            connection.Receiver.ConnectionClosed += (sender, args) => Close(connection);
            lock (_lock)
            {
                _connections.Add(connection);
            }
            communicator.StartServerConnection();
            Console.WriteLine($"{name}: connected");
        }

        /// <summary>
        /// A frame starts with its little-endian length; a TLS ClientHello starts with the handshake
        /// record bytes 0x16 0x03, which no plain-text client sends first.
        /// </summary>
        private static bool IsPlainTextClient(Socket socket)
        {
            var head = new byte[3];
            var deadline = DateTime.UtcNow.AddSeconds(10);
            try
            {
                socket.ReceiveTimeout = 10000;
                int count;
                while ((count = socket.Receive(head, SocketFlags.Peek)) < head.Length)
                {
                    if (count == 0 || DateTime.UtcNow > deadline)
                    {
                        return false;
                    }
                    Thread.Sleep(5);
                }
                socket.ReceiveTimeout = 0;
            }
            catch (SocketException)
            {
                return false;
            }
            return !(head[0] == 0x16 && head[1] == 0x03);
        }

        private void Close(Connection connection)
        {
            lock (_lock)
            {
                if (!_connections.Remove(connection))
                {
                    return;
                }
                if (connection.User != null && _online.TryGetValue(connection.User.Id, out var current) && current == connection)
                {
                    _online.Remove(connection.User.Id);
                }
            }
            // The receiver disposes the communicator, which closes the socket.
            connection.Receiver.Dispose();
            connection.Sender.Dispose();
            Console.WriteLine($"{connection.Name}: closed");
        }

        /// <summary>
        /// Serialised at once, under the lock, so later changes to the state don't reach a message
        /// still waiting in the send queue.
        /// </summary>
        private void Send(Connection connection, IEventMessage message)
        {
            connection.Sender.EnqueueData(_parser.GetEventObjectBinary(message, true));
        }

        private void SendTo(Guid userId, IEventMessage message)
        {
            if (_online.TryGetValue(userId, out var connection))
            {
                Send(connection, message);
            }
        }

        private static EventErrorResponse Error(EventResults result, string text, object subject)
        {
            return new EventErrorResponse(new EventResult { Result = result, ResultText = text, ResultSubject = subject.ToString() });
        }

        private void OnInvalidMessage(Connection connection, string reason)
        {
            Console.WriteLine($"{connection.Name}: invalid message: {reason}");
            lock (_lock)
            {
                Send(connection, Error(EventResults.Unknown, "Invalid or unknown message: " + reason, string.Empty));
            }
        }

        private void OnMessage(Connection connection, IEventMessage message)
        {
            lock (_lock)
            {
                try
                {
                    Console.WriteLine($"{connection.Name}: {message.Type}");
                    Handle(connection, message);
                }
                catch (Exception e)
                {
                    Console.WriteLine($"{connection.Name}: {message.Type} failed: {e}");
                    Send(connection, Error(EventResults.Unknown, e.Message, message.Type));
                }
            }
        }

        #endregion

        private void Handle(Connection c, IEventMessage message)
        {
            switch (message.Type)
            {
                case EventMessages.PingRequest:
                    Send(c, new EventPingResponse(message.RequestId));
                    return;
                case EventMessages.PingResponse:
                    return;
                case EventMessages.LockdownAccessRequest:
                    var challenge = ConversionHelper.ToHexString(RandomNumberGenerator.GetBytes(16), false);
                    c.SessionKey = _parser.GetSessionKey(challenge);
                    Send(c, new EventLockdownAccessResponse(message.RequestId, _data.Server.Version, challenge, new EventResult()));
                    return;
            }
            // Messages that carry a session key must carry this connection's.
            if (c.SessionKey == null || (!string.IsNullOrEmpty(message.SessionKey) && message.SessionKey != c.SessionKey))
            {
                Send(c, Error(EventResults.PermissionDenied, "No lockdown on this connection, or a wrong session key.", message.Type));
                return;
            }
            switch (message.Type)
            {
                case EventMessages.SettingsRequest:
                    Settings(c, (EventSettingsRequest)message);
                    return;
                case EventMessages.AuthenticationRequest:
                    Authenticate(c, (EventAuthenticationRequest)message);
                    return;
                case EventMessages.ChangePasswordRequest:
                    ChangePassword(c, (ChangePasswordRequest)message);
                    return;
                case EventMessages.ServiceLogRequest:
                    foreach (var log in ((EventLogRequest)message).Logs)
                    {
                        Console.WriteLine($"{c.Name}: log {log.CreateTime:O} {log.Severity} {log.LogType}: {log.Log}");
                    }
                    Send(c, new EventLogResponse(message.RequestId));
                    return;
                case EventMessages.AudioSyncRequest:
                    var audioSync = new AudioSyncResponse(message.RequestId);
                    foreach (var ringtone in _data.Ringtones)
                    {
                        audioSync.Ringtones[ringtone.Id] = new EventRingtone(ringtone.Id, ringtone.Name);
                    }
                    Send(c, audioSync);
                    return;
                case EventMessages.GetAudioFileRequest:
                    var requested = ((GetAudioFileRequest)message).RequestedRingtone;
                    var audioFile = new GetAudioFileResponse(message.RequestId);
                    var found = _data.Ringtones.Find(x => x.Id == requested);
                    if (found == null)
                    {
                        audioFile.Result = new EventResult { Result = EventResults.Unknown, ResultText = "Unknown ringtone", ResultSubject = requested.ToString() };
                    }
                    else
                    {
                        audioFile.Ringtone = new EventRingtone(found.Id, found.Name, found.Data);
                    }
                    Send(c, audioFile);
                    return;
            }
            var user = c.User;
            if (user == null)
            {
                Send(c, Error(EventResults.PermissionDenied, "Not logged in.", message.Type));
                return;
            }
            switch (message.Type)
            {
                case EventMessages.UserSettingsUpdate:
                    UserSettingsUpdate(c, (EventUserSettingsUpdate)message);
                    break;
                case EventMessages.EventStatusUpdate:
                    EventStatus(c, (EventStatusUpdate)message);
                    break;
                case EventMessages.Message:
                    Chat(c, (ChatMessage)message);
                    break;
                case EventMessages.MessageStatusUpdate:
                    MessageStatus(c, (ChatMessageUpdate)message);
                    break;
                case EventMessages.GetUsersRequest:
                    var usersRequest = (GetUsersRequest)message;
                    var users = new GetUsersResponse { RequestId = usersRequest.RequestId, RequestType = usersRequest.RequestType };
                    foreach (var u in _data.Users.Where(u => usersRequest.RequestType == UsersRequestTypes.AllUsers || usersRequest.SelectedUsers.Contains(u.Id)))
                    {
                        var eventUser = ToEventUser(u);
                        eventUser.Assignments = Institutions(unit => IsAssigned(unit, u) ? NewZone(unit) : null);
                        users.Users.Add(eventUser);
                    }
                    Send(c, users);
                    break;
                case EventMessages.GenericRequest:
                    Generic(c, (GenericRequest)message);
                    break;
                case EventMessages.GetMyAssignmentsRequest:
                    Send(c, MyAssignments(user, message.RequestId));
                    break;
                case EventMessages.GetAvailableDelegatesRequest:
                    var delegates = new GetAvailableDelegatesResponse(message.RequestId);
                    delegates.Delegates.AddRange(_data.Users.Where(u => u.Id != user.Id).Select(ToEventUser));
                    Send(c, delegates);
                    break;
                case EventMessages.GetProviderNoteLocationsRequest:
                    var noteLocations = new GetProviderNoteLocationsResponse(message.RequestId);
                    if (user.Permissions.HasFlag(UserPermissions.CreateProviderNote))
                    {
                        noteLocations.Locations = Institutions(unit => IsAssigned(unit, user) ? NewZone(unit, unit.Beds.Select(ToEventLocation)) : null);
                    }
                    else
                    {
                        noteLocations.Result.Result = EventResults.PermissionDenied;
                    }
                    Send(c, noteLocations);
                    break;
                case EventMessages.PatientEventsRequest:
                    var patientRequest = (PatientEventsRequest)message;
                    var patientEvents = new PatientEventsResponse { RequestId = patientRequest.RequestId, ResultCode = EventResults.Success };
                    patientEvents.Events.AddRange(_events
                        .Where(e => e.PatientUniqueId == patientRequest.PatientId && (patientRequest.EventFilters == EventFilters.None || (FilterOf(e) & patientRequest.EventFilters) != 0))
                        .OrderByDescending(e => e.EventTime));
                    Send(c, patientEvents);
                    break;
                case EventMessages.StaffAssignmentsGetRequest:
                    var staffRequest = (StaffAssignmentsGetRequest)message;
                    Send(c, new StaffAssignmentsResponse { RequestId = staffRequest.RequestId, Institutions = StaffAssignments(user, staffRequest.RequestedUnitIds) });
                    break;
                case EventMessages.StaffAssignmentsUpdateRequest:
                    Send(c, UpdateStaffAssignments(user, (StaffAssignmentsUpdateRequest)message));
                    break;
                case EventMessages.StaffAssignmentsClearRequest:
                    Send(c, ClearStaffAssignments(user, (StaffAssignmentsClearRequest)message));
                    break;
                case EventMessages.LocationSettingsGetRequest:
                    var locationRequest = (LocationSettingsGetRequest)message;
                    var locationBed = FindBed(locationRequest.InstitutionName, null, locationRequest.BedLabel).Bed;
                    Send(c, new LocationSettingsResponse { RequestId = locationRequest.RequestId, IsVideoTabAvailable = !string.IsNullOrEmpty(locationBed?.NeolookUrl) });
                    break;
                case EventMessages.NeolookVideoGetRequest:
                    var videoRequest = (NeolookVideoGetRequest)message;
                    var videoBed = FindBed(videoRequest.InstitutionName, null, videoRequest.BedLabel).Bed;
                    var video = new NeolookVideoResponse { RequestId = videoRequest.RequestId };
                    if (videoBed == null)
                    {
                        video.Result = NeolookResultCode.NoMatchingBed;
                    }
                    else if (string.IsNullOrEmpty(videoBed.NeolookUrl))
                    {
                        video.Result = NeolookResultCode.NeolookCameraNotAvailable;
                    }
                    else
                    {
                        video.NeolookUrl = videoBed.NeolookUrl;
                    }
                    Send(c, video);
                    break;
                default:
                    Send(c, Error(EventResults.Unknown, "The server does not take this message.", message.Type));
                    break;
            }
        }

        #region Settings, login and users

        private void Settings(Connection c, EventSettingsRequest request)
        {
            if (request.DeviceSettings.TryGetValue(DeviceSettings.DeviceID, out var deviceId))
            {
                c.DeviceId = deviceId;
            }
            if (!_deviceSettings.TryGetValue(c.DeviceId, out var stored))
            {
                _deviceSettings[c.DeviceId] = stored = new DeviceSettingsToValueDictionary();
            }
            if (request.RequestType != SettingsRequestType.LoadDeviceSettings)
            {
                foreach (var setting in request.DeviceSettings)
                {
                    stored[setting.Key] = setting.Value;
                }
            }
            var settings = new EventManagementSettingsToValueDictionary();
            var deviceSettings = new DeviceSettingsToValueDictionary();
            if (request.RequestType == SettingsRequestType.Read)
            {
                foreach (var setting in _data.Server.Settings)
                {
                    settings[setting.Key] = setting.Value;
                }
                foreach (var setting in _data.Server.DeviceSettings)
                {
                    deviceSettings[setting.Key] = setting.Value;
                }
            }
            else
            {
                foreach (var setting in stored)
                {
                    deviceSettings[setting.Key] = setting.Value;
                }
            }
            Send(c, new EventSettingsResponse(request.RequestId, settings, deviceSettings));
        }

        private void Authenticate(Connection c, EventAuthenticationRequest request)
        {
            var response = new EventAuthenticationResponse(request.RequestId, new EventResult());
            var user = UserByName(request.Username);
            if (user == null || !_hasher.Verify(request.Password, _passwordHashes[user.Id]))
            {
                response.Result.Result = EventResults.CredentialFailed;
                response.Result.ResultText = "Unknown user name or wrong password.";
                Send(c, response);
                return;
            }
            if (user.PasswordChangeRequired)
            {
                response.UserDisplayName = user.DisplayName;
                response.Result.Result = EventResults.ChangeRequired;
                response.Result.ResultSubject = "A new password differs from the original.";
                Send(c, response);
                return;
            }
            if (c.User != null && _online.TryGetValue(c.User.Id, out var previous) && previous == c)
            {
                _online.Remove(c.User.Id);
            }
            c.User = user;
            _online[user.Id] = c;
            if (user.Status == UserStatuses.LoggedOff || user.Status == UserStatuses.Offline || user.Status == UserStatuses.Unknown)
            {
                user.Status = UserStatuses.Available;
            }
            response.UserId = user.Id;
            response.UserDisplayName = user.DisplayName;
            response.CurrentNumericId = _sequence;
            response.ExcludedFeatures = user.ExcludedFeatures;
            Send(c, response);
            Send(c, UserSettings(user, string.Empty, new EventResult()));
            // What came for the user while logged off.
            PushOpenEvents();
            DeliverMessages();
        }

        private void ChangePassword(Connection c, ChangePasswordRequest request)
        {
            var response = new ChangePasswordResponse { RequestId = request.RequestId };
            var user = UserByName(request.UserName);
            if (user == null || !_hasher.Verify(request.OldPassword, _passwordHashes[user.Id]))
            {
                response.ResultCode = PasswordChangeResultCode.IncorrectOriginalPassword;
                response.ResultText = "The original password is not correct.";
            }
            else if (c.User != null && c.User != user)
            {
                response.ResultCode = PasswordChangeResultCode.CannotChangePassword;
                response.ResultText = "Only the logged-in user's password can be changed here.";
            }
            else if (string.IsNullOrEmpty(request.NewPassword) || request.NewPassword == request.OldPassword)
            {
                response.ResultCode = PasswordChangeResultCode.InvalidNewPassword;
                response.ResultText = "The new password must be set and differ from the original.";
            }
            else
            {
                _passwordHashes[user.Id] = _hasher.Hash(request.NewPassword);
                user.PasswordChangeRequired = false;
            }
            Send(c, response);
        }

        private void UserSettingsUpdate(Connection c, EventUserSettingsUpdate update)
        {
            var user = c.User;
            var result = new EventResult();
            if (update.Delegate != null)
            {
                if (update.Delegate.Id == Guid.Empty)
                {
                    _delegates.Remove(user.Id);
                }
                else if (update.Delegate.Id == user.Id || UserById(update.Delegate.Id) == null)
                {
                    result.Result = EventResults.InvalidDelegateId;
                    result.ResultText = "The requested delegate id does not exist.";
                }
                else
                {
                    _delegates[user.Id] = update.Delegate.Id;
                }
            }
            if (result.Result == EventResults.Success && update.UserStatus != UserStatuses.Unknown)
            {
                user.Status = update.UserStatus;
            }
            Send(c, UserSettings(user, update.RequestId, result));
            if (user.Status == UserStatuses.LoggedOff)
            {
                _online.Remove(user.Id);
                c.User = null;
            }
            else
            {
                // What came while the user was busy.
                PushOpenEvents();
            }
        }

        private EventUserSettingsResponse UserSettings(UserData user, string requestId, EventResult result)
        {
            var response = new EventUserSettingsResponse(requestId, result)
            {
                UserStatus = user.Status,
                UserPermissions = user.Permissions,
                Delegate = null,
                Delegator = null
            };
            if (_delegates.TryGetValue(user.Id, out var delegateId))
            {
                response.Delegate = ToEventUser(UserById(delegateId));
                response.DelegateStatus = DelegationStatuses.Current;
            }
            var delegator = _delegates.FirstOrDefault(x => x.Value == user.Id).Key;
            if (delegator != Guid.Empty)
            {
                response.Delegator = ToEventUser(UserById(delegator));
                response.DelegatorStatus = DelegationStatuses.Current;
            }
            return response;
        }

        #endregion

        #region Events

        private EventInfo AddEvent(InstitutionData institution, UnitData unit, BedData bed, EventSeverities severity, EventKinds kind, string text, string header, int priority)
        {
            var e = new EventInfo
            {
                Severity = severity,
                Kind = kind,
                Text = text,
                Header = header,
                Priority = priority,
                Institution = institution.Name,
                InstitutionAliases = institution.Aliases.ToList(),
                Zone = unit.Name,
                ZoneAliases = unit.Aliases.ToList(),
                Location = bed.Label,
                MobileLocation = bed.MobileLabel,
                LocationAliases = bed.Aliases.ToList(),
                PatientDisplayName = bed.Patient.Name,
                PatientUniqueId = bed.Patient.Id,
                EventTime = DateTimeOffset.Now,
                ReceiveDate = DateTimeOffset.UtcNow,
                SequenceId = ++_sequence
            };
            e.Actions[EventActions.Accept] = string.Empty;
            e.Actions[EventActions.Escalate] = string.Empty;
            if (!string.IsNullOrEmpty(bed.Number))
            {
                e.Actions[EventActions.Callback] = bed.Number;
            }
            if (bed.Monitored)
            {
                // Display's value is the minutes live view stays offered; empty: always.
                e.Actions[EventActions.Display] = string.Empty;
                e.Actions[EventActions.TakeSnapshot] = string.Empty;
                // The monitoring system's own patient id, which a wave strip names.
                e.SourcePatientId = bed.Patient.Id;
            }
            _events.Add(e);
            _eventSentTo[e.EventId] = new HashSet<Guid>();
            Push(e);
            return e;
        }

        /// <summary>
        /// The users an event goes to: those holding a role on its bed, once escalated also those
        /// holding a role on its unit, and the delegates of all of them, less those who are busy.
        /// </summary>
        private HashSet<Guid> Recipients(EventInfo e)
        {
            var (_, unit, bed) = FindBed(e.Institution, e.Zone, e.Location);
            var roles = bed == null ? Enumerable.Empty<RoleData>() : bed.Roles.Concat(_escalated.Contains(e.EventId) ? unit.Roles : Enumerable.Empty<RoleData>());
            var users = roles.SelectMany(r => r.Users).Select(UserByName).Where(u => u != null).Select(u => u.Id).ToHashSet();
            foreach (var id in users.ToList())
            {
                if (_delegates.TryGetValue(id, out var delegateId))
                {
                    users.Add(delegateId);
                }
            }
            // A busy user is not announced events; their delegate still is.
            users.RemoveWhere(id => UserById(id).Status == UserStatuses.Busy);
            return users;
        }

        /// <summary>
        /// Sends the event to each of its connected recipients that has not had it yet.
        /// </summary>
        private void Push(EventInfo e)
        {
            var sentTo = _eventSentTo[e.EventId];
            foreach (var id in Recipients(e))
            {
                if (!sentTo.Contains(id) && _online.TryGetValue(id, out var connection))
                {
                    Send(connection, e);
                    sentTo.Add(id);
                }
            }
        }

        /// <summary>Sends each open event to its connected recipients that have not had it yet.</summary>
        private void PushOpenEvents()
        {
            foreach (var e in _events.Where(e => !e.IsEnded).ToList())
            {
                Push(e);
            }
        }

        private void EventStatus(Connection c, EventStatusUpdate update)
        {
            foreach (var id in update.EventIds)
            {
                var response = new EventStatusResponse(update.RequestId, new EventResult()) { EventId = id, Action = update.Action, UpdateTime = DateTimeOffset.Now };
                var e = _events.Find(x => x.EventId == id);
                if (e == null)
                {
                    response.Result.Result = EventResults.Unknown;
                    response.Result.ResultText = "Unknown event.";
                    Send(c, response);
                    continue;
                }
                var isShared = true;
                switch (update.Action)
                {
                    case EventActions.Accept:
                        e.CanEscalate = false;
                        break;
                    case EventActions.Escalate:
                        e.CanEscalate = false;
                        _escalated.Add(id);
                        break;
                    case EventActions.Acknowledged:
                    case EventActions.Cancelled:
                    case EventActions.Completed:
                    case EventActions.Ended:
                        e.EventInfoProperties = EventInfoProperties.IsEnded;
                        break;
                    case EventActions.Callback:
                        break;
                    default:
                        // Delivered, read, snooze, ...: about this user's copy only.
                        isShared = false;
                        break;
                }
                if (isShared)
                {
                    e.LastUpdateSequenceId = ++_sequence;
                }
                response.SequenceId = e.LastUpdateSequenceId;
                Send(c, response);
                if (!isShared)
                {
                    continue;
                }
                var forward = new EventStatusUpdate(string.Empty)
                {
                    EventId = id,
                    Action = update.Action,
                    Domain = update.Domain,
                    Username = c.User.Username,
                    DeviceDisplayName = update.DeviceDisplayName,
                    SequenceId = e.LastUpdateSequenceId,
                    UpdateTime = response.UpdateTime
                };
                foreach (var userId in _eventSentTo[id].Where(x => x != c.User.Id))
                {
                    SendTo(userId, forward);
                }
                if (update.Action == EventActions.Escalate)
                {
                    Push(e);
                }
            }
        }

        private static EventFilters FilterOf(EventInfo e)
        {
            switch (e.Severity)
            {
                case EventSeverities.High:
                case EventSeverities.Critical:
                case EventSeverities.Emergency:
                    return EventFilters.RedPhysio;
                case EventSeverities.Medium:
                    return EventFilters.YellowPhysio;
                case EventSeverities.Low:
                    return EventFilters.CyanMessage;
                case EventSeverities.ClinicalNotification:
                    return EventFilters.ClinicalNotification;
                case EventSeverities.NurseCall:
                    return EventFilters.NurseCall;
                default:
                    return EventFilters.Unspecified;
            }
        }

        #endregion

        #region Chat

        private void Chat(Connection c, ChatMessage message)
        {
            var sender = c.User;
            if (message.ConversationId == Guid.Empty || !_groups.TryGetValue(message.ConversationId, out var members))
            {
                members = message.Recipients.Append(sender.Id).Distinct().ToList();
                if (message.ConversationId == Guid.Empty)
                {
                    message.ConversationId = Guid.NewGuid();
                }
                _groups[message.ConversationId] = members;
            }
            message.Recipients = members.Where(id => id != sender.Id).ToList();
            message.SenderId = sender.Id;
            message.SenderName = sender.DisplayName;
            message.SequenceId = ++_sequence;
            message.DateTime = DateTimeOffset.Now;
            message.Status = MessageStatuses.Sent;
            message.RequestId = string.Empty;
            _messages.Add(message);
            var sent = MessageUpdate(message, MessageStatuses.Sent, sender.Id);
            Record(sent);
            Send(c, sent);
            foreach (var recipient in message.Recipients)
            {
                _undelivered.Add((message.Id, recipient));
            }
            DeliverMessages();
        }

        /// <summary>
        /// Hands each undelivered message to its recipient if connected, and tells the sender.
        /// </summary>
        private void DeliverMessages()
        {
            foreach (var (messageId, userId) in _undelivered.ToList())
            {
                if (!_online.TryGetValue(userId, out var connection))
                {
                    continue;
                }
                var message = _messages.Find(m => m.Id == messageId);
                Send(connection, message);
                _undelivered.Remove((messageId, userId));
                var delivered = MessageUpdate(message, MessageStatuses.Delivered, userId);
                Record(delivered);
                SendTo(message.SenderId, delivered);
            }
        }

        /// <summary>
        /// A status (read) a user reports for a message goes on to the users it names, or to the
        /// message's sender.
        /// </summary>
        private void MessageStatus(Connection c, ChatMessageUpdate update)
        {
            var message = _messages.Find(m => m.Id == update.Id);
            if (message == null)
            {
                Send(c, Error(EventResults.Unknown, "Unknown message.", update.Id));
                return;
            }
            var forward = MessageUpdate(message, update.UpdateType, c.User.Id);
            forward.IsSingleMessageUpdate = update.IsSingleMessageUpdate;
            Record(forward);
            var targets = update.RecipientIds.Count > 0 ? update.RecipientIds : new List<Guid> { message.SenderId };
            foreach (var userId in targets.Where(id => id != c.User.Id))
            {
                SendTo(userId, forward);
            }
        }

        private static ChatMessageUpdate MessageUpdate(ChatMessage message, MessageStatuses status, Guid userId)
        {
            return new ChatMessageUpdate
            {
                Id = message.Id,
                GroupId = message.ConversationId,
                SequenceId = message.SequenceId,
                SenderId = userId,
                DateTime = DateTimeOffset.Now,
                UpdateType = status
            };
        }

        private void Record(ChatMessageUpdate update)
        {
            _messageUpdates.Add(new KeyValuePair<long, ChatMessageUpdate>(++_sequence, update));
        }

        private bool IsMember(Guid groupId, Guid userId)
        {
            return _groups.TryGetValue(groupId, out var members) && members.Contains(userId);
        }

        #endregion

        #region Generic requests

        private void Generic(Connection c, GenericRequest request)
        {
            var user = c.User;
            switch (request.RequestType)
            {
                case GenericRequestTypes.TopologyRequest:
                    var topology = new TopologyResponse(request.RequestId);
                    foreach (var i in _data.Institutions)
                    {
                        var institution = new EventInstitution(i.Name) { IsAssigned = i.Units.Any(u => IsAssigned(u, user)) };
                        foreach (var u in i.Units)
                        {
                            var zone = NewZone(u, u.Beds.Select(ToEventLocation));
                            zone.IsAssigned = IsAssigned(u, user);
                            institution.Zones.Add(zone);
                        }
                        topology.InstitutionList.Add(institution);
                    }
                    Send(c, topology);
                    break;
                case GenericRequestTypes.UnitInfo:
                    var unitInfo = new UnitInfoResponse(request.RequestId);
                    unitInfo.Institutions = Institutions(u => Matches(u.Name, request.Zone) ? WithRoles(NewZone(u), u.Roles) : null, request.Institution);
                    if (unitInfo.Institutions.Count == 0)
                    {
                        unitInfo.Result.Result = EventResults.UnitInfoNotFound;
                    }
                    Send(c, unitInfo);
                    break;
                case GenericRequestTypes.BedInfo:
                    var bedInfo = new BedInfoResponse(request.RequestId);
                    var (_, unit, bed) = FindBed(request.Institution, request.Zone, request.Location);
                    bedInfo.Institutions = Institutions(u => u == unit ? WithRoles(NewZone(u, new[] { WithRoles(ToEventLocation(bed), bed.Roles) }), u.Roles) : null, request.Institution);
                    if (bed == null)
                    {
                        bedInfo.Result.Result = EventResults.BedInfoNotFound;
                    }
                    Send(c, bedInfo);
                    break;
                case GenericRequestTypes.EventRequest:
                    var e = _events.Find(x => x.EventId == request.Id);
                    if (e == null)
                    {
                        Send(c, Error(EventResults.Unknown, "Unknown event.", request.Id));
                        break;
                    }
                    e.RequestId = request.RequestId;
                    Send(c, e);
                    e.RequestId = string.Empty;
                    break;
                case GenericRequestTypes.GroupDetailsRequest:
                    var group = new GroupDetailsResponse(request.RequestId) { GroupId = request.Id, ResultCode = EventResults.Success };
                    if (IsMember(request.Id, user.Id))
                    {
                        group.Users.AddRange(_groups[request.Id].Select(UserById).Where(u => u != null).Select(ToEventUser));
                    }
                    else
                    {
                        group.ResultCode = EventResults.PermissionDenied;
                    }
                    Send(c, group);
                    break;
                case GenericRequestTypes.GetEventsSinceSequenceId:
                    var eventSync = new SyncEventsResponse { RequestId = request.RequestId };
                    eventSync.Events.AddRange(_events.Where(x => (x.SequenceId > request.NumericId || x.LastUpdateSequenceId > request.NumericId)
                        && (_eventSentTo[x.EventId].Contains(user.Id) || Recipients(x).Contains(user.Id))));
                    Send(c, eventSync);
                    break;
                case GenericRequestTypes.GetMessagesSinceSequenceId:
                    var messageSync = new SyncMessagesResponse(request.RequestId);
                    messageSync.ChatMessages.AddRange(_messages.Where(m => m.SequenceId > request.NumericId && IsMember(m.ConversationId, user.Id)));
                    messageSync.ChatMessageUpdates.AddRange(_messageUpdates.Where(x => x.Key > request.NumericId && IsMember(x.Value.GroupId, user.Id)).Select(x => x.Value));
                    Send(c, messageSync);
                    break;
                case GenericRequestTypes.GetMessageDetails:
                    var message = _messages.Find(m => m.Id == request.Id && IsMember(m.ConversationId, user.Id));
                    if (message == null)
                    {
                        Send(c, Error(EventResults.Unknown, "Unknown message.", request.Id));
                        break;
                    }
                    message.RequestId = request.RequestId;
                    Send(c, message);
                    message.RequestId = string.Empty;
                    break;
                default:
                    Send(c, Error(EventResults.Unknown, "Unknown generic request type.", request.RequestType));
                    break;
            }
        }

        #endregion
    }
}
