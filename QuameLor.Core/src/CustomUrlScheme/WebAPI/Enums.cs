namespace QuameLor.Core.CustomUrlScheme.WebAPI {

    /// <summary>
    /// Allowed is zero and so it is the default when no mode is set.
    /// </summary>
    public enum SignPDFIsolationMode {
        Allowed = 0,
        Required = 1,
        Forbidden = 2,
    }

    /// <summary>
    /// Values may reach the calling web page as numbers, so keep them stable and append new ones.
    /// </summary>
    public enum WebAPIDetailedResult {
        OK = 0,
        CertDialogCanceled = 1,
        FailedToLoadDocument = 2,
        FailedToProcessBatch = 3,
        FailedToSignDocument = 4,
        FailedToUploadSignedDocument = 5,
        NoInputSpecified = 6,
        NoOutputSpecified = 7,
        SaveDialogCanceled = 8,
        SigningCanceled = 9,
        UnknownInputFormat = 10,
        NotSupported = 11,
        InvalidPIN = 12,
        Unknown = 13,
        BatchFailedToProcess = 14,
        BatchResultDone = 15,
        BatchResultDoneWithErrors = 16,
        CertificateNotFound = 17,
    }

    public enum eBatchConfirmationMode {
        EachDocument = 0,
        FirstOnly_AskUser = 1,
        FirstOnly_UseFirst = 2,
        None = 3,
    }

    /// <summary>
    /// Numbering starts at one, so a zero value is not a defined mode.
    /// </summary>
    public enum ePinCacheMode {
        InstanceBased = 1,
        SignerPersistent = 2,
        Persistent = 3,
        /// <summary>
        /// None is no PIN cache; like the registry's -1 it is no stored mode, so zero stays
        /// undefined. The other names are the registry values above as the PIN cache knows them:
        /// OnlyEnabled and Password are the instance-based cache, WhileRunning asks the running
        /// signer, Always keeps the cache.
        /// </summary>
        None = -1,
        OnlyEnabled = InstanceBased,
        Password = InstanceBased,
        WhileRunning = SignerPersistent,
        Always = Persistent,
    }
}
