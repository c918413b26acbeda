using System;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using Zentevik.Platform;

namespace Zentevik.Platform
{
    /// <summary>
    /// Class to do asynchronous TCP communication. It operates on byte collections.
    /// </summary>
    public class AsyncTcpByteReceiver : IDisposable
    {
        private readonly object _lock = new object();
        /// <summary>
        /// All data and close notifications go through this one queue instead of being raised from
        /// the read callback. Each is enqueued under the lock, so the queue holds them in read
        /// order.
        /// </summary>
        private readonly ThreadPoolFunctionQueue _notificationOrderQueue = null;
        private readonly Stream _stream;
        private readonly bool _isAuthenticated;
        /// <summary>
        /// Bytes requested per read. Each Start allocates a new buffer of this size.
        /// </summary>
        private int _maxReceiveBufferSize = 5000; // 5K bytes.
        
        /// <summary>
        /// Event raised when a message is received asynchronously.
        /// </summary>
        public virtual event EventHandler<GenericEventArgs<TcpClient, byte[]>> DataReceived;

        /// <summary>
        /// Event raised when the connection is closed.
        /// </summary>
        public virtual event EventHandler<AsyncTcpConnectionClosedEventArgs> ConnectionClosed;

        #region private utility methods

        private readonly TcpClientWrapper _tcpClient;
        private IPEndPoint _ipEP;
        /// <summary>
        /// When false, Dispose leaves both the client and the stream open.
        /// </summary>
        private readonly bool _ownsTcpClient;

        //add same variable to any derived class
        private bool _isDisposed = false;

        //The Dispose(bool disposing) executes in two distinct scenarios.
        //If disposing equals true, the method has been called directly
        //or indirectly by a user's code. Managed and unmanaged resources
        //can be disposed.
        //If disposing equals false, the method has been called by the
        //runtime from inside the finalizer and you should not reference
        //other objects. Only unmanaged resources can be disposed.
        protected virtual void Dispose(bool isCalledByUser)
        {
            lock (_lock)
            {
                //Check to see if Dispose has already been called.
                if (this._isDisposed) return;
                // Dispose only if called by a users code.
                if (isCalledByUser && _ownsTcpClient) _tcpClient.Dispose();
                if (_ownsTcpClient) _stream.Dispose();
                //Note disposing has been done.
                _isDisposed = true;
            }
        }

        /// <summary>
        /// Each processed read calls Start to issue the next one. A read that completed
        /// synchronously is handed to MethodHelper.AsyncInvoke instead of being processed on this
        /// call path.
        /// </summary>
        private void DoDataRead(IAsyncResult ar)
        {
            if (ar.CompletedSynchronously) MethodHelper.AsyncInvoke(DoDataAsyncRead, ar);
            else DoDataAsyncRead(ar);
        }

        private void DoDataAsyncRead(IAsyncResult ar)
        {
            lock (_lock)
            {
                 // A read that completes after Dispose is ignored: EndRead is not called and no
                 // events are raised.
                 if (_isDisposed) return;

                int len;
                // AsyncState is the buffer that Start passed to BeginRead, so each read owns its
                // buffer.
                byte[] dataReceived = (byte[])ar.AsyncState;
                try
                {
                    len = _stream.EndRead(ar);
                }
                catch (Exception ex)
                {
                    // A failed EndRead is reported as a Forceful close, and no further read is
                    // issued.
                    _notificationOrderQueue.Enqueue(() => NotifyConnectionClosed(TcpDisconnectModes.Forceful, ex));
                    return;
                }
                // Zero bytes means the peer closed the connection. A Normal close is reported and
                // reading stops.
                if (len == 0)
                {
                    // Number of bytes = 0 : means closed.
                    _notificationOrderQueue.Enqueue(() => NotifyConnectionClosed(TcpDisconnectModes.Normal));
                    return;
                }
                // Only the bytes actually read are passed on. For example, a 5000-byte buffer with
                // 120 bytes read gives a 120-byte array.
                byte[] data = new byte[len];
                System.Buffer.BlockCopy(dataReceived, 0, data, 0, len);
                _notificationOrderQueue.Enqueue(NotifyDataReceived, data);
                // Issued while still holding the lock and after the data is enqueued, so the next
                // read's notification cannot be queued ahead of this one.
                Start();
            }
        }

        /// <summary>
        /// Only an IOException wrapping a SocketException supplies an error code and message. Any
        /// other case, including a Normal close with no exception, reports SocketError.SocketError
        /// and an empty message.
        /// </summary>
        private void NotifyConnectionClosed(TcpDisconnectModes disconnectMode, Exception ex = null)
        {
            SocketError err = SocketError.SocketError;
            string msg = string.Empty;
            if (ex is IOException ioEx)
            {
                if (ioEx.InnerException is SocketException sockEx)
                {
                    err = sockEx.SocketErrorCode;
                    msg = sockEx.Message;
                }
            }
            DelegateHelper.Fire(ConnectionClosed, this, new AsyncTcpConnectionClosedEventArgs(_ipEP, disconnectMode, err, msg));
            // Dispose runs after the event, so handlers see the receiver before it is closed.
            Dispose();
        }

        private void NotifyDataReceived(byte[] data)
        {
            DelegateHelper.Fire(DataReceived, this, new GenericEventArgs<TcpClient, byte[]>(_tcpClient.TcpClient, data));
        }

        private void OnDataRead(IAsyncResult ar)
        {
            MyThread.DoTask(DoDataRead, ar);
        }

        #endregion private utility methods

        internal AsyncTcpByteReceiver(TcpClientWrapper tcpClient, bool ownsTcpClient, SslStream stream, 
            SecuritySetting securitySetting, ThreadPoolFunctionQueue functionQueue, SslConnectionFactory sslFactory)
        {
            _tcpClient = tcpClient;
            _ownsTcpClient = ownsTcpClient;
            _notificationOrderQueue = functionQueue;

            // The stream comes from, in this order: a given SslStream, the plain network stream
            // when there is no security setting, or an SslStream built by the factory.
            // Authentication is read only once, here.
            if (stream != null) // stream is not null means the incoming request has encrypted.
            {    
                _isAuthenticated = stream.IsAuthenticated;
                _stream = stream;
            }
            else if (securitySetting == null)
            {
                // A plain stream counts as authenticated, so Start will read from it.
                _isAuthenticated = true;
                _stream = tcpClient.GetStream();
            }
            else
            {
                var sslStreamWrapper = sslFactory.InitializeServer(tcpClient, securitySetting);
                _isAuthenticated = sslStreamWrapper.IsAuthenticated;
                _stream = sslStreamWrapper.SslStream;
            }
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="tcpClient">The tcp client.</param>
        public AsyncTcpByteReceiver(TcpClient tcpClient) : this(new TcpClientWrapper(tcpClient))
        {
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="tcpClient">The tcp client.</param>
        public AsyncTcpByteReceiver(TcpClientWrapper tcpClient) : this(tcpClient, true)
        {
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="tcpClient">The tcp client.</param>
        /// <param name="ownsTcpClient">Wether or not this instance owns the tcpClient - if true this instance will close the tcp connection if disposed.</param>
        public AsyncTcpByteReceiver(TcpClientWrapper tcpClient, bool ownsTcpClient) : this(tcpClient, ownsTcpClient, null)
        {
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="tcpClient">The tcp client.</param>
        /// <param name="ownsTcpClient">Wether or not this instance owns the tcpClient - if true this instance will close the tcp connection if disposed.</param>
        public AsyncTcpByteReceiver(TcpClient tcpClient, bool ownsTcpClient) : this(new TcpClientWrapper(tcpClient), ownsTcpClient, null)
        {
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="tcpClient">The tcp client.</param>
        /// <param name="ownsTcpClient">Wether or not this instance owns the tcpClient - if true this instance will close the tcp connection if disposed.</param>
        /// <param name="securitySetting">The security setting used to setup a secure connection.</param>
        public AsyncTcpByteReceiver(TcpClient tcpClient, bool ownsTcpClient, SecuritySetting securitySetting) : this(new TcpClientWrapper(tcpClient), ownsTcpClient, securitySetting)
        {
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="tcpClient">The tcp client.</param>
        /// <param name="ownsTcpClient">Wether or not this instance owns the tcpClient - if true this instance will close the tcp connection if disposed.</param>
        /// <param name="securitySetting">The security setting used to setup a secure connection.</param>
        public AsyncTcpByteReceiver(TcpClientWrapper tcpClient, bool ownsTcpClient, SecuritySetting securitySetting) : this(tcpClient, ownsTcpClient, null, securitySetting, new ThreadPoolFunctionQueue(), new SslConnectionFactory())
        {
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="tcpClient">The tcp client.</param>
        /// <param name="stream">Then the owner already create a SslStream.</param>
        public AsyncTcpByteReceiver(TcpClient tcpClient, SslStream stream) : this(new TcpClientWrapper(tcpClient), true, stream, null, new ThreadPoolFunctionQueue(), new SslConnectionFactory())
        {
        }

        /// <summary>
        /// ReceiveBufferSize is the maximum size in bytes that is received during an interation.
        /// </summary>
        public virtual int ReceiveBufferSizeInBytes
        {
            get
            {
                return _maxReceiveBufferSize;
            }
            set
            {
                // Must not be negative. Start allocates a buffer of this size outside its try
                // block, so the exception reaches the caller of Start.
                _maxReceiveBufferSize = value;
            }
        }

        /// <summary>
        /// To start receiving when data comes in on the asocicated socket. The event DataReceived is raised when a message has been received. If the connection is closed the event ConnectionClosed will be raised.
        /// </summary>
        public virtual bool Start()
        {
            byte[] receivedBuffer = new byte[ReceiveBufferSizeInBytes];
            // Setup host ip and port.
            try
            {
                IPEndPoint remoteEndPoint = (IPEndPoint)_tcpClient.RemoteEndPoint;
                // The end point is copied on every Start, and this copy is what close events and
                // EndPoint report.
                _ipEP = new IPEndPoint(remoteEndPoint.Address, remoteEndPoint.Port);  // Address here may change if connects to localhost.
                // Throwing sends an unauthenticated stream down the same path as any other
                // failure: a Forceful close is queued and Start returns false.
                if (!_isAuthenticated)
                    throw new System.Security.Authentication.AuthenticationException();
                _stream.BeginRead(receivedBuffer, 0, ReceiveBufferSizeInBytes, OnDataRead, receivedBuffer);
            }
            catch (Exception ex)
            {
                Log.Platform.Verbose($"TCP disconnect {ex}");
                _notificationOrderQueue.Enqueue(() => NotifyConnectionClosed(TcpDisconnectModes.Forceful, ex));
                return false;
            }
            return true;
        }

        /// <summary>
        /// Indicates whether the socket is associated with a remote host.
        /// </summary>
        /// <returns>True if the IP is connected otherwise false.</returns>
        public virtual bool IsConnected()
        {
            return _tcpClient.TcpClient.Connected;
        }

        /// <summary>
        /// Remote Endpoint
        /// </summary>
        public virtual IPEndPoint EndPoint
        {
            get
            {
                // Before Start has run, this returns IPAddress.Any with port 0 and keeps it.
                if (_ipEP == null)
                    _ipEP = new IPEndPoint(IPAddress.Any, 0);
                return _ipEP;
            }
        }

       /// <summary>
       /// Dispose pattern.
       /// </summary>
       public void Dispose()
       {
           Dispose(true);
           GC.SuppressFinalize(this);
       }
    }
}
