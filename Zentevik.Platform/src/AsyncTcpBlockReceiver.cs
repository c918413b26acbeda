using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using Zentevik.Platform;

namespace Zentevik.Platform
{
    /// <summary>
    /// Message receiver class that operates on blocks, it sends asynchronously. It raises events when a message block is received asynchronously. 
    /// </summary>
    public class AsyncTcpBlockReceiver : IDisposable
    {
        /// <summary>
        /// Serializes parsing and event raising with Dispose, so the parser is never fed after it
        /// has been disposed.
        /// </summary>
        private readonly object _lock1 = new object();
        private readonly AsyncTcpByteReceiver _byteReceiver = null;
        private readonly StreamedBlockParser _parser = null;

        //add same variable to any IDisposable class
        private bool _isDisposed;

        /// <summary>
        /// Event raised when a message block is receivedby calling the Receive member function.
        /// </summary>
        public virtual event EventHandler<AsyncTcpMessageBlockReceivedEventArgs> MsgBlockReceived;

        /// <summary>
        /// Event raised when the connection is closed.
        /// </summary>
        public virtual event EventHandler<AsyncTcpConnectionClosedEventArgs> ConnectionClosed;

        /// <summary>
        /// Constructor and sets the server IP end poin and the maximum message size.
        /// </summary>
        /// <param name="tcpClient">The TcpClient that shall be used for communication.</param>
        /// <param name="maxAcceptedMessageSize">The maximum accepted message block size in bytes. If a received message is larger, the connection will be closed</param>
        public AsyncTcpBlockReceiver(TcpClient tcpClient, int maxAcceptedMessageSize) : this(tcpClient, new StreamedBlockParser(4, maxAcceptedMessageSize))
        {
        }

        /// <summary>
        /// Constructor and sets the server IP end poin and the maximum message size.
        /// </summary>
        /// <param name="tcpClient">The TcpClient that shall be used for communication.</param>
        /// <param name="parser">The parser used to process the data.</param>
        public AsyncTcpBlockReceiver(TcpClient tcpClient, StreamedBlockParser parser) : this(new AsyncTcpByteReceiver(tcpClient), parser)
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="byteReceiver">The initialized byte receiver.</param>
        /// <param name="maxAcceptedMessageSize">The maximum accepted message block size in bytes. If a received message is larger, the connection will be closed</param>
        public AsyncTcpBlockReceiver(AsyncTcpByteReceiver byteReceiver, int maxAcceptedMessageSize) : this(byteReceiver, new StreamedBlockParser(4, maxAcceptedMessageSize))
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="byteReceiver">The initialized byte receiver.</param>
        /// <param name="parser">The parser used to process the data.</param>
        public AsyncTcpBlockReceiver(AsyncTcpByteReceiver byteReceiver, StreamedBlockParser parser)
        {
            // Events from the byte receiver are routed here from construction on. Nothing is read
            // until Start is called.
            _byteReceiver = byteReceiver;
            _parser = parser;
            _byteReceiver.DataReceived += OnDataReceived;
            _byteReceiver.ConnectionClosed += OnConnectionClosed;            
        }
        
        /// <summary>
        /// ReceiveBufferSize is the maximum size in bytes that is received during an interation.
        /// </summary>
        public virtual int ReceiveBufferSizeInBytes
        {
            // Start allocates its buffer from this value, so a change applies from the next read.
            get { return _byteReceiver.ReceiveBufferSizeInBytes; }
            set { _byteReceiver.ReceiveBufferSizeInBytes = value; }
        }

        /// <summary>
        /// To start receiving when data comes in on the asocicated socket. The event MsgBlockReceived is raised when a block has been received. If the connection is closed the event ConnectionClosed will be raised.
        /// </summary>
        public virtual void Start()
        {
            _byteReceiver.Start();
        }

        /// <summary>
        /// Indicates whether the socket is associated with a remote host.
        /// </summary>
        /// <returns>True if the IP is connected otherwise false.</returns>
        public virtual bool IsConnected()
        {
            return _byteReceiver.IsConnected();
        }

       /// <summary>
       /// Dispose pattern.
       /// </summary>
       public void Dispose()
       {
           Dispose(true);
           GC.SuppressFinalize(this);
       }

        /// <summary>
        /// Close events from the byte receiver are forwarded unchanged and without taking the lock.
        /// </summary>
        private void OnConnectionClosed(object sender, AsyncTcpConnectionClosedEventArgs e)
        {
            DelegateHelper.Fire(ConnectionClosed, this, e);
        }

        /// <summary>
        /// The parser keeps unconsumed bytes between calls, so a block split over several reads is
        /// raised once its last bytes arrive.
        /// </summary>
        private void OnDataReceived(object sender, GenericEventArgs<TcpClient, byte[]> e)
        {
            lock (_lock1)
            {
                // Chunks that arrive after Dispose are dropped, since the parser has already been
                // disposed.
                if (_isDisposed) return;
            
                // Parse data.
                _parser.AddData(e.Object2, 0, e.Object2.Length);
                // Try to consume data.
                List<byte[]> contents = new List<byte[]>();
                // Consume fills headers and contents in step, and the loop below pairs them by
                // index.
                List<byte[]> headers = new List<byte[]>();
                // On a parse failure, such as a block over the accepted size, the connection is
                // closed and a Forceful close is raised. Blocks consumed before the failure are
                // still raised afterwards.
                if (!_parser.Consume(headers, contents)) // consume error
                {
                    _byteReceiver.Dispose();              // close connection
                    DelegateHelper.Fire(ConnectionClosed, this, new AsyncTcpConnectionClosedEventArgs(_byteReceiver.EndPoint, TcpDisconnectModes.Forceful));
                }
                // Handlers run inside the lock, so blocks from this receiver are raised in order
                // and never concurrently.
                for (int i = 0; i < contents.Count; i++)
                    DelegateHelper.Fire(MsgBlockReceived, this, new AsyncTcpMessageBlockReceivedEventArgs(contents[i], headers[i]));
            }
        }

        //The Dispose(bool disposing) executes in two distinct scenarios.
        //If disposing equals true, the method has been called directly
        //or indirectly by a user's code. Managed and unmanaged resources
        //can be disposed.
        //If disposing equals false, the method has been called by the
        //runtime from inside the finalizer and you should not reference
        //other objects. Only unmanaged resources can be disposed.
        /// <summary>
        /// Dispose function that cleans up all resources.
        /// </summary>
        /// <param name="isCalledByUser"></param>
        protected virtual void Dispose(bool isCalledByUser)
        {
            // Waits for a running OnDataReceived to finish before the parser is disposed.
            lock (_lock1)
            {
                //Check to see if Dispose has already been called.
                if (this._isDisposed) return;
                if (isCalledByUser)
                {
                    //Dispose only if called by a users code.
                    _parser.Dispose();
                    // The byte receiver closes the TcpClient only if it owns it.
                    _byteReceiver.Dispose();
                }
                //Note disposing has been done.
                _isDisposed = true;
            }
        }

    }
}
