/*
 * Server-side TLS options: the server certificate, whether a client certificate is demanded,
 * protocol, revocation checking, an optional client-certificate validator and a read timeout in
 * milliseconds.
 */
using System.Net.Security;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;

namespace Zentevik.Platform
{
    public class SecuritySetting
    {
        public SecuritySetting()
        {
        }

        public bool RequireClientCertificate { get; set; }

        public bool CheckCertificateRevocation { get; set; } = true;

        public SslProtocols Protocol { get; set; } = SslProtocols.Tls12;

        public X509Certificate2 Certificate { get; set; }

        public RemoteCertificateValidationCallback RemoteCertificateValidator { get; set; }

        public int ReadTimeout { get; set; } = 8000;
    }
}
