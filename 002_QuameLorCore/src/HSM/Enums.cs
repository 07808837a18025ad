namespace QuameLor.Core.HSM {

    /// <summary>
    /// Numbering starts at one, so the default zero is not a valid strategy in any of these enums.
    /// </summary>
    public enum CertStorageUpdateStrategy {
        Ask = 1,
        KeepAll = 2,
        RemoveOnlyMyInvalidOnes = 3,
        RemoveForeignAndInvalid = 4,
    }

    public enum ExpiredImportRule {
        AllowExpiredCertificates = 1,
        AllowExpiredCipheringCertificates = 2,
        AllowOnlyValidCertificates = 3,
    }

    public enum ExpiredRemovalRule {
        RemoveAllExpiredCertificates = 1,
        KeepExpiredCipheringCertificates = 2,
        KeepAllExpiredCertificates = 3,
    }
}
