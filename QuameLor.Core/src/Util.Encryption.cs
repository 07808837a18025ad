using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Principal;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using QuameLor.Core.eToken;
using QuameLor.Core.Logging;
using QuameLor.Core.Properties;
using SBX509;

namespace QuameLor.Core
{
    public partial class Util
    {
        #region Start-up and calling application

        private static volatile bool mInitialized;
        private static string mInitializationString;
        private static eCallingApp mCallingApp = eCallingApp.Signer;

        /// <summary>
        /// Must run once before the other members; they call <see cref="CheckInitialized"/>.
        /// </summary>
        public static void Initialize(string initializationString)
        {
            mInitializationString = initializationString;
            mInitialized = true;
        }

        public static void CheckInitialized()
        {
            if (!mInitialized)
                throw new InvalidOperationException("Util is not initialized: call Util.Initialize() first.");
        }

        public static void SetCallingApp(eCallingApp app)
        {
            mCallingApp = app;
        }

        public static eCallingApp GetCallingApp() => mCallingApp;

        private static string CallingAppNameLong => GetCallingApp() == eCallingApp.eToken ? Constants.APP_NAME_ETOKEN : Constants.APP_NAME_SIGNER_LONG;

        private static string CallingAppNameShort => GetCallingApp() == eCallingApp.eToken ? Constants.APP_NAME_ETOKEN : Constants.APP_NAME_SIGNER_SHORT;

        #endregion

        #region Constants and state of the other pieces

        public const string NULLSTR = "null";
        public const string ATTRIBUTE_VERSION = "version";
        public const string CONFIG_YES = "yes";

        /// <summary>Key used by the AES helpers when the caller passes none.</summary>
        private static readonly byte[] mDefaultAESKey = GetKeyForVersion(1);
        /// <summary>The wait dialog shown by DisplayWaitDialog.</summary>
        private static WaitDlg mWaitDlg;
        /// <summary>Cached result of GetApplicationDataFolder.</summary>
        private static string mApplicationDataFolder;
        private static string mTempFolderTimestamp;

        /// <summary>The temp folder gets an application subfolder ...</summary>
        private static bool UseTempFolderSignerPart => true;
        /// <summary>... with a per-process part, so two running copies don't share temp files.</summary>
        private static bool UseTempFolderTimestamp => true;

        #endregion

        #region Messages

        private delegate DialogResult ShowDetailedMessageFnOnlyMessageConstructor(IWin32Window owner, DetailedMessageDlg detailedMessage, bool openDetails);

        public static DialogResult ShowMessage(IWin32Window parent, string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon, bool showCentered)
        {
            return ShowMessage(parent, text, caption, buttons, icon, showCentered, true);
        }

        /// <summary>
        /// Shows a message box owned by <paramref name="parent"/>. With <paramref name="addAppName"/> the
        /// caption gets the application name (see <see cref="CreateMsgBoxTitle"/>); with
        /// <paramref name="showCentered"/> the box is moved over the middle of the parent window.
        /// </summary>
        public static DialogResult ShowMessage(IWin32Window parent, string text, string caption, MessageBoxButtons buttons = MessageBoxButtons.OK, MessageBoxIcon icon = MessageBoxIcon.None, bool showCentered = true, bool addAppName = true)
        {
            string title = addAppName ? CreateMsgBoxTitle(caption) : caption;
            Logger.Log($"ShowMessage: [{title}] {text}", Logger.Verbosity.DEFAULT);

            if (showCentered && parent is Control owner && owner.IsHandleCreated && owner.Visible)
            {
                // Runs once the message box's modal loop is up, on the same thread.
                owner.BeginInvoke(new Action(() => CenterMessageBoxOn(owner)));
            }

            return parent == null
                ? MessageBox.Show(text, title, buttons, icon)
                : MessageBox.Show(parent, text, title, buttons, icon);
        }

        /// <summary>
        /// Puts the application name before the title ("App - Error"); a title that has it already, or
        /// an empty application name, is left as it is.
        /// </summary>
        public static string CreateMsgBoxTitle(string title)
        {
            string appName = Common.APP_NAME_SHORT;
            if (string.IsNullOrEmpty(appName))
                return title;
            if (string.IsNullOrEmpty(title))
                return appName;
            string prefix = appName + " - ";
            return title.StartsWith(prefix, StringComparison.Ordinal) ? title : prefix + title;
        }

        public static string CreateErrorTitle() => CreateMsgBoxTitle(Resources.Error);

        public static void DisplayNotConnectedWarning(IWin32Window parent)
        {
            ShowMessage(parent, Resources.Warning_NotConnected, Resources.Warning, MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }

        /// <summary>
        /// Opens the Windows certificate window for <paramref name="cert"/>; a failure other than the
        /// user closing it is reported with its error code.
        /// </summary>
        public static void DisplaySystemCertInfo(IWin32Window owner, TElX509Certificate cert)
        {
            if (cert == null)
                return;

            int result = RunSystemCertInfo(new X509Certificate(cert.CertificateBinary), owner?.Handle ?? IntPtr.Zero, Resources.CertDlg_Details_Title);
            if (result != 0)
            {
                Logger.Log("DisplaySystemCertInfo: error " + result, Logger.Verbosity.DEFAULT);
                ShowMessage(owner, string.Format(Resources.Error_SystemCertInfo_ErrorCode, result), Resources.Error, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Shows a balloon tool tip at (<paramref name="x"/>, <paramref name="y"/>) in the client area of
        /// <paramref name="window"/> for <paramref name="durationMs"/> milliseconds and returns it.
        /// </summary>
        public static ToolTip DisplayBubbleToolTip(IWin32Window window, int x, int y, string text, string title, int durationMs)
        {
            var toolTip = new ToolTip
            {
                IsBalloon = true,
                ToolTipTitle = title ?? string.Empty,
            };
            toolTip.Show(text ?? string.Empty, window, x, y, durationMs);
            return toolTip;
        }

        /// <summary>
        /// Widens every column that is narrower than its header text, so no column name is cut off.
        /// </summary>
        public static void FixColumnNames(ListView listView)
        {
            if (listView == null)
                return;

            const int HEADER_PADDING = 16;
            foreach (ColumnHeader column in listView.Columns)
            {
                int needed = TextRenderer.MeasureText(column.Text ?? string.Empty, listView.Font).Width + HEADER_PADDING;
                if (column.Width >= 0 && column.Width < needed)
                    column.Width = needed;
            }
        }

        #region Centering a message box over its owner

        private delegate bool EnumThreadWndProc(IntPtr hWnd, IntPtr lParam);

        [DllImport("user32.dll")]
        private static extern bool EnumThreadWindows(int dwThreadId, EnumThreadWndProc lpfn, IntPtr lParam);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern int GetClassName(IntPtr hWnd, StringBuilder buffer, int buflen);

        [DllImport("user32.dll")]
        private static extern bool GetWindowRect(IntPtr hWnd, out RECT rc);

        [DllImport("user32.dll")]
        private static extern bool MoveWindow(IntPtr hWnd, int x, int y, int w, int h, bool repaint);

        [StructLayout(LayoutKind.Sequential)]
        private struct RECT { public int Left, Top, Right, Bottom; }

        private const string DIALOG_WINDOW_CLASS = "#32770";

        private static void CenterMessageBoxOn(Control owner)
        {
            try
            {
                Rectangle ownerRect = owner.RectangleToScreen(owner.ClientRectangle);
                EnumThreadWindows(AppDomain.GetCurrentThreadId(), (hWnd, lParam) =>
                {
                    var className = new StringBuilder(260);
                    GetClassName(hWnd, className, className.Capacity);
                    if (className.ToString() != DIALOG_WINDOW_CLASS)
                        return true;

                    GetWindowRect(hWnd, out RECT dlg);
                    int width = dlg.Right - dlg.Left, height = dlg.Bottom - dlg.Top;
                    MoveWindow(hWnd, ownerRect.Left + (ownerRect.Width - width) / 2, ownerRect.Top + (ownerRect.Height - height) / 2, width, height, true);
                    return false;
                }, IntPtr.Zero);
            }
            catch (Exception e)
            {
                // Not on Windows, or no user32: the box stays where the system put it.
                Logger.DebugLog("CenterMessageBoxOn: " + e.Message);
            }
        }

        #endregion

        #endregion

        #region Home and working folders

        private static readonly Dictionary<string, string> mHomeFolders = new Dictionary<string, string>();

        /// <summary>
        /// The home folder of the calling application under the local application data folder (see
        /// <see cref="ResolveWorkingFolder"/>), or its subfolder <paramref name="workingFolderName"/>.
        /// Resolved, and any old folder moved there, once per application and name.
        /// </summary>
        public static string GetHomeFolder(string workingFolderName = null, Func<string, string, bool> onTargetFileExists = null)
        {
            CheckInitialized();

            string cacheKey = GetCallingApp() + "|" + (workingFolderName ?? string.Empty);
            lock (mHomeFolders)
            {
                if (!mHomeFolders.TryGetValue(cacheKey, out string folder) || !Directory.Exists(folder))
                {
                    folder = ResolveWorkingFolder(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), workingFolderName, onTargetFileExists);
                    try
                    {
                        Directory.CreateDirectory(folder);
                        mHomeFolders[cacheKey] = folder;
                    }
                    catch (Exception e)
                    {
                        // Not cached, so the next call tries again.
                        Logger.Log($"GetHomeFolder: cannot create {StringValueOrNullStr(folder)}: {e.Message}", Logger.Verbosity.DEFAULT);
                    }
                }
                return folder;
            }
        }

        public static string GetMyDocumentsFolder() => Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);

        public static string GetLocalLowFolderPath() => IE_GetLocalLowFolder();

        /// <summary>
        /// The eToken program in eToken's installation folder (HKLM), or null when eToken isn't installed.
        /// </summary>
        public static string GetETokenLocation()
        {
            string installDir = RegistrySettings.GetETokenInstallDir();
            if (string.IsNullOrWhiteSpace(installDir))
                return null;

            return Path.Combine(installDir, Constants.ETOKEN_ASSEMBLY_NAME + ".exe");
        }

        #endregion

        #region Files and paths

        /// <summary>
        /// True when both name the same folder or file (full paths, case and trailing separators ignored).
        /// </summary>
        public static bool CheckPathsAreEqual(string path1, string path2)
        {
            if (path1 == null || path2 == null)
                return path1 == path2;

            try
            {
                string full1 = Path.GetFullPath(path1).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
                string full2 = Path.GetFullPath(path2).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
                return string.Equals(full1, full2, StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception)
            {
                return string.Equals(path1, path2, StringComparison.OrdinalIgnoreCase);
            }
        }

        public static bool FileExistsSafe(string path)
        {
            try
            {
                return !string.IsNullOrEmpty(path) && File.Exists(path);
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static void CopyFile(string srcFile, string destFile, bool overwrite)
        {
            Logger.Log($"CopyFile: {StringValueOrNullStr(srcFile)} -> {StringValueOrNullStr(destFile)}, overwrite = {overwrite}", Logger.Verbosity.DEFAULT);
            File.Copy(srcFile, destFile, overwrite);
        }

        /// <summary>
        /// Sets or clears the read-only attribute; false when that failed (or rethrows).
        /// </summary>
        public static bool SetReadOnly_Safe(string file, bool readOnly, bool rethrow)
        {
            try
            {
                FileAttributes attrs = File.GetAttributes(file);
                File.SetAttributes(file, readOnly ? attrs | FileAttributes.ReadOnly : attrs & ~FileAttributes.ReadOnly);
                return true;
            }
            catch (Exception e)
            {
                if (rethrow)
                    throw;
                Logger.Log($"SetReadOnly_Safe({StringValueOrNullStr(file)}, {readOnly}) failed: {e.Message}", Logger.Verbosity.DEFAULT);
                return false;
            }
        }

        /// <summary>
        /// Tries to create and delete a file in the folder.
        /// </summary>
        public static bool IsDirectoryWriteable(string path)
        {
            try
            {
                string probe = Path.Combine(path, Path.GetRandomFileName());
                using (new FileStream(probe, FileMode.CreateNew, FileAccess.Write, FileShare.None, 1, FileOptions.DeleteOnClose))
                {
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static string ExtractPath(string path) => string.IsNullOrEmpty(path) ? path : Path.GetDirectoryName(path);

        /// <summary>
        /// The extension of a file path or URL (query and fragment ignored), with the leading dot when
        /// <paramref name="withDot"/>; empty when there is none.
        /// </summary>
        public static string ExtractExtension(string path, bool withDot)
        {
            if (string.IsNullOrEmpty(path))
                return string.Empty;

            string name = path;
            int cut = name.IndexOfAny(new[] { '?', '#' });
            if (cut >= 0)
                name = name.Substring(0, cut);
            name = name.Substring(name.LastIndexOfAny(new[] { '/', '\\' }) + 1);

            int dot = name.LastIndexOf('.');
            if (dot < 0 || dot == name.Length - 1)
                return string.Empty;

            return withDot ? name.Substring(dot) : name.Substring(dot + 1);
        }

        public static string TrimEndingNewline(string str) => str?.TrimEnd('\r', '\n');

        /// <summary>
        /// "1023 B", "1.5 kB", "12.34 MB" …
        /// </summary>
        public static string GetBestSizeString(long bytes)
        {
            if (bytes < 1024)
                return bytes + " B";

            double value = bytes;
            SizeUnit unit = SizeUnit.kB;
            value /= 1024;
            while (value >= 1024 && unit < SizeUnit.TB)
            {
                value /= 1024;
                unit++;
            }
            return value.ToString("0.##", CultureInfo.CurrentCulture) + " " + unit;
        }

        /// <summary>
        /// A manifest resource of this assembly by its full name, or else by the end of its name
        /// (a file name); null when there is none.
        /// </summary>
        public static Stream GetEmbeddedResourceStream(string name)
        {
            if (string.IsNullOrEmpty(name))
                return null;

            Assembly assembly = typeof(Util).Assembly;
            string resourceName = assembly.GetManifestResourceNames().FirstOrDefault(n => n.Equals(name, StringComparison.OrdinalIgnoreCase))
                ?? assembly.GetManifestResourceNames().FirstOrDefault(n => n.EndsWith("." + name, StringComparison.OrdinalIgnoreCase));
            return resourceName == null ? null : assembly.GetManifestResourceStream(resourceName);
        }

        public static Stream GetEmbeddedResource(string name) => GetEmbeddedResourceStream(name);

        public static string StreamToString(Stream stream)
        {
            if (stream == null)
                return null;

            try
            {
                using (var reader = new StreamReader(stream, System.Text.Encoding.UTF8))
                {
                    return reader.ReadToEnd();
                }
            }
            catch (Exception e)
            {
                Logger.Log("StreamToString failed: " + e.Message, Logger.Verbosity.DEFAULT);
                return null;
            }
        }

        public static async Task<Stream> GetUrlStreamAsync(string url)
        {
            HttpWebRequest request = CreateHttpWebRequest(url);
            WebResponse response = await request.GetResponseAsync().ConfigureAwait(false);
            // Closing the stream closes the response too.
            return response.GetResponseStream();
        }

        /// <summary>
        /// Writes the running processes (id, session, name, start time) to <paramref name="filePath"/>, or
        /// to a new file in the home folder; returns the file, or null when nothing was written.
        /// </summary>
        public static string SaveRunningProcessesList(string filePath)
        {
            try
            {
                string target = filePath ?? Path.Combine(GetHomeFolder(), $"RunningProcesses_{DateTime.Now:yyyyMMdd_HHmmss}.txt");
                var sb = new StringBuilder();
                foreach (Process process in Process.GetProcesses().OrderBy(p => p.Id))
                {
                    using (process)
                    {
                        string started;
                        try
                        {
                            started = process.StartTime.ToString("s", CultureInfo.InvariantCulture);
                        }
                        catch (Exception)
                        {
                            started = "?";
                        }
                        sb.AppendLine($"{process.Id}\t{process.SessionId}\t{process.ProcessName}\t{started}");
                    }
                }
                File.WriteAllText(target, sb.ToString());
                return target;
            }
            catch (Exception e)
            {
                Logger.Log("SaveRunningProcessesList failed: " + e.Message, Logger.Verbosity.DEFAULT);
                return null;
            }
        }

        #endregion

        #region Strings and values

        /// <summary>
        /// A new GUID, "{…}" with <paramref name="withBraces"/>, else the plain 8-4-4-4-12 form.
        /// </summary>
        public static string CreateGUIDString(bool withBraces) => Guid.NewGuid().ToString(withBraces ? "B" : "D");

        public static string HidePasswordInRelease(string password)
        {
#if DEBUG
            return password;
#else
            return HidePassword(password);
#endif
        }

        /// <summary>
        /// Byte-wise comparison of two arrays (e.g. two certificates' DER); two nulls are equal.
        /// </summary>
        public static bool Equals(byte[] a, byte[] b) => a == b || (a != null && b != null && a.SequenceEqual(b));

        public static bool TryDecodeFromBase64ToString(string base64, out string decoded)
        {
            decoded = null;
            if (string.IsNullOrEmpty(base64))
                return false;

            try
            {
                decoded = System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(base64));
                return true;
            }
            catch (FormatException)
            {
                return false;
            }
        }

        /// <summary>
        /// Parses <paramref name="value"/> into the value type <paramref name="type"/> (enums by name or
        /// number, others in the invariant culture); the type's default value when that fails.
        /// </summary>
        public static object ValueTypeFromString(Type type, string value)
        {
            try
            {
                if (type.IsEnum)
                    return Enum.Parse(type, value.Trim(), true);
                if (type == typeof(Guid))
                    return Guid.Parse(value);
                if (type == typeof(TimeSpan))
                    return TimeSpan.Parse(value, CultureInfo.InvariantCulture);
                if (type == typeof(DateTime))
                    return DateTime.Parse(value, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
                return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
            }
            catch (Exception e)
            {
                Logger.Log($"ValueTypeFromString({type}, {StringValueOrNullStr(value)}) failed: {e.Message}", Logger.Verbosity.DEFAULT);
                return Activator.CreateInstance(type);
            }
        }

        /// <summary>
        /// Splits a distinguished name ("CN=x, O=y") at <paramref name="separator"/> (not inside quotes)
        /// into attribute → value; the first value of an attribute is kept. With <paramref name="trim"/>
        /// blanks and enclosing quotes around names and values are removed.
        /// </summary>
        public static Dictionary<string, string> ParseDNStringAttributes(string dn, bool trim, string separator)
        {
            var result = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            if (string.IsNullOrEmpty(dn) || string.IsNullOrEmpty(separator))
                return result;

            var parts = new List<string>();
            var current = new StringBuilder();
            bool inQuotes = false;
            for (int i = 0; i < dn.Length; i++)
            {
                if (dn[i] == '"')
                    inQuotes = !inQuotes;
                if (!inQuotes && string.CompareOrdinal(dn, i, separator, 0, separator.Length) == 0)
                {
                    parts.Add(current.ToString());
                    current.Clear();
                    i += separator.Length - 1;
                    continue;
                }
                current.Append(dn[i]);
            }
            parts.Add(current.ToString());

            foreach (string part in parts)
            {
                int eq = part.IndexOf('=');
                if (eq <= 0)
                    continue;

                string name = part.Substring(0, eq);
                string value = part.Substring(eq + 1);
                if (trim)
                {
                    name = name.Trim();
                    value = value.Trim();
                    if (value.Length >= 2 && value[0] == '"' && value[value.Length - 1] == '"')
                        value = value.Substring(1, value.Length - 2);
                }
                if (!result.ContainsKey(name))
                    result[name] = value;
            }
            return result;
        }

        #endregion

        #region Logging helpers

        public static int GetCurrentManagedThreadId() => Thread.CurrentThread.ManagedThreadId;

        public static void LogInnerException(Exception exception)
        {
            int depth = 0;
            for (Exception inner = exception?.InnerException; inner != null; inner = inner.InnerException)
            {
                Logger.Log($"Inner exception #{++depth}: {inner.GetType().FullName}: {inner.Message}", Logger.Verbosity.DEFAULT);
            }
        }

        public static void LogCertificateExclusionReason(TElX509Certificate cert, string reason)
        {
            Logger.Log($"Certificate excluded: CN={cert?.SubjectName.CommonName}, SN={(cert?.SerialNumber == null ? NULLSTR : BytesToHex(cert.SerialNumber, false))}: {reason}", Logger.Verbosity.DEFAULT);
        }

        #endregion

        #region Certificates, providers and processes

        public static ProxySettings LoadProxySettings() => LoadProxySettings(GetCallingApp());

        /// <summary>
        /// Server certificates are accepted only when the system found no error in them; errors are logged.
        /// </summary>
        public static readonly RemoteCertificateValidationCallback CheckCertValidationCallback =
            (sender, certificate, chain, sslPolicyErrors) =>
            {
                if (sslPolicyErrors != SslPolicyErrors.None)
                {
                    Logger.Log($"Server certificate {certificate?.Subject} refused: {sslPolicyErrors}", Logger.Verbosity.DEFAULT);
                }
                return sslPolicyErrors == SslPolicyErrors.None;
            };

        private static volatile bool mSBBInitialized;

        /// <summary>
        /// Prepares the certificate library for use (once); true when it is ready.
        /// </summary>
        public static bool InitSBB()
        {
            if (!mSBBInitialized)
            {
                Logger.Log("InitSBB", Logger.Verbosity.DEFAULT);
                mSBBInitialized = true;
            }
            return mSBBInitialized;
        }

        // Windows error codes a key provider (CSP/KSP, smart card) reports in the exception's HResult.
        private const int HRESULT_ERROR_CANCELLED = unchecked((int)0x800704C7);
        private const int SCARD_W_CANCELLED_BY_USER = unchecked((int)0x8010006E);
        private const int SCARD_E_CANCELLED = unchecked((int)0x80100002);
        private const int SCARD_W_WRONG_CHV = unchecked((int)0x8010006B);
        private const int HRESULT_ERROR_INVALID_PASSWORD = unchecked((int)0x80070056);
        private const int NTE_INCORRECT_PASSWORD = unchecked((int)0x80090038);

        public static bool IsProviderException_Cancelled(Exception ex) =>
            HasHResult(ex, HRESULT_ERROR_CANCELLED, SCARD_W_CANCELLED_BY_USER, SCARD_E_CANCELLED);

        public static bool IsProviderException_WrongPIN(Exception ex) =>
            HasHResult(ex, SCARD_W_WRONG_CHV, HRESULT_ERROR_INVALID_PASSWORD, NTE_INCORRECT_PASSWORD);

        private static bool HasHResult(Exception ex, params int[] codes)
        {
            for (Exception e = ex; e != null; e = e.InnerException)
            {
                if (codes.Contains(e.HResult))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// The top-level windows of all threads of this process.
        /// </summary>
        public static IEnumerable<IntPtr> EnumerateProcessWindowHandles()
        {
            var handles = new List<IntPtr>();
            using (Process process = Process.GetCurrentProcess())
            {
                foreach (ProcessThread thread in process.Threads)
                {
                    EnumThreadWindows(thread.Id, (hWnd, lParam) => { handles.Add(hWnd); return true; }, IntPtr.Zero);
                }
            }
            return handles;
        }

        private const int START_ETOKEN_FIRST_DELAY_MS = 1000;
        private const int START_ETOKEN_TIMEOUT_MS = 15000;
        private const int START_ETOKEN_POLL_MS = 200;

        /// <summary>
        /// Starts the installed eToken program and waits until its communication pipe is up; with
        /// <paramref name="firstDelayed"/> the first look is made a second later, with
        /// <paramref name="wantOpenCall"/> eToken is then asked to show its window. False when eToken
        /// isn't installed or didn't come up in time.
        /// </summary>
        public static bool StartEToken(bool firstDelayed, bool wantOpenCall)
        {
            string location = GetETokenLocation();
            Logger.Log($"StartEToken: {StringValueOrNullStr(location)}, firstDelayed = {firstDelayed}, wantOpenCall = {wantOpenCall}", Logger.Verbosity.DEFAULT);
            if (string.IsNullOrEmpty(location) || !File.Exists(location))
                return false;

            using (Process.Start(new ProcessStartInfo(location) { UseShellExecute = false, WorkingDirectory = Path.GetDirectoryName(location) }))
            {
            }

            if (firstDelayed)
                Thread.Sleep(START_ETOKEN_FIRST_DELAY_MS);

            string pipeName = GetCommunicationPipeName();
            var stopwatch = Stopwatch.StartNew();
            while (!CheckNamedPipeExists(pipeName))
            {
                if (stopwatch.ElapsedMilliseconds > START_ETOKEN_TIMEOUT_MS)
                {
                    Logger.Log("StartEToken: eToken did not open its pipe in time", Logger.Verbosity.DEFAULT);
                    return false;
                }
                Thread.Sleep(START_ETOKEN_POLL_MS);
            }

            if (wantOpenCall)
            {
                using (var client = new eTokenCommunicationPipeClient())
                {
                    client.SendOpenCommand();
                }
            }
            return true;
        }

        #endregion

        #region Pipe names

        /// <summary>
        /// A pipe name of its own for the current Windows user: "<paramref name="pipeId"/>_&lt;user SID&gt;".
        /// Both ends of a pipe build it the same way.
        /// </summary>
        public static string BuildPipeIDForCurrentUser(string pipeId)
        {
            string user = null;
            try
            {
                using (WindowsIdentity identity = WindowsIdentity.GetCurrent())
                {
                    user = identity.User?.Value;
                }
            }
            catch (Exception)
            {
            }

            if (string.IsNullOrEmpty(user))
                user = Environment.UserDomainName + "." + Environment.UserName;

            return pipeId + "_" + user.Replace('\\', '.');
        }

        public static string GetHandshakePipeName() => BuildPipeIDForCurrentUser(Constants.PIPE_ID_HANDSHAKE);

        public static string GetConnectionCheckPipeName() => BuildPipeIDForCurrentUser(Constants.PIPE_ID_HANDSHAKE_RESPONSE);

        public static string GetCommunicationPipeName() => BuildPipeIDForCurrentUser(Constants.PIPE_ID_fALLBACK);

        #endregion

        #region Compound-string encryption

        private const int CIPHER_VERSION_MIN = 1;
        private const int CIPHER_VERSION_MAX = 255;
        private const int CIPHER_KEY_SIZE_BITS = 128;
        /// <summary>Versions 0 and 1 are never drawn at random (1 is the default key).</summary>
        private const int CIPHER_VERSION_RANDOM_MIN = 2;
        private const int TRIPLE_DES_KEY_SIZE = 24;

        /// <summary>
        /// The key of cipher version <paramref name="version"/> (1…255), null for any other version.
        /// Every program using this library derives the same key for a version.
        /// </summary>
        public static byte[] GetKeyForVersion(int version)
        {
            if (version < CIPHER_VERSION_MIN || version > CIPHER_VERSION_MAX)
                return null;

            using (SHA256 sha = SHA256.Create())
            {
                byte[] hash = sha.ComputeHash(System.Text.Encoding.UTF8.GetBytes("QuameLor.Core/cipher-key/v" + version.ToString(CultureInfo.InvariantCulture)));
                byte[] key = new byte[CIPHER_KEY_SIZE_BITS / 8];
                Array.Copy(hash, key, key.Length);
                return key;
            }
        }

        /// <summary>
        /// A random cipher version whose key has <paramref name="keySizeBits"/> bits; 0 (no key) for a
        /// size no version has.
        /// </summary>
        public static int GetRandomCipherVersion(int keySizeBits)
        {
            if (keySizeBits != CIPHER_KEY_SIZE_BITS)
                return 0;

            byte[] b = new byte[4];
            using (var rng = RandomNumberGenerator.Create())
            {
                rng.GetBytes(b);
            }
            uint r = BitConverter.ToUInt32(b, 0);
            return CIPHER_VERSION_RANDOM_MIN + (int)(r % (CIPHER_VERSION_MAX - CIPHER_VERSION_RANDOM_MIN + 1));
        }

        /// <summary>
        /// AES-CBC with a fresh IV under SHA-256(<paramref name="keyData"/>), the key form DecryptAES uses.
        /// </summary>
        private static CompoundString EncryptAESCore(byte[] data, byte[] keyData, byte? versionPrefix)
        {
            using (Aes aes = Aes.Create())
            using (SHA256 sha = SHA256.Create())
            {
                aes.Key = sha.ComputeHash(keyData);
                aes.GenerateIV();
                using (ICryptoTransform encryptor = aes.CreateEncryptor())
                using (var output = new MemoryStream())
                {
                    if (versionPrefix.HasValue)
                        output.WriteByte(versionPrefix.Value);
                    byte[] cipher = encryptor.TransformFinalBlock(data, 0, data.Length);
                    output.Write(cipher, 0, cipher.Length);
                    return new CompoundString(output.ToArray(), aes.IV);
                }
            }
        }

        /// <summary>
        /// Encrypts the UTF-8 bytes of <paramref name="str"/>; the counterpart of DecryptAESToString.
        /// </summary>
        public static string EncryptAESToCompoundString(string str, byte[] keyData, bool rethrowException, bool log, out RetCodes errorCode)
        {
            if (str == null)
            {
                errorCode = RetCodes.InvalidParameter;
                return null;
            }
            return EncryptAES(System.Text.Encoding.UTF8.GetBytes(str), keyData, null, rethrowException, log, out errorCode);
        }

        /// <summary>
        /// The counterpart of DecryptAESCompoundString.
        /// </summary>
        public static string EncryptAESToCompoundString(byte[] data, byte[] keyData, out RetCodes errorCode)
        {
            return EncryptAES(data, keyData, null, false, true, out errorCode);
        }

        /// <summary>
        /// Encrypts under the key of cipher version <paramref name="version"/> and puts the version
        /// before the ciphertext; the counterpart of DecryptAESCompoundStringWithVersionDetection.
        /// </summary>
        public static string EncryptAESToCompoundString(byte[] data, int version, out RetCodes errorCode)
        {
            byte[] versionKey = GetKeyForVersion(version);
            if (versionKey == null)
            {
                errorCode = RetCodes.EncryptionError;
                return null;
            }

            byte[] keyBytes;
            using (SHA256 sha = SHA256.Create())
            {
                keyBytes = sha.ComputeHash(versionKey);
            }
            Array.Resize(ref keyBytes, TRIPLE_DES_KEY_SIZE);
            return EncryptAES(data, keyBytes, (byte)version, false, true, out errorCode);
        }

        private static string EncryptAES(byte[] data, byte[] keyData, byte? versionPrefix, bool rethrowException, bool log, out RetCodes errorCode)
        {
            Logger.LogIf(log, "Util.EncryptAES() START", Logger.Verbosity.DEFAULT);
            errorCode = RetCodes.EncryptionError;
            try
            {
                if (data == null)
                {
                    errorCode = RetCodes.InvalidParameter;
                    return null;
                }
                string result = EncryptAESCore(data, keyData ?? mDefaultAESKey, versionPrefix);
                errorCode = RetCodes.OK;
                return result;
            }
            catch (Exception e)
            {
                Logger.Log("Exception: FAILED TO ENCRYPT:\n" + e, Logger.Verbosity.DEFAULT);
                errorCode = RetCodes.EncryptionError;
                if (rethrowException) throw;
                return null;
            }
            finally
            {
                Logger.LogIf(log, "Util.EncryptAES() FINISH, retCode: " + errorCode, Logger.Verbosity.DEFAULT);
            }
        }

        /// <summary>
        /// 3DES (CBC) key from any key material: the first 24 bytes of its SHA-256.
        /// </summary>
        private static byte[] TripleDESKeyFrom(byte[] keyData)
        {
            byte[] key;
            using (SHA256 sha = SHA256.Create())
            {
                key = sha.ComputeHash(keyData);
            }
            Array.Resize(ref key, TRIPLE_DES_KEY_SIZE);
            return key;
        }

        /// <summary>
        /// Encrypts <paramref name="data"/> with 3DES under the key of cipher version
        /// <paramref name="version"/>; the version byte goes before the ciphertext so that
        /// Decrypt3DESWithVersionDetection finds the key. Null when the version has no key.
        /// </summary>
        public static string Encrypt3DESToCompoundString(byte[] data, int version, bool rethrowException)
        {
            try
            {
                byte[] versionKey = GetKeyForVersion(version);
                if (data == null || versionKey == null)
                    throw new ArgumentException("no data, or no key for cipher version " + version);

                using (TripleDES des = TripleDES.Create())
                {
                    des.Key = TripleDESKeyFrom(versionKey);
                    des.GenerateIV();
                    using (ICryptoTransform encryptor = des.CreateEncryptor())
                    {
                        byte[] cipher = encryptor.TransformFinalBlock(data, 0, data.Length);
                        byte[] withVersion = new byte[cipher.Length + 1];
                        withVersion[0] = (byte)version;
                        Array.Copy(cipher, 0, withVersion, 1, cipher.Length);
                        return new CompoundString(withVersion, des.IV);
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Log("Exception: FAILED TO ENCRYPT (3DES):\n" + e, Logger.Verbosity.DEFAULT);
                if (rethrowException) throw;
                return null;
            }
        }

        /// <summary>
        /// Decrypts what Encrypt3DESToCompoundString made: the key comes from the version byte before
        /// the ciphertext.
        /// </summary>
        public static byte[] Decrypt3DESWithVersionDetection(string compoundString, bool rethrowException, ref RetCodes errorCode)
        {
            try
            {
                string[] ss = ((CompoundString)compoundString)?.Split();
                if (ss == null || ss.Length < 2)
                {
                    errorCode = RetCodes.InvalidFormat;
                    return null;
                }

                byte[] cipherBytes = Convert.FromBase64String(ss[0]);
                if (cipherBytes.Length < 2)
                {
                    errorCode = RetCodes.InvalidFormat;
                    return null;
                }

                byte[] versionKey = GetKeyForVersion(cipherBytes[0]);
                if (versionKey == null)
                {
                    errorCode = RetCodes.DecryptionError;
                    return null;
                }

                byte[] pureCipherBytes = new byte[cipherBytes.Length - 1];
                Array.Copy(cipherBytes, 1, pureCipherBytes, 0, pureCipherBytes.Length);
                return Decrypt3DES(pureCipherBytes, versionKey, Convert.FromBase64String(ss[1]), out errorCode);
            }
            catch (Exception e)
            {
                Logger.Log("Exception: FAILED TO DECRYPT (3DES):\n" + e, Logger.Verbosity.DEFAULT);
                errorCode = RetCodes.DecryptionError;
                if (rethrowException) throw;
                return null;
            }
        }

        /// <summary>
        /// Decrypts a 3DES compound string under <paramref name="keyData"/> (no version byte).
        /// </summary>
        public static byte[] Decrypt3DESCompoundToBytes(string compoundString, byte[] keyData, bool rethrowException, out RetCodes errorCode)
        {
            try
            {
                string[] ss = ((CompoundString)compoundString)?.Split();
                if (ss == null || ss.Length < 2)
                {
                    errorCode = RetCodes.InvalidFormat;
                    return null;
                }
                if (keyData == null)
                {
                    errorCode = RetCodes.MissingParameter;
                    return null;
                }
                return Decrypt3DES(Convert.FromBase64String(ss[0]), keyData, Convert.FromBase64String(ss[1]), out errorCode);
            }
            catch (Exception e)
            {
                Logger.Log("Exception: FAILED TO DECRYPT (3DES):\n" + e, Logger.Verbosity.DEFAULT);
                errorCode = RetCodes.DecryptionError;
                if (rethrowException) throw;
                return null;
            }
        }

        /// <summary>
        /// Throws on a wrong key or damaged data; the callers turn that into DecryptionError.
        /// </summary>
        private static byte[] Decrypt3DES(byte[] data, byte[] keyData, byte[] iv, out RetCodes errorCode)
        {
            using (TripleDES des = TripleDES.Create())
            {
                des.Key = TripleDESKeyFrom(keyData);
                des.IV = iv;
                using (ICryptoTransform decryptor = des.CreateDecryptor())
                {
                    byte[] result = decryptor.TransformFinalBlock(data, 0, data.Length);
                    errorCode = RetCodes.OK;
                    return result;
                }
            }
        }

        /// <summary>
        /// A task id from the web page: cipher version byte, 16-byte IV, then AES ciphertext of the
        /// UTF-8 id under that version's key. Null when it can't be decrypted.
        /// </summary>
        public static string DecryptTaskId(byte[] data)
        {
            const int IV_LENGTH = 16;
            if (data == null || data.Length <= 1 + IV_LENGTH)
                return null;

            byte[] key = GetKeyForVersion(data[0]);
            byte[] iv = new byte[IV_LENGTH];
            Array.Copy(data, 1, iv, 0, IV_LENGTH);
            byte[] cipher = new byte[data.Length - 1 - IV_LENGTH];
            Array.Copy(data, 1 + IV_LENGTH, cipher, 0, cipher.Length);

            byte[] plain = key == null ? null : DecryptAES(cipher, key, iv, false, out RetCodes _);
            return plain == null ? null : System.Text.Encoding.UTF8.GetString(plain);
        }

        #endregion
    }
}
