namespace QuameLor.Core
{

    /// <summary>
    /// Typ kvalifikovaného certifikátu
    /// </summary>
    public enum QualifiedCertificateType
    {

        /// <summary>
        /// Neznámý
        /// </summary>
        Unknown,

        /// <summary>
        /// Elektronického podpisu
        /// </summary>
        ESIGN,

        /// <summary>
        /// Elektronické pečetě
        /// </summary>
        ESEAL,

        /// <summary>
        /// Specifický certifikát pro zabezpečení připojení (Web browser authentication)
        /// </summary>
        WEB

    }

}
