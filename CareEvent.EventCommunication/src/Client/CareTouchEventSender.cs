/*
 * Serializes event messages, or takes raw bytes, and sends them through a communicator as queued
 * thread pool work, so the enqueue calls return without waiting. A failed send is reported only
 * through SendDataFailure, carrying the socket error code when a SocketException was thrown. The
 * communicator is disposed only when the constructor marked it as owned.
 */
using System;
using System.Net.Sockets;
using CareEvent.EventCommunication.Model;
using Zentevik.Platform;

namespace CareEvent.EventCommunication.Client {
    public class CareTouchEventSender : IDisposable {
        private readonly IMobileTcpCommunicator _communicator;
        private readonly EventInfoParser _dataFormatter;
        private readonly bool _ownsCommunicator = false;

        public event EventHandler<GenericEventArgs<SocketError>> SendDataFailure;

        private readonly ThreadPoolFunctionQueue _functionQueue = new ThreadPoolFunctionQueue();

        public CareTouchEventSender(IMobileTcpCommunicator communicator, EventInfoParser dataFormatter, bool ownsCommunicator = false) {
            _communicator = communicator;
            _dataFormatter = dataFormatter;
            _ownsCommunicator = ownsCommunicator;
        }

        private bool _isDisposed;
        protected virtual void Dispose(bool isCalledByUser) {
            if (!_isDisposed) {
                if (isCalledByUser) {
                    // Sends still waiting in the queue are discarded.
                    _functionQueue.Clear();
                    if (_ownsCommunicator) {
                        _communicator.Dispose();
                    }
                }
                _isDisposed = true;
            }
        }

        private bool SendMessage(IEventMessage response) {
            var binaryData = _dataFormatter.GetEventObjectBinary(response, true);
            return SendData(binaryData);
        }

        private bool SendData(byte[] data) {
            var result = false;
            // This default code is reported when the send returns false or throws an exception
            // that is not a SocketException.
            var socketError = SocketError.SocketError;
            try {
                // A send attempted after disposal returns here, skipping the failure event below,
                // so it is dropped silently.
                if (_isDisposed) {
                    return false;
                }

                result = _communicator.SendData(data);
            }
            catch (Exception e) {
                result = false;
                var socketException = e as SocketException;
                if (socketException != null) {
                    socketError = socketException.SocketErrorCode;
                }
            }

            if (!result) {
                DelegateHelper.Fire(SendDataFailure, this, new GenericEventArgs<SocketError>(socketError));
            }

            return result;
        }

        public virtual void EnqueueMessage(IEventMessage response) {
            // The boolean result is discarded, so the caller learns of failure only through
            // SendDataFailure.
            _functionQueue.Enqueue(() => SendMessage(response)); 
        }

        public void EnqueueData(byte[] data) {
            _functionQueue.Enqueue(() => SendData(data));
        }

        public void Dispose() {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
