using QuameLor;
using QuameLor.Core;
using QuameLor.Core.eToken;
using QuameLor.Core.Logging;
using QuameLor.Core.Subclasses;
using Dalvavia.ADIdentity;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.DirectoryServices.ActiveDirectory;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using System.Security.Principal;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Xml;
using XmlSerializer = System.Xml.Serialization.XmlSerializer;

namespace QuameLor.Core
{
    /// <summary>
    /// Common utility variable/functions for the whole client
    /// </summary>
    public partial class Util
    {
        /// <summary>
        /// Checks if the provided SecurityIdentifier belongs to an Azure Active Directory user (local or domain-connected).
        /// </summary>
        /// <param name="sid"></param>
        /// <returns></returns>
        public static bool IsAzureActiveDomainUser(SecurityIdentifier sid) => (sid?.Value?.StartsWith(Dalvavia.ADIdentity.Constants.SidPrefix.AzureActiveDirectory)).GetValueOrDefault(false);

        /// <summary>
        /// converts last {<paramref name="count"/>} bytes of the <paramref name="bytes"/> array starting from the 
        /// <paramref name="startingIndex"/> into a Little Endian 64 bit long representation
        /// where the lowest byte comes first
        /// </summary>
        /// <param name="bytes">Array of bytes to convert into the long</param>
        /// <param name="startingIndex">Offset of the first considered byte in the array</param>
        /// <param name="count"><see cref="Byte"/> count to convert (not used bytes will be zeroed)</param>
        /// <returns>Long representation of the requested bytes</returns>
        public static long BytesToLongLE(ref byte[] bytes, int startingIndex, int count)
        {
            // Byte i fills bits i*8 to i*8+7, so the first byte is the lowest. For example, {0x01,
            // 0x02} gives 0x0201 = 513. Only 8 bytes fit. C# takes long shift counts modulo 64, so
            // a ninth byte would be ORed over the first. startingIndex + count must stay within
            // the array.
            long longValue = 0;

            for (int i = 0; i < count; i++)
            {
                // The cast to long has to happen before the shift. If it didn't, shifts of 32 or
                // more would be done on an int.
                longValue = longValue | ((long)bytes[startingIndex + i] << (i * 8));
            }

            return longValue;
        }

        /// <summary>
        /// converts the <paramref name="bytes"/> array into a Little Endian 64 bit long representation
        /// where the lowest byte comes first
        /// </summary>
        /// <param name="bytes">Array of bytes to convert into the long</param>
        /// <returns>Long representation of provided bytes</returns>
        public static long BytesToLongLE(ref byte[] bytes)
        {
            // With no offset and no count, the whole array is read, so the array should hold at
            // most 8 bytes.
            return BytesToLongLE(ref bytes, 0, bytes.Length);
        }

        /// <summary>
        /// converts last {<paramref name="count"/>} bytes of the <paramref name="bytes"/> array starting from the 
        /// <paramref name="startingIndex"/> into a Big Endian long representation
        /// where the lowest byte comes last
        /// </summary>
        /// <param name="bytes">Array of bytes to convert into the long</param>
        /// <param name="startingIndex">Offset of the first considered byte in the array</param>
        /// <param name="count"><see cref="Byte"/> count to convert (not used bytes will be zeroed)</param>
        /// <returns>Long representation of the requested bytes</returns>
        public static long BytesToLongBE(ref byte[] bytes, int startingIndex, int count)
        {
            // The first byte gets the highest weight, 256^(count-1). For example, {0x01, 0x02}
            // gives 1*256 + 2 = 258. Because the weights depend on count, the same bytes read with
            // a different count give a different value.
            long longValue = 0;

            for (int i = 0; i < count; i++)
            {
                // Math.Pow returns a double that is cast back to long. Each weight occupies its
                // own byte, so OR works here as addition.
                longValue = longValue | (bytes[startingIndex + i] * (long)Math.Pow(256, count - i - 1));
            }

            return longValue;
        }

        /// <summary>
        /// converts the <paramref name="bytes"/> array into a Big Endian long representation
        /// where the lowest byte comes last
        /// </summary>
        /// <param name="bytes">Array of bytes to convert into the long</param>
        /// <returns>Long representation of provided bytes</returns>
        public static long BytesToLongBE(ref byte[] bytes)
        {
            // As with the little-endian overload, the whole array is read, so it should hold at
            // most 8 bytes.
            return BytesToLongBE(ref bytes, 0, bytes.Length);
        }

        /// <summary>
        /// Converts the long value to a Little Endian 8 byte array representation of the original value
        /// </summary>
        /// <param name="longValue">The Long value to convert to an array of bytes</param>
        /// <returns>8 byte array of the long value in Little Endian representation</returns>
        public static byte[] LongToBytes(long longValue)
        {
            // Index j holds bits j*8 to j*8+7, so rawBytes[0] is the lowest byte. For example,
            // 0x0102 becomes {0x02, 0x01, 0, 0, 0, 0, 0, 0}. This is the inverse of BytesToLongLE
            // over 8 bytes. The loop direction makes no difference to the result.
            byte[] rawBytes = new byte[8];

            for (int j = 7; j >= 0; j--)
            {
                rawBytes[j] = (byte)((longValue >> (j * 8)) & 0xFF);
            }

            return rawBytes;
        }

        /// <summary>
        /// converts last {<paramref name="count"/>} bytes of the <paramref name="bytes"/> array starting from the 
        /// <paramref name="startingIndex"/> into an unsigned long
        /// </summary>
        /// <param name="bytes">Array of bytes to convert into the long</param>
        /// <param name="startingIndex">Offset of the first considered byte in the array</param>
        /// <param name="count"><see cref="Byte"/> count to convert (not used bytes will be zeroed)</param>
        /// <returns>Unsigned long representation of the requested bytes</returns>
        public static ulong BytesToULong(ref byte[] bytes, int startingIndex, int count)
        {
            // This uses the same little-endian layout as BytesToLongLE, without a sign. Only 8
            // bytes fit, because shift counts are taken modulo 64.
            ulong longValue = 0;

            for (int i = 0; i < count; i++)
            {
                longValue |= (ulong)bytes[startingIndex + i] << (i * 8);
            }

            return longValue;
        }

        /// <summary>
        /// Converts the unsigned long value to an array of 8 bytes
        /// </summary>
        /// <param name="ulongValue">Long value to convert to an array of bytes</param>
        /// <returns>Array of 8 bytes representing the provided <paramref name="ulongValue"/></returns>
        public static byte[] ULongToBytes(ulong ulongValue) 
        {
            // This uses the same layout as LongToBytes: index 0 holds the lowest byte. It
            // round-trips with BytesToULong(bytes, 0, 8).
            byte[] rawBytes = new byte[8];

            for (int j = 7; j >= 0; j--)
            {
                rawBytes[j] = (byte)((ulongValue >> (j * 8)) & 0xFF);
            }
            return rawBytes;
        }

        /// <summary>
        /// Checks if a named pipe of a given name exists in the local system
        /// </summary>
        /// <param name="pipeName">The name of the named pipe to check existence of</param>
        /// <returns></returns>
        public static bool CheckNamedPipeExists(string pipeName)
        {
            try
            {
                // WaitNamedPipe with a zero timeout only probes the pipe. Any failure other than
                // the two codes below still counts as "exists", so a pipe whose instances are all
                // busy is reported as present.
                string fullPath = Path.GetFullPath(string.Format(@"\\.\pipe\{0}", pipeName));

                if (!Native.WaitNamedPipe(fullPath, 0))
                {
                    // This must be read straight after WaitNamedPipe, before any other P/Invoke
                    // call can overwrite the last Win32 error.
                    int lastError = Marshal.GetLastWin32Error();
                    switch (lastError)
                    {
                        // A failed wait that reports no error code is treated the same as a
                        // missing pipe.
                        case Native.ERROR_SUCCESS:
                            return false;
                        case Native.ERROR_FILE_NOT_FOUND:
                            // pipe not found
                            return false;
                    }
                }

                return true;
            }
            catch (Exception)
            {
                // A bad pipe name (for example, invalid path characters rejected by
                // Path.GetFullPath) ends here and reads as "no pipe".
                return false;
            }
        }

        /// <summary>
        /// Writes info about the current system user to the log
        /// </summary>
        /// <param name="detailed">If true - lookup the user by name in the AD to retrieve his SID and further info</param>
        public static void LogWindowsIdentity(bool detailed)
        {
            try
            {
                // Any failure from here on, including the directory lookup, is only logged and is
                // never thrown to the caller.
                WindowsIdentity user = WindowsIdentity.GetCurrent();
                if (user == null)
                {
                    Logger.Log("Can't determine current user", Logger.Verbosity.DEFAULT);
                    return;
                }
                Logger.Log("WIName: " + user.Name, Logger.Verbosity.DEFAULT);
                if (detailed)
                {
                    // Only the detailed mode does the directory lookup. It can be slow or fail
                    // when no domain is reachable, and the catch below logs that.
                    ADUser adUser = ADUser.Get(user);
                    Logger.Log("WIADDomainName: " + adUser.DomainName, Logger.Verbosity.DEFAULT);
                    Logger.Log("WIADDomainType: " + adUser.ActiveDomainType.ToString(), Logger.Verbosity.DEFAULT);
                    Logger.Log("WIADFullName: " + StringOrEmpty(adUser.Name), Logger.Verbosity.DEFAULT);
                    Logger.Log("WIADSID: " + adUser.SID, Logger.Verbosity.DEFAULT);
                    Logger.Log("WIADObjectGUID: " + StringOrEmpty(adUser.ObjectGuid), Logger.Verbosity.DEFAULT);
                    Logger.Log("WIADConsistenceGUID: " + StringOrEmpty(adUser.ConsistencyGuid), Logger.Verbosity.DEFAULT);
                    // The lookup's own log is added only when it has content, so successful runs
                    // stay short.
                    string innerLog = adUser.InnerLog;
                    if (!String.IsNullOrEmpty(innerLog))
                    {
                        Logger.Log("WIADInnerLog: " + innerLog, Logger.Verbosity.DEFAULT);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Log("WIError: " + ex.Message, Logger.Verbosity.DEFAULT);
            }
        }

        /// <summary>
        /// Creates a <see cref="XmlReaderSettings"/> instance that doesn't allow XML injection (CWE-611)
        /// </summary>
        /// <remarks>
        /// Should be used as <see cref="XmlReaderSettings"/> instance that is used when instantiating new XmlReader 
        /// or XmlReader-derived instance to parse incoming XML.
        /// 
        /// External entities and DTD processing is disabled.
        /// </remarks>
        /// <returns>A <see cref="XmlReaderSettings"/> instance that will prevent XML injection in the incoming documents</returns>
        public static XmlReaderSettings CreateXMLInjectionPreventingSettings()
        {
            // Ignore skips the DOCTYPE instead of throwing, so documents that carry a DTD still
            // parse, but their entities are never expanded. With a null XmlResolver, no external
            // resource is ever fetched.
            return new XmlReaderSettings
            {
                // forbid DTD (also see XmlResolver below)
                DtdProcessing = DtdProcessing.Ignore,

                // forbid external entities (only used in DTD)
                XmlResolver = null
            };
        }

        #region bunch of useful functions

        /// <summary>
        /// Checks, whether the provider name is a KSP provider
        /// </summary>
        /// <param name="providerName">Name of the provider</param>
        /// <returns>true if the provider name is a known KSP provider name</returns>
        public static bool IsKSPProvider(string providerName)
        {
            // Both comparisons ignore case, so names that differ only in capitalisation still
            // match.
            if (Constants.KSP_Name.Equals(providerName, StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
            if (Constants.SignerKSP_Name.Equals(providerName, StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Checks, whether the provider name is a CSP provider
        /// </summary>
        /// <param name="providerName">Name of the provider</param>
        /// <returns>true if the provider name is a known CSP provider name</returns>
        public static bool IsCSPProvider(string providerName)
        {
            if (Constants.CSP_Name.Equals(providerName, StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Checks, whether the provider name is a eToken provider
        /// </summary>
        /// <param name="providerName">Name of the provider</param>
        /// <returns>true if the provider name is a known eToken provider name</returns>
        public static bool IsETokenProvider(string providerName)
        {
            // A provider counts as eToken when it matches either a KSP name or the CSP name.
            return IsKSPProvider(providerName) ? true : IsCSPProvider(providerName);
        }

        /// <summary>
        /// Provides a compound string from encrypted data and initialization vector used
        /// while encrypting that data.
        /// </summary>
        /// <param name="encData">Encrypted data</param>
        /// <param name="iv">Initialization vector (generated by the encryption)</param>
        /// <returns>Compound string to be able to retrieve the <paramref name="encData"/> and <paramref name="iv"/> from</returns>
        [Obsolete("Consider using CompoundString class")]
        public static string CreateEncryptionCompoundString(ref byte[] encData, ref byte[] iv)
        {
            // The format is Base64(data) + "/" + Base64(iv), with the data first and the IV
            // second. Any reader must split it in that order.
            return Convert.ToBase64String(encData) + "/" + Convert.ToBase64String(iv);
        }

        /// <summary>
        /// Checks if the <paramref name="url"/> is an LTD URL and if the URL ends with a short-form (which could be disabled in the Registry)
        /// </summary>
        /// <param name="url">The URL to check</param>
        /// <param name="isInShortForm"><c>true</c> if the URL is an LTD URL and is in short form</param>
        /// <returns><c>true</c> if the <paramref name="url"/> is an LTD URL, if it is in short form, it could only be returned if not disabled in the Registry (<see cref="RegistrySettings.Debug.UrlShortFormEnabled"/>)</returns>
        public static bool CheckUrlEnding_LTD(string url, out bool isInShortForm)
        {
            isInShortForm = false;
            if (!String.IsNullOrWhiteSpace(url))
            {
                // The long form is tested first. A URL that matches it returns true without ever
                // setting isInShortForm.
                if (url.EndsWith(Constants.URL_Ending_LTD_Offline, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
                if (url.EndsWith(Constants.URL_Ending_LTD_Offline_ShortForm, StringComparison.OrdinalIgnoreCase))
                {
                    // isInShortForm is set even when the registry switch turns the short form off
                    // and the method returns false. Callers can use it to tell "disabled short
                    // form" apart from "not this kind of URL".
                    isInShortForm = true;
                    return RegistrySettings.Debug.UrlShortFormEnabled;
                }
            }
            return false;
        }

        /// <summary>
        /// Checks if the <paramref name="url"/> is a QWS URL and if the URL ends with a short-form (which could be disabled in the Registry)
        /// </summary>
        /// <param name="url">The URL to check</param>
        /// <param name="isInShortForm"><c>true</c> if the URL is a QWS URL and is in short form</param>
        /// <returns><c>true</c> if the <paramref name="url"/> is a QWS URL, if it is in short form, it could only be returned if not disabled in the Registry (<see cref="RegistrySettings.Debug.UrlShortFormEnabled"/>)</returns>
        public static bool CheckUrlEnding_QWS(string url, out bool isInShortForm)
        {
            isInShortForm = false;
            if (!String.IsNullOrWhiteSpace(url))
            {
                // The long form is tested first, as in CheckUrlEnding_LTD. A long-form match never
                // sets isInShortForm.
                if (url.EndsWith(Constants.URL_Ending_QWeb_Offline, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
                if (url.EndsWith(Constants.URL_Ending_QWeb_Offline_ShortForm, StringComparison.OrdinalIgnoreCase))
                {
                    // The flag stays true even if the registry switch makes the result false.
                    isInShortForm = true;
                    return RegistrySettings.Debug.UrlShortFormEnabled;
                }
            }
            return false;
        }
        #endregion

        #region eToken functions
        /// <summary>
        /// Forces eToken to display the "Import certificate" dialog for the user
        /// </summary>
        /// <param name="parent">The "owner" of the MessageBox</param>
        /// <param name="displayCertificatesAfterLogin">if true, will open the "Import certificate" tab instead of the "certificates" tab</param>
        /// <returns><see cref="OpenETokenResult.OpenRequested"/> if eToken was running (or was started) and "import" was sent, otherwise the reason of the failure</returns>
        public static OpenETokenResult OpenEToken(IWin32Window parent, bool displayCertificatesAfterLogin)
        {
            // Returns early without prompting when eToken is not installed. Start-up is only tried
            // for an installed but stopped app.
            if (!Common.eTokenStatus.Installed)
            {
                Logger.Log("eToken is not installed!", Logger.Verbosity.DEFAULT);
                return OpenETokenResult.NotInstalled;
            }

            if (!Common.eTokenStatus.Running)
            {
                try
                {
                    // A false return and an exception are reported differently: NotStarted comes
                    // with a plain message, and Failure comes with a detailed dialog.
                    if (!StartEToken(firstDelayed: false, wantOpenCall: false))
                    {
                        DialogResult res = ShowMessage(parent, Properties.Resources.Error_StartEToken, Properties.Resources.Error, MessageBoxButtons.OK, MessageBoxIcon.Error, showCentered: false);
                        return OpenETokenResult.NotStarted;
                    }
                }
                catch (Exception ex)
                {
                    new DetailedMessageDlg(Properties.Resources.Error_StartEToken, Properties.Resources.Error, ex.ToString(), DetailedMessageDlg.DMButtons.OK, MessageBoxIcon.Error)
                        .ShowDialog(parent, false, null);
                    return OpenETokenResult.Failure;
                }
            }

            // This keeps retrying the pipe command until it is sent or the user picks Cancel.
            // There is no retry limit.
            while (true)
            {
                try
                {
                    using (eTokenCommunicationPipeClient client = new eTokenCommunicationPipeClient())
                    {
                        if (displayCertificatesAfterLogin)
                        {
                            client.SendImportAndDisplayCommand(null, null);
                        }
                        else
                        {
                            client.SendImportCommand(null, null);
                        }
                        // Breaking out of the using block still disposes the pipe client before
                        // the loop exits.
                        break;
                    }
                }
                catch (Exception ex)
                {
                    Logger.Log("OpenEToken: " + ex.ToString(), Logger.Verbosity.DEFAULT);
                    var res = ShowMessage(parent,
                        String.Format(Properties.Resources.Error_OpenKeychain_Import, ex.Message),
                        Properties.Resources.Error,
                        MessageBoxButtons.RetryCancel,
                        MessageBoxIcon.Error,
                        false);
                    if (res == DialogResult.Cancel)
                    {
                        return OpenETokenResult.Failure;
                    }
                }
            }
            return OpenETokenResult.OpenRequested;
        }

        /// <summary>
        /// Gets the HKEY_LOCAL_MACHINE key for a specific application - it has nothing to do with the current application.
        /// </summary>
        /// <param name="app">App for which the key to receive</param>
        /// <returns>The key</returns>
        public static string GetHKLMKeyFor(eCallingApp app) => app == eCallingApp.eToken ? Constants.Registry.Keys.Machine.ETOKEN : Constants.Registry.Keys.Machine.SIGNER;

        /// <summary>
        /// Gets the HKEY_CURRENT_USER key for a specific application - it has nothing to do with the current application.
        /// </summary>
        /// <param name="app">App for which the key to receive</param>
        /// <returns>The key</returns>
        public static string GetHKCUKeyFor(eCallingApp app) => app == eCallingApp.eToken ? Constants.Registry.Keys.User.ETOKEN : Constants.Registry.Keys.User.SIGNER;

        /// <summary>
        /// Gets the HKEY_LOCAL_MACHINE key for the current application
        /// </summary>
        /// <returns>The key</returns>
        public static string GetCallerHKLM() => GetHKLMKeyFor(GetCallingApp());

        /// <summary>
        /// Gets the HKEY_CURRENT_USER key for the current application
        /// </summary>
        /// <returns>The key</returns>
        public static string GetCallerHKCU() => GetHKCUKeyFor(GetCallingApp());
        #endregion eToken functions

        #region measurement functions
        /// <summary>
        /// The factor is about 1/72, which means 72 dots per inch. For example, 72 dots give about
        /// 1 inch, or 2.54 cm.
        /// </summary>
        public static double DotsToInches(double dots) => dots * 0.013888888;

        public static double InchesToCMs(double inches) => inches * 2.54;

        public static double DotsToCMs(double dots) => InchesToCMs(DotsToInches(dots));
        #endregion measurement functions

        #region version checking
        /// <summary>
        /// Checks whether the current version is at least the provided one (<paramref name="minimumVersion"/> is lower than the current version)
        /// </summary>
        /// <param name="minimumVersion">X.X.X.X format of version. It will test if the current version is the version passed here OR HIGHER</param>
        /// <returns>true if current version >= <paramref name="minimumVersion"/></returns>
        public static bool IsMyVersionAtLeast(string minimumVersion)
        {
            Logger.Log("IsMyVersionAtLeast(" + minimumVersion + ")", Logger.Verbosity.DEFAULT);
            Logger.Indent(1);
            bool res = false;
            try
            {
                // This reads the file version of the assembly that holds this code, not the
                // product version.
                var versionInfo = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);
                string version = versionInfo.FileVersion;
                Logger.Log("Current version = " + version, Logger.Verbosity.DEFAULT);
                var compareResult = CompareVersions(version, minimumVersion);
                // Equal versions count as "at least". Any exception leaves res false, so a failed
                // check reports "too old".
                res = compareResult == CompareVersionsResult.FirstHigher || compareResult == CompareVersionsResult.Equal;
            }
            catch (Exception ex)
            {
                Logger.Log($"IsMyVersionAtLeast - Test failed: {ex}", Logger.Verbosity.DEFAULT);
            }
            finally
            {
                // Unindent sits in finally so that the log indentation stays balanced even when
                // the check throws.
                Logger.Unindent(1);
                Logger.Log($"IsMyVersionAtLeast - result = {res}", Logger.Verbosity.DEFAULT);
            }

            return res;
        }

        /// <summary>
        /// Url of the version file for QuameLor
        /// </summary>
        const string SIGNER_ONLINE_VERSION_STR = "/downloads/version.txt";
        /// <summary>
        /// Url of the version file for QuameLor when calling app is <see cref="eCallingApp.eToken"/>
        /// </summary>
        const string TOKEN_ONLINE_VERSION_STR = "/downloads/tokenversion.txt";
        /// <summary>
        /// This returns a relative path. The base address is left to WebClientEx.
        /// </summary>
        private static string GetVersionUrl()
        {
            if (GetCallingApp() == eCallingApp.eToken)
            {
                return TOKEN_ONLINE_VERSION_STR;
            }
            return SIGNER_ONLINE_VERSION_STR;
        }

        /// <summary>
        /// Gets the <see cref="NewVersionInfo"/> updated by the server.Overload which sets default <paramref name="timeout"/> to 100 millis
        /// </summary>
        /// <param name="rethrowException">Should any exceptions be propagated to the caller</param>
        /// <returns>Information about new version, or null if the current version is up to date</returns>
        public static NewVersionInfo GetNewVersionInfo(bool rethrowException, int timeout = 100)
        {
            // null has two meanings here: the version is not newer, or an error was swallowed
            // because rethrowException is false.
            NewVersionInfo retVal = null;

            string versionUrl = GetVersionUrl();

            Logger.Log($"GetNewVersionInfo({nameof(rethrowException)} = {rethrowException}, {nameof(timeout)} = {timeout})", Logger.Verbosity.DEFAULT);
            Logger.Indent(1);

            Logger.Log("Try retreiving the new version from " + versionUrl + "\r\n", Logger.Verbosity.DEFAULT);
            try
            {
                // The trace id created here is reused for the HEAD request below. Only the parent
                // id is renewed, so both calls share one trace.
                var traceparent = Traceparent.GenerateNew(false);

                // The short default timeout (100 ms) applies only to fetching the version file.
                // The later HEAD request uses its own 5000 ms.
                using (var stream = new WebClientEx(versionUrl) { Headers = { { "traceparent", traceparent.ToString() } } }.OpenRead(timeout))
                {
                    Logger.Log("OpenRead completed", Logger.Verbosity.DEFAULT);
                    StreamReader reader = new StreamReader(stream, Encoding.UTF8);
                    Logger.Log("Reader created", Logger.Verbosity.DEFAULT);
                    string line;
                    line = reader.ReadLine();
                    Logger.Log($"First line of the version file = {line}", Logger.Verbosity.DEFAULT);
                    // The file layout is: the first line holds the version. "#name" lines start a
                    // changelog section. Other lines are joined with spaces into that section. A
                    // "-" line ends the changelog, and the next non-blank line, starting with
                    // "...", holds the download URL.
                    if (CompareVersions(line, Common.AppVersion) != CompareVersionsResult.FirstHigher)
                    {
                        Logger.Log("Already up to date", Logger.Verbosity.DEFAULT);
                        reader.Close();
                        // Returning from inside the using block still disposes the stream. Only
                        // the reader is closed explicitly.
                        return null;
                    }

                    retVal = new NewVersionInfo();
                    retVal.Version = line;

                    string name = null;
                    StringBuilder content = new StringBuilder();

                    Logger.Log("Read changelogs", Logger.Verbosity.DEFAULT);
                    while (!reader.EndOfStream)
                    {
                        line = reader.ReadLine();
                        if (line.StartsWith("#"))
                        {
                            // A section is stored only when the next header arrives. The last
                            // section is stored after the loop.
                            if (!string.IsNullOrEmpty(name))
                            {
                                retVal.Changes.Add(name, content.ToString());
                                content.Remove(0, content.Length);
                            }
                            name = line.Substring(1);
                        }
                        else if (line.StartsWith("-"))
                        {
                            // Blank lines between the "-" marker and the URL line are skipped. At
                            // end of stream, line can be null or blank.
                            do
                            {
                                line = reader.ReadLine();
                            } while (string.IsNullOrWhiteSpace(line) && !reader.EndOfStream);

                            if (line == null)
                            {
                                break;
                            }

                            if (line.StartsWith("..."))
                            {
                                string url = line.Substring(4).Trim();
                                if (string.IsNullOrEmpty(url))
                                {
                                    break;
                                }
                                retVal.DownloadUrl = url;
                            }
                            else
                            {
                                Logger.Log("Invalid version file (uncloasable group)", Logger.Verbosity.DEFAULT);
                            }
                            // A "-" marker always ends the changelog, whether or not a URL was
                            // found.
                            break;
                        }
                        else
                        {
                            content.Append(line);
                            content.Append(" ");
                        }
                    }

                    Logger.Log("Done", Logger.Verbosity.DEFAULT);

                    reader.Close();
                    stream.Close();

                    // The section that is still open when reading ends is added here, with the
                    // name from its last "#" header.
                    retVal.Changes.Add(name, content.ToString());

                    // Failures while working out the download URL and installer size are only
                    // logged. The version info is still returned.
                    try
                    {
                        if (string.IsNullOrEmpty(retVal.DownloadUrl))
                        {
                            Logger.Log("Using default download URI", Logger.Verbosity.DEFAULT);
                            retVal.DownloadUrl = GetCallingApp() == eCallingApp.eToken ? Properties.Resources.NewVersion_DownloadURI_eToken : Properties.Resources.NewVersion_DownloadURI_Signer;
                        }
                        // A fresh parent id marks the HEAD request as a new span within the same
                        // trace.
                        traceparent.GenerateNewParentId();
                        var webRequest = CreateHttpWebRequest(retVal.DownloadUrl, "HEAD", traceparent);
                        webRequest.AllowAutoRedirect = true;
                        webRequest.Timeout = 5000;
                        var webResponse = webRequest.GetResponse();
                        if (webResponse != null && webResponse.Headers != null)
                        {
                            // TryParse writes 0 when the header is missing or not a number, so
                            // InstallerSize 0 means "unknown".
                            long.TryParse(webResponse.Headers.Get("Content-Length"), out retVal.InstallerSize);
                        }
                        webResponse.Close();

                    }
                    catch (Exception ex)
                    {
                        Logger.Log($"Failed to retreive updated version info with exception: {ex.Message}.", Logger.Verbosity.DEFAULT);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Log("Error. Exception: " + ex.ToString(), Logger.Verbosity.DEFAULT);
                if (rethrowException)
                {
                    throw;
                }
            }
            finally
            {
                Logger.Unindent(1);
                Logger.Log("GetNewVersionInfo finished", Logger.Verbosity.DEFAULT);
            }

            return retVal;
        }

        /// <summary>
        /// Gets online version from a specific server. Overload which sets default <paramref name="timeout"/> to 100 millis
        /// </summary>
        /// <param name="rethrowException">Determines whether exceptions should be caught and return NULL, if false, or passed above, if true</param>
        /// <returns>Server online version, or NULL when couldn't get the version</returns>
        public static string GetOnlineVersion(bool rethrowException, int timeout = 100)
        {
            Logger.Log($"GetOnlineVersion({nameof(rethrowException)} = {rethrowException}, {nameof(timeout)} = {timeout})", Logger.Verbosity.DEFAULT);
            Logger.Indent(1);

            string versionUrl = GetVersionUrl();

            Logger.Log("Try retreiving the new version from " + versionUrl + "\r\n", Logger.Verbosity.DEFAULT);
            try
            {
                using (var stream = new WebClientEx(versionUrl) { Headers = { { "traceparent", Traceparent.GenerateNew(false).ToString() } } }.OpenRead(timeout))
                {
                    Logger.Log("OpenRead completed", Logger.Verbosity.DEFAULT);
                    StreamReader reader = new StreamReader(stream, Encoding.UTF8);
                    Logger.Log("Reader created", Logger.Verbosity.DEFAULT);
                    string line = reader.ReadLine();
                    // Only digits separated by dots are accepted, for example "1.2.30". Anything
                    // else gives null instead of a version.
                    if (Regex.Match(line, @"^\d+(\.\d+)*$").Success)
                    {
                        Logger.Log($"First line of the version file = {line}", Logger.Verbosity.DEFAULT);
                        return line;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Log("Error. Exception: " + ex.ToString(), Logger.Verbosity.DEFAULT);
                if (rethrowException)
                {
                    throw;
                }
            }
            finally
            {
                Logger.Unindent(1);
                Logger.Log("GetOnlineVersion finished", Logger.Verbosity.DEFAULT);
            }

            return null;
        }
        /// <summary>
        /// Gets environment variable from the machine and logs it (or logs failure)
        /// </summary>
        /// <param name="variable">Variable to find</param>
        /// <returns>value of the environment variable, or null on error</returns>
        public static string GetEnvironmentVariable_Safe(string variable, EnvironmentVariableTarget target, bool rethrow = false)
        {
            try
            {
                string res = Environment.GetEnvironmentVariable(variable, target);

                // Only variables that exist are logged. A missing one returns null silently.
                if (res != null)
                {
                    Logger.Log($"{target} variable {variable} = {res}", Logger.Verbosity.DEFAULT);
                }

                return res;
            }
            catch (Exception ex)
            {
                if (rethrow)
                {
                    throw;
                }

                Logger.Log("Failed to get environment variable SIGNER_PROXY. Exception: " + ex.Message, Logger.Verbosity.DEFAULT);
                return null;
            }
        }

        /// <summary>
        /// Retrieves the position of a control in superior container control (using recursion)
        /// </summary>
        /// <param name="control">Control to get position of</param>
        /// <param name="superior">Superior container control</param>
        /// <returns>Coordinates of <paramref name="control"/> in <paramref name="superior"/></returns>
        public static Point GetControlPositionInSuperiorControl(Control control, Control superior)
        {
            // This adds up Left and Top while walking up the parents until the direct child of
            // superior is reached. For example, a control at (5,10) inside a panel at (20,30) on
            // superior gives (25,40).
            int X = 0, Y = 0;
            // A superior without children can't contain the control, so the method goes straight
            // to the exception.
            if (superior != null && superior.HasChildren)
            {
                while (control != null)
                {
                    X += control.Left;
                    Y += control.Top;
                    if (control.Parent == superior)
                    {
                        return new Point(X, Y);
                    }
                    else
                    {
                        control = control.Parent;
                    }

                }
            }
            // This is reached when the walk runs out of parents without meeting superior, or when
            // superior is null or has no children.
            throw new Exception("Didn't find control in superior control");
        }

        /// <summary>
        /// CReates a http(s) web request and applies some custom setting (like adding user agent string, etc)
        /// </summary>
        /// <param name="url">The url to contact</param>
        /// <param name="method">The http request method</param>
        /// <param name="traceparent">An optional traceparent to put in the header. If not provided, a new one will be generated in-place.</param>
        /// <returns>An http(s) WebRequest instnace for retrieving/sending data</returns>
        public static HttpWebRequest CreateHttpWebRequest(string url, string method = "GET", Traceparent traceparent = null)
        {
            var request = (HttpWebRequest)WebRequest.Create(url);
            // A null or blank method keeps the request's default, GET.
            if (!string.IsNullOrWhiteSpace(method))
            {
                request.Method = method;
            }
            request.UserAgent = Common.AppUserAgent;
            // A caller-supplied traceparent lets several requests share one trace. Otherwise each
            // request starts a new trace.
            request.Headers.Add("traceparent", (traceparent ?? Traceparent.GenerateNew(false)).ToString());
            ApplyProxy(request);
            // The returned object is the configured request itself.
            return request;
        }

        /// <summary>
        /// Retrieves a data from file on specific <paramref name="url"/> to a temponary file
        /// </summary>
        /// <param name="url"></param>
        /// <returns></returns>
        public static string DownloadToTempFile(string url)
        {
            HttpWebRequest webRequest = CreateHttpWebRequest(url);
            Logger.Log("DownloadFromUrl: " + url + "\r\n", Logger.Verbosity.DEFAULT);
            using (HttpWebResponse webResponse = (HttpWebResponse)webRequest.GetResponse())
            {
                // Four random bytes give an 8-hex-character file name. The caller owns the temp
                // file and has to delete it.
                var rndBytes = new byte[4];
                new Random().NextBytes(rndBytes);
                string tempFile = GetTempFile(BytesToHex(rndBytes, false, true), null, false);

                using (FileStream fileStream = new FileStream(tempFile, FileMode.Create, FileAccess.Write))
                {
                    using (Stream responseStream = webResponse.GetResponseStream())
                    {
                        // When there is no response stream, the file is still created and left
                        // empty.
                        responseStream?.CopyTo(fileStream);
                    }
                }

                Logger.Log($"DownloadFromUrl: file downloaded to {tempFile}, length: {new FileInfo(tempFile).Length}", Logger.Verbosity.DEFAULT);

                return tempFile;
            }
        }
        #endregion

        /// <summary>
        /// Downloads the data from the given URL
        /// </summary>
        /// <param name="url">URL to download from</param>
        /// <exception cref="ArgumentException">When the <paramref name="url"/> is empty</exception>
        /// <exception cref="WebException">Error downloading the data - page not found, timeout reached, network connection lost, ...</exception>
        /// <returns>Data from the server</returns>
        public static byte[] DownloadFromUrl(string url, int timeoutMillis)
        {
            byte[] res = null;
            Logger.Log($"DownloadFromUrl(url={StringValueOrNullStr(url)}, millis={timeoutMillis})", Logger.Verbosity.DEFAULT);

            HttpWebRequest webRequest = CreateHttpWebRequest(url);
            // Zero or a negative value leaves the request's default timeout unchanged.
            if (timeoutMillis > 0)
            {
                Logger.Log($"Set timeout of the web request to {timeoutMillis}", Logger.Verbosity.DEFAULT);
                webRequest.Timeout = timeoutMillis;
            }
            Logger.Log("DownloadFromUrl: " + url + "\r\n", Logger.Verbosity.DEFAULT);
            using (HttpWebResponse webResponse = (HttpWebResponse)webRequest.GetResponse())
            {
                using (MemoryStream output = new MemoryStream())
                {
                    webResponse.GetResponseStream().CopyTo(output);
                    res = output.ToArray();
                    Logger.Log("DownloadFromUrl completed. Size downloaded: " + (res == null ? 0 : res.Length) + "\r\n", Logger.Verbosity.DEFAULT);
                    // Only up to the first 20 bytes are logged, as hex, so the log entry stays
                    // short for large downloads.
                    int maxShow = Math.Min(20, res.Length);
                    Logger.Log($"First {maxShow} bytes of the message: {BitConverter.ToString(res, 0, maxShow)}", Logger.Verbosity.DEFAULT);
                }
            }
            // The whole body is held in memory, so this suits small payloads. Errors such as
            // WebException reach the caller.
            return res;
        }
    }
}
