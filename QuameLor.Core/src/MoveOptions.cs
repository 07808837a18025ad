using System;

namespace QuameLor.Core
{

    /// <summary>
    /// Různé možnosti pro přesunování a kopírování souborů a adresářů
    /// </summary>
    [Flags()]
    public enum MoveOptions
    {

        /// <summary>
        /// No flag: an existing target is overwritten and errors are not rethrown. The other
        /// names are the same value.
        /// </summary>
        None = 0,
        NONE = None,
        Default = None,
        ALWAYS_OVERWRITE = None,

        /// <summary>
        /// Selže v případě, že se cíl nelze smazat
        /// </summary>
        FailIfCannotDelete = 1,

        /// <summary>
        /// Selže v případě, že cíl existuje
        /// </summary>
        FailIfTargetExists = 2,

        /// <summary>
        /// Znovu vyhodí výjimku
        /// </summary>
        RethrowException = 4,

        /// <summary>
        /// Platné pouze v případě, že cíl existuje a je to soubor. Zachová novější soubor (podle LastWriteTime).
        /// </summary>
        KeepNewerFiles = 8

    }

}
