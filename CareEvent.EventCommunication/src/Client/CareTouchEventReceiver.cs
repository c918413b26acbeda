/*
 * Takes message blocks from a TCP communicator and turns them into parsed event messages for
 * subscribers. On each arriving block, NetworkPacketReceived fires at once on the communicator's
 * callback thread. The block is then queued, and parsing runs later through the function queue.
 * Parsing ends in either MessageReceived or InvalidMessageReceived. Connection closures are passed
 * straight on. Dispose unhooks from the communicator, disposes it and drops blocks still waiting
 * to be parsed.
 */
using System;
using CareEvent.EventCommunication.Model;
using Zentevik.Platform;

namespace CareEvent.EventCommunication.Client {
    /// <summary>
    /// Received message will be processed in a thread pool thread.
    /// Dispose() should be explicitly called to cancel this object if the object is not needed anymore.
    /// </summary>
    public class CareTouchEventReceiver : IDisposable, ICareTouchEventReceiver {
        private readonly IMobileTcpCommunicator _tcpCommunicator;
        private readonly EventInfoParser _dataParser;

        public event EventHandler<GenericEventArgs<IEventMessage>> MessageReceived;
        public event EventHandler<AsyncTcpConnectionClosedEventArgs> ConnectionClosed;
        public event EventHandler<StringEventArgs> InvalidMessageReceived;
        public event EventHandler<EventArgs> NetworkPacketReceived;

        /// <summary>
        /// Received blocks are parsed through this queue rather than on the communicator's callback
        /// thread. Dispose clears it, so blocks not yet parsed are never reported.
        /// </summary>
        private readonly ThreadPoolFunctionQueue _functionQueue = new ThreadPoolFunctionQueue();

        public CareTouchEventReceiver(IMobileTcpCommunicator communicator, EventInfoParser dataFormatter) {
            _dataParser = dataFormatter;
            _tcpCommunicator = communicator;
            _tcpCommunicator.MsgBlockReceived += OnMsgBlockReceived;
            _tcpCommunicator.ConnectionClosed += OnConnectionClosed;
        }

        private void ProcessRequestMessage(byte[] messageBlock) {
            // Empty blocks are dropped without raising any event.
            if (messageBlock.Length == 0) {
                return;
            }

            Exception e;
            var message = _dataParser.GetEventObject(messageBlock, out e);
            // A null result means the parser failed. When it gives no exception, the fixed text is
            // reported instead.
            if (message == null) {
                DelegateHelper.Fire(InvalidMessageReceived, this, new StringEventArgs(e != null ? e.Message : "Message type has no parser"));
                return;
            }

            DelegateHelper.Fire(MessageReceived, this, new GenericEventArgs<IEventMessage>(message));
        }

        private void OnConnectionClosed(object sender, AsyncTcpConnectionClosedEventArgs args) {
            DelegateHelper.Fire(ConnectionClosed, this, args);
        }
        /// <summary>
        /// Check Dispose pattern in here :
        /// http://www.codeproject.com/Articles/15360/Implementing-IDisposable-and-the-Dispose-Pattern-P
        /// </summary>
        private bool _isDisposed;
        /// <summary>
        /// Only the explicit path unhooks and disposes the communicator, so this receiver always
        /// owns it. Calls after the first do nothing.
        /// </summary>
        protected virtual void Dispose(bool isCalledByUser) {
            if (!_isDisposed) {
                if (isCalledByUser) {
                    // Handlers are removed before the communicator is disposed, so blocks arriving
                    // meanwhile no longer reach this object.
                    _tcpCommunicator.MsgBlockReceived -= OnMsgBlockReceived;
                    _tcpCommunicator.ConnectionClosed -= OnConnectionClosed;
                    _tcpCommunicator.Dispose();
                    _functionQueue.Clear();
                }

                _isDisposed = true;
            }
        }
        public void Dispose() {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void OnMsgBlockReceived(object sender, AsyncTcpMessageBlockReceivedEventArgs args) {
            // This fires before parsing is queued, so it also signals blocks that are later
            // reported invalid or dropped by Dispose.
            DelegateHelper.Fire(NetworkPacketReceived);
            _functionQueue.Enqueue(() => ProcessRequestMessage(args.Payload));
        }
    }
}
