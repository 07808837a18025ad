using System.Diagnostics;
using System.Security.Cryptography;
using KeccakDigest = Org.BouncyCastle.Crypto.Digests.Sha3Digest; // BouncyCastle's Keccak with the FIPS 202 SHA-3 padding

namespace QuameLor.Core
{
    /// <summary>
    /// Generic Sha3 hash algorithm
    /// </summary>
    public class SHA3 : HashAlgorithm
    {
        private readonly KeccakDigest mDigest;

        private readonly int mSize;

        /// <summary>
        /// bitLength is passed straight to KeccakDigest; the factory methods below supply 224, 256,
        /// 384 or 512.
        /// </summary>
        internal SHA3(int bitLength)
        {
            mSize = bitLength;
            mDigest = new KeccakDigest(mSize);
        }

        public override int HashSize { 
            get { return mSize; } 
        }

        public static SHA3 SHA3_224()
        {
            return new SHA3(224);
        }

        public static SHA3 SHA3_256()
        {
            return new SHA3(256);
        }

        public static SHA3 SHA3_384()
        {
            return new SHA3(384);
        }

        public static SHA3 SHA3_512()
        {
            return new SHA3(512);
        }

        public override void Initialize()
        {
            // HashValue is sized to the digest output, and HashFinal writes into this buffer.
            var digestLength = mDigest.GetDigestSize();
            HashValue = new byte[digestLength];
        }

        protected override void HashCore(byte[] array, int ibStart, int cbSize)
        {
            // NOTE: Despite the MSDN documentation "unless overridden, initializes 
            // the hash algorithm by calling Initialize." I've found that it 
            // actually does NOT get called, so do so here.
            if (HashValue == null)
                Initialize();

            mDigest.BlockUpdate(array, ibStart, cbSize);
        }

        protected override byte[] HashFinal()
        {
            // The returned buffer is the HashValue field itself, so a later Initialize replaces it
            // rather than overwriting it.
            var length = mDigest.DoFinal(HashValue, 0);
            Debug.Assert(length == HashValue.Length);

            return HashValue;
        }
    }
}
