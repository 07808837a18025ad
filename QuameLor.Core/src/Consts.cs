namespace QuameLor.Core
{
    /// <summary>
    /// Names of the system certificate stores and the issuer of the Fiddler proxy's certificates.
    /// </summary>
    public static class Consts
    {
        public const string CERT_STORE_PERSONAL = "MY";
        public const string CERT_STORE_CA = "CA";
        public const string CERT_STORE_ROOT = "ROOT";
        /// <summary>Prefix of the store name of certificates whose key is on a hardware device.</summary>
        public const string CERT_STORE_HARDWARE = "HW";
        public const string FIDDLER_CERT_ISSUER_CN = "DO_NOT_TRUST_FiddlerRoot";
    }

    /// <summary>
    /// Store location and store name used when certificates are looked up in the current user's stores.
    /// </summary>
    public static class LTDConstants
    {
        public const string CERT_LOCATION_CURRENTUSER = "CurrentUser";
        public const string CERT_LOCATION_MY = Consts.CERT_STORE_PERSONAL;
    }

    /// <summary>
    /// Texts of the signing log.
    /// </summary>
    internal static class Translations
    {
        internal static class Dsb
        {
            internal const string Signature_ignoring_request_to_show_all_cert_types = "The web request narrows the certificates: the request to show all certificate types is ignored.";
        }
    }
}
