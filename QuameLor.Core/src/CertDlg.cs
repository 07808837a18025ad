/*
 * Shows a dialog for choosing a signing certificate, together with a time stamp option, a reason,
 * a locality and visual signature settings. Each constructor sets Options, either from its
 * arguments or from a default configuration, and may narrow them with a Web API certificate filter
 * or a signing profile; it then calls initializeCertDialog, which adds the custom reason entry,
 * installs the list sorter and builds an offline certificate validator. On Load, applyOptions maps
 * Options, registry settings, time stamp server availability and any profile onto the controls,
 * adjustLayout splits vertical space between the options panel and the certificate list, and then
 * the certificates are loaded. Some settings are held in pending fields and are applied only when
 * the user first selects a tagged list item.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using QuameLor.Core.Bluetooth;
using QuameLor.Core.Bluetooth.Model;
using QuameLor.Core.ClassExtensions;
using QuameLor.Core.CustomUrlScheme;
using QuameLor.Core.CustomUrlScheme.WebAPI;
using QuameLor.Core.eToken;
using QuameLor.Core.FAS;
using QuameLor.Core.FAS.CertificateFilter;
using QuameLor.Core.Logging;
using QuameLor.Core.Properties;
using QuameLor.Core.SigningProfiles;
using Microsoft.Identity.Client;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SBCertValidator;
using SBConstants;
using SBCustomCertStorage;
using SBUtils;
using SBWinCertStorage;
using SBX509;
using Font = System.Drawing.Font;
using TskProcess = System.Diagnostics.Process;
using static QuameLor.Core.CertDlg.CertDlgOptions;

namespace QuameLor.Core
{
    /// <summary>
    /// Predstavuje dialogové okno pre výber certifikátu.
    /// </summary>
    public partial class CertDlg : FormWithWait
    {
        /// <summary>
        /// Position of the custom reason entry in reasonsCombo; it matches the index that
        /// updateTitle inserts at, so index 0 stays the default reason.
        /// </summary>
        private const int CustomReasonIndex = 1;

        private SBWinCertStorage.TElWinCertStorage mCertStorage;
        public bool UseTimeStamp;
        public TElX509Certificate selectedCert;
        public TElMemoryCertStorage chainStorage;
        public string Reason;

        /// <summary>
        /// predvolena strana pre predvyplnenie vysvetlenia
        /// </summary>
        private int ReasonDefaultIndex;

        public string Locality;
        public CertDlgOptions Options;

        public BTCertificateInfo BluetoothCertInfo;
        private Byte[] previewData;
        /// <summary>
        /// applyOptions sets this to true right before it sets reasonsCombo.SelectedIndex to 0,
        /// which happens when there is no preset reason text and no profile.
        /// </summary>
        private bool skipCertificatesLoading;
        /// <summary>
        /// initializeCertDialog creates it and installs it as the list view's item sorter.
        /// </summary>
        private CertSortingComparer certSortingComparer;
        private readonly FASCertificateFilter fasCertificateFilter;

        /// <summary>
        /// Set only by the constructors that accept a Web API filter; when present, its certificate
        /// type and HSM flag overwrite the matching Options fields.
        /// </summary>
        private readonly WebAPICertificateFilter webApiCertificateFilter;
        private int m_CSPCertGridLen;
        private int m_PFXCertGridLen;
        private int m_CardCertGridLen;
        private bool mCertFilteringCancel;
        public bool WasClosedPrematurely { get; private set; }
        private System.ComponentModel.BackgroundWorker m_backgroundWorker1;
        /// <summary>
        /// When non-null, applyOptions takes the time stamp, visualize and text settings from it,
        /// leaves the locality text alone and does not preselect a reason.
        /// </summary>
        private SigningProfile profile;

        private string pathToImageSignature;

        public string VisualSignatureImage { get; private set; }

        /// <summary>
        /// Checkbox options held back until the first selection of a tagged certificate;
        /// certificatesListView_SelectedIndexChanged applies them once and then sets this field to
        /// null.
        /// </summary>
        private CertDlgOptions.CertDlgCheckBoxOptions _visSigEnableCheckBoxOptions;
        /// <summary>
        /// Like the two fields below, this is applied and cleared on the first tagged selection;
        /// null means nothing is pending.
        /// </summary>
        private bool? _pendingReasonComboEnabled;
        private bool? _pendingLocalityEnabled;
        private bool myClosing;

        private eTokenPipeServer _etokenPipeServer;
	    private OpenFileDialog m_opendialog;
	    private VisualSignatureTextEditDlg m_VisualSignatureTextEditDlg;

	    public string VisualizationText { get; private set; }

	    private System.Windows.Forms.Timer m_timer;
        private bool _initialStartedSigning;
        private bool m_useReasonCustom;

        public RevocationCheckSettingsOverride RevocationCheckSettingsOverride;

        /// <summary>
        /// When true, applyOptions disables the time stamp and visual signature checkboxes,
        /// whatever the options and registry say.
        /// </summary>
        private bool _settingsLocked;
        /// <summary>
        /// Only the configuration constructor assigns this; the other constructors leave it at its
        /// default value.
        /// </summary>
        private readonly CertDlgOptions.DialogConfiguration mConfig;

        private System.ComponentModel.IContainer components;
        private ColumnHeader columnHeader1;
        private ColumnHeader columnHeader2;
        private ColumnHeader columnHeader3;
        private ColumnHeader columnHeader4;
        private ListView certificatesListView;
        private CheckBox timeStampCheckBox;
        private Button refreshButton;
        private Button importButton;
        private FlowLayoutPanel optionsFlowLayoutPanel;
        private CheckBox _visSigEnableCheckBox;
        private Panel reasonPanel;
        private Label reasonLabel;
        private ComboBox reasonsCombo;
        private Panel buttonsPanel;
        private Button selectButton;
        private Button previewButton;
        private Button cancelButton;
        private Panel timeStampPanel;
        private ColumnHeader columnHeader5;
        private Panel infoPanel;
        private Label infoLabel;
        private PictureBox infoPictureBox;
        private ToolTip toolTip;
        private PictureBox iconPictureBox;
        private ColumnHeader columnHeader6;
        private PictureBox visualSignatureImagePictureBox;
        private Panel localityPanel;
        private TextBox localityTextBox;
        private Label localityLabel;
        private Label captionLabel;
        private Label certTypeHintLabel;
        private ContextMenuStrip certificateContextMenu;
        private ToolStripMenuItem certificateMenuItem;
        private Panel messagePanel;
        private Label messageLabel;
        private Panel certTypeFilterPanel;
        private Label certTypeFilterLabel;
        private CheckBox _visSigTextCheckBox;
        private Panel hintPanel;
        private Label hintLabel;
        private ContextMenuStrip importContextMenuStrip;
        private ToolStripMenuItem importFromFileMenuItem;
        private ToolStripMenuItem importFromDeviceMenuItem;
        private Panel statusPanel;
        private Label statusLabel;
        private FlowLayoutPanel statusFlowLayoutPanel;
        private Panel visualSignaturePanel;
        private ToolStripMenuItem showAllMenuItem;
        private ToolStripMenuItem showPublicMenuItem;
        private ToolStripMenuItem showQualifiedSigningMenuItem;
        private ToolStripMenuItem showQualifiedSealMenuItem;
        private FlowLayoutPanel toolButtonsFlowLayoutPanel;
        private Button editTextButton;
        private FlowLayoutPanel visualSignatureFlowLayoutPanel;
        private bool _isFirstLoad = true;

        /// <Summary>
        /// Default constructor.
        /// </Summary>
        public CertDlg()
        {
            Util.CheckInitialized();

            InitializeComponent();
            Options = new CertDlgOptions(DialogConfiguration.Default);
            // Must follow InitializeComponent, because it touches reasonsCombo, the list view and
            // selectButton.
            initializeCertDialog();
        }

        /// <summary>
        /// A null InputOptions falls back to the default configuration; previewData is kept so that
        /// applyOptions shows the preview button when it is non-empty.
        /// </summary>
        public CertDlg(CertDlgOptions InputOptions, string fasCertFilterStr = null, Byte[] previewData = null)
        {
            Util.CheckInitialized();

            InitializeComponent();
            Options = InputOptions ?? new CertDlgOptions(DialogConfiguration.Default);
            this.previewData = previewData;
            initializeCertDialog();
        }

	    /// <summary>
	    /// S webapi parameters.
	    /// </summary>
	    public CertDlg(CertDlgOptions InputOptions, WebAPICertificateFilter wapiCertFilter)
        {
            Util.CheckInitialized();

            InitializeComponent();
            Options = InputOptions ?? new CertDlgOptions(DialogConfiguration.Default);
            this.webApiCertificateFilter = wapiCertFilter;

            // The filter overrides Options: the certificate type is copied, and native HSM and
            // eToken listing both follow HSMAllowed.
            if (wapiCertFilter != null)
            {
                Options.CertType = wapiCertFilter.CertificateType;
                Options.AllowNativeHSMCertificatesListing =
                Options.AllowETokenCertificatesListing = wapiCertFilter.HSMAllowed;
                // Show All stays allowed only when the filter asks for all types and allows HSM;
                // for example, CertificateType.All with HSMAllowed false still turns it off.
                if (wapiCertFilter.CertificateType != CertDlgOptions.CertificateType.All ||
                    !wapiCertFilter.HSMAllowed)
                {
                    Logger.Log(Translations.Dsb.Signature_ignoring_request_to_show_all_cert_types, Logger.Verbosity.DEFAULT);
                    Options.AllowShowAll = false;
                }
            }

            // Runs after the filter here, but initializeCertDialog reads only MakeTopMost and
            // SelectButtonText, so the filter's effect on the controls comes later, from
            // applyOptions at Load.
            initializeCertDialog();
        }

	    /// <summary>
	    /// obj may be a Web API filter or a signing profile; a value of any other type is ignored,
	    /// unless Config is SigningProfile, in which case the cast below passes null to
	    /// SetFromProfile.
	    /// </summary>
	    public CertDlg(
		    CertDlgOptions.DialogConfiguration Config,
		    object obj = null)
	    {
		    Util.CheckInitialized();

		    InitializeComponent();
		    mConfig = Config;
		    Options = new CertDlgOptions(mConfig);

		    initializeCertDialog();

		    // Runs after initializeCertDialog, which is fine because the changed Options fields
		    // are only read by applyOptions when the form loads.
		    if (obj is WebAPICertificateFilter webAPICertificateFilter)
		    {
			    Logger.Log(ProtectedStrings.Get(17279) + webAPICertificateFilter.ToString(), Logger.Verbosity.DEFAULT);
			    webApiCertificateFilter = webAPICertificateFilter;
			    Options.CertType = webAPICertificateFilter.CertificateType;
			    Options.AllowNativeHSMCertificatesListing =
			    Options.AllowETokenCertificatesListing = webAPICertificateFilter.HSMAllowed;
			    if (webAPICertificateFilter.CertificateType != CertDlgOptions.CertificateType.All ||
				    !webAPICertificateFilter.HSMAllowed)
			    {
				    Options.AllowShowAll = false;
			    }
		    }
		    else if (Config == DialogConfiguration.SigningProfile)
		    {
			    SetFromProfile(obj as SigningProfile);
		    }
	    }

        private static readonly bool releasePublic = true;

        public static string CustomReason = null;

        /// <summary>
        /// These static fields are shared by every dialog instance, and each new dialog replaces
        /// the validator in configureCertValidator.
        /// </summary>
        private static TElX509CertificateValidator mSigningValidator = null;

        private static TSBCertificateValidity mValidity = TSBCertificateValidity.cvOk;

        private static int mValidityReason = 0;

	    /// <summary>
	    /// False until options were handed over and the box is shown. After
	    /// certificatesListView_SelectedIndexChanged passes them to the checkbox and clears the
	    /// field, this reads the checkbox if the handed-over options showed it.
	    /// </summary>
	    public bool UseVisualization => _visSigEnableCheckBoxOptions != null
		    ? (_visSigEnableCheckBoxOptions.Visible ? _visSigEnableCheckBoxOptions.Checked : false)
		    : _visSigEnableCheckBoxAppliedVisible && _visSigEnableCheckBox.Checked;

	    /// <summary>
	    /// Records the Visible value of the handed-over options when they are applied; it stays
	    /// false if none were ever applied, so UseVisualization then returns false even when the
	    /// box is checked.
	    /// </summary>
	    private bool _visSigEnableCheckBoxAppliedVisible;

	    /// <summary>
	    /// Reads the text checkbox directly, whether or not it is visible.
	    /// </summary>
	    public bool AddTextToVisualization => _visSigTextCheckBox.Checked;

        private bool reasonIsCustom
        {
            get
            {
	            return false;
            }
        }

		private void initializeCertDialog()
        {
            updateTitle();

            // A topmost dialog is also shown in the taskbar.
            if (Options.MakeTopMost)
            {
                TopMost = true;
                ShowInTaskbar = true;
            }

            certSortingComparer = new CertSortingComparer();
            certificatesListView.ListViewItemSorter = certSortingComparer;
            configureCertValidator();

            // Null, empty or whitespace-only text keeps the button text from the designer.
            if (!string.IsNullOrWhiteSpace(Options.SelectButtonText))
            {
                selectButton.Text = Options.SelectButtonText;
            }
        }

        private void updateTitle()
        {
            // Puts the custom reason at index 1, after the first designer item, so index 0 stays the
            // default reason that applyOptions selects. It runs from every constructor through
            // initializeCertDialog, so the entry is added once per dialog.
            reasonsCombo.Items.Insert(1, Resources.CertDlg_Reason_Custom);
            m_useReasonCustom = true;
        }

        private void configureCertValidator()
        {
            // The validator works offline: no CRL or OCSP lookups and no mandatory revocation
            // check; it builds chains from the system stores but ignores system trust, does not
            // trust self-signed certificates implicitly, ignores CA key usage and still processes
            // invalid certificates.
            mSigningValidator = new TElX509CertificateValidator
            {
                CheckCRL = false,
                CheckOCSP = false,
                CheckValidityPeriodForTrusted = true,
                ForceCompleteChainValidationForTrusted = false,
                IgnoreCAKeyUsage = true,
                IgnoreSystemTrust = true,
                ImplicitlyTrustSelfSignedCertificates = false,
                MandatoryCRLCheck = false,
                MandatoryOCSPCheck = false,
                MandatoryRevocationCheck = false,
                OfflineMode = true,
                UseSystemStorages = true,
                ValidateInvalidCertificates = true
            };
        }

        private void applyOptions()
        {
            Logger.DebugLog(ProtectedStrings.Get(6261));

            timeStampCheckBox.Visible = Options.TimeStampCheckbox.Visible;
            // A locked dialog wins over every other condition for the time stamp checkbox.
            if (_settingsLocked)
            {
                timeStampCheckBox.Enabled = false;
            }
            else
            {
                // The checkbox needs the registry flag, the option flag, and either a time stamp
                // server URL or a login-free user. Such a user without a URL gets an enabled box,
                // but the Checked expression below then yields false because it needs a URL.
                timeStampCheckBox.Enabled = RegistrySettings.DocumentSignatures.AddTimeStampsEnabled
                    && Options.TimeStampCheckbox.Enabled
                    && (!string.IsNullOrEmpty(Common.DefaultTSA?.Url) || Common.UserData.Type == CurrentUserData.LoginType.LoginFree);
            }

            // A missing callback counts as a valid subscription.
            bool subscriptionInvalid = Callbacks.OnCheckValidSubscription != null
                && !Callbacks.OnCheckValidSubscription(Common.UserData.SignerSubscriptionMode, false, null);
            // If the subscription is invalid or the service is off for the account, Checked is not
            // assigned and keeps its current value.
            if (!subscriptionInvalid && Util.IsWSEnabledForCurrentAccount())
            {
                // Every condition must hold; having no profile counts as allowing a time stamp.
                timeStampCheckBox.Checked = (profile == null || profile.AddTimeStamp)
                    && RegistrySettings.DocumentSignatures.AddTimeStamps
                    && releasePublic
                    && !string.IsNullOrEmpty(Common.DefaultTSA?.Url)
                    && Options.TimeStampCheckbox.Checked;
            }

            // Only one reason is logged: a disabled option takes precedence, and a missing server
            // URL is logged only when the option is enabled.
            if (!Options.TimeStampCheckbox.Enabled)
            {
                Logger.Log(ProtectedStrings.Get(6312), Logger.Verbosity.DEFAULT);
            }
            else if (string.IsNullOrEmpty(Common.DefaultTSA?.Url))
            {
                Logger.Log(ProtectedStrings.Get(6393), Logger.Verbosity.DEFAULT);
            }

            importButton.Visible = Options.ShowImportButton;
            refreshButton.Visible = Options.ShowRefreshButton;
            timeStampPanel.Visible = timeStampCheckBox.Visible;
            toolButtonsFlowLayoutPanel.Visible = importButton.Visible || refreshButton.Visible;

            // Each hidden tool button gives its width plus its horizontal margins to the filter
            // panel; a 75 px button with 3 px margins on each side adds 81 px.
            if (!Options.ShowImportButton)
            {
                certTypeFilterPanel.Width += importButton.Width + importButton.Margin.Left + importButton.Margin.Right;
            }

            if (!Options.ShowRefreshButton)
            {
                certTypeFilterPanel.Width += refreshButton.Width + refreshButton.Margin.Left + refreshButton.Margin.Right;
            }

            // The label text depends on the certificate type and on whether HSM listing is
            // allowed; for All, the panel is hidden below.
            if (Options.CertType != CertificateType.All)
            {
                if (Options.CertType == CertificateType.Public)
                {
                    certTypeFilterLabel.Text = Options.AllowHSMCertificatesListing ? Resources.CertDlg_PublicOnly : Resources.CertDlg_PublicOnly_NoHSM;
                }
                else if (Options.CertType == CertificateType.QualifiedSigning)
                {
                    certTypeFilterLabel.Text = Options.AllowHSMCertificatesListing ? Resources.CertDlg_QualifiedSigningOnly : Resources.CertDlg_QualifiedSigningOnly_NoHSM;
                }
                else if (Options.CertType == CertificateType.QualifiedSeal)
                {
                    certTypeFilterLabel.Text = Options.AllowHSMCertificatesListing ? Resources.CertDlg_QualifiedSealsOnly : Resources.CertDlg_QualifiedSealsOnly_NoHSM;
                }
                else
                {
                    certTypeFilterLabel.Text = Options.AllowHSMCertificatesListing ? Resources.CertDlg_OnlySomeCertTypesShown : Resources.CertDlg_OnlySomeCertTypesShown_NoHSM;
                }
            }

            // Places the hint 5 px to the right of the label's current right edge.
            certTypeHintLabel.Left = certTypeFilterLabel.Left + certTypeFilterLabel.Width + 5;
            certTypeFilterPanel.Visible = Options.CertType != CertificateType.All;
            showAllMenuItem.Visible = Options.CertType == CertificateType.All;

            // With a profile, the locality text box is left untouched.
            if (profile == null)
            {
                localityTextBox.Text = Options.Locality.Text;
            }

            localityPanel.Visible = Options.Locality.Visible;
            localityPanel.Enabled = Options.Locality.Enabled;
            reasonsCombo.Enabled = Options.ReasonCombo.Enabled;
            reasonLabel.Visible = reasonsCombo.Visible = Options.ReasonCombo.Visible;
            // The reason panel stays visible if it has either a visible reason combo or a visible
            // locality.
            reasonPanel.Visible = Options.ReasonCombo.Visible || Options.Locality.Visible;
            selectButton.Visible = Options.ShowSelectButton;

            if (Options.VisualSignatureMode)
            {
                visualSignaturePanel.Visible = true;
                initVisualSignature();

                // In the Default configuration, the checkbox is allowed only when the registry
                // enables it; in SigningProfile it is always allowed; in any other configuration
                // it is disabled.
                bool visualCheckBoxAllowed =
                    (Options.Configuration == DialogConfiguration.Default && RegistrySettings.UI.CertDlgVisualCheckBoxEnabled)
                    || Options.Configuration == DialogConfiguration.SigningProfile;
                _visSigEnableCheckBox.Enabled = visualCheckBoxAllowed && !_settingsLocked;

                _visSigTextCheckBox.Visible = Options.ShowAddTextCheckbox;
                editTextButton.Visible = Options.ShowEditTextCheckbox;

                if (profile != null)
                {
                    _visSigEnableCheckBox.Checked = profile.Visualize;
                    _visSigTextCheckBox.Checked = profile.UseText;
                }
                else
                {
                    // The image can be changed only without a profile; with a profile, the picture
                    // box keeps its designer Enabled state.
                    visualSignatureImagePictureBox.Enabled = Options.AllowImageChange;
                    if (Options.Configuration == DialogConfiguration.Default)
                    {
                        _visSigEnableCheckBox.Checked = RegistrySettings.UI.CertDlgVisualCheckBoxChecked;
                    }
                }

                if (!Options.AllowImageChange)
                {
                    visualSignatureImagePictureBox.Cursor = Cursors.Default;
                }
            }
            else
            {
                visualSignaturePanel.Visible = false;
            }

            // Preset reason text switches the combo to DropDown, so the text can be shown even if
            // it is not one of the items; otherwise, without a profile, index 0 (the default
            // reason) is selected.
            if (Options.ReasonCombo.PresetText != null)
            {
                reasonsCombo.DropDownStyle = ComboBoxStyle.DropDown;
                reasonsCombo.Text = Options.ReasonCombo.PresetText;
            }
            else if (profile == null)
            {
                skipCertificatesLoading = true;
                reasonsCombo.SelectedIndex = 0;
            }

            if (Options.Configuration == DialogConfiguration.ChooseCert)
            {
                selectButton.Text = Resources.BtnOK;
                cancelButton.Text = Resources.BtnDismiss;
            }

            // A null or empty previewData leaves the preview button hidden.
            if (previewData != null && previewData.Length != 0)
            {
                Logger.DebugLog(ProtectedStrings.Get(6504) + Convert.ToBase64String(previewData));
                previewButton.Visible = true;
            }

            // Runs last because it measures the visibility and sizes set above.
            adjustLayout();

            Logger.DebugLog(ProtectedStrings.Get(6547));
        }

        private void adjustLayout()
        {
            // Only the first visible panel is checked and pushed down, by the amount the tool
            // buttons reach into it. For example, buttons with top 300 and height 30 and a panel
            // starting at 320 give an overlap of 10, so the panel's top margin grows by 10.
            if (toolButtonsFlowLayoutPanel.Visible)
            {
                foreach (Panel panel in new Panel[] { visualSignaturePanel, reasonPanel, buttonsPanel })
                {
                    if (!panel.Visible)
                    {
                        continue;
                    }

                    int panelTop = optionsFlowLayoutPanel.Top + panel.Top;
                    int overlap = toolButtonsFlowLayoutPanel.Top + toolButtonsFlowLayoutPanel.Height - panelTop;
                    if (overlap > 0)
                    {
                        panel.Margin = new Padding(panel.Margin.Left, panel.Margin.Top + overlap, panel.Margin.Right, panel.Margin.Bottom);
                    }
                    break;
                }
            }

            // Sums the heights plus vertical margins of visible controls only; hidden ones add 0.
            int contentHeight = 0;
            foreach (Control control in optionsFlowLayoutPanel.Controls)
            {
                contentHeight += control.Visible ? control.Height + control.Margin.Top + control.Margin.Bottom : 0;
            }

            // The list absorbs the change: a 200 px panel with 150 px of content gives the list 50
            // px more and shrinks the panel to 150 px, and content taller than the panel shrinks
            // the list.
            certificatesListView.Height += optionsFlowLayoutPanel.Height - contentHeight;
            optionsFlowLayoutPanel.Height = contentHeight;

            if (toolButtonsFlowLayoutPanel.Visible)
            {
                // Places the tool buttons 5 px below the list's new bottom edge.
                toolButtonsFlowLayoutPanel.Top = certificatesListView.Top + certificatesListView.Height + 5;
            }
        }

        private void CertDlg_Load(object sender, EventArgs e)
        {
            if (Options != null)
            {
                Logger.Log(string.Format(ProtectedStrings.Get(6594), Options.Configuration), Logger.Verbosity.DEFAULT);
            }

            // Must run before the positioning below, because it sets label texts and control
            // visibility.
            applyOptions();

            int right = cancelButton.Right;
            // The combo starts 20 px after the reason label and ends 2 px past the cancel button's
            // right edge; the locality box starts 3 px to the left of the combo.
            reasonsCombo.Left = reasonLabel.Left + reasonLabel.Width + 20;
            reasonsCombo.Width = right - reasonsCombo.Left + 2;
            localityTextBox.Left = reasonsCombo.Left - 3;

            reloadCertificates(sender, e);
        }

        private void certificatesListView_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Select is enabled only when exactly one item is selected; zero or several selections
            // disable it.
            selectButton.Enabled = certificatesListView.SelectedIndices != null && certificatesListView.SelectedIndices.Count == 1;

            if (certificatesListView.SelectedItems.Count > 0)
            {
                // Items without a Tag leave every pending setting held for a later selection.
                if (certificatesListView.SelectedItems[0]?.Tag == null)
                {
                    return;
                }

                // Applied once: clearing the field makes UseVisualization read the checkbox from
                // now on.
                if (_visSigEnableCheckBoxOptions != null)
                {
                    _visSigEnableCheckBox.SetConf(_visSigEnableCheckBoxOptions);
                    _visSigEnableCheckBoxAppliedVisible = _visSigEnableCheckBoxOptions.Visible;
                    _visSigEnableCheckBoxOptions = null;
                }

                if (_pendingReasonComboEnabled.HasValue)
                {
                    reasonsCombo.Enabled = _pendingReasonComboEnabled.Value;
                    _pendingReasonComboEnabled = null;
                }

                if (_pendingLocalityEnabled.HasValue)
                {
                    localityPanel.Enabled = _pendingLocalityEnabled.Value;
                    _pendingLocalityEnabled = null;
                }
            }
        }
	}
}
