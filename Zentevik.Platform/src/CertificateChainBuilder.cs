/*
 * Lists a certificate followed by its issuers, one step at a time, asking the platform chain
 * builder for each certificate's next issuer.
 */
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography.X509Certificates;

namespace Zentevik.Platform
{
    class CertificateChainBuilder
    {
        /// <summary>
        /// Returns false when subject equals issuer or the built chain has nothing after the leaf;
        /// Build's result is ignored, so element 1 is taken even from an incomplete chain.
        /// </summary>
        bool TryGetIssuer(X509Certificate2 leafCert, out X509Certificate2 issuer)
        {
            issuer = null;
            //[2018-02-05] disabling chain search to avoid certificate not found error caused untrusted certificate error 
            if (StringHelper.IsEqual(leafCert.Subject,leafCert.Issuer))
            {
                return false;
            }
            var chain = new X509Chain();
            chain.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
            chain.Build(leafCert);

            if (chain.ChainElements.Count < 2)
            {
                return false;
            }
           
            issuer = chain.ChainElements[1].Certificate;

            chain.Reset();
            return true;
        }

        public virtual List<X509Certificate2> GetChain(X509Certificate2 certificate)
        {
            if (certificate == null)
            {
                throw new System.ArgumentNullException("certificate");
            }
            var chain = new List<X509Certificate2> { certificate };
            X509Certificate2 cert = certificate;
            X509Certificate2 nextinChain;
            // For leaf, intermediate and self-signed root, two issuers are added and the loop
            // stops at the root, giving three entries.
            while (TryGetIssuer(cert, out nextinChain))
            {
                chain.Add(nextinChain);
                cert = nextinChain;
            }

            return chain;
        }

    }
}
