using QuameLor.Core.ASN1;
using QuameLor.Core.ClassExtensions;
using QuameLor.Core.HSMService;
using QuameLor.Core.Properties;
using Newtonsoft.Json;
using SBX509;
using System;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace QuameLor.Core.HSM
{
    /// <summary>
    /// Class for memory cached HSM certificate
    /// </summary>
    public class HSMCertificate : X509Certificate2
    {
        public const string HSM_STR_AUTHMODE_PIN = "PIN";
        public const string HSM_STR_AUTHMODE_602KEY = "602KEY";

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="certInfo">Required certificate info data</param>
        /// <param name="inCertStorage">Flag that certificate is already in cert storage? This flag skips adding certificate to cert storage action in ForceCreateCertStore</param>
        public HSMCertificate(PKCS11CertInfo certInfo, bool inCertStorage, string provName)
            : base(certInfo.X509CertData)
        {
            Alias = certInfo.Alias;
            InCertStore = inCertStorage;

            // TryParse accepts a name or a number; if parsing fails, mStatus is left as
            // default(CertStatus), which is ENABLED (0). A numeric string outside 0..3 parses to
            // an undefined value, which LocalizedStatus maps to the unknown text.
            CertStatus.TryParse(certInfo.Status, true, out mStatus);

            ProviderName = provName;
            // AuthMode is only set here for the PKCS11CertInfo2 variant with a "602KEY" mode
            // (case-insensitive); every other input keeps the default PIN.
            if (certInfo is PKCS11CertInfo2 tmp)
            {
                if (HSMCertificate.HSM_STR_AUTHMODE_602KEY.EqualsIgnoreCase(tmp.AuthMode))
                    AuthMode = EAuthMode.KEY602;
            }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="cert">Cert info</param>
        /// <param name="status">Cert status</param>
        public HSMCertificate(TElX509Certificate cert, CertStatus status)
            : base(cert.CertificateBinary)
        {
            // Certificates built from the local store are always marked InCertStore, but
            // CertStoreIndex stays 0 until SetInCertStore is called.
            var name = cert.SubjectName;
            Alias = name.CommonName;
            InCertStore = true;
            mStatus = status;
            ProviderName = cert.GetCryptoProviderName();
        }

        /// <summary>
        /// Flag: TRUE if cert is in system cert storage (by CertListIndex != -1)
        /// </summary>
        public bool InCertStore { get; private set; } = false;

        /// <summary>
        /// Index in cert storage
        /// </summary>
        public int CertStoreIndex { get; private set; }

        /// <summary>
        /// Cert status
        /// </summary>
        public enum CertStatus
        {
            /// <summary>
            /// Certificate is for use
            /// </summary>
            ENABLED = 0,

            /// <summary>
            /// Certificate usage is disabled
            /// </summary>
            DISABLED = 1,

            /// <summary>
            /// Certificate has been revoked
            /// </summary>
            REVOKED = 2,

            /// <summary>
            /// Cert has no status in CRL data
            /// </summary>
            NOTONLIST = 3,

            // The tray program's names: usable, temporarily unusable, revoked, without status.
            Ok = ENABLED,
            Valid = ENABLED,
            Available = ENABLED,
            Good = ENABLED,
            EVALID = ENABLED,
            Busy = DISABLED,
            Revoked = REVOKED,
            Error = NOTONLIST
        };

        /// <summary>
        /// Cert smartcard alias (CN)
        /// </summary>
        public string Alias { get; private set; }

        /// <summary>
        /// Cert status
        /// </summary>
        public CertStatus Status { get { return mStatus; } }
        private readonly CertStatus mStatus;

        /// <summary>
        /// Cert provider name
        /// </summary>
        public string ProviderName { get; private set; }

        /// <summary>
        /// Both flags are recomputed from ProviderName on each read, so they follow
        /// UpdateProviderName.
        /// </summary>
        public bool UsesCSP => Util.IsCSPProvider(ProviderName);

        public bool UsesKSP => Util.IsKSPProvider(ProviderName);

        /// <summary>
        /// Status string, localized.
        /// </summary>
        public string LocalizedStatus
        {
            get
            {
                if (mStatus == CertStatus.ENABLED)
                {
                    return Resources.HSM_CertStatus_Enabled;
                }
                else if (mStatus == CertStatus.DISABLED)
                {
                    return Resources.HSM_CertStatus_Disabled;
                }
                else if (mStatus == CertStatus.REVOKED)
                {
                    return Resources.HSM_CertStatus_Revoked;
                }
                else if (mStatus == CertStatus.NOTONLIST)
                {
                    return Resources.HSM_CertStatus_NotOnList;
                }
                else
                {
                    // Reached only for numeric values outside the declared CertStatus members.
                    return Resources.Unknown_Masculinum;
                }
            }
        }

        /// <summary>
        /// Returns true if certificate is valid (time-wise).
        /// </summary>
        public bool IsValid
        {
            get
            {
                // Local time is compared with NotBefore and NotAfter, which X509Certificate2 also
                // reports in local time. NotBefore is inclusive and NotAfter exclusive, so at the
                // exact NotAfter instant the certificate is neither valid nor yet Expired.
                DateTime now = DateTime.Now;
                return (NotBefore.CompareTo(now) <= 0 && NotAfter.CompareTo(now) > 0);
            }
        }

        /// <summary>
        /// Returns true if cert is expired
        /// </summary>
        public bool Expired => NotAfter < System.DateTime.Now;

        /// <summary>
        /// Check if certificate is for authentication (can be used for etusigner purpose)
        /// </summary>
        public bool IsForAuthentication
        {
            get
            {
                // Presence of an extension with this OID is the whole test; the extension's value
                // and criticality are never read.
                string authOID = "1.3.159.7.51"; // eautentimise OID

                if (Extensions != null)
                {
                    for (int i = 0; i < Extensions.Count; i++)
                    {
                        // Extensions with no Oid are skipped instead of failing the whole check.
                        if (Extensions[i].Oid != null)
                        {
                            if (Extensions[i].Oid.Value.Equals(authOID))
                            {
                                return true;
                            }
                        }
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// Check if certificate is for ciphering (can be used for etusigner purpose)
        /// </summary>
        public bool IsForCiphering
        {
            get
            {
                // Same rule as IsForAuthentication: the extension only needs to be present, its
                // content is not inspected.
                string cipheringOID = "1.3.159.1.17.1"; // kryptimise OID

                if (Extensions != null)
                {
                    for (int i = 0; i < Extensions.Count; i++)
                    {
                        if (Extensions[i].Oid != null)
                        {
                            if (Extensions[i].Oid.Value.Equals(cipheringOID))
                            {
                                return true;
                            }
                        }
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// AuthMode use (PIN/PUK vs 602.KEY)
        /// </summary>
        public EAuthMode AuthMode { get; }

        public enum EAuthMode
        {
            PIN,
            KEY602,
        }

        /// <summary>
        /// String representing AuthMode
        /// </summary>
        public string AuthModeString
        {
            get
            {
                if (AuthMode == EAuthMode.KEY602)
                {
                    return Resources.HSM_AuthMode_602Key;
                }
                else if (AuthMode == EAuthMode.PIN)
                {
                    return Resources.HSM_AuthMode_PIN;
                }
                else
                {
                    // Reached only if AuthMode holds a value outside EAuthMode.
                    return string.Empty;
                }
            }
        }

        /// <summary>
        /// Is HSM ENABLED?
        /// </summary>
        public bool IsEnabled => Status == CertStatus.ENABLED;

        /// <summary>
        /// Is HSM DISABLED?
        /// </summary>
        public bool IsDisabled => Status == CertStatus.DISABLED;

        /// <summary>
        /// Is cert revoked?
        /// </summary>
        public bool IsRevoked => Status == CertStatus.REVOKED;

        /// <summary>
        /// If cert is in cert storage, store version index
        /// </summary>
        /// <param name="inCertStore"></param>
        /// <param name="index"></param>
        public void SetInCertStore(bool inCertStore, int index)
        {
            this.InCertStore = inCertStore;
            // Index -1 marks "not in store", so a stale index never survives a removal; the index
            // argument is ignored when inCertStore is false.
            this.CertStoreIndex = inCertStore ? index : -1;
        }

        /// <summary>
        /// Marks the certificate as added to or removed from the system store, keeping the known
        /// store index.
        /// </summary>
        public void SetInCertStore(bool inCertStore)
        {
            SetInCertStore(inCertStore, CertStoreIndex);
        }

        /// <summary>
        /// Update crypto provider name
        /// </summary>
        /// <param name="newName">New provider name</param>
        public void UpdateProviderName(string newName)
        {
            ProviderName = newName;
        }

        /// <summary>
        /// Returns certificate subject line in more human readable way (removed 1.2.3 OID names)
        /// Format: Name (OID=value,OID2=value)
        /// </summary>
        public string GetSubjectStringForListing()
        {
            // create subject string using OID aliases (also, may contain some additional attributes?)
            var attributes = Util.ParseDNStringAttributes(OID.OIDsToAliases(SubjectName.Name), true, ",");

            // Without a non-empty CN there is nothing to lead the line with, so the full raw
            // subject string is returned unchanged, OIDs and all.
            if (!attributes.TryGetValue("CN", out var cn)
                || string.IsNullOrEmpty(cn))
                return SubjectName.Name;

            var sb = new StringBuilder();
            sb.Append(cn);

            attributes.TryGetValue("O", out var org);
            // Both OU and O end up inside one "(OU=...)" group: with OU "Sales" and O "Firma" the
            // result is "Name (OU=Sales,Firma)". With only O present, O is shown under the OU
            // label, as "Name (OU=Firma)". With neither, only the CN is returned.
            if (attributes.TryGetValue("OU", out var ou)
                && !string.IsNullOrEmpty(ou))
            {
                sb.Append(" (OU=" + ou);
                if (!string.IsNullOrEmpty(org))
                    sb.Append("," + org);

                sb.Append(")");
            }
            else if (!string.IsNullOrEmpty(org))
            {
                sb.Append(" (OU=" + org + ")");
            }

            return sb.ToString();
        }

        /// <summary>
        /// Compare required certificate (X509Certificate2) with cert info data stored in cert storage (TElX509Certificate)
        /// Binary data of both certs gets compared
        /// </summary>
        /// <param name="with">Request cert info (got from cert store)</param>
        /// <returns>True if match, false if mismatch</returns>
        public bool CompareBinary(TElX509Certificate with)
        {
            // Byte-for-byte comparison of the DER encodings; this holds stricter than CompareSHA1,
            // which matches on the digest only.
            return Util.Equals(this.RawData, with.CertificateBinary);
        }

        /// <summary>
        /// Compare required certificate (X509Certificate2) with cert info data stored in cert storage (TElX509Certificate)
        /// Sha1Hash gets calculated for both certs and compared
        /// </summary>
        /// <param name="with">Request cert info (got from cert store)</param>
        /// <returns>True if match, false if mismatch</returns>
        public bool CompareSHA1(TElX509Certificate with)
        {
            // Hashes the store certificate with SHA-1, so that it matches what GetCertHash returns
            // for this certificate.
            return CompareSHA1(with.GetCertificateHash(SBConstants.Unit.SB_ALGORITHM_DGST_SHA1));
        }

        public bool CompareSHA1(byte[] sha1)
        {
            // GetCertHash yields the SHA-1 thumbprint bytes, so the argument has to be a 20-byte
            // SHA-1 digest of the DER encoding to ever match.
            return Util.Equals(this.GetCertHash(), sha1);
        }
    }
}
