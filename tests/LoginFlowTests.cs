using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Windows.Forms;
using App;
using QuameLor.Core;
using QuameLor.Core.HSM;
using QuameLor.Core.Login;
using Xunit;
using Timer = System.Windows.Forms.Timer;

namespace Tests
{
    /// <summary>
    /// Logging in to the stand-in signing service from the program's start: the tray program's "log in as"
    /// opens the login dialog with a Company login, which lists and imports the user's certificates into
    /// CurrentUser\My and opens the certificate list; the tray menu's log out ends the session.
    /// </summary>
    [Collection("registry")]
    public class LoginFlowTests : IClassFixture<SigningServerFixture>, IDisposable
    {
        private const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;

        private readonly SigningServerFixture server;

        // The certificates the user has in the store stay; only those a test imports are taken out again.
        private readonly string[] usersOwn;

        public LoginFlowTests(SigningServerFixture server)
        {
            this.server = server;
            usersOwn = Imported().Select(c => c.Thumbprint).ToArray();
        }

        public void Dispose()
        {
            using (var store = new X509Store(StoreName.My, StoreLocation.CurrentUser))
            {
                store.Open(OpenFlags.ReadWrite);
                foreach (X509Certificate2 cert in Imported())
                    store.Remove(cert);
            }
        }

        /// <summary>The service user's certificates in CurrentUser\My that the user didn't have before the test.</summary>
        private X509Certificate2[] Imported()
        {
            using (var store = new X509Store(StoreName.My, StoreLocation.CurrentUser))
            {
                store.Open(OpenFlags.ReadOnly);
                return store.Certificates.Cast<X509Certificate2>()
                    .Where(c => c.Subject.Contains("CN=" + SigningServerFixture.User) && (usersOwn == null || !usersOwn.Contains(c.Thumbprint))).ToArray();
            }
        }

        private static T Field<T>(object owner, string name)
        {
            return (T)owner.GetType().GetField(name, Private).GetValue(owner);
        }

        private static byte[] Bytes(Icon icon)
        {
            using (var stream = new MemoryStream())
            {
                icon.Save(stream);
                return stream.ToArray();
            }
        }

        /// <summary>
        /// Runs Program.Main on an STA thread; once MainForm is loaded, the session runs on the UI thread
        /// and the tray menu's Exit ends the program. A window the session doesn't expect (a message box)
        /// is closed and named in the failure.
        /// </summary>
        private static void RunProgram(Action<MainForm, NotifyIcon> session)
        {
            ClientState.StartedBy = ClientState.StartingAssembly.None;
            Exception failure = null;
            var unexpected = new List<string>();
            // Mono's WinForms context posts every await continuation to one control; each program run here has its own
            // UI thread, so the control is made on it.
            var thread = new Thread(() => FormAccess.OnThisThread(() =>
            {
                var watchdog = new Timer { Interval = 300 };
                watchdog.Tick += (s, e) =>
                {
                    foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f.Visible && !(f is MainForm || f is LoginCertificateDialog || f is MyCertificatesForm || f is QuameLor.Core.WaitDlg) && f.GetType().Name != "BalloonWindow").ToList())
                    {
                        unexpected.Add(f.GetType().Name + " " + f.Text + ": " + FormAccess.MessageText(f));
                        f.Close();
                    }
                };
                var start = new Timer { Interval = 200 };
                start.Tick += (s, e) =>
                {
                    start.Stop();
                    watchdog.Start();
                    MainForm form = Application.OpenForms.OfType<MainForm>().Single();
                    var icon = Field<NotifyIcon>(form, "mNotifyIcon");
                    try
                    {
                        session(form, icon);
                    }
                    catch (Exception ex)
                    {
                        failure = ex;
                    }
                    watchdog.Stop();
                    icon.ContextMenuStrip.Items[icon.ContextMenuStrip.Items.Count - 1].PerformClick();
                };
                start.Start();
                typeof(MainForm).Assembly.GetType("App.Program").GetMethod("Main", Private).Invoke(null, new object[] { new string[0] });
            }));
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            Assert.True(thread.Join(TimeSpan.FromMinutes(3)), "the program did not end");
            if (failure != null)
                throw new Exception("session failed; other windows: " + string.Join(" | ", unexpected), failure);
            Assert.Empty(unexpected);
        }

        /// <summary>
        /// Opens the login dialog as the tray menu's "log in" does (MainForm.StartLogin with its options), with the
        /// login selected as a command hands one over. The stored logins can't be offered here: the login store's
        /// file name is a hidden string.
        /// </summary>
        private static LoginCertificateDialog Open(MainForm form, AppLogin login)
        {
            var options = LoginCertificateDialog.Options.ImportCertificates | LoginCertificateDialog.Options.CloseAutomatically | LoginCertificateDialog.Options.SilentImport;
            typeof(MainForm).GetMethod("StartLogin", Private).Invoke(form, new object[] { login, options, null, null });
            return ClientState.Dialogs.mLoginForm;
        }

        /// <summary>Clicks "log in" and waits until the dialog closes or shows an error.</summary>
        private static LoginCertificateDialog LogIn(MainForm form, AppLogin login)
        {
            LoginCertificateDialog dialog = Open(form, login);
            Field<Button>(dialog, "btnLogIn").PerformClick();
            var clock = Stopwatch.StartNew();
            while (dialog.Visible && !Field<Label>(dialog, "label_Error").Visible && clock.Elapsed < TimeSpan.FromSeconds(60))
                Application.DoEvents();
            return dialog;
        }

        private AppLoginCompany CompanyLogin(string user, string password)
        {
            return new AppLoginCompany("Stand-in", user, password, server.Url, AppLogin.eOrigin.AppCompany, false);
        }

        /// <summary>
        /// The Company login imports the user's valid certificate (the expired ones stay out under the default
        /// import rule), turns the tray icon online, starts the timed import and opens the certificate list
        /// with every listed certificate, the expired ones greyed; log out ends the session.
        /// </summary>
        [Fact]
        public void CompanyLogin_ImportsTheCertificatesAndShowsThem_LogOutEndsTheSession()
        {
            RunProgram((form, icon) =>
            {
                Assert.False(LogIn(form, CompanyLogin(SigningServerFixture.User, SigningServerFixture.Password)).Visible);

                Assert.Equal(new[] { SigningServerFixture.User }, Imported().Select(c => c.GetNameInfo(X509NameType.SimpleName, false)));
                Assert.True(ClientState.DomainResolvingPerformed);
                Assert.Equal(Bytes(eToken.Properties.Resources.favicon_eToken_online), Bytes(icon.Icon));
                Assert.True(Field<Timer>(form, "updateTimer").Enabled);

                MyCertificatesForm list = Application.OpenForms.OfType<MyCertificatesForm>().Single();
                ListViewItem[] rows = Field<ListView>(list, "listViewCertificates").Items.Cast<ListViewItem>().ToArray();
                Assert.Equal(3, rows.Length);
                ListViewItem valid = rows.Single(r => ((HSMCertificate)r.Tag).Alias == SigningServerFixture.User);
                Assert.Equal(QuameLor.Core.Properties.Resources.Yes, valid.SubItems[5].Text);
                Assert.All(rows.Where(r => r != valid), r => Assert.Equal(QuameLor.Core.Constants.Colors.LVI_UNAVAILABLE, r.ForeColor));

                ToolStripMenuItem logOut = icon.ContextMenuStrip.Items.OfType<ToolStripMenuItem>().ElementAt(4);
                Assert.True(logOut.Enabled);
                logOut.PerformClick();

                Assert.Null(ClientState.CurrentUser);
                Assert.False(ClientState.DomainResolvingPerformed);
                Assert.False(ClientState.HsmService.Available);
                Assert.False(logOut.Enabled);
                Assert.False(Field<Timer>(form, "updateTimer").Enabled);
                Assert.Equal(Bytes(eToken.Properties.Resources.favicon_eToken_offline), Bytes(icon.Icon));
            });
        }

        /// <summary>A wrong password is refused by the service (401): the dialog shows the error and unlocks the fields.</summary>
        [Fact]
        public void WrongPassword_ShowsTheErrorAndUnlocksTheFields()
        {
            string error = null;
            bool unlocked = false;
            RunProgram((form, icon) =>
            {
                LoginCertificateDialog dialog = LogIn(form, CompanyLogin(SigningServerFixture.User, "wrong"));
                error = Field<Label>(dialog, "label_Error").Text;
                unlocked = !Field<TextBox>(dialog, "textSmartcardUsername").ReadOnly && !Field<MaskedTextBox>(dialog, "textSmartcardPin").ReadOnly;
                dialog.Close();
                Assert.False(ClientState.DomainResolvingPerformed);
            });

            Assert.False(string.IsNullOrEmpty(error));
            Assert.True(unlocked);
        }

        /// <summary>A typed login without a user name can't be started: "log in" stays disabled until both fields hold text.</summary>
        [Fact]
        public void TypedLoginWithoutUserName_CannotBeStarted()
        {
            RunProgram((form, icon) =>
            {
                LoginCertificateDialog dialog = Open(form, null);
                Field<MaskedTextBox>(dialog, "textSmartcardPin").Text = SigningServerFixture.Password;
                Assert.False(Field<Button>(dialog, "btnLogIn").Enabled);
                Field<TextBox>(dialog, "textSmartcardUsername").Text = SigningServerFixture.User;
                Assert.True(Field<Button>(dialog, "btnLogIn").Enabled);
                dialog.Close();
            });
        }
    }
}
