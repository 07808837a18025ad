using QuameLor.Core.Logging;
using QuameLor.Core.Properties;
using QuameLor.Core.PS.Targets;
using Newtonsoft.Json;
using SBX509;
using System;
using System.Windows.Forms;
using static QuameLor.Core.Constants;
using static QuameLor.Core.Constants.Colors;

namespace QuameLor.Core.PS {
    /// <summary>
    /// Holds one pending certificate request or renewal for a certification authority. Its public
    /// state is serialized with Newtonsoft.Json, and members marked JsonIgnore exist only for the
    /// current session.
    /// </summary>
    public class PSPendingRequest {
        public string ID { get; set; }
        [Obsolete] public string Type { get; set; }
        public PendingRequestType PendingType { get; set; } = PendingRequestType.New;
        public DateTime Created { get; set; }
        public HSMTarget.HSMPendingData HSMPendingData;
        public string StorageName { get; set; }
        public string StorageSerial { get; private set; }
        /// <summary>
        /// Typed as object, so what it holds depends on the storage type chosen in SetStorage.
        /// </summary>
        public object AdditionalData { get; set; }
        public string RequestFileName { get; set; }
        public string LegacyRequestFileName { get; set; }
        public CertificateInfo CertInfo { get; set; }
        public CertificateInfo RenewalCertInfo { get; set; }
        public string EncryptedPKCS10 { get; set; }
        public string EncryptedPrivateKey { get; set; }
        public int EncryptionVersion { get; set; }
        private PendingRequestStatus mStatus;
        public PendingRequestStatus Status {
            get { return mStatus; }
            set {
                // Every assignment is logged, including one that repeats the current status and
                // any set during deserialization.
                Logger.Log(@"New request status: " + value, Logger.Verbosity.DEFAULT);
                mStatus = value; 
            }
        }
        public string Username { get; set; }

        /// <summary>
        /// Serialized under the name "Storage", so renaming this property does not change the saved
        /// format.
        /// </summary>
        [JsonProperty("Storage")]
        public TargetStorage StorageType { get; set; } = TargetStorage.Local;
        [JsonIgnore]
        public bool IsAvailableForProcessing = true;

        /// <summary>
        /// Creates a new PendingRequest and generates a unique filename
        /// </summary>
        public PSPendingRequest() {
            // Starts with an empty CertificateInfo so ShortTypeToFull and the renewal row have an
            // object to read. Serial and common name are null until SetFromCertificate gets a
            // certificate.
            CertInfo = new CertificateInfo(null);
            // The value picks the key that GetDecryptedPKCS10 and GetDecryptedPrivateKey pass to
            // the decryption, so it must be kept with the encrypted fields. Random.Next(2, 160)
            // returns 2 through 159; the upper bound is exclusive.
            EncryptionVersion = new Random().Next(2, 160);
            // Each instance gets a fresh GUID string as its file name. A deserialized request
            // overwrites it with the stored value.
            RequestFileName = Guid.NewGuid().ToString();
        }

        /// <summary>
        /// Builds the list row with five columns. New requests show the request ID, type and
        /// storage; renewals show the old certificate's serial and common name instead of ID and
        /// type. The row's Tag points back to this object.
        /// </summary>
        public ListViewItem ToListViewItem() {
            ListViewItem retval;
            if(PendingType == PendingRequestType.New) {
                retval = new ListViewItem(new string[] {
                    Resources.PostSignum_RequestType_New,
                    string.IsNullOrWhiteSpace(ID) ? Resources.Unknown_Neutrum : ID,
                    ShortTypeToFull(),
                    Created.ToString(Resources.Format_DateTime),
                    string.IsNullOrEmpty(StorageName) ? @"---" : Util.StringOrEmpty(StorageName),
                });
            } else {
                // CertInfo can be null after deserialization, so these cells may be null.
                retval = new ListViewItem(new string[] {
                    Resources.PostSignum_RequestType_Renewal,
                    CertInfo?.SerialHEX,
                    CertInfo?.CommonName,
                    Created.ToString(Resources.Format_DateTime),
                    string.IsNullOrEmpty(StorageName) ? @"---" : Util.StringOrEmpty(StorageName),
                });
            }

            // Local and HSM rows keep the list's default foreground color.
            if (StorageType == TargetStorage.Bluetooth) {
                retval.ForeColor = LVI_BLUETOOTH;
            } else if (StorageType == TargetStorage.NonQSCD) {
                retval.ForeColor = LVI_NONQSCD;
            } else if (StorageType == TargetStorage.QSCD) {
                retval.ForeColor = LVI_QSCD;
            }

            retval.Tag = this;
            return retval;
        }

        /// <summary>
        /// Converts the short certificate type (for example QCAP) to full name (for example Qualified certificate for electronic seal with asymmetric key pair on a QSCD)
        /// </summary>
        /// <returns></returns>
        public string ShortTypeToFull() {
            // CertType Unknown, a null CertInfo and any unlisted type all fall back to the same
            // unknown text.
            if(CertInfo != null) {
                if(CertInfo.CertType == CertificateType.QCAP) {
                    return Resources.PostSignum_Type_QCAP;
                } else if(CertInfo.CertType == CertificateType.QCAS) {
                    return Resources.PostSignum_Type_QCAS;
                } else if(CertInfo.CertType == CertificateType.VCAP) {
                    return Resources.PostSignum_Type_VCAP;
                }
            }
            return Resources.Unknown_Neutrum;
        }

        /// <summary>
        /// Sets type, serial and name together and always replaces AdditionalData, clearing it when
        /// the argument is omitted.
        /// </summary>
        public void SetStorage(TargetStorage storageType, string storageSerial, string displayName, object additionalData = null) {
            StorageType = storageType;
            StorageSerial = storageSerial;
            StorageName = displayName;
            SetAdditionalData(additionalData);
        }

        /// <summary>
        ///     AdditionalData MUST be set AFTER SetStorage
        /// </summary>
        /// <param name="additionalData">The data to be stored</param>
        public void SetAdditionalData(object additionalData = null) {
            AdditionalData = additionalData;
        }

        /// <summary>
        /// Returns true if the StorageType is one of Local.
        /// </summary>
        [JsonIgnore]
        public bool IsLocal {
            get => StorageType == TargetStorage.Local;
        }
#pragma warning disable 612
        /// <summary>
        /// Returns true if the StorageType is Bluetooth (legacy).
        /// </summary>
        [JsonIgnore]
        public bool IsFromBluetoothDevice {
            get => StorageType == TargetStorage.Bluetooth; 
        }
#pragma warning restore 612

        /// <summary>
        /// Returns true if the StorageType is one of MojeId NQ/Q.
        /// </summary>
        [JsonIgnore]
        public bool IsFromHWToken {
            // True for both mojeID card variants, whichever PIN option applies.
            get => (StorageType == TargetStorage.NonQSCD || StorageType == TargetStorage.QSCD);
        }

        /// <summary>
        /// Returns true if the StorageType is TargetStorage.QSCD.
        /// </summary>
        [JsonIgnore]
        public bool IsFromQSCD {
            get => StorageType == TargetStorage.QSCD;
        }

        /// <summary>
        /// Returns true if the StorageType is TargetStorage.NonQSCD.
        /// </summary>
        [JsonIgnore]
        public bool IsFromNonQSCD {
            get => StorageType == TargetStorage.NonQSCD;
        }

        /// <summary>
        /// Returns true if the StorageType is TargetStorage.HSM.
        /// </summary>
        [JsonIgnore]
        public bool IsForHSM {
            get => StorageType == TargetStorage.HSM;
        }

        /// <summary>
        /// Arbitrary data to be associated with the registered certificate request.
        /// </summary>
        [JsonIgnore]
        public CertificateSideLoadingData CertSideloadingData { get; private set; }

        public void SetCertificateSideloadingData(CertificateSideLoadingData data) {
            CertSideloadingData = data;
        }

        public void ClearCertificateSideloadingData() {
            SetCertificateSideloadingData(null);
        }

        /// <summary>
        /// Determines if a CSR/CRR can be sideloaded.
        /// Currently, sideloading is supported only for Local, HSM and MojeId N/Q.
        /// </summary>
        public bool IsSideloadingSupported() {
            // Bluetooth is the only storage type that returns false.
            return IsLocal || IsForHSM || IsFromHWToken;
        }

        /// <summary>
        /// Determines if the request has any valid resending data present.
        /// </summary>
        public bool HasCertSideloadingData() {
            // Sideloading data counts as present only when it carries a non-empty SKID; an object
            // with a null SKID does not.
            return Util.IsNullOrEmpty(CertSideloadingData?.RequiredSKID) == false;
        }

        /// <summary>
        /// Returns the display name of the target storage.
        /// </summary>
        /// <returns></returns>
        public string GetStorageDisplayName() {
            return StorageName;
        }

        /// <summary>
        /// Returns the additional data associated with the target storage.
        /// </summary>
        /// <returns></returns>
        public object GetAdditionalData() {
            return AdditionalData;
        }

        public TargetStorage GetStorageType() {
            return StorageType;
        }

        /// <summary>
        /// Returns the plaintext PKCS#10 bytes.
        /// </summary>
        /// <returns></returns>
        public byte[] GetDecryptedPKCS10() {
            // The decryption key depends on Util being initialized first.
            Util.CheckInitialized();
            // The return code is discarded, so callers see a failure only through the returned
            // bytes.
            return Util.DecryptAESCompoundString(EncryptedPKCS10, Util.GetKeyForVersion(EncryptionVersion), false, out RetCodes _);
        }

        /// <summary>
        /// Returns the plaintext PrivateKey bytes.
        /// </summary>
        /// <returns></returns>
        public byte[] GetDecryptedPrivateKey() {
            Util.CheckInitialized();
            return Util.DecryptAESCompoundString(EncryptedPrivateKey, Util.GetKeyForVersion(EncryptionVersion), false, out RetCodes _);
        }

        /// <summary>
        /// Returns the display string for the status of the request.
        /// </summary>
        public string GetLocalizedStatusString() {
            // Unknown and any unlisted value fall through to the generic unknown text.
            if(Status == PendingRequestStatus.Pending) {
                return Resources.PSPendingRequest_Status_Pending;
            } else if(Status == PendingRequestStatus.CertIssued) {
                return Resources.PSPendingRequest_Status_CertIssued;
            } else if(Status == PendingRequestStatus.Completed) {
                return Resources.PSPendingRequest_Status_Completed;
            }
            return Resources.Unknown_Masculinum;
        }

        /// <summary>
        /// Contains issued certificate sideloading data
        /// </summary>
        public class CertificateSideLoadingData {
            public CertificateSideLoadingData(byte[] skid) {
                this.RequiredSKID = skid;
            }

            /// <summary>
            /// Issued certificate's SubjectKeyIdentifier
            /// </summary>
            public byte[] RequiredSKID { get; private set; }
        }

        public class CertificateInfo {
            public CertificateInfo(TElX509Certificate cert) {
                this.SetFromCertificate(cert);
            }

            public string SerialHEX { get; set; }
            public string CommonName { get; set; }
            [JsonIgnore] public bool CommonNameUsesB32Encoding { get; set; } = false;
            public CertificateType CertType { get; set; }
            public bool? MultiYear { get; set; } = null;

            public void SetFromCertificate(TElX509Certificate cert) {
                if(cert == null) {
                    // A null certificate clears serial and common name but leaves CertType and
                    // MultiYear unchanged.
                    this.SerialHEX = this.CommonName = null;
                    return;
                }

                // SerialNumber bytes in their stored order as uppercase hex without separators.
                // For example, bytes 0x0A 0x1B give "0A1B".
                this.SerialHEX = BitConverter.ToString(cert.SerialNumber).Replace(@"-", @"");
                this.CommonName = cert.SubjectName.CommonName;
            }
        }

        /// <summary>
        /// The numeric values are persisted through JSON, so existing members must keep their
        /// numbers. Zero is not defined.
        /// </summary>
        public enum TargetStorage {
            /// <summary>
            ///     Request should be processed into a local, PFX file
            /// </summary>
            Local = 1,
            /// <summary>
            ///     Request should be processed into an INSPIRE enrolled device by Post Signum (Non-Q PIN4 and Q PIN5 devices)
            /// </summary>
            [Obsolete] Bluetooth = 2,
            /// <summary>
            ///     (MojeID token) Request should be processed into a mojeID card present in a card reader with the option of Non-Qualified PIN
            /// </summary>
            NonQSCD = 3,
            /// <summary>
            ///     (MojeID token) Request should be processed into a mojeID card present in a card reader with the option of Qualified PIN
            /// </summary>
            QSCD = 4,
            /// <summary>
            /// Request should be processed into an HSM
            /// </summary>
            HSM = 5,
        }

        public enum PendingRequestType {
            /// <summary>
            /// A cert request (ie - processed and retrieved from a CA)
            /// </summary>
            New = 1,
            /// <summary>
            /// A cert renewal request (ie - processed and retrieved from a CA)
            /// </summary>
            Renewal = 2,
        }

        /// <summary>
        /// Unknown is 0, the default for a new instance and for JSON that has no status.
        /// </summary>
        public enum PendingRequestStatus {
            Unknown, 
            /// <summary>
            ///     The request is actively pending and has been given a RequestID but certificate has not been issued
            /// </summary>
            Pending,
            /// <summary>
            ///     The request has had a matching certificate issued but has yet to be completed/confirmed and removed locally
            /// </summary>
            CertIssued,
            /// <summary>
            ///     The request has completed, but the user chose not to remove the request entry locally
            /// </summary>
            Completed,
        }

        public enum CertificateType {
            Unknown, 
            /// <summary>
            ///     Qualified Certificate for Electronic Seal (QSCD)
            /// </summary>
            QCAP, 
            /// <summary>
            ///     Qualified certificate for electronic seal with server-signing key pair (Remote QSCD/QSealC)
            /// </summary>
            QCAS,
            /// <summary>
            ///     Verification Certificate for Advanced electronic seal with asymmetric key pair
            /// </summary>
            VCAP 
        }
    }
}
