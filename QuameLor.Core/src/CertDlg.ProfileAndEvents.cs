/*
 * Code in this part of the certificate dialog fills its signing options from a saved profile,
 * shows the visual-signature image preview and handles the dialog's closing and click events. The
 * preview is driven by VisualSignatureImage, which holds either a file path or one of the Common
 * image marker constants, and every change to that field is followed by repaintImage. Menu items
 * and buttons that change the certificate type write Options.CertType and then re-run
 * comboBoxEnhancedToken_Changed with null arguments. OkButton_Click raises DialogIsClosing before
 * closing, so that the FormClosing handler can tell a deliberate close from a premature one.
 * FormClosing also stops TokenServer.
 */
using System;
using System.Windows.Forms;
using SBX509;
using System.IO;
using QuameLor.Core.Properties;
using QuameLor.Core.SigningProfiles;
using QuameLor.Core.Logging;
using QuameLor.Core.ClassExtensions;
using System.Security.AccessControl;

namespace QuameLor.Core
{
    public partial class CertDlg : FormWithWait
    {
        /// <summary>
        /// Copies a profile into the dialog controls, and with a profile it also switches the OK
        /// button to the apply caption. Bluetooth listing and the profile title are set even when
        /// profile is null; every other step needs a profile.
        /// </summary>
        public void SetFromProfile(SigningProfile profile)
        {
            Options.AllowBluetoothCertificatesListing = true;

            this.Text = Resources.CertDlg_Title_SigningProfile;

            if (profile != null)
            {
                this.profile = profile;
                // A text editor is made for this profile here, so buttonSetCustomText_Click later
                // reuses it instead of creating one.
                TextEditDlg = new VisualSignatureTextEditDlg(this.profile);
                btnOk.Text = Resources.BtnApply;

                checkBoxTimeStamp.Checked = this.profile.AddTimeStamp;
                visualSignature_checkBox.Checked = this.profile.Visualize;
                this.CertHash = profile.CertificateHash;
                if (!String.IsNullOrWhiteSpace(this.profile.Reason))
                {
                    // The search skips index 0, and it also skips index 1 when that slot holds the
                    // custom reason. With a custom item present, the loop starts at 2; without
                    // one, it starts at 1.
                    bool comboItemFound = false;
                    // Поищем среди всех остальных пунктов причин.
                    for (int i = (CustomReasonItemPresent ? 1 : 0) + 1; i < comboReason.Items.Count; i++)
                    {
                        if (comboReason.Items[i].ToString().Equals(this.profile.Reason))
                        {
                            // The suppression flag is raised before each SelectedIndex change. It
                            // is lowered again after the block, even when Reason is blank and no
                            // change was made.
                            ComboReasonFiringSurpressed = true;
                            comboReason.SelectedIndex = i;
                            comboItemFound = true;
                            break;
                        }
                    }
                    // пункт не найден, добавляем.
                    if (!comboItemFound)
                    {
                        ComboReasonFiringSurpressed = true;
                        // An unmatched reason reuses the existing custom slot at index 1;
                        // otherwise it is inserted at index 1. Either way it becomes the selected
                        // item and is stored in CustomReason.
                        if (CustomReasonItemPresent)
                        {
                            comboReason.SelectedIndex = 1;
                        }
                        else
                        {
                            comboReason.Items.Insert(1, this.profile.Reason);
                            comboReason.SelectedIndex = 1;
                        }
                        CustomReason = this.profile.Reason;
                    }
                }
                ComboReasonFiringSurpressed = false;

                textBoxLocation.Text = this.profile.Location;
                // The profile locks the dialog to its certificate only in KB mode, and only when
                // its ID is non-empty and not a GUID. In that case list, refresh, timestamp and
                // visualization controls are disabled, and OK works only if the profile carries a
                // certificate.
                IdeHasSpecifiedCertificateID = Common.SpecMode == SpecialMode.KB
                    && !String.IsNullOrEmpty(this.profile.ID)
                    && !this.profile.IdIsGuid;
                if (IdeHasSpecifiedCertificateID)
                {
                    selectedCert = profile?.Certificate;

                    listViewCertificates.Enabled = false;
                    button_RefreshStoreCerts.Enabled = false;
                    checkBoxTimeStamp.Enabled = false;
                    visualSignature_checkBox.Enabled =
                        checkBoxCustomText.Enabled =
                        buttonSetCustomText.Enabled = false;
                    btnOk.Enabled = selectedCert != null;
                }
                // Visualization text is applied last, after the text-editing controls may have
                // been disabled.
                VisualizationText = this.profile.Text;
            }
        }

        /// <summary>
        /// Resolves VisualSignatureImage to a file and shows it in pictureBox scaled to fit 68
        /// pixels. Errors are logged and swallowed, and the finally block undoes the Indent so log
        /// nesting stays balanced.
        /// </summary>
        void repaintImage()
        {
            Logger.Log("CertDlg.repaintImage("+ Util.StringValueOrNullStr(VisualSignatureImage) + ")", Logger.Verbosity.DEFAULT);
            Logger.Indent();
            try
            {
                string fileName = null;
                // The default marker maps to the resource image file. The current marker, and also
                // an empty value, map to the current user's image path. Any other value is used as
                // the path itself.
                if (VisualSignatureImage == Common.CONST_OWNCERT_SIGIMAGE_DEFAULT)
                {
                    // это не файл, это изображение из ресурсов.
                    Logger.Log("profile.VisualSignatureImage is CONST_OWNCERT_SIGIMAGE_DEFAULT. Using default image...", Logger.Verbosity.DEFAULT);
                    fileName = Util.GetDefaultSignatureImageFileFromResources();
                }
                else if (VisualSignatureImage == Common.CONST_OWNCERT_SIGIMAGE_CURRENT
                    || String.IsNullOrEmpty(VisualSignatureImage))
                {
                    // это не файл, это указание текущей картинки для пользователя.
                    fileName = Common.GetCurrentUsersSigImagePath(true);
                }
                else
                {
                    fileName = VisualSignatureImage;
                }

                // When the file is missing, the path is still handed to ImageLocation and no
                // scaling or stream reading is attempted.
                if (!Util.FileExistsSafe(fileName))
                {
                    Logger.Log("File " + Util.StringValueOrNullStr(fileName) + " does not exist. There is nothing to show, showing no image...", Logger.Verbosity.DEFAULT);
                    pictureBox.ImageLocation = fileName;
                    return;
                }

                Logger.Log("Showing file " + Util.StringValueOrNullStr(fileName), Logger.Verbosity.DEFAULT);
                using (Stream s = System.IO.File.OpenRead(fileName))
                {
                    var image = System.Drawing.Image.FromStream(s);
                    if (image != null)
                    {
                        // The longer side becomes 68 and the other keeps the aspect ratio,
                        // truncated by the int cast. Example: 200x100 gives zoom 0.34, so w=68 and
                        // h=34. A square 100x100 takes the else branch and gives 68x68.
                        if (image.Width > 68 || image.Height > 68)
                        {
                            double zoom = 68d / (double)Math.Max(image.Width, image.Height);
                            int w, h;
                            if (image.Width > image.Height)
                            {
                                w = 68;
                                h = (int)(image.Height * zoom);
                            }
                            else
                            {
                                h = 68;
                                w = (int)(image.Width * zoom);
                            }
                            Logger.Log(string.Format("Image is too big for the pictureBox; it will be resized to {0}:{1}", w, h), Logger.Verbosity.DEFAULT);
                            // GetThumbnailImage requires an abort callback and a callback-data
                            // pointer; they are passed as a callback that returns false and
                            // IntPtr.Zero. If no thumbnail comes back, the original image is
                            // shown.
                            var nw = image.GetThumbnailImage(w, h, () => { return false; }, System.IntPtr.Zero);
                            pictureBox.Image = nw ?? image;
                        }
                        else
                        {
                            // GDI+ needs the source stream to stay open for the life of an image
                            // loaded with Image.FromStream. The stream is closed when the using
                            // block ends, so the image is copied into an independent Bitmap first.
                            pictureBox.Image = new System.Drawing.Bitmap(image);
                        }
                    }
                }
            }
            catch (Exception x)
            {
                Logger.Log(string.Format("An error has occurred: {0}", x), Logger.Verbosity.DEFAULT);
            }
            finally
            {
                Logger.Unindent();
                Logger.Log("CertDlg.repaintImage() done.", Logger.Verbosity.DEFAULT);
            }
        }

        private void CertDlg_FormClosing(object sender, FormClosingEventArgs e)
        {
            Logger.Log($"CertDlg_FormClosing : e.CloseReason = [{e.CloseReason}], this.DialogResult = [{this.DialogResult}], DialogIsClosing = [{DialogIsClosing}]", Logger.Verbosity.DEFAULT);

            // The visualization checkbox settings are saved on every close, before any other
            // closing logic runs.
            _oldCertDlgCheckBoxOptions = visualSignature_checkBox.GetConf();

            // A close with CloseReason.None that did not come through OkButton_Click is recorded
            // as premature.
            if (e.CloseReason == CloseReason.None)
            {
                if (DialogIsClosing == false)
                {
                    WasClosedPrematurely = true;
                    Logger.Log("CertDlg_FormClosing: WasClosedPrematurely = true", Logger.Verbosity.DEFAULT);
                }
            }

            if (TokenServer != null)
            {
                Logger.Log("CertDlg_FormClosing - stopping TokenServer", Logger.Verbosity.DEFAULT);
                // TokenServer is terminated and then cleared, so a later close event does not
                // terminate it a second time.
                TokenServer.Terminate();
                TokenServer = null;
            }
        }

        private void CertDlg_FormClosed(object sender, FormClosedEventArgs e)
        {
            Logger.Log("CertDlg_FormClosed", Logger.Verbosity.DEFAULT);
        }

        private void OkButton_Click(object sender, EventArgs e)
        {
            // The flag must be set before Close, because FormClosing reads it to decide whether
            // WasClosedPrematurely is set. DialogResult is reset to None so the result is not OK
            // at that point.
            DialogIsClosing = true;
            this.DialogResult = DialogResult.None;
            this.Close();
        }

        private void CEOPButton_Click(object sender, EventArgs e)
        {
            // Records the Bluetooth click and forces the unqualified certificate type, then
            // reloads through the same handler the token combo uses.
            BluetoothButtonClicked = true;
            Options.CertType = CertDlgOptions.CertificateType.Unqualified;

            comboBoxEnhancedToken_Changed(null, null);
        }

        private void comboCertTypeInfo_DropDownClosed(object sender, MouseEventArgs e)
        {
        }

        private void contextMenuStripInfo1_ItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {
            if (e.ClickedItem.Equals(InfoMenuItem))
            {
                // The menu is closed before the info view opens, so it is not left showing behind
                // it.
                contextMenuStripInfo1.Close();
                onCertTypeInfoLinkClicked(null, null);
            }
        }

        private void ChooseSignatureImage()
        {
            // Direct file picking happens only for the web-API visual and signing-profile
            // configurations, or when a profile is loaded. Other configurations hand off to the
            // OnSettingsVisSignPreview callback and reload settings only on OK, and without that
            // callback the click is merely logged.
            if (Options.Configuration == CertDlgOptions.DialogConfiguration.PDFVisualWebAPI
                || Options.Configuration == CertDlgOptions.DialogConfiguration.SigningProfile
                || profile != null)
            {
                using (OpenFileDialog dialog = new OpenFileDialog()
                {
                    Filter = Resources.FileDialog_Images + "|*.png;*.jpg;*.jpeg;*.bmp;*.gif",
                    Multiselect = false
                })
                {
                    if (dialog.ShowDialog(this) == DialogResult.OK)
                    {
                        VisualSignatureImage = dialog.FileName;
                        repaintImage();
                    }
                }
            }
            else if (Callbacks.OnSettingsVisSignPreview != null)
            {
                if (Callbacks.OnSettingsVisSignPreview(this) == DialogResult.OK)
                {
                    ReloadVisualSignatureSettings();
                }
            }
            else
            {
                Logger.Log("CertDlg.ChooseSignatureImage: no handler for the visual signature settings is set", Logger.Verbosity.DEFAULT);
            }
        }

        private void pictureBox_MouseClick(object sender, MouseEventArgs e)
        {
            // A left click always opens image selection. The right-click menu appears only in the
            // signing-profile configuration.
            if (e.Button == MouseButtons.Left)
            {
                ChooseSignatureImage();
                return;
            }
            if (e.Button == MouseButtons.Right
                && Options.Configuration == CertDlgOptions.DialogConfiguration.SigningProfile)
            {
                // "Use current" is disabled when the image is already the current marker, and also
                // when it is empty, since repaintImage treats empty as current.
                UseCurrentImageMenuItem.Enabled = !String.IsNullOrEmpty(VisualSignatureImage)
                    && VisualSignatureImage != Common.CONST_OWNCERT_SIGIMAGE_CURRENT;
                // "Use default" is disabled when the value is the default marker, or a path equal
                // to the resource image file ignoring case.
                UseDefaultImageMenuItem.Enabled = VisualSignatureImage != Common.CONST_OWNCERT_SIGIMAGE_DEFAULT
                    && (String.IsNullOrEmpty(VisualSignatureImage)
                        || !VisualSignatureImage.Equals(Util.GetDefaultSignatureImageFileFromResources(), StringComparison.OrdinalIgnoreCase));
                contextMenuStripImage.Show(Cursor.Position);
            }
        }

        private void UseCurrentImageMenuItem_Click(object sender, EventArgs e)
        {
            Logger.Log("CertDlg: using the current user's signature image", Logger.Verbosity.DEFAULT);
            VisualSignatureImage = Common.CONST_OWNCERT_SIGIMAGE_CURRENT;
            repaintImage();
        }

        private void UseDefaultImageMenuItem_Click(object sender, EventArgs e)
        {
            Logger.Log("CertDlg: using the default signature image", Logger.Verbosity.DEFAULT);
            // In CTU mode the default comes from the stored VisualSignatureParams image path
            // instead of the default marker.
            if (Common.SpecMode.Equals(SpecialMode.CTU))
            {
                VisualSignatureParams visualParams = VisualSignatureParams.Load(null);
                VisualSignatureImage = visualParams.ImagePath;
            }
            else
            {
                VisualSignatureImage = Common.CONST_OWNCERT_SIGIMAGE_DEFAULT;
            }
            repaintImage();
        }

        private void panelWait_Resize(object sender, EventArgs e)
        {
            // Centers the wait content inside panelWait. Integer division rounds odd remainders
            // down.
            flowLayoutPanelWait.Left = (panelWait.Width - flowLayoutPanelWait.Width) / 2;
            flowLayoutPanelWait.Top = (panelWait.Height - flowLayoutPanelWait.Height) / 2;
        }

        private void SetStatusText(string text)
        {
            // Calls from a worker thread are re-posted to the UI thread with BeginInvoke, which
            // does not wait, and the method then re-runs there.
            if (labelStatus.InvokeRequired)
            {
                this.BeginInvoke(new Action<string>(SetStatusText), text);
                return;
            }
            labelStatus.Text = text;
            if (!labelStatus.Visible)
            {
                labelStatus.Visible = true;
            }
        }

        private void UnqualifiedMenuItem_Click(object sender, EventArgs e)
        {
            // Choosing the already checked type returns early, so the certificate list is not
            // reloaded for nothing. The qualified and public items below follow the same rule.
            if (UnqualifiedMenuItem.Checked)
            {
                return;
            }
            Options.CertType = CertDlgOptions.CertificateType.Unqualified;
            comboBoxEnhancedToken_Changed(null, null);
        }

        private void QualifiedSigningMenuItem_Click(object sender, EventArgs e)
        {
            if (QualifiedSigningMenuItem.Checked)
            {
                return;
            }
            Options.CertType = CertDlgOptions.CertificateType.QualifiedSigning;
            comboBoxEnhancedToken_Changed(null, null);
        }

        private void buttonCertFilter_Click(object sender, EventArgs e)
        {
            // The filter dialog opens only when at least one of the two used-certificate filters
            // exists.
            if (usedCertFilterFAS == null && usedCertFilterUCU == null)
            {
                return;
            }
            new UsedCertFilterDlg(usedCertFilterFAS, usedCertFilterUCU).ShowDialog(this);
        }

        private void PublicMenuItem_Click(object sender, EventArgs e)
        {
            if (PublicMenuItem.Checked)
            {
                return;
            }
            Options.CertType = CertDlgOptions.CertificateType.Public;
            comboBoxEnhancedToken_Changed(null, null);
        }

        private void listViewCertificates_MouseClick(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Right)
            {
                // The item actions apply only when the right click lands on the focused item
                // itself. Clicks elsewhere show the menu with Info disabled.
                if (listViewCertificates.FocusedItem != null
                    && listViewCertificates.FocusedItem.Bounds.Contains(e.Location))
                {
                    bool isCertificate = listViewCertificates.FocusedItem.Tag is TElX509Certificate;
                    bool isHsmCertificate = listViewCertificates.FocusedItem.Tag is QuameLor.Core.HSMService.PKCS11CertInfo2;
                    // Because && short-circuits, the Bluetooth connection callback is called only
                    // when the tag is a Bluetooth certificate. Info is then enabled for a local
                    // X509 certificate, an HSM certificate or a connected Bluetooth one.
                    bool isBluetoothCertificate = listViewCertificates.FocusedItem.Tag is QuameLor.Core.Bluetooth.Model.BTCertificateInfo
                        && Callbacks.OnBTGetConnected();
                    InfoMenuItem.Enabled = isCertificate | isHsmCertificate | isBluetoothCertificate;
                    CertListMenuItem.Enabled = true;
                    contextMenuStripInfo1.Show(Cursor.Position);
                    return;
                }
                InfoMenuItem.Enabled = false;
                contextMenuStripInfo1.Show(Cursor.Position);
            }
        }

        private void checkBoxCustomText_CheckedChanged(object sender, EventArgs e)
        {
            // The custom-text button stays disabled while the profile locks the dialog to its
            // certificate ID, even if the box is checked.
            buttonSetCustomText.Enabled = checkBoxCustomText.Checked && !IdeHasSpecifiedCertificateID;
        }

        private void buttonSetCustomText_Click(object sender, EventArgs e)
        {
            // The editor is created lazily, with profile possibly null, and then reused so its
            // state carries across openings.
            if (TextEditDlg == null)
            {
                TextEditDlg = new VisualSignatureTextEditDlg(profile);
            }
            if (TextEditDlg.ShowDialog(this) == DialogResult.OK)
            {
                VisualizationText = TextEditDlg.VisualizationText;
            }
        }

        private void CertDlg_KeyDown(object sender, KeyEventArgs e)
        {
        }

        public void DisableControlsForCertificateSubstitution()
        {
            // Without Options there are no option controls to lock, so nothing is done.
            if (Options == null)
            {
                return;
            }
            Logger.Log("Certificate substitution detected, disabling controls", Logger.Verbosity.DEFAULT);
            Options.TimeStampCheckbox.Enabled = false;
            Options.Locality.Enabled = false;
            Options.ReasonCombo.Enabled = false;
            Options.ShowVisualImagePreview = false;
        }

        private string GetSigImageFileNameForCurrentByTheme()
        {
            // Moves the resource image to TemporarySignatureImage in the application data folder,
            // keeping the extension. If Util.Move reports failure, the resource path is returned
            // instead.
            string fileName = Util.GetDefaultSignatureImageFileFromResources();
            string temporaryFilePath = Util.GetApplicationDataFolder() + "\\TemporarySignatureImage" + Path.GetExtension(fileName);
            if (Util.Move(fileName, temporaryFilePath, MoveOptions.Default))
            {
                return temporaryFilePath;
            }
            return fileName;
        }

        /// <summary>
        /// Disposes the designer components container only on an explicit Dispose, then lets the
        /// base form release the rest.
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
    }
}
