/*
 * Turns a TcpClient into an authenticated SslStream for either side of a TLS connection. Both
 * public paths build a certificate-validation callback and an authenticate action from a settings
 * object and pass them to CreateSslStream, which runs the handshake and wraps the stream. The
 * TcpClientWrapper overloads unwrap and delegate, and all public methods are virtual so they can
 * be overridden.
 */
using System;
using System.Net.Security;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Security.Cryptography.X509Certificates;

namespace Zentevik.Platform
{
    public class SslConnectionFactory
    {
        /// <summary>
        /// leaveInnerStreamOpen is true, so disposing the SslStream leaves the TcpClient's network
        /// stream open; on a failed handshake the SslStream is disposed, the exception logged and
        /// rethrown, and no wrapper is returned.
        /// </summary>
        private SslStreamWrapper CreateSslStream(TcpClient tcpClient, RemoteCertificateValidationCallback certificateValidator, int readTimeout, Action<SslStream> authenticate)
        {
            var sslstream = new SslStream(tcpClient.GetStream(), true, certificateValidator, null, EncryptionPolicy.RequireEncryption);
            sslstream.ReadTimeout = readTimeout;

            try
            {
                authenticate(sslstream);
            }
            catch (Exception ex)
            {
                Log.Platform.Verbose(FormattableStringFactory.Create("SSL authentication failed {0}", ex));
                sslstream.Dispose();
                throw;
            }

            return new SslStreamWrapper(sslstream);
        }

        /// <summary>
        /// Accepts only certificates with no policy errors and logs the chain's errors otherwise;
        /// sender and certificate are ignored.
        /// </summary>
        private bool DefaultValidateCertificate(object _1, X509Certificate _2, X509Chain chain, SslPolicyErrors policyErrors)
        {
            if (policyErrors == SslPolicyErrors.None)
            {
                return true;
            }

            Log.Platform.Inform(FormattableStringFactory.Create("SSL failed to validate remote certificate. Error: {0}", chain.ToErrorString()));
            return false;
        }

        public virtual SslStreamWrapper InitializeServer(TcpClientWrapper tcpClient, SecuritySetting securitySetting)
        {
            return InitializeServer(tcpClient.TcpClient, securitySetting);
        }

        /// <summary>
        /// When client certificates are not required, any client certificate or none is accepted;
        /// otherwise a configured validator takes precedence over the default check.
        /// </summary>
        public virtual SslStreamWrapper InitializeServer(TcpClient tcpClient, SecuritySetting securitySetting)
        {
            return CreateSslStream(
                tcpClient,
                (object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors policyErrors) =>
                {
                    if (!securitySetting.RequireClientCertificate)
                    {
                        return true;
                    }

                    if (securitySetting.RemoteCertificateValidator != null)
                    {
                        return securitySetting.RemoteCertificateValidator(sender, certificate, chain, policyErrors);
                    }

                    return DefaultValidateCertificate(sender, certificate, chain, policyErrors);
                },
                securitySetting.ReadTimeout,
                s => s.AuthenticateAsServer(
                    securitySetting.Certificate,
                    securitySetting.RequireClientCertificate,
                    securitySetting.Protocol,
                    securitySetting.CheckCertificateRevocation));
        }

        public virtual SslStreamWrapper InitializeClient(TcpClientWrapper tcpClient, ClientSecuritySetting clientSecuritySetting)
        {
            return InitializeClient(tcpClient.TcpClient, clientSecuritySetting);
        }

        public virtual SslStreamWrapper InitializeClient(TcpClient tcpClient, ClientSecuritySetting clientSecuritySetting)
        {
            // A configured validator replaces the default check entirely.
            var remoteCertificateValidationCallback = clientSecuritySetting.RemoteCertificateValidator ?? DefaultValidateCertificate;
            return CreateSslStream(
                tcpClient,
                remoteCertificateValidationCallback,
                clientSecuritySetting.ReadTimeout,
                s => s.AuthenticateAsClient(
                            clientSecuritySetting.TargetHost,
                            clientSecuritySetting.Certificates == null
                                ? new X509CertificateCollection()
                                : new X509CertificateCollection(clientSecuritySetting.Certificates),
                            clientSecuritySetting.Protocol,
                            clientSecuritySetting.CheckCertificateRevocation));
        }
    }
}
