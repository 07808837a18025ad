namespace QuameLor
{

    /// <summary>
    /// Ze kterého místa je nastaven obraz viditelného podpisu
    /// </summary>
    public enum VisualSignatureImageOrigin
    {

        /// <summary>
        /// Platného v aktuálním nastavení
        /// </summary>
        SETTINGS,

        /// <summary>
        /// Platný v aktuálním nastavení i podpisu s viditelnými parametry
        /// </summary>
        VISUAL_SIGNATURE_PARAMS,

        /// <summary>
        /// Platný s platným profilem signování
        /// </summary>
        SIGNING_PROFILE,

        /// <summary>
        /// Platný pro Web API
        /// </summary>
        WEBAPI,

        /// <summary>
        /// Platný pro výchozí
        /// </summary>
        DEFAULT

    }

}
