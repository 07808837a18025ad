using System;
using SBX509;

namespace QuameLor.Core
{
    /// <summary>
    /// The general rules that filter the certificates the dialog lists, and the results a certificate filter gives.
    /// </summary>
    public static class CertificateFilter
    {
        public const string Name = "CertificateFilter";
        public const int CertificateFilterVersion = 1;

        /// <summary>No rule applies to the certificate.</summary>
        public const int NO_FILTER = 0;
        /// <summary>A rule lets the certificate through.</summary>
        public const int ALLOW = 1;

        /// <summary>Why a rule filters the certificate out.</summary>
        public static class FILTER_OUT
        {
            /// <summary>The certificate is not one the task allows (its ID/hash is not on the list).</summary>
            public const int HASH = 2;
            /// <summary>The issuer is not allowed.</summary>
            public const int ISSUER = 3;
            /// <summary>The certificate has expired.</summary>
            public const int OLD = 4;
        }

        /// <summary>
        /// Filters out expired certificates and those a Fiddler proxy issued, unless options allow them.
        /// </summary>
        public static int Check(TElX509Certificate cert, CertDlg.CertSuitabilityOptions options, out string reason)
        {
            if (!options.HasFlag(CertDlg.CertSuitabilityOptions.AllowNotValid) && cert.ValidTo.ToLocalTime() < DateTime.Now)
            {
                reason = "The certificate has expired.";
                return FILTER_OUT.OLD;
            }
            if (!options.HasFlag(CertDlg.CertSuitabilityOptions.AllowFiddlerCertificates)
                && (cert.IssuerName.CommonName ?? string.Empty).Contains(Consts.FIDDLER_CERT_ISSUER_CN))
            {
                reason = "The certificate was issued by a Fiddler proxy.";
                return FILTER_OUT.ISSUER;
            }
            reason = "The certificate passes the general rules.";
            return ALLOW;
        }
    }
}
