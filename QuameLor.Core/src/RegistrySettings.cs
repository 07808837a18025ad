/*
 * Holds the program's settings as static fields and reads or writes them in the Windows registry,
 * under machine-wide (HKLM) and per-user (HKCU) keys. Load fills the logging and
 * hardware-certificate-check fields, and Proxy.Load fills the proxy fields; nested classes group
 * related values. Other getters and setters read or write the registry on every call and cache
 * nothing, so a change made elsewhere shows up on the next read. Where a value can exist in both
 * hives, the helpers report through a fromHKLM out parameter which hive supplied it. The migration
 * in IsPinCacheModeSet writes the ETOKEN value before it deletes the SIGNER copy.
 */
using QuameLor.Core.ClassExtensions;
using QuameLor.Core.CustomUrlScheme.WebAPI;
using QuameLor.Core.Logging;
using Microsoft.Win32;
using System;
using System.Windows.Forms;

namespace QuameLor.Core
{
   public static class RegistrySettings
   {
      /// <summary>
      /// Fixed app identity from which both base key paths are derived once, during static
      /// initialization, before any member runs.
      /// </summary>
      private const eCallingApp mCallingApp = eCallingApp.eToken;
      private static readonly string mBaseKeyHKLM = Util.GetHKLMKeyFor(mCallingApp);
      private static readonly string mBaseKeyHKCU = Util.GetHKCUKeyFor(mCallingApp);

      public static bool LogEnabled = false;
      public static bool LogCheckboxEnabled = true;
      /// <summary>
      /// Bit-like code read by LTDDisabled and QWSDisabled: 1 disables LTD only, 2 disables QWS
      /// only, 3 disables both, and 0 or any other value disables neither.
      /// </summary>
      public static int DisabledWebServices = 0;
      public static bool DisabledWebServices_FromHKLM { get; private set; } = false;

      /// <summary>
      /// Example: with DisabledWebServices = 3 both properties are true; with 2 only QWSDisabled is
      /// true.
      /// </summary>
      public static bool LTDDisabled { get { return DisabledWebServices == 1 || DisabledWebServices == 3; } }
      public static bool QWSDisabled { get { return DisabledWebServices == 2 || DisabledWebServices == 3; } }

      public static bool ListHSMCertificates { get; private set; } = true;
      public static bool ListHSMCertificates_FromHKLM { get; private set; } = false;
      public static bool WSUrlShortFormAllowed { get; private set; } = false;
      public static bool NativeHWCertCheck { get; private set; } =  true;
      public static bool NativeHWCertCheck_FromHKLM { get; private set; } = false;
      public static bool LogSignaturesHistory = false;

      public static CCompanyFeatures CompanyFeatures = null;
      public static DebugValues Debug = new DebugValues();

      /// <summary>
      /// Set only at the end of Load, so it stays false if Load is never called or throws before
      /// its last line.
      /// </summary>
      public static bool Loaded { get; private set; } = false;

      /// <summary>
      /// Value names: the log size limit in MB (caller's HKCU) and the protected proxy password.
      /// </summary>
      public const string PROP__LogFileSizeMBytes = Constants.Registry.Values.MAXLOGMB;
      public const string REG_SUBKEY_PROXY = Constants.Registry.Values.PROXY_PASS;

      /// <summary>
      /// Value names read from the signer keys by the certificate dialog.
      /// </summary>
      public static class TSA
      {
         public const string ENABLE_NATIVE_HSM = "EnableNativeHSM";
      }

      public static class CertificateFiltering
      {
         public const string CHECK_FOR_PRIVATE_KEY_EXISTENCE = "CheckForPrivateKeyExistence";
      }

      public static class Parallelization
      {
         public const string TIMEOUT = Constants.Registry.Values.CERTLISTTIMEOUT;
         public const string MAX_DEGREE_OF_PALLELISM = Constants.Registry.Values.CERTLISTTHREADS;
      }


      /// <summary>
      /// Debug is loaded before any logging decision. The registry reads then fill LogEnabled,
      /// LogCheckboxEnabled and the NativeHWCertCheck pair.
      /// </summary>
      public static void Load()
      {
         Util.CheckInitialized();

         Debug.Load();

         try
         {
            // The default 2 is used when the HKLM value is absent; it falls into the
            // user-controlled branch below.
            int modeCombo = (int)Util.Registry_GetValue_Safe(mBaseKeyHKLM, Constants.Registry.Values.VERBOSE_LOGFILE, 2);
            // Values 0 and 1 let the machine fix logging off or on and lock the checkbox, so the
            // user's HKCU choice is ignored.
            if (modeCombo == 0 || modeCombo == 1)     // combo modes added to support HPUX compatibility
            {
               LogCheckboxEnabled = false;
               LogEnabled = modeCombo == 1;
            }
            else
            {
               LogCheckboxEnabled = true;

               // The default -1 marks that the user has never saved a choice; SaveLogEnabled
               // writes 0 or 1 here.
               int hkcu = (int)Util.Registry_GetValue_Safe(mBaseKeyHKCU, Constants.Registry.Values.VERBOSE_LOGFILE, -1);
               if (hkcu == -1)
               {
                  // Example: HKLM 4 with no HKCU value turns logging on. HKLM 4 with HKCU 0 turns
                  // it off, because a saved user choice wins.
                  LogEnabled = modeCombo == 4;   // combo logging may be on in HKLM
               }
               else
               {
                  LogEnabled = hkcu > 0;
               }
            }
         }
         catch (Exception)
         {
         }

         int flags = Util.Registry_GetIntValue_Safe(mCallingApp, Constants.Registry.Values.HW_CERT_CHECK, out bool fromHKLM);
         NativeHWCertCheck_FromHKLM = fromHKLM;
         // Any nonzero value enables the check, so 2 counts the same as 1.
         NativeHWCertCheck = (flags != 0);

         Loaded = true;
      }

      public static void Init(int value, int companyFeatures)
      {
         Util.CheckInitialized();

         Debug.Load();
      }

      public static bool Save(Form msgBoxParent)
      {
         try
         {
            return true;
         }
         catch (Exception e)
         {
            Logger.Log("RegistrySettings::Save, exception: " + e.ToString());

            if (msgBoxParent != null)
            {
               DialogResult dlgResult = Util.ShowMessage(
                  msgBoxParent,
                  Properties.Resources.Error_Registry_Save,
                  Properties.Resources.Error,
                  MessageBoxButtons.OK,
                  MessageBoxIcon.Error);
            }

            return false;
         }
      }

      public static bool IsDebugPre()
      {
         return Debug.UserEnv_IsPRE();
      }

      public static bool IsDebugDev()
      {
         return Debug.UserEnv_IsDEV();
      }

      public static bool IsDebugTest()
      {
         return Debug.UserEnv_IsTEST();
      }

      // Returns the full path to the log file set via the registry, or null if not set.
      public static string ReadCustomLogFile()
      {
         bool fromHklm;
         var path = Util.Registry_GetStringValue_Safe(mCallingApp, Constants.Registry.Values.LOG_FILE, out fromHklm);
         return string.IsNullOrWhiteSpace(path) ? null : path;
      }


      public static void SaveLogEnabled()
      {
         // Always writes to the user hive, never to HKLM. It stores 1 or 0 as a DWORD, which Load
         // reads back as the HKCU value.
         Util.Registry_SetValue_Safe(mBaseKeyHKCU, Constants.Registry.Values.VERBOSE_LOGFILE, LogEnabled ? 1 : 0, RegistryValueKind.DWord);
      }

      /// <summary>
      /// Reads the cache mode from the machine ETOKEN key first and falls back to the machine
      /// SIGNER key. It returns true only for a value defined in ePinCacheMode, and then mode holds
      /// that value; otherwise mode stays InstanceBased.
      /// </summary>
      public static bool IsPinCacheModeSet(out ePinCacheMode mode)
      {
         mode = ePinCacheMode.InstanceBased;

         int pinCacheMode = (int)Util.Registry_GetValue_Safe(Constants.Registry.Keys.Machine.ETOKEN, Constants.Registry.Values.PIN_CACHE_MODE, -1);

         if (pinCacheMode == -1)
         {
            Logger.Log("IsPinCacheModeSet: Key not set in ETOKEN key, searching for it in SIGNER key", Logger.Verbosity.DEFAULT);

            pinCacheMode = (int)Util.Registry_GetValue_Safe(Constants.Registry.Keys.Machine.SIGNER, Constants.Registry.Values.PIN_CACHE_MODE, -1);

            if (pinCacheMode > -1)
            {
               Logger.Log(string.Format("IsPinCacheModeSet: Found {0} in SIGNER key. Writing it into the ETOKEN key", pinCacheMode), Logger.Verbosity.DEFAULT);

               // The SIGNER copy is deleted only after the ETOKEN write succeeded, so a failed
               // write leaves the value where it was.
               if (Util.Registry_SetValue_Safe(Constants.Registry.Keys.Machine.ETOKEN, Constants.Registry.Values.PIN_CACHE_MODE, pinCacheMode, RegistryValueKind.DWord))
               {
                  Logger.Log("IsPinCacheModeSet: The value has been copied.", Logger.Verbosity.DEFAULT);

                  try
                  {
                     // Failures while opening or deleting are logged and swallowed, so the method
                     // still goes on to validate and return the value that was found.
                     using (RegistryKey regKeySigner = Registry.LocalMachine.OpenSubKey(Constants.ProductStrings.SIGNERSUBKEY, true))
                     {
                        if (Util.Registry_DeleteValue_Safe(regKeySigner, Constants.Registry.Values.PIN_CACHE_MODE))
                        {
                           Logger.Log("IsPinCacheModeSet: Value in SIGNER deleted successfully.", Logger.Verbosity.DEFAULT);
                        }
                     }
                  }
                  catch (Exception ex)
                  {
                     Logger.Log("IsPinCacheModeSet: Exception on Delete Value in the SIGNER: " + ex.Message, Logger.Verbosity.DEFAULT);
                  }
               }
            }
            else
            {
               Logger.Log("IsPinCacheModeSet: Key not present in SIGNER as well (secs)", Logger.Verbosity.DEFAULT);
            }
         }

         // The value was copied before this validation, so an undefined number such as 99 still
         // moves to ETOKEN but makes the method return false.
         if (pinCacheMode > -1)
         {
            if (Enum.IsDefined(typeof(ePinCacheMode), pinCacheMode))
            {
               mode = (ePinCacheMode)pinCacheMode;
               return true;
            }

            Logger.Log(string.Format("IsPinCacheModeSet: Found {0} in {1} key, but it doesn't match any of eCSPSettingsMode, so setting as default", Constants.Registry.Values.PIN_CACHE_MODE, pinCacheMode), Logger.Verbosity.DEFAULT);
         }

         return false;
      }

      /// <summary>
      /// IsPinCacheModeSet assigns mode on every path, so this returns InstanceBased when the value
      /// is absent or undefined.
      /// </summary>
      public static ePinCacheMode GetPinCacheMode()
      {
         ePinCacheMode mode = ePinCacheMode.InstanceBased;
         bool b = IsPinCacheModeSet(out mode);

         return mode;
      }


      public static string GetSignerInstallDir()
      {
         return (string)Util.Registry_GetValue_Safe(Constants.Registry.Keys.Machine.SIGNER, Constants.Registry.Values.INSTALLDIR);
      }

      public static string GetETokenInstallDir()
      {
         return (string)Util.Registry_GetValue_Safe(Constants.Registry.Keys.Machine.ETOKEN, Constants.Registry.Values.INSTALLDIR);
      }

      public static bool GetLogCertificateExclusionReason()
      {
         // Read from the per-user SIGNER key; -1 stands in for a missing value, so only a stored
         // positive number returns true.
         return (int)Util.Registry_GetValue_Safe(Constants.Registry.Keys.User.SIGNER, Constants.Registry.Values.LOG_EXCLUSION_REASON, -1) > 0;
      }

      public static bool GetETokenAutoLogin(out bool fromHKLM)
      {
         // Only an exact 1 enables auto-login. A stored 2 returns false here, while the notify and
         // message getters below would treat 2 as true.
         return Util.Registry_GetIntValue_Safe(eCallingApp.eToken, Constants.Registry.Values.AUTOLOGIN, out fromHKLM) == 1;
      }

      /// <summary>
      /// Opens the per-user GLOBALS key for writing and creates it if it is missing, then stores
      /// the flag as a DWORD 1 or 0. Registry exceptions propagate, so true is the only value
      /// returned.
      /// </summary>
      public static bool SetETokenAutoLogin(bool autoLogin, Form form)
      {
         Util.CheckInitialized();

         RegistryKey regUserGlobalsSA = Registry.CurrentUser.OpenSubKey(Constants.Registry.Keys.User.GLOBALS, true);
         if (regUserGlobalsSA == null)
         {
            regUserGlobalsSA = Registry.CurrentUser.CreateSubKey(Constants.Registry.Keys.User.GLOBALS, RegistryKeyPermissionCheck.ReadWriteSubTree);
         }

         if (regUserGlobalsSA != null)
         {
            regUserGlobalsSA.SetValue(Constants.Registry.Values.AUTOLOGIN, (autoLogin ? 1 : 0), RegistryValueKind.DWord);
            regUserGlobalsSA.Close();
            regUserGlobalsSA.Dispose();
         }

         return true;
      }

      public static bool GetETokenNotifyAlreadyRunning(out bool fromHKLM)
      {
         return Util.Registry_GetIntValue_Safe(eCallingApp.eToken, Constants.Registry.Values.NOTIFYALREADYRUNNING, out fromHKLM) != 0;
      }

      /// <summary>
      /// Same open-or-create-then-write pattern as SetETokenAutoLogin, for the already-running
      /// notification flag.
      /// </summary>
      public static bool SetETokenNotifyAlreadyRunning(bool notify)
      {
         Util.CheckInitialized();

         RegistryKey regUserGlobalsSA = Registry.CurrentUser.OpenSubKey(Constants.Registry.Keys.User.GLOBALS, true);
         if (regUserGlobalsSA == null)
         {
            regUserGlobalsSA = Registry.CurrentUser.CreateSubKey(Constants.Registry.Keys.User.GLOBALS, RegistryKeyPermissionCheck.ReadWriteSubTree);
         }

         if (regUserGlobalsSA != null)
         {
            regUserGlobalsSA.SetValue(Constants.Registry.Values.NOTIFYALREADYRUNNING, (notify ? 1 : 0), RegistryValueKind.DWord);
            regUserGlobalsSA.Close();
            regUserGlobalsSA.Dispose();
         }

         return true;
      }

      public static bool GetETokenShowNoNewCertificatesMessage(out bool fromHKLM)
      {
         return Util.Registry_GetIntValue_Safe(eCallingApp.eToken, Constants.Registry.Values.SHOWNONEWCERTIFICATESMSG, out fromHKLM) != 0;
      }

      /// <summary>
      /// Same open-or-create-then-write pattern, for the flag that
      /// GetETokenShowNoNewCertificatesMessage reads as nonzero.
      /// </summary>
      public static bool SetETokenShowNoNewCertificatesMessage(bool show)
      {
         Util.CheckInitialized();

         RegistryKey regUserGlobalsSA = Registry.CurrentUser.OpenSubKey(Constants.Registry.Keys.User.GLOBALS, true);
         if (regUserGlobalsSA == null)
         {
            regUserGlobalsSA = Registry.CurrentUser.CreateSubKey(Constants.Registry.Keys.User.GLOBALS, RegistryKeyPermissionCheck.ReadWriteSubTree);
         }

         if (regUserGlobalsSA != null)
         {
            regUserGlobalsSA.SetValue(Constants.Registry.Values.SHOWNONEWCERTIFICATESMSG, (show ? 1 : 0), RegistryValueKind.DWord);
            regUserGlobalsSA.Close();
            regUserGlobalsSA.Dispose();
         }

         return true;
      }

      // Returns true if there is a registry value under "User|Machine/Autorun|Autostart" pointing
      // to the correct file, located in the key specified by Util.GetETokenLocation().
      public static bool GetETokenStartWithWindows(out string regValue, out bool fromHKLM)
      {
         regValue = null;
         fromHKLM = false;

         // Without a known program location there is nothing to match, so both out values stay at
         // their null and false defaults.
         string eTokenLocation = Util.GetETokenLocation();
         if (eTokenLocation == null)
            return false;

         regValue = (string)Util.Registry_GetValue_Safe(Constants.Registry.Keys.Machine.AUTOSTART, Constants.Registry.Values.AUTOSTART);
         if (regValue != null)
         {
            // The check is a case-insensitive substring match, so a quoted path followed by
            // switches, as written by SetETokenStartWithWindows, still matches. The file must also
            // exist on disk.
            if (regValue.ContainsIgnoreCase(eTokenLocation))
            {
               if (System.IO.File.Exists(eTokenLocation))
               {
                  Logger.Log("GetETokenStartWithWindows: OK");

                  fromHKLM = true;
                  return true;
               }
            }
         }

         // Reached when HKLM has no match. regValue is overwritten with the user value, so after a
         // false return it holds whatever HKCU contained, possibly null.
         regValue = (string)Util.Registry_GetValue_Safe(Constants.Registry.Keys.User.AUTOSTART, Constants.Registry.Values.AUTOSTART);
         if (regValue != null)
         {
            if (regValue.ContainsIgnoreCase(eTokenLocation))
            {
               if (System.IO.File.Exists(eTokenLocation))
               {
                  Logger.Log("GetETokenStartWithWindows: OK");

                  // fromHKLM stays false here, which tells the caller the user hive supplied the
                  // match.
                  return true;
               }
            }
         }

         return false;
      }

      // Sets "User/Autorun|Autostart" registry value to the quoted eToken path followed by a switch when startWithWindows is true.
      // This is required so eToken is started when Windows starts.
      // If startWindows is false, it deletes the registry value.
      public static bool SetETokenStartWithWindows(bool callingFromEToken, bool startWithWindows, Form form)
      {
         Util.CheckInitialized();

         using (RegistryKey regKeyRun = Registry.CurrentUser.OpenSubKey(Constants.Registry.Keys.User.AUTOSTART, true))
         {
            if (startWithWindows)
            {
               // Example: with the location C:\App\t.exe the stored value is the path in double
               // quotes, then a space, a dash and the INSTALLED_BY_ETOKEN name.
               var csharpString = @"""{0}"" -{1}";
               // When the running process is eToken itself, its own executable path is used
               // instead of looking the location up.
               var etokenLocation = callingFromEToken ? Application.ExecutablePath : Util.GetETokenLocation();
               var valueToSet = string.Format(csharpString, etokenLocation, Constants.Registry.Values.INSTALLED_BY_ETOKEN);
               regKeyRun.SetValue(Constants.Registry.Values.AUTOSTART, valueToSet);
               Logger.Log(string.Format("SetETokenStartWithWindows: Value '{0}' set.", valueToSet));
            }
            else
            {
               // Passing false makes DeleteValue succeed silently when the value is already
               // absent.
               regKeyRun.DeleteValue(Constants.Registry.Values.AUTOSTART, false);
               Logger.Log("SetETokenStartWithWindows: Value deleted.");
            }
         }

         return true;
      }

      public static string GetForceUILangValue(eCallingApp callingApp)
      {
         bool fromHKLM;
         // Uses the per-app lookup, so the hive that supplied the value is reported in the log
         // line.
         var langCode = Util.Registry_GetStringValue_Safe(callingApp, Constants.Registry.Values.FORCEUILANG, out fromHKLM);

         // An empty string counts as missing, and the method returns null, not an empty language
         // code.
         if (!string.IsNullOrEmpty(langCode))
         {
            Logger.Log("GetForceUILangValue: " + (fromHKLM ? "HKLM" : "HKCU") + " = '" + langCode + "'");

            return langCode;
         }
         else
         {
            Logger.Log("GetForceUILangValue: Registry value not present");

            return null;
         }
      }

      public class CCompanyFeatures
      {
         /// <summary>
         /// Bit positions within the integer feature mask: bit 0 is DATAMAILBOX and bit 1 is SOFA.
         /// </summary>
         private enum REG_VALUES_COMPANY_FEATURES
         {
            DATAMAILBOX = 1 << 0,
            [Obsolete] SOFA = 1 << 1,
         };

         public CCompanyFeatures(int features = 0)
         {
            Set(features);
         }

         public bool DataMailbox { get; private set; } = false;
         [Obsolete] public bool SOFA { get; private set; } = false;

         /// <summary>
         /// 0 clears both flags. A negative value, or one above the limit from ComputeEnumSum,
         /// leaves the previous flags unchanged. Otherwise each flag is read from its bit; for
         /// example, 1 turns DataMailbox on and SOFA off.
         /// </summary>
         public void Set(int features = 0)
         {
            if (features == 0)
            {
               DataMailbox = SOFA = false;
            }
            else if (features > 0)
            {
               if (features <= Util.ComputeEnumSum(typeof(REG_VALUES_COMPANY_FEATURES)))
               {
                  DataMailbox = ((features & (int)REG_VALUES_COMPANY_FEATURES.DATAMAILBOX) != 0);
                  SOFA = ((features & (int)REG_VALUES_COMPANY_FEATURES.SOFA) != 0);

                  // The decoded flags are logged only when a company login is active.
                  if (Common.UserData != null && Common.UserData.Type == CurrentUserData.LoginType.LoginCompany)
                  {
                     Logger.Log($"CCompanyFeatures::Set: {features} = DATAMAILBOX({Util.GetOnOffString(DataMailbox)}), SOFA({Util.GetOnOffString(SOFA)})");
                  }
               }
            }
         }
      }

      public static class UI
      {
         public static bool CertDlgVisualCheckBoxEnabled { get; internal set; }     = true;
         public static bool CertDlgVisualCheckBoxChecked { get; internal set; }     = true;
      }

      public static class DocumentSignatures
      {
         public static bool AddTimeStamps             = true;
         public static bool AddTimeStamps_FromHKLM    { get; internal set; } = false;
         public static bool AddTimeStampsEnabled      = true;

         /// <summary>
         /// Re-reads the machine SIGNER key on every access; -1 is returned when the value is
         /// absent.
         /// </summary>
         public static int MinimumSignatureKeyLength  { get { return (int)Util.Registry_GetValue_Safe(Constants.Registry.Keys.Machine.SIGNER, Constants.Registry.Values.MINIMUM_SIGNATURE_KEY_LENGTH, -1); } }

         public static bool GetSkipCertOriginCheck(out bool fromHKLM)
         {
            // Only an exact 1 skips the check; any other stored value returns false.
            return Util.Registry_GetIntValue_Safe(eCallingApp.Signer, Constants.Registry.Values.SKIPCERTORIGINCHECK, out fromHKLM) == 1;
         }
      }

      public static class Proxy
      {
         public static bool LoadedFromHKLM { get; private set; } = false;
         public static int ModeInt;
         public static string URL;
         public static string UserName;
         public static string EncryptedPassword;
         public static int Compat;

         static Proxy() { }

         /// <summary>
         /// The hive that supplied the proxy mode also decides where the URL, user, password and
         /// compat values come from, so all fields come from a single hive.
         /// </summary>
         public static void Load()
         {
            ModeInt = LoadModeInt(eCallingApp.eToken, out bool fromHKLM);
            LoadedFromHKLM = fromHKLM;

            var baseKey = LoadedFromHKLM ? mBaseKeyHKLM : mBaseKeyHKCU;

            URL = (string)Util.Registry_GetValue_Safe(baseKey, Constants.Registry.Values.PROXY_URL);
            UserName = (string)Util.Registry_GetValue_Safe(baseKey, Constants.Registry.Values.PROXY_USR);
            EncryptedPassword = (string)Util.Registry_GetValue_Safe(baseKey, Constants.Registry.Values.PROXY_PWD);
            // Compat defaults to 0 when absent, while the string fields are left as whatever the
            // lookup returns for a missing value.
            Compat = (int)Util.Registry_GetValue_Safe(baseKey, Constants.Registry.Values.PROXY_COMPAT, 0);
         }

         public static int LoadModeInt(eCallingApp app, out bool fromHKLM)
         {
            // Passes x > 0 to the per-app lookup together with the PROXY_MODE name; fromHKLM
            // reports which hive answered.
            return Util.Registry_GetIntValue_Safe(app, Constants.Registry.Values.PROXY_MODE, (x) => x > 0, out fromHKLM);
         }

         /// <summary>
         /// Writes to HKCU even when Load read from HKLM. Null strings are stored as empty strings,
         /// so the values exist after saving.
         /// </summary>
         public static void Save()
         {
            Util.Registry_SetValue_Safe(mBaseKeyHKCU, Constants.Registry.Values.PROXY_MODE, ModeInt, RegistryValueKind.DWord);
            bool b1 = Util.Registry_SetValue_Safe(mBaseKeyHKCU, Constants.Registry.Values.PROXY_URL, URL ?? string.Empty, RegistryValueKind.String);
            bool b2 = Util.Registry_SetValue_Safe(mBaseKeyHKCU, Constants.Registry.Values.PROXY_USR, UserName ?? string.Empty, RegistryValueKind.String);
            bool b3 = Util.Registry_SetValue_Safe(mBaseKeyHKCU, Constants.Registry.Values.PROXY_PWD, EncryptedPassword ?? string.Empty, RegistryValueKind.String);
            bool b4 = Util.Registry_SetValue_Safe(mBaseKeyHKCU, Constants.Registry.Values.PROXY_COMPAT, Compat, RegistryValueKind.DWord);
         }
      }

      public static class Auth
      {
         /// <summary>
         /// Each property in this class reads the registry on every access; the HKLM and HKCU
         /// variants let callers compare the two hives.
         /// </summary>
         public static string UrlHKLM
         {
            get { return (string)Util.Registry_GetValue_Safe(mBaseKeyHKLM, Constants.Registry.Values.LTDAUTH_URL); }
         }

         public static string UrlHKCU
         {
            get { return (string)Util.Registry_GetValue_Safe(mBaseKeyHKCU, Constants.Registry.Values.LTDAUTH_URL); }
         }

         public static string UserHKLM
         {
            get { return (string)Util.Registry_GetValue_Safe(mBaseKeyHKLM, Constants.Registry.Values.LTDAUTH_USR); }
         }

         public static string UserHKCU
         {
            get { return (string)Util.Registry_GetValue_Safe(mBaseKeyHKCU, Constants.Registry.Values.LTDAUTH_USR); }
         }

         public static string PassHKLM
         {
            get { return (string)Util.Registry_GetValue_Safe(mBaseKeyHKLM, Constants.Registry.Values.LTDAUTH_PSW); }
         }

         public static string PassHKCU
         {
            get { return (string)Util.Registry_GetValue_Safe(mBaseKeyHKCU, Constants.Registry.Values.LTDAUTH_PSW); }
         }

         /// <summary>
         /// Removes only the user copies of the URL, user and password values from the per-user
         /// GLOBALS key; the HKLM values are left as they are.
         /// </summary>
         public static void DeleteFromHKCU()
         {
            using (RegistryKey k = Registry.CurrentUser.OpenSubKey(Constants.Registry.Keys.User.GLOBALS, true))
            {
               Util.Registry_DeleteValue_Safe(k, Constants.Registry.Values.LTDAUTH_USR);
               Util.Registry_DeleteValue_Safe(k, Constants.Registry.Values.LTDAUTH_PSW);
               Util.Registry_DeleteValue_Safe(k, Constants.Registry.Values.LTDAUTH_URL);
            }
         }
      }
   }
}
