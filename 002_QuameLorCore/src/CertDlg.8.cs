using System;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Threading;
using System.Windows.Forms;
using QuameLor.Core.CustomUrlScheme.WebAPI;
using QuameLor.Core.eToken;
using QuameLor.Core.FAS.CertificateFilter;
using QuameLor.Core.SigningProfiles;
using SBCertValidator;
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
        // The certificate storage, the filters, the profile and the dialogs of CertDlg.cs under the other pieces' names.
        private ref TElWinCertStorage c3d283db970751bcedd5f7e5818e9dd9c => ref mCertStorage;
        private TElWinCertStorage winCertStore => mCertStorage;
        private FASCertificateFilter c12c88b93ff9218170bc91208a255cb26 => fasCertificateFilter;
        private FASCertificateFilter wincs => fasCertificateFilter;
        private FASCertificateFilter usedCertFilterFAS => fasCertificateFilter;
        private WebAPICertificateFilter c5f90403fa3916159bab15dc3835d3c8b => webApiCertificateFilter;
        private WebAPICertificateFilter pk11 => webApiCertificateFilter;
        private WebAPICertificateFilter usedCertFilterUCU => webApiCertificateFilter;
        private SigningProfile c19f05621246c1183fc2d26f5fc2dc6ac => profile;
        private byte[] c92aa83e39b1c9b93d74220b1a948499b => previewData;
        private ref BackgroundWorker c7d5e5835f1712fd08c22907325299e9a => ref m_backgroundWorker1;
        private ref System.Windows.Forms.Timer cfa5ecb88ca6b9202d9be4c5b7ec8e1a4 => ref m_timer;
        private ref OpenFileDialog caa89486fe7bf2c7f12068c63d3930f45 => ref m_opendialog;
        private ref VisualSignatureTextEditDlg TextEditDlg => ref m_VisualSignatureTextEditDlg;
        private ref eTokenPipeServer TokenServer => ref _etokenPipeServer;
        private ListSorter c79a5cbf4103c29584fe76336cdefa568 => certSortingComparer;
        private static TElX509CertificateValidator c716179ae1f1083a4b815545284d308d4 => mSigningValidator;
        private static ref int c879ed30a0221f401e4575b2c0db9d288 => ref mValidityReason;

        // The flags of CertDlg.cs under the other pieces' names.
        private ref bool c2e64678923956cb9dff4e63d6bdda24f => ref _settingsLocked;
        private ref bool IdeHasSpecifiedCertificateID => ref _settingsLocked;
        private ref bool c787715d8b6da53a9cc1fae9a73d2ef1e => ref myClosing;
        private ref bool DialogIsClosing => ref myClosing;
        private ref bool cae9f7bdb197c97bcd6c928472ac19fac => ref m_useReasonCustom;
        private bool CustomReasonItemPresent => m_useReasonCustom;
        private ref int ca89b52bde0fd6771b441506abf0b8e96 => ref ReasonDefaultIndex;
        private ref bool c746bd509d7dfa129d55abc95c120f1ac => ref _isFirstLoad;

        /// <summary>The ID (CreateCertificateID) of the certificate to select in the list: the profile's certificate hash.</summary>
        private string CertHash;
        private ref string c9bc9fc720753cfbde36a76933f28a449 => ref CertHash;
        private string PreselectedCertificateId => CertHash;

        /// <summary>Set while the reason combo is changed by code, so the custom-reason prompt is not shown.</summary>
        private bool ComboReasonFiringSurpressed;
        private ref bool c554717088a7b000c5de770413fb7d820 => ref ComboReasonFiringSurpressed;

        // Counters of the last listing: certificates filtered out, on a QSCD, on other hardware.
        private int neSelectableCerts;
        private int neQscd;
        private int neNonqscd;
        private ref int c25377570f31eb6c9c6c94668bad9da78 => ref neSelectableCerts;
        private ref int cf836d332c3769b71c5260a0ea56edb8b => ref neQscd;
        private ref int c0362494c2e6a98624c2ab864553e1f71 => ref neNonqscd;

        /// <summary>Native HSM certificates may be listed (registry, unless the web API filter forbids HSM).</summary>
        private bool c99522e2a58fefe703ec679c9ae13e9b3;
        /// <summary>The filter panel hides itself once the certificates are loaded.</summary>
        private bool c9abb9933fb64ee835b7618d0d68b5ee8;
        /// <summary>Ticking the time-stamp box does not ask for the subscription again.</summary>
        private bool cf0d8a65b11fa4a4cd1101ad2e00c570f;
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

        /// <summary>The sorter CertDlg.cs sets on the list is the column sorter of CertDlg.6.cs.</summary>
        private sealed class CertSortingComparer : CertListSorter
        {
        }

        private void WorkingText(string text) => SetStatusText(text);

        private void c42968741dc9a3f5bdaff4c60ff0da962() => StopTimer();

        private void c8cb78fd1bbe400f05452e808b09dcaa5(int retries, int interval) => WindowsElevationPrompt(retries, interval);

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
