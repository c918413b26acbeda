/*
 * Sends UDP datagrams through one IPv4 socket that is created on the first Send and bound to a
 * fixed local endpoint. Socket creation, sending and disposal all run under one shared lock.
 * Creation and send failures are logged and swallowed, never thrown. After Dispose, later sends
 * return without doing anything.
 */
using System;
using System.Net;
using System.Net.Sockets;

namespace Zentevik.Platform
{
    public class UdpSender : IDisposable
    {
        private bool _isDisposed;
        private UdpClient _udpClient;
        private readonly IPEndPoint _endpoint;

        /// <summary>
        /// Address Any with port 0 lets the system choose the local interface and port at bind
        /// time.
        /// </summary>
        public UdpSender()
            : this(new IPEndPoint(IPAddress.Any, 0))
        {
        }

        public UdpSender(IPEndPoint endpoint)
        {
            _endpoint = endpoint;
        }

        /// <summary>
        /// Guards _udpClient and _isDisposed so socket creation, sending and disposal never
        /// overlap.
        /// </summary>
        private readonly object _lock = new object();

        protected virtual void Dispose(bool isCalledByUser)
        {
            // Only an explicit Dispose() call closes the socket; a false argument changes nothing.
            if (!isCalledByUser)
            {
                return;
            }

            lock (_lock)
            {
                if (_isDisposed)
                {
                    return;
                }
                if (_udpClient != null)
                {
                    _udpClient.Dispose();
                }
                _udpClient = null;
                _isDisposed = true;
            }
        }

        public virtual void Send(byte[] buffer, int length, IPEndPoint ep)
        {
            lock (_lock)
            {
                // Returns false when disposed or when creation failed, so the packet is dropped
                // and the next Send tries to create the socket again.
                if (!InitializeSocket())
                {
                    return;
                }

                try
                {
                    _udpClient.Send(buffer, length, ep);
                }
                catch (Exception ex)
                {
                    Log.Exception.Err("UdpSender: Failed to send packet to {0} ({1})",
                        ep, ex);
                }
            }
        }

        private bool InitializeSocket()
        {
            // Send already holds this lock; Monitor locks are reentrant, so taking it again does
            // not block.
            lock (_lock)
            {
                if (_isDisposed)
                {
                    return false;
                }

                if (_udpClient == null)
                {
                    try
                    {
                        _udpClient = new UdpClient(AddressFamily.InterNetwork);
                        // ReuseAddress must be set before Bind to take effect, so other sockets
                        // can bind the same local address.
                        _udpClient.Client.SetSocketOption(
                            SocketOptionLevel.Socket,
                            SocketOptionName.ReuseAddress,
                            true);
                        _udpClient.Client.Bind(_endpoint);
                    }
                    catch (Exception ex)
                    {
                        Log.Exception.Err("UdpSender: Failed to initalize socket for {0} ({1})",
                            _endpoint, ex);
                        // Disposes a half-built client after a failed option or Bind, so the next
                        // call starts fresh.
                        if (_udpClient != null)
                        {
                            _udpClient.Dispose();
                        }
                        _udpClient = null;
                        return false;
                    }
                }
            }

            return true;
        }

        public void Dispose()
        {
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }
    }
}
