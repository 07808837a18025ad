// Stand-in for SecureBlackbox's SBX509Ext namespace: the certificate extensions the project reads (key usage, extended
// key usage, subject alternative name, the other extensions as OID and value). Read from X509Certificate2's extensions;
// the subject alternative name is decoded with BouncyCastle, which the framework lacks for it.
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using X509Extension = System.Security.Cryptography.X509Certificates.X509Extension;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.X509;

namespace SBX509Ext
{
    public enum TSBGeneralName
    {
        gnOtherName,
        gnRFC822Name,
        gnDNSName,
        gnX400Address,
        gnDirectoryName,
        gnEdiPartyName,
        gnUniformResourceIdentifier,
        gnIPAddress,
        gnRegisteredID
    }

    public class TElGeneralName
    {
        internal TElGeneralName(GeneralName name)
        {
            // The CHOICE tags of GeneralName (RFC 5280) run in the order of TSBGeneralName.
            NameType = (TSBGeneralName)name.TagNo;
            if (name.TagNo == GeneralName.Rfc822Name)
                RFC822Name = DerIA5String.GetInstance(name.Name).GetString();
        }

        public TSBGeneralName NameType { get; }

        public string RFC822Name { get; }
    }

    public class TElGeneralNames
    {
        private readonly List<TElGeneralName> m_names = new List<TElGeneralName>();

        internal TElGeneralNames(byte[] encoded)
        {
            foreach (var name in GeneralNames.GetInstance(Asn1Object.FromByteArray(encoded)).GetNames())
                m_names.Add(new TElGeneralName(name));
        }

        public int Count => m_names.Count;

        public TElGeneralName get_Names(int index)
        {
            return m_names[index];
        }
    }

    public class TElAlternativeNameExtension
    {
        internal TElAlternativeNameExtension(byte[] value)
        {
            Content = new TElGeneralNames(value);
        }

        public TElGeneralNames Content { get; }
    }

    public class TElKeyUsageExtension
    {
        internal TElKeyUsageExtension(X509KeyUsageExtension ext)
        {
            DigitalSignature = (ext.KeyUsages & X509KeyUsageFlags.DigitalSignature) != 0;
        }

        public bool DigitalSignature { get; }
    }

    public class TElExtendedKeyUsageExtension
    {
        private readonly List<byte[]> m_customUsages = new List<byte[]>();

        internal TElExtendedKeyUsageExtension(X509EnhancedKeyUsageExtension ext)
        {
            foreach (var usage in ext.EnhancedKeyUsages)
            {
                switch (usage.Value)
                {
                    // server authentication, time stamping and OCSP signing are standard usages too, not custom ones
                    case "1.3.6.1.5.5.7.3.1":
                    case "1.3.6.1.5.5.7.3.8":
                    case "1.3.6.1.5.5.7.3.9":
                        break;
                    case "1.3.6.1.5.5.7.3.2": ClientAuthentication = true; break;
                    case "1.3.6.1.5.5.7.3.3": CodeSigning = true; break;
                    case "1.3.6.1.5.5.7.3.4": EmailProtection = true; break;
                    default: m_customUsages.Add(SBStrUtils.__Global.StrToOID(usage.Value)); break;
                }
            }
        }

        public bool ClientAuthentication { get; }
        public bool CodeSigning { get; }
        public bool EmailProtection { get; }

        /// <summary>The usages other than the standard ones, as OIDs in their encoded form.</summary>
        public int CustomUsageCount => m_customUsages.Count;

        public byte[] get_CustomUsages(int index)
        {
            return m_customUsages[index];
        }
    }

    /// <summary>An extension read as its OID (encoded form) and its value (the DER inside the extension's OCTET STRING).</summary>
    public class TElCustomExtension
    {
        internal TElCustomExtension(X509Extension ext)
        {
            OID = SBStrUtils.__Global.StrToOID(ext.Oid.Value);
            Value = ext.RawData;
        }

        public byte[] OID { get; }
        public byte[] Value { get; }
    }

    public class TElCertificateExtensions
    {
        // The extensions read into their own properties, each with its bit in Included.
        private static readonly Dictionary<string, int> KnownExtensions = new Dictionary<string, int>
        {
            { "2.5.29.35", 1 },     // authority key identifier
            { "2.5.29.14", 2 },     // subject key identifier
            { "2.5.29.15", 4 },     // key usage
            { "2.5.29.16", 8 },     // private key usage period
            { "2.5.29.32", 16 },    // certificate policies
            { "2.5.29.33", 32 },    // policy mappings
            { "2.5.29.17", 64 },    // subject alternative name
            { "2.5.29.18", 128 },   // issuer alternative name
            { "2.5.29.19", 256 },   // basic constraints
            { "2.5.29.30", 512 },   // name constraints
            { "2.5.29.36", 1024 },  // policy constraints
            { "2.5.29.37", 2048 },  // extended key usage
        };

        private readonly List<TElCustomExtension> m_others = new List<TElCustomExtension>();

        internal TElCertificateExtensions(X509ExtensionCollection extensions)
        {
            foreach (X509Extension ext in extensions)
            {
                if (!KnownExtensions.TryGetValue(ext.Oid.Value, out int flag))
                {
                    m_others.Add(new TElCustomExtension(ext));
                    continue;
                }
                Included |= flag;
                switch (ext.Oid.Value)
                {
                    case "2.5.29.15":
                        KeyUsage = new TElKeyUsageExtension(new X509KeyUsageExtension(ext, ext.Critical));
                        break;
                    case "2.5.29.37":
                        ExtendedKeyUsage = new TElExtendedKeyUsageExtension(new X509EnhancedKeyUsageExtension(ext, ext.Critical));
                        break;
                    case "2.5.29.17":
                        SubjectAlternativeName = new TElAlternativeNameExtension(ext.RawData);
                        break;
                }
            }
        }

        /// <summary>Bit mask of the known extensions the certificate has.</summary>
        public int Included { get; }

        /// <summary>Null when the certificate has no key usage extension.</summary>
        public TElKeyUsageExtension KeyUsage { get; }

        /// <summary>Null when the certificate has no extended key usage extension.</summary>
        public TElExtendedKeyUsageExtension ExtendedKeyUsage { get; }

        /// <summary>Null when the certificate has no subject alternative name extension.</summary>
        public TElAlternativeNameExtension SubjectAlternativeName { get; }

        /// <summary>The extensions without a property of their own, in certificate order.</summary>
        public int OtherCount => m_others.Count;

        public TElCustomExtension get_OtherExtensions(int index)
        {
            return m_others[index];
        }
    }
}
