/*
 * Wraps the signed-attributes node of a signer and takes three values from its children: the
 * signing time, the algorithm protection sequence and the message digest octet string. Each value
 * is found by OID or by type rather than by position.
 */
using System.Linq;
using QuameLor.Core.ASN1.Model;

namespace QuameLor.Core.ASN1.Classes
{
    public class SignedAttributes
    {
        public ASN1Object ASN1 { get; private set; }

        public CMSAlgorithmProtection AlgorithmProtection { get; private set; }

        public ASN1OctetString MessageDigestOctet { get; private set; }

        public ASN1Object SigningTime { get; private set; }

        public SignedAttributes(ASN1A0Attribute obj)
        {
            ASN1 = obj;

            // SigningTime stays null when obj is null or when the lookup gives anything other than
            // a set.
            if (obj?.FindInnerObjectByOID(ASN1Const.SigningTimeOID, false) is ASN1Set signingTimeObj)
            {
                SigningTime = signingTimeObj.GetFirstChild();
            }

            // CMSAlgorithmProtection is built even when no matching sequence exists, and then it
            // receives null.
            AlgorithmProtection = new CMSAlgorithmProtection(obj?.objects?.FirstOrDefault(x => (x is ASN1Sequence asn1ses) && (ASN1Const.SignedAttributes.AlgorithmIdentifierProtection_Xm.Equals(asn1ses.OIDStr))) as ASN1Sequence);

            // The digest is reached by a path: the sequence with the message digest OID, then its
            // first set, then the first octet string in that set. Any missing step gives null.
            MessageDigestOctet = obj?.objects?.FirstOrDefault(x => (x is ASN1Sequence asn1ses) && (ASN1Const.SignedAttributes.MessageDigest_Xm.Equals(asn1ses.OIDStr)))?.objects?.FirstOrDefault(x => (x is ASN1Set))?.objects?.FirstOrDefault(x => (x is ASN1OctetString)) as ASN1OctetString;
        }
    }
}
