namespace QuameLor.Core
{

    /// <summary>
    /// Různé možnosti zobrazení certifikátu
    /// </summary>
    public enum CertDisplayNameOptions
    {

        /// <summary>
        /// Samotný název
        /// </summary>
        CommonName,

        /// <summary>
        /// Název a organizaci
        /// </summary>
        CommonNameAndOrg,

        /// <summary>
        /// Název nebo organizaci
        /// </summary>
        CommonNameOrOrg,

        /// <summary>
        /// Samotnou organizaci
        /// </summary>
        Org

    }

}
