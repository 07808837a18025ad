/*
 * Windows Forms dialog that lets the user choose or type a login, authenticates it, lists that
 * user's HSM certificates and imports the new valid ones into the current user's certificate
 * store. The login combo is filled from LoginVault, with an AppLoginOther entry always added last;
 * the login and OAuth buttons both call PerformLogin. PerformLogin runs PerformLoginPreDialog and
 * the certificate listing on a worker task, then handles the outcome back on the UI thread.
 * PerformLoginPreDialog probes account-info endpoints to settle the login type and service URL,
 * and stores them in ClientState.CurrentUser, which the HSM service then reads. State shared with
 * the rest of the program lives in ClientState, while the Options flags drive auto-login, silent
 * messages, automatic closing and an optional countdown that closes the dialog.
 */
using System;
using System.IO;
using System.ComponentModel;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Net;
using System.Globalization;
using System.Text;
using System.Drawing;
using QuameLor.Core;
using QuameLor.Core.Widgets;
using QuameLor.Core.HSM;
using QuameLor.Core.FormFlow;
using QuameLor.Core.Login;
using QuameLor.Core.Login.Sofa;
using QuameLor.Core.Login.SecuStamp;
using QuameLor.Core.Logging;
using QuameLor.Core.MSAL;
using static QuameLor.Core.DetailedMessageDlg;

using System.Threading.Tasks;

namespace App
{
    public partial class LoginCertificateDialog : LocalizedForm
    {
        /// <summary>
        /// Bit flags that can be combined. For example, LogInAutomatically | CloseAutomatically is
        /// 1 + 4 = 5, and HasFlag tests each bit on its own.
        /// </summary>
        [Flags]
        public enum Options
        {
            /// <summary>
            /// Passed by LoginDialog_Load into FillLoginCombo, so the selected or remembered login
            /// is used for a login as soon as the combo is filled.
            /// </summary>
            LogInAutomatically = 1 << 0,
            /// <summary>
            /// When set, a successful login hands the certificate list to the import path in
            /// PerformLogin. Without it the dialog closes with OK and imports nothing.
            /// </summary>
            ImportCertificates = 1 << 1,
            /// <summary>
            /// Closes the dialog with OK after the import outcome has been handled. When combined
            /// with LogInAutomatically and no saved logins exist, FillLoginCombo cancels at once
            /// unless InvokedByCommand is also set.
            /// </summary>
            CloseAutomatically = 1 << 2,
            TopMost = 1 << 3,
            /// <summary>
            /// Makes the private ShowMessage wrapper return DialogResult.Ignore instead of showing
            /// a box. Calls that go straight to Util.ShowMessage still show.
            /// </summary>
            SilentImport = 1 << 4,
            /// <summary>
            /// Replaces the login button text and the wait message with the wording for fetching
            /// server certificates.
            /// </summary>
            UIMode_ListCerts = 1 << 5,
            /// <summary>
            /// Skips the organization selection dialog when several FormFlow organizations exist.
            /// It also skips the error raised when none was selected.
            /// </summary>
            NoFFOrganizationPrompt = 1 << 6,
            /// <summary>
            /// Suppresses the wait overlay and BringToFront. Together with CloseAutomatically, it
            /// also closes the dialog with OK after an exception or HSM error.
            /// </summary>
            Minimized = 1 << 7,
            /// <summary>
            /// Stops FillLoginCombo from cancelling when there are no saved logins. It is also
            /// negated and passed as the second argument of AppLogin.Equals when matching the
            /// requested login.
            /// </summary>
            InvokedByCommand = 1 << 8,
            DontDisplayMyCerts = 1 << 9,
        }

        /// <summary>
        /// InitializeComponent must run before cb_AfterCtor, because that step positions and fills
        /// controls. alogin may be null, in which case FillLoginCombo falls back to the remembered
        /// default login.
        /// </summary>
        public LoginCertificateDialog(QuameLor.Core.Login.AppLogin alogin, Options options)
        {
            QuameLor.Core.Logging.Logger.DebugLog("LoginDialog c-tor, alogin: " + (alogin?.ToString() ?? "null") + " ...");

            //
            // The InitializeComponent() call is required for Windows Forms designer support.
            //
            InitializeComponent();
            // Controls exist from this point on, so resizing and the environment label can be
            // applied.
            cb_AfterCtor();


            // Stored before any Load, so FillLoginCombo can preselect this login or fall back to
            // the 'other' entry showing its credentials.
            mLoginToUse = alogin;
            SetDialogOptions(options);
        }

        private void cb_AfterCtor()
        {
            // Done before any web request this dialog may send, including the automatic login
            // started from Load.
            Util.SetSecurityProtocol();
            Util.SetCertValidationCallback(this);

            // Calls the resize handler directly with null arguments, which it ignores, so the
            // initial layout is centered before the form is shown.
            LoginDialog_Resize(null, null);
            cb_displayUserEnvToDo();
        }

        /// <summary>
        /// Guards LoginDialog_Load so it installs the server certificate validation callback at
        /// most once per dialog instance.
        /// </summary>
        private bool mCertValidationCallbackSet = false;
        /// <summary>
        /// Login the dialog is working with. It is set by the constructor, by combo selection while
        /// response is enabled, by SaveLogin and by ReloadLogins (to null). A null value means the
        /// remembered default is used.
        /// </summary>
        private AppLogin mLoginToUse = null;
        private System.ComponentModel.BackgroundWorker workerLogin = null;
        /// <summary>
        /// Seconds before the dialog cancels itself; the caller must set it before Load. Zero or
        /// less means no countdown timer is created.
        /// </summary>
        public int countdownSeconds;
        private System.Windows.Forms.Timer countdownTimer;
        /// <summary>
        /// True from the start of PerformLogin until the certificate listing finishes.
        /// countdownTimer_Tick checks it so a running login is not cancelled by the timeout.
        /// </summary>
        private bool mLoginInProgress;
        /// <summary>
        /// Decremented once per timer tick and shown in progressCountdown.
        /// </summary>
        private int mCountdownRemaining;
        private LoginImportDialog mImportLoginDlg;
        /// <summary>
        /// Used by FillLoginCombo as the login to select when the DefaultOAuthLogin setting equals
        /// the name of OAuthProvider.None.
        /// </summary>
        private _AppLoginOAuth mMSEntraDefaultLogin;
        private IWin32Window mParentWindow;
        /// <summary>
        /// Filled by ListCertsEx on the worker task. PerformLogin also uses this same list instance
        /// as the result marker that selects the import path.
        /// </summary>
        private List<HSMCertificate> mHSMCertificates;
        private string mAuxText = string.Empty;

        public List<HSMCertificate> Certificates { get => mHSMCertificates; }

        /// <summary>
        /// Raised after the import path has run, either with the listed certificates when nothing
        /// new was importable or with ClientState.Certificates after an import attempt.
        /// </summary>
        public delegate void CertificatesImportedHandler(List<HSMCertificate> importedCertificates, LoginCertificateDialog.Options loginDlgOptions);
        public event CertificatesImportedHandler CertificatesImported;

        public Options DialogOptions { get; private set; }

        /// <summary>
        /// On success data is null; on an HSM listing failure data is the error message text.
        /// Subscribers are called on the UI thread through RaiseLoginCompleted.
        /// </summary>
        public delegate void LoginCompletedHandler(bool success, object data);
        public event LoginCompletedHandler LoginCompleted;
        private delegate void RefreshHandler();

        /// <summary>
        /// Only replaces the flags; behaviour already triggered, such as the automatic login
        /// started from Load, is not redone.
        /// </summary>
        public void SetDialogOptions(Options options)
        {
            QuameLor.Core.Logging.Logger.Log(string.Format("LoginDialog options: {0}", options), Logger.Verbosity.Debug);

            this.DialogOptions = options;
        }

        /// <summary>
        /// Routes dialog messages through the SilentImport check, so unattended imports never block
        /// on a box. Callers receive Ignore in that mode and must not depend on a user answer.
        /// </summary>
        private DialogResult ShowMessage(IWin32Window owner, string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            if (!DialogOptions.HasFlag(Options.SilentImport))
                return Util.ShowMessage(owner, text, caption, buttons, icon, false);
            else
                return DialogResult.Ignore;
        }

        /// <summary>
        /// Rebuilds the combo from stored secondary logins plus a trailing AppLoginOther entry and
        /// selects the login to use. When linLoginAfter is true it also starts PerformLogin with
        /// that login. Errors are logged, and all except a missing file are shown as a warning.
        /// </summary>
        public void FillLoginCombo(bool linLoginAfter)
        {
            QuameLor.Core.Logging.Logger.DebugLog("LoginDialog.PopulateLoginCombo, mLoginToUse: " + (mLoginToUse?.ToString() ?? "null"));

            List<string> errors = new List<string>();
            // Clears any error text from a previous attempt before the list is rebuilt.
            label_Error.Text = "";

            int selectedIndex = -1;
            int currentIndex = 0;
            try
            {
                List<AppLogin> applogins = LoginVault.GetLogins(StoredLoginManager.StoredLoginType.SecondaryLogins, true, true);
                // With no stored logins, an unattended auto-login has nothing to use, so the
                // dialog closes as Cancel instead of waiting for input.
                if (applogins.Count == 0)
                {
                    if (DialogOptions.HasFlag(Options.LogInAutomatically) &&
                        DialogOptions.HasFlag(Options.CloseAutomatically) &&
                        !DialogOptions.HasFlag(Options.InvokedByCommand))
                    {
                        QuameLor.Core.Logging.Logger.Log("LoginDialog.PopulateLoginCombo Auto-login requested, but no saved logins found. Ending.", Logger.Verbosity.Debug);
                        DialogResult = DialogResult.Cancel;
                        Close();
                        return;
                    }
                }

                // The 'other' entry is always last, so Items.Count - 1 later selects free entry of
                // username and password.
                applogins.Add(new AppLoginOther());

                linLoginCombo.Items.Clear();
                foreach (AppLogin al in applogins)
                {
                    linLoginCombo.Items.Add(al);
                    // Only the first stored login equal to mLoginToUse is taken. For example, with
                    // stored logins A, B, B and mLoginToUse equal to B, selectedIndex becomes 1.
                    if (mLoginToUse != null)
                    {
                        if (selectedIndex < 0)
                        {
                            if (mLoginToUse.Equals(al, !DialogOptions.HasFlag(Options.InvokedByCommand)))
                            {
                                selectedIndex = currentIndex;

                                QuameLor.Core.Logging.Logger.Log(string.Format("LoginDialog.PopulateLoginCombo match with previous user {0}: {1}", currentIndex, al.Alias), Logger.Verbosity.Debug);
                            }
                        }
                    }
                    currentIndex++;
                }

                // The combo is locked whenever LoginVault reports a current user, so that user
                // cannot switch logins here.
                linLoginCombo.Enabled = linLoginCombo.Items.Count > 0 && !LoginVault.HasCurrentUser();

                if (mLoginToUse != null)
                {
                    if (selectedIndex >= 0)
                    {
                        linLoginCombo.SelectedIndex = selectedIndex;
                    }
                    else
                    {
                        // Selecting the 'other' entry would let the change handler replace
                        // mLoginToUse with the placeholder. Response is switched off around the
                        // selection, and the controls are then filled from the unmatched login.
                        DisableComboResponse();

                        linLoginCombo.SelectedIndex = linLoginCombo.Items.Count - 1;

                        EnableComboResponse();

                        updateAppLoginControls(mLoginToUse);
                    }

                    if (linLoginAfter)
                    {
                        QuameLor.Core.Logging.Logger.Log(string.Format("LoginDialog.PopulateLoginCombo linLoginAfter Performing login with {0} ...", mLoginToUse.Alias), Logger.Verbosity.Debug);

                        PerformLogin(mLoginToUse);
                    }
                }
                else
                {
                    // Starts on the 'other' entry, so the fields stay editable when no remembered
                    // login is found or it is not in the list.
                    linLoginCombo.SelectedIndex = linLoginCombo.Items.Count - 1;

                    QuameLor.Core.Login.AppLogin lastLogin = null;
                    // The stored setting is compared as a string with the name of
                    // OAuthProvider.None to choose between the OAuth default field and the vault's
                    // default login.
                    if (OAuthProvider.None.ToString().Equals(eToken.Properties.Settings.Default.DefaultOAuthLogin))
                    {
                        lastLogin = mMSEntraDefaultLogin;
                    }
                    else
                    {
                        // Try to restore the last login
                        lastLogin = LoginVault.GetDefaultLogin();
                    }

                    if (lastLogin != null)
                    {
                        // If lastLogin is not among the items, the ComboBox keeps the 'other'
                        // entry selected.
                        linLoginCombo.SelectedItem = lastLogin;

                        if (linLoginAfter)
                        {
                            QuameLor.Core.Logging.Logger.Log(string.Format("LoginDialog.PopulateLoginCombo linLoginAfter Performing login with remembered {0} ...", lastLogin.Alias), Logger.Verbosity.Debug);

                            PerformLogin(lastLogin);
                        }
                    }
                }

                // When a current user exists the credential fields, the remember checkbox and the
                // import link are disabled or hidden, so only the preset login can be used.
                if (LoginVault.HasCurrentUser())
                {
                    QuameLor.Core.Logging.Logger.Log("LoginDialog.PopulateLoginCombo Citrix environment detected.", Logger.Verbosity.Debug);

                    textSmartcardUsername.Enabled = textSmartcardPin.Enabled = false;
                    cbRememberPassword.Enabled = false;
                    btnImportLogin.Visible = false;
                }
                else
                {
                    btnImportLogin.Visible = true;
                }
            }
            catch (FileNotFoundException)
            {
                // A missing login file just leaves the combo empty, with no message to the user.
                QuameLor.Core.Logging.Logger.Log("LoginDialog.PopulateLoginCombo LoginInfo.txt file not found.", Logger.Verbosity.Debug);
            }
            catch (Exception ex)
            {
                QuameLor.Core.Logging.Logger.Log("LoginDialog.PopulateLoginCombo Exception: " + ex.ToString(), Logger.Verbosity.Debug);


                // The message uses Util.ShowMessage directly, so it appears even with
                // SilentImport.
                var dr = QuameLor.Core.Util.ShowMessage(this, string.Format(eToken.Properties.Resources.Error_FillLoginCombo, ex.Message), QuameLor.Core.Properties.Resources.Warning, MessageBoxButtons.OK, MessageBoxIcon.Warning, false);
            }
        }

        /// <summary>
        /// Clears the requested login first, so the combo falls back to the remembered default and
        /// no login starts.
        /// </summary>
        public void ReloadLogins()
        {
            mLoginToUse = null;
            FillLoginCombo(false);
        }

        private void cb_displayUserEnvToDo()
        {
            // The environment name is shown only for non-production service environments, so
            // testers can see which backend is in use.
            if (RegistrySettings.Debug.UserEnv != ServiceEnvironment.Prod)
            {
                label_UserEnv.Visible = true;
                label_UserEnv.Text = RegistrySettings.Debug.UserEnv.ToString();
            }
            else
                label_UserEnv.Visible = false;
        }

        private void LoginDialog_Resize(object sender, EventArgs e)
        {
            // Centers the control horizontally: for a form width of 400 and a logo width of 100,
            // Left becomes 150.
            singoLogo.Left = (this.Width - singoLogo.Width) / 2;
            errorsLabel.Left = (this.Width - errorsLabel.Width) / 2;
            inputPanel.Left = (this.Width - inputPanel.Width) / 2;
        }

        #region Login
        /// <summary>
        /// Sends one request and returns the response. With a username it uses Basic credentials;
        /// without one it uses the process's default NTLM credentials. HttpWebRequest.GetResponse
        /// throws WebException for error statuses such as 401, so callers handle those in catch
        /// blocks rather than by checking StatusCode.
        /// </summary>
        private HttpWebResponse SendAppLogin(string URL, string username, string password, string Method = "GET", Traceparent tp = null)
        {
            Logger.Log("LoginDialog.SendAppLogin on URL: " + Util.StringValueOrNullStr(URL) + ", username: " + Util.StringValueOrNullStr(username) + ", Method: " + Method + " ...", Logger.Verbosity.Debug);
            // Indent and Unindent are paired through the finally block, so log nesting stays
            // balanced even when the request throws.
            Logger.Indent(1);

            HttpWebResponse response = null;
            try
            {
                HttpWebRequest request = (HttpWebRequest)HttpWebRequest.Create(URL);
                // A null or empty Method falls back to GET.
                request.Method = string.IsNullOrEmpty(Method) ? "GET" : Method;

                // Apply Proxy
                WebRequest req = Util.ApplyProxy(request);

                // The Basic header is built from "username:password" in UTF-8 and Base64, and
                // Credentials is set as well.
                if (!string.IsNullOrEmpty(username))
                {
                    // Manual BASIC authentication for both requests, because it might be 302-redirected
                    request.Headers.Add("Authorization", "Basic " + Convert.ToBase64String(new System.Text.UTF8Encoding().GetBytes(username + ":" + password)));

                    request.Credentials = new NetworkCredential(username, password);
                }
                else
                {
                    request.Credentials = CredentialCache.DefaultNetworkCredentials.GetCredential(new Uri(URL), "NTLM");
                    request.UseDefaultCredentials = true;
                }
                request.ContentType = "application/json";
                request.UserAgent = QuameLor.Core.Common.AppUserAgent;
                // Reuses the caller's trace context when one is given, so a retry can stay on the
                // same trace; otherwise a fresh one is generated.
                request.Headers.Add("traceparent", (tp ?? Traceparent.GenerateNew(false)).ToString());

                response = (HttpWebResponse)request.GetResponse();
                return response;
            }
            finally
            {
                Logger.Unindent(1);
                // The status is logged as null when GetResponse threw before a response was
                // assigned.
                Logger.Log("LoginDialog.SendAppLogin result: " + (response == null ? "null" : response.StatusCode.ToString()) + " ...", Logger.Verbosity.Debug);
            }
        }

        /// <summary>
        /// Works out which kind of login to use and which service URL belongs to it, then binds
        /// both to ClientState.CurrentUser. It may return a different AppLogin object than it was
        /// given, because probe responses can rewrap the login. When an SDK URL is found, it calls
        /// itself again with a new AppLoginCompany.
        /// </summary>
        private async System.Threading.Tasks.Task<AppLogin> PerformLoginPreDialog(AppLogin loginToUse)
        {
            Logger.Log(StringPool.ReadString(39026), Logger.Verbosity.Debug);
            Logger.Indent(1);

            try
            {
                // Load the settings
                if (loginToUse == null)
                    throw new System.ArgumentNullException();

                Logger.Log(StringPool.ReadString(18778) + loginToUse.GetType().Name, Logger.Verbosity.Debug);

                string SDKururl = null;

                // Every attempt starts from a fresh current-user record, so data from an earlier
                // login cannot leak into this one.
                ClientState.CurrentUser = new CurrentUserData(false);

                // Prepare the traceparent
                Traceparent tp = Traceparent.GenerateNew(false);

                FFAuth ff = null;
                // Only company logins are checked for a FormFlow organization URL. FFAuth.GetInfo
                // must succeed before organizations can be counted, and its status message becomes
                // the exception text on failure.
                if (loginToUse is AppLoginCompany alc)
                {
                    if (FFAuth.CheckUrl(alc.URL))
                    {
                        // This is a FormFlow organization URL ...
                        QuameLor.Core.Logging.Logger.Log("LoginDialog.PerformLoginPreDialog Is a FormFlow organization URL.", Logger.Verbosity.Debug);

                        ff = new FFAuth(alc.URL, alc.Username, alc.Password);

                        if (!ff.GetInfo())
                        {
                            throw new System.Exception(ff.LastStatusMessage);
                        }

                        // If we have more organizations, show a selection dialog
                        if (ff.FFOrganizationCount > 1)
                        {
                            // Open the Organization Selection Dialog
                            if (!DialogOptions.HasFlag(Options.NoFFOrganizationPrompt))
                            {
                                // This method runs on a worker task, so the organization dialog is
                                // shown on the UI thread through Invoke, which blocks until the
                                // user closes it.
                                this.Invoke(new Action(delegate
                                {
                                    FFOrganizationDlg ffOrgDlg = new FFOrganizationDlg(ff.FFOrganizations);

                                    if (ffOrgDlg.ShowDialog(this) == DialogResult.OK)
                                    {
                                        // OK has been selected
                                        ff.SetSelectedFFOrganizationIndex(ffOrgDlg.SelectedIndex);
                                        if (ff.SelectedFFOrganization != null)
                                        {
                                            QuameLor.Core.Logging.Logger.Log("LoginDialog.PerformLoginPreDialog Organization selected: " + ff.SelectedFFOrganization.Name + " ...", Logger.Verbosity.Debug);
                                        }
                                    }
                                    else
                                    {
                                        QuameLor.Core.Logging.Logger.Log("LoginDialog.PerformLoginPreDialog No FF organization selected ...", Logger.Verbosity.Debug);
                                        // Cancelling the dialog clears the selection, which the
                                        // check below turns into an error unless prompts are
                                        // suppressed.
                                        ff.SetSelectedFFOrganizationIndex(-1);
                                    }
                                }));
                            }
                        }
                    }
                }

                if (ff != null)
                {
                    // A FormFlow login without an authentication URL cannot continue, so the
                    // attempt fails with a localized error.
                    if (string.IsNullOrEmpty(ff.GetAuthURL()))
                    {
                        QuameLor.Core.Logging.Logger.Log("LoginDialog.PerformLoginPreDialog No LansaTro URL can be obtained.", Logger.Verbosity.Debug);
                        throw new System.Exception(QuameLor.Core.Properties.Resources.Error_FF_NoSDKUrl);
                    }

                    // The no-organization error is raised only when organizations exist and
                    // prompts were allowed. With NoFFOrganizationPrompt, or with no organizations
                    // at all, the login continues without one.
                    if (ff.SelectedFFOrganization == null)
                    {
                        if (ff.FFOrganizationCount > 0)
                        {
                            if (!DialogOptions.HasFlag(Options.NoFFOrganizationPrompt))
                            {
                                QuameLor.Core.Logging.Logger.Log("LoginDialog.PerformLoginPreDialog No organization selected, but some available.", Logger.Verbosity.Debug);
                                throw new System.Exception(QuameLor.Core.Properties.Resources.Error_FF_NoOrganizationSelected);
                            }
                        }
                    }
                    // Stored so the certificate import can later pass the selected organization to
                    // SystemStore.AddCert.
                    ClientState.CurrentUser.FFAuth = ff;
                }
                else if (loginToUse is AppLoginCompany)
                {
                    // Keep the type of login
                }
                else
                {
                    if (loginToUse is AppLoginSofa)
                    {
                        // Sofa logins go straight to the Sofa account-info endpoint and reuse this
                        // attempt's trace.
                        var resp = SendAppLogin(AppLoginSofa.GetAccInfoUrl(), loginToUse.Username, loginToUse.Password, tp: tp);
                        if (resp != null)
                        {
                            if (resp.StatusCode == HttpStatusCode.OK)
                            {
                                // Parse the LoginInfo
                                loginToUse.LoginVerifyingEndpoint = eVerifyingEndpoint.PlainResultSecuStampVerifying;
                                // An SDK URL is taken from the parsed login info only when it is
                                // non-empty.
                                var SofaInfo = new SofaLoginInfoParser(resp);

                                if (!string.IsNullOrEmpty(SofaInfo.LoginInfo?.LansaTroSDKUrl))
                                    SDKururl = SofaInfo.LoginInfo.LansaTroSDKUrl;
                            }
                        }
                    }
                    else if (loginToUse is AppLogin602 || loginToUse is AppLoginOther)
                    {
                        // Records whether the Sofa retry below succeeded, which decides the
                        // verifying endpoint of the company login built later.
                        bool usingSofa = false;

                        try
                        {
                            // First probe for 602 and 'other' logins. A 200 reply means the
                            // default account-info service accepted the credentials.
                            var resp = SendAppLogin(QuameLor.Core.Common.GetAccInfoUrl() + "/AccInfo.aspx", loginToUse.Username, loginToUse.Password);
                            if (resp != null)
                            {
                                if (resp.StatusCode == HttpStatusCode.OK)
                                {
                                    // We have to be ready for both SecuStamp and SofaServer here
                                    var envResolver = RegistrySettings.Debug.UserEnv;

                                    // The login is rebuilt as an AppLogin602 with the current
                                    // service environment, whatever its original subclass. Later
                                    // steps therefore work with the new object, not the caller's
                                    // one.
                                    loginToUse = new AppLogin602(loginToUse.Alias,
                                                                 loginToUse.Username,
                                                                 loginToUse.Password,
                                                                 loginToUse.Origin,
                                                                 true,
                                                                 envResolver);
                                    loginToUse.LoginVerifyingEndpoint = eVerifyingEndpoint.SofaCrtPaVerifying;

                                    // Parse the LoginInfo
                                    var secustampPlainInfo = new SecustampPlainInfoParser(resp);

                                    if (!string.IsNullOrEmpty(secustampPlainInfo.LansaTroSDKUrl))
                                        SDKururl = secustampPlainInfo.LansaTroSDKUrl;

                                }
                            }
                        }
                        catch (WebException ex)
                        {
                            // A 401 from the first probe triggers one retry against the Sofa
                            // account-info endpoint. Any other WebException is swallowed here, and
                            // the login continues with a null SDKururl.
                            if (ex.Response is HttpWebResponse resp)
                            {
                                if (resp.StatusCode == HttpStatusCode.Unauthorized)
                                {
                                    // SecuStamp backend, retry the request with ServiceType=SOFA
                                    QuameLor.Core.Logging.Logger.Log("LoginDialog.PerformLoginPreDialog First request to AccInfo.aspx returned Unauthorized - retrying with service type SOFA...", Logger.Verbosity.Debug);

                                    // The retry keeps the trace but gets a new parent id, so the
                                    // two requests can be told apart in the trace.
                                    tp.GenerateNewParentId();

                                    var respSofa = SendAppLogin(AppLoginSofa.GetAccInfoUrl(), loginToUse.Username, loginToUse.Password, tp: tp);
                                    if (respSofa != null)
                                    {
                                        if (respSofa.StatusCode == HttpStatusCode.OK)
                                        {
                                            // We have to be ready for both SecuStamp and SofaServer here
                                            QuameLor.Core.Logging.Logger.Log("LoginDialog.PerformLoginPreDialog Obtaining the signinginitialization data 202 ...", Logger.Verbosity.Debug);

                                            usingSofa = true;

                                            var envResolver = RegistrySettings.Debug.UserEnv;
                                            // A login that already comes from the Sofa side is
                                            // kept as it is; all others are rewrapped as
                                            // AppLoginSofa.
                                            if (loginToUse.Origin != AppLogin.eOrigin.AppSofa)
                                                loginToUse = new AppLoginSofa(loginToUse.Alias,
                                                                              loginToUse.Username,
                                                                              loginToUse.Password,
                                                                              loginToUse.Origin,
                                                                              true,
                                                                              envResolver);

                                            loginToUse.LoginVerifyingEndpoint = eVerifyingEndpoint.PlainResultSecuStampVerifying;

                                            // Parse the LoginInfo
                                            var SofaInfo = new SofaLoginInfoParser(respSofa);

                                            if (!string.IsNullOrEmpty(SofaInfo.LoginInfo?.LansaTroSDKUrl))
                                                SDKururl = SofaInfo.LoginInfo.LansaTroSDKUrl;
                                        }
                                    }
                                }
                            }
                        }

                        // An SDK URL returned by either probe restarts the process as a custom-SDK
                        // company login. A URL without an http or https scheme is dropped, and the
                        // code falls back to the default service URL.
                        if (!string.IsNullOrEmpty(SDKururl))
                        {
                            QuameLor.Core.Logging.Logger.Log("LoginDialog.PerformLoginPreDialog Obtained LansaTroSDKUrl: " + SDKururl, Logger.Verbosity.Debug);
                            if (!(SDKururl.StartsWith("https://", StringComparison.OrdinalIgnoreCase) ||
                                  SDKururl.StartsWith("http://", StringComparison.OrdinalIgnoreCase)))   // allow http for custom localhost test servers
                            {
                                QuameLor.Core.Logging.Logger.Log("LoginDialog.PerformLoginPreDialog LansaTroSDKUrl is not https...", Logger.Verbosity.Debug);
                                SDKururl = null;
                            }
                            else
                            {
                                QuameLor.Core.Logging.Logger.Log(StringPool.ReadString(39676) + SDKururl + StringPool.ReadString(841), Logger.Verbosity.Debug);

                                // The new company login keeps the ID, alias and credentials of the
                                // probed login, with origin AppCustomSDK.
                                AppLoginCompany al = new AppLoginCompany(loginToUse.ID,
                                                                         loginToUse.Alias,
                                                                         loginToUse.Username,
                                                                         loginToUse.Password,
                                                                         SDKururl,
                                                                         AppLogin.eOrigin.AppCustomSDK,
                                                                         false);
                                // The verifying endpoint mirrors the backend that answered: the
                                // Sofa retry gives PlainResultSecuStampVerifying, and the direct
                                // probe gives SofaCrtPaVerifying.
                                if (usingSofa)
                                    al.LoginVerifyingEndpoint = eVerifyingEndpoint.PlainResultSecuStampVerifying;
                                else
                                    al.LoginVerifyingEndpoint = eVerifyingEndpoint.SofaCrtPaVerifying;

                                // The recursive call takes the AppLoginCompany branch, so it
                                // either checks FormFlow or keeps the URL. Its result is what this
                                // call returns.
                                return await PerformLoginPreDialog(al);
                            }
                        }
                    }
                    else if (loginToUse is _AppLoginOAuth oauthLogin && oauthLogin is AppLoginMSEntra entraLogin)
                    {
                        // Gives the Entra login this form as parent window for its interactive
                        // steps.
                        entraLogin.SetParentWindow(this);
                        // The token cache is told to remember the account for Sofa-origin logins,
                        // or when the remember checkbox is checked.
                        MSALTokenCacheHelper.Remember = entraLogin.Origin == AppLogin.eOrigin.AppSofa || cbRememberPassword.Checked;
                    }

                    QuameLor.Core.Logging.Logger.Log("LoginDialog.PerformLoginPreDialog Is authenticating with URL: " + ClientState.CurrentUser.UserName + ", type is: " + loginToUse.GetType().Name + " ...", Logger.Verbosity.Debug);

                    // Without an SDK URL the default service URL is used; otherwise LTD-domain
                    // URLs are translated to their service form.
                    if (string.IsNullOrWhiteSpace(SDKururl))
                    {
                        // No SDK URL retrieved => connect and ask it !

                        Logger.Log("LoginDialog.PerformLoginPreDialog Getting QWS URL.", Logger.Verbosity.Debug);

                        SDKururl = Util.GetDefaultQWSUrl();
                    }
                    else
                    {
                        // Also convert to QWS PA HSM if necessary
                        if (QuameLor.Core.Util.CheckUrlEnding_LTD(SDKururl, out bool onLTDDomain))
                        {
                            QuameLor.Core.Logging.Logger.Log("LoginDialog.PerformLoginPreDialog LTD domain URL so using QWS HSM URL.", Logger.Verbosity.Debug);

                            SDKururl = QuameLor.Core.Util.TranslateWSToQWS(SDKururl, true);
                        }
                    }
                }

                // This is it!
                ClientState.CurrentUser.AssociateWithAppLogin(loginToUse, SDKururl);
                // The returned login is the one now bound to the current user. PerformLogin later
                // saves it and attaches it to HSM errors.
                return loginToUse;

            }
            finally
            {
                Logger.Unindent(1);
                Logger.Log("LoginDialog.PerformLoginPreDialog Done.", Logger.Verbosity.Debug);
            }
        }

        /// <summary>
        /// Runs a whole login attempt: disables input, performs the pre-dialog and certificate
        /// listing on a worker task, and then acts on the single result object. That object is true
        /// for a plain login, the certificate list for import, an Exception, or an HSMError. As an
        /// async void method, its outcome reaches callers only through events, dialog results and
        /// the error label.
        /// </summary>
        private async void PerformLogin(AppLogin alogin)
        {
            Logger.Log(StringPool.ReadString(39963), Logger.Verbosity.Debug);
            Logger.Indent(1);

            try
            {
                if (alogin == null)
                    throw new System.ArgumentNullException();

                object result = null;
                // Read by the countdown so the dialog is not cancelled while this attempt is
                // running.
                mLoginInProgress = true;

                label_Error.Visible = false;
                // The input panel stays disabled until the worker task finishes or fails, which
                // blocks a second attempt in parallel.
                inputPanel.Enabled = false;
                Cursor = Cursors.WaitCursor;

                if (!DialogOptions.HasFlag(Options.Minimized))
                {
                    // The wait message depends first on certificate-listing mode and then on
                    // whether the login is OAuth.
                    BeginWaiting(DialogOptions.HasFlag(Options.UIMode_ListCerts) ? eToken.Properties.Resources.Wait_LookingForServerCertificates : (alogin is _AppLoginOAuth) ? eToken.Properties.Resources.Wait_LoggingIn_OAuth : eToken.Properties.Resources.Wait_LoggingIn, false, null);
                }

                try
                {
                    Cursor = Cursors.WaitCursor;     // Keep the user informed
                    // The network work runs off the UI thread. The code after this await resumes
                    // on the UI thread, so it can touch controls directly.
                    await Task.Run(async () =>
                    {
                        AppLogin newLogin = await PerformLoginPreDialog(alogin);

                        // The HSM service object is created once and reused. Later logins only
                        // swap in the new current user.
                        if (ClientState.HsmService == null)
                            ClientState.HsmService = new HSMWebServiceEx(ClientState.CurrentUser);
                        else
                            ClientState.HsmService.SetUserData(ClientState.CurrentUser);

                        if (!ClientState.HsmService.Available)
                            throw new Exception(eToken.Properties.Resources.Error_HSM_NotAvailable);

                        if (alogin is _AppLoginOAuth)
                            UpdateWaitMessage(eToken.Properties.Resources.Wait_GettingCertificates);

                        HSMWebServiceEx.HSMError hsmError = null;

                        int iResult;
                        string errMsg;
                        QuameLor.Core.Logging.Logger.Log("LoginDialog.PerformLogin Calling ", Logger.Verbosity.Debug);
                        // An empty filter lists all certificates. A nonzero code or any error text
                        // counts as a failure and is wrapped in an HSMError together with the
                        // resolved login.
                        iResult = ClientState.HsmService.ListCertsEx(string.Empty, null, out mHSMCertificates, true, out errMsg);
                        if (iResult != 0 ||
                            (!string.IsNullOrEmpty(errMsg)))
                        {
                            // Carrying newLogin lets the error handler below rebuild it as a
                            // company login when the result code is 2.
                            hsmError = new HSMWebServiceEx.HSMError(iResult, errMsg, newLogin);
                        }

                        mLoginInProgress = false;

                        // For OAuth logins the display name is fetched from the token, because
                        // these logins carry no typed username.
                        if (alogin is _AppLoginOAuth oauthLogin)
                        {
                            ClientState.CurrentUser.UserName = await oauthLogin.GetUserNameAsync(false);
                        }

                        if (hsmError == null)
                        {
                            // Marks the session as logged in. The import loop checks this flag and
                            // stops if it has been cleared meanwhile.
                            ClientState.DomainResolvingPerformed = true;

                            // Report the imported certificates
                            if (ClientState.Certificates == null)
                                ClientState.Certificates = new List<HSMCertificate>();
                            else
                                ClientState.Certificates.Clear();

                            ClientState.Certificates.AddRange(mHSMCertificates);

                            newLogin.ClearEditedFlag();
                            // Subscribers learn of the success before SaveLogin may open the alias
                            // dialog.
                            RaiseLoginCompleted(true, null);
                            SaveLogin(newLogin);

                            if (mHSMCertificates == null || mHSMCertificates.Count == 0)
                            {
                                Logger.Log("LoginDialog.PerformLogin Didn't find any certificates generally.", Logger.Verbosity.Debug);
                            }
                            else
                            {
                                Logger.Log(string.Format("LoginDialog.PerformLogin Found {0} certificate(s) generally.", mHSMCertificates.Count), Logger.Verbosity.Debug);
                            }

                            if (DialogOptions.HasFlag(Options.ImportCertificates))
                            {
                                // Assigning this exact list instance is what sends the code down
                                // the import branch at the identity check after the await.
                                result = mHSMCertificates;
                            }
                            else
                            {
                                Logger.Log("LoginDialog.PerformLogin Skipping Certificate Import.", Logger.Verbosity.Debug);
                                result = true;
                            }
                        }
                        else
                        {
                            // A failed listing clears the logged-in flag and the shared
                            // certificates, and passes the error text to the subscribers.
                            ClientState.DomainResolvingPerformed = false;
                            ClientState.Certificates?.Clear();
                            RaiseLoginCompleted(false, errMsg);
                            result = hsmError;
                        }
                    });
                    Cursor = Cursors.Default;       // Start receiving uses input again
                }
                catch (Exception ex)
                {
                    QuameLor.Core.Logging.Logger.Log("LoginDialog.PerformLogin Exception: " + ex.ToString(), Logger.Verbosity.Debug);

                    // After any failure, a Microsoft Entra login has all its cached accounts
                    // cleared before the exception becomes the result.
                    if (ClientState.CurrentUser.AssociatedAppLogin is AppLoginMSEntra entraLogin)
                    {
                        await entraLogin.ClearAllEntraAccountsAsync();
                    }

                    result = ex;
                }

                // Runs after both success and failure, so the wait display, cursor and input panel
                // are always restored.
                EndWaiting();
                Cursor = Cursors.Default;

                // We're no longer waiting.
                inputPanel.Enabled = true;

                if (result != null)
                {
                    if (result is bool b &&
                        b == true)
                    {
                        Logger.Log("LoginDialog.PerformLogin success reported ...", Logger.Verbosity.Debug);

                        this.DialogResult = DialogResult.OK;
                        this.Close();
                    }
                    else if (result == mHSMCertificates)
                    {
                        label_Error.Visible = false;

                        List<HSMCertificate> cleanupList = new List<HSMCertificate>();

                        int optCertsCount = mHSMCertificates.Count;
                        Logger.Log(string.Format("LoginDialog.PerformLogin optCertsCount: {0}.", optCertsCount), Logger.Verbosity.Debug);

                        // Update the cursor
                        Cursor = Cursors.WaitCursor;

                        // Clear the cert status handling memory
                        if (ClientState.CertStatuses == null)
                            ClientState.CertStatuses = new Dictionary<string, HSMCertificate.CertStatus>();
                        else
                            ClientState.CertStatuses.Clear();


                        // Ignore the duplicates or twins caused by identical alias
                        foreach (HSMCertificate cert in mHSMCertificates)
                        {
                            Logger.Log(string.Format("LoginDialog.PerformLogin Certificate being inserted into mCertStatusHandling Alias:{0}, Status:{1}.", cert.Alias, cert.Status), Logger.Verbosity.Debug);
                            if (!ClientState.CertStatuses.ContainsKey(cert.Alias))
                            {
                                ClientState.CertStatuses.Add(cert.Alias, cert.Status);
                                cleanupList.Add(cert);
                            }

                        }

                        if (this.Certificates.Count > cleanupList.Count)
                        {
                            Logger.Log(string.Format("LoginDialog.PerformLogin Filtered({0}) duplicates caused by e.g. duplicated Alias or SerialNumber.", this.Certificates.Count - cleanupList.Count), Logger.Verbosity.Debug);
                        }

                        int outAlreadyTrusted;
                        // Drops certificates that are already imported, using the configured
                        // storage strategy and expiry rules. The callback always answers
                        // UpdateAll, and outAlreadyTrusted receives the count of those already
                        // present.
                        cleanupList = HSMWebServiceEx.FilterAlreadyImportedHSMCertificates(cleanupList, ClientState.CertStorageStrategy, ClientState.ExpImportRule, ClientState.ExpRemovalRule, delegate (List<HSMCertificate> allHSMCerts) { return CertStorageUpdateStrategy.UpdateAll; }, out outAlreadyTrusted);

                        Cursor = Cursors.Default;

                        // Counts the certificates ready for import: status Valid and not yet in
                        // the certificate store. An empty or null list gives zero.
                        int GeneralReadyCerts = Util.IsNullOrEmpty(cleanupList) ? 0 : cleanupList.FindAll(delegate(HSMCertificate cc) { return cc.Status == HSMCertificate.CertStatus.Valid && cc.InCertStore == false; }).Count;

                        if (GeneralReadyCerts == 0)
                        {
                            // No new certificates
                            bool useAlias = !(ClientState.CurrentUser.Type == CurrentUserData.LoginType.MSEntra) && string.IsNullOrEmpty(ClientState.CurrentUser.UserName);
                            string cert_name = useAlias ? alogin.Alias : ClientState.CurrentUser.UserName;

                            string sMSG;

                            bool bshow = true;
                            // The message is chosen in order: no certificates listed at all, then
                            // some already trusted, then none valid. Company-origin logins get the
                            // variant without a name.
                            if (optCertsCount == 0)
                            {
                                if (useAlias)
                                {
                                    if (alogin.Origin == AppLogin.eOrigin.AppCompany)
                                        sMSG = eToken.Properties.Resources.Message_NoCertificatesFound;
                                    else
                                        sMSG = string.Format(eToken.Properties.Resources.Message_NoCertificatesFound_Alias, cert_name);
                                }
                                else
                                    sMSG = string.Format(eToken.Properties.Resources.Message_NoCertificatesFound_Username, cert_name);
                            }
                            else if (outAlreadyTrusted > 0)
                            {
                                if (useAlias)
                                {
                                    if (alogin.Origin == AppLogin.eOrigin.AppCompany)
                                        sMSG = eToken.Properties.Resources.Message_NoNotYetImportedCertificatesFound;
                                    else
                                        sMSG = string.Format(eToken.Properties.Resources.Message_NoNotYetImportedCertificatesFound_Alias, alogin.Alias);
                                }
                                else
                                    sMSG = string.Format(eToken.Properties.Resources.Message_NoNotYetImportedCertificatesFound_Username, ClientState.CurrentUser.UserName);

                                bool showSettingFlag = false;
                                // The 'no new certificates' message can be switched off in the
                                // registry; the other two messages always show unless SilentImport
                                // is set.
                                bshow = RegistrySettings.GetETokenShowNoNewCertificatesMessage(out showSettingFlag);
                            }
                            else
                            {
                                if (useAlias)
                                {
                                    if (alogin.Origin == AppLogin.eOrigin.AppCompany)
                                        sMSG = eToken.Properties.Resources.Message_NoValidCertificatesFound;
                                    else
                                        sMSG = string.Format(eToken.Properties.Resources.Message_NoValidCertificatesFound_Alias, alogin.Alias);
                                }
                                else
                                    sMSG = string.Format(eToken.Properties.Resources.Message_NoValidCertificatesFound_Username, ClientState.CurrentUser.UserName);
                            }

                            if (bshow)
                            {
                                DialogResult dr = ShowMessage(this, sMSG, QuameLor.Core.Properties.Resources.Message, MessageBoxButtons.OK, MessageBoxIcon.Information);
                            }

                            if (CertificatesImported != null)
                            {
                                QuameLor.Core.Logging.Logger.Log("LoginDialog.PerformLogin Invoking OnImportedCertificates ...", Logger.Verbosity.Debug);
                                // Subscribers are told even when nothing was imported, and receive
                                // the raw listed certificates.
                                CertificatesImported.Invoke(mHSMCertificates, DialogOptions);
                            }
                            else
                            {
                                QuameLor.Core.Logging.Logger.Log("LoginDialog.PerformLogin No OnImportedCertificates ...", Logger.Verbosity.Debug);
                            }

                            if (DialogOptions.HasFlag(Options.CloseAutomatically))
                            {
                                QuameLor.Core.Logging.Logger.Log("LoginDialog.PerformLogin CloseAutomatically ...", Logger.Verbosity.Debug);
                                this.DialogResult = DialogResult.OK;
                                this.Close();
                            }
                        }
                        else
                        {
                            QuameLor.Core.Logging.Logger.Log(string.Format("LoginDialog.PerformLogin General Ready {0} certificate(s) on HSM.", GeneralReadyCerts), Logger.Verbosity.Debug);

                            // We've found certificates, let's invoke ... :)
                            SystemStore ssc = new SystemStore();

                            try
                            {
                                try
                                {
                                    if (!ssc.Opened)
                                    {
                                        QuameLor.Core.Logging.Logger.Log("LoginDialog.PerformLogin Opening normal CurrentUser\\My Cert Store ...", Logger.Verbosity.Debug);
                                        bool opened = ssc.Open();
                                    }

                                    List<HSMCertificate> reallyImportedCerts = new List<HSMCertificate>();

                                    // Iterate all certificates and install them in CurrentUser\My
                                    foreach (HSMCertificate hc in cleanupList)
                                    {
                                        // Checked before each certificate, so an import stops with
                                        // a message once the logged-in flag has been cleared.
                                        if (!ClientState.DomainResolvingPerformed)
                                        {
                                            Logger.Log("LoginDialog.PerformLogin mLoginToUse has null => breaking import loop.", Logger.Verbosity.Debug);
                                            DialogResult dr1 = ShowMessage(this, eToken.Properties.Resources.Error_Import_UserLoggedOut, QuameLor.Core.Properties.Resources.Error, MessageBoxButtons.OK, MessageBoxIcon.Error);
                                            break;
                                        }

                                        if (hc.Status == HSMCertificate.CertStatus.Valid)
                                        {
                                            // A failure on one certificate is reported, and the
                                            // loop goes on with the next one.
                                            try
                                            {
                                                ssc.AddCert(hc, ClientState.CurrentUser?.FFAuth?.SelectedFFOrganization, -1);

                                                reallyImportedCerts.Add(hc);
                                                Logger.Log("LoginDialog.PerformLogin ..supposedly successfully imported certificate: " + hc.Alias + ".", Logger.Verbosity.Debug);
                                            }
                                            catch (Exception ex)
                                            {
                                                Logger.Log(string.Format("LoginDialog.PerformLogin ..error importing certificate: {0}; Exception: {1}.", hc.Alias, ex), Logger.Verbosity.Debug);
                                                DialogResult dr1 = ShowMessage(this, string.Format(eToken.Properties.Resources.Error_Import_Detail, ex.Message), QuameLor.Core.Properties.Resources.Error, MessageBoxButtons.OK, MessageBoxIcon.Error);
                                            }
                                        }
                                        else
                                        {
                                            Logger.Log(string.Format("LoginDialog.PerformLogin ..certificate not valid, was skipped: Status: {0}, Alias: {1}.", hc.Status, hc.Alias), Logger.Verbosity.Debug);
                                        }
                                    }

                                    // The cache is updated only when at least one AddCert call
                                    // returned without an exception.
                                    if (reallyImportedCerts.Count > 0)
                                    {
                                        Logger.Log(string.Format("LoginDialog.PerformLogin Supposedly Imported {0} certificate(s)...", reallyImportedCerts.Count), Logger.Verbosity.Debug);

                                        // Let the cache know
                                        HSMWebServiceEx.ResolveImported(ClientState.Certificates);
                                    }
                                    else
                                    {
                                        Logger.Log("LoginDialog.PerformLogin No certificates imported in the user store...", Logger.Verbosity.Debug);
                                    }

                                    if (CertificatesImported != null)
                                    {
                                        QuameLor.Core.Logging.Logger.Log("LoginDialog.PerformLogin Invoking OnImportedCertificates ...", Logger.Verbosity.Debug);
                                        CertificatesImported?.Invoke(ClientState.Certificates, DialogOptions);
                                    }
                                    else
                                    {
                                        QuameLor.Core.Logging.Logger.Log("LoginDialog.PerformLogin No OnImportedCertificates ...", Logger.Verbosity.Debug);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Logger.Log("LoginDialog.PerformLogin KeyStore exception: " + ex.ToString(), Logger.Verbosity.Debug);

                                    var dr = ShowMessage(this, ex.Message, QuameLor.Core.Properties.Resources.Error, MessageBoxButtons.OK, MessageBoxIcon.Error);
                                }
                            }
                            finally
                            {
                                Logger.Log("LoginDialog.PerformLogin Closing normal CurrentUser\\My Cert Store ...", Logger.Verbosity.Debug);

                                ssc.Close();
                            }

                            // Closing after an import happens only with CloseAutomatically.
                            // Otherwise the dialog stays open so the user can see the messages.
                            if (DialogOptions.HasFlag(Options.CloseAutomatically))
                            {
                                QuameLor.Core.Logging.Logger.Log("LoginDialog.PerformLogin CloseAutomatically ...", Logger.Verbosity.Debug);
                                this.DialogResult = DialogResult.OK;
                                this.Close();
                            }
                        }
                    }
                    else
                    {
                        // Builds the error label: an AggregateException with an inner message gets
                        // the generic login error text. Other exceptions show their own message,
                        // and some types then have their inner message appended.
                        string errorMsg = null;
                        if (result is Exception)
                        {
                            var errorEx = (Exception)result;
                            if (errorEx is AggregateException)
                                errorMsg = ((AggregateException)errorEx).InnerException?.Message;
                            if (errorMsg != null)
                                this.label_Error.Text = eToken.Properties.Resources.Error_Login;
                            else
                                this.label_Error.Text = errorEx.Message;
                            this.label_Error.Visible = true;

                            // The proxy settings link is offered after any exception, when the
                            // proxy settings are editable.
                            btnEditProxySettings.Visible = Common.ProxySettings.Editable;
                            if (errorEx is WebException errorWE)
                            {
                                // A web failure clears the logged-in flag, so any running import
                                // loop stops.
                                ClientState.DomainResolvingPerformed = false;

                                // Display a box asking the user for new credentials ... if we're handling the Unauthorized (401) response
                                if (errorWE.Response is HttpWebResponse httpErrWebResp)
                                {
                                    if (httpErrWebResp.StatusCode == HttpStatusCode.Unauthorized)
                                    {
                                        // After a 401, and only when no current user is preset,
                                        // the credential fields become editable so the user can
                                        // retry with other credentials.
                                        if (!LoginVault.HasCurrentUser())
                                        {
                                            QuameLor.Core.Logging.Logger.Log("LoginDialog.PerformLogin Permiting to change username+password ...", Logger.Verbosity.Debug);

                                            // Update the User interface
                                            this.textSmartcardUsername.ReadOnly = this.textSmartcardPin.ReadOnly = false;
                                            this.textSmartcardPin.Focus();

                                            this.emailIcon.Visible = true;
                                        }
                                    }
                                }
                            }
                            else if (errorEx is QuameLor.Core.MSAL.MSALInteractiveLoginCancelledException)
                            {
                                if (errorEx.InnerException?.Message != null)
                                    label_Error.Text += ". " + errorEx.InnerException.Message;
                            }
                            else if (errorEx is QuameLor.Core.MSAL.MSALInvalidClientException)
                            {
                                if (errorEx.InnerException?.Message != null)
                                    label_Error.Text += ". " + errorEx.InnerException.Message;
                            }
                            else if (errorEx is AggregateException)
                            {
                                if (errorEx.InnerException?.Message != null)
                                    label_Error.Text += ". " + errorEx.InnerException.Message;
                            }
                            if (DialogOptions.HasFlag(Options.Minimized) && DialogOptions.HasFlag(Options.CloseAutomatically))
                            {
                                QuameLor.Core.Logging.Logger.Log("LoginDialog.PerformLogin CloseAutomatically ...", Logger.Verbosity.Debug);
                                this.DialogResult = DialogResult.OK;
                                this.Close();
                            }
                        }
                        else if (result is HSMWebServiceEx.HSMError hwe)
                        {
                            Logger.Log(string.Format("LoginDialog.PerformLogin Error HWE Result: {0}, msgValue:{1}.", hwe.Result, hwe.StatusMessage), Logger.Verbosity.Debug);

                            // Unattended runs close with OK even on an HSM error, so a caller
                            // waiting on the dialog does not block.
                            if (DialogOptions.HasFlag(Options.Minimized))
                            {
                                if (DialogOptions.HasFlag(Options.CloseAutomatically))
                                {
                                    QuameLor.Core.Logging.Logger.Log("LoginDialog.PerformLogin CloseAutomatically ...", Logger.Verbosity.Debug);
                                    this.DialogResult = DialogResult.OK;
                                    this.Close();
                                    return;
                                }
                            }

                            // Check if we have the error code '2' which is 'NoLansaTroURLForOrganization'
                            if (hwe.Result == 2)
                            {
                                if (hwe.Data is AppLogin al)
                                {
                                    TextInputDialog tid = new TextInputDialog(QuameLor.Core.Properties.Resources.Error, eToken.Properties.Resources.Error_NoLansaTroURLForOrganization, false, null)
                                    {
                                        AllowEmptyInput = false
                                    };

                                    if (tid.ShowDialog(this) == DialogResult.OK)
                                    {
                                        // Update the login to be a Company login with a better URL
                                        AppLoginCompany alc;
                                        // An existing company login gets its URL replaced in
                                        // place; any other login is copied into a new company
                                        // login that keeps its origin.
                                        if ((alc = al as AppLoginCompany) != null)
                                        {
                                            alc.URL = tid.Input;

                                            // Starts a fresh attempt; this call then returns
                                            // without touching the label or closing.
                                            PerformLogin(alc);

                                            return;
                                        }
                                        else
                                        {
                                            AppLoginCompany nalc = new AppLoginCompany(al.Alias, al.Username, al.Password, tid.Input, al.Origin, true);

                                            PerformLogin(nalc);

                                            return;
                                        }
                                    }
                                }
                            }

                            this.label_Error.Text = hwe.StatusMessage;
                            this.label_Error.Visible = true;
                        }
                    }
                }
            }
            finally
            {
                Logger.Unindent(1);
                Logger.Log(StringPool.ReadString(41193), Logger.Verbosity.Debug);
            }
        }

        /// <summary>
        /// Subscribers run on the UI thread through Invoke, which blocks the calling worker until
        /// they return. With no subscribers, only a log line is written.
        /// </summary>
        private void RaiseLoginCompleted(bool success, object data)
        {
            if (LoginCompleted != null)
            {
                object invokeResult = Invoke(new Action(delegate
                {
                    Logger.Log(string.Format(StringPool.ReadString(41222), success), Logger.Verbosity.Debug);
                    LoginCompleted.Invoke(success, data);
                    Logger.Log(StringPool.ReadString(41299), Logger.Verbosity.Debug);
                }));
                return;
            }

            Logger.Log(StringPool.ReadString(18114), Logger.Verbosity.Debug);
        }

        /// <summary>
        /// Saves the successful login as default and, when asked, as a named entry. Company-origin
        /// logins and null are never saved.
        /// </summary>
        private void SaveLogin(AppLogin alogin)
        {
            if (alogin == null || alogin.Origin == AppLogin.eOrigin.AppCompany)
                return;

            Logger.Log(string.Format(StringPool.ReadString(18171), alogin.Origin, cbRememberPassword.Checked ? string.Empty : StringPool.ReadString(18266)), Logger.Verbosity.Debug);

            if (!(alogin is _AppLoginOAuth))
            {
                if (alogin.Origin != AppLogin.eOrigin.AppSofa)
                {
                    if (cbRememberPassword.Visible)
                    {
                        if (cbRememberPassword.Checked)
                        {
                            // The alias prompt needs the UI thread, so it is shown through Invoke.
                            // It runs only for non-OAuth, non-Sofa logins with a visible and
                            // checked remember checkbox.
                            object invokeResult = Invoke(new MethodInvoker(delegate
                            {
                                Logger.Log(StringPool.ReadString(41360), Logger.Verbosity.Debug);
                                AliasEntryDialog aliasDlg = new AliasEntryDialog(alogin.Username, null);
                                if (aliasDlg.ShowDialog(this) == DialogResult.OK)
                                {
                                    alogin.Alias = aliasDlg.Alias;
                                    if (LoginVault.AddLogin(alogin))
                                    {
                                        // A login stored in the vault becomes the selection, and
                                        // the combo is refilled without starting another login.
                                        mLoginToUse = alogin;
                                        FillLoginCombo(false);
                                        return;
                                    }

                                    Logger.Log(StringPool.ReadString(41425), Logger.Verbosity.Debug);
                                    DialogResult dr = Util.ShowMessage(this, eToken.Properties.Resources.Error_SaveLogin, QuameLor.Core.Properties.Resources.Error, MessageBoxButtons.OK, MessageBoxIcon.Error, false);
                                }
                            }));
                        }
                    }
                }
            }

            // An OAuth login that is not from the Sofa side is marked as default and stored. Every
            // other login clears the OAuth default setting and is set as the vault default.
            if (alogin is _AppLoginOAuth oauthLogin && alogin.Origin != AppLogin.eOrigin.AppSofa)
            {
                Logger.Log(StringPool.ReadString(18275) + oauthLogin.GetType().Name + StringPool.ReadString(18334), Logger.Verbosity.Debug);
                alogin.IsDefault = true;
                LoginVault.AddLogin(alogin);
            }
            else
            {
                eToken.Properties.Settings.Default.DefaultOAuthLogin = null;
                bool saved = LoginVault.SetDefaultLogin(alogin);
            }

            try
            {
                // Any exception from saving settings is discarded, so a settings failure never
                // fails the login.
                eToken.Properties.Settings.Default.Save();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Hides Form.ShowDialog to record the parent window. A call made through a reference typed
        /// as Form reaches the base method and records nothing.
        /// </summary>
        public new DialogResult ShowDialog(IWin32Window parent)
        {
            mParentWindow = parent;
            return base.ShowDialog(parent);
        }
        #endregion
        #region UI event handlers
        private void LoginDialog_Load(object sender, EventArgs e)
        {
            // Automatic import stays off while the dialog is open; the countdown turns it back on
            // when it ends the dialog.
            ClientState.IsAutoImportEnabled = false;

            CurrentUserData uData = Common.UserData;
            // The environment is added to the title unless the stored user is an OAuth user, and
            // only outside production.
            if ((uData == null || uData.Type != CurrentUserData.LoginType.OAuth) &&
                RegistrySettings.Debug.UserEnv != ServiceEnvironment.Prod)
            {
                this.Text += " (Using " + RegistrySettings.Debug.UserEnv + ")";
            }

            // Cleared on load and on every activation, so the dialog never stays above other
            // windows.
            this.TopMost = false;

            if (!mCertValidationCallbackSet)
            {
                QuameLor.Core.Logging.Logger.Log("LoginDialog.LoginDialog_Load Setting up server certificate validation callback ...", Logger.Verbosity.Debug);
                Util.SetCertValidationCallback(this);
                mCertValidationCallbackSet = true;
            }

            if (DialogOptions.HasFlag(Options.UIMode_ListCerts))
            {
                // Update the button title when we're not going to login but only list certs
                btnLogIn.Text = eToken.Properties.Resources.BtnGetCertificates;
            }

            // Filling the combo can already close the dialog or start a login, depending on the
            // flags.
            FillLoginCombo(DialogOptions.HasFlag(Options.LogInAutomatically));

            if (!DialogOptions.HasFlag(Options.Minimized))
            {
                QuameLor.Core.Logging.Logger.Log("LoginDialog.LoginDialog_Load Not DialogOptions.HasFlag(Options.Minimized)", Logger.Verbosity.Debug);

                this.BringToFront();
            }

            // Timeout for auto logins
            if (countdownSeconds > 0)
            {
                QuameLor.Core.Logging.Logger.Log(string.Format("LoginDialog.LoginDialog_Load Login timeout in {0} seconds.", countdownSeconds), Logger.Verbosity.Debug);
                mCountdownRemaining = countdownSeconds;

                StartCountdown(countdownSeconds);

                countdownTimer = new System.Windows.Forms.Timer();
                countdownTimer.Interval = 1000;
                countdownTimer.Tick += countdownTimer_Tick;
                countdownTimer.Start();
            }
        }

        /// <summary>
        /// Typing into the read-only PIN field shows a bubble tooltip centered under the field,
        /// explaining that the input is fixed.
        /// </summary>
        private void textSmartcardPin_KeyUp(object sender, KeyEventArgs e)
        {
            if (textSmartcardPin.ReadOnly)
            {
                Point pt = this.textSmartcardPin.PointToScreen(new Point(0, 0));

                Point ptClient = this.PointToClient(pt);
                ToolTip resolvingTooltip = QuameLor.Core.Util.DisplayBubbleToolTip(this,
                                            ptClient.X + this.textSmartcardPin.Width / 2,
                                            ptClient.Y + this.textSmartcardPin.Height, eToken.Properties.Resources.Tooltip_InputIsReadonly, null, 500);
            }
        }

        private void textSmartcardUsername_TextChanged(object sender, EventArgs e)
        {
            // Company logins keep their fixed fields, so text changes do not re-evaluate the login
            // button.
            if (mLoginToUse is AppLoginCompany)
                return;

            entryChanged();
        }

        private void textSmartcardPin_TextChanged(object sender, EventArgs e)
        {
            if (mLoginToUse is AppLoginCompany)
                return;

            entryChanged();
        }

        /// <summary>
        /// When false, selection changes still refresh the controls but do not replace mLoginToUse.
        /// This lets code preselect the 'other' entry while keeping a requested login.
        /// </summary>
        private bool linLoginCombo_SelectedIndexChanging = true;
        private void DisableComboResponse()
        {
            linLoginCombo_SelectedIndexChanging = false;
        }

        private void EnableComboResponse()
        {
            linLoginCombo_SelectedIndexChanging = true;
        }

        /// <summary>
        /// Each selection refills the fields, and updates mLoginToUse unless response is disabled.
        /// It also rechecks the remember checkbox, so the user's earlier choice is reset.
        /// </summary>
        private void linLoginCombo_SelectedIndexChanged(object sender, EventArgs e)
        {
            AppLogin al = (sender as ComboBox).SelectedItem as AppLogin;

            Logger.Log(string.Format("linLoginCombo_SelectedIndexChanged {0}, selected {2}, type {1} ...", linLoginCombo.SelectedIndex, al.GetType().Name, Util.StringValueOrNullStr(al.Alias)), Logger.Verbosity.Debug);

            updateAppLoginControls(al);

            if (linLoginCombo_SelectedIndexChanging)
                mLoginToUse = al;

            cbRememberPassword.Checked = true;
        }

        /// <summary>
        /// The 'other' entry clears and unlocks both fields and disables the login button until
        /// entryChanged sees text in both. Stored logins show their credentials read-only with
        /// login enabled.
        /// </summary>
        private void updateAppLoginControls(AppLogin al)
        {
            if (al is AppLoginOther)
            {
                textSmartcardUsername.ReadOnly = false;
                textSmartcardUsername.Text = "";

                textSmartcardPin.ReadOnly = false;
                textSmartcardPin.Text = "";

                cbRememberPassword.Visible = true;
                cbRememberPassword.Enabled = true;

                btnLogIn.Enabled = false;

                return;
            }

            // Else
            textSmartcardUsername.ReadOnly = true;
            textSmartcardUsername.Text = al.Username;

            textSmartcardPin.ReadOnly = true;
            textSmartcardPin.Text = al.Password;


            // In order to show the rememberMe checkbox for the OAuth logins, we need to make the control visible again
            if (al is _AppLoginOAuth)
            {
                cbRememberPassword.Visible = true;
                cbRememberPassword.Enabled = true;
            }
            else
            {
                // For stored logins, remember is offered only when the origin is neither Sofa nor
                // company; for OAuth logins it is always shown.
                cbRememberPassword.Visible = al.Origin != AppLogin.eOrigin.AppSofa &&
                                             al.Origin != AppLogin.eOrigin.AppCompany;
            }

            btnLogIn.Enabled = true;
        }

        /// <summary>
        /// An 'other' login is always built fresh from the typed text. Company logins must pass URL
        /// validation first. Any other login takes on the typed credentials when both fields are
        /// editable, and is then used for the login.
        /// </summary>
        private void btnLogIn_Click(object sender, EventArgs e)
        {
            Logger.Log("LoginDialog.btnClear_Click ...", Logger.Verbosity.Debug);

            if (mLoginToUse == null)
            {
                QuameLor.Core.Logging.Logger.Log("LoginDialog.btnClear_Click User null?!", Logger.Verbosity.Debug);
                return;
            }

            QuameLor.Core.Logging.Logger.Log("LoginDialog.btnClear_Click User origin: " + mLoginToUse.GetType().Name, Logger.Verbosity.Debug);

            if (mLoginToUse is AppLoginOther)
            {
                PerformLogin(new AppLoginOther(textSmartcardUsername.Text, textSmartcardPin.Text, cbRememberPassword.Checked));
                return;
            }
            else if (mLoginToUse is AppLoginCompany alc)
            {
                // Company URLs that are not FormFlow must end with .asmx, or the login does not
                // start. The https prefix added inside the validation does not reach the caller.
                if (!btnLogInValidate(alc.URL, sender, e))
                    return;
            }

            // We've only modified User/pass - 
            if (!textSmartcardUsername.ReadOnly &&
                !textSmartcardPin.ReadOnly)
            {
                // This means the User/Pass has been edited by the user ...
                QuameLor.Core.Logging.Logger.Log("LoginDialog.btnClear_Click Edited User/pass: " + Util.StringValueOrNullStr(mLoginToUse.Alias), Logger.Verbosity.Debug);
                mLoginToUse.EditCredentials(textSmartcardUsername.Text, textSmartcardPin.Text);
            }

            PerformLogin(mLoginToUse);
        }

        /// <summary>
        /// FormFlow URLs always pass. Other URLs must end in ".asmx", ignoring case:
        /// "host/svc.asmx" passes, while "host/svc" shows a warning and returns false.
        /// </summary>
        private bool btnLogInValidate (string URL, object sender, EventArgs e)
        {
            if (FFAuth.CheckUrl(URL))
            {
                QuameLor.Core.Logging.Logger.Log("LoginDialog.btnLogInValidate Form Flow organization URL.", Logger.Verbosity.Debug);
            }
            else
            {
                if (!URL.EndsWith(@".asmx", StringComparison.OrdinalIgnoreCase))
                {
                    QuameLor.Core.Logging.Logger.Log(StringPool.ReadString(18998) + Util.StringValueOrNullStr(URL) + StringPool.ReadString(19013), Logger.Verbosity.Debug);

                    // Do NOT try to connect initially to a different endpoint than they are authenticating at
                    Util.ShowMessage(this, string.Format(QuameLor.Core.Properties.Resources.Request_Company_URL_Asmx, URL), QuameLor.Core.Properties.Resources.Request, MessageBoxButtons.OK, MessageBoxIcon.Warning, false);
                    return false;
                }
                else
                {
                    if (!URL.StartsWith(@"https://", StringComparison.OrdinalIgnoreCase))
                    {
                        if (!URL.StartsWith(@"http://", StringComparison.OrdinalIgnoreCase))
                        {
                            QuameLor.Core.Logging.Logger.Log("LoginDialog.btnLogInValidate Missing http prefix: " + Util.StringValueOrNullStr(URL) + ".", Logger.Verbosity.Debug);
                            URL = @"https://" + URL;
                        }
                    }


                }
            }

            return true;
        }

        /// <summary>
        /// Stops the countdown, so a tick cannot fire after the dialog has started closing.
        /// </summary>
        private void LoginDialog_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (countdownTimer != null)
            {
                if (countdownTimer.Enabled)
                {
                    Logger.Log(StringPool.ReadString(19183), Logger.Verbosity.Debug);
                    countdownTimer.Stop();
                }
            }
        }

        private void LoginDialog_Activated(object sender, EventArgs e)
        {
            this.TopMost = false;
        }

        /// <summary>
        /// The bar starts full at the given number of seconds and is counted down by
        /// UpdateCountdown.
        /// </summary>
        public void StartCountdown(int seconds)
        {
            progressCountdown.Maximum = seconds;
            progressCountdown.Value = seconds;
            progressCountdown.Visible = true;
        }

        public void UpdateCountdown(int value)
        {
            progressCountdown.Value = value;
        }

        /// <summary>
        /// Lets a caller switch an open dialog to another login and set of options. If no combo
        /// item matches, the 'other' entry is selected and the fields are filled from the given
        /// login. A null login only activates the window.
        /// </summary>
        public void SelectLogin(AppLogin alogin, Options options)
        {
            if (alogin != null)
            {
                DialogOptions = options;

                bool found = false;
                foreach (object item in linLoginCombo.Items)
                {
                    if (alogin.Equals(item, false))
                    {
                        found = true;
                        linLoginCombo.SelectedItem = item;
                        break;
                    }
                }

                if (!found)
                {
                    linLoginCombo.SelectedIndex = linLoginCombo.Items.Count - 1;
                    updateAppLoginControls(alogin);
                }
            }

            this.Activate();
        }

        private void entry_Changed(object sender, EventArgs e)
        {
            entryChanged();
        }

        /// <summary>
        /// Company logins can always log in. Otherwise both fields need non-blank text after
        /// trimming, so a username of spaces keeps the button disabled.
        /// </summary>
        private void entryChanged()
        {
            if (mLoginToUse is AppLoginCompany)
                btnLogIn.Enabled = true;
            else
                btnLogIn.Enabled = !string.IsNullOrWhiteSpace(textSmartcardUsername.Text.Trim()) && !string.IsNullOrWhiteSpace(textSmartcardPin.Text.Trim());

            // Remember can be changed only when no login is chosen, for the 'other' entry, or for
            // OAuth logins.
            cbRememberPassword.Enabled = (mLoginToUse == null) ||
                                         (mLoginToUse is AppLoginOther) ||
                                         (mLoginToUse is _AppLoginOAuth);
        }

        /// <summary>
        /// A culture change relocalizes the controls, so the button and checkbox states are worked
        /// out again afterwards.
        /// </summary>
        protected override void OnCultureChanged(CultureInfo culture)
        {
            base.OnCultureChanged(culture);

            // To make sure we update the state of the login button
            entryChanged();
        }

        /// <summary>
        /// The combo is reloaded only when the import dialog reports at least one added login, and
        /// reloading does not start a login.
        /// </summary>
        private void linkLabel_IDPImport_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            this.mImportLoginDlg = new LoginImportDialog();
            DialogResult dr = this.mImportLoginDlg.ShowDialog(this);
            if (mImportLoginDlg.TotalAdded > 0)
            {
                // Repopulate the logins
                ReloadLogins();
            }
        }

        /// <summary>
        /// Forwards the language change to the import dialog only while it is visible.
        /// </summary>
        public new void ChangeLanguage(CultureInfo culture, bool under_urgent_conditions)
        {
            base.ChangeLanguage(culture, under_urgent_conditions);

            if (mImportLoginDlg != null)
            {
                if (mImportLoginDlg.Visible)
                {
                    mImportLoginDlg.ChangeLanguage(culture, under_urgent_conditions);
                }
            }
        }

        private void SingoLogo_DoubleClick(object sender, EventArgs e)
        {
        }

        private void textSmartcardUsername_KeyUp(object sender, KeyEventArgs e)
        {
            // F12 in the username field reveals the proxy settings link. Any other key in a
            // read-only field shows the read-only tooltip.
            if (e.KeyCode == Keys.F12)
            {
                if (!btnEditProxySettings.Visible)
                {
                    btnEditProxySettings.Visible = true;
                }
            }
            else
            {
                if (this.textSmartcardUsername.ReadOnly)
                {
                    Point pt = this.textSmartcardUsername.PointToScreen(new Point(0, 0));

                    Point ptClient = this.PointToClient(pt);
                    ToolTip resolvingTooltip = QuameLor.Core.Util.DisplayBubbleToolTip(this,
                                                ptClient.X + this.textSmartcardUsername.Width / 2,
                                                ptClient.Y + this.textSmartcardUsername.Height, eToken.Properties.Resources.Tooltip_InputIsReadonly, null, 500);
                }
            }
        }
        #endregion

        /// <summary>
        /// Opens a help page, which depends on whether the current login is a Sofa login.
        /// </summary>
        private void emailIcon_Click(object sender, EventArgs e)
        {
            if (mLoginToUse != null && mLoginToUse is AppLoginSofa)
            {
                QuameLor.Core.Util.OpenLink(this, @"https://help.example/backoffice_instructions/", null);
            }
            else
            {
                QuameLor.Core.Util.OpenLink(this, @"https://help.example/4am27", null);
            }
        }

        private void btnReportIssue_Click(object sender, EventArgs e)
        {
            // The settings dialog opens on its proxy page and is held in ClientState while it is
            // open, then released.
            ClientState.Dialogs.mSetupDlg = new SettingsDialog(SettingsDialog.eRequestedPage.Proxy);
            DialogResult dr = ClientState.Dialogs.mSetupDlg.ShowDialog(this);
            ClientState.Dialogs.mSetupDlg = null;
        }

        /// <summary>
        /// Uses the selected OAuth login if there is one; otherwise it creates a new
        /// AppLoginMSEntra with this form as parent.
        /// </summary>
        private void oAuthButton_Click(object sender, EventArgs e)
        {
            QuameLor.Core.Logging.Logger.Log("LoginDialog.oAuthButton_Click", Logger.Verbosity.Debug);
            try
            {
                if (mLoginToUse is _AppLoginOAuth oauthLogin)
                {
                    PerformLogin(oauthLogin);
                }
                else
                {
                    PerformLogin(new QuameLor.Core.Login.AppLoginMSEntra("EntraID", StringPool.ReadString(19422), this));
                }
            }
            catch (Exception err)
            {
                if (err is QuameLor.Core.MSAL.MSALInteractiveLoginCancelledException)
                {
                    if (err.InnerException != null)
                    {
                        Logger.Log(string.Format("Login exception: {0}", err.InnerException), Logger.Verbosity.Debug);
                        DialogResult r = Util.InvokeDetailedMessage(this, QuameLor.Core.Properties.Resources.Error_Login_OAuth_MSAL, QuameLor.Core.Properties.Resources.Error_Title_Login, err.InnerException.Message, DMButtons.OK, MessageBoxIcon.Error, false);
                    }
                }
                else
                {
                    Logger.Log(string.Format("Login exception: {0}", err), Logger.Verbosity.Debug);
                    DialogResult r = Util.InvokeDetailedMessage(this, QuameLor.Core.Properties.Resources.Error_Login_OAuth_MSAL, QuameLor.Core.Properties.Resources.Error_Title_Login, err.Message, DMButtons.OK, MessageBoxIcon.Error, false);
                }
            }
        }

        private void LoginDialog_FormClosed(object sender, FormClosedEventArgs e)
        {
            Logger.Log("LoginDialog_FormClosed", Logger.Verbosity.Debug);
        }

        /// <summary>
        /// With countdownSeconds 3, the ticks show 2 and 1, and the third tick reaches 0, stops the
        /// timer and, unless a login is running, enables auto import and closes with Cancel.
        /// </summary>
        private void countdownTimer_Tick(object sender, EventArgs e)
        {
            if (--mCountdownRemaining > 0)
            {
                UpdateCountdown(mCountdownRemaining);
                return;
            }

            countdownTimer.Stop();

            // A login in progress is not interrupted. The timer is already stopped, so the dialog
            // then stays open until the login ends.
            if (!mLoginInProgress)
            {
                ClientState.IsAutoImportEnabled = true;
                Logger.Log(string.Format(StringPool.ReadString(19801), countdownSeconds), Logger.Verbosity.Debug);
                this.DialogResult = DialogResult.Cancel;
                this.Close();
            }
        }

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.CheckBox cbRememberPassword;
        /// <summary>
        /// Masked box whose text is shown as '*' characters.
        /// </summary>
        private System.Windows.Forms.MaskedTextBox textSmartcardPin;
        private System.Windows.Forms.Label labelPin;
        private System.Windows.Forms.PictureBox singoLogo;
        private System.Windows.Forms.Label labelUsername;
        private System.Windows.Forms.TextBox textSmartcardUsername;
        private System.Windows.Forms.Panel inputPanel;
        private System.Windows.Forms.Label label_Error;
        private System.Windows.Forms.Label label_UserEnv;
        private System.Windows.Forms.ComboBox linLoginCombo;
        private System.Windows.Forms.Label labelLogin;
        private System.Windows.Forms.ProgressBar progressCountdown;
        private System.Windows.Forms.LinkLabel btnImportLogin;
        private QuameLor.Core.Widgets.MyButton btnLogIn;
        private System.Windows.Forms.Label errorsLabel;
        private System.Windows.Forms.Label emailIcon;
        private System.Windows.Forms.Label btnEditProxySettings;
        private QuameLor.Core.Widgets.MyButton oAuthButton;

        /// <summary>
        /// Disposes the designer container on explicit dispose before the base form releases its
        /// own resources.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer setup: creates each control, applies localized resources by control name, sets
        /// colors and styles and wires the event handlers. Layout is suspended until every control
        /// has been added to the input panel and the form.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(LoginCertificateDialog));
            this.singoLogo = new System.Windows.Forms.PictureBox();
            this.inputPanel = new System.Windows.Forms.Panel();
            this.oAuthButton = new QuameLor.Core.Widgets.MyButton();
            this.linLoginCombo = new System.Windows.Forms.ComboBox();
            this.btnLogIn = new QuameLor.Core.Widgets.MyButton();
            this.labelLogin = new System.Windows.Forms.Label();
            this.btnImportLogin = new System.Windows.Forms.LinkLabel();
            this.progressCountdown = new System.Windows.Forms.ProgressBar();
            this.label_UserEnv = new System.Windows.Forms.Label();
            this.label_Error = new System.Windows.Forms.Label();
            this.cbRememberPassword = new System.Windows.Forms.CheckBox();
            this.textSmartcardPin = new System.Windows.Forms.MaskedTextBox();
            this.labelPin = new System.Windows.Forms.Label();
            this.textSmartcardUsername = new System.Windows.Forms.TextBox();
            this.labelUsername = new System.Windows.Forms.Label();
            this.errorsLabel = new System.Windows.Forms.Label();
            this.emailIcon = new System.Windows.Forms.Label();
            this.btnEditProxySettings = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.singoLogo)).BeginInit();
            this.inputPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // singoLogo
            // 
            resources.ApplyResources(this.singoLogo, StringPool.ReadString(19491));
            this.singoLogo.Name = StringPool.ReadString(19491);
            this.singoLogo.TabStop = false;
            this.singoLogo.DoubleClick += new System.EventHandler(this.SingoLogo_DoubleClick);
            // 
            // inputPanel
            // 
            resources.ApplyResources(this.inputPanel, StringPool.ReadString(19500));
            this.inputPanel.Controls.Add(this.oAuthButton);
            this.inputPanel.Controls.Add(this.linLoginCombo);
            this.inputPanel.Controls.Add(this.btnLogIn);
            this.inputPanel.Controls.Add(this.labelLogin);
            this.inputPanel.Controls.Add(this.btnImportLogin);
            this.inputPanel.Controls.Add(this.progressCountdown);
            this.inputPanel.Controls.Add(this.label_UserEnv);
            this.inputPanel.Controls.Add(this.label_Error);
            this.inputPanel.Controls.Add(this.cbRememberPassword);
            this.inputPanel.Controls.Add(this.textSmartcardPin);
            this.inputPanel.Controls.Add(this.labelPin);
            this.inputPanel.Controls.Add(this.textSmartcardUsername);
            this.inputPanel.Controls.Add(this.labelUsername);
            this.inputPanel.Name = StringPool.ReadString(19500);
            // 
            // oAuthButton
            // 
            resources.ApplyResources(this.oAuthButton, StringPool.ReadString(19521));
            this.oAuthButton.BackColor = System.Drawing.Color.White;
            this.oAuthButton.BackColorDisabled = System.Drawing.Color.White;
            this.oAuthButton.FlatAppearance.BorderColor = System.Drawing.Color.FromArgb(0, 102, 255);
            this.oAuthButton.ForeColor = System.Drawing.Color.FromArgb(0, 102, 255);
            this.oAuthButton.ForeColorDisabled = System.Drawing.Color.Gray;
            this.oAuthButton.Name = StringPool.ReadString(19521);
            this.oAuthButton.UseVisualStyleBackColor = false;
            this.oAuthButton.Click += new System.EventHandler(this.oAuthButton_Click);
            // 
            // linLoginCombo
            // 
            resources.ApplyResources(this.linLoginCombo, StringPool.ReadString(19544));
            this.linLoginCombo.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.linLoginCombo.FormattingEnabled = true;
            this.linLoginCombo.Name = StringPool.ReadString(19544);
            this.linLoginCombo.SelectedIndexChanged += new System.EventHandler(this.linLoginCombo_SelectedIndexChanged);
            // 
            // btnLogIn
            // 
            resources.ApplyResources(this.btnLogIn, StringPool.ReadString(19577));
            this.btnLogIn.BackColor = System.Drawing.Color.FromArgb(0, 102, 255);
            this.btnLogIn.BackColorDisabled = System.Drawing.Color.Silver;
            this.btnLogIn.ForeColor = System.Drawing.Color.White;
            this.btnLogIn.Name = StringPool.ReadString(19577);
            this.btnLogIn.UseVisualStyleBackColor = false;
            this.btnLogIn.Click += new System.EventHandler(this.btnLogIn_Click);
            // 
            // labelLogin
            // 
            resources.ApplyResources(this.labelLogin, StringPool.ReadString(41));
            this.labelLogin.Name = StringPool.ReadString(41);
            // 
            // btnImportLogin
            // 
            resources.ApplyResources(this.btnImportLogin, StringPool.ReadString(19594));
            this.btnImportLogin.ActiveLinkColor = System.Drawing.Color.FromArgb(4, 39, 92);
            this.btnImportLogin.LinkColor = System.Drawing.Color.FromArgb(4, 39, 92);
            this.btnImportLogin.Name = StringPool.ReadString(19594);
            this.btnImportLogin.TabStop = true;
            this.btnImportLogin.VisitedLinkColor = System.Drawing.Color.FromArgb(4, 39, 92);
            this.btnImportLogin.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabel_IDPImport_LinkClicked);
            // 
            // progressCountdown
            // 
            resources.ApplyResources(this.progressCountdown, StringPool.ReadString(19625));
            this.progressCountdown.Name = StringPool.ReadString(19625);
            this.progressCountdown.Style = System.Windows.Forms.ProgressBarStyle.Continuous;
            // 
            // label_UserEnv
            // 
            resources.ApplyResources(this.label_UserEnv, StringPool.ReadString(19670));
            this.label_UserEnv.ForeColor = System.Drawing.Color.Tomato;
            this.label_UserEnv.Name = StringPool.ReadString(19670);
            // 
            // label_Error
            // 
            resources.ApplyResources(this.label_Error, StringPool.ReadString(19687));
            this.label_Error.ForeColor = System.Drawing.Color.DarkRed;
            this.label_Error.Name = StringPool.ReadString(19687);
            // 
            // cbRememberPassword
            // 
            resources.ApplyResources(this.cbRememberPassword, StringPool.ReadString(1048));
            this.cbRememberPassword.AutoEllipsis = true;
            this.cbRememberPassword.Checked = true;
            this.cbRememberPassword.CheckState = System.Windows.Forms.CheckState.Checked;
            this.cbRememberPassword.Name = StringPool.ReadString(1048);
            this.cbRememberPassword.UseVisualStyleBackColor = true;
            // 
            // textSmartcardPin
            // 
            resources.ApplyResources(this.textSmartcardPin, StringPool.ReadString(19698));
            this.textSmartcardPin.BackColor = System.Drawing.SystemColors.Window;
            this.textSmartcardPin.Name = StringPool.ReadString(19698);
            this.textSmartcardPin.PasswordChar = '*';
            this.textSmartcardPin.TextChanged += new System.EventHandler(this.textSmartcardPin_TextChanged);
            this.textSmartcardPin.KeyUp += new System.Windows.Forms.KeyEventHandler(this.textSmartcardPin_KeyUp);
            // 
            // labelPin
            // 
            resources.ApplyResources(this.labelPin, StringPool.ReadString(148));
            this.labelPin.Name = StringPool.ReadString(148);
            // 
            // textSmartcardUsername
            // 
            resources.ApplyResources(this.textSmartcardUsername, StringPool.ReadString(19719));
            this.textSmartcardUsername.BackColor = System.Drawing.SystemColors.Window;
            this.textSmartcardUsername.Name = StringPool.ReadString(19719);
            this.textSmartcardUsername.TextChanged += new System.EventHandler(this.textSmartcardUsername_TextChanged);
            this.textSmartcardUsername.KeyUp += new System.Windows.Forms.KeyEventHandler(this.textSmartcardUsername_KeyUp);
            // 
            // labelUsername
            // 
            resources.ApplyResources(this.labelUsername, StringPool.ReadString(100));
            this.labelUsername.Name = StringPool.ReadString(100);
            // 
            // errorsLabel
            // 
            resources.ApplyResources(this.errorsLabel, StringPool.ReadString(684));
            this.errorsLabel.Name = StringPool.ReadString(684);
            // 
            // emailIcon
            // 
            resources.ApplyResources(this.emailIcon, StringPool.ReadString(19734));
            this.emailIcon.Cursor = System.Windows.Forms.Cursors.Hand;
            this.emailIcon.Name = StringPool.ReadString(19734);
            this.emailIcon.Click += new System.EventHandler(this.emailIcon_Click);
            // 
            // btnEditProxySettings
            // 
            resources.ApplyResources(this.btnEditProxySettings, StringPool.ReadString(19763));
            this.btnEditProxySettings.Cursor = System.Windows.Forms.Cursors.Hand;
            this.btnEditProxySettings.Name = StringPool.ReadString(19763);
            this.btnEditProxySettings.Click += new System.EventHandler(this.btnReportIssue_Click);
            // 
            // LoginCertificateDialog
            // 
            this.AcceptButton = this.btnLogIn;
            resources.ApplyResources(this, StringPool.ReadString(232));
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.btnEditProxySettings);
            this.Controls.Add(this.emailIcon);
            this.Controls.Add(this.errorsLabel);
            this.Controls.Add(this.singoLogo);
            this.Controls.Add(this.inputPanel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.Name = StringPool.ReadString(19784);
            this.Activated += new System.EventHandler(this.LoginDialog_Activated);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.LoginDialog_FormClosing);
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.LoginDialog_FormClosed);
            this.Load += new System.EventHandler(this.LoginDialog_Load);
            this.Resize += new System.EventHandler(this.LoginDialog_Resize);
            ((System.ComponentModel.ISupportInitialize)(this.singoLogo)).EndInit();
            this.inputPanel.ResumeLayout(false);
            this.inputPanel.PerformLayout();
            this.ResumeLayout(false);
        }
    }
}
