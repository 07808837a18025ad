/*
 * Handles a record with an unrecognized tag: it reads only the header to learn the total length,
 * so PinCache can skip the record, and it serializes to no bytes.
 */
using System;

namespace App
{
    internal class UnknownRecord : CacheRecord
    {
        private UnknownRecord(ref byte[] data, int position)
        {
            bool success = CacheRecord.TryReadHeader(ref data, position, out int headerLength, out int length, out int le);
            ObjectLength = le;
        }

        public static UnknownRecord FromBytes(ref byte[] data, int position)
        {
            return new UnknownRecord(ref data, position);
        }
 
        public override Byte[] Serialize()
        {
            return new Byte[0];
        }
    }
}
