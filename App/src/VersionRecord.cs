using System;
using System.Collections.Generic;
using System.Linq;

namespace App
{
    /// <summary>
    /// Tag 0x13 format version.
    /// </summary>
    internal class VersionRecord : CacheRecord
    {
        /// <summary>
        /// V2 parsovani dat. Tag 0x13.
        /// </summary>
        public const byte ObjectTag = 0x13;

        public VersionRecord(int version)
        {
            Version = version;
        }

        /// <summary>
        /// 1 is the default when no version tag is read.
        /// </summary>
        private int version = 1;

        private VersionRecord(ref byte[] data, int position)
        {
            int jaz;
            int akt;

            bool success = CacheRecord.TryReadHeader(ref data, position, out jaz, out akt, out int le);
            ObjectLength = le;
            // Format podporuji zatim jednobajtovou hodnotu
            Version = data[position + jaz];
        }

        /// <summary>
        /// Verze 1 resp. absence tagu signalizuje odpojovani certifikatu pres session.
        /// - vychozi je 1
        /// </summary>
        public int Version
        {
            get { return version; }
            private set { version = value; }
        }

        public static VersionRecord FromBytes(ref byte[] data, int position)
        {
            return new VersionRecord(ref data, position);
        }
 
        /// <summary>
        /// The cast keeps only the low byte of Version.
        /// </summary>
        public override Byte[] Serialize()
        {
            return new List<byte> { 0x13, 0x01, 0x01, (byte)Version }.ToArray();
        }
    }
}
