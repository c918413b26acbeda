using System;
using System.Threading;
using Zentevik.Platform;
using CareEvent.EventCommunication.Model;

namespace CareEvent.EventCommunication.Client
{
    /// <summary>
    /// Communication client that doesn't support encryption.
    /// </summary>
    public class StandardMobileTcpCommunicator : IMobileTcpCommunicator, IDisposable
    {
        /// <summary>
        /// 12 × 1024 × 1024 bytes, the largest message block the receiver accepts.
        /// </summary>
        private const int MaxMsgSize = EventDefinitions.MaxAcceptedMessageSize;

        private readonly TcpClientWrapper _client;

        /// <summary>
        /// Non-null only while StartClientConnection waits for its first response. The maximum
        /// count of 1 holds at most one pending signal.
        /// </summary>
        private SemaphoreSlim _signal;
        private readonly object _lock = new object();
        private AsyncTcpBlockReceiver _tcpBlockReceiver;
        private bool _isDisposed;

        /// <summary>
        /// Creates a client with the given already connected client.
        /// </summary>
        /// <param name="client">The connected client.</param>
        public StandardMobileTcpCommunicator(TcpClientWrapper client)
        {
            _client = client;
        }

        /// <summary>
        /// Starts the server connection.  Sends a message and waits for a response within a given timeout.
        /// </summary>
        /// <param name="initialRequest">The initial request</param>
        /// <param name="timeoutMs">The time out in ms.</param>
        /// <returns>True if the server responded. False if the  server didn't respond before the timeout.</returns>
        public virtual bool StartClientConnection(byte[] initialRequest, int timeoutMs)
        {
            // Created before the receiver starts, so a reply that arrives immediately still
            // releases it.
            _signal = new SemaphoreSlim(0, 1);

            var byteReceiver = new AsyncTcpByteReceiver(_client, false);
            _tcpBlockReceiver = new AsyncTcpBlockReceiver(byteReceiver, MaxMsgSize);
            _tcpBlockReceiver.MsgBlockReceived += OnMsgBlockReceived;
            _tcpBlockReceiver.ConnectionClosed += OnConnectionClosed;
            // Receiving starts before the request is sent, so a fast response cannot be missed.
            _tcpBlockReceiver.Start();

            if (!SendData(initialRequest))
                return false;

            // Any incoming block counts as the response; its content is not checked.
            var message = _signal.Wait(timeoutMs);
            _signal.Dispose();
            // Once cleared, later blocks skip the Release through the null-conditional call.
            _signal = null;

            return message;
        }

        /// <summary>
        /// Starts receiving on the server side of the connection.
        /// </summary>
        public virtual void StartServerConnection()
        {
            var byteReceiver = new AsyncTcpByteReceiver(_client, false);
            _tcpBlockReceiver = new AsyncTcpBlockReceiver(byteReceiver, MaxMsgSize);
            _tcpBlockReceiver.MsgBlockReceived += OnMsgBlockReceived;
            _tcpBlockReceiver.ConnectionClosed += OnConnectionClosed;
            _tcpBlockReceiver.Start();
        }

        /// <summary>
        /// Sends raw data.
        /// </summary>
        /// <param name="data">The data to send.</param>
        /// <returns>True if transmit was successfull.  Otherwise false.</returns>
        public bool SendData(byte[] data)
        {
            lock (_lock)
            {
                if (!_isDisposed)
                {
                    try
                    {
                        // Writes straight to the socket. The lock serialises concurrent senders
                        // and keeps sends from overlapping with Dispose.
                        _client.TcpClient.Client.Send(data);
                    }
                    catch
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Notifies waiting threads about an new message.
        /// </summary>
        /// <param name="sender">Unused</param>
        /// <param name="args">Contains the message.</param>
        private void OnMsgBlockReceived(object sender, AsyncTcpMessageBlockReceivedEventArgs args)
        {
            try
            {
                // A second block arriving before the wait consumes the first signal finds the
                // semaphore full. A signal is already pending then, so that block is only forwarded.
                _signal?.Release();
            }
            catch (SemaphoreFullException)
            {
            }
            finally
            {
                //Forward message to event handler.
                MsgBlockReceived.Fire(this, args);
            }
        }

        /// <summary>
        /// Forwards the ConnectionClose event.
        /// </summary>
        /// <param name="sender">Unused</param>
        /// <param name="args">The event args.</param>
        private void OnConnectionClosed(object sender, AsyncTcpConnectionClosedEventArgs args)
        {
            ConnectionClosed.Fire(this, args);
        }


        #region Event Handling
        /// <summary>
        /// Invoked when receiving a TCP message block
        /// </summary>
        public virtual event EventHandler<AsyncTcpMessageBlockReceivedEventArgs> MsgBlockReceived;

        /// <summary>
        /// Invoked when the connection closed.
        /// </summary>
        public virtual event EventHandler<AsyncTcpConnectionClosedEventArgs> ConnectionClosed;
        #endregion //Event Handling

        #region Resource Handling
        /// <summary>
        /// Disposer override.
        /// </summary>
        /// <param name="disposing">True when being called from Dispose.</param>
        protected virtual void Dispose(bool disposing)
        {
            lock (_lock)
            {
                if (!_isDisposed)
                {
                    if (disposing)
                    {
                        try
                        {
                            if (_tcpBlockReceiver != null)
                            {
                                _tcpBlockReceiver.MsgBlockReceived -= OnMsgBlockReceived;
                                _tcpBlockReceiver.ConnectionClosed -= OnConnectionClosed;
                                _tcpBlockReceiver.Dispose();
                            }

                            // Unlike the SSL variant, this class owns the client it was given: it
                            // closes and disposes it.
                            _client.TcpClient.Close();
                            _client.Dispose();
                        }
                        finally
                        {
                            // Set in finally so a failing receiver or client disposal still leaves
                            // the object marked disposed.
                            _isDisposed = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Dispose this object.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion //Resource Handling

    }
}
