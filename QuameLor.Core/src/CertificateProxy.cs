using System;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using SBX509;
using SBX509Ext;
using QuameLor.Core.HSM;
using QuameLor.Core.ClassExtensions;
using System.Security.Cryptography;

namespace QuameLor.Core
{
    /// <summary>
    /// A class providing common way how to work with certificates from different storages and formats, namely Windows, SBX509 and
    /// HSM certificates
    /// </summary>
    public class CertificateProxy
    {
        /// <summary>
        /// Where a certificate is stored.
        /// Possible values: Windows store, HSM or an actual token (smart card, usb key)
        /// </summary>
        public enum eStorage
        {
            /// <summary>
            /// Default storage when the TElX509Certificate constructor finds no hardware key and no
            /// storage is forced.
            /// </summary>
            Windows,
            Token,
            HSM
        };

        /// <summary>
        /// Exactly one of m_x509cert and m_elcert is set by each constructor; every getter branches
        /// on which one is non-null.
        /// </summary>
        private X509Certificate2 m_x509cert = null;
        private SBX509.TElX509Certificate m_elcert = null;
        private bool m_bInCertStore;
        private readonly object m_optionalData;

        /// <summary>
        /// Provides a way how to create a CertificateProxy from X509Certificate2 instance.
        /// </summary>
        /// <param name="cert">Certificate</param>
        /// <param name="fromCertStore">Whether the certificate is in the Certificate Store (Smart card certificates are not in storage for example)</param>
        public CertificateProxy(X509Certificate2 cert, bool fromCertStore)
        {
            m_x509cert = cert;
            m_elcert = null;
            
            // Storage stays Windows here unless the instance is an HSMCertificate;
            // X509Certificate2 input is never marked as Token.
            this.InCertStore = fromCertStore;
            if (cert is HSMCertificate)
                this.Storage = eStorage.HSM;
        }

        /// <summary>
        /// Provides a way how to create a CertificateProxy from SBX509 instance (used typically for GOV signatures and tokens)
        /// </summary>
        /// <param name="cert">Certificate</param>
        /// <param name="forceStorage">No need to set from outside, certificate storage will be checked in the constructor</param>
        /// <param name="optionalData">Useful for additional certificate data, for example CardTypeInfo in TSEDeviceCertificateEx type certs</param>
        public CertificateProxy(SBX509.TElX509Certificate cert, eStorage? forceStorage = null, object optionalData = null)
        {
            m_x509cert = null;
            m_elcert = cert;
            // Always true for this constructor, whatever storage is detected or forced.
            this.InCertStore = true;

            m_optionalData = optionalData;

            if (cert != null)
            {
                if (!forceStorage.HasValue)
                {
                    // Tokens already reported by IsFromEToken keep the Windows storage; only other
                    // hardware-backed keys are marked Token. The out value is ignored, only the
                    // return value decides.
                    if (cert.IsFromEToken() == false)
                    {
                        if (cert.IsOnHardware(out bool hw))
                            this.Storage = eStorage.Token;
                    }
                }
                else
                    this.Storage = forceStorage.Value;
            }
        }

        /// <summary>
        /// Where the certificate is stored
        /// </summary>
        public eStorage Storage { get; private set; } = eStorage.Windows;

        /// <summary>
        /// Whether the certificate is in the Windows certificate store or user provided it through a different way
        /// </summary>
        public bool InCertStore { get => m_bInCertStore; private set => m_bInCertStore = value; }

        /// <summary>
        /// Whether the certificate belongs to HSM
        /// </summary>
        public bool IsFromHSM => Storage == eStorage.HSM;

        /// <summary>
        /// Provides Unicode encoded string representing the storage of the current certificate. If the certificate is
        /// not a HSM certificate and is not from a device, we return the Windows certificate storage.
        /// </summary>
        public string LocalizedStorageString
        {
            get
            {
                if (Storage == eStorage.HSM)
                    return Properties.Resources.CertProperties_Storage_HSM;
                if (Storage == eStorage.Token)
                    return Properties.Resources.CertProperties_Storage_Token;
                return Properties.Resources.CertProperties_Storage_Windows;
            }
        }

        /// <summary>
        /// Gets subject string of the certificate
        /// </summary>
        public string Subject
        {
            get
            {
                string result = null;

                // The two blocks are independent ifs, so if both fields were set the m_elcert
                // value would win; the issuer getters use else-if and prefer m_x509cert instead.
                if (m_x509cert != null)
                    result = m_x509cert.SubjectName?.Name;
                // Converts to X509Certificate2 on every read so both kinds give the subject in the
                // same .NET format.
                if (m_elcert != null)
                    result = m_elcert.ToX509Certificate2()?.SubjectName?.Name;

                // Null from either path, or no certificate at all, becomes an empty string.
                return result.StringOrEmpty();
            }
        }

        /// <summary>
        /// Gets subject common name of the certificate
        /// </summary>
        public string SubjectCN
        {
            get
            {
                string result = null;

                if (m_x509cert != null)
                    result = m_x509cert.GetSubjectCommonName();

                if (m_elcert != null)
                {
                    TName n = m_elcert.SubjectName;
                    result = n.CommonName;
                }

                return result.StringOrEmpty();
            }
        }

        /// <summary>
        /// Gets the "Organization" part of the certificate subject.
        /// </summary>
        public string SubjectO
        {
            get
            {
                string result = null;

                if (m_x509cert != null)
                    result = m_x509cert.GetSubjectOrganization();

                if (m_elcert != null)
                {
                    TName n = m_elcert.SubjectName;
                    result = n.Organization;
                }

                return result.StringOrEmpty();
            }
        }

        /// <summary>
        /// Gets the "OrganizationUnit" part of the certificate subject.
        /// </summary>
        public string SubjectOU
        {
            get
            {
                string result = null;

                if (m_x509cert != null)
                    result = m_x509cert.GetSubjectOrganizationUnit();

                if (m_elcert != null)
                {
                    TName n = m_elcert.SubjectName;
                    result = n.OrganizationUnit;
                }

                return result.StringOrEmpty();
            }
        }

        /// <summary>
        /// Gets certificate's subject alternative name
        /// </summary>
        public string SubjectAlternativeName
        {
            get
            {
                string result = null;

                // X509Certificate2 yields the UPN name, while the TElX509Certificate path yields
                // the first RFC822 (email) entry, so the same certificate can give different
                // values depending on how it was wrapped.
                if (m_x509cert != null)
                    result = m_x509cert.GetNameInfo(X509NameType.UpnName, false);

                else if (m_elcert != null)
                    if (m_elcert.Extensions?.SubjectAlternativeName?.Content != null)
                    {
                        TElGeneralName n = null;

                        // Stops at the first RFC822 name; null entries and other name types are
                        // skipped.
                        for (int i = 0; i < m_elcert.Extensions.SubjectAlternativeName.Content.Count; i++)
                        {
                            n = m_elcert.Extensions.SubjectAlternativeName.Content.get_Names(i);
                            if (n != null)
                                if (n.NameType == TSBGeneralName.gnRFC822Name)
                                {
                                    result = n.RFC822Name;
                                    break;
                                }
                        }
                    }

                return result.StringOrEmpty();
            }
        }

        /// <summary>
        /// Gets the CN part of the certificate issuer's DN (distinguished name)
        /// </summary>
        public string IssuerCN
        {
            get
            {
                string result = null;

                if (m_x509cert != null)
                    result = m_x509cert.GetIssuerCommonName();

                else if (m_elcert != null)
                {
                    TName issuerName = m_elcert.IssuerName;
                    result = issuerName.CommonName;
                }

                return result.StringOrEmpty();
            }
        }

        /// <summary>
        /// Gets the "Organization" part of the certificate's issuer DN
        /// </summary>
        public string IssuerO
        {
            get
            {
                string result = null;

                if (m_x509cert != null)
                    result = m_x509cert.GetIssuerOrganization();

                else if (m_elcert != null)
                {
                    TName issuerName = m_elcert.IssuerName;
                    result = issuerName.Organization;
                }

                return result.StringOrEmpty();
            }
        }

        /// <summary>
        /// Gets the "OrganizationUnit" part of the certificate's issuer DN
        /// </summary>
        public string IssuerOU
        {
            get
            {
                string result = null;

                if (m_x509cert != null)
                    result = m_x509cert.GetIssuerOrganizationUnit();

                else if (m_elcert != null)
                {
                    TName issuerName = m_elcert.IssuerName;
                    result = issuerName.OrganizationUnit;
                }

                return result.StringOrEmpty();
            }
        }

        /// <summary>
        /// Gets the Serial Number of the certificate in HEX string format
        /// </summary>
        public string SerialHEX
        {
            get
            {
                string result = null;

                if (m_x509cert != null)
                    result = m_x509cert.SerialNumber;

                else if (m_elcert != null)
                    result = BitConverter.ToString(m_elcert.SerialNumber).Replace("-", "");

                return result.StringOrEmpty();
            }
        }

        /// <summary>
        /// Gets the first date for which the certificate is valid
        /// </summary>
        public DateTime NotBefore
        {
            get
            {
                // X509Certificate2 already returns local time; the TElX509Certificate value is
                // converted with ToLocalTime so both paths compare against DateTime.Now.
                if (m_x509cert != null)
                    return m_x509cert.NotBefore;

                if (m_elcert != null)
                    return m_elcert.ValidFrom.ToLocalTime();

                // MinValue with no certificate makes IsValid false.
                return DateTime.MinValue;
            }
        }

        /// <summary>
        /// Gets the last date for which the certificate is valid
        /// </summary>
        public DateTime NotAfter
        {
            get
            {
                if (m_x509cert != null)
                    return m_x509cert.NotAfter;

                if (m_elcert != null)
                    return m_elcert.ValidTo.ToLocalTime();

                return DateTime.MinValue;
            }
        }

        /// <summary>
        /// Gets whether the certificate is currently within its validity period
        /// </summary>
        public bool IsValid
        {
            get
            {
                DateTime n = DateTime.Now;

                // Inclusive start, exclusive end: a certificate whose NotAfter equals now is
                // already invalid.
                if (NotBefore.CompareTo(n) <= 0 && NotAfter.CompareTo(n) > 0)
                    return true;

                return false;
            }
        }

        /// <summary>
        /// HSM certificate status, enabled by default
        /// </summary>
        public HSMCertificate.CertStatus Status
        {
            get
            {
                if (m_x509cert is HSMCertificate hsmCert)
                    return hsmCert.Status;

                // Non-HSM certificates always report ENABLED, so IsRevoked is only ever true for
                // HSM certificates and does not reflect CRL or OCSP results.
                return HSMCertificate.CertStatus.ENABLED;
            }
        }

        public bool IsRevoked => this.Status == HSMCertificate.CertStatus.REVOKED;

        /// <summary>
        /// For HSM certificates returns either "enabled" or "revoked", returns empty string for other cert types
        /// </summary>
        public string StatusString
        {
            get
            {
                if (m_x509cert is HSMCertificate hsmCert)
                    return hsmCert.LocalizedStatus;

                return string.Empty;
            }
        }

        /// <summary>
        /// For HSM certs it returns the HSM id (alias), for other types empty string
        /// </summary>
        public string HSMID
        {
            get
            {
                if (m_x509cert is HSMCertificate hsmCert)
                    if (!string.IsNullOrEmpty(hsmCert.Alias))
                        return hsmCert.Alias;

                return string.Empty;
            }
        }

        /// <summary>
        /// Provides the type of authentication needed for signing with HSM certificate. This is PIN or Key602 (PIN based). In other cases we return PIN (by default)
        /// </summary>
        public HSMCertificate.EAuthMode AuthMode
        {
            get
            {
                if (m_x509cert is HSMCertificate hsmCert)
                    return hsmCert.AuthMode;

                    return HSMCertificate.EAuthMode.PIN;
            }
        }

        /// <summary>
        /// Provides localized string for AuthMode
        /// </summary>
        public string AuthModeString
        {
            get
            {
                if (m_x509cert is HSMCertificate hsmCert)
                {
                    if (hsmCert.AuthMode == HSMCertificate.EAuthMode.KEY602)
                        return Properties.Resources.HSM_AuthMode_602Key;
                    if (hsmCert.AuthMode == HSMCertificate.EAuthMode.PIN)
                        return Properties.Resources.HSM_AuthMode_PIN;
                }

                // Also returned for non-HSM certificates, although AuthMode reports PIN for them.
                return Properties.Resources.Unknown_Masculinum;
            }
        }

        /// <summary>
        /// True if AuthMode is PIN
        /// </summary>
        public bool UsesPIN => this.AuthMode == HSMCertificate.EAuthMode.PIN;

        /// <summary>
        /// Gets the qc type of the certificate, if it supports qualified technology, null otherwise.
        /// </summary>
        /// <remarks>
        /// Type of the certificate - null means that the certificate is not supporting qualification, other types:
        /// QC_SIGN - digital signature is supported
        /// QC_SEAL - electronic seal is supported
        /// WEB - for TLS generation
        /// </remarks>
        public QualifiedCertificateType? QCType
        {
            get
            {
                if (m_x509cert != null)
                    return m_x509cert.GetQCType();

                if (m_elcert != null)
                    return m_elcert.GetQualifiedCertificateType();

                // Unknown rather than null when no certificate is set; null is reserved for a
                // certificate that is not qualified.
                return QualifiedCertificateType.Unknown;
            }
        }

        /// <summary>
        /// Provides QC capabilities of the signing certificate as a string
        /// </summary>
        public string QCTypeString
        {
            get
            {
                var t = this.QCType;

                if (t == null)
                    return Properties.Resources.NotAQualifiedCertificate;
                // object.Equals on the nullable value compares the enum values; Unknown falls
                // through to the generic string.
                if (object.Equals(QualifiedCertificateType.ESIGN, t))
                    return Properties.Resources.QualifiedCertType_Sign;
                if (object.Equals(QualifiedCertificateType.ESEAL, t))
                    return Properties.Resources.QualifiedCertType_Seal;
                if (object.Equals(QualifiedCertificateType.WEB, t))
                    return Properties.Resources.QualifiedCertType_Web;

                return Properties.Resources.Unknown_Masculinum;
            }
        }

        /// <summary>
        /// Whether the certificate is a qualified certificate.
        /// </summary>
        public bool IsQualified
        {
            get
            {
                if (m_x509cert != null)
                    return m_x509cert.IsQualified();

                if (m_elcert != null)
                    return m_elcert.IsQualified();

                return false;
            }
        }

        /// <summary>
        /// Whether the certificate supports creation of electronic signatures (QC).
        /// </summary>
        public bool IsQcSign
        {
            get
            {
                if (m_x509cert != null)
                    return m_x509cert.IsQcSign();

                if (m_elcert != null)
                    return m_elcert.IsQcSign();

                return false;
            }
        }

        /// <summary>
        /// Whether the certificate supports creation of electronic seals.
        /// </summary>
        public bool IsQcSeal
        {
            get
            {
                if (m_x509cert != null)
                    return m_x509cert.IsQcSeal();

                if (m_elcert != null)
                    return m_elcert.IsQcSeal();

                return false;
            }
        }

        /// <summary>
        /// The name of the external provider used to perform cryptographic operations for this certificate (CSP name).
        /// Can be used for TSE, HSM, SmartCards etc.
        /// </summary>
        public string ProviderName
        {
            get
            {
                if (m_x509cert != null)
                {
                    if (m_x509cert is HSMCertificate hsmCert)
                        return hsmCert.ProviderName;

                    return m_x509cert.GetProviderName();
                }

                if (m_elcert != null)
                    return m_elcert.GetCryptoProviderName();

                return null;
            }
        }

        /// <summary>
        /// Optional data which were as object into constructor when this proxy was created.
        /// </summary>
        public object OptionalData => this.m_optionalData;

        /// <summary>
        /// Gets the thumbprint of the certificate
        /// </summary>
        public string Thumbprint
        {
            get
            {
                if (m_x509cert != null)
                    return m_x509cert.GetCertHashString();

                if (m_elcert != null)
                    return m_elcert.GetSHA1AsHexString();

                return null;
            }
        }

        /// <summary>
        /// Provides X509Certificate2 or TElX509Certificate instance for this certificate
        /// </summary>
        /// <returns></returns>
        public object GetCertificate()
        {
            if (m_x509cert != null)
                return m_x509cert;

            if (m_elcert != null)
                return m_elcert;

            return null;
        }

        /// <summary>
        /// Provides binary serialization of the certificate
        /// </summary>
        /// <returns></returns>
        public byte[] GetCertificateBytes()
        {
            if (m_x509cert != null)
                return m_x509cert.RawData;

            if (m_elcert != null)
                return m_elcert.CertificateBinary;

            return null;
        }

        /// <summary>
        /// Compares 2 instances of CertificateProxy. In case of a successful comparison it is true.
        /// Criterion for successful comparison: both have the same hexadecimal serial number and both
        /// the same certificate issuer's CN.
        /// </summary>
        /// <param name="other">Reference to CertificateProxy instance</param>
        /// <returns>Returns result of compare</returns>
        public bool CompareCertificates(CertificateProxy other)
        {
            // Identity is serial plus issuer CN, both case-insensitive; thumbprints are not
            // compared.
            if (other == null)
                return false;

            string serialHex = this.SerialHEX;
            string cn = this.IssuerCN;

            // Never true here since the getters return empty strings, so two proxies without
            // certificates compare equal.
            if (serialHex == null || cn == null)
                return false;

            // not equal serial or not equal issuer -> not equal certificate
            if (serialHex.EqualsIgnoreCase(other.SerialHEX))
            {
                if (cn.EqualsIgnoreCase(other.IssuerCN))
                    return true;
                return false;
            }
            return false;
        }

    }
}
