using System;
using System.IO;

namespace QuameLor.Core.ASN1.Model
{
    /// <summary>
    /// Walks BER/DER from a stream without loading it. Constructed elements are entered, not
    /// reported; for each primitive element (an end-of-contents marker of an indefinite length
    /// included, as tag 0 with size 0) the callback gets the identifier octet and the content
    /// size, with the stream at the start of the content. The callback must consume the content:
    /// read it from the stream or call Skip(size). Parsing ends at the end of the stream or after
    /// Terminate. A header cut short or a length that cannot be read throws FormatException.
    /// </summary>
    public class ASN1StreamParser
    {
        private readonly Stream input;

        private bool terminated;

        public ASN1StreamParser(Stream input)
        {
            this.input = input;
        }

        public void Parse(Action<int, long> onElement)
        {
            terminated = false;
            while (!terminated)
            {
                int tag = input.ReadByte();
                if (tag < 0) return;
                if ((tag & 0x1F) == 0x1F)
                {
                    // High tag number: base-128 octets follow, the last without bit 8.
                    int b;
                    do
                    {
                        b = ReadHeaderByte();
                    } while ((b & 0x80) != 0);
                }

                long size = ReadHeaderByte();
                bool indefinite = size == 0x80;
                if (size > 0x80)
                {
                    int count = (int)size & 0x7F;
                    if (count > 8) throw new FormatException("ASN.1: length too long");
                    size = 0;
                    for (int i = 0; i < count; i++)
                    {
                        size = (size << 8) | (uint)ReadHeaderByte();
                    }
                    if (size < 0) throw new FormatException("ASN.1: length too long");
                }

                if ((tag & 0x20) != 0) continue;
                if (indefinite) throw new FormatException("ASN.1: indefinite length on a primitive element");
                onElement(tag, size);
            }
        }

        /// <summary>
        /// Moves the stream past size bytes of content.
        /// </summary>
        public void Skip(long size)
        {
            if (input.CanSeek)
            {
                input.Seek(size, SeekOrigin.Current);
                return;
            }
            byte[] buffer = new byte[0x0800];
            while (size > 0)
            {
                int read = input.Read(buffer, 0, (int)Math.Min(size, buffer.Length));
                if (read <= 0) return;
                size -= read;
            }
        }

        /// <summary>
        /// Stops Parse once the current callback returns.
        /// </summary>
        public void Terminate()
        {
            terminated = true;
        }

        private int ReadHeaderByte()
        {
            int b = input.ReadByte();
            if (b < 0) throw new FormatException("ASN.1: header truncated");
            return b;
        }
    }
}
