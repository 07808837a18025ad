using QuameLor.Core.EncryptedFiles;
using QuameLor.Core.Logging;
using Microsoft.Identity.Client;
using System;
using System.IO;
using System.Security.Cryptography;

namespace QuameLor.Core.MSAL
{
    /// <summary>
    /// Persists the MSAL token cache to a per-user file, guarded by one lock so reads and writes
    /// never interleave.
    /// </summary>
    public static class MSALTokenCacheHelper
    {
        /// <summary>
        /// The file name depends on the calling app, so the eToken app and the client keep separate
        /// caches in the same home folder.
        /// </summary>
        private static readonly string CacheFilePath = Path.Combine(Util.GetHomeFolder(), (Util.GetCallingApp() == eCallingApp.eToken ? Constants.APP_NAME_ETOKEN : "QuameLor") + "_MSALTokenCache");
        private static readonly object FileLock = new object();

        // This bool flag is used to determined whether the token cache modified or pre-existing should be persisted.
        // Applications which wish to remember accounts across restarts, set this value to "true" 
        public static bool Remember = false;

        /// <summary>
        /// Format version passed when writing, so a later read can tell the salted format apart
        /// from a bare DPAPI blob.
        /// </summary>
        private const int ENCRYPTION_VERSION_WITH_SALT = 2;
        private const int BASIC_ENCRYPTION_SALT_ONLY = 29;

        /// <summary>
        /// Loads Windows DPAPI-protected token cache from the disk.
        /// </summary>
        private static byte[] LoadFromCache()
        {
            Logger.Log("MSAL - Loading token cache from disk.", Logger.Verbosity.DEFAULT);
            Logger.Indent();

            try
            {
                if (!File.Exists(CacheFilePath))
                {
                    Logger.Log("MSAL - Token cache CacheFilePath ('" + Util.StringValueOrNullStr(CacheFilePath) + "') not found.", Logger.Verbosity.DEFAULT);
                    return null;
                }

                try
                {
                    EncryptedBinaryFile cacheFile = new EncryptedBinaryFile(CacheFilePath);
                    byte[] fileContent = cacheFile.Load();

                    // Files already in the supported format are decrypted directly; anything else
                    // is treated as a plain DPAPI blob and migrated.
                    if (cacheFile.UsesSupportedEncryption)
                        return cacheFile.DecryptContent(true, BASIC_ENCRYPTION_SALT_ONLY);
                    else
                    {
                        // Older caches were written with DPAPI only, scoped to the current Windows
                        // user, so only that user can read them back.
                        byte[] result = ProtectedData.Unprotect(fileContent, null, DataProtectionScope.CurrentUser);

                        try
                        {
                            Logger.Log("MSAL - Writing (from now on) new encrypted style token cache to disk.", Logger.Verbosity.DEFAULT);
                            // Migration failure is logged but not fatal: the decrypted tokens are
                            // still returned and the old file stays readable.
                            cacheFile.EncryptContent(result, ENCRYPTION_VERSION_WITH_SALT, null, BASIC_ENCRYPTION_SALT_ONLY);
                        }
                        catch (Exception e)
                        {
                            Logger.Log($"MSAL - Error while rewriting cache using new encryption pattern, e = {e}", Logger.Verbosity.DEFAULT);
                        }

                        return result;
                    }
                }
                catch (Exception e)
                {
                    Logger.Log($"MSAL - Error while reading using new cache style, e = {e}", Logger.Verbosity.DEFAULT);
                }

                // Last resort when the encrypted-file path throws: read the whole file as a raw
                // DPAPI blob; a failure here propagates to MSAL.
                byte[] fileContentOld = File.ReadAllBytes(CacheFilePath);
                return ProtectedData.Unprotect(fileContentOld, null, DataProtectionScope.CurrentUser);
            }
            finally
            {
                Logger.Unindent();
                Logger.Log("MSAL - Loading token cache from disk DONE.", Logger.Verbosity.DEFAULT);
            }
        }

        /// <summary>
        /// Protects access to the serialized token cache with Windows DPAPI.
        /// </summary>
        private static void WriteToCache(byte[] protectedCache)
        {
            Logger.Log("WriteToCache - Writing token cache to disk.", Logger.Verbosity.DEFAULT);
            Logger.Indent();

            try
            {
                EncryptedBinaryFile cacheFile = new EncryptedBinaryFile(CacheFilePath);

                try
                {
                    // On success the method returns here, so the DPAPI-only write below runs only
                    // if encryption fails.
                    cacheFile.EncryptContent(protectedCache, ENCRYPTION_VERSION_WITH_SALT, null, BASIC_ENCRYPTION_SALT_ONLY);
                    return;
                }
                catch (Exception e)
                {
                    Logger.Log($"MSAL - WriteToCache: Error while writing, e = {e}.", Logger.Verbosity.DEFAULT);
                }

                // Fallback keeps tokens persisted in the older DPAPI-only format, which
                // LoadFromCache can still read.
                File.WriteAllBytes(CacheFilePath, ProtectedData.Protect(protectedCache, null, DataProtectionScope.CurrentUser));
            }
            finally
            {
                Logger.Unindent();
                Logger.Log("WriteToCache - Writing token cache to disk DONE.", Logger.Verbosity.DEFAULT);
            }
        }

        /// <summary>
        /// Triggered right before MSAL needs to access the cache.
        /// Reload the cache from the persistent store in case it changed since the last access.
        /// </summary>
        public static void BeforeAccessNotification(TokenCacheNotificationArgs args)
        {
            lock (FileLock)
            {
                // LoadFromCache returns null when no file exists, which leaves MSAL with an empty
                // cache.
                args.TokenCache.DeserializeMsalV3(LoadFromCache());
            }
        }

        /// <summary>
        /// Triggered right after MSAL accessed the cache.
        /// </summary>
        public static void AfterAccessNotification(TokenCacheNotificationArgs args)
        {
            // if the access operation resulted in a cache update
            if (args.HasStateChanged && Remember)
            {
                Logger.Log("MSAL - Token cache updated.", Logger.Verbosity.DEFAULT);

                // Writes happen only when the cache changed and Remember is true; otherwise tokens
                // live for this process only.
                lock (FileLock)
                {
                    // reflect changes in the persistent store
                    WriteToCache(args.TokenCache.SerializeMsalV3());
                }
            }
        }

        /// <summary>
        /// Initializes the token cache serialization and deserialization callback handlers.
        /// </summary>
        /// <param name="tokenCache">The token cache.</param>
        internal static void EnableSerialization(ITokenCache tokenCache)
        {
            // Must be called once per token cache before MSAL uses it, or nothing is loaded from
            // or saved to disk.
            tokenCache.SetBeforeAccess(BeforeAccessNotification);
            tokenCache.SetAfterAccess(AfterAccessNotification);
        }

        /// <summary>
        /// Returns false instead of throwing when the file cannot be deleted; a missing file still
        /// counts as success.
        /// </summary>
        public static bool Clear()
        {
            try
            {
                File.Delete(CacheFilePath);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
