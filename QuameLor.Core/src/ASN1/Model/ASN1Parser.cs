using System;

namespace QuameLor.Core.ASN1.Model
{
    /// <summary>
    /// Reads DER into a tree of ASN1Object. Truncated or malformed input (a length running past
    /// the data, a length form DER does not allow, a bad identifier) throws FormatException.
    /// </summary>
    public static class ASN1Parser
    {
        /// <summary>
        /// Parses the element that starts at offset. length limits the bytes it may take; zero or
        /// less means up to the end of data. The element is added to parent's inner elements when
        /// parent is given.
        /// </summary>
        public static ASN1Object GetObject(ref byte[] data, int offset = 0, int length = 0, ASN1Object parent = null)
        {
            int end = length > 0 ? offset + length : data.Length;
            if (offset < 0 || end > data.Length) throw new FormatException("ASN.1: element lies outside the data");
            int pos = offset;
            ASN1Object obj = Read(data, ref pos, end);
            parent?.objects.Add(obj);
            return obj;
        }

        /// <summary>
        /// Parses every element from offset up to end into parent's inner elements.
        /// </summary>
        internal static void ReadAll(byte[] data, int offset, int end, ASN1Object parent)
        {
            int pos = offset;
            while (pos < end)
            {
                parent.objects.Add(Read(data, ref pos, end));
            }
        }

        private static ASN1Object Read(byte[] data, ref int pos, int end)
        {
            if (pos >= end) throw new FormatException("ASN.1: identifier missing");
            int tag = data[pos++];
            if ((tag & 0x1F) == 0x1F)
            {
                // High tag number: base-128 octets follow, the last without bit 8. They are
                // skipped; Tag keeps the first identifier octet.
                do
                {
                    if (pos >= end) throw new FormatException("ASN.1: identifier truncated");
                } while ((data[pos++] & 0x80) != 0);
            }

            if (pos >= end) throw new FormatException("ASN.1: length missing");
            int len = data[pos++];
            if (len == 0x80) throw new FormatException("ASN.1: indefinite length is not DER");
            if (len > 0x80)
            {
                int count = len & 0x7F;
                if (count > 4) throw new FormatException("ASN.1: length too long");
                len = 0;
                for (int i = 0; i < count; i++)
                {
                    if (pos >= end) throw new FormatException("ASN.1: length truncated");
                    len = (len << 8) | data[pos++];
                }
                if (len < 0) throw new FormatException("ASN.1: length too long");
            }
            if (len > end - pos) throw new FormatException("ASN.1: content truncated");

            byte[] value = new byte[len];
            Buffer.BlockCopy(data, pos, value, 0, len);
            ASN1Object obj = Create(tag, value);
            if ((tag & 0x20) != 0)
            {
                ReadAll(data, pos, pos + len, obj);
            }
            pos += len;
            return obj;
        }

        private static ASN1Object Create(int tag, byte[] value)
        {
            switch (tag)
            {
                case 0x02: return new ASN1Integer(tag, value);
                case 0x04: return new ASN1OctetString(tag, value);
                case 0x06: return new ASN1ObjectIdentifier(tag, value);
                case 0x18: return new ASN1GeneralizedTime(tag, value);
                case 0x30: return new ASN1Sequence(tag, value);
                case 0x31: return new ASN1Set(tag, value);
                // Constructed context-specific [0] to [4]; primitive ones (e.g. an implicit key
                // identifier) stay plain elements.
                case 0xA0: return new ASN1A0Attribute(tag, value);
                case 0xA1: return new ASN1A1Attribute(tag, value);
                case 0xA2: return new ASN1A2Attribute(tag, value);
                case 0xA3: return new ASN1A3Attribute(tag, value);
                case 0xA4: return new ASN1A4Attribute(tag, value);
                default: return new ASN1Object(tag, value);
            }
        }
    }
}
