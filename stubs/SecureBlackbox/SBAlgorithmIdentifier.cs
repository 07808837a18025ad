// Stand-in for SecureBlackbox's SBAlgorithmIdentifier: the certificate's public key algorithm, an RSA key being a
// TElRSAAlgorithmIdentifier; chosen by the algorithm OID.
namespace SBAlgorithmIdentifier
{
    public class TElAlgorithmIdentifier
    {
        internal TElAlgorithmIdentifier(string oid)
        {
            AlgorithmOID = oid;
        }

        internal string AlgorithmOID { get; }

        internal static TElAlgorithmIdentifier Create(string oid)
        {
            // rsaEncryption
            return oid == "1.2.840.113549.1.1.1" ? new TElRSAAlgorithmIdentifier(oid) : new TElAlgorithmIdentifier(oid);
        }

        public override string ToString()
        {
            return AlgorithmOID;
        }
    }

    public class TElRSAAlgorithmIdentifier : TElAlgorithmIdentifier
    {
        internal TElRSAAlgorithmIdentifier(string oid) : base(oid)
        {
        }
    }
}
