/*
 * Names how a Diffie-Hellman key is generated and holds its P, G and X bytes.
 */
namespace Org.Mentalis.Security.Cryptography {

    public enum DHKeyGeneration {
        Random = 0,
        Static = 1,
    }

    public struct DHParameters {
        public byte[] P;
        public byte[] G;
        public byte[] X;
    }
}
