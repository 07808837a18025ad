namespace App
{
    using System;
    using System.Windows.Forms;

    public partial class SettingsDialog
    {
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SettingsDialog));
            this.pinCacheMode_ImgList = new System.Windows.Forms.ImageList(this.components);
            this.ToolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.btnResetProxy = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.btnOK = new System.Windows.Forms.Button();
            this.MyTabControl1 = new QuameLor.Core.Widgets.MyTabControl();
            this.tpGeneral = new System.Windows.Forms.TabPage();
            this.fptThruMsgOptions = new System.Windows.Forms.FlowLayoutPanel();
            this.chkLogging = new System.Windows.Forms.CheckBox();
            this.chkSuppressPromptForNoNewCertificates = new System.Windows.Forms.CheckBox();
            this.grpStartup = new System.Windows.Forms.GroupBox();
            this.chkStartAppWithWindows = new System.Windows.Forms.CheckBox();
            this.chkNotifyAlreadyRunning = new System.Windows.Forms.CheckBox();
            this.chkAutoLogin = new System.Windows.Forms.CheckBox();
            this.tpGeneral_Proxy = new System.Windows.Forms.TabPage();
            this.lblCompatibilityModeWarning = new System.Windows.Forms.Label();
            this.chkCompatibilityMode = new System.Windows.Forms.CheckBox();
            this.grpProxyCredentials = new System.Windows.Forms.GroupBox();
            this.tbxProxyPassword = new System.Windows.Forms.TextBox();
            this.lblProxyPassword = new System.Windows.Forms.Label();
            this.tbxProxyUsername = new System.Windows.Forms.TextBox();
            this.lblProxyUsername = new System.Windows.Forms.Label();
            this.lblProxyURLHint = new System.Windows.Forms.Label();
            this.tbxProxyURL = new System.Windows.Forms.TextBox();
            this.lblProxyURL = new System.Windows.Forms.Label();
            this.rbProxy = new System.Windows.Forms.RadioButton();
            this.grpProxyOptions = new System.Windows.Forms.GroupBox();
            this.tbxProxySystemBypass = new System.Windows.Forms.TextBox();
            this.lblProxySystemBypass = new System.Windows.Forms.Label();
            this.tbxProxySystemPassword = new System.Windows.Forms.TextBox();
            this.lblProxySystemPassword = new System.Windows.Forms.Label();
            this.tbxProxySystemUsername = new System.Windows.Forms.TextBox();
            this.lblProxySystemUsername = new System.Windows.Forms.Label();
            this.lblProxyDetected = new System.Windows.Forms.Label();
            this.rbProxySystem = new System.Windows.Forms.RadioButton();
            this.rbProxyNone = new System.Windows.Forms.RadioButton();
            this.tpLogins = new System.Windows.Forms.TabPage();
            this.flpViewMyLoginsOptions = new System.Windows.Forms.FlowLayoutPanel();
            this.lblViewLoginVersion = new System.Windows.Forms.Label();
            this.chkViewLogin_PKI_Web = new System.Windows.Forms.CheckBox();
            this.chkViewLogin_PKI_General = new System.Windows.Forms.CheckBox();
            this.chkViewLogin_SessionOnly = new System.Windows.Forms.CheckBox();
            this.btnLoginEdit = new System.Windows.Forms.Button();
            this.btnLoginAdd = new System.Windows.Forms.Button();
            this.btnLoginDelete = new System.Windows.Forms.Button();
            this.setupLogin_List = new System.Windows.Forms.ListView();
            this.setupLogin_LoginName = new System.Windows.Forms.ColumnHeader();
            this.setupLogin_AutoLogin = new System.Windows.Forms.ColumnHeader();
            this.setupLogin_Hostname = new System.Windows.Forms.ColumnHeader();
            this.setupLogin_Username = new System.Windows.Forms.ColumnHeader();
            this.tpEnrollment = new System.Windows.Forms.TabPage();
            this.lblEnrollmentVersionWarning = new System.Windows.Forms.Label();
            this.grpEnrollment = new System.Windows.Forms.GroupBox();
            this.EnrollmentOptionLocal = new System.Windows.Forms.RadioButton();
            this.EnrollmentOptionPKI = new System.Windows.Forms.RadioButton();
            this.EnrollmentOptionManual = new System.Windows.Forms.RadioButton();
            this.EnrollmentOptionNone = new System.Windows.Forms.RadioButton();
            this.tp_ExpiredRuleSettings = new System.Windows.Forms.TabPage();
            this.gbExpRemovalRule = new System.Windows.Forms.GroupBox();
            this.rbExpRemOnlyIfTheExpiredCertificatesWithTheSameKey = new System.Windows.Forms.RadioButton();
            this.rbExpRemIfAndOnlyIfCertificatesWithSameId = new System.Windows.Forms.RadioButton();
            this.rbExpRemIfAndOnlyIfANewerCertificateHasBeenImported = new System.Windows.Forms.RadioButton();
            this.grpExpImportRule = new System.Windows.Forms.GroupBox();
            this.rbExpImpMayTokenInitPublicKeyCrypto = new System.Windows.Forms.RadioButton();
            this.rbExpImpDoNotTryAgain = new System.Windows.Forms.RadioButton();
            this.rbExpImpAbortTokenInitialization = new System.Windows.Forms.RadioButton();
            this.tpLogout = new System.Windows.Forms.TabPage();
            this.grpLogout = new System.Windows.Forms.GroupBox();
            this.rbLogOutOnClose = new System.Windows.Forms.RadioButton();
            this.rbLogOutOnInterval = new System.Windows.Forms.RadioButton();
            this.rbLogoutNever = new System.Windows.Forms.RadioButton();
            this.grpLogoutIntervals = new System.Windows.Forms.GroupBox();
            this.rb1Day = new System.Windows.Forms.RadioButton();
            this.rb10Minutes = new System.Windows.Forms.RadioButton();
            this.rb1Hour = new System.Windows.Forms.RadioButton();
            this.rbLogOutOnSleepHibernate = new System.Windows.Forms.RadioButton();
            this.rbLogOutOnLock = new System.Windows.Forms.RadioButton();
            this.tpPinCache = new System.Windows.Forms.TabPage();
            this.grpPinCacheAdvanced = new System.Windows.Forms.GroupBox();
            this.btnRefreshPinCacheCount = new System.Windows.Forms.Button();
            this.lblPinCacheEntryCount = new System.Windows.Forms.Label();
            this.btnClearPinCache = new System.Windows.Forms.Button();
            this.flpPinCacheModeGroup = new System.Windows.Forms.FlowLayoutPanel();
            this.lblPinCacheCurrentModePrefix = new System.Windows.Forms.Label();
            this.lblPinCacheLifetimeLimit = new System.Windows.Forms.Label();
            this.lblModeEnforcedWarning = new System.Windows.Forms.Label();
            this.chkAutoFocusPrompt = new System.Windows.Forms.CheckBox();
            this.grpPinCacheActivation = new System.Windows.Forms.GroupBox();
            this.lblPinLifetimeLongWarning = new System.Windows.Forms.Label();
            this.lblPinCacheLifetime = new System.Windows.Forms.Label();
            this.nudPinCacheLifetime = new System.Windows.Forms.NumericUpDown();
            this.tp_MiscSettings = new System.Windows.Forms.TabPage();
            this.grpChooseLang = new System.Windows.Forms.GroupBox();
            this.comboBoxLanguageSelection = new System.Windows.Forms.ComboBox();
            this.rbLanguageSpecific = new System.Windows.Forms.RadioButton();
            this.rbLanguageSystemDefault = new System.Windows.Forms.RadioButton();
            this.MyTabControl1.SuspendLayout();
            this.tpGeneral.SuspendLayout();
            this.fptThruMsgOptions.SuspendLayout();
            this.grpStartup.SuspendLayout();
            this.tpGeneral_Proxy.SuspendLayout();
            this.grpProxyCredentials.SuspendLayout();
            this.grpProxyOptions.SuspendLayout();
            this.tpLogins.SuspendLayout();
            this.flpViewMyLoginsOptions.SuspendLayout();
            this.tpEnrollment.SuspendLayout();
            this.grpEnrollment.SuspendLayout();
            this.tp_ExpiredRuleSettings.SuspendLayout();
            this.gbExpRemovalRule.SuspendLayout();
            this.grpExpImportRule.SuspendLayout();
            this.tpLogout.SuspendLayout();
            this.grpLogout.SuspendLayout();
            this.grpLogoutIntervals.SuspendLayout();
            this.tpPinCache.SuspendLayout();
            this.grpPinCacheAdvanced.SuspendLayout();
            this.flpPinCacheModeGroup.SuspendLayout();
            this.grpPinCacheActivation.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nudPinCacheLifetime)).BeginInit();
            this.tp_MiscSettings.SuspendLayout();
            this.grpChooseLang.SuspendLayout();
            this.SuspendLayout();
            //
            // pinCacheMode_ImgList
            //
            this.pinCacheMode_ImgList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("pinCacheMode_ImgList.ImageStream")));
            this.pinCacheMode_ImgList.TransparentColor = System.Drawing.Color.Transparent;
            this.pinCacheMode_ImgList.Images.SetKeyName(0, "en");
            this.pinCacheMode_ImgList.Images.SetKeyName(1, "de");
            //
            // btnResetProxy
            //
            resources.ApplyResources(this.btnResetProxy, "btnResetProxy");
            this.btnResetProxy.Name = "btnResetProxy";
            this.ToolTip1.SetToolTip(this.btnResetProxy, resources.GetString("btnResetProxy.ToolTip"));
            this.btnResetProxy.UseVisualStyleBackColor = true;
            this.btnResetProxy.Click += new System.EventHandler(this.btnResetProxy_Click);
            //
            // btnCancel
            //
            resources.ApplyResources(this.btnCancel, "btnCancel");
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Name = "btnCancel";
            this.ToolTip1.SetToolTip(this.btnCancel, resources.GetString("btnCancel.ToolTip"));
            this.btnCancel.UseVisualStyleBackColor = true;
            //
            // btnOK
            //
            resources.ApplyResources(this.btnOK, "btnOK");
            this.btnOK.Name = "btnOK";
            this.ToolTip1.SetToolTip(this.btnOK, resources.GetString("btnOK.ToolTip"));
            this.btnOK.UseVisualStyleBackColor = true;
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            //
            // MyTabControl1
            //
            resources.ApplyResources(this.MyTabControl1, "MyTabControl1");
            this.MyTabControl1.Controls.Add(this.tpGeneral);
            this.MyTabControl1.Controls.Add(this.tpGeneral_Proxy);
            this.MyTabControl1.Controls.Add(this.tpLogins);
            this.MyTabControl1.Controls.Add(this.tpEnrollment);
            this.MyTabControl1.Controls.Add(this.tp_ExpiredRuleSettings);
            this.MyTabControl1.Controls.Add(this.tpLogout);
            this.MyTabControl1.Controls.Add(this.tpPinCache);
            this.MyTabControl1.Controls.Add(this.tp_MiscSettings);
            this.MyTabControl1.Name = "MyTabControl1";
            this.MyTabControl1.SelectedIndex = 0;
            this.ToolTip1.SetToolTip(this.MyTabControl1, resources.GetString("MyTabControl1.ToolTip"));
            this.MyTabControl1.SelectedIndexChanged += new System.EventHandler(this.MyTabControl1_SelectedIndexChanged);
            // 
            // tpGeneral
            // 
            resources.ApplyResources(this.tpGeneral, "tpGeneral");
            this.tpGeneral.AccessibleRole = System.Windows.Forms.AccessibleRole.PageTab;
            this.tpGeneral.BackColor = System.Drawing.SystemColors.Control;
            this.tpGeneral.Controls.Add(this.fptThruMsgOptions);
            this.tpGeneral.Controls.Add(this.grpStartup);
            this.tpGeneral.Name = "tpGeneral";
            this.ToolTip1.SetToolTip(this.tpGeneral, resources.GetString("tpGeneral.ToolTip"));
            //
            // fptThruMsgOptions
            //
            resources.ApplyResources(this.fptThruMsgOptions, "fptThruMsgOptions");
            this.fptThruMsgOptions.Controls.Add(this.chkLogging);
            this.fptThruMsgOptions.Controls.Add(this.chkSuppressPromptForNoNewCertificates);
            this.fptThruMsgOptions.Name = "fptThruMsgOptions";
            this.ToolTip1.SetToolTip(this.fptThruMsgOptions, resources.GetString("fptThruMsgOptions.ToolTip"));
            //
            // chkLogging
            //
            resources.ApplyResources(this.chkLogging, "chkLogging");
            this.chkLogging.Name = "chkLogging";
            this.ToolTip1.SetToolTip(this.chkLogging, resources.GetString("chkLogging.ToolTip"));
            this.chkLogging.UseVisualStyleBackColor = true;
            //
            // chkSuppressPromptForNoNewCertificates
            //
            resources.ApplyResources(this.chkSuppressPromptForNoNewCertificates, "chkSuppressPromptForNoNewCertificates");
            this.chkSuppressPromptForNoNewCertificates.Name = "chkSuppressPromptForNoNewCertificates";
            this.ToolTip1.SetToolTip(this.chkSuppressPromptForNoNewCertificates, resources.GetString("chkSuppressPromptForNoNewCertificates.ToolTip"));
            this.chkSuppressPromptForNoNewCertificates.UseVisualStyleBackColor = true;
            //
            // grpStartup
            //
            resources.ApplyResources(this.grpStartup, "grpStartup");
            this.grpStartup.Controls.Add(this.chkStartAppWithWindows);
            this.grpStartup.Controls.Add(this.chkNotifyAlreadyRunning);
            this.grpStartup.Controls.Add(this.chkAutoLogin);
            this.grpStartup.Name = "grpStartup";
            this.grpStartup.TabStop = false;
            this.ToolTip1.SetToolTip(this.grpStartup, resources.GetString("grpStartup.ToolTip"));
            //
            // chkStartAppWithWindows
            //
            resources.ApplyResources(this.chkStartAppWithWindows, "chkStartAppWithWindows");
            this.chkStartAppWithWindows.Name = "chkStartAppWithWindows";
            this.ToolTip1.SetToolTip(this.chkStartAppWithWindows, resources.GetString("chkStartAppWithWindows.ToolTip"));
            this.chkStartAppWithWindows.UseVisualStyleBackColor = true;
            //
            // chkNotifyAlreadyRunning
            //
            resources.ApplyResources(this.chkNotifyAlreadyRunning, "chkNotifyAlreadyRunning");
            this.chkNotifyAlreadyRunning.Name = "chkNotifyAlreadyRunning";
            this.ToolTip1.SetToolTip(this.chkNotifyAlreadyRunning, resources.GetString("chkNotifyAlreadyRunning.ToolTip"));
            this.chkNotifyAlreadyRunning.UseVisualStyleBackColor = true;
            //
            // chkAutoLogin
            //
            resources.ApplyResources(this.chkAutoLogin, "chkAutoLogin");
            this.chkAutoLogin.Name = "chkAutoLogin";
            this.ToolTip1.SetToolTip(this.chkAutoLogin, resources.GetString("chkAutoLogin.ToolTip"));
            this.chkAutoLogin.UseVisualStyleBackColor = true;
            //
            // tpGeneral_Proxy
            //
            resources.ApplyResources(this.tpGeneral_Proxy, "tpGeneral_Proxy");
            this.tpGeneral_Proxy.BackColor = System.Drawing.SystemColors.Control;
            this.tpGeneral_Proxy.Controls.Add(this.btnResetProxy);
            this.tpGeneral_Proxy.Controls.Add(this.lblCompatibilityModeWarning);
            this.tpGeneral_Proxy.Controls.Add(this.chkCompatibilityMode);
            this.tpGeneral_Proxy.Controls.Add(this.grpProxyCredentials);
            this.tpGeneral_Proxy.Controls.Add(this.rbProxy);
            this.tpGeneral_Proxy.Controls.Add(this.grpProxyOptions);
            this.tpGeneral_Proxy.Controls.Add(this.rbProxySystem);
            this.tpGeneral_Proxy.Controls.Add(this.rbProxyNone);
            this.tpGeneral_Proxy.Name = "tpGeneral_Proxy";
            this.ToolTip1.SetToolTip(this.tpGeneral_Proxy, resources.GetString("tpGeneral_Proxy.ToolTip"));
            //
            // lblCompatibilityModeWarning
            //
            resources.ApplyResources(this.lblCompatibilityModeWarning, "lblCompatibilityModeWarning");
            this.lblCompatibilityModeWarning.Name = "lblCompatibilityModeWarning";
            this.ToolTip1.SetToolTip(this.lblCompatibilityModeWarning, resources.GetString("lblCompatibilityModeWarning.ToolTip"));
            //
            // chkCompatibilityMode
            //
            resources.ApplyResources(this.chkCompatibilityMode, "chkCompatibilityMode");
            this.chkCompatibilityMode.Name = "chkCompatibilityMode";
            this.ToolTip1.SetToolTip(this.chkCompatibilityMode, resources.GetString("chkCompatibilityMode.ToolTip"));
            this.chkCompatibilityMode.UseVisualStyleBackColor = true;
            this.chkCompatibilityMode.CheckedChanged += new System.EventHandler(this.chkCompatibilityMode_CheckedChanged);
            //
            // grpProxyCredentials
            //
            resources.ApplyResources(this.grpProxyCredentials, "grpProxyCredentials");
            this.grpProxyCredentials.Controls.Add(this.tbxProxyPassword);
            this.grpProxyCredentials.Controls.Add(this.lblProxyPassword);
            this.grpProxyCredentials.Controls.Add(this.tbxProxyUsername);
            this.grpProxyCredentials.Controls.Add(this.lblProxyUsername);
            this.grpProxyCredentials.Controls.Add(this.lblProxyURLHint);
            this.grpProxyCredentials.Controls.Add(this.tbxProxyURL);
            this.grpProxyCredentials.Controls.Add(this.lblProxyURL);
            this.grpProxyCredentials.Name = "grpProxyCredentials";
            this.grpProxyCredentials.TabStop = false;
            this.ToolTip1.SetToolTip(this.grpProxyCredentials, resources.GetString("grpProxyCredentials.ToolTip"));
            //
            // tbxProxyPassword
            //
            resources.ApplyResources(this.tbxProxyPassword, "tbxProxyPassword");
            this.tbxProxyPassword.Name = "tbxProxyPassword";
            this.ToolTip1.SetToolTip(this.tbxProxyPassword, resources.GetString("tbxProxyPassword.ToolTip"));
            this.tbxProxyPassword.UseSystemPasswordChar = true;
            //
            // lblProxyPassword
            //
            resources.ApplyResources(this.lblProxyPassword, "lblProxyPassword");
            this.lblProxyPassword.Name = "lblProxyPassword";
            this.ToolTip1.SetToolTip(this.lblProxyPassword, resources.GetString("lblProxyPassword.ToolTip"));
            //
            // tbxProxyUsername
            //
            resources.ApplyResources(this.tbxProxyUsername, "tbxProxyUsername");
            this.tbxProxyUsername.Name = "tbxProxyUsername";
            this.ToolTip1.SetToolTip(this.tbxProxyUsername, resources.GetString("tbxProxyUsername.ToolTip"));
            //
            // lblProxyUsername
            //
            resources.ApplyResources(this.lblProxyUsername, "lblProxyUsername");
            this.lblProxyUsername.Name = "lblProxyUsername";
            this.ToolTip1.SetToolTip(this.lblProxyUsername, resources.GetString("lblProxyUsername.ToolTip"));
            //
            // lblProxyURLHint
            //
            resources.ApplyResources(this.lblProxyURLHint, "lblProxyURLHint");
            this.lblProxyURLHint.ForeColor = System.Drawing.SystemColors.ControlDarkDark;
            this.lblProxyURLHint.Name = "lblProxyURLHint";
            this.ToolTip1.SetToolTip(this.lblProxyURLHint, resources.GetString("lblProxyURLHint.ToolTip"));
            //
            // tbxProxyURL
            //
            resources.ApplyResources(this.tbxProxyURL, "tbxProxyURL");
            this.tbxProxyURL.Name = "tbxProxyURL";
            this.ToolTip1.SetToolTip(this.tbxProxyURL, resources.GetString("tbxProxyURL.ToolTip"));
            //
            // lblProxyURL
            //
            resources.ApplyResources(this.lblProxyURL, "lblProxyURL");
            this.lblProxyURL.Name = "lblProxyURL";
            this.ToolTip1.SetToolTip(this.lblProxyURL, resources.GetString("lblProxyURL.ToolTip"));
            //
            // rbProxy
            //
            resources.ApplyResources(this.rbProxy, "rbProxy");
            this.rbProxy.Name = "rbProxy";
            this.ToolTip1.SetToolTip(this.rbProxy, resources.GetString("rbProxy.ToolTip"));
            this.rbProxy.UseVisualStyleBackColor = true;
            this.rbProxy.CheckedChanged += new System.EventHandler(this.rbProxy_CheckedChanged);
            //
            // grpProxyOptions
            //
            resources.ApplyResources(this.grpProxyOptions, "grpProxyOptions");
            this.grpProxyOptions.Controls.Add(this.tbxProxySystemBypass);
            this.grpProxyOptions.Controls.Add(this.lblProxySystemBypass);
            this.grpProxyOptions.Controls.Add(this.tbxProxySystemPassword);
            this.grpProxyOptions.Controls.Add(this.lblProxySystemPassword);
            this.grpProxyOptions.Controls.Add(this.tbxProxySystemUsername);
            this.grpProxyOptions.Controls.Add(this.lblProxySystemUsername);
            this.grpProxyOptions.Controls.Add(this.lblProxyDetected);
            this.grpProxyOptions.Name = "grpProxyOptions";
            this.grpProxyOptions.TabStop = false;
            this.ToolTip1.SetToolTip(this.grpProxyOptions, resources.GetString("grpProxyOptions.ToolTip"));
            //
            // tbxProxySystemBypass
            //
            resources.ApplyResources(this.tbxProxySystemBypass, "tbxProxySystemBypass");
            this.tbxProxySystemBypass.Name = "tbxProxySystemBypass";
            this.tbxProxySystemBypass.ReadOnly = true;
            this.ToolTip1.SetToolTip(this.tbxProxySystemBypass, resources.GetString("tbxProxySystemBypass.ToolTip"));
            //
            // lblProxySystemBypass
            //
            resources.ApplyResources(this.lblProxySystemBypass, "lblProxySystemBypass");
            this.lblProxySystemBypass.Name = "lblProxySystemBypass";
            this.ToolTip1.SetToolTip(this.lblProxySystemBypass, resources.GetString("lblProxySystemBypass.ToolTip"));
            //
            // tbxProxySystemPassword
            //
            resources.ApplyResources(this.tbxProxySystemPassword, "tbxProxySystemPassword");
            this.tbxProxySystemPassword.Name = "tbxProxySystemPassword";
            this.ToolTip1.SetToolTip(this.tbxProxySystemPassword, resources.GetString("tbxProxySystemPassword.ToolTip"));
            this.tbxProxySystemPassword.UseSystemPasswordChar = true;
            //
            // lblProxySystemPassword
            //
            resources.ApplyResources(this.lblProxySystemPassword, "lblProxySystemPassword");
            this.lblProxySystemPassword.Name = "lblProxySystemPassword";
            this.ToolTip1.SetToolTip(this.lblProxySystemPassword, resources.GetString("lblProxySystemPassword.ToolTip"));
            //
            // tbxProxySystemUsername
            //
            resources.ApplyResources(this.tbxProxySystemUsername, "tbxProxySystemUsername");
            this.tbxProxySystemUsername.Name = "tbxProxySystemUsername";
            this.ToolTip1.SetToolTip(this.tbxProxySystemUsername, resources.GetString("tbxProxySystemUsername.ToolTip"));
            //
            // lblProxySystemUsername
            //
            resources.ApplyResources(this.lblProxySystemUsername, "lblProxySystemUsername");
            this.lblProxySystemUsername.Name = "lblProxySystemUsername";
            this.ToolTip1.SetToolTip(this.lblProxySystemUsername, resources.GetString("lblProxySystemUsername.ToolTip"));
            //
            // lblProxyDetected
            //
            resources.ApplyResources(this.lblProxyDetected, "lblProxyDetected");
            this.lblProxyDetected.Name = "lblProxyDetected";
            this.ToolTip1.SetToolTip(this.lblProxyDetected, resources.GetString("lblProxyDetected.ToolTip"));
            //
            // rbProxySystem
            //
            resources.ApplyResources(this.rbProxySystem, "rbProxySystem");
            this.rbProxySystem.Name = "rbProxySystem";
            this.ToolTip1.SetToolTip(this.rbProxySystem, resources.GetString("rbProxySystem.ToolTip"));
            this.rbProxySystem.UseVisualStyleBackColor = true;
            this.rbProxySystem.CheckedChanged += new System.EventHandler(this.rbProxySystem_CheckedChanged);
            //
            // rbProxyNone
            //
            resources.ApplyResources(this.rbProxyNone, "rbProxyNone");
            this.rbProxyNone.Checked = true;
            this.rbProxyNone.Name = "rbProxyNone";
            this.rbProxyNone.TabStop = true;
            this.ToolTip1.SetToolTip(this.rbProxyNone, resources.GetString("rbProxyNone.ToolTip"));
            this.rbProxyNone.UseVisualStyleBackColor = true;
            this.rbProxyNone.CheckedChanged += new System.EventHandler(this.rbProxyNone_CheckedChanged);
            //
            // tpLogins
            //
            resources.ApplyResources(this.tpLogins, "tpLogins");
            this.tpLogins.AccessibleRole = System.Windows.Forms.AccessibleRole.PageTab;
            this.tpLogins.BackColor = System.Drawing.SystemColors.Control;
            this.tpLogins.Controls.Add(this.flpViewMyLoginsOptions);
            this.tpLogins.Controls.Add(this.btnLoginEdit);
            this.tpLogins.Controls.Add(this.btnLoginAdd);
            this.tpLogins.Controls.Add(this.btnLoginDelete);
            this.tpLogins.Controls.Add(this.setupLogin_List);
            this.tpLogins.Name = "tpLogins";
            this.ToolTip1.SetToolTip(this.tpLogins, resources.GetString("tpLogins.ToolTip"));
            //
            // flpViewMyLoginsOptions
            //
            resources.ApplyResources(this.flpViewMyLoginsOptions, "flpViewMyLoginsOptions");
            this.flpViewMyLoginsOptions.Controls.Add(this.lblViewLoginVersion);
            this.flpViewMyLoginsOptions.Controls.Add(this.chkViewLogin_PKI_Web);
            this.flpViewMyLoginsOptions.Controls.Add(this.chkViewLogin_PKI_General);
            this.flpViewMyLoginsOptions.Controls.Add(this.chkViewLogin_SessionOnly);
            this.flpViewMyLoginsOptions.Name = "flpViewMyLoginsOptions";
            this.ToolTip1.SetToolTip(this.flpViewMyLoginsOptions, resources.GetString("flpViewMyLoginsOptions.ToolTip"));
            //
            // lblViewLoginVersion
            //
            resources.ApplyResources(this.lblViewLoginVersion, "lblViewLoginVersion");
            this.lblViewLoginVersion.Name = "lblViewLoginVersion";
            this.ToolTip1.SetToolTip(this.lblViewLoginVersion, resources.GetString("lblViewLoginVersion.ToolTip"));
            //
            // chkViewLogin_PKI_Web
            //
            resources.ApplyResources(this.chkViewLogin_PKI_Web, "chkViewLogin_PKI_Web");
            this.chkViewLogin_PKI_Web.Checked = true;
            this.chkViewLogin_PKI_Web.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chkViewLogin_PKI_Web.Name = "chkViewLogin_PKI_Web";
            this.ToolTip1.SetToolTip(this.chkViewLogin_PKI_Web, resources.GetString("chkViewLogin_PKI_Web.ToolTip"));
            this.chkViewLogin_PKI_Web.UseVisualStyleBackColor = true;
            this.chkViewLogin_PKI_Web.CheckedChanged += new System.EventHandler(this.chkViewLogin_PKI_Web_CheckedChanged);
            //
            // chkViewLogin_PKI_General
            //
            resources.ApplyResources(this.chkViewLogin_PKI_General, "chkViewLogin_PKI_General");
            this.chkViewLogin_PKI_General.Checked = true;
            this.chkViewLogin_PKI_General.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chkViewLogin_PKI_General.Name = "chkViewLogin_PKI_General";
            this.ToolTip1.SetToolTip(this.chkViewLogin_PKI_General, resources.GetString("chkViewLogin_PKI_General.ToolTip"));
            this.chkViewLogin_PKI_General.UseVisualStyleBackColor = true;
            this.chkViewLogin_PKI_General.CheckedChanged += new System.EventHandler(this.chkViewLogin_PKI_General_CheckedChanged);
            //
            // chkViewLogin_SessionOnly
            //
            resources.ApplyResources(this.chkViewLogin_SessionOnly, "chkViewLogin_SessionOnly");
            this.chkViewLogin_SessionOnly.Checked = true;
            this.chkViewLogin_SessionOnly.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chkViewLogin_SessionOnly.Name = "chkViewLogin_SessionOnly";
            this.ToolTip1.SetToolTip(this.chkViewLogin_SessionOnly, resources.GetString("chkViewLogin_SessionOnly.ToolTip"));
            this.chkViewLogin_SessionOnly.UseVisualStyleBackColor = true;
            this.chkViewLogin_SessionOnly.CheckedChanged += new System.EventHandler(this.chkViewLogin_SessionOnly_CheckedChanged);
            //
            // btnLoginEdit
            //
            resources.ApplyResources(this.btnLoginEdit, "btnLoginEdit");
            this.btnLoginEdit.Name = "btnLoginEdit";
            this.ToolTip1.SetToolTip(this.btnLoginEdit, resources.GetString("btnLoginEdit.ToolTip"));
            this.btnLoginEdit.UseVisualStyleBackColor = true;
            this.btnLoginEdit.Click += new System.EventHandler(this.btnLoginEdit_Click);
            //
            // btnLoginAdd
            //
            resources.ApplyResources(this.btnLoginAdd, "btnLoginAdd");
            this.btnLoginAdd.Name = "btnLoginAdd";
            this.ToolTip1.SetToolTip(this.btnLoginAdd, resources.GetString("btnLoginAdd.ToolTip"));
            this.btnLoginAdd.UseVisualStyleBackColor = true;
            this.btnLoginAdd.Click += new System.EventHandler(this.btnLoginAdd_Click);
            //
            // btnLoginDelete
            //
            resources.ApplyResources(this.btnLoginDelete, "btnLoginDelete");
            this.btnLoginDelete.Name = "btnLoginDelete";
            this.ToolTip1.SetToolTip(this.btnLoginDelete, resources.GetString("btnLoginDelete.ToolTip"));
            this.btnLoginDelete.UseVisualStyleBackColor = true;
            this.btnLoginDelete.Click += new System.EventHandler(this.btnLoginDelete_Click);
            //
            // setupLogin_List
            //
            resources.ApplyResources(this.setupLogin_List, "setupLogin_List");
            this.setupLogin_List.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.setupLogin_LoginName,
            this.setupLogin_AutoLogin,
            this.setupLogin_Hostname,
            this.setupLogin_Username});
            this.setupLogin_List.FullRowSelect = true;
            this.setupLogin_List.GridLines = true;
            this.setupLogin_List.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            this.setupLogin_List.HideSelection = false;
            this.setupLogin_List.MultiSelect = false;
            this.setupLogin_List.Name = "setupLogin_List";
            this.setupLogin_List.ShowItemToolTips = true;
            this.ToolTip1.SetToolTip(this.setupLogin_List, resources.GetString("setupLogin_List.ToolTip"));
            this.setupLogin_List.UseCompatibleStateImageBehavior = false;
            this.setupLogin_List.View = System.Windows.Forms.View.Details;
            this.setupLogin_List.SelectedIndexChanged += new System.EventHandler(this.setupLogin_List_SelectedIndexChanged);
            this.setupLogin_List.KeyUp += new System.Windows.Forms.KeyEventHandler(this.setupLogin_List_KeyUp);
            //
            // setupLogin_LoginName
            //
            resources.ApplyResources(this.setupLogin_LoginName, "setupLogin_LoginName");
            //
            // setupLogin_AutoLogin
            //
            resources.ApplyResources(this.setupLogin_AutoLogin, "setupLogin_AutoLogin");
            //
            // setupLogin_Hostname
            //
            resources.ApplyResources(this.setupLogin_Hostname, "setupLogin_Hostname");
            //
            // setupLogin_Username
            //
            resources.ApplyResources(this.setupLogin_Username, "setupLogin_Username");
            //
            // tpEnrollment
            //
            resources.ApplyResources(this.tpEnrollment, "tpEnrollment");
            this.tpEnrollment.BackColor = System.Drawing.SystemColors.Control;
            this.tpEnrollment.Controls.Add(this.lblEnrollmentVersionWarning);
            this.tpEnrollment.Controls.Add(this.grpEnrollment);
            this.tpEnrollment.Name = "tpEnrollment";
            this.ToolTip1.SetToolTip(this.tpEnrollment, resources.GetString("tpEnrollment.ToolTip"));
            //
            // lblEnrollmentVersionWarning
            //
            resources.ApplyResources(this.lblEnrollmentVersionWarning, "lblEnrollmentVersionWarning");
            this.lblEnrollmentVersionWarning.Name = "lblEnrollmentVersionWarning";
            this.ToolTip1.SetToolTip(this.lblEnrollmentVersionWarning, resources.GetString("lblEnrollmentVersionWarning.ToolTip"));
            //
            // grpEnrollment
            //
            resources.ApplyResources(this.grpEnrollment, "grpEnrollment");
            this.grpEnrollment.Controls.Add(this.EnrollmentOptionLocal);
            this.grpEnrollment.Controls.Add(this.EnrollmentOptionPKI);
            this.grpEnrollment.Controls.Add(this.EnrollmentOptionManual);
            this.grpEnrollment.Controls.Add(this.EnrollmentOptionNone);
            this.grpEnrollment.Name = "grpEnrollment";
            this.grpEnrollment.TabStop = false;
            this.ToolTip1.SetToolTip(this.grpEnrollment, resources.GetString("grpEnrollment.ToolTip"));
            //
            // EnrollmentOptionLocal
            //
            resources.ApplyResources(this.EnrollmentOptionLocal, "EnrollmentOptionLocal");
            this.EnrollmentOptionLocal.Name = "EnrollmentOptionLocal";
            this.ToolTip1.SetToolTip(this.EnrollmentOptionLocal, resources.GetString("EnrollmentOptionLocal.ToolTip"));
            this.EnrollmentOptionLocal.UseVisualStyleBackColor = true;
            //
            // EnrollmentOptionPKI
            //
            resources.ApplyResources(this.EnrollmentOptionPKI, "EnrollmentOptionPKI");
            this.EnrollmentOptionPKI.Name = "EnrollmentOptionPKI";
            this.ToolTip1.SetToolTip(this.EnrollmentOptionPKI, resources.GetString("EnrollmentOptionPKI.ToolTip"));
            this.EnrollmentOptionPKI.UseVisualStyleBackColor = true;
            //
            // EnrollmentOptionManual
            //
            resources.ApplyResources(this.EnrollmentOptionManual, "EnrollmentOptionManual");
            this.EnrollmentOptionManual.Name = "EnrollmentOptionManual";
            this.ToolTip1.SetToolTip(this.EnrollmentOptionManual, resources.GetString("EnrollmentOptionManual.ToolTip"));
            this.EnrollmentOptionManual.UseVisualStyleBackColor = true;
            //
            // EnrollmentOptionNone
            //
            resources.ApplyResources(this.EnrollmentOptionNone, "EnrollmentOptionNone");
            this.EnrollmentOptionNone.Checked = true;
            this.EnrollmentOptionNone.Name = "EnrollmentOptionNone";
            this.EnrollmentOptionNone.TabStop = true;
            this.ToolTip1.SetToolTip(this.EnrollmentOptionNone, resources.GetString("EnrollmentOptionNone.ToolTip"));
            this.EnrollmentOptionNone.UseVisualStyleBackColor = true;
            //
            // tp_ExpiredRuleSettings
            //
            resources.ApplyResources(this.tp_ExpiredRuleSettings, "tp_ExpiredRuleSettings");
            this.tp_ExpiredRuleSettings.BackColor = System.Drawing.SystemColors.Control;
            this.tp_ExpiredRuleSettings.Controls.Add(this.gbExpRemovalRule);
            this.tp_ExpiredRuleSettings.Controls.Add(this.grpExpImportRule);
            this.tp_ExpiredRuleSettings.Name = "tp_ExpiredRuleSettings";
            this.ToolTip1.SetToolTip(this.tp_ExpiredRuleSettings, resources.GetString("tp_ExpiredRuleSettings.ToolTip"));
            //
            // gbExpRemovalRule
            //
            resources.ApplyResources(this.gbExpRemovalRule, "gbExpRemovalRule");
            this.gbExpRemovalRule.Controls.Add(this.rbExpRemOnlyIfTheExpiredCertificatesWithTheSameKey);
            this.gbExpRemovalRule.Controls.Add(this.rbExpRemIfAndOnlyIfCertificatesWithSameId);
            this.gbExpRemovalRule.Controls.Add(this.rbExpRemIfAndOnlyIfANewerCertificateHasBeenImported);
            this.gbExpRemovalRule.Name = "gbExpRemovalRule";
            this.gbExpRemovalRule.TabStop = false;
            this.ToolTip1.SetToolTip(this.gbExpRemovalRule, resources.GetString("gbExpRemovalRule.ToolTip"));
            //
            // rbExpRemOnlyIfTheExpiredCertificatesWithTheSameKey
            //
            resources.ApplyResources(this.rbExpRemOnlyIfTheExpiredCertificatesWithTheSameKey, "rbExpRemOnlyIfTheExpiredCertificatesWithTheSameKey");
            this.rbExpRemOnlyIfTheExpiredCertificatesWithTheSameKey.Name = "rbExpRemOnlyIfTheExpiredCertificatesWithTheSameKey";
            this.rbExpRemOnlyIfTheExpiredCertificatesWithTheSameKey.TabStop = true;
            this.ToolTip1.SetToolTip(this.rbExpRemOnlyIfTheExpiredCertificatesWithTheSameKey, resources.GetString("rbExpRemOnlyIfTheExpiredCertificatesWithTheSameKey.ToolTip"));
            this.rbExpRemOnlyIfTheExpiredCertificatesWithTheSameKey.UseVisualStyleBackColor = true;
            //
            // rbExpRemIfAndOnlyIfCertificatesWithSameId
            //
            resources.ApplyResources(this.rbExpRemIfAndOnlyIfCertificatesWithSameId, "rbExpRemIfAndOnlyIfCertificatesWithSameId");
            this.rbExpRemIfAndOnlyIfCertificatesWithSameId.Name = "rbExpRemIfAndOnlyIfCertificatesWithSameId";
            this.rbExpRemIfAndOnlyIfCertificatesWithSameId.TabStop = true;
            this.ToolTip1.SetToolTip(this.rbExpRemIfAndOnlyIfCertificatesWithSameId, resources.GetString("rbExpRemIfAndOnlyIfCertificatesWithSameId.ToolTip"));
            this.rbExpRemIfAndOnlyIfCertificatesWithSameId.UseVisualStyleBackColor = true;
            //
            // rbExpRemIfAndOnlyIfANewerCertificateHasBeenImported
            //
            resources.ApplyResources(this.rbExpRemIfAndOnlyIfANewerCertificateHasBeenImported, "rbExpRemIfAndOnlyIfANewerCertificateHasBeenImported");
            this.rbExpRemIfAndOnlyIfANewerCertificateHasBeenImported.Name = "rbExpRemIfAndOnlyIfANewerCertificateHasBeenImported";
            this.rbExpRemIfAndOnlyIfANewerCertificateHasBeenImported.TabStop = true;
            this.ToolTip1.SetToolTip(this.rbExpRemIfAndOnlyIfANewerCertificateHasBeenImported, resources.GetString("rbExpRemIfAndOnlyIfANewerCertificateHasBeenImported.ToolTip"));
            this.rbExpRemIfAndOnlyIfANewerCertificateHasBeenImported.UseVisualStyleBackColor = true;
            //
            // grpExpImportRule
            //
            resources.ApplyResources(this.grpExpImportRule, "grpExpImportRule");
            this.grpExpImportRule.Controls.Add(this.rbExpImpMayTokenInitPublicKeyCrypto);
            this.grpExpImportRule.Controls.Add(this.rbExpImpDoNotTryAgain);
            this.grpExpImportRule.Controls.Add(this.rbExpImpAbortTokenInitialization);
            this.grpExpImportRule.Name = "grpExpImportRule";
            this.grpExpImportRule.TabStop = false;
            this.ToolTip1.SetToolTip(this.grpExpImportRule, resources.GetString("grpExpImportRule.ToolTip"));
            //
            // rbExpImpMayTokenInitPublicKeyCrypto
            //
            resources.ApplyResources(this.rbExpImpMayTokenInitPublicKeyCrypto, "rbExpImpMayTokenInitPublicKeyCrypto");
            this.rbExpImpMayTokenInitPublicKeyCrypto.Name = "rbExpImpMayTokenInitPublicKeyCrypto";
            this.rbExpImpMayTokenInitPublicKeyCrypto.TabStop = true;
            this.ToolTip1.SetToolTip(this.rbExpImpMayTokenInitPublicKeyCrypto, resources.GetString("rbExpImpMayTokenInitPublicKeyCrypto.ToolTip"));
            this.rbExpImpMayTokenInitPublicKeyCrypto.UseVisualStyleBackColor = true;
            //
            // rbExpImpDoNotTryAgain
            //
            resources.ApplyResources(this.rbExpImpDoNotTryAgain, "rbExpImpDoNotTryAgain");
            this.rbExpImpDoNotTryAgain.Name = "rbExpImpDoNotTryAgain";
            this.rbExpImpDoNotTryAgain.TabStop = true;
            this.ToolTip1.SetToolTip(this.rbExpImpDoNotTryAgain, resources.GetString("rbExpImpDoNotTryAgain.ToolTip"));
            this.rbExpImpDoNotTryAgain.UseVisualStyleBackColor = true;
            //
            // rbExpImpAbortTokenInitialization
            //
            resources.ApplyResources(this.rbExpImpAbortTokenInitialization, "rbExpImpAbortTokenInitialization");
            this.rbExpImpAbortTokenInitialization.Name = "rbExpImpAbortTokenInitialization";
            this.rbExpImpAbortTokenInitialization.TabStop = true;
            this.ToolTip1.SetToolTip(this.rbExpImpAbortTokenInitialization, resources.GetString("rbExpImpAbortTokenInitialization.ToolTip"));
            this.rbExpImpAbortTokenInitialization.UseVisualStyleBackColor = true;
            //
            // tpLogout
            //
            resources.ApplyResources(this.tpLogout, "tpLogout");
            this.tpLogout.AccessibleRole = System.Windows.Forms.AccessibleRole.PageTab;
            this.tpLogout.BackColor = System.Drawing.SystemColors.Control;
            this.tpLogout.Controls.Add(this.grpLogout);
            this.tpLogout.Name = "tpLogout";
            this.ToolTip1.SetToolTip(this.tpLogout, resources.GetString("tpLogout.ToolTip"));
            //
            // grpLogout
            //
            resources.ApplyResources(this.grpLogout, "grpLogout");
            this.grpLogout.Controls.Add(this.rbLogOutOnClose);
            this.grpLogout.Controls.Add(this.rbLogOutOnInterval);
            this.grpLogout.Controls.Add(this.rbLogoutNever);
            this.grpLogout.Controls.Add(this.grpLogoutIntervals);
            this.grpLogout.Controls.Add(this.rbLogOutOnSleepHibernate);
            this.grpLogout.Controls.Add(this.rbLogOutOnLock);
            this.grpLogout.Name = "grpLogout";
            this.grpLogout.TabStop = false;
            this.ToolTip1.SetToolTip(this.grpLogout, resources.GetString("grpLogout.ToolTip"));
            //
            // rbLogOutOnClose
            //
            resources.ApplyResources(this.rbLogOutOnClose, "rbLogOutOnClose");
            this.rbLogOutOnClose.Name = "rbLogOutOnClose";
            this.rbLogOutOnClose.TabStop = true;
            this.ToolTip1.SetToolTip(this.rbLogOutOnClose, resources.GetString("rbLogOutOnClose.ToolTip"));
            this.rbLogOutOnClose.UseVisualStyleBackColor = true;
            //
            // rbLogOutOnInterval
            //
            resources.ApplyResources(this.rbLogOutOnInterval, "rbLogOutOnInterval");
            this.rbLogOutOnInterval.Name = "rbLogOutOnInterval";
            this.rbLogOutOnInterval.TabStop = true;
            this.ToolTip1.SetToolTip(this.rbLogOutOnInterval, resources.GetString("rbLogOutOnInterval.ToolTip"));
            this.rbLogOutOnInterval.UseVisualStyleBackColor = true;
            this.rbLogOutOnInterval.CheckedChanged += new System.EventHandler(this.rbLogoutInterval_CheckedChanged);
            //
            // rbLogoutNever
            //
            resources.ApplyResources(this.rbLogoutNever, "rbLogoutNever");
            this.rbLogoutNever.Name = "rbLogoutNever";
            this.rbLogoutNever.TabStop = true;
            this.ToolTip1.SetToolTip(this.rbLogoutNever, resources.GetString("rbLogoutNever.ToolTip"));
            this.rbLogoutNever.UseVisualStyleBackColor = true;
            //
            // grpLogoutIntervals
            //
            resources.ApplyResources(this.grpLogoutIntervals, "grpLogoutIntervals");
            this.grpLogoutIntervals.Controls.Add(this.rb1Day);
            this.grpLogoutIntervals.Controls.Add(this.rb10Minutes);
            this.grpLogoutIntervals.Controls.Add(this.rb1Hour);
            this.grpLogoutIntervals.Name = "grpLogoutIntervals";
            this.grpLogoutIntervals.TabStop = false;
            this.ToolTip1.SetToolTip(this.grpLogoutIntervals, resources.GetString("grpLogoutIntervals.ToolTip"));
            //
            // rb1Day
            //
            resources.ApplyResources(this.rb1Day, "rb1Day");
            this.rb1Day.Name = "rb1Day";
            this.rb1Day.TabStop = true;
            this.ToolTip1.SetToolTip(this.rb1Day, resources.GetString("rb1Day.ToolTip"));
            this.rb1Day.UseVisualStyleBackColor = true;
            //
            // rb10Minutes
            //
            resources.ApplyResources(this.rb10Minutes, "rb10Minutes");
            this.rb10Minutes.Checked = true;
            this.rb10Minutes.Name = "rb10Minutes";
            this.rb10Minutes.TabStop = true;
            this.ToolTip1.SetToolTip(this.rb10Minutes, resources.GetString("rb10Minutes.ToolTip"));
            this.rb10Minutes.UseVisualStyleBackColor = true;
            //
            // rb1Hour
            //
            resources.ApplyResources(this.rb1Hour, "rb1Hour");
            this.rb1Hour.Name = "rb1Hour";
            this.rb1Hour.TabStop = true;
            this.ToolTip1.SetToolTip(this.rb1Hour, resources.GetString("rb1Hour.ToolTip"));
            this.rb1Hour.UseVisualStyleBackColor = true;
            //
            // rbLogOutOnSleepHibernate
            //
            resources.ApplyResources(this.rbLogOutOnSleepHibernate, "rbLogOutOnSleepHibernate");
            this.rbLogOutOnSleepHibernate.Name = "rbLogOutOnSleepHibernate";
            this.rbLogOutOnSleepHibernate.TabStop = true;
            this.ToolTip1.SetToolTip(this.rbLogOutOnSleepHibernate, resources.GetString("rbLogOutOnSleepHibernate.ToolTip"));
            this.rbLogOutOnSleepHibernate.UseVisualStyleBackColor = true;
            //
            // rbLogOutOnLock
            //
            resources.ApplyResources(this.rbLogOutOnLock, "rbLogOutOnLock");
            this.rbLogOutOnLock.Checked = true;
            this.rbLogOutOnLock.Name = "rbLogOutOnLock";
            this.rbLogOutOnLock.TabStop = true;
            this.ToolTip1.SetToolTip(this.rbLogOutOnLock, resources.GetString("rbLogOutOnLock.ToolTip"));
            this.rbLogOutOnLock.UseVisualStyleBackColor = true;
            //
            // tpPinCache
            //
            resources.ApplyResources(this.tpPinCache, "tpPinCache");
            this.tpPinCache.BackColor = System.Drawing.SystemColors.Control;
            this.tpPinCache.Controls.Add(this.grpPinCacheAdvanced);
            this.tpPinCache.Controls.Add(this.flpPinCacheModeGroup);
            this.tpPinCache.Controls.Add(this.lblModeEnforcedWarning);
            this.tpPinCache.Controls.Add(this.chkAutoFocusPrompt);
            this.tpPinCache.Controls.Add(this.grpPinCacheActivation);
            this.tpPinCache.Name = "tpPinCache";
            this.ToolTip1.SetToolTip(this.tpPinCache, resources.GetString("tpPinCache.ToolTip"));
            //
            // grpPinCacheAdvanced
            //
            resources.ApplyResources(this.grpPinCacheAdvanced, "grpPinCacheAdvanced");
            this.grpPinCacheAdvanced.Controls.Add(this.btnRefreshPinCacheCount);
            this.grpPinCacheAdvanced.Controls.Add(this.lblPinCacheEntryCount);
            this.grpPinCacheAdvanced.Controls.Add(this.btnClearPinCache);
            this.grpPinCacheAdvanced.Name = "grpPinCacheAdvanced";
            this.grpPinCacheAdvanced.TabStop = false;
            this.ToolTip1.SetToolTip(this.grpPinCacheAdvanced, resources.GetString("grpPinCacheAdvanced.ToolTip"));
            //
            // btnRefreshPinCacheCount
            //
            resources.ApplyResources(this.btnRefreshPinCacheCount, "btnRefreshPinCacheCount");
            this.btnRefreshPinCacheCount.Name = "btnRefreshPinCacheCount";
            this.ToolTip1.SetToolTip(this.btnRefreshPinCacheCount, resources.GetString("btnRefreshPinCacheCount.ToolTip"));
            this.btnRefreshPinCacheCount.UseVisualStyleBackColor = true;
            this.btnRefreshPinCacheCount.Click += new System.EventHandler(this.btnRefreshPinCacheCount_Click);
            //
            // lblPinCacheEntryCount
            //
            resources.ApplyResources(this.lblPinCacheEntryCount, "lblPinCacheEntryCount");
            this.lblPinCacheEntryCount.Name = "lblPinCacheEntryCount";
            this.ToolTip1.SetToolTip(this.lblPinCacheEntryCount, resources.GetString("lblPinCacheEntryCount.ToolTip"));
            //
            // btnClearPinCache
            //
            resources.ApplyResources(this.btnClearPinCache, "btnClearPinCache");
            this.btnClearPinCache.Name = "btnClearPinCache";
            this.ToolTip1.SetToolTip(this.btnClearPinCache, resources.GetString("btnClearPinCache.ToolTip"));
            this.btnClearPinCache.UseVisualStyleBackColor = true;
            this.btnClearPinCache.Click += new System.EventHandler(this.btnClearPinCache_Click);
            //
            // flpPinCacheModeGroup
            //
            resources.ApplyResources(this.flpPinCacheModeGroup, "flpPinCacheModeGroup");
            this.flpPinCacheModeGroup.Controls.Add(this.lblPinCacheCurrentModePrefix);
            this.flpPinCacheModeGroup.Controls.Add(this.lblPinCacheLifetimeLimit);
            this.flpPinCacheModeGroup.Name = "flpPinCacheModeGroup";
            this.ToolTip1.SetToolTip(this.flpPinCacheModeGroup, resources.GetString("flpPinCacheModeGroup.ToolTip"));
            //
            // lblPinCacheCurrentModePrefix
            //
            resources.ApplyResources(this.lblPinCacheCurrentModePrefix, "lblPinCacheCurrentModePrefix");
            this.lblPinCacheCurrentModePrefix.Name = "lblPinCacheCurrentModePrefix";
            this.ToolTip1.SetToolTip(this.lblPinCacheCurrentModePrefix, resources.GetString("lblPinCacheCurrentModePrefix.ToolTip"));
            //
            // lblPinCacheLifetimeLimit
            //
            resources.ApplyResources(this.lblPinCacheLifetimeLimit, "lblPinCacheLifetimeLimit");
            this.lblPinCacheLifetimeLimit.Name = "lblPinCacheLifetimeLimit";
            this.ToolTip1.SetToolTip(this.lblPinCacheLifetimeLimit, resources.GetString("lblPinCacheLifetimeLimit.ToolTip"));
            //
            // lblModeEnforcedWarning
            //
            resources.ApplyResources(this.lblModeEnforcedWarning, "lblModeEnforcedWarning");
            this.lblModeEnforcedWarning.ForeColor = System.Drawing.SystemColors.ControlDarkDark;
            this.lblModeEnforcedWarning.Name = "lblModeEnforcedWarning";
            this.ToolTip1.SetToolTip(this.lblModeEnforcedWarning, resources.GetString("lblModeEnforcedWarning.ToolTip"));
            //
            // chkAutoFocusPrompt
            //
            resources.ApplyResources(this.chkAutoFocusPrompt, "chkAutoFocusPrompt");
            this.chkAutoFocusPrompt.Name = "chkAutoFocusPrompt";
            this.ToolTip1.SetToolTip(this.chkAutoFocusPrompt, resources.GetString("chkAutoFocusPrompt.ToolTip"));
            this.chkAutoFocusPrompt.UseVisualStyleBackColor = true;
            this.chkAutoFocusPrompt.CheckedChanged += new System.EventHandler(this.chkAutoFocusPrompt_CheckedChanged);
            //
            // grpPinCacheActivation
            //
            resources.ApplyResources(this.grpPinCacheActivation, "grpPinCacheActivation");
            this.grpPinCacheActivation.Controls.Add(this.lblPinLifetimeLongWarning);
            this.grpPinCacheActivation.Controls.Add(this.lblPinCacheLifetime);
            this.grpPinCacheActivation.Controls.Add(this.nudPinCacheLifetime);
            this.grpPinCacheActivation.Name = "grpPinCacheActivation";
            this.grpPinCacheActivation.TabStop = false;
            this.ToolTip1.SetToolTip(this.grpPinCacheActivation, resources.GetString("grpPinCacheActivation.ToolTip"));
            //
            // lblPinLifetimeLongWarning
            //
            resources.ApplyResources(this.lblPinLifetimeLongWarning, "lblPinLifetimeLongWarning");
            this.lblPinLifetimeLongWarning.Name = "lblPinLifetimeLongWarning";
            this.ToolTip1.SetToolTip(this.lblPinLifetimeLongWarning, resources.GetString("lblPinLifetimeLongWarning.ToolTip"));
            //
            // lblPinCacheLifetime
            //
            resources.ApplyResources(this.lblPinCacheLifetime, "lblPinCacheLifetime");
            this.lblPinCacheLifetime.Name = "lblPinCacheLifetime";
            this.ToolTip1.SetToolTip(this.lblPinCacheLifetime, resources.GetString("lblPinCacheLifetime.ToolTip"));
            //
            // nudPinCacheLifetime
            //
            resources.ApplyResources(this.nudPinCacheLifetime, "nudPinCacheLifetime");
            this.nudPinCacheLifetime.Maximum = new decimal(new int[] {
            60,
            0,
            0,
            0});
            this.nudPinCacheLifetime.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.nudPinCacheLifetime.Name = "nudPinCacheLifetime";
            this.ToolTip1.SetToolTip(this.nudPinCacheLifetime, resources.GetString("nudPinCacheLifetime.ToolTip"));
            this.nudPinCacheLifetime.Value = new decimal(new int[] {
            5,
            0,
            0,
            0});
            //
            // tp_MiscSettings
            //
            resources.ApplyResources(this.tp_MiscSettings, "tp_MiscSettings");
            this.tp_MiscSettings.AccessibleRole = System.Windows.Forms.AccessibleRole.PageTab;
            this.tp_MiscSettings.BackColor = System.Drawing.SystemColors.Control;
            this.tp_MiscSettings.Controls.Add(this.grpChooseLang);
            this.tp_MiscSettings.Name = "tp_MiscSettings";
            this.ToolTip1.SetToolTip(this.tp_MiscSettings, resources.GetString("tp_MiscSettings.ToolTip"));
            //
            // grpChooseLang
            //
            resources.ApplyResources(this.grpChooseLang, "grpChooseLang");
            this.grpChooseLang.Controls.Add(this.comboBoxLanguageSelection);
            this.grpChooseLang.Controls.Add(this.rbLanguageSpecific);
            this.grpChooseLang.Controls.Add(this.rbLanguageSystemDefault);
            this.grpChooseLang.Name = "grpChooseLang";
            this.grpChooseLang.TabStop = false;
            this.ToolTip1.SetToolTip(this.grpChooseLang, resources.GetString("grpChooseLang.ToolTip"));
            //
            // comboBoxLanguageSelection
            //
            resources.ApplyResources(this.comboBoxLanguageSelection, "comboBoxLanguageSelection");
            this.comboBoxLanguageSelection.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxLanguageSelection.FormattingEnabled = true;
            this.comboBoxLanguageSelection.Name = "comboBoxLanguageSelection";
            this.ToolTip1.SetToolTip(this.comboBoxLanguageSelection, resources.GetString("comboBoxLanguageSelection.ToolTip"));
            this.comboBoxLanguageSelection.SelectedIndexChanged += new System.EventHandler(this.comboBoxLanguageSelection_SelectedIndexChanged);
            //
            // rbLanguageSpecific
            //
            resources.ApplyResources(this.rbLanguageSpecific, "rbLanguageSpecific");
            this.rbLanguageSpecific.Name = "rbLanguageSpecific";
            this.ToolTip1.SetToolTip(this.rbLanguageSpecific, resources.GetString("rbLanguageSpecific.ToolTip"));
            this.rbLanguageSpecific.UseVisualStyleBackColor = true;
            this.rbLanguageSpecific.CheckedChanged += new System.EventHandler(this.rbLanguageSpecific_CheckedChanged);
            //
            // rbLanguageSystemDefault
            //
            resources.ApplyResources(this.rbLanguageSystemDefault, "rbLanguageSystemDefault");
            this.rbLanguageSystemDefault.Checked = true;
            this.rbLanguageSystemDefault.Name = "rbLanguageSystemDefault";
            this.rbLanguageSystemDefault.TabStop = true;
            this.ToolTip1.SetToolTip(this.rbLanguageSystemDefault, resources.GetString("rbLanguageSystemDefault.ToolTip"));
            this.rbLanguageSystemDefault.UseVisualStyleBackColor = true;
            this.rbLanguageSystemDefault.CheckedChanged += new System.EventHandler(this.rbLanguageSystemDefault_CheckedChanged);
            //
            // SettingsDialog
            //
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.MyTabControl1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.Name = "ApplicationSettingsDlg";
            this.ToolTip1.SetToolTip(this, resources.GetString("$this.ToolTip"));
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.ApplicationSettings_FormClosing);
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.ApplicationSettings_FormClosed);
            this.Load += new System.EventHandler(this.ApplicationSettings_Load);
            this.MyTabControl1.ResumeLayout(false);
            this.tpGeneral.ResumeLayout(false);
            this.fptThruMsgOptions.ResumeLayout(false);
            this.fptThruMsgOptions.PerformLayout();
            this.grpStartup.ResumeLayout(false);
            this.grpStartup.PerformLayout();
            this.tpGeneral_Proxy.ResumeLayout(false);
            this.tpGeneral_Proxy.PerformLayout();
            this.grpProxyCredentials.ResumeLayout(false);
            this.grpProxyCredentials.PerformLayout();
            this.grpProxyOptions.ResumeLayout(false);
            this.grpProxyOptions.PerformLayout();
            this.tpLogins.ResumeLayout(false);
            this.flpViewMyLoginsOptions.ResumeLayout(false);
            this.flpViewMyLoginsOptions.PerformLayout();
            this.tpEnrollment.ResumeLayout(false);
            this.grpEnrollment.ResumeLayout(false);
            this.grpEnrollment.PerformLayout();
            this.tp_ExpiredRuleSettings.ResumeLayout(false);
            this.gbExpRemovalRule.ResumeLayout(false);
            this.gbExpRemovalRule.PerformLayout();
            this.grpExpImportRule.ResumeLayout(false);
            this.grpExpImportRule.PerformLayout();
            this.tpLogout.ResumeLayout(false);
            this.grpLogout.ResumeLayout(false);
            this.grpLogout.PerformLayout();
            this.grpLogoutIntervals.ResumeLayout(false);
            this.grpLogoutIntervals.PerformLayout();
            this.tpPinCache.ResumeLayout(false);
            this.tpPinCache.PerformLayout();
            this.grpPinCacheAdvanced.ResumeLayout(false);
            this.grpPinCacheAdvanced.PerformLayout();
            this.flpPinCacheModeGroup.ResumeLayout(false);
            this.flpPinCacheModeGroup.PerformLayout();
            this.grpPinCacheActivation.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.nudPinCacheLifetime)).EndInit();
            this.tp_MiscSettings.ResumeLayout(false);
            this.grpChooseLang.ResumeLayout(false);
            this.grpChooseLang.PerformLayout();
            this.ResumeLayout(false);
        }

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.ImageList pinCacheMode_ImgList;
        private System.Windows.Forms.ToolTip ToolTip1;
        private System.Windows.Forms.Button btnResetProxy;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.Button btnOK;
        private QuameLor.Core.Widgets.MyTabControl MyTabControl1;
        private System.Windows.Forms.TabPage tpGeneral;
        private System.Windows.Forms.FlowLayoutPanel fptThruMsgOptions;
        private System.Windows.Forms.CheckBox chkLogging;
        private System.Windows.Forms.CheckBox chkSuppressPromptForNoNewCertificates;
        private System.Windows.Forms.GroupBox grpStartup;
        private System.Windows.Forms.CheckBox chkStartAppWithWindows;
        private System.Windows.Forms.CheckBox chkNotifyAlreadyRunning;
        private System.Windows.Forms.CheckBox chkAutoLogin;
        private System.Windows.Forms.TabPage tpGeneral_Proxy;
        private System.Windows.Forms.Label lblCompatibilityModeWarning;
        private System.Windows.Forms.CheckBox chkCompatibilityMode;
        private System.Windows.Forms.GroupBox grpProxyCredentials;
        private System.Windows.Forms.TextBox tbxProxyPassword;
        private System.Windows.Forms.Label lblProxyPassword;
        private System.Windows.Forms.TextBox tbxProxyUsername;
        private System.Windows.Forms.Label lblProxyUsername;
        private System.Windows.Forms.Label lblProxyURLHint;
        private System.Windows.Forms.TextBox tbxProxyURL;
        private System.Windows.Forms.Label lblProxyURL;
        private System.Windows.Forms.RadioButton rbProxy;
        private System.Windows.Forms.GroupBox grpProxyOptions;
        private System.Windows.Forms.TextBox tbxProxySystemBypass;
        private System.Windows.Forms.Label lblProxySystemBypass;
        private System.Windows.Forms.TextBox tbxProxySystemPassword;
        private System.Windows.Forms.Label lblProxySystemPassword;
        private System.Windows.Forms.TextBox tbxProxySystemUsername;
        private System.Windows.Forms.Label lblProxySystemUsername;
        private System.Windows.Forms.Label lblProxyDetected;
        private System.Windows.Forms.RadioButton rbProxySystem;
        private System.Windows.Forms.RadioButton rbProxyNone;
        private System.Windows.Forms.TabPage tpLogins;
        private System.Windows.Forms.FlowLayoutPanel flpViewMyLoginsOptions;
        private System.Windows.Forms.Label lblViewLoginVersion;
        private System.Windows.Forms.CheckBox chkViewLogin_PKI_Web;
        private System.Windows.Forms.CheckBox chkViewLogin_PKI_General;
        private System.Windows.Forms.CheckBox chkViewLogin_SessionOnly;
        private System.Windows.Forms.Button btnLoginEdit;
        private System.Windows.Forms.Button btnLoginAdd;
        private System.Windows.Forms.Button btnLoginDelete;
        private System.Windows.Forms.ListView setupLogin_List;
        private System.Windows.Forms.ColumnHeader setupLogin_LoginName;
        private System.Windows.Forms.ColumnHeader setupLogin_AutoLogin;
        private System.Windows.Forms.ColumnHeader setupLogin_Hostname;
        private System.Windows.Forms.ColumnHeader setupLogin_Username;
        private System.Windows.Forms.TabPage tpEnrollment;
        private System.Windows.Forms.Label lblEnrollmentVersionWarning;
        private System.Windows.Forms.GroupBox grpEnrollment;
        private System.Windows.Forms.RadioButton EnrollmentOptionLocal;
        private System.Windows.Forms.RadioButton EnrollmentOptionPKI;
        private System.Windows.Forms.RadioButton EnrollmentOptionManual;
        private System.Windows.Forms.RadioButton EnrollmentOptionNone;
        private System.Windows.Forms.TabPage tp_ExpiredRuleSettings;
        private System.Windows.Forms.GroupBox gbExpRemovalRule;
        private System.Windows.Forms.RadioButton rbExpRemOnlyIfTheExpiredCertificatesWithTheSameKey;
        private System.Windows.Forms.RadioButton rbExpRemIfAndOnlyIfCertificatesWithSameId;
        private System.Windows.Forms.RadioButton rbExpRemIfAndOnlyIfANewerCertificateHasBeenImported;
        private System.Windows.Forms.GroupBox grpExpImportRule;
        private System.Windows.Forms.RadioButton rbExpImpMayTokenInitPublicKeyCrypto;
        private System.Windows.Forms.RadioButton rbExpImpDoNotTryAgain;
        private System.Windows.Forms.RadioButton rbExpImpAbortTokenInitialization;
        private System.Windows.Forms.TabPage tpLogout;
        private System.Windows.Forms.GroupBox grpLogout;
        private System.Windows.Forms.RadioButton rbLogOutOnClose;
        private System.Windows.Forms.RadioButton rbLogOutOnInterval;
        private System.Windows.Forms.RadioButton rbLogoutNever;
        private System.Windows.Forms.GroupBox grpLogoutIntervals;
        private System.Windows.Forms.RadioButton rb1Day;
        private System.Windows.Forms.RadioButton rb10Minutes;
        private System.Windows.Forms.RadioButton rb1Hour;
        private System.Windows.Forms.RadioButton rbLogOutOnSleepHibernate;
        private System.Windows.Forms.RadioButton rbLogOutOnLock;
        private System.Windows.Forms.TabPage tpPinCache;
        private System.Windows.Forms.GroupBox grpPinCacheAdvanced;
        private System.Windows.Forms.Button btnRefreshPinCacheCount;
        private System.Windows.Forms.Label lblPinCacheEntryCount;
        private System.Windows.Forms.Button btnClearPinCache;
        private System.Windows.Forms.FlowLayoutPanel flpPinCacheModeGroup;
        private System.Windows.Forms.Label lblPinCacheCurrentModePrefix;
        private System.Windows.Forms.Label lblPinCacheLifetimeLimit;
        private System.Windows.Forms.Label lblModeEnforcedWarning;
        private System.Windows.Forms.CheckBox chkAutoFocusPrompt;
        private System.Windows.Forms.GroupBox grpPinCacheActivation;
        private System.Windows.Forms.Label lblPinLifetimeLongWarning;
        private System.Windows.Forms.Label lblPinCacheLifetime;
        private System.Windows.Forms.NumericUpDown nudPinCacheLifetime;
        private System.Windows.Forms.TabPage tp_MiscSettings;
        private System.Windows.Forms.GroupBox grpChooseLang;
        private System.Windows.Forms.ComboBox comboBoxLanguageSelection;
        private System.Windows.Forms.RadioButton rbLanguageSpecific;
        private System.Windows.Forms.RadioButton rbLanguageSystemDefault;
    }
}
