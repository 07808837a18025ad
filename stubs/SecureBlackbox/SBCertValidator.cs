// Stand-in for SecureBlackbox's SBCertValidator (TElX509CertificateValidator, TElCacheCertStorage):
// validation through the framework's X509Chain with the settings the project sets; a cache storage of certificates.
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using SBCustomCertStorage;
using SBX509;

namespace SBCertValidator
{
    public class TElX509CertificateValidator
    {
        // Bits of the validation reason.
        private const int vrRevoked = 2;
        private const int vrNotYetValid = 4;
        private const int vrExpired = 8;
        private const int vrInvalidSignature = 16;
        private const int vrUnknownCA = 32;
        private const int vrCRLNotVerified = 128;

        public bool CheckCRL { get; set; } = true;
        public bool CheckOCSP { get; set; } = true;
        public bool CheckValidityPeriodForTrusted { get; set; } = true;
        public bool ForceCompleteChainValidationForTrusted { get; set; } = true;
        public bool IgnoreCAKeyUsage { get; set; }
        public bool IgnoreSystemTrust { get; set; }
        public bool ImplicitlyTrustSelfSignedCertificates { get; set; }
        public bool MandatoryCRLCheck { get; set; } = true;
        public bool MandatoryOCSPCheck { get; set; } = true;
        public bool MandatoryRevocationCheck { get; set; } = true;
        public bool OfflineMode { get; set; }
        public bool UseSystemStorages { get; set; } = true;
        public bool ValidateInvalidCertificates { get; set; }

        /// <summary>
        /// The encoded CRLs and OCSP responses the last validation used. X509Chain fetches and reads them itself without
        /// telling which, so these stay empty.
        /// </summary>
        public IList<byte[]> UsedCRLs { get; } = new List<byte[]>();
        public IList<byte[]> UsedOCSPResponses { get; } = new List<byte[]>();

        /// <summary>
        /// Validates the certificate: validity gets the verdict, reason the bits of what was found wrong.
        /// </summary>
        public void Validate(TElX509Certificate certificate, ref TSBCertificateValidity validity, ref int reason)
        {
            reason = 0;
            var cert = certificate.Certificate;
            using (var chain = new X509Chain(false))
            {
                var policy = chain.ChainPolicy;
                policy.RevocationMode = !(CheckCRL || CheckOCSP) ? X509RevocationMode.NoCheck
                    : OfflineMode ? X509RevocationMode.Offline : X509RevocationMode.Online;
                var flags = X509VerificationFlags.NoFlag;
                if (IgnoreSystemTrust)
                    flags |= X509VerificationFlags.AllowUnknownCertificateAuthority;
                if (IgnoreCAKeyUsage)
                    flags |= X509VerificationFlags.IgnoreInvalidBasicConstraints | X509VerificationFlags.IgnoreWrongUsage;
                if (!MandatoryRevocationCheck)
                    flags |= X509VerificationFlags.IgnoreEndRevocationUnknown | X509VerificationFlags.IgnoreCertificateAuthorityRevocationUnknown;
                policy.VerificationFlags = flags;

                bool built = chain.Build(cert);
                foreach (var element in chain.ChainElements)
                {
                    foreach (var status in element.ChainElementStatus)
                        reason |= ReasonOf(status.Status, element.Certificate);
                }

                bool selfSigned = chain.ChainElements.Count == 1 && cert.SubjectName.RawData.SequenceEqual(cert.IssuerName.RawData);
                if ((reason & (vrRevoked | vrInvalidSignature | vrExpired | vrNotYetValid)) != 0)
                    validity = TSBCertificateValidity.cvInvalid;
                else if (selfSigned)
                    validity = ImplicitlyTrustSelfSignedCertificates ? TSBCertificateValidity.cvOk : TSBCertificateValidity.cvSelfSigned;
                else if (built || (IgnoreSystemTrust && (reason & ~(vrUnknownCA | vrCRLNotVerified)) == 0))
                    validity = TSBCertificateValidity.cvOk;
                else
                    validity = TSBCertificateValidity.cvChainUnvalidated;
            }
        }

        private static int ReasonOf(X509ChainStatusFlags status, X509Certificate2 cert)
        {
            int result = 0;
            if ((status & X509ChainStatusFlags.Revoked) != 0)
                result |= vrRevoked;
            if ((status & X509ChainStatusFlags.NotTimeValid) != 0)
                result |= cert.NotBefore > System.DateTime.Now ? vrNotYetValid : vrExpired;
            if ((status & X509ChainStatusFlags.NotSignatureValid) != 0)
                result |= vrInvalidSignature;
            if ((status & (X509ChainStatusFlags.UntrustedRoot | X509ChainStatusFlags.PartialChain)) != 0)
                result |= vrUnknownCA;
            if ((status & (X509ChainStatusFlags.RevocationStatusUnknown | X509ChainStatusFlags.OfflineRevocation)) != 0)
                result |= vrCRLNotVerified;
            return result;
        }
    }

    /// <summary>
    /// Certificates kept for validation. A chain starts at each certificate that has issued none of the others.
    /// </summary>
    public class TElCacheCertStorage : TElCustomCertStorage
    {
        public int ChainCount => ChainStarts().Length;

        /// <summary>The index of the certificate the chain starts at.</summary>
        public int get_Chains(int index)
        {
            return ChainStarts()[index];
        }

        /// <summary>The index of the certificate's issuer in the storage; -1 when it is not there or the certificate is self-signed.</summary>
        public int GetIssuerCertificate(TElX509Certificate certificate)
        {
            var cert = certificate.Certificate;
            if (cert.SubjectName.RawData.SequenceEqual(cert.IssuerName.RawData))
                return -1;
            return m_list.FindIndex(c => c.Certificate.SubjectName.RawData.SequenceEqual(cert.IssuerName.RawData));
        }

        private int[] ChainStarts()
        {
            return Enumerable.Range(0, m_list.Count)
                .Where(i => !m_list.Any(other => other != m_list[i] && GetIssuerCertificate(other) == i))
                .ToArray();
        }
    }
}
