/*
 * Confirms a certificate choice in the dialog and, through an obsolete background worker, lists
 * candidate certificates from the Windows store. A double-click or the OK button runs a series of
 * guards on the selected list item and copies the timestamp, reason and locality choices into
 * properties. It then resolves `selectedCert` from the signing profile, a native HSM entry or a
 * local store entry, and fills `chainStorage` with that certificate and its chain. For some
 * hardware certificates it starts a UI timer that repeatedly looks up PKCS#11 information. The
 * dialog closes with OK unless a guard returns early or an exception is caught. `selectedCert`,
 * `chainStorage`, `mCertStorage` and `m_timer` are shared by these methods.
 */
using QuameLor.Core.HSMService;
using Exception = System.Exception;
using QuameLor.Core.Logging;
using System;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using SBCustomCertStorage;
using SBX509;

namespace QuameLor.Core
{
	public partial class CertDlg : FormWithWait
	{
		/// <summary>
		/// Every failing guard shows a message and returns with the dialog still open, and so does
		/// any exception caught below; only a full pass reaches the OK close at the end.
		/// </summary>
		private void listView1_MouseDoubleClick(object sender, EventArgs e)
		{
			try
			{
				// With nothing selected, for example after a double-click on empty space, the
				// handler returns silently.
				if (certificatesListView.SelectedIndices == null || certificatesListView.SelectedIndices.Count == 0)
					return;
				ListViewItem item = certificatesListView.SelectedItems[0];
                
                // The Tag holds the certificate object for the row, so without it there is nothing
                // to sign with.
                if (item == null || item.Tag == null)
				{
					Logger.Log(Properties.Resources.Error_CertDlg_EmptyTag_Log, Logger.Verbosity.DEFAULT);
					DialogResult mb2 = Util.ShowMessage(this,
						Properties.Resources.Error_CertDlg_EmptyTag,
						Properties.Resources.Error,
						MessageBoxButtons.OK, MessageBoxIcon.Error);
					return;
				}
				Logger.Log(
					$"CertDlg.listView1_MouseDoubleClick: Select Certificate {item.Text}", 
					Logger.Verbosity.DEFAULT);
				// A PKCS11CertInfo2 tag marks a native HSM entry, and these are refused while the
				// visible-signature option is checked.
				if (item.Tag is PKCS11CertInfo2 && _visSigEnableCheckBox.Checked)
				{
					Logger.Log(Properties.Resources.Warning_VisualizationNotAvailableForSelectedCertificate_Log, Logger.Verbosity.DEFAULT);
					DialogResult mb = Util.ShowMessage(this, 
						Properties.Resources.Warning_VisualizationNotAvailableForSelectedCertificate,
						Properties.Resources.Warning,
						MessageBoxButtons.OK, MessageBoxIcon.Warning);
					return;
				}
				// When native HSM is enabled, the row's foreground colour serves as the
				// availability marker, so rows drawn in the unavailable colour are refused.
				if (nativeHsmEnabled && item.ForeColor == Constants.Colors.LVI_UNAVAILABLE)
				{
					DialogResult mb = Util.ShowMessage(this, 
						Properties.Resources.Warning_CertificateNotAvailableForCurrentAction,
						Properties.Resources.Warning,
						MessageBoxButtons.OK, MessageBoxIcon.Warning);
					return;
				}

				// support of the offline mode

				if (timeStampCheckBox.Checked && Common.SpecMode == SpecialMode.KB)
				{
					// In KB mode a timestamp needs a connection, so offline use is blocked before
					// any choice is stored.
					if (Common.Connection.IsOffline)
					{
						Util.DisplayNotConnectedWarning(this);
						return;
					}
				};

				UseTimeStamp = timeStampCheckBox.Checked;
			

				// if the selected predefined text, take it
				if (Options.ReasonCombo.PresetText != null)
				{
							
					// A preset text always wins and is also written back into the combo box.
					Reason = reasonsCombo.Text = Options.ReasonCombo.PresetText;

				}
					// if the selected custom text, take it
				else if (reasonsCombo.SelectedIndex == 1 && m_useReasonCustom)
				{
					// Index 1 counts as the custom entry only when `m_useReasonCustom` is set;
					// otherwise index 1 falls through to the next branch and is taken as a
					// predefined text.
					Reason = CertDlg.CustomReason;
				}
					// if selected a predefined text (not first option i.e. "Choose a reason")
				else if (reasonsCombo.SelectedIndex > 0)
				{
					// Index 0 is the placeholder entry, so only indices above 0 give a reason.
					Reason = (string) reasonsCombo.SelectedItem;
				}
					// otherwise, no text selected, so it's null, which means no text selected
				else
				{
					Reason = null;
				}

				

				Locality = localityTextBox.Text;

				// With locked settings the profile's certificate is used whatever row was clicked,
				// and `CertificateProcessing` is not called; a null profile leaves `selectedCert`
				// null.
				if (_settingsLocked)
				{
					selectedCert = profile?.Certificate;
				}
				else
				{
					if (item.Tag is PKCS11CertInfo2)
					{
						PKCS11CertInfo2 info = item.Tag as PKCS11CertInfo2;
						// `chainStorage` is reset, so afterwards it holds only this certificate,
						// and the alias is attached to the entry at index 0 of that storage.
						selectedCert = Core.HSM.HSMWebServiceEx.GetTElX509Certificate(info);
						if (chainStorage == null)
							chainStorage = new TElMemoryCertStorage();
						else
							chainStorage.Clear();
						chainStorage.Add(selectedCert, true);
						ClassExtensions.TElX509CertificateExtension.SetNativeHSMAlias(chainStorage.Certificates[0], info.Alias);
					}
					else
					{
						Logger.Log(Properties.Resources.CertDlg_ItemTagIsTElX509Certificate, Logger.Verbosity.DEFAULT);
						// Any other tag is cast to `TElX509Certificate`; a different type throws
						// here and ends in the catch block below.
						selectedCert = (TElX509Certificate) item.Tag;

						BuildChainForLocalCertificate(selectedCert);
						

							// The origin check runs only when reading the skip setting returns
							// false. eToken certificates are only logged, while other hardware
							// certificates start the lookup timer with 5 attempts every 2,000 ms,
							// which returns at once without waiting.
							if (!RegistrySettings.DocumentSignatures.GetSkipCertOriginCheck(out bool skip))
							{
								if (ClassExtensions.TElX509CertificateExtension.IsFromEToken(selectedCert))
								{
									Logger.Log(Properties.Resources.CertNotAvailableRegularToken_Log, Logger.Verbosity.DEFAULT);
								}
								else if (ClassExtensions.TElX509CertificateExtension.IsOnHardware(selectedCert, out skip))
								{
									Logger.Log(Properties.Resources.CertNotAvailableGenericHardwareStorage_Log, Logger.Verbosity.DEFAULT);

									WindowsElevationPrompt(5, 2_000);
								}
							}
							else
							{
								Logger.Log(Properties.Resources.SkipCertOriginCheck_Log, Logger.Verbosity.DEFAULT);
							}
						
					}
					// A false result has already shown its own message, so the dialog simply stays
					// open.
					if (!this.CertificateProcessing())
						return;
				}
			}
			catch (Exception exc)
			{
				Logger.Log(Properties.Resources.CertDlg_ExceptionInMouseDoubleClick + "\r\n" + exc, Logger.Verbosity.DEFAULT);
				DialogResult mb = new DetailedMessageDlg(
					Properties.Resources.Error_CertificateProcessing,
					Util.CreateMsgBoxTitle(Properties.Resources.Error),
					exc.ToString(),
					DetailedMessageDlg.DMButtons.OK,
					MessageBoxIcon.Error).ShowDialog(this);
				return;
			}

            // Reached after every path that does not return early, so the flag is set and the
            // dialog closes with OK.
            myClosing = true;

			this.DialogResult = DialogResult.OK;

			this.Close();
		}

		/// <summary>
		/// Polls for hardware information on `selectedCert` with a Windows Forms timer. With 5
		/// retries at 2,000 ms, the ticks at 2, 4, 6, 8 and 10 s make five lookups and the sixth
		/// tick stops the timer. A found certificate is only logged and does not stop the polling.
		/// The handler is attached only when the timer is first created, so its `retries` and
		/// `running` variables come from that first call, and later calls only change the interval
		/// and restart the timer.
		/// </summary>
		private void WindowsElevationPrompt(int retries = 3, int interval = 1_000)
		{
			bool running = false;

			if (this.m_timer == null)
			{
				PKCS11CertInfo2 foundCert = null;

				this.m_timer = new System.Windows.Forms.Timer();
				this.m_timer.Tick += new EventHandler((sender, e) =>
				{
					// A tick that arrives while the previous one is still running is skipped.
					if (running)
						return;

					running = true;
					try
					{
						if (retries <= 0)
						{
							StopTimer();
							return;
						}

						// The count is decreased before the lookup, so with 5 retries the log
						// shows 4, 3, 2, 1 and 0.
						retries--;

						Logger.Log(
							$"hardware certificate check, remaining attempts {retries}", Logger.Verbosity.DEFAULT);

						foundCert = HSM.PKCS11CertLib.GetCertInfo(selectedCert);

						if (foundCert != null)
						{
							Logger.Log(
								$"found hardware cert", Logger.Verbosity.DEFAULT);
						}
						else
						{
							Logger.Log(
								$"not found cert", Logger.Verbosity.DEFAULT);
						}
					}
					finally
					{
						running = false;
					}
				});
			}
			else
			{
				StopTimer();
			}

			this.m_timer.Interval = interval;

			Logger.Log("signing profile started", Logger.Verbosity.DEFAULT);

			this.m_timer.Start();
		}

		/// <summary>
		/// Only stops the timer; it is kept for reuse and not disposed.
		/// </summary>
		private void StopTimer()
		{
			if (m_timer != null && m_timer.Enabled)
			{
				m_timer.Stop();
			}
		}

		/// <summary>
		/// Logs the chosen certificate and options, then checks the key length. Returns false after
		/// an error message when `selectedCert` is null, or when the option is on and the
		/// comparison, which receives this form, fails.
		/// </summary>
		private bool CertificateProcessing()
		{
			if (selectedCert == null)
			{
				Logger.Log("CertificateProcessing: selected certificate is null.", Logger.Verbosity.DEFAULT);
				DialogResult mb = Util.ShowMessage(this,
					Properties.Resources.Error_SelectedCertNull,
					Util.CreateMsgBoxTitle(Properties.Resources.Error),
					MessageBoxButtons.OK, MessageBoxIcon.Error);
				return false;
			}

			// Native HSM entries are logged without the private-key and crypto-provider fields.
			if (ClassExtensions.TElX509CertificateExtension.IsFromNativeHSM(selectedCert))
			{
				Logger.Log("Selected native HSM certificate: " +
					ClassExtensions.TElX509CertificateExtension.GetCertDisplayName(selectedCert, 1, CertDisplayNameOptions.CommonNameAndOrg) +
					", common name: " +
					ClassExtensions.TElX509CertificateExtension.GetCertDisplayName(selectedCert, 2, CertDisplayNameOptions.CommonName) +
					", valid to: " + selectedCert.ValidTo.ToShortDateString() +
					", serial number: " + BitConverter.ToString(selectedCert.SerialNumber) +
					", ID: " + ClassExtensions.TElX509CertificateExtension.CreateCertificateID(selectedCert),
					Logger.Verbosity.DEFAULT);
			}
			else
			{
				Logger.Log(string.Format(
					"Selected certificate: {0}, common name: {1}, valid to: {2}, serial number: {3}, has private key: {4}, ID: {5}, crypto provider: {6}",
					ClassExtensions.TElX509CertificateExtension.GetCertDisplayName(selectedCert, 1, CertDisplayNameOptions.CommonNameAndOrg),
					ClassExtensions.TElX509CertificateExtension.GetCertDisplayName(selectedCert, 2, CertDisplayNameOptions.CommonName),
					selectedCert.ValidTo.ToShortDateString(),
					BitConverter.ToString(selectedCert.SerialNumber),
					selectedCert.PrivateKeyExists,
					ClassExtensions.TElX509CertificateExtension.CreateCertificateID(selectedCert),
					Util.StringValueOrNullStr(ClassExtensions.TElX509CertificateExtension.GetCryptoProviderName(selectedCert))),
					Logger.Verbosity.DEFAULT);
			}

			Logger.Log(string.Format("Use timestamp: {0}", UseTimeStamp), Logger.Verbosity.DEFAULT);
			Logger.Log("Reason: " + (Reason == null ? "<none>" : "'" + Reason + "'"), Logger.Verbosity.DEFAULT);
			Logger.Log("Locality: '" + Util.StringOrEmpty(Locality) + "'", Logger.Verbosity.DEFAULT);

			if (Options.CompareSigningCertKeyLengthWithRegistry)
			{
				if (!ClassExtensions.TElX509CertificateExtension.CompareKeyLengthWithRegistry(selectedCert, true, this, out int keyLength))
					return false;
			}

			return true;
		}

		/// <summary>
		/// Clears `chainStorage`, adds the certificate, then adds each certificate of the chain
		/// built from the Windows store that is not already present. A null certificate leaves the
		/// storage empty. The finally block keeps the logger indentation balanced on every exit.
		/// </summary>
		public void BuildChainForLocalCertificate(TElX509Certificate certificate)
		{
			Logger.Indent(1);
			Logger.Log("Building certificate chain for " + (certificate != null
					? ClassExtensions.TElX509CertificateExtension.GetCertDisplayName(certificate,
						1, CertDisplayNameOptions.CommonNameAndOrg)
					: ("Unknown")) + " is initiated...", Logger.Verbosity.DEFAULT);

			try
			{
				if (chainStorage == null)
					chainStorage = new TElMemoryCertStorage();
				else
					chainStorage.Clear();
				if (certificate == null)
				{ 
					Logger.Log("Build chain aborted since certificate is null.", Logger.Verbosity.DEFAULT);
					return;
				}
				// if client dialog does choose cert, don't add it to chainstorage, will add it afterwards
				chainStorage.Add(certificate, !(Options.Configuration == CertDlgOptions.DialogConfiguration.ChooseCert));
				Logger.Log("Processing content of LocalUser;My system store to build certificate chain...", Logger.Verbosity.DEFAULT);
		
				// The store is created lazily and reused by later calls; the background worker
				// also assigns it.
				if (mCertStorage == null)
					this.mCertStorage = CreateWinCertStorage(true, true, true);
				TElX509CertificateChain chain = mCertStorage.BuildChain(certificate);
				// The Contains check prevents duplicates, so if the built chain includes the
				// certificate itself, that entry is skipped.
				for (int i = 0; i < chain.Count; i++)
				{
					TElX509Certificate cert = chain.Certificates[i];
					if (cert == null)
					{
						Logger.Log("Skipping NULL certificate.", Logger.Verbosity.DEFAULT);
					}
					else if (chainStorage.Contains(cert))
					{
						Logger.Log($"Skipping certificate by index{i}, as it is already within the chain.", Logger.Verbosity.DEFAULT);
					}
					else
					{
						Logger.Log($"Add certificate by index{i}, to the chain." +
							$"by subject name {cert.SubjectName.CommonName}, " +
							$"by issuer name {cert.IssuerName.CommonName}, " +
							$"by serial number {BitConverter.ToString(cert.SerialNumber)}, " +
							$"by valid to {cert.ValidTo}", Logger.Verbosity.DEFAULT);
						chainStorage.Add(cert, !(Options.Configuration == CertDlgOptions.DialogConfiguration.ChooseCert));
					}
				}
			}
			finally
			{
				Logger.Log("Build of certificate chain hase finished.", Logger.Verbosity.DEFAULT);
				Logger.Unindent(1);
			}
		}

        private void buttonOK_Click(object sender, EventArgs e)
        {
            // The OK button runs exactly the same path as a double-click.
            listView1_MouseDoubleClick(sender, e);
        }

        [Obsolete]
        private void backgroundWorker1_DoWork(object sender, DoWorkEventArgs e)
		{
			// Runs off the UI thread, so list items are only collected here and handed back
			// through `e.Result` for the completion handler to add.
			ArrayList itemsToAdd = new ArrayList();

			neSelectableCerts = 0;
			neQscd = 0;

			mCertStorage = CreateWinCertStorage(true, true, true);

			Logger.Log($"backgroundWorker1_DoWork: WinCertStore contains {mCertStorage.Count} certificates" + (Options.ShowValidCertificatesOnly ? (", which are enumerated until an unsuitable certificate is discovered.") : ("")), Logger.Verbosity.DEFAULT);

			if (mCertStorage.Count > 0)
			{
				TElX509Certificate cert = null;
				bool completeCertsListingInWinCertStorage = false;

				// Each certificate has its own try block, so one that throws is logged and the
				// loop moves on to the next.
				for (int i = 0; i < mCertStorage.Count; i++)
				{
					try
					{
						cert = mCertStorage.Certificates[i];
						if (cert == null)
						{
							Logger.Log($"WinCertStore.Certificates[{i}] -> SKIP NULL", Logger.Verbosity.DEFAULT);
							continue;
						}

						bool isQSCD = false;
						bool isOnHardware = false;

						// `IsSuitableCertificate` may replace `cert` through `ref`. An unsuitable
						// certificate is counted in `neSelectableCerts` only when the out flag
						// comes back true.
						if (!IsSuitableCertificate(
							ref cert,
							fasCertificateFilter,
							webApiCertificateFilter,
							Options.CertType,
							Options.CertSuitabilityOptions,
							out completeCertsListingInWinCertStorage))
						{
							if (completeCertsListingInWinCertStorage)
							{
								neSelectableCerts++;
							}
							continue;
						}

						ListViewItem item = new ListViewItem(new string[] {
							ClassExtensions.TElX509CertificateExtension.GetCertDisplayName(cert, 1, CertDisplayNameOptions.CommonNameAndOrg),
							ClassExtensions.TElX509CertificateExtension.GetCertDisplayName(cert, 2, CertDisplayNameOptions.CommonName),
							cert.ValidFrom.ToLocalTime().ToShortDateString(),
							cert.ValidTo.ToLocalTime().ToShortDateString(),
							cert.GetFriendlyName(),
							""
						});
						item.Tag = cert;
						itemsToAdd.Add(item);

						// QSCD is tested first and hardware only otherwise, so each item is
						// counted in at most one of the two counters.
						if (ClassExtensions.TElX509CertificateExtension.IsQualifiedOnQSCD(cert))
						{
							item.ForeColor = Constants.Colors.LVI_QSCD;
							neQscd++;
							isQSCD = true;
						}
						else if (ClassExtensions.TElX509CertificateExtension.IsOnHardware(cert, out _))
						{
							item.ForeColor = Constants.Colors.LVI_NONQSCD;
							neNonqscd++;
							isOnHardware = true;
						}

						bool digitalSignature = false;
						if (cert?.Extensions != null && cert.Extensions.KeyUsage != null)
						{
							digitalSignature = cert.Extensions.KeyUsage.DigitalSignature;
						}

						Logger.Log(
							$"Processed certificate: " +
							$"subject CN='{cert.SubjectName.CommonName}'" +
							$", subject Display Name='{ClassExtensions.TElX509CertificateExtension.GetCertDisplayName(cert, 2, CertDisplayNameOptions.CommonName)}'" +
							$", valid to={cert.ValidTo.ToLocalTime().ToShortDateString()}" +
							$", has private key={cert.PrivateKeyExists}" +
							$", has digitalSignature={digitalSignature}" +
							$", Is QSCD={isQSCD}" +
							$", Is qualified and has private key on HSM/eTokenGOST/ruToken records in the WinCertStore={isOnHardware}"
							, Logger.Verbosity.DEFAULT);

						// Every item whose ID equals `CertHash` is preselected; an empty or blank
						// hash preselects nothing.
						if (!string.IsNullOrWhiteSpace(CertHash))
						{
							if (CertHash.Equals(ClassExtensions.TElX509CertificateExtension.CreateCertificateID(cert)))
							{
								item.Selected = true;
							}
						}
					}
		
					catch (Exception exn)
					{
						Logger.Log("backgroundWorker1_DoWork: Exception while processing certificate from WinCertStore: " +
							exn.ToString(), Logger.Verbosity.DEFAULT);

					}
				}
			}

			Logger.Log(
				$"backgroundWorker1_DoWork: end", Logger.Verbosity.DEFAULT);

			e.Result = itemsToAdd;
		}

    }
}
