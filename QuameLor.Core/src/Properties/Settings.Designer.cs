namespace QuameLor.Core.Properties {
    
    
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "15.9.0.0")]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }

        [global::System.Configuration.SpecialSettingAttribute(global::System.Configuration.SpecialSetting.WebServiceUrl)]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("https://hsm-dev.example/default.asmx")]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        public string Signer_Core_HSMService_HSMWebService {
            get {
                return ((string)(this["Signer_Core_HSMService_HSMWebService"]));
            }
        }

        [global::System.Configuration.SpecialSettingAttribute(global::System.Configuration.SpecialSetting.WebServiceUrl)]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("https://signerinfo.example/soap/signerInfo.php")]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        public string Signer_Core_FormFlowSignerInfoService_SignerInfo {
            get {
                return ((string)(this["Signer_Core_FormFlowSignerInfoService_SignerInfo"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        [global::System.Configuration.UserScopedSettingAttribute()]
        public string HomeFolderSigner {
            get {
                return ((string)(this["HomeFolderSigner"]));
            }
            set {
                this["HomeFolderSigner"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        [global::System.Configuration.UserScopedSettingAttribute()]
        public string HomeFolderEToken {
            get {
                return ((string)(this["HomeFolderEToken"]));
            }
            set {
                this["HomeFolderEToken"] = value;
            }
        }
    }
}
