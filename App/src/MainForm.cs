/*
 * Runs a hidden window that owns the notification-area icon, answers commands from other processes
 * over named pipes, and drives the login, certificate-import and certificate-list dialogs. The
 * constructor reads registry and settings values into ClientState. MainForm_Load starts three pipe
 * servers and builds the tray menu, and each pipe handshake can add more per-client servers. Pipe
 * handlers run off the UI thread and pass dialog work through Invoke, while ClientState and the
 * shared dialog fields (mLoginForm, mCertsDlg, mSetupDlg, mAboutDlg) carry login and window state
 * between them. A successful login starts the logout and auto-import timers; EndSession undoes the
 * login and is reached from the menu, the logout timer, session lock, power suspend or a Logout
 * command, and StopServices terminates every pipe server before closing the form.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Resources;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;
using QuameLor.Core;
using QuameLor.Core.ClassExtensions;
using QuameLor.Core.eToken;
using QuameLor.Core.HSM;
using QuameLor.Core.Login;
using QuameLor.Core.Logging;
using QuameLor.Core.Pipes;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using static App.ClientState.Dialogs;

namespace App
{
    /// <summary>
    /// Never shown to the user: MainForm_Load hides it and moves it off screen. Its window handle
    /// still receives the session lock messages handled in WndProc, and Invoke uses it to run pipe
    /// commands on the UI thread, so the form must stay alive for the whole process.
    /// </summary>
    public class MainForm : LocalizedForm
    {
        #region Class Constants
        /// <summary>
        /// Window message sent once WTSRegisterSessionNotification has succeeded; WndProc compares
        /// m.Msg against it and then reads the kind of event from WParam.
        /// </summary>
        private const int WM_WTSSESSION_CHANGE = 0x02B1;
        /// <summary>
        /// WParam value for a workstation lock; it routes to OnSessionLock, which may end the
        /// session.
        /// </summary>
        private const int WTS_SESSION_LOCK = 0x7;
        /// <summary>
        /// WParam value for an unlock; OnSessionUnlock only clears the offline flag.
        /// </summary>
        private const int WTS_SESSION_UNLOCK = 0x8;
        private const int TRAY_ICONS_COUNT = 1;
        #endregion
        private string[] args;
        /// <summary>
        /// Countdown, in seconds, for the login form opened by a CheckImportedData command. It
        /// starts at 45 and is replaced by the OpenDialogAfterSec registry value only when that
        /// value is at least MAX_SECONDS_TO_OPEN. For example, 20 keeps 45 and 60 makes it 60, and
        /// the new value then persists for later commands.
        /// </summary>
        private int mTimeout = 45;
        /// <summary>
        /// Five-byte header put in front of the serialized pin cache when the session uses the
        /// legacy format; SetPinCacheInfo accepts it as the fallback.
        /// </summary>
        private readonly byte[] HANDSHAKE_OLD = { 0xC2, 0x32, 0x19, 0x4F, 0x0D };
        /// <summary>
        /// Header for the current format; it matches HANDSHAKE_OLD except for the last byte, and
        /// SetPinCacheInfo uses that byte to tell the two apart.
        /// </summary>
        private readonly byte[] HANDSHAKE_NEW = { 0xC2, 0x32, 0x19, 0x4F, 0x0E };
        #region Class Variables
        private System.ComponentModel.Container mNotifyIconContainer;
        /// <summary>
        /// Tray icon. Its own ContextMenuStrip, not mContextMenu, carries the working menu, and
        /// ChangeTrayIcon swaps its Icon and Text as the login state changes.
        /// </summary>
        private NotifyIcon mNotifyIcon;
        /// <summary>
        /// Enabled by LogOperationSuccessful and ContextMenuOpening, and disabled by EndSession
        /// through DisableLogoutItem.
        /// </summary>
        private ToolStripItem mLogoutItem;
        private ToolStripItem mCertificatesItem;
        private ToolStripItem mSetupItem;
        private ResourceManager mResourceManager;
        /// <summary>
        /// Per-client pipe servers created on handshake requests. Each handshake can add one
        /// connection-check server and one communication server, and StopServices terminates all of
        /// them.
        /// </summary>
        private List<eTokenPipeServer> mPipeServers;
        /// <summary>
        /// Answers only ClientHandshake and drops the connection after each reply, so clients use
        /// it to learn the IDs of their dynamic pipes.
        /// </summary>
        private eTokenPipeServer pipeServerTrayIcon;
        [Obsolete("Pri handshaku jiz pravdepodobne neni potreba. V Signeru se ale pouziva jako fallback, kdyby se handshake nezdaril.")]
        private eTokenPipeServer pipeServerConnCheck;
        /// <summary>
        /// Communication pipe with a fixed ID, started at load; it shares
        /// PipeServer_OnCommandReceived with the dynamic communication pipes.
        /// </summary>
        private eTokenPipeServer pipeServerComm;
        /// <summary>
        /// Receiver ID taken from an Import or ImportKsp command. While it is set,
        /// CertImportDataSuccessful reports the import result to this receiver instead of showing
        /// the certificate list. LoginForm_FormClosed clears it.
        /// </summary>
        private string eTokenCommunGUID;
        /// <summary>
        /// Receiver ID taken from a Login command. LogOperationSuccessful sends the login outcome
        /// to it once and then clears it, so only the first login after the command is reported.
        /// </summary>
        private string eTokenConnCheckGUID;
        /// <summary>
        /// True only when WTSRegisterSessionNotification returned without throwing;
        /// MainForm_FormClosing unregisters only in that case.
        /// </summary>
        private bool sessionAPIInited;
        /// <summary>
        /// Created on first use by StartStopLogOutTimer. Its Interval is the numeric ALOInterval
        /// value, and it fires once before LogOutTick stops it.
        /// </summary>
        private Timer logOutTimer;
        /// <summary>
        /// Auto-import timer. Its Interval is fixed from ClientState.RetryCount when the timer is
        /// first created, and it is stopped while an import runs.
        /// </summary>
        private Timer updateTimer;
        /// <summary>
        /// Reused for every automatic import; RunAutoImport starts nothing on a tick that finds it
        /// still busy.
        /// </summary>
        private BackgroundWorker updateWorker;
        /// <summary>
        /// Callbacks stored by StartLogin. Each call overwrites both, even with null, so only the
        /// most recent StartLogin caller is notified.
        /// </summary>
        private SuccessHandler onSuccessLogIn;
        private CertificateListHandler onSuccessCert;
        /// <summary>
        /// Parent of the per-login submenu; its drop-down items are rebuilt every time the tray
        /// menu opens.
        /// </summary>
        private ToolStripMenuItem mLogInAsItem;

        private IContainer components1;
        /// <summary>
        /// Designer menu that the constructor hides. The tray icon uses a separate strip built in
        /// MainForm_Load with the same resource names.
        /// </summary>
        private ContextMenuStrip mContextMenu;
        private ToolStripMenuItem aboutToolStripMenuItem;
        private ToolStripMenuItem certificatesListToolStripMenuItem;
        private ToolStripMenuItem exitToolStripMenuItem;
        private ToolStripMenuItem loginAsToolStripMenuItem;
        private ToolStripMenuItem setupToolStripMenuItem;
        private ToolStripMenuItem logoutToolStripMenuItem;
        /// <summary>
        /// Used as a lower bound: CheckImportedData adopts the registry countdown only when it is
        /// this many seconds or more.
        /// </summary>
        private const int MAX_SECONDS_TO_OPEN = 30;
        #endregion

        #region Default Constructor
        /// <summary>
        /// The dialog registry, proxy, auto-import, logout and expired-certificate settings are all
        /// read here, before MainForm_Load runs. The provider switch at the end is skipped on
        /// Windows 7 and older by an early return. A setting whose registry value is missing, or is
        /// not a defined enum member, leaves the ClientState default untouched.
        /// </summary>
        public MainForm(string[] args)
        {
            this.args = args;

            InitializeComponent();
            // Stores this form in the mStartDlg slot imported from ClientState.Dialogs. The same
            // static holder supplies the mLoginForm, mCertsDlg, mSetupDlg and mAboutDlg fields
            // used below.
            mStartDlg = this;

            Common.ProxySettings = Util.LoadProxySettings(eCallingApp.Signer);
            mContextMenu.Visible = false;
            // A session that is already logged in at construction starts the form minimized.
            if (ClientState.IsLoggedIn)
            {
                WindowState = FormWindowState.Minimized;
            }

            // SystemEvents.PowerModeChanged is a static event, and its subscription keeps this
            // form reachable, so MainForm_FormClosing removes it again.
            SystemEvents.PowerModeChanged += OnPowerModeChanged;

            // Must run before any login succeeds, because StartAutoImportTimer reads the
            // ClientState.RetryCount set here.
            PopulateAutoImportSettings();

            // Sets ClientState.LogOutInterval. LogOperationSuccessful, the session lock and power
            // handlers, and the Logout command all read it.
            PopulateNotifySettings();

            // The machine key wins; the user key is read only when the machine value is absent
            // (-1). For example, machine missing and user 2 gives 2, which is applied only if 2 is
            // a defined ExpiredImportRule member; otherwise ExpImportRule keeps its current value.
            int defautlFolder = (int?)Util.Registry_GetValue_Safe(Constants.Registry.Keys.Machine.ETOKEN, "DefaultImportFolder", -1) ?? -1;
            if (defautlFolder == -1)
                defautlFolder = (int?)Util.Registry_GetValue_Safe(Constants.Registry.Keys.User.ETOKEN, "DefaultImportFolder", -1) ?? -1;
            if (Enum.IsDefined(typeof(ExpiredImportRule), defautlFolder))
            {
                ClientState.ExpImportRule = (ExpiredImportRule)defautlFolder;
            }

            // Same machine-then-user lookup for the expired-certificate removal rule; a number
            // that is not a defined member, such as 99, is ignored rather than cast.
            int autoDelete = (int?)Util.Registry_GetValue_Safe(Constants.Registry.Keys.Machine.ETOKEN, "AutoDeleteExpiredCert", -1) ?? -1;
            if (autoDelete == -1)
                autoDelete = (int?)Util.Registry_GetValue_Safe(Constants.Registry.Keys.User.ETOKEN, "AutoDeleteExpiredCert", -1) ?? -1;
            if (Enum.IsDefined(typeof(ExpiredRemovalRule), autoDelete))
            {
                ClientState.ExpRemovalRule = (ExpiredRemovalRule)autoDelete;
            }


            // Created before the early return below, so it exists on every OS. CreateMenuItem uses
            // it without a null check, while ChangeTrayIcon tolerates null.
            mResourceManager = new ResourceManager(typeof(MainForm));

            // On these systems the store provider is never switched here and
            // PopulateBasicProviderInfo is not called, so ClientState.AssemblyVersionInfo is not
            // set by this constructor.
            if (SystemStore.RunsOnWindows7OrLower())
            {
                Logger.Log("Checking StoreProviderType existence in registry has been disabled because the OS does not support key storage provider (KSP).", Logger.Verbosity.Info);
                return;
            }

            // There are three outcomes: -1 does nothing, 0 is logged as absent, and any other
            // number switches the provider. A value of 2 selects
            // MicrosoftBaseCryptographicProvider and every other nonzero value selects
            // MicrosoftKeyStorageProvider, so 1 and 5 both give the key storage provider.
            int storeProviderRegVal = Util.Registry_GetIntValue_Safe(eCallingApp.Signer, Constants.Registry.ValueNames.UserSet.STORE_PROVIDER_TYPE, out _);
            if (storeProviderRegVal != -1)
            {
                if (storeProviderRegVal == 0)
                {
                    Logger.Log($"'{Constants.Registry.ValueNames.UserSet.STORE_PROVIDER_TYPE}' does not exist in registry - skipping. Using the default StoreProviderType.", Logger.Verbosity.Info);
                }
                else
                {
                    Logger.Log($"Currently existing '{Constants.Registry.ValueNames.UserSet.STORE_PROVIDER_TYPE}' value in registry ('{storeProviderRegVal}') - changing provider...", Logger.Verbosity.Info);
                    var systemStore = new SystemStore();
                    // The provider is changed only when the shared system store opens; otherwise
                    // the failure is logged and the ClientState provider fields are left alone.
                    if (systemStore.Open())
                    {
                        var storeProviderTypeToChangeTo = (storeProviderRegVal == 2) ? SystemStore.ProviderType.MicrosoftBaseCryptographicProvider : SystemStore.ProviderType.MicrosoftKeyStorageProvider;
                        // The result code is only logged; the provider info below is populated
                        // whatever it returns.
                        int result = systemStore.ChangeHSMProvider(storeProviderTypeToChangeTo);
                        Logger.Log($"The ChangeHSMProvider() call result = {result}", Logger.Verbosity.Info);

                        // The store is closed before the file version is read, so
                        // PopulateBasicProviderInfo works without an open store.
                        systemStore.Close();

                        PopulateBasicProviderInfo(storeProviderTypeToChangeTo);
                    }
                    else
                    {
                        Logger.Log("Failed to open a shared system store.", Logger.Verbosity.Info);
                    }
                }
            }
        }

        /// <summary>
        /// Resolves the automatic logout interval in priority order: the HKLM string, then the HKCU
        /// string, then the legacy AutoLogout application setting, which is copied into HKCU when
        /// used. IntervalConverter.GetInterval parses each registry string, and text it does not
        /// know is logged and treated as absent. If nothing is found, ClientState.LogOutInterval is
        /// not assigned at all.
        /// </summary>
        private void PopulateNotifySettings()
        {
            // Placeholder only; it is copied into ClientState only when logOutIntervalFound
            // becomes true.
            IntervalConverter.ALOInterval logOutIntervalEnum = IntervalConverter.ALOInterval.Never;

            bool logOutIntervalFound = false;

            string logOutIntervalReadFromReg = (string)Util.Registry_GetValue_Safe(Constants.Registry.Keys.Machine.ETOKEN, "LogOutInterval", null);
            if (!string.IsNullOrWhiteSpace(logOutIntervalReadFromReg))
            {
                // vytahneme casovy interval
                try
                {
                    logOutIntervalEnum = IntervalConverter.GetInterval(logOutIntervalReadFromReg);
                    logOutIntervalFound = true;
                    // Only a machine-level interval marks the session active; an interval from
                    // HKCU or from the legacy setting leaves IsSessionActive unchanged.
                    ClientState.IsSessionActive = true;
                }
                catch (NotSupportedException)
                {
                    Logger.Log("Unknown logout interval (HKLM): '" + logOutIntervalReadFromReg + "'", Logger.Verbosity.Info);
                }

            }

            if (!logOutIntervalFound)
            {
                // Reached when HKLM had no value or one that could not be parsed. For example,
                // HKLM 'abc' is logged as unknown, and an HKCU value holding a valid interval then
                // supplies the interval.
                logOutIntervalReadFromReg = (string)Util.Registry_GetValue_Safe(Constants.Registry.Keys.User.ETOKEN, "LogOutInterval", null);
                if (!string.IsNullOrWhiteSpace(logOutIntervalReadFromReg))
                {
                    // vytahneme casovy interval
                    try
                    {
                        logOutIntervalEnum = IntervalConverter.GetInterval(logOutIntervalReadFromReg);
                        logOutIntervalFound = true;
                    }
                    catch (NotSupportedException)
                    {
                        Logger.Log("Unknown logout interval (HKCU): '" + logOutIntervalReadFromReg + "'", Logger.Verbosity.Info);
                    }
                }
            }

            if (!logOutIntervalFound)
            {
                Logger.Log("Neither the System (HKLM) or the User (HKCU) registry values 'LogOutInterval' exists. Used the 'Never' preset.", Logger.Verbosity.Info);

                // The legacy integer setting is accepted only if it names a defined ALOInterval
                // member; otherwise the interval remains unresolved.
                if (Enum.IsDefined(typeof(IntervalConverter.ALOInterval), global::eToken.Properties.Settings.Default.AutoLogout))
                {
                    logOutIntervalEnum = (IntervalConverter.ALOInterval)global::eToken.Properties.Settings.Default.AutoLogout;
                    // Set before the registry write, so the interval is applied even if the write
                    // below throws.
                    logOutIntervalFound = true;

                    try
                    {
                        // Writes the value as formatted text into HKCU, where the second lookup
                        // above reads it on later starts; the in-memory setting is then set to -1.
                        Registry.SetValue(Constants.Registry.Keys.User.ETOKEN, "LogOutInterval", IntervalConverter.FormatInterval(logOutIntervalEnum));
                        global::eToken.Properties.Settings.Default.AutoLogout = -1;
                    }
                    catch (Exception ex)
                    {
                        Logger.Log("PopulateNotifySettings: Exception is thrown: " + ex.Message, Logger.Verbosity.Info);
                    }
                }
            }

            // If HKLM, HKCU and the legacy setting all yield nothing, the 'recognized' line is not
            // logged and the previous ClientState.LogOutInterval stays in effect.
            if (logOutIntervalFound)
            {
                ClientState.LogOutInterval = logOutIntervalEnum;
                Logger.Log($"The log out interval recognized ({ClientState.LogOutInterval})", Logger.Verbosity.Info);
            }
        }

        /// <summary>
        /// Records which provider is in use and the file version of its library under
        /// %SystemRoot%\SysWow64, picking htl3netlib_x64.dll for the key storage provider and
        /// htl3netlib.dll otherwise; ProviderVersion receives that path. Any exception, such as a
        /// missing file in FileVersionInfo.GetVersionInfo, is swallowed. By then Provider and
        /// ProviderVersion are already assigned, and AssemblyVersionInfo keeps its old value.
        /// GetPinCacheInfo later reads its major part.
        /// </summary>
        private void PopulateBasicProviderInfo(SystemStore.ProviderType providerType)
        {
            try
            {
                ClientState.Provider = providerType;
                ClientState.ProviderVersion = Environment.ExpandEnvironmentVariables(@"%SystemRoot%\SysWow64") + (providerType == SystemStore.ProviderType.MicrosoftKeyStorageProvider ? @"\htl3netlib_x64.dll" : @"\htl3netlib.dll");
                ClientState.AssemblyVersionInfo = FileVersionInfo.GetVersionInfo(ClientState.ProviderVersion);
                Logger.Log($"Provider {providerType} found: version: {ClientState.AssemblyVersionInfo.FileVersion}", Logger.Verbosity.Info);
            }
            catch (Exception)
            {
            }
        }
        #endregion

        #region Loading
        /// <summary>
        /// Start-up order: pipe servers first, then the tray icon, its menu and handlers, a
        /// first-run balloon, and finally an optional automatic login. If the tray icon cannot be
        /// set, the pipes are terminated and the form is closed before the menu is built.
        /// </summary>
        private void MainForm_Load(object sender, EventArgs e)
        {
            Util.InitSBB();
            // Must exist before the tray pipe starts, because handshakes received on it append
            // their dynamic servers to this list.
            mPipeServers = new List<eTokenPipeServer>();

            pipeServerTrayIcon = new eTokenPipeServer(eTokenPipeServer.eTokenPipeServerType.TrayIcon);
            // The handshake handler returns an empty reply for any other command.
            pipeServerTrayIcon.OnCommandReceived += PipeServer_OnHandshakeReceived;
            // The client is disconnected after each reply, so every handshake is a separate
            // connection.
            pipeServerTrayIcon.DisconnectAfterResponse();
            pipeServerTrayIcon.StartOnBackground(true);
            Logger.Log($"Tray icon pipe server has been created with settings: `type`: {eTokenPipeServer.eTokenPipeServerType.TrayIcon}, `guid`: with static GUID.", Logger.Verbosity.Info);

            // The fixed-ID connection-check and communication pipes sit beside the dynamic ones,
            // so clients that skip the handshake still reach the same handlers.
            pipeServerConnCheck = new eTokenPipeServer(eTokenPipeServer.eTokenPipeServerType.ConnectionCheck);
            pipeServerConnCheck.OnCommandReceived += PipeServer_OnCommandReceivedConnectionCheck;
            pipeServerConnCheck.StartOnBackground();
            Logger.Log($"Connection pipe server has been created with settings: `type`: {eTokenPipeServer.eTokenPipeServerType.ConnectionCheck}, `guid`: with static GUID.", Logger.Verbosity.Info);

            pipeServerComm = new eTokenPipeServer(eTokenPipeServer.eTokenPipeServerType.Communication);
            pipeServerComm.OnCommandReceived += PipeServer_OnCommandReceived;
            pipeServerComm.StartOnBackground();
            Logger.Log($"Communication pipe server has been created with settings: `type`: {eTokenPipeServer.eTokenPipeServerType.Communication}, `guid`: with static GUID.", Logger.Verbosity.Info);

            //Ikonku do TrayIcon listu
            mNotifyIconContainer = new System.ComponentModel.Container();
            // The strip is created empty here, so the Items.Count check below builds the menu on
            // this first load.
            mNotifyIcon = new NotifyIcon(mNotifyIconContainer) { ContextMenuStrip = new ContextMenuStrip(), Visible = true };
            // Username/password logins always count; the other stored login kinds are added only
            // when CurrentUserData reports them available. ContextMenuOpening rebuilds the same
            // mask.
            var storedLoginTypes = StoredLoginManager.StoredLoginType.UsernameAndPassword;
            if (CurrentUserData.IsETokenAvailableFor602ID)
            {
                storedLoginTypes |= StoredLoginManager.StoredLoginType.DefaultSignerLogin;
            }
            if (CurrentUserData.IsETokenAvailableForSofaLogin)
            {
                storedLoginTypes |= StoredLoginManager.StoredLoginType.SofaLogin;
            }
            // Offline icon when at least one matching stored login exists, default icon when none
            // does; for example, zero stored logins gives TrayIconMode.Default.
            if (!ChangeTrayIcon(LoginVault.CountLogins(storedLoginTypes) > 0 ? TrayIconMode.Offline : TrayIconMode.Default))
            {
                // Without a working tray icon the app has no visible surface, so it reports the
                // error and stops everything.
                Util.ShowMessage(this, global::eToken.Properties.Resources.Error_SetTrayIcon, QuameLor.Core.Properties.Resources.Error, MessageBoxButtons.OK, MessageBoxIcon.Error);
                StopServices();
                return;
            }

            //Stvoreni kontextoveho menu pro ikonku v TrayIcon listu
            components.Add(mNotifyIcon);
            if (mNotifyIcon.ContextMenuStrip.Items.Count == 0)
            {
                // Bold first item. OnLoginAs either shows the certificate list or starts an import
                // login, the same action as double-clicking the icon.
                mNotifyIcon.ContextMenuStrip.Items.Add(CreateMenuItem(StringPool.ReadString(28016), null, OnLoginAs, true));

                mNotifyIcon.ContextMenuStrip.Items.Add(new ToolStripSeparator());

                // Kept in a field so the item can be reached after the menu is built; clicking it
                // opens or refreshes the certificate list.
                mCertificatesItem = CreateMenuItem(StringPool.ReadString(28033), null, OnViewCertificates, false);
                mNotifyIcon.ContextMenuStrip.Items.Add(mCertificatesItem);

                mNotifyIcon.ContextMenuStrip.Items.Add(new ToolStripSeparator());

                // Kept in a field so ContextMenuOpening can disable it while a settings dialog
                // opened for a single page exists.
                mSetupItem = CreateMenuItem(StringPool.ReadString(6058), null, OnSetup, false);
                mNotifyIcon.ContextMenuStrip.Items.Add(mSetupItem);

                // Has no click handler; it is only the parent of the stored-login submenu that
                // ContextMenuOpening fills.
                mLogInAsItem = CreateMenuItem(StringPool.ReadString(6029), null, null, false);
                mNotifyIcon.ContextMenuStrip.Items.Add(mLogInAsItem);

                //Logout item - defaultne enabled = false, dokud neni prihlasen uzivatel
                mLogoutItem = CreateMenuItem(StringPool.ReadString(28066), null, OnLogOut, false);
                mLogoutItem.Enabled = false;
                mNotifyIcon.ContextMenuStrip.Items.Add(mLogoutItem);

                mNotifyIcon.ContextMenuStrip.Items.Add(new ToolStripSeparator());

                mNotifyIcon.ContextMenuStrip.Items.Add(CreateMenuItem(StringPool.ReadString(6083), null, OnAbout, false));

                mNotifyIcon.ContextMenuStrip.Items.Add(new ToolStripSeparator());

                // Exit ends the session without removing an OAuth login and then calls
                // StopServices.
                mNotifyIcon.ContextMenuStrip.Items.Add(CreateMenuItem(StringPool.ReadString(28087), null, OnExit, false));
            }
            components.Add(mNotifyIcon.ContextMenuStrip);

            // A double-click goes through the same ShowCertificatesOrImport path as the first menu
            // item.
            mNotifyIcon.DoubleClick += new EventHandler(mNotifyIcon_DoubleClick);
            // Menu state is recalculated each time the menu opens rather than kept in sync
            // elsewhere.
            mNotifyIcon.ContextMenuStrip.Opening += ContextMenuOpening;

            // True only when the HKLM value eTokenHasPIN reads exactly 1; a missing value (-1) or
            // any other number gives false.
            ClientState.IsNewVersionAvailable = (int?)Util.Registry_GetValue_Safe(Constants.Registry.Keys.Machine.ETOKEN, "eTokenHasPIN", -1) == 1;

            // The first-start balloon is considered only when no other assembly started this
            // process.
            if (ClientState.StartedBy == ClientState.StartingAssembly.None)
            {
                bool balloonSetByMachine = false;
                // A machine value of any kind takes precedence and is never overwritten. For
                // example, machine 0 shows the balloon on every start, while machine and user both
                // missing shows it once and then writes user 1, which suppresses it afterwards.
                int balloonShown = (int?)Util.Registry_GetValue_Safe(Constants.Registry.Keys.Machine.ETOKEN, StringPool.ReadString(28143), -1) ?? -1;
                if (balloonShown != -1)
                {
                    balloonSetByMachine = true;
                }
                else
                {
                    balloonShown = (int?)Util.Registry_GetValue_Safe(Constants.Registry.Keys.User.ETOKEN, StringPool.ReadString(28143), -1) ?? -1;
                }
                if (balloonShown != 1)
                {
                    Logger.Log("Showing the first start balloon tip.", Logger.Verbosity.Info);
                    mNotifyIcon.ShowBalloonTip(2000, global::eToken.Properties.Resources.AppName, global::eToken.Properties.Resources.NotifyIconBalloon_Text, ToolTipIcon.Info);
                    if (!balloonSetByMachine)
                    {
                        Util.Registry_SetValue_Safe(Constants.Registry.Keys.User.ETOKEN, StringPool.ReadString(28143), 1, RegistryValueKind.DWord);
                    }
                }
            }

            bool autoLoginFromRegistry = default;
            // ClientState.IsUpdateChecked receives the auto-login switch returned here, and every
            // later branch that adds LogInAutomatically tests that property.
            ClientState.IsUpdateChecked = RegistrySettings.GetETokenAutoLogin(out autoLoginFromRegistry);

            //LOGIN
            if (ClientState.IsUpdateChecked)
            {
                Logger.Log("Automatic login is enabled.", Logger.Verbosity.Info);
                // A start through KSP or CSP, or a run with the removal flag, skips the automatic
                // login even when it is enabled.
                if (ClientState.StartedBy == ClientState.StartingAssembly.KSP)
                {
                    Logger.Log("skip login - already KSP login", Logger.Verbosity.Info);
                }
                else if (ClientState.StartedBy == ClientState.StartingAssembly.CSP)
                {
                    Logger.Log("skip login - already CSP login", Logger.Verbosity.Info);
                }
                else if (ClientState.IsRemovalEnabled)
                {
                    Logger.Log("skip login - the app runs with the `-m` argument.", Logger.Verbosity.Info);
                }
                else
                {
                    // Base options for the automatic login. For example, an auto-start while
                    // already logged in gives LogInAutomatically, ImportCertificates,
                    // CloseAutomatically, SilentImport and Minimized.
                    LoginCertificateDialog.Options options = LoginCertificateDialog.Options.LogInAutomatically | LoginCertificateDialog.Options.ImportCertificates | LoginCertificateDialog.Options.CloseAutomatically;
                    if (ClientState.StartedBy == ClientState.StartingAssembly.AutoStart)
                    {
                        options |= LoginCertificateDialog.Options.SilentImport;
                    }
                    if (ClientState.IsLoggedIn)
                    {
                        options |= LoginCertificateDialog.Options.SilentImport | LoginCertificateDialog.Options.Minimized;
                    }
                    // No login is passed, so the login dialog chooses which stored login to use;
                    // StartLogin shows it modelessly and returns at once.
                    StartLogin(null, options, null, null);
                }
            }

            // Moved far off screen and hidden so the window never appears, while its handle stays
            // valid for Invoke and session messages.
            this.Left = -3000;
            this.Top = -3000;
            Hide();
        }
        #endregion

        #region PipeServer commands
        /// <summary>
        /// Serves only ClientHandshake. For each requested pipe it starts a new server with a fresh
        /// ID, records it in mPipeServers and puts its ID into the response. The response is
        /// serialized to compact JSON, encrypted, and returned through the pool format string
        /// filled with the cipher version and base64 data. An encryption failure, any other command
        /// or a request of another type returns an empty string.
        /// </summary>
        private async Task<string> PipeServer_OnHandshakeReceived(eTokenPipeServer pipeServer, eTokenCommand command, object commandProperties, uint appLaunchID)
        {
            if (command == eTokenCommand.ClientHandshake && commandProperties is eTokenHandshakeRequest handshakeRequest)
            {
                eTokenHandshakeResponse response = new eTokenHandshakeResponse();

                if (handshakeRequest.ConnectionCheckPipeRequested)
                {
                    // The pipe name is the first ten characters of the new GUID string plus
                    // '.Conn'; a string starting 'abcdef0123' gives 'abcdef0123.Conn'. Substring
                    // needs that string to have at least ten characters.
                    string connGUID = Util.CreateGUIDString(false);
                    Logger.Log($"Creating connection check pipe (type: {eTokenPipeServer.eTokenPipeServerType.ConnectionCheck}) with dynamic GUID = {connGUID}", Logger.Verbosity.Info);
                    string connPipeID = $"{connGUID.Substring(0, 10)}.Conn";
                    Logger.DebugLog(connPipeID);
                    // Each dynamic connection-check server uses the same StartSession handler as
                    // the fixed one.
                    var pipeServer1 = new eTokenPipeServer(eTokenPipeServer.eTokenPipeServerType.ConnectionCheck, connPipeID);
                    pipeServer1.OnCommandReceived += PipeServer_OnCommandReceivedConnectionCheck;
                    pipeServer1.StartOnBackground();
                    // Tracked so that StopServices terminates it.
                    mPipeServers.Add(pipeServer1);

                    response.ConnectionCheckPipeServerID = connPipeID;
                }

                if (handshakeRequest.CommunicationPipeRequested)
                {
                    Logger.Log($"Creating communication pipe (type: {eTokenPipeServer.eTokenPipeServerType.Communication}) with dynamic GUID", Logger.Verbosity.Info);
                    // Same ten-character prefix scheme with a '.Communication' suffix, using a
                    // different GUID from the connection-check pipe.
                    string communPipeID = $"{Util.CreateGUIDString(false).Substring(0, 10)}.Communication";
                    Logger.DebugLog(communPipeID);
                    var pipeServer1 = new eTokenPipeServer(eTokenPipeServer.eTokenPipeServerType.Communication, communPipeID);
                    pipeServer1.OnCommandReceived += PipeServer_OnCommandReceived;
                    pipeServer1.StartOnBackground();
                    mPipeServers.Add(pipeServer1);

                    response.CommunicationPipeServerID = communPipeID;
                }

                RetCodes retCode = default;
                var encryptedResult = eTokenPipeServer.EncryptedParam.Encrypt(JsonConvert.SerializeObject(response, Formatting.None), out retCode);
                // An encryption failure gives an empty reply, so the client learns no pipe IDs.
                if (retCode != RetCodes.OK)
                {
                    return string.Empty;
                }
                // Both values are inserted into the format string read from the pool; only the
                // encrypted JSON leaves this method.
                return string.Format(StringPool.ReadString(41780), encryptedResult.CipherVersion, encryptedResult.EncryptedDataInBase64);
            }
            return string.Empty;
        }

        /// <summary>
        /// Answers StartSession with the login state as text: bool.ToString of
        /// DomainResolvingPerformed, optionally followed by ';' and a name. Not logged in gives
        /// 'False'; logged in with defaultLogin requested and user 'user1' gives 'True;user1';
        /// stored requested with alias 'Work' gives 'True;Work'. Other commands get an empty
        /// string.
        /// </summary>
        private async Task<string> PipeServer_OnCommandReceivedConnectionCheck(eTokenPipeServer pipeServer, eTokenCommand command, object commandProperties, uint appLaunchID)
        {
            if (command == eTokenCommand.StartSession)
            {
                string loggedIn = ClientState.DomainResolvingPerformed.ToString();

                if (ClientState.DomainResolvingPerformed)
                {
                    // If the request carries no LoginData, the value stays at the enum's zero
                    // value and is compared as such.
                    eTokenConnectionCheckPipeClient.LoginData loginData = default(eTokenConnectionCheckPipeClient.LoginData);
                    if (commandProperties is eTokenConnectionCheckPipeClient.LoginData)
                    {
                        loginData = (eTokenConnectionCheckPipeClient.LoginData)commandProperties;
                    }
                    if (loginData == eTokenConnectionCheckPipeClient.LoginData.defaultLogin && ClientState.CurrentUser != null)
                    {
                        // StringOrEmpty turns a null UserName into an empty name, giving 'True;'.
                        loggedIn += ";" + Util.StringOrEmpty(ClientState.CurrentUser.UserName);
                    }
                    else if (loginData == eTokenConnectionCheckPipeClient.LoginData.stored)
                    {
                        // Without an associated alias the reply stays a bare 'True'.
                        if (ClientState.CurrentUser?.AssociatedAppLogin?.Alias != null)
                        {
                            loggedIn += ";" + ClientState.CurrentUser.AssociatedAppLogin.Alias;
                        }
                    }
                }

                return loggedIn;
            }
            return string.Empty;
        }

        /// <summary>
        /// Main dispatcher for both the fixed and the dynamic communication pipes. It runs off the
        /// UI thread, so every dialog action goes through Invoke or the target form's own Invoke.
        /// Most commands reply 'True' or 'False'; data queries reply with JSON or encrypted text.
        /// Any command that breaks out of the switch or is not listed gets bool.FalseString. The
        /// finally block logs completion whether the command returned or threw.
        /// </summary>
        private async Task<string> PipeServer_OnCommandReceived(eTokenPipeServer pipeServer, eTokenCommand command, object commandProperties, uint appLaunchID)
        {
            Logger.Log($"Pipe server has received a command: `command`: {command}, `appLaunchID`: {appLaunchID}.", Logger.Verbosity.Info);
            try
            {
                switch (command)
                {
                    case eTokenCommand.Import:
                        {
                            var impCommand = commandProperties as eTokenImportCommandProperties;
                            // Stored before the dialog opens so that CertImportDataSuccessful can
                            // report to this receiver; a properties object of another type leaves
                            // it null, and the import then falls back to local behaviour.
                            eTokenCommunGUID = impCommand?.ResponseReceiverId;
                            Invoke(new Action(() =>
                            {
                                // Unlike ImportKsp, this keeps the login form open after the
                                // import (no CloseAutomatically) but suppresses the certificate
                                // list.
                                var options = LoginCertificateDialog.Options.ImportCertificates | LoginCertificateDialog.Options.InvokedByCommand | LoginCertificateDialog.Options.DontDisplayMyCerts;
                                if (ClientState.IsUpdateChecked)
                                {
                                    options |= LoginCertificateDialog.Options.LogInAutomatically;
                                }
                                StartLogin(impCommand?.Login, options, null, null);
                            }));
                            break;
                        }
                    case eTokenCommand.ImportKsp:
                        {
                            var impCommandKsp = commandProperties as eTokenImportCommandProperties;
                            eTokenCommunGUID = impCommandKsp?.ResponseReceiverId;
                            Invoke(new Action(() =>
                            {
                                // The KSP import closes the form automatically and does not set
                                // DontDisplayMyCerts.
                                var options = LoginCertificateDialog.Options.ImportCertificates | LoginCertificateDialog.Options.CloseAutomatically | LoginCertificateDialog.Options.InvokedByCommand;
                                if (ClientState.IsUpdateChecked)
                                {
                                    options |= LoginCertificateDialog.Options.LogInAutomatically;
                                }
                                StartLogin(impCommandKsp?.Login, options, null, null);
                            }));
                            break;
                        }
                    case eTokenCommand.Login:
                        {
                            var loginCommand = commandProperties as eTokenLogInCommandProperties;
                            // Chooses between two reply styles. Without a receiver ID, the pipe
                            // thread waits for a modal login and returns its result. With one, the
                            // login runs modelessly and LogOperationSuccessful sends the outcome
                            // later.
                            eTokenConnCheckGUID = loginCommand?.ResponseReceiverId;
                            if (String.IsNullOrEmpty(eTokenConnCheckGUID))
                            {
                                // Invoke blocks until the modal dialog in cmdLogIn closes and
                                // returns its 'True' or 'False' as an object, hence the cast.
                                return (string)Invoke(new Func<string>(cmdLogIn));
                            }
                            Invoke(new Action(() =>
                            {
                                // No options beyond auto-login: no import and no automatic close.
                                var options = default(LoginCertificateDialog.Options);
                                if (ClientState.IsUpdateChecked)
                                {
                                    options |= LoginCertificateDialog.Options.LogInAutomatically;
                                }
                                StartLogin(loginCommand?.Login, options, null, null);
                            }));
                            // The immediate reply is bool.FalseString; the real outcome travels
                            // over the receiver's pipe.
                            break;
                        }
                    // Returns the credentials a client needs, after making sure someone is logged
                    // in. When nobody is, it opens or reuses the login form with a countdown,
                    // waits, and then closes any form still open. The reply is the pool value when
                    // auto-import is on, and empty when the requested certificate is not Ok or
                    // login still failed. Otherwise it is compact JSON with the credentials and
                    // server data.
                    case eTokenCommand.CheckImportedData:
                        {
                            // Stays Ok unless the not-logged-in branch looks up a status for the
                            // requested alias, so a user who is already logged in skips the status
                            // check.
                            HSMCertificate.CertStatus certStatus = HSMCertificate.CertStatus.Ok;
                            if (!ClientState.DomainResolvingPerformed || ClientState.CurrentUser == null)
                            {
                                int openDialogTimeout = Util.Registry_GetIntValue_Safe(eCallingApp.Signer, "OpenDialogAfterSec", out bool _);
                                // See MAX_SECONDS_TO_OPEN: a registry value of 10, for example, is
                                // ignored and mTimeout is kept.
                                if (openDialogTimeout >= MAX_SECONDS_TO_OPEN)
                                {
                                    mTimeout = openDialogTimeout;
                                }
                                // Top-most, silent, auto-closing import with the certificate list
                                // suppressed; auto-login is added when it is enabled.
                                var options = LoginCertificateDialog.Options.ImportCertificates | LoginCertificateDialog.Options.CloseAutomatically | LoginCertificateDialog.Options.TopMost
                                    | LoginCertificateDialog.Options.SilentImport | LoginCertificateDialog.Options.InvokedByCommand | LoginCertificateDialog.Options.DontDisplayMyCerts;
                                if (ClientState.IsUpdateChecked)
                                {
                                    options |= LoginCertificateDialog.Options.LogInAutomatically;
                                }

                                // A visible login form is reused. Its options are replaced and a
                                // countdown starts on the UI thread, while this pipe thread polls
                                // once per second.
                                if (mLoginForm != null && mLoginForm.Visible)
                                {
                                    Invoke(new Action(() =>
                                    {
                                        mLoginForm.SetDialogOptions(options);
                                        mLoginForm.TopMost = true;
                                        Logger.Log($"Login form is already open, starting countdown of {mTimeout} sec.", Logger.Verbosity.Info);
                                        mLoginForm.StartCountdown(mTimeout);
                                    }));
                                    int elapsedSeconds = 0;
                                    // Exits when the form closes, the user becomes logged in, or
                                    // mTimeout seconds pass. With mTimeout 45, the loop sleeps at
                                    // most 45 times and sends 44, 43, ... 0 to UpdateCountdown.
                                    while (mLoginForm != null && mLoginForm.Visible && !ClientState.DomainResolvingPerformed)
                                    {
                                        if (elapsedSeconds >= mTimeout)
                                        {
                                            Logger.Log($"Login was not performed within {mTimeout} sec.", Logger.Verbosity.Info);
                                            break;
                                        }
                                        System.Threading.Thread.Sleep(1000);
                                        elapsedSeconds++;
                                        Invoke(new Action(() =>
                                        {
                                            if (mLoginForm != null)
                                            {
                                                // Invoke waits for this lambda to finish, so the
                                                // value shown matches the current iteration.
                                                mLoginForm.UpdateCountdown(mTimeout - elapsedSeconds);
                                            }
                                        }));
                                    }
                                }
                                else
                                {
                                    Invoke(new Action(() =>
                                    {
                                        Logger.Log($"Opening login form with countdown of {mTimeout} sec.", Logger.Verbosity.Info);
                                        // Invoke waits for the delegate and LogIn calls
                                        // ShowDialog, so this thread is held until the new modal
                                        // form closes; the timeout becomes its countdown.
                                        LogIn(null, options, mTimeout);
                                    }));
                                }

                                string certAlias = null;
                                // The certificate alias comes from LoginExData; any other
                                // properties type leaves it null and skips the status lookup.
                                if (commandProperties is LoginExData loginData)
                                {
                                    certAlias = loginData.CertAlias;
                                }
                                if (!string.IsNullOrEmpty(certAlias) && ClientState.CertStatuses != null)
                                {
                                    // When the alias is not in the dictionary, TryGetValue assigns
                                    // the enum's default value to certStatus.
                                    ClientState.CertStatuses.TryGetValue(certAlias, out certStatus);
                                }
                            }

                            // Runs in both branches, so a form that timed out in the polling loop
                            // is closed before the reply is built.
                            Invoke(new Action(() =>
                            {
                                if (mLoginForm != null && mLoginForm.Visible)
                                {
                                    mLoginForm.Close();
                                }
                            }));

                            // In auto-import mode the reply is a fixed pool string, returned
                            // before any status or credential checks.
                            if (ClientState.IsAutoImportEnabled)
                            {
                                return StringPool.ReadString(43223);
                            }

                            if (certStatus != HSMCertificate.CertStatus.Ok)
                            {
                                Logger.Log($"The signing certificate has status {certStatus}.", Logger.Verbosity.Info);
                                // Shows the warning on the UI thread and replies empty, so no
                                // credentials are returned for that certificate.
                                Invoke(new Action(ShowSigningCertNoLongerEnabledWarning));
                                return string.Empty;
                            }

                            // Covers a login that was cancelled or timed out during the countdown.
                            if (!ClientState.DomainResolvingPerformed || ClientState.CurrentUser == null)
                            {
                                return string.Empty;
                            }

                            JObject resultJson;
                            // OAuth logins send an access token instead of a user name and
                            // password.
                            if (ClientState.CurrentUser?.AssociatedAppLogin is _AppLoginOAuth openAppLoginOAuth)
                            {
                                string accessToken = await openAppLoginOAuth.GetAccessTokenAsync(false);
                                if (accessToken != null)
                                {
                                    // Random.Next(99) returns 0 to 98, so the encryption parameter
                                    // is 2 to 100: 0 gives 2 and 98 gives 100. Each request builds
                                    // a new Random.
                                    int rndNum = 2 + new Random().Next(99);
                                    accessToken = Util.Encrypt3DESToCompoundString(Encoding.UTF8.GetBytes(accessToken), rndNum, true);
                                }

                                // A token that could not be obtained stays null and is sent as an
                                // empty string.
                                resultJson = new JObject();
                                resultJson.Add(new JProperty("accessToken", Util.StringOrEmpty(accessToken)));
                            }
                            else
                            {
                                // Password logins send the user name and the password, which is
                                // encrypted the same way as the token; a null password is sent as
                                // an empty string.
                                string passphraseSoftCard = ClientState.CurrentUser.Password?.ToString();
                                if (passphraseSoftCard != null)
                                {
                                    int rndNum = 2 + new Random().Next(99);
                                    passphraseSoftCard = Util.Encrypt3DESToCompoundString(Encoding.UTF8.GetBytes(passphraseSoftCard), rndNum, true);
                                }

                                resultJson = new JObject();
                                resultJson.Add(new JProperty("userId", Util.StringOrEmpty(ClientState.CurrentUser?.UserName)));
                                resultJson.Add(new JProperty("passphrase", Util.StringOrEmpty(passphraseSoftCard)));
                            }

                            // FFAuth logins add trustee fields instead of the server and endpoint
                            // fields in the else branch.
                            if (ClientState.CurrentUser?.FFAuth != null)
                            {
                                if (ClientState.CurrentUser.FFAuth.FFURL != null)
                                {
                                    resultJson.Add(new JProperty("trusteeID", ClientState.CurrentUser.FFAuth.FFURL));
                                }
                                // For example, user ID 42 in multi-company mode with organization
                                // 7 gives '42', then the pool separator, then '7'; without a
                                // selected organization it stays '42'.
                                string ffCredentialsString = ClientState.CurrentUser.FFAuth.FFUserID.ToString();
                                if (ClientState.CurrentUser.FFAuth.UseMultiCompanySoftCardId)
                                {
                                    if (ClientState.CurrentUser.FFAuth.SelectedFFOrganization != null)
                                    {
                                        ffCredentialsString = string.Concat(ffCredentialsString, StringPool.ReadString(43436), ClientState.CurrentUser.FFAuth.SelectedFFOrganization.ID);
                                    }
                                }
                                resultJson.Add(new JProperty("credentials", ffCredentialsString));
                                // The organization ID is added as its own property whenever an
                                // organization is selected, whatever the multi-company flag says.
                                if (ClientState.CurrentUser.FFAuth.SelectedFFOrganization != null)
                                {
                                    resultJson.Add(new JProperty("trusteeOrgId", ClientState.CurrentUser.FFAuth.SelectedFFOrganization.ID));
                                }
                            }
                            else
                            {
                                resultJson.Add(new JProperty("server", Util.StringOrEmpty(ClientState.CurrentUser?.URL)));
                                // Default endpoint value from the pool; a Sofa verifying endpoint
                                // replaces it with a second pool value, and the property name also
                                // comes from the pool.
                                string verifyingEndpoint = StringPool.ReadString(43478);
                                if (ClientState.CurrentUser?.AssociatedAppLogin != null)
                                {
                                    if (ClientState.CurrentUser.AssociatedAppLogin.LoginVerifyingEndpoint == eVerifyingEndpoint.Sofa)
                                    {
                                        verifyingEndpoint = StringPool.ReadString(43481);
                                    }
                                }
                                resultJson.Add(new JProperty(StringPool.ReadString(43484), verifyingEndpoint));
                            }

                            string result = resultJson.ToString(Formatting.None);
                            // Only the length is logged, because the JSON holds credentials.
                            Logger.DebugLog("CheckImportedData response prepared, length: " + result.Length);
                            return result;
                        }
                    case eTokenCommand.Logout:
                        // A Logout command takes effect only when the interval is SignerClosed;
                        // either way the reply is bool.FalseString after the break.
                        if (ClientState.LogOutInterval == IntervalConverter.ALOInterval.SignerClosed)
                        {
                            Invoke(new Action(() =>
                            {
                                CloseDialogs();
                                EndSession(false, true);
                            }));
                        }
                        break;
                    case eTokenCommand.GetVersion:
                        return Util.StringOrEmpty(Common.AppVersion);
                    // Stores a login sent by a client after giving it a unique alias. An empty
                    // alias falls back to the username. If the alias already exists,
                    // NameIncrementor (seeded with it and starting at 2) produces new candidates
                    // with the pool separator until LoginVault reports one that is free. Open
                    // login and settings dialogs are then refreshed on their own threads.
                    case eTokenCommand.StoredLogin:
                        {
                            AppLogin appLogin = commandProperties as AppLogin;
                            if (appLogin == null)
                            {
                                Logger.Log("StoredLogin called but the `commandProperties` param value is not a valid login. Login failed.", Logger.Verbosity.Info);
                                return bool.FalseString;
                            }

                            string loginAlias = appLogin.Alias;
                            if (string.IsNullOrEmpty(loginAlias))
                            {
                                Logger.Log("StoredLogin called but the `commandProperties.Alias` param value is null or empty! Using the login's Username instead...", Logger.Verbosity.Info);
                                loginAlias = appLogin.Username;
                            }
                            var nameIncrementor = new NameIncrementor(loginAlias, false, 2);
                            while (LoginVault.HasAlias(loginAlias))
                            {
                                Logger.Log("Saved login for the provided `commandProperties.Alias` param value ('" + loginAlias + "') already exists.", Logger.Verbosity.Info);
                                loginAlias = nameIncrementor.Increment(StringPool.ReadString(43780));
                            }
                            appLogin.Alias = loginAlias;

                            if (LoginVault.AddLogin(appLogin))
                            {
                                Logger.Log("Saved login for the provided `commandProperties.Alias` param value ('" + loginAlias + "') has been stored.", Logger.Verbosity.Info);
                                if (mLoginForm != null)
                                {
                                    Logger.Log($"Requesting the ReloadLogins on the LoginForm via `Invoke`...", Logger.Verbosity.Info);
                                    // The form's own Invoke is used because this code runs on the
                                    // pipe thread.
                                    mLoginForm.Invoke(new Action(() => mLoginForm.ReloadLogins()));
                                }
                                if (mSetupDlg != null)
                                {
                                    Logger.Log($"Requesting the RefreshLoginList on the SetupDialog via `Invoke`...", Logger.Verbosity.Info);
                                    mSetupDlg.Invoke(new Action(() => mSetupDlg.RefreshLoginList()));
                                }
                                // A failed AddLogin breaks out of the switch, and the reply is
                                // bool.FalseString.
                                return bool.TrueString;
                            }

                            Logger.Log("Failed to save the login for the provided `commandProperties.Alias` param value.", Logger.Verbosity.Info);
                            break;
                        }
                    case eTokenCommand.UpdateStoredLogin:
                        {
                            AppLogin appLogin = commandProperties as AppLogin;
                            if (appLogin == null)
                            {
                                Logger.Log("UpdateStoredLogin called but the `commandProperties` param value is not a valid login.", Logger.Verbosity.Info);
                                return bool.FalseString;
                            }
                            // UpdateLogin reports which alias it changed; the same variable is
                            // logged on failure.
                            if (LoginVault.UpdateLogin(appLogin, out string updatedAlias))
                            {
                                Logger.Log("Saved login '" + Util.StringValueOrNullStr(updatedAlias) + "' has been updated.", Logger.Verbosity.Info);
                                if (mLoginForm != null)
                                {
                                    Logger.Log($"Requesting the ReloadLogins on the LoginForm via `Invoke`...", Logger.Verbosity.Info);
                                    mLoginForm.Invoke(new Action(() => mLoginForm.ReloadLogins()));
                                }
                                if (mSetupDlg != null)
                                {
                                    Logger.Log($"Requesting the RefreshLoginList on the SetupDialog via `Invoke`...", Logger.Verbosity.Info);
                                    mSetupDlg.Invoke(new Action(() => mSetupDlg.RefreshLoginList()));
                                }
                                return bool.TrueString;
                            }
                            Logger.Log("Failed to update the saved login: " + Util.StringValueOrNullStr(updatedAlias), Logger.Verbosity.Info);
                            break;
                        }
                    case eTokenCommand.DeleteStoredLogin:
                        {
                            AppLogin appLogin = commandProperties as AppLogin;
                            if (appLogin == null)
                            {
                                Logger.Log("DeleteStoredLogin called but the `commandProperties` param value is not a valid login.", Logger.Verbosity.Info);
                                return bool.FalseString;
                            }
                            Logger.Log("Removing saved login with ID '" + appLogin.ID + "'...", Logger.Verbosity.Info);
                            // The login's ID is passed as the removal key; on success, the removed
                            // alias comes back for the log.
                            if (LoginVault.RemoveLoginByAlias(appLogin.ID, out string removedAlias))
                            {
                                Logger.Log("Saved login '" + Util.StringValueOrNullStr(removedAlias) + "' has been removed.", Logger.Verbosity.Info);
                                if (mLoginForm != null)
                                {
                                    Logger.Log($"Requesting the ReloadLogins on the LoginForm via `Invoke`...", Logger.Verbosity.Info);
                                    mLoginForm.Invoke(new Action(() => mLoginForm.ReloadLogins()));
                                }
                                if (mSetupDlg != null)
                                {
                                    Logger.Log($"Requesting the RefreshLoginList on the SetupDialog via `Invoke`...", Logger.Verbosity.Info);
                                    mSetupDlg.Invoke(new Action(() => mSetupDlg.RefreshLoginList()));
                                }
                                return bool.TrueString;
                            }
                            Logger.Log("Failed to remove the saved login: " + Util.StringValueOrNullStr(removedAlias), Logger.Verbosity.Info);
                            break;
                        }
                    case eTokenCommand.ShowStoredLogin:
                        {
                            // Finds the stored login matching the one supplied; an argument that
                            // is not an AppLogin reaches FindExistingLogin as null.
                            AppLogin existingLogin = LoginVault.FindExistingLogin(commandProperties as AppLogin);
                            if (existingLogin != null)
                            {
                                var options = LoginCertificateDialog.Options.LogInAutomatically | LoginCertificateDialog.Options.ImportCertificates | LoginCertificateDialog.Options.CloseAutomatically
                                    | LoginCertificateDialog.Options.SilentImport | LoginCertificateDialog.Options.Minimized | LoginCertificateDialog.Options.InvokedByCommand | LoginCertificateDialog.Options.DontDisplayMyCerts;
                                return (string)Invoke(new Func<string>(() =>
                                {
                                    // Silent, minimized, modal auto-login on the UI thread; the
                                    // pipe thread waits and replies 'True' only for
                                    // DialogResult.OK.
                                    return LogIn(existingLogin, options) == DialogResult.OK ? bool.TrueString : bool.FalseString;
                                }));
                            }
                            Logger.Log("StoredLogin argument failed mapping to an AppLogin.", Logger.Verbosity.Info);
                            break;
                        }
                    case eTokenCommand.ETokenAvailable:
                        // Replies 'True' when a matching stored login exists; the match itself is
                        // discarded.
                        if (LoginVault.TryFindMatchingLogin(commandProperties as AppLogin, out AppLogin _))
                        {
                            return bool.TrueString;
                        }
                        break;
                    case eTokenCommand.PinCacheInfo:
                        return GetPinCacheInfo();
                    case eTokenCommand.SetSignInfo:
                        // Non-string properties arrive as null, which SetPinCacheInfo answers with
                        // 'False'.
                        return SetPinCacheInfo(commandProperties as string);
                    case eTokenCommand.GetSignInfo:
                        if (commandProperties is List<string> loginIds)
                        {
                            // Any other properties type falls through to bool.FalseString.
                            return GetStoredLoginIds(loginIds);
                        }
                        break;
                    case eTokenCommand.CallOnLoadSOTokens:
                        Invoke(new Action(ShowCertificatesFromCommand));
                        // This command replies null rather than a bool string, after the
                        // certificate action has run through Invoke.
                        return null;
                }
                return bool.FalseString;
            }
            finally
            {
                Logger.Log($"Command {command} (appLaunchID {appLaunchID}) has been processed.", Logger.Verbosity.Info);
            }
        }
        #endregion

        #region PipeServer commands - handlers
        /// <summary>
        /// Modal login used when a Login command has no receiver ID; returns bool.ToString of
        /// whether the dialog ended with OK.
        /// </summary>
        private string cmdLogIn()
        {
            LoginCertificateDialog.Options options = LoginCertificateDialog.Options.ImportCertificates;
            if (ClientState.IsUpdateChecked)
            {
                options |= LoginCertificateDialog.Options.LogInAutomatically;
            }
            return (LogIn(null, options) == DialogResult.OK).ToString();
        }

        /// <summary>
        /// Silent, minimized automatic login for a given stored login. A null login is only logged,
        /// and any result other than DialogResult.OK gives 'False'.
        /// </summary>
        private string cmdStoredLogin(AppLogin sl)
        {
            if (sl != null)
            {
                var opt = LoginCertificateDialog.Options.LogInAutomatically | LoginCertificateDialog.Options.ImportCertificates | LoginCertificateDialog.Options.CloseAutomatically
                    | LoginCertificateDialog.Options.SilentImport | LoginCertificateDialog.Options.Minimized;
                if (LogIn(sl, opt) == DialogResult.OK)
                {
                    return bool.TrueString;
                }
            }
            else
            {
                Logger.Log("StoredLogin argument failed mapping to an AppLogin.", Logger.Verbosity.Info);
            }
            return bool.FalseString;
        }

        /// <summary>
        /// Returns, as a JSON array, which of the requested IDs belong to stored SilentLogin
        /// entries. Intersect keeps the request order and drops duplicates: requesting
        /// ['a','b','a','c'] with 'a' and 'c' stored gives ['a','c']. A null or empty request, or
        /// an exception during the lookup, returns an empty string rather than '[]'.
        /// </summary>
        private string GetStoredLoginIds(List<string> loginIds)
        {
            Logger.Log("Start", Logger.Verbosity.Info);
            // Indent and the matching Unindent in finally bracket the nested log lines, even on
            // early returns.
            Logger.Indent(1);
            try
            {
                if (loginIds == null)
                {
                    Logger.Log($"Called with {nameof(loginIds)} == null", Logger.Verbosity.Info);
                }
                else if (loginIds.Count == 0)
                {
                    Logger.Log($"Called with an empty {nameof(loginIds)} list", Logger.Verbosity.Info);
                }
                else
                {
                    try
                    {
                        Logger.Log("Looking up " + loginIds.Count + " login ID(s)...", Logger.Verbosity.Info);
                        IEnumerable<string> storedIds = loginIds.Intersect(LoginVault.GetLogins(StoredLoginManager.StoredLoginType.SilentLogin, false, false).Select(login => login.ID));
                        Logger.Log("Found " + storedIds.Count() + " stored login ID(s).", Logger.Verbosity.Info);
                        return JsonConvert.SerializeObject(storedIds.ToList());
                    }
                    catch (Exception ex)
                    {
                        Logger.Log("Error while looking up stored logins: " + ex, Logger.Verbosity.Info);
                        return string.Empty;
                    }
                }
                return string.Empty;
            }
            finally
            {
                Logger.Unindent(1);
                Logger.Log("End", Logger.Verbosity.Info);
            }
        }

        /// <summary>
        /// Builds the pin cache description for a client. Registry mode 3 means always enabled;
        /// mode 2 is enabled only if the running client answers 'WhileRunning' over its per-user
        /// pipe; anything else is disabled. When enabled, a PinCache is created on demand and its
        /// mode brought into line. Then the header and the serialized bytes are encrypted into the
        /// reply. A disabled or unavailable cache returns an empty string.
        /// </summary>
        private string GetPinCacheInfo()
        {
            Logger.Log("Start", Logger.Verbosity.Info);
            Logger.Indent(1);
            try
            {
                bool pinCacheEnabled = false;
                var pinCacheMode = QuameLor.Core.CustomUrlScheme.WebAPI.ePinCacheMode.None;
                // Only 3 and 2 are acted on; every other value leaves the cache disabled.
                int pinCacheRegMode = (int)RegistrySettings.GetPinCacheMode();
                Logger.Log($"Pin cache mode in registry: {pinCacheRegMode}", Logger.Verbosity.Info);
                if (pinCacheRegMode == 3)
                {
                    pinCacheEnabled = true;
                    pinCacheMode = QuameLor.Core.CustomUrlScheme.WebAPI.ePinCacheMode.Always;
                }
                else if (pinCacheRegMode == 2)
                {
                    // The pipe ID is built for the current user from a pool name. Its existence is
                    // checked first, so no connection is attempted when that pipe is absent.
                    string pipeID = Util.BuildPipeIDForCurrentUser(StringPool.ReadString(29886));
                    if (Util.CheckNamedPipeExists(pipeID))
                    {
                        string reply = null;
                        try
                        {
                            Logger.Log("Asking the running client for its pin cache mode...", Logger.Verbosity.Info);
                            using (PipeClient pipeClient = new PipeClient(pipeID))
                            {
                                // Any exception from the send is logged and leaves reply null.
                                reply = pipeClient.Send(StringPool.ReadString(29994), true, 2000);
                                Logger.Log("Pin cache mode reply: '" + reply + "'", Logger.Verbosity.Info);
                            }
                        }
                        catch (Exception ex)
                        {
                            Logger.Log($"Asking for the pin cache mode failed: {ex}", Logger.Verbosity.Info);
                        }
                        // Only a case-insensitive 'WhileRunning' reply enables the cache:
                        // 'whilerunning' enables it, 'Always' does not.
                        if (nameof(QuameLor.Core.CustomUrlScheme.WebAPI.ePinCacheMode.WhileRunning).EqualsIgnoreCase(reply))
                        {
                            pinCacheEnabled = true;
                            pinCacheMode = QuameLor.Core.CustomUrlScheme.WebAPI.ePinCacheMode.WhileRunning;
                        }
                    }
                    else
                    {
                        Logger.Log("The pipe of the running client does not exist.", Logger.Verbosity.Info);
                    }
                }
                else
                {
                    Logger.Log("Pin cache is not enabled in registry.", Logger.Verbosity.Info);
                }

                if (pinCacheEnabled)
                {
                    // The cache is created only once per process and only when PinCacheConfig
                    // reports it enabled; otherwise Session stays null and nothing is returned.
                    if (ClientState.Session == null)
                    {
                        PinCacheConfig config = PinCacheConfig.Create();
                        if (config.Enabled)
                        {
                            bool legacyFormat = false;
                            if (ClientState.AssemblyVersionInfo != null)
                            {
                                // Provider library versions below 3 use the legacy layout, so 2.5
                                // gives the legacy one and 3.0 the new one. Without version info
                                // the new layout is used.
                                legacyFormat = ClientState.AssemblyVersionInfo.FileMajorPart < 3;
                            }
                            ClientState.Session = new PinCache(pinCacheMode, config, legacyFormat);
                        }
                    }
                    if (ClientState.Session == null)
                    {
                        Logger.Log("Pin cache is not available.", Logger.Verbosity.Info);
                    }
                    else
                    {
                        // An existing cache created for the other mode is switched to the mode
                        // resolved above.
                        if (ClientState.Session.ModeObject.Mode != pinCacheMode)
                        {
                            ClientState.Session.SetMode(pinCacheMode);
                        }
                        int rndNum = 2 + new Random().Next(99);
                        List<byte> data = new List<byte>();
                        // Header first, chosen by the cache's own LegacyFormat flag;
                        // SetPinCacheInfo recognises records by these same five leading bytes.
                        data.AddRange(ClientState.Session.LegacyFormat ? HANDSHAKE_OLD : HANDSHAKE_NEW);
                        data.AddRange(ClientState.Session.Serialize());
                        string valueEncrypted;
                        if (rndNum >= 2)
                        {
                            Logger.Log("Encrypting pin cache info...", Logger.Verbosity.Info);
                            valueEncrypted = Util.Encrypt3DESToCompoundString(data.ToArray(), rndNum, true);
                        }
                        else
                        {
                            Logger.Log("Invalid encryption parameter, pin cache info is not provided.", Logger.Verbosity.Info);
                            valueEncrypted = string.Empty;
                        }
                        return valueEncrypted;
                    }
                }
                else
                {
                    Logger.Log("Pin cache is disabled, no info provided.", Logger.Verbosity.Info);
                }
                return string.Empty;
            }
            finally
            {
                Logger.Unindent(1);
                Logger.Log("End", Logger.Verbosity.Info);
            }
        }

        /// <summary>
        /// Accepts an encrypted pin cache record from a client and creates or updates
        /// ClientState.Session. The text must contain the pool marker and decrypt without an
        /// exception. It must also start with one of the two headers, the new one checked first,
        /// and hold 16 in the byte after the header. Every failure replies 'False'; success replies
        /// 'True'.
        /// </summary>
        private string SetPinCacheInfo(string encryptedPinCacheInfo)
        {
            RetCodes retCode = default;
            Logger.Log("Start", Logger.Verbosity.Info);
            Logger.Indent(1);
            try
            {
                if (string.IsNullOrEmpty(encryptedPinCacheInfo))
                {
                    Logger.Log($"Called with {nameof(encryptedPinCacheInfo)} == null or empty", Logger.Verbosity.Info);
                }
                else
                {
                    Logger.Log($"Called with data of length {encryptedPinCacheInfo.Length}", Logger.Verbosity.Info);
                    byte[] dataDecrypted = null;
                    // Cheap format check before decryption is attempted.
                    if (!encryptedPinCacheInfo.Contains(StringPool.ReadString(30934)))
                    {
                        Logger.Log("The data are not in the expected format.", Logger.Verbosity.Info);
                        return bool.FalseString;
                    }
                    try
                    {
                        // A decryption exception is logged and leaves dataDecrypted null, which
                        // the next check rejects.
                        dataDecrypted = Util.Decrypt3DESWithVersionDetection(encryptedPinCacheInfo, false, ref retCode);
                    }
                    catch (Exception ex)
                    {
                        Logger.Log("Decrypting the data failed: " + ex, Logger.Verbosity.Info);
                    }

                    // Both headers are five bytes, so this rejects anything shorter than five
                    // bytes.
                    if (dataDecrypted == null || dataDecrypted.Length < HANDSHAKE_OLD.Length || dataDecrypted.Length < HANDSHAKE_NEW.Length)
                    {
                        Logger.Log("The decrypted data are too short for proper processing.", Logger.Verbosity.Info);
                        return bool.FalseString;
                    }

                    bool isNewFormat = true;
                    bool isLegacyFormat = false;
                    // The loop condition stops at the first mismatch. Data starting with
                    // HANDSHAKE_OLD differs only in the last byte, so isNewFormat ends false and
                    // the old-header loop below accepts it.
                    for (int i = 0; i < HANDSHAKE_NEW.Length & isNewFormat; i++)
                    {
                        isNewFormat &= dataDecrypted[i] == HANDSHAKE_NEW[i];
                    }
                    if (!isNewFormat)
                    {
                        for (int i = 0; i < HANDSHAKE_OLD.Length; i++)
                        {
                            if (dataDecrypted[i] != HANDSHAKE_OLD[i])
                            {
                                Logger.Log("The data header is not recognized.", Logger.Verbosity.Info);
                                return bool.FalseString;
                            }
                        }
                        isLegacyFormat = true;
                    }

                    // Either header is five bytes long, so the record starts at index 5 in both
                    // cases.
                    int index = isNewFormat ? HANDSHAKE_NEW.Length : HANDSHAKE_OLD.Length;
                    if (dataDecrypted[index] == 16)
                    {
                        if (ClientState.Session == null)
                        {
                            Logger.Log("Creating pin cache from the data...", Logger.Verbosity.Info);
                            // With no cache yet, the whole record becomes the session; otherwise
                            // the existing cache is updated from it rather than replaced.
                            ClientState.Session = PinCache.FromBytes(ref dataDecrypted, index, isLegacyFormat);
                        }
                        else
                        {
                            Logger.Log("Updating pin cache from the data...", Logger.Verbosity.Info);
                            ClientState.Session.DisableReadableSCardSessions(ref dataDecrypted, index, isLegacyFormat);
                        }
                        Logger.Log($"Pin cache set: {ClientState.Session.Description}", Logger.Verbosity.Info);
                        return bool.TrueString;
                    }
                    Logger.Log("The data do not contain a valid pin cache record.", Logger.Verbosity.Info);
                }
                return bool.FalseString;
            }
            finally
            {
                Logger.Unindent(1);
                Logger.Log("End", Logger.Verbosity.Info);
            }
        }
        #endregion

        #region OnLogin Dialog LogIn methods with parameters
        /// <summary>
        /// Menu text comes from this form's resources, looked up by the item name plus a pool
        /// suffix, and the bare name becomes the item's Name. Bold items get a new Font built from
        /// the current one.
        /// </summary>
        private ToolStripMenuItem CreateMenuItem(string name, Image image, EventHandler onClick, bool isBold = false)
        {
            ToolStripMenuItem item = new ToolStripMenuItem(mResourceManager.GetString(name + StringPool.ReadString(28599)), image, onClick) { Name = name };
            if (isBold)
            {
                item.Font = new Font(item.Font, item.Font.Style | FontStyle.Bold);
            }
            return item;
        }

        /// <summary>
        /// Every login form gets the same three handlers. On close, LoginForm_FormClosed clears
        /// mLoginForm and reports certificates. LoginCompleted drives the tray state and pipe
        /// replies, and CertificatesImported handles the import result.
        /// </summary>
        private LoginCertificateDialog CreateLoginForm(AppLogin l, LoginCertificateDialog.Options opt)
        {
            Logger.Log("Creating login form", Logger.Verbosity.Info);
            var formObject = new LoginCertificateDialog(l, opt);
            formObject.FormClosed += LoginForm_FormClosed;

            formObject.LoginCompleted += LogOperationSuccessful;
            formObject.CertificatesImported += CertImportDataSuccessful;

            return formObject;
        }

        /// <summary>
        /// Non-modal entry point: creates and shows a login form, or retargets an existing one
        /// through SelectLogin, then sets its window state from the Minimized flag. It returns at
        /// once; results arrive through the stored callbacks and the form's events.
        /// </summary>
        private void StartLogin(AppLogin l, LoginCertificateDialog.Options op, SuccessHandler onSuccessLoginAction = null, CertificateListHandler onSuccess = null)
        {
            Logger.Log($"Start. login: '{Util.StringOrDefault(l?.ToString(), "null", Util.EInputStringEmptiness.NullOrWhiteSpace)}', options: '{op}'", Logger.Verbosity.Info);
            onSuccessLogIn = onSuccessLoginAction;
            onSuccessCert = onSuccess;

            if (mLoginForm == null)
            {
                mLoginForm = CreateLoginForm(l, op);
                mLoginForm.Show();
            }
            else
            {
                Logger.Log("mLoginForm exists", Logger.Verbosity.Info);
                // An existing form is retargeted to the new login and options instead of being
                // recreated.
                mLoginForm.SelectLogin(l, op);
            }

            if (mLoginForm != null)
            {
                if (op.HasFlag(LoginCertificateDialog.Options.Minimized))
                {
                    mLoginForm.WindowState = FormWindowState.Minimized;
                }
                else
                {
                    mLoginForm.WindowState = FormWindowState.Normal;
                }
            }
        }

        /// <summary>
        /// Modal entry point used where the caller needs the DialogResult. Any open login form is
        /// closed first, the new form gets the countdown and the TopMost flag, and ShowDialog
        /// blocks until it closes.
        /// </summary>
        private DialogResult LogIn(AppLogin login, LoginCertificateDialog.Options options, int timeout = 0)
        {
            Logger.Log($"Start. login: '{Util.StringValueOrNullStr(login?.ToString())}', options: '{options}', timeout: '{timeout}'", Logger.Verbosity.Info);
            mLoginForm?.Close();
            mLoginForm = CreateLoginForm(login, options);
            // A timeout of 0, the default, is passed unchanged to the form's countdown field.
            mLoginForm.countdownSeconds = timeout;
            mLoginForm.TopMost = options.HasFlag(LoginCertificateDialog.Options.TopMost);
            mLoginForm.WindowState = options.HasFlag(LoginCertificateDialog.Options.Minimized) ? FormWindowState.Minimized : FormWindowState.Normal;

            // Owned by this form; the value returned is the DialogResult the login form closed
            // with.
            return mLoginForm.ShowDialog(this);
        }

        private void LoginAsItem_Click(object sender, EventArgs e)
        {
            Logger.Log("Called", Logger.Verbosity.Info);
            if (!(sender is ToolStripMenuItem))
            {
                return;
            }
            // The Tag holds the AppLogin stored when ContextMenuOpening built the item.
            AppLogin login = (sender as ToolStripMenuItem).Tag as AppLogin;
            LogInAs(login);
        }

        public void LogInAs(AppLogin login)
        {
            Logger.Log("Logging in as " + login.GetType().Name + ": " + Util.StringValueOrNullStr(login.Alias), Logger.Verbosity.Info);
            // Clears the cached PIN sessions of the previous login before the new modal login
            // starts.
            ClientState.Session?.ClearCachedSessions();
            LoginCertificateDialog.Options options = LoginCertificateDialog.Options.LogInAutomatically | LoginCertificateDialog.Options.ImportCertificates | LoginCertificateDialog.Options.CloseAutomatically;
            LogIn(login, options);
        }
        #endregion

        #region onLoginSuccess
        /// <summary>
        /// Handles the login form's result. On success it enables logout, shows the online icon,
        /// starts the logout timer for timed intervals and restarts the auto-import timer. A
        /// pending Login command receiver is told the outcome either way, and then the success
        /// callback from StartLogin runs.
        /// </summary>
        private void LogOperationSuccessful(bool loginSuccessful, object originData)
        {
            if (loginSuccessful)
            {
                if (mLogoutItem != null)
                {
                    mLogoutItem.Enabled = loginSuccessful;
                }

                ChangeTrayIcon(TrayIconMode.Online);

                // Enum values are used as milliseconds. Any interval numerically at or above
                // TenMinutes starts the timer, and that number becomes Timer.Interval; smaller
                // values start no timer here.
                if ((int)ClientState.LogOutInterval >= (int)IntervalConverter.ALOInterval.TenMinutes)
                {
                    StartStopLogOutTimer(true);
                }

                // Stopping before starting restarts the full interval, so the first tick comes a
                // whole period after each login.
                StopAutoImportTimer();
                StartAutoImportTimer();
            }

            if (!string.IsNullOrEmpty(eTokenConnCheckGUID))
            {
                // One-shot client to the receiver. A send error is shown as a warning, and the
                // finally block disposes the client and clears the ID, so later logins are not
                // reported.
                var pipeClient1 = new eTokenCommunicationPipeClient(eTokenConnCheckGUID);
                try
                {
                    if (loginSuccessful)
                    {
                        pipeClient1.SendLoginSuccessfulMessage();
                    }
                    else
                    {
                        pipeClient1.SendLoginFailedMessage();
                    }
                }
                catch (Exception)
                {
                    Util.ShowMessage(this, global::eToken.Properties.Resources.Error_SendResultToSigner, QuameLor.Core.Properties.Resources.Warning, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
                finally
                {
                    pipeClient1.Dispose();
                    pipeClient1 = null;
                    eTokenConnCheckGUID = null;
                }
            }

            if (loginSuccessful)
            {
                onSuccessLogIn?.Invoke();
            }
        }

        /// <summary>
        /// When an import command is pending, its receiver gets a success message only if at least
        /// one certificate was imported; with none, nothing is sent. Without a pending command, the
        /// certificate list dialog opens unless it is suppressed.
        /// </summary>
        private void CertImportDataSuccessful(List<HSMCertificate> certList, LoginCertificateDialog.Options options)
        {
            if (!string.IsNullOrEmpty(eTokenCommunGUID))
            {
                if (certList?.Count > 0)
                {
                    var pipeClient1 = new eTokenCommunicationPipeClient(eTokenCommunGUID);
                    try
                    {
                        pipeClient1.SendImportSuccessfulMessage();
                    }
                    catch (Exception)
                    {
                        // The warning is shown on the UI thread through Invoke.
                        Invoke(new Action(ShowSendResultError));
                    }
                    finally
                    {
                        pipeClient1.Dispose();
                        pipeClient1 = null;
                    }
                }
            }
            else
            {
                bool displayMyCerts = !options.HasFlag(LoginCertificateDialog.Options.DontDisplayMyCerts);
                bool loginAutomatically = options.HasFlag(LoginCertificateDialog.Options.LogInAutomatically);

                // For example, an auto-start with automatic login shows no list, while a manual
                // import without DontDisplayMyCerts shows it.
                if (displayMyCerts && !(loginAutomatically && ClientState.StartedBy == ClientState.StartingAssembly.AutoStart))
                    StartCertsListDialog(certList);
            }
        }

        private void LoginForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            // Hands the closing form's certificates to the callback StartLogin registered, such as
            // ShowCertificatesIfLoggedIn; then the shared form slot and the import receiver are
            // cleared.
            onSuccessCert?.Invoke(mLoginForm.Certificates);
            mLoginForm = null;
            eTokenCommunGUID = null;
        }

        private void ShowSigningCertNoLongerEnabledWarning()
        {
            Util.ShowMessage(this, global::eToken.Properties.Resources.Warning_SigningCertNoLongerEnabled, QuameLor.Core.Properties.Resources.Warning, MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }

        private void ShowSendResultError()
        {
            Util.ShowMessage(this, global::eToken.Properties.Resources.Error_SendResultToSigner, QuameLor.Core.Properties.Resources.Warning, MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }
        #endregion

        #region Ok
        private void mNotifyIcon_DoubleClick(object sender, EventArgs e)
        {
            Logger.Log("Called", Logger.Verbosity.Info);
            ShowCertificatesOrImport();
        }

        private void OnLoginAs(object sender, EventArgs e)
        {
            Logger.Log("Called", Logger.Verbosity.Info);
            ShowCertificatesOrImport();
        }

        private void ShowCertificatesFromCommand()
        {
            OnLoginAs(null, null);
        }

        /// <summary>
        /// Logged in: show the cached ClientState.Certificates. Otherwise start a silent import
        /// login.
        /// </summary>
        private void ShowCertificatesOrImport()
        {
            if (ClientState.DomainResolvingPerformed)
            {
                StartCertsListDialog(ClientState.Certificates);
                return;
            }
            ImportCertificates();
        }

        /// <summary>
        /// Silent import that closes the form automatically; auto-login is not requested here.
        /// </summary>
        public void ImportCertificates()
        {
            LoginCertificateDialog.Options options = LoginCertificateDialog.Options.ImportCertificates;
            options |= LoginCertificateDialog.Options.CloseAutomatically | LoginCertificateDialog.Options.SilentImport;
            StartLogin(null, options, null, null);
        }

        /// <summary>
        /// A visible list is only restored and focused. Otherwise, when logged out, it starts a
        /// login whose close callback opens the list. When logged in, it reloads the list from the
        /// HSM in the background rather than using the cache.
        /// </summary>
        private void OnViewCertificates(object sender, EventArgs e)
        {
            Logger.Log("Called", Logger.Verbosity.Info);
            if (mCertsDlg != null)
            {
                if (mCertsDlg.Visible)
                {
                    if (mCertsDlg.WindowState == FormWindowState.Minimized)
                    {
                        mCertsDlg.WindowState = FormWindowState.Normal;
                    }

                    mCertsDlg.BringToFront();
                    return;
                }
            }

            if (!ClientState.DomainResolvingPerformed)
            {
                LoginCertificateDialog.Options options = LoginCertificateDialog.Options.CloseAutomatically;
                if (ClientState.IsUpdateChecked)
                {
                    options |= LoginCertificateDialog.Options.LogInAutomatically;
                }
                // ShowCertificatesIfLoggedIn checks the login state again, so a cancelled login
                // shows nothing.
                StartLogin(null, options, null, new CertificateListHandler(ShowCertificatesIfLoggedIn));
                return;
            }

            LoadCertificatesInBackground();
        }

        private void ShowCertificatesIfLoggedIn(List<HSMCertificate> certList)
        {
            if (!ClientState.DomainResolvingPerformed)
            {
                return;
            }
            StartCertsListDialog(certList);
        }

        private void LoadCertificatesInBackground()
        {
            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += LoadHsmCertificates;
            worker.RunWorkerCompleted += OnCertificatesLoaded;
            // BeginWaiting pairs with the EndWaiting in OnCertificatesLoaded, which
            // BackgroundWorker raises on the thread that started it.
            BeginWaiting(null, true, null);
            worker.RunWorkerAsync();
        }

        /// <summary>
        /// Static work method. It sets e.Result to the certificate list when ListCertsEx returns 0.
        /// When the service is unavailable or the call fails, it sets a message string instead, and
        /// OnCertificatesLoaded branches on that type.
        /// </summary>
        private static void LoadHsmCertificates(object sender, DoWorkEventArgs e)
        {
            if (!ClientState.HsmService.Available)
            {
                e.Result = global::eToken.Properties.Resources.Error_HSM_NotAvailable;
                return;
            }
            if (ClientState.HsmService.ListCertsEx(string.Empty, null, out List<HSMCertificate> certList, false, out string retMsg) == 0)
            {
                e.Result = certList;
                return;
            }
            e.Result = retMsg;
        }

        private void OnCertificatesLoaded(object sender, RunWorkerCompletedEventArgs e)
        {
            EndWaiting();
            // If DoWork threw, e.Error is set and neither branch runs, so only the wait indicator
            // is cleared.
            if (e.Error == null && e.Result is List<HSMCertificate> certList)
            {
                StartCertsListDialog(certList);
                return;
            }
            if (e.Error == null && e.Result is string retMsg)
            {
                Util.ShowMessage(this, string.Format(global::eToken.Properties.Resources.Error_ListCerts_Detail, retMsg), QuameLor.Core.Properties.Resources.Error, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void OnLogOut(object sender, EventArgs e)
        {
            Logger.Log("Called", Logger.Verbosity.Info);
            // A user logout removes an OAuth login from the vault, unlike Exit.
            CloseDialogs();
            EndSession(false, true);
        }

        private void OnAbout(object sender, EventArgs e)
        {
            Logger.Log("Called", Logger.Verbosity.Info);
            ShowAboutDialog(this);
        }

        /// <summary>
        /// Single instance: a visible About dialog is brought to the front; otherwise a new one
        /// runs modally and the slot is cleared once it closes.
        /// </summary>
        public void ShowAboutDialog(IWin32Window owner)
        {
            if (mAboutDlg != null)
            {
                if (mAboutDlg.Visible)
                {
                    mAboutDlg.BringToFront();
                    return;
                }
            }

            mAboutDlg = new AboutForm();
            mAboutDlg.ShowDialog(owner);
            mAboutDlg = null;
        }

        private void OnExit(object sender, EventArgs e)
        {
            Logger.Log("Start", Logger.Verbosity.Info);
            CloseDialogs();
            // Exit keeps a stored OAuth login (second argument false), then terminates the pipes
            // and closes this form.
            EndSession(false, false);
            StopServices();
        }
        #endregion

        #region About/Settings Dialog
        private void OnSetup(object sender, EventArgs e)
        {
            Logger.Log("Called", Logger.Verbosity.Info);

            // After the settings dialog closes, the login form reloads its logins if the dialog
            // reports that stored logins may have changed.
            ShowSetupDialog(this, () =>
            {
                if (mLoginForm != null)
                {
                    Logger.Log("Stored logins possibly changed, reloading logins of the login form.", Logger.Verbosity.Info);
                    mLoginForm.ReloadLogins();
                }
            });
        }

        /// <summary>
        /// Single-instance modal settings dialog. After it closes, the change callback runs whether
        /// or not OK was pressed. On OK, a language change is pushed to every visible dialog, and a
        /// logout request ends the session. Without a logout request, the logout timer is brought
        /// into line with a changed interval.
        /// </summary>
        public void ShowSetupDialog(IWin32Window owner, Action onStoredLoginsPossiblyChanged)
        {
            if (mSetupDlg != null)
            {
                if (mSetupDlg.Visible)
                {
                    if (mSetupDlg.WindowState == FormWindowState.Minimized)
                    {
                        mSetupDlg.WindowState = FormWindowState.Normal;
                    }

                    mSetupDlg.BringToFront();
                    return;
                }
            }
            mSetupDlg = new SettingsDialog(SettingsDialog.eRequestedPage.All);
            DialogResult dr = mSetupDlg.ShowDialog(owner);

            if (mSetupDlg.StoredLoginsPossiblyChanged && onStoredLoginsPossiblyChanged != null)
            {
                onStoredLoginsPossiblyChanged();
            }

            if (dr == DialogResult.OK)
            {
                if (mSetupDlg.CultureChanged)
                {
                    Logger.Log("CultureInfo did change to " + mSetupDlg.currentCulture.IetfLanguageTag + " - " + mSetupDlg.currentCulture.NativeName, Logger.Verbosity.Info);
                    // This form changes language first, then each open dialog that is visible.
                    ChangeLanguage(mSetupDlg.currentCulture, true);

                    if (mLoginForm != null)
                    {
                        if (mLoginForm.Visible)
                            mLoginForm.ChangeLanguage(mSetupDlg.currentCulture, true);
                    }
                    if (mCertsDlg != null)
                    {
                        if (mCertsDlg.Visible)
                            mCertsDlg.ChangeLanguage(mSetupDlg.currentCulture, true);
                    }
                    if (mAboutDlg != null)
                    {
                        if (mAboutDlg.Visible)
                            mAboutDlg.ChangeLanguage(mSetupDlg.currentCulture, true);
                    }
                }
                if (mSetupDlg.LogoutRequested)
                {
                    Logger.Log("Service was stopped by user", Logger.Verbosity.Info);

                    // The timer is stopped here because EndSession itself does not touch it.
                    if (logOutTimer != null)
                    {
                        if (logOutTimer.Enabled)
                        {
                            Logger.Log("Logout timer stopped", Logger.Verbosity.Info);
                            logOutTimer.Stop();
                        }
                    }

                    CloseDialogs();
                    EndSession(false, true);
                }
                else
                {
                    // Konfigurace log out timeru
                    if (logOutTimer != null)
                    {
                        // Compares the enum's numeric value with the timer's millisecond Interval.
                        // Switching from TenMinutes to a longer interval while the timer runs
                        // restarts it with the new value. A value of 3 or less stops a running
                        // timer. A stopped timer is reconfigured but stays stopped.
                        if ((int)ClientState.LogOutInterval != logOutTimer.Interval)
                        {
                            Logger.Log("Interval of logout timer changes to: " + ClientState.LogOutInterval, Logger.Verbosity.Info);

                            if ((int)ClientState.LogOutInterval <= 3)
                            {
                                if (logOutTimer.Enabled)
                                {
                                    Logger.Log("Logout timer stopped", Logger.Verbosity.Info);
                                    logOutTimer.Stop();
                                }
                            }
                            else
                            {
                                StartStopLogOutTimer(logOutTimer.Enabled);
                            }
                        }
                    }
                }
            }

            // Cleared on every path, so the next call creates a fresh dialog.
            mSetupDlg = null;
        }
        #endregion

        #region Dialog closing
        /// <summary>
        /// Opens the modeless certificate list owned by this form, or restores and focuses the one
        /// already visible. The closing handler clears the shared slot, so a later call creates a
        /// new one.
        /// </summary>
        public void StartCertsListDialog(List<HSMCertificate> certList)
        {
            Logger.Log("Start", Logger.Verbosity.Info);

            // jestkliže je pořád otevřeno - bring to front
            if (mCertsDlg != null)
            {
                if (mCertsDlg.Visible)
                {
                    if (mCertsDlg.WindowState == FormWindowState.Minimized)
                    {
                        mCertsDlg.WindowState = FormWindowState.Normal;
                    }

                    mCertsDlg.BringToFront();
                    return;
                }
            }

            mCertsDlg = new MyCertificatesForm(certList, MyCertificatesForm.Mode.FromContext);
            mCertsDlg.FormClosed += (object sender, FormClosedEventArgs e) => mCertsDlg = null;
            mCertsDlg.Show(this);
        }

        /// <summary>
        /// The login form is not closed here; StopServices and LogIn close it separately.
        /// </summary>
        public void CloseDialogs()
        {
            mAboutDlg?.Close();
            mCertsDlg?.Close();
            mSetupDlg?.Close();
        }
        #endregion

        #region HideTrayIcon / Exit
        /// <summary>
        /// Unregisters session notifications only if registration succeeded, removes the static
        /// power handler, then clears and disposes the tray icon so it leaves the notification
        /// area. Each step logs its own failure instead of stopping the close.
        /// </summary>
        private void MainForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            Logger.Log("Start", Logger.Verbosity.Info);
            Logger.Indent(1);
            try
            {
                if (sessionAPIInited)
                {
                    try
                    {
                        Logger.Log("Unregister session notify", Logger.Verbosity.Info);
                        Native.WTSUnRegisterSessionNotification(Handle);
                    }
                    catch (Exception e1)
                    {
                        Logger.Log("WTSUnRegisterSessionNotification failed. message: " + e1.Message, Logger.Verbosity.Info);
                    }
                }

                SystemEvents.PowerModeChanged -= OnPowerModeChanged;

                try
                {
                    Logger.Log("Closing this, notifyIcon", Logger.Verbosity.Info);
                    mNotifyIcon.Icon = null;
                    mNotifyIcon.Dispose();

                    Logger.Log("Done", Logger.Verbosity.Info);
                }
                catch (Exception ev)
                {
                    Logger.Log("Exception occured: " + ev, Logger.Verbosity.Info);
                }
            }
            finally
            {
                Logger.Unindent(1);
                Logger.Log("End", Logger.Verbosity.Info);
            }
        }

        private void MainForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            Logger.Log("Called", Logger.Verbosity.Info);
        }

        /// <summary>
        /// Shutdown path used by Exit and by a failed tray icon setup. It terminates the tray,
        /// dynamic, communication and connection-check pipe servers, then closes the login form,
        /// hides the icon and disposes its container. Finally it closes this form, which runs
        /// MainForm_FormClosing.
        /// </summary>
        public void StopServices()
        {
            Logger.Log("Start", Logger.Verbosity.Info);
            if (pipeServerTrayIcon != null)
            {
                pipeServerTrayIcon.Terminate();
                Logger.Log("Tray icon pipe server terminated", Logger.Verbosity.Info);
            }
            if (mPipeServers != null)
            {
                foreach (eTokenPipeServer pipeServer in mPipeServers)
                {
                    pipeServer.Terminate();
                }
            }
            if (pipeServerComm != null)
            {
                pipeServerComm.Terminate();
                Logger.Log("Communication pipe server terminated", Logger.Verbosity.Info);
            }
            if (pipeServerConnCheck != null)
            {
                pipeServerConnCheck.Terminate();
                Logger.Log("Connection check pipe server terminated", Logger.Verbosity.Info);
            }

            mLoginForm?.Close();
            if (mNotifyIcon != null)
            {
                mNotifyIcon.Visible = false;
            }
            mNotifyIconContainer?.Dispose();
            Close();
        }
        #endregion

        #region Logging out
        /// <summary>
        /// Logs the user out of each layer: cached PIN sessions, optionally the stored OAuth login,
        /// the current user and the HSM service's user data. It then clears the logged-in flag,
        /// sets the offline icon, disables the logout item and stops the auto-import timer. The
        /// automatic flag only changes the log text.
        /// </summary>
        public void EndSession(bool automatic, bool removeOAuthLogin)
        {
            Logger.Log($"Ending session{(automatic ? " (automatic)" : string.Empty)}", Logger.Verbosity.Info);

            ClientState.Session?.ClearCachedSessions();

            if (ClientState.CurrentUser != null)
            {
                if (ClientState.CurrentUser.AssociatedAppLogin is _AppLoginOAuth oauthLogin && removeOAuthLogin)
                {
                    Logger.Log("Removing the OAuth login", Logger.Verbosity.Info);
                    LoginVault.RemoveLogin(oauthLogin, true);
                }
                ClientState.CurrentUser.Forget(false);
                ClientState.CurrentUser = null;
            }
            ClientState.HsmService?.SetUserData(null);

            // Clearing this flag also stops a running automatic import at its next certificate.
            ClientState.DomainResolvingPerformed = false;
            ChangeTrayIcon(TrayIconMode.Offline);
            // The menu change goes through Invoke, the only step in this method routed that way.
            Invoke(new MethodInvoker(DisableLogoutItem));

            StopAutoImportTimer();
        }

        private void DisableLogoutItem()
        {
            if (mLogoutItem != null)
            {
                mLogoutItem.Enabled = false;
            }
        }
        #endregion

        #region EventHandlers
        /// <summary>
        /// Only entering suspend can log out, and only when the interval is PowerSuspended; resume
        /// does nothing.
        /// </summary>
        private void OnPowerModeChanged(object sender, PowerModeChangedEventArgs e)
        {
            PowerModes powerMode = e.Mode;
            if (powerMode == PowerModes.Suspend)
            {
                if (ClientState.LogOutInterval == IntervalConverter.ALOInterval.PowerSuspended)
                {
                    CloseDialogs();
                    EndSession(true, true);
                }
            }
        }

        /// <summary>
        /// Registers for session change messages once the handle exists. If that throws,
        /// sessionAPIInited stays false and lock-based logout never triggers.
        /// </summary>
        protected override void OnHandleCreated(EventArgs eventArgs)
        {
            base.OnHandleCreated(eventArgs);
            try
            {
                Native.WTSRegisterSessionNotification(Handle, 0); // WTS_CURRENT_SESSION == 0
                sessionAPIInited = true;
            }
            catch (Exception ex)
            {
                Logger.Log("Cannot register session notification messages due to exception: " + ex.Message, Logger.Verbosity.Info);
            }
        }

        /// <summary>
        /// Session events are handled first, and the message is always passed on to the base window
        /// procedure.
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            if (m.Msg == WM_WTSSESSION_CHANGE)
            {
                if (m.WParam.ToInt32() == WTS_SESSION_LOCK)
                {
                    OnSessionLock();
                }
                else if (m.WParam.ToInt32() == WTS_SESSION_UNLOCK)
                {
                    OnSessionUnlock();
                }
            }
            base.WndProc(ref m);
        }

        /// <summary>
        /// A lock always marks the client offline; the session ends only in SessionLock mode.
        /// </summary>
        private void OnSessionLock()
        {
            ClientState.IsOffline = true;
            if (ClientState.LogOutInterval == IntervalConverter.ALOInterval.SessionLock)
            {
                CloseDialogs();
                EndSession(true, true);
            }
        }

        private void OnSessionUnlock()
        {
            ClientState.IsOffline = false;
        }

        /// <summary>
        /// Recomputed every time the menu opens. 'Log in as' is enabled only when no login form is
        /// open, and visible only while logged in with at least one entry. Logout follows the
        /// logged-in flag. Setup is disabled while a settings dialog opened for a single page
        /// exists.
        /// </summary>
        private void ContextMenuOpening(object sender, CancelEventArgs e)
        {
            mLogInAsItem.Enabled = mLoginForm == null;
            mLogoutItem.Enabled = ClientState.DomainResolvingPerformed;

            if (!ClientState.DomainResolvingPerformed)
            {
                mLogInAsItem.Visible = false;
            }
            else
            {
                var storedLoginTypes = StoredLoginManager.StoredLoginType.UsernameAndPassword;
                if (CurrentUserData.IsETokenAvailableFor602ID)
                {
                    storedLoginTypes |= StoredLoginManager.StoredLoginType.DefaultSignerLogin;
                }
                if (CurrentUserData.IsETokenAvailableForSofaLogin)
                {
                    storedLoginTypes |= StoredLoginManager.StoredLoginType.SofaLogin;
                }
                // Rebuilt from the vault each time; this branch runs only while logged in, so the
                // filter below keeps just the non-default logins.
                List<AppLogin> storedLogins = LoginVault.GetLogins(storedLoginTypes, false, true);
                mLogInAsItem.DropDownItems.Clear();
                foreach (AppLogin login in storedLogins)
                {
                    if (!login.IsDefault || !ClientState.DomainResolvingPerformed)
                    {
                        ToolStripMenuItem item = new ToolStripMenuItem(login.Alias) { Tag = login };
                        item.Click += LoginAsItem_Click;
                        mLogInAsItem.DropDownItems.Add(item);
                    }
                }
                // For example, a single stored default login and nothing else leaves the submenu
                // empty and hidden.
                mLogInAsItem.Visible = mLogInAsItem.DropDownItems.Count > 0;
            }

            mSetupItem.Enabled = mSetupDlg == null || mSetupDlg.RequestedPage == SettingsDialog.eRequestedPage.All;
        }

        /// <summary>
        /// Sets the icon and its localized tooltip for the mode and returns true. It returns false
        /// when the icon does not exist yet or setting it throws. Default covers any mode other
        /// than Offline and Online.
        /// </summary>
        private bool ChangeTrayIcon(TrayIconMode mode)
        {
            if (mNotifyIcon == null)
            {
                Logger.Log("Notify icon does not exist.", Logger.Verbosity.Info);
                return false;
            }
            Logger.Log($"Changing tray icon to {mode}", Logger.Verbosity.Info);
            try
            {
                switch (mode)
                {
                    case TrayIconMode.Offline:
                        mNotifyIcon.Icon = global::eToken.Properties.Resources.favicon_eToken_offline;
                        if (mResourceManager != null)
                        {
                            mNotifyIcon.Text = mResourceManager.GetString(StringPool.ReadString(33249));
                        }
                        break;
                    case TrayIconMode.Online:
                        mNotifyIcon.Icon = global::eToken.Properties.Resources.favicon_eToken_online;
                        if (mResourceManager != null)
                        {
                            mNotifyIcon.Text = mResourceManager.GetString(StringPool.ReadString(33228));
                        }
                        break;
                    default:
                        mNotifyIcon.Icon = global::eToken.Properties.Resources.favicon_eToken;
                        if (mResourceManager != null)
                        {
                            mNotifyIcon.Text = mResourceManager.GetString(StringPool.ReadString(6715));
                        }
                        break;
                }
                return true;
            }
            catch (Exception ex)
            {
                Logger.Log($"Changing tray icon to {mode} failed: {ex.Message}", Logger.Verbosity.Info);
                return false;
            }
        }
        #endregion

        #region LogOut timer
        /// <summary>
        /// Creates the timer on the first call and stops a running one. It always reloads Interval
        /// from ClientState.LogOutInterval in milliseconds. It starts again only when start is
        /// true, so passing false reconfigures the timer but leaves it stopped.
        /// </summary>
        public void StartStopLogOutTimer(bool start)
        {
            if (logOutTimer == null)
            {
                logOutTimer = new Timer();
                logOutTimer.Tick += LogOutTick;
            }
            else if (logOutTimer.Enabled)
            {
                logOutTimer.Stop();
            }

            logOutTimer.Interval = (int)ClientState.LogOutInterval;
            if (start)
            {
                Logger.Log($"Log out timer started. Interval set to {ClientState.LogOutInterval} in miliseconds (ms) = {(int)ClientState.LogOutInterval}", Logger.Verbosity.Info);
                logOutTimer.Start();
            }
        }

        /// <summary>
        /// Fires once per login: it logs out automatically, removing an OAuth login, and stops
        /// itself until LogOperationSuccessful starts it again.
        /// </summary>
        private void LogOutTick(Object sender, EventArgs e)
        {
            CloseDialogs();
            EndSession(true, true);
            logOutTimer.Stop();
        }
        #endregion

        #region Automatic import
        /// <summary>
        /// Reads the auto-import interval in minutes. -1 leaves ClientState.RetryCount at its
        /// default, 0 disables import, 1 is ignored and keeps the default, and any other value is
        /// used directly; for example, 15 makes the timer fire every 900000 ms.
        /// </summary>
        private void PopulateAutoImportSettings()
        {
            int autoImportInterval = Util.Registry_GetIntValue_Safe(eCallingApp.Signer, StringPool.ReadString(21910), out bool _);
            if (autoImportInterval != -1)
            {
                if (autoImportInterval == 0)
                {
                    Logger.Log("Automatic import of certificates is disabled in registry.", Logger.Verbosity.Info);
                    ClientState.RetryCount = 0;
                    return;
                }
                if (autoImportInterval == 1)
                {
                    Logger.Log($"Automatic import interval value {autoImportInterval} is ignored, using the default.", Logger.Verbosity.Info);
                    return;
                }
                Logger.Log($"Automatic import interval set to {autoImportInterval} minutes.", Logger.Verbosity.Info);
                ClientState.RetryCount = autoImportInterval;
            }
        }

        /// <summary>
        /// A RetryCount of 0 disables automatic import. The interval is computed only when the
        /// timer is created, so later changes to RetryCount do not reach an existing timer. The int
        /// product overflows for values above 35791.
        /// </summary>
        private void StartAutoImportTimer()
        {
            if (ClientState.RetryCount == 0)
            {
                Logger.Log("Automatic import of certificates is disabled.", Logger.Verbosity.Info);
                return;
            }
            if (updateTimer == null)
            {
                updateTimer = new Timer();
                updateTimer.Interval = ClientState.RetryCount * 60000;
                updateTimer.Tick += AutoImportTick;
            }
            updateTimer.Start();
        }

        private void StopAutoImportTimer()
        {
            if (updateTimer != null)
            {
                if (updateTimer.Enabled)
                {
                    updateTimer.Stop();
                }
            }
        }

        /// <summary>
        /// A busy client skips this tick but keeps the timer running, so the next attempt comes a
        /// full interval later. Otherwise the timer is stopped while the import runs.
        /// </summary>
        private void AutoImportTick(object sender, EventArgs e)
        {
            if (ClientState.HasActiveOperations)
            {
                Logger.Log("Automatic import postponed, another operation is running.", Logger.Verbosity.Info);
                return;
            }
            StopAutoImportTimer();
            RunAutoImport();
        }

        /// <summary>
        /// One worker is reused; a tick that finds it busy starts nothing.
        /// </summary>
        private void RunAutoImport()
        {
            if (updateWorker == null)
            {
                updateWorker = new BackgroundWorker();
                updateWorker.DoWork += ImportCertificatesInBackground;
                updateWorker.RunWorkerCompleted += AutoImportWorker_Completed;
            }
            if (!updateWorker.IsBusy)
            {
                updateWorker.RunWorkerAsync();
            }
        }

        /// <summary>
        /// Restarts the timer after every run, whether the import succeeded or returned early.
        /// </summary>
        private void AutoImportWorker_Completed(object sender, RunWorkerCompletedEventArgs e)
        {
            StartAutoImportTimer();
        }

        /// <summary>
        /// Static background import. It needs an HSM service and a logged-in current user. It lists
        /// the remote certificates, filters out those already imported or not Ok, and adds the rest
        /// to the system store. An empty retMsg counts as success and sets the logged-in flag, and
        /// any message clears it. A visible certificate list is refreshed with the full list.
        /// </summary>
        private static void ImportCertificatesInBackground(object sender, DoWorkEventArgs e)
        {
            Logger.Log("Start", Logger.Verbosity.Info);
            Logger.Indent(1);
            try
            {
                List<HSMCertificate> certList;
                if (ClientState.HsmService == null)
                {
                    Logger.Log("HSM service is not available, skipping automatic import.", Logger.Verbosity.Info);
                    return;
                }
                if (!ClientState.DomainResolvingPerformed)
                {
                    Logger.Log("User is not logged in, skipping automatic import.", Logger.Verbosity.Info);
                    return;
                }
                if (ClientState.CurrentUser == null)
                {
                    Logger.Log("No current user, skipping automatic import.", Logger.Verbosity.Info);
                    return;
                }

                ClientState.HsmService.ListCertsEx(string.Empty, null, out certList, false, out string retMsg);
                if (string.IsNullOrEmpty(retMsg))
                {
                    ClientState.DomainResolvingPerformed = true;
                    // The filter applies the storage strategy and both expiry rules; FindAll then
                    // keeps only certificates with status Ok that are not yet in the certificate
                    // store.
                    List<HSMCertificate> remoteCertsToImport = HSMWebServiceEx.FilterAlreadyImportedHSMCertificates(certList,
                        ClientState.CertStorageStrategy,
                        ClientState.ExpImportRule,
                        ClientState.ExpRemovalRule, null, out int _).FindAll(cert => cert.Status == HSMCertificate.CertStatus.Ok && !cert.InCertStore);

                    if (remoteCertsToImport.Count == 0)
                    {
                        Logger.Log("No certificates available", Logger.Verbosity.Info);

                        // With nothing to import, every listed certificate is disposed and the
                        // list emptied.
                        foreach (var cert in certList)
                            cert.Dispose();
                        certList.Clear();
                        return;
                    }

                    Logger.Log($"Prepared certificates: {remoteCertsToImport.Count}", Logger.Verbosity.Info);

                    var store = new SystemStore();
                    try
                    {
                        store.Open();
                        int added = 0;
                        // Read once per run and passed to every AddCert, so all certificates in
                        // one run use the same provider type.
                        int storeProviderType = Util.Registry_GetIntValue_Safe(eCallingApp.Signer, Constants.Registry.ValueNames.UserSet.STORE_PROVIDER_TYPE, out bool _);

                        foreach (var cert in remoteCertsToImport)
                        {
                            // Checked before each certificate, so a logout during the import stops
                            // it after the certificate in progress.
                            if (!ClientState.DomainResolvingPerformed)
                            {
                                Logger.Log("User has been logged out, import stopped.", Logger.Verbosity.Info);
                                break;
                            }

                            if (cert.Status == HSMCertificate.CertStatus.Ok)
                            {
                                try
                                {
                                    store.AddCert(cert, ClientState.CurrentUser?.FFAuth?.SelectedFFOrganization, storeProviderType);
                                    added++;
                                    Logger.Log("Added cert.alias: '" + cert.Alias + "'", Logger.Verbosity.Info);
                                }
                                catch (Exception ex)
                                {
                                    // A failure on one certificate is logged, and the loop moves
                                    // on to the next without counting it.
                                    Logger.Log("Store.AddCert exception: " + ex, Logger.Verbosity.Info);
                                }
                                continue;
                            }

                            Logger.Log($"Certificate with status {cert.Status} skipped: {cert.Alias}", Logger.Verbosity.Info);
                        }

                        Logger.Log($"{added} certificates added successfully", Logger.Verbosity.Info);

                        if (mCertsDlg != null)
                        {
                            if (mCertsDlg.Visible)
                            {
                                Logger.Log($"Calling certs list dialog refreshing...", Logger.Verbosity.Info);
                                // The dialog is refreshed on its own thread with the full list,
                                // not only the certificates just added.
                                mCertsDlg.Invoke(new MethodInvoker(() => mCertsDlg.PopulateList(certList)));
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.Log($"Exception : {ex}", Logger.Verbosity.Info);
                    }
                    finally
                    {
                        // Close runs even when Open or an AddCert threw.
                        store.Close();
                    }
                    return;
                }

                // A non-empty retMsg clears the logged-in flag, so later commands and menus treat
                // the user as logged out; the tray icon is not changed here.
                ClientState.DomainResolvingPerformed = false;
                Logger.Log("ListCerts returned an error: " + retMsg, Logger.Verbosity.Info);
            }
            finally
            {
                Logger.Unindent(1);
                Logger.Log("End", Logger.Verbosity.Info);
            }
        }
        #endregion

        #region Designer
        /// <summary>
        /// Disposes the designer container components1; MainForm_Load adds the tray icon and its
        /// strip to the separate components container.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components1 != null)
            {
                components1.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer setup. Names and resource keys come from the string pool. The window is a fixed
        /// tool window, kept out of the taskbar, that starts minimized, and the Load, FormClosing
        /// and FormClosed handlers are wired here.
        /// </summary>
        private void InitializeComponent()
        {
            this.components1 = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
            this.mContextMenu = new System.Windows.Forms.ContextMenuStrip(this.components1);
            this.aboutToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.certificatesListToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.exitToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.loginAsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.setupToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.logoutToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.mContextMenu.SuspendLayout();
            this.SuspendLayout();
            // 
            // mContextMenu
            // 
            resources.ApplyResources(this.mContextMenu, StringPool.ReadString(33345));
            this.mContextMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.aboutToolStripMenuItem,
            this.certificatesListToolStripMenuItem,
            this.exitToolStripMenuItem,
            this.loginAsToolStripMenuItem,
            this.setupToolStripMenuItem,
            this.logoutToolStripMenuItem});
            this.mContextMenu.Name = StringPool.ReadString(33345);
            // 
            // aboutToolStripMenuItem
            // 
            resources.ApplyResources(this.aboutToolStripMenuItem, StringPool.ReadString(6083));
            this.aboutToolStripMenuItem.Name = StringPool.ReadString(6083);
            // 
            // certificatesListToolStripMenuItem
            // 
            resources.ApplyResources(this.certificatesListToolStripMenuItem, StringPool.ReadString(28033));
            this.certificatesListToolStripMenuItem.Name = StringPool.ReadString(28033);
            // 
            // exitToolStripMenuItem
            // 
            resources.ApplyResources(this.exitToolStripMenuItem, StringPool.ReadString(28087));
            this.exitToolStripMenuItem.Name = StringPool.ReadString(28087);
            // 
            // loginAsToolStripMenuItem
            // 
            resources.ApplyResources(this.loginAsToolStripMenuItem, StringPool.ReadString(28016));
            this.loginAsToolStripMenuItem.Name = StringPool.ReadString(28016);
            // 
            // setupToolStripMenuItem
            // 
            resources.ApplyResources(this.setupToolStripMenuItem, StringPool.ReadString(6058));
            this.setupToolStripMenuItem.Name = StringPool.ReadString(6058);
            // 
            // logoutToolStripMenuItem
            // 
            resources.ApplyResources(this.logoutToolStripMenuItem, StringPool.ReadString(28066));
            this.logoutToolStripMenuItem.Name = StringPool.ReadString(28066);
            // 
            // MainForm
            // 
            resources.ApplyResources(this, StringPool.ReadString(232));
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.MaximizeBox = false;
            this.Name = StringPool.ReadString(33382);
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.WindowState = System.Windows.Forms.FormWindowState.Minimized;
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.MainForm_FormClosing);
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.MainForm_FormClosed);
            this.Load += new System.EventHandler(this.MainForm_Load);
            this.mContextMenu.ResumeLayout(false);
            this.ResumeLayout(false);
        }
        #endregion

        /// <summary>
        /// Default appears when no stored login exists at start-up. Offline appears after a logout
        /// or when stored logins exist, and Online after a successful login.
        /// </summary>
        private enum TrayIconMode
        {
            Default = 0,
            Offline = 1,
            Online = 2,
        }

        private delegate void LoginHandler(AppLogin sl, bool import, SuccessHandler onSuccess);

        /// <summary>
        /// Invoked with the login form's certificates when that form closes.
        /// </summary>
        private delegate void CertificateListHandler(List<HSMCertificate> certList);

        /// <summary>
        /// Invoked after a successful login, as the last step of LogOperationSuccessful.
        /// </summary>
        private delegate void SuccessHandler();
    }
}
