/*
 * Creates TcpClientWrapper instances, new or around an existing TcpClient, through virtual methods
 * that subclasses can override.
 */
using System.Net.Sockets;

namespace Zentevik.Platform {
    public class TcpClientWrapperFactory {
        public virtual TcpClientWrapper Create()
        {
            return new TcpClientWrapper();
        }

        public virtual TcpClientWrapper Create(TcpClient tcpClient)
        {
            return new TcpClientWrapper(tcpClient);
        }
    }
}
