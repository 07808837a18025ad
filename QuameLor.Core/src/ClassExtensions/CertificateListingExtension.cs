using System.Collections.Generic;
using System.Collections.Specialized;
using System.Security.Cryptography.X509Certificates;
using SBX509;

namespace QuameLor.Core.ClassExtensions
{
    /// <summary>
    /// The columns the certificate dialog's store listing shows for a certificate.
    /// </summary>
    public static class CertificateListingExtension
    {
        /// <summary>One issuer/subject pair of a certificate.</summary>
        public sealed class CertificateField
        {
            public string Issuer;
            public string Subject;
        }

        extension(TElX509Certificate cert)
        {
            /// <summary>The certificate's issuer and subject (common names).</summary>
            public IList<CertificateField> Fields => new[] { new CertificateField { Issuer = cert.IssuerName.CommonName, Subject = cert.SubjectName.CommonName } };

            /// <summary>
            /// Marks a remote certificate list gives a certificate (TOP_ISSUER, ZACL_VALID, TOP_ISSUER_ORDER); a certificate
            /// read from a store has none, so every mark reads as null.
            /// </summary>
            public NameValueCollection Attributes => new NameValueCollection();

            /// <summary>The name of the signature algorithm.</summary>
            public string SignAlgorithm => cert.ToX509Certificate2()?.SignatureAlgorithm.FriendlyName;

            public int KeyBits => cert.PublicKeySize;
        }

        /// <summary>The subject key identifier as hex; empty when the certificate has none.</summary>
        public static string GetKeyIdentifier(this TElX509Certificate cert)
        {
            var x509 = cert.ToX509Certificate2();
            var ski = x509?.Extensions["2.5.29.14"] as X509SubjectKeyIdentifierExtension;
            return ski?.SubjectKeyIdentifier ?? string.Empty;
        }
    }
}
