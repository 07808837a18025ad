/*
 * Utility methods that read, write, copy and delete Windows registry values while catching
 * exceptions, encrypt and decrypt strings with DPAPI as Base64 for storage there, and handle small
 * string tasks such as file-name extraction, extension checks and version comparison. Registry
 * lookups for the Signer and eToken apps check the machine key first and fall back to the user
 * key, reporting which one supplied the value. Protect, Unprotect and ReEncryptInRegistry call
 * CheckInitialized before doing any work. Most failures are logged and turned into a default or
 * false result unless the caller asks for a rethrow.
 */
using System;

using System.Security.Cryptography;
using System.IO;

using QuameLor.Core.Logging;
using System.Security.Cryptography.X509Certificates;
using Newtonsoft.Json;
using QuameLor.Core.ClassExtensions;
using System.Security.AccessControl;
using Microsoft.Win32;
using static QuameLor.Core.Util;
using System.Web.SessionState;
using System.Text;

namespace QuameLor.Core
{
    public partial class Util
    {
        /// <summary>
        /// Picks the emptiness test from the rule; any value other than Null or NullOrWhiteSpace
        /// gets the NullOrEmpty test. For example, " " with NullOrWhiteSpace returns defaultValue,
        /// but with the default rule it returns " ".
        /// </summary>
        public static string StringOrDefault(string str, string defaultValue, EInputStringEmptiness defaultValueUsageRule = EInputStringEmptiness.NullOrEmpty)
        {
            if (defaultValueUsageRule == EInputStringEmptiness.Null)
            {
                return str ?? defaultValue;
            }

            if (defaultValueUsageRule == EInputStringEmptiness.NullOrWhiteSpace)
            {
                return (!string.IsNullOrWhiteSpace(str)) ? str : defaultValue;
            }

            return (!string.IsNullOrEmpty(str)) ? str : defaultValue;
        }

        public static string StringOrNullStr(string str)
        {
            return str ?? NULLSTR;
        }

        /// <summary>
        /// Only non-null strings are quoted, so in log text a null shows as bare NULLSTR and stays
        /// distinct from a string with the same letters.
        /// </summary>
        public static string StringValueOrNullStr(string str)
        {
            return str != null ? "\"" + str + "\"" : NULLSTR;
        }

        public static string UriToSafeFileName(string uri)
        {
            string[] deletePhrases = new string[]
            {
                "https:",
                "/",
                "http:",
                ".",
                "*",
                "?",
                "\"",
                "<",
                ">",
                "|"
            };

            string fileName = uri;
            foreach(string deletePhrase in deletePhrases)
            {
                fileName = fileName.Replace(deletePhrase, "");
            }

            Core.Logging.Logger.Log(string.Format("UriToSafeFileName - converting\n\t'{0}'\n\tto\n\t'{1}'.", uri, fileName), Logger.Verbosity.DEFAULT);
            return fileName;
        }

        public static bool HasPDFExtension(string fileName)
        {
            // Null or whitespace input gives false. Otherwise the test ignores case, so
            // "report.PDF" is true.
            return  !string.IsNullOrWhiteSpace(fileName)
                ?   fileName.ToLower().EndsWith(".pdf")
                :   false;
        }

        public static bool HasZFOExtension(string fileName)
        {
            return !string.IsNullOrWhiteSpace(fileName)
                ? fileName.ToLower().EndsWith(".zfo")
                : false;
        }

        public static bool HasOfficeExtension(string fileName)
        {
            // The ExtractExtension result goes straight to IsOfficeExtension, which accepts the
            // extension with or without a leading dot.
            return IsOfficeExtension(ExtractExtension(fileName, false));
        }

        public static bool IsOfficeExtension(string extension)
        {
            if (string.IsNullOrEmpty(extension))
            {
                return false;
            }

            // Only one leading dot is removed, so ".docx" and "docx" match but "..docx" does not.
            string normalizedExtension = extension.StartsWith(".")
                ? extension.Substring(1)
                : extension;

            // Matching ignores case, so "DOCX" counts. Older formats such as "doc" or "xls" are
            // not in this list and return false.
            return  "docx".Equals(normalizedExtension, StringComparison.OrdinalIgnoreCase)
                ||  "docm".Equals(normalizedExtension, StringComparison.OrdinalIgnoreCase)
                ||  "dotx".Equals(normalizedExtension, StringComparison.OrdinalIgnoreCase)
                ||  "dotm".Equals(normalizedExtension, StringComparison.OrdinalIgnoreCase)
                ||  "xlsx".Equals(normalizedExtension, StringComparison.OrdinalIgnoreCase)
                ||  "xlsm".Equals(normalizedExtension, StringComparison.OrdinalIgnoreCase)
                ||  "pptx".Equals(normalizedExtension, StringComparison.OrdinalIgnoreCase)
                ||  "pptm".Equals(normalizedExtension, StringComparison.OrdinalIgnoreCase)
                ||  "potm".Equals(normalizedExtension, StringComparison.OrdinalIgnoreCase);
        }

        public static bool IsContainerExtension(string extension)
        {
            if (string.IsNullOrEmpty(extension))
            {
                return false;
            }

            // Normalized the same way as in IsOfficeExtension; an empty or null extension has
            // already returned false.
            string normalizedExtension = extension.StartsWith(".")
                ? extension.Substring(1)
                : extension;

            return "zip".Equals(normalizedExtension, StringComparison.OrdinalIgnoreCase)
                || "7z".Equals(normalizedExtension, StringComparison.OrdinalIgnoreCase)
                || "asice".Equals(normalizedExtension, StringComparison.OrdinalIgnoreCase)
                || "sce".Equals(normalizedExtension, StringComparison.OrdinalIgnoreCase)
                || "scs".Equals(normalizedExtension, StringComparison.OrdinalIgnoreCase);
        }

        public static string GetOptimumLeadingZeros(int maxValue)
        {
            // The result always has at least two zeros and gains one more for each factor of ten.
            // For example, 5 gives "00" (5 scaled to 0.5), 99 gives "00" (9.9 < 10), and 250 gives
            // "000" (250 to 25 to 2.5). Zero and negative inputs also give "00".
            StringBuilder ret = new StringBuilder();

            double dMax = maxValue;
            ret.Append("0");
            do
            {
                ret.Append("0");
                dMax *= 0.1;
            }
            while (dMax >= 10);

            return ret.ToString();
        }

        public static CompareVersionsResult CompareVersions(string version1, string version2)
        {
            Logging.Logger.Log("CompareVersions(\"" + version1 + "\", \"" + version2 + "\")...", Logger.Verbosity.DEFAULT);
            Logging.Logger.Indent(1);

            CompareVersionsResult ret = CompareVersionsResult.Error;
            try
            {
                if (string.IsNullOrEmpty(version1) || string.IsNullOrEmpty(version2))
                {
                    Logging.Logger.Log("One or both version strings are empty!", Logger.Verbosity.DEFAULT);
                    return ret;
                }

                // Empty parts are dropped, so "1..2" splits into ["1","2"]. A part that is not an
                // integer makes int.Parse throw, and the catch below turns that into Error.
                char[] delimiters = { '.' };
                string[] verParts1 = version1.Split(delimiters, StringSplitOptions.RemoveEmptyEntries);
                string[] verParts2 = version2.Split(delimiters, StringSplitOptions.RemoveEmptyEntries);

                int minParts = Math.Min(verParts1.Length, verParts2.Length);
                int val1 = 0, val2 = 0;
                // Shared parts are compared as numbers, not text. For example, "1.2" against
                // "1.10" compares 2 with 10 and returns SecondHigher at the first difference.
                for (int i = 0; i < minParts; ++i)
                {
                    val1 = int.Parse(verParts1[i]);
                    val2 = int.Parse(verParts2[i]);
                    if (val1 < val2)
                    {
                        ret = CompareVersionsResult.SecondHigher;
                        return ret;
                    }
                    if (val1 > val2)
                    {
                        ret = CompareVersionsResult.FirstHigher;
                        return ret;
                    }
                }

                if (verParts1.Length > verParts2.Length)
                {
                    for (int i = minParts; i < verParts1.Length; ++i)
                    {
                        // trailing parts '.0' are equal to missing parts in the comparison
                        if (!verParts1[i].Equals("0"))
                        {
                            ret = CompareVersionsResult.FirstHigher;
                            return ret;
                        }
                    }
                }
                else if (verParts1.Length < verParts2.Length)
                {
                    for (int i = minParts; i < verParts2.Length; ++i)
                    {
                        // trailing parts '.0' are equal to missing parts in the comparison
                        if (!verParts2[i].Equals("0"))
                        {
                            ret = CompareVersionsResult.SecondHigher;
                            return ret;
                        }
                    }
                }

                Logging.Logger.Log("Versions are equal.", Logger.Verbosity.DEFAULT);
                ret = CompareVersionsResult.Equal;
                return ret;
            }
            catch (Exception exc)
            {
                Logging.Logger.Log("Exception while comparing version strings:\r\n" + exc.ToString(), Logger.Verbosity.DEFAULT);
                ret = CompareVersionsResult.Error;
                return ret;
            }
            finally
            {
                // Runs after every return path, so the indent added at entry is always undone and
                // the final result, Error included, is logged once.
                Logging.Logger.Unindent(1);
                Logging.Logger.Log("...end CompareVersions(): " + ret + ".", Logger.Verbosity.DEFAULT);
            }
        }

        public static long GetUnixTimestamp(DateTime dt)
        {
            // DateTime subtraction ignores Kind, so the count starts from the epoch in whatever
            // clock dt uses. The cast truncates toward zero, so 1.9 seconds becomes 1.
            TimeSpan t = (dt - new DateTime(1970, 1, 1));
            return (long)(t.TotalSeconds);
        }

        public static int ComputeOccurrences(string str, char c)
        {
            int ret = 0;
            int cIndex = -1;
            // Each search starts one past the previous hit. For example, "a.b.c" with '.' finds
            // index 1, then 3, then -1, and returns 2. A null str throws here.
            while((cIndex = str.IndexOf(c, cIndex + 1)) >= 0)
            {
                ++ret;
            }

            return ret;
        }

        /**
         * @param n - number of the occurrence; negative for backward search
         * @return index of the n-th occurrence; -1 if not found
         */
        public static int FindNthOccurence(string str, char c, int n)
        {
            // n counts from 1 in either direction. For example, in "a.b.c" with '.', n = 2 gives
            // 3, n = -1 gives 3, n = -2 gives 1, and n = 3 gives -1.
            if (string.IsNullOrEmpty(str) || n == 0) return -1;
            int occurenceNo = 0;
            if (n > 0)
            {
                for (int i = 0; i < str.Length; ++i)
                {
                    if (str[i] == c)
                    {
                        ++occurenceNo;
                        if (occurenceNo == n) return i;
                    }
                }
            }
            else if (n < 0)
            {
                for (int i = str.Length - 1; i >= 0; --i)
                {
                    if (str[i] == c)
                    {
                        ++occurenceNo;
                        if (occurenceNo == -n) return i;
                    }
                }
            }

            return -1;
        }

        public static RegistryKey GetRegistryKey(string keyName)
        {
            // Accepts only these four full hive names, ignoring case. Any other text, including a
            // path with a subkey, returns null.
            if ("HKEY_CURRENT_USER".Equals(keyName, StringComparison.OrdinalIgnoreCase))
            {
                return Registry.CurrentUser;
            }
            if("HKEY_LOCAL_MACHINE".Equals(keyName, StringComparison.OrdinalIgnoreCase))
            {
                return Registry.LocalMachine;
            }
            if("HKEY_CLASSES_ROOT".Equals(keyName, StringComparison.OrdinalIgnoreCase))
            {
                return Registry.ClassesRoot;
            }
            if ("HKEY_CURRENT_CONFIG".Equals(keyName, StringComparison.OrdinalIgnoreCase))
            {
                return Registry.CurrentConfig;
            }

            return null;
        }

        public static object Registry_GetValue_Safe(string keyName, string valueName, object defaultValue = null, bool rethrowException = false)
        {
            try
            {
                Logger.DebugLog("Trying to obtain value from registry: HKEY = '" + keyName + "', VALUE = '" + valueName + "'...");
                object ret = null;
                // A trailing backslash selects the default value of a subkey. In that case keyName
                // must be a bare hive name, because GetRegistryKey returns null for anything else
                // and ret then stays null.
                if(valueName != null && valueName.EndsWith("\\"))
                {
                    //value name like '...Presenter File Listing\Excel\Views\' denotes reading (Default) value from '...\Excel\Views' subkey of '...Presenter File Listing'
                    RegistryKey regKey = GetRegistryKey(keyName);
                    if (regKey != null)
                    {
                        // OpenSubKey returns null for a missing subkey, so valKey.GetValue throws
                        // and the catch below returns defaultValue or rethrows.
                        using (RegistryKey valKey = regKey.OpenSubKey(valueName.Substring(0, valueName.Length - 1)))
                        {
                            ret = valKey.GetValue(null);
                        }
                    }
                }
                else
                {
                    // Registry.GetValue returns null when the key is missing and defaultValue when
                    // the key exists but the value does not. Both cases end in defaultValue below.
                    ret = Registry.GetValue(keyName, valueName, defaultValue);
                }

                if (ret == null) return defaultValue;
                if (defaultValue == null) return ret;

                // A stored value of a different type than defaultValue is dropped in favour of the
                // default. For example, a REG_SZ "5" read with default -1 yields -1, which lets
                // the int callers cast the result directly.
                if (ret.GetType() == defaultValue.GetType())
                {
                    return ret;
                }
            }
            catch(Exception exc)
            {
                Logger.Log("Error obtaining registry value '" + valueName + "' from key '" + keyName + "'.", Logger.Verbosity.DEFAULT);
                Logger.Log("EXCEPTION THROWN:\r\n" + exc.ToString(), Logger.Verbosity.DEFAULT);

                if (rethrowException) throw;
            }

            return defaultValue;
        }

        public static object Registry_GetValue_Safe(RegistryKey key, string valueName, object defaultValue, bool rethrow = false)
        {
            // No logging here. A null key throws inside the try, so it ends in defaultValue unless
            // rethrow is set.
            try
            {
                return key.GetValue(valueName, defaultValue);
            }
            catch (Exception)
            {
                if (rethrow) throw;
            }
            return defaultValue;
        }

        public static int Registry_GetIntValue_Safe(eCallingApp app, string valueName, out bool fromHKLM)
        {
            return Registry_GetIntValue_Safe(app, valueName, null, out fromHKLM);
        }

        /// <summary>
        /// The machine key wins when its value passes the predicate; without a predicate the test
        /// is &gt;= 0. For example, with v =&gt; v &gt; 0 a machine value of 0 is rejected and the
        /// user key is read instead. The user value is returned without the predicate. Any other
        /// app gives -1 with fromHKLM false.
        /// </summary>
        public static int Registry_GetIntValue_Safe(eCallingApp app, string valueName, Func<int, bool> acceptHklmValuePredicate, out bool fromHKLM)
        {
            string hklmKey = null;
            string hkcuKey = null;
            switch (app)
            {
                case eCallingApp.Signer:
                    hklmKey = Constants.Registry.Keys.Machine.SIGNER;
                    hkcuKey = Constants.Registry.Keys.User.SIGNER;
                    break;
                case eCallingApp.eToken:
                    hklmKey = Constants.Registry.Keys.Machine.ETOKEN;
                    hkcuKey = Constants.Registry.Keys.User.ETOKEN;
                    break;
            }
            if (hklmKey != null)
            {
                // The default is the int -1, so a missing or non-int machine value arrives as -1
                // and the cast cannot meet another type.
                int hklmValue = (int)Registry_GetValue_Safe(hklmKey, valueName, -1);
                if (acceptHklmValuePredicate != null ? acceptHklmValuePredicate(hklmValue) : hklmValue > -1)
                {
                    fromHKLM = true;
                    return hklmValue;
                }
            }

            fromHKLM = false;

            if (hkcuKey != null)
            {
                return (int)Registry_GetValue_Safe(hkcuKey, valueName, -1);
            }

            return -1;
        }

        public static string Registry_GetStringValue_Safe(eCallingApp app, string valueName, out bool fromHKLM)
        {
            string hklmKey = null;
            string hkcuKey = null;
            switch (app)
            {
                case eCallingApp.Signer:
                    hklmKey = Constants.Registry.Keys.Machine.SIGNER;
                    hkcuKey = Constants.Registry.Keys.User.SIGNER;
                    break;
                case eCallingApp.eToken:
                    hklmKey = Constants.Registry.Keys.Machine.ETOKEN;
                    hkcuKey = Constants.Registry.Keys.User.ETOKEN;
                    break;
            }
            // Any non-null machine value wins, the empty string included. The user key is read
            // only when the machine value is missing or unreadable.
            if (hklmKey != null)
            {
                string hklmValue = (string)Registry_GetValue_Safe(hklmKey, valueName, null);
                if(hklmValue != null)
                {
                    fromHKLM = true;
                    return hklmValue;
                }
            }

            fromHKLM = false;

            if (hkcuKey != null)
            {
                return (string)Registry_GetValue_Safe(hkcuKey, valueName, null);
            }

            return null;
        }

        public static bool Registry_SetValue_Safe(string keyName, string valueName, object value, RegistryValueKind valueKind, bool rethrow = false)
        {
            try
            {
                // Registry.SetValue creates the key if it is missing. keyName must begin with a
                // valid hive name.
                Registry.SetValue(keyName, valueName, value, valueKind);
                return true;
            }
            catch (Exception exc)
            {
                // The rethrow comes before logging, so a rethrown error is not logged here and is
                // left for the caller to report.
                if (rethrow) throw;
                Logger.Log(string.Format("Error setting value '{0}' to key '{1}':\r\n{2}", valueName, keyName, exc), Logger.Verbosity.DEFAULT);
            }
            return false;
        }

        public static bool Registry_SetValue_Safe(RegistryKey key, string valueName, object value, RegistryValueKind valueKind, bool rethrow = false)
        {
            try
            {
                key.SetValue(valueName, value, valueKind);
                return true;
            }
            catch (Exception exc)
            {
                if (rethrow) throw;
                Logger.Log(string.Format("Error setting value '{0}' to key '{1}':\r\n{2}", valueName, key?.Name ?? NULLSTR, exc), Logger.Verbosity.DEFAULT);
            }
            return false;
        }
        
        public static bool Registry_CopyValue_Safe(RegistryKey srcKey, string srcValueName, RegistryValueKind valueKind, RegistryKey destKey, string destValueName = null, bool rethrow = false)
        {
            try
            {
                // Reads with a null default, so a missing value becomes null and ends the copy
                // with false before anything is written.
                object sourceValue = Registry_GetValue_Safe(srcKey, srcValueName, null, rethrow);
                if(sourceValue == null)
                {
                    Logger.Log("Cannot copy registry value '" + srcValueName + "' from null registry key '" + srcKey.Name + "'.", Logger.Verbosity.DEFAULT);
                    return false;
                }

                // The destination name defaults to the source name. The value kind is whatever the
                // caller passes, not the kind stored at the source.
                bool bSuccess = Registry_SetValue_Safe(destKey, destValueName ?? srcValueName, sourceValue, valueKind, rethrow);
                if(bSuccess) Logger.Log("Registry value '" + srcValueName + "' successfully copied from '" + srcKey.Name + "' to '" + destKey.Name + "'.", Logger.Verbosity.DEFAULT);
                else Logger.Log("Failed to copy registry value '" + srcValueName + "' from '" + srcKey.Name + "' to '" + destKey.Name + "'.", Logger.Verbosity.DEFAULT);

                return bSuccess;
            }
            catch (Exception exc)
            {
                if (rethrow) throw;
                Logger.Log(string.Format("Error occurred while copying registry value\r\n\t'{0}{1}'\r\nfrom key\r\n\t'{2}'\r\nto key\r\n\t'{3}'.\r\nException:\r\n{4}", "\t", srcValueName, srcKey.Name, destKey.Name, exc), Logger.Verbosity.DEFAULT);
            }

            return false;
        }

        /// <summary>
        /// A null key returns false without throwing. Deleting a value that does not exist throws
        /// in DeleteValue and so gives false unless bRethrowException is set.
        /// </summary>
        public static bool Registry_DeleteValue_Safe(RegistryKey regKey, string valueName, bool bRethrowException = false)
        {
            if (regKey == null) return false;
            try
            {
                regKey.DeleteValue(valueName);
                return true;
            }
            catch (Exception)
            {
                if (bRethrowException) throw;
            }
            return false;
        }

        public static string Protect(byte[] data, byte[] entropy, DataProtectionScope scope)
        {
            CheckInitialized();

            // Empty input and a failed DPAPI call both return "". The string overloads return null
            // only for null input, so callers can tell a null input from a failure.
            if (data == null || data.Length == 0) return "";

            byte[] protectedData;
            try
            {
                // The same entropy and scope must be passed to Unprotect to recover the data. A
                // null entropy is allowed and is what the string overloads pass for an empty
                // entropy string.
                protectedData = ProtectedData.Protect(data, entropy, scope);
            }
            catch (Exception)
            {
                return "";
            }
            if (protectedData == null) return "";

            return Convert.ToBase64String(protectedData);
        }

        /// <summary>
        /// An empty entropy string is turned into null entropy, so "" and null entropy encrypt the
        /// same way.
        /// </summary>
        public static string Protect(string data, string entropy, DataProtectionScope scope)
        {
            if (data == null) return null;
            return Protect(Encoding.UTF8.GetBytes(data), string.IsNullOrEmpty(entropy) ? null : Encoding.UTF8.GetBytes(entropy), scope);
        }

        public static string Protect(byte[] data, string entropy, DataProtectionScope scope)
        {
            if (data == null) return null;
            return Protect(data, !string.IsNullOrEmpty(entropy) ? Encoding.UTF8.GetBytes(entropy) : null, scope);
        }

        public static bool ReEncryptInRegistry(string key, string value, string data, string entropy, DataProtectionScope scope)
        {
            CheckInitialized();

            string dataToSet = null;
            try
            {
                // If Protect fails it returns "" for non-empty data; the stored value is then
                // left as it is and false returned.
                dataToSet = Protect(data, entropy, scope);
                // A null data gives a null dataToSet. Registry.SetValue then throws on the null,
                // which the catch turns into false. An empty data is stored as "".
                if (dataToSet == "" && !string.IsNullOrEmpty(data)) return false;
                // The overload without a kind stores a string as REG_SZ.
                Registry.SetValue(key, value, dataToSet);
                return true;
            }
            catch (Exception exc)
            {
                Logger.Log(string.Format("Exception while reencrypting registry:\r\n{0}", exc), Logger.Verbosity.DEFAULT);
            }

            return false;
        }

        public static string Unprotect(string data, byte[] entropy, out bool bDecodedWithNullEntropy, DataProtectionScope scope)
        {
            CheckInitialized();

            bDecodedWithNullEntropy = false;
            if (string.IsNullOrEmpty(data)) return null;

            // The indent is added before the try, and the finally always removes it, so each
            // return keeps the log indent balanced.
            Logger.Indent(1);
            try
            {
                byte[] protectedData = Convert.FromBase64String(data);
                byte[] decryptedData = null;
                // When decryption with the given entropy fails, it is retried with null entropy. A
                // success on that retry sets bDecodedWithNullEntropy so the caller can tell the
                // value was not stored with the entropy, for instance to rewrite it with
                // ReEncryptInRegistry.
                try
                {
                    decryptedData = ProtectedData.Unprotect(protectedData, entropy, scope);
                }
                catch (Exception)
                {
                    // With no entropy there is nothing to retry, so the failure goes to the outer
                    // catches.
                    if (entropy == null) throw;
                    decryptedData = ProtectedData.Unprotect(protectedData, null, scope);
                    bDecodedWithNullEntropy = true;
                }

                return Encoding.UTF8.GetString(decryptedData);
            }
            catch (FormatException exc)
            {
                Logger.Log(string.Format("Exception while unprotecting data:\r\n{0}", exc.Message), Logger.Verbosity.DEFAULT);
                Logger.Log("FormatException: Must be encrypted, returning the value as is!", Logger.Verbosity.DEFAULT);
                return data;
            }
            catch (CryptographicException exc)
            {
                Logger.Log(string.Format("Exception while unprotecting data:\r\n{0}", exc.Message), Logger.Verbosity.DEFAULT);
                Logger.Log("CryptographicException: Probably plain text data, returning the value as is!", Logger.Verbosity.DEFAULT);
                return data;
            }
            catch(Exception exc)
            {
                Logger.Log(string.Format("Exception while unprotecting data:\r\n{0}", exc), Logger.Verbosity.DEFAULT);
                Logger.Log("Probably plain text data, returning the value as is!", Logger.Verbosity.DEFAULT);
                return data;
            }
            finally
            {
                Logger.Unindent(1);
            }
        }

        public static string Unprotect(string data, string entropy, out bool bDecodedWithNullEntropy, DataProtectionScope scope)
        {
            return Unprotect(data, string.IsNullOrEmpty(entropy) ? null : Encoding.UTF8.GetBytes(entropy), out bDecodedWithNullEntropy, scope);
        }

        public static string ExtractFileName(string path, bool bKeepExtension = true, string defaultName = ("fileName"))
        {
            // A null path returns defaultName. Other input falls back to it only when the name
            // comes out empty, except in the URI branch with bKeepExtension, which returns its
            // result directly.
            if (path == null) return defaultName;

            string ret = string.Empty;
            if (path.HasHttpScheme() || path.HasHttpsScheme() || path.StartsWith("file:") || path.StartsWith(@"file:\"))
            {
                try
                {
                    // An unparsable URI throws here while ret is still empty, so the catch returns
                    // defaultName.
                    Uri address = new Uri(path);
                    string fileName = address.PathAndQuery;
                    int slashIndex = fileName.LastIndexOf(Constants.Character.SLASH);
                    if (slashIndex >= 0)
                    {
                        fileName = fileName.Substring(slashIndex + 1);
                    }
                    // Anything after the first '?' left in the last segment is cut off, so only
                    // the file part of the path remains.
                    int queryIndex = fileName.IndexOf('?');
                    if (queryIndex >= 0)
                    {
                        fileName = fileName.Substring(0, queryIndex);
                    }
                    ret = fileName;
                    if (bKeepExtension) return ret;
                }
                catch (Exception exc)
                {
                    Logger.Log("Exception while parsing uri:\r\n" + exc.ToString(), Logger.Verbosity.DEFAULT);
                    return string.IsNullOrEmpty(ret) ? defaultName : ret;
                }
            }
            else
            {
                // Only backslashes split a local path. With no backslash, LastIndexOf gives -1 and
                // the whole string is kept.
                int slashIndex = path.LastIndexOf('\\');
                ret = path.Substring(slashIndex + 1);
            }

            if (!bKeepExtension)
            {
                // Only the last extension is removed. For example, "C:\docs\a.b.pdf" becomes
                // "a.b", and a name with no dot is left as it is.
                int lastDotIndex = ret.LastIndexOf('.');
                if(lastDotIndex > -1)
                {
                    ret = ret.Substring(0, lastDotIndex);
                }
            }

            return !string.IsNullOrEmpty(ret) ? ret : defaultName;
        }

        private string ExpandEnvironmentStrings(string str)
        {
            StringBuilder stringBuilder = new StringBuilder(255);
            // The buffer capacity, 255, is passed as the size. A zero result makes the method
            // return the input unchanged.
            return (Native.ExpandEnvironmentStrings(str, stringBuilder, stringBuilder.Capacity) == 0)
                ?   str
                :   stringBuilder.ToString();
        }

        public static bool IsWSEnabledForCurrentAccount()
        {
            // With no user data the answer is false. Otherwise both conditions must hold: the
            // login type is not LoginFree and the account status is not ExpiredTrial.
            return Common.UserData != null
                ? Common.UserData.Type != CurrentUserData.LoginType.LoginFree
                    && Common.UserData.AccountStatus != CurrentUserData.eAccountStatus.ExpiredTrial
                : false;
        }
    }
}
