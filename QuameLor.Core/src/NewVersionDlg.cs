/*
 * Shows a dialog offering a newer application version, then downloads its installer and checks its
 * code signature before running or saving it. The caller passes a NewVersionInfo; on load its
 * version, installer size and localized change list fill the labels, and a null info closes the
 * dialog at once with Abort. The download button starts an asynchronous download, and the progress
 * and completion events drive the rest of the flow. During the transfer the Close button acts as
 * Cancel. Fields m_bInstall and m_sTempAppFile carry the chosen mode and target path from the
 * click handler to the completion handler, so the click must run first.
 */
using System.Windows.Forms;
using System.Diagnostics;
using System.Net;
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using System.ComponentModel;
using System.Threading;
using System.IO;
using System.Security.Cryptography.X509Certificates;

using QuameLor.Core.Logging;
using QuameLor.Core.ClassExtensions;
using QuameLor.Core.Js;

using System.Security.Cryptography;
using QuameLor.Core;


namespace QuameLor.Core
{
    using SBX509 = SecureBlackbox.X509; // inside the namespace, so it does not clash with the global namespace SBX509
    public class NewVersionDlg : Form
    {
        /// <summary>
        /// Version details from the caller. btnDownload_Click reads this without a null check,
        /// relying on Load to disable the download button when it is null.
        /// </summary>
        private NewVersionInfo m_nvi = null;
        /// <summary>
        /// Factor turning a byte count into mebibytes for the "MB" labels: 15728640 bytes times
        /// this factor gives 15.
        /// </summary>
        private double kilobyte = 1D / 1048576;  // 1 / 2^20
        /// <summary>
        /// True means run the installer after download. Only btnUpdateNow_Click sets it to false,
        /// and nothing in this class sets it back.
        /// </summary>
        private bool m_bInstall = true;
        /// <summary>
        /// Target path of the download. It is set in btnDownload_Click and read by the completion
        /// handler for the signature check, the launch or the deletion.
        /// </summary>
        private string m_sTempAppFile = null;

        /// <summary>
        /// Client of the current download, kept so btnClose_Click can test IsBusy and cancel it.
        /// </summary>
        Subclasses.WebClientEx m_wc = null;

        private System.ComponentModel.IContainer components = null;
        private RichTextBox rtbChanges;
        private Label lblNewVer;
        private Label lblCurVer;
        private Label lblChanges;
        private Widgets.MenuButton btnDownload;
        private Button btnClose;
        private ProgressBar progressBar;
        private Label lblDownloading;
        private ContextMenuStrip cmsDownload;
        private ToolStripMenuItem miDownloadOnly;
        private SaveFileDialog sfdInstaller;
        private Label lblInstallerSize;
        private CheckBox chbShowOnStartup;

        //-------------------------------------------------------------------------
        public NewVersionDlg(NewVersionInfo nvi, bool showCheckOnStartupCheckbox)
        {
            InitializeComponent();

            m_nvi = nvi;
            // Hides the startup checkbox when the caller does not want it offered; the designer
            // creates it checked.
            chbShowOnStartup.Visible = showCheckOnStartupCheckbox;
        }

        //-------------------------------------------------------------------------
        private void NewVersionDlg_Load(object sender, EventArgs e)
        {
            // The size label appears only when a positive size is known; a zero or negative size
            // hides it.
            lblInstallerSize.Visible = m_nvi != null && m_nvi.InstallerSize > 0;

            if (m_nvi != null)
            {
                lblNewVer.Text = string.Format(Properties.Resources.NewVersion_New, m_nvi.Version);
                lblCurVer.Text = string.Format(Properties.Resources.NewVersion_Current, Common.AppVersion);

                if (m_nvi.InstallerSize > 0)
                {
                    lblInstallerSize.Text = string.Format(Properties.Resources.NewVersion_InstallerSize, Util.GetBestSizeString(m_nvi.InstallerSize));
                }

                if (m_nvi.Changes != null)
                {
                    // With a single entry, that text is shown whatever its key. Otherwise the UI
                    // culture's two-letter code is tried, then "en", then a fixed no-changes text.
                    // For example, with UI culture de-AT and keys en and fr, "de" is missing, so
                    // the English text is shown. When Changes is null the box keeps its designer
                    // text.
                    if (m_nvi.Changes.Count == 1)
                        rtbChanges.Text = m_nvi.Changes.ElementAt(0).Value;
                    else
                        if (m_nvi.Changes.ContainsKey(Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName))
                            rtbChanges.Text = m_nvi.Changes[Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName];
                        else if (m_nvi.Changes.ContainsKey("en"))
                            rtbChanges.Text = m_nvi.Changes["en"];
                        else
                            rtbChanges.Text = Properties.Resources.NewVersion_NoChangeList;
                }
            }
            else
            {
                // Without version info nothing can be downloaded, so the dialog closes immediately
                // and reports Abort to the caller.
                btnDownload.Enabled = false;
                this.DialogResult = DialogResult.Abort;
                CloseForm();
            }
        }

        // -------------------------------------------------------------------------
        private void btnClose_Click(object sender, EventArgs e)
        {
            // While a transfer runs, the button acts as Cancel: it requests cancellation and
            // restores its Close caption. The completion handler later resets the rest of the UI.
            if (m_wc != null && m_wc.IsBusy)
			{
                Logger.Log("User cancelled update", Logger.Verbosity.DEFAULT);
                m_wc.CancelAsync();
                btnClose.Text = Properties.Resources.BtnClose;
			}
			else
			{
                this.DialogResult = DialogResult.Cancel;
                CloseForm();
			}
        }

        //-------------------------------------------------------------------------
		private void btnDownload_Click(object sender, EventArgs e)
		{
            // check
            if (string.IsNullOrEmpty(m_nvi.DownloadUrl))
			{
                // With no download URL, the user may open the download page instead; nothing is
                // downloaded either way.
                if (Util.ShowMessage(this, Properties.Resources.Error_UpdateLinkNotSet + "\n" + Properties.Resources.Request_OpenDownloadPage,
                    Properties.Resources.Error, MessageBoxButtons.YesNo, MessageBoxIcon.Error, false) == System.Windows.Forms.DialogResult.Yes)
                {
                    Util.OpenLink(this, Properties.Resources.NewVersion_DownloadURI_Signer, null);
                }
                return;
            }

            //
            // Determine file name
            //
            string sExt = Util.ExtractExtension(m_nvi.DownloadUrl, false);
            // Falls back to "msi" when the URL gives no extension; the extension is used in both
            // the suggested save name and the temp file name.
            if (string.IsNullOrEmpty(sExt))
            {
                // no extension, not likely to happen, but ...
                sExt = "msi";
            }

            if (!m_bInstall)
			{
				// Download-only mode suggests a name built from the short app name, version and
				// extension, and stops quietly if the save dialog is cancelled.
				sfdInstaller.FileName = Common.APP_NAME_SHORT + "-" + m_nvi.Version + "." + sExt;
				if (sfdInstaller.ShowDialog(this) != System.Windows.Forms.DialogResult.OK)
					return;

				m_sTempAppFile = sfdInstaller.FileName;
			}
            else
            {
                // Install mode writes to one fixed name in the user's temp folder, so every
                // install download reuses the same path.
                m_sTempAppFile = System.IO.Path.GetTempPath() + "\\" + Common.APP_NAME_SHORT + "." + sExt;
            }

            lblInstallerSize.Visible = false;
            progressBar.Visible = true;
            // Marquee shows until the first progress event switches to a continuous bar.
            progressBar.Style = ProgressBarStyle.Marquee;
            // use marquee, because we don't always know the file size

            btnDownload.Enabled = false;
            if (m_nvi.InstallerSize > 0)
            {
                // The first label uses the advertised size: 15728640 bytes shows "Downloading 0 of
                // 15 MB".
                lblDownloading.Text = string.Format("Downloading {0} of {1} MB",
                    0, Math.Round((m_nvi.InstallerSize * kilobyte), 2));
            }
            else
            {
                lblDownloading.Text = Properties.Resources.Message_Downloading;
            }
            lblDownloading.Visible = true;

            // The caption change signals that the Close button now cancels the transfer.
            btnClose.Text = Properties.Resources.BtnCancel;
            Logger.Log("Downloading new version from URL " + Util.StringValueOrNullStr(m_nvi.DownloadUrl) + " to " + Util.StringValueOrNullStr(m_sTempAppFile), Logger.Verbosity.DEFAULT);

            // start download
            using (Subclasses.WebClientEx wc = m_wc = new Subclasses.WebClientEx(m_nvi.DownloadUrl))
			{
                // Handlers are attached before DownloadFileAsync is called, so no progress or
                // completion event is missed.
                m_wc.DownloadProgressChanged += wc_DownloadProgressChanged;
                m_wc.DownloadFileCompleted += wc_DownloadFileCompleted;
                // The call returns at once, so the dialog stays responsive, and the outcome
                // arrives in wc_DownloadFileCompleted.
                m_wc.DownloadFileAsync(new Uri(m_nvi.DownloadUrl), m_sTempAppFile);
			}
        }

		private void wc_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            // The first progress event replaces the marquee with a real percentage bar.
            if (progressBar.Style == ProgressBarStyle.Marquee)
                progressBar.Style = ProgressBarStyle.Continuous;

            // Example: 5242880 of 15728640 bytes received shows "Downloading 5 of 15 MB".
            lblDownloading.Text = string.Format("Downloading {0} of {1} MB",
                Math.Round(e.BytesReceived * kilobyte, 2), Math.Round(e.TotalBytesToReceive * kilobyte, 2));
            progressBar.Value = e.ProgressPercentage;
        }

        //-------------------------------------------------------------------------
        private void wc_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            // The UI is reset first on every outcome, so a failed, cancelled or declined download
            // leaves the download button usable for another attempt.
            progressBar.Visible = false;
            lblDownloading.Visible = false;
            btnDownload.Enabled = true;

            if (e.Error == null)
            {
                string sWarning = null;

                try
				{

                    // If successful, close the form & quit the application
                    Logger.Log("New version downloaded successfully.", Logger.Verbosity.DEFAULT);

                    // File signature validation
                    X509Certificate cert = null;
                    try
                    {
                        // Reads the signer certificate from the file's embedded signature. An
                        // unsigned or unreadable file throws CryptographicException, which is
                        // swallowed here and leaves cert null.
                        cert = X509Certificate.CreateFromSignedFile(m_sTempAppFile);
                    }
                    catch (CryptographicException)
                    {
                    }

                    if (cert == null)
					{
						Logger.Log("Downloaded file has no certificate.", Logger.Verbosity.DEFAULT);

                        sWarning = Properties.Resources.Warning_MSI_NotSigned;
                    }
					else
					{
                        using (SBX509.TElX509Certificate sbCert = new SBX509.TElX509Certificate())
                        {
                            // The raw certificate bytes are loaded into the SecureBlackbox class
                            // to get the display name, serial and SHA-1 for the log and the common
                            // name for the warnings.
                            sbCert.LoadFromBuffer(cert.GetRawCertData());
                            Logger.Log("Downloaded file is signed by " + Util.StringValueOrNullStr(TElX509CertificateExtension.GetCertDisplayName(sbCert, CryptoFormat.PEM, CertDisplayNameOptions.CommonNameAndOrg))
                            + ", serial " + Util.StringValueOrNullStr(TElX509CertificateExtension.GetSerialNumberAsHexString(sbCert, false))
                            + ", SHA-1 " + Util.StringValueOrNullStr(TElX509CertificateExtension.GetSHA1AsHexString(sbCert)) + ", expires " + string.Format("{0:d}", sbCert.ValidTo), Logger.Verbosity.DEFAULT);

                            // The result of WinTrust.VerifyEmbeddedSignature is mapped to a
                            // warning text below; any result not listed leaves sWarning null.
                            WinVerifyTrustResult x509Result = WinTrust.VerifyEmbeddedSignature(m_sTempAppFile);

                            Logger.Log("WinTrust returned " + x509Result, Logger.Verbosity.DEFAULT);
                            switch (x509Result)
                            {
                                default:
                                    break;

                                case WinVerifyTrustResult.SignatureOrFileCorrupt:
                                    sWarning = Properties.Resources.Warning_MSI_SignatureOrFileCorrupt;
                                    break;

                                case WinVerifyTrustResult.FileNotSigned:
                                    sWarning = Properties.Resources.Warning_MSI_NotSigned;
                                    break;

                                case WinVerifyTrustResult.SubjectCertificateRevoked:
                                    // Warn only
                                    sWarning = string.Format(Properties.Resources.Warning_MSI_SubjectCertificateRevoked, sbCert.SubjectName.CommonName);
                                    break;

                                case WinVerifyTrustResult.SubjectExplicitlyDistrusted:
                                    sWarning = string.Format(Properties.Resources.Warning_MSI_SubjectCertificateDistrusted, sbCert.SubjectName.CommonName);
                                    break;
                            }

                            // Provide a warning message if we received one
                            if (sWarning == null)
                            {
                                // Only when WinTrust raised no warning is the signer also pinned:
                                // it must byte-match one of the embedded certificates.
                                if (!IsValidAppSigningCertificate(sbCert))
                                {
									Logger.Log("Downloaded file is not signed by a known code signing certificate.", Logger.Verbosity.DEFAULT);

                                    sWarning = Properties.Resources.Warning_MSI_NotAKnown602CodeSigningCertificate;
                                }
                            }
                        }
                    }

                }
                catch (Exception xcp)
				{
                    // Any failure while reading or checking the certificate is treated like a
                    // corrupt signature, so the user is still warned.
                    Logger.Log("Failed to extract certificate: " + xcp, Logger.Verbosity.DEFAULT);

                    sWarning = Properties.Resources.Warning_MSI_SignatureOrFileCorrupt;
				}

                // A warning never blocks download-only mode. In install mode the user decides, and
                // No deletes the file and leaves this dialog open.
                if (!string.IsNullOrEmpty(sWarning))
                {
                    if (!m_bInstall)
                    {
                        DialogResult dr = Util.ShowMessage(this, sWarning, Properties.Resources.Warning, MessageBoxButtons.OK, MessageBoxIcon.Warning, false);
                    }
                    else
                    {
                        sWarning += "\n" + Properties.Resources.Prompt_MSI_ProceedWithInstall;
                        if (Util.ShowMessage(this, sWarning, Properties.Resources.Warning,
                            MessageBoxButtons.YesNo, MessageBoxIcon.Warning, false) == System.Windows.Forms.DialogResult.No)
                        {
                            Logger.Log("User cancelled installation.", Logger.Verbosity.DEFAULT);

                            try
                            {
                                // A failed deletion is only logged, and the file stays in place.
                                File.Delete(m_sTempAppFile);
                            }
                            catch (Exception xcp)
                            {
                                Logger.Log("Failed to delete temp file: " + xcp.Message, Logger.Verbosity.DEFAULT);
                            }

                            return;
                        }
                    }
                }

                // Download-only mode ends here, closing with OK after an information message.
                if (!m_bInstall)
				{
                    var dr = Util.ShowMessage(this, Properties.Resources.Message_NewVersion_Downloaded,
                        Properties.Resources.Message, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information, true);

                    Logger.Log("User only wanted to download the file, will close.", Logger.Verbosity.DEFAULT);

                    this.DialogResult = DialogResult.OK;
                    CloseForm();
                    return;
                }

                Logger.Log("Asking user for app close during update.", Logger.Verbosity.DEFAULT);
                // The close question comes before the installer starts, and the installer is
                // started whatever the answer. Yes then exits the whole application, and No only
                // closes this dialog with OK.
                DialogResult res = Util.ShowMessage(this, Properties.Resources.Update_CloseApp, Properties.Resources.Request,
                    MessageBoxButtons.YesNo, MessageBoxIcon.Question, false);

                Process proc = System.Diagnostics.Process.Start(m_sTempAppFile);

                if (res == System.Windows.Forms.DialogResult.Yes)
                {
                    Logger.Log("User decided to close.", Logger.Verbosity.DEFAULT);
                    System.Windows.Forms.Application.Exit();
                }
				else
				{
                    this.DialogResult = DialogResult.OK;
                    CloseForm();
                }
            }
			else
			{
                // Brings back the size label that was hidden when the download began.
                lblInstallerSize.Visible = true;

                // A cancelled transfer returns without any message, leaving the dialog open for
                // another try.
                if (e.Cancelled)
                {
                    Logger.Log("Ran into a problem but didn't occur an exception.", Logger.Verbosity.DEFAULT);
                    return;
                }

                Logger.Log("Occurred an exception: " + e.Error.ToString(), Logger.Verbosity.DEFAULT);

                // Show error when file can't be saved to target destination
                DialogResult dr = System.Windows.Forms.DialogResult.No;

                // Errors without an inner exception get a plain Yes/No box; otherwise a detailed
                // dialog shows the inner exception text. In both cases Yes opens the download
                // page.
                if (e.Error.InnerException == null)
                {
                    dr = Util.ShowMessage(this, e.Error.Message + "\n" + Properties.Resources.Request_OpenDownloadPage,
                        Properties.Resources.Error, MessageBoxButtons.YesNo, MessageBoxIcon.Error, false);
                }
                else
                {
                    Logger.Log(string.Format("Error details: {0}", e.Error.InnerException), Logger.Verbosity.DEFAULT);
                    DetailedMessageDlg dmd = new DetailedMessageDlg(e.Error.Message + "\n" + Properties.Resources.Request_OpenDownloadPage, Properties.Resources.Error,
                        e.Error.InnerException.ToString(), DetailedMessageDlg.DMButtons.YesNo, MessageBoxIcon.Error);
                    dr = dmd.ShowDialog(this);
                }

                if (dr == System.Windows.Forms.DialogResult.Yes)
                {
                    Util.OpenLink(this, Properties.Resources.NewVersion_DownloadURI_Signer, null);
                }
            }
        }

        // -------------------------------------------------------------------------
        private bool IsValidAppSigningCertificate(SBX509.TElX509Certificate cert)
        {
            // The pinned certificates are embedded resources named from these entries. A missing
            // resource is skipped, so if none is present every file fails the check.
            string[] acceptedCerts = new string[2] { "SignerCloudGEOTrustCertificate", "SigningCertificate" };

            foreach (string acceptedCert in acceptedCerts)
			{
                using (Stream binFile = Util.GetEmbeddedResource("Signer.Core.Lite.Files.BIN." + acceptedCert + ".cer"))
                {
                    if (binFile == null)
						continue;

                    using (SBX509.TElX509Certificate sbCert = new SBX509.TElX509Certificate())
                    {
                        sbCert.LoadFromStream(binFile, 0 /*cpDER*/);
                        // Compares the full encoded certificate bytes, so a certificate reissued
                        // with a different serial or key does not match.
                        if (Util.Equals(sbCert.CertificateBinary, cert.CertificateBinary))
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        //-------------------------------------------------------------------------
        private void btnUpdateNow_Click(object sender, EventArgs e)
        {
            // Reached from the download-only menu item on the download button. It switches to save
            // mode, then runs the normal download path.
            m_bInstall = false;
            Logger.Log("User doesn't want to install now.", Logger.Verbosity.DEFAULT);
            btnDownload_Click(sender, e);
        }

        //-------------------------------------------------------------------------
        private void CloseForm()
        {
            // Used by the handlers that end the dialog after setting DialogResult.
            Close();
        }

        //-------------------------------------------------------------------------
        protected override void Dispose(bool disposing)
        {
            // components owns the download context menu, so it is released together with the form.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        //-------------------------------------------------------------------------
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(NewVersionDlg));
            this.rtbChanges = new System.Windows.Forms.RichTextBox();
            this.lblNewVer = new System.Windows.Forms.Label();
            this.lblCurVer = new System.Windows.Forms.Label();
            this.lblChanges = new System.Windows.Forms.Label();
            this.btnClose = new System.Windows.Forms.Button();
            this.progressBar = new System.Windows.Forms.ProgressBar();
            this.lblDownloading = new System.Windows.Forms.Label();
            this.cmsDownload = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.miDownloadOnly = new System.Windows.Forms.ToolStripMenuItem();
            this.sfdInstaller = new System.Windows.Forms.SaveFileDialog();
            this.lblInstallerSize = new System.Windows.Forms.Label();
            this.btnDownload = new QuameLor.Core.Widgets.MenuButton();
            this.chbShowOnStartup = new System.Windows.Forms.CheckBox();
            this.cmsDownload.SuspendLayout();
            this.SuspendLayout();
            // 
            // rtbChanges
            // 
            resources.ApplyResources(this.rtbChanges, "rtbChanges");
            this.rtbChanges.Name = "rtbChanges";
            this.rtbChanges.ReadOnly = true;
            // 
            // lblNewVer
            // 
            resources.ApplyResources(this.lblNewVer, "lblNewVer");
            this.lblNewVer.Name = "lblNewVer";
            // 
            // lblCurVer
            // 
            resources.ApplyResources(this.lblCurVer, "lblCurVer");
            this.lblCurVer.Name = "lblCurVer";
            // 
            // lblChanges
            // 
            resources.ApplyResources(this.lblChanges, "lblChanges");
            this.lblChanges.Name = "lblChanges";
            // 
            // btnClose
            // 
            resources.ApplyResources(this.btnClose, "btnClose");
            this.btnClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnClose.Name = "btnClose";
            this.btnClose.UseVisualStyleBackColor = true;
            this.btnClose.Click += new System.EventHandler(this.btnClose_Click);
            // 
            // progressBar
            // 
            resources.ApplyResources(this.progressBar, "progressBar");
            this.progressBar.Name = "progressBar";
            this.progressBar.Style = System.Windows.Forms.ProgressBarStyle.Continuous;
            // 
            // lblDownloading
            // 
            resources.ApplyResources(this.lblDownloading, "lblDownloading");
            this.lblDownloading.BackColor = System.Drawing.Color.Transparent;
            this.lblDownloading.ForeColor = System.Drawing.SystemColors.ControlDarkDark;
            this.lblDownloading.Name = "lblDownloading";
            // 
            // cmsDownload
            // 
            resources.ApplyResources(this.cmsDownload, "cmsDownload");
            this.cmsDownload.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.miDownloadOnly});
            this.cmsDownload.Name = "cmsDownload";
            // 
            // miDownloadOnly
            // 
            resources.ApplyResources(this.miDownloadOnly, "miDownloadOnly");
            this.miDownloadOnly.Name = "miDownloadOnly";
            this.miDownloadOnly.Click += new System.EventHandler(this.btnUpdateNow_Click);
            // 
            // sfdInstaller
            // 
            this.sfdInstaller.DefaultExt = "msi";
            resources.ApplyResources(this.sfdInstaller, "sfdInstaller");
            this.sfdInstaller.SupportMultiDottedExtensions = true;
            // 
            // lblInstallerSize
            // 
            resources.ApplyResources(this.lblInstallerSize, "lblInstallerSize");
            this.lblInstallerSize.ForeColor = System.Drawing.SystemColors.ControlDarkDark;
            this.lblInstallerSize.Name = "lblInstallerSize";
            // 
            // btnDownload
            // 
            resources.ApplyResources(this.btnDownload, "btnDownload");
            this.btnDownload.Menu = this.cmsDownload;
            this.btnDownload.Name = "btnDownload";
            this.btnDownload.UseVisualStyleBackColor = true;
            this.btnDownload.Click += new System.EventHandler(this.btnDownload_Click);
            // 
            // chbShowOnStartup
            // 
            resources.ApplyResources(this.chbShowOnStartup, "chbShowOnStartup");
            this.chbShowOnStartup.Checked = true;
            this.chbShowOnStartup.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chbShowOnStartup.Name = "chbShowOnStartup";
            this.chbShowOnStartup.UseVisualStyleBackColor = true;
            // 
            // NewVersionDlg
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.chbShowOnStartup);
            this.Controls.Add(this.lblDownloading);
            this.Controls.Add(this.lblInstallerSize);
            this.Controls.Add(this.progressBar);
            this.Controls.Add(this.btnClose);
            this.Controls.Add(this.btnDownload);
            this.Controls.Add(this.lblChanges);
            this.Controls.Add(this.lblCurVer);
            this.Controls.Add(this.lblNewVer);
            this.Controls.Add(this.rtbChanges);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.Name = "NewVersionDlg";
            this.ShowIcon = false;
            this.Load += new System.EventHandler(this.NewVersionDlg_Load);
            this.cmsDownload.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
