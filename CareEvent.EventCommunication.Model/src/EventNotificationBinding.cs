/*
 * Configures a NetTcpBinding for transport security with client certificates, eight-second open
 * and close timeouts, and received messages of up to 52428800 bytes (50 MiB).
 */
using System;
using System.ServiceModel;

namespace CareEvent.EventCommunication.Model
{
    public class EventNotificationBinding : NetTcpBinding
    {
        public EventNotificationBinding()
        {
            Security.Mode = SecurityMode.Transport;
            Security.Transport.ClientCredentialType = TcpClientCredentialType.Certificate;
            OpenTimeout = TimeSpan.FromSeconds(8);
            CloseTimeout = TimeSpan.FromSeconds(8);
            MaxReceivedMessageSize = 52428800L;
        }
    }
}
