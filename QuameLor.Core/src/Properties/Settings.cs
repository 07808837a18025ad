namespace QuameLor.Core.Properties {
    
    
    // The settings that Settings.Designer.cs does not declare.
    internal sealed partial class Settings {
        
        /// <summary>
        ///   The signature image used when a signing profile sets none.
        /// </summary>
        internal static class SignatureImageSettings {
            
            /// <summary>
            ///   The image file the user chose as the default signature image; empty when none is chosen.
            /// </summary>
            internal static string DefaultImageFile {
                get {
                    return Default.DefaultSignatureImageFile;
                }
            }
            
            /// <summary>
            ///   Stands for the built-in default image (CertDlg draws the built-in image for this value).
            /// </summary>
            internal static string DefaultImage {
                get {
                    return Common.CONST_OWNCERT_SIGIMAGE_DEFAULT;
                }
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        [global::System.Configuration.UserScopedSettingAttribute()]
        public string DefaultSignatureImageFile {
            get {
                return ((string)(this["DefaultSignatureImageFile"]));
            }
            set {
                this["DefaultSignatureImageFile"] = value;
            }
        }
    }
}
