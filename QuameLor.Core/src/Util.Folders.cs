/*
 * Static helpers that configure proxies for web requests, keep a copy of the user's signature
 * image, show a shared wait dialog, open links, and build the application-data, documents and
 * temporary paths that the rest of the program writes to. Proxy handling reads and can rewrite the
 * shared Common.ProxySettings, so a failure in ApplyProxy changes what later calls and GetWebProxy
 * choose. Folder results are cached in static fields, so a process keeps using one
 * application-data folder and one temporary folder. Most methods call CheckInitialized before
 * doing anything else. Temporary folder paths end in a backslash, so the temp-file helpers build
 * file paths by plain concatenation.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Linq;
using System.Numerics;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Windows.Forms;
using QuameLor.Core.Logging;
using QuameLor.Core.Properties;

namespace QuameLor.Core
{
    public partial class Util
    {
        /// <summary>
        /// Assigns request.Proxy from the shared proxy settings and returns the same request, or
        /// null for a null request. NO_PROXY clears the proxy. CUSTOM_PROXY with a non-empty URL
        /// builds a WebProxy, adding credentials only when a username is set. Every other case uses
        /// the system proxy, and a failure while building the custom proxy falls back to the system
        /// proxy as well.
        /// </summary>
        public static System.Net.WebRequest ApplyProxy(System.Net.WebRequest request)
        {
            // The null test inside the log call lets the entry message be written before the null
            // guard below without throwing.
            Logger.Log("Util.ApplyProxy: request = " +          // Don't localize
              StringValueOrNullStr(request == null ? null : request.RequestUri.ToString()) + "...", Logger.Verbosity.DEFAULT);
            // Paired with the Unindent in the finally block, so log nesting stays balanced even on
            // the early null return or an exception.
            Logger.Indent();
            try
            {
                CheckInitialized();

                if (request == null)
                {
                    Logger.Log("Util.ApplyProxy: request is null, nothing to do", Logger.Verbosity.DEFAULT);
                    return null;
                }

                // Settings are loaded once, for the Signer app, and stored in Common, so later
                // calls and GetWebProxy reuse the same object.
                if (Common.ProxySettings == null)
                    Common.ProxySettings = LoadProxySettings(eCallingApp.Signer);

                Logger.Log("Proxy mode = " + Common.ProxySettings.Mode, Logger.Verbosity.DEFAULT);

                if (Common.ProxySettings == null || Common.ProxySettings.Mode == ProxySettings.ProxyMode.NO_PROXY)
                {
                    request.Proxy = null;
                } // of no proxy
                else if (Common.ProxySettings.Mode == ProxySettings.ProxyMode.CUSTOM_PROXY && !string.IsNullOrEmpty(Common.ProxySettings.URL)) // custom proxy
                {
                    Logger.Log("Using custom proxy", Logger.Verbosity.DEFAULT);
                    // Any exception here, for example from new Uri on a malformed URL, switches
                    // the shared mode to IE_PROXY, so every later call skips the custom proxy
                    // until the settings are reloaded.
                    try
                    {
                        System.Net.WebProxy webProxy = new System.Net.WebProxy();
                        if (!string.IsNullOrEmpty(Common.ProxySettings.Username))
                            webProxy.Credentials = new System.Net.NetworkCredential(Common.ProxySettings.Username, Common.ProxySettings.Password);
                        webProxy.Address = new Uri(Common.ProxySettings.URL);
                        // The username goes through HideUserName before logging, and the password
                        // is not logged.
                        Logger.Log(string.Format("Custom proxy: '{0}', credentials: '{1}'", webProxy.Address, HideUserName(Common.ProxySettings.Username)), Logger.Verbosity.DEFAULT);
                        request.Proxy = webProxy;
                    }
                    catch (Exception e)
                    {
                        Logger.Log(e.ToString(), Logger.Verbosity.DEFAULT);
                        Logger.Log("Error while obtaining proxy at Url: '" + Common.ProxySettings.URL + "', changing mode to IE_PROXY...", Logger.Verbosity.DEFAULT);
                        Common.ProxySettings.Mode = ProxySettings.ProxyMode.IE_PROXY;
                        request.Proxy = GetSystemProxy(request.RequestUri.ToString());
                    }
                } // of custom proxy
                else // IE Proxy mode
                {
                    Logger.Log("Using IE (system) proxy", Logger.Verbosity.DEFAULT);
                    // The shared mode is also rewritten when it was CUSTOM_PROXY with an empty
                    // URL, so the stored settings end up in IE_PROXY mode.
                    Common.ProxySettings.Mode = ProxySettings.ProxyMode.IE_PROXY;
                    request.Proxy = GetSystemProxy(request.RequestUri.ToString());
                    // Credentials are set only when a system proxy was found: the default network
                    // credentials for the proxy URI, with the Basic scheme.
                    if (request.Proxy != null)
                        request.Proxy.Credentials = System.Net.CredentialCache.DefaultNetworkCredentials.GetCredential(GetSystemProxyUri(request.RequestUri.ToString()), "Basic");
                } // of IE Proxy mode
            }
            finally
            {
                Logger.Unindent();
                Logger.Log("Done", Logger.Verbosity.DEFAULT);
            }

            return request;
        }

        /// <summary>
        /// Picks a proxy with the same three-way choice as ApplyProxy but returns it instead of
        /// assigning it. It does not load settings, so unloaded settings mean no proxy. It never
        /// changes the mode, sets no credentials for the system proxy, and any exception gives
        /// null.
        /// </summary>
        public static System.Net.WebProxy GetWebProxy(string forUrl)
        {
            try
            {
                if (Common.ProxySettings == null || Common.ProxySettings.Mode == ProxySettings.ProxyMode.NO_PROXY)
                    return null;
                else if (Common.ProxySettings.Mode == ProxySettings.ProxyMode.CUSTOM_PROXY && !string.IsNullOrEmpty(Common.ProxySettings.URL)) // custom proxy
                {
                    System.Net.WebProxy webProxy = new System.Net.WebProxy();
                    if (!string.IsNullOrEmpty(Common.ProxySettings.Username))
                        webProxy.Credentials = new System.Net.NetworkCredential(Common.ProxySettings.Username, Common.ProxySettings.Password);
                    webProxy.Address = new Uri(Common.ProxySettings.URL);
                    return webProxy;
                }
                else // IE Proxy mode
                {
                    return GetSystemProxy(forUrl);
                }
            }
            catch (Exception e)
            {
                Logger.Log("Util.GetWebProxy: Exception: " + e.Message, Logger.Verbosity.DEFAULT);
                return null;
            }
        }

        /// <summary>
        /// Copies the selected image into the application-data folder under a fixed name that keeps
        /// the source extension, overwriting any earlier copy. For example, C:\pics\me.png becomes
        /// the application-data folder plus the SIGNATURE_IMAGE_FILE_NAME constant plus .png. The
        /// new path is stored in Common.UserData.SigImagePath. An empty input gives null, and copy
        /// errors are logged and rethrown.
        /// </summary>
        public static string CreateSignatureImageCopy(string selectedImagePath)
        {
            CheckInitialized();

            if (string.IsNullOrEmpty(selectedImagePath))
                return null;

            try
            {
                // GetApplicationDataFolder ends with a backslash, so plain concatenation forms a
                // valid file path.
                string docsFilepath = Util.GetApplicationDataFolder() + Constants.SIGNATURE_IMAGE_FILE_NAME + Path.GetExtension(selectedImagePath);

                // The comparison is ordinal and case-sensitive. When the path already matches,
                // nothing is copied and SigImagePath is left unchanged.
                if (docsFilepath.Equals(selectedImagePath))
                { // image is in the app folder, do not copy
                    return docsFilepath;
                }

                Logger.Log("Util.CreateSignatureImageCopy - selectedImagePath: " + selectedImagePath + ", docsFilepath: " + docsFilepath, Logger.Verbosity.DEFAULT);

                File.Copy(selectedImagePath, docsFilepath, true);

                Logger.Log("Util.CreateSignatureImageCopy - File.Copy() succeeded", Logger.Verbosity.DEFAULT);

                Common.UserData.SigImagePath = docsFilepath; 

                return docsFilepath;
            }
            catch (Exception e)
            {
                Logger.Log("Util.CreateSignatureImageCopy - EXCEPTION: " + e.Message, Logger.Verbosity.DEFAULT);
                throw;
            }
        }

        /// <summary>
        /// Only one wait dialog exists at a time, held in mWaitDlg, and a call made while one is
        /// showing is ignored. Show returns at once, so the caller must call HideWaitDialog to
        /// remove it.
        /// </summary>
        public static void DisplayWaitDialog(IWin32Window owner, string msg, bool showCancel)
        {
            if (mWaitDlg != null)
                return;

            mWaitDlg = new WaitDlg(msg, showCancel);

            //Show the dialog in Center Screen
            mWaitDlg.StartPosition = FormStartPosition.CenterScreen;

            //Show the wait dialog using Modal
            mWaitDlg.Show(owner);
        }
        public static void HideWaitDialog()
        {
            if (mWaitDlg == null)
                return;

            // Clearing the field after Close lets the next DisplayWaitDialog create a new dialog.
            mWaitDlg.Close();
            mWaitDlg = null;
        }
        /// <summary>
        /// When an application is given, starts it with the URL as its argument. If that start
        /// throws, or no application is given, the URL is opened through the shell's default
        /// handler. If that also fails, an error message is shown to the user.
        /// </summary>
        public static void OpenLink(Form form, string url, string openInApplication = null)
        {
            Logger.Log("OpenLink: url: " + url + " - app: " + StringOrNullStr(openInApplication) + "...", Logger.Verbosity.DEFAULT);
            Logger.Indent();
            bool appStartSuccess = true;
            try
            {
                if (!string.IsNullOrEmpty(openInApplication))
                {
                    try
                    {
                        System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo() { CreateNoWindow = false, FileName = openInApplication, Arguments = url });
                        // Despite its name, the flag stays true only while the shell fallback
                        // below still has to run, so a successful start here prevents a second
                        // launch.
                        appStartSuccess = false;
                    }
                    catch (Exception e)
                    {
                        Logger.Log("Util.OpenLink() Exception: " + e.Message + ", trying system wide link...", Logger.Verbosity.DEFAULT);
                    }
                }

                // Process.Start with a bare URL hands it to the shell, which opens it with the
                // registered default application.
                if (appStartSuccess)
                    System.Diagnostics.Process.Start(url);
            }
            catch (Exception)
            {
                Logger.Log("Util.OpenLink() - failed to open URL: " + url, Logger.Verbosity.DEFAULT);
                ShowMessage(form, Resources.Error_NoDefaultApplication, Resources.Error);
            }
            finally
            {
                Logger.Unindent();
                Logger.Log("OpenLink: done", Logger.Verbosity.DEFAULT);
            }
        }

        /// <summary>
        /// Shows a modal dialog whose action button leads to the link from
        /// Get602IDRegistrationLink.
        /// </summary>
        public static void DisplayNotRegisteredWarning(Form parent)
        {
            (new NotRegisteredDlg(Resources.NotRegistered_NoAccount, null, Get602IDRegistrationLink(), Resources.BtnSignUp, null)).ShowDialog(parent);
        }
        /// <summary>
        /// Shows a modal dialog that points the user to QUALIFIED_SIGNER_SERVICE_URL.
        /// </summary>
        public static void DisplayNonQSUserWarning(Form parent)
        {
            (new NotRegisteredDlg(Resources.NotRegistered_NonQS, null, Constants.QUALIFIED_SIGNER_SERVICE_URL, Resources.BtnRegister, null)).ShowDialog(parent);
        }
        /// <summary>
        /// Returns the development registration URL when the registry marks a debug-dev setup, and
        /// the production URL otherwise.
        /// </summary>
        public static string Get602IDRegistrationLink()
        {
            CheckInitialized();

            if (RegistrySettings.IsDebugDev())
                return Constants.REGISTRATION_URL_602ID_DEV;
            else
                return Constants.REGISTRATION_URL_602ID;
        }
        /// <summary>
        /// This and the next two methods always return null, so callers must handle a missing
        /// default image.
        /// </summary>
        public static string GetDefaultSignatureImageName()
        {
            return null;
        }
        public static Stream GetDefaultSignatureImageResourceStream(out string resourceName)
        {
            resourceName = null;
            return null;
        }

        public static string GetDefaultSignatureImageFileFromResources()
        {
            return null;
        }
        
        /// <summary>
        /// A debug user environment from the registry applies only to 602ID or Sofa logins, and
        /// only when debug settings exist. In every other case the result is Prod.
        /// </summary>
        public static ServiceEnvironment GetUserEnvForCurrentLogin()
        {
            if (Common.UserData != null && (Common.UserData.Type == CurrentUserData.LoginType.Login602ID || Common.UserData.Type == CurrentUserData.LoginType.LoginSofa))
            {
                if (RegistrySettings.Debug != null)
                    return RegistrySettings.Debug.UserEnv;
            }
            return ServiceEnvironment.Prod;
        }

        /// <summary>
        /// Caches the folder in mApplicationDataFolder and recomputes it when the cached directory
        /// no longer exists.
        /// </summary>
        public static string GetApplicationDataFolder()
        {
            CheckInitialized();

            if (mApplicationDataFolder == null || !Directory.Exists(mApplicationDataFolder))
            {
                // Builds a path under the roaming AppData folder with a trailing backslash.
                string resultPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\" + Common.APP_NAME_SHORT + "\\";
                try
                {
                    if (!Directory.Exists(resultPath))
                    { // create user data folder
                        Directory.CreateDirectory(resultPath);
                    }
                    // When the folder cannot be created or written to, MoveFromInstallPathToUser
                    // supplies the path instead.
                    if (!IsDirectoryWriteable(resultPath))
                    {
                        resultPath = MoveFromInstallPathToUser(Common.InstallPath, null, GetHomeFolder(Common.InstallPath));
                    }
                }
                catch (Exception)
                {
                    resultPath = MoveFromInstallPathToUser(Common.InstallPath, null, GetHomeFolder(Common.InstallPath));
                }

                // A null result is stored as an empty string. Directory.Exists returns false for
                // that, so the next call tries again.
                mApplicationDataFolder = resultPath == null ? string.Empty : resultPath;
            }

            return mApplicationDataFolder;
        }

        /// <summary>
        /// Builds the documents folder for the app returned by GetCallingApp.
        /// </summary>
        public static string BuildMyDocumentsSignerFolderPath(bool useSW602Folder, bool createIfNotExists)
        {
            return BuildDocumentsFolderPathForApp(GetCallingApp(), useSW602Folder, createIfNotExists);
        }
        /// <summary>
        /// Returns Documents\Signer, or Documents\seldetor\Signer when useSW602Folder is set. The
        /// eToken app uses its own name instead of Signer. When createIfNotExists is false the
        /// directory is not created, and only its full path is resolved.
        /// </summary>
        public static string BuildDocumentsFolderPathForApp(eCallingApp forApp, bool useSW602Folder, bool createIfNotExists)
        {
            string automaticallySavedDocsDir;
            if (useSW602Folder)
                automaticallySavedDocsDir = Path.Combine(GetMyDocumentsFolder(), "seldetor", forApp == eCallingApp.eToken ? Constants.APP_NAME_ETOKEN : "Signer");
            else
                automaticallySavedDocsDir = Path.Combine(GetMyDocumentsFolder(), forApp == eCallingApp.eToken ? Constants.APP_NAME_ETOKEN : "Signer");

            try
            {
                DirectoryInfo createdInfo = createIfNotExists ? Directory.CreateDirectory(automaticallySavedDocsDir) : new DirectoryInfo(automaticallySavedDocsDir);
                if (createdInfo != null)
                    automaticallySavedDocsDir = createdInfo.FullName;
            }
            catch (Exception e)
            {
                // On failure the combined path is still returned, so the folder may not exist.
                Logger.Log("Util.BuildDocumentsFolderPathForApp: EXCEPTION:  - perhaps a name conflict? Exception: " + e, Logger.Verbosity.DEFAULT);
            }

            return automaticallySavedDocsDir;
        }


        /// <summary>
        /// Builds a per-process suffix by joining the current tick count and the absolute value of
        /// a random signed 32-bit number, with no separator between them. It is computed once and
        /// cached, so every temp folder in a process shares it.
        /// </summary>
        private static string TempFolderTimestamp()
        {
            if (string.IsNullOrWhiteSpace(mTempFolderTimestamp))
            {
                StringBuilder sb = new StringBuilder();
                sb.Append(DateTime.Now.Ticks);

                try
                {
                    byte[] b = new byte[4];
                    RNGCryptoServiceProvider rng = new RNGCryptoServiceProvider();
                    rng.GetBytes(b);
                    // Four bytes read as a little-endian signed value lie between -2147483648 and
                    // 2147483647, so Abs gives at most ten digits.
                    BigInteger r = new BigInteger(b);
                    sb.Append(BigInteger.Abs(r).ToString());
                }
                catch (Exception e)
                {
                    Logger.Log("Error while generating cryptographically strong pseudo-random number: " + e.ToString(), Logger.Verbosity.DEFAULT);
                    // The fallback appends 0 to 9999, so the suffix can be shorter.
                    sb.Append(new Random().Next(10000));
                }

                mTempFolderTimestamp = sb.ToString();
                Logger.Log("Util.TempFolderTimestamp: " + mTempFolderTimestamp, Logger.Verbosity.DEFAULT);
            }
            return mTempFolderTimestamp;
        }

        /// <summary>
        /// Returns the temporary folder with a trailing backslash, or an empty string when it
        /// cannot be built.
        /// </summary>
        public static string GetTempFolder(bool log = true)
        {
            CheckInitialized();

            string temp_ = null;
            try
            {
                // In IE protected mode the IE LocalLow folder is used first. The OS temp path is
                // used only if that folder is empty.
                if (Common.StartedFromIEProtectedMode)
                {
                    // this is because when running IE in protected mode, apps cannot access the OS temp folder...
                    temp_ = IE_GetLocalLowFolder();
                    if (string.IsNullOrEmpty(temp_))
                        temp_ = Path.GetTempPath(); // last resort - to indicate in the message
                }
                else
                {
                    temp_ = Path.GetTempPath();
                }

                // The optional app subfolder, and the per-process subfolder inside it, are set by
                // these two flags.
                if (UseTempFolderSignerPart)
                {
                    if (UseTempFolderTimestamp)
                        temp_ = Path.Combine(temp_, Common.APP_NAME_SHORT, "I3aC2488074c04514h9fe0babb3809cae3jaa1dd5ace44b4a51784f22db2bf75ec" + TempFolderTimestamp());
                    else
                        temp_ = Path.Combine(temp_, Common.APP_NAME_SHORT);
                }

                try
                {
                    // CreateDirectory succeeds when the folder already exists. On failure the
                    // uncreated path is kept and only logged.
                    temp_ = Directory.CreateDirectory(temp_).FullName;
                }
                catch(Exception e)
                {
                    Logger.DebugLog("I3aC7f663e052d142accB713be5" + e.Message);
                }

                // The trailing backslash lets callers append file names directly.
                if (temp_ == null)
                    temp_ = "";
                else if (!temp_.EndsWith("\\"))
                    temp_ += "\\";
            }
            catch (Exception e)
            {
                Logger.Log("GetTempFolder - Exception GetTempPath(): " + e.ToString(), Logger.Verbosity.DEFAULT);
                temp_ = "";
            }
            if (log)
                Logger.DebugLog("I3aC461d304ba5d4ab9B113a6ed5" + temp_);
            return temp_;
        }
        /// <summary>
        /// Deletes the files directly inside the temporary folder, then the folder itself once no
        /// files are left. Returns true unless an exception reaches the outer catch.
        /// </summary>
        public static bool DeleteTempFolder()
        {
            Logger.Log("Util.DeleteTempFolder...", Logger.Verbosity.DEFAULT);
            Logger.Indent();

            CheckInitialized();

            bool appStartSuccess = false;
            string tempPath = "";
            try
            {
                tempPath = GetTempFolder();
                DirectoryInfo di = new DirectoryInfo(tempPath);
                if (di.Exists)
                {
                    // Only top-level files are removed. A file that fails to delete is logged and
                    // skipped.
                    foreach (FileInfo fi in di.EnumerateFiles())
                    {
                        try
                        {
                            fi.Delete();
                        }
                        catch (Exception e)
                        {
                            Logger.Log("Failed to delete file: " + fi.FullName + ", error: " + e.Message, Logger.Verbosity.DEFAULT);
                        }
                    }
                    // DirectoryInfo.Delete without recursion throws if subfolders remain, and that
                    // exception makes the method return false.
                    if (di.GetFiles().Length == 0)
                    {
                        di.Delete();
                        Logger.Log("Failed to delete folder: " + di.FullName + " - not empty", Logger.Verbosity.DEFAULT);
                    }
                }

                appStartSuccess = true;
            }
            catch (Exception e)
            {
                Logger.Log(String.Format("Nepodarilo sa vymazat docasny priecinok {0}.\n\nDetail chyby: {1}", tempPath, e), Logger.Verbosity.DEFAULT);
            }
            finally
            {
                Logger.Unindent();
                Logger.Log("Util.DeleteTempFolder => " + appStartSuccess, Logger.Verbosity.DEFAULT);
            }

            return appStartSuccess;
        }
        /// <summary>
        /// Picks a file name in the temporary folder that does not exist yet. The file itself is
        /// not created.
        /// </summary>
        public static string GetTempFile(string desiredNameWithoutExtension = null, string desiredExtension = null, bool requestDeletionOnExit = false)
        {
            CheckInitialized();

            string dir = GetTempFolder(true);

            // Without a desired name, a fixed base name is used.
            string nameWithoutExtension = string.IsNullOrWhiteSpace(desiredNameWithoutExtension) ? "I3aC2de47693401415bE332e77ef" : desiredNameWithoutExtension;
            int num = -1;

            string res;
            // The extension defaults to "tmp" for null or whitespace, and a leading dot is added
            // when it is missing.
            string extension = StringOrDefault(desiredExtension, "tmp", EInputStringEmptiness.NullOrWhiteSpace);
            if (!extension.StartsWith("."))
                extension = "." + extension;

            do
            {
                // The first attempt uses no number, later attempts use 1, 2 and so on. For
                // "report" and "pdf": report.pdf, then report1.pdf, then report2.pdf.
                res = dir + nameWithoutExtension + ((++num == 0) ? "" : num.ToString()) + extension;
            }
            while (File.Exists(res)) ;

            // When asked, the chosen path is registered with Common for deletion when the
            // application exits.
            if (requestDeletionOnExit)
                Common.RequestFileDeletionOnExit(res);

            return res;
        }

        public static string GetTempFile_Backup(bool log = true)
        {
            CheckInitialized();

            // The name is fixed, so every call in a process returns the same path.
            string temp_ = GetTempFolder(log) + "I3aCa2717a83c44117dB790831bb3cb21fb";
            Logger.LogIf(log, "I3aC4f0e77d7a8c47318da224f05" + temp_ + "I3aC80c81ae3b2d4aae8d029d91087cbd3a", Logger.Verbosity.DEFAULT);
            return temp_;
        }
        /// <summary>
        /// Returns a fixed file path in the temporary folder, or in an optional subfolder of it,
        /// and creates an empty file there when bCreate is set.
        /// </summary>
        public static string GetTempFile_ToSign(bool bCreate = false, bool log = true, string subFolder = null, string extension = "pdf")
        {
            CheckInitialized();

            string temp_ = GetTempFolder(log);
            if (!string.IsNullOrWhiteSpace(subFolder))
            {
                string subFolderPath = Path.Combine(temp_, subFolder);
                if (!Directory.Exists(subFolderPath))
                {
                    Logger.LogIf(log, "I3aC8f32b9257df4bd8Aa28c2df838b744d" + subFolder + "I3aC19312002eb245ee973d23d58db2687b", Logger.Verbosity.DEFAULT);
                    try
                    {
                        Directory.CreateDirectory(subFolderPath);
                        // If the subfolder cannot be created, temp_ stays the temporary folder
                        // root and the file goes there.
                        temp_ = subFolderPath;
                    }
                    catch (Exception e)
                    {
                        Logger.Log("I3aC40de253b51342358cd96b79" + subFolderPath + "I3aC22f1a93fd296448bB8273505cd" + e.Message, Logger.Verbosity.DEFAULT);
                        Logger.Log("GetTempFile_ToSign: Continuing without the subfolder", Logger.Verbosity.DEFAULT);
                    }
                }
                else
                    temp_ = subFolderPath;
                // Path.Combine does not add a trailing backslash, so one is added before the file
                // name is appended.
                if (!temp_.EndsWith("\\"))
                    temp_ += "\\";
            }

            string res = temp_ + "I3aC996a292a6cc447f9f7c1716";

            // "pdf" and "tmp", in any case, keep the fixed name as it is. Any other value replaces
            // its extension through Path.ChangeExtension; for example "xml" gives the same name
            // ending in .xml.
            if (!"pdf".Equals(extension, StringComparison.OrdinalIgnoreCase))
            {
                if (!"tmp".Equals(extension, StringComparison.OrdinalIgnoreCase))
                    res = Path.ChangeExtension(res, extension);
            }

            try
            {
                // The file is created only when it is absent, and any creation error is ignored.
                if (bCreate)
                {
                    if (!File.Exists(res))
                    {
                        using (File.Create(res))
                        { // Ensure that next attempt to save file (overwriting mode) will not fail if this file exists
                        }
                    }
                }
            }
            catch (Exception)
            {

            }

            Logger.LogIf(log, "I3aCec3e0645b8545a4B2eaeb6d7070497c" + res + "I3aC80c81ae3b2d4aae8d029d91087cbd3a", Logger.Verbosity.DEFAULT);
            return res;
        }
        /// <summary>
        /// Same extension rule as GetTempFile_ToSign, with a different fixed name and no subfolder.
        /// </summary>
        public static string GetTempFile_Signed(bool log = true, string extension = "pdf")
        {
            CheckInitialized();

            string res = GetTempFolder(log) + "I3aCfcd7e146f5744ba95946d01149de887";

            if (!"pdf".Equals(extension, StringComparison.OrdinalIgnoreCase))
            {
                if (!"tmp".Equals(extension, StringComparison.OrdinalIgnoreCase))
                    res = Path.ChangeExtension(res, extension);
            }

            Logger.LogIf(log, "I3aC17ef2f73af840c0B695c80a125cbొ180" + res + "I3aC80c81ae3b2d4aae8d029d91087cbd3a", Logger.Verbosity.DEFAULT);
            return res;
        }
        /// <summary>
        /// Returns a fixed path in the temporary folder, so repeated calls share one file.
        /// </summary>
        public static string GetTempFile_Save(bool log = true)
        {
            CheckInitialized();

            string res = GetTempFolder(log) + "I3aC26c89cc6894f5b8dc150e03e6fe2c5";
            Logger.LogIf(log, "I3aC364f3340dba4206Bd6fa385b345f252" + res + "I3aC80c81ae3b2d4aae8d029d91087cbd3a", Logger.Verbosity.DEFAULT);
            return res;
        }
        /// <summary>
        /// Returns a fixed path in the temporary folder, so repeated calls share one file.
        /// </summary>
        public static string GetTempFile_RemoveSignatures(bool log = true)
        {
            CheckInitialized();

            string res = GetTempFolder(log) + "I3aC73a1477572d47a29e96f4ae1c24e93c";
            Logger.LogIf(log, "I3aC076c0445372447E88cd7b24" + res + "I3aC80c81ae3b2d4aae8d029d91087cbd3a", Logger.Verbosity.DEFAULT);
            return res;
        }
        /// <summary>
        /// The display file uses the same extension rule as GetTempFile_ToSign.
        /// </summary>
        public static string GetTempFile_Display(bool log = true, string extension = "pdf")
        {
            CheckInitialized();

            string res = GetTempFolder(log) + "I3aC788f89dedbc471bA37bda1cde2f7d97";

            if (!"pdf".Equals(extension, StringComparison.OrdinalIgnoreCase))
            {
                if (!"tmp".Equals(extension, StringComparison.OrdinalIgnoreCase))
                    res = Path.ChangeExtension(res, extension);
            }

            Logger.LogIf(log, "I3aC02e3dd4c43d4fd09A8317acc1792ae4" + res + "I3aC80c81ae3b2d4aae8d029d91087cbd3a", Logger.Verbosity.DEFAULT);
            return res;
        }
        /// <summary>
        /// Logging here uses a plain if instead of LogIf, which has the same effect.
        /// </summary>
        public static string GetTempFile_ToFix(bool log = true)
        {
            CheckInitialized();

            string res = GetTempFolder(log) + "I3aC466bf5b5b284f448cdf353a621bf339";
            if (log)
                Logger.Log("I3aCb6c855370704b7f93fcc156851001cƗ" + res + "I3aC80c81ae3b2d4aae8d029d91087cbd3a", Logger.Verbosity.DEFAULT);
            return res;
        }
        /// <summary>
        /// Copies the file over the fixed display path, then passes the copy to SetReadOnly_Safe.
        /// </summary>
        public static string CopyToTempFile_Display(string file)
        {
            CheckInitialized();

            try
            {
                if (!string.IsNullOrEmpty(file))
                {
                    string newFile = GetTempFile_Display(true, "pdf");
                    File.Copy(file, newFile, true);
                    bool res = SetReadOnly_Safe(newFile, false, false);
                    return newFile;
                }
            }
            catch (Exception e)
            {
                Logger.Log("EXCEPTION: Util.CopyToTempFile_Display: " + e.ToString(), Logger.Verbosity.DEFAULT);
            }
            // For an empty path, or any failure, the original path is returned, so the caller
            // still has a file to open.
            return file;
        }

        public static bool IsOS64Bit()
        {
            // An 8-byte pointer means a 64-bit process and so a 64-bit OS. A 32-bit process on a
            // 64-bit OS is detected through IsWow64.
            return (IntPtr.Size == 8 || (IntPtr.Size == 4 && IsWow64()));
        }
    }
}
