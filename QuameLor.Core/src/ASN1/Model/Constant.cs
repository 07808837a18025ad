namespace QuameLor.Core.ASN1.Model
{
    /// <summary>
    /// Object identifiers of the certificate checks: the QC statements extension (ETSI EN 319 412-5)
    /// and the document-signing extended key usage.
    /// </summary>
    public static class Constant
    {
        /// <summary>
        /// id-pe-qcStatements.
        /// </summary>
        public const string ExtensionQualifiedStatements = "1.3.6.1.5.5.7.1.3";

        /// <summary>
        /// id-etsi-qcs-QcSSCD: the private key is on a qualified signature creation device.
        /// </summary>
        public const string OID_etsi_qcp_n_qscd = "0.4.0.1862.1.4";

        /// <summary>
        /// id-etsi-qcs-QcType: the statement whose value lists the certificate type.
        /// </summary>
        public const string OID_etsi_qct = "0.4.0.1862.1.6";

        /// <summary>
        /// id-etsi-qct-esign, searched for anywhere in the statements.
        /// </summary>
        public const string OID_etsi_qct_esign = "0.4.0.1862.1.6.1";

        /// <summary>
        /// id-etsi-qct-esign, compared with the type read after the QcType identifier.
        /// </summary>
        public const string OID_etsi_qct_esign_1 = "0.4.0.1862.1.6.1";

        /// <summary>
        /// id-etsi-qct-eseal.
        /// </summary>
        public const string OID_etsi_qct_eseal_2 = "0.4.0.1862.1.6.2";

        /// <summary>
        /// id-etsi-qct-web.
        /// </summary>
        public const string OID_etsi_qct_web = "0.4.0.1862.1.6.3";

        /// <summary>
        /// id-kp-documentSigning (RFC 9336).
        /// </summary>
        public const string OIDDocumentSigning = "1.3.6.1.5.5.7.3.36";
    }
}
