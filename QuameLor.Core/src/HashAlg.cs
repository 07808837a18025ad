namespace QuameLor.Core
{
    /// <summary>
    /// Použitý hashovací algoritmus
    /// </summary>
    public enum HashAlg
    {
        /// <summary>
        /// MD5
        /// </summary>
        MD5 = 1,

        /// <summary>
        /// SHA-1
        /// </summary>
        SHA1 = 2,

        /// <summary>
        /// SHA256
        /// </summary>
        SHA256 = 3,

        /// <summary>
        /// SHA-384
        /// </summary>
        SHA384 = 4,

        /// <summary>
        /// SHA-512
        /// </summary>
        SHA512 = 5
    }
}
