/*
 * Reads a CMS algorithm-protection attribute, taking the digest algorithm OID and the signature
 * algorithm OID from the first sequence inside the first set. The constructor walks the tree with
 * null-conditional lookups, so a missing set, sequence or tagged child leaves the matching OID
 * null and never throws.
 */
using QuameLor.Core.ASN1.Model;
using System.Linq;

namespace QuameLor.Core.ASN1.Classes
{
    public class CMSAlgorithmProtection
    {
        public CMSAlgorithmProtection(ASN1Sequence obj)
        {
            ASN1 = obj;
            var algProtSequence = obj?.objects?.FirstOrDefault(e => e is ASN1Set)?.objects?.FirstOrDefault(e => e is ASN1Sequence);
            // The digest algorithm is the first nested sequence, and its OID is read through that
            // sequence's OIDStr.
            ASN1Sequence digestAlgU = algProtSequence?.objects?.FirstOrDefault(e => e is ASN1Sequence) as ASN1Sequence;
            DigestAlgOID = digestAlgU?.OIDStr;
            // The signature algorithm OID is read from the first child of the last [1] tagged
            // attribute, and only when that child is an object identifier.
            var signatureAlgUArr = algProtSequence?.objects?.LastOrDefault(e => e is ASN1A1Attribute)?.GetFirstChild();
            ASN1ObjectIdentifier signatureAlgU = signatureAlgUArr as ASN1ObjectIdentifier;
            SignatureAlgOID = signatureAlgU?.OIDStr;
        }

        public QuameLor.Core.ASN1.Model.ASN1Object ASN1 { private get; set; }
        public string DigestAlgOID { get; private set; }
        public string SignatureAlgOID { get; private set; }
    }
}
