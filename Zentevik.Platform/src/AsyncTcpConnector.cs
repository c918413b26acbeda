using System;
using System.Net.Sockets;
using System.Collections.Generic;

namespace Zentevik.Platform
{
    /// <summary>
    /// Class to asynchronously connect to TCP connections.
    /// </summary>
    public class AsyncTcpConnector : IDisposable
    {
        private readonly object _lock = new object();
        /// <summary>
        /// The tick handler rearms the timer in a finally block, so retries keep running even when
        /// a tick throws.
        /// </summary>
        private readonly ManualTimer _timer;
        private readonly TcpClientWrapperFactory _tcpClientWrapperFactory;

        /// <summary>
        /// The two maps are inverses: CreateTcpClient adds to both and Remove takes from both.
        /// Adding a Uri that is already present throws ArgumentException.
        /// </summary>
        private readonly Dictionary<Uri, TcpClientWrapper> _uriToClientDictionary = new Dictionary<Uri, TcpClientWrapper>();
        private readonly Dictionary<TcpClientWrapper, Uri> _tcpClientToUriDictionary = new Dictionary<TcpClientWrapper, Uri>();

        /// <summary>
        /// Clients waiting for the next tick. The set is replaced, not cleared, on each tick.
        /// </summary>
        private HashSet<TcpClientWrapper> _clientsToConnect = new HashSet<TcpClientWrapper>();

        //add same variable to any derived class
        private bool _isDisposed = false;

        /// <summary>
        /// Event raised when connection is successful.
        /// </summary>
        public virtual event EventHandler<GenericEventArgs<TcpClient, Uri>> SocketConnected;

        /// <summary>
        /// Tick rate of Timer.
        /// </summary>
        public const int DefaultTimerInterval = 15000; // 15 seconds.

        /// <summary>
        /// Default constructor that defaults timer interval to 15 seconds.
        /// </summary>
        public AsyncTcpConnector() : this(DefaultTimerInterval)
        {
        }

        /// <summary>
        /// Constructor that inits the tick rate to specific value.
        /// </summary>
        /// <param name="defaultTimer">Default tick rate.</param>
        public AsyncTcpConnector(int defaultTimer) : this(new ManualTimer(null, defaultTimer), new TcpClientWrapperFactory())
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="timer">Timer utility class reference.</param>
        /// <param name="tcpClientWrapperFactory">TcpClient object factory class reference.</param>
        public AsyncTcpConnector(ManualTimer timer, TcpClientWrapperFactory tcpClientWrapperFactory)
        {
            _tcpClientWrapperFactory = tcpClientWrapperFactory;
            _timer = timer;
            _timer.Tick += OnTimerTick;
            _timer.Start();
        }

        /// <summary>
        /// Dispose function.
        /// </summary>
        /// <param name="isCalledByUser"></param>
        protected virtual void Dispose(bool isCalledByUser)
        {
            lock (_lock)
            {
                //Check to see if Dispose has already been called.
                if (this._isDisposed) return;
                // Every mapped client is disposed, including ones already handed out through
                // SocketConnected, unless their Uri was removed first. The flag is set only on
                // this path.
                if (isCalledByUser)
                {
                    //Dispose only if called by a users code.
                    foreach (var kvp in _tcpClientToUriDictionary)
                    {
                        kvp.Key.Dispose();
                    }
                    _timer.Dispose();
                    _isDisposed = true;
                }
            }
        }

        private void OnTcpClientCallBack(IAsyncResult result)
        {
            TcpClientWrapper tcpClient = (TcpClientWrapper)result.AsyncState;
            bool addToConnect = false;
            Uri uri = null;
            lock (_lock)
            {
                try
                {
                    tcpClient.EndConnect(result);
                    // The event is raised only if the client is still mapped, so a Uri removed
                    // while connecting gets none. It is raised after the lock is released.
                    if (_tcpClientToUriDictionary.TryGetValue(tcpClient, out uri)) addToConnect = true;
                }
                catch (Exception ex)
                {
                    // A failed connect retries the same wrapper on the next tick. If its Uri was
                    // removed in the meantime, BeginConnect skips it.
                    _clientsToConnect.Add(tcpClient);
                    Log.Exception.Err("Exception Caught in TcpAysncConnect.OnTcpClientCallBack: {0}", ex);
                }
            }
            if (addToConnect)
                DelegateHelper.Fire(SocketConnected, this, new GenericEventArgs<TcpClient, Uri>(tcpClient.TcpClient, uri));
        }

        private void OnTimerTick(object sender, GenericEventArgs<object> args)
        {
            try
            {
                lock (_lock)
                {
                    // The set is swapped before iterating because a failing BeginConnect adds
                    // replacement clients to _clientsToConnect, which must not be the set being
                    // enumerated.
                    HashSet<TcpClientWrapper> clientsToConnect = _clientsToConnect;
                    _clientsToConnect = new HashSet<TcpClientWrapper>();
                    foreach (TcpClientWrapper tcpClient in clientsToConnect)
                    {
                        BeginConnect(tcpClient);
                    }
                }
            }
            finally
            {
                _timer.Rearm();
            }
        }

        private TcpClientWrapper CreateTcpClient(Uri uri)
        {
            TcpClientWrapper tcpClient = _tcpClientWrapperFactory.Create();
            _uriToClientDictionary.Add(uri, tcpClient);
            _tcpClientToUriDictionary.Add(tcpClient, uri);
            return tcpClient;
        }

        private void BeginConnect(TcpClientWrapper tcpClient)
        {
            try
            {
                if (_tcpClientToUriDictionary.TryGetValue(tcpClient, out Uri uri))
                {
                    tcpClient.BeginConnect(_tcpClientToUriDictionary[tcpClient].Host, 
                        _tcpClientToUriDictionary[tcpClient].Port, OnTcpClientCallBack, tcpClient);
                }
            }
            catch (Exception ex)
            {
                Log.Exception.Err("Exception Caught in TcpAysncConnect.BeginConnect: {0}", ex);
                // A wrapper that throws on BeginConnect is replaced: the Uri is mapped to a new
                // client queued for the next tick, and the old one is disposed.
                if (_tcpClientToUriDictionary.TryGetValue(tcpClient, out Uri uriOfTCPClient))
                {
                    Remove(uriOfTCPClient);
                    TcpClientWrapper newTcpClient = CreateTcpClient(uriOfTCPClient);
                    _clientsToConnect.Add(newTcpClient);
                }
                tcpClient.Dispose();
            }
        }

        /// <summary>
        /// Count of client sockets that are connecting.
        /// </summary>
        public int ClientsToConnectCount
        {
            get
            {
                lock (_lock)
                {
                    return _clientsToConnect.Count;
                }
            }
        }

        /// <summary>
        /// Adds Uri to connection list and tries to connect using BeginConnect asynchronous call. 
        /// </summary>
        /// <param name="uri">Uri of the destination.</param>
        public virtual void Add(Uri uri)
        {
            // The first attempt starts at once. Failures are retried on each tick, by default
            // every 15000 ms.
            lock (_lock)
            {
                TcpClientWrapper tcpClient = CreateTcpClient(uri);
                BeginConnect(tcpClient);
            }
        }

        /// <summary>
        /// Removes uri for connection list.
        /// </summary>
        /// <param name="uri">Uri to be removed.</param>
        public virtual void Remove(Uri uri)
        {
            lock (_lock)
            {
                if (_uriToClientDictionary.TryGetValue(uri, out TcpClientWrapper tcpClient))
                {
                    // The client leaves both maps and the retry set without being disposed, so
                    // this connector's Dispose no longer reaches it.
                    _clientsToConnect.Remove(_uriToClientDictionary[uri]);
                    _tcpClientToUriDictionary.Remove(_uriToClientDictionary[uri]);
                    _uriToClientDictionary.Remove(uri);
                }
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
