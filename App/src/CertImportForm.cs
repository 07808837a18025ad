/*
 * Shows a dialog that sorts a list of HSM certificates into two tables and lets the user choose
 * how certificates with a non-Good status are handled. The constructor fills the tables, counts
 * expired and revoked entries, and hides or disables controls that have nothing to act on. It also
 * starts a ClientState operation that only the FormClosed handler ends, so every constructed form
 * must be closed to keep that pair balanced. After the dialog closes, the caller reads Strategy
 * and ReplaceExisting, which report the radio buttons and the checkbox. Right-clicking a row in
 * either table opens a context menu whose Properties item passes that row's certificate to
 * Util.RunSystemCertInfo.
 */
using QuameLor.Core.Logging;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Security.Cryptography.X509Certificates;
using eToken.Properties;
using QuameLor.Core;
using QuameLor.Core.HSM;
using QuameLor.Core.Login;
using System.Windows.Forms;

namespace App
{
    public class CertImportForm : Form
    {
        /// <summary>
        /// Owns the context menu, so Dispose can release it; the other controls are released
        /// through the form's Controls collection.
        /// </summary>
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Label labelCapManageTokenCerts;
        private System.Windows.Forms.ListView listViewCertsToUpdate;
        private System.Windows.Forms.ColumnHeader subjectColumn;
        private System.Windows.Forms.ColumnHeader issuedByColumn;
        private System.Windows.Forms.ColumnHeader statusColumn;
        /// <summary>
        /// Its checked state is what ReplaceExisting returns.
        /// </summary>
        private System.Windows.Forms.CheckBox chbNotShowCertImportDialog;
        private System.Windows.Forms.RadioButton radioButtonRemoveExpiredTokenCerts;
        private System.Windows.Forms.GroupBox groupBoxManageLocalCertificates;
        private System.Windows.Forms.RadioButton radioButtonKeep;
        private System.Windows.Forms.RadioButton radioButtonRemoveRevokedTokenCerts;
        private System.Windows.Forms.ListView listViewNewCerts;
        private System.Windows.Forms.ColumnHeader columnHeader1;
        private System.Windows.Forms.ColumnHeader columnHeader2;
        private System.Windows.Forms.ColumnHeader columnHeader3;
        private System.Windows.Forms.FlowLayoutPanel panelChanges;
        private System.Windows.Forms.Label labelCapNewLocalCerts;
        private System.Windows.Forms.Button buttonOK;
        private System.Windows.Forms.Label labelCaption;
        /// <summary>
        /// Holds the update table, the strategy radio buttons and the checkbox as one unit, so
        /// hiding it removes the whole update section at once.
        /// </summary>
        private System.Windows.Forms.Panel panelManageTokenCerts;
        /// <summary>
        /// Its Tag carries the list view that was right-clicked, from the mouse handler to the
        /// menu's click handler.
        /// </summary>
        private System.Windows.Forms.ContextMenuStrip contextMenuCerts;
        private System.Windows.Forms.ToolStripMenuItem tsmiCtxProperties;

        /// <summary>
        /// The caller's list is only read; each certificate becomes at most one row, stored in the
        /// row's Tag.
        /// </summary>
        public CertImportForm(List<HSMCertificate> certificates)
        {
            InitializeComponents();

            // Paired with ClientState.EndOperation in CertImportForm_FormClosed.
            ClientState.BeginOperation();

            int countNewCerts = 0;
            int countExpiredCerts = 0;
            int countRevokedCerts = 0;
            // Example: for one Good certificate not in the store, one Revoked and one Expired, the
            // counts end as 1 new, 1 revoked and 1 expired.
            foreach (HSMCertificate hsmCert in certificates)
            {
                ListViewItem lvi = null;

                // A Good certificate that is already in the store (InCertStore true) gets no row
                // in either table and is not counted.
                if (hsmCert.Status == HSMCertificate.CertStatus.Good)
                {
                    if (hsmCert.InCertStore == false)
                    {
                        // Tag keeps the certificate so the context menu can later find it from the
                        // selected row.
                        lvi = new ListViewItem(new string[]
                            {
                            hsmCert.SubjectName.Name,
                            hsmCert.IssuerName.Name,
                            hsmCert.LocalizedStatus
                            })
                        { Tag = hsmCert };
                        ListViewItem newLvi = this.listViewNewCerts.Items.Add(lvi);
                        countNewCerts++;
                    }
                }
                else
                {
                    // Every non-Good status lands in the update table, with the same three columns
                    // as the new-certificate table.
                    lvi = new ListViewItem(new string[]
                    {
                        hsmCert.SubjectName.Name,
                        hsmCert.IssuerName.Name,
                        hsmCert.LocalizedStatus
                    })
                    { Tag = hsmCert };
                    ListViewItem lvi1 = this.listViewCertsToUpdate.Items.Add(lvi);
                    // Any status other than Revoked, not just an expiry, is counted as expired.
                    if (hsmCert.Status == HSMCertificate.CertStatus.Revoked)
                        countRevokedCerts++;
                    else
                        countExpiredCerts++;
                }
            }

            // With no new certificates the caption says there is nothing to import, and the new
            // table is disabled below.
            labelCaption.Text = countNewCerts == 0 ? Resources.CertStorageUpdate_NoCertsToImport :
                Resources.CertStorageUpdate_NewCertsFound;
            listViewNewCerts.Enabled = countNewCerts > 0;
            // If nothing is expired or revoked, the whole update panel is hidden; it sits in a
            // FlowLayoutPanel, which lays out only visible controls, so the space closes up.
            if ((countRevokedCerts + countExpiredCerts) == 0)
                this.panelManageTokenCerts.Visible = false;
            else
            {
                // Each removal option is usable only when its count is above zero; for example,
                // with 2 revoked and 0 expired only the revoked option can be chosen, while Keep
                // stays checked.
                radioButtonRemoveExpiredTokenCerts.Enabled = countExpiredCerts > 0;
                radioButtonRemoveRevokedTokenCerts.Enabled = countRevokedCerts > 0;
            }

            // Centres the button on the form's outer width; for a 400-pixel form and an 80-pixel
            // button, Left becomes 160.
            buttonOK.Left = (this.Width - buttonOK.Width) / 2;
        }
        /// <summary>
        /// Maps the radio buttons to a strategy. The expired option is tested first, then the
        /// revoked one; anything else, including the default Keep choice, gives UnchangedStatus.
        /// </summary>
        public CertStorageUpdateStrategy Strategy
        {
            get
            {
                // All three radio buttons share one group box, so at most one is checked and the
                // order of the tests decides nothing in practice.
                if (radioButtonRemoveExpiredTokenCerts.Checked)
                    return CertStorageUpdateStrategy.NoExpiredStatus;
                else
                {
                    if (radioButtonRemoveRevokedTokenCerts.Checked)
                        return CertStorageUpdateStrategy.NoRevokedStatus;
                    else
                        return CertStorageUpdateStrategy.UnchangedStatus;
                }
            }
        }

        /// <summary>
        /// Reports the checkbox's checked state.
        /// </summary>
        public bool ReplaceExisting => this.chbNotShowCertImportDialog.Checked;

        /// <summary>
        /// Ends the operation begun in the constructor; it runs once per form, when it closes.
        /// </summary>
        private void CertImportForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            ClientState.EndOperation();
        }

        /// <summary>
        /// Shared by both list views; it opens the menu only when a right click falls inside the
        /// focused row's bounds.
        /// </summary>
        private void listViewCerts_MouseClick(object sender, MouseEventArgs e)
        {
            // Cleared on every click, so any click that does not open the menu leaves no earlier
            // list view behind for the item handler.
            contextMenuCerts.Tag = null;

            if (e.Button == MouseButtons.Right)
            {
                ListView lv = sender as ListView;
                if (lv == null)
                    return;
                // A right click on empty space below the rows fails the bounds test and shows no
                // menu.
                if (lv.FocusedItem != null)
                {
                    Rectangle r = lv.FocusedItem.Bounds;
                    if (r.Contains(e.Location))
                    {
                        object objectctxProperties = lv.FocusedItem.Tag;
                        // The Properties item is enabled only when the row carries an
                        // HSMCertificate.
                        tsmiCtxProperties.Enabled = lv.FocusedItem.Tag is HSMCertificate ? true : false;
                        contextMenuCerts.Show(Cursor.Position);
                        // The menu's item click comes in a later event, and by then Tag names this
                        // list view.
                        contextMenuCerts.Tag = lv;
                    }
                }
            }
        }

        /// <summary>
        /// Acts only on the Properties item; it works from the list's selected row rather than its
        /// focused row, so the certificate type is checked again here.
        /// </summary>
        private void contextMenuCerts_ItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {
            if (e.ClickedItem.Equals(tsmiCtxProperties))
            {
                // The menu is closed first so it does not stay open behind the message boxes or
                // the certificate window.
                contextMenuCerts.Close();
                ListView lv = contextMenuCerts.Tag as ListView;
                // A missing list view or an empty selection ends the handler silently; MultiSelect
                // is off, so index 0 is the only selected row.
                if (lv == null || lv.SelectedItems == null || lv.SelectedItems.Count == 0)
                    return;
                ListViewItem selectedItem = lv.SelectedItems[0];
                // A row without a certificate is logged and reported to the user, and no window is
                // opened.
                if (!(selectedItem.Tag is HSMCertificate))
                {
                    Logger.Log("[CertImportForm::contextMenuCerts_ItemClicked]: empty selectedItem.Tag", Logger.Verbosity.INFO);
                    DialogResult dr = Util.ShowMessage(this, QuameLor.Core.Properties.Resources.Error_CertDlg_EmptyTag, QuameLor.Core.Properties.Resources.Error, MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error, false);
                    return;
                }

                try
                {
                    // A result other than 0 is shown as an error message that includes the
                    // returned code.
                    int nRes = Util.RunSystemCertInfo(selectedItem.Tag as X509Certificate2, Handle, QuameLor.Core.Properties.Resources.CertDlg_Details_Title);
                    if (nRes != 0)
                    {
                        DialogResult dr = Util.ShowMessage(this, string.Format(QuameLor.Core.Properties.Resources.Error_SystemCertInfo_ErrorCode, nRes), QuameLor.Core.Properties.Resources.Error, MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error, false);
                    }
                }
                catch (Exception ex)
                {
                    // Any exception from showing the certificate is reported with its message
                    // instead of being thrown.
                    DialogResult dr = Util.ShowMessage(this, string.Format(QuameLor.Core.Properties.Resources.Error_CertificateProcessing_Detail, ex.Message), QuameLor.Core.Properties.Resources.Error, MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error, false);
                }
            }
        }

        // Clean up any resources being used.
        protected override void Dispose(bool disposing)
        {
            // Releases the components container, which holds the context menu, before the base
            // class disposes the controls.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the controls, nests them and wires the events. Localized text, sizes and
        /// positions come from the form's resource file, looked up by the key given to
        /// ApplyResources.
        /// </summary>
        private void InitializeComponents()
        {
            components = new System.ComponentModel.Container();
            // Reads resources for CertImportForm; each ApplyResources call below applies the
            // entries stored under its key.
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CertImportForm));
            labelCapManageTokenCerts = new System.Windows.Forms.Label();
            listViewCertsToUpdate = new System.Windows.Forms.ListView();
            subjectColumn = new System.Windows.Forms.ColumnHeader();
            issuedByColumn = new System.Windows.Forms.ColumnHeader();
            statusColumn = new System.Windows.Forms.ColumnHeader();
            chbNotShowCertImportDialog = new System.Windows.Forms.CheckBox();
            radioButtonRemoveExpiredTokenCerts = new System.Windows.Forms.RadioButton();
            groupBoxManageLocalCertificates = new System.Windows.Forms.GroupBox();
            radioButtonKeep = new System.Windows.Forms.RadioButton();
            radioButtonRemoveRevokedTokenCerts = new System.Windows.Forms.RadioButton();
            labelCapNewLocalCerts = new System.Windows.Forms.Label();
            listViewNewCerts = new System.Windows.Forms.ListView();
            columnHeader1 = new System.Windows.Forms.ColumnHeader();
            columnHeader2 = new System.Windows.Forms.ColumnHeader();
            columnHeader3 = new System.Windows.Forms.ColumnHeader();
            panelChanges = new System.Windows.Forms.FlowLayoutPanel();
            labelCaption = new System.Windows.Forms.Label();
            panelManageTokenCerts = new System.Windows.Forms.Panel();
            buttonOK = new System.Windows.Forms.Button();
            // Created with the components container so Dispose releases it.
            contextMenuCerts = new System.Windows.Forms.ContextMenuStrip(components);
            tsmiCtxProperties = new System.Windows.Forms.ToolStripMenuItem();
            // Layout is suspended while controls are configured and resumed at the end, so each
            // property change does not trigger its own layout pass.
            groupBoxManageLocalCertificates.SuspendLayout();
            panelChanges.SuspendLayout();
            panelManageTokenCerts.SuspendLayout();
            contextMenuCerts.SuspendLayout();
            SuspendLayout();
            // 
            // labelCapManageTokenCerts
            // 
            resources.ApplyResources(labelCapManageTokenCerts, "labelCapManageTokenCerts");
            labelCapManageTokenCerts.Name = "labelCapManageTokenCerts";
            // 
            // listViewCertsToUpdate
            // 
            listViewCertsToUpdate.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            subjectColumn,
            issuedByColumn,
            statusColumn});
            // Full-row selection lets a right click anywhere on an update row hit the focused
            // row's bounds; the new-certificate table does not set this.
            listViewCertsToUpdate.FullRowSelect = true;
            listViewCertsToUpdate.GridLines = true;
            listViewCertsToUpdate.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            listViewCertsToUpdate.HideSelection = false;
            resources.ApplyResources(listViewCertsToUpdate, "listViewCertsToUpdate");
            listViewCertsToUpdate.MultiSelect = false;
            listViewCertsToUpdate.Name = "listViewCertsToUpdate";
            listViewCertsToUpdate.ShowItemToolTips = true;
            listViewCertsToUpdate.UseCompatibleStateImageBehavior = false;
            listViewCertsToUpdate.View = System.Windows.Forms.View.Details;
            // Both tables share this handler, so the context menu works the same in each.
            listViewCertsToUpdate.MouseClick += new System.Windows.Forms.MouseEventHandler(listViewCerts_MouseClick);
            // 
            // SubjectColumn
            // 
            resources.ApplyResources(subjectColumn, "SubjectColumn");
            // 
            // IssuedByColumn
            // 
            resources.ApplyResources(issuedByColumn, "IssuedByColumn");
            // 
            // StatusColumn
            // 
            resources.ApplyResources(statusColumn, "StatusColumn");
            // 
            // chbNotShowCertImportDialog
            // 
            resources.ApplyResources(chbNotShowCertImportDialog, "chbNotShowCertImportDialog");
            chbNotShowCertImportDialog.Name = "chbNotShowCertImportDialog";
            chbNotShowCertImportDialog.UseVisualStyleBackColor = true;
            // 
            // radioButtonRemoveExpiredTokenCerts
            // 
            resources.ApplyResources(radioButtonRemoveExpiredTokenCerts, "radioButtonRemoveExpiredTokenCerts");
            radioButtonRemoveExpiredTokenCerts.Name = "radioButtonRemoveExpiredTokenCerts";
            radioButtonRemoveExpiredTokenCerts.UseVisualStyleBackColor = true;
            // 
            // groupBoxManageLocalCertificates
            // 
            groupBoxManageLocalCertificates.Controls.Add(radioButtonKeep);
            groupBoxManageLocalCertificates.Controls.Add(radioButtonRemoveRevokedTokenCerts);
            groupBoxManageLocalCertificates.Controls.Add(radioButtonRemoveExpiredTokenCerts);
            groupBoxManageLocalCertificates.Controls.Add(labelCapNewLocalCerts);
            resources.ApplyResources(groupBoxManageLocalCertificates, "groupBoxManageLocalCertificates");
            groupBoxManageLocalCertificates.Name = "groupBoxManageLocalCertificates";
            groupBoxManageLocalCertificates.TabStop = false;
            // 
            // radioButtonKeep
            // 
            resources.ApplyResources(radioButtonKeep, "radioButtonKeep");
            // Keep is checked by default, which makes Strategy return UnchangedStatus unless the
            // user picks another option.
            radioButtonKeep.Checked = true;
            radioButtonKeep.Name = "radioButtonKeep";
            radioButtonKeep.TabStop = true;
            radioButtonKeep.UseVisualStyleBackColor = true;
            // 
            // radioButtonRemoveRevokedTokenCerts
            // 
            resources.ApplyResources(radioButtonRemoveRevokedTokenCerts, "radioButtonRemoveRevokedTokenCerts");
            radioButtonRemoveRevokedTokenCerts.Name = "radioButtonRemoveRevokedTokenCerts";
            radioButtonRemoveRevokedTokenCerts.UseVisualStyleBackColor = true;
            // 
            // labelCapNewLocalCerts
            // 
            resources.ApplyResources(labelCapNewLocalCerts, "labelCapNewLocalCerts");
            labelCapNewLocalCerts.Name = "labelCapNewLocalCerts";
            // 
            // listViewNewCerts
            // 
            listViewNewCerts.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            columnHeader1,
            columnHeader2,
            columnHeader3});
            listViewNewCerts.GridLines = true;
            listViewNewCerts.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            listViewNewCerts.HideSelection = false;
            resources.ApplyResources(listViewNewCerts, "listViewNewCerts");
            listViewNewCerts.MultiSelect = false;
            listViewNewCerts.Name = "listViewNewCerts";
            listViewNewCerts.ShowItemToolTips = true;
            listViewNewCerts.UseCompatibleStateImageBehavior = false;
            listViewNewCerts.View = System.Windows.Forms.View.Details;
            // Same handler as the update table.
            listViewNewCerts.MouseClick += new System.Windows.Forms.MouseEventHandler(listViewCerts_MouseClick);
            // 
            // columnHeader1
            // 
            resources.ApplyResources(columnHeader1, "columnHeader1");
            // 
            // columnHeader2
            // 
            resources.ApplyResources(columnHeader2, "columnHeader2");
            // 
            // columnHeader3
            // 
            resources.ApplyResources(columnHeader3, "columnHeader3");
            // 
            // panelNotifications
            // 
            resources.ApplyResources(panelChanges, "panelNotifications");
            // The panel takes its resources and Name from the key panelNotifications. The order of
            // these Add calls sets the flow order: caption, new certificates, then the update
            // section.
            panelChanges.Controls.Add(labelCaption);
            panelChanges.Controls.Add(listViewNewCerts);
            panelChanges.Controls.Add(panelManageTokenCerts);
            panelChanges.Name = "panelNotifications";
            // 
            // labelCaption
            // 
            resources.ApplyResources(labelCaption, "labelCaption");
            labelCaption.Name = "labelCaption";
            // 
            // panelManageTokenCerts
            // 
            panelManageTokenCerts.Controls.Add(labelCapManageTokenCerts);
            panelManageTokenCerts.Controls.Add(listViewCertsToUpdate);
            panelManageTokenCerts.Controls.Add(groupBoxManageLocalCertificates);
            panelManageTokenCerts.Controls.Add(chbNotShowCertImportDialog);
            resources.ApplyResources(panelManageTokenCerts, "panelManageTokenCerts");
            panelManageTokenCerts.Name = "panelManageTokenCerts";
            // 
            // buttonOK
            // 
            resources.ApplyResources(buttonOK, "buttonOK");
            // Clicking OK closes a modally shown form with DialogResult.OK.
            buttonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            buttonOK.Name = "buttonOK";
            buttonOK.UseVisualStyleBackColor = true;
            // 
            // contextMenuCerts
            // 
            contextMenuCerts.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            tsmiCtxProperties});
            contextMenuCerts.Name = "contextMenuCerts";
            resources.ApplyResources(contextMenuCerts, "contextMenuCerts");
            // Menu clicks go to contextMenuCerts_ItemClicked, which reads the list view that the
            // mouse handler stored in Tag.
            contextMenuCerts.ItemClicked += new System.Windows.Forms.ToolStripItemClickedEventHandler(contextMenuCerts_ItemClicked);
            // 
            // tsmiCtxProperties
            // 
            tsmiCtxProperties.Name = "tsmiCtxProperties";
            resources.ApplyResources(tsmiCtxProperties, "tsmiCtxProperties");
            // 
            // CertImportForm
            // 
            resources.ApplyResources(this, "$this");
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            Controls.Add(buttonOK);
            Controls.Add(panelChanges);
            // Fixed border with no maximize or minimize button keeps the size given by the
            // resources.
            FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "CertImportForm";
            // Registered here so ClientState.EndOperation runs whenever the form closes.
            FormClosed += new System.Windows.Forms.FormClosedEventHandler(CertImportForm_FormClosed);
            // Layout resumes without an immediate pass; PerformLayout is then run only on the
            // group box and the inner panel.
            groupBoxManageLocalCertificates.ResumeLayout(false);
            groupBoxManageLocalCertificates.PerformLayout();
            panelChanges.ResumeLayout(false);
            panelManageTokenCerts.ResumeLayout(false);
            panelManageTokenCerts.PerformLayout();
            contextMenuCerts.ResumeLayout(false);
            ResumeLayout(false);
        }
    }
}
