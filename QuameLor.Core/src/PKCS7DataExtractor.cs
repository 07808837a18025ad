/*
 * Copies the embedded content bytes of an ASN.1-encoded PKCS#7 structure from the input into the
 * output and returns how many bytes were copied. The parser callback reads object identifiers
 * until one matches the expected OID, then copies each following octet string. The first other
 * element after any data was written stops parsing and rewinds the output.
 */
using System;
using System.IO;
using QuameLor.Core.ASN1.Model;

namespace QuameLor.Core
{
    /// <summary>
    /// PKCS#7 data extractor class
    /// </summary>
    public class PKCS7DataExtractor
    {
        /// <summary>
        /// メソッド
        /// </summary>
        /// <param name="input">input stream</param>
        /// <param name="output">output stream</param>
        /// <returns>size of the extracted data in bytes</returns>
        public static long ExtractDataFromStream(Stream input, Stream output)
        {
            bool isCMSData = false;
            var cmsDataOid = new byte[] { 0x2A, 0x86, 0x48, 0x86, 0xF7, 0x0D, 0x01, 0x07, 0x01 };

            // Set once bytes have been written, so the next non-octet-string element ends parsing
            // instead of being skipped.
            var IO = false;
            long res = 0;

            ASN1StreamParser parser = new ASN1StreamParser(input);

            parser.Parse((tagVal, size) =>
            {
                if (tagVal == Asn1Tags.ObjectIdentifier & !isCMSData)
                {
                    byte[] oidBytes = new byte[size];
                    var read = input.Read(oidBytes, 0, oidBytes.Length);
                    if (read != size)
                    {
                        return;
                    }
                    // After a match, later object identifiers fall through to the skip or
                    // terminate branch.
                    isCMSData = Util.Equals(oidBytes, cmsDataOid);
                }
                else if (tagVal == Asn1Tags.OctetString && isCMSData)
                {
                    long bytesRead = 0;
                    // A 5000-byte octet string is copied as reads of 2048, 2048 and 904, unless a
                    // read returns zero first.
                    byte[] tmpBuffer = new byte[0x0800];
                    while (input.CanRead && bytesRead < size)
                    {
                        int read = input.Read(
                            tmpBuffer,
                            0,
                            (int)Math.Min(size - bytesRead, tmpBuffer.Length)
                        );
                        if (read <= 0)
                        {
                            break;
                        }
                        IO = true;
                        output.Write(tmpBuffer, 0, read);
                        bytesRead += read;
                    }
                    res += bytesRead;
                }
                else
                {
                    if (IO)
                    {
                        parser.Terminate();
                        // Rewinds the output so the caller reads the content from its start, which
                        // needs a seekable output stream.
                        output.Position = 0;
                    }
                    else
                    {
                        parser.Skip(size);
                    }
                }
            });
            // Zero when no matching OID or octet string was found.
            return res;
        }
    }
}
