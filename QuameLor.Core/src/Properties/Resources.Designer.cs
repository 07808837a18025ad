namespace QuameLor.Core.Properties {
    public partial class Resources {
        
        public static string Warning_WSNotAvailable {
            get {
                return ResourceManager.GetString("Warning_WSNotAvailable", resourceCulture);
            }
        }
        
        public static string Warning_WSNotAvailable_Action {
            get {
                return ResourceManager.GetString("Warning_WSNotAvailable_Action", resourceCulture);
            }
        }
        
        public static string Warning_WSNotAvailable_Lansatro_Action {
            get {
                return ResourceManager.GetString("Warning_WSNotAvailable_Lansatro_Action", resourceCulture);
            }
        }
        
        public static string Warning_WSNotAvailable_URL {
            get {
                return ResourceManager.GetString("Warning_WSNotAvailable_URL", resourceCulture);
            }
        }
        
        public static string WebAPI_Downloading_BatchList {
            get {
                return ResourceManager.GetString("WebAPI_Downloading_BatchList", resourceCulture);
            }
        }
        
        public static string WebAPI_Downloading_Document {
            get {
                return ResourceManager.GetString("WebAPI_Downloading_Document", resourceCulture);
            }
        }
        
        public static string WebAPI_Opening_Document {
            get {
                return ResourceManager.GetString("WebAPI_Opening_Document", resourceCulture);
            }
        }
        
        public static string WebAPI_Uploading_Document {
            get {
                return ResourceManager.GetString("WebAPI_Uploading_Document", resourceCulture);
            }
        }
        
        public static string WebAPICertFilter_CertificatesNotInHSM {
            get {
                return ResourceManager.GetString("WebAPICertFilter_CertificatesNotInHSM", resourceCulture);
            }
        }
        
        public static string WebAPICertFilter_Detail_C {
            get {
                return ResourceManager.GetString("WebAPICertFilter_Detail_C", resourceCulture);
            }
        }
        
        public static string WebAPICertFilter_Detail_CN {
            get {
                return ResourceManager.GetString("WebAPICertFilter_Detail_CN", resourceCulture);
            }
        }
        
        public static string WebAPICertFilter_Detail_GN {
            get {
                return ResourceManager.GetString("WebAPICertFilter_Detail_GN", resourceCulture);
            }
        }
        
        public static string WebAPICertFilter_Detail_Issuer {
            get {
                return ResourceManager.GetString("WebAPICertFilter_Detail_Issuer", resourceCulture);
            }
        }
        
        public static string WebAPICertFilter_Detail_L {
            get {
                return ResourceManager.GetString("WebAPICertFilter_Detail_L", resourceCulture);
            }
        }
        
        public static string WebAPICertFilter_Detail_O {
            get {
                return ResourceManager.GetString("WebAPICertFilter_Detail_O", resourceCulture);
            }
        }
        
        public static string WebAPICertFilter_Detail_OU {
            get {
                return ResourceManager.GetString("WebAPICertFilter_Detail_OU", resourceCulture);
            }
        }
        
        public static string WebAPICertFilter_Detail_SerialNumber {
            get {
                return ResourceManager.GetString("WebAPICertFilter_Detail_SerialNumber", resourceCulture);
            }
        }
        
        public static string WebAPICertFilter_Detail_SN {
            get {
                return ResourceManager.GetString("WebAPICertFilter_Detail_SN", resourceCulture);
            }
        }
        
        public static string WebAPICertFilter_Detail_Subject {
            get {
                return ResourceManager.GetString("WebAPICertFilter_Detail_Subject", resourceCulture);
            }
        }
        
        public static string WebAPICertFilter_NotInHSM {
            get {
                return ResourceManager.GetString("WebAPICertFilter_NotInHSM", resourceCulture);
            }
        }
        
        public static string WebAPICertFilter_OfferOnly {
            get {
                return ResourceManager.GetString("WebAPICertFilter_OfferOnly", resourceCulture);
            }
        }
        
        public static string WebAPICertFilter_PublicCertificates {
            get {
                return ResourceManager.GetString("WebAPICertFilter_PublicCertificates", resourceCulture);
            }
        }
        
        public static string WebAPICertFilter_QualifiedSealingCertificates {
            get {
                return ResourceManager.GetString("WebAPICertFilter_QualifiedSealingCertificates", resourceCulture);
            }
        }
        
        public static string WebAPICertFilter_QualifiedSigningCertificates {
            get {
                return ResourceManager.GetString("WebAPICertFilter_QualifiedSigningCertificates", resourceCulture);
            }
        }
        
        public static string WebArchive_Language {
            get {
                return ResourceManager.GetString("WebArchive_Language", resourceCulture);
            }
        }
        
        public static string WS_Language {
            get {
                return ResourceManager.GetString("WS_Language", resourceCulture);
            }
        }
        
        public static string Yes {
            get {
                return ResourceManager.GetString("Yes", resourceCulture);
            }
        }
    }
}
