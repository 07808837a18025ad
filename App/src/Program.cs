/*
 * Starts the desktop client. It sets DPI awareness, logging and registry settings, copies settings
 * from a legacy key once, and reads the command-line arguments into shared ClientState. It then
 * counts running processes with the same executable name that belong to the current user. If this
 * is the only one, it either adjusts the start-with-Windows entry and exits (when launched by the
 * MSI path) or picks a UI culture and runs MainForm. Otherwise it sends an open command through a
 * pipe client to the instance already running. Unhandled exceptions go to the event log and the
 * logger, and exceptions caught in Main show a detailed message.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Resources;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Security;
using System.Threading;
using System.Windows.Forms;
using QuameLor.Core.ClassExtensions;
using Microsoft.Win32;

namespace App
{
	static class Program
	{
		private const int ShowMinimized = 2;

		private const int Restore = 9;

		[DllImport("user32.dll", EntryPoint = "SetProcessDPIAware")]
		private static extern bool SetProcessDPIAware();

		[DllImport("user32.dll", EntryPoint = "ShowWindowAsync")]
		private static extern int ShowWindowAsync(IntPtr windowHandle, int showCommand);

		/// <summary>
		/// Stays -1 if GetCurrentProcess yields null; that value then reaches InitLogging and the
		/// own-process marker in the process listing.
		/// </summary>
		private static int procId = -1;

		public static int ProcId
		{
			get
			{
				return procId;
			}
			private set
			{
				procId = value;
			}
		}

		[STAThread]
		private static void Main(string[] args)
		{
			string autoStartCommand = null;
			bool autoStartEnabled = false;
			try
			{
				bool checkAutoStart = false;
				bool enableAutoStart = false;
				// Registered before any other setup so that failures in the rest of startup still
				// reach the event log.
				AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(OnUnhandledException);
				// SetProcessDPIAware exists in user32 only from Windows Vista (major version 6)
				// onward, so older systems skip the call.
				if (Environment.OSVersion.Version.Major >= 6)
				{
					SetProcessDPIAware();
				}
				QuameLor.Core.Logging.EventLogConfig.SetSource(StringPool.ReadString(19949));
				// Set up well ahead of InitLogging further down, because MigrateLegacySettings
				// already logs before that point.
				QuameLor.Core.Logging.Logger.InitPreLogBuffer(QuameLor.Core.Logging.Logger.PreLogBufferOutputType.Both);
				QuameLor.Core.Util.Initialize(StringPool.ReadString(19986));
				QuameLor.Core.Util.SetCallingApp(QuameLor.Core.eCallingApp.eToken);
				QuameLor.Core.Common.APP_NAME_SHORT = (QuameLor.Core.Common.APP_NAME_LONG = StringPool.ReadString(20063));
				// The DWORD works as a one-time migration marker: an absent value reads as -1, so
				// migration runs and the value is then written as 1. MigrateLegacySettings catches
				// its own exceptions, so the marker is set even when copying failed.
				if ((int)QuameLor.Core.Util.Registry_GetValue_Safe(QuameLor.Core.Constants.Registry.Keys.User.ETOKEN, StringPool.ReadString(20076), -1) != 1)
				{
					MigrateLegacySettings();
					QuameLor.Core.Util.Registry_SetValue_Safe(QuameLor.Core.Constants.Registry.Keys.User.ETOKEN, StringPool.ReadString(20076), 1, RegistryValueKind.DWord);
				}
				// Loaded after the migration so that copied values are the ones read.
				QuameLor.Core.RegistrySettings.Load();
				try
				{
					// If the version lookup throws, AppVersion keeps its earlier value, and the
					// user agent below is built from that.
					QuameLor.Core.Common.AppVersion = QuameLor.Core.Util.GetVersionString(System.Reflection.Assembly.GetExecutingAssembly().GetName().Version);
				}
				catch (Exception)
				{
				}
				QuameLor.Core.Common.AppUserAgent = StringPool.ReadString(20121) + QuameLor.Core.Common.AppVersion;
				string currentUser = null;
				Process curProccess = Process.GetCurrentProcess();
				if (curProccess != null)
				{
					ProcId = curProccess.Id;
					currentUser = curProccess.GetUser();
				}
				QuameLor.Core.Logging.Logger.InitLogging(StringPool.ReadString(7246), ProcId);
				QuameLor.Core.Logging.Logger.Log(StringPool.ReadString(20136) + QuameLor.Core.Common.APP_NAME_SHORT + StringPool.ReadString(260) + QuameLor.Core.Common.AppVersion + StringPool.ReadString(20155) + Application.ExecutablePath + StringPool.ReadString(17594));
				LoginVault.MigrateLegacyLogins();
				// args[0] selects who launched the process, compared case-insensitively; if it
				// matches none of the words, StartedBy keeps whatever value it already had.
				if (args != null && args.Length > 0)
				{
					QuameLor.Core.Logging.Logger.Log(StringPool.ReadString(20170) + string.Join(StringPool.ReadString(7300), args));
					if (args[0].Equals(StringPool.ReadString(20195), StringComparison.OrdinalIgnoreCase))
					{
						ClientState.StartedBy = ClientState.StartingAssembly.Signer;
					}
					else if (args[0].Equals(StringPool.ReadString(20210), StringComparison.OrdinalIgnoreCase))
					{
						ClientState.StartedBy = ClientState.StartingAssembly.KSP;
					}
					else if (args[0].Equals(StringPool.ReadString(20225), StringComparison.OrdinalIgnoreCase))
					{
						ClientState.StartedBy = ClientState.StartingAssembly.CSP;
					}
					else if (args[0].Equals(StringPool.ReadString(20240), StringComparison.OrdinalIgnoreCase))
					{
						ClientState.StartedBy = ClientState.StartingAssembly.AutoStart;
					}
					else if (args[0].Equals(StringPool.ReadString(20261), StringComparison.OrdinalIgnoreCase))
					{
						ClientState.StartedBy = ClientState.StartingAssembly.MSI;
					}
					else if (args[0].StartsWith(StringPool.ReadString(7303)))
					{
						ClientState.StartedBy = ClientState.StartingAssembly.Unknown;
					}
					// The scan skips args[0] unless StartedBy is Unknown. For example, args of
					// [launcher word, flag] check only the flag, while a first argument with the
					// Unknown prefix is itself checked as a flag. Unrecognized arguments are
					// ignored, and repeats only set the same field again.
					for (int i = ((ClientState.StartedBy == ClientState.StartingAssembly.Unknown) ? 0 : 1); i < args.Length; i++)
					{
						if (StringPool.ReadString(20270).EqualsIgnoreCase(args[i]))
						{
							ClientState.IsLoggedIn = true;
						}
						else if (StringPool.ReadString(20275).EqualsIgnoreCase(args[i]))
						{
							ClientState.IsRemovalEnabled = true;
						}
						else if (StringPool.ReadString(20292).EqualsIgnoreCase(args[i]))
						{
							checkAutoStart = true;
						}
						else if (StringPool.ReadString(20325).EqualsIgnoreCase(args[i]))
						{
							enableAutoStart = true;
						}
					}
				}
				QuameLor.Core.Logging.Logger.Log(StringPool.ReadString(20358) + ClientState.StartedBy);
				string fileNameWithoutExt = Path.GetFileNameWithoutExtension(Application.ExecutablePath);
				// Matching uses the executable name without extension, so the list includes this
				// process itself.
				Process[] processes = Process.GetProcessesByName(fileNameWithoutExt);
				List<Process> userProcesses = new List<Process>();
				QuameLor.Core.Logging.Logger.Log(string.Format(StringPool.ReadString(20383), processes.Length, fileNameWithoutExt));
				for (int j = 0; j < processes.Length; j++)
				{
					string processUser = processes[j].GetUser();
					string str = ((ProcId == processes[j].Id) ? StringPool.ReadString(20466) : "");
					QuameLor.Core.Logging.Logger.Log(string.Format(StringPool.ReadString(20497), processes[j].Id, processUser, str));
					// Processes whose owner cannot be read (null) are left out, as are those of
					// other users.
					if (processUser != null && processUser.EqualsIgnoreCase(currentUser))
					{
						userProcesses.Add(processes[j]);
					}
				}
				// Because this process is counted, a count of 0 or 1 means no other instance runs
				// for this user.
				if (userProcesses.Count <= 1)
				{
					// An MSI launch never shows UI. It only maintains the start-with-Windows entry
					// and then exits. enableAutoStart wins over checkAutoStart when both flags are
					// given.
					if (ClientState.StartedBy == ClientState.StartingAssembly.MSI)
					{
						if (enableAutoStart)
						{
							QuameLor.Core.Logging.Logger.Log(StringPool.ReadString(20548));
							try
							{
								QuameLor.Core.RegistrySettings.SetETokenStartWithWindows(true, true, null);
							}
							catch (Exception ex)
							{
								QuameLor.Core.Logging.Logger.Log(StringPool.ReadString(20635) + ex.ToString());
							}
						}
						else if (checkAutoStart)
						{
							QuameLor.Core.Logging.Logger.Log(StringPool.ReadString(20744));
							if (QuameLor.Core.RegistrySettings.GetETokenStartWithWindows(out autoStartCommand, out autoStartEnabled))
							{
								if (autoStartCommand == null)
								{
									QuameLor.Core.Logging.Logger.Log(StringPool.ReadString(20815));
								}
								else if (!autoStartCommand.Contains(StringPool.ReadString(20240)))
								{
									QuameLor.Core.Logging.Logger.Log(StringPool.ReadString(20888));
									try
									{
										QuameLor.Core.RegistrySettings.SetETokenStartWithWindows(true, true, null);
									}
									catch (Exception ex)
									{
										QuameLor.Core.Logging.Logger.Log(string.Format(StringPool.ReadString(20959), ex));
									}
								}
								else
								{
									QuameLor.Core.Logging.Logger.Log(StringPool.ReadString(21072));
								}
							}
							else
							{
								QuameLor.Core.Logging.Logger.Log(StringPool.ReadString(21153) + autoStartCommand + StringPool.ReadString(4075));
							}
						}
						QuameLor.Core.Logging.Logger.Log(StringPool.ReadString(21196));
						// Exit ends the process here, so nothing after this point runs on the MSI
						// path.
						Environment.Exit(0);
						return;
					}
					Application.EnableVisualStyles();
					Application.SetCompatibleTextRenderingDefault(defaultValue: false);
					// Both cultures start as the current UI culture. A forced registry language
					// takes priority, then the saved Language setting. An invalid culture name is
					// caught and logged, which leaves these defaults in place.
					ClientState.FormatCulture = (ClientState.UiCulture = CultureInfo.CurrentUICulture);
					if (!ApplyForcedUiLanguage() && !string.IsNullOrEmpty(eToken.Properties.Settings.Default.Language))
					{
						try
						{
							CultureInfo cultureInfo = new CultureInfo(eToken.Properties.Settings.Default.Language);
							Thread.CurrentThread.CurrentUICulture = cultureInfo;
							Thread.CurrentThread.CurrentCulture = cultureInfo;
							ClientState.FormatCulture = cultureInfo;
						}
						catch (Exception ex)
						{
							QuameLor.Core.Logging.Logger.Log(string.Format(StringPool.ReadString(19443), ex));
						}
					}
					// Blocks until the main form closes; the full argument array is passed on to
					// the form.
					Application.Run(new MainForm(args));
				}
				else
				{
					// Another instance already runs for this user, so this process only asks it to
					// open and then returns from Main. Pipe errors are logged, not shown.
					QuameLor.Core.Logging.Logger.Log(StringPool.ReadString(21227));
					try
					{
						using (QuameLor.Core.eToken.eTokenCommunicationPipeClient eTokenCommunicationPipeClient = new QuameLor.Core.eToken.eTokenCommunicationPipeClient())
						{
							eTokenCommunicationPipeClient.SendOpenCommand();
						}
					}
					catch (Exception ex)
					{
						QuameLor.Core.Logging.Logger.Log(string.Format(StringPool.ReadString(21318), ex));
					}
					QuameLor.Core.Logging.Logger.Log(StringPool.ReadString(21401));
				}
			}
			catch (Exception ex)
			{
				// Last-resort handler for anything thrown during startup or while the form runs;
				// the message has no owner window.
				QuameLor.Core.Util.InvokeDetailedMessage(null, string.Format(eToken.Properties.Resources.Error_RuntimeException, ex.Message), QuameLor.Core.Properties.Resources.Error, ex.ToString());
			}
		}

		/// <summary>
		/// Copies a fixed set of ten values from a legacy HKCU key into the current settings key,
		/// and creates the target key if it does not exist. A missing legacy key ends the method
		/// early. Every error is logged rather than rethrown, so Main goes on and sets the
		/// migration marker. The legacy key is disposed by the using block, and the target key is
		/// closed in finally on every path.
		/// </summary>
		private static void MigrateLegacySettings()
		{
			RegistryKey registryKey = null;
			QuameLor.Core.Logging.Logger.Log(StringPool.ReadString(21450));
			QuameLor.Core.Logging.Logger.Indent();
			try
			{
				using (RegistryKey legacyKey = Registry.CurrentUser.OpenSubKey(StringPool.ReadString(21503)))
				{
					if (legacyKey == null)
					{
						QuameLor.Core.Logging.Logger.Log(StringPool.ReadString(21568));
						return;
					}
					registryKey = Registry.CurrentUser.OpenSubKey(StringPool.ReadString(8472), writable: true);
					if (registryKey == null)
					{
						registryKey = Registry.CurrentUser.CreateSubKey(StringPool.ReadString(8472), RegistryKeyPermissionCheck.ReadWriteSubTree);
					}
					// Raising here sends the failure to the catch below, which logs it instead of
					// copying into a missing key.
					if (registryKey == null)
					{
						throw new Exception(StringPool.ReadString(21700));
					}
					QuameLor.Core.Util.Registry_CopyValue_Safe(legacyKey, StringPool.ReadString(21823), RegistryValueKind.DWord, registryKey);
					QuameLor.Core.Util.Registry_CopyValue_Safe(legacyKey, StringPool.ReadString(21866), RegistryValueKind.DWord, registryKey);
					QuameLor.Core.Util.Registry_CopyValue_Safe(legacyKey, StringPool.ReadString(8356), RegistryValueKind.String, registryKey);
					QuameLor.Core.Util.Registry_CopyValue_Safe(legacyKey, StringPool.ReadString(21885), RegistryValueKind.DWord, registryKey);
					QuameLor.Core.Util.Registry_CopyValue_Safe(legacyKey, StringPool.ReadString(3093), RegistryValueKind.DWord, registryKey);
					QuameLor.Core.Util.Registry_CopyValue_Safe(legacyKey, StringPool.ReadString(8527), RegistryValueKind.DWord, registryKey);
					QuameLor.Core.Util.Registry_CopyValue_Safe(legacyKey, StringPool.ReadString(8631), RegistryValueKind.DWord, registryKey);
					QuameLor.Core.Util.Registry_CopyValue_Safe(legacyKey, StringPool.ReadString(8977), RegistryValueKind.DWord, registryKey);
					QuameLor.Core.Util.Registry_CopyValue_Safe(legacyKey, StringPool.ReadString(9006), RegistryValueKind.DWord, registryKey);
					QuameLor.Core.Util.Registry_CopyValue_Safe(legacyKey, StringPool.ReadString(21910), RegistryValueKind.DWord, registryKey);
					QuameLor.Core.Logging.Logger.Log(StringPool.ReadString(21939));
				}
			}
			catch (Exception ex)
			{
				QuameLor.Core.Logging.Logger.Log(string.Format(StringPool.ReadString(19443), ex));
			}
			finally
			{
				registryKey?.Close();
				QuameLor.Core.Logging.Logger.Unindent();
				QuameLor.Core.Logging.Logger.Log(StringPool.ReadString(21952));
			}
		}

		/// <summary>
		/// Applies a language forced through the registry. It returns true when a forced value
		/// exists and either matches the current UI language or yields a valid culture; then Main
		/// skips the saved Language setting. It returns false when no value is set or the culture
		/// name is invalid, and Main falls back to the saved setting.
		/// </summary>
		private static bool ApplyForcedUiLanguage()
		{
			QuameLor.Core.Logging.Logger.Log(StringPool.ReadString(22001));
			QuameLor.Core.Logging.Logger.Indent();
			try
			{
				string forceUILangValue = QuameLor.Core.RegistrySettings.GetForceUILangValue(QuameLor.Core.eCallingApp.eToken);
				if (forceUILangValue == null)
				{
					return false;
				}
				string twoLetterISOLanguageName = Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName;
				// The comparison is against the two-letter name of CurrentUICulture, so a value such
				// as "de" matches "de-AT" and nothing is changed.
				if (forceUILangValue.Equals(twoLetterISOLanguageName, StringComparison.OrdinalIgnoreCase))
				{
					QuameLor.Core.Logging.Logger.Log(StringPool.ReadString(22072));
					return true;
				}
				try
				{
					// An invalid name throws here, before either thread culture changes, so the
					// cultures stay untouched on the false path.
					CultureInfo cultureInfo = new CultureInfo(forceUILangValue);
					Thread.CurrentThread.CurrentUICulture = cultureInfo;
					Thread.CurrentThread.CurrentCulture = cultureInfo;
					QuameLor.Core.Logging.Logger.Log(StringPool.ReadString(22153) + forceUILangValue);
					try
					{
						ResourceManager resourceManager = new ResourceManager(typeof(eToken.Properties.Resources));
						// tryParents false checks for resources of this exact culture only.
						// FormatCulture follows the forced culture only when such resources exist,
						// yet the method still returns true when they are absent.
						if (resourceManager.GetResourceSet(Thread.CurrentThread.CurrentUICulture, createIfNotExists: true, tryParents: false) == null)
						{
							QuameLor.Core.Logging.Logger.Log(StringPool.ReadString(22210));
						}
						else
						{
							ClientState.FormatCulture = cultureInfo;
						}
						// Frees the resource sets loaded only for this check; errors in the check
						// itself are ignored and do not change the result.
						resourceManager.ReleaseAllResources();
					}
					catch (Exception)
					{
					}
					return true;
				}
				catch (Exception ex)
				{
					QuameLor.Core.Logging.Logger.Log(StringPool.ReadString(22352) + ex.ToString());
					return false;
				}
			}
			finally
			{
				QuameLor.Core.Logging.Logger.Unindent();
				QuameLor.Core.Logging.Logger.Log(StringPool.ReadString(22425));
			}
		}

		/// <summary>
		/// HandleProcessCorruptedStateExceptions lets this handler also run for corrupted-state
		/// exceptions such as access violations, which .NET Framework would otherwise not deliver
		/// to managed handlers.
		/// </summary>
		[HandleProcessCorruptedStateExceptions]
		[SecurityCritical]
		private static void OnUnhandledException(object sender, UnhandledExceptionEventArgs e)
		{
			Exception ex = (Exception)e.ExceptionObject;
			QuameLor.Core.Logging.EventLogger.LogUnhandledException(ex);
			string str = StringPool.ReadString(22492);
			// When the exception object is null, a fixed fallback text is logged in its place.
			object obj = ex?.ToString();
			if (obj == null)
			{
				obj = StringPool.ReadString(22547);
			}
			QuameLor.Core.Logging.Logger.Log(str + (string)obj);
		}
	}
}
