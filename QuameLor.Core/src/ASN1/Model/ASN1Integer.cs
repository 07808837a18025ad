using System.Numerics;

namespace QuameLor.Core.ASN1.Model
{
    /// <summary>
    /// INTEGER (0x02), two's complement big-endian.
    /// </summary>
    public class ASN1Integer : ASN1Object
    {
        public ASN1Integer(int tag, byte[] value) : base(tag, value) { }

        private BigInteger GetValue()
        {
            var littleEndian = (byte[])Value.Clone();
            System.Array.Reverse(littleEndian);
            return new BigInteger(littleEndian);
        }

        /// <summary>
        /// Throws OverflowException when the value does not fit an int.
        /// </summary>
        public int getValueAsInt() => (int)GetValue();

        public string getValueAsString() => GetValue().ToString();
    }
}
