/*
 * Adds string properties to the generated resource class. Each getter looks up its own name
 * through the ResourceManager and resourceCulture from the other half of this partial class. The
 * text is therefore fetched on every read, in the culture set there, and a key missing from the
 * resources gives null.
 */
namespace eToken.Properties {
    // Resources the code reads that Resources.Designer.cs does not declare. The texts are in Properties/Resources.resx.
    internal partial class Resources {
        /// <summary>
        /// The key passed to GetString must match the .resx entry name exactly. A mismatch is not
        /// caught at compile time and only shows up as a null text.
        /// </summary>
        internal static string Constants_StoreName {
            get {
                return ResourceManager.GetString("Constants_StoreName", resourceCulture);
            }
        }
        
        internal static string Error_Remove_Logging {
            get {
                return ResourceManager.GetString("Error_Remove_Logging", resourceCulture);
            }
        }
        
        internal static string Log_Error_ImportIntoWindows_Failed {
            get {
                return ResourceManager.GetString("Log_Error_ImportIntoWindows_Failed", resourceCulture);
            }
        }
        
        internal static string Log_Error_ImportIntoWindows_LoggedOff {
            get {
                return ResourceManager.GetString("Log_Error_ImportIntoWindows_LoggedOff", resourceCulture);
            }
        }
        
        internal static string Log_Info_ClosingList {
            get {
                return ResourceManager.GetString("Log_Info_ClosingList", resourceCulture);
            }
        }
        
        internal static string Log_Info_ListClosed {
            get {
                return ResourceManager.GetString("Log_Info_ListClosed", resourceCulture);
            }
        }
        
        internal static string Message_UnderCSP {
            get {
                return ResourceManager.GetString("Message_UnderCSP", resourceCulture);
            }
        }
        
        internal static string Message_UnderKSP {
            get {
                return ResourceManager.GetString("Message_UnderKSP", resourceCulture);
            }
        }
    }
}
