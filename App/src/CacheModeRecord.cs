using System;
using System.Collections.Generic;
using System.Linq;

namespace App
{
    /// <summary>
    /// Tag 0x12 record holding the PIN cache mode.
    /// </summary>
    internal class CacheModeRecord : CacheRecord
    {
        /// <summary>
        /// V2 parsovani dat. Tag 0x12.
        /// </summary>
        public const byte ObjectTag = 0x12; // PC

        public CacheModeRecord(QuameLor.Core.CustomUrlScheme.WebAPI.ePinCacheMode mode)
        {
            Mode = mode;
        }

        private CacheModeRecord(ref byte[] data, int position)
        {
            int jaz;
            int akt;

            bool success = CacheRecord.TryReadHeader(ref data, position, out jaz, out akt, out int le);
            ObjectLength = le;
            int valuePosition = position + jaz;
            // A mode byte that is not a defined enum value is ignored, and Mode keeps its default
            // value.
            if (Enum.IsDefined(typeof(QuameLor.Core.CustomUrlScheme.WebAPI.ePinCacheMode), (int)data[valuePosition]))
            {
                Mode = (QuameLor.Core.CustomUrlScheme.WebAPI.ePinCacheMode)data[valuePosition];
            }
        }

        /// <summary>
        /// Odparsuje se mod PIN cache. Je to povinna cast.
        /// </summary>
        public QuameLor.Core.CustomUrlScheme.WebAPI.ePinCacheMode Mode
        {
            get;
            private set;
        }

        public static CacheModeRecord FromBytes(ref byte[] data, int position)
        {
            return new CacheModeRecord(ref data, position);
        }
 
        /// <summary>
        /// Fixed 4-byte form: the tag, a one-octet length field, a length of 1, and the mode value.
        /// </summary>
        public override Byte[] Serialize()
        {
            return new List<byte> { 0x12, 0x01, 0x01, (byte)Mode }.ToArray();
        }
    }
}
