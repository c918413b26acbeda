/*
 * Keeps one outgoing TCP connection to a fixed host and port, writes byte arrays to it, and
 * reconnects on a timer. Connects, sends and teardowns all go to the ThreadPoolFunctionQueue
 * through Enqueue, which drops work once the sender is disposed. The shared fields _tcpClient,
 * _byteReceiver and _isConnected are read and written from those queued actions. An
 * AsyncTcpByteReceiver is started on each new connection to learn of closure, which queues a
 * teardown; the next timer tick then queues a new connect attempt. Send results reach callers only
 * through an optional callback.
 */
using System;
using System.Net.Sockets;
using System.Threading;

namespace Zentevik.Platform
{
    public class TcpSender : IDisposable
    {
        /// <summary>
        /// Both values are in milliseconds: a 20 s send timeout and 15 s between reconnect checks.
        /// </summary>
        private const int DefaultSendTimeout = 20000;
        private const int DefaultReconnectInterval = 15000;

        private readonly object _disposeLock1 = new object();

        private readonly string _hostname = string.Empty;

        private readonly TimerEx _reconnectTimer;
        private readonly ThreadPoolFunctionQueue _queue;

        private TcpClient? _tcpClient = null!;
        private AsyncTcpByteReceiver? _byteReceiver = null!;

        private bool _isDisposed;
        private bool _isConnected;

        private readonly int _port;
        private readonly int _sendTimeoutInMs;

        public TcpSender(string hostname, int port) : this(hostname, port, DefaultSendTimeout)
        {
        }

        public TcpSender(string hostname, int port, int sendTimeInMs) : this(hostname, port, sendTimeInMs, DefaultReconnectInterval)
        {
        }

        public TcpSender(string hostname, int port, int sendTimeoutInMs, int reconnectInterval) : this(hostname, port, sendTimeoutInMs, reconnectInterval, new TimerEx(), new ThreadPoolFunctionQueue())
        {
        }

        /// <summary>
        /// The first connection attempt is queued, and the constructor does not wait for it. If
        /// that attempt fails, it is retried only on a timer tick.
        /// </summary>
        public TcpSender(string hostname, int port, int sendTimeoutInMs, int reconnectInterval, TimerEx reconnectTimer, ThreadPoolFunctionQueue queue)
        {
            _hostname = hostname;

            _port = port;
            _sendTimeoutInMs = sendTimeoutInMs;
            _queue = queue;

            Enqueue(TryConnect);

            _reconnectTimer = reconnectTimer;
            _reconnectTimer.Change(reconnectInterval, reconnectInterval);
            _reconnectTimer.Tick += OnReconnect;
            _reconnectTimer.Start();
        }

        private void Enqueue(Action action)
        {
            lock (_disposeLock1)
            {
                if (_isDisposed)
                {
                    return;
                }

                _queue.Enqueue(action);
            }
        }

        /// <summary>
        /// The connected check runs inside the queued action, not on the timer's thread, so it sees
        /// the state at the time the action runs.
        /// </summary>
        private void OnReconnect(object sender, GenericEventArgs<object> args)
        {
            Enqueue(() =>
            {
                if (!_isConnected)
                {
                    TryConnect();
                }
            });
        }

        /// <summary>
        /// _isConnected is cleared first. On any failure the new client is disposed, the error is
        /// logged and the flag stays false, so a later tick tries again.
        /// </summary>
        private void TryConnect()
        {
            _isConnected = false;

            var tcpClient = new TcpClient();
            try
            {
                tcpClient.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.KeepAlive, true);
                tcpClient.SendTimeout = _sendTimeoutInMs;
                tcpClient.Connect(_hostname, _port);
            }
            catch (Exception exception)
            {
                tcpClient.Dispose();

                Log.Platform.Err("TcpSender: Failed to connect to {0}:{1} ({2})", _hostname, _port, exception);
                return;
            }

            // The receiver is used only for its ConnectionClosed event; nothing subscribes to
            // incoming data.
            _byteReceiver = new AsyncTcpByteReceiver(tcpClient, false);
            _byteReceiver.ConnectionClosed += OnConnectionClosed;
            _byteReceiver.Start();

            // _tcpClient is assigned before _isConnected becomes true, which TrySend relies on
            // when it dereferences _tcpClient.
            _tcpClient = tcpClient;
            _isConnected = true;
        }

        private void OnConnectionClosed(object sender, AsyncTcpConnectionClosedEventArgs e)
        {
            Enqueue(OnClientDisconnected);
        }

        /// <summary>
        /// The fields are copied and nulled before disposal, so a second closure notification finds
        /// _tcpClient null and only clears the flag.
        /// </summary>
        private void OnClientDisconnected()
        {
            var tcpClient = _tcpClient;
            var byteReceiver = _byteReceiver;

            if (tcpClient == null)
            {
                _isConnected = false;
                return;
            }

            _tcpClient = null;
            _byteReceiver = null;

            tcpClient.Dispose();
            byteReceiver!.Dispose();

            _isConnected = false;
        }

        /// <summary>
        /// Calls from the finalizer path do nothing. Under the lock, pending actions are cleared
        /// and _isDisposed is set, so later Enqueue calls from timer or receiver callbacks wait for
        /// the lock and then drop their action. Sends removed by Clear never invoke onSendFinished.
        /// </summary>
        protected virtual void Dispose(bool isCalledByUser)
        {
            lock (_disposeLock1)
            {
                if (!isCalledByUser)
                {
                    return;
                }

                if (_isDisposed)
                {
                    return;
                }

                _reconnectTimer.Stop();
                _reconnectTimer.Dispose();

                _queue.Clear();

                _isDisposed = true;

                using (var mre = new ManualResetEvent(false))
                {
                    // Blocks until the queue has run this marker action, and only then disposes
                    // the connection.
                    _queue.Enqueue(WaitUntilQueueFlushed, mre);
                    mre.WaitOne();
                }

#pragma warning disable CA1816
                if (_tcpClient != null)
                {
                    _tcpClient.Dispose();
                }

                if (_byteReceiver != null)
                {
                    _byteReceiver.Dispose();
                }
#pragma warning restore CA1816
            }
        }

        private void WaitUntilQueueFlushed(ManualResetEvent mre)
        {
            mre.Set();
        }

        /// <summary>
        /// When not connected, false is reported without touching the socket. Otherwise Write can
        /// block for up to the send timeout, and any exception is logged and reported as false.
        /// </summary>
        private void TrySend(byte[] data, Action<bool> onSendFinished)
        {
            if (!_isConnected)
            {
                onSendFinished?.Invoke(false);
                return;
            }

            try
            {
                var networkStream = _tcpClient!.GetStream();
                networkStream.Write(data, 0, data.Length);

                onSendFinished?.Invoke(true);
            }
            catch (Exception exception)
            {
                onSendFinished?.Invoke(false);

                Log.Platform.Err("TcpSender: Failed to send message to {0}:{1} ({2})", _hostname, _port, exception);
            }
        }

        /// <summary>
        /// No callback is passed, so a failed send is only logged.
        /// </summary>
        public virtual void Send(byte[] data)
        {
            Enqueue(() => TrySend(data, null!));
        }

        /// <summary>
        /// onSendFinished runs in the queued action and gets true only when Write returned without
        /// throwing.
        /// </summary>
        public virtual void Send(byte[] data, Action<bool> onSendFinished)
        {
            Enqueue(() => TrySend(data, onSendFinished));
        }

        #region IDisposable Support

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
