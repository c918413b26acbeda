using CareEvent.EventCommunication.Model;
using Zentevik.Platform;
using System;

namespace CareEvent.EventCommunication.Client
{
    /// <summary>
    /// Raises events for closed connections, invalid messages, received messages and incoming
    /// packets from the TCP connection.
    /// </summary>
    public interface ICareTouchEventReceiver
    {
        /// <summary>
        /// Raised when the Secure Tcp Client is closed
        /// </summary>
        event EventHandler<AsyncTcpConnectionClosedEventArgs> ConnectionClosed;

        /// <summary>
        /// Raised when an invalid message is received from the TCP Connection.
        /// </summary>
        event EventHandler<StringEventArgs> InvalidMessageReceived;

        /// <summary>
        /// Raised when a message is received from the TCP Connection.
        /// </summary>
        event EventHandler<GenericEventArgs<IEventMessage>> MessageReceived;

        /// <summary>
        /// Raised when the packet is received and being parsed.
        /// </summary>
        event EventHandler<EventArgs> NetworkPacketReceived;

        /// <summary>
        /// Declared here directly rather than by inheriting IDisposable, so using statements cannot
        /// take this interface alone.
        /// </summary>
        void Dispose();
    }
}
