// Stand-in for SecureBlackbox's SBStrUtils: OIDToStr, which turns an OID in its encoded form (the contents of a DER
// OBJECT IDENTIFIER) into dotted text. The encoding is read with BouncyCastle.
using Org.BouncyCastle.Asn1;

namespace SBStrUtils
{
    public static class __Global
    {
        public static string OIDToStr(byte[] oid)
        {
            return DerObjectIdentifier.FromContents(oid).Id;
        }

        /// <summary>The dotted OID in its encoded form, as the extensions carry it.</summary>
        internal static byte[] StrToOID(string oid)
        {
            // The DER encoding less its tag and length octets.
            var der = new DerObjectIdentifier(oid).GetEncoded();
            int header = der[1] < 0x80 ? 2 : 2 + (der[1] & 0x7F);
            var contents = new byte[der.Length - header];
            System.Array.Copy(der, header, contents, 0, contents.Length);
            return contents;
        }
    }
}
