using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using App;
using Microsoft.Win32;
using QuameLor.Core;
using QuameLor.Core.EncryptedFiles;
using QuameLor.Core.HSM;
using QuameLor.Core.Login;
using Xunit;
using CoreResources = QuameLor.Core.Properties.Resources;
using AppResources = eToken.Properties.Resources;

namespace Tests
{
    /// <summary>Test access to the forms' designer fields, and answers to the message boxes they ask.</summary>
    internal static class FormAccess
    {
        public static T Get<T>(object form, string field)
        {
            return (T)form.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(form);
        }

        public static void Select(SettingsDialog dlg, string tabPage)
        {
            Get<TabControl>(dlg, "MyTabControl1").SelectedTab = Get<TabPage>(dlg, tabPage);
        }

        /// <summary>
        /// Hands the next form of this thread that <paramref name="match"/> picks, once shown (modally,
        /// while <paramref name="act"/> runs), to <paramref name="respond"/>. (Mono lists the forms of
        /// every thread, and other tests run theirs alongside.)
        /// </summary>
        public static void WhenShown(Func<Form, bool> match, Action<Form> respond, Action act)
        {
            using (var timer = new System.Windows.Forms.Timer { Interval = 50 })
            {
                timer.Tick += (s, e) =>
                {
                    Form shown = Application.OpenForms.Cast<Form>().FirstOrDefault(f => !f.InvokeRequired && f.Visible && match(f));
                    if (shown == null)
                        return;
                    timer.Stop();
                    respond(shown);
                };
                timer.Start();
                act();
            }
        }

        /// <summary>The text of Mono's message box (its MessageBoxForm keeps it in a field); null for any other form.</summary>
        public static string MessageText(Form box)
        {
            return (string)box.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic)?.GetValue(box);
        }

        /// <summary>
        /// Answers the next message box (Mono's MessageBoxForm, shown modally by MessageBox.Show)
        /// and gives its text; null when none was shown while <paramref name="act"/> ran.
        /// </summary>
        public static string Answer(DialogResult answer, Action act)
        {
            string text = null;
            WhenShown(f => f.GetType().Name == "MessageBoxForm", box =>
            {
                text = MessageText(box);
                box.DialogResult = answer;
            }, act);
            return text;
        }

        /// <summary>
        /// Runs <paramref name="act"/> with Mono's WinForms context posting to this thread. That context
        /// posts to one control, made on the process's first UI thread, which here may be another test's,
        /// long ended; this thread gets its own control meanwhile, and the earlier one is put back.
        /// </summary>
        public static void OnThisThread(Action act)
        {
            FieldInfo invokeField = typeof(WindowsFormsSynchronizationContext).GetField("invoke_control", BindingFlags.NonPublic | BindingFlags.Static);
            object earlier = invokeField?.GetValue(null);
            try
            {
                var invokeControl = new Control();
                invokeControl.CreateControl();
                invokeField?.SetValue(null, invokeControl);
                act();
            }
            finally
            {
                invokeField?.SetValue(null, earlier);
            }
        }

        /// <summary>
        /// Runs <paramref name="start"/> with awaiting handlers resuming on <paramref name="form"/>'s
        /// thread (as under the program's Application.Run), then that thread's message loop until
        /// <paramref name="done"/> holds (at most 20 s). A control made meanwhile puts Mono's own
        /// WinForms context in place, so that posts to this thread too.
        /// </summary>
        public static void RunUntil(Control form, Action start, Func<bool> done)
        {
            SynchronizationContext test = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(new FormContext(form));
            try
            {
                OnThisThread(() =>
                {
                    start();
                    DateTime end = DateTime.Now.AddSeconds(20);
                    while (!done() && DateTime.Now < end)
                    {
                        Application.DoEvents();
                        Thread.Sleep(20);
                    }
                });
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(test);
            }
        }

        /// <summary>The context of a form's thread under its message loop: posts and sends go to the form.</summary>
        public class FormContext : SynchronizationContext
        {
            private readonly Control form;

            public FormContext(Control form)
            {
                this.form = form;
            }

            public override void Post(SendOrPostCallback d, object state) => form.BeginInvoke(d, state);

            public override void Send(SendOrPostCallback d, object state) => form.Invoke(d, state);

            public override SynchronizationContext CreateCopy() => this;
        }
    }

    /// <summary>
    /// The settings dialog opened as ShowSetupDialog opens it: the tabs the user shows are saved on OK,
    /// where the program's next start reads them.
    /// </summary>
    [Collection("registry")]
    public class SettingsDialogTests : IDisposable
    {
        // The key the rules tab writes (HKCU, relative) and the value names MainForm's start-up reads
        // from the eToken key (whose full name is a hidden string here).
        private const string RulesKey = Constants.REG_KEY_SETTINGS + "ETOKEN";
        private const string ImportRuleValue = "DefaultImportFolder";
        private const string RemovalRuleValue = "AutoDeleteExpiredCert";

        // The rules as the program had them; given back on Dispose, as a later start of the program reads them when the registry holds none.
        private readonly ExpiredImportRule importRule = ClientState.ExpImportRule;
        private readonly ExpiredRemovalRule removalRule = ClientState.ExpRemovalRule;

        // The rules the user has stored, put back on Dispose; each test starts with none stored (a run
        // that stopped half-way may have left some behind).
        private readonly object storedImportRule = RuleValue(ImportRuleValue);
        private readonly object storedRemovalRule = RuleValue(RemovalRuleValue);

        static SettingsDialogTests()
        {
            Util.Initialize("Tests");
            Util.SetCallingApp(eCallingApp.eToken);
        }

        public SettingsDialogTests()
        {
            PutRuleValue(ImportRuleValue, null);
            PutRuleValue(RemovalRuleValue, null);
            Common.ProxySettings = Util.LoadProxySettings(eCallingApp.Signer);
            ClientState.ExpImportRule = ExpiredImportRule.AbortTokenInitialization;
            ClientState.ExpRemovalRule = ExpiredRemovalRule.OnlyIfTheExpiredCertificatesWithTheSameKey;
            ClientState.IsSessionActive = false;
        }

        public void Dispose()
        {
            ClientState.ExpImportRule = importRule;
            ClientState.ExpRemovalRule = removalRule;
            PutRuleValue(ImportRuleValue, storedImportRule);
            PutRuleValue(RemovalRuleValue, storedRemovalRule);
        }

        private static void PutRuleValue(string name, object value)
        {
            using (RegistryKey k = value == null ? Registry.CurrentUser.OpenSubKey(RulesKey, true) : Registry.CurrentUser.CreateSubKey(RulesKey))
            {
                if (value == null)
                    k?.DeleteValue(name, false);
                else
                    k.SetValue(name, value);
            }
        }

        private static object RuleValue(string name)
        {
            using (RegistryKey k = Registry.CurrentUser.OpenSubKey(RulesKey))
                return k?.GetValue(name);
        }

        private static SettingsDialog Open(SettingsDialog.eRequestedPage page, string tab)
        {
            var dlg = new SettingsDialog(page);
            dlg.Show();
            FormAccess.Select(dlg, tab);
            return dlg;
        }

        [Fact]
        public void OkSavesTheExpiredRulesUnderTheNamesStartUpReads()
        {
            using (SettingsDialog dlg = Open(SettingsDialog.eRequestedPage.All, "tp_ExpiredRuleSettings"))
            {
                FormAccess.Get<RadioButton>(dlg, "rbExpImpDoNotTryAgain").Checked = true;
                FormAccess.Get<RadioButton>(dlg, "rbExpRemIfAndOnlyIfCertificatesWithSameId").Checked = true;

                FormAccess.Get<Button>(dlg, "btnOK").PerformClick();

                Assert.Equal(DialogResult.OK, dlg.DialogResult);
            }

            Assert.Equal((int)ExpiredImportRule.DoNotTryAgain, RuleValue(ImportRuleValue));
            Assert.Equal((int)ExpiredRemovalRule.IfAndOnlyIfCertificatesWithSameId, RuleValue(RemovalRuleValue));
            Assert.Equal(ExpiredRemovalRule.IfAndOnlyIfCertificatesWithSameId, ClientState.ExpRemovalRule);
        }

        /// <summary>The most permissive import rule is confirmed first; "No" stores nothing and keeps the dialog open.</summary>
        [Theory]
        [InlineData(DialogResult.Yes, (int)ExpiredImportRule.MayTokenInitPublicKeyCrypto)]
        [InlineData(DialogResult.No, null)]
        public void ThePermissiveImportRuleIsSavedOnlyWhenConfirmed(DialogResult answer, object stored)
        {
            using (SettingsDialog dlg = Open(SettingsDialog.eRequestedPage.Rules, "tp_ExpiredRuleSettings"))
            {
                RadioButton rule = FormAccess.Get<RadioButton>(dlg, "rbExpImpMayTokenInitPublicKeyCrypto");
                rule.Checked = true;

                string asked = FormAccess.Answer(answer, () => FormAccess.Get<Button>(dlg, "btnOK").PerformClick());

                Assert.Equal(string.Format(AppResources.Prompt_Settings_Rule_Confirmation, rule.Text), asked);
                Assert.Equal(answer == DialogResult.Yes, dlg.DialogResult == DialogResult.OK);
            }
            Assert.Equal(stored, RuleValue(ImportRuleValue));
        }

        /// <summary>
        /// The running session takes the chosen interval; the registry value that keeps it for the
        /// next start sits under the eToken key, a hidden string here, so its write fails and is logged.
        /// </summary>
        [Theory]
        [InlineData("rbLogOutOnClose", IntervalConverter.ALOInterval.SignerClosed)]
        [InlineData("rb1Day", IntervalConverter.ALOInterval.OneDay)]
        [InlineData("rbLogoutNever", IntervalConverter.ALOInterval.Never)]
        public void OkGivesTheChosenLogoutIntervalToTheSession(string radio, IntervalConverter.ALOInterval expected)
        {
            ClientState.LogOutInterval = IntervalConverter.ALOInterval.SessionLock;
            using (SettingsDialog dlg = Open(SettingsDialog.eRequestedPage.Logout, "tpLogout"))
            {
                if (radio.StartsWith("rb1"))
                    FormAccess.Get<RadioButton>(dlg, "rbLogOutOnInterval").Checked = true;
                FormAccess.Get<RadioButton>(dlg, radio).Checked = true;

                FormAccess.Get<Button>(dlg, "btnOK").PerformClick();
            }

            Assert.Equal(expected, ClientState.LogOutInterval);
        }

        /// <summary>The chosen language goes to the user settings file the start reads, and the dialog reports the change.</summary>
        [Fact]
        public void OkSavesTheChosenLanguageAndReportsTheCultureChange()
        {
            ClientState.FormatCulture = ClientState.UiCulture = new CultureInfo("en");
            try
            {
                using (SettingsDialog dlg = Open(SettingsDialog.eRequestedPage.Language, "tp_MiscSettings"))
                {
                    FormAccess.Get<RadioButton>(dlg, "rbLanguageSpecific").Checked = true;
                    ComboBox languages = FormAccess.Get<ComboBox>(dlg, "comboBoxLanguageSelection");
                    languages.SelectedItem = languages.Items.Cast<LanguageOption>().Single(l => l.TwoLetterCode == "de");

                    FormAccess.Get<Button>(dlg, "btnOK").PerformClick();

                    Assert.True(dlg.CultureChanged);
                    Assert.Equal("de", dlg.currentCulture.TwoLetterISOLanguageName);
                }
                eToken.Properties.Settings.Default.Reload();
                Assert.Equal("de", eToken.Properties.Settings.Default.Language);
            }
            finally
            {
                eToken.Properties.Settings.Default.Language = string.Empty;
                eToken.Properties.Settings.Default.Save();
            }
        }

        [Fact]
        public void ChangeLanguageReappliesTheFormsResources()
        {
            using (var dlg = new SettingsDialog(SettingsDialog.eRequestedPage.Logout))
            {
                Button ok = FormAccess.Get<Button>(dlg, "btnOK");
                TabPage logout = FormAccess.Get<TabPage>(dlg, "tpLogout");
                dlg.Text = ok.Text = logout.Text = "changed";

                dlg.ChangeLanguage(CultureInfo.InvariantCulture, false);

                Assert.Equal(("Settings", "OK", "Log out"), (dlg.Text, ok.Text, logout.Text));
            }
        }
    }

    /// <summary>
    /// The login editor, the alias prompt and the import from the signer's store, as the settings'
    /// Logins tab and the login dialog open them, on the program's login store.
    /// </summary>
    [Collection("LoginVault")]
    public class StoredLoginDialogsTests : IClassFixture<SigningServerFixture>, IDisposable
    {
        private readonly SigningServerFixture server;
        private readonly TestVault vault = new TestVault();

        public StoredLoginDialogsTests(SigningServerFixture server)
        {
            this.server = server;
            Util.SetCallingApp(eCallingApp.eToken);
        }

        public void Dispose()
        {
            vault.Dispose();
        }

        /// <summary>A new login's editor with a company login typed in (the type combo's second entry).</summary>
        private static EditLoginForm CompanyLoginEditor(string alias, string url, string password = "secret")
        {
            var form = new EditLoginForm(null);
            form.Show();
            FormAccess.Get<ComboBox>(form, "mLogin").SelectedIndex = 1;
            FormAccess.Get<TextBox>(form, "mUsername").Text = SigningServerFixture.User;
            FormAccess.Get<TextBox>(form, "mPassword").Text = password;
            FormAccess.Get<TextBox>(form, "mAlias").Text = alias;
            FormAccess.Get<TextBox>(form, "mURL").Text = url;
            return form;
        }

        private static List<AppLogin> Stored()
        {
            return LoginVault.GetLogins(StoredLoginManager.StoredLoginType.All, false, true);
        }

        /// <summary>
        /// The login goes to the store, its address completed to https. (Saving the store file fails here,
        /// its name being a hidden string, and the editor's message about it is answered.)
        /// </summary>
        [Fact]
        public void TheEditorAddsTheLoginToTheStore()
        {
            using (EditLoginForm form = CompanyLoginEditor("Work", "ws.example/a.asmx"))
            {
                FormAccess.Answer(DialogResult.OK, () => FormAccess.Get<Button>(form, "mOK").PerformClick());
            }

            var stored = (AppLoginCompany)Stored().Single();
            Assert.Equal(("Work", SigningServerFixture.User, "https://ws.example/a.asmx", AppLogin.eOrigin.AddDialog), (stored.Alias, stored.Username, stored.URL, stored.Origin));
        }

        [Fact]
        public void TheEditorAndTheAliasPromptRefuseATakenAlias()
        {
            LoginVault.AddLogin(new AppLoginCompany("Work", "jan", "pw", "https://ws.example/a.asmx", AppLogin.eOrigin.AddDialog, false));
            string refused = string.Format(CoreResources.Warning_StoredLogin_AliasExists, "WORK");

            using (EditLoginForm form = CompanyLoginEditor("WORK", "https://ws.example/b.asmx"))
            {
                Assert.Equal(refused, FormAccess.Answer(DialogResult.OK, () => FormAccess.Get<Button>(form, "mOK").PerformClick()));
                Assert.Equal(DialogResult.None, form.DialogResult);
            }
            using (var prompt = new AliasEntryDialog("WORK"))
            {
                prompt.Show();
                Assert.Equal(refused, FormAccess.Answer(DialogResult.OK, () => FormAccess.Get<Button>(prompt, "btnOk").PerformClick()));
                Assert.Equal((DialogResult.None, (string)null), (prompt.DialogResult, prompt.Alias));
            }
            Assert.Single(Stored());
        }

        /// <summary>The Logins tab lists the stored logins; Delete asks first and takes the login out of the store.</summary>
        [Theory]
        [InlineData(DialogResult.No, new[] { "Work" })]
        [InlineData(DialogResult.Yes, new string[0])]
        public void TheLoginsTabDeletesALoginOnceConfirmed(DialogResult answer, string[] left)
        {
            LoginVault.AddLogin(new AppLoginCompany("Work", "jan", "pw", "https://ws.example/a.asmx", AppLogin.eOrigin.AddDialog, false));
            using (var dlg = new SettingsDialog(SettingsDialog.eRequestedPage.Login))
            {
                dlg.Show();
                ListView list = FormAccess.Get<ListView>(dlg, "setupLogin_List");
                list.Items.Cast<ListViewItem>().Single().Selected = true;

                string asked = FormAccess.Answer(answer, () => FormAccess.Get<Button>(dlg, "btnLoginDelete").PerformClick());

                Assert.Equal(string.Format(AppResources.Prompt_Settings_Login_Remove, "Work"), asked);
                Assert.Equal(left.Length, list.Items.Count);
            }
            Assert.Equal(left, Stored().Select(l => l.Alias));
        }

        /// <summary>"Detect" asks the signing service at the typed address for its version.</summary>
        [Theory]
        [InlineData(SigningServerFixture.Password, true)]
        [InlineData("wrong", false)]
        public void DetectAsksTheSigningServiceForItsVersion(string password, bool known)
        {
            using (EditLoginForm form = CompanyLoginEditor("Work", server.Url, password))
            {
                string shown = null;
                FormAccess.WhenShown(f => f.GetType().Name == "MessageBoxForm", box =>
                {
                    shown = FormAccess.MessageText(box);
                    box.DialogResult = DialogResult.OK;
                }, () =>
                {
                    FormAccess.RunUntil(form, () => FormAccess.Get<Button>(form, "mDetect").PerformClick(), () => shown != null);
                });

                Assert.Equal(known ? string.Format(CoreResources.Settings_Login_WSCheck_200_Name, "SigningServer (stand-in)") : CoreResources.Settings_Login_WSCheck_401, shown);
            }
        }

        /// <summary>
        /// The signer's own logins (its store file, written here as the signer writes it) are copied
        /// into the program's store; a taken alias is asked for again. (The program's store file
        /// can't be saved here, so the dialog counts none as added.) The signer's home folder can't be
        /// pointed elsewhere here (its registry key is a hidden string, and its environment variable is
        /// read only from the user's and the machine's environment, which Mono doesn't keep), so a
        /// store file the user has there is put aside for the test and back afterwards.
        /// </summary>
        [Fact]
        public void ImportCopiesTheSignersLoginsIntoTheProgramsStore()
        {
            LoginVault.AddLogin(new AppLoginCompany("Shared", "jan", "pw", "https://ws.example/a.asmx", AppLogin.eOrigin.AddDialog, false));
            var signerLogins = new List<AppLogin>
            {
                new AppLogin602("Shared", "jan602", "pw602", AppLogin.eOrigin.AddDialog, false),
                new AppLoginCompany("Other", "eva", "pwCo", "https://ws.example/b.asmx", AppLogin.eOrigin.AddDialog, true),
            };
            using (var signerStore = new SignerLoginsFile())
            {
                string xml = StoredLoginXmlHelper.BuildXmlDocument(signerLogins, null).OuterXml;
                new EncryptedStringFile(signerStore.FilePath).EncryptContent(xml, 2, () => Util.Protect(xml, Constants.REG_ENT_APPLOGINS, System.Security.Cryptography.DataProtectionScope.CurrentUser));
                using (var dlg = new LoginImportDialog())
                {
                    dlg.Show();
                    ListView mine = FormAccess.Get<ListView>(dlg, "LstMine");
                    Assert.Equal(2, mine.Items.Count);
                    Button add = FormAccess.Get<Button>(dlg, "btnImportAdd");
                    mine.Items[0].Selected = true;
                    add.PerformClick();
                    mine.Items[1].Selected = true;
                    FormAccess.WhenShown(f => f is AliasEntryDialog, prompt =>
                    {
                        FormAccess.Get<TextBox>(prompt, "txtName").Text = "Shared 2";
                        FormAccess.Get<Button>(prompt, "btnOk").PerformClick();
                    }, add.PerformClick);
                    FormAccess.Get<Button>(dlg, "ImportButton").PerformClick();
                }
            }

            var stored = Stored();
            Assert.Equal(new[] { "Other", "Shared", "Shared 2" }, stored.Select(l => l.Alias));
            var copy = (AppLogin602)stored.Single(l => l.Alias == "Shared 2");
            Assert.Equal((signerLogins[0].ID, "jan602", "pw602", AppLogin.eOrigin.STICKY), (copy.ID, copy.Username, copy.Password, copy.Origin));
        }
    }
}
