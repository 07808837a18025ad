// Stand-in for SecureBlackbox's SBPublicKeyCrypto key materials: tells an elliptic-curve public key (TElECKeyMaterial)
// from the others by the certificate's public key algorithm OID.
namespace SBPublicKeyCrypto
{
    public class TElPublicKeyMaterial
    {
        internal TElPublicKeyMaterial(string algorithmOid)
        {
            AlgorithmOid = algorithmOid;
        }

        internal string AlgorithmOid { get; }

        internal static TElPublicKeyMaterial Create(string algorithmOid)
        {
            // id-ecPublicKey
            return algorithmOid == "1.2.840.10045.2.1" ? new TElECKeyMaterial(algorithmOid) : new TElPublicKeyMaterial(algorithmOid);
        }

        public override string ToString()
        {
            return AlgorithmOid;
        }
    }

    public class TElECKeyMaterial : TElPublicKeyMaterial
    {
        internal TElECKeyMaterial(string algorithmOid) : base(algorithmOid)
        {
        }
    }
}
