/*
 * Turns the byte chunks delivered by an AsyncTcpByteReceiver into text events. All the
 * constructors lead to the last one, which subscribes to the byte receiver's DataReceived and
 * ConnectionClosed events. Each chunk is decoded with one Decoder that lives as long as the
 * object. The result is raised as TextMsgReceived together with the TcpClient it came from.
 * Connection closure is passed on unchanged as ConnectionClosed, and disposal disposes the wrapped
 * byte receiver.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace Zentevik.Platform
{
    public class AsyncTcpTextReceiver : IDisposable
    {
        private readonly object _lock = new object();

        private readonly AsyncTcpByteReceiver _byteReceiver = null!;
        private readonly Encoding _encoding;
        private readonly Decoder _decoder;

        /// <summary>
        /// ASCII is the default encoding, the client is owned and no security setting is applied;
        /// with the standard ASCII replacement fallback, bytes above 0x7F decode to '?'.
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

        /// <summary>
        /// Ownership of asyncTcpByteReceiver passes here, because Dispose(true) disposes it.
        /// </summary>
        public AsyncTcpTextReceiver(Encoding encoding, AsyncTcpByteReceiver asyncTcpByteReceiver)
        {
            _encoding = encoding;
            // The decoder is created once and reused for every chunk. A new decoder per chunk
            // would drop any partial multi-byte character held from the previous chunk.
            _decoder = encoding.GetDecoder();

            _byteReceiver = asyncTcpByteReceiver;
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

        /// <summary>
        /// The lock makes repeated or concurrent calls dispose the byte receiver at most once. With
        /// isCalledByUser false, only the flag is set.
        /// </summary>
        protected virtual void Dispose(bool isCalledByUser)
        {
            lock (_lock)
            {
                if (_isDisposed)
                {
                    return;
                }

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
            // Chunks are decoded with a shared decoder, so a character whose bytes are split
            // across chunks is completed when the remaining bytes arrive.
            var bytes = e.Object2;
            // GetCharCount does not change decoder state, so the array can be sized first and then
            // filled by GetChars. For UTF-8 "é" (C3 A9) split into [C3] and [A9], the first chunk
            // gives 0 chars and the second gives "é".
            var chars = new char[_decoder.GetCharCount(bytes, 0, bytes.Length)];
            var count = _decoder.GetChars(bytes, 0, bytes.Length, chars, 0);
            // count can be zero, and an empty message is still raised in that case.
            var msg = new string(chars, 0, count);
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
