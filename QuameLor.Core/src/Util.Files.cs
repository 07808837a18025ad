/*
 * Static helpers on the partial Util class cover file moves, proxy settings, TLS settings, process
 * queries and small string parsers. Moving copies the source over the destination and then deletes
 * the source, handling Hidden and ReadOnly attributes and honouring MoveOptions flags;
 * MoveFromInstallPathToUser builds on Move and on a DirectoryInfo.MoveTo extension. Proxy loading
 * reads RegistrySettings.Proxy, decrypts the stored password and can write it back re-encrypted.
 * The proxy and TLS helpers change process-wide ServicePointManager state. Logger.Indent calls are
 * paired with Unindent in finally blocks or on the final path, so the log nesting stays balanced.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Principal;
using QuameLor.Core.ClassExtensions;
using QuameLor.Core.Logging;

namespace QuameLor.Core
{
    public partial class Util
    {
        /// <summary>
        /// Resolves IsWow64Process at run time through LoadLibrary and GetProcAddress, so a
        /// kernel32 without that export gives false instead of a bind failure. A missing library, a
        /// missing export, a null delegate or a failed call all give false; otherwise the result is
        /// the OS answer for the current process. The finally block frees the library on every path
        /// after a successful load.
        /// </summary>
        private static bool IsWow64()
        {
            IntPtr kernel32 = Native.LoadLibrary("kernel32");
            if (kernel32 == IntPtr.Zero)
                return false;
            try
            {
                IntPtr isWow64ProcPtr = Native.GetProcAddress(kernel32, "IsWow64Process");
                if (isWow64ProcPtr == IntPtr.Zero)
                    return false;
                IsWow64ProcessDelegate isWow64 = (IsWow64ProcessDelegate)Marshal.GetDelegateForFunctionPointer(isWow64ProcPtr, typeof(IsWow64ProcessDelegate));
                if (isWow64 == null)
                    return false;
                if (!isWow64(Process.GetCurrentProcess().Handle, out bool result))
                    return false;
                return result;
            }
            finally
            {
                if (kernel32 != IntPtr.Zero)
                    Native.FreeLibrary(kernel32);
            }
        }
        /// <summary>
        /// Maps a fixed list of words, compared with EqualsIgnoreCase, to SpecialMode members, and
        /// several words map to members with different names (for example "DALDARA" gives CTU).
        /// Null or empty input gives NONE without logging; any other unmatched text is logged and
        /// also gives NONE.
        /// </summary>
        public static SpecialMode ResolveSpecialMode(string value)
        {
            CheckInitialized();

            if (string.IsNullOrEmpty(value))
                return SpecialMode.NONE;

            if (value.EqualsIgnoreCase("QUAMELIX"))
            {
                return SpecialMode.QUAMELIX;
            }

            if (value.EqualsIgnoreCase("DALDARA"))
            {
                return SpecialMode.CTU;
            }

            if (value.EqualsIgnoreCase("MIVOVEL"))
            {
                return SpecialMode.MIVOVEL;
            }

            if (value.EqualsIgnoreCase("DORRIVAN"))
            {
                return SpecialMode.EZU;
            }

            if (value.EqualsIgnoreCase("VELDAREN"))
            {
                return SpecialMode.VELDAREN;
            }

            if (value.EqualsIgnoreCase("IXLALIO"))
            {
                return SpecialMode.ZENSAVIK;
            }

            if (value.EqualsIgnoreCase("KB"))
            {
                return SpecialMode.KB;
            }

            Logger.Log("ResolveSpecialMode: unknown argument value: " + StringValueOrNullStr(value) + ", assuming NONE",
                Logger.Verbosity.DEFAULT);
            return SpecialMode.NONE;
        }
        /// <summary>
        /// Returns the parent PID of procId, or -1 when it can't be found.
        /// </summary>
        public static int GetParentProcessPid(int procId)
        {
            CheckInitialized();

            Stopwatch sw = new Stopwatch();
            int result = -1;

            try
            {
                Logger.Log("Retrieving the parent process ID of process ID=" + procId + " ...");

                IntPtr hSnapshot = IntPtr.Zero;
                IntPtr INVALID_HANDLE_VALUE = new IntPtr(-1);
                sw.Start();
                // With TH32CS_SNAPPROCESS the process-id argument is ignored and every process is
                // listed, so the loop below must search for procId's own entry.
                hSnapshot = Native.CreateToolhelp32Snapshot(Native.TH32CS_SNAPPROCESS, (uint)procId);
                if (!hSnapshot.Equals(INVALID_HANDLE_VALUE))
                {
                    Native.PROCESSENTRY32 pe = new Native.PROCESSENTRY32();
                    // dwSize must be set before Process32First, or the call fails.
                    pe.dwSize = (uint)Marshal.SizeOf(typeof(Native.PROCESSENTRY32));
                    if (Native.Process32First(hSnapshot, ref pe))
                    {
                        do
                        {
                            if (procId == (int)pe.th32ProcessID)
                            {
                                // GetProcessById throws if the parent PID no longer names a
                                // running process. The catch block then logs it and result stays
                                // -1, so a parent that has exited is reported as -1 rather than as
                                // a stale PID.
                                Process.GetProcessById((int)pe.th32ParentProcessID);
                                result = (int)pe.th32ParentProcessID;
                                break;
                            }
                        } while (Native.Process32Next(hSnapshot, ref pe));
                    }
                    else
                    {
                        Logger.Log("Process32First failed: " + Native.GetLastError());
                    }

                    Native.CloseHandle(hSnapshot);
                }
            }
            catch (Exception e2)
            {
                Logger.Log("GetParentProcess: " + e2.ToString());
            }
            finally
            {
                sw.Stop();

                Logger.Log(String.Format("Parent process PID = {0}, retrieved in {1}ms",
                    result, sw.ElapsedMilliseconds));
            }
            return result;
        }
        /// <summary>
        /// Only the first argument is checked, and both the "-data_url:" and "-data-url:" spellings
        /// of the prefix are accepted.
        /// </summary>
        public static bool IsCUS(string[] args)
        {
            CheckInitialized();

            if (args == null || args.Length < 1)
                return false;

            return (args[0].StartsWith("-data_url:") || args[0].StartsWith("-data-url:"));
        }
        /// <summary>
        /// Splits on ';' and ' ', with empty entries dropped, and keeps only tokens containing '='.
        /// Exact lowercase "path" and "domain" set those properties, and every other key=value
        /// token sets Name and Value, so the last such token wins. For "id=abc; path=/;
        /// domain=x.com" the result has Name id, Value abc, Path / and Domain x.com. Flag tokens
        /// such as "HttpOnly" are skipped.
        /// </summary>
        public static Cookie ProcessSetCookie(string setCookieString)
        {
            CheckInitialized();

            Cookie c = new Cookie();
            string[] crit = setCookieString.Split(new char[] { ';', ' ' }, StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < crit.Length; i++)
            {
                if (crit[i].Contains("="))
                {
                    string[] x = crit[i].Split(new char[] { '=' }, StringSplitOptions.RemoveEmptyEntries);
                    if (x[0].Equals("path"))
                        c.Path = x[1];
                    else
                    if (x[0].Equals("domain"))
                        c.Domain = x[1];
                    else
                    {
                        c.Name = x[0];
                        c.Value = x[1];
                    }
                }
            }
            return c;
        }
        /// <summary>
        /// Copies srcFile to destFile and then deletes srcFile, returning true only when both steps
        /// succeed.
        /// </summary>
        public static bool Move(string srcFile, string destFile, MoveOptions op = MoveOptions.None)
        {
            Logger.Log($"Move: srcFile={StringValueOrNullStr(srcFile)}, destFile={StringValueOrNullStr(destFile)}, options={op} ...");
            Logger.Indent();
            bool result = false;
            try
            {
                if ((op & MoveOptions.KeepNewerFiles) != 0)
                {
                    if (File.Exists(destFile))
                    {
                        DateTime dest = File.GetLastWriteTimeUtc(destFile);

                        // The copy is skipped only when the destination is strictly newer; equal
                        // timestamps still copy.
                        if (dest.CompareTo(File.GetLastWriteTimeUtc(srcFile)) > 0)
                        {
                            Logger.Log("Destination file with the newer timestamp exists: " + StringValueOrNullStr(destFile));
                            return result;
                        }
                    }
                }

                // Overwriting is the default; FailIfTargetExists makes File.Copy throw when
                // destFile already exists.
                bool overwrite = ((op & MoveOptions.FailIfTargetExists) == 0);

                bool dHid = false;
                // If this is supposed to overwrite something and the destination one is hidden, we need to remove hidden attribute;
                // otherwise the copy fails with System.UnauthorizedAccessException (access to the path is denied).
                if (overwrite)
                {
                    try
                    {
                        // When destFile doesn't exist, GetAttributes throws and the empty catch
                        // ignores it, so dHid stays false and the copy goes ahead.
                        FileAttributes destAttrs = File.GetAttributes(destFile);
                        if ((destAttrs & FileAttributes.Hidden) != 0)
                        {
                            Logger.Log("Destination file is hidden");
                            File.SetAttributes(destFile, destAttrs & ~FileAttributes.Hidden);

                            // dHid is set only after re-reading the attributes proves Hidden was
                            // cleared, so Hidden is put back later only on a file where this
                            // method removed it.
                            if ((File.GetAttributes(destFile) & FileAttributes.Hidden) == 0)
                            {
                                Logger.Log(
                                    "... successfully removed read-only attribute, will re-add it after we successfully finish");
                                dHid = true;
                            }
                            else
                                Logger.Log("... failed to remove the read-only attribute, will not do anything else about it");
                        }
                    }
                    catch (Exception)
                    { }
                }

                File.Copy(srcFile, destFile, overwrite);

                if (dHid)
                {
                    Logger.Log("Re-setting the read-only attribute to the destination file ...");

                    try
                    {
                        // A failure to restore Hidden is logged but doesn't fail the move, because
                        // the copy has already succeeded.
                        File.SetAttributes(destFile, File.GetAttributes(destFile) | FileAttributes.Hidden);
                    }
                    catch (Exception e)
                    {
                        Logger.Log("Cannot re-set the read-only attribute to the destination file '" + StringValueOrNullStr(destFile) + "': " + e.Message);
                    }
                }

                try
                {
                    FileAttributes srcAttrs = File.GetAttributes(srcFile);
                    if ((srcAttrs & FileAttributes.ReadOnly) != 0)
                    {
                        Logger.Log("Source file '" + StringValueOrNullStr(srcFile) + "' is read only, turning off its read-only attribute ...");
                        // File.Delete throws UnauthorizedAccessException on a read-only file, so
                        // ReadOnly is cleared on the source first.
                        File.SetAttributes(srcFile, srcAttrs & ~FileAttributes.ReadOnly);
                    }

                    File.Delete(srcFile);
                }
                catch (Exception)
                {
                    // By default a failed delete returns false while both copies remain.
                    // FailIfCannotDelete rethrows into the outer catch, which then rethrows only
                    // if RethrowException is set and otherwise logs and returns false.
                    if ((op & MoveOptions.FailIfCannotDelete) != 0)
                        throw;
                    else
                    {
                        Logger.Log("Ignoring exception during attempt to delete '" + StringValueOrNullStr(srcFile) + "'");
                        return result;
                    }
                }

                result = true;
            }
            catch (Exception e2)
            {
                if ((op & MoveOptions.RethrowException) != 0)
                    throw;
                // Logs both paths with their current attributes, or "n/a" where a file is absent,
                // so the log shows the state the failed move left behind.
                Logger.Log(String.Format("Move failed with [{0}|{1}] -> [{2}|{3}]: {4}",
                    StringValueOrNullStr(srcFile), File.Exists(srcFile) ? File.GetAttributes(srcFile).ToString() : "n/a",
                    StringValueOrNullStr(destFile), File.Exists(destFile) ? File.GetAttributes(destFile).ToString() : "n/a",
                    e2));
            }
            finally
            {
                // The finally block also runs on the early returns above, so the indent is always
                // undone and the final result is always logged.
                Logger.Unindent();
                Logger.Log($"... done: {result}");
            }
            return result;
        }
        /// <summary>
        /// File.Delete doesn't throw for a file that doesn't exist, so that case returns true.
        /// Other failures are logged when log is set, then rethrown or turned into false depending
        /// on throwEx.
        /// </summary>
        public static bool Delete(string file, bool throwEx, bool log)
        {
            try
            {
                if (log)
                    Logger.Log("Delete: file=" + file);

                File.Delete(file);
                return true;
            }
            catch (Exception e)
            {
                if (log)
                    Logger.Log("Delete failed: " + e.Message);

                if (throwEx)
                    throw;
                return false;
            }
        }
        public static string GetCoreVersion()
        {
            // Reads the version of the assembly that contains Util, not of the calling
            // application.
            System.Reflection.Assembly assembly = System.Reflection.Assembly.GetExecutingAssembly();
            if (assembly == null)
            {
                Logger.Log("GetCoreVersion: failed to obtain executing assembly");
                return null;
            }
            return GetVersionString(assembly.GetName().Version);
        }
        public static string GetVersionString(Version v)
        {
            if (v == null)
                return null;

            return String.Format("{0}.{1}.{2}{3}{4}", v.Major, v.Minor, v.Build, v.Revision < 1000 ? "." : "", v.Revision);
        }
        /// <summary>
        /// Builds a ProxySettings from RegistrySettings.Proxy; any exception during the load sets
        /// Mode to IE_PROXY and keeps whatever fields were already filled in.
        /// </summary>
        public static ProxySettings LoadProxySettings(eCallingApp app)
        {
            Logger.Log(string.Format("LoadProxySettings: app={0}, trying to load from registry ...", app));
            Logger.Indent();
            ProxySettings proxySettings = new ProxySettings();
            try
            {
                bool loadPwd = false;

                Logger.Log(string.Format("Reading registry settings for app: {0} ...", app));

                RegistrySettings.Proxy.Load();

                int modeInt = RegistrySettings.Proxy.ModeInt;
                // A value of -1 or an undefined enum value leaves Mode at the value the new
                // ProxySettings starts with.
                if (modeInt == -1)
                {
                    Logger.Log("The proxy settings registry value is missing, assuming IE proxy");
                }
                else
                {
                    if (Enum.IsDefined(typeof(ProxySettings.ProxyMode), modeInt))
                    {
                        proxySettings.Mode = (ProxySettings.ProxyMode)modeInt;
                        Logger.Log(string.Format("Current proxy setting is [{0}]: {1}",
                            RegistrySettings.Proxy.LoadedFromHKLM ? "HKLM" : "HKEY_CURRENT_USER",
                            proxySettings.Mode));
                    }
                    else
                    {
                        Logger.Log(string.Format("Current proxy setting is [{0}]: {1}, unsupported, assuming IE Proxy",
                            RegistrySettings.Proxy.LoadedFromHKLM ? "HKLM" : "HKEY_CURRENT_USER",
                            modeInt));
                    }
                }

                Logger.Log($"LoadProxySettings: after registry: {proxySettings.Mode}");

                proxySettings.URL = RegistrySettings.Proxy.URL;

                // After this chain, AUTO and a CUSTOM_PROXY with no URL both become IE_PROXY.
                // Credentials are loaded only for IE_PROXY and for a custom proxy with a URL, so
                // NO_PROXY and other modes keep no username or password.
                if (proxySettings.Mode == ProxySettings.ProxyMode.AUTO)
                {
                    Logger.Log(string.Format("The obsolete AUTO mode found, assuming {0}",
                        ProxySettings.ProxyMode.IE_PROXY));
                    proxySettings.Mode = ProxySettings.ProxyMode.IE_PROXY;
                }

                else if (proxySettings.Mode == ProxySettings.ProxyMode.CUSTOM_PROXY)
                {
                    if (string.IsNullOrEmpty(proxySettings.URL))
                    {
                        Logger.Log(string.Format("Custom proxy set but the URL is missing, reverting to {0}",
                            ProxySettings.ProxyMode.IE_PROXY));
                        proxySettings.Mode = ProxySettings.ProxyMode.IE_PROXY;
                    }
                    else
                        loadPwd = true;
                }
                else if (proxySettings.Mode == ProxySettings.ProxyMode.IE_PROXY)
                {
                    loadPwd = true;
                }

                if (loadPwd)
                {
                    Logger.Log("Retrieving credentials ...");

                    proxySettings.Username = RegistrySettings.Proxy.UserName;

                    if (proxySettings.Username == null)
                    {
                        Logger.Log("... cannot retrieve the proxy username");
                    }
                    else
                    {
                        Logger.Log("... proxy username: " + StringValueOrNullStr(proxySettings.Username));
                    }

                    string pwd = RegistrySettings.Proxy.EncryptedPassword;
                    if (!string.IsNullOrEmpty(pwd))
                    {
                        bool reEnc;
                        // The DataProtectionScope must match the hive the settings came from:
                        // LocalMachine for HKLM, CurrentUser otherwise. reEnc asks for the
                        // decrypted password to be stored again, and it is written back to the
                        // same hive's key for app.
                        proxySettings.Password = Unprotect(pwd, Constants.REG_ENT_PROXY_PASS, out reEnc,
                            RegistrySettings.Proxy.LoadedFromHKLM ? DataProtectionScope.LocalMachine : DataProtectionScope.CurrentUser);
                        if (reEnc)
                        {
                            bool reEncSuccess = ReEncryptInRegistry(
                                RegistrySettings.Proxy.LoadedFromHKLM ? GetHKLMKeyFor(app) : GetHKCUKeyFor(app),
                                RegistrySettings.REG_SUBKEY_PROXY,
                                proxySettings.Password,
                                Constants.REG_ENT_PROXY_PASS,
                                RegistrySettings.Proxy.LoadedFromHKLM ? DataProtectionScope.LocalMachine : DataProtectionScope.CurrentUser);
                        }
                    }
                    else if (pwd == null)
                    {
                        Logger.Log("... cannot retrieve the proxy password");
                    }
                }

                if (proxySettings.Mode != ProxySettings.ProxyMode.NO_PROXY && RegistrySettings.Proxy.Compat > 0)
                {
                    Logger.Log("Compatibility is turned on, this is useful for some of the equipment only");
                    proxySettings.HTTP10Compatibility = true;
                    // Expect100Continue is a ServicePointManager setting, so turning it off
                    // affects every later request in the process, not only this proxy.
                    ServicePointManager.Expect100Continue = false;
                }

            }
            catch (Exception e)
            {
                Logger.Log("LoadProxySettings: something failed: " + e.ToString());
                Logger.Log("LoadProxySettings: reverting to safe settings: " + ProxySettings.ProxyMode.IE_PROXY.ToString());
                proxySettings.Mode = ProxySettings.ProxyMode.IE_PROXY;
            }

            if (proxySettings.Mode == ProxySettings.ProxyMode.IE_PROXY)
            {
                Uri test = new Uri("http://www.microsoft.com/");
                // GetProxy returns the destination itself when no proxy applies, so a host equal
                // to the probe URL's host means no system proxy. This check only logs and doesn't
                // change the settings.
                Uri proxy = WebRequest.DefaultWebProxy.GetProxy(test);
                if (proxy == null || proxy.Host.Equals(test.Host))
                {
                    Logger.Log("System default proxy is not defined");
                }
                else
                {
                    Logger.Log("System default proxy: " + proxy.Host + ":" + proxy.Port);
                }
            }

            Logger.Unindent();
            Logger.Log("LoadProxySettings: done.");
            return proxySettings;
        }
        public static void SetSecurityProtocol()
        {
            Logger.Log("Setting Security protocol ... ");
            Logger.Indent();

            try
            {
                // sp is fixed at 62 here, which is 32|16|8|4|2. Tracing it through the checks
                // below adds Tls13, Tls12 and Tls11, and since bits 4 and 2 are set, neither
                // removal runs; Tls and Ssl3 keep whatever state SecurityProtocol already had. Bit
                // 1 is never tested.
                short sp = 62;
                Logger.Log("Config file specifies the allowed SSL protocols: " + sp);

                // Reference: https://msdn.microsoft.com/en-us/library/ms733787(v=vs.110).aspx <- Version 4.6.2 and above mode
                // https://msdn.microsoft.com/en-us/library/system.net.securityprotocoltype(v=vs.110).aspx

                if ((sp & 32) != 0)
                {
                    Logger.Log("Allowing TLS (all versions accepted)");
                    // Each flag is ORed into the current process-wide value, so protocols enabled
                    // elsewhere stay on. If setting one flag throws, the catch logs it and the
                    // later steps don't run.
                    ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls13;
                }
                if ((sp & 16) != 0)
                {
                    Logger.Log("Allowing TLS 1.2");
                    ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12;
                }
                if ((sp & 8) != 0)
                {
                    Logger.Log("Allowing TLS 1.1");
                    ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls11;
                }
                if ((sp & 4) == 0)
                {
                    Logger.Log("NOT allowing TLS 1.0");
                    // When bit 4 is clear, Tls is actively removed, not just left out.
                    ServicePointManager.SecurityProtocol &= ~(SecurityProtocolType.Tls);
                }
                if ((sp & 2) == 0)
                {
                    Logger.Log("NOT allowing SSL");
                    ServicePointManager.SecurityProtocol &= ~(SecurityProtocolType.Ssl3);
                }
            }
            catch (Exception e)
            {
                Logger.Log("Setting SecurityProtocol failed: " + e.ToString());
            }
            finally
            {
                Logger.Unindent();
            }
        }
        /// <summary>
        /// Moves a file, or a whole folder when fileName is empty, from under the application base
        /// directory into targetFolder. It returns the path the caller should use afterwards: the
        /// new location on success, or the old one when the move was refused or failed.
        /// </summary>
        public static string MoveFromInstallPathToUser(
            string folderName, string fileName, string targetFolder,
            Func<string, string, bool> onTargetFileExists = null /*default null - overwrite if newer*/)
        {
            // e.g.  <base directory>\<folder>\<file>
            string oldPath = (String.IsNullOrEmpty(AppDomain.CurrentDomain.BaseDirectory) ? "" : AppDomain.CurrentDomain.BaseDirectory) +
                             (String.IsNullOrEmpty(folderName) ? String.Empty : folderName + "\\") +
                             (String.IsNullOrEmpty(fileName) ? String.Empty : fileName);
            // Without a file name the whole folder is moved into targetFolder
            if (String.IsNullOrEmpty(fileName))
            {
                // When the source folder doesn't exist, targetFolder is still returned; oldPath is
                // returned only when MoveTo reports failure.
                if (Directory.Exists(oldPath) && !new DirectoryInfo(oldPath).MoveTo(targetFolder, MoveOptions.KeepNewerFiles, onTargetFileExists))
                    return oldPath;
                return targetFolder;                
            }
            // When the source file doesn't exist, newPath is returned without checking that
            // anything is there.
            string newPath = Path.Combine(targetFolder, fileName);
            if (File.Exists(oldPath))
            {
                if (onTargetFileExists != null)
                {
                    // A callback that returns false keeps the file where it is. A callback that
                    // returns true yields newPath, and the callback itself is relied on to do the
                    // move.
                    if (!onTargetFileExists(oldPath, newPath))
                        return oldPath;
                }
                else
                {
                    try
                    {
                        // Move returns false without throwing when the destination is newer, or
                        // when only the source delete failed. In both cases newPath is still
                        // returned, since a usable file is already at the target. Only thrown
                        // errors return oldPath.
                        Move(oldPath, newPath, MoveOptions.RethrowException | MoveOptions.KeepNewerFiles);
                    }
                    catch (Exception e)
                    {
                        Logger.Log("Failed to move '" + fileName + "' to '" + targetFolder + "': " + e.ToString());
                        return oldPath;
                    }
                }
            }
            return newPath;
        }
        /// <summary>
        /// Null gives a lone backslash. "C:\a" gives "C:\a\", and an already terminated path is
        /// returned unchanged.
        /// </summary>
        public static string EnsureTerminatingSlash(string path)
        {
            if (path == null)
                return @"\";

            if (path.EndsWith("\\"))
                return path;

            return path + @"\";
        }
        public static string GetRealm(string wwwAuth)
        {
            if (!String.IsNullOrWhiteSpace(wwwAuth))
            {
                // The search is case-sensitive, and a match at index 0 is not accepted, so at
                // least one character must come before "Realm=".
                int idx = wwwAuth.IndexOf("Realm=");
                if (idx > 0)
                {
                    // Trim the surrounding " characters
                    string realm = wwwAuth.Substring(idx + 6 + 1);
                    if (realm.EndsWith("\""))
                        realm = realm.Substring(0, realm.Length - 1);

                    return realm;
                }
            }
            return null;
        }
        public static string ReplaceInvalidFileNameCharacters(string where, char byWhat)
        {
            if (where == null)
                return where;

            var invalidFileNameChars = Path.GetInvalidFileNameChars();
            // When byWhat is itself an invalid file-name character it is swapped for '_', so the
            // result never contains an invalid character. On Windows, "a:b?c" with '-' becomes
            // "a-b-c".
            char replacement = invalidFileNameChars.Contains(byWhat) ? '_' : byWhat;
            string r = where;
            foreach (char c in invalidFileNameChars)
            {                
                r = r.Replace(c, replacement);
            }
            // The log line is written only when at least one character was replaced.
            if (!r.EqualsIgnoreCase(where))
                Logger.Log("Replacing invalid characters in '" + where + "' -> '" + r + "'");

            return r;
        }
        public static string ReplaceInvalidPathCharacters(string where, char byWhat = '_')
        {
            if (where == null)
                return where;

            // Path separators are not in the invalid path character set, so directory structure is
            // kept and only characters such as '<' or '|' are replaced.
            var invalidFileNameChars = Path.GetInvalidPathChars();
            char replacement = invalidFileNameChars.Contains(byWhat) ? '_' : byWhat;
            string r = where;
            foreach (char c in invalidFileNameChars)
                r = r.Replace(c, replacement);
        
            if (!r.EqualsIgnoreCase(where))
                Logger.Log("Replacing invalid path characters in '" + where + "' -> '" + r + "'");

            return r;
        }

    }
}
