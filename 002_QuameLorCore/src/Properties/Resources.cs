namespace QuameLor.Core.Properties {
    // The other half of the strongly-typed resource class (Resources.Designer.cs): the resource manager,
    // the culture field that its properties pass, and the resources the code reads that it does not declare.
    // The texts are in Properties/Resources.resx.
    public partial class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo cb5eb87e9d82705d87dd99215887993cd;
        
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new global::System.Resources.ResourceManager("QuameLor.Core.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }
        
        public static string ATTRIBUTE_CHECK_LICENSE {
            get {
                return ResourceManager.GetString("ATTRIBUTE_CHECK_LICENSE", cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string ATTRIBUTE_ENVIRONMENT {
            get {
                return ResourceManager.GetString("ATTRIBUTE_ENVIRONMENT", cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string ATTRIBUTE_EXPIRATION {
            get {
                return ResourceManager.GetString("ATTRIBUTE_EXPIRATION", cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string ATTRIBUTE_HSM_CERTIFICATES_MANAGEMENT {
            get {
                return ResourceManager.GetString("ATTRIBUTE_HSM_CERTIFICATES_MANAGEMENT", cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string ATTRIBUTE_INSTALL_DIR {
            get {
                return ResourceManager.GetString("ATTRIBUTE_INSTALL_DIR", cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string ATTRIBUTE_LIC_CERT_VALID_TO {
            get {
                return ResourceManager.GetString("ATTRIBUTE_LIC_CERT_VALID_TO", cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string ATTRIBUTE_LICENCED_FOR {
            get {
                return ResourceManager.GetString("ATTRIBUTE_LICENCED_FOR", cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string ATTRIBUTE_LOGGING {
            get {
                return ResourceManager.GetString("ATTRIBUTE_LOGGING", cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string ATTRIBUTE_MAX_REQUEST_LENGTH {
            get {
                return ResourceManager.GetString("ATTRIBUTE_MAX_REQUEST_LENGTH", cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string ATTRIBUTE_PRODUCT {
            get {
                return ResourceManager.GetString("ATTRIBUTE_PRODUCT", cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string ATTRIBUTE_REMOTE_SIGNING {
            get {
                return ResourceManager.GetString("ATTRIBUTE_REMOTE_SIGNING", cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string ATTRIBUTE_WS_VERSION {
            get {
                return ResourceManager.GetString("ATTRIBUTE_WS_VERSION", cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string ATTRIBUTE_WS_VERSION_OLD {
            get {
                return ResourceManager.GetString("ATTRIBUTE_WS_VERSION_OLD", cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string BtnApply {
            get {
                return ResourceManager.GetString("BtnApply", cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string BtnCancel {
            get {
                return ResourceManager.GetString("BtnCancel", cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string BtnClose {
            get {
                return ResourceManager.GetString("BtnClose", cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string BtnDismiss {
            get {
                return ResourceManager.GetString("BtnDismiss", cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string BtnOK {
            get {
                return ResourceManager.GetString("BtnOK", cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string BtnRegister {
            get {
                return ResourceManager.GetString("BtnRegister", cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string BtnSignUp {
            get {
                return ResourceManager.GetString("BtnSignUp", cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string Cert_Status_Expired {
            get {
                return ResourceManager.GetString("Cert_Status_Expired", cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string CertDlg_Caption_Resolving {
            get {
                return ResourceManager.GetString("CertDlg_Caption_Resolving", cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string CertDlg_Column_Filter_WithVersion {
            get {
                return ResourceManager.GetString("CertDlg_Column_Filter_WithVersion", cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string CertDlg_Details_Title {
            get {
                return ResourceManager.GetString("CertDlg_Details_Title", cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string CertDlg_ExceptionInMouseDoubleClick {
            get {
                return ResourceManager.GetString("CertDlg_ExceptionInMouseDoubleClick", cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string CertDlg_Filter_Active {
            get {
                return ResourceManager.GetString("CertDlg_Filter_Active", cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string CertDlg_ItemTagIsTElX509Certificate {
            get {
                return ResourceManager.GetString("CertDlg_ItemTagIsTElX509Certificate", cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string CertDlg_OnlySomeCertTypesShown {
            get {
                return ResourceManager.GetString("CertDlg_OnlySomeCertTypesShown", cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string CertDlg_OnlySomeCertTypesShown_NoHSM {
            get {
                return ResourceManager.GetString("CertDlg_OnlySomeCertTypesShown_NoHSM", cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string CertDlg_PublicOnly {
            get {
                return ResourceManager.GetString("CertDlg_PublicOnly", cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string CertDlg_PublicOnly_NoHSM {
            get {
                return ResourceManager.GetString("CertDlg_PublicOnly_NoHSM", cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string CertDlg_QualifiedSealsOnly {
            get {
                return ResourceManager.GetString("CertDlg_QualifiedSealsOnly", cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string CertDlg_QualifiedSealsOnly_NoHSM {
            get {
                return ResourceManager.GetString("CertDlg_QualifiedSealsOnly_NoHSM", cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string CertDlg_QualifiedSigningOnly {
            get {
                return ResourceManager.GetString("CertDlg_QualifiedSigningOnly", cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string CertDlg_QualifiedSigningOnly_NoHSM {
            get {
                return ResourceManager.GetString("CertDlg_QualifiedSigningOnly_NoHSM", cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string CertDlg_Reason_Custom {
            get {
                return ResourceManager.GetString("CertDlg_Reason_Custom", cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string CertDlg_Resolving_Windows {
            get {
                return ResourceManager.GetString("CertDlg_Resolving_Windows", cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string CertDlg_Storage_HSM {
            get {
                return ResourceManager.GetString("CertDlg_Storage_HSM", cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string CertDlg_Storage_Keychain602 {
            get {
                return ResourceManager.GetString("CertDlg_Storage_Keychain602", cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string CertDlg_Title_SigningProfile {
            get {
                return ResourceManager.GetString("CertDlg_Title_SigningProfile", cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static bool CertificateSuitableDefaultLogo {
            get {
                return ((bool)(ResourceManager.GetObject("CertificateSuitableDefaultLogo", cb5eb87e9d82705d87dd99215887993cd)));
            }
        }
        
        public static string CertNotAvailableGenericHardwareStorage_Log {
            get {
                return ResourceManager.GetString("CertNotAvailableGenericHardwareStorage_Log", cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string CertNotAvailableRegularToken_Log {
            get {
                return ResourceManager.GetString("CertNotAvailableRegularToken_Log", cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string CertProperties_Storage_HSM {
            get {
                return ResourceManager.GetString("CertProperties_Storage_HSM", cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string CertProperties_Storage_Token {
            get {
                return ResourceManager.GetString("CertProperties_Storage_Token", cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string CertProperties_Storage_Windows {
            get {
                return ResourceManager.GetString("CertProperties_Storage_Windows", cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string CheckMark {
            get {
                return ResourceManager.GetString("CheckMark", cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string COMP_NAME {
            get {
                return ResourceManager.GetString("COMP_NAME", cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string EditLoginDlg_Label_Edit {
            get {
                return ResourceManager.GetString("EditLoginDlg_Label_Edit", cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string EditLoginDlg_Title_Edit {
            get {
                return ResourceManager.GetString("EditLoginDlg_Title_Edit", cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string EmptySignatureFieldInfo_ToString {
            get {
                return ResourceManager.GetString("EmptySignatureFieldInfo_ToString", cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string Error {
            get {
                return ResourceManager.GetString("Error", cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string Error_CertDlg_EmptyTag {
            get {
                return ResourceManager.GetString("Error_CertDlg_EmptyTag", cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string Error_CertDlg_EmptyTag_Log {
            get {
                return ResourceManager.GetString("Error_CertDlg_EmptyTag_Log", cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string Error_CertificateProcessing {
            get {
                return ResourceManager.GetString("Error_CertificateProcessing", cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string Error_CertificateProcessing_Detail {
            get {
                return ResourceManager.GetString("Error_CertificateProcessing_Detail", cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string Error_CertKeyTooShort_Detail {
            get {
                return ResourceManager.GetString("Error_CertKeyTooShort_Detail", cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string Error_CoreNotInitialized {
            get {
                return ResourceManager.GetString("Error_CoreNotInitialized", cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string Error_DisplayCertList {
            get {
                return ResourceManager.GetString("Error_DisplayCertList", cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string Error_EditLogin_FailedToAddNew {
            get {
                return ResourceManager.GetString("Error_EditLogin_FailedToAddNew", cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string Error_EditLogin_FailedToChangeType {
            get {
                return ResourceManager.GetString("Error_EditLogin_FailedToChangeType", cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string Error_EditLogin_FailedToStoreChangesToCurrent {
            get {
                return ResourceManager.GetString("Error_EditLogin_FailedToStoreChangesToCurrent", cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string Error_eToken_Settings_ShowNoNewCertsMessage_Registry_Set {
            get {
                return ResourceManager.GetString("Error_eToken_Settings_ShowNoNewCertsMessage_Registry_Set", cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string Error_FF_NoOrganizationSelected {
            get {
                return ResourceManager.GetString("Error_FF_NoOrganizationSelected", cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string Error_FF_NoSDKUrl {
            get {
                return ResourceManager.GetString("Error_FF_NoSDKUrl", cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string Error_FileIsReadOnly {
            get {
                return ResourceManager.GetString("Error_FileIsReadOnly", cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string Error_FileIsReadOnly_FilePath {
            get {
                return ResourceManager.GetString("Error_FileIsReadOnly_FilePath", cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string Error_Import {
            get {
                return ResourceManager.GetString("Error_Import", cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string Error_Keychain602_Settings_AlreadyRunning_Registry_Set {
            get {
                return ResourceManager.GetString("Error_Keychain602_Settings_AlreadyRunning_Registry_Set", cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string Error_Keychain602_Settings_AutoLogin_Registry_Set {
            get {
                return ResourceManager.GetString("Error_Keychain602_Settings_AutoLogin_Registry_Set", cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string Error_Keychain602_Settings_Startup_Registry_Remove {
            get {
                return ResourceManager.GetString("Error_Keychain602_Settings_Startup_Registry_Remove", cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string Error_Keychain602_Settings_Startup_Registry_Set {
            get {
                return ResourceManager.GetString("Error_Keychain602_Settings_Startup_Registry_Set", cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string Error_Login_Denied {
            get {
                return ResourceManager.GetString("Error_Login_Denied", cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string Error_Login_EmptyResponse {
            get {
                return ResourceManager.GetString("Error_Login_EmptyResponse", cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string Error_Login_NullResponse {
            get {
                return ResourceManager.GetString("Error_Login_NullResponse", cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string Error_Login_OAuth_MSAL {
            get {
                return ResourceManager.GetString("Error_Login_OAuth_MSAL", cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string Error_Login_ProcessResponse {
            get {
                return ResourceManager.GetString("Error_Login_ProcessResponse", cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string Error_Login_Unauthorized {
            get {
                return ResourceManager.GetString("Error_Login_Unauthorized", cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string Error_MSAL_InvalidClient {
            get {
                return ResourceManager.GetString("Error_MSAL_InvalidClient", cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string Error_MSAL_OAuthCancelled {
            get {
                return ResourceManager.GetString("Error_MSAL_OAuthCancelled", cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string Error_NoDefaultApplication {
            get {
                return ResourceManager.GetString("Error_NoDefaultApplication", cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string Error_OpenFile_Exception {
            get {
                return ResourceManager.GetString("Error_OpenFile_Exception", cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string Error_OpenKeychain_Import {
            get {
                return ResourceManager.GetString("Error_OpenKeychain_Import", cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string Error_Proxy_InvalidURL {
            get {
                return ResourceManager.GetString("Error_Proxy_InvalidURL", cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string Error_Proxy_SettingError {
            get {
                return ResourceManager.GetString("Error_Proxy_SettingError", cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string Error_Quadavik_Start {
            get {
                return ResourceManager.GetString("Error_Quadavik_Start", cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string Error_Registry_Save {
            get {
                return ResourceManager.GetString("Error_Registry_Save", cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string Error_SelectedCertNull {
            get {
                return ResourceManager.GetString("Error_SelectedCertNull", cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string Error_Sign_CertificateMissingInProfile {
            get {
                return ResourceManager.GetString("Error_Sign_CertificateMissingInProfile", cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string Error_Sign_ProfileCertificateNotSet {
            get {
                return ResourceManager.GetString("Error_Sign_ProfileCertificateNotSet", cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string Error_SignDataPreview {
            get {
                return ResourceManager.GetString("Error_SignDataPreview", cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string Error_SigningProfile_DataDirectory_IdNotSet {
            get {
                return ResourceManager.GetString("Error_SigningProfile_DataDirectory_IdNotSet", cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string Error_SigningProfile_DownloadedImage_StorageError {
            get {
                return ResourceManager.GetString("Error_SigningProfile_DownloadedImage_StorageError", cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string Error_SigningProfile_DownloadingImageFailure {
            get {
                return ResourceManager.GetString("Error_SigningProfile_DownloadingImageFailure", cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string Error_SigningProfile_ResolveCert_HSM {
            get {
                return ResourceManager.GetString("Error_SigningProfile_ResolveCert_HSM", cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string Error_StartEToken {
            get {
                return ResourceManager.GetString("Error_StartEToken", cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string Error_SystemCertInfo_ErrorCode {
            get {
                return ResourceManager.GetString("Error_SystemCertInfo_ErrorCode", cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string Error_TargetDirectoryExists {
            get {
                return ResourceManager.GetString("Error_TargetDirectoryExists", cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string Error_Timeout {
            get {
                return ResourceManager.GetString("Error_Timeout", cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string Error_Title_Login {
            get {
                return ResourceManager.GetString("Error_Title_Login", cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string Error_UpdateLinkNotSet {
            get {
                return ResourceManager.GetString("Error_UpdateLinkNotSet", cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string Error_WebAPI_Document_Download {
            get {
                return ResourceManager.GetString("Error_WebAPI_Document_Download", cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string FileDialog_Images {
            get {
                return ResourceManager.GetString("FileDialog_Images", cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string FileDialog_PKCS12 {
            get {
                return ResourceManager.GetString("FileDialog_PKCS12", cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string FileDialog_Title_Open_SelectCertificate {
            get {
                return ResourceManager.GetString("FileDialog_Title_Open_SelectCertificate", cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string Format_DateTime {
            get {
                return ResourceManager.GetString("Format_DateTime", cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string Format_DateTime_atHM {
            get {
                return ResourceManager.GetString("Format_DateTime_atHM", cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string Format_DateTime_HM {
            get {
                return ResourceManager.GetString("Format_DateTime_HM", cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string Format_DateTime_HMS {
            get {
                return ResourceManager.GetString("Format_DateTime_HMS", cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string HSM_AuthMode_602Key {
            get {
                return ResourceManager.GetString("HSM_AuthMode_602Key", cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string HSM_AuthMode_PIN {
            get {
                return ResourceManager.GetString("HSM_AuthMode_PIN", cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string HSM_CertStatus_Disabled {
            get {
                return ResourceManager.GetString("HSM_CertStatus_Disabled", cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string HSM_CertStatus_Enabled {
            get {
                return ResourceManager.GetString("HSM_CertStatus_Enabled", cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string HSM_CertStatus_NotOnList {
            get {
                return ResourceManager.GetString("HSM_CertStatus_NotOnList", cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string HSM_CertStatus_Revoked {
            get {
                return ResourceManager.GetString("HSM_CertStatus_Revoked", cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string Information {
            get {
                return ResourceManager.GetString("Information", cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string Login_OAuth {
            get {
                return ResourceManager.GetString("Login_OAuth", cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string Login_OAuth_MSEntra {
            get {
                return ResourceManager.GetString("Login_OAuth_MSEntra", cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string Login_Other {
            get {
                return ResourceManager.GetString("Login_Other", cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string Login_Type_602ID {
            get {
                return ResourceManager.GetString("Login_Type_602ID", cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string Login_Type_Company {
            get {
                return ResourceManager.GetString("Login_Type_Company", cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string Login_Type_OAuth {
            get {
                return ResourceManager.GetString("Login_Type_OAuth", cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string Login_Type_Sofa {
            get {
                return ResourceManager.GetString("Login_Type_Sofa", cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string Message {
            get {
                return ResourceManager.GetString("Message", cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string Message_Downloading {
            get {
                return ResourceManager.GetString("Message_Downloading", cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string Message_NewVersion_Downloaded {
            get {
                return ResourceManager.GetString("Message_NewVersion_Downloaded", cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string Message_Wait_SigningProfile_DownloadingImage {
            get {
                return ResourceManager.GetString("Message_Wait_SigningProfile_DownloadingImage", cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static bool NativeHSMSuitableLogo {
            get {
                return ((bool)(ResourceManager.GetObject("NativeHSMSuitableLogo", cb5eb87e9d82705d87dd99215887993cd)));
            }
        }
        
        public static string NewVersion_Current {
            get {
                return ResourceManager.GetString("NewVersion_Current", cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string NewVersion_DownloadURI_eToken {
            get {
                return ResourceManager.GetString("NewVersion_DownloadURI_eToken", cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string NewVersion_DownloadURI_Signer {
            get {
                return ResourceManager.GetString("NewVersion_DownloadURI_Signer", cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string NewVersion_InstallerSize {
            get {
                return ResourceManager.GetString("NewVersion_InstallerSize", cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string NewVersion_New {
            get {
                return ResourceManager.GetString("NewVersion_New", cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string NewVersion_NoChangeList {
            get {
                return ResourceManager.GetString("NewVersion_NoChangeList", cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string No {
            get {
                return ResourceManager.GetString("No", cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string NotAQualifiedCertificate {
            get {
                return ResourceManager.GetString("NotAQualifiedCertificate", cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string NotRegistered_NoAccount {
            get {
                return ResourceManager.GetString("NotRegistered_NoAccount", cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string NotRegistered_NonQS {
            get {
                return ResourceManager.GetString("NotRegistered_NonQS", cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string PanelWait_InProgress {
            get {
                return ResourceManager.GetString("PanelWait_InProgress", cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string PostSignum_RequestType_New {
            get {
                return ResourceManager.GetString("PostSignum_RequestType_New", cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string PostSignum_RequestType_Renewal {
            get {
                return ResourceManager.GetString("PostSignum_RequestType_Renewal", cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string PostSignum_Type_QCAP {
            get {
                return ResourceManager.GetString("PostSignum_Type_QCAP", cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string PostSignum_Type_QCAS {
            get {
                return ResourceManager.GetString("PostSignum_Type_QCAS", cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string PostSignum_Type_VCAP {
            get {
                return ResourceManager.GetString("PostSignum_Type_VCAP", cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string Prompt_MSI_ProceedWithInstall {
            get {
                return ResourceManager.GetString("Prompt_MSI_ProceedWithInstall", cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string PROVIDERS_XML_ELEMENT {
            get {
                return ResourceManager.GetString("PROVIDERS_XML_ELEMENT", cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string PROVIDERS_XML_ROOT {
            get {
                return ResourceManager.GetString("PROVIDERS_XML_ROOT", cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string PSPendingRequest_Status_CertIssued {
            get {
                return ResourceManager.GetString("PSPendingRequest_Status_CertIssued", cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string PSPendingRequest_Status_Completed {
            get {
                return ResourceManager.GetString("PSPendingRequest_Status_Completed", cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string PSPendingRequest_Status_Pending {
            get {
                return ResourceManager.GetString("PSPendingRequest_Status_Pending", cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string QualifiedCertType_Seal {
            get {
                return ResourceManager.GetString("QualifiedCertType_Seal", cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string QualifiedCertType_Sign {
            get {
                return ResourceManager.GetString("QualifiedCertType_Sign", cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string QualifiedCertType_Web {
            get {
                return ResourceManager.GetString("QualifiedCertType_Web", cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string Rel_profile_desc {
            get {
                return ResourceManager.GetString("Rel_profile_desc", cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static bool RemoteCredentialsCertificateLogo {
            get {
                return ((bool)(ResourceManager.GetObject("RemoteCredentialsCertificateLogo", cb5eb87e9d82705d87dd99215887993cd)));
            }
        }
        
        public static string Request {
            get {
                return ResourceManager.GetString("Request", cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string Request_Company_URL_Asmx {
            get {
                return ResourceManager.GetString("Request_Company_URL_Asmx", cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string Request_OpenDownloadPage {
            get {
                return ResourceManager.GetString("Request_OpenDownloadPage", cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string SDK_DATA_FOUND_ENVIRONMENT {
            get {
                return ResourceManager.GetString("SDK_DATA_FOUND_ENVIRONMENT", cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string SDK_DATA_FOUND_HSM_MGMT {
            get {
                return ResourceManager.GetString("SDK_DATA_FOUND_HSM_MGMT", cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string SDK_DATA_FOUND_LOGGING {
            get {
                return ResourceManager.GetString("SDK_DATA_FOUND_LOGGING", cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string SDK_DATA_FOUND_REMOTE_SIGNING {
            get {
                return ResourceManager.GetString("SDK_DATA_FOUND_REMOTE_SIGNING", cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string Settings_Login_WSCheck_200_FormFlow {
            get {
                return ResourceManager.GetString("Settings_Login_WSCheck_200_FormFlow", cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string Settings_Login_WSCheck_200_Name {
            get {
                return ResourceManager.GetString("Settings_Login_WSCheck_200_Name", cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string Settings_Login_WSCheck_401 {
            get {
                return ResourceManager.GetString("Settings_Login_WSCheck_401", cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string Settings_Login_WSCheck_404 {
            get {
                return ResourceManager.GetString("Settings_Login_WSCheck_404", cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string Settings_Login_WSCheck_500 {
            get {
                return ResourceManager.GetString("Settings_Login_WSCheck_500", cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string Settings_Login_WSCheck_General {
            get {
                return ResourceManager.GetString("Settings_Login_WSCheck_General", cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string Settings_Login_WSCheck_NoResponse {
            get {
                return ResourceManager.GetString("Settings_Login_WSCheck_NoResponse", cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string Settings_Login_WSCheck_NoSDKInfo {
            get {
                return ResourceManager.GetString("Settings_Login_WSCheck_NoSDKInfo", cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string Settings_Login_WSCheck_Timeout {
            get {
                return ResourceManager.GetString("Settings_Login_WSCheck_Timeout", cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string SignatureConfigFile_InvalidHorizontalPosition {
            get {
                return ResourceManager.GetString("SignatureConfigFile_InvalidHorizontalPosition", cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string SignatureConfigFile_InvalidHorizontalSize {
            get {
                return ResourceManager.GetString("SignatureConfigFile_InvalidHorizontalSize", cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string SignatureConfigFile_InvalidVerticalPosition {
            get {
                return ResourceManager.GetString("SignatureConfigFile_InvalidVerticalPosition", cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string SignatureConfigFile_InvalidVerticalSize {
            get {
                return ResourceManager.GetString("SignatureConfigFile_InvalidVerticalSize", cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string SigningProfile_CertificateError_LoadingFromHSM {
            get {
                return ResourceManager.GetString("SigningProfile_CertificateError_LoadingFromHSM", cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string SigningProfile_CertificateError_NotFoundOrExpired {
            get {
                return ResourceManager.GetString("SigningProfile_CertificateError_NotFoundOrExpired", cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string SigningProfile_CertificateError_NotSet {
            get {
                return ResourceManager.GetString("SigningProfile_CertificateError_NotSet", cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string SignLog_Type_ASiC_CAdES {
            get {
                return ResourceManager.GetString("SignLog_Type_ASiC_CAdES", cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string SignLog_Type_ASiC_TS {
            get {
                return ResourceManager.GetString("SignLog_Type_ASiC_TS", cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string SignLog_Type_ASiC_XAdES {
            get {
                return ResourceManager.GetString("SignLog_Type_ASiC_XAdES", cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string SignLog_Type_CAdES {
            get {
                return ResourceManager.GetString("SignLog_Type_CAdES", cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string SignLog_Type_CAdES_detached {
            get {
                return ResourceManager.GetString("SignLog_Type_CAdES_detached", cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string SignLog_Type_Default {
            get {
                return ResourceManager.GetString("SignLog_Type_Default", cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string SignLog_Type_PAdES {
            get {
                return ResourceManager.GetString("SignLog_Type_PAdES", cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string SignLog_Type_XAdES_detached {
            get {
                return ResourceManager.GetString("SignLog_Type_XAdES_detached", cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string SignLog_Type_XAdES_enveloped {
            get {
                return ResourceManager.GetString("SignLog_Type_XAdES_enveloped", cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string SignLog_Type_XAdES_enveloping {
            get {
                return ResourceManager.GetString("SignLog_Type_XAdES_enveloping", cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string SignRecord_DynamicDocument {
            get {
                return ResourceManager.GetString("SignRecord_DynamicDocument", cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string SignRecord_DynamicDocument_VerClause {
            get {
                return ResourceManager.GetString("SignRecord_DynamicDocument_VerClause", cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string SignRecord_FormData {
            get {
                return ResourceManager.GetString("SignRecord_FormData", cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string SignRecord_StandaloneTimeStamp {
            get {
                return ResourceManager.GetString("SignRecord_StandaloneTimeStamp", cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string SkipCertOriginCheck_Log {
            get {
                return ResourceManager.GetString("SkipCertOriginCheck_Log", cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string StoredLogin_PreSet_HKLM {
            get {
                return ResourceManager.GetString("StoredLogin_PreSet_HKLM", cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string Unknown_Masculinum {
            get {
                return ResourceManager.GetString("Unknown_Masculinum", cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string Unknown_Neutrum {
            get {
                return ResourceManager.GetString("Unknown_Neutrum", cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string Update_CloseApp {
            get {
                return ResourceManager.GetString("Update_CloseApp", cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string Warning {
            get {
                return ResourceManager.GetString("Warning", cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string Warning_CertificateNotAvailableForCurrentAction {
            get {
                return ResourceManager.GetString("Warning_CertificateNotAvailableForCurrentAction", cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string Warning_FormFlow_OrganizationHasNoRmsId {
            get {
                return ResourceManager.GetString("Warning_FormFlow_OrganizationHasNoRmsId", cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string Warning_MSI_NotAKnown602CodeSigningCertificate {
            get {
                return ResourceManager.GetString("Warning_MSI_NotAKnown602CodeSigningCertificate", cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string Warning_MSI_NotSigned {
            get {
                return ResourceManager.GetString("Warning_MSI_NotSigned", cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string Warning_MSI_SignatureOrFileCorrupt {
            get {
                return ResourceManager.GetString("Warning_MSI_SignatureOrFileCorrupt", cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string Warning_MSI_SubjectCertificateDistrusted {
            get {
                return ResourceManager.GetString("Warning_MSI_SubjectCertificateDistrusted", cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string Warning_MSI_SubjectCertificateRevoked {
            get {
                return ResourceManager.GetString("Warning_MSI_SubjectCertificateRevoked", cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string Warning_NotConnected {
            get {
                return ResourceManager.GetString("Warning_NotConnected", cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string Warning_Proxy_EmptyURL {
            get {
                return ResourceManager.GetString("Warning_Proxy_EmptyURL", cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string Warning_SigningProfile_CertificateExpired_OtherCert {
            get {
                return ResourceManager.GetString("Warning_SigningProfile_CertificateExpired_OtherCert", cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string Warning_SigningProfile_CertificateExpired_OtherProfile {
            get {
                return ResourceManager.GetString("Warning_SigningProfile_CertificateExpired_OtherProfile", cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string Warning_SigningProfile_CertificateNotYetValid_OtherCert {
            get {
                return ResourceManager.GetString("Warning_SigningProfile_CertificateNotYetValid_OtherCert", cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string Warning_SigningProfile_CertificateNotYetValid_OtherProfile {
            get {
                return ResourceManager.GetString("Warning_SigningProfile_CertificateNotYetValid_OtherProfile", cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string Warning_StoredLogin_AliasExists {
            get {
                return ResourceManager.GetString("Warning_StoredLogin_AliasExists", cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string Warning_VisualizationNotAvailableForSelectedCertificate {
            get {
                return ResourceManager.GetString("Warning_VisualizationNotAvailableForSelectedCertificate", cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string Warning_VisualizationNotAvailableForSelectedCertificate_Log {
            get {
                return ResourceManager.GetString("Warning_VisualizationNotAvailableForSelectedCertificate_Log", cb5eb87e9d82705d87dd99215887993cd);
            }
        }
    }
}
