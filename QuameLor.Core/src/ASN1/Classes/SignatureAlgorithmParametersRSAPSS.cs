/*
 * Parses RSA-PSS parameters from a sequence of context-tagged fields: [0] hash algorithm, [1] mask
 * generation function with its own hash, [2] salt length, and [3] trailer field. A field that is
 * absent or has an unexpected inner type keeps its default value. HashAlgOIDStr, which is
 * inherited, has no default and stays null without [0].
 */
using System.Linq;
using QuameLor.Core.ASN1.Model;

namespace QuameLor.Core.ASN1.Classes
{
    public class SignatureAlgorithmParametersRSAPSS : _SignatureAlgorithmParameters
    {
        public SignatureAlgorithmParametersRSAPSS(ASN1Sequence seq)
        {
            if (seq == null) return;
            var hash = seq.objects?.FirstOrDefault(e => e is ASN1A0Attribute)?.objects?.FirstOrDefault(e => e is ASN1Sequence);
            if (hash is ASN1Sequence hashPSS)
                HashAlgOIDStr = hashPSS.OIDStr;

            // Inside [1], the outer sequence names the MGF, and its first nested sequence names
            // the hash used by that MGF.
            var mgf = seq.objects?.FirstOrDefault(e => e is ASN1A1Attribute)?.objects?.FirstOrDefault(e => e is ASN1Sequence);
            if(mgf is ASN1Sequence mgfS)
            {
                MGFOIDStr = mgfS.OIDStr;
                var mgfHash = mgfS.objects?.FirstOrDefault(e => e is ASN1Sequence);
                if (mgfHash is ASN1Sequence mgfHashPSS)
                    MGFHashingFunctionOIDStr = mgfHashPSS.OIDStr;
            }
            var saltLength = seq.objects?.FirstOrDefault(e => e is ASN1A2Attribute)?.objects?.FirstOrDefault(e => e is ASN1Integer);
            if (saltLength is ASN1Integer saLen)
                SaltLength = saLen.getValueAsInt();

            // This local variable has the same name as the property, so the assignment below needs
            // "this." to reach the property.
            var TrailerField = seq.objects?.FirstOrDefault(e => e is ASN1A3Attribute)?.objects?.FirstOrDefault(e => e is ASN1Integer);
            if (TrailerField is ASN1Integer saTrailerField)
                this.TrailerField = saTrailerField.getValueAsInt();
        }

        /// <summary>
        /// These defaults are used when a field is omitted: MGF1 with SHA-256, a salt length of 20,
        /// and a trailer field of 1.
        /// </summary>
        public string MGFOIDStr { get; private set; } = Utils.AlgsConstants.ALGORITHM_OID_MGF1;
        public string MGFHashingFunctionOIDStr { get; private set; } = Utils.AlgsConstants.ALGORITHM_OID_SHA256;
        public int SaltLength { get; private set; } = 20;
        public int TrailerField { get; private set; } = 1;
    }
}
