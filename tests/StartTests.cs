using System;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using App;
using Xunit;
using Timer = System.Windows.Forms.Timer;

namespace Tests
{
    /// <summary>
    /// The program's start as Program.Main runs it: who started it and the flags from the command line,
    /// the single-copy count, then MainForm with its tray icon and menu, each menu item opening its window.
    /// </summary>
    [Collection("registry")]
    public class StartTests
    {
        private const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;

        // Mono lists the windows of every thread (other tests run theirs alongside): only this thread's count.
        private static Form[] OwnForms() => Application.OpenForms.Cast<Form>().Where(f => !f.InvokeRequired).ToArray();

        /// <summary>
        /// Runs Program.Main on its own STA thread (Mono's WinForms context posting to it), as the program
        /// starts. Once MainForm is loaded, the start is watched for a second and then until the program is
        /// idle (its message queue empty; at most 30 s in all), so what the start leaves running in the
        /// background has time to show a window. Then the check runs on the form and the tray menu's Exit
        /// item ends the program. Any other window showing by then (an error dialog) fails the test and is
        /// closed.
        /// </summary>
        private static void RunProgram(string[] args, Action<MainForm, NotifyIcon> check)
        {
            ClientState.StartedBy = ClientState.StartingAssembly.None;
            ClientState.IsLoggedIn = false;
            Exception failure = null;
            bool loaded = false;
            var thread = new Thread(() => FormAccess.OnThisThread(() =>
            {
                Thread ui = Thread.CurrentThread;
                var clock = Stopwatch.StartNew();
                bool idle = false;
                // Mono raises Idle on whichever thread's queue runs empty: only this thread's counts, and only once MainForm is loaded.
                EventHandler onIdle = (s, e) =>
                {
                    if (!idle && Thread.CurrentThread == ui && LoadedForm() != null)
                        idle = true;
                };
                Application.Idle += onIdle;
                Stopwatch sinceLoad = null;
                var timer = new Timer { Interval = 50 };
                timer.Tick += (s, e) =>
                {
                    Form other = OwnForms().FirstOrDefault(f => f.Visible && !(f is MainForm));
                    MainForm form = LoadedForm();
                    if (failure != null)
                    {
                        // The check failed: the other windows are closed, then the program is ended from its own loop.
                        if (other != null)
                        {
                            other.Close();
                            return;
                        }
                        timer.Stop();
                        Exit(form);
                        return;
                    }
                    if (form != null && sinceLoad == null)
                        sinceLoad = Stopwatch.StartNew();
                    bool settled = idle && sinceLoad != null && sinceLoad.Elapsed >= TimeSpan.FromSeconds(1);
                    if (other == null && !settled && clock.Elapsed < TimeSpan.FromSeconds(30))
                        return;
                    timer.Stop();
                    Application.Idle -= onIdle;
                    try
                    {
                        Assert.True(other == null, "a window showed at start: " + other?.Text + " " + (other == null ? null : FormAccess.MessageText(other))
                            + " " + string.Join(" ", other?.Controls.Cast<Control>().SelectMany(c => c.Controls.Cast<Control>()).Select(c => c.Text) ?? new string[0]));
                        Assert.NotNull(form);
                        check(form, Icon(form));
                        loaded = true;
                        Exit(form);
                    }
                    catch (Exception ex)
                    {
                        failure = ex;
                        timer.Start();
                    }
                };
                timer.Start();
                try
                {
                    typeof(MainForm).Assembly.GetType("App.Program").GetMethod("Main", Private).Invoke(null, new object[] { args });
                }
                finally
                {
                    Application.Idle -= onIdle;
                    timer.Dispose();
                }
            }));
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            Assert.True(thread.Join(TimeSpan.FromMinutes(2)), "the program did not end");
            if (failure != null)
            {
                throw new Exception("check failed", failure);
            }
            Assert.True(loaded, "MainForm was not loaded");
        }

        private static NotifyIcon Icon(MainForm form) => (NotifyIcon)typeof(MainForm).GetField("mNotifyIcon", Private).GetValue(form);

        /// <summary>MainForm once its Load has run (the tray icon is made there).</summary>
        private static MainForm LoadedForm() => OwnForms().OfType<MainForm>().FirstOrDefault(f => Icon(f) != null);

        /// <summary>Ends the program with the tray menu's Exit item, or its message loop when MainForm never loaded.</summary>
        private static void Exit(MainForm form)
        {
            if (form == null)
            {
                Application.ExitThread();
                return;
            }
            ContextMenuStrip menu = Icon(form).ContextMenuStrip;
            menu.Items[menu.Items.Count - 1].PerformClick();
        }

        /// <summary>
        /// Clicks a tray menu item and returns the window it opens, closing it again (a modal one from
        /// within its own message loop).
        /// </summary>
        private static Form OpenFromMenu(ToolStripItem item)
        {
            Form opened = null;
            using (var timer = new Timer { Interval = 100 })
            {
                timer.Tick += (s, e) =>
                {
                    opened = OwnForms().FirstOrDefault(f => f.Visible && !(f is MainForm));
                    if (opened != null)
                    {
                        timer.Stop();
                        opened.Close();
                    }
                };
                timer.Start();
                item.PerformClick();
                var clock = Stopwatch.StartNew();
                while (opened == null && clock.Elapsed < TimeSpan.FromSeconds(30))
                {
                    Application.DoEvents();
                }
            }
            return opened;
        }

        /// <summary>
        /// The first argument names who started the program and the flags are read after it; an
        /// unknown first argument is read as a flag too. The arguments are taken from the program's
        /// own string pool (start source: Signer; flag: logged in).
        /// </summary>
        [Theory]
        [InlineData(true, "Signer")]
        [InlineData(false, "Unknown")]
        public void StartArguments_SetWhoStartedItAndTheFlags(bool knownSource, string startedBy)
        {
            string source = knownSource ? StringPool.ReadString(20195) : StringPool.ReadString(7303) + "?";
            ClientState.StartingAssembly seen = ClientState.StartingAssembly.None;
            bool loggedIn = false;
            RunProgram(new[] { source, StringPool.ReadString(20270) }, (form, icon) =>
            {
                seen = ClientState.StartedBy;
                loggedIn = ClientState.IsLoggedIn;
            });

            Assert.Equal(startedBy, seen.ToString());
            Assert.True(loggedIn);
        }

        /// <summary>
        /// A lone copy (the single-copy count finds only itself) loads MainForm: the tray icon is set and
        /// visible, the session notification is registered, and the menu holds its seven items with
        /// log out disabled until a login. Certificates, settings and about each open their window.
        /// </summary>
        [Fact]
        public void MainFormLoads_WithTrayIconAndMenu_AndEachItemOpensItsWindow()
        {
            RunProgram(new[] { StringPool.ReadString(20195) }, (form, icon) =>
            {
                Assert.NotNull(icon.Icon);
                Assert.True(icon.Visible);
                Assert.True((bool)typeof(MainForm).GetField("sessionAPIInited", Private).GetValue(form));
                ToolStripItem[] items = icon.ContextMenuStrip.Items.OfType<ToolStripMenuItem>().ToArray();
                Assert.Equal(7, items.Length);
                Assert.Equal(4, icon.ContextMenuStrip.Items.OfType<ToolStripSeparator>().Count());
                Assert.False(items[4].Enabled);

                Assert.IsType<LoginCertificateDialog>(OpenFromMenu(items[0]));
                Assert.IsType<LoginCertificateDialog>(OpenFromMenu(items[1]));
                Assert.IsType<SettingsDialog>(OpenFromMenu(items[2]));
                Assert.IsType<AboutForm>(OpenFromMenu(items[5]));
            });
        }
    }
}
