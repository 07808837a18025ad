/*
 * Loads one embedded resource in the static constructor, decodes it into a shared byte array, and
 * returns strings stored there as a length prefix followed by UTF-16 bytes.
 */
using System;
using System.IO;
using System.Reflection;
using System.Text;

namespace App
{
    internal class StringPool
    {
        internal static readonly byte[] StringData;
        internal readonly int ReservedCount;

        /// <summary>
        /// Runs once, before the first use of StringData or ReadString.
        /// </summary>
        static StringPool()
        {
            if (StringData == null)
            {
                byte[] nameBytes = Convert.FromBase64String("ZVRva2VuJA==");
                string resourceName = Encoding.UTF8.GetString(nameBytes, 0, nameBytes.Length);
                Stream resource = Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName);
                StringData = StreamDecoder.Decode(97L, resource);
            }
        }

        public StringPool()
        {
        }

        /// <summary>
        /// The top bits of the lead byte select the prefix size. For example, 0x05 gives a length
        /// of 5 from one byte, and 0x81 followed by 0x02 gives (0x01 &lt;&lt; 8) | 0x02 = 258 from
        /// two bytes. The length counts bytes, so 258 bytes decode to 129 UTF-16 characters.
        /// </summary>
        internal static string ReadString(int offset)
        {
            int length;
            byte lead = StringData[offset];
            if ((lead & 0x80) == 0)
            {
                length = lead;
                offset += 1;
            }
            else if ((lead & 0x40) == 0)
            {
                length = ((lead & 0x7F) << 8) | StringData[offset + 1];
                offset += 2;
            }
            else
            {
                length = ((lead & 0x3F) << 24)
                    | (StringData[offset + 1] << 16)
                    | (StringData[offset + 2] << 8)
                    | StringData[offset + 3];
                offset += 4;
            }

            if (length < 1)
                return string.Empty;

            // Interning lets repeated reads of the same offset share a single string instance.
            return string.Intern(Encoding.Unicode.GetString(StringData, offset, length));
        }
    }
}
