/*
 * Creates or edits a stored login of one of three kinds: 602, company or sofa, chosen by two
 * checkboxes that the handlers keep mutually exclusive. Text and checkbox handlers enable Save
 * only when the required fields are filled, and keep the alias copying the user name until the
 * alias is edited. On Save the dialog checks the alias and the company URL, records which fields
 * differ from the initial login, builds or changes the resulting login, and stores it through the
 * ILoginManager methods. A second button checks the company service on a BackgroundWorker, and its
 * completion handler turns the result or exception into a message.
 */
using System;
using System.Windows.Forms;
using System.Net;
using System.ComponentModel;
using QuameLor.Core.Logging;
using QuameLor.Core.ClassExtensions;

namespace QuameLor.Core.Login
{
    public class AbstractEditLoginDlg : FormWithWait, ILoginManager
    {
        /// <summary>
        /// Each value is a distinct power of two, so several changes combine in one value, e.g.
        /// Alias | Password = 5.
        /// </summary>
        [Flags]
        public enum eChangedValues
        {
            Alias = 1,
            Username = 2,
            Password = 4,
            Type = 8,
            URL = 16
        }


        /// <summary>
        /// Null means the dialog creates a new login. Otherwise it is the login being edited, and
        /// it decides which branch of btnSave_Click builds the result.
        /// </summary>
        private AppLogin mInitialLogin = null;


        /// <summary>
        /// Copied from SaveAsNewChecked at the start of every Save click, so callers see the choice
        /// of the last attempt.
        /// </summary>
        private bool mSaveAsNew = false;
        public bool SaveAsNew
        {
            get { return mSaveAsNew; }
            private set { mSaveAsNew = value; }
        }


        /// <summary>
        /// Trimmed, so validation and the service check ignore surrounding spaces. The change test
        /// in btnSave_Click compares the untrimmed textbox text.
        /// </summary>
        protected string CompanyURL
        {
            get { return cbUrlCompany.Text.Trim(); }
        }


        private bool mSofaLogin = false;
        public bool SofaLogin
        {
            get { return mSofaLogin; }
            private set { mSofaLogin = value; }
        }


        // The alias follows the user name until the user edits the alias
        private bool userNameAsAliasDone = false;


        // If an existing login has been edited, stores the changes made
        private eChangedValues mChangedValues = 0;


        // Stores everything that has changed
        public eChangedValues ChangedValues
        {
            get { return mChangedValues; }
            private set { mChangedValues = value; }
        }


        // Stores the resulting edited/created login
        public AppLogin Login { get; private set; }

        /// <summary>
        /// The checkbox is shown only in edit mode, so in create mode this is false even if the box
        /// was ticked from resources.
        /// </summary>
        private bool SaveAsNewChecked
        {
            get
            {
                if (chBoxCreateNew.Visible)
                    return chBoxCreateNew.Checked;
                return false;
            }
        }


        /// <summary>
        /// With no initial login the dialog stays in create mode, with the resource title and
        /// labels.
        /// </summary>
        public AbstractEditLoginDlg()
        {
            InitializeComponent();
        }

        /// <summary>
        /// A non-null login switches to edit mode: it fills the fields, sets the type checkboxes
        /// and shows the save-as-new option. The chained assignments set the rightmost property
        /// first, so a sofa login gets its company box unchecked and then disabled.
        /// </summary>
        public AbstractEditLoginDlg(AppLogin login = null)
        {
            InitializeComponent();

            SaveAsNew = false;

            if (login != null)
            {
                Text = Properties.Resources.EditLoginDlg_Title_Edit;
                lblInfo.Text = Properties.Resources.EditLoginDlg_Label_Edit;

                mInitialLogin = login;
                userNameAsAliasDone = false;

                tbAlias.Text = login.Alias;
                tbUser.Text = login.Username;
                tbPass.Text = login.Password;

                if (login is AppLoginCompany com)
                {
                    cbUrlCompany.Text = com.URL;
                    cbCompany.Checked = true;

                    // Disables sofa for a company login. Company stays enabled, so the user can
                    // still change the type by unticking it.
                    cbSofaLogin.Checked = cbSofaLogin.Enabled = false;
                }
                else
                    if (login is AppLoginSofa)
                    {
                        // A sofa login locks the company box. It is enabled again only when sofa
                        // is unticked, in cbSofaLogin_CheckedChanged.
                        cbCompany.Enabled = cbCompany.Checked = false;

                        cbSofaLogin.Checked = cbSofaLogin.Enabled = true;
                    }

                chBoxCreateNew.Visible = true;
            }
        }


        /// <summary>
        /// The four ILoginManager members below report failure or no data here, so without an
        /// override Save always ends in an error message and the service check shows nothing.
        /// </summary>
        public virtual bool AddLogin(AppLogin login)
        {
            return false;
        }

        public virtual bool RemoveLogin(AppLogin login, bool save)
        {
            return false;
        }

        public virtual bool StoreLogins()
        {
            return false;
        }

        public virtual bool ContainsAlias(string alias)
        {
            return false;
        }


        public virtual object GetVersionInfo(CurrentUserData userData, bool dataFromFormFlow)
        {
            return null;
        }


        /// <summary>
        /// Only real key presses land here. The program setting the alias fires TextChanged but not
        /// KeyDown, so mirroring stops only after the user types in the alias.
        /// </summary>
        protected void tbAlias_KeyDown(object sender, KeyEventArgs e)
        {
            userNameAsAliasDone = false;
        }

        /// <summary>
        /// The alias follows the user name while the alias is empty or still mirrored. For example,
        /// with an empty alias, typing "j" then "jo" sets the alias to "j" then "jo". After one key
        /// press in the alias box it stops following, unless the alias is cleared.
        /// </summary>
        protected void tbUser_TextChanged(object sender, EventArgs e)
        {
            if ((tbAlias.Text.Length == 0) || userNameAsAliasDone)
            {
                userNameAsAliasDone = true;
                tbAlias.Text = tbUser.Text;
            }

            resolveSaveAvailability(sender, e);
        }

        /// <summary>
        /// Company logins may leave user and password empty but need a URL. Others need alias, user
        /// and password. For example, company ticked with alias "A", empty user and URL "x" enables
        /// Save. The sender and args are unused, so callers pass null.
        /// </summary>
        protected void resolveSaveAvailability(object sender, EventArgs e)
        {
            bool aliasDone = !string.IsNullOrWhiteSpace(tbAlias.Text);
            bool userDone = cbCompany.Checked || !string.IsNullOrWhiteSpace(tbUser.Text);
            bool passDone = cbCompany.Checked || !string.IsNullOrWhiteSpace(tbPass.Text);

            btnSave.Enabled = aliasDone && userDone && passDone && (!cbCompany.Checked || !string.IsNullOrWhiteSpace(CompanyURL));
            btnCompanyCheckWS.Enabled = !string.IsNullOrWhiteSpace(CompanyURL);
        }

        protected void btnSave_Click(object sender, EventArgs e)
        {
            #region Vyhodnocení stavu

            // On an existing login with the same alias (case-insensitive), the duplicate check
            // runs only when saving as new, because otherwise the store would find the login
            // itself. Any other alias is always checked. For example, renaming "Work" to "work"
            // skips the check, while renaming it to "Home" runs it.
            SaveAsNew = SaveAsNewChecked;

            bool aliasAlreadyExists;
            // uzivatel muže zmenit alias bez zarovnani checkboxu saveAsNewChecked -> nesmí to povazovat za existující alias 
            if (mInitialLogin != null && tbAlias.Text.Equals(mInitialLogin.Alias, StringComparison.OrdinalIgnoreCase))
                aliasAlreadyExists = SaveAsNewChecked;
            else
                aliasAlreadyExists = true;

            if (aliasAlreadyExists && ContainsAlias(tbAlias.Text)
                )
            {
                DialogResult dr = Util.ShowMessage(this, string.Format(Properties.Resources.Warning_StoredLogin_AliasExists, tbAlias.Text), Properties.Resources.Warning, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            // Company logins always use Prod; only 602 and sofa logins take the environment from
            // the debug registry setting.
            string url = null;
            var env = ServiceEnvironment.Prod;

            if (cbCompany.Checked)
            {
                if (FormFlow.FFAuth.CheckUrl(CompanyURL))
                {
                    url = CompanyURL;
                }
                else
                {
                    const string asmxExt = "asmx";

                    if (!CompanyURL.HasHttpScheme() && !CompanyURL.HasHttpsScheme())
                    {
                        Logger.Log("adding \"https://\" to the company URL", Logger.Verbosity.DEFAULT);
                        cbUrlCompany.Text = "https://" + cbUrlCompany.Text;
                    }

                    url = CompanyURL;

                    if (!url.EndsWith("." + asmxExt, StringComparison.OrdinalIgnoreCase))
                    {
                        DialogResult dr = Util.ShowMessage(this, string.Format(Properties.Resources.Request_Company_URL_Asmx, url), Properties.Resources.Request, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        return;
                    }
                }
            }
            else
                env = RegistrySettings.Debug.UserEnv;
            #endregion
            #region Úprava stávajìcího loginu ...

            if (mInitialLogin != null)
            {
                // Type counts as changed when the company checkbox no longer matches the original
                // type, when a 602 login was ticked as sofa, or when a sofa login was unticked.
                if ((mInitialLogin is AppLogin602 && (cbCompany.Checked || cbSofaLogin.Checked))
                    ||
                    (mInitialLogin is AppLoginCompany && !cbCompany.Checked)
                    ||
                    (mInitialLogin is AppLoginSofa && !cbSofaLogin.Checked))
                    ChangedValues |= eChangedValues.Type;

                if (!mInitialLogin.Alias.Equals(tbAlias.Text))
                    ChangedValues |= eChangedValues.Alias;

                if (!mInitialLogin.Username.Equals(tbUser.Text))
                    ChangedValues |= eChangedValues.Username;

                if (!mInitialLogin.Password.Equals(tbPass.Text))
                    ChangedValues |= eChangedValues.Password;

                if (mInitialLogin is AppLoginCompany mcom)
                {
                    if (!mcom.URL.Equals(cbUrlCompany.Text))
                        ChangedValues |= eChangedValues.URL;
                }
            }

            #endregion
            #region their

            // New logins, and saves as new, get a fresh object with no ID carried over. The
            // branches below keep the initial ID: they create a new object when the type changes,
            // and call Change on mInitialLogin itself when it does not.
            if (mInitialLogin == null || SaveAsNewChecked)
            {
                if (cbCompany.Checked)
                    Login = new AppLoginCompany(tbAlias.Text, tbUser.Text, tbPass.Text, url, AppLogin.eOrigin.Settings, false);
                else if (cbSofaLogin.Checked)
                    Login = new AppLoginSofa(tbAlias.Text, tbUser.Text, tbPass.Text, AppLogin.eOrigin.Settings, false, env);
                else
                    Login = new AppLogin602(tbAlias.Text, tbUser.Text, tbPass.Text, AppLogin.eOrigin.Settings, false, env);
            }
            else if (mInitialLogin is AppLogin602)
            {
                if (cbCompany.Checked)
                {
                    Login = new AppLoginCompany(mInitialLogin.ID, tbAlias.Text, tbUser.Text, tbPass.Text, url, AppLogin.eOrigin.Settings, false);
                    // The verifying endpoint is carried over when the result becomes a company
                    // login, both from 602 and from sofa. A company login turned into another type
                    // does not carry it.
                    Login.LoginVerifyingEndpoint = mInitialLogin.LoginVerifyingEndpoint;
                }
                else if (cbSofaLogin.Checked)
                    Login = new AppLoginSofa(mInitialLogin.ID, tbAlias.Text, tbUser.Text, tbPass.Text, AppLogin.eOrigin.Settings, false, env);
                else
                {
                    Login = mInitialLogin;
                    (Login as AppLogin602).Change(tbAlias.Text, tbUser.Text, tbPass.Text);
                }
            }
            else if (mInitialLogin is AppLoginCompany)
            {
                if (cbCompany.Checked)
                {
                    Login = mInitialLogin;
                    (Login as AppLoginCompany).Change(tbAlias.Text, tbUser.Text, tbPass.Text, url);
                }
                else
                    if (cbSofaLogin.Checked)
                    Login = new AppLoginSofa(mInitialLogin.ID, tbAlias.Text, tbUser.Text, tbPass.Text, AppLogin.eOrigin.Settings, false, env);
                else
                    Login = new AppLogin602(mInitialLogin.ID, tbAlias.Text, tbUser.Text, tbPass.Text, AppLogin.eOrigin.Settings, false, env);
            }
            else if (mInitialLogin is AppLoginSofa)
            {
                if (cbCompany.Checked)
                    Login = new AppLoginCompany(mInitialLogin.ID, tbAlias.Text, tbUser.Text, tbPass.Text, url, AppLogin.eOrigin.Settings, false)
                    {
                        LoginVerifyingEndpoint = mInitialLogin.LoginVerifyingEndpoint,
                    };
                else
                    if (cbSofaLogin.Checked)
                {
                    Login = mInitialLogin;
                    (Login as AppLoginSofa).Change(tbAlias.Text, tbUser.Text, tbPass.Text);
                }
                else
                    Login = new AppLogin602(mInitialLogin.ID, tbAlias.Text, tbUser.Text, tbPass.Text, AppLogin.eOrigin.Settings, false, env);
            }
            #endregion
            #region Ulo¾ení výsledku

            // The in-place branches set Login to mInitialLogin itself, so they take this path and
            // only call StoreLogins to persist the change.
            if (Login.Equals(mInitialLogin))
            {
                if (!StoreLogins())
                {
                    Util.ShowMessage(this, Properties.Resources.Error_EditLogin_FailedToStoreChangesToCurrent, Properties.Resources.Error, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }
            }
            else if (mInitialLogin == null || SaveAsNewChecked)
            {
                if (!AddLogin(Login))
                {
                    Util.ShowMessage(this, Properties.Resources.Error_EditLogin_FailedToAddNew, Properties.Resources.Error, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }
            }
            else
            {
                // A type change replaces the stored object: the default flag is copied first, then
                // the old login is removed with save set to false, then the new one is added. Each
                // failure leaves the dialog open with a warning.
                if (mInitialLogin.IsDefault)
                    Login.IsDefault = true;

                if (!RemoveLogin(mInitialLogin, false))
                {
                    DialogResult dr = Util.ShowMessage(this, Properties.Resources.Error_EditLogin_FailedToChangeType, Properties.Resources.Warning, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }
                else
                    if (!AddLogin(Login))
                {
                    DialogResult dr = Util.ShowMessage(this, Properties.Resources.Error_EditLogin_FailedToChangeType, Properties.Resources.Warning, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }
            }

            // Save has no DialogResult of its own, so the dialog closes with OK only after every
            // store step has succeeded.
            DialogResult = DialogResult.OK;
            Close();
            #endregion
        }





        /// <summary>
        /// Ticking sofa clears company, and unticking it enables company again. The company handler
        /// does the same in reverse, so at most one type box is checked and neither means 602.
        /// </summary>
        protected void cbSofaLogin_CheckedChanged(object sender, EventArgs e)
        {
            if (cbSofaLogin.Checked)
                cbCompany.Checked = false;
            else
                cbCompany.Enabled = true;
        }

        protected void company_CheckedChanged(object sender, EventArgs e)
        {
            if (cbCompany.Checked)
                cbSofaLogin.Checked = false;
            else
                cbSofaLogin.Enabled = true;

            // The URL group is usable only for company logins. Changing the type also changes
            // which fields are required, so Save availability is worked out again.
            gbCompany.Enabled = cbCompany.Checked;
            if (cbCompany.Checked)
                cbUrlCompany.Focus();

            resolveSaveAvailability(null, null);
        }

        /// <summary>
        /// Waiting starts before the worker runs, and EndWaiting runs in the completion handler.
        /// The worker reports through e.Result and does not throw, so every run reaches EndWaiting.
        /// </summary>
        protected void companyCheckWS_Click(object sender, EventArgs e)
        {
            var bw = new BackgroundWorker();
            bw.DoWork += bw_DoWork;
            bw.RunWorkerCompleted += bw_RunWorkerCompleted;
            BeginWaiting(null, false, null);
            bw.RunWorkerAsync();
        }

        void bw_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                string url, username, password;
                bool dataFromFormFlow = false;
                Logger.Log("Service Recognition, login.DoWork, url: " + CompanyURL + ", if it's FF, it's changed url to SDK.Url after authrequest", Logger.Verbosity.DEFAULT);

                if (FormFlow.FFAuth.CheckUrl(CompanyURL))
                {
                    // is FF
                    var auth = new FormFlow.FFAuth(CompanyURL, tbUser.Text, tbPass.Text);
                    if (auth.GetInfo()) // SDK
                    {
                        var sdkUrl = auth.GetAuthURL();
                        if (string.IsNullOrEmpty(sdkUrl))
                        {
                            e.Result = new WarningException(Properties.Resources.Error_FF_NoSDKUrl);
                            return;
                        }
                        else
                        {
                            url = sdkUrl;
                            username = AppLogin.AuthorizationSchemeFormFlow;
                            password = auth.FetchNewToken();
                            dataFromFormFlow = true;
                        }
                    }
                    else
                    {
                        e.Result = new Error(auth.LastStatusMessage, null);
                        return;
                    }
                }
                else
                {
                    if (!CompanyURL.EndsWith("." + AppLoginCompany.DefaultDocumentEndpoint.FileExtension, StringComparison.OrdinalIgnoreCase))
                    {
                        e.Result = new WarningException(string.Format(Properties.Resources.Request_Company_URL_Asmx, CompanyURL));
                        return;
                    }

                    if (!CompanyURL.HasHttpScheme() && !CompanyURL.HasHttpsScheme())
                        url = "https://" + CompanyURL;
                    else
                        url = CompanyURL;

                    username = tbUser.Text;
                    password = tbPass.Text;
                }

                // The base GetVersionInfo returns null, which the completion handler ignores.
                var sdkInfo = GetVersionInfo(new CurrentUserData(username, password, url), dataFromFormFlow);

                e.Result = sdkInfo;
            }
            catch (Exception ex)
            {
                Logger.Log("Service Recognition, login.DoWork, oou, exception: " + ex, Logger.Verbosity.DEFAULT);
                e.Result = ex;
            }
        }

        /// <summary>
        /// Only an SDKInfo or an Exception produces a message; any other result, including null,
        /// shows nothing. WebException is tested before the general Exception case, or it would
        /// fall into the generic dialog.
        /// </summary>
        void bw_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            EndWaiting();

            if (e.Result is SDKInfo sdkInfo)
            {
                // FormFlow results get their own message. Otherwise a product name means the
                // service answered, and an empty name gives a warning.
                if (sdkInfo.FromFormFlowAuth)
                    Util.ShowMessage(this, Properties.Resources.Settings_Login_WSCheck_200_FormFlow, Properties.Resources.Information, MessageBoxButtons.OK, MessageBoxIcon.Information, true);
                else if (!string.IsNullOrWhiteSpace(sdkInfo.ProductName))
                    Util.ShowMessage(this, string.Format(Properties.Resources.Settings_Login_WSCheck_200_Name, sdkInfo.ProductName), Properties.Resources.Information, MessageBoxButtons.OK, MessageBoxIcon.Information, true);
                else
                    Util.ShowMessage(this, Properties.Resources.Settings_Login_WSCheck_NoSDKInfo, Properties.Resources.Warning, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            if (e.Result is WebException wex)
            {
                if (wex.Status == WebExceptionStatus.Timeout)
                {
                    Util.ShowMessage(this, Properties.Resources.Error_Timeout, Properties.Resources.Error, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }

                // A WebException with no response, such as a connection failure, has no status
                // code to switch on.
                if (wex.Response == null)
                {
                    Util.ShowMessage(this, Properties.Resources.Settings_Login_WSCheck_NoResponse, Properties.Resources.Error, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }

                switch ((wex.Response as HttpWebResponse).StatusCode)
                {
                    case HttpStatusCode.Unauthorized: //401
                        Util.ShowMessage(this, Properties.Resources.Settings_Login_WSCheck_401, Properties.Resources.Warning, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        return;

                    case HttpStatusCode.NotFound: //404
                        Util.ShowMessage(this, Properties.Resources.Settings_Login_WSCheck_404, Properties.Resources.Error, MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return;

                    case HttpStatusCode.RequestTimeout: //408
                        Util.ShowMessage(this, Properties.Resources.Settings_Login_WSCheck_Timeout, Properties.Resources.Error, MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return;

                    case HttpStatusCode.InternalServerError: //500
                        Util.ShowMessage(this, Properties.Resources.Settings_Login_WSCheck_500, Properties.Resources.Error, MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return;

                    default:
                        var dmsg = new DetailedMessageDlg(Properties.Resources.Settings_Login_WSCheck_General, Properties.Resources.Error, wex.ToString(), DetailedMessageDlg.DMButtons.OK, MessageBoxIcon.Error);
                        dmsg.ShowDialog(this, false, null);
                        return;
                }
            }

            if (e.Result is Exception ex)
            {
                // A WarningException comes from the worker's own checks, so only its message is
                // shown with a warning icon. Any other exception shows its full text as an error.
                bool warning = e.Result is WarningException;
                var dr = new DetailedMessageDlg(Properties.Resources.Settings_Login_WSCheck_General, Properties.Resources.Error, warning ? ex.Message : ex.ToString(), DetailedMessageDlg.DMButtons.OK, warning ? MessageBoxIcon.Warning : MessageBoxIcon.Error).ShowDialog(this, true, null);
            }
        }

        /// <summary>
        /// Releases the designer component container before the base form is disposed.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private System.ComponentModel.IContainer components = null;
        private Label lblInfo;
        private Label lblAlias;
        private TextBox tbAlias;
        private Label lblUser;
        private TextBox tbUser;
        private Label lblPass;
        private TextBox tbPass;
        private CheckBox cbCompany;
        private TextBox cbUrlCompany;
        private Label lblUrl;
        private Button btnSave;
        private Button btnCancel;
        private Button btnCompanyCheckWS;
        private GroupBox gbCompany;
        private CheckBox chBoxCreateNew;
        private CheckBox cbSofaLogin;

        /// <summary>
        /// Alias, password and URL edits refresh Save availability directly; user edits do so
        /// through tbUser_TextChanged. The Cancel button's DialogResult, together with
        /// CancelButton, lets Esc close the dialog without saving.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AbstractEditLoginDlg));
            this.lblInfo = new Label();
            this.lblAlias = new Label();
            this.tbAlias = new TextBox();
            this.lblUser = new Label();
            this.tbUser = new TextBox();
            this.lblPass = new Label();
            this.tbPass = new TextBox();
            this.cbCompany = new CheckBox();
            this.btnCompanyCheckWS = new Button();
            this.cbUrlCompany = new TextBox();
            this.lblUrl = new Label();
            this.btnSave = new Button();
            this.btnCancel = new Button();
            this.gbCompany = new GroupBox();
            this.chBoxCreateNew = new CheckBox();
            this.cbSofaLogin = new CheckBox();
            this.gbCompany.SuspendLayout();
            this.SuspendLayout();
            // 
            // lblInfo
            // 
            resources.ApplyResources(this.lblInfo, "lblInfo");
            this.lblInfo.Name = "lblInfo";
            // 
            // lblAlias
            // 
            resources.ApplyResources(this.lblAlias, "lblAlias");
            this.lblAlias.Name = "lblAlias";
            // 
            // tbAlias
            // 
            resources.ApplyResources(this.tbAlias, "tbAlias");
            this.tbAlias.Name = "tbAlias";
            this.tbAlias.TextChanged += new EventHandler(this.resolveSaveAvailability);
            this.tbAlias.KeyDown += new KeyEventHandler(this.tbAlias_KeyDown);
            // 
            // lblUser
            // 
            resources.ApplyResources(this.lblUser, "lblUser");
            this.lblUser.Name = "lblUser";
            // 
            // tbUser
            // 
            resources.ApplyResources(this.tbUser, "tbUser");
            this.tbUser.Name = "tbUser";
            this.tbUser.TextChanged += new EventHandler(this.tbUser_TextChanged);
            // 
            // lblPass
            // 
            resources.ApplyResources(this.lblPass, "lblPass");
            this.lblPass.Name = "lblPass";
            // 
            // tbPass
            // 
            resources.ApplyResources(this.tbPass, "tbPass");
            this.tbPass.Name = "tbPass";
            this.tbPass.TextChanged += new EventHandler(this.resolveSaveAvailability);
            // 
            // cbCompany
            // 
            resources.ApplyResources(this.cbCompany, "cbCompany");
            this.cbCompany.Name = "cbCompany";
            this.cbCompany.UseVisualStyleBackColor = true;
            this.cbCompany.CheckedChanged += new EventHandler(this.company_CheckedChanged);
            // 
            // btnCompanyCheckWS
            // 
            resources.ApplyResources(this.btnCompanyCheckWS, "btnCompanyCheckWS");
            this.btnCompanyCheckWS.Name = "btnCompanyCheckWS";
            this.btnCompanyCheckWS.UseVisualStyleBackColor = true;
            this.btnCompanyCheckWS.Click += new EventHandler(this.companyCheckWS_Click);
            // 
            // cbUrlCompany
            // 
            resources.ApplyResources(this.cbUrlCompany, "cbUrlCompany");
            this.cbUrlCompany.Name = "cbUrlCompany";
            this.cbUrlCompany.TextChanged += new EventHandler(this.resolveSaveAvailability);
            // 
            // lblUrl
            // 
            resources.ApplyResources(this.lblUrl, "lblUrl");
            this.lblUrl.Name = "lblUrl";
            // 
            // btnSave
            // 
            resources.ApplyResources(this.btnSave, "btnSave");
            this.btnSave.Name = "btnSave";
            this.btnSave.UseVisualStyleBackColor = true;
            this.btnSave.Click += new EventHandler(this.btnSave_Click);
            // 
            // btnCancel
            // 
            resources.ApplyResources(this.btnCancel, "btnCancel");
            this.btnCancel.DialogResult = DialogResult.Cancel;
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            // 
            // gbCompany
            // 
            this.gbCompany.Controls.Add(this.btnCompanyCheckWS);
            this.gbCompany.Controls.Add(this.lblUrl);
            this.gbCompany.Controls.Add(this.cbUrlCompany);
            resources.ApplyResources(this.gbCompany, "gbCompany");
            this.gbCompany.Name = "gbCompany";
            this.gbCompany.TabStop = false;
            // 
            // chBoxCreateNew
            // 
            resources.ApplyResources(this.chBoxCreateNew, "chBoxCreateNew");
            this.chBoxCreateNew.Name = "chBoxCreateNew";
            this.chBoxCreateNew.UseVisualStyleBackColor = true;
            // 
            // cbSofaLogin
            // 
            resources.ApplyResources(this.cbSofaLogin, "cbSofaLogin");
            this.cbSofaLogin.Name = "cbSofaLogin";
            this.cbSofaLogin.UseVisualStyleBackColor = true;
            this.cbSofaLogin.CheckedChanged += new EventHandler(this.cbSofaLogin_CheckedChanged);
            // 
            // AbstractEditLoginDlg
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.Controls.Add(this.cbSofaLogin);
            this.Controls.Add(this.chBoxCreateNew);
            this.Controls.Add(this.cbCompany);
            this.Controls.Add(this.gbCompany);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnSave);
            this.Controls.Add(this.tbPass);
            this.Controls.Add(this.lblPass);
            this.Controls.Add(this.tbUser);
            this.Controls.Add(this.lblUser);
            this.Controls.Add(this.tbAlias);
            this.Controls.Add(this.lblAlias);
            this.Controls.Add(this.lblInfo);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "AbstractEditLoginDlg";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.gbCompany.ResumeLayout(false);
            this.gbCompany.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
