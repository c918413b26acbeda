/*
 * Keeps a TCP connection to a Mobility server alive while started. Start turns on a keep-alive
 * timer and queues Connect. From then on, each timer tick either sends a ping when a communicator
 * exists or queues another Connect. Connect does the slow network work outside _lock and only
 * publishes the client and communicator under it, while CloseConnection takes them out under the
 * lock. _lock guards _isStarted, _isDisposed, _tcpClient and _communicator. Incoming blocks are
 * unwrapped and passed to the base class's ProcessResponseMessage.
 */
using System;
using System.Net.Security;
using System.Reactive.Concurrency;
using System.Security.Cryptography.X509Certificates;
using CareEvent.EventCommunication.Client;
using CareEvent.EventCommunication.Model;
using Zentevik.CareEvent.DeviceCommunication;
using Zentevik.iX.DependencyInjection;
using Zentevik.Platform;

namespace Zentevik.CareTouch.Business
{
    /// <summary>
    /// The connection to a Mobility server over TCP (SSL first when asked, else plain), with the
    /// same message blocks as the event server: [int32 length][flag byte][body].
    /// </summary>
    public class MobilityServerLiveCommunicationMgr : MobilityServerCommunicationMgr
    {
        /// <summary>
        /// Bounds both the TCP connect wait and, once connected, each send.
        /// </summary>
        private const int ConnectTimeoutMs = 8000;
        /// <summary>
        /// Time allowed for the SSL handshake, or for the first plain ping that
        /// StartClientConnection sends.
        /// </summary>
        private const int VerifyConnectionTimeoutMs = 3000;
        /// <summary> A ping goes out, or a lost connection is retried, at this period. </summary>
        private const int KeepAlivePeriodMs = 10000;

        private readonly string _hostname;
        private readonly int _port;
        private readonly TcpClientWrapperFactory _tcpClientWrapperFactory = new TcpClientWrapperFactory();
        private readonly MobileTcpCommunicatorFactory _communicatorFactory = new MobileTcpCommunicatorFactory();
        /// <summary>
        /// Every Connect attempt goes through this queue, whether it comes from Start or from the
        /// keep-alive tick.
        /// </summary>
        private readonly LastWinsFunctionQueue _connectionQueue = new LastWinsFunctionQueue();
        private readonly TimerEx _keepAliveTimer;
        private readonly object _lock = new object();

        private TcpClientWrapper _tcpClient;
        private IMobileTcpCommunicator _communicator;
        /// <summary>
        /// Picks the protocol of the next attempt; it flips after each failed handshake, so
        /// attempts alternate between SSL and plain until one works.
        /// </summary>
        private bool _isInitialAttemptSsl;
        private bool _isStarted;
        private bool _isDisposed;

        public MobilityServerLiveCommunicationMgr(string hostname, int port, string username, string password, bool attemptSslConnection)
            : this(hostname, port, username, password, attemptSslConnection, ComponentResolver.ResolveInterface<IDeviceInfoHelper>(), new EventLoopScheduler())
        {
        }

        public MobilityServerLiveCommunicationMgr(string hostname, int port, string username, string password, bool attemptSslConnection,
            IDeviceInfoHelper deviceInfo, IScheduler msgProcessor)
            : base(deviceInfo, msgProcessor)
        {
            _hostname = hostname;
            _port = port;
            _isInitialAttemptSsl = attemptSslConnection;
            // Created here but not started until Start, so no ping or reconnect happens before
            // that.
            _keepAliveTimer = new TimerEx(OnKeepAlive, null, KeepAlivePeriodMs);
            SetUserInfo(username, password);
        }

        public override string Hostname => _hostname;

        public override int Port => _port;

        public override void Start()
        {
            lock (_lock)
            {
                // Repeated Start calls, and calls after disposal, do nothing; the timer and the
                // first attempt start only once.
                if (_isStarted || _isDisposed)
                {
                    return;
                }

                _isStarted = true;
                _keepAliveTimer.Start();
                _connectionQueue.Enqueue(Connect);
            }
        }

        public override void Stop()
        {
            lock (_lock)
            {
                if (!_isStarted)
                {
                    return;
                }

                _isStarted = false;
                _keepAliveTimer.Stop();
                // Clearing the queue drops an attempt that has not run yet; an attempt already
                // running sees _isStarted false before it publishes, and it throws its connection
                // away.
                _connectionQueue.Clear();
            }

            CloseConnection();
        }

        public override void Restart()
        {
            // Like the demo manager, a manager that was never started stays stopped.
            if (_isStarted)
            {
                Stop();
                Start();
            }
        }

        public override bool SendMessage(IMobileDeviceRequest message, bool isEncrypted = true)
        {
            // The message is formatted before the lock is taken; false means no connection is up
            // or the communicator refused the data, and the message is not kept for later.
            var data = DataFormatter.GetMessageBinary(message, isEncrypted);
            lock (_lock)
            {
                return _communicator != null && _communicator.SendData(data);
            }
        }

        /// <summary>
        /// Connects, then sends the lockdown request that starts the handshake. A failed attempt
        /// is retried by the keep-alive timer; an SSL attempt that fails falls back to plain.
        /// </summary>
        private void Connect()
        {
            lock (_lock)
            {
                // Returns at once when stopped or already connected, so extra attempts queued by
                // the timer do no harm.
                if (!_isStarted || _communicator != null)
                {
                    return;
                }
            }

            UpdateConnectionStatus(ConnectionStatuses.Connecting);

            var tcpClient = _tcpClientWrapperFactory.Create();
            var connected = false;
            try
            {
                var result = tcpClient.BeginConnect(_hostname, _port, null, null);
                // Waits at most 8 seconds; a timeout or any exception while connecting counts as a
                // failure, and the next keep-alive tick tries again.
                connected = result.AsyncWaitHandle.WaitOne(ConnectTimeoutMs, true);
                if (connected)
                {
                    tcpClient.EndConnect(result);
                }
            }
            catch (Exception)
            {
                connected = false;
            }

            if (!connected)
            {
                tcpClient.Dispose();
                UpdateConnectionStatus(ConnectionStatuses.ConnectionFailed);
                return;
            }

            tcpClient.TcpClient.SendTimeout = ConnectTimeoutMs;

            IMobileTcpCommunicator communicator = null;
            if (_isInitialAttemptSsl)
            {
                var sslCommunicator = _communicatorFactory.CreateSsl(tcpClient, _hostname);
                if (sslCommunicator.AuthenticateAsClient(VerifyConnectionTimeoutMs, ValidateServerCertificate))
                {
                    communicator = sslCommunicator;
                }
                else
                {
                    sslCommunicator.Dispose();
                    // The next attempt, not this one, uses plain TCP.
                    _isInitialAttemptSsl = false;
                }
            }
            else
            {
                var standardCommunicator = _communicatorFactory.CreateStandard(tcpClient);
                // An unencrypted ping with empty fields goes to StartClientConnection with the
                // verify timeout; its result decides whether the plain link is kept.
                var ping = DataFormatter.GetMessageBinary(new MobilePingRequest(string.Empty, string.Empty), false);
                if (standardCommunicator.StartClientConnection(ping, VerifyConnectionTimeoutMs))
                {
                    communicator = standardCommunicator;
                }
                else
                {
                    standardCommunicator.Dispose();
                    // A failed plain probe sends the next attempt back to SSL.
                    _isInitialAttemptSsl = true;
                }
            }

            lock (_lock)
            {
                // Also reached after a failed handshake, where communicator is null; a Stop during
                // the attempt likewise throws away a working link here.
                if (communicator == null || !_isStarted)
                {
                    communicator?.Dispose();
                    tcpClient.Dispose();
                    UpdateConnectionStatus(ConnectionStatuses.ConnectionFailed);
                    return;
                }

                _tcpClient = tcpClient;
                _communicator = communicator;
                // Only the SSL communicator is started after the handlers are attached; the plain
                // one was already started by StartClientConnection above.
                _communicator.MsgBlockReceived += OnMsgBlockReceived;
                _communicator.ConnectionClosed += OnConnectionClosed;
                (_communicator as SslMobileTcpCommunicator)?.Start();
            }

            // The status becomes Connected before the lockdown request, which begins the handshake
            // on the new link.
            UpdateConnectionStatus(ConnectionStatuses.Connected);
            SendLockdownRequest();
        }

        /// <summary>
        /// The connection is taken out under the lock and torn down outside it: the receiver raises
        /// ConnectionClosed while holding its own lock, which its Dispose waits for.
        /// </summary>
        private void CloseConnection()
        {
            IMobileTcpCommunicator communicator;
            TcpClientWrapper tcpClient;
            lock (_lock)
            {
                communicator = _communicator;
                tcpClient = _tcpClient;
                _communicator = null;
                _tcpClient = null;
            }

            // Returns when the link is already closed, so a Stop that races a ConnectionClosed
            // event tears down and reports Disconnected only once.
            if (communicator == null)
            {
                return;
            }

            communicator.MsgBlockReceived -= OnMsgBlockReceived;
            communicator.ConnectionClosed -= OnConnectionClosed;
            communicator.Dispose();
            tcpClient.Dispose();
            UpdateConnectionStatus(ConnectionStatuses.Disconnected);
        }

        private void OnMsgBlockReceived(object sender, AsyncTcpMessageBlockReceivedEventArgs args)
        {
            // Empty blocks carry no message and are dropped.
            if (args.Payload.Length == 0)
            {
                return;
            }

            // GetMessageBody takes the body out of the block and reports through isJson which
            // format it has; both go to the base class.
            var body = DataFormatter.GetMessageBody(args.Payload, out var isJson);
            ProcessResponseMessage(body, isJson);
        }

        private void OnConnectionClosed(object sender, AsyncTcpConnectionClosedEventArgs args)
        {
            // Only drops the link; while the manager is still started, the next keep-alive tick
            // reconnects.
            CloseConnection();
        }

        private void OnKeepAlive(object sender, GenericEventArgs<object> args)
        {
            bool isConnected;
            lock (_lock)
            {
                isConnected = _communicator != null;
            }

            // A tick with a connection sends a ping; a tick without one queues a reconnect, so a
            // lost link is retried every 10 seconds.
            if (isConnected)
            {
                SendPingRequest();
            }
            else
            {
                _connectionQueue.Enqueue(Connect);
            }
        }

        private bool ValidateServerCertificate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            // Any policy error rejects the certificate and is recorded in IsSslError; the failed
            // handshake then makes the next attempt plain.
            IsSslError = sslPolicyErrors != SslPolicyErrors.None;
            return !IsSslError;
        }

        protected override void Dispose(bool disposing)
        {
            if (!_isDisposed)
            {
                if (disposing)
                {
                    // Stop runs first, so the connection closes and the timer halts before the
                    // timer is disposed; setting _isDisposed under the lock afterwards makes any
                    // later Start return.
                    Stop();
                    _keepAliveTimer.Dispose();
                }

                lock (_lock)
                {
                    _isDisposed = true;
                }
            }

            base.Dispose(disposing);
        }
    }
}
