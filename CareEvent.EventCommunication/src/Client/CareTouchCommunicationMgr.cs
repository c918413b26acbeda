/*
 * Keeps one connection to the event server alive. It opens a TCP socket, wraps it in an SSL or a
 * plain communicator, sends a lockdown access request and derives a session key from the server's
 * challenge, then sends pings on a timer. It closes the link when the server stays silent too long
 * or the socket fails. Connecting and pinging run as functions put on _connectionQueue by Start,
 * the validation timer, a failed first attempt and CloseConnections. The sender, receiver and
 * session key are shared state changed under _lock. Incoming messages pass through
 * OnMessageReceived, which handles the handshake, pings and settings itself before forwarding all
 * but pings to MessageReceived.
 */
using System;
using System.Globalization;
using System.Net.Security;
using System.Net.Sockets;
using CareEvent.EventCommunication.Model;
using Zentevik.Platform;

namespace CareEvent.EventCommunication.Client {
    public class CareTouchCommunicationMgr : ICommunicationMgr, IDisposable {
        /// <summary>
        /// Keep-alive period in seconds, used when the KeepActiveTimer setting is missing or not a
        /// plain unsigned integer.
        /// </summary>
        private const int DefaultPingInterval = 10;
        /// <summary>
        /// Seconds added to two keep-alive periods to get the silence limit; with the default 10
        /// that limit is 2 * 10 + 5 = 25 seconds.
        /// </summary>
        private const int DisconnectDelayBuffer = 5;
        private const int OneSecondInMilliseconds = 1000;
        /// <summary>
        /// For the first 60 seconds after a connection is made, a heartbeat timeout does not close
        /// it.
        /// </summary>
        private const int InitialConnectionGracePeriodInMs = 60000;
        /// <summary>
        /// Limit passed both to the SSL authentication and to the plain ping check in
        /// EstablishNewConnection.
        /// </summary>
        private const int VerifyConnectionTimeout = 3000;

        private readonly int _port;
        private readonly string _hostname = string.Empty;
        private readonly EventInfoParser _dataFormatter;
        private readonly TcpClientWrapperFactory _tcpClientWrapperFactory;
        private readonly CareTouchEventReceiverFactory _receiverFactory;
        private readonly CareTouchEventSenderFactory _senderFactory;
        private readonly MobileTcpCommunicatorFactory _communicatorFactory;
        private readonly StopwatchAdapter _elapsedConnectionStopwatch;
        private readonly LastWinsFunctionQueue _connectionQueue;

        private ICareTouchEventReceiver _receiver;
        private CareTouchEventSender _sender;
        private TimerEx _connectionValidationTimer;
        private EventSettingsResponse _currentSettings;
        private string _sessionKey = string.Empty;
        /// <summary>
        /// Stopwatch reading taken when the last message arrived; the heartbeat and disconnect
        /// notification checks measure silence from it.
        /// </summary>
        private long _lastDataReceivedTimeIntervalMs;
        /// <summary>
        /// Set when a connection is made and cleared once DisconnectNotificationAnnounced fires, so
        /// that event is raised at most once until the next successful connect.
        /// </summary>
        private bool _shouldNotifyDisconnectNotification;
        /// <summary>
        /// Cleared at the start of each connect attempt and set by any received message;
        /// CloseConnections reconnects by itself only when it is true.
        /// </summary>
        private bool _isVerifiedConnection;
        private bool _validatePingResponse = true;
        /// <summary>
        /// Lets a failed communicator setup queue one immediate retry; Start sets it again.
        /// </summary>
        private bool _isInitialConnectionAttempt = true;
        /// <summary>
        /// Flipped after each failed communicator setup, so attempts switch between SSL and plain
        /// TCP.
        /// </summary>
        private bool _isInitialAttemptSsl = true;
        private bool _isDisposed;

        private readonly object _lock = new object();
        public event EventHandler<GenericEventArgs<IEventMessage>> MessageReceived;
        public event EventHandler<ConnectionUpdateArgs> ConnectionStatusChanged;
        public event EventHandler<EventArgs> PingResponseReceived;
        public event EventHandler<StringEventArgs> InvalidMessageReceived;
        public event EventHandler<EventArgs> NetworkPacketReceived;
        public event EventHandler<ConnectionUpdateArgs> DisconnectNotificationAnnounced;
        public event EventHandler<GenericEventArgs<System.Security.Cryptography.X509Certificates.X509Certificate, SslPolicyErrors, System.Security.Cryptography.X509Certificates.X509Chain>> SllPolicyErrorOccurred;

        public string Hostname { get { return _hostname; } }
        public int Port { get { return _port; } }
        public bool IsDemoMode { get { return false; } }
        /// <summary>
        /// When false, VerifyAndPerformPingRequest skips the silence check and always pings.
        /// </summary>
        public bool ValidatePingResponse
        {
            get { return _validatePingResponse; }
            set
            {
                _validatePingResponse = value;
                if (_validatePingResponse)
                {
                    // Turning validation on restarts the silence count from now, so time spent
                    // without validation cannot close the connection at once.
                    _lastDataReceivedTimeIntervalMs = _elapsedConnectionStopwatch.ElapsedMilliseconds; 
                }
            }
        }

        /// <summary>
        /// Uses freshly made default collaborators; the longer constructor takes them as arguments
        /// instead.
        /// </summary>
        public CareTouchCommunicationMgr(string hostname, int port, bool isInitialAttemptSsl, EventInfoParser dataFormatter, EventSettingsResponse initialSettings = null)
            : this(hostname, port, isInitialAttemptSsl, dataFormatter, initialSettings, new StopwatchAdapter(), new TcpClientWrapperFactory(), new CareTouchEventReceiverFactory(), new CareTouchEventSenderFactory(), new MobileTcpCommunicatorFactory(), new LastWinsFunctionQueue())
        {
        }

        public CareTouchCommunicationMgr(string hostname, int port, bool isInitialAttemptSsl, EventInfoParser dataFormatter, EventSettingsResponse initialSettings, StopwatchAdapter stopwatch, TcpClientWrapperFactory tcpClientFactory, CareTouchEventReceiverFactory receiverFactory, CareTouchEventSenderFactory senderFactory, MobileTcpCommunicatorFactory commFactory, LastWinsFunctionQueue functionQueue)
        {
            _hostname = hostname;
            _port = port;
            _isInitialAttemptSsl = isInitialAttemptSsl;
            _currentSettings = initialSettings ?? new EventSettingsResponse();

            _elapsedConnectionStopwatch = stopwatch;
            _dataFormatter = dataFormatter;
            _tcpClientWrapperFactory = tcpClientFactory;
            _receiverFactory = receiverFactory;
            _senderFactory = senderFactory;
            _communicatorFactory = commFactory;
            _connectionQueue = functionQueue;
            // The timer is built from the initial settings here but is only started by Start.
            UpdateConnectionValidationTimer();
        }

        public void Start()
        {
            // Restores the one immediate retry that a failed first communicator setup may use.
            _isInitialConnectionAttempt = true;
            if (_connectionValidationTimer != null)
            {
                _connectionValidationTimer.Start();
            }
            MaintainConnection();
        }

        public void MaintainConnection()
        {
            // The work is queued rather than run here: with no sender a new connection is made,
            // otherwise the connection is checked and pinged.
            _connectionQueue.Enqueue((() =>
            {
                if (_sender == null)
                {
                    EstablishNewConnection();
                    return;
                }

                VerifyAndPerformPingRequest();
            }));
        }

        public void SendMessage(IEventMessage message)
        {
            // Stamped with the current key, which is empty until the access handshake has
            // succeeded.
            message.SessionKey = _sessionKey;
            // Without a session key only the access request may go out; any other message is not
            // sent and Connecting is reported instead.
            if (!string.IsNullOrEmpty(_sessionKey) || message.Type == EventMessages.EventLockdownAccessRequest)
            {
                byte[] data = _dataFormatter.GetEventObjectBinary(message, true);
                Send(data);
            }
            else
            {
                DelegateHelper.Fire(ConnectionStatusChanged, this, new ConnectionUpdateArgs(ConnectionStatuses.Connecting));
            }
        }

        private void Send(byte[] data)
        {
            // EstablishNewConnection and CloseConnections set and clear _sender under the same
            // lock, so it cannot change between this check and the enqueue.
            lock (_lock)
            {
                if (_sender != null)
                {
                    _sender.EnqueueData(data);
                }
                else
                {
                    DelegateHelper.Fire(ConnectionStatusChanged, this,
                        new ConnectionUpdateArgs(ConnectionStatuses.Connecting));
                }
            }
        }

        private void OnInvalidMessageReceived(object sender, StringEventArgs args)
        {
            DelegateHelper.Fire(InvalidMessageReceived, this, args);
        }

        private void OnNetworkPacketReceived(object sender, EventArgs args)
        {
            DelegateHelper.Fire(NetworkPacketReceived);
        }

        private void OnMessageReceived(object sender, GenericEventArgs<IEventMessage> args)
        {
            // Any message counts as a sign of life: it moves the silence mark and marks the
            // connection as verified.
            _lastDataReceivedTimeIntervalMs = _elapsedConnectionStopwatch.ElapsedMilliseconds;
            _isVerifiedConnection = true;

            switch (args.Object.Type)
            {
                case EventMessages.EventLockdownAccessResponse:
                    var response = args.Object as EventLockdownAccessResponse;
                    // A key is derived only for Success or ServerMaximumCapacityExceeded from a
                    // server of version 3.0 or later; otherwise no key is set, SendMessage keeps
                    // reporting Connecting, and the response is still forwarded.
                    if (response != null &&
                        response.Result.Result
                            .IsOneOf(EventResults.Success, EventResults.ServerMaximumCapacityExceeded) &&
                        response.ServerVersion >= 3.0)
                    {
                        _sessionKey = _dataFormatter.GetSessionKey(response.Challenge);
                        DelegateHelper.Fire(ConnectionStatusChanged, this,
                            new ConnectionUpdateArgs(ConnectionStatuses.Connected));
                    }
                    break;
                case EventMessages.EventPingResponse:
                    if (args.Object is EventPingResponse)
                    {
                        DelegateHelper.Fire(PingResponseReceived);
                    }
                    return; // Don't pass events to subscribers
                case EventMessages.EventPingRequest:
                    var pingRequest = args.Object as EventPingRequest;
                    if (pingRequest != null)
                    {
                        // Server pings are answered with the same RequestId and never reach
                        // subscribers.
                        var pingResponse = new EventPingResponse(pingRequest.RequestId);
                        SendMessage(pingResponse);
                    }
                    return; // Don't pass events to subscribers
                case EventMessages.EventSettingsResponse:
                    var settingUpdate = args.Object as EventSettingsResponse;
                    if (settingUpdate != null)
                    {
                        // New settings replace the current ones, and the timer is rebuilt with the
                        // new keep-alive period and restarted; after Dispose the timer is null and
                        // this is skipped.
                        _currentSettings = settingUpdate;
                        if (_connectionValidationTimer != null)
                        {
                            UpdateConnectionValidationTimer();
                            _connectionValidationTimer.Start();
                        }
                    }
                    break;
            }
            DelegateHelper.Fire(MessageReceived, this, args);
        }

        private void OnConnectionClosed(object sender, AsyncTcpConnectionClosedEventArgs args)
        {
            string details;
            SocketError socketError;
            args.TryGetSocketError(out socketError, out details);
            // Refused, down, unreachable and unknown hosts become ServerNotAvailable, the generic
            // socket error becomes Unknown, and anything else becomes UnexpectedFailure.
            var reason = ConvertSocketErrorToSimpleReason(socketError);
            CloseConnections(reason, socketError);
        }

        private void OnSendDataFailure(object sender, GenericEventArgs<SocketError> args)
        {
            // Subscribers first see Connecting with reason Unknown, then CloseConnections reports
            // Disconnected with UnexpectedFailure.
            DelegateHelper.Fire(ConnectionStatusChanged, this, new ConnectionUpdateArgs(ConnectionStatuses.Connecting, ConnectionCloseReasons.Unknown, args.Object));
            CloseConnections(ConnectionCloseReasons.UnexpectedFailure, args.Object);
        }

        private bool ValidateServerCertificate(object sender,
            System.Security.Cryptography.X509Certificates.X509Certificate certificate,
            System.Security.Cryptography.X509Certificates.X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            // Any policy error rejects the certificate, which makes AuthenticateAsClient fail and
            // the next attempt use plain TCP.
            if (sslPolicyErrors == SslPolicyErrors.None)
            {
                return true;
            }
            
            DelegateHelper.Fire(SllPolicyErrorOccurred, this, new GenericEventArgs<System.Security.Cryptography.X509Certificates.X509Certificate, SslPolicyErrors, System.Security.Cryptography.X509Certificates.X509Chain>(certificate, sslPolicyErrors, chain));
            return false;
        }

        private void OnValidateConnection(object o, EventArgs args)
        {
            MaintainConnection();
        }

        // Establish new connection, updating local object using thread safe lock
        private void EstablishNewConnection()
        {
            // Cleared so that if this connection closes before any message arrives,
            // CloseConnections does not reconnect by itself.
            _isVerifiedConnection = false;
            var reason = ConnectionCloseReasons.Unknown;
            var socketError = SocketError.SocketError;
            var connected = false;
            var tcpClient = _tcpClientWrapperFactory.Create();
            try
            {
                var result = tcpClient.BeginConnect(_hostname, _port, null, null);
                // Waits up to ConnectSendSocketTimeout; on timeout connected stays false and
                // EndConnect is never called.
                connected = result.AsyncWaitHandle.WaitOne(EventDefinitions.ConnectSendSocketTimeout, true);
                if (connected)
                {
                    tcpClient.EndConnect(result);
                }
            }
            catch (Exception e)
            {
                // Exceptions other than SocketException keep reason Unknown and error SocketError.
                var socketException = e as SocketException;
                if (socketException != null)
                {
                    socketError = socketException.SocketErrorCode;
                    reason = ConvertSocketErrorToSimpleReason(socketError);
                }
                connected = false;
            }

            if (!connected)
            {
                // A failed connect disposes the client, reports ConnectionFailed and may announce
                // the disconnect if enough time has passed without data.
                tcpClient.Dispose();
                var args = new ConnectionUpdateArgs(ConnectionStatuses.ConnectionFailed, reason, socketError);
                DelegateHelper.Fire(ConnectionStatusChanged, this, args);
                NotifyDisconnectNotification(args);
                return;
            }
            tcpClient.TcpClient.SendTimeout = EventDefinitions.ConnectSendSocketTimeout;

            IMobileTcpCommunicator communicator = null;
            // Example: SSL authentication fails, so the flag turns false and the queued retry uses
            // plain TCP. If that also fails, the flag turns true again, but no immediate retry is
            // left and the next try waits for the timer.
            if (_isInitialAttemptSsl)
            {
                SslMobileTcpCommunicator sslCommunicator = _communicatorFactory.CreateSsl(tcpClient, Hostname);
                if (sslCommunicator.AuthenticateAsClient(VerifyConnectionTimeout, ValidateServerCertificate))
                {
                    sslCommunicator.Start();
                    communicator = sslCommunicator;
                }
                else
                {
                    sslCommunicator.Dispose();
                    _isInitialAttemptSsl = false;
                }
            }
            else
            {
                StandardMobileTcpCommunicator standardCommunicator = _communicatorFactory.CreateStandard(tcpClient);
                // A plain connection is accepted only if the ping sent through
                // StartClientConnection succeeds within the limit.
                var pingRequest = new EventPingRequest();
                byte[] pingObjectBinary = _dataFormatter.GetEventObjectBinary(pingRequest, true);
                if (standardCommunicator.StartClientConnection(pingObjectBinary, VerifyConnectionTimeout))
                {
                    communicator = standardCommunicator;
                }
                else
                {
                    standardCommunicator.Dispose();
                    _isInitialAttemptSsl = true;
                }
            }

            lock (_lock)
            {
                // If Dispose ran while connecting, or no communicator came up, the socket is
                // released instead of being kept.
                if (_isDisposed || communicator == null)
                {
                    tcpClient.TcpClient.Client.Dispose();
                    tcpClient.TcpClient.Close();
                    if (communicator != null)
                    {
                        communicator.Dispose();
                    }

                    // Only the first failure after Start queues a retry at once; later failures
                    // wait for the validation timer.
                    if (communicator == null && _isInitialConnectionAttempt)
                    {
                        _isInitialConnectionAttempt = false;
                        MaintainConnection();
                    }

                    return;
                }

                // Handlers are attached under the lock before the sender exists, so nothing is
                // received unhandled and CloseConnections always finds both to detach.
                _receiver = _receiverFactory.Create(communicator, _dataFormatter);
                _receiver.ConnectionClosed += OnConnectionClosed;
                _receiver.MessageReceived += OnMessageReceived;
                _receiver.InvalidMessageReceived += OnInvalidMessageReceived;
                _receiver.NetworkPacketReceived += OnNetworkPacketReceived;

                _sender = _senderFactory.Create(communicator, _dataFormatter);
                _sender.SendDataFailure += OnSendDataFailure;               
            }

            // The access request goes straight to the sender because SendMessage would hold back
            // other messages until the key derived from its response exists.
            var request = new EventLockdownAccessRequest(string.Empty, CareTouchInterfaceInfo.VendorName, CareTouchInterfaceInfo.ClientVersion);
            _sender.EnqueueMessage(request);

            _shouldNotifyDisconnectNotification = true;
            // Restarting the stopwatch begins the 60-second grace period for this connection.
            _elapsedConnectionStopwatch.Reset();
            _elapsedConnectionStopwatch.Start();
        }

        // Closes all connections, updating local object using thread safe lock
        private void CloseConnections(ConnectionCloseReasons reason, SocketError socketError = SocketError.SocketError)
        {
            lock (_lock)
            {
                // Only _sender is checked because EstablishNewConnection sets _receiver together
                // with it; a second call finds both null and does nothing.
                if (_sender != null)
                {
                    _receiver.ConnectionClosed -= OnConnectionClosed;
                    _receiver.MessageReceived -= OnMessageReceived;
                    _receiver.InvalidMessageReceived -= OnInvalidMessageReceived;
                    _receiver.NetworkPacketReceived -= OnNetworkPacketReceived;

                    _sender.SendDataFailure -= OnSendDataFailure;

                    _receiver.Dispose();
                    _sender.Dispose();

                    _sender = null;
                    _receiver = null;

                    // Clearing the key makes SendMessage refuse normal messages until the next
                    // handshake succeeds.
                    _sessionKey = string.Empty;

                    var args = new ConnectionUpdateArgs(ConnectionStatuses.Disconnected, reason, socketError);
                    DelegateHelper.Fire(ConnectionStatusChanged, this, args);
                    NotifyDisconnectNotification(args);

                    // Reconnection is queued only when not disposed and the closed connection had
                    // received data; otherwise the validation timer starts the next attempt.
                    if (!_isDisposed &&
                        _isVerifiedConnection /* We should not automatically continue to connect if we are not already verified*/ )
                    {
                        MaintainConnection();
                    }
                }
            }
        }

        private long GetSecondsSinceLastReceivedData()
        {
            // Integer division truncates: 25,999 ms of silence counts as 25 seconds.
            return (_elapsedConnectionStopwatch.ElapsedMilliseconds - _lastDataReceivedTimeIntervalMs) / OneSecondInMilliseconds;
        }

        private void VerifyAndPerformPingRequest()
        {
            var pingInterval = GetKeepAliveInterval(_currentSettings);
            // With the default interval, 25 seconds of silence triggers this branch; during the
            // grace period it neither closes the connection nor sends a ping.
            if (GetSecondsSinceLastReceivedData() >= ((pingInterval * 2) + DisconnectDelayBuffer) && _validatePingResponse)
            {
                if (_elapsedConnectionStopwatch.ElapsedMilliseconds > InitialConnectionGracePeriodInMs)
                {
                    // No data has been received from the server within two heartbeats, clean-up connections
                    CloseConnections(ConnectionCloseReasons.HeartbeatTimeout);
                }
                return;
            }

            lock (_lock)
            {
                if (_sender != null)
                {
                    var pingRequest = new EventPingRequest();
                    _sender.EnqueueMessage(pingRequest);
                }
            }
        }

        private void NotifyDisconnectNotification(ConnectionUpdateArgs updateArgs)
        {
            if (_shouldNotifyDisconnectNotification)
            {
                // Uses ServerResponseTimer when set, otherwise the same limit as the heartbeat
                // check, 25 seconds by default.
                var maxWaitSeconds = GetDisconnectNotificationDelay(_currentSettings);
                if (GetSecondsSinceLastReceivedData() >= maxWaitSeconds)
                {
                    _shouldNotifyDisconnectNotification = false;
                    DelegateHelper.Fire(DisconnectNotificationAnnounced, this, updateArgs);
                }
            }
        }

        private void UpdateConnectionValidationTimer()
        {
            if (_connectionValidationTimer != null)
            {
                _connectionValidationTimer.Dispose();
            }

            // Converted to milliseconds for the timer, 10,000 by default.
            var timerPeriodInMilliseconds = GetKeepAliveInterval(_currentSettings) * OneSecondInMilliseconds;
            _connectionValidationTimer = new TimerEx(OnValidateConnection, null, timerPeriodInMilliseconds);
        }

        private ConnectionCloseReasons ConvertSocketErrorToSimpleReason(SocketError socketError)
        {
            switch (socketError)
            {
                case SocketError.SocketError:
                    return ConnectionCloseReasons.Unknown;

                case SocketError.ConnectionRefused:
                case SocketError.HostDown:
                case SocketError.HostUnreachable:
                case SocketError.HostNotFound:
                    return ConnectionCloseReasons.ServerNotAvailable;

                default:
                    return ConnectionCloseReasons.UnexpectedFailure;
            }
        }

        private int GetKeepAliveInterval(EventSettingsResponse settings)
        {
            string settingValue;
            int pingInterval;
            // NumberStyles.None rejects signs and whitespace, so values such as "-5" or " 10" fall
            // back to the default.
            if (settings.Settings.TryGetValue(EventManagementSettings.KeepActiveTimer, out settingValue) &&
                int.TryParse(settingValue, NumberStyles.None, CultureInfo.InvariantCulture, out pingInterval))
            {
                return pingInterval;
            }

            return DefaultPingInterval;
        }

        private int GetDisconnectNotificationDelay(EventSettingsResponse settings)
        {
            string settingValue;
            int pingInterval;
            if (settings.Settings.TryGetValue(EventManagementSettings.ServerResponseTimer, out settingValue) &&
                int.TryParse(settingValue, NumberStyles.None, CultureInfo.InvariantCulture, out pingInterval))
            {
                return pingInterval;
            }

            return GetKeepAliveInterval(settings) * 2 + DisconnectDelayBuffer;
        }

        protected virtual void Dispose(bool isCalledByUser)
        {
            lock (_lock)
            {
                // Only the explicit path does any work; a call with false does nothing.
                if (isCalledByUser)
                {
                    // The queue is cleared first so no pending connect runs. _isDisposed is set
                    // before closing so CloseConnections does not reconnect and a connect in
                    // progress discards its communicator; the nested lock is allowed because C#
                    // locks are re-entrant.
                    _connectionQueue.Clear();
                    _isDisposed = true;
                    CloseConnections(ConnectionCloseReasons.ServerNotAvailable);
                    if (_connectionValidationTimer != null)
                    {
                        _connectionValidationTimer.Dispose();
                        _connectionValidationTimer = null;
                    }
                }
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
