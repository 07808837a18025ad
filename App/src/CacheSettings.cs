/*
 * Holds three cache options (an active flag, a lifetime and a certificate-type check flag) and
 * converts them to and from tag-length-value bytes. FromBytes walks the items inside one outer
 * object, reading every header with CacheRecord.TryReadHeader, sets the fields whose tags it knows
 * and skips the rest. Serialize writes all three items back into an ObjectTag object.
 */
using System;
using System.Linq;
using QuameLor.Core;

namespace App
{
    internal class CacheSettings : CacheRecord
    {
        public const byte ObjectTag = 48;
        public const byte IsActiveTag = 49;
        public const byte LifeTimeTag = 50;
        public const byte CheckCertTypeTag = 51;

        private bool isActive;
        private bool checkCertType;

        /// <summary>
        /// 300000 stays in place when the parsed data has no LifeTimeTag item.
        /// </summary>
        private ulong lifeTime = 300000;

        public CacheSettings()
        {
        }

        private CacheSettings(ref byte[] buffer, int offset)
        {
            lifeTime = 300000;
            int available = Math.Max(0, buffer.Length - offset);
            int headerLength;
            int valueLength;
            int totalLength;
            bool valid = CacheRecord.TryReadHeader(ref buffer, offset, out headerLength, out valueLength, out totalLength);
            ObjectLength = totalLength;
            int i = offset + headerLength;
            // Parsing stops at the object's declared end or the buffer's end, whichever comes
            // first.
            int end = Math.Min(available, totalLength) + offset;
            while (i < end)
            {
                // An item whose length-of-length byte is 0 or above 3 ends parsing, and the fields
                // read so far stay set.
                if (!CacheRecord.TryReadHeader(ref buffer, i, out headerLength, out valueLength, out int itemLength))
                {
                    break;
                }

                switch (buffer[i])
                {
                    case IsActiveTag:
                    {
                        // Any nonzero first value byte counts as true.
                        IsActive = buffer[i + headerLength] != 0;
                        break;
                    }

                    case LifeTimeTag:
                    {
                        // The length is clipped so the read never goes past end and never gets a
                        // negative count.
                        int length = Math.Max(0, Math.Min(valueLength, end - i - headerLength));
                        LifeTime = Util.BytesToULong(ref buffer, i + headerLength, length);
                        break;
                    }

                    case CheckCertTypeTag:
                    {
                        CheckCertType = buffer[i + headerLength] != 0;
                        break;
                    }
                }

                // Advances by the declared length, so items with unknown tags are skipped whole.
                i += headerLength + valueLength;
            }
        }

        public bool IsActive
        {
            get { return isActive; }
            set { isActive = value; }
        }

        public ulong LifeTime
        {
            get { return lifeTime; }
            set { lifeTime = value; }
        }

        public bool CheckCertType
        {
            get { return checkCertType; }
            set { checkCertType = value; }
        }

        public static CacheSettings FromBytes(ref byte[] buffer, int offset)
        {
            return new CacheSettings(ref buffer, offset);
        }
        public override byte[] Serialize()
        {
            var outgoingMsg = new TlvWriter(ObjectTag);
            outgoingMsg.AddTaggedByte(IsActiveTag, (byte)(IsActive ? 1 : 0));
            outgoingMsg.AddTaggedBytes(LifeTimeTag, System.BitConverter.GetBytes(LifeTime));
            outgoingMsg.AddTaggedByte(CheckCertTypeTag, (byte)(CheckCertType ? 1 : 0));
            return outgoingMsg.Close();
        }
    }
}
