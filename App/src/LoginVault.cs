/*
 * Keeps one process-wide list of saved logins in memory, backed by a single encrypted file in the
 * user's home folder, and offers static operations to load, filter, add, remove, update and pick a
 * default login. Loading asks CurrentUserData for a login preset in HKLM first. An accepted preset
 * becomes the only entry and the file is not read; otherwise the decrypted file's XML is parsed
 * into the list. Each method that changes the list edits it in place and then calls SaveLogins,
 * which deletes the file and rewrites the whole list. Most public methods load lazily when the
 * list is null or empty, and only GetLogins takes the shared lock.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using QuameLor.Core;
using QuameLor.Core.ClassExtensions;
using QuameLor.Core.EncryptedFiles;
using QuameLor.Core.Login;
using QuameLor.Core.Logging;

namespace App
{
    /// <summary>
    /// All state is static, so every caller in the process shares one login list, one cached store
    /// path and one current-user record; there is nothing per instance.
    /// </summary>
    public class LoginVault
    {
        private const string KeychainLoginsFileName = "keychainlogins.dat";

        private const string AppLoginsFileName = "applogins.dat";

        /// <summary>
        /// Passed to EncryptContent on every save and compared with the file's CipherVersion on
        /// load, so a file written at version 1 is below 2 and gets re-saved at version 2 right
        /// after it is read.
        /// </summary>
        private const int currentCipherVersion = 2;

        /// <summary>
        /// The same salt id is used for decrypting in TryLoadStoredLogins and encrypting in
        /// SaveLogins, so reads and writes of the store file go through one salt.
        /// </summary>
        private const int storeSaltId = 10;

        /// <summary>
        /// Bit flags: Alias, Username and URL are 1, 2 and 4, and All is their union (1 + 2 + 4 =
        /// 7). NonEmpty is zero, so it carries no bit and a bitwise AND test against it is always
        /// zero.
        /// </summary>
        [Flags]
        public enum ELoginMatchMode : int
        {
            NonEmpty = 0,
            Alias = 0x0001,
            Username = 0x0002,
            URL = 0x0004,
            All = 0x0007
        }

        #region "Instance data"

        /// <summary>
        /// Static and initialised to Aesl256Q; only code inside this class can assign it.
        /// </summary>
        public static LoginEncryptionMode EncryptionMode { get; private set; } = LoginEncryptionMode.Aesl256Q;

        #endregion

        #region "Static storage"

        /// <summary>
        /// Indicates if the user has logged in using the credentials stored in HKLM.
        /// </summary>
        public static bool LoginFromRegistry { get; private set; }

        /// <summary>
        /// Cached result of GetLocalStoreFilePath; null until the first call, and rebuilt whenever
        /// the cached path no longer points at an existing file.
        /// </summary>
        private static string localStoreFilePath = null;

        /// <summary>
        /// Null means the store has never been loaded, while empty means a load found nothing;
        /// callers test one or both to decide whether to call TryLoadStoredLogins.
        /// </summary>
        private static List<AppLogin> storedLogins = null;

        /// <summary>
        /// Reset to null at the start of every load and set only when an HKLM preset login is
        /// accepted; HasCurrentUser reports whether it is set.
        /// </summary>
        private static CurrentUserData userData = null;

        /// <summary>
        /// Taken only by GetLogins; every other static method reads and changes storedLogins
        /// without it.
        /// </summary>
        private static readonly object sharedLock = new Object();

        #endregion

        #region "Static methods"

        /// <summary>
        /// Builds and returns the fully-qualified path for the app logins file used by this class.
        /// </summary>
        /// <returns>Fully-qualified path for the app logins file.</returns>
        private static string GetLocalStoreFilePath()
        {
            // Before the first save the file does not exist, so each call rebuilds the path from
            // the home folder and a name read from the string pool; after that the cached value is
            // reused.
            if (localStoreFilePath == null || !File.Exists(localStoreFilePath))
            {
                localStoreFilePath = Path.Combine(Util.GetHomeFolder(), StringPool.ReadString(22590));
            }

            Logger.DebugLog(StringPool.ReadString(22617) + localStoreFilePath);
            return localStoreFilePath;
        }

        /// <summary>
        /// Looks for an older logins file in four places, in this order: under a folder named by an
        /// environment variable at machine scope, under the same variable at user scope, and then
        /// in two documents folders built for the Signer app. The first existing file found is
        /// moved to the store path. Exceptions raised during the search or the move are logged in
        /// the catch below and not rethrown.
        /// </summary>
        public static void MigrateLegacyLogins()
        {
            Logger.Log(StringPool.ReadString(22658));
            Logger.Indent();
            try
            {
                string appLogins = GetLocalStoreFilePath();
                // An existing store file returns here before any search, so a store that is
                // already in place is never replaced by a legacy file.
                if (File.Exists(appLogins))
                {
                    Logger.Log(StringPool.ReadString(22745));
                    return;
                }

                Logger.Log(StringPool.ReadString(22814));

                {
                    string folderPath = null;

                    // Is eToken in 'machine%'?
                    {
                        // The machine-scope lookup runs first, so a file under the machine
                        // variable wins over one under the user variable when both exist.
                        string folder = Util.GetEnvironmentVariable_Safe(StringPool.ReadString(22976),
                            EnvironmentVariableTarget.Machine, false);
                        if (!string.IsNullOrEmpty(folder))
                        {
                            Logger.Log(StringPool.ReadString(23005) + folder + StringPool.ReadString(23094));

                            string firstChoiceFolderPath = Path.Combine(folder, StringPool.ReadString(23147));
                            if (File.Exists(firstChoiceFolderPath))
                            {
                                Logger.Log(StringPool.ReadString(23184) + firstChoiceFolderPath);

                                folderPath = firstChoiceFolderPath;
                            }
                        }
                    }

                        // Is eToken in 'user%'?
                        if (string.IsNullOrEmpty(folderPath))
                        {
                            string folder = Util.GetEnvironmentVariable_Safe(StringPool.ReadString(22976),
                                EnvironmentVariableTarget.User, false);
                            if (!string.IsNullOrEmpty(folder))
                            {
                                Logger.Log(StringPool.ReadString(23223) + folder + StringPool.ReadString(23094));

                                string middleChoiceFolderPath = Path.Combine(folder, StringPool.ReadString(23147));
                                if (File.Exists(middleChoiceFolderPath))
                                {
                                    Logger.Log(StringPool.ReadString(23184) + middleChoiceFolderPath);

                                    folderPath = middleChoiceFolderPath;
                                }
                            }
                        }

                        // Is eToken in 'InDocuments()'?
                        if (string.IsNullOrEmpty(folderPath))
                        {
                            // This search and the final one differ only in the second argument to
                            // BuildDocumentsFolderPathForApp, true here and false below.
                            string folder = Util.BuildDocumentsFolderPathForApp(eCallingApp.Signer, true, false);
                            if (!string.IsNullOrEmpty(folder))
                            {
                                Logger.Log(StringPool.ReadString(23332) + folder + StringPool.ReadString(23355));

                                string middleChoiceFolderPath = Path.Combine(folder, StringPool.ReadString(23147));
                                if (File.Exists(middleChoiceFolderPath))
                                {
                                    Logger.Log(StringPool.ReadString(23422) + middleChoiceFolderPath +
                                               StringPool.ReadString(17594));

                                    folderPath = middleChoiceFolderPath;
                                }
                                else
                                {
                                    Logger.Log(StringPool.ReadString(23463));
                                }
                            }
                        }

                        // OK, we got no joy from the above. Last-chance saloon, try in Documents...
                        if (string.IsNullOrEmpty(folderPath))
                        {
                            Logger.Log(StringPool.ReadString(23508));

                            string folder = Util.BuildDocumentsFolderPathForApp(eCallingApp.Signer, false, false);
                            if (!string.IsNullOrEmpty(folder))
                            {
                                Logger.Log(StringPool.ReadString(23573) + folder +
                                           StringPool.ReadString(23355));

                                string lastChoiceFolderPath = Path.Combine(folder, StringPool.ReadString(23147));
                                if (File.Exists(lastChoiceFolderPath))
                                {
                                    Logger.Log(StringPool.ReadString(23422) + lastChoiceFolderPath +
                                               StringPool.ReadString(17594));

                                    folderPath = lastChoiceFolderPath;
                                }
                                else
                                {
                                    Logger.Log(StringPool.ReadString(23463));
                                }
                            }
                            else
                            {
                                // Reached when the folder builder gave back null or empty, so
                                // folder contributes nothing to this message.
                                Logger.Log(StringPool.ReadString(23610) + folder +
                                           StringPool.ReadString(23635));
                            }
                        }

                    // folderPath holds the full path of an existing file found by one of the
                    // searches above, not a directory.
                    if (!string.IsNullOrEmpty(folderPath))
                    {
                        Logger.Log(StringPool.ReadString(23668));
                        // The boolean result of Util.Move is discarded, so this method neither
                        // reports nor retries a failed move.
                        bool _ = Util.Move(folderPath, appLogins);
                    }
                }
            }
            catch (Exception exc)
            {
                Logger.Log(
                    string.Format(StringPool.ReadString(19443), exc));
            }
            finally
            {
                Logger.Unindent();
                Logger.Log(StringPool.ReadString(23739));
            }
        }

        /// <summary>
        /// Loads the stored logins: a login preset in HKLM for the current user, otherwise the logins
        /// saved in the encrypted local store file.
        /// </summary>
        private static void TryLoadStoredLogins()
        {
            // Set to true and never changed, so any file whose CipherVersion is below
            // currentCipherVersion is re-saved after parsing.
            bool legacyLogin = true;

            Logger.Log(StringPool.ReadString(23822));
            Logger.Indent();

            try
            {
                Util.CheckInitialized();

                // Cleared first so that HasCurrentUser reports false after a load that does not
                // accept an HKLM preset.
                userData = null;

                // The existing list instance is cleared rather than replaced, so a reload never
                // leaves old entries beside the new ones.
                if (storedLogins == null)
                {
                    storedLogins = new List<AppLogin>();
                }
                else
                {
                    storedLogins.Clear();
                }

                Logger.Log(StringPool.ReadString(23867));

                // First load from HKLM..
                CurrentUserData registryData = new CurrentUserData(true);

                // An HKLM preset short-circuits the file. ETCO presets are accepted
                // unconditionally, while ETLTD and SofaLogin presets are accepted only when their
                // eToken check passes. An accepted preset becomes the sole entry and the method
                // returns. A rejected one falls through to the file load, but LoginFromRegistry
                // has already been set to true.
                if (registryData.LoadedFromHKLM)
                {
                    LoginFromRegistry = true;

                    if (registryData.Type == CurrentUserData.LoginType.ETCO)
                    {
                        Logger.Log(StringPool.ReadString(23934) + Util.StringOrEmpty(registryData.URL) +
                                   StringPool.ReadString(24003) + Util.StringOrEmpty(registryData.UserName) +
                                   StringPool.ReadString(24030));

                        userData = registryData;

                        // Inside this branch LoadedFromHKLM is true, so the second argument is
                        // always the HKLM preset resource string and never null.
                        storedLogins.Add(new AppLoginCompany(registryData,
                            registryData.LoadedFromHKLM ? QuameLor.Core.Properties.Resources.StoredLogin_PreSet_HKLM : null));
                        return;
                    }
                    else if (registryData.Type == CurrentUserData.LoginType.ETLTD)
                    {
                        Logger.Log(StringPool.ReadString(24095) +
                                   Util.StringOrEmpty(registryData.UserName) +
                                   StringPool.ReadString(1749));

                        // When this check fails the preset is only logged and ignored; control
                        // falls through to the file load below.
                        if (!CurrentUserData.IsETokenAvailableFor602ID)
                        {
                            Logger.Log(StringPool.ReadString(24170));
                        }
                        else
                        {
                            Logger.Log(StringPool.ReadString(24269));

                            userData = registryData;

                            storedLogins.Add(new AppLogin602(registryData,
                                registryData.LoadedFromHKLM ? QuameLor.Core.Properties.Resources.StoredLogin_PreSet_HKLM : null));
                            return;
                        }
                    }
                    else if (registryData.Type == CurrentUserData.LoginType.SofaLogin)
                    {
                        Logger.Log(StringPool.ReadString(24401) + Util.StringOrEmpty(registryData.UserName) +
                                   StringPool.ReadString(1749));

                        if (!CurrentUserData.IsETokenAvailableForSofaLogin)
                        {
                            Logger.Log(StringPool.ReadString(24474));
                        }
                        else
                        {
                            Logger.Log(StringPool.ReadString(24571));

                            userData = registryData;

                            storedLogins.Add(new AppLoginSofa(registryData,
                                registryData.LoadedFromHKLM ? QuameLor.Core.Properties.Resources.StoredLogin_PreSet_HKLM : null));
                            return;
                        }
                    }
                }

                try
                {
                    // Now try on-disk for other user(s)
                    string appLoginsFile = GetLocalStoreFilePath();
                    EncryptedStringFile file = new EncryptedStringFile(appLoginsFile);

                    // Any exception from decrypting or parsing lands in the catch below, which
                    // leaves storedLogins empty but not null.
                    string fileContents = file.DecryptContent(true, storeSaltId, null);

                    bool encryptNow;

                    // The parser reports through encryptNow whether the content should be
                    // rewritten; what sets it is decided inside StoredLoginXmlHelper.
                    storedLogins.AddRange(StoredLoginXmlHelper.ParseStoredLoginsXml(fileContents,
                        LoginEncryptionMode.Aesl256Q, out encryptNow));

                    // A file at cipher version 1 is below 2, so encryptNow becomes true here even
                    // if the parser left it false.
                    if (file.CipherVersion < currentCipherVersion)
                    {
                        encryptNow |= legacyLogin;
                    }

                    if (encryptNow)
                    {
                        Logger.Log(StringPool.ReadString(24701));
                        // SaveLogins rewrites the file from the list that was just parsed; its
                        // result is ignored, and the loaded logins stay in memory either way.
                        bool _ = SaveLogins();
                    }

                    return;
                }
                catch (Exception exc)
                {
                    // Only the exception message is logged. The list stays empty here, because an
                    // accepted HKLM preset would have returned earlier.
                    Logger.Log(StringPool.ReadString(24762) + exc.Message);
                    return;
                }
            }
            finally
            {
                Logger.Unindent();
                Logger.Log(StringPool.ReadString(24825));
            }
        }

        /// <summary>
        /// Returns the logins for the current user, with an optional filter.
        /// </summary>
        /// <param name="loginType"></param>
        /// <param name="withoutAutoLogin"></param>
        /// <param name="sortByAlias"></param>
        /// <returns></returns>
        public static List<AppLogin> GetLogins(StoredLoginManager.StoredLoginType loginType,
            bool withoutAutoLogin, bool sortByAlias)
        {
            // Returns a filtered and optionally sorted copy of the stored logins, and reloads the
            // store first when it is empty or when withoutAutoLogin asks for a fresh read.
            Logger.Log(
                string.Format(
                    StringPool.ReadString(24866),
                    loginType, withoutAutoLogin, sortByAlias));

            Logger.Indent();

            // The lock spans both the reload and the scan, so two GetLogins callers never
            // interleave a reload with filtering.
            lock (sharedLock)
            {
                List<AppLogin> userLogins = new List<AppLogin>();

                try
                {
                    // A reload is forced when withoutAutoLogin is true, even if logins are already
                    // in memory. With no saved logins the list stays empty, so every later call
                    // rereads the store.
                    if (storedLogins == null || storedLogins.Count == 0 || withoutAutoLogin)
                    {
                        if (withoutAutoLogin)
                        {
                            Logger.Log(StringPool.ReadString(24927));
                        }
                        else
                        {
                            Logger.Log(StringPool.ReadString(24986));
                        }

                        TryLoadStoredLogins();
                    }
                    else
                    {
                        Logger.Log(string.Format(StringPool.ReadString(25109), storedLogins.Count));
                    }

                    if (storedLogins != null)
                    {
                        foreach (AppLogin login in storedLogins)
                        {
                            // All keeps every entry without a type test. Otherwise a login is kept
                            // when the flag for its concrete type is set; for example, _602_ID |
                            // SofaLogin keeps AppLogin602 and AppLoginSofa entries and drops
                            // AppLoginCompany ones. Entries that pass none of the three type tests
                            // appear only under All.
                            if (loginType == StoredLoginManager.StoredLoginType.All)
                            {
                                userLogins.Add(login);
                                continue;
                            }

                            if ((login is AppLogin602) &&
                                (loginType & StoredLoginManager.StoredLoginType._602_ID) ==
                                StoredLoginManager.StoredLoginType._602_ID)
                            {
                                userLogins.Add(login);
                                continue;
                            }

                            if ((login is AppLoginCompany) &&
                                (loginType & StoredLoginManager.StoredLoginType.CompanyLogin) ==
                                StoredLoginManager.StoredLoginType.CompanyLogin)
                            {
                                userLogins.Add(login);
                                continue;
                            }

                            if ((login is AppLoginSofa) &&
                                (loginType & StoredLoginManager.StoredLoginType.SofaLogin) ==
                                StoredLoginManager.StoredLoginType.SofaLogin)
                            {
                                userLogins.Add(login);
                            }
                        }
                    }

                    if (sortByAlias)
                    {
                        // A list of zero or one entries is already in order; longer lists are
                        // sorted with string.CompareTo on Alias, which compares by the current
                        // culture.
                        if (userLogins.Count >= 2)
                        {
                            userLogins.Sort((a1, a2) => a1.Alias.CompareTo(a2.Alias));
                        }
                    }

                    // The result is a new list, so callers can add or remove entries without
                    // touching storedLogins, but its elements are the same AppLogin objects held
                    // in storedLogins.
                    return userLogins;
                }
                finally
                {
                    Logger.Unindent();
                    Logger.Log(StringPool.ReadString(25178));
                }
            }
        }

        /// <summary>
        /// Goes through GetLogins without forcing a reload, so counting may load the store when the
        /// list is empty.
        /// </summary>
        public static int CountLogins(StoredLoginManager.StoredLoginType loginType)
        {
            List<AppLogin> logins = GetLogins(loginType, false, false);
            return logins.Count;
        }

        /// <summary>
        /// Returns the first login flagged IsDefault, or null when none is flagged. It loads the
        /// store when the list is null or empty; an HKLM preset loaded this way is the only entry
        /// and is returned only if it reports IsDefault.
        /// </summary>
        public static AppLogin GetDefaultLogin()
        {
            // Default might be an inbuilt login (hklm), so can't assume list isn't empty...

            if (storedLogins == null || storedLogins.Count == 0)
            {
                Logger.Log(StringPool.ReadString(25205));
                TryLoadStoredLogins();
            }

            foreach (AppLogin login in storedLogins)
            {
                if (login.IsDefault)
                {
                    return login;
                }
            }

            return null;
        }

        /// <summary>
        /// Marks as default every stored login whose ID matches the target's ID, clears the flag on
        /// all others, and saves. A null target returns false. A target that already reports
        /// IsDefault returns true at once, with no load, no change and no save.
        /// </summary>
        public static bool SetDefaultLogin(AppLogin targetLogin)
        {
            if (targetLogin == null)
            {
                return false;
            }

            if (targetLogin.IsDefault)
            {
                return true;
            }

            // The load comes after the IsDefault check, so the early true return needs nothing
            // loaded.
            if (storedLogins == null || storedLogins.Count == 0)
            {
                Logger.Log(StringPool.ReadString(25335));
                TryLoadStoredLogins();
            }

            Logger.Log(string.Format(StringPool.ReadString(25465), targetLogin.Alias,
                targetLogin.GetType().Name));

            foreach (var login in storedLogins)
            {
                // With stored IDs "A1", "a1" and "B2" and a target ID of "A1", the first two
                // become default and "B2" is cleared; logins with a null ID are always cleared.
                // When the target is a separate object, only the stored objects change.
                login.IsDefault = login.ID != null && login.ID.EqualsIgnoreCase(targetLogin.ID);
            }

            // The list is saved even when no ID matched, in which case every stored login ends up
            // non-default.
            return SaveLogins();
        }

        /// <summary>
        /// Clears IsDefault on every stored login. With trySaveToFile false it changes memory only
        /// and returns true, which lets AddLogin clear defaults and then save once.
        /// </summary>
        public static bool ClearDefaultLogin(bool trySaveToFile)
        {
            Logger.Log(string.Format(StringPool.ReadString(25540), trySaveToFile));
            Logger.Indent();

            try
            {
                // Loads only when the list was never loaded; an empty list is left as it is
                // because there is nothing to clear.
                if (storedLogins == null)
                {
                    TryLoadStoredLogins();
                }

                foreach (AppLogin login in storedLogins)
                {
                    login.IsDefault = false;
                }

                return trySaveToFile ? SaveLogins() : true;
            }
            finally
            {
                Logger.Unindent();
                Logger.Log(StringPool.ReadString(25597));
            }
        }

        /// <summary>
        /// Appends a login and saves the whole list, returning the save result; a null login
        /// returns false without saving. The first login added to an empty list becomes the
        /// default. A default login clears all other defaults first, and an OAuth login replaces
        /// any stored OAuth login with the same Provider.
        /// </summary>
        public static bool AddLogin(AppLogin login)
        {
            Logger.Log(StringPool.ReadString(25640));
            Logger.Indent();

            bool result = false;

            try
            {
                if (login == null)
                {
                    return result;
                }

                // Loading first means the new login is saved together with the logins already on
                // disk instead of replacing them.
                if (storedLogins == null)
                {
                    TryLoadStoredLogins();
                }

                // The first login put into an empty list is forced to be the default.
                if (storedLogins.Count == 0)
                {
                    Logger.Log(StringPool.ReadString(25669));
                    login.IsDefault = true;
                }

                Logger.Log(StringPool.ReadString(25776) + (login.IsDefault ? StringPool.ReadString(25799) : String.Empty) +
                           StringPool.ReadString(25816) +
                           login.Alias + StringPool.ReadString(25831) + // For logging only
                           login.GetType().Name + StringPool.ReadString(4075)); // For logging only

                // This runs before the Add, so only the new login keeps IsDefault; passing false
                // leaves the write to the SaveLogins call below.
                if (login.IsDefault)
                {
                    ClearDefaultLogin(false);
                }

                if (login is _AppLoginOAuth)
                {
                    // The loop walks backwards so RemoveAt(i) does not shift entries still to be
                    // visited. For example, with matching OAuth entries at 3 and 1, removing 3
                    // first leaves index 1 in place.
                    for (int i = storedLogins.Count - 1; i >= 0; i--)
                    {
                        _AppLoginOAuth testLogin = storedLogins[i] as _AppLoginOAuth;
                        if (testLogin != null)
                        {
                            _AppLoginOAuth oldLogin = login as _AppLoginOAuth;
                            if (testLogin.Provider == oldLogin.Provider)
                            {
                                Logger.Log(
                                    string.Format(
                                        StringPool.ReadString(25838), testLogin.Provider, testLogin.Alias));

                                storedLogins.RemoveAt(i);
                            }
                        }
                    }
                }

                storedLogins.Add(login);

                // One save covers the default clearing, the OAuth removals and the append; if it
                // fails, those changes remain in memory only.
                result = SaveLogins();
                return result;
            }
            finally
            {
                Logger.Unindent();
                Logger.Log(string.Format(StringPool.ReadString(25899), result));
            }
        }

        /// <summary>
        /// Removes the given object using List.Remove, so the match depends on AppLogin's Equals.
        /// It does not load the store, so an unloaded list returns false. With withSave false the
        /// removal stays in memory and true is returned.
        /// </summary>
        public static bool RemoveLogin(AppLogin login, bool withSave = true)
        {
            if (login == null)
            {
                return false;
            }

            if (storedLogins != null)
            {
                Logger.Log(StringPool.ReadString(25934) + (login.IsDefault ? StringPool.ReadString(25799) : String.Empty) +
                           StringPool.ReadString(25816) +
                           login.Alias + StringPool.ReadString(25831) + // For logging only
                           login.GetType().Name + StringPool.ReadString(4075)); // For logging only

                if (storedLogins.Remove(login))
                {
                    if (!withSave)
                    {
                        return true;
                    }

                    return SaveLogins();
                }

                Logger.Log(StringPool.ReadString(25955));
            }

            return false;
        }

        /// <summary>
        /// Matches loginId against each stored login's ID with case-sensitive string.Equals,
        /// removes the first hit and saves. The removed login's Alias comes back through
        /// removedAlias. Blank ids, an unloaded list, no match, a failed save or an exception all
        /// end in false.
        /// </summary>
        public static bool RemoveLoginByAlias(string loginId, out string removedAlias)
        {
            string localLoginId = loginId;

            Logger.Log(StringPool.ReadString(26036) + localLoginId + StringPool.ReadString(4075));

            Logger.Indent();

            removedAlias = null;

            try
            {
                if (storedLogins != null && !string.IsNullOrWhiteSpace(localLoginId))
                {
                    // The argument is the receiver of Equals, so a stored login with a null ID
                    // simply compares unequal.
                    AppLogin login = storedLogins.Find((c) => { return localLoginId.Equals(c.ID); });
                    if (login != null)
                    {
                        Logger.Log(StringPool.ReadString(26073) + Util.StringValueOrNullStr(login.Alias));

                        // removedAlias is set only when both the removal and the save succeed.
                        if (RemoveLogin(login, true))
                        {
                            Logger.Log(StringPool.ReadString(26120));

                            removedAlias = login.Alias;
                            return true;
                        }

                        Logger.Log(StringPool.ReadString(26147));
                    }
                    else
                    {
                        Logger.Log(StringPool.ReadString(26194));
                    }
                }
            }
            catch (Exception exc)
            {
                Logger.Log(StringPool.ReadString(8241) + exc);
            }
            finally
            {
                Logger.Unindent();
                Logger.Log(StringPool.ReadString(26227));
            }

            return false;
        }

        /// <summary>
        /// Deletes the store file, then, if the list holds logins, writes the whole list as XML
        /// encrypted at currentCipherVersion and marks the file hidden. A null or empty list leaves
        /// no file and returns true. If the delete throws, nothing is written and false is
        /// returned. If a later step throws, the old file has already been deleted.
        /// </summary>
        public static bool SaveLogins()
        {
            bool result;

            try
            {
                string appLoginsFile = GetLocalStoreFilePath();
                if (File.Exists(appLoginsFile))
                {
                    try
                    {
                        File.Delete(appLoginsFile);
                    }
                    catch (Exception exc)
                    {
                        Logger.Log(StringPool.ReadString(26258) + exc.Message);
                        return false;
                    }
                }

                // With no logins the deleted file is not recreated, so removing the last login
                // leaves no store file on disk.
                if (storedLogins == null || storedLogins.Count == 0)
                {
                    // Done
                    return true;
                }

                EncryptedStringFile file = new EncryptedStringFile(appLoginsFile);

                string xml = BuildStoredLoginsXmlString();

                // Writes with currentCipherVersion and storeSaltId, the same values
                // TryLoadStoredLogins compares against and decrypts with.
                file.EncryptContent(xml, currentCipherVersion, null, storeSaltId, null);

                // Reads the attributes of the freshly written file and adds Hidden; if the file is
                // missing, GetAttributes throws FileNotFoundException, which is handled by the
                // first catch.
                File.SetAttributes(appLoginsFile, File.GetAttributes(appLoginsFile) | FileAttributes.Hidden);

                Logger.Log(StringPool.ReadString(26365));

                result = true;
            }
            catch (FileNotFoundException)
            {
                Logger.Log(StringPool.ReadString(26392));
                result = false;
            }
            catch (Exception exc)
            {
                Logger.Log(StringPool.ReadString(26461) + exc.ToString());
                result = false;
            }

            return result;
        }

        /// <summary>
        /// Turns storedLogins into an unindented XML string. The writer uses UTF-8 without a
        /// byte-order mark and the buffer is decoded as UTF-8, so the string carries no leading BOM
        /// character. The inner using closes and flushes the writer before ToArray reads the
        /// stream. A null document writes nothing.
        /// </summary>
        private static string BuildStoredLoginsXmlString()
        {
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Indent = false;
            settings.Encoding = new UTF8Encoding(false);

            using (MemoryStream memStream = new MemoryStream())
            {
                using (XmlWriter xmlWriter = XmlWriter.Create(memStream, settings))
                {
                    XmlDocument xDoc =
                        StoredLoginXmlHelper.BuildXmlDocument(storedLogins, StringPool.ReadString(26510));
                    if (xDoc != null)
                    {
                        // Write results to the xmlWriter.
                        xDoc.Save(xmlWriter);
                    }
                }

                return System.Text.Encoding.UTF8.GetString(memStream.ToArray());
            }
        }

        /// <summary>
        /// Compares aliases ordinally and ignoring case, so "Work" matches "WORK". It does not load
        /// the store, so it returns false until another call has loaded logins.
        /// </summary>
        public static bool HasAlias(string toCheck)
        {
            if (storedLogins == null || storedLogins.Count == 0)
            {
                return false;
            }

            foreach (AppLogin login in storedLogins)
            {
                if (login.Alias != null && login.Alias.Equals(toCheck, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Without a companyURL, returns true for a 602 or Sofa login with the given username. With
        /// a companyURL, returns true only for a company login whose URL also matches. Both
        /// comparisons ignore case, and the store is not loaded here.
        /// </summary>
        [Obsolete]
        public static bool HasUsernameLogin(string username, string companyURL)
        {
            if (storedLogins == null || storedLogins.Count == 0)
            {
                return false;
            }

            foreach (AppLogin login in storedLogins)
            {
                if (login.Username.Equals(username, StringComparison.OrdinalIgnoreCase))
                {
                    if (string.IsNullOrEmpty(companyURL))
                    {
                        if ((login is AppLogin602) || (login is AppLoginSofa))
                        {
                            return true;
                        }
                    }
                    else
                    {
                        if ((login is AppLoginCompany) &&
                            ((login as AppLoginCompany).URL.Equals(companyURL, StringComparison.OrdinalIgnoreCase)))
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Searches the stored logins for a login with the same ID as the supplied login (case-insensitive).
        /// </summary>
        /// <param name="targetLogin"></param>
        /// <returns></returns>
        public static AppLogin FindExistingLogin(AppLogin targetLogin)
        {
            Logger.Log(StringPool.ReadString(26523));
            Logger.Indent();

            try
            {
                // Called only for its loading side effect; the filtered copy it returns is
                // discarded and the search runs on storedLogins itself.
                GetLogins(StoredLoginManager.StoredLoginType.All, false, false);

                if (!Util.IsNullOrEmpty(storedLogins))
                {
                    if (targetLogin != null)
                    {
                        Logger.Log(StringPool.ReadString(26570) + Util.StringValueOrNullStr(targetLogin.ID));

                        // Stored logins with a null ID are skipped rather than compared; the first
                        // match wins.
                        AppLogin foundLogin = storedLogins.Find((c) =>
                            c.ID != null
                                ? c.ID.EqualsIgnoreCase(targetLogin.ID)
                                : false);

                        if (foundLogin != null)
                        {
                            Logger.Log(StringPool.ReadString(26615) + foundLogin.ToString() +
                                       StringPool.ReadString(17594));
                        }
                        else
                        {
                            Logger.Log(StringPool.ReadString(26194));
                        }

                        return foundLogin;
                    }
                }
            }
            finally
            {
                Logger.Unindent();
                Logger.Log(StringPool.ReadString(26644));
            }

            return null;
        }

        /// <summary>
        /// Finds the stored login whose ID matches the ID of the supplied login (case-insensitive).
        /// </summary>
        /// <param name="login"></param>
        /// <param name="foundLogin"></param>
        /// <returns></returns>
        public static bool TryFindMatchingLogin(AppLogin login, out AppLogin foundLogin)
        {
            // Uses the same case-insensitive ID match as FindExistingLogin, but rejects a blank
            // target ID before loading anything. On a match it returns true and passes the hit
            // through foundLogin.
            Logger.Log(StringPool.ReadString(26687) + Util.StringValueOrNullStr(login?.ID) +
                       StringPool.ReadString(26736) + Util.StringValueOrNullStr(login?.Alias) +
                       StringPool.ReadString(26753) + Util.StringValueOrNullStr(login?.Username) +
                       StringPool.ReadString(26776) +
                       (login is AppLoginCompany ? (login as AppLoginCompany).URL : string.Empty) +
                       StringPool.ReadString(26791));
            Logger.Indent();
            bool result = false;
            foundLogin = null;
            try
            {
                // A null login also returns here, because login?.ID is null.
                if (string.IsNullOrWhiteSpace(login?.ID))
                {
                    Logger.Log(StringPool.ReadString(26798));
                    return result;
                }

                // Called for its loading side effect; the returned copy is not used, and the scan
                // below reads storedLogins directly.
                List<AppLogin> logins = GetLogins(StoredLoginManager.StoredLoginType.All, false, false);

                if (!Util.IsNullOrEmpty(storedLogins) && login != null)
                {
                    foreach (AppLogin targetLogin in storedLogins)
                    {
                        // Stored logins with blank IDs are skipped, so two blank IDs never count
                        // as a match.
                        if (!string.IsNullOrWhiteSpace(targetLogin.ID))
                        {
                            if (targetLogin.ID.EqualsIgnoreCase(login.ID))
                            {
                                result = true;

                                Logger.Log(StringPool.ReadString(26863) +
                                           Util.StringValueOrNullStr(targetLogin.Alias) +
                                           StringPool.ReadString(4075));

                                foundLogin = targetLogin;
                                break;
                            }
                        }
                    }
                }

                return result;
            }
            finally
            {
                Logger.Unindent();
                Logger.Log(StringPool.ReadString(26904) + result.ToString() + StringPool.ReadString(4075));
            }
        }

        /// <summary>
        /// True only after a load that accepted an HKLM preset login; a load that used only the
        /// file leaves it false.
        /// </summary>
        public static bool HasCurrentUser()
        {
            return userData != null;
        }

        /// <summary>
        /// Finds the stored login whose ID equals the supplied login's ID using case-sensitive
        /// string.Equals, then merges the supplied login into it and saves. loginOldAlias is set
        /// only after a successful save. A blank ID, a failed removal or any other exception is
        /// logged and returns false.
        /// </summary>
        public static bool UpdateLogin(AppLogin login, out string loginOldAlias)
        {
            Logger.Log(StringPool.ReadString(26941));
            Logger.Indent();

            bool result = false;

            loginOldAlias = null;

            try
            {
                if (string.IsNullOrWhiteSpace(login?.ID))
                {
                    // Thrown only so that the catch below can log it and return false.
                    throw new Exception(StringPool.ReadString(26976));
                }

                List<AppLogin> logins = GetLogins(StoredLoginManager.StoredLoginType.All, false, false);

                if (!Util.IsNullOrEmpty(storedLogins) && login != null)
                {
                    foreach (AppLogin targetLogin in storedLogins)
                    {
                        if (!string.IsNullOrWhiteSpace(targetLogin?.ID))
                        {
                            // This comparison is case-sensitive, unlike FindExistingLogin and
                            // TryFindMatchingLogin, so "abc" and "ABC" do not match here.
                            if (targetLogin.ID.Equals(login.ID))
                            {
                                // When the concrete types differ, the stored object is replaced
                                // rather than edited: the supplied login takes the old alias and
                                // goes to the end of the list. Callers holding the old instance no
                                // longer find it in the list.
                                if (targetLogin.GetType() != login.GetType())
                                {
                                    Logger.Log(StringPool.ReadString(27065) + targetLogin.Alias +
                                               StringPool.ReadString(27116));
                                    // Every path through this branch leaves the loop by break or
                                    // throw right after changing storedLogins, so the foreach
                                    // never moves on over a modified list.
                                    if (storedLogins.Remove(targetLogin))
                                    {
                                        login.Alias = targetLogin.Alias;
                                        storedLogins.Add(login);
                                        result = SaveLogins();
                                        if (!result)
                                        {
                                            break;
                                        }

                                        // loginOldAlias gets the alias the replaced entry had,
                                        // which is also the alias just given to the new login.
                                        loginOldAlias = targetLogin.Alias;
                                        break;
                                    }
                                    else
                                    {
                                        throw new Exception(StringPool.ReadString(27169));
                                    }
                                }

                                // Same-type case: the stored object keeps its identity and only
                                // its credentials are copied. For company logins the URL is copied
                                // as well, and the cast cannot be null because the types were
                                // equal above.
                                targetLogin.EditCredentials(login.Username, login.Password);
                                if (login is AppLoginCompany)
                                {
                                    var temp = targetLogin as AppLoginCompany;
                                    if (temp != null)
                                    {
                                        temp.URL = (login as AppLoginCompany).URL;
                                    }
                                }

                                result = SaveLogins();
                                if (!result)
                                {
                                    break;
                                }

                                loginOldAlias = targetLogin.Alias;
                                // Reached only after a successful save; when the save fails the
                                // loop breaks first and ClearEditedFlag is not called.
                                targetLogin.ClearEditedFlag();
                                break;
                            }
                        }
                    }
                }

                return result;
            }
            catch (Exception exc)
            {
                Logger.Log(StringPool.ReadString(8241) + exc);
                result = false;
                return result;
            }
            finally
            {
                Logger.Unindent();
                Logger.Log(StringPool.ReadString(27268) + result + StringPool.ReadString(4075));
            }
        }

        #endregion
    }
}
