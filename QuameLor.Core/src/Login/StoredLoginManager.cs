/*
 * Keeps one process-wide list of stored logins in static fields, guarded by a lock. The list is
 * filled from a login found in the registry and from an encrypted file in the user's home folder,
 * and it is written back after each change. A load clears the list, adds the registry login if it
 * is one of three accepted kinds, and stops before reading the file when that login came from
 * HKLM. GetLogins, GetLoginCount, GetDefaultLogin, SetDefaultLogin and ClearDefaultLogin reload
 * first when the list is null or empty. Every write goes through StoreLoginsInternal, which
 * deletes the file when no logins remain and otherwise encrypts it in format 2, hides it and
 * mirrors it to LocalLow. A file watcher, paused during these writes, reloads the list and raises
 * ChangedFileReloaded when the file changes on disk.
 */
using QuameLor.Core.ClassExtensions;
using QuameLor.Core.EncryptedFiles;
using QuameLor.Core.Logging;
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Xml;

namespace QuameLor.Core.Login
{
    /// <summary>
    /// Class that encapsulates loading and storing of the AppLogins list, containing AppLogin objects.
    /// </summary>
    public class StoredLoginManager
    {
        #region Constants

        #endregion Constants

        #region Static variables

        /// <summary>
        /// The same name is used for the file in the home folder and for its mirror under LocalLow.
        /// </summary>
        private const string APP_LOGINS_FILE_NAME = "applogins.dat";
        /// <summary>
        /// Cached by GetAppLoginsFilePath and resolved again whenever the file it points to no
        /// longer exists.
        /// </summary>
        private static string _AppLoginsFile = null;
        /// <summary>
        /// Null until the first load. Public methods read and change it only inside _Lock, and the
        /// *Internal methods expect their caller to hold that lock.
        /// </summary>
        private static List<AppLogin> _AppLogins = null;
        /// <summary>
        /// Assigned only when a load finds a registry login, and no shown code sets it back to
        /// null. Once set, every later load takes the rewrite branch, and its LoadedFromHKLM flag
        /// keeps blocking file reads and writes.
        /// </summary>
        private static CurrentUserData _RegistryLogin = null;

        /// <summary>
        /// Guards the login list and every load and store that goes through it.
        /// </summary>
        private static readonly object _Lock = new object();
        /// <summary>
        /// Guards only the cached path, so the watcher setup can resolve the path without taking
        /// _Lock. Code holding _Lock may take this lock inside it.
        /// </summary>
        private static readonly object _LockWatcher = new object();

        public delegate void ReloadedDelegate();
        /// <summary>
        /// Raised from the watcher callback after Load has finished, so handlers already see the
        /// reloaded list.
        /// </summary>
        public static event ReloadedDelegate ChangedFileReloaded;

        /// <summary>
        /// The type of the encryption used to secure AppLogins.dat.
        /// </summary>
        private static int _EncryptionVersion = 1;
        /// <summary>
        /// Set from the file's cipher version when EncryptedStringFile reports it as supported, or
        /// to CURRENT_ENCRTPYION_FORMAT when there is no file or it is empty. Any value below 2
        /// selects the legacy Util.Unprotect path and forces a rewrite.
        /// </summary>
        public static int EncryptionVersion
        {
            get { return _EncryptionVersion; }
            private set { _EncryptionVersion = value; }
        }

        /// <summary>
        /// Used for every write and as the starting version when no readable file exists.
        /// </summary>
        private const int CURRENT_ENCRTPYION_FORMAT = 2;
        #endregion Static variables

        #region Private methods

        /// <summary>
        /// Resolves the path once and caches it, switching the calling app to Signer around the
        /// move. The finally block restores the caller's setting even when the move throws.
        /// </summary>
        private static string GetAppLoginsFilePath()
        {
            lock (_LockWatcher)
            {
                // The existence check means a deleted file is resolved again. For example, after
                // StoreLoginsInternal deletes the empty file, the next call runs
                // MoveFromInstallPathToUser again.
                if (_AppLoginsFile == null || !File.Exists(_AppLoginsFile))
                {
                    eCallingApp invokingApplication = Util.GetCallingApp();

                    try {
                        Util.SetCallingApp(eCallingApp.Signer);
                        _AppLoginsFile = Util.MoveFromInstallPathToUser(null, APP_LOGINS_FILE_NAME, Util.GetHomeFolder());

                        Logger.DebugLog("[GetAppLoginsFilePath] Location of AppLoginsFile: " + _AppLoginsFile);
                    } finally {
                        Util.SetCallingApp(invokingApplication);
                    }
                }

                return _AppLoginsFile;
            }
        }

        private static FileSystemWatcherEx _FileChangeWatcher;

        /// <summary>
        /// Creates the watcher only on the first call. Later calls restart watching on the same
        /// instance, so the handler is never attached twice.
        /// </summary>
        public static void WatchForFileChanges()
        {
            if (_FileChangeWatcher == null)
            {
                _FileChangeWatcher = new FileSystemWatcherEx(GetAppLoginsFilePath(), 500);
                _FileChangeWatcher.ChangeComplete += () => {
                    // Load takes _Lock itself, so this callback waits for any store or read that
                    // is still running.
                    Load();
                    ChangedFileReloaded?.Invoke();
                };
            }

            _FileChangeWatcher.WatchForFileChanges();
        }

        /// <summary>
        /// Disposes the watcher if one was created. The field keeps its reference.
        /// </summary>
        public static void DisposeFileWatcher()
        {
            _FileChangeWatcher?.Dispose();
        }
        #endregion Private methods

        #region Public methods
        /// <summary>
        /// Load the AppLogin list from the encrypted file.
        /// Note that this will create an empty AppLogin list object, overwriting any AppLogins already stored in memory.
        /// </summary>
        private static void Load()
        {
            // Wraps the load in _Lock for callers, such as the watcher callback, that do not hold
            // it.
            lock (_Lock)
            {
                LoadLoginsInternal();
            }
        }

        /// <summary>
        /// Caller must hold _Lock. It rebuilds the list in place: first the registry login, then
        /// the file contents. It may rewrite the file right away to move old data to the current
        /// format.
        /// </summary>
        private static void LoadLoginsInternal()
        {
            Logger.Log(" >>> Load", Logger.Verbosity.DEFAULT);
            Logger.Indent(1);

            try
            {
                // ensure this is being called after initialization took place
                Util.CheckInitialized();

                // Clearing reuses the existing list object, so the in-memory logins are always
                // discarded even when the file cannot be read.
                if (_AppLogins == null) {
                    _AppLogins = new List<AppLogin>();
                } else {
                    _AppLogins.Clear();
                }

                Logger.Log("Loading registry login", Logger.Verbosity.DEFAULT);

                CurrentUserData cud = new CurrentUserData(true);
                // Each kind has its own entry test: a 602 login also needs Has602ID, a Sofa login
                // needs a non-empty UserName, and a Company login needs only its type. A login
                // loaded from HKLM gets the preset label as its second argument.
                if (cud.Type == CurrentUserData.LoginType.Login602ID && cud.Has602ID())
                {
                    Logger.Log("Found registry login IDSS", Logger.Verbosity.DEFAULT);
                    _RegistryLogin = cud;
                    _AppLogins.Add(new AppLogin602(cud, cud.LoadedFromHKLM ? Properties.Resources.StoredLogin_PreSet_HKLM : null, ServiceEnvironment.Prod));
                }
                else if(cud.Type == CurrentUserData.LoginType.LoginCompany)
                {
                    Logger.Log("Found registry login Company", Logger.Verbosity.DEFAULT);
                    _RegistryLogin = cud;
                    _AppLogins.Add(new AppLoginCompany(cud, cud.LoadedFromHKLM ? Properties.Resources.StoredLogin_PreSet_HKLM : null));
                }
                else if (cud.Type == CurrentUserData.LoginType.LoginSofa && !string.IsNullOrEmpty(cud.UserName))
                {
                    Logger.Log("Found registry login Sofa", Logger.Verbosity.DEFAULT);
                    _RegistryLogin = cud;
                    _AppLogins.Add(new AppLoginSofa(cud, cud.LoadedFromHKLM ? Properties.Resources.StoredLogin_PreSet_HKLM : null, ServiceEnvironment.Prod));
                }

                // stop reading file if the login came from HKLM
                if (HasRegistryLoginFromHKLM())
                {
                    // An HKLM login skips both the file read and the rewrite, so the list holds
                    // just that login.
                    Logger.Log("Login came from HKLM", Logger.Verbosity.DEFAULT);
                    return;
                }

                // load and parse from file, if it exists
                bool hasIdenticalAddresses = false;
                try
                {
                    // A missing file raises FileNotFoundException, which is caught below and
                    // starts a new file at the current format instead of failing.
                    EncryptedStringFile ef = new EncryptedStringFile(GetAppLoginsFilePath());

                    string contents = ef.Load();

                    // An unsupported cipher leaves EncryptionVersion at its previous value,
                    // initially 1, which sends decryption down the legacy branch.
                    if(ef.UsesSupportedEncryption) {
                        EncryptionVersion = ef.CipherVersion;
                    }

                    if (!string.IsNullOrEmpty(contents))
                    {
                        string decrypted;

                        // Versions below 2 are undone with Util.Unprotect under the current-user
                        // DataProtectionScope, and its upgrade flag is not used. Version 2 and
                        // above use the file's own DecryptContent.
                        if (EncryptionVersion < 2) {
                            bool upgradedFileFormat;

                            decrypted = Util.Unprotect(contents, Constants.REG_ENT_APPLOGINS, out upgradedFileFormat, DataProtectionScope.CurrentUser);
                        } else {
                            decrypted = ef.DecryptContent(true);
                        }

                        // A parse failure is logged and the load stops, leaving only the registry login
                        // in the list. The rewrite below is then skipped, so the file keeps its
                        // contents.
                        try
                        {
                            // hasIdenticalAddresses comes back from the parser and is one of the
                            // conditions that trigger the rewrite below.
                            _AppLogins.AddRange(StoredLoginXmlHelper.ParseStoredLoginsXml(decrypted, LoginEncryptionMode.ProtectedPassword, out hasIdenticalAddresses));
                        }
                        catch (Exception ex)
                        {
                            Logger.Log(" >> Exception during parsing: " + ex.ToString(), Logger.Verbosity.DEFAULT);
                            return;
                        }
                    } else {
                        // no contents loaded - bootstrap the process w/ the current encryption format
                        EncryptionVersion = CURRENT_ENCRTPYION_FORMAT;
                    }
                }
                catch (FileNotFoundException)
                {
                    // A fresh install takes this path and then falls through to the rewrite check,
                    // which stores only if a registry login was found.
                    Logger.Log("No existing applogins.dat found ", Logger.Verbosity.DEFAULT);

                    // bootstrap the process w/ the current encryption format
                    EncryptionVersion = CURRENT_ENCRTPYION_FORMAT;
                }
                catch (Exception ex)
                {
                    // Any other load or decrypt failure returns before the rewrite, so an
                    // unreadable file is never overwritten here.
                    Logger.Log(" >> Exception during unprotect: " + ex.ToString(), Logger.Verbosity.DEFAULT);
                    return;
                }

                // if there was an old registry login or the file had old encoded addresses, store
                if (_RegistryLogin != null || EncryptionVersion < 2 || hasIdenticalAddresses)
                {
                    // Example: a readable version 1 file is saved again in format 2, so the next
                    // load reads version 2 and skips this step unless a registry login is set.
                    Logger.Log("Registry login or older applogins.dat", Logger.Verbosity.DEFAULT);

                    // The registry entry is forgotten only after the write succeeds, so a failed
                    // write keeps the login in the registry.
                    if (StoreLoginsInternal() && _RegistryLogin != null)
                    {
                        Logger.Log("Forget registry login", Logger.Verbosity.DEFAULT);
                        cud.Forget(true);
                    }
                }
            }
            finally
            {
                // Runs on every return path above, so the log indent stays balanced.
                Logger.Unindent(1);
                Logger.Log(" <<< Load", Logger.Verbosity.DEFAULT);
            }
        }

        /// <summary>
        /// Gets the logins, and optionally sorts them by Alias.
        /// </summary>
        /// <param name="type">Bitfield representing which types of logins to retrieve.  If there are multiple logins of the same type, it will return a copy of the list.</param>
        /// <param name="bSort">Whether or not to sort the logins by Alias.</param>
        /// <returns></returns>
        public static List<AppLogin> GetLogins(StoredLoginType type, bool bSort)
        {
            lock (_Lock)
            {
                return GetLoginsInternal(type, bSort);
            }
        }

        /// <summary>
        /// Gets the logins, and optionally sorts them by Alias.
        /// </summary>
        /// <param name="type">Bitfield representing which types of logins to retrieve.  If there are multiple logins of the same type, it will return a copy of the list.</param>
        /// <param name="bSort">Whether or not to sort the logins by Alias.</param>
        /// <returns></returns>
        private static List<AppLogin> GetLoginsInternal(StoredLoginType type, bool bSort)
        {
            // A new list is returned on every call, so callers can reorder or shrink it without
            // touching the stored list. The AppLogin objects themselves are shared.
            List<AppLogin> lstLogins = new List<AppLogin>();

            // An empty list also triggers a reload, so once the last login is removed each call
            // reads the file again.
            if (_AppLogins == null || _AppLogins.Count == 0)
            {
                Logger.Log("LoadLogins Null or ZERO count - going to RELOAD", Logger.Verbosity.DEFAULT);
                LoadLoginsInternal();
            }
            else
            {
                Logger.Log(string.Format("LoadLogins count: {0}", _AppLogins.Count), Logger.Verbosity.DEFAULT);
            }

            if (_AppLogins != null)
            {
                foreach (AppLogin login in _AppLogins)
                {
                    // SL_ALL must match exactly. For SL_602 | SL_SOFA (5), the bit tests return
                    // 602 and Sofa logins. SL_OAUTH has no branch and alone returns nothing, while
                    // names such as _602_ID (33) still carry bit 1 and match.
                    if (type == StoredLoginType.SL_ALL)
                    {
                        lstLogins.Add(login);
                    }
                    else if (login is AppLogin602 && (type & StoredLoginType.SL_602) != 0)
                    {
                        lstLogins.Add(login);
                    }
                    else if (login is AppLoginCompany && (type & StoredLoginType.SL_COMPANY) != 0)
                    {
                        lstLogins.Add(login);
                    }
                    else if (login is AppLoginSofa && (type & StoredLoginType.SL_SOFA) != 0)
                    {
                        lstLogins.Add(login);
                    }
                }
            }

            if (bSort && lstLogins.Count >= 2)
            {
                // Sorting uses the culture-sensitive string.CompareTo on Alias.
                lstLogins.Sort((c1, c2) => c1.Alias.CompareTo(c2.Alias));
            }

            return lstLogins;
        }

        /// <summary>
        /// Counts after filtering by type, and may reload the list just as GetLogins does.
        /// </summary>
        public static int GetLoginCount(StoredLoginType type)
        {
            lock (_Lock)
            {
                return GetLoginsInternal(type, false).Count;
            }
        }

        /// <summary>
        /// Gets the default Login.
        /// </summary>
        /// <returns></returns>
        public static AppLogin GetDefaultLogin()
        {
            // Returns the first login marked IsDefault in list order, or null when none is marked
            // or the reload leaves the list empty.
            lock (_Lock)
            {
                if (_AppLogins == null || _AppLogins.Count == 0)
                {
                    Logger.Log("LoadLogins Null or ZERO count - going to RELOAD", Logger.Verbosity.DEFAULT);
                    LoadLoginsInternal();
                }

                foreach (AppLogin al in _AppLogins)
                {
                    if (al.IsDefault)
                        return al;
                }
            }

            return null;
        }

        /// <summary>
        /// Sets the default login.
        /// </summary>
        /// <param name="login">The login.</param>
        public static bool SetDefaultLogin(AppLogin login)
        {
            // A null login returns false without changing flags or saving.
            if (login == null)
            {
                Logger.Log("SetDefaultLogin - exit null!", Logger.Verbosity.DEFAULT);
                return false;
            }

            lock (_Lock)
            {
                if (_AppLogins == null || _AppLogins.Count == 0)
                {
                    Logger.Log("LoadLogins Null or ZERO count - going to RELOAD", Logger.Verbosity.DEFAULT);
                    LoadLoginsInternal();
                }

                Logger.Log(string.Format("new login alias: {0} type: {1}", login.Alias, login.GetType().Name), Logger.Verbosity.DEFAULT);

                foreach (AppLogin a in _AppLogins)
                {
                    // Every flag is recomputed through Equals. If the login is not in the list,
                    // all flags end up false and the list is still saved.
                    a.IsDefault = a.Equals(login);
                }

                // now save
                return StoreLoginsInternal();
            }
        }

        /// <summary>
        /// Clears the default login.
        /// </summary>
        public static bool ClearDefaultLogin(bool bSave)
        {
            lock (_Lock)
            {
                return ClearDefaultLoginInternal(bSave);
            }
        }

        /// <summary>
        /// Caller must hold _Lock. Passing false lets AddLogin clear the flags and then save only
        /// once, after the new login is added.
        /// </summary>
        private static bool ClearDefaultLoginInternal(bool bSave)
        {
            if (_AppLogins == null || _AppLogins.Count == 0)
            {
                Logger.Log("LoadLogins Null or ZERO count - going to RELOAD", Logger.Verbosity.DEFAULT);
                LoadLoginsInternal();
            }

            foreach (AppLogin al in _AppLogins)
            {
                al.IsDefault = false;
            }

            if (!bSave)
                return true;

            // now save
            return StoreLoginsInternal();
        }

        /// <summary>
        /// Adds the login.
        /// </summary>
        /// <param name="login">The login.</param>
        public static bool AddLogin(AppLogin login)
        {
            // A null login is rejected before the lock is taken, so nothing is loaded or stored.
            if (login == null)
            {
                return false;
            }

            Logger.Log(string.Format("{0}alias: {1} type: {2}", login.IsDefault ? "default " : string.Empty, login.Alias, login.GetType().Name), Logger.Verbosity.DEFAULT);

            lock (_Lock)
            {
                // A new default first clears the others. That clearing also reloads a null or
                // empty list, so the null check below matters only for logins that are not
                // default.
                if (login.IsDefault)
                {
                    ClearDefaultLoginInternal(false);
                }

                if (_AppLogins == null)
                {
                    Logger.Log("LoadLogins - AppLogins null - RELOAD", Logger.Verbosity.DEFAULT);
                    LoadLoginsInternal();
                }

                // When nothing is stored yet, the first login added becomes the default whatever
                // its own flag was.
                if (_AppLogins.Count == 0)
                {
                    Logger.Log("LoadLogins - nothing stored - set DEFAULT", Logger.Verbosity.DEFAULT);
                    login.IsDefault = true;
                }

                // Nothing here checks for duplicates. ContainsLogin, ContainsAlias or
                // ContainsLoginWithID can be used before adding.
                _AppLogins.Add(login);

                return StoreLoginsInternal();
            }
        }

        /// <summary>
        /// Removes the first entry equal to the login. A list that was never loaded returns false
        /// without loading, and save set to false returns true without writing.
        /// </summary>
        public static bool RemoveLogin(AppLogin login, bool save = true)
        {
            if (login == null)
            {
                return false;
            }

            lock (_Lock)
            {
                if (_AppLogins != null)
                {
                    Logger.Log(string.Format("{0}alias: {1} type: {2}", login.IsDefault ? "default " : string.Empty, login.Alias, login.GetType().Name), Logger.Verbosity.DEFAULT);

                    if (_AppLogins.Remove(login))
                        return save ? StoreLoginsInternal() : true;
                    else
                        Logger.Log(string.Format(" >> Login not in collection!"), Logger.Verbosity.DEFAULT);
                }
            }

            return false;
        }

        /// <summary>
        /// Stores the AppLogins to a file.
        /// </summary>
        public static bool StoreLogins()
        {
            lock (_Lock)
            {
                return StoreLoginsInternal();
            }
        }

        /// <summary>
        /// Caller must hold _Lock. Returns true when the file was written or deleted, or when
        /// writing is skipped because of an HKLM login, and false on any failure.
        /// </summary>
        private static bool StoreLoginsInternal()
        {
            Logger.Log(" >>> StoreLoginsInternal", Logger.Verbosity.DEFAULT);
            Logger.Indent(1);

            try
            {
                // This early return still runs the finally block, so watching is resumed even
                // though it was never paused.
                if (HasRegistryLoginFromHKLM())
                {
                    Logger.Log("Has login from HKLM (no store)", Logger.Verbosity.DEFAULT);
                    return true;
                }

                // Pausing the watcher keeps this class's own write from firing ChangeComplete and
                // reloading the list.
                _FileChangeWatcher?.IgnoreFileChanges();

                string appLoginFilePath = GetAppLoginsFilePath();

                // handle no logins case
                if (_AppLogins == null || _AppLogins.Count == 0)
                {
                    // An empty list is stored by deleting the file. A failed delete returns false
                    // and leaves the old file in place.
                    if (File.Exists(appLoginFilePath))
                    {
                        Logger.Log("Deleting empty file " + Util.StringValueOrNullStr(appLoginFilePath), Logger.Verbosity.DEFAULT);

                        try
                        {
                            File.Delete(appLoginFilePath);
                        }
                        catch (Exception ex)
                        {
                            Logger.Log("Exception: " + ex.Message, Logger.Verbosity.DEFAULT);
                            return false;
                        }
                    }
                    return true;
                }

                // A null path is logged and falls through to return false.
                if (appLoginFilePath != null)
                {
                    // encrypt and store, then hide
                    EncryptedStringFile ef = new EncryptedStringFile(appLoginFilePath);
                    string decrypted = BuildStoredLoginString();

                    // Writes in format CURRENT_ENCRTPYION_FORMAT and passes a callback that
                    // protects the same XML with Util.Protect under the current-user scope.
                    ef.EncryptContent(
                        decrypted,
                        CURRENT_ENCRTPYION_FORMAT,
                        () => {
                            return Util.Protect(decrypted, Constants.REG_ENT_APPLOGINS, DataProtectionScope.CurrentUser);
                        }
                    );

                    // Adds the Hidden attribute and keeps the file's other attributes.
                    File.SetAttributes(appLoginFilePath, File.GetAttributes(appLoginFilePath) | FileAttributes.Hidden);

                    Logger.Log("Successfully stored logins to file", Logger.Verbosity.DEFAULT);

                    // The result of the mirror copy is ignored, so a failed sync still reports a
                    // successful store.
                    SyncWithLocalLow();

                    return true;
                }
                else
                {
                    Logger.Log("AppLoginsFile is null", Logger.Verbosity.DEFAULT);
                }
            }
            catch (FileNotFoundException)
            {
                // A missing file while storing returns false instead of throwing.
                Logger.Log("StoreLogins - applogins file not found - nothing to store", Logger.Verbosity.DEFAULT);
            }
            catch (Exception ex)
            {
                Logger.Log("Exception during StoreLogins: " + ex.ToString(), Logger.Verbosity.DEFAULT);
            }
            finally
            {
                // Resumes watching on every path, including failures, so later outside edits are
                // picked up again.
                _FileChangeWatcher?.WatchForFileChanges();
                Logger.Unindent(1);
                Logger.Log(" <<< StoreLoginsInternal", Logger.Verbosity.DEFAULT);
            }

            return false;
        }

        private static string BuildStoredLoginString()
        {
            // Builds the XML with Indent turned off and reads it from the StringBuilder once the
            // writer is disposed.
            XmlWriterSettings xws = new XmlWriterSettings { Indent = false };
            StringBuilder stbr = new StringBuilder();

            using (XmlWriter xw = XmlWriter.Create(stbr, xws))
            {
                XmlDocument doc = StoredLoginXmlHelper.BuildXmlDocument<AppLogin>(_AppLogins, null);

                if (doc != null)
                {
                    doc.Save(xw);
                }
            }

            return stbr.ToString();
        }

        public static bool HasRegistryLogin()
        {
            // Reads the field without taking _Lock.
            return _RegistryLogin != null;
        }

        public static CurrentUserData GetRegistryLogin()
        {
            return _RegistryLogin;
        }

        public static bool HasRegistryLoginFromHKLM()
        {
            // Returns false when there is no registry login.
            return _RegistryLogin?.LoadedFromHKLM ?? false;
        }

        public static bool ContainsAlias(string alias)
        {
            // Does not reload, so it returns false before the first load and after the list is
            // emptied.
            lock (_Lock)
            {
                if (_AppLogins == null || _AppLogins.Count == 0)
                {
                    return false;
                }

                foreach (AppLogin login in _AppLogins)
                {
                    // The alias comparison is ordinal and ignores case, so "Work" and "work" count
                    // as the same alias.
                    if (login.Alias.Equals(alias, StringComparison.OrdinalIgnoreCase))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Copies the stored file between AppData and LocalLow so that the newer copy wins. It
        /// returns true only when a copy was made.
        /// </summary>
        public static bool SyncWithLocalLow()
        {
            // If running under protected mode, skip copy as it would just go to appdata anyways, and we might not have permission
            if (Common.StartedFromIEProtectedMode)
            {
                return false;
            }

            // Copy file to local low
            string appDataLocalLowPath = Util.GetLocalLowFolderPath();
            if (string.IsNullOrEmpty(appDataLocalLowPath) || !Directory.Exists(appDataLocalLowPath))
            {
                return false;
            }

            try
            {
                string appLoginsRealFile = GetAppLoginsFilePath();
                if (!File.Exists(appLoginsRealFile))
                {
                    return false;
                }

                // CreateDirectory does nothing when the folder already exists, so the target path
                // below is always writable to.
                Directory.CreateDirectory(Path.Combine(appDataLocalLowPath, Common.APP_NAME_SHORT));
                string appLoginFilePathLocalLow = Path.Combine(appDataLocalLowPath, Common.APP_NAME_SHORT, APP_LOGINS_FILE_NAME);

                FileInfo appDataFileInfo = new FileInfo(appLoginsRealFile);
                FileInfo localLowFileInfo = new FileInfo(appLoginFilePathLocalLow);

                if (appDataFileInfo.Exists)
                {
                    DateTime appDataLastWrite = appDataFileInfo.LastWriteTime;
                    // A LocalLow file that does not exist reports the earliest file time, so
                    // AppData can never be older than it and the copy goes to LocalLow. Equal
                    // times also copy to LocalLow.
                    if (appDataLastWrite.CompareTo(localLowFileInfo.LastWriteTime) == -1) // AppData file is older, overwrite it with the new one
                    {
                        // The copy from LocalLow replaces the AppData file, but the in-memory list
                        // is not reloaded here.
                        Util.CopyFile(appLoginFilePathLocalLow, appLoginsRealFile, true);
                        Logger.Log("File in AppData is older than the one in local low, copying file.", Logger.Verbosity.DEFAULT);
                        return true;
                    }
                }

                // Local low file is older, overwrite it with the new one
                Util.CopyFile(appLoginsRealFile, appLoginFilePathLocalLow, true);
                Logger.Log("File in Local low is older than the one in AppData, copying file.", Logger.Verbosity.DEFAULT);
                return true;
            }
            catch (Exception e)
            {
                Logger.Log("Exception: " + e.Message, Logger.Verbosity.DEFAULT);
                return false;
            }
        }

        /// <summary>
        /// Whether or not the StoredLoginManager matches the provided login.
        /// </summary>
        /// <param name="login"></param>
        /// <returns></returns>
        public static bool ContainsLogin(AppLogin login)
        {
            lock (_Lock)
            {
                // Uses the list's Equals test. A null login or a list that was never loaded gives
                // false.
                return (login != null && _AppLogins != null) ? _AppLogins.Contains(login) : false;
            }
        }

        public static int CountOccurrences(string username)
        {
            lock (_Lock)
            {
                // Username is compared with case-sensitive, ordinal Equals, so "Ann" and "ann" are
                // counted separately.
                return _AppLogins == null ? 0 : _AppLogins.FindAll(login => login.Username.Equals(username)).Count;
            }
        }

        public static bool ContainsLoginWithID(string ID)
        {
            lock (_Lock)
            {
                // A null or empty ID, or a list that was never loaded, returns false without a
                // reload.
                if (string.IsNullOrEmpty(ID) || _AppLogins == null)
                {
                    return false;
                }

                foreach (AppLogin login in _AppLogins)
                {
                    if (ID.EqualsIgnoreCase(login.ID))
                    {
                        return true;
                    }
                }
            }

            return false;
        }
        #endregion Public methods

        /// <summary>
        /// Flags enum. The SL_ values are single bits, except SL_ALL, which GetLoginsInternal tests
        /// by equality rather than as a bit.
        /// </summary>
        [Flags]
        public enum StoredLoginType
        {
            SL_602 = 1,
            SL_COMPANY = 2,
            SL_SOFA = 4,
            SL_OAUTH = 8,
            SL_ALL = 16,
            // The App's names. They carry bit 32 so that the SL_ names stay the only names of their
            // values (files store SL_ names through ToString()); each also keeps the SL_ bit of its
            // kind, so either manager's filter accepts it.
            NONE = 0,
            All = SL_ALL,
            _602_ID = SL_602 | 32, Id602 = _602_ID, DefaultSignerLogin = _602_ID, PKI_Web = _602_ID,
            CompanyLogin = SL_COMPANY | 32, UsernameAndPassword = CompanyLogin, Selected_Custom = CompanyLogin, PKI_General = CompanyLogin,
            SofaLogin = SL_SOFA | 32, Sofa = SofaLogin, SessionOnly = SofaLogin,
            /// <summary>
            /// The value is 34 | 36 = 38: bits 2 and 4 plus the marker bit 32, so the filter
            /// returns Company and Sofa logins.
            /// </summary>
            LoginEToken = CompanyLogin | SofaLogin,
            /// <summary>
            /// The value is 33 | 34 | 36 = 39, so the filter returns 602, Company and Sofa logins.
            /// </summary>
            Login602ETokenManage = _602_ID | CompanyLogin | SofaLogin, SecondaryLogins = Login602ETokenManage, SilentLogin = Login602ETokenManage
        }
    }
}
