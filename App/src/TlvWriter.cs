using System;
using System.Collections.Generic;
using System.Linq;

namespace App
{
    /// <summary>
    /// Zakladni kontejner. Vola se to TLV.
    /// </summary>
    internal class TlvWriter
    {
        public TlvWriter(byte objectId)
        {
            ObjectID = objectId;
            content = new List<byte>();
        }

        // Prvni bajt.
        private byte objectId;
        public byte ObjectID
        {
            get { return objectId; }
            private set { objectId = value; }
        }

        /// <summary>
        /// Prida jednobajtovou hodnotu s tagem.
        /// FORMAT:
        /// POOTLVV
        /// P - tag
        /// O - oct pocet bajtu s delkou hodnoty
        /// T - delka hodnoty
        /// L - opakovat "O" az hodnota delky V zabere nezbytny pocet octet
        /// V - hodnota
        /// </summary>
        public void AddTaggedByte(byte tagId, byte valueByte)
        {
            this.content.Add(tagId);
            this.content.Add(1);
            this.content.Add(1);
            this.content.Add(valueByte);
        }

        /// <summary>
        /// Na konec listu existujicich bajtu prida bajty valueArray.
        /// </summary>
        public void AddBytes(byte[] valueArray)
        {
            this.content.AddRange(valueArray);
        }

        /// <summary>
        /// Prida tag tagId a vsechny prichozi bajty valueArray.
        /// </summary>
        public void AddTaggedBytes(byte tagId, byte[] valueArray)
        {
            this.content.Add(tagId);
            byte[] teplate = EncodeLength(valueArray.Length);
            this.content.Add((byte)teplate.Length);
            // EncodeLength returns the most significant byte first, the order TryReadHeader reads.
            for (Int32 i = 0; i < teplate.Length; i++)
            {
                this.content.Add(teplate[i]);
            }
            this.content.AddRange(valueArray);
        }

        /// <summary>
        /// Prida tag tagId a jednu hodnotu valueByte.
        /// </summary>
        public void AddTagByte(byte tagId, byte valueByte)
        {
            this.content.Add(tagId);
            this.content.Add(valueByte);
        }

        /// <summary>
        /// Prida tag tagId s delkou bloku = jedna octet = delka pole valueArray
        /// </summary>
        public void AddShortTaggedBytes(byte tagId, byte[] valueArray)
        {
            this.content.Add(tagId);
            this.content.Add((byte)valueArray.Length);
            this.content.AddRange(valueArray);
        }

        /// <summary>
        /// Uzavre TLV a vrati ho
        /// </summary>
        public byte[] Close()
        {
            List<byte> result = new List<byte> { ObjectID };
            byte[] teplate = EncodeLength(this.content.Count);
            result.Add((byte)teplate.Length);
            for (Int32 i = 0; i < teplate.Length; i++)
            {
                result.Add(teplate[i]);
            }
            result.AddRange(this.content);
            this.content.Clear();
            return result.ToArray();
        }

        /// <summary>
        /// Vraci octets pro byte_length
        /// </summary>
        private static byte[] EncodeLength(int value)
        {
            int l = 1;
            int storageData;
            for (storageData = value; storageData > 0xff; storageData = storageData >> 8)
            {
                l++;
            }
            byte[] length_bytes = new byte[l];
            if (l == 1)
            {
                length_bytes[0] = (byte)value;
            }
            else
            {
                int length = value;
                for (int i = 0; i < l; i++)
                {
                    int placeValue = (int)Math.Pow(256.0, (double)((l - 1) - i));
                    length_bytes[i] = (byte)(length / placeValue);
                    length = value % placeValue;
                }
            }
            return length_bytes;
        }
        
        private List<byte> content;
    }
}
