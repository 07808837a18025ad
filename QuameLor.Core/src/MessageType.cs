namespace QuameLor.Core
{
    /// <summary>
    /// Typ zprávy
    /// </summary>
    public enum MessageType
    {

        /// <summary>
        /// Žádná
        /// </summary>
        None,

        /// <summary>
        /// Informace
        /// </summary>
        Info,

        /// <summary>
        /// Success
        /// </summary>
        Success,

        /// <summary>
        /// Varování
        /// </summary>
        Warning,

        /// <summary>
        /// Chyba
        /// </summary>
        Error

    }
}
