namespace QuameLor.Core
{
    /// <summary>
    /// Prostředí webové služby
    /// </summary>
    public enum ServiceEnvironment
    {
        /// <summary>
        /// Ostré
        /// </summary>
        Prod,

        /// <summary>
        /// Pre
        /// </summary>
        Pre,

        /// <summary>
        /// Dev
        /// </summary>
        Dev,

        /// <summary>
        /// Test
        /// </summary>
        Test,

        /// <summary>
        /// VITP prostředí CZP
        /// </summary>
        Vitp,

        /// <summary>
        /// No environment given
        /// </summary>
        None
    }
}
