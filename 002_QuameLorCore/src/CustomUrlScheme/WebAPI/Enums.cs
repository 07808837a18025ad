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
    }
}
