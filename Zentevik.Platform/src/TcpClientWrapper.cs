/*
 * Wraps a TcpClient behind virtual members, so connecting, stream access and endpoint queries can
 * be overridden in a subclass. Each call is forwarded unchanged, and the wrapper owns the client
 * and disposes it at most once.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;

namespace Zentevik.Platform
{
    public class TcpClientWrapper : IDisposable
    {
        private readonly object _lock1 = new object();
        private readonly TcpClient _tcpClient = null!;

        /// <summary>
        /// The client starts unconnected, and GetStream throws InvalidOperationException until a
        /// Connect or BeginConnect/EndConnect succeeds.
        /// </summary>
        public TcpClientWrapper() : this(new TcpClient())
        {
        }

        public TcpClientWrapper(TcpClient tcpClient)
        {
            _tcpClient = tcpClient;
        }

        public virtual IAsyncResult BeginConnect(string host, int port, AsyncCallback callback, object? state)
        {
            return _tcpClient.BeginConnect(host, port, callback, state);
        }

        /// <summary>
        /// Takes the IAsyncResult returned by BeginConnect. Connection errors are thrown here.
        /// </summary>
        public virtual void EndConnect(IAsyncResult result)
        {
            _tcpClient.EndConnect(result);
        }

        public virtual void Connect(IPEndPoint endpoint)
        {
            _tcpClient.Connect(endpoint);
        }

        public virtual void Connect(string hostname, int port)
        {
            _tcpClient.Connect(hostname, port);
        }

        /// <summary>
        /// Reflects the state at the last socket operation, so it can still read true after the
        /// peer has gone, until a send or receive fails.
        /// </summary>
        public virtual bool IsConnected => _tcpClient.Connected;

        public virtual EndPoint RemoteEndPoint => _tcpClient.Client.RemoteEndPoint;

        public virtual EndPoint LocalEndPoint => _tcpClient.Client.LocalEndPoint;

        /// <summary>
        /// Not virtual, and it gives out the wrapped client itself, which stays reachable after
        /// Dispose.
        /// </summary>
        public TcpClient TcpClient => _tcpClient;

        public virtual Stream GetStream()
        {
            return _tcpClient.GetStream();
        }

        /// <summary>
        /// TcpClient.Close disposes the client, so a later Dispose disposes a client that is
        /// already closed.
        /// </summary>
        public virtual void Close()
        {
            _tcpClient.Close();
        }

        private bool _isDisposed;

        protected virtual void Dispose(bool isCalledByUser)
        {
            lock (_lock1)
            {
                if (_isDisposed)
                {
                    return;
                }

                if (isCalledByUser)
                {
                    _tcpClient?.Dispose();
                }

                _isDisposed = true;
            }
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
