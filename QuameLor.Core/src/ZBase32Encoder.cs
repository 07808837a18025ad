using System;
using System.Text;

namespace QuameLor.Core
{
    /// <summary>
    /// z-base-32 text form of bytes: five bits per character, most significant first, no padding.
    /// </summary>
    public class ZBase32Encoder
    {
        private const string Alphabet = "ybndrfg8ejkmcpqxot1uwisza345h769";

        public string Encode(byte[] data)
        {
            StringBuilder sb = new StringBuilder((data.Length * 8 + 4) / 5);
            int buffer = 0, bits = 0;
            foreach (byte b in data)
            {
                buffer = (buffer << 8) | b;
                bits += 8;
                while (bits >= 5)
                {
                    bits -= 5;
                    sb.Append(Alphabet[(buffer >> bits) & 31]);
                }
            }
            // The last character carries the remaining bits, padded with zeros on the right.
            if (bits > 0)
                sb.Append(Alphabet[(buffer << (5 - bits)) & 31]);
            return sb.ToString();
        }

        /// <summary>
        /// Throws FormatException on a character outside the alphabet; leftover bits are dropped.
        /// </summary>
        public byte[] Decode(string data)
        {
            byte[] result = new byte[data.Length * 5 / 8];
            int buffer = 0, bits = 0, index = 0;
            foreach (char c in data)
            {
                int value = Alphabet.IndexOf(c);
                if (value < 0)
                    throw new FormatException("Not a z-base-32 character: " + c);
                buffer = (buffer << 5) | value;
                bits += 5;
                if (bits >= 8)
                {
                    bits -= 8;
                    result[index++] = (byte)(buffer >> bits);
                }
            }
            return result;
        }
    }
}
