using System;

namespace QuameLor.Core
{
    /// <summary>
    /// Typ podpisu
    /// </summary>
    [Flags()]
    public enum SignatureType
    {
        /// <summary>
        /// Samotný podpis
        /// </summary>
        Signature = 0,

        /// <summary>
        /// Viditelný podpis
        /// </summary>
        VisualizedSignature = 1,

        /// <summary>
        /// Časové razítko
        /// </summary>
        TimeStamp = 2
    }
}
