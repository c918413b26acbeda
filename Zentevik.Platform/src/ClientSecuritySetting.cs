/*
 * Client-side TLS options for authenticating as a client: the expected server name, optional
 * client certificates, protocol, revocation check, an optional validator and a read timeout in
 * milliseconds.
 */
using System.Net.Security;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;

namespace Zentevik.Platform
{
    public class ClientSecuritySetting
    {
        public ClientSecuritySetting()
        {
        }

        public string TargetHost { get; set; } = string.Empty;

        public bool CheckCertificateRevocation { get; set; } = true;

        public SslProtocols Protocol { get; set; } = SslProtocols.Tls12;

        public X509CertificateCollection Certificates { get; set; }

        public RemoteCertificateValidationCallback RemoteCertificateValidator { get; set; }

        public int ReadTimeout { get; set; } = 8000;
    }
}
