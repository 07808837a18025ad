/*
 * Gathers the special modes and the value sets of the Windows WinVerifyTrust call. The internal
 * enums fill its trust data fields (choice, provider flags, revocation, state action, UI choice
 * and context), and WinVerifyTrustResult names the codes it returns.
 */
namespace QuameLor.Core {

    public enum SpecialMode {
        NONE = 0,
        QUAMELIX = 1,
        BRABEVO = 2,
        MIVOVEL = 3,
        SYNOFEN = 4,
        VELDAREN = 5,
        ZENSAVIK = 6,
        LANVORO = 7,
        /// <summary>
        /// The names the mode resolver and its callers use for three of the values above.
        /// </summary>
        CTU = BRABEVO,
        EZU = SYNOFEN,
        KB = LANVORO,
    }

    internal enum WinTrustDataChoice : uint {
        File = 1,
        Catalog = 2,
        Blob = 3,
        Signer = 4,
        Certificate = 5,
    }

    /// <summary>
    /// Provider flags combine by OR, e.g. RevocationCheckChain | CacheOnlyUrlRetrieval is 64 + 4096
    /// = 4160.
    /// </summary>
    [System.Flags]
    internal enum WinTrustDataProvFlags : uint {
        UseIe4TrustFlag = 1,
        NoIe4ChainFlag = 2,
        NoPolicyUsageFlag = 4,
        RevocationCheckNone = 16,
        RevocationCheckEndCert = 32,
        RevocationCheckChain = 64,
        RevocationCheckChainExcludeRoot = 128,
        SaferFlag = 256,
        HashOnlyFlag = 512,
        UseDefaultOsverCheck = 1024,
        LifetimeSigningFlag = 2048,
        CacheOnlyUrlRetrieval = 4096,
        DisableMD2andMD4 = 8192,
    }

    internal enum WinTrustDataRevocationChecks : uint {
        None = 0,
        WholeChain = 1,
    }

    internal enum WinTrustDataStateAction : uint {
        Ignore = 0,
        /// <summary>
        /// A Verify that keeps state must be followed by a Close call to release that state.
        /// </summary>
        Verify = 1,
        Close = 2,
        AutoCache = 3,
        AutoCacheFlush = 4,
    }

    internal enum WinTrustDataUIChoice : uint {
        All = 1,
        None = 2,
        NoBad = 3,
        NoGood = 4,
    }

    internal enum WinTrustDataUIContext : uint {
        Execute = 0,
        Install = 1,
    }

    /// <summary>
    /// Every failure value is above 2^31, so the enum is uint-based; a signed int result has to be
    /// reinterpreted bit for bit before it can match a member.
    /// </summary>
    public enum WinVerifyTrustResult : uint {
        Success = 0,
        ProviderUnknown = 2148204545,
        ActionUnknown = 2148204546,
        SubjectFormUnknown = 2148204547,
        SubjectNotTrusted = 2148204548,
        FileNotSigned = 2148204800,
        SubjectExplicitlyDistrusted = 2148204817,
        SignatureOrFileCorrupt = 2148098064,
        SubjectCertExpired = 2148204801,
        SubjectCertificateRevoked = 2148204812,
        UntrustedRoot = 2148204809,
    }

    public enum eCallingApp {
        Signer = 0,
        eToken = 1,
        /// <summary>
        /// eSigner shares zero with Signer, so ToString on that value may print either name.
        /// </summary>
        eSigner = Signer,
    }
}
