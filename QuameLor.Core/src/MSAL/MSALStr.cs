namespace QuameLor.Core.MSAL
{
    /// <summary>
    /// Fixed strings of the Microsoft Entra sign-in.
    /// </summary>
    public static class MSALStr
    {
        /// <summary>
        /// Multi-tenant ("common") authority of the sign-in service.
        /// </summary>
        public const string AuthorityCommon = "https://login.entra.example/common/";
    }
}
