using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using QuameLor.Core.Logging;
using QuameLor.Core.HSM;
using QuameLor.Core.eToken;


namespace QuameLor.Core
{
    /// <summary>
    /// Common
    /// </summary>
	public partial class Common
    {
        /// <summary>
        /// フラグ定義
        /// </summary>
        [Flags]
        public enum InvokeFlags
        {
            /// <summary>
            /// Each value is a single bit, so values can be combined. The SetInvoked methods build
            /// the combinations.
            /// </summary>
            InvokedExternally = 1,
            InvokedByBrowser = 2,
            InvokedByFAS = 4,
            InvokedByOutlookAddIn = 8
        }
        /// <summary>
        /// フォーム
        /// </summary>
        public static Form MainForm = null;
        /// <summary>
        /// ドキュメントセキュリティ
        /// </summary>
        public static DocumentSecurity DocSecurity = null;   // Document security is here (not outside of the thread), because I need to reapply!
        /// <summary>
        /// プロキシ設定
        /// </summary>
        public static ProxySettings ProxySettings = null;
        /// <summary>
        /// サーバーモード
        /// </summary>
        public static SpecialMode SpecMode = SpecialMode.NONE;
        /// <summary>
        /// ユーザー情報
        /// </summary>
        public static CurrentUserData UserData = null;
        /// <summary>
        /// HSMサービス
        /// </summary>
        public static HSMWebServiceEx HSMService = null;

        /// <summary>
        /// 署名者
        /// </summary>
        public static Signer Signer;
        /// <summary>
        /// アプリケーションの場所
        /// </summary>
        public static string AppLocation;
        /// <summary>
        /// ユーザーエージェント
        /// </summary>
        public static string AppUserAgent;

        /// <summary>
        /// ConnectionInfo
        /// </summary>
		public class ConnectionInfo {
			private bool mIsOffline=false;
            /// <summary>
            /// is offline (no connection to AWS)
            /// </summary>
			public bool IsOffline { get => mIsOffline; private set => mIsOffline = value; }
			private DateTime? mLastUpdate=null;
            /// <summary>
            /// last update
            /// </summary>
			public DateTime? LastUpdate { get => mLastUpdate; private set => mLastUpdate = value;}
            /// <summary>
            /// last manual update request
            /// </summary>
			public DateTime? LastManualUpdateRequest = null;

            /// <summary>
            /// method
            /// </summary>
			public void SetOffline() {
                IsOffline = true;
                // Both state changes stamp LastUpdate with local time.
                LastUpdate = DateTime.Now;
            }
            /// <summary>
            /// method
            /// </summary>
            public void SetOnline()
            {
				IsOffline = false;
				LastUpdate = DateTime.Now;
			}
		}

        /// <summary>
        /// connection
        /// </summary>
		public static ConnectionInfo Connection = new ConnectionInfo();

        /// <summary>
        /// ディレクトリ
        /// </summary>
        public static string InstallDir = "";

        /// <summary>
        /// カレント
        /// </summary>
        public static bool StartedFromIEProtectedMode = false; /* Current */
        /// <summary>
        /// 長い名前
        /// </summary>
        public static string APP_NAME_LONG = "The602CZEsignLong";
        /// <summary>
        /// 短い名前
        /// </summary>
        public static string APP_NAME_SHORT = "The602CZEsignShort";

        private static string mAppVersion = null;
        /// <summary>
        /// This value is set by AboutBox form initialization
        /// </summary>
        public static string AppVersion
		{
			get
			{
				// When no version has been set, or it is blank, the core version is used and
				// cached. A later set replaces it.
				if (string.IsNullOrWhiteSpace(mAppVersion))
					mAppVersion = Core.Util.GetCoreVersion();
				return mAppVersion;
			}
			set { mAppVersion = value; }
		}

        /// <summary>
        /// This is a build date which is set via pre-build event hook
        /// See project settings ->> build tab -->> Pre-build event command line
        /// </summary>
        public static string BuildDate = "";

        /// <summary>
        /// This is a build config Debug|Release|Debug-TEST|Release-TEST|Debug-AWS-PRE|Release-AWS-PRE
        /// It is set via pre-build event hook
        /// </summary>
        public static string BuildCfg = "";

        /// <summary>
        /// eToken status
        /// </summary>
        public static eTokenStatus eTokenStatus = null;

        /// <summary>
        /// AWS TSA
        /// </summary>
        public static TSAParams DefaultTSA;

        private const string AWS_INFO_PROD_URL = "https://aws.signing-service.example/tsa/info_acc_signer";
        private const string AWS_INFO_DEV_URL = "https://awsdev2.signing-service.example/tsa/info_acc_signer";
        private const string AWS_INFO_PRE_URL = "https://awspre.signing-service.example/tsa/info_acc_signer";
        private const string AWS_INFO_TEST_URL = "https://awstest.signing-service.example/tsa/info_acc_signer";

        /// <summary>
        /// returns the AWS account info URL
        /// </summary>
        public static string GetAccInfoUrl()
        {
            // A registry override wins over every environment switch. The switches are checked as
            // Pre, then Dev, then Test, so the first one set decides.
            if (!string.IsNullOrEmpty(RegistrySettings.Debug.AWS_Url))
            {
                Logger.DebugLog("Using AWS URL override from Registy: " + RegistrySettings.Debug.AWS_Url);
                return RegistrySettings.Debug.AWS_Url;
            }
            else if (RegistrySettings.IsDebugPre())
            {
                return AWS_INFO_PRE_URL;
            }
            else if (RegistrySettings.IsDebugDev())
            {
                return AWS_INFO_DEV_URL;
            }
            else if (RegistrySettings.IsDebugTest())
            {
                return AWS_INFO_TEST_URL;
            }
            else
            {
                return AWS_INFO_PROD_URL;
            }
        }

        /// <summary>
        /// returns the AWS URL used to update the time stamp count
        /// </summary>
        public static string GetTSCountUrl()
        {
            // Makes the same choice as GetAccInfoUrl, starting from production and logging the
            // result. Both methods must be kept in step.
            string url = AWS_INFO_PROD_URL;
            if (!string.IsNullOrEmpty(RegistrySettings.Debug.AWS_Url))
            {
                url = RegistrySettings.Debug.AWS_Url;
            }
            else if (RegistrySettings.IsDebugPre())
            {
                url = AWS_INFO_PRE_URL;
            }
            else if (RegistrySettings.IsDebugDev())
            {
                url = AWS_INFO_DEV_URL;
            }
            else if (RegistrySettings.IsDebugTest())
            {
                url = AWS_INFO_TEST_URL;
            }

            Logger.DebugLog("AWS URL used to update TSP time stamp count: " + url);
            return url;
        }
        /// <summary>
        /// メソッド
        /// </summary>
        public static void SetInvokedExternally()
        {
            Logger.Log("Application was invoked externally (as parsed from cmdline args)", Logger.Verbosity.DEFAULT);
            // Each Set call replaces the flags rather than adding to them, so the last call wins.
            // Every combination includes InvokedExternally, so WasInvokedExternally is true for
            // all kinds of invocation.
            InvocationFlags = InvokeFlags.InvokedExternally;
        }
        /// <summary>
        /// メソッド
        /// </summary>
        public static void SetInvokedByBrowser()
        {
            Logger.Log("Application was invoked by Web browser (as parsed from cmdline args)", Logger.Verbosity.DEFAULT);
            InvocationFlags = InvokeFlags.InvokedExternally | InvokeFlags.InvokedByBrowser;
        }
        /// <summary>
        /// メソッド
        /// </summary>
        public static void SetInvokedByFAS()
        {
            Logger.Log("Application was invoked by FAS Web browser (as parsed from cmdline args)", Logger.Verbosity.DEFAULT);
            // FAS invocation also counts as browser invocation.
            InvocationFlags = InvokeFlags.InvokedExternally | InvokeFlags.InvokedByBrowser | InvokeFlags.InvokedByFAS;
        }
        /// <summary>
        /// メソッド
        /// </summary>
        public static void SetInvokedByOutlookAddIn()
        {
            Logger.Log("Application was invoked by Outlook add-in (as parsed from cmdline args)", Logger.Verbosity.DEFAULT);
            InvocationFlags = InvokeFlags.InvokedExternally | InvokeFlags.InvokedByOutlookAddIn;
        }

        /// <summary>
        /// HW Certs and reasons why they are not supported
        /// </summary>
        public static HWCertsCache HWCertsInfo = new HWCertsCache();

        /// <summary>
        /// メソッド
        /// </summary>
        public static bool WasInvokedExternally()
        {
            Logger.DebugLog("WasInvokedExternally() now: " + InvocationFlags);
            // Tests one bit only, so this is true whatever other flags are set alongside it.
            return (InvocationFlags & InvokeFlags.InvokedExternally) != 0;
        }
        /// <summary>
        /// メソッド
        /// </summary>
        public static bool WasInvokedByBrowser()
        {
            Logger.DebugLog("WasInvokedExternally() now: " + InvocationFlags);
            return (InvocationFlags & InvokeFlags.InvokedByBrowser) != 0;
        }
        /// <summary>
        /// メソッド
        /// </summary>
        public static bool WasInvokedByFAS()
        {
            Logger.DebugLog("WasInvokedExternally() now: " + InvocationFlags);
            return (InvocationFlags & InvokeFlags.InvokedByFAS) != 0;
        }
        /// <summary>
        /// メソッド
        /// </summary>
        public static bool WasInvokedByOutlookAddIn()
        {
            Logger.DebugLog("WasInvokedExternally() now: " + InvocationFlags);
            return (InvocationFlags & InvokeFlags.InvokedByOutlookAddIn) != 0;
        }
        /// <summary>
        /// メソッド
        /// </summary>
        public static void ClearInvokeFlags() {
            Logger.Log("ClearInvokeFlags()", Logger.Verbosity.DEFAULT);
            // Zero clears every flag, so every WasInvoked check returns false afterwards.
            InvocationFlags = 0;
        }


        /// <summary>
        /// How the application was invoked
        /// </summary>
        public static InvokeFlags InvocationFlags { get; private set; } = 0;

        /// <summary>
        /// Only relevant for debug purposes
        /// For better non-specific code analysis: connector's flag for self-determination
        /// </summary>
        public static bool LogCertificateExclusionReason = false;

        private static List<string> tmpFilesToDelete = new List<string>();
        /// <summary>
        /// メソッド
        /// </summary>
        public static void RequestFileDeletionOnExit(string file)
        {
            // The list is never reassigned here; the check only guards against null.
            if (tmpFilesToDelete == null)
            {
                Logger.Log("RequestFileDeletionOnExit(): collection of files to delete is null", Logger.Verbosity.DEFAULT);
                return;
            }

            // Duplicates are ignored. Comparison is ordinal and case-sensitive, so paths that
            // differ only in case are both kept.
            if (!tmpFilesToDelete.Contains(file))
            {
                Logger.Log("RequestFileDeletionOnExit() :: " + file + " will be deleted on exit...", Logger.Verbosity.DEFAULT);
                tmpFilesToDelete.Add(file);
            }
        }

        /// <summary>
        /// メソッド
        /// </summary>
        public static void DeleteRequestedFiles() {
            if (tmpFilesToDelete == null)
            {
                Logger.Log("DeleteRequestedFiles(): collection of files to delete is null", Logger.Verbosity.DEFAULT);
                return;
            }
            foreach (var fname in tmpFilesToDelete)
            {
                try
                {
                    // A failure on one file is logged and the loop moves to the next. The list is
                    // not emptied, so a second call tries the same files again.
                    System.IO.File.Delete(fname);
                }
                catch (Exception e)
                {
                    Logger.Log("DeleteRequestedFiles() :: FAILED to delete requested file '" + fname + "', message: " + e.Message, Logger.Verbosity.DEFAULT);
                }
            }
        }

        /// <summary>
        /// メソッド
        /// </summary>
        /// <param name="useFallback"></param>
        public static string GetCurrentUsersSigImagePath(bool useFallback)
        {
            // Without fallback, the user's path is returned even if it is null or missing. With
            // fallback, it is returned only when the file exists; otherwise the image from
            // resources is used.
            if (Util.FileExistsSafe(UserData?.SigImagePath)
                || !useFallback)
            {
                Logger.Log("GetCurrentUsersSigImagePath returns user selected: " + Util.StringValueOrNullStr(UserData?.SigImagePath), Logger.Verbosity.DEFAULT);
                return UserData?.SigImagePath;
            }

            Logger.Log("GetCurrentUsersSigImagePath returns fallback value", Logger.Verbosity.DEFAULT);
            return Util.GetDefaultSignatureImageFileFromResources();
        }
    }
}
