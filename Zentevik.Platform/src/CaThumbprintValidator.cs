/*
 * Validates an X.509 certificate by building its chain under a stored policy and accepting it only
 * if some certificate above the leaf has a required thumbprint. The constructors chain down to the
 * one that stores the thumbprint and policy, each adding defaults. On failure the chain details
 * are logged and one general exception is thrown.
 */
using System;
using System.IdentityModel.Selectors;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Text;

using Microsoft.IdentityModel.Tokens;

namespace Zentevik.Platform
{
    public class CaThumbprintValidator : X509CertificateValidator
    {
        private readonly string _requiredCaThumbprint;
        private readonly X509ChainPolicy _chainPolicy;

        /// <summary>
        /// Writes each chain element's subject, information, validity window and the local time,
        /// plus any element status codes, as one verbose log entry.
        /// </summary>
        private void LogChainStatus(X509Chain chain)
        {
            var builder = new StringBuilder();
            builder.AppendLine("Certificate build failed");
            var elementEnumerator = chain.ChainElements.GetEnumerator();

            //Eventlog supports only 32K limit, Reduced logging to error code and child cert details that has error
            while (elementEnumerator.MoveNext())
            {
                var chainElement = elementEnumerator.Current;
                builder.AppendLine();
                builder.AppendLine($"Certificate: {chainElement.Certificate.Subject} " +
                                   $"Information {chainElement.Information} Not before {chainElement.Certificate.NotBefore} " +
                                   $" NotAfter {chainElement.Certificate.NotAfter} Current time {DateTime.Now}");
                if (chainElement.ChainElementStatus.Length > 0)
                {
                    builder.AppendLine("Chain Elements Status:");
                    chainElement.ChainElementStatus.ForEach(s => builder.AppendLine($"Status: {s.Status} Status Information: {s.StatusInformation}"));
                }
            }
            Log.Platform.Verbose(builder.ToString());
        }

        public CaThumbprintValidator(string requiredCaThumbprint)
            : this(requiredCaThumbprint, X509RevocationMode.Online)
        {
        }

        /// <summary>
        /// Online revocation checking is kept, but a revocation state that cannot be determined for
        /// the end, intermediate or root certificate does not fail the build.
        /// </summary>
        public CaThumbprintValidator(string requiredCaThumbprint, X509RevocationMode revocationMode)
            : this(requiredCaThumbprint, revocationMode, X509VerificationFlags.IgnoreCertificateAuthorityRevocationUnknown | X509VerificationFlags.IgnoreEndRevocationUnknown | X509VerificationFlags.IgnoreRootRevocationUnknown)
        {
        }

        public CaThumbprintValidator(string requiredCaThumbprint, X509RevocationMode revocationMode, X509VerificationFlags x509VerificationFlags)
            : this(
                requiredCaThumbprint,
                new X509ChainPolicy
                    {
                        RevocationMode = revocationMode,
                        RevocationFlag = X509RevocationFlag.EntireChain,
                        UrlRetrievalTimeout = TimeSpan.FromSeconds(6), // give enough margin for end-user with slower networks
                        VerificationFlags = x509VerificationFlags,
                    })
        {
        }

        /// <summary>
        /// The policy object is stored by reference, so later changes the caller makes to it also
        /// affect validation.
        /// </summary>
        public CaThumbprintValidator(string requiredCaThumbprint, X509ChainPolicy x509VerificationFlags)
        {
            _requiredCaThumbprint = requiredCaThumbprint;
            _chainPolicy = x509VerificationFlags;
        }

        public override void Validate(X509Certificate2 certificate)
        {
            if (certificate == null)
            {
                throw new ArgumentNullException(nameof(certificate));
            }

           
            // The stored policy is shared by every call, so its verification time is reset to now
            // each time before building.
            _chainPolicy.VerificationTime = DateTime.Now;
            using (var chain = new X509Chain {ChainPolicy = _chainPolicy})
            {
                if (chain.Build(certificate))
                {
                    // Index 0 is the certificate itself, so starting at 1 means a leaf whose own
                    // thumbprint matches is not enough; the comparison is an exact, case-sensitive
                    // string match.
                    for (var index = 1; index < chain.ChainElements.Count; index++)
                    {
                        if (chain.ChainElements[index].Certificate.Thumbprint == _requiredCaThumbprint)
                        {
                            return;
                        }
                    }
                }
                //Log and throw general error, We will not be exposing the intermediate certificates from the chain to UI.
                LogChainStatus(chain);
                // Reached when the chain fails to build or no issuer matches, so both cases throw
                // the same exception.
                throw new SecurityTokenValidationException("Certificate was not issued by a trusted authority.");
            }
        }
    }
}
