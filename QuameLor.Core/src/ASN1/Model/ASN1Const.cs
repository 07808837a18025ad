namespace QuameLor.Core.ASN1.Model
{
    /// <summary>
    /// Object identifiers the CMS readers look for.
    /// </summary>
    public static class ASN1Const
    {
        /// <summary>
        /// signingTime attribute (RFC 5652).
        /// </summary>
        public const string SigningTimeOID = "1.2.840.113549.1.9.5";

        /// <summary>
        /// Signed attribute types.
        /// </summary>
        public static class SignedAttributes
        {
            public const string MessageDigest_Xm = "1.2.840.113549.1.9.4";
            /// <summary>
            /// CMSAlgorithmProtection (RFC 6211).
            /// </summary>
            public const string AlgorithmIdentifierProtection_Xm = "1.2.840.113549.1.9.52";
        }

        /// <summary>
        /// Content types of the encapsulated content of a SignedData.
        /// </summary>
        public static class SignedData
        {
            /// <summary>
            /// id-data: ordinary signed content.
            /// </summary>
            public const string PKCS7 = "1.2.840.113549.1.7.1";
            /// <summary>
            /// id-ct-TSTInfo: the content of a timestamp token (RFC 3161).
            /// </summary>
            public const string TSTInfo = "1.2.840.113549.1.9.16.1.4";
        }
    }
}
