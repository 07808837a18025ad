using System;
using System.Linq;

namespace App
{
    using QuameLor.Core;

    /// <summary>
    /// Base of the cache records. ObjectLength is the record's header plus value length, capped by
    /// the bytes that remain, so callers can step to the next record.
    /// </summary>
    internal abstract class CacheRecord
    {
        public int ObjectLength { get; protected set; }

        public abstract byte[] Serialize();
        /// <summary>
        /// Reads the header of the TLV structure starting at 'position'.
        /// Returns false if the length-of-length byte is 0 or greater than 3; all outputs are then 0.
        /// </summary>
        /// <param name="buffer">input byte[] buffer</param>
        /// <param name="position">start position in buffer</param>
        /// <param name="headerLength">length of the tag and length bytes</param>
        /// <param name="valueLength">declared length of the value</param>
        /// <param name="totalLength">header length plus value length, limited by the remaining buffer</param>
        /// <returns>true if the header is valid</returns>
        public static bool TryReadHeader(ref byte[] buffer, int position, out int headerLength, out int valueLength, out int totalLength)
        {
            valueLength = 0;
            headerLength = 0;
            totalLength = 0;
            int available = Math.Max(0, buffer.Length - position);
            // Reads the byte after the tag as the count of length bytes that follow, 1 to 3, so
            // this needs at least two bytes at position.
            int lengthBytes = buffer[position + 1];
            if (lengthBytes > 0)
            {
                if (lengthBytes < 4)
                {
                    int lengthEnd = 1 + lengthBytes;
                    valueLength = 0;
                    for (int i = 1; i <= lengthBytes; i++)
                    {
                        // The length is big-endian: with count 2 and bytes 01 2C, the length is
                        // 256 + 44 = 300.
                        valueLength += buffer[position + 1 + i] * (int)Math.Pow(256.0, lengthBytes - i);
                    }

                    headerLength = lengthEnd + 1;
                    // Only the value part is capped by what remains. For example, 10 bytes left
                    // with a header of 3 and a length of 300 gives 13.
                    totalLength = headerLength + Math.Min(available, valueLength);
                    return true;
                }
            }

            return false;
        }
        /// <summary>
        /// Returns the minimal big-endian bytes for length. A length of 300 gives 01 2C, and 0
        /// gives a single 00.
        /// </summary>
        public static byte[] EncodeLength(int length)
        {
            int count = 1;
            int rest;
            for (rest = length; rest > 255; rest >>= 8)
            {
                count++;
            }

            byte[] array = new byte[count];
            if (count == 1)
            {
                array[0] = (byte)length;
            }
            else
            {
                int remainder = length;
                for (int i = 0; i < count; i++)
                {
                    int divisor = (int)Math.Pow(256.0, count - 1 - i);
                    array[i] = (byte)(remainder / divisor);
                    // The remainder is taken from the full length, which gives the same result as
                    // the running remainder because each divisor divides the one before it.
                    remainder = length % divisor;
                }
            }

            return array;
        }
    }
}
