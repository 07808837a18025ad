/*
 * Builds a signature algorithm description from an AlgorithmIdentifier sequence. The scheme stays
 * RSA_PKCS1 unless the OID is RSA-PSS, and only then are the PSS parameters parsed from the
 * sequence that follows the OID.
 */
using System.Linq;
using QuameLor.Core.ASN1.Model;

namespace QuameLor.Core.ASN1.Classes
{
    public class SignatureAlgorithm
    {
        public SignatureAlgorithm(ASN1Sequence seq)
        {
            // A null sequence leaves ObjectIdentifier and the parameters null, and the scheme
            // stays at its default RSA_PKCS1.
            if (seq == null) return;
            ObjectIdentifier = seq?.objects?.FirstOrDefault(e => e is ASN1ObjectIdentifier) as ASN1ObjectIdentifier;
            // Calling Equals on the constant lets a missing OID fall through as "not PSS" without
            // any null check.
            if (Utils.AlgsConstants.ALGORITHM_OID_RSA_PSS.Equals(ObjectIdentifier?.OIDStr)) {
                SignatureScheme = eSignatureScheme.RSA_PSS;
                var seqObj = seq.GetNextSiblingTo(ObjectIdentifier) as ASN1Sequence;
                // If the sibling is missing or is not a sequence, SignatureAlgorithmParams stays
                // null even though the scheme is RSA_PSS.
                if (seqObj != null)
                {
                    SignatureAlgorithmParams = new SignatureAlgorithmParametersRSAPSS(seqObj);
                }
            }
        }
        
        public ASN1ObjectIdentifier ObjectIdentifier { get; private set; }
        public eSignatureScheme SignatureScheme { get; private set; }
        public _SignatureAlgorithmParameters SignatureAlgorithmParams { get; private set; }

        public enum eSignatureScheme { RSA_PKCS1, RSA_PSS }
    }
}
