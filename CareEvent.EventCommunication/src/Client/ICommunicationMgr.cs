using System;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using CareEvent.EventCommunication.Model;
using Zentevik.Platform;

namespace CareEvent.EventCommunication.Client
{
    /// <summary>
    /// A connection to the event server, live or simulated: it sends messages and reports the
    /// messages received and the state of the connection.
    /// </summary>
    public interface ICommunicationMgr : IDisposable
    {
        event EventHandler<GenericEventArgs<IEventMessage>> MessageReceived;

        event EventHandler<ConnectionUpdateArgs> ConnectionStatusChanged;

        /// <summary>
        /// Raised once a lost connection has stayed lost for the server's response time.
        /// </summary>
        event EventHandler<ConnectionUpdateArgs> DisconnectNotificationAnnounced;

        event EventHandler<StringEventArgs> InvalidMessageReceived;

        event EventHandler<GenericEventArgs<X509Certificate, SslPolicyErrors, X509Chain>> SllPolicyErrorOccurred;

        string Hostname { get; }

        int Port { get; }

        bool IsDemoMode { get; }

        /// <summary>
        /// When false, a silent server does not close the connection.
        /// </summary>
        bool ValidatePingResponse { get; set; }

        void Start();

        void SendMessage(IEventMessage message);
    }
}
