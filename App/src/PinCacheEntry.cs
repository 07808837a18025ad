/*
 * Holds one cached PIN record (container name, encrypted PIN with its cipher version, optional
 * secondary PIN bytes, update timestamp, certificate type) and converts it to and from
 * tag-length-value bytes. The legacyFormat flag passed to FromBytes picks the layout. Legacy items
 * have one length byte each, while current items use the length-of-length header read by
 * CacheRecord.TryReadHeader. The flag is kept, so Serialize writes back in the layout that was
 * read. Both parsers walk one outer object and set only the fields whose tags they recognise.
 */
using System;
using System.Linq;
using QuameLor.Core;

namespace App
{
    internal class PinCacheEntry : CacheRecord
    {
        public const byte ObjectTag = 32;
        public const byte ContainerTag = 33;
        public const byte CipherVersionTag = 34;
        public const byte EncryptedPinTag = 35;
        public const byte SecondaryPinTag = 36;
        public const byte UpdatedAtTag = 37;
        /// <summary>
        /// Only the legacy layout reads and writes this tag; the current parser skips it like any
        /// unknown tag.
        /// </summary>
        [Obsolete("Ve verzi 2 se nepouziva (v provideru se cte z PinCacheSettings")]
        public const byte LifeTimeTag = 38;
        /// <summary>
        /// Read and written only in the current layout, so legacy data leaves CertType at 0.
        /// </summary>
        public const byte CertTypeTag = 39;

        /// <summary>
        /// Set once in the constructor and later used by Serialize to pick the writer.
        /// </summary>
        private bool legacyFormat;
        private string container;
        private int cipherVersion;
        private byte[] encryptedPin;
        /// <summary>
        /// Has no property. It is filled only by parsing and is written back only when EncryptedPIN
        /// is also set.
        /// </summary>
        private byte[] secondaryPin;
        private ulong updatedAtTicks;
        private long lifeTime;
        private int certType;

        private PinCacheEntry(ref byte[] buffer, int offset, bool legacyFormat)
        {
            this.LegacyFormat = legacyFormat;
            if (LegacyFormat)
            {
                this.ParseLegacy(ref buffer, offset);
            }
            else
            {
                this.ParseCurrent(ref buffer, offset);
            }
        }

        public bool LegacyFormat
        {
            get { return legacyFormat; }
            private set { legacyFormat = value; }
        }

        public string Container
        {
            get { return container; }
            private set { container = value; }
        }

        public int CipherVersion
        {
            get { return cipherVersion; }
            private set { cipherVersion = value; }
        }

        public byte[] EncryptedPIN
        {
            get { return encryptedPin; }
            private set { encryptedPin = value; }
        }

        public ulong UpdatedAtTicks
        {
            get { return updatedAtTicks; }
            private set { updatedAtTicks = value; }
        }

        [Obsolete("Ve verzi 2 se nepouziva (v provideru se cte z PinCacheSettings")]
        public long LifeTime
        {
            get { return lifeTime; }
            private set { lifeTime = value; }
        }

        public int CertType
        {
            get { return certType; }
            private set { certType = value; }
        }

        /// <summary>
        /// Afterwards ObjectLength holds the outer header length plus the declared value length,
        /// limited as in TryReadHeader.
        /// </summary>
        public static PinCacheEntry FromBytes(ref byte[] buffer, int offset, bool legacyFormat)
        {
            return new PinCacheEntry(ref buffer, offset, legacyFormat);
        }

        private void ParseLegacy(ref byte[] buffer, int offset)
        {
            int available = Math.Max(0, buffer.Length - offset);
            int headerLength;
            int valueLength;
            int totalLength;
            bool valid = CacheRecord.TryReadHeader(ref buffer, offset, out headerLength, out valueLength, out totalLength);
            ObjectLength = totalLength;
            // For example, offset 4 in a 20-byte buffer with totalLength 30 gives available 16 and
            // end 20, so parsing stops at the buffer's end.
            int end = Math.Min(available, totalLength) + offset;
            // Legacy items are a tag, one length byte, then the value. The loop's i++ plus each
            // case's own step lands on the next tag, and unknown bytes are skipped one at a time.
            for (int i = offset + headerLength; i < end; i++)
            {
                switch (buffer[i])
                {
                    case ContainerTag:
                    {
                        // The length byte is clipped to the bytes left after the tag and length.
                        // Tag at i=5 with length 3 has its value at 7..9, so i becomes 9 here and
                        // 10 after the loop's i++. A zero length leaves Container null.
                        int val = Math.Min((int)buffer[i + 1], end - i - 2);
                        if (val > 0)
                        {
                            Container = System.Text.Encoding.UTF8.GetString(buffer, i + 2, val);
                        }

                        i += 1 + val;
                        break;
                    }

                    case CipherVersionTag:
                    {
                        // The legacy cipher version has no length byte: its value follows the tag
                        // directly, so one extra step skips it.
                        CipherVersion = buffer[i + 1];
                        i++;
                        break;
                    }

                    case EncryptedPinTag:
                    {
                        int val = Math.Min((int)buffer[i + 1], end - i - 2);
                        if (val > 0)
                        {
                            EncryptedPIN = new byte[val];
                            Array.Copy(buffer, i + 2, EncryptedPIN, 0, val);
                        }

                        i += 1 + val;
                        break;
                    }

                    case SecondaryPinTag:
                    {
                        int val = Math.Min((int)buffer[i + 1], end - i - 2);
                        if (val > 0)
                        {
                            secondaryPin = new byte[val];
                            Array.Copy(buffer, i + 2, secondaryPin, 0, val);
                        }

                        i += 1 + val;
                        break;
                    }

                    case UpdatedAtTag:
                    {
                        // Math.Max keeps the count at 0 when fewer than two bytes remain, so
                        // BytesToULong never gets a negative length.
                        int length = Math.Max(0, Math.Min((int)buffer[i + 1], end - i - 2));
                        UpdatedAtTicks = Util.BytesToULong(ref buffer, i + 2, length);
                        i += 1 + length;
                        break;
                    }

                    case LifeTimeTag:
                    {
                        int length = Math.Max(0, Math.Min((int)buffer[i + 1], end - i - 2));
                        LifeTime = Util.BytesToLongBE(ref buffer, i + 2, length);
                        i += 1 + length;
                        break;
                    }
                }
            }
        }

        private void ParseCurrent(ref byte[] buffer, int offset)
        {
            int available = Math.Max(0, buffer.Length - offset);
            int headerLength;
            int valueLength;
            int totalLength;
            bool valid = CacheRecord.TryReadHeader(ref buffer, offset, out headerLength, out valueLength, out totalLength);
            ObjectLength = totalLength;
            int i = offset + headerLength;
            int end = Math.Min(available, totalLength) + offset;
            while (i < end)
            {
                // Each current item carries the same header as the outer object. A bad
                // length-of-length byte stops parsing with the fields read so far.
                if (!CacheRecord.TryReadHeader(ref buffer, i, out headerLength, out valueLength, out int itemLength))
                {
                    break;
                }

                switch (buffer[i])
                {
                    case ContainerTag:
                    {
                        // The value is clipped to what is left before end. An empty container item
                        // leaves Container null, not an empty string.
                        int val = Math.Min(valueLength, end - i - headerLength);
                        if (val > 0)
                        {
                            Container = System.Text.Encoding.UTF8.GetString(buffer, i + headerLength, val);
                        }

                        break;
                    }

                    case CipherVersionTag:
                    {
                        CipherVersion = buffer[i + headerLength];
                        break;
                    }

                    case EncryptedPinTag:
                    {
                        int val = Math.Min(valueLength, end - i - headerLength);
                        if (val > 0)
                        {
                            EncryptedPIN = new byte[val];
                            Array.Copy(buffer, i + headerLength, EncryptedPIN, 0, val);
                        }

                        break;
                    }

                    case SecondaryPinTag:
                    {
                        int val = Math.Min(valueLength, end - i - headerLength);
                        if (val > 0)
                        {
                            secondaryPin = new byte[val];
                            Array.Copy(buffer, i + headerLength, secondaryPin, 0, val);
                        }

                        break;
                    }

                    case UpdatedAtTag:
                    {
                        int length = Math.Max(0, Math.Min(valueLength, end - i - headerLength));
                        UpdatedAtTicks = Util.BytesToULong(ref buffer, i + headerLength, length);
                        break;
                    }

                    case CertTypeTag:
                    {
                        CertType = buffer[i + headerLength];
                        break;
                    }
                }

                // The step uses the declared valueLength, not the clipped one, so an item claiming
                // more bytes than remain ends the loop. Items with unknown tags, including
                // LifeTimeTag, are skipped whole.
                i += headerLength + valueLength;
            }
        }

        /// <summary>
        /// Uses the layout the entry was parsed with. Both writers wrap their items in an ObjectTag
        /// object.
        /// </summary>
        public override byte[] Serialize()
        {
            if (LegacyFormat)
            {
                return this.BuildLegacyWriter().Close();
            }

            return this.BuildWriter().Close();
        }

        private TlvWriter BuildLegacyWriter()
        {
            var outgoingMsg = new TlvWriter(ObjectTag);
            outgoingMsg.AddShortTaggedBytes(ContainerTag, System.Text.Encoding.UTF8.GetBytes(Util.StringOrEmpty(Container)));
            // The cipher version and secondary value are written only together with an encrypted
            // PIN, so a null EncryptedPIN drops all three.
            if (EncryptedPIN != null)
            {
                // The cast keeps the low 8 bits, so a CipherVersion of 258 is written as 2.
                outgoingMsg.AddTagByte(CipherVersionTag, (byte)CipherVersion);
                outgoingMsg.AddShortTaggedBytes(EncryptedPinTag, EncryptedPIN);
                if (this.secondaryPin != null)
                {
                    outgoingMsg.AddShortTaggedBytes(SecondaryPinTag, this.secondaryPin);
                }
            }

            // BitConverter.GetBytes gives 8 bytes in the machine's byte order, both for the ulong
            // timestamp and for the long lifetime.
            outgoingMsg.AddShortTaggedBytes(UpdatedAtTag, BitConverter.GetBytes(UpdatedAtTicks));
            outgoingMsg.AddShortTaggedBytes(LifeTimeTag, BitConverter.GetBytes(LifeTime));
            return outgoingMsg;
        }

        private TlvWriter BuildWriter()
        {
            var outgoingMsg = new TlvWriter(ObjectTag);
            // Writes the same items as the legacy writer but through AddTaggedBytes and
            // AddTaggedByte, with CertType in place of the lifetime.
            outgoingMsg.AddTaggedBytes(ContainerTag, System.Text.Encoding.UTF8.GetBytes(Util.StringOrEmpty(Container)));
            if (EncryptedPIN != null)
            {
                outgoingMsg.AddTaggedByte(CipherVersionTag, (byte)CipherVersion);
                outgoingMsg.AddTaggedBytes(EncryptedPinTag, EncryptedPIN);
                if (this.secondaryPin != null)
                {
                    outgoingMsg.AddTaggedBytes(SecondaryPinTag, this.secondaryPin);
                }
            }

            outgoingMsg.AddTaggedBytes(UpdatedAtTag, BitConverter.GetBytes(UpdatedAtTicks));
            // CertType is cast to one byte, which matches the single value byte that ParseCurrent
            // reads back.
            outgoingMsg.AddTaggedByte(CertTypeTag, (byte)CertType);
            return outgoingMsg;
        }
    }
}
