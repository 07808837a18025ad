/*
 * A dialog that adds a new stored login or edits an existing one. The user picks a login type from
 * a combo box and enters an alias, user name, password and, for company logins, a service URL.
 * Text and selection events all rerun one validation routine that enables OK and Detect, and
 * user-name edits can be copied into the alias. Detect tests the URL and credentials on a worker
 * thread and reports the outcome in a message box. OK checks the alias is unique, normalises the
 * URL, records differing fields in ChangedValues, then changes the edited login in place or builds
 * a new one, and saves through LoginVault before closing with DialogResult.OK.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using QuameLor.Core;
using QuameLor.Core.ClassExtensions;
using QuameLor.Core.FormFlow;
using QuameLor.Core.HSM;
using QuameLor.Core.Login;
using QuameLor.Core.Logging;
using QuameLor.Core.Properties;
using static QuameLor.Core.RegistrySettings;

namespace App
{
    public class EditLoginForm : LocalizedForm, ILoginManager
    {
        /// <summary>
        /// Each value is a distinct bit, so several changes combine into one value with OR; for
        /// example, an alias and password change gives Alias | Password = 5.
        /// </summary>
        [Flags] public enum eChangedValues { Alias = 1, Username = 2, Password = 4, Type = 8, URL = 16 }

        #region Member Variables

        /// <summary>
        /// The login passed in for editing. It is null when the dialog adds a new login, and
        /// mOK_Click branches on that.
        /// </summary>
        private AppLogin mPrevLogin;
        /// <summary>
        /// True while the alias text box is being filled from the user name rather than typed by
        /// the user; a key press in the alias box clears it.
        /// </summary>
        private bool mEnteredAlias = false;

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Label mLabel;
        private System.Windows.Forms.Label mAliasLabel;
        private System.Windows.Forms.TextBox mAlias;
        private System.Windows.Forms.Label mLoginTypeLabel;
        private System.Windows.Forms.ComboBox mLogin;
        private System.Windows.Forms.Panel mLoginPanel;
        private System.Windows.Forms.TextBox mPassword;
        private System.Windows.Forms.Label mPasswordLabel;
        private System.Windows.Forms.TextBox mUsername;
        private System.Windows.Forms.Label mUsernameLabel;
        private System.Windows.Forms.Panel mURLPanel;
        private System.Windows.Forms.Label mURLLabel;
        private System.Windows.Forms.Button mDetect;
        private System.Windows.Forms.TextBox mURL;
        /// <summary>
        /// Only shown in edit mode, so the save-as-new choice cannot apply when adding.
        /// </summary>
        private System.Windows.Forms.CheckBox mNew;
        private System.Windows.Forms.Button mOK;
        private System.Windows.Forms.Button mCancel;

        #endregion

        #region Property Accessors

        /// <summary>
        /// The login built or changed by mOK_Click; callers read it after the dialog returns OK.
        /// </summary>
        public AppLogin Login { get; private set; }

        /// <summary>
        /// Trimmed, so leading or trailing blanks in the URL box never reach the checks or the
        /// saved login.
        /// </summary>
        public string EnteredUrl => mURL.Text.Trim();

        /// <summary>
        /// Requires Visible as well as Checked, so a checked box that is hidden while adding does
        /// not count.
        /// </summary>
        private bool isSaveAsNew => mNew.Visible && mNew.Checked;

        /// <summary>
        /// Copied from isSaveAsNew when OK is pressed, so it keeps the choice after the form
        /// closes.
        /// </summary>
        public bool SaveAsNew { get; private set; } = false;

        /// <summary>
        /// Accumulated with OR in mOK_Click and only filled when an existing login was edited.
        /// </summary>
        public eChangedValues ChangedValues { get; private set; }


        #endregion

        /// <summary>
        /// Pairs a login class with its combo text. ToString returns the label, so the combo box
        /// displays it while code reads LoginType.
        /// </summary>
        private class LoginTypeItem
        {
            public LoginTypeItem(Type type, string label)
            {
                this.LoginType = type;
                this.Label = label;
            }

            public Type LoginType { get; private set; }
            public string Label { get; private set; }

            public override string ToString() => Label;
        }

        /// <summary>
        /// Passing null opens the dialog in add mode; passing a login pre-fills the fields and
        /// shows the save-as-new box.
        /// </summary>
        public EditLoginForm(AppLogin loginForEdit = null)
        {
            InitializeComponent();

            // Only these three types can be selected, so getTypeOfSelectedLogin returns one of
            // them or null.
            mLogin.Items.AddRange(new object[]
            {
                new LoginTypeItem(typeof(AppLogin602), eToken.Properties.Resources.AppLogin_602ID_ComboText),
                new LoginTypeItem(typeof(AppLoginCompany), eToken.Properties.Resources.AppLogin_Company_ComboText),
                new LoginTypeItem(typeof(AppLoginSofa), eToken.Properties.Resources.AppLogin_Sofa_ComboText)
            });

            SaveAsNew = false;
            
            if (loginForEdit != null)
            {
                this.Text = Resources.EditLoginDlg_Title_Edit;
                mLabel.Text = Resources.EditLoginDlg_Label_Edit;
                mAlias.Text = loginForEdit.Alias;
                mUsername.Text = loginForEdit.Username;
                mPassword.Text = loginForEdit.Password;
                // Only company logins carry a URL, so other types leave the URL box empty.
                if (loginForEdit is AppLoginCompany)
                {
                    mURL.Text = (loginForEdit as AppLoginCompany).URL;
                }
                // Matches the exact runtime type, so a login of a class not in the list leaves
                // nothing selected and OK stays disabled. Setting SelectedItem raises
                // SelectedIndexChanged, which updates the panels and buttons.
                mLogin.SelectedItem = ComboBoxExtensions.FindItem(mLogin.Items, t => (t as LoginTypeItem).LoginType == loginForEdit.GetType());
                mNew.Visible = true;
            }
            // Reset after the text boxes are filled, because setting the user name above may
            // already have run mAlias_TextChanged and set the flag.
            mPrevLogin = loginForEdit;
            mEnteredAlias = false;
        }

        /// <summary>
        /// mURLPanel sits inside mLoginPanel, so the URL fields only show when both panels are
        /// visible. Validation then reruns because the required fields depend on the type.
        /// </summary>
        private void mLogin_SelectedIndexChanged(object sender, EventArgs e)
        {
            LoginTypeItem item = mLogin.SelectedItem as LoginTypeItem;
            mLoginPanel.Visible = item?.LoginType == typeof(AppLogin602) || item?.LoginType == typeof(AppLoginSofa) || item?.LoginType == typeof(AppLoginCompany);
            mURLPanel.Visible = item?.LoginType == typeof(AppLoginCompany);
            mLogin_TextChanged(sender, e);
        }

        /// <summary>
        /// Any key in the alias box stops the user name from being copied over the alias.
        /// </summary>
        private void mAlias_KeyDown(object sender, KeyEventArgs e)
        {
            mEnteredAlias = false;
        }

        /// <summary>
        /// Wired to the user-name box, not the alias box. While the alias is empty or still
        /// auto-filled, it copies the user name into the alias. For example, typing "jo" into an
        /// empty alias copies each keystroke, until the user presses a key in the alias box.
        /// </summary>
        private void mAlias_TextChanged(object sender, EventArgs e)
        {
            if (mAlias.Text.Length == 0 || mEnteredAlias)
            {
                mEnteredAlias = true;
                mAlias.Text = mUsername.Text;
            }
            mLogin_TextChanged(sender, e);
        }

        /// <summary>
        /// Null when nothing is selected, and mLogin_TextChanged then keeps OK disabled.
        /// </summary>
        private Type getTypeOfSelectedLogin() => (mLogin.SelectedItem as LoginTypeItem)?.LoginType;

        /// <summary>
        /// Shared handler for every edit. The alias is always required. User name and password are
        /// required only for the 602 and Sofa types, and the URL only for the company type, because
        /// each check reads as (not that type) OR non-blank. A company login with an empty user
        /// name therefore still validates.
        /// </summary>
        private void mLogin_TextChanged(object sender, EventArgs e)
        {
            var type = getTypeOfSelectedLogin();
            bool isAliasValid = !string.IsNullOrWhiteSpace(mAlias.Text);
            bool isUsernameValid = type != typeof(AppLogin602) && type != typeof(AppLoginSofa) || !string.IsNullOrWhiteSpace(mUsername.Text);
            bool isPasswordValid = type != typeof(AppLogin602) && type != typeof(AppLoginSofa) || !string.IsNullOrWhiteSpace(mPassword.Text);
            bool isUrlValid = type != typeof(AppLoginCompany) || !string.IsNullOrWhiteSpace(EnteredUrl);

            bool isDataValid = isAliasValid && isUsernameValid && isPasswordValid && isUrlValid;

            // Detect depends only on the URL, so it can be pressed before the other fields are
            // valid.
            mDetect.Enabled = !string.IsNullOrWhiteSpace(EnteredUrl);
            mOK.Enabled = isDataValid && type != null;
        }

        /// <summary>
        /// The text box values are read into locals on the UI thread before StartNew, so the worker
        /// never touches controls. After the await, the message boxes run back on the UI thread.
        /// The result is either an SDKInfo or an Exception and picks the message shown.
        /// </summary>
        private async void mDetect_Click(object sender, EventArgs e)
        {
            Logger.Log(StringPool.ReadString(38759), Logger.Verbosity.Basic);
            // Unindent in the finally block balances this even when a step throws.
            Logger.Indent(1);
            try
            {
                try
                {
                    BeginWaiting(null, true, null);
                    string enteredUrl = EnteredUrl, username = mUsername.Text, password = mPassword.Text;
                    object result = await System.Threading.Tasks.Task.Factory.StartNew(() => checkCredentials(enteredUrl, username, password));
                    EndWaiting();
                    // A FormFlow-sourced check has its own message. Otherwise a product name
                    // counts as success, and a missing name is shown as a warning.
                    if (result is SDKInfo)
                    {
                        SDKInfo info = result as SDKInfo;
                        if (info.FromFormFlowAuth)
                            Util.ShowMessage(this, Resources.Settings_Login_WSCheck_200_FormFlow, Resources.Information, MessageBoxButtons.OK, MessageBoxIcon.Information, true);
                        else if (!string.IsNullOrWhiteSpace(info.ProductName))
                            Util.ShowMessage(this, string.Format(Resources.Settings_Login_WSCheck_200_Name, info.ProductName), Resources.Information, MessageBoxButtons.OK, MessageBoxIcon.Information, true);
                        else
                            Util.ShowMessage(this, Resources.Settings_Login_WSCheck_NoSDKInfo, Resources.Warning, MessageBoxButtons.OK, MessageBoxIcon.Warning, false);
                    }
                    else if (result is Exception)
                    {
                        Exception ex = result as Exception;
                        Logger.Log($"ex: {ex}", Logger.Verbosity.Basic);
                        // Web failures are split by status: a timeout, an HTTP status code from
                        // the response, or no response at all.
                        if (ex is System.Net.WebException)
                        {
                            System.Net.WebException webEx = ex as System.Net.WebException;
                            if (webEx.Status == System.Net.WebExceptionStatus.Timeout)
                                Util.ShowMessage(this, Resources.Error_Timeout, Resources.Error, MessageBoxButtons.OK, MessageBoxIcon.Error, false);
                            else if (webEx.Response != null)
                            {
                                // Only 401, 404, 408 and 500 have dedicated texts. Other codes
                                // open the detailed dialog with the full exception.
                                switch ((webEx.Response as System.Net.HttpWebResponse).StatusCode)
                                {
                                    case System.Net.HttpStatusCode.Unauthorized:
                                        Util.ShowMessage(this, Resources.Settings_Login_WSCheck_401, Resources.Error, MessageBoxButtons.OK, MessageBoxIcon.Error, false); break;
                                    case System.Net.HttpStatusCode.NotFound:
                                        Util.ShowMessage(this, Resources.Settings_Login_WSCheck_404, Resources.Error, MessageBoxButtons.OK, MessageBoxIcon.Error, false); break;
                                    case System.Net.HttpStatusCode.RequestTimeout:
                                        Util.ShowMessage(this, Resources.Settings_Login_WSCheck_Timeout, Resources.Error, MessageBoxButtons.OK, MessageBoxIcon.Error, false); break;
                                    case System.Net.HttpStatusCode.InternalServerError:
                                        Util.ShowMessage(this, Resources.Settings_Login_WSCheck_500, Resources.Error, MessageBoxButtons.OK, MessageBoxIcon.Error, false); break;
                                    default:
                                        new DetailedMessageDlg(Resources.Settings_Login_WSCheck_General, Resources.Error, webEx.ToString(), DetailedMessageDlg.DMButtons.OK, MessageBoxIcon.Error).ShowDialog(this, false); break;
                                }
                            }
                            else
                                Util.ShowMessage(this, Resources.Settings_Login_WSCheck_NoResponse, Resources.Error, MessageBoxButtons.OK, MessageBoxIcon.Error, false);
                        }
                        else
                        {
                            // WarningException comes from input checks in checkCredentials, such
                            // as a missing .asmx, so only its message is shown with a warning
                            // icon. Other exceptions show their full text.
                            bool isWarningException = result is System.ComponentModel.WarningException;
                            new DetailedMessageDlg(Resources.Settings_Login_WSCheck_General, Resources.Error, isWarningException ? ex.Message : ex.ToString(), DetailedMessageDlg.DMButtons.OK, isWarningException ? MessageBoxIcon.Warning : MessageBoxIcon.Error).ShowDialog(this, true);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Failures in the handler itself are only logged, so the dialog stays usable.
                    Logger.Log($"ex: {ex}", Logger.Verbosity.Basic);
                }
            }
            finally
            {
                Logger.Unindent(1);
            }
        }

        /// <summary>
        /// This runs off the UI thread, on the text box values the caller read. It returns an SDKInfo on
        /// success or the caught Exception. If the URL is recognised by FFAuth, the service address
        /// and a fresh token come from FormFlow instead of from the typed user name and password.
        /// </summary>
        private object checkCredentials(string enteredUrl, string enteredUser, string enteredPassword)
        {
            string url = null, user = null, password = null;
            bool fromFormFlow = false;
            try
            {
                Logger.Log("Checking webservice " + enteredUrl + "...", Logger.Verbosity.Basic);
                // If the URL is recognised by FFAuth, FormFlow supplies the service address and
                // credentials. If it isn't, the typed values are used after the checks below.
                if (FFAuth.CheckUrl(enteredUrl))
                {
                    FFAuth ffa = new FFAuth(enteredUrl, enteredUser, enteredPassword);
                    // When GetInfo fails, the thrown Error carries FFAuth's status text. The catch
                    // below returns it, and mDetect_Click shows it in the detailed dialog.
                    if (ffa.GetInfo())
                    {
                        string ffaURL = ffa.GetAuthURL();
                        if (string.IsNullOrEmpty(ffaURL))
                            throw new WarningException(Resources.Error_FF_NoSDKUrl);
                        url = ffaURL;
                        // The user name here is a fixed string-pool value, not the typed one; the
                        // password is a freshly fetched token.
                        user = StringPool.ReadString(850);
                        password = ffa.FetchNewToken();
                        fromFormFlow = true;
                    }
                    else
                        throw new Error(ffa.LastStatusMessage, null);
                }
                else
                {
                    // The suffix test runs on the URL as entered, before a scheme is added;
                    // "host/svc.asmx" passes and "host/svc" is rejected.
                    if (!enteredUrl.EndsWith(".asmx", StringComparison.OrdinalIgnoreCase))
                        throw new WarningException(string.Format(Resources.Request_Company_URL_Asmx, enteredUrl));

                    if (!enteredUrl.HasHttpScheme() && !enteredUrl.HasHttpsScheme())
                        url = "https://" + enteredUrl;
                    else
                        url = enteredUrl;

                    user = enteredUser;
                    password = enteredPassword;
                }

                // The FormFlow flag travels into GetVersionInfo so the result can tell
                // mDetect_Click which message to show.
                return this.GetVersionInfo(new CurrentUserData(user, password, url), fromFormFlow);
            }
            catch (Exception ex)
            {
                // Exceptions are returned rather than thrown, so the awaiting handler gets one
                // object to inspect.
                return ex;
            }
        }

        /// <summary>
        /// This and the next few members implement ILoginManager by passing straight to LoginVault.
        /// </summary>
        public bool AddLogin(AppLogin login)
        {
            return LoginVault.AddLogin(login);
        }

        /// <summary>
        /// save is forwarded unchanged; mOK_Click passes false when it replaces a login and adds
        /// the new one right after.
        /// </summary>
        public bool RemoveLogin(AppLogin login, bool save = true)
        {
            return LoginVault.RemoveLogin(login, save);
        }

        /// <summary>
        /// mOK_Click calls this before saving so two stored logins never share an alias.
        /// </summary>
        public bool ContainsAlias(string alias)
        {
            return LoginVault.HasAlias(alias);
        }

        /// <summary>
        /// Builds a web service client from the user data with the URL and a 10000 timeout, asks it
        /// for version info, and returns its sdkInfo. Any exception is returned instead of thrown.
        /// If sdkInfo stays null, null is returned and mDetect_Click shows no message.
        /// </summary>
        public object GetVersionInfo(CurrentUserData userData, bool dataFromFormFlow) // returns an Exception or SDKInfo
        {
            try
            {
                HSMWebServiceEx hsmws = new HSMWebServiceEx(userData)
                {
                    Url = userData.URL,
                    Timeout = 10000
                };

                // The flag is written after the call because sdkInfo is filled by GetVersionInfo.
                hsmws.GetVersionInfo(false, true);
                if (hsmws.sdkInfo != null)
                    hsmws.sdkInfo.FromFormFlowAuth = dataFromFormFlow;
                return hsmws.sdkInfo;
            }
            catch (Exception ex)
            {
                return ex;
            }
        }

        /// <summary>
        /// Saves the whole vault; used when the edited login was changed in place.
        /// </summary>
        public bool StoreLogins()
        {
            return LoginVault.SaveLogins();
        }

        /// <summary>
        /// Runs checks in order, and each failure shows a message and returns with the dialog still
        /// open. It then builds or changes Login, stores it, and closes with OK. SaveAsNew is
        /// captured first so callers see the choice even when the handler returns early.
        /// </summary>
        private void mOK_Click(object sender, EventArgs e)
        {
            SaveAsNew = isSaveAsNew;
            // Uniqueness is checked when adding, when saving as new, or when the alias differs
            // from the old one ignoring case. Renaming "Work" to "work" skips the check, so the
            // login does not clash with itself.
            if (mPrevLogin == null || !mAlias.Text.Equals(mPrevLogin.Alias, StringComparison.OrdinalIgnoreCase) || isSaveAsNew)
            {
                if (ContainsAlias(mAlias.Text))
                {
                    DialogResult res = Util.ShowMessage(this, string.Format(Resources.Warning_StoredLogin_AliasExists, mAlias.Text), Resources.Warning, MessageBoxButtons.OK, MessageBoxIcon.Warning, false);
                    return;
                }
            }

            string credentialsUrl = null;
            // Stays at the enum's zero value for company logins. The other types take the
            // environment from Debug.UserEnv.
            ServiceEnvironment serviceEnviornment = 0;
            var type = this.getTypeOfSelectedLogin();
            if (type == typeof(AppLoginCompany))
            {
                // A FormFlow URL is stored as typed. Otherwise the scheme is added to the text box
                // itself, so the user sees the stored form, and the .asmx check runs after the
                // prefix.
                if (FFAuth.CheckUrl(EnteredUrl))
                    credentialsUrl = EnteredUrl;
                else
                {
                    if (!EnteredUrl.HasHttpScheme() && !EnteredUrl.HasHttpsScheme())
                    {
                        Logger.Log("No http or https in URL", Logger.Verbosity.Basic);
                        mURL.Text = "https://" + mURL.Text;
                    }
                    credentialsUrl = EnteredUrl;

                    if (!credentialsUrl.EndsWith(".asmx", StringComparison.OrdinalIgnoreCase))
                    {
                        Util.ShowMessage(this, string.Format(Resources.Request_Company_URL_Asmx, credentialsUrl), Resources.Request, MessageBoxButtons.OK, MessageBoxIcon.Warning, false);
                        return;
                    }
                }
            }
            else
                serviceEnviornment = Debug.UserEnv;

            // ChangedValues compares against the old login. Alias, user name and password use
            // case-sensitive Equals, unlike the uniqueness check above, and the URL is compared
            // with the box text after any prefix was added.
            if (mPrevLogin != null)
            {
                if (mPrevLogin.GetType() != type)
                    ChangedValues |= eChangedValues.Type;
                if (!mPrevLogin.Alias.Equals(mAlias.Text))
                    ChangedValues |= eChangedValues.Alias;
                if (!mPrevLogin.Username.Equals(mUsername.Text))
                    ChangedValues |= eChangedValues.Username;
                if (!mPrevLogin.Password.Equals(mPassword.Text))
                    ChangedValues |= eChangedValues.Password;
                if (mPrevLogin is AppLoginCompany)
                    if (!(mPrevLogin as AppLoginCompany).URL.Equals(mURL.Text))
                        ChangedValues |= eChangedValues.URL;
            }
            // A new login, or save-as-new, always builds a fresh object with a null ID.
            if (mPrevLogin == null || isSaveAsNew)
            {
                if (type == typeof(AppLogin602))
                    Login = create602Login(null, serviceEnviornment);
                else if (type == typeof(AppLoginCompany))
                    Login = createCompanyLogin(null, credentialsUrl);
                else if (type == typeof(AppLoginSofa))
                    Login = createSofaLogin(null, serviceEnviornment);
                else if (type == typeof(AppLoginMSEntra))
                    Login = createMSEntraLogin(null, mAlias.Text);
            }
            else if (mPrevLogin is AppLogin602)
            {
                // With the same type, the old object is changed in place only if something
                // differs, and Login stays null otherwise. A type change builds a new object that
                // keeps the old ID; a company target also keeps the old verifying endpoint.
                if (type == typeof(AppLogin602))
                {
                    if (ChangedValues != 0)
                    {
                        Login = mPrevLogin;
                        (Login as AppLogin602).Change(mAlias.Text, mUsername.Text, mPassword.Text);
                    }
                }
                else if (type == typeof(AppLoginCompany))
                    Login = createCompanyLogin(mPrevLogin.ID, credentialsUrl, mPrevLogin.LoginVerifyingEndpoint);
                else if (type == typeof(AppLoginSofa))
                    Login = createSofaLogin(mPrevLogin.ID, serviceEnviornment);
                else if (type == typeof(AppLoginMSEntra))
                    Login = createMSEntraLogin(mPrevLogin.ID, mAlias.Text);
            }
            else if (mPrevLogin is AppLoginCompany)
            {
                if (type == typeof(AppLogin602))
                    Login = create602Login(mPrevLogin.ID, serviceEnviornment);
                else if (type == typeof(AppLoginCompany))
                {
                    if (ChangedValues != 0)
                    {
                        Login = mPrevLogin;
                        (Login as AppLoginCompany).Change(mAlias.Text, mUsername.Text, mPassword.Text, credentialsUrl);
                    }
                }
                else if (type == typeof(AppLoginSofa))
                    Login = createSofaLogin(mPrevLogin.ID, serviceEnviornment);
                else if (type == typeof(AppLoginMSEntra))
                    Login = createMSEntraLogin(mPrevLogin.ID, mAlias.Text);
            }
            else if (mPrevLogin is AppLoginSofa)
            {
                if (type == typeof(AppLogin602))
                    Login = create602Login(mPrevLogin.ID, serviceEnviornment);
                else if (type == typeof(AppLoginCompany))
                    Login = createCompanyLogin(mPrevLogin.ID, credentialsUrl, mPrevLogin.LoginVerifyingEndpoint);
                else if (type == typeof(AppLoginSofa))
                {
                    if (ChangedValues != 0)
                    {
                        Login = mPrevLogin;
                        (Login as AppLoginSofa).Change(mAlias.Text, mUsername.Text, mPassword.Text);
                    }
                }
                else if (type == typeof(AppLoginMSEntra))
                    Login = createMSEntraLogin(mPrevLogin.ID, mAlias.Text);
            }
            else if (mPrevLogin is AppLoginMSEntra)
            {
                if (type == typeof(AppLogin602))
                    Login = create602Login(mPrevLogin.ID, serviceEnviornment);
                else if (type == typeof(AppLoginCompany))
                    Login = createCompanyLogin(mPrevLogin.ID, credentialsUrl, mPrevLogin.LoginVerifyingEndpoint);
                else if (type == typeof(AppLoginSofa))
                    Login = createSofaLogin(mPrevLogin.ID, serviceEnviornment);
                else if (type == typeof(AppLoginMSEntra))
                {
                    // An MSEntra login only has an alias to change, so only the Alias flag is
                    // tested.
                    if ((ChangedValues & eChangedValues.Alias) == eChangedValues.Alias)
                    {
                        Login = mPrevLogin;
                        (Login as AppLoginMSEntra).Change(mAlias.Text);
                    }
                }
            }
            // Null here means a same-type edit with nothing changed, and the dialog neither saves
            // nor closes.
            if (Login == null)
                return;

            // An in-place change leaves Login equal to mPrevLogin, so saving the vault is enough.
            if (Login.Equals(mPrevLogin))
            {
                if (!StoreLogins())
                {
                    Util.ShowMessage(this, Resources.Error_EditLogin_FailedToStoreChangesToCurrent, Resources.Error, MessageBoxButtons.OK, MessageBoxIcon.Error, false);
                    return;
                }
            }
            else if (mPrevLogin == null || isSaveAsNew)
            {
                if (!AddLogin(Login))
                {
                    DialogResult res = Util.ShowMessage(this, Resources.Error_EditLogin_FailedToAddNew, Resources.Error, MessageBoxButtons.OK, MessageBoxIcon.Error, false);
                    return;
                }
            }
            else
            {
                // A type change swaps objects in the vault. The default flag is copied first, and
                // the old login is removed without saving because AddLogin follows at once.
                if (mPrevLogin.IsDefault)
                    Login.IsDefault = true;
                if (!RemoveLogin(mPrevLogin, false))
                {
                    DialogResult res = Util.ShowMessage(this, Resources.Error_EditLogin_FailedToChangeType, Resources.Warning, MessageBoxButtons.OK, MessageBoxIcon.Warning, false);
                    return;
                }

                if (!AddLogin(Login))
                {
                    DialogResult res = Util.ShowMessage(this, Resources.Error_EditLogin_FailedToChangeType, Resources.Warning, MessageBoxButtons.OK, MessageBoxIcon.Warning, false);
                    return;
                }
            }

            this.DialogResult = DialogResult.OK;
            this.Close();
        }

#pragma warning disable
        /// <summary>
        /// A null ID picks the constructor without an ID. Otherwise the edited login's ID is reused
        /// so the replacement keeps its identity.
        /// </summary>
        private AppLogin602 create602Login(string id, ServiceEnvironment environment)
        {
            if (id == null)
                return new AppLogin602(mAlias.Text, mUsername.Text, mPassword.Text, AppLogin.eOrigin.AddDialog, false, environment);
            return new AppLogin602(id, mAlias.Text, mUsername.Text, mPassword.Text, AppLogin.eOrigin.AddDialog, false, environment);
        }
#pragma warning restore

        /// <summary>
        /// Same ID rule as create602Login; the URL is the normalised credentialsUrl from mOK_Click.
        /// </summary>
        private AppLoginCompany createCompanyLogin(string id, string url)
        {
            if (id == null)
                return new AppLoginCompany(mAlias.Text, mUsername.Text, mPassword.Text, url, AppLogin.eOrigin.AddDialog, false);
            return new AppLoginCompany(id, mAlias.Text, mUsername.Text, mPassword.Text, url, AppLogin.eOrigin.AddDialog, false);
        }

        /// <summary>
        /// Used on a type change so the new company login keeps the verifying endpoint of the login
        /// it replaces.
        /// </summary>
        private AppLoginCompany createCompanyLogin(string id, string url, eVerifyingEndpoint verifyingEndpoint)
        {
            AppLoginCompany login = createCompanyLogin(id, url);
            login.LoginVerifyingEndpoint = verifyingEndpoint;
            return login;
        }

#pragma warning disable
        private AppLoginSofa createSofaLogin(string id, ServiceEnvironment environment)
        {
            if (id == null)
                return new AppLoginSofa(mAlias.Text, mUsername.Text, mPassword.Text, AppLogin.eOrigin.AddDialog, false, environment);
            return new AppLoginSofa(id, mAlias.Text, mUsername.Text, mPassword.Text, AppLogin.eOrigin.AddDialog, false, environment);
        }
#pragma warning restore

        /// <summary>
        /// Takes the alias as an argument and passes a null window to the constructor.
        /// </summary>
        private AppLoginMSEntra createMSEntraLogin(string id, string alias)
        {
            return new AppLoginMSEntra(id, alias, (IWin32Window)null);
        }

        /// <summary>
        /// Disposes the designer container when there is one, then the base form.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds and lays out the controls, taking control names from StringPool and other
        /// settings from the form resources. The user-name box is wired to mAlias_TextChanged,
        /// while the alias, URL and password boxes share mLogin_TextChanged. mCancel closes with
        /// Cancel as the CancelButton, but mOK has no DialogResult, so mOK_Click decides whether
        /// the form closes.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(EditLoginForm));
            this.mLabel = new System.Windows.Forms.Label();
            this.mAliasLabel = new System.Windows.Forms.Label();
            this.mAlias = new System.Windows.Forms.TextBox();
            this.mLoginTypeLabel = new System.Windows.Forms.Label();
            this.mLogin = new System.Windows.Forms.ComboBox();
            this.mLoginPanel = new System.Windows.Forms.Panel();
            this.mURLPanel = new System.Windows.Forms.Panel();
            this.mURLLabel = new System.Windows.Forms.Label();
            this.mDetect = new System.Windows.Forms.Button();
            this.mURL = new System.Windows.Forms.TextBox();
            this.mPassword = new System.Windows.Forms.TextBox();
            this.mPasswordLabel = new System.Windows.Forms.Label();
            this.mUsername = new System.Windows.Forms.TextBox();
            this.mUsernameLabel = new System.Windows.Forms.Label();
            this.mNew = new System.Windows.Forms.CheckBox();
            this.mOK = new System.Windows.Forms.Button();
            this.mCancel = new System.Windows.Forms.Button();
            this.mLoginPanel.SuspendLayout();
            this.mURLPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // mLabel
            // 
            resources.ApplyResources(this.mLabel, StringPool.ReadString(41));
            this.mLabel.Name = StringPool.ReadString(41);
            // 
            // mAliasLabel
            // 
            resources.ApplyResources(this.mAliasLabel, StringPool.ReadString(54));
            this.mAliasLabel.Name = StringPool.ReadString(54);
            // 
            // mAlias
            // 
            resources.ApplyResources(this.mAlias, StringPool.ReadString(500));
            this.mAlias.Name = StringPool.ReadString(500);
            this.mAlias.TextChanged += new System.EventHandler(this.mLogin_TextChanged);
            this.mAlias.KeyDown += new System.Windows.Forms.KeyEventHandler(this.mAlias_KeyDown);
            // 
            // mLoginTypeLabel
            // 
            resources.ApplyResources(this.mLoginTypeLabel, StringPool.ReadString(100));
            this.mLoginTypeLabel.Name = StringPool.ReadString(100);
            // 
            // mLogin
            // 
            resources.ApplyResources(this.mLogin, StringPool.ReadString(515));
            this.mLogin.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.mLogin.FormattingEnabled = true;
            this.mLogin.Name = StringPool.ReadString(515);
            this.mLogin.SelectedIndexChanged += new System.EventHandler(this.mLogin_SelectedIndexChanged);
            // 
            // mLoginPanel
            // 
            resources.ApplyResources(this.mLoginPanel, StringPool.ReadString(534));
            this.mLoginPanel.Controls.Add(this.mURLPanel);
            this.mLoginPanel.Controls.Add(this.mPassword);
            this.mLoginPanel.Controls.Add(this.mPasswordLabel);
            this.mLoginPanel.Controls.Add(this.mUsername);
            this.mLoginPanel.Controls.Add(this.mUsernameLabel);
            this.mLoginPanel.Name = StringPool.ReadString(534);
            // 
            // mURLPanel
            // 
            resources.ApplyResources(this.mURLPanel, StringPool.ReadString(567));
            this.mURLPanel.Controls.Add(this.mURLLabel);
            this.mURLPanel.Controls.Add(this.mDetect);
            this.mURLPanel.Controls.Add(this.mURL);
            this.mURLPanel.Name = StringPool.ReadString(567);
            // 
            // mURLLabel
            // 
            resources.ApplyResources(this.mURLLabel, StringPool.ReadString(598));
            this.mURLLabel.Name = StringPool.ReadString(598);
            // 
            // mDetect
            // 
            resources.ApplyResources(this.mDetect, StringPool.ReadString(611));
            this.mDetect.Name = StringPool.ReadString(611);
            this.mDetect.UseVisualStyleBackColor = true;
            this.mDetect.Click += new System.EventHandler(this.mDetect_Click);
            // 
            // mURL
            // 
            resources.ApplyResources(this.mURL, StringPool.ReadString(646));
            this.mURL.Name = StringPool.ReadString(646);
            this.mURL.TextChanged += new System.EventHandler(this.mLogin_TextChanged);
            // 
            // mPassword
            // 
            resources.ApplyResources(this.mPassword, StringPool.ReadString(671));
            this.mPassword.Name = StringPool.ReadString(671);
            this.mPassword.TextChanged += new System.EventHandler(this.mLogin_TextChanged);
            // 
            // mPasswordLabel
            // 
            resources.ApplyResources(this.mPasswordLabel, StringPool.ReadString(684));
            this.mPasswordLabel.Name = StringPool.ReadString(684);
            // 
            // mUsername
            // 
            resources.ApplyResources(this.mUsername, StringPool.ReadString(697));
            this.mUsername.Name = StringPool.ReadString(697);
            this.mUsername.TextChanged += new System.EventHandler(this.mAlias_TextChanged);
            // 
            // mUsernameLabel
            // 
            resources.ApplyResources(this.mUsernameLabel, StringPool.ReadString(148));
            this.mUsernameLabel.Name = StringPool.ReadString(148);
            // 
            // mNew
            // 
            resources.ApplyResources(this.mNew, StringPool.ReadString(710));
            this.mNew.Name = StringPool.ReadString(710);
            this.mNew.UseVisualStyleBackColor = true;
            // 
            // mOK
            // 
            resources.ApplyResources(this.mOK, StringPool.ReadString(733));
            this.mOK.Name = StringPool.ReadString(733);
            this.mOK.UseVisualStyleBackColor = true;
            this.mOK.Click += new System.EventHandler(this.mOK_Click);
            // 
            // mCancel
            // 
            resources.ApplyResources(this.mCancel, StringPool.ReadString(748));
            this.mCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.mCancel.Name = StringPool.ReadString(748);
            this.mCancel.UseVisualStyleBackColor = true;
            // 
            // EditLoginForm
            // 
            resources.ApplyResources(this, StringPool.ReadString(232));
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.mCancel;
            this.Controls.Add(this.mCancel);
            this.Controls.Add(this.mOK);
            this.Controls.Add(this.mNew);
            this.Controls.Add(this.mLoginPanel);
            this.Controls.Add(this.mLogin);
            this.Controls.Add(this.mLoginTypeLabel);
            this.Controls.Add(this.mAlias);
            this.Controls.Add(this.mAliasLabel);
            this.Controls.Add(this.mLabel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = StringPool.ReadString(767);
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.mLoginPanel.ResumeLayout(false);
            this.mLoginPanel.PerformLayout();
            this.mURLPanel.ResumeLayout(false);
            this.mURLPanel.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
