using System;
using Zentevik.Platform;

namespace CareEvent.EventCommunication.Client
{
    /// <summary>
    /// A connected TCP channel, plain or SSL, that sends raw bytes and reports the message blocks
    /// it receives.
    /// </summary>
    public interface IMobileTcpCommunicator : IDisposable
    {
        event EventHandler<AsyncTcpMessageBlockReceivedEventArgs> MsgBlockReceived;

        event EventHandler<AsyncTcpConnectionClosedEventArgs> ConnectionClosed;

        bool SendData(byte[] data);
    }
}
