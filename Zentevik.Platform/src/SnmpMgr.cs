using System;
using System.Net;
using System.Net.Sockets;

namespace Zentevik.Platform
{
    /// <summary>
    /// Contain Snmp Communication
    /// </summary>
    public abstract class SnmpMgr : IDisposable
    {
        private int _myPort;
        private UdpClient _socket;
        private bool _isDisposed;
        protected abstract void ProcessMessage(SnmpGetMessageParser msg, IPEndPoint ep);
        readonly IPAddress _myIp = IPAddress.Any;
        /// <summary>
        /// Kept by the two-argument constructor. The three-argument one overwrites it, even with
        /// null.
        /// </summary>
        string _community = "public";
        readonly Object _lock = new Object();

        /// <summary>
        /// Constructor (without the defalt snmp community)
        /// </summary>
        /// <param name="ip"></param>
        /// <param name="port"></param>
        protected SnmpMgr(IPAddress ip, int port)
        {
            _myIp = ip;
            _myPort = port;
        }

        /// <summary>
        /// Overloaded dispos method
        /// </summary>
        /// <param name="isCalledByUser">true- If the method is invoked by user</param>
        protected virtual void Dispose(bool isCalledByUser)
        {
            if (isCalledByUser)
            {   //Stop manager
                Stop();
                if (_socket != null)
                {
                    _socket.Dispose();
                }
            }

            // Set on every path, so the receive loop never restarts a disposed manager.
            _isDisposed = true;
        }

        /// <summary>
        /// It is called when the message is received by the event handler
        /// </summary>
        /// <param name="asyncResult">Message data</param>
        void DoMessageReceived(IAsyncResult asyncResult)
        {
            // clean up 
            bool continueMessageThread = false;

            // this object lock will prevent a race condition where this stop is called which sets the socket to null between
            //  the check and the usage just below.
            lock (_lock)
            {
                // do not proceed in case we are already disposed (since the socket will have been disposed as part of that)
                bool proceed = true;

                // A null socket means Stop has run, so the loop ends here without calling Restart.
                if (_socket == null)
                {
                    return;
                }

                byte[] buff = null;
                IPEndPoint ep = new IPEndPoint(IPAddress.Any, 0);
                try
                {
                    buff = _socket.EndReceive(asyncResult, ref ep);
                }
                catch (ObjectDisposedException ex)
                {
                    TraceHelper.WriteLine(ex.Message);
                    // The socket was closed by Stop or Dispose, so the loop ends here without
                    // re-arming or calling Restart. Returning inside the lock still releases it.
                    return;
                }
                catch (Exception ex)
                {
                    TraceHelper.WriteLine(ex.Message);
                    proceed = false;
                }

                if (proceed)
                {
                    // Only a buffer from a successful EndReceive is parsed. After other receive
                    // errors the loop still tries to re-arm below.
                    MethodHelper.AsyncInvoke(ParseMessage, buff, ep);
                }

                // A null socket means Stop has run. No receive is posted, so continueMessageThread
                // stays false.
                if (_socket != null)
                {
                    try
                    {
                        // start listening for next request
                        _socket.BeginReceive(OnMessageReceived, null);
                        continueMessageThread = true;
                    }
                    catch (Exception ex)
                    {
                        TraceHelper.WriteLine(ex.Message);
                    }
                }
            }

            // If the next receive could not be posted, the socket is rebuilt so listening does not
            // silently end. This is skipped after Dispose, and it runs outside the lock because
            // Restart takes the lock itself.
            if (!continueMessageThread && !_isDisposed)
            {
                Restart();
            }
        }

        /// <summary>
        /// This method is called whenever data is received.
        /// </summary>
        /// <param name="asyncResult">Async Result</param>
        void OnMessageReceived(IAsyncResult asyncResult)
        {
            MyThread.DoTask(DoMessageReceived, asyncResult);
        }

        /// <summary>
        /// Process the SNMP message
        /// </summary>
        /// <param name="buffer"></param>
        /// <param name="ep"></param>
        void ParseMessage(Byte[] buffer, IPEndPoint ep)
        {
            SnmpGetMessageParser msg = new SnmpGetMessageParser();
            msg.Decode(buffer);
            if (msg.MessageParsed)
            {
                // Requests whose community does not match are dropped without a reply.
                if (StringHelper.IsEqual(msg.Community, _community))
                {
                    ProcessMessage(msg, ep);
                }
            }
        }

        /// <summary>
        /// Sends SNMP communication message
        /// </summary>
        /// <param name="buff">The message</param>
        /// <param name="length">length</param>
        /// <param name="ep">Destination</param>
        protected void SendMessage(Byte[] buff, int length, IPEndPoint ep)
        {
            lock (_lock)
            {
                try
                {
                    // Send failures, including a null socket after Stop, are traced and swallowed.
                    // The caller gets no signal.
                    _socket.Send(buff, length, ep);
                }
                catch (Exception ex)
                {
                    TraceHelper.WriteLine(ex.Message);
                }
            }
        }

        /// <summary>
        /// Constructor with community
        /// </summary>
        /// <param name="ip"></param>
        /// <param name="port"></param>
        /// <param name="community"></param>
        protected SnmpMgr(IPAddress ip, int port, string community)
        {
            _myIp = ip;
            _myPort = port;
            _community = community;
        }

        /// <summary>
        /// Returns the community string
        /// </summary>
        public string SnmpCommunity { get { return _community; } }

        /// <summary>
        /// Port number
        /// </summary>
        public int MyPort
        {
            get { return _myPort; }
            // A new port takes effect only on the next Start. Use Restart(int) to apply it now.
            set { _myPort = value; }
        }

        /// <summary>
        /// Method to set Snmp community
        /// </summary>
        /// <param name="snmpCommunity">Community string</param>
        public void SetSnmpCommunity(string snmpCommunity)
        {
            // Null or empty falls back to "public" rather than accepting any community.
            if (!string.IsNullOrEmpty(snmpCommunity))
            {
                _community = snmpCommunity;
            }
            else
            {
                _community = "public";
            }
        }

        /// <summary>
        /// This method is used to set a socket and tell it to start listening.
        /// This method is called from many Start methods.
        /// </summary>
        public virtual bool Start()
        {
            bool success = true;
            IPEndPoint ep = new IPEndPoint(_myIp, _myPort);

            // Start replaces _socket without closing an earlier one, so call Stop first, as
            // Restart does.
            lock (_lock)
            {
                try
                {
                    // setup our socket
                    _socket = new UdpClient(AddressFamily.InterNetwork);

                    // the following option in principle allows us to share the Snmp port with other application.
                    _socket.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);

                    // bind to the right network interface
                    _socket.Client.Bind(ep);

                    // let the party begin
                    _socket.BeginReceive(OnMessageReceived, null);
                }
                catch (Exception ex)
                {
                    // False means nothing is listening. The exception is only traced.
                    success = false;
                    TraceHelper.WriteLine(ex.Message);
                }
            }

            return success;
        }

        /// <summary>
        /// This method is called from many Stop methods.
        /// </summary>
        public virtual void Stop()
        {
            lock (_lock)
            {
                if (_socket != null)
                {
                    _socket.Close();
                    // Null marks the manager as stopped for DoMessageReceived and SendMessage.
                    _socket = null;
                }
            }
        }

        /// <summary>
        /// The method is used to restart snmp
        /// </summary>
        public void Restart()
        {
            Stop();
            Start();
        }

        /// <summary>
        /// This method allows one to restart with a different Port.
        /// </summary>
        /// <param name="port">Port</param>
        /// <returns>False if the restart on a new port failed, otherwise true</returns>
        public bool Restart(int port)
        {
            bool portChanged = true;
            // The lock is held across Stop and Start, so a receive callback cannot re-arm in
            // between. Monitor locks are reentrant, so the nested locks in Stop and Start do not
            // block.
            lock (_lock)
            {
                // An unchanged port leaves the socket as it is and returns true.
                if (_myPort != port)
                {
                    Stop();
                    _myPort = port;
                    portChanged = Start();
                }
            }
            return portChanged;
        }

        /// <summary>
        /// Shuts down the manager and cleans up.  (unless the user has overridden the dispose method, this object
        /// should NOT be used after calling this method.)
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
