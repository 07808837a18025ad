namespace QuameLor.Core
{

    /// <summary>
    /// Typ dokumentu z hlediska kategorií
    /// </summary>
    public enum DocTypeGeneral
    {

        /// <summary>
        /// PDF soubor
        /// </summary>
        PDF,

        /// <summary>
        /// Office dokument
        /// </summary>
        OFFICE,

        /// <summary>
        /// Ostatní
        /// </summary>
        OTHER

    }

}
