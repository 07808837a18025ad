/*
 * Builds the dotted string once, in the constructor, from the content octets. Every later lookup,
 * such as ASN1Object's search by identifier, compares that string.
 */
using System;
using System.Numerics;
using System.Text;

namespace QuameLor.Core.ASN1.Model
{
    /// <summary>
    /// OBJECT IDENTIFIER (0x06), decoded to dotted form, e.g. "1.2.840.113549.1.7.2".
    /// </summary>
    public class ASN1ObjectIdentifier : ASN1Object
    {
        public ASN1ObjectIdentifier(int tag, byte[] value) : base(tag, value)
        {
            if (value.Length == 0 || (value[value.Length - 1] & 0x80) != 0)
                throw new FormatException("ASN.1: object identifier truncated");

            var sb = new StringBuilder();
            BigInteger arc = BigInteger.Zero;
            bool first = true;
            foreach (byte b in value)
            {
                // Each octet adds seven bits to the current arc, and bit 8 set means more octets
                // follow; e.g. 0x86 0x48 gives 6*128+72 = 840.
                arc = (arc << 7) | (b & 0x7F);
                if ((b & 0x80) != 0) continue;
                if (first)
                {
                    // The first subidentifier holds the first two arcs: 40 * x + y.
                    int x = arc < 40 ? 0 : arc < 80 ? 1 : 2;
                    // E.g. 42 gives 1.2, and 1079 gives 2.999, since under root 2 the second arc
                    // may exceed 39.
                    sb.Append(x).Append('.').Append(arc - 40 * x);
                    first = false;
                }
                else
                {
                    sb.Append('.').Append(arc);
                }
                arc = BigInteger.Zero;
            }
            OIDStr = sb.ToString();
        }

        public string OIDStr { get; }
    }
}
