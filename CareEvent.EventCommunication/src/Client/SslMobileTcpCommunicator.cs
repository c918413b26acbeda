using Zentevik.Platform;
using System;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using CareEvent.EventCommunication.Model;

namespace CareEvent.EventCommunication.Client
{
    /// <summary>
    /// Communication client that supports SSL/TLS encryption.
    /// </summary>
    public class SslMobileTcpCommunicator : IMobileTcpCommunicator, IDisposable
    {
        /// <summary>
        /// 12582912 bytes is 12 × 1024 × 1024, i.e. 12 MiB. It is passed to the block receiver as
        /// the largest message block it accepts.
        /// </summary>
        private const int MaxMsgSize = EventDefinitions.MaxAcceptedMessageSize;

        private readonly TcpClientWrapper _client;
        private readonly string _hostname;

        private readonly object _lock = new object();
        private AsyncTcpBlockReceiver _tcpBlockReceiver;
        private SslStream _stream;
        private bool _isDisposed;

        /// <summary>
        /// Creates a client with the given already connected client.
        /// </summary>
        /// <param name="client">The connected client.</param>
        /// <param name="hostname">The hostname that is used for the SSL certificate.</param>
        public SslMobileTcpCommunicator(TcpClientWrapper client, string hostname)
        {
            _client = client;
            _hostname = hostname;
        }

        /// <summary>
        /// Authenticates the connection to a server.
        /// </summary>
        /// <param name="timeoutMs">Timeout in Ms</param>
        /// <param name="validateServerCertificate">A callback that is invoked to verify the server certificate.</param>
        /// <returns>True if the authentication was successfull, otherwise false.</returns>
        public virtual bool AuthenticateAsClient(int timeoutMs, RemoteCertificateValidationCallback validateServerCertificate)
        {
            // With leaveInnerStreamOpen false, disposing this SslStream also closes the client's
            // network stream.
            _stream = new SslStream(_client.GetStream(), false, validateServerCertificate, null);
            // This timeout only bounds the handshake. It is lifted again once authentication
            // succeeds.
            _stream.ReadTimeout = timeoutMs;

            try
            {
                // Any handshake failure yields false and no receiver is created. Start must only
                // be called after an authenticate method returned true.
                _stream.AuthenticateAsClient(_hostname);
            }
            catch (Exception ex)
            {
                ExceptionMgr.Swallow(ex);
                return false;
            }

            // Dispose may run while the handshake blocks. Checking _isDisposed under the lock
            // means no receiver is created after disposal, so none is left that Dispose would
            // never release.
            lock (_lock)
            {
                if (!_isDisposed)
                {
                    // -1 means no timeout, so the receiver's reads do not fail while the
                    // connection is idle between messages.
                    _stream.ReadTimeout = -1;

                    var byteReceiver = new AsyncTcpByteReceiver(_client.TcpClient, _stream);
                    _tcpBlockReceiver = new AsyncTcpBlockReceiver(byteReceiver, MaxMsgSize);
                    _tcpBlockReceiver.MsgBlockReceived += OnMsgBlockReceived;
                    _tcpBlockReceiver.ConnectionClosed += OnConnectionClosed;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Authenticates the connection from a client.
        /// </summary>
        /// <param name="settings">The server settings.</param>
        /// <param name="timeout">The connection timeout.</param>
        /// <param name="remoteCertificateValidation">A callback that is invoked to verify the client certificate.</param>
        /// <returns>True if the connection was established, otherwise false.</returns>
        public virtual bool AuthenticateAsServer(SecuritySetting settings, int timeout, RemoteCertificateValidationCallback remoteCertificateValidation)
        {
            // Unlike the client side, this keeps the inner stream open when the SslStream is
            // disposed, and it refuses unencrypted sessions.
            _stream = new SslStream(_client.GetStream(), true, remoteCertificateValidation, null, EncryptionPolicy.RequireEncryption);
            _stream.ReadTimeout = timeout;

            try
            {
                _stream.AuthenticateAsServer(settings.Certificate, settings.RequireClientCertificate, settings.Protocol, settings.CheckCertificateRevocation);
            }
            catch (Exception ex)
            {
                ExceptionMgr.Swallow(ex);
                return false;
            }

            lock (_lock)
            {
                if (!_isDisposed)
                {
                    _stream.ReadTimeout = -1;

                    var byteReceiver = new AsyncTcpByteReceiver(_client.TcpClient, _stream);
                    _tcpBlockReceiver = new AsyncTcpBlockReceiver(byteReceiver, MaxMsgSize);
                    _tcpBlockReceiver.MsgBlockReceived += OnMsgBlockReceived;
                    _tcpBlockReceiver.ConnectionClosed += OnConnectionClosed;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Start receiving data.
        /// </summary>
        public virtual void Start()
        {
            _tcpBlockReceiver.Start();
        }

        /// <summary>
        /// Send raw data
        /// </summary>
        /// <param name="data">The data to send.</param>
        /// <returns>True if sending was successfull, otherwise false.</returns>
        public virtual bool SendData(byte[] data)
        {
            // The lock keeps concurrent sends from interleaving their bytes on the stream. It also
            // keeps a send from running while Dispose tears down the receiver.
            lock (_lock)
            {
                if (!_isDisposed)
                {
                    try
                    {
                        _stream.Write(data);
                        _stream.Flush();
                    }
                    catch
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        #region Event Handling

        /// <summary>
        /// Will be invoked when a message block was received.
        /// </summary>
        public virtual event EventHandler<AsyncTcpMessageBlockReceivedEventArgs> MsgBlockReceived;

        /// <summary>
        /// Will be invoked when the connection is lost.
        /// </summary>
        public virtual event EventHandler<AsyncTcpConnectionClosedEventArgs> ConnectionClosed;

        /// <summary>
        /// Invoked when the client received a message.
        /// </summary>
        /// <param name="sender">Unused.</param>
        /// <param name="args">The TCP message that contains the message.</param>
        private void OnMsgBlockReceived(object sender, AsyncTcpMessageBlockReceivedEventArgs args)
        {
            // The sender is replaced with this communicator, so subscribers never see the internal
            // block receiver.
            MsgBlockReceived.Fire(this, args);
        }

        /// <summary>
        /// Invoked when the connection was closed.
        /// </summary>
        /// <param name="sender">Unused.</param>
        /// <param name="args">The event args.</param>
        private void OnConnectionClosed(object sender, AsyncTcpConnectionClosedEventArgs args)
        {
            ConnectionClosed.Fire(this, args);
        }

        #endregion //Event Handling

        #region Resource Handling

        /// <summary>
        /// Disposer override.
        /// </summary>
        /// <param name="disposing">True when being called from Dispose.</param>
        protected virtual void Dispose(bool disposing)
        {
            // Repeated calls do nothing. Only the receiver is released here; the TcpClientWrapper
            // and stream stay with their owner.
            lock (_lock)
            {
                if (!_isDisposed)
                {
                    if (disposing)
                    {
                        try
                        {
                            if (_tcpBlockReceiver != null)
                            {
                                // Unsubscribing first means nothing the receiver raises during or
                                // after its disposal reaches this object's subscribers.
                                _tcpBlockReceiver.MsgBlockReceived -= OnMsgBlockReceived;
                                _tcpBlockReceiver.ConnectionClosed -= OnConnectionClosed;
                                _tcpBlockReceiver.Dispose();
                            }
                        }
                        finally
                        {
                            // Set in finally so the object counts as disposed even if the
                            // receiver's Dispose throws.
                            _isDisposed = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Dispose this object.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion //Resource Handling

        /// <summary>
        /// Gets a value indicating whether data sent by this System.Net.Security.SslStream is encrypted.
        /// </summary>
        public bool IsEncrypted => _stream.IsEncrypted;

        /// <summary>
        /// Gets a value indicating whether both server and client have been authenticated.
        /// </summary>
        public bool IsAuthenticated => _stream.IsAuthenticated;
    }
}
