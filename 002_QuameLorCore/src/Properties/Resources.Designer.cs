namespace QuameLor.Core.Properties {
    public partial class Resources {
        
        public static string Warning_WSNotAvailable {
            get {
                return ResourceManager.GetString("Warning_WSNotAvailable", cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string Warning_WSNotAvailable_Action {
            get {
                return ResourceManager.GetString("Warning_WSNotAvailable_Action", cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string Warning_WSNotAvailable_Lansatro_Action {
            get {
                return ResourceManager.GetString("Warning_WSNotAvailable_Lansatro_Action", cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string Warning_WSNotAvailable_URL {
            get {
                return ResourceManager.GetString("Warning_WSNotAvailable_URL", cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string WebAPI_Downloading_BatchList {
            get {
                return ResourceManager.GetString("WebAPI_Downloading_BatchList", cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string WebAPI_Downloading_Document {
            get {
                return ResourceManager.GetString("WebAPI_Downloading_Document", cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string WebAPI_Opening_Document {
            get {
                return ResourceManager.GetString("WebAPI_Opening_Document", cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string WebAPI_Uploading_Document {
            get {
                return ResourceManager.GetString("WebAPI_Uploading_Document", cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string WebAPICertFilter_CertificatesNotInHSM {
            get {
                return ResourceManager.GetString("WebAPICertFilter_CertificatesNotInHSM", cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string WebAPICertFilter_Detail_C {
            get {
                return ResourceManager.GetString("WebAPICertFilter_Detail_C", cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string WebAPICertFilter_Detail_CN {
            get {
                return ResourceManager.GetString("WebAPICertFilter_Detail_CN", cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string WebAPICertFilter_Detail_GN {
            get {
                return ResourceManager.GetString("WebAPICertFilter_Detail_GN", cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string WebAPICertFilter_Detail_Issuer {
            get {
                return ResourceManager.GetString("WebAPICertFilter_Detail_Issuer", cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string WebAPICertFilter_Detail_L {
            get {
                return ResourceManager.GetString("WebAPICertFilter_Detail_L", cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string WebAPICertFilter_Detail_O {
            get {
                return ResourceManager.GetString("WebAPICertFilter_Detail_O", cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string WebAPICertFilter_Detail_OU {
            get {
                return ResourceManager.GetString("WebAPICertFilter_Detail_OU", cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string WebAPICertFilter_Detail_SerialNumber {
            get {
                return ResourceManager.GetString("WebAPICertFilter_Detail_SerialNumber", cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string WebAPICertFilter_Detail_SN {
            get {
                return ResourceManager.GetString("WebAPICertFilter_Detail_SN", cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string WebAPICertFilter_Detail_Subject {
            get {
                return ResourceManager.GetString("WebAPICertFilter_Detail_Subject", cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string WebAPICertFilter_NotInHSM {
            get {
                return ResourceManager.GetString("WebAPICertFilter_NotInHSM", cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string WebAPICertFilter_OfferOnly {
            get {
                return ResourceManager.GetString("WebAPICertFilter_OfferOnly", cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string WebAPICertFilter_PublicCertificates {
            get {
                return ResourceManager.GetString("WebAPICertFilter_PublicCertificates", cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string WebAPICertFilter_QualifiedSealingCertificates {
            get {
                return ResourceManager.GetString("WebAPICertFilter_QualifiedSealingCertificates", cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string WebAPICertFilter_QualifiedSigningCertificates {
            get {
                return ResourceManager.GetString("WebAPICertFilter_QualifiedSigningCertificates", cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string WebArchive_Language {
            get {
                return ResourceManager.GetString("WebArchive_Language", cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string WS_Language {
            get {
                return ResourceManager.GetString("WS_Language", cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string Yes {
            get {
                return ResourceManager.GetString("Yes", cb5eb87e9d82705d87dd99215887993cd);
            }
        }
    }
}
