/*
 * Runs a tabbed settings dialog for startup and logging options, proxy, stored logins, automatic
 * logout, expired-certificate rules, PIN cache and UI language. The constructor calls one Init or
 * Setup method per tab. Each one removes its tab when RequestedPage excludes it, or fills the
 * tab's controls from registry values, ClientState and Core.Common. openedTabs records every tab
 * the user has shown: Load adds the first one and the tab-change handler adds the rest. Each Save
 * method returns at once for a tab not in that list, so a tab that was never visited writes
 * nothing. btnOK_Click runs the savers in a fixed order and closes with OK only while
 * APPLY_IMPORT_RULE is true. The public flags tell the caller what changed.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Core = QuameLor.Core;

using System.Linq;
using QuameLor.Core.ClassExtensions;

namespace App
{
    using Microsoft.Win32;
    using System.Reflection;

    /// <summary>
    /// Implementation of a custom <see cref="System.Windows.Forms.Form"/>.<para/>
    /// Used for modification of application settings.
    /// </summary>
    public partial class SettingsDialog : LocalizedForm
    {
        /// <summary>
        /// Bundled identifiers of pages, which are to be independently requested.
        /// </summary>
        [Flags]
        public enum eRequestedPage
        {
            /// <summary>
            /// Requests access to all pages.
            /// </summary>
            All = 0x1,
            /// <summary>
            /// Requests access to "General".
            /// </summary>
            General = 0x2,
            /// <summary>
            /// Requests access to "Logins".
            /// </summary>
            Login = 0x4,
            /// <summary>
            /// Requests access to "Certificates".
            /// </summary>
            Certificates = 0x8,
            /// <summary>
            /// Requests access to "Proxy".
            /// </summary>
            Proxy = 0x10,
            /// <summary>
            /// Requests access to "Logout".
            /// </summary>
            Logout = 0x20,
            /// <summary>
            /// Requests access to "Rules".
            /// </summary>
            Rules = 0x40,
            /// <summary>
            /// Requests access to "PIN-Cache".
            /// </summary>
            Cache = 0x80,
            /// <summary>
            /// Requests access to "Language".
            /// </summary>
            Language = 0x100,
        }
        /// <summary>
        /// Set once in the constructor and only read by the Init methods. When the All bit is
        /// present, the other bits are ignored and every tab stays. For example, General | Proxy
        /// (0x12) keeps only the General and Proxy tabs.
        /// </summary>
        public eRequestedPage RequestedPage { get; private set; }

        #region fields

        /// <summary>
        /// Tabs selected at least once while the dialog was open. Each Save method checks
        /// membership before writing anything. btnOK_Click clears the list just before closing.
        /// </summary>
        private List<TabPage> openedTabs;

        /// <summary>
        /// Set in SaveStartup to the start-with-Windows checkbox state, but only when the registry
        /// setter reports success.
        /// </summary>
        private bool RestartRequired;

        /// <summary>
        /// The HTTP 1.0 compatibility setting at the time the dialog was opened.
        /// </summary>
        private bool SystemIE_Is_10Compatible;

        /// <summary>
        /// The logging setting at the time the dialog was opened.
        /// </summary>
        private bool initialLoggingEnabled;

        /// <summary>
        /// The login currently selected in the logins tab.
        /// </summary>
        private QuameLor.Core.Login.AppLogin _CurrentSelectedLogin = null;

        /// <summary>
        /// Set in InitOtherSettingsTab to the combo item whose TwoLetterCode matches the stored
        /// language setting.
        /// </summary>
        private LanguageOption SelectedLanguage;

        /// <summary>
        /// Determines whether a culture change was requested.
        /// </summary>
        public bool CultureChanged { get; private set; } = false;
        /// <summary>
        /// Becomes true after LoginVault.RemoveLogin succeeds. Load resets it to false, so it only
        /// reports removals made during the current showing.
        /// </summary>
        public bool LoginRemoved { get; private set; } = false;
        /// <summary>
        /// Determines whether a logout was requested after the default login has been removed.
        /// </summary>
        public bool LogoutRequested { get; private set; } = false;

        /// <summary>
        /// Determines whether stored logins might have potentially changed.
        /// </summary>
        public bool StoredLoginsPossiblyChanged { get; private set; } = false;

        /// <summary>
        /// Gate for closing the dialog. SaveExpRuleSettings sets it to false when the user declines
        /// the rule confirmation, and btnOK_Click then leaves the dialog open. It starts as true so
        /// that a dialog without the rules tab closes normally.
        /// </summary>
        private bool APPLY_IMPORT_RULE = true;

        #endregion

        /// <summary>
        /// Creates a new instance of the dialog.
        /// </summary>
        /// <param name="requestedPage">
        /// The specific page(s) to be requested (<see cref="eRequestedPage"/>).</param>
        public SettingsDialog(eRequestedPage requestedPage = eRequestedPage.All)
        {
            Core.Logging.Logger.Log(string.Format("... in ApplicationSettings ... constructor ... requestedPage was specified as {0}", requestedPage), Core.Logging.Logger.Verbosity.Info);
            // Must run before any other step, because everything below reads or changes
            // designer-created controls.
            InitializeComponent();
            // Assigned before the Init calls below, because each of them reads this value to
            // decide whether to keep its tab.
            this.RequestedPage = requestedPage;

            // Created here, before the Load event fires, because Load and the tab-change handler
            // add to this list.
            this.openedTabs = new List<TabPage>();

            // Each call removes its own tab or fills it. All removals happen before the form is
            // shown, so Load sees the first remaining tab as the selected one. InitEnrollmentTab
            // removes its tab whatever was requested.
            this.InitGeneralCheckboxes();
            this.InitLoginsTab();
            this.InitEnrollmentTab();
            this.SetupProxy();
            this.InitLogoutTab();
            this.InitExpiredRuleTab();
            this.SetupOptionsPinningPire();
            this.InitOtherSettingsTab();
        }


        #region Setup

        /// <summary>
        /// Fills the startup and logging checkboxes. The nested ifs remove the tab only when
        /// neither All nor General is set. Each registry getter reports through hklmKey whether the
        /// value came from a machine-wide key. Such a checkbox is disabled, and SaveStartup then
        /// skips writing it.
        /// </summary>
        private void InitGeneralCheckboxes()
        {
            // Worked case: with RequestedPage = Proxy (0x10), both HasFlag(All) and
            // HasFlag(General) are false, so the General tab is removed and nothing below runs.
            if (!RequestedPage.HasFlag(eRequestedPage.All))
                if (!RequestedPage.HasFlag(eRequestedPage.General))
                {
                    this.MyTabControl1.TabPages.Remove(tpGeneral);
                    return;
                }

            #region eToken Front End run after PC start

            string rKeyData;
            bool hklmKey;
            // hklmKey is reused by every getter in this method. Each checkbox's Enabled must be
            // set right after its own getter, before the next call overwrites the flag.
            this.chkStartAppWithWindows.Checked = Core.RegistrySettings.GetETokenStartWithWindows(out rKeyData, out hklmKey);
            this.chkStartAppWithWindows.Enabled = !hklmKey;

            #endregion

            #region eToken Front End auto login

            // The chained assignment puts the registry value both into the checkbox and into
            // ClientState.IsUpdateChecked, so the two agree when the dialog opens.
            this.chkAutoLogin.Checked = ClientState.IsUpdateChecked = Core.RegistrySettings.GetETokenAutoLogin(out hklmKey);
            this.chkAutoLogin.Enabled = !hklmKey;

            #endregion

            #region eToken Front End display message if already running when trying to start additional instance

            this.chkNotifyAlreadyRunning.Checked = Core.RegistrySettings.GetETokenNotifyAlreadyRunning(out hklmKey);
            this.chkNotifyAlreadyRunning.Enabled = !hklmKey;

            #endregion
            #region saving log

            // The value is remembered in initialLoggingEnabled so that SaveStartup can tell an
            // off-to-on change from an on-to-off change.
            this.chkLogging.Checked = this.initialLoggingEnabled = Core.RegistrySettings.LogEnabled;
            // Editability of the logging checkbox comes from its own registry flag, not from
            // hklmKey like the other checkboxes.
            this.chkLogging.Enabled = Core.RegistrySettings.LogCheckboxEnabled;

            #endregion
            #region show popup if there are no new certificates

            this.chkSuppressPromptForNoNewCertificates.Checked = Core.RegistrySettings.GetETokenShowNoNewCertificatesMessage(out hklmKey);
            this.chkSuppressPromptForNoNewCertificates.Enabled = !hklmKey;
            #endregion
        }

        /// <summary>
        /// Writes the General tab's options when that tab was opened. Each option gets its own
        /// try/catch. A failure is logged and shown to the user, and the method moves on to the
        /// next option. Nothing is returned, so these failures never keep the dialog from closing.
        /// </summary>
        private void SaveStartup()
        {
            if (!this.openedTabs.Contains(this.tpGeneral)) return;

            #region eToken Front End run after PC start

            // A disabled checkbox holds a machine-wide value, so it is left untouched in the
            // registry.
            if (this.chkStartAppWithWindows.Enabled)
            {
                try
                {
                    // RestartRequired follows the checkbox only when the setter returns true. If
                    // it returns false, the previous value stays.
                    if (Core.RegistrySettings.SetETokenStartWithWindows(
                        true,
                        this.chkStartAppWithWindows.Checked, this))
                        this.RestartRequired = this.chkStartAppWithWindows.Checked;
                }
                catch (Exception ex)
                {
                    Core.Logging.Logger.Log(string.Format("...Error while setting registry key HKLMOrHKCU "
                        + Core.Constants.REG_ENT_START_WITH_WIN + " to {0}: {1}",
                        this.chkStartAppWithWindows.Checked, ex), Core.Logging.Logger.Verbosity.Info);

                    // The error text depends on the checkbox: one resource for a failed add of the
                    // startup entry, another for a failed removal.
                    var err1 = Core.Util.ShowMessage(
                        this,
                        String.Format(this.chkStartAppWithWindows.Checked ?
                                    Core.Properties.Resources.Error_Keychain602_Settings_Startup_Registry_Set
                                    : Core.Properties.Resources.Error_Keychain602_Settings_Startup_Registry_Remove,
                                    ex.Message
                        ), Core.Properties.Resources.Error, System.Windows.Forms.MessageBoxButtons.OK,
                        System.Windows.Forms.MessageBoxIcon.Error);
                }
            }

            #endregion

            #region eToken Front End auto login

            if (this.chkAutoLogin.Enabled)
            {
                try
                {
                    // ClientState.IsUpdateChecked is updated only when the registry write reports
                    // success, so the runtime state never runs ahead of the stored value.
                    if (Core.RegistrySettings.SetETokenAutoLogin(this.chkAutoLogin.Checked, this))
                        ClientState.IsUpdateChecked = this.chkAutoLogin.Checked;
                }
                catch (Exception ex)
                {
                    Core.Logging.Logger.Log(string.Format("...Error while setting registry key HKLMOrHKCU "
                        + Core.Constants.REG_ENT_AUTOLOGIN + " to {0}: {1}",
                        this.chkAutoLogin.Checked, ex), Core.Logging.Logger.Verbosity.Info);
                    var err2 = Core.Util.ShowMessage(this,
                        string.Format(
                            Core.Properties.Resources.Error_Keychain602_Settings_AutoLogin_Registry_Set,
                            ex.Message
                        ), Core.Properties.Resources.Error, System.Windows.Forms.MessageBoxButtons.OK
                        , System.Windows.Forms.MessageBoxIcon.Error);
                }
            }

            #endregion

            #region eToken Front End display message if already running when trying to start additional instance

            if (this.chkNotifyAlreadyRunning.Enabled)
            {
                try
                {
                    // Only an exception counts as failure here. The setter's return value is not
                    // checked.
                    Core.RegistrySettings.SetETokenNotifyAlreadyRunning(this.chkNotifyAlreadyRunning.Checked);
                }
                catch (Exception ex)
                {
                    Core.Logging.Logger.Log(string.Format("...Error while setting registry key HKLMOrHKCU "
                        + Core.Constants.REG_ENT_NOTIFY_ALREADY_RUNNING + " to {0}: {1}",
                        this.chkNotifyAlreadyRunning.Checked, ex), Core.Logging.Logger.Verbosity.Info);
                    Core.Util.ShowMessage(this,
                        string.Format(
                            Core.Properties.Resources.Error_Keychain602_Settings_AlreadyRunning_Registry_Set,
                            ex.Message
                        ), Core.Properties.Resources.Error, System.Windows.Forms.MessageBoxButtons.OK
                        , System.Windows.Forms.MessageBoxIcon.Error);
                }
            }
            #endregion
            #region show popup if there are no new certificates

            if (this.chkSuppressPromptForNoNewCertificates.Enabled)
            {
                try
                {
                    // The boolean result is kept in a local and never read. Only the exception
                    // path reports a problem to the user.
                    bool resSet = Core.RegistrySettings.SetETokenShowNoNewCertificatesMessage(this.chkSuppressPromptForNoNewCertificates.Checked);
                }
                catch (Exception ex)
                {
                    Core.Logging.Logger.Log(string.Format("...Error while setting registry key HKLMOrHKCU "
                        + Core.Constants.REG_ENT_SHOW_NEW_CERTIFICATES_MESSAGE + " to {0}: {1}",
                        this.chkSuppressPromptForNoNewCertificates.Checked, ex), Core.Logging.Logger.Verbosity.Info);
                    var err3 = Core.Util.ShowMessage(this,
                        string.Format(
                            Core.Properties.Resources.Error_eToken_Settings_ShowNoNewCertsMessage_Registry_Set,
                            ex.Message
                        ), Core.Properties.Resources.Error, System.Windows.Forms.MessageBoxButtons.OK
                        , System.Windows.Forms.MessageBoxIcon.Error);
                }
            }
            #endregion

            // The in-memory LogEnabled value is set whether or not the checkbox is editable. It is
            // persisted below only when the checkbox is enabled.
            Core.RegistrySettings.LogEnabled = this.chkLogging.Checked;

            // Only a change from the state at opening does anything. Off to on initialises the
            // logger and then writes a version header. On to off writes a final notice before
            // Disable, so that notice still reaches the log. An unchanged state skips both
            // branches.
            if (!this.initialLoggingEnabled && this.chkLogging.Checked) // we need to turn on logging
            {
                Core.Logging.Logger.InitLogging(Core.Constants.REG_VALUE_LOG_FILE_PATH, Program.ProcId);
                Core.Logging.Logger.Log("... logging is on ...", Core.Logging.Logger.Verbosity.Info);

                Core.Logging.Logger.Log("...eToken Version: " + Core.Common.APP_NAME_SHORT + "." + Core.Common.AppVersion + "/" + Core.Common.BuildDate
                    + Core.Common.BuildCfg,
                    Core.Logging.Logger.Verbosity.Info);
            }
            else if (this.initialLoggingEnabled && !this.chkLogging.Checked) // we need to turn logging off
            {
                Core.Logging.Logger.Log("...eToken logging has been turned off", Core.Logging.Logger.Verbosity.Info);

                Core.Logging.Logger.Disable();
            }

            // SaveLogEnabled persists the value. Skipping this when the checkbox is disabled keeps
            // a locked setting from being written.
            if (this.chkLogging.Enabled)
            {
                Core.RegistrySettings.LogEnabled = this.chkLogging.Checked;
                Core.RegistrySettings.SaveLogEnabled();
            }
        }

        #region setuplogin page
        /// <summary>
        /// Removes the Logins tab unless All or Login is requested. Otherwise it calls
        /// Core.Util.FixColumnNames on the list before the first fill.
        /// </summary>
        private void InitLoginsTab()
        {
            if (!RequestedPage.HasFlag(eRequestedPage.All))
                if (!RequestedPage.HasFlag(eRequestedPage.Login))
                {
                    this.MyTabControl1.TabPages.Remove(tpLogins);
                    return;
                }

            Core.Util.FixColumnNames(this.setupLogin_List);

            this.RefreshLoginList();
        }

        /// <summary>
        /// Rebuilds the login list. It is called at start-up, after add, edit or delete, and
        /// whenever a filter checkbox changes. Clearing the selection first makes the selection
        /// handler reset the current login and disable Edit and Delete.
        /// </summary>
        public void RefreshLoginList()
        {
            setupLogin_List.SelectedItems.Clear();
            setupLogin_List.Items.Clear();

            // show all logins initially
            List<Core.Login.AppLogin> logins = LoginVault.GetLogins(Core.Login.StoredLoginManager.StoredLoginType.All, false, false);

            // The first query fetches every login only to decide whether the filter panel is
            // usable. With no stored logins at all, the panel is disabled whatever the filters
            // say.
            this.flpViewMyLoginsOptions.Enabled = logins.Count > 0;

            // Builds the filter mask by OR-ing one flag per checked box onto NONE. For example,
            // with Web and SessionOnly checked the mask is PKI_Web | SessionOnly. With all three
            // unchecked it stays NONE.
            Core.Login.StoredLoginManager.StoredLoginType slt = Core.Login.StoredLoginManager.StoredLoginType.NONE;
            if (this.chkViewLogin_PKI_Web.Checked) slt = slt | Core.Login.StoredLoginManager.StoredLoginType.PKI_Web;
            if (this.chkViewLogin_PKI_General.Checked) slt = slt | Core.Login.StoredLoginManager.StoredLoginType.PKI_General;
            if (this.chkViewLogin_SessionOnly.Checked) slt = slt | Core.Login.StoredLoginManager.StoredLoginType.SessionOnly;

            // A second query with the filter mask supplies the rows that are actually shown.
            logins = LoginVault.GetLogins(slt, false, true);
            // Each login turns itself into a row through ToListViewItem. The selection and delete
            // handlers later read each row's Tag back as an AppLogin.
            setupLogin_List.Items.AddRange(
                logins.Select(lamb => lamb == null ? null : lamb.ToListViewItem(lamb)).ToArray()
                );
        }
        #endregion

        #region Proxy page
        /// <summary>
        /// Fills the proxy tab from Core.Common.ProxySettings. InitProxySettings runs first, so the
        /// radio buttons' CheckedChanged handlers have already enabled or disabled the dependent
        /// groups before the locks below are applied.
        /// </summary>
        private void SetupProxy()
        {
            if (!RequestedPage.HasFlag(eRequestedPage.All))
                if (!RequestedPage.HasFlag(eRequestedPage.Proxy))
                {
                    this.MyTabControl1.TabPages.Remove(tpGeneral_Proxy);
                    return;
                }

            this.InitProxySettings(Core.Common.ProxySettings);

            bool compatibility = false;
            if (Core.Common.ProxySettings != null)
            {
                // A non-editable configuration locks all three mode radios and the reset button.
                // SaveProxySettings also returns early in that case.
                if (!Core.Common.ProxySettings.Editable)
                {
                    this.rbProxyNone.Enabled = this.rbProxySystem.Enabled = this.rbProxy.Enabled = false;
                    this.btnResetProxy.Enabled = false;
                }
                // Compatibility mode only matters when some proxy is used, so it is disabled while
                // "no proxy" is selected.
                this.chkCompatibilityMode.Enabled = !this.rbProxyNone.Checked;
                // SystemIE_Is_10Compatible keeps the value at opening.
                // chkCompatibilityMode_CheckedChanged compares against it to show or hide the
                // warning label.
                this.chkCompatibilityMode.Checked = this.SystemIE_Is_10Compatible = Core.Common.ProxySettings.HTTP10Compatibility;
            }

            // Reads the mode stored in the registry, independent of the in-memory settings object.
            int storedMode = Core.RegistrySettings.Proxy.LoadModeInt(Core.eCallingApp.Signer, out compatibility);
            // The reset button is shown only for a stored mode that is a defined ProxyMode value
            // and greater than zero. A stored 0, or a number outside the enum, hides it.
            this.btnResetProxy.Visible = Enum.IsDefined(typeof(Core.ProxySettings.ProxyMode), storedMode) && storedMode > 0;
        }

        /// <summary>
        /// Copies a ProxySettings object into the controls; null leaves them unchanged. None and
        /// CustomURL select their own radio, and any other mode selects the system radio.
        /// Credentials go only into the text boxes of the selected mode. Then the current user's
        /// WinHTTP proxy configuration decides whether the system credential boxes are usable.
        /// </summary>
        private void InitProxySettings(QuameLor.Core.ProxySettings ps)
        {
            if (ps == null)
                return;

            // The URL is filled for every mode, so switching to the custom proxy later shows the
            // previously stored address.
            this.tbxProxyURL.Text = Core.Util.StringOrEmpty(ps.URL);

            if (ps.Mode == Core.ProxySettings.ProxyMode.None)
            {
                this.rbProxyNone.Checked = true;
            }
            else if (ps.Mode == Core.ProxySettings.ProxyMode.CustomURL)
            {
                this.tbxProxyUsername.Text = Core.Util.StringOrEmpty(ps.Username);
                this.tbxProxyPassword.Text = Core.Util.StringOrEmpty(ps.Password);

                this.rbProxy.Checked = true;
            }
            else
            {
                this.tbxProxySystemUsername.Text = Core.Util.StringOrEmpty(ps.Username);
                this.tbxProxySystemPassword.Text = Core.Util.StringOrEmpty(ps.Password);

                this.rbProxySystem.Checked = true;
            }

            try
            {
                Core.Native.WinHttpCurrentUserIeProxyConfig IE_PROXYCONFIG;
                // A false return becomes an exception carrying the last Win32 error. A failing
                // call and an unavailable API therefore both end in the fallback catch below.
                if (!Core.Native.WinHttpGetIEProxyConfigForCurrentUser(out IE_PROXYCONFIG))
                    throw new Exception(String.Format("...WinHttpGetIEProxyConfigForCurrentUser returned error err={0}", System.Runtime.InteropServices.Marshal.GetLastWin32Error()));

                // An empty proxy string means no system proxy is configured. The system credential
                // boxes are then disabled, since there is nothing to authenticate against.
                if (!String.IsNullOrEmpty(IE_PROXYCONFIG.Proxy))
                {
                    this.lblProxyDetected.Text = IE_PROXYCONFIG.Proxy;
                    this.tbxProxySystemUsername.Enabled = this.tbxProxySystemPassword.Enabled = true;
                    this.tbxProxySystemBypass.Text = Core.Util.StringOrEmpty(IE_PROXYCONFIG.ProxyBypass);
                }
                else
                {
                    this.tbxProxySystemUsername.Enabled = this.tbxProxySystemPassword.Enabled = false;
                }
            }
            catch (Exception ex)
            {
                Core.Logging.Logger.Log("... in ApplicationSettings.SetupProxy ... IE9+ support is not available because of the following exception: " + ex.Message + " Using autoDetect.", Core.Logging.Logger.Verbosity.Info);

                // The fallback provides no bypass list, so the bypass label and box are hidden
                // instead of showing stale text.
                this.lblProxySystemBypass.Visible = this.tbxProxySystemBypass.Visible = false;

                // Asks Core.Util for the proxy the system would use for a fixed sample address. A
                // null result leaves the detected label as it was and disables the credential
                // boxes.
                Uri systemProxy = QuameLor.Core.Util.GetSystemProxyUri(
                    "http://www.prirero.at");
                if (systemProxy != null)
                    this.lblProxyDetected.Text = systemProxy.AbsoluteUri;

                this.tbxProxySystemUsername.Enabled = this.tbxProxySystemPassword.Enabled = (systemProxy != null);
            }

        }

        /// <summary>
        /// Reloads the stored proxy settings and fills the controls again through the same path as
        /// at start-up. Nothing is saved until OK.
        /// </summary>
        private void btnResetProxy_Click(object sender, EventArgs e)
        {
            this.InitProxySettings(Core.Util.LoadProxySettings());
        }

        /// <summary>
        /// Returns true when the settings were saved or there was nothing to save. Returns false
        /// when validation or the write failed, after the user has been told.
        /// Core.Common.ProxySettings is updated in place before anything is written to the
        /// registry.
        /// </summary>
        private bool SaveProxySettings()
        {
            if (!this.openedTabs.Contains(this.tpGeneral_Proxy))
            {
                Core.Logging.Logger.Log("... in this.SaveProxySettings() ... not yet initialized", Core.Logging.Logger.Verbosity.Info);
                return true; // short circuit
            }

            if (Core.Common.ProxySettings == null || !Core.Common.ProxySettings.Editable)
            {
                Core.Logging.Logger.Log("... in this.SaveProxySettings() ... not editable, leaving", Core.Logging.Logger.Verbosity.Info);
                return true; // short circuit
            }

            try
            {
                Core.Logging.Logger.Log("... in ApplicationSettings ... attempting to save proxy settings", Core.Logging.Logger.Verbosity.Info);
                // Every Indent is paired with the Unindent in the finally block, so each return
                // path restores the log indentation.
                Core.Logging.Logger.Indent();

                // Each branch requires its radio to be both checked and enabled. When the radios
                // are disabled, no branch matches and the current Mode is still written below
                // unchanged.
                if (this.rbProxyNone.Checked && this.rbProxyNone.Enabled)
                {
                    Core.Logging.Logger.Log("... in ApplicationSettings ... no proxy", Core.Logging.Logger.Verbosity.Info);
                    Core.Common.ProxySettings.Mode = QuameLor.Core.ProxySettings.ProxyMode.None;
                }
                else if (this.rbProxySystem.Checked && this.rbProxySystem.Enabled)
                {
                    Core.Logging.Logger.Log("... in ApplicationSettings ... system proxy", Core.Logging.Logger.Verbosity.Info);
                    Core.Common.ProxySettings.Mode = QuameLor.Core.ProxySettings.ProxyMode.SystemIE;
                    Core.Common.ProxySettings.Username = this.tbxProxySystemUsername.Text;
                    Core.Common.ProxySettings.Password = this.tbxProxySystemPassword.Text;

                    Core.Logging.Logger.Log("... in ApplicationSettings ... creds: " + Core.Common.ProxySettings.Username + ":{sanitized password}",
                                            Core.Logging.Logger.Verbosity.Info);

                    Core.RegistrySettings.Proxy.UserName = Core.Common.ProxySettings.Username;
                    // The password is encrypted with DataProtectionScope.CurrentUser before it
                    // reaches the registry, so only the same Windows user can decrypt it.
                    Core.RegistrySettings.Proxy.EncryptedPassword = Core.Util.Protect(Core.Common.ProxySettings.Password,
                                                                            Core.Constants.REG_ENT_PROXY_PASS,
                                                                            System.Security.Cryptography.DataProtectionScope.CurrentUser);
                }
                else if (this.rbProxy.Checked && this.rbProxy.Enabled)
                {
                    Core.Logging.Logger.Log("... in ApplicationSettings ... custom proxy", Core.Logging.Logger.Verbosity.Info);

                    try
                    {
                        // An empty or whitespace-only URL stops the save with a warning. Nothing
                        // for the custom proxy is written.
                        if (0 == tbxProxyURL.Text.Trim().Length)
                        {
                            Core.Logging.Logger.Log("... in ApplicationSettings ... empty URL", Core.Logging.Logger.Verbosity.Info);
                            var err4 = Core.Util.ShowMessage(this, Core.Properties.Resources.Warning_Proxy_EmptyURL,
                                                                 Core.Properties.Resources.Warning,
                                                                 MessageBoxButtons.OK, MessageBoxIcon.Warning);
                            return false;
                        }

                        string proxyURL = tbxProxyURL.Text;
                        if (!proxyURL.StartsWith("http://"))
                            if (!proxyURL.StartsWith("https://"))
                                proxyURL = "http://" + proxyURL;

                        // The Uri constructor is called only to validate the address. A malformed
                        // URL throws UriFormatException, which the catch below turns into an error
                        // message and a false result.
                        new Uri(proxyURL);

                        // The shared settings object changes only after validation has passed, so
                        // a rejected URL leaves the previous custom proxy in place.
                        Core.Common.ProxySettings.Mode = Core.ProxySettings.ProxyMode.CustomURL;
                        Core.Common.ProxySettings.URL = proxyURL;
                        Core.Common.ProxySettings.Username = tbxProxyUsername.Text;
                        Core.Common.ProxySettings.Password = tbxProxyPassword.Text;

                        if (proxyURL.EndsWith("/"))
                            proxyURL = proxyURL.TrimEnd('/');

                        Core.Logging.Logger.Log("... in ApplicationSettings ... url:creds: " + Core.Common.ProxySettings.URL + " : " + Core.Common.ProxySettings.Username + ":{sanitized password}",
                                                                            Core.Logging.Logger.Verbosity.Info);

                        Core.RegistrySettings.Proxy.URL = Core.Common.ProxySettings.URL;
                        Core.RegistrySettings.Proxy.UserName = Core.Common.ProxySettings.Username;
                        Core.RegistrySettings.Proxy.EncryptedPassword = Core.Util.Protect(Core.Common.ProxySettings.Password,
                                                                                Core.Constants.REG_ENT_PROXY_PASS,
                                                                                System.Security.Cryptography.DataProtectionScope.CurrentUser
                                                                                );
                    }
                    catch (UriFormatException ufe)
                    {
                        Core.Logging.Logger.Log("... in ApplicationSettings ... bad url: " + ufe.ToString(), Core.Logging.Logger.Verbosity.Info);
                        var err3 = Core.Util.ShowMessage(this,
                                                             Core.Properties.Resources.Error_Proxy_InvalidURL,
                                                             Core.Properties.Resources.Error,
                                                            MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return false;
                    }
                }

                // The mode is persisted as an integer for every branch, including the
                // unchanged-mode case.
                Core.RegistrySettings.Proxy.ModeInt = (int)Core.Common.ProxySettings.Mode;

                // HTTP 1.0 compatibility is saved only while its checkbox is enabled, that is,
                // while a proxy mode is selected.
                if (this.chkCompatibilityMode.Enabled)
                {
                    if (this.chkCompatibilityMode.Checked)
                        Core.Logging.Logger.Log("... in ApplicationSettings ... http1.0 compat is checked", Core.Logging.Logger.Verbosity.Info);

                    Core.Common.ProxySettings.HTTP10Compatibility = this.chkCompatibilityMode.Checked;

                    // ServicePointManager.Expect100Continue is process-wide. With compatibility on
                    // it becomes false, so later HTTP requests stop sending the Expect:
                    // 100-continue header right away.
                    System.Net.ServicePointManager.Expect100Continue = !Core.Common.ProxySettings.HTTP10Compatibility;

                    Core.RegistrySettings.Proxy.Compat = Core.Common.ProxySettings.HTTP10Compatibility ? 1 : 0;
                }

                // Save writes the collected registry values in one step, after all fields have
                // been set.
                Core.RegistrySettings.Proxy.Save();

                return true;
            }
            catch (Exception ex)
            {
                Core.Logging.Logger.Log("... in ApplicationSettings ... exception: " + ex.ToString(), Core.Logging.Logger.Verbosity.Info);
                // Any other failure shows a detailed dialog containing the full exception text,
                // and the method returns false.
                Core.DetailedMessageDlg dmd = new QuameLor.Core.DetailedMessageDlg(Core.Properties.Resources.Error_Proxy_SettingError,
                                                                Core.Properties.Resources.Error,
                                                                ex.ToString(),
                                                                Core.DetailedMessageDlg.DMButtons.OK,
                                                                MessageBoxIcon.Error
                                                                );
                System.Windows.Forms.DialogResult dmdr2 = dmd.ShowDialog(this);

                return false;
            }
            finally
            {
                Core.Logging.Logger.Unindent();
                Core.Logging.Logger.Log("... in ApplicationSettings ... done attempting to save proxy settings", Core.Logging.Logger.Verbosity.Info);
            }

        }

        private void rbProxyNone_CheckedChanged(object sender, EventArgs e)
        {
            // The warning label is enabled and disabled together with the checkbox it explains.
            this.chkCompatibilityMode.Enabled = this.lblCompatibilityModeWarning.Enabled = !this.rbProxyNone.Checked;
        }

        private void rbProxy_CheckedChanged(object sender, EventArgs e)
        {
            // Custom proxy fields are editable only while the custom radio is checked and the
            // shared settings are editable.
            this.grpProxyCredentials.Enabled = this.rbProxy.Checked &&
                                                    Core.Common.ProxySettings != null &&
                                                    Core.Common.ProxySettings.Editable;

            // A child control reports Enabled as false while its group is disabled. Focus
            // therefore moves to the URL box only when custom mode has just become active and
            // editable.
            if (this.tbxProxyURL.Enabled)
                this.tbxProxyURL.Focus();
        }

        private void rbProxySystem_CheckedChanged(object sender, EventArgs e)
        {
            // The system-proxy group follows its radio button.
            this.grpProxyOptions.Enabled = this.rbProxySystem.Checked;
        }

        private void chkCompatibilityMode_CheckedChanged(object sender, EventArgs e)
        {
            // The warning appears only when the checkbox differs from its state at opening. For
            // example, opened unchecked and then checked shows it; unchecking it again hides it.
            this.lblCompatibilityModeWarning.Visible = this.chkCompatibilityMode.Checked != this.SystemIE_Is_10Compatible;
        }

        private void ApplicationSettings_FormClosing(object sender, FormClosingEventArgs e)
        {
            Core.Logging.Logger.Log("... in ApplicationSettings ... form closing", Core.Logging.Logger.Verbosity.Info);
        }

        private void ApplicationSettings_FormClosed(object sender, FormClosedEventArgs e)
        {
            Core.Logging.Logger.Log("... in ApplicationSettings ... form closed", Core.Logging.Logger.Verbosity.Info);
        }
        #endregion

        #region Logout page

        /// <summary>
        /// Selects the radio matching ClientState.LogOutInterval. While a session is active, the
        /// whole group is disabled and SaveLogoutSettings skips the tab.
        /// </summary>
        private void InitLogoutTab()
        {
            if (!RequestedPage.HasFlag(eRequestedPage.All))
                if (!RequestedPage.HasFlag(eRequestedPage.Logout))
                {
                    this.MyTabControl1.TabPages.Remove(tpLogout);
                    return;
                }

            if (ClientState.IsSessionActive)
                this.grpLogout.Enabled = false;

            switch (ClientState.LogOutInterval)
            {
                case IntervalConverter.ALOInterval.SessionLock:
                    this.rbLogOutOnLock.Checked = true;
                    break;
                case IntervalConverter.ALOInterval.PowerSuspended:
                    this.rbLogOutOnSleepHibernate.Checked = true;
                    break;
                case IntervalConverter.ALOInterval.SignerClosed:
                    this.rbLogOutOnClose.Checked = true;
                    break;
                // Timed intervals need two radios: the "on interval" option, whose handler enables
                // the interval group, and the specific duration inside that group.
                case IntervalConverter.ALOInterval.TenMinutes:
                    this.rbLogOutOnInterval.Checked = true;
                    this.rb10Minutes.Checked = true;
                    break;
                case IntervalConverter.ALOInterval.OneHour:
                    this.rbLogOutOnInterval.Checked = true;
                    this.rb1Hour.Checked = true;
                    break;
                case IntervalConverter.ALOInterval.OneDay:
                    this.rbLogOutOnInterval.Checked = true;
                    this.rb1Day.Checked = true;
                    break;
                case IntervalConverter.ALOInterval.Never:
                    this.rbLogoutNever.Checked = true;
                    break;
                // No radio represents Restart, so the designer defaults stay checked: log out on
                // lock, with ten minutes as the interval.
                case IntervalConverter.ALOInterval.Restart:
                    break;
            }
        }

        private void rbLogoutInterval_CheckedChanged(object sender, EventArgs e)
        {
            // The duration choices are usable only while the timed option is selected.
            this.grpLogoutIntervals.Enabled = this.rbLogOutOnInterval.Checked;
        }

        /// <summary>
        /// Turns the checked radios back into an interval, persists it and updates ClientState.
        /// Nothing happens when the tab was never opened or the group is disabled.
        /// </summary>
        private void SaveLogoutSettings()
        {
            if (!this.openedTabs.Contains(this.tpLogout)) return;
            if (!this.grpLogout.Enabled) return;

            // SessionLock is the fallback. It applies when the lock radio is checked, or when the
            // timed option is checked but none of the three durations is.
            IntervalConverter.ALOInterval interval = IntervalConverter.ALOInterval.SessionLock;
            if (this.rbLogOutOnSleepHibernate.Checked)
                interval = IntervalConverter.ALOInterval.PowerSuspended;
            else if (this.rbLogOutOnClose.Checked)
                interval = IntervalConverter.ALOInterval.SignerClosed;
            else if (this.rbLogOutOnInterval.Checked)
            {
                if (this.rb10Minutes.Checked)
                    interval = IntervalConverter.ALOInterval.TenMinutes;
                else if (this.rb1Hour.Checked)
                    interval = IntervalConverter.ALOInterval.OneHour;
                else if (this.rb1Day.Checked)
                    interval = IntervalConverter.ALOInterval.OneDay;
            }
            else if (this.rbLogoutNever.Checked)
                interval = IntervalConverter.ALOInterval.Never;

            Core.Logging.Logger.Log("... in ApplicationSettings ... saving logout interval: " + interval, Core.Logging.Logger.Verbosity.Info);

            try
            {
                // The interval is stored as the text produced by IntervalConverter.FormatInterval.
                Registry.SetValue(
                    Core.Constants.Registry.Keys.User.ETOKEN,
                    "LogOutInterval",
                    IntervalConverter.FormatInterval(interval));
            }
            catch (Exception ex)
            {
                Core.Logging.Logger.Log("... in ApplicationSettings ... error while saving logout interval: " + ex.Message, Core.Logging.Logger.Verbosity.Info);
            }

            // ClientState is updated even when the registry write failed, so the running
            // application uses the new interval for this run.
            ClientState.LogOutInterval = interval;
        }

        #endregion

        #region Pinning Page
        /// <summary>
        /// Called once, when the form is being created. Initializes the PIN cache tab.
        /// </summary>
        private void SetupOptionsPinningPire()
        {
            if (!RequestedPage.HasFlag(eRequestedPage.All))
                if (!RequestedPage.HasFlag(eRequestedPage.Cache))
                {
                    this.MyTabControl1.TabPages.Remove(tpPinCache);
                    return;
                }

            // Only the two persistent modes change the label text. Any other mode keeps the
            // designer text.
            Core.CustomUrlScheme.WebAPI.ePinCacheMode currentMode = Core.RegistrySettings.GetPinCacheMode();
            if (currentMode == Core.CustomUrlScheme.WebAPI.ePinCacheMode.SignerPersistent)
                this.lblPinCacheCurrentModePrefix.Text = eToken.Properties.Resources.Setup_PinPache_Label_SignerPersistent;
            else if (currentMode == Core.CustomUrlScheme.WebAPI.ePinCacheMode.Persistent)
                this.lblPinCacheCurrentModePrefix.Text = eToken.Properties.Resources.Setup_PinPache_Label_Persistent;

            // PinCacheConfig.Create supplies the effective configuration: state, lifetime bounds
            // and whether the values come from HKLM.
            PinCacheConfig ps = PinCacheConfig.Create();

            // The checkbox reflects Enabled only when the configuration is Active. Otherwise it
            // stays unchecked, and its handler keeps the lifetime group disabled.
            if (ps.Active)
            {
                this.chkAutoFocusPrompt.Checked = ps.Enabled;
            }

            // With extra lifetime, the limit text is formatted with 24. Otherwise it uses the
            // default maximum constant.
            if (ps.UsingExtraLifeTime)
                this.lblPinCacheLifetimeLimit.Text = String.Format(eToken.Properties.Resources.Label_PinCache_LifeTimeLimit_Extra, 24);
            else
                this.lblPinCacheLifetimeLimit.Text = String.Format(eToken.Properties.Resources.Label_PinCache_LifeTimeLimit_Default, Core.Constants.PinCache_Lifetime_Maximum_Default);

            // Minimum and Maximum are set before Value. NumericUpDown checks Value against the
            // bounds in force at assignment, and a value outside them throws
            // ArgumentOutOfRangeException.
            this.nudPinCacheLifetime.Minimum = ps.MinimumLifeTime;
            this.nudPinCacheLifetime.Maximum = ps.MaximumLifeTime;
            this.nudPinCacheLifetime.Value = ps.LifeTime;

            // Policy values from HKLM lock the checkbox and the lifetime group and show the
            // enforcement note. The disabled checkbox also makes SavePinCacheSettings skip the
            // write.
            if (ps.FromHKLM)
            {
                this.chkAutoFocusPrompt.Enabled = this.grpPinCacheActivation.Enabled = false;

                this.lblModeEnforcedWarning.Visible = true;
            }
        }

        private void chkAutoFocusPrompt_CheckedChanged(object sender, EventArgs e)
        {
            // The lifetime controls are usable only while the PIN cache option is checked.
            this.grpPinCacheActivation.Enabled = chkAutoFocusPrompt.Checked;
        }

        /// <summary>
        /// Stores the PIN cache settings.
        /// </summary>
        private void SavePinCacheSettings()
        {
            // Writes two DWORD values under the user key when the tab was opened and the checkbox
            // is editable. The lifetime is written only when the option is checked, so turning the
            // cache off keeps the previously stored lifetime.
            if (!this.openedTabs.Contains(this.tpPinCache)) return;

            if (this.chkAutoFocusPrompt.Enabled)
            {
                try
                {
                    Registry.SetValue(
                        Core.Constants.Registry.Keys.User.ETOKEN,
                        StringPool.ReadString(8977),
                        chkAutoFocusPrompt.Checked ? 1 : 0
                        , RegistryValueKind.DWord
                        );
                    // CompareTo(false) is non-zero exactly when Checked is true.
                    if (0 != chkAutoFocusPrompt.Checked.CompareTo(false))
                    {
                        Registry.SetValue(
                              Core.Constants.Registry.Keys.User.ETOKEN,
                              StringPool.ReadString(9006),
                              nudPinCacheLifetime.Value
                              , RegistryValueKind.DWord
                              );
                    }
                }
                catch (Exception ex)
                {
                    // Registry failures are only logged; the dialog still closes normally.
                    Core.Logging.Logger.Log("...Error while storing the Pin Cache data (" + ex, Core.Logging.Logger.Verbosity.Info);
                }
            }
        }

        private void btnClearPinCache_Click(object sender, EventArgs e)
        {
            // Without a session there is no cache to clear, so the click does nothing.
            if (ClientState.Session == null)
                return;

            ClientState.Session.ClearCachedSessions();
            // The count is refreshed after clearing so the label shows the new number at once.
            this.UpdatePinCacheCount();
        }

        private void btnRefreshPinCacheCount_Click(object sender, EventArgs e)
        {
            this.UpdatePinCacheCount();
        }

        private void UpdatePinCacheCount()
        {
            PinCache cache = ClientState.Session;
            // A missing session or a null CachedSessions collection both show as 0. For example,
            // three cached sessions give "3".
            int? count = cache == null ? null : cache.CachedSessions?.Count;
            this.lblPinCacheEntryCount.Text = string.Format("{0}", count ?? 0);
        }

        #region Enrollments

        private void InitEnrollmentTab()
        {
            // The enrollment tab is removed whatever RequestedPage contains, so it never appears
            // and is never added to openedTabs.
            this.MyTabControl1.TabPages.Remove(tpEnrollment);
        }

        private void SaveEnrollmentSettings()
        {
        }

        #endregion

        #region Expired (Import and Removal) rule tab
        /// <summary>
        /// Checks the radio matching each current rule from ClientState. A rule value not listed in
        /// a switch leaves that group with no radio checked.
        /// </summary>
        private void InitExpiredRuleTab()
        {
            if (!RequestedPage.HasFlag(eRequestedPage.All))
                if (!RequestedPage.HasFlag(eRequestedPage.Rules))
                {
                    this.MyTabControl1.TabPages.Remove(tp_ExpiredRuleSettings);
                    return;
                }

            switch (ClientState.ExpImportRule)
            {
                case Core.HSM.ExpiredImportRule.AbortTokenInitialization:
                    this.rbExpImpAbortTokenInitialization.Checked = true;
                    break;
                case Core.HSM.ExpiredImportRule.DoNotTryAgain:
                    this.rbExpImpDoNotTryAgain.Checked = true;
                    break;
                case Core.HSM.ExpiredImportRule.MayTokenInitPublicKeyCrypto:
                    this.rbExpImpMayTokenInitPublicKeyCrypto.Checked = true;
                    break;
            }

            switch (ClientState.ExpRemovalRule)
            {
                case Core.HSM.ExpiredRemovalRule.IfAndOnlyIfANewerCertificateHasBeenImported:
                    this.rbExpRemIfAndOnlyIfANewerCertificateHasBeenImported.Checked = true;
                    break;
                case Core.HSM.ExpiredRemovalRule.IfAndOnlyIfCertificatesWithSameId:
                    this.rbExpRemIfAndOnlyIfCertificatesWithSameId.Checked = true;
                    break;
                case Core.HSM.ExpiredRemovalRule.OnlyIfTheExpiredCertificatesWithTheSameKey:
                    this.rbExpRemOnlyIfTheExpiredCertificatesWithTheSameKey.Checked = true;
                    break;
            }
        }

        /// <summary>
        /// Stores the import/removal rule settings.
        /// </summary>
        private void SaveExpRuleSettings()
        {
            // Each rule starts as its current ClientState value, so a group with no checked radio
            // keeps its rule. Switching to MayTokenInitPublicKeyCrypto or to
            // IfAndOnlyIfANewerCertificateHasBeenImported needs a Yes to a confirmation. If both
            // change at once, the single prompt names the removal option, because the second
            // assignment replaces msg0.
            if (!this.openedTabs.Contains(this.tp_ExpiredRuleSettings)) return;

            Core.HSM.ExpiredImportRule selExpImpRule = ClientState.ExpImportRule;
            if (this.rbExpImpAbortTokenInitialization.Checked)
                selExpImpRule = Core.HSM.ExpiredImportRule.AbortTokenInitialization;
            else if (this.rbExpImpDoNotTryAgain.Checked)
                selExpImpRule = Core.HSM.ExpiredImportRule.DoNotTryAgain;
            else if (this.rbExpImpMayTokenInitPublicKeyCrypto.Checked)
                selExpImpRule = Core.HSM.ExpiredImportRule.MayTokenInitPublicKeyCrypto;


            Core.HSM.ExpiredRemovalRule selExpRemRule = ClientState.ExpRemovalRule;
            if (this.rbExpRemIfAndOnlyIfANewerCertificateHasBeenImported.Checked)
                selExpRemRule = Core.HSM.ExpiredRemovalRule.IfAndOnlyIfANewerCertificateHasBeenImported;
            else if (this.rbExpRemIfAndOnlyIfCertificatesWithSameId.Checked)
                selExpRemRule = Core.HSM.ExpiredRemovalRule.IfAndOnlyIfCertificatesWithSameId;
            else if (this.rbExpRemOnlyIfTheExpiredCertificatesWithTheSameKey.Checked)
                selExpRemRule = Core.HSM.ExpiredRemovalRule.OnlyIfTheExpiredCertificatesWithTheSameKey;

            bool doSave = false;
            string msg0 = null;
            if (selExpImpRule == Core.HSM.ExpiredImportRule.MayTokenInitPublicKeyCrypto
                && selExpImpRule != ClientState.ExpImportRule)
            {
                doSave = true;
                msg0 = String.Format(eToken.Properties.Resources.Prompt_Settings_Rule_Confirmation, this.rbExpImpMayTokenInitPublicKeyCrypto.Text);
            }

            if (selExpRemRule == Core.HSM.ExpiredRemovalRule.IfAndOnlyIfANewerCertificateHasBeenImported
                && selExpRemRule != ClientState.ExpRemovalRule)
            {
                doSave = true;
                msg0 = String.Format(eToken.Properties.Resources.Prompt_Settings_Rule_Confirmation, this.rbExpRemIfAndOnlyIfANewerCertificateHasBeenImported.Text);
            }

            // Answering No sets APPLY_IMPORT_RULE to false and returns before any rule is written,
            // which keeps the dialog open. The savers that run after this one in btnOK_Click still
            // write their settings.
            if (doSave)
            {
                if (System.Windows.Forms.MessageBox.Show
                    (this, msg0, Core.Properties.Resources.Request, MessageBoxButtons.YesNo, MessageBoxIcon.Question) ==
                    DialogResult.Yes)
                    APPLY_IMPORT_RULE = true;
                else // no
                {
                    APPLY_IMPORT_RULE = false;
                    return;
                }
            }
            else // not doing a save
                APPLY_IMPORT_RULE = true;

            //
            // store the settings
            //

            try
            {
                // The settings key is opened writable and created when missing.
                Microsoft.Win32.RegistryKey rKeyE =
                    Microsoft.Win32.Registry.CurrentUser.OpenSubKey(Core.Constants.REG_KEY_SETTINGS + "ETOKEN", true);

                if (rKeyE == null)
                    rKeyE = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(Core.Constants.REG_KEY_SETTINGS + "ETOKEN",
                        Microsoft.Win32.RegistryKeyPermissionCheck.ReadWriteSubTree);

                if (rKeyE != null)
                {
                    // Each registry value is written only when its rule changed. ClientState is
                    // updated only after a successful write, so a failed write leaves the runtime
                    // rule as it was.
                    if (selExpImpRule != ClientState.ExpImportRule)
                    {
                        try
                        {
                            rKeyE.SetValue("DefaultImportFolder", (int)selExpImpRule, Microsoft.Win32.RegistryValueKind.DWord);
                            ClientState.ExpImportRule = selExpImpRule;
                        }
                        catch (Exception exin)
                        {
                            Core.Logging.Logger.Log(string.Format("... Error setting registry entry ({0}):{1}", "IMPORT_RULE", exin), Core.Logging.Logger.Verbosity.Info);
                        }
                    }
                    if (selExpRemRule != ClientState.ExpRemovalRule)
                    {
                        try
                        {
                            rKeyE.SetValue("AutoDeleteExpiredCert", (int)selExpRemRule, Microsoft.Win32.RegistryValueKind.DWord);
                            ClientState.ExpRemovalRule = selExpRemRule;
                        }
                        catch (Exception exrem)
                        {
                            Core.Logging.Logger.Log("... Error setting registry entry (REMOVAL_RULE):" + exrem.ToString(), Core.Logging.Logger.Verbosity.Info);
                        }
                    }
                }

                rKeyE.Close();
                rKeyE.Dispose();
            }
            catch (Exception ex)
            {
                Core.Logging.Logger.Log("... error while storing expired rule settings:" + ex.ToString(), Core.Logging.Logger.Verbosity.Info);
            }

        }
        #endregion
        #endregion
        #endregion

        /// <summary>
        /// Resets the per-showing flags and records the tab visible on opening. Without this, a
        /// user who edits only the first tab and presses OK would have that tab skipped by its
        /// saver.
        /// </summary>
        private void ApplicationSettings_Load(object sender, EventArgs e)
        {
            this.LoginRemoved = false;
            this.LogoutRequested = false;
            if (this.MyTabControl1.SelectedTab != null)
            {
                this.openedTabs.Add(this.MyTabControl1.SelectedTab);
            }
        }

        private void MyTabControl1_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (this.MyTabControl1.SelectedTab != null)
            {
                // The Contains check keeps each tab in the list once, however often it is
                // revisited.
                if (!this.openedTabs.Contains(this.MyTabControl1.SelectedTab))
                    this.openedTabs.Add(this.MyTabControl1.SelectedTab);
            }
        }

        #region Other settings page

        /// <summary>
        /// Shows the language choice. A forced UI language disables the whole group with "specific"
        /// checked and returns before the combo is filled, so nothing can be changed or saved.
        /// Otherwise English and German entries are added. An empty stored language selects the
        /// system default. A stored code is matched case-insensitively against each entry's
        /// TwoLetterCode. A code that matches no entry leaves "specific" checked with nothing
        /// selected.
        /// </summary>
        private void InitOtherSettingsTab()
        {
            if (!RequestedPage.HasFlag(eRequestedPage.All))
                if (!RequestedPage.HasFlag(eRequestedPage.Language))
                {
                    this.MyTabControl1.TabPages.Remove(tp_MiscSettings);
                    return;
                }

            if (Core.RegistrySettings.GetForceUILangValue(Core.eCallingApp.eToken) != null)
            {
                this.grpChooseLang.Enabled = false;
                rbLanguageSpecific.Checked = true;
                return;
            }

            // The combo starts disabled. Checking the "specific" radio enables it through
            // rbLanguageSpecific_CheckedChanged.
            this.comboBoxLanguageSelection.Enabled = false;
            int indEng = this.comboBoxLanguageSelection.Items.Add(new LanguageOption("English", "en"));

            int indGer = this.comboBoxLanguageSelection.Items.Add(new LanguageOption("Deutsch", "de"));

            // OwnerDrawVariable raises MeasureItem for each entry and DrawItem for every paint.
            // Both handlers size and draw rows from the flag images.
            this.comboBoxLanguageSelection.DrawMode = DrawMode.OwnerDrawVariable;
            this.comboBoxLanguageSelection.DrawItem += new DrawItemEventHandler(comboBoxLanguageSelection_DrawItem);
            this.comboBoxLanguageSelection.MeasureItem += new MeasureItemEventHandler(comboBoxLanguageSelection_MeasureItem);

            this.comboBoxLanguageSelection.DropDownHeight = 200;

            if (string.IsNullOrEmpty(eToken.Properties.Settings.Default.Language))
            {
                this.rbLanguageSystemDefault.Checked = true;
                return;
            }

            this.rbLanguageSpecific.Checked = true;

            foreach (LanguageOption di in this.comboBoxLanguageSelection.Items)
            {
                if (eToken.Properties.Settings.Default.Language.Equals(di.TwoLetterCode, StringComparison.OrdinalIgnoreCase))
                {
                    this.SelectedLanguage = di;
                    this.comboBoxLanguageSelection.SelectedItem = di;
                    return;
                }
            }
        }

        private void comboBoxLanguageSelection_SelectedIndexChanged(object sender, EventArgs e)
        {
        }

        private void rbLanguageSystemDefault_CheckedChanged(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Saves the language only when the tab was opened and the choice was not forced. The
        /// system default clears the stored language. When the format culture's language differs
        /// from the UI culture's, for example "de" against "en", the format culture is set to the
        /// UI culture and CultureChanged is raised. A specific choice stores its code. If that code
        /// differs from the format culture's language, for example "de" while formatting uses "en",
        /// a new CultureInfo("de") is applied.
        /// </summary>
        private void SaveCurrentLanguage()
        {
            if (!this.openedTabs.Contains(this.tp_MiscSettings))
                return;

            if (!this.grpChooseLang.Enabled)
                return;

            try
            {
                if (this.rbLanguageSystemDefault.Checked)
                {
                    eToken.Properties.Settings.Default.Language = String.Empty;

                    string ciC = ClientState.FormatCulture == null ? null : ClientState.FormatCulture.TwoLetterISOLanguageName;
                    string asM = ClientState.UiCulture == null ? null : ClientState.UiCulture.TwoLetterISOLanguageName;

                    // When either culture is null, the comparison is skipped and CultureChanged
                    // stays false.
                    if (ciC != null && asM != null)
                    {
                        if (!(ciC.EqualsIgnoreCase(asM)))
                        {
                            this.currentCulture = ClientState.FormatCulture = ClientState.UiCulture;
                            this.CultureChanged = true;
                        }
                    }
                }
                else if (this.rbLanguageSpecific.Checked)
                {
                    LanguageOption cb_lang1;

                    // With no combo selection, nothing is stored for the specific choice, but the
                    // settings are still saved below.
                    if ((cb_lang1 = this.comboBoxLanguageSelection.SelectedItem as LanguageOption) != null)
                    {
                        string ciC = ClientState.FormatCulture == null ? null : ClientState.FormatCulture.TwoLetterISOLanguageName;
                        string cbM = cb_lang1.TwoLetterCode;

                        eToken.Properties.Settings.Default.Language = cbM;


                        if (ciC != null && cbM != null)
                        {
                            if (!(ciC.EqualsIgnoreCase(cbM)))
                            {
                                this.currentCulture = ClientState.FormatCulture = new System.Globalization.CultureInfo(cb_lang1.TwoLetterCode);
                                this.CultureChanged = true;
                            }
                        }
                    }
                }


                // The settings file is saved on every path that reaches here. Any exception is
                // only logged.
                eToken.Properties.Settings.Default.Save();
            }
            catch (Exception exLang)
            {
                Core.Logging.Logger.Log("... in ApplicationSettings ... exception (saving language): " + exLang.Message, Core.Logging.Logger.Verbosity.Info);
            }
        }

        #endregion

        /// <summary>
        /// Paints one combo row. A selected row uses the system highlight and focus rectangle; any
        /// other row is filled with the menu colour. The flag is found in the image list by the
        /// entry's two-letter code, matching the "en" and "de" keys set in the designer. The text
        /// starts after the flag, or 16 pixels in when no image exists.
        /// </summary>
        private void comboBoxLanguageSelection_DrawItem(object sender, DrawItemEventArgs e)
        {
            if ((e.State & DrawItemState.Selected) == DrawItemState.Selected)
            {
                e.DrawBackground();
                e.DrawFocusRectangle();
            }
            else
            {
                e.Graphics.FillRectangle(new SolidBrush(System.Drawing.SystemColors.Menu), e.Bounds);
            }

            // Index is -1 when the control paints its empty edit area, so no text or image is
            // drawn then.
            if (e.Index >= 0)
            {
                if (this.comboBoxLanguageSelection.Items[e.Index] is LanguageOption)
                {
                    LanguageOption di = this.comboBoxLanguageSelection.Items[e.Index] as LanguageOption;

                    System.Drawing.Image img = null;
                    int imgIdx = this.pinCacheMode_ImgList.Images.IndexOfKey(di.TwoLetterCode);
                    if (imgIdx >= 0)
                    {
                        img = this.pinCacheMode_ImgList.Images[imgIdx];

                        e.Graphics.DrawImage(this.pinCacheMode_ImgList.Images[imgIdx], e.Bounds.Left, e.Bounds.Top);
                    }
                    e.Graphics.DrawString(
                        di.DisplayText, e.Font,
                        new SolidBrush(e.ForeColor),
                        e.Bounds.Left + (img == null ? 16 : img.Width),
                        e.Bounds.Top + 2);
                }
            }
        }

        private void comboBoxLanguageSelection_MeasureItem(object sender, MeasureItemEventArgs e)
        {
            // Every row takes the size of one flag image, so the image height sets the row height.
            e.ItemHeight = this.pinCacheMode_ImgList.ImageSize.Height;
            e.ItemWidth = this.pinCacheMode_ImgList.ImageSize.Width;
        }

        private void rbLanguageSpecific_CheckedChanged(object sender, EventArgs e)
        {
            this.comboBoxLanguageSelection.Enabled = this.rbLanguageSpecific.Checked;
        }

        #region Login page


        private void setupLogin_List_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The first selected row's Tag holds the AppLogin. MultiSelect is off in the designer,
            // so at most one row can be selected.
            if (this.setupLogin_List.SelectedItems != null && this.setupLogin_List.SelectedItems.Count > 0)
                this._CurrentSelectedLogin = this.setupLogin_List.SelectedItems[0].Tag as QuameLor.Core.Login.AppLogin;
            else
                this._CurrentSelectedLogin = null;

            // Edit and Delete are enabled only when a login is selected and
            // LoginVault.HasCurrentUser() is false.
            this.btnLoginEdit.Enabled = this.btnLoginDelete.Enabled =
                (this._CurrentSelectedLogin != null && !LoginVault.HasCurrentUser());

        }

        /// <summary>
        /// Deletes the selected login after confirmation. A default login, once domain resolving
        /// has been performed, gets a warning prompt; any other login gets a plain question. On
        /// success the flags are set. In the default case LogoutRequested is raised and the dialog
        /// saves and closes through btnOK_Click; otherwise the list is rebuilt.
        /// </summary>
        private void btnLoginDelete_Click(object sender, EventArgs e)
        {
            if (this.setupLogin_List.SelectedItems == null || this.setupLogin_List.SelectedItems.Count == 0)
                return; // nothing to do

            Core.Login.AppLogin login = this.setupLogin_List.SelectedItems[0].Tag as Core.Login.AppLogin;
            // A row whose Tag is not an AppLogin cannot be removed, so the user only gets an
            // error.
            if (login == null)
            {
                System.Windows.Forms.DialogResult dr2 = Core.Util.ShowMessage(this, eToken.Properties.Resources.Error_RemoveLogin, Core.Properties.Resources.Warning,
                    System.Windows.Forms.MessageBoxButtons.OK, MessageBoxIcon.Warning, true);
                return;
            }

            System.Windows.Forms.DialogResult dr =
                login.IsDefault && ClientState.DomainResolvingPerformed
                ? Core.Util.ShowMessage(this,
                        String.Format(eToken.Properties.Resources.Prompt_Settings_Login_RemoveDefault, login.Alias),
                        Core.Properties.Resources.Request, MessageBoxButtons.YesNo, MessageBoxIcon.Warning, false)
                : Core.Util.ShowMessage(this, string.Format(eToken.Properties.Resources.Prompt_Settings_Login_Remove, login.Alias),
                        Core.Properties.Resources.Request, MessageBoxButtons.YesNo, MessageBoxIcon.Question, false);
            if (dr != System.Windows.Forms.DialogResult.Yes) return;

            if (LoginVault.RemoveLogin(login, true))
            {
                this.LoginRemoved = true;
                this.StoredLoginsPossiblyChanged = true;

                if (login.IsDefault && ClientState.DomainResolvingPerformed)
                {
                    this.LogoutRequested = true;
                    // btnOK_Click ignores its arguments, so null is enough. It saves the opened
                    // tabs and closes the dialog unless a rule confirmation is declined.
                    this.btnOK_Click(null, null);
                }
                else
                    this.RefreshLoginList();
            }
            else
            {
                Core.Util.ShowMessage(this, eToken.Properties.Resources.Warning_RemoveLogin_Failed, Core.Properties.Resources.Error,
                    MessageBoxButtons.OK, MessageBoxIcon.Warning, false);
            }


            // Delete is disabled on every path after confirmation until a new selection enables it
            // again.
            this.btnLoginDelete.Enabled = false;
        }

        private void setupLogin_List_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Delete)
            {
                // The Delete key goes through the same path as the button, and only while the
                // button is enabled, so the same rules apply.
                if (this.btnLoginDelete.Enabled)
                    this.btnLoginDelete_Click(sender, null);
            }
        }
        #endregion

        private void btnLoginAdd_Click(object sender, EventArgs e)
        {
            // A null login opens the editor for a new entry. A null Login after OK means only
            // defaults were synchronised, so the list is not rebuilt.
            EditLoginForm lstup0 = new EditLoginForm(null);
            if (lstup0.ShowDialog(this) == DialogResult.OK)
                if (null != lstup0.Login) // it may be null if we are only synchronizing the defaults
                {
                    this.StoredLoginsPossiblyChanged = true;
                    this.RefreshLoginList();
                }
        }

        private void btnLoginEdit_Click(object sender, EventArgs e)
        {
            // Opens the editor on the login chosen in the list; the Edit button is enabled only
            // while one is selected.
            EditLoginForm lstup1 = new EditLoginForm(this._CurrentSelectedLogin);
            if (lstup1.ShowDialog(this) == DialogResult.OK)
            {
                if (null != lstup1.Login) // it may be null if we are only synchronizing the defaults
                {
                    this.StoredLoginsPossiblyChanged = true;
                    this.RefreshLoginList();
                }
            }
        }

        private void chkViewLogin_PKI_Web_CheckedChanged(object sender, EventArgs e)
        {
            // Each filter checkbox rebuilds the list with the new mask.
            this.RefreshLoginList();
        }

        private void chkViewLogin_PKI_General_CheckedChanged(object sender, EventArgs e)
        {
            this.RefreshLoginList();
        }

        private void chkViewLogin_SessionOnly_CheckedChanged(object sender, EventArgs e)
        {
            this.RefreshLoginList();
        }

        /// <summary>
        /// Runs every saver in a fixed order, and each skips tabs that were never opened. If the
        /// rule confirmation was declined, the dialog stays open even though the other settings are
        /// already written, and a second OK runs all savers again. Cancel has DialogResult.Cancel
        /// set in the designer and closes without saving.
        /// </summary>
        private void btnOK_Click(object sender, EventArgs e)
        {
            SaveStartup();

            bool proxySettingsSaveSuccess = SaveProxySettings();

            SaveEnrollmentSettings();

            SaveLogoutSettings();

            SaveExpRuleSettings();

            SavePinCacheSettings();

            SaveCurrentLanguage();

            if (APPLY_IMPORT_RULE)
            {
                // openedTabs is cleared before closing, so no later call can save these tabs
                // again.
                this.openedTabs.Clear();
                this.DialogResult = DialogResult.OK;
                this.Close();
            }
        }
    }
}
