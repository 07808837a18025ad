/*
 * Serves localized texts and three boolean flags from the assembly's embedded resources, with one
 * static property per resource key. Each property reads the shared ResourceManager getter, which
 * builds the manager on first use and then returns the stored instance. It asks that manager for
 * the entry whose key equals the property's name, passing the resourceCulture field as the
 * culture. Text entries come back through GetString, and the flag entries come through GetObject
 * followed by an unboxing cast to bool. No property keeps a copy of its value, so every read
 * repeats the lookup and reflects the culture in effect at that moment; no call has to come first
 * before any property is read.
 */
namespace QuameLor.Core.Properties {
    // The other half of the strongly-typed resource class (Resources.Designer.cs): the resource manager,
    // the culture field that its properties pass, and the resources the code reads that it does not declare.
    // The texts are in Properties/Resources.resx.
    public partial class Resources {
        
        /// <summary>
        /// Static, so one manager serves every thread and every property of this class. It stays
        /// null until the ResourceManager getter first runs and fills it. Properties reach it
        /// through that getter rather than through this field, so whichever resource is read first,
        /// the manager exists before GetString or GetObject runs.
        /// </summary>
        private static global::System.Resources.ResourceManager resourceMan;
        
        /// <summary>
        /// Culture handed to every lookup in this class. While it is null, the manager resolves the
        /// culture on each call from CultureInfo.CurrentUICulture of the calling thread, so two
        /// threads with different UI cultures can get different texts from the same property. Once
        /// it holds a culture, that culture applies to all properties alike. Setting it to
        /// CultureInfo.InvariantCulture sends lookups straight to the neutral resources.
        /// </summary>
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        /// <summary>
        /// Public, so other code can also fetch a key that has no property here by calling
        /// GetString or GetObject on the returned manager. Such direct calls supply their own
        /// culture argument and are not bound to resourceCulture.
        /// </summary>
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                // ReferenceEquals compares the stored reference itself, so this is a plain null
                // test that no operator overload can change. Only a null field leads to
                // construction; when the field is already set, the getter skips straight to the
                // return.
                if (object.ReferenceEquals(resourceMan, null)) {
                    // The base name must equal the manifest name of the embedded compiled resx,
                    // without its .resources suffix. On a mismatch, for example after the
                    // namespace or the file is renamed without updating this string, construction
                    // still succeeds, but the first lookup throws
                    // MissingManifestResourceException. Culture-specific satellite assemblies are
                    // searched relative to the assembly of this class, which is passed as the
                    // second argument.
                    resourceMan = new global::System.Resources.ResourceManager("QuameLor.Core.Properties.Resources", typeof(Resources).Assembly);
                }
                // A call that finds the field already set returns that instance. This means the
                // manager's internal cache of loaded resource sets is shared by every property:
                // the first lookup in a given culture loads that culture's set, and later lookups
                // in the same culture reuse it.
                return resourceMan;
            }
        }
        
        /// <summary>
        /// Each string property passes its own name as the key, so renaming the property without
        /// renaming the resx entry, or the reverse, breaks the link. Keys are matched
        /// case-sensitively unless IgnoreCase is turned on for the manager. A key that is absent
        /// from every culture yields null rather than an exception, so callers see a missing entry
        /// only as a null string.
        /// </summary>
        public static string ATTRIBUTE_CHECK_LICENSE {
            get {
                // Lookup walks the culture chain. With resourceCulture null and a current UI
                // culture of de-AT, this call searches the de-AT satellite, then de, then the
                // neutral resources in the main assembly, and returns the first entry it finds. An
                // entry that exists but does not hold a string makes GetString throw
                // InvalidOperationException instead of returning a value.
                return ResourceManager.GetString("ATTRIBUTE_CHECK_LICENSE", resourceCulture);
            }
        }
        
        /// <summary>
        /// The stored text comes back exactly as stored: the getter neither trims nor formats it.
        /// If the entry holds placeholders, filling them is left to whoever reads the property.
        /// </summary>
        public static string ATTRIBUTE_ENVIRONMENT {
            get {
                return ResourceManager.GetString("ATTRIBUTE_ENVIRONMENT", resourceCulture);
            }
        }
        
        public static string ATTRIBUTE_EXPIRATION {
            get {
                return ResourceManager.GetString("ATTRIBUTE_EXPIRATION", resourceCulture);
            }
        }
        
        public static string ATTRIBUTE_HSM_CERTIFICATES_MANAGEMENT {
            get {
                return ResourceManager.GetString("ATTRIBUTE_HSM_CERTIFICATES_MANAGEMENT", resourceCulture);
            }
        }
        
        /// <summary>
        /// Reading any property before the neutral resources can be found throws
        /// MissingManifestResourceException from GetString, not null. This fails the same way for
        /// every key, so one failing property usually means all of them will fail.
        /// </summary>
        public static string ATTRIBUTE_INSTALL_DIR {
            get {
                return ResourceManager.GetString("ATTRIBUTE_INSTALL_DIR", resourceCulture);
            }
        }
        
        public static string ATTRIBUTE_LIC_CERT_VALID_TO {
            get {
                return ResourceManager.GetString("ATTRIBUTE_LIC_CERT_VALID_TO", resourceCulture);
            }
        }
        
        public static string ATTRIBUTE_LICENCED_FOR {
            get {
                return ResourceManager.GetString("ATTRIBUTE_LICENCED_FOR", resourceCulture);
            }
        }
        
        public static string ATTRIBUTE_LOGGING {
            get {
                return ResourceManager.GetString("ATTRIBUTE_LOGGING", resourceCulture);
            }
        }
        
        public static string ATTRIBUTE_MAX_REQUEST_LENGTH {
            get {
                return ResourceManager.GetString("ATTRIBUTE_MAX_REQUEST_LENGTH", resourceCulture);
            }
        }
        
        public static string ATTRIBUTE_PRODUCT {
            get {
                return ResourceManager.GetString("ATTRIBUTE_PRODUCT", resourceCulture);
            }
        }
        
        public static string ATTRIBUTE_REMOTE_SIGNING {
            get {
                return ResourceManager.GetString("ATTRIBUTE_REMOTE_SIGNING", resourceCulture);
            }
        }
        
        public static string ATTRIBUTE_WS_VERSION {
            get {
                return ResourceManager.GetString("ATTRIBUTE_WS_VERSION", resourceCulture);
            }
        }
        
        /// <summary>
        /// WS_VERSION and WS_VERSION_OLD are separate entries, and reading one never consults the
        /// other. Fallback also works per key: a culture that defines only ATTRIBUTE_WS_VERSION
        /// returns its own text for that key, while this key falls back to the neutral value.
        /// </summary>
        public static string ATTRIBUTE_WS_VERSION_OLD {
            get {
                return ResourceManager.GetString("ATTRIBUTE_WS_VERSION_OLD", resourceCulture);
            }
        }
        
        /// <summary>
        /// Every read repeats the lookup through the manager instead of keeping a copy. A caller
        /// that stores the returned string keeps the text of the culture that was in effect at that
        /// moment, even if the UI culture changes later.
        /// </summary>
        public static string BtnApply {
            get {
                return ResourceManager.GetString("BtnApply", resourceCulture);
            }
        }
        
        /// <summary>
        /// Because fallback runs separately for each key, a partly translated satellite can mix
        /// languages across related captions. If a cs satellite defines BtnOK but not BtnCancel, a
        /// cs UI shows the Czech OK text next to the neutral Cancel text.
        /// </summary>
        public static string BtnCancel {
            get {
                return ResourceManager.GetString("BtnCancel", resourceCulture);
            }
        }
        
        public static string BtnClose {
            get {
                return ResourceManager.GetString("BtnClose", resourceCulture);
            }
        }
        
        public static string BtnDismiss {
            get {
                return ResourceManager.GetString("BtnDismiss", resourceCulture);
            }
        }
        
        public static string BtnOK {
            get {
                return ResourceManager.GetString("BtnOK", resourceCulture);
            }
        }
        
        public static string BtnRegister {
            get {
                return ResourceManager.GetString("BtnRegister", resourceCulture);
            }
        }
        
        public static string BtnSignUp {
            get {
                return ResourceManager.GetString("BtnSignUp", resourceCulture);
            }
        }
        
        public static string Cert_Status_Expired {
            get {
                return ResourceManager.GetString("Cert_Status_Expired", resourceCulture);
            }
        }
        
        public static string CertDlg_Caption_Resolving {
            get {
                return ResourceManager.GetString("CertDlg_Caption_Resolving", resourceCulture);
            }
        }
        
        public static string CertDlg_Column_Filter_WithVersion {
            get {
                return ResourceManager.GetString("CertDlg_Column_Filter_WithVersion", resourceCulture);
            }
        }
        
        public static string CertDlg_Details_Title {
            get {
                return ResourceManager.GetString("CertDlg_Details_Title", resourceCulture);
            }
        }
        
        public static string CertDlg_ExceptionInMouseDoubleClick {
            get {
                return ResourceManager.GetString("CertDlg_ExceptionInMouseDoubleClick", resourceCulture);
            }
        }
        
        public static string CertDlg_Filter_Active {
            get {
                return ResourceManager.GetString("CertDlg_Filter_Active", resourceCulture);
            }
        }
        
        public static string CertDlg_ItemTagIsTElX509Certificate {
            get {
                return ResourceManager.GetString("CertDlg_ItemTagIsTElX509Certificate", resourceCulture);
            }
        }
        
        public static string CertDlg_OnlySomeCertTypesShown {
            get {
                return ResourceManager.GetString("CertDlg_OnlySomeCertTypesShown", resourceCulture);
            }
        }
        
        /// <summary>
        /// Each suffixed variant here is a key of its own, separate from its unsuffixed partner.
        /// This class never chooses between the two; the caller picks the property, and each entry
        /// is translated and falls back on its own.
        /// </summary>
        public static string CertDlg_OnlySomeCertTypesShown_NoHSM {
            get {
                return ResourceManager.GetString("CertDlg_OnlySomeCertTypesShown_NoHSM", resourceCulture);
            }
        }
        
        public static string CertDlg_PublicOnly {
            get {
                return ResourceManager.GetString("CertDlg_PublicOnly", resourceCulture);
            }
        }
        
        public static string CertDlg_PublicOnly_NoHSM {
            get {
                return ResourceManager.GetString("CertDlg_PublicOnly_NoHSM", resourceCulture);
            }
        }
        
        public static string CertDlg_QualifiedSealsOnly {
            get {
                return ResourceManager.GetString("CertDlg_QualifiedSealsOnly", resourceCulture);
            }
        }
        
        public static string CertDlg_QualifiedSealsOnly_NoHSM {
            get {
                return ResourceManager.GetString("CertDlg_QualifiedSealsOnly_NoHSM", resourceCulture);
            }
        }
        
        public static string CertDlg_QualifiedSigningOnly {
            get {
                return ResourceManager.GetString("CertDlg_QualifiedSigningOnly", resourceCulture);
            }
        }
        
        public static string CertDlg_QualifiedSigningOnly_NoHSM {
            get {
                return ResourceManager.GetString("CertDlg_QualifiedSigningOnly_NoHSM", resourceCulture);
            }
        }
        
        public static string CertDlg_Reason_Custom {
            get {
                return ResourceManager.GetString("CertDlg_Reason_Custom", resourceCulture);
            }
        }
        
        public static string CertDlg_Resolving_Windows {
            get {
                return ResourceManager.GetString("CertDlg_Resolving_Windows", resourceCulture);
            }
        }
        
        public static string CertDlg_Storage_HSM {
            get {
                return ResourceManager.GetString("CertDlg_Storage_HSM", resourceCulture);
            }
        }
        
        public static string CertDlg_Storage_Keychain602 {
            get {
                return ResourceManager.GetString("CertDlg_Storage_Keychain602", resourceCulture);
            }
        }
        
        public static string CertDlg_Title_SigningProfile {
            get {
                return ResourceManager.GetString("CertDlg_Title_SigningProfile", resourceCulture);
            }
        }
        
        /// <summary>
        /// The entry must hold a boolean value, because GetObject returns it boxed and the cast
        /// unboxes it. A key missing from every culture makes GetObject return null, and unboxing
        /// null throws NullReferenceException. An entry stored as another type, such as the string
        /// "True", throws InvalidCastException instead.
        /// </summary>
        public static bool CertificateSuitableDefaultLogo {
            get {
                return ((bool)(ResourceManager.GetObject("CertificateSuitableDefaultLogo", resourceCulture)));
            }
        }
        
        /// <summary>
        /// Log variants, marked by the _Log suffix, go through the same culture chain as their
        /// display counterparts. A log line therefore follows the UI language unless
        /// resourceCulture is set or the satellite lacks that key, in which case it falls back to
        /// the neutral text.
        /// </summary>
        public static string CertNotAvailableGenericHardwareStorage_Log {
            get {
                return ResourceManager.GetString("CertNotAvailableGenericHardwareStorage_Log", resourceCulture);
            }
        }
        
        public static string CertNotAvailableRegularToken_Log {
            get {
                return ResourceManager.GetString("CertNotAvailableRegularToken_Log", resourceCulture);
            }
        }
        
        public static string CertProperties_Storage_HSM {
            get {
                return ResourceManager.GetString("CertProperties_Storage_HSM", resourceCulture);
            }
        }
        
        public static string CertProperties_Storage_Token {
            get {
                return ResourceManager.GetString("CertProperties_Storage_Token", resourceCulture);
            }
        }
        
        public static string CertProperties_Storage_Windows {
            get {
                return ResourceManager.GetString("CertProperties_Storage_Windows", resourceCulture);
            }
        }
        
        public static string CheckMark {
            get {
                return ResourceManager.GetString("CheckMark", resourceCulture);
            }
        }
        
        public static string COMP_NAME {
            get {
                return ResourceManager.GetString("COMP_NAME", resourceCulture);
            }
        }
        
        public static string EditLoginDlg_Label_Edit {
            get {
                return ResourceManager.GetString("EditLoginDlg_Label_Edit", resourceCulture);
            }
        }
        
        public static string EditLoginDlg_Title_Edit {
            get {
                return ResourceManager.GetString("EditLoginDlg_Title_Edit", resourceCulture);
            }
        }
        
        public static string EmptySignatureFieldInfo_ToString {
            get {
                return ResourceManager.GetString("EmptySignatureFieldInfo_ToString", resourceCulture);
            }
        }
        
        /// <summary>
        /// Like every other property, this one needs the resources to be reachable. If the neutral
        /// resources are missing, even the text meant for reporting an error throws
        /// MissingManifestResourceException when read.
        /// </summary>
        public static string Error {
            get {
                return ResourceManager.GetString("Error", resourceCulture);
            }
        }
        
        public static string Error_CertDlg_EmptyTag {
            get {
                return ResourceManager.GetString("Error_CertDlg_EmptyTag", resourceCulture);
            }
        }
        
        public static string Error_CertDlg_EmptyTag_Log {
            get {
                return ResourceManager.GetString("Error_CertDlg_EmptyTag_Log", resourceCulture);
            }
        }
        
        public static string Error_CertificateProcessing {
            get {
                return ResourceManager.GetString("Error_CertificateProcessing", resourceCulture);
            }
        }
        
        public static string Error_CertificateProcessing_Detail {
            get {
                return ResourceManager.GetString("Error_CertificateProcessing_Detail", resourceCulture);
            }
        }
        
        public static string Error_CertKeyTooShort_Detail {
            get {
                return ResourceManager.GetString("Error_CertKeyTooShort_Detail", resourceCulture);
            }
        }
        
        public static string Error_CoreNotInitialized {
            get {
                return ResourceManager.GetString("Error_CoreNotInitialized", resourceCulture);
            }
        }
        
        public static string Error_DisplayCertList {
            get {
                return ResourceManager.GetString("Error_DisplayCertList", resourceCulture);
            }
        }
        
        public static string Error_EditLogin_FailedToAddNew {
            get {
                return ResourceManager.GetString("Error_EditLogin_FailedToAddNew", resourceCulture);
            }
        }
        
        public static string Error_EditLogin_FailedToChangeType {
            get {
                return ResourceManager.GetString("Error_EditLogin_FailedToChangeType", resourceCulture);
            }
        }
        
        public static string Error_EditLogin_FailedToStoreChangesToCurrent {
            get {
                return ResourceManager.GetString("Error_EditLogin_FailedToStoreChangesToCurrent", resourceCulture);
            }
        }
        
        public static string Error_eToken_Settings_ShowNoNewCertsMessage_Registry_Set {
            get {
                return ResourceManager.GetString("Error_eToken_Settings_ShowNoNewCertsMessage_Registry_Set", resourceCulture);
            }
        }
        
        public static string Error_FF_NoOrganizationSelected {
            get {
                return ResourceManager.GetString("Error_FF_NoOrganizationSelected", resourceCulture);
            }
        }
        
        public static string Error_FF_NoSDKUrl {
            get {
                return ResourceManager.GetString("Error_FF_NoSDKUrl", resourceCulture);
            }
        }
        
        public static string Error_FileIsReadOnly {
            get {
                return ResourceManager.GetString("Error_FileIsReadOnly", resourceCulture);
            }
        }
        
        public static string Error_FileIsReadOnly_FilePath {
            get {
                return ResourceManager.GetString("Error_FileIsReadOnly_FilePath", resourceCulture);
            }
        }
        
        public static string Error_Import {
            get {
                return ResourceManager.GetString("Error_Import", resourceCulture);
            }
        }
        
        public static string Error_Keychain602_Settings_AlreadyRunning_Registry_Set {
            get {
                return ResourceManager.GetString("Error_Keychain602_Settings_AlreadyRunning_Registry_Set", resourceCulture);
            }
        }
        
        public static string Error_Keychain602_Settings_AutoLogin_Registry_Set {
            get {
                return ResourceManager.GetString("Error_Keychain602_Settings_AutoLogin_Registry_Set", resourceCulture);
            }
        }
        
        public static string Error_Keychain602_Settings_Startup_Registry_Remove {
            get {
                return ResourceManager.GetString("Error_Keychain602_Settings_Startup_Registry_Remove", resourceCulture);
            }
        }
        
        public static string Error_Keychain602_Settings_Startup_Registry_Set {
            get {
                return ResourceManager.GetString("Error_Keychain602_Settings_Startup_Registry_Set", resourceCulture);
            }
        }
        
        public static string Error_Login_Denied {
            get {
                return ResourceManager.GetString("Error_Login_Denied", resourceCulture);
            }
        }
        
        /// <summary>
        /// The empty-response and null-response texts below are distinct keys with separate
        /// entries, so each can be worded and translated independently. Reading one has no effect
        /// on the other.
        /// </summary>
        public static string Error_Login_EmptyResponse {
            get {
                return ResourceManager.GetString("Error_Login_EmptyResponse", resourceCulture);
            }
        }
        
        public static string Error_Login_NullResponse {
            get {
                return ResourceManager.GetString("Error_Login_NullResponse", resourceCulture);
            }
        }
        
        public static string Error_Login_OAuth_MSAL {
            get {
                return ResourceManager.GetString("Error_Login_OAuth_MSAL", resourceCulture);
            }
        }
        
        public static string Error_Login_ProcessResponse {
            get {
                return ResourceManager.GetString("Error_Login_ProcessResponse", resourceCulture);
            }
        }
        
        public static string Error_Login_Unauthorized {
            get {
                return ResourceManager.GetString("Error_Login_Unauthorized", resourceCulture);
            }
        }
        
        public static string Error_MSAL_InvalidClient {
            get {
                return ResourceManager.GetString("Error_MSAL_InvalidClient", resourceCulture);
            }
        }
        
        public static string Error_MSAL_OAuthCancelled {
            get {
                return ResourceManager.GetString("Error_MSAL_OAuthCancelled", resourceCulture);
            }
        }
        
        public static string Error_NoDefaultApplication {
            get {
                return ResourceManager.GetString("Error_NoDefaultApplication", resourceCulture);
            }
        }
        
        public static string Error_OpenFile_Exception {
            get {
                return ResourceManager.GetString("Error_OpenFile_Exception", resourceCulture);
            }
        }
        
        public static string Error_OpenKeychain_Import {
            get {
                return ResourceManager.GetString("Error_OpenKeychain_Import", resourceCulture);
            }
        }
        
        public static string Error_Proxy_InvalidURL {
            get {
                return ResourceManager.GetString("Error_Proxy_InvalidURL", resourceCulture);
            }
        }
        
        public static string Error_Proxy_SettingError {
            get {
                return ResourceManager.GetString("Error_Proxy_SettingError", resourceCulture);
            }
        }
        
        public static string Error_Quadavik_Start {
            get {
                return ResourceManager.GetString("Error_Quadavik_Start", resourceCulture);
            }
        }
        
        public static string Error_Registry_Save {
            get {
                return ResourceManager.GetString("Error_Registry_Save", resourceCulture);
            }
        }
        
        public static string Error_SelectedCertNull {
            get {
                return ResourceManager.GetString("Error_SelectedCertNull", resourceCulture);
            }
        }
        
        public static string Error_Sign_CertificateMissingInProfile {
            get {
                return ResourceManager.GetString("Error_Sign_CertificateMissingInProfile", resourceCulture);
            }
        }
        
        public static string Error_Sign_ProfileCertificateNotSet {
            get {
                return ResourceManager.GetString("Error_Sign_ProfileCertificateNotSet", resourceCulture);
            }
        }
        
        public static string Error_SignDataPreview {
            get {
                return ResourceManager.GetString("Error_SignDataPreview", resourceCulture);
            }
        }
        
        public static string Error_SigningProfile_DataDirectory_IdNotSet {
            get {
                return ResourceManager.GetString("Error_SigningProfile_DataDirectory_IdNotSet", resourceCulture);
            }
        }
        
        public static string Error_SigningProfile_DownloadedImage_StorageError {
            get {
                return ResourceManager.GetString("Error_SigningProfile_DownloadedImage_StorageError", resourceCulture);
            }
        }
        
        public static string Error_SigningProfile_DownloadingImageFailure {
            get {
                return ResourceManager.GetString("Error_SigningProfile_DownloadingImageFailure", resourceCulture);
            }
        }
        
        public static string Error_SigningProfile_ResolveCert_HSM {
            get {
                return ResourceManager.GetString("Error_SigningProfile_ResolveCert_HSM", resourceCulture);
            }
        }
        
        public static string Error_StartEToken {
            get {
                return ResourceManager.GetString("Error_StartEToken", resourceCulture);
            }
        }
        
        public static string Error_SystemCertInfo_ErrorCode {
            get {
                return ResourceManager.GetString("Error_SystemCertInfo_ErrorCode", resourceCulture);
            }
        }
        
        public static string Error_TargetDirectoryExists {
            get {
                return ResourceManager.GetString("Error_TargetDirectoryExists", resourceCulture);
            }
        }
        
        public static string Error_Timeout {
            get {
                return ResourceManager.GetString("Error_Timeout", resourceCulture);
            }
        }
        
        public static string Error_Title_Login {
            get {
                return ResourceManager.GetString("Error_Title_Login", resourceCulture);
            }
        }
        
        public static string Error_UpdateLinkNotSet {
            get {
                return ResourceManager.GetString("Error_UpdateLinkNotSet", resourceCulture);
            }
        }
        
        public static string Error_WebAPI_Document_Download {
            get {
                return ResourceManager.GetString("Error_WebAPI_Document_Download", resourceCulture);
            }
        }
        
        public static string FileDialog_Images {
            get {
                return ResourceManager.GetString("FileDialog_Images", resourceCulture);
            }
        }
        
        public static string FileDialog_PKCS12 {
            get {
                return ResourceManager.GetString("FileDialog_PKCS12", resourceCulture);
            }
        }
        
        public static string FileDialog_Title_Open_SelectCertificate {
            get {
                return ResourceManager.GetString("FileDialog_Title_Open_SelectCertificate", resourceCulture);
            }
        }
        
        /// <summary>
        /// The date and time pattern is itself a resource, so it can differ for each UI culture;
        /// the getter applies no formatting. If the entry is missing, the property returns null.
        /// DateTime.ToString treats a null format as the general pattern, whereas string.Format
        /// throws ArgumentNullException on a null format string, so the outcome depends on how the
        /// value is used.
        /// </summary>
        public static string Format_DateTime {
            get {
                return ResourceManager.GetString("Format_DateTime", resourceCulture);
            }
        }
        
        public static string Format_DateTime_atHM {
            get {
                return ResourceManager.GetString("Format_DateTime_atHM", resourceCulture);
            }
        }
        
        public static string Format_DateTime_HM {
            get {
                return ResourceManager.GetString("Format_DateTime_HM", resourceCulture);
            }
        }
        
        public static string Format_DateTime_HMS {
            get {
                return ResourceManager.GetString("Format_DateTime_HMS", resourceCulture);
            }
        }
        
        public static string HSM_AuthMode_602Key {
            get {
                return ResourceManager.GetString("HSM_AuthMode_602Key", resourceCulture);
            }
        }
        
        public static string HSM_AuthMode_PIN {
            get {
                return ResourceManager.GetString("HSM_AuthMode_PIN", resourceCulture);
            }
        }
        
        public static string HSM_CertStatus_Disabled {
            get {
                return ResourceManager.GetString("HSM_CertStatus_Disabled", resourceCulture);
            }
        }
        
        public static string HSM_CertStatus_Enabled {
            get {
                return ResourceManager.GetString("HSM_CertStatus_Enabled", resourceCulture);
            }
        }
        
        public static string HSM_CertStatus_NotOnList {
            get {
                return ResourceManager.GetString("HSM_CertStatus_NotOnList", resourceCulture);
            }
        }
        
        public static string HSM_CertStatus_Revoked {
            get {
                return ResourceManager.GetString("HSM_CertStatus_Revoked", resourceCulture);
            }
        }
        
        public static string Information {
            get {
                return ResourceManager.GetString("Information", resourceCulture);
            }
        }
        
        public static string Login_OAuth {
            get {
                return ResourceManager.GetString("Login_OAuth", resourceCulture);
            }
        }
        
        public static string Login_OAuth_MSEntra {
            get {
                return ResourceManager.GetString("Login_OAuth_MSEntra", resourceCulture);
            }
        }
        
        public static string Login_Other {
            get {
                return ResourceManager.GetString("Login_Other", resourceCulture);
            }
        }
        
        public static string Login_Type_602ID {
            get {
                return ResourceManager.GetString("Login_Type_602ID", resourceCulture);
            }
        }
        
        public static string Login_Type_Company {
            get {
                return ResourceManager.GetString("Login_Type_Company", resourceCulture);
            }
        }
        
        public static string Login_Type_OAuth {
            get {
                return ResourceManager.GetString("Login_Type_OAuth", resourceCulture);
            }
        }
        
        public static string Login_Type_Sofa {
            get {
                return ResourceManager.GetString("Login_Type_Sofa", resourceCulture);
            }
        }
        
        public static string Message {
            get {
                return ResourceManager.GetString("Message", resourceCulture);
            }
        }
        
        public static string Message_Downloading {
            get {
                return ResourceManager.GetString("Message_Downloading", resourceCulture);
            }
        }
        
        public static string Message_NewVersion_Downloaded {
            get {
                return ResourceManager.GetString("Message_NewVersion_Downloaded", resourceCulture);
            }
        }
        
        public static string Message_Wait_SigningProfile_DownloadingImage {
            get {
                return ResourceManager.GetString("Message_Wait_SigningProfile_DownloadingImage", resourceCulture);
            }
        }
        
        /// <summary>
        /// GetObject receives resourceCulture like the text lookups do, so a satellite that defines
        /// this key can give the flag a different value for its culture. For example, the neutral
        /// resources might hold true while a de satellite holds false, and a German UI culture
        /// would then read false.
        /// </summary>
        public static bool NativeHSMSuitableLogo {
            get {
                return ((bool)(ResourceManager.GetObject("NativeHSMSuitableLogo", resourceCulture)));
            }
        }
        
        public static string NewVersion_Current {
            get {
                return ResourceManager.GetString("NewVersion_Current", resourceCulture);
            }
        }
        
        /// <summary>
        /// The address is plain resource text. No parsing or validation as a URI happens here, and
        /// because it is resolved through the culture chain, a satellite that defines this key can
        /// return a different address for its culture.
        /// </summary>
        public static string NewVersion_DownloadURI_eToken {
            get {
                return ResourceManager.GetString("NewVersion_DownloadURI_eToken", resourceCulture);
            }
        }
        
        public static string NewVersion_DownloadURI_Signer {
            get {
                return ResourceManager.GetString("NewVersion_DownloadURI_Signer", resourceCulture);
            }
        }
        
        /// <summary>
        /// Held and returned as text. The getter performs no numeric conversion, so any arithmetic
        /// on the size needs a parse that also copes with a null result.
        /// </summary>
        public static string NewVersion_InstallerSize {
            get {
                return ResourceManager.GetString("NewVersion_InstallerSize", resourceCulture);
            }
        }
        
        public static string NewVersion_New {
            get {
                return ResourceManager.GetString("NewVersion_New", resourceCulture);
            }
        }
        
        public static string NewVersion_NoChangeList {
            get {
                return ResourceManager.GetString("NewVersion_NoChangeList", resourceCulture);
            }
        }
        
        /// <summary>
        /// Short words such as this one are fetched like any other text, and their translation
        /// follows the UI culture. A missing entry returns null, which string concatenation treats
        /// as empty, but calling a method on the result would throw NullReferenceException.
        /// </summary>
        public static string No {
            get {
                return ResourceManager.GetString("No", resourceCulture);
            }
        }
        
        public static string NotAQualifiedCertificate {
            get {
                return ResourceManager.GetString("NotAQualifiedCertificate", resourceCulture);
            }
        }
        
        public static string NotRegistered_NoAccount {
            get {
                return ResourceManager.GetString("NotRegistered_NoAccount", resourceCulture);
            }
        }
        
        public static string NotRegistered_NonQS {
            get {
                return ResourceManager.GetString("NotRegistered_NonQS", resourceCulture);
            }
        }
        
        public static string PanelWait_InProgress {
            get {
                return ResourceManager.GetString("PanelWait_InProgress", resourceCulture);
            }
        }
        
        public static string PostSignum_RequestType_New {
            get {
                return ResourceManager.GetString("PostSignum_RequestType_New", resourceCulture);
            }
        }
        
        public static string PostSignum_RequestType_Renewal {
            get {
                return ResourceManager.GetString("PostSignum_RequestType_Renewal", resourceCulture);
            }
        }
        
        public static string PostSignum_Type_QCAP {
            get {
                return ResourceManager.GetString("PostSignum_Type_QCAP", resourceCulture);
            }
        }
        
        public static string PostSignum_Type_QCAS {
            get {
                return ResourceManager.GetString("PostSignum_Type_QCAS", resourceCulture);
            }
        }
        
        public static string PostSignum_Type_VCAP {
            get {
                return ResourceManager.GetString("PostSignum_Type_VCAP", resourceCulture);
            }
        }
        
        public static string Prompt_MSI_ProceedWithInstall {
            get {
                return ResourceManager.GetString("Prompt_MSI_ProceedWithInstall", resourceCulture);
            }
        }
        
        /// <summary>
        /// These two entries are resolved through the same culture chain as display text. A
        /// satellite defining either key would therefore change the value returned for that
        /// culture, and the getter does not validate the value in any way.
        /// </summary>
        public static string PROVIDERS_XML_ELEMENT {
            get {
                return ResourceManager.GetString("PROVIDERS_XML_ELEMENT", resourceCulture);
            }
        }
        
        public static string PROVIDERS_XML_ROOT {
            get {
                return ResourceManager.GetString("PROVIDERS_XML_ROOT", resourceCulture);
            }
        }
        
        public static string PSPendingRequest_Status_CertIssued {
            get {
                return ResourceManager.GetString("PSPendingRequest_Status_CertIssued", resourceCulture);
            }
        }
        
        public static string PSPendingRequest_Status_Completed {
            get {
                return ResourceManager.GetString("PSPendingRequest_Status_Completed", resourceCulture);
            }
        }
        
        public static string PSPendingRequest_Status_Pending {
            get {
                return ResourceManager.GetString("PSPendingRequest_Status_Pending", resourceCulture);
            }
        }
        
        public static string QualifiedCertType_Seal {
            get {
                return ResourceManager.GetString("QualifiedCertType_Seal", resourceCulture);
            }
        }
        
        public static string QualifiedCertType_Sign {
            get {
                return ResourceManager.GetString("QualifiedCertType_Sign", resourceCulture);
            }
        }
        
        public static string QualifiedCertType_Web {
            get {
                return ResourceManager.GetString("QualifiedCertType_Web", resourceCulture);
            }
        }
        
        public static string Rel_profile_desc {
            get {
                return ResourceManager.GetString("Rel_profile_desc", resourceCulture);
            }
        }
        
        /// <summary>
        /// Each read of this flag repeats the GetObject call and the unboxing cast; nothing is
        /// stored between reads. A value read once at startup will not follow a later change of UI
        /// culture unless it is read again.
        /// </summary>
        public static bool RemoteCredentialsCertificateLogo {
            get {
                return ((bool)(ResourceManager.GetObject("RemoteCredentialsCertificateLogo", resourceCulture)));
            }
        }
        
        public static string Request {
            get {
                return ResourceManager.GetString("Request", resourceCulture);
            }
        }
        
        /// <summary>
        /// Stored as a resource string like the other texts, so the address can be overridden per
        /// culture by a satellite. It is returned without any check that it is a well-formed URL.
        /// </summary>
        public static string Request_Company_URL_Asmx {
            get {
                return ResourceManager.GetString("Request_Company_URL_Asmx", resourceCulture);
            }
        }
        
        public static string Request_OpenDownloadPage {
            get {
                return ResourceManager.GetString("Request_OpenDownloadPage", resourceCulture);
            }
        }
        
        public static string SDK_DATA_FOUND_ENVIRONMENT {
            get {
                return ResourceManager.GetString("SDK_DATA_FOUND_ENVIRONMENT", resourceCulture);
            }
        }
        
        public static string SDK_DATA_FOUND_HSM_MGMT {
            get {
                return ResourceManager.GetString("SDK_DATA_FOUND_HSM_MGMT", resourceCulture);
            }
        }
        
        public static string SDK_DATA_FOUND_LOGGING {
            get {
                return ResourceManager.GetString("SDK_DATA_FOUND_LOGGING", resourceCulture);
            }
        }
        
        public static string SDK_DATA_FOUND_REMOTE_SIGNING {
            get {
                return ResourceManager.GetString("SDK_DATA_FOUND_REMOTE_SIGNING", resourceCulture);
            }
        }
        
        /// <summary>
        /// Each WSCheck entry is an independent key. Which one is shown is decided by the code that
        /// reads these properties, and each entry falls back to the neutral text on its own when a
        /// culture does not define it.
        /// </summary>
        public static string Settings_Login_WSCheck_200_FormFlow {
            get {
                return ResourceManager.GetString("Settings_Login_WSCheck_200_FormFlow", resourceCulture);
            }
        }
        
        public static string Settings_Login_WSCheck_200_Name {
            get {
                return ResourceManager.GetString("Settings_Login_WSCheck_200_Name", resourceCulture);
            }
        }
        
        public static string Settings_Login_WSCheck_401 {
            get {
                return ResourceManager.GetString("Settings_Login_WSCheck_401", resourceCulture);
            }
        }
        
        public static string Settings_Login_WSCheck_404 {
            get {
                return ResourceManager.GetString("Settings_Login_WSCheck_404", resourceCulture);
            }
        }
        
        public static string Settings_Login_WSCheck_500 {
            get {
                return ResourceManager.GetString("Settings_Login_WSCheck_500", resourceCulture);
            }
        }
        
        public static string Settings_Login_WSCheck_General {
            get {
                return ResourceManager.GetString("Settings_Login_WSCheck_General", resourceCulture);
            }
        }
        
        public static string Settings_Login_WSCheck_NoResponse {
            get {
                return ResourceManager.GetString("Settings_Login_WSCheck_NoResponse", resourceCulture);
            }
        }
        
        public static string Settings_Login_WSCheck_NoSDKInfo {
            get {
                return ResourceManager.GetString("Settings_Login_WSCheck_NoSDKInfo", resourceCulture);
            }
        }
        
        public static string Settings_Login_WSCheck_Timeout {
            get {
                return ResourceManager.GetString("Settings_Login_WSCheck_Timeout", resourceCulture);
            }
        }
        
        /// <summary>
        /// The four SignatureConfigFile texts are separate entries. The getters report nothing
        /// about which position or size was invalid; any such detail would have to be added by the
        /// caller.
        /// </summary>
        public static string SignatureConfigFile_InvalidHorizontalPosition {
            get {
                return ResourceManager.GetString("SignatureConfigFile_InvalidHorizontalPosition", resourceCulture);
            }
        }
        
        public static string SignatureConfigFile_InvalidHorizontalSize {
            get {
                return ResourceManager.GetString("SignatureConfigFile_InvalidHorizontalSize", resourceCulture);
            }
        }
        
        public static string SignatureConfigFile_InvalidVerticalPosition {
            get {
                return ResourceManager.GetString("SignatureConfigFile_InvalidVerticalPosition", resourceCulture);
            }
        }
        
        public static string SignatureConfigFile_InvalidVerticalSize {
            get {
                return ResourceManager.GetString("SignatureConfigFile_InvalidVerticalSize", resourceCulture);
            }
        }
        
        public static string SigningProfile_CertificateError_LoadingFromHSM {
            get {
                return ResourceManager.GetString("SigningProfile_CertificateError_LoadingFromHSM", resourceCulture);
            }
        }
        
        public static string SigningProfile_CertificateError_NotFoundOrExpired {
            get {
                return ResourceManager.GetString("SigningProfile_CertificateError_NotFoundOrExpired", resourceCulture);
            }
        }
        
        public static string SigningProfile_CertificateError_NotSet {
            get {
                return ResourceManager.GetString("SigningProfile_CertificateError_NotSet", resourceCulture);
            }
        }
        
        /// <summary>
        /// The signature type labels here are plain texts with one key per type. Adding a new type
        /// needs both a new resx entry and a new property whose name matches that entry exactly.
        /// </summary>
        public static string SignLog_Type_ASiC_CAdES {
            get {
                return ResourceManager.GetString("SignLog_Type_ASiC_CAdES", resourceCulture);
            }
        }
        
        public static string SignLog_Type_ASiC_TS {
            get {
                return ResourceManager.GetString("SignLog_Type_ASiC_TS", resourceCulture);
            }
        }
        
        public static string SignLog_Type_ASiC_XAdES {
            get {
                return ResourceManager.GetString("SignLog_Type_ASiC_XAdES", resourceCulture);
            }
        }
        
        public static string SignLog_Type_CAdES {
            get {
                return ResourceManager.GetString("SignLog_Type_CAdES", resourceCulture);
            }
        }
        
        public static string SignLog_Type_CAdES_detached {
            get {
                return ResourceManager.GetString("SignLog_Type_CAdES_detached", resourceCulture);
            }
        }
        
        public static string SignLog_Type_Default {
            get {
                return ResourceManager.GetString("SignLog_Type_Default", resourceCulture);
            }
        }
        
        public static string SignLog_Type_PAdES {
            get {
                return ResourceManager.GetString("SignLog_Type_PAdES", resourceCulture);
            }
        }
        
        public static string SignLog_Type_XAdES_detached {
            get {
                return ResourceManager.GetString("SignLog_Type_XAdES_detached", resourceCulture);
            }
        }
        
        public static string SignLog_Type_XAdES_enveloped {
            get {
                return ResourceManager.GetString("SignLog_Type_XAdES_enveloped", resourceCulture);
            }
        }
        
        public static string SignLog_Type_XAdES_enveloping {
            get {
                return ResourceManager.GetString("SignLog_Type_XAdES_enveloping", resourceCulture);
            }
        }
        
        public static string SignRecord_DynamicDocument {
            get {
                return ResourceManager.GetString("SignRecord_DynamicDocument", resourceCulture);
            }
        }
        
        public static string SignRecord_DynamicDocument_VerClause {
            get {
                return ResourceManager.GetString("SignRecord_DynamicDocument_VerClause", resourceCulture);
            }
        }
        
        public static string SignRecord_FormData {
            get {
                return ResourceManager.GetString("SignRecord_FormData", resourceCulture);
            }
        }
        
        public static string SignRecord_StandaloneTimeStamp {
            get {
                return ResourceManager.GetString("SignRecord_StandaloneTimeStamp", resourceCulture);
            }
        }
        
        public static string SkipCertOriginCheck_Log {
            get {
                return ResourceManager.GetString("SkipCertOriginCheck_Log", resourceCulture);
            }
        }
        
        public static string StoredLogin_PreSet_HKLM {
            get {
                return ResourceManager.GetString("StoredLogin_PreSet_HKLM", resourceCulture);
            }
        }
        
        public static string Unknown_Masculinum {
            get {
                return ResourceManager.GetString("Unknown_Masculinum", resourceCulture);
            }
        }
        
        public static string Unknown_Neutrum {
            get {
                return ResourceManager.GetString("Unknown_Neutrum", resourceCulture);
            }
        }
        
        public static string Update_CloseApp {
            get {
                return ResourceManager.GetString("Update_CloseApp", resourceCulture);
            }
        }
        
        public static string Warning {
            get {
                return ResourceManager.GetString("Warning", resourceCulture);
            }
        }
        
        public static string Warning_CertificateNotAvailableForCurrentAction {
            get {
                return ResourceManager.GetString("Warning_CertificateNotAvailableForCurrentAction", resourceCulture);
            }
        }
        
        public static string Warning_FormFlow_OrganizationHasNoRmsId {
            get {
                return ResourceManager.GetString("Warning_FormFlow_OrganizationHasNoRmsId", resourceCulture);
            }
        }
        
        public static string Warning_MSI_NotAKnown602CodeSigningCertificate {
            get {
                return ResourceManager.GetString("Warning_MSI_NotAKnown602CodeSigningCertificate", resourceCulture);
            }
        }
        
        public static string Warning_MSI_NotSigned {
            get {
                return ResourceManager.GetString("Warning_MSI_NotSigned", resourceCulture);
            }
        }
        
        public static string Warning_MSI_SignatureOrFileCorrupt {
            get {
                return ResourceManager.GetString("Warning_MSI_SignatureOrFileCorrupt", resourceCulture);
            }
        }
        
        public static string Warning_MSI_SubjectCertificateDistrusted {
            get {
                return ResourceManager.GetString("Warning_MSI_SubjectCertificateDistrusted", resourceCulture);
            }
        }
        
        public static string Warning_MSI_SubjectCertificateRevoked {
            get {
                return ResourceManager.GetString("Warning_MSI_SubjectCertificateRevoked", resourceCulture);
            }
        }
        
        public static string Warning_NotConnected {
            get {
                return ResourceManager.GetString("Warning_NotConnected", resourceCulture);
            }
        }
        
        public static string Warning_Proxy_EmptyURL {
            get {
                return ResourceManager.GetString("Warning_Proxy_EmptyURL", resourceCulture);
            }
        }
        
        /// <summary>
        /// The expired and not-yet-valid warnings below come in four separately keyed variants.
        /// Nothing here maps a certificate's state to one of them; the caller chooses the property.
        /// </summary>
        public static string Warning_SigningProfile_CertificateExpired_OtherCert {
            get {
                return ResourceManager.GetString("Warning_SigningProfile_CertificateExpired_OtherCert", resourceCulture);
            }
        }
        
        public static string Warning_SigningProfile_CertificateExpired_OtherProfile {
            get {
                return ResourceManager.GetString("Warning_SigningProfile_CertificateExpired_OtherProfile", resourceCulture);
            }
        }
        
        public static string Warning_SigningProfile_CertificateNotYetValid_OtherCert {
            get {
                return ResourceManager.GetString("Warning_SigningProfile_CertificateNotYetValid_OtherCert", resourceCulture);
            }
        }
        
        public static string Warning_SigningProfile_CertificateNotYetValid_OtherProfile {
            get {
                return ResourceManager.GetString("Warning_SigningProfile_CertificateNotYetValid_OtherProfile", resourceCulture);
            }
        }
        
        public static string Warning_StoredLogin_AliasExists {
            get {
                return ResourceManager.GetString("Warning_StoredLogin_AliasExists", resourceCulture);
            }
        }
        
        public static string Warning_VisualizationNotAvailableForSelectedCertificate {
            get {
                return ResourceManager.GetString("Warning_VisualizationNotAvailableForSelectedCertificate", resourceCulture);
            }
        }
        
        /// <summary>
        /// The last entry in the class works like every string getter above: a null return for an
        /// absent key, InvalidOperationException for a non-string entry, and culture resolution
        /// through resourceCulture or the current UI culture.
        /// </summary>
        public static string Warning_VisualizationNotAvailableForSelectedCertificate_Log {
            get {
                return ResourceManager.GetString("Warning_VisualizationNotAvailableForSelectedCertificate_Log", resourceCulture);
            }
        }
    }
}
