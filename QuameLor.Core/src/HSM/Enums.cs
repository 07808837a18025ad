namespace QuameLor.Core.HSM {

    /// <summary>
    /// Numbering starts at one, so the default zero is not a valid strategy in any of these enums.
    /// </summary>
    public enum CertStorageUpdateStrategy {
        Ask = 1,
        KeepAll = 2,
        RemoveOnlyMyInvalidOnes = 3,
        RemoveForeignAndInvalid = 4,

        // The tray program's names.
        SessionOld = Ask,
        UpdateAll = RemoveForeignAndInvalid,
        UnchangedStatus = KeepAll,
        NoExpiredStatus = RemoveOnlyMyInvalidOnes,
        NoRevokedStatus = RemoveOnlyMyInvalidOnes,
    }

    public enum ExpiredImportRule {
        AllowExpiredCertificates = 1,
        AllowExpiredCipheringCertificates = 2,
        AllowOnlyValidCertificates = 3,

        // The tray program's names (its settings radio buttons; the confirmed one is the most
        // permissive rule).
        MayTokenInitPublicKeyCrypto = AllowExpiredCertificates,
        DoNotTryAgain = AllowExpiredCipheringCertificates,
        AbortTokenInitialization = AllowOnlyValidCertificates,
        ImportLatest = AllowOnlyValidCertificates,
    }

    public enum ExpiredRemovalRule {
        RemoveAllExpiredCertificates = 1,
        KeepExpiredCipheringCertificates = 2,
        KeepAllExpiredCertificates = 3,

        // The tray program's names (its settings radio buttons; the confirmed one is the rule
        // that deletes).
        IfAndOnlyIfANewerCertificateHasBeenImported = RemoveAllExpiredCertificates,
        IfAndOnlyIfCertificatesWithSameId = KeepExpiredCipheringCertificates,
        OnlyIfTheExpiredCertificatesWithTheSameKey = KeepAllExpiredCertificates,
        Delete = RemoveAllExpiredCertificates,
    }
}
