/*
 * Holds process-wide static state shared by the client's forms and logic: open dialogs, cultures,
 * the HSM service, the current user, session and update flags, the key provider, and the
 * certificate lists and rules. Setting DomainResolvingPerformed to false logs the reset and also
 * clears the matching flag on HsmService when one exists. OpenSslVersion asks one of two native
 * libraries, chosen by Provider, on every read. BeginOperation and EndOperation move a shared
 * counter that HasActiveOperations reads, so they are meant to be called in pairs.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Resources;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using System.Security;
using System.Linq;
using QuameLor.Core;
using System.Security.Cryptography.X509Certificates;

namespace App
{
    /// <summary>
    /// Every member is static and read or written directly by other code, with no locking anywhere
    /// in the class.
    /// </summary>
    internal sealed class ClientState
    {
        /// <summary>
        /// Keeps one shared reference per form so other code can reach an open dialog; each field
        /// stays null until something assigns it.
        /// </summary>
        internal static class Dialogs
        {
            // Form declarations
            public static LoginCertificateDialog mLoginForm;
            public static SettingsDialog mSetupDlg;
            public static MyCertificatesForm mCertsDlg;
            public static AboutForm mAboutDlg;
            public static MainForm mStartDlg;
        }

        internal static System.Globalization.CultureInfo UiCulture;
        internal static System.Globalization.CultureInfo FormatCulture;

        internal static QuameLor.Core.HSM.HSMWebServiceEx HsmService = null;

        internal static QuameLor.Core.CurrentUserData CurrentUser = null;

        internal static IntervalConverter.ALOInterval LogOutInterval = IntervalConverter.ALOInterval.Never;

        internal static bool IsSessionActive = false;
        internal static bool IsUpdateChecked = false;
        private static bool domainResolvingPerformed = false;
        /// <summary>
        /// Assigning true only stores the value. Assigning false also logs and, if HsmService has
        /// already been created, clears the service's own flag so both sides agree; a reset made
        /// before HsmService is set updates only this field.
        /// </summary>
        internal static bool DomainResolvingPerformed
        {
            get { return domainResolvingPerformed; }
            set
            {
                domainResolvingPerformed = value;
                if (!domainResolvingPerformed)
                {
                    QuameLor.Core.Logging.Logger.Log(StringPool.ReadString(16755));
                    if (HsmService != null)
                    {
                        HsmService.ClearDomainResolvingPerformedFlag();
                    }
                }
            }
        }

        internal static bool IsOffline = false;
        public enum StartingAssembly
        {
            None = 0,
            Signer,
            KSP,
            CSP,
            MSI,
            AutoStart,
            Unknown
        };
        internal static StartingAssembly StartedBy = StartingAssembly.None;

        internal static QuameLor.Core.SystemStore.ProviderType Provider = QuameLor.Core.SystemStore.ProviderType.KSP_Microsoft;

        internal static System.Diagnostics.FileVersionInfo AssemblyVersionInfo = null;


        #region External Dll
        /// <summary>
        /// Both imports bind the same exported name from two different native libraries, so they
        /// need distinct managed names. The caller passes its buffer capacity in bufferSize by
        /// reference, and the text is marshalled as an ANSI string.
        /// </summary>
        [DllImport("602CSP.dll",
            EntryPoint = "GetOpenSSLVersionText",
            SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int GetOpenSSLVersionText(
            [MarshalAs(UnmanagedType.LPStr)] StringBuilder buffer,
            ref Int32 bufferSize);

        [DllImport("602KSP.dll",
           EntryPoint = "GetOpenSSLVersionText",
           SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int GetOpenSSLVersionTextAlt(
            [MarshalAs(UnmanagedType.LPStr)] StringBuilder buffer,
            ref Int32 bufferSize);
        #endregion

        internal static string ProviderVersion = null;
        internal static string OpenSslVersion
        {
            // Each read makes a fresh native call with a 256-character buffer. CSP selects the
            // first library and every other provider value selects the second. Any exception, such
            // as the chosen library failing to load, is logged and turns into a null result.
            get
            {
                try
                {
                    int bufferSize = 256;
                    StringBuilder buffer = new StringBuilder(bufferSize);

                    // OpenSSL version info will be read from appropriate dlls
                    if (Provider == QuameLor.Core.SystemStore.ProviderType.CSP)
                        GetOpenSSLVersionText(buffer, ref bufferSize);
                    else
                        GetOpenSSLVersionTextAlt(buffer, ref bufferSize);
                    return buffer.ToString();
                }
                catch (Exception ex)
                {
                    QuameLor.Core.Logging.Logger.Log(StringPool.ReadString(16812) + ex.Message);
                    return null;
                }
            }
        }

        public static QuameLor.Core.HSM.CertStorageUpdateStrategy CertStorageStrategy = QuameLor.Core.HSM.CertStorageUpdateStrategy.SessionOld;
        private static int operationCounter = 0;                                   // Decrease/Increase this counter to apply private/non-private context
        /// <summary>
        /// The counter is incremented before it is logged, so the first call logs 1. A matching
        /// EndOperation brings it back to 0.
        /// </summary>
        internal static void BeginOperation()
        {
            QuameLor.Core.Logging.Logger.Log(String.Format(StringPool.ReadString(16891), ++operationCounter));
        }
        internal static void EndOperation()
        {
            QuameLor.Core.Logging.Logger.Log(String.Format(StringPool.ReadString(16992), --operationCounter));
        }
        /// <summary>
        /// True only while BeginOperation has run more times than EndOperation. The counter is not
        /// clamped, so an extra EndOperation makes it negative and later Begins must first climb
        /// back above zero.
        /// </summary>
        internal static bool HasActiveOperations
        {
            get { return operationCounter > 0; }
        }

        /// <summary>
        /// Stays null until assigned, so readers must check for null before looking up a status by
        /// its string key.
        /// </summary>
        internal static Dictionary<string, QuameLor.Core.HSM.HSMCertificate.CertStatus> CertStatuses = null;

        internal static QuameLor.Core.HSM.ExpiredImportRule ExpImportRule = QuameLor.Core.HSM.ExpiredImportRule.ImportLatest;
        internal static QuameLor.Core.HSM.ExpiredRemovalRule ExpRemovalRule = QuameLor.Core.HSM.ExpiredRemovalRule.Delete;

        internal static bool IsAutoImportEnabled = false;

        internal static bool IsLoggedIn = false;
        internal static bool IsRemovalEnabled = false;

        internal static int RetryCount = 2;

        internal static bool IsNewVersionAvailable = false;

        internal static QuameLor.Core.NewVersionInfo PendingVersionInfo = null;

        internal static bool IsUpdateRequired = false;

        /// <summary>
        /// Starts as an empty list rather than null, so it can be enumerated before any
        /// certificates are loaded.
        /// </summary>
        internal static List<QuameLor.Core.HSM.HSMCertificate> Certificates = new List<QuameLor.Core.HSM.HSMCertificate>();

        internal static PinCache Session = null;
    }
}
