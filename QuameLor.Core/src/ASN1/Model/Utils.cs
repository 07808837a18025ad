namespace QuameLor.Core.ASN1.Model
{
    /// <summary>
    /// Object identifiers of algorithms and CAdES attributes.
    /// </summary>
    public static class Utils
    {
        public static class AlgsConstants
        {
            public const string ALGORITHM_OID_RSA_PSS = "1.2.840.113549.1.1.10";
            public const string ALGORITHM_OID_MGF1 = "1.2.840.113549.1.1.8";
            public const string ALGORITHM_OID_SHA256 = "2.16.840.1.101.3.4.2.1";
        }

        public static class OIDConstants
        {
            /// <summary>
            /// id-aa-signatureTimeStampToken (RFC 3161 / CAdES).
            /// </summary>
            public const string OID_UNSIGNED_ATTRIBUTE_IETF_CADES_TST = "1.2.840.113549.1.9.16.2.14";
            /// <summary>
            /// id-ct-TSTInfo.
            /// </summary>
            public const string OID_TST_INFO = "1.2.840.113549.1.9.16.1.4";
            /// <summary>
            /// id-aa-ets-archiveTimestampV3 (ETSI EN 319 122-1).
            /// </summary>
            public const string OID_UNSIGNED_ATTRIBUTE_CADES_ARCHIVE_TIMESTAMP_V3 = "0.4.0.1733.2.4";
        }
    }
}
