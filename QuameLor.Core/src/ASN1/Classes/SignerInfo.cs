/*
 * Splits a signer-info sequence into its parts by child type and position rather than by fixed
 * index. The first [0] child gives the signed attributes, the first [1] child the unsigned
 * attributes, and the last octet string the signature.
 */
using System.Linq;
using QuameLor.Core.ASN1.Model;

namespace QuameLor.Core.ASN1.Classes
{
    public class SignerInfo
    {
        public ASN1Object ASN1 { get; private set; }

        public SignedAttributes SignedAttributes { get; private set; }

        public string DigestAlgorithmOIDStr { get; private set; }

        public ASN1OctetString Signature { get; private set; }

        public SignatureAlgorithm SignatureAlgorithm { get; private set; }

        public UnsignedAttributes UnsignedAttributes { get; private set; }

        public SignerInfo(ASN1Sequence obj)
        {
            ASN1 = obj;

            // SignedAttributes and UnsignedAttributes are constructed in every case and receive
            // null when no matching child exists.
            SignedAttributes = new SignedAttributes(obj?.objects?.FirstOrDefault(x => x is ASN1A0Attribute) as ASN1A0Attribute);

            // The digest algorithm is taken from the first sequence child after the version and the
            // signer identifier.
            DigestAlgorithmOIDStr = (obj?.objects?.Skip(2)?.Where(x => x is ASN1Sequence)?.FirstOrDefault()?.objects?.FirstOrDefault(x => x is ASN1ObjectIdentifier) as ASN1ObjectIdentifier)?.OIDStr;

            // The last sequence child is taken as the signature algorithm; with no sequence child
            // the property stays null.
            if (obj?.objects?.LastOrDefault(x => x is ASN1Sequence) is ASN1Sequence signatureAlgorithmObj)
            {
                SignatureAlgorithm = new SignatureAlgorithm(signatureAlgorithmObj);
            }

            Signature = obj?.objects?.LastOrDefault(x => x is ASN1OctetString) as ASN1OctetString;
            UnsignedAttributes = new UnsignedAttributes(obj?.objects?.FirstOrDefault(x => x is ASN1A1Attribute) as ASN1A1Attribute);
        }
    }
}
