/*
 * Event argument types for an asynchronous TCP connection. One reports a closed connection: its
 * endpoint, how it ended and an optional socket error. One carries a received message block as
 * separate payload and header bytes. One carries a received text message along with the TcpClient
 * it arrived on. All of them only hold values set in their constructors.
 */
using System;
using System.Net;
using System.Net.Sockets;

namespace Zentevik.Platform
{
    /// <summary>
    /// How a TCP connection ended: Normal when the peer closed it, Forceful on a failure.
    /// </summary>
    public enum TcpDisconnectModes
    {
        Normal,
        Forceful
    }

    public class AsyncTcpConnectionClosedEventArgs : EventArgs
    {
        private readonly SocketError _socketError;
        private readonly string _socketErrorMessage;

        /// <summary>
        /// Used when the close carried no socket error. SocketError.SocketError is stored as the
        /// "none" marker, with an empty message.
        /// </summary>
        public AsyncTcpConnectionClosedEventArgs(IPEndPoint endPoint, TcpDisconnectModes disconnectMode)
            : this(endPoint, disconnectMode, SocketError.SocketError, string.Empty)
        {
        }

        public AsyncTcpConnectionClosedEventArgs(IPEndPoint endPoint, TcpDisconnectModes disconnectMode, SocketError socketError, string socketErrorMessage)
        {
            EndPoint = endPoint;
            DisconnectMode = disconnectMode;
            _socketError = socketError;
            _socketErrorMessage = socketErrorMessage;
        }

        public IPEndPoint EndPoint { get; }

        public TcpDisconnectModes DisconnectMode { get; }

        /// <summary>
        /// Gives the socket error and its message; false when the close carried no socket error
        /// (SocketError.SocketError stands for none).
        /// </summary>
        public bool TryGetSocketError(out SocketError socketError, out string details)
        {
            socketError = _socketError;
            details = _socketErrorMessage;
            // The out values are set even when false is returned. In that case socketError is
            // SocketError.SocketError and details is the stored message, which is empty for the
            // short constructor.
            return _socketError != SocketError.SocketError;
        }
    }

    public class AsyncTcpMessageBlockReceivedEventArgs : EventArgs
    {
        /// <summary>
        /// Both arrays are kept by reference, so a change made by the raiser or by any handler is
        /// seen by everyone holding these args.
        /// </summary>
        public AsyncTcpMessageBlockReceivedEventArgs(byte[] payload, byte[] header)
        {
            Payload = payload;
            Header = header;
        }

        public byte[] Payload { get; }

        public byte[] Header { get; }
    }

    public class AsyncTcpTextMessageReceivedEventArgs : EventArgs
    {
        public AsyncTcpTextMessageReceivedEventArgs(TcpClient tcpClient, string message)
        {
            TcpClient = tcpClient;
            Message = message;
        }

        public TcpClient TcpClient { get; }

        public string Message { get; }
    }
}
