namespace QuameLor.Properties {
    // Strongly-typed resource class of the custom URL scheme texts that CustomUrlScheme/CUS.cs reads.
    // The texts are in Properties/QuameLorResources.resx.
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new global::System.Resources.ResourceManager("QuameLor.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }
        
        internal static string CUS_Anonymize_Start {
            get {
                return ResourceManager.GetString("CUS_Anonymize_Start", resourceCulture);
            }
        }
        
        internal static string CUS_AttachmentResponse_ExceptionWhileSending {
            get {
                return ResourceManager.GetString("CUS_AttachmentResponse_ExceptionWhileSending", resourceCulture);
            }
        }
        
        internal static string CUS_AttachmentResponse_NoAttachmentToSend {
            get {
                return ResourceManager.GetString("CUS_AttachmentResponse_NoAttachmentToSend", resourceCulture);
            }
        }
        
        internal static string CUS_Decoded {
            get {
                return ResourceManager.GetString("CUS_Decoded", resourceCulture);
            }
        }
        
        internal static string CUS_GetSignatureImage {
            get {
                return ResourceManager.GetString("CUS_GetSignatureImage", resourceCulture);
            }
        }
        
        internal static string CUS_GetSignatureImage_End {
            get {
                return ResourceManager.GetString("CUS_GetSignatureImage_End", resourceCulture);
            }
        }
        
        internal static string CUS_GetSignatureImage_NoResize {
            get {
                return ResourceManager.GetString("CUS_GetSignatureImage_NoResize", resourceCulture);
            }
        }
        
        internal static string CUS_GetSignatureImage_ResizedImageParams {
            get {
                return ResourceManager.GetString("CUS_GetSignatureImage_ResizedImageParams", resourceCulture);
            }
        }
        
        internal static string CUS_GetSignatureImage_ResizeImage {
            get {
                return ResourceManager.GetString("CUS_GetSignatureImage_ResizeImage", resourceCulture);
            }
        }
        
        internal static string CUS_ListCertificates_Start {
            get {
                return ResourceManager.GetString("CUS_ListCertificates_Start", resourceCulture);
            }
        }
        
        internal static string CUS_ParsingEnd {
            get {
                return ResourceManager.GetString("CUS_ParsingEnd", resourceCulture);
            }
        }
        
        internal static string CUS_ParsingStart {
            get {
                return ResourceManager.GetString("CUS_ParsingStart", resourceCulture);
            }
        }
        
        internal static string CUS_PDF_Cancel {
            get {
                return ResourceManager.GetString("CUS_PDF_Cancel", resourceCulture);
            }
        }
        
        internal static string CUS_PDF_Coordinates {
            get {
                return ResourceManager.GetString("CUS_PDF_Coordinates", resourceCulture);
            }
        }
        
        internal static string CUS_PDF_Error {
            get {
                return ResourceManager.GetString("CUS_PDF_Error", resourceCulture);
            }
        }
        
        internal static string CUS_PDF_SignatureField {
            get {
                return ResourceManager.GetString("CUS_PDF_SignatureField", resourceCulture);
            }
        }
        
        internal static string CUS_PDF_Start {
            get {
                return ResourceManager.GetString("CUS_PDF_Start", resourceCulture);
            }
        }
        
        internal static string CUS_ReceivedCUS {
            get {
                return ResourceManager.GetString("CUS_ReceivedCUS", resourceCulture);
            }
        }
        
        internal static string CUS_SendChooseCertResponse_Response {
            get {
                return ResourceManager.GetString("CUS_SendChooseCertResponse_Response", resourceCulture);
            }
        }
        
        internal static string CUS_SendClientData_Close_DLG_Cancel {
            get {
                return ResourceManager.GetString("CUS_SendClientData_Close_DLG_Cancel", resourceCulture);
            }
        }
        
        internal static string CUS_SendClientData_LoginMethod {
            get {
                return ResourceManager.GetString("CUS_SendClientData_LoginMethod", resourceCulture);
            }
        }
        
        internal static string CUS_SendClientData_NoPrompt {
            get {
                return ResourceManager.GetString("CUS_SendClientData_NoPrompt", resourceCulture);
            }
        }
        
        internal static string CUS_SendClientData_Response {
            get {
                return ResourceManager.GetString("CUS_SendClientData_Response", resourceCulture);
            }
        }
        
        internal static string CUS_SendClientData_Response_Error {
            get {
                return ResourceManager.GetString("CUS_SendClientData_Response_Error", resourceCulture);
            }
        }
        
        internal static string CUS_SendClientData_Show_DLG {
            get {
                return ResourceManager.GetString("CUS_SendClientData_Show_DLG", resourceCulture);
            }
        }
        
        internal static string Error {
            get {
                return ResourceManager.GetString("Error", resourceCulture);
            }
        }
        
        internal static string Error_CreateChooseCertResponse_DataNull {
            get {
                return ResourceManager.GetString("Error_CreateChooseCertResponse_DataNull", resourceCulture);
            }
        }
        
        internal static string Error_CreateSignResponse_DataNull {
            get {
                return ResourceManager.GetString("Error_CreateSignResponse_DataNull", resourceCulture);
            }
        }
        
        internal static string Error_CUS_Base64Decode {
            get {
                return ResourceManager.GetString("Error_CUS_Base64Decode", resourceCulture);
            }
        }
        
        internal static string Error_CUS_ExceptionInParsing {
            get {
                return ResourceManager.GetString("Error_CUS_ExceptionInParsing", resourceCulture);
            }
        }
        
        internal static string Error_CUS_GetSignatureImage {
            get {
                return ResourceManager.GetString("Error_CUS_GetSignatureImage", resourceCulture);
            }
        }
        
        internal static string Error_CUS_NoRequestOrTaskElement {
            get {
                return ResourceManager.GetString("Error_CUS_NoRequestOrTaskElement", resourceCulture);
            }
        }
        
        internal static string Error_CUS_NoRootNode {
            get {
                return ResourceManager.GetString("Error_CUS_NoRootNode", resourceCulture);
            }
        }
        
        internal static string Error_CUS_SendResponseException {
            get {
                return ResourceManager.GetString("Error_CUS_SendResponseException", resourceCulture);
            }
        }
        
        internal static string Error_CUS_WrongRootElementTag {
            get {
                return ResourceManager.GetString("Error_CUS_WrongRootElementTag", resourceCulture);
            }
        }
        
        internal static string Error_FailedToAcquireKeyContext {
            get {
                return ResourceManager.GetString("Error_FailedToAcquireKeyContext", resourceCulture);
            }
        }
        
        internal static string Error_GetSignatureImage_FileNotFound {
            get {
                return ResourceManager.GetString("Error_GetSignatureImage_FileNotFound", resourceCulture);
            }
        }
        
        internal static string Error_GetSignatureImage_NoFileName {
            get {
                return ResourceManager.GetString("Error_GetSignatureImage_NoFileName", resourceCulture);
            }
        }
        
        internal static string Error_Http {
            get {
                return ResourceManager.GetString("Error_Http", resourceCulture);
            }
        }
        
        internal static string Error_Pkcs11Error_WrongPIN {
            get {
                return ResourceManager.GetString("Error_Pkcs11Error_WrongPIN", resourceCulture);
            }
        }
        
        internal static string Error_RemoteLogin_Basic {
            get {
                return ResourceManager.GetString("Error_RemoteLogin_Basic", resourceCulture);
            }
        }
        
        internal static string Error_RemoteLogin_Basic_Prompt {
            get {
                return ResourceManager.GetString("Error_RemoteLogin_Basic_Prompt", resourceCulture);
            }
        }
        
        internal static string Error_RemoteLogin_Cert {
            get {
                return ResourceManager.GetString("Error_RemoteLogin_Cert", resourceCulture);
            }
        }
        
        internal static string Error_RemoteLogin_ConnectionError {
            get {
                return ResourceManager.GetString("Error_RemoteLogin_ConnectionError", resourceCulture);
            }
        }
        
        internal static string Error_RemoteLogin_EmptyGetRequest {
            get {
                return ResourceManager.GetString("Error_RemoteLogin_EmptyGetRequest", resourceCulture);
            }
        }
        
        internal static string Error_Request_EmptyOrNull {
            get {
                return ResourceManager.GetString("Error_Request_EmptyOrNull", resourceCulture);
            }
        }
        
        internal static string Error_Request_Null {
            get {
                return ResourceManager.GetString("Error_Request_Null", resourceCulture);
            }
        }
        
        internal static string Error_SendChooseCertResponse_DataNull {
            get {
                return ResourceManager.GetString("Error_SendChooseCertResponse_DataNull", resourceCulture);
            }
        }
        
        internal static string Error_SendPluginInfoResponse_DataNull {
            get {
                return ResourceManager.GetString("Error_SendPluginInfoResponse_DataNull", resourceCulture);
            }
        }
        
        internal static string Error_SendSignResponse_CertNull {
            get {
                return ResourceManager.GetString("Error_SendSignResponse_CertNull", resourceCulture);
            }
        }
        
        internal static string Error_SendSignResponse_NoSignedData {
            get {
                return ResourceManager.GetString("Error_SendSignResponse_NoSignedData", resourceCulture);
            }
        }
        
        internal static string Error_SignHash_Exception {
            get {
                return ResourceManager.GetString("Error_SignHash_Exception", resourceCulture);
            }
        }
        
        internal static string Error_SignHash_SignatureVerification {
            get {
                return ResourceManager.GetString("Error_SignHash_SignatureVerification", resourceCulture);
            }
        }
        
        internal static string FAS_EXIT_PARAMETER_IS_NOT_VALID {
            get {
                return ResourceManager.GetString("FAS_EXIT_PARAMETER_IS_NOT_VALID", resourceCulture);
            }
        }
        
        internal static string FAS_REQUEST_CANCELLED_BY_USER {
            get {
                return ResourceManager.GetString("FAS_REQUEST_CANCELLED_BY_USER", resourceCulture);
            }
        }
        
        internal static string File_Operation_File_Not_Found {
            get {
                return ResourceManager.GetString("File_Operation_File_Not_Found", resourceCulture);
            }
        }
        
        internal static string Warn_Pkcs11Error_Cancel {
            get {
                return ResourceManager.GetString("Warn_Pkcs11Error_Cancel", resourceCulture);
            }
        }
    }
}
