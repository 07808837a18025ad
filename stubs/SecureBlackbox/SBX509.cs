// Stand-in for SecureBlackbox's SBX509 namespace (TElX509Certificate, TName, TElX509CertificateChain, TSBCertificateValidity, TSBPublicKeyVerificationResult).
// Only the members the project calls; the work is handed on to X509Certificate2, the names are read with BouncyCastle's X509Name.
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using X509Extension = System.Security.Cryptography.X509Certificates.X509Extension;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Security;
using SBAlgorithmIdentifier;
using SBConstants;
using SBPublicKeyCrypto;
using SBRDN;
using SBX509Ext;

namespace SBX509
{
    public enum TSBCertificateValidity
    {
        cvOk,
        cvSelfSigned,
        cvInvalid,
        cvStorageError,
        cvChainUnvalidated
    }

    public enum TSBPublicKeyVerificationResult
    {
        pkvrSuccess,
        pkvrInvalidSignature,
        pkvrKeyNotFound,
        pkvrFailure
    }

    /// <summary>
    /// The parts of a distinguished name; a part the name lacks reads as an empty string.
    /// </summary>
    public struct TName
    {
        public string CommonName { get; set; }
        public string Country { get; set; }
        public string EMailAddress { get; set; }
        public string Locality { get; set; }
        public string Organization { get; set; }
        public string OrganizationUnit { get; set; }
        public string StateOrProvince { get; set; }

        internal static TName From(X509Name name)
        {
            return new TName
            {
                CommonName = First(name, X509Name.CN),
                Country = First(name, X509Name.C),
                EMailAddress = First(name, X509Name.EmailAddress),
                Locality = First(name, X509Name.L),
                Organization = First(name, X509Name.O),
                OrganizationUnit = First(name, X509Name.OU),
                StateOrProvince = First(name, X509Name.ST)
            };
        }

        internal static string First(X509Name name, DerObjectIdentifier oid)
        {
            var values = name.GetValueList(oid);
            return values.Count > 0 ? values[0] : string.Empty;
        }
    }

    public class TElX509Certificate : IDisposable
    {
        private X509Certificate2 m_cert;
        private TElCertificateExtensions m_extensions;

        public TElX509Certificate()
        {
        }

        internal TElX509Certificate(X509Certificate2 cert, string storageName)
        {
            m_cert = cert;
            StorageName = storageName;
        }

        /// <summary>The framework certificate this one wraps.</summary>
        internal X509Certificate2 Certificate
        {
            get
            {
                if (m_cert == null)
                    throw new InvalidOperationException("No certificate loaded");
                return m_cert;
            }
        }

        public void LoadFromBuffer(byte[] buffer)
        {
            m_cert = new X509Certificate2(buffer);
            m_extensions = null;
        }

        public byte[] CertificateBinary => m_cert?.RawData;

        /// <summary>The system certificate context (PCCERT_CONTEXT on Windows).</summary>
        public IntPtr CertHandle => m_cert?.Handle ?? IntPtr.Zero;

        public TName SubjectName => TName.From(ReadName(Certificate.SubjectName));

        public TName IssuerName => TName.From(ReadName(Certificate.IssuerName));

        public TElRelativeDistinguishedName SubjectRDN => new TElRelativeDistinguishedName(ReadName(Certificate.SubjectName));

        public TElRelativeDistinguishedName IssuerRDN => new TElRelativeDistinguishedName(ReadName(Certificate.IssuerName));

        private static X509Name ReadName(X500DistinguishedName name)
        {
            return X509Name.GetInstance(Asn1Object.FromByteArray(name.RawData));
        }

        /// <summary>The serial number bytes in the order the certificate stores them (big-endian).</summary>
        public byte[] SerialNumber
        {
            get
            {
                var serial = Certificate.GetSerialNumber();
                Array.Reverse(serial);
                return serial;
            }
        }

        /// <summary>The serial number as hex, most significant byte first.</summary>
        public string SerialNumberString => Certificate.SerialNumber;

        /// <summary>Start of validity, in UTC.</summary>
        public DateTime ValidFrom => Certificate.NotBefore.ToUniversalTime();

        /// <summary>End of validity, in UTC.</summary>
        public DateTime ValidTo => Certificate.NotAfter.ToUniversalTime();

        public byte[] GetHashSHA1()
        {
            using (var sha1 = SHA1.Create())
            {
                return sha1.ComputeHash(Certificate.RawData);
            }
        }

        public byte[] GetCertificateHash(int algorithm)
        {
            if (algorithm == Unit.SB_ALGORITHM_DGST_SHA1)
                return GetHashSHA1();
            throw new NotSupportedException("Hash algorithm " + algorithm + " is not supported");
        }

        /// <summary>The SHA-1 thumbprint as hex, the ID certificates are looked up by.</summary>
        public string SearchId => SBUtils.__Global.DigestToStr160(GetHashSHA1(), false);

        public bool PrivateKeyExists => Certificate.HasPrivateKey;

        public string GetFriendlyName()
        {
            return Certificate.FriendlyName;
        }

        /// <summary>A label the caller keeps with the certificate.</summary>
        public string PKCS11Label { get; set; }

        /// <summary>The system store the certificate was read from; null when it was not read from one.</summary>
        public string StorageName { get; internal set; }

        public int PublicKeySize => GetPublicKeySize();

        public int GetPublicKeySize()
        {
            using (var rsa = Certificate.GetRSAPublicKey())
            {
                if (rsa != null)
                    return rsa.KeySize;
            }
            var spki = SubjectPublicKeyInfo.GetInstance(Asn1Object.FromByteArray(PublicKeyInfo()));
            var key = PublicKeyFactory.CreateKey(spki);
            if (key is ECPublicKeyParameters ec)
                return ec.Parameters.Curve.FieldSize;
            if (key is DsaPublicKeyParameters dsa)
                return dsa.Parameters.P.BitLength;
            if (key is RsaKeyParameters rsaKey)
                return rsaKey.Modulus.BitLength;
            return 0;
        }

        private byte[] PublicKeyInfo()
        {
            var tbs = X509CertificateStructure.GetInstance(Asn1Object.FromByteArray(Certificate.RawData));
            return tbs.SubjectPublicKeyInfo.GetEncoded();
        }

        public TElAlgorithmIdentifier PublicKeyAlgorithmIdentifier => TElAlgorithmIdentifier.Create(Certificate.PublicKey.Oid.Value);

        public TElPublicKeyMaterial KeyMaterial => TElPublicKeyMaterial.Create(Certificate.PublicKey.Oid.Value);

        public TElCertificateExtensions Extensions
        {
            get
            {
                if (m_cert == null)
                    return null;
                return m_extensions ?? (m_extensions = new TElCertificateExtensions(m_cert.Extensions));
            }
        }

        /// <summary>
        /// Tells whether the certificate has the extension with the OID given in dotted form; when it has, the blob
        /// receives the extension's value.
        /// </summary>
        public bool HasExtension(TBlobByteData value, string oid)
        {
            foreach (X509Extension ext in Certificate.Extensions)
            {
                if (ext.Oid.Value == oid)
                {
                    if (value != null)
                        value.Data = ext.RawData;
                    return true;
                }
            }
            return false;
        }

        /// <summary>A new framework certificate; with copyPrivateKey it keeps the link to the private key.</summary>
        public X509Certificate2 ToX509Certificate2(bool copyPrivateKey = false)
        {
            if (m_cert == null)
                return null;
            return copyPrivateKey ? new X509Certificate2(m_cert) : new X509Certificate2(m_cert.RawData);
        }

        /// <summary>A copy held by a storage; the private key link is kept only when asked.</summary>
        internal TElX509Certificate Clone(bool copyPrivateKey)
        {
            return new TElX509Certificate(ToX509Certificate2(copyPrivateKey), StorageName) { PKCS11Label = PKCS11Label };
        }

        /// <summary>
        /// Nothing to release: the framework certificate may still be held by the storage the certificate came from.
        /// </summary>
        public void Dispose()
        {
        }
    }

    public class TElX509CertificateChain
    {
        private readonly List<TElX509Certificate> m_certificates;

        internal TElX509CertificateChain(List<TElX509Certificate> certificates)
        {
            m_certificates = certificates;
        }

        /// <summary>The certificate first, then its issuers up to the root.</summary>
        public IList<TElX509Certificate> Certificates => m_certificates.AsReadOnly();

        public int Count => m_certificates.Count;

        public TElX509Certificate get_Certificates(int index)
        {
            return m_certificates[index];
        }
    }
}
