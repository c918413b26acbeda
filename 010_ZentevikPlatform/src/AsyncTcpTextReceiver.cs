using System;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace Zentevik.Platform
{
    /// <summary>
    /// Decodes each received byte chunk to text and re-raises it as TextMsgReceived.
    /// ConnectionClosed is forwarded with this instance as sender.
    /// </summary>
    public class AsyncTcpTextReceiver : IDisposable
    {
        private readonly object _lock = new object();

        private readonly AsyncTcpByteReceiver _byteReceiver = null!;
        private readonly Encoding _encoding;

        /// <summary>
        /// Defaults to ASCII and to disposing the TcpClient with the receiver.
        /// </summary>
        public AsyncTcpTextReceiver(TcpClient tcpClient) : this(tcpClient, Encoding.ASCII)
        {
        }

        public AsyncTcpTextReceiver(TcpClient tcpClient, Encoding encoding) : this(tcpClient, encoding, true)
        {
        }

        public AsyncTcpTextReceiver(TcpClient tcpClient, Encoding encoding, bool ownsTcpClient) : this(tcpClient, encoding, ownsTcpClient, null)
        {
        }

        public AsyncTcpTextReceiver(TcpClient tcpClient, Encoding encoding, bool ownsTcpClient,
            SecuritySetting? securitySetting) : this(encoding, new AsyncTcpByteReceiver(tcpClient, ownsTcpClient, securitySetting))
        {
        }

        public AsyncTcpTextReceiver(TcpClient tcpClient, Encoding encoding, System.Net.Security.SslStream sslStream) : this(encoding, new AsyncTcpByteReceiver(tcpClient, sslStream))
        {
        }

        public AsyncTcpTextReceiver(Encoding encoding, AsyncTcpByteReceiver asyncTcpByteReceiver)
        {
            _encoding = encoding;

            _byteReceiver = asyncTcpByteReceiver;
            // The handlers are attached here, but nothing is read until Start is called.
            _byteReceiver.DataReceived += OnDataReceived;
            _byteReceiver.ConnectionClosed += OnConnectionClosed;
        }

        public virtual int ReceiveBufferSizeInBytes
        {
            get => _byteReceiver.ReceiveBufferSizeInBytes;
            set => _byteReceiver.ReceiveBufferSizeInBytes = value;
        }

        public virtual IPEndPoint Endpoint => _byteReceiver.EndPoint;

        public virtual event EventHandler<AsyncTcpTextMessageReceivedEventArgs>? TextMsgReceived;
        public virtual event EventHandler<AsyncTcpConnectionClosedEventArgs>? ConnectionClosed;

        private bool _isDisposed;

        public virtual void Start()
        {
            _byteReceiver.Start();
        }

        protected virtual void Dispose(bool isCalledByUser)
        {
            // The lock and flag make a repeated Dispose call a no-op.
            lock (_lock)
            {
                if (_isDisposed)
                {
                    return;
                }

                // The byte receiver is disposed only on an explicit Dispose call.
                if (isCalledByUser)
                {
                    _byteReceiver.Dispose();
                }

                _isDisposed = true;
            }
        }

        public virtual bool IsConnected()
        {
            return _byteReceiver.IsConnected();
        }

        private void OnConnectionClosed(object sender, AsyncTcpConnectionClosedEventArgs e)
        {
            DelegateHelper.Fire(ConnectionClosed, this, e);
        }

        private void OnDataReceived(object sender, GenericEventArgs<TcpClient, byte[]> e)
        {
            // Each chunk is decoded on its own. No decoder state is kept between chunks, so the
            // text depends on how the bytes were split on arrival.
            var msg = _encoding.GetString(e.Object2);
            DelegateHelper.Fire(TextMsgReceived, this, new AsyncTcpTextMessageReceivedEventArgs(e.Object1, msg));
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
