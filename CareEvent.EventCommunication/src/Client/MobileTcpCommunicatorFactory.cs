/*
 * Creates either the SSL or the standard mobile TCP communicator around a given TcpClientWrapper;
 * both methods are virtual, so a subclass can return other instances.
 */
using Zentevik.Platform;

namespace CareEvent.EventCommunication.Client
{
    public class MobileTcpCommunicatorFactory
    {
        public virtual SslMobileTcpCommunicator CreateSsl(TcpClientWrapper client, string hostname)
        {
            return new SslMobileTcpCommunicator(client, hostname);
        }

        public virtual StandardMobileTcpCommunicator CreateStandard(TcpClientWrapper client)
        {
            return new StandardMobileTcpCommunicator(client);
        }
    }
}
