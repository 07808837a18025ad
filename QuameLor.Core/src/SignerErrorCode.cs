namespace QuameLor.Core
{

    /// <summary>
    /// Chybové a stavové kódy signeru
    /// </summary>
    public enum SignerErrorCode
    {

        /// <summary>
        /// OK bez chyby
        /// </summary>
        OK = 0,

        /// <summary>
        /// Obecná chyba
        /// </summary>
        GeneralError = -1,

        /// <summary>
        /// Uživatel neřekl v dialogu heslo a storno
        /// </summary>
        Cancelled = -2,

        /// <summary>
        /// Nebylo vloženo heslo, je však vyžadováno
        /// </summary>
        PasswordRequired = -3

    }

}
