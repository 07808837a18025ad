// Stand-in for SecureBlackbox's SBRDN.TElRelativeDistinguishedName: looks up the parts of a distinguished name by OID,
// over BouncyCastle's X509Name.
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.X509;

namespace SBRDN
{
    public class TElRelativeDistinguishedName
    {
        private readonly X509Name m_name;

        internal TElRelativeDistinguishedName(X509Name name)
        {
            m_name = name;
        }

        /// <summary>The first value of the part with the OID given in its encoded form; empty when the name lacks it.</summary>
        public string GetFirstStringValueByOID(byte[] oid)
        {
            var values = m_name.GetValueList(new DerObjectIdentifier(SBStrUtils.__Global.OIDToStr(oid)));
            return values.Count > 0 ? values[0] : string.Empty;
        }
    }
}
