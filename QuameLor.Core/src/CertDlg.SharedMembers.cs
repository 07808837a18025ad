using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Windows.Forms;
using QuameLor.Core.CustomUrlScheme.WebAPI;
using QuameLor.Core.eToken;
using QuameLor.Core.FAS.CertificateFilter;
using SBWinCertStorage;
using SBX509;

namespace QuameLor.Core
{
    /// <summary>
    /// The members the pieces of CertDlg call but none of them declares. The pieces come from more than one version
    /// of the dialog and name the same field differently: such a name points at the field CertDlg.cs declares.
    /// </summary>
    public partial class CertDlg : FormWithWait
    {
        // The certificate storage, the filters and the dialogs of CertDlg.cs under the other pieces' names.
        private TElWinCertStorage winCertStore => mCertStorage;
        private FASCertificateFilter wincs => fasCertificateFilter;
        private FASCertificateFilter usedCertFilterFAS => fasCertificateFilter;
        private WebAPICertificateFilter pk11 => webApiCertificateFilter;
        private WebAPICertificateFilter usedCertFilterUCU => webApiCertificateFilter;
        private ref VisualSignatureTextEditDlg TextEditDlg => ref m_VisualSignatureTextEditDlg;
        private ref eTokenPipeServer TokenServer => ref _etokenPipeServer;

        // The flags of CertDlg.cs under the other pieces' names.
        private ref bool IdeHasSpecifiedCertificateID => ref _settingsLocked;
        private ref bool DialogIsClosing => ref myClosing;
        private bool CustomReasonItemPresent => m_useReasonCustom;

        /// <summary>The ID (CreateCertificateID) of the certificate to select in the list: the profile's certificate hash.</summary>
        private string CertHash;
        private string PreselectedCertificateId => CertHash;

        /// <summary>Set while the reason combo is changed by code, so the custom-reason prompt is not shown.</summary>
        private bool ComboReasonFiringSurpressed;

        // Counters of the last listing: certificates filtered out, on a QSCD, on other hardware.
        private int neSelectableCerts;
        private int neQscd;
        private int neNonqscd;

        /// <summary>Native HSM certificates may be listed (registry, unless the web API filter forbids HSM).</summary>
        private bool nativeHsmEnabled;
        /// <summary>The filter panel hides itself once the certificates are loaded.</summary>
        private bool hideFilterPanelAfterLoad;
        /// <summary>Ticking the time-stamp box does not ask for the subscription again.</summary>
        private bool skipTimeStampSubscriptionCheck;
        private bool BluetoothButtonClicked;

        /// <summary>The visual-signature box as the last dialog closed, restored when the next one lists its certificates.</summary>
        private static CertDlgOptions.CertDlgCheckBoxOptions _oldCertDlgCheckBoxOptions;

        /// <summary>The column whose header names the certificate filter in use.</summary>
        private const int cerificateFilterColumnIndex = 5;

        // State of the enumeration workers (enumCertsWorker).
        private readonly object lockObj = new object();
        private bool alreadyCollectedRunningProcessesList;
        private readonly CancellationTokenSource cts = new CancellationTokenSource();
        private int sharedCertEnumIndex = -1;
        private CertEnumContext caci;
        private bool collectDebugInfo;
        private bool inspectETokenCertificates;
        private readonly ConcurrentBag<int> fCertCollectedAtIndex = new ConcurrentBag<int>();
        private readonly ConcurrentBag<ListViewItem> lviz = new ConcurrentBag<ListViewItem>();

        private sealed class CertEnumContext
        {
            public CertDlg _form;
            public int numberOfCertificatesInStore;
            public bool collectDebugInfo;
            public bool skipHardwareDetection;
        }

        /// <summary>The sorter CertDlg.cs sets on the list is the column sorter of CertDlg.NestedTypes.cs.</summary>
        private sealed class CertSortingComparer : CertListSorter
        {
        }

        private void WorkingText(string text) => SetStatusText(text);

        /// <summary>Lists the certificates again, as the first load does.</summary>
        private void cmdRefresh_Click(object sender, EventArgs e) => reloadCertificates(sender, e);

        private void comboBoxEnhancedToken_Changed(object sender, EventArgs e) => cmdRefresh_Click(sender, e);

        private void onCertTypeInfoLinkClicked(object sender, EventArgs e) => cmdViewInfo_Click(sender, e);

        private void ReloadImageFromFile() => repaintImage();

        private void ReloadVisualSignatureSettings() => ReloadSignatureImage();

        private void initVisualSignature() => ReloadSignatureImage();

        private void RefreshShowAllControls() => statusFlowLayoutPanel.PerformLayout();

        /// <summary>
        /// Runs on the listing worker: only hands the saved state to the field that the first certificate selection applies.
        /// </summary>
        private void RestoreCheckboxSelection()
        {
            if (_oldCertDlgCheckBoxOptions != null)
            {
                _visSigEnableCheckBoxOptions = _oldCertDlgCheckBoxOptions;
            }
        }

        public static bool IsSuitableCertificate(ref TElX509Certificate cert, CertSuitabilityOptions options)
        {
            return IsSuitableCertificate(ref cert, null, null, CertDlgOptions.CertificateType.None, options, out _);
        }
    }
}
