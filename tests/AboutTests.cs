using System;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using App;
using QuameLor.Core;
using Xunit;
using Timer = System.Windows.Forms.Timer;

namespace Tests
{
    /// <summary>
    /// The about window: the program's and the provider's versions, and the update check it starts
    /// in the background unless one already ran.
    /// </summary>
    [Collection("registry")]
    public class AboutTests
    {
        private const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;

        public AboutTests()
        {
            Util.Initialize("Tests");
            Util.SetCallingApp(eCallingApp.eToken);
        }

        private static T Field<T>(AboutForm form, string name) => (T)typeof(AboutForm).GetField(name, Private).GetValue(form);

        private static void Pump(Func<bool> until)
        {
            var clock = Stopwatch.StartNew();
            while (!until() && clock.Elapsed < TimeSpan.FromSeconds(30))
            {
                Application.DoEvents();
            }
        }

        /// <summary>
        /// The window's thread context, as under the program's message loop: a background worker
        /// started on the window reports its completion to the window's thread through it. It counts
        /// the workers' operations, so a test sees when each has ended and its completion handler has run.
        /// </summary>
        private sealed class WorkerContext : FormAccess.FormContext
        {
            private int started, running, pending;

            public WorkerContext(Control window) : base(window)
            {
            }

            public bool Ended => Volatile.Read(ref started) > 0 && Volatile.Read(ref running) == 0 && Volatile.Read(ref pending) == 0;

            public override void OperationStarted()
            {
                Interlocked.Increment(ref started);
                Interlocked.Increment(ref running);
            }

            public override void OperationCompleted() => Interlocked.Decrement(ref running);

            public override void Post(SendOrPostCallback d, object state)
            {
                Interlocked.Increment(ref pending);
                base.Post(done =>
                {
                    try
                    {
                        d(done);
                    }
                    finally
                    {
                        Interlocked.Decrement(ref pending);
                    }
                }, state);
            }
        }

        /// <summary>
        /// The window shows both versions. With no update check run yet it starts one; the version
        /// URL names no host this machine can reach, so the check ends with no update offered.
        /// </summary>
        [Fact]
        public void AboutShowsTheVersions_AndItsUpdateCheckEndsWithNoUpdateOffered()
        {
            ClientState.IsNewVersionAvailable = false;
            ClientState.PendingVersionInfo = null;
            ClientState.IsUpdateRequired = false;
            ClientState.AssemblyVersionInfo = FileVersionInfo.GetVersionInfo(typeof(AboutForm).Assembly.Location);
            SynchronizationContext testContext = SynchronizationContext.Current;
            try
            {
                using (var form = new AboutForm())
                {
                    var check = new WorkerContext(form);
                    SynchronizationContext.SetSynchronizationContext(check);
                    try
                    {
                        form.Show();
                        Pump(() => check.Ended);
                    }
                    finally
                    {
                        SynchronizationContext.SetSynchronizationContext(testContext);
                    }

                    Assert.True(check.Ended, "the update check did not end");
                    Assert.True(ClientState.IsUpdateRequired);
                    Assert.Null(ClientState.PendingVersionInfo);
                    Assert.False(Field<LinkLabel>(form, "linkLabelUpdateAvailable").Visible);
                    Assert.Equal(string.Format(eToken.Properties.Resources.About_Version, Common.AppVersion), Field<Label>(form, "labelVersion").Text);
                    Label toolkit = Field<Label>(form, "labelToolkitVersion");
                    Assert.True(toolkit.Visible);
                    Assert.StartsWith(ClientState.Provider.ToString(), toolkit.Text);
                    Assert.EndsWith(ClientState.AssemblyVersionInfo.FileVersion, toolkit.Text);
                }
            }
            finally
            {
                ClientState.AssemblyVersionInfo = null;
                ClientState.IsUpdateRequired = false;
            }
        }

        /// <summary>
        /// A version already found is offered only with a download URL, and no second check starts;
        /// the offered link opens the new-version dialog for that version.
        /// </summary>
        [Theory]
        [InlineData("https://downloads.vendor.example/setup.msi", true)]
        [InlineData(null, false)]
        public void FoundVersionIsOfferedOnlyWithADownloadUrl(string url, bool offered)
        {
            ClientState.IsNewVersionAvailable = false;
            ClientState.IsUpdateRequired = false;
            ClientState.PendingVersionInfo = new NewVersionInfo { Version = "99.1", DownloadUrl = url };
            try
            {
                using (var form = new AboutForm())
                {
                    form.Show();
                    Application.DoEvents();
                    LinkLabel link = Field<LinkLabel>(form, "linkLabelUpdateAvailable");

                    Assert.False(ClientState.IsUpdateRequired);
                    Assert.Equal(offered, link.Visible);
                    if (!offered)
                        return;
                    Assert.Contains("99.1", link.Text);

                    NewVersionDlg opened = null;
                    using (var timer = new Timer { Interval = 100 })
                    {
                        timer.Tick += (s, e) =>
                        {
                            opened = Application.OpenForms.OfType<NewVersionDlg>().FirstOrDefault(f => f.Visible);
                            opened?.Close();
                        };
                        timer.Start();
                        typeof(AboutForm).GetMethod("OnUpdateLinkClicked", Private).Invoke(form, new object[] { link, null });
                    }
                    Assert.NotNull(opened);
                }
            }
            finally
            {
                ClientState.PendingVersionInfo = null;
            }
        }
    }
}
