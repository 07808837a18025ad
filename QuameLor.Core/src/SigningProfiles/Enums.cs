/*
 * Lists the results of checking a signing profile, with OK at zero, and the flags that pick whose
 * profiles apply.
 */
namespace QuameLor.Core.SigningProfiles {

    public enum SigningProfileCheckError {
        OK = 0,
        NoProfileSpecified = 1,
        /// <summary>
        /// Obsolete members keep their numbers so the later codes keep theirs; any code that uses
        /// them is flagged.
        /// </summary>
        [System.Obsolete]
        BluetoothCertificateNotSupported = 2,
        RemoteCertificateNotSupported = 3,
        RemoteSigningRoleNotSet = 4,
        ECCertificateNotSupported = 5,
        CertificateNotYetValid = 6,
        CertificateExpired = 7,
        WebAPICertFilterMismatch = 8,
        KeyTooShort = 9,
        CertificateRevoked = 10,
        CertificateRevocationCheckFailed = 11,
        CertificateRevocationIndeterminate = 12,
        TimestampingProfileNotAllowed = 13,
        HSMCertificateResolvingError = 14,
        HSMCertificateResolvingException = 15,
        [System.Obsolete]
        BluetoothTokenNotConnected = 16,
        [System.Obsolete]
        BluetoothTokenFailedToGetCertificate = 17,
        CertificateNotFoundOrExpired = 18,
        CertificateNotSet = 19,
    }

    /// <summary>
    /// Scopes combine by OR, e.g. ForCurrentUser | ForOtherUsers is 1 + 4 = 5.
    /// </summary>
    [System.Flags]
    public enum SigningProfilesScope {
        ForCurrentUser = 1,
        ForAll = 2,
        ForOtherUsers = 4,
        WithoutUserName = 8,
        /// <summary>
        /// AllProfiles is 1 + 2 + 4 + 8 = 15, every flag at once.
        /// </summary>
        AllProfiles = 15,
    }
}
