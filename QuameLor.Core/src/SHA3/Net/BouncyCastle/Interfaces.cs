/*
 * Defines a byte digest contract (feed bytes, finish into a buffer at an offset, reset) plus
 * copying and restoring a digest's state.
 */
namespace SHA3.Net.BouncyCastle {

    public interface IDigest {
        string AlgorithmName { get; }
        int GetDigestSize();
        int GetByteLength();
        void Update(byte input);
        void BlockUpdate(byte[] input, int inOff, int length);
        int DoFinal(byte[] output, int outOff);
        void Reset();
    }

    public interface IMemoable {
        IMemoable Copy();
        void Reset(IMemoable other);
    }
}
