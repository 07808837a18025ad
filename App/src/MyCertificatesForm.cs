/*
 * Shows a dialog that lists HSM certificates and lets the user open them, install them into the
 * Windows certificate store or remove them from it. The certificates come either from the caller
 * or from a reload through the HSM service. The constructor copies them into mCertificates, and
 * PopulateList is the only place that sorts, filters, colours and rebuilds the ListView rows from
 * that list. Install, remove, provider switch, reload, the usable-only toggle and a culture change
 * all end by calling it. Each row's Tag holds its HSMCertificate, which the context menu,
 * double-click and selection handlers read back. Closing the form ends the current client
 * operation, and the log-out, exit and login items return control to the start dialog held in
 * ClientState.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using System.Windows.Forms;
using QuameLor.Core;
using static QuameLor.Core.Constants;
using QuameLor.Core.HSM;
using QuameLor.Core.Logging;
using QuameLor.Core.Login;
using eToken.Properties;
using CoreResources = QuameLor.Core.Properties.Resources;

namespace App
{
    /// <summary>
    /// ClientState.Dialogs can hold a reference to an instance as mCertsDlg. The log-out, exit and
    /// login handlers clear that reference right after closing the form.
    /// </summary>
    public class MyCertificatesForm : LocalizedForm
    {
        /// <summary>
        /// Holds every certificate in sorted order after each PopulateList, including those the
        /// usable-only filter hides. SwitchProvider passes it by ref to UpdateProviderNames.
        /// </summary>
        private List<HSMCertificate> mCertificates = null;
        /// <summary>
        /// Assigned only in the constructor and private, so the mode stays fixed for the life of
        /// the form. AfterImport changes the title, hides the Actions menu and the install and
        /// remove items, and drops two columns.
        /// </summary>
        private Mode mMode;

        /// <summary>
        /// Owns the context menu strip, so disposing the container in Dispose also releases that
        /// menu.
        /// </summary>
        private IContainer components;
        private ListView listViewCertificates;
        private ColumnHeader columnSubject;
        private ColumnHeader columnSerialNumber;
        private ColumnHeader columnExpiration;
        private Button buttonClose;
        private ColumnHeader columnStatus;
        private ContextMenuStrip contextMenuCertificate;
        private ToolStripMenuItem menuItemOpenCertificate;
        private ToolStripMenuItem menuItemInstall;
        private ToolStripMenuItem menuItemRemove;
        private ColumnHeader columnInCertStore;
        private ColumnHeader columnAuthMode;
        private ToolStripSeparator separatorContext;
        private ColumnHeader columnProvider;
        private Label labelExpiration;
        private MenuStrip menuStripMain;
        private ToolStripMenuItem menuItemActions;
        private ToolStripMenuItem menuItemChangeProvider;
        private ToolStripMenuItem menuItemSoftToken;
        private ToolStripMenuItem menuItemHardToken;
        private FlowLayoutPanel flowLayoutPanelNotes;
        private Label labelCustomNote;
        private ToolStripMenuItem menuItemUsableOnly;
        private ToolStripSeparator separatorActions1;
        private ToolStripSeparator separatorActions2;
        private ToolStripMenuItem menuItemReload;
        private ToolStripMenuItem menuItemExit;
        private ToolStripSeparator separatorActions3;
        private ToolStripMenuItem menuItemLogOut;
        private ToolStripMenuItem menuItemAddLogin;
        private ToolStripMenuItem menuItemViewYubikey;
        private ToolStripMenuItem menuItemManageYubikeys;
        private ToolStripMenuItem menuItemContextHeader;

        /// <summary>
        /// A null list gives an empty dialog. The items are copied into a new list, so later
        /// sorting does not reorder the caller's list.
        /// </summary>
        public MyCertificatesForm(List<HSMCertificate> certificates, Mode mode = Mode.FromContext) : base()
        {
            // Must run first, because the following lines set the title and menu properties on
            // controls that it creates.
            InitializeComponent();
            mMode = mode;
            if (mMode == Mode.AfterImport)
            {
                // Hiding the whole Actions menu makes reload, provider change, exit and log out
                // unreachable from a post-import dialog.
                Text = Resources.MyCerts_Title_AfterImport;
                menuItemActions.Visible = false;
            }
            var UseMS = false;
            // A Provider value of 0 or more under the machine key means the provider is set
            // machine-wide; only then is changing it from this dialog blocked. A value under the
            // user key, or no value at all, leaves the menu enabled.
            if ((int)Util.Registry_GetValue_Safe(Registry.Keys.Machine.ETOKEN, Registry.Values.Provider, -1) >= 0) // In machine space
                UseMS = true;
            else if ((int)Util.Registry_GetValue_Safe(Registry.Keys.User.ETOKEN, Registry.Values.Provider, -1) >= 0) // In user space
                UseMS = false;
            // This sets only the starting state. menuItemActions_DropDownOpening recomputes it
            // each time the menu opens and also requires a non-empty list.
            menuItemChangeProvider.Enabled = !UseMS;

            Util.FixColumnNames(listViewCertificates);

            mCertificates = new List<HSMCertificate>();
            if (certificates != null)
            {
                mCertificates.AddRange(certificates);
            }
        }

        /// <summary>
        /// The title is set first, then rows are built from the constructor's list, then the Add
        /// Login submenu is filled from the login vault.
        /// </summary>
        private void MyCertificatesForm_Load(object sender, EventArgs e)
        {
            UpdateFormTitle();
            PopulateList();
            AddLogins();
        }

        /// <summary>
        /// Rebuilds the list from mCertificates. A non-null argument replaces the stored
        /// certificates first; null keeps the current ones and only re-sorts, filters and redraws
        /// them.
        /// </summary>
        public void PopulateList(List<HSMCertificate> certificates = null)
        {
            // AppStarting shows during the rebuild. The cursor is set back to Default at the end
            // of the method.
            Cursor = Cursors.AppStarting;
            if (menuItemUsableOnly.Checked)
            {
                Logger.Log($"  Usable certificates only.", 0);
            }

            DateTime dt = DateTime.Now;
            if (certificates != null)
            {
                mCertificates.Clear();
                mCertificates.AddRange(certificates);
            }
            // A list with zero or one entries has nothing to order, so the sort is skipped.
            if (mCertificates.Count > 1)
            {
                // Ordering: expired certificates sink below the rest; among the others, enabled
                // ones come before disabled ones, then the earliest NotAfter comes first. Two
                // expired certificates are ordered among themselves by the same later rules.
                mCertificates.Sort((first, second) =>
                {
                    // Compare “Expired” status.
                    if (first.Expired != second.Expired)
                        return first.Expired ? 1 : -1;

                    // Compare “IsEnabled” status.
                    if (first.IsEnabled != second.IsEnabled)
                    {
                        // Example: A is expired, B is valid and enabled, and C is valid, disabled
                        // and has an earlier NotAfter than B. A against B returns 1 on the expiry
                        // rule. C against B returns 1 on the enabled rule before dates are
                        // compared. The order is B, C, A.
                        if (!first.IsEnabled)
                            return 1; // Disabled ones go to the bottom.
                        return -1;
                    }

                    // Compare certificate expiration.
                    DateTime T1 = first.NotAfter;
                    // CompareTo is negative when the first certificate expires sooner, so dates
                    // sort ascending. List.Sort is not stable, so entries equal on all three keys
                    // may swap places between rebuilds.
                    return T1.CompareTo(second.NotAfter);
                });
            }

            // The menu and list stay disabled while items are rebuilt so that no click can reach
            // an item that is being cleared.
            menuStripMain.Enabled = false;
            listViewCertificates.Enabled = false;

            // When a row was selected, clearing the selection raises SelectedIndexChanged. Its
            // empty-selection branch then hides labelExpiration before the rows disappear.
            listViewCertificates.SelectedItems.Clear();

            // BeginUpdate suspends repainting until EndUpdate, which comes only after the column
            // removals below. The user sees one finished redraw.
            listViewCertificates.BeginUpdate();
            listViewCertificates.Items.Clear();
            if (mCertificates != null)
            {
                // Counts only rows that pass the usable-only filter, so hidden custom certificates
                // do not trigger the note.
                int custom = 0;
                foreach (var cert in mCertificates)
                {
                    if (menuItemUsableOnly.Checked)
                    {
                        // With "usable only" checked, certificates that are unavailable or not
                        // valid are skipped in the list but kept in mCertificates, so unchecking
                        // shows them again without a reload.
                        if (cert.Status != HSMCertificate.CertStatus.Available || !cert.IsValid)
                        {
                            continue;
                        }
                    }
                    // Starts as the certificate's auth mode text and may get " *" appended below.
                    string providerType = cert.AuthModeString;
                    string providerName = string.Empty;
                    // Certificates not in the store keep an empty provider name. CSP is tested
                    // before KSP, so a certificate flagged for both shows the CSP message.
                    if (cert.InCertStore)
                    {
                        if (cert.UsesCSP)
                        {
                            providerName = Resources.Message_UnderCSP;
                        }
                        else if (cert.UsesKSP)
                        {
                            providerName = Resources.Message_UnderKSP;
                        }
                        else
                        {
                            providerName = Util.StringOrEmpty(cert.ProviderName);
                            // A certificate that is in the store under neither the CSP nor the KSP
                            // counts as custom: its provider name is shown, its mode gets an
                            // asterisk, and the count decides whether the custom note appears.
                            providerType += " *";
                            custom++;
                        }
                    }

                    // The sub-item order matches the column order set in InitializeComponent:
                    // subject, serial number, expiration, auth mode, status, in store, provider.
                    // An invalid certificate shows the lower-cased expired text, whatever its
                    // Status is.
                    ListViewItem lvi = new ListViewItem(new string[]
                    {
                        cert.GetSubjectStringForListing(),
                        cert.SerialNumber,
                        cert.NotAfter.ToString(CoreResources.Format_DateTime_HM),
                        providerType,
                        cert.IsValid ? cert.LocalizedStatus : CoreResources.Cert_Status_Expired.ToLower(),
                        cert.InCertStore ? CoreResources.Yes : CoreResources.No,
                        providerName
                    })
                    { Tag = cert };
                    // The first matching rule sets the colour: invalid, then Busy, then Error,
                    // then the close-expiry check. A busy certificate that is near expiry shows
                    // maroon and never gets the close-expiry note from the selection handler.
                    if (!cert.IsValid)
                    {
                        lvi.ForeColor = Colors.LVI_UNAVAILABLE;
                    }
                    else if (cert.Status == HSMCertificate.CertStatus.Busy)
                    {
                        lvi.ForeColor = Color.Maroon;
                    }
                    else if (cert.Status == HSMCertificate.CertStatus.Error)
                    {
                        lvi.ForeColor = Color.DarkOrange;
                    }
                    else
                    {
                        // Close-expiry marking applies only to valid, non-busy, non-error
                        // certificates whose NotAfter is still ahead of the time captured once
                        // before the loop. Example: NotAfter 20 days ahead gives 20 < 30, so it is
                        // marked; NotAfter 45 days ahead stays in the default colour.
                        DateTime dx = cert.NotAfter;
                        if (dx.CompareTo(dt) > 0)
                        {
                            dx = cert.NotAfter;
                            // TotalDays is fractional, so 29.9 days counts as close and exactly
                            // 30.0 does not.
                            if (dx.Subtract(dt).TotalDays < 30)
                            {
                                lvi.ForeColor = Colors.LVI_CLOSEEXPIRATION;
                            }
                        }
                    }

                    listViewCertificates.Items.Add(lvi);
                }

                // Show/hide the “custom” note.
                labelCustomNote.Visible = custom > 0 && mMode != Mode.AfterImport;
            }

            if (mMode == Mode.AfterImport)
            {
                // Columns are removed, never added back, so once removed they stay gone for the
                // life of this form, even across later refreshes.
                resetColumn(columnProvider);
                resetColumn(columnInCertStore);
            }
            else
            {
                // The auth mode column is dropped when the service lacks the ListCerts2
                // capability; it is kept when there is no service at all.
                if (ClientState.HsmService != null && !ClientState.HsmService.HasListCerts2)
                {
                    resetColumn(columnAuthMode);
                }
            }

            // Ends the update begun before the rows were cleared, so the column removals above are
            // drawn in the same repaint.
            listViewCertificates.EndUpdate();
            // The list and menu are re-enabled only after every row and column change is done.
            listViewCertificates.Enabled = true;
            menuStripMain.Enabled = true;
            Cursor = Cursors.Default;
        }

        /// <summary>
        /// The Contains check keeps repeated calls harmless, because PopulateList runs this on
        /// every refresh after a column is already gone.
        /// </summary>
        private void resetColumn(ColumnHeader column)
        {
            if (listViewCertificates.Columns.Contains(column))
            {
                listViewCertificates.Columns.Remove(column);
            }
        }

        /// <summary>
        /// Pressing Escape also reaches this handler, because the button is the form's
        /// CancelButton.
        /// </summary>
        private void buttonClose_Click(object sender, EventArgs e)
        {
            Logger.Log(Resources.Log_Info_ClosingList, 0);
            Close();
        }

        /// <summary>
        /// The context menu opens only on a right-click inside the focused row's bounds. A
        /// right-click on empty space below the rows shows nothing.
        /// </summary>
        private void listViewCertificates_MouseClick(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Right)
            {
                if (listViewCertificates.FocusedItem != null)
                {
                    Rectangle bounds = listViewCertificates.FocusedItem.Bounds;

                    if (bounds.Contains(e.Location))
                    {
                        if ((int)Util.Registry_GetValue_Safe(Registry.Keys.Machine.ETOKEN, Registry.Values.Provider, -1) < 0) // Not in machine space
                        {
                            _ = (int)Util.Registry_GetValue_Safe(Registry.Keys.User.ETOKEN, Registry.Values.Provider, -1);
                        }

                        // The cast gives null when the Tag is not an HSMCertificate, and each
                        // item's Enabled state below then falls back to disabled.
                        HSMCertificate cert = listViewCertificates.FocusedItem.Tag as HSMCertificate;
                        menuItemOpenCertificate.Enabled = cert != null;
                        // The mode never changes after construction, so the separator hidden here
                        // never needs to be shown again in the other branch.
                        if (mMode == Mode.AfterImport)
                        {
                            menuItemInstall.Visible = false;
                            menuItemInstall.Enabled = false;
                            menuItemRemove.Visible = false;
                            menuItemRemove.Enabled = false;
                            separatorContext.Visible = false;
                        }
                        else
                        {
                            menuItemInstall.Visible = true;
                            // Install needs a certificate that is not yet in the store, is
                            // Available and is valid. For example, an already stored certificate
                            // or a Busy one gets a greyed item.
                            menuItemInstall.Enabled = cert != null && !cert.InCertStore && cert.Status == HSMCertificate.CertStatus.Available && cert.IsValid;
                            menuItemRemove.Visible = true;
                            // Remove depends only on the in-store flag, so an expired or
                            // unavailable certificate can still be removed.
                            menuItemRemove.Enabled = cert != null && cert.InCertStore;
                        }
                        // Cursor.Position is in screen coordinates, which is what
                        // ContextMenuStrip.Show expects for this overload.
                        contextMenuCertificate.Show(Cursor.Position);
                    }
                }
            }
        }

        /// <summary>
        /// A click on the header item or the separator matches none of the three items and does
        /// nothing, once a certificate was found.
        /// </summary>
        private void contextMenuCertificate_ItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {
            // FocusedItem can be null, or its Tag can be something other than a certificate, so a
            // null check comes before any action.
            HSMCertificate hsmCert = listViewCertificates.FocusedItem == null ? null : listViewCertificates.FocusedItem.Tag as HSMCertificate;
            if (hsmCert == null) // No SelectedItem
            {
                DialogResult dr = Util.ShowMessage(this, Resources.Error_NullHSMCertificate, CoreResources.Error, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            if (e.ClickedItem.Equals(menuItemOpenCertificate)) // Open .CER file
            {
                Logger.Log($"  Opening certificate in Windows...", 0);
                // Each action closes the menu before running, so the menu is off screen while a
                // message box or external viewer is open.
                contextMenuCertificate.Close();
                OpenCertificate(hsmCert);
                return;
            }
            if (e.ClickedItem.Equals(menuItemInstall)) // "Install"
            {
                Logger.Log($"  Installing certificate in Windows...", 0);
                contextMenuCertificate.Close();
                InstallCertificate(hsmCert);
                return;
            }

            if (e.ClickedItem.Equals(menuItemRemove)) // "Remove"
            {
                Logger.Log($"  Removing certificate in Windows...", 0);
                contextMenuCertificate.Close();
                RemoveCertificate(hsmCert);
                return;
            }
        }

        /// <summary>
        /// The form's state does not change here. A nonzero return code and a thrown exception each
        /// end in an error message box, the first showing the code and the second the exception
        /// message.
        /// </summary>
        private void OpenCertificate(HSMCertificate certificate)
        {
            try
            {
                // The form's window handle is passed as the owner of the system certificate view.
                int result = Util.RunSystemCertInfo(certificate, Handle);
                if (result != 0)
                {
                    Logger.Log(string.Format("Error: SystemCertInfo returned {0}", result), 0);
                    DialogResult dr = Util.ShowMessage(this, string.Format(CoreResources.Error_SystemCertInfo_ErrorCode, result), CoreResources.Error, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }
            }
            catch (Exception ex)
            {
                Logger.Log($"Certificate Processing: {ex.Message}", 0);
                DialogResult dr = Util.ShowMessage(this, string.Format(CoreResources.Error_CertificateProcessing_Detail, ex.Message), CoreResources.Error, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
        }

        /// <summary>
        /// Installs through SystemStore rather than X509Store directly. On success the certificate
        /// is marked as in the store and the list is rebuilt, so its Install item greys out and
        /// Remove becomes available.
        /// </summary>
        private void InstallCertificate(HSMCertificate certificate)
        {
            SystemStore store = null;

            try
            {
                store = new SystemStore();
                // Open is called only when the new store does not already report itself open.
                if (!store.Opened)
                {
                    bool opened = store.Open();
                }
                // The domain check runs after the store is opened, so the finally block still
                // closes the store when the user is logged out.
                if (!ClientState.DomainResolvingPerformed)
                {
                    Logger.Log(Resources.Log_Error_ImportIntoWindows_LoggedOff, 0);
                    DialogResult dr = Util.ShowMessage(this, Resources.Error_Import_UserLoggedOut, CoreResources.Error, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }
                // The organization argument is null when CurrentUser or its FFAuth is null,
                // through the ?. chain.
                if (store.AddCert(certificate, ClientState.CurrentUser?.FFAuth?.SelectedFFOrganization))
                {
                    // The in-store flag is set only when AddCert reports success; on failure the
                    // list is left as it was and the failure is only logged.
                    certificate.SetInCertStore(true);
                    // Refresh
                    PopulateList();
                }
                else
                {
                    Logger.Log(Resources.Log_Error_ImportIntoWindows_Failed, 0);
                }
                return;
            }
            catch (Exception exc)
            {
                // The log gets the full exception text, including the stack trace, while the user
                // sees only the message.
                Logger.Log($"Error: " + exc.ToString(), 0);
                Util.ShowMessage(this, string.Format(Resources.Error_Import_Detail, exc.Message), CoreResources.Error, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            finally
            {
                // The store is closed only if it reports itself open. This covers the logged-out
                // return, the failure path and exceptions alike.
                if (store != null)
                {
                    if (store.Opened)
                    {
                        store.Close();
                    }
                }
            }
        }

        /// <summary>
        /// Removes the certificate from the current user's store named by Constants_StoreName; the
        /// X509Store name-only constructor uses CurrentUser. The X509Certificate2 built from the
        /// raw bytes is matched by content, not by object reference.
        /// </summary>
        private void RemoveCertificate(HSMCertificate certificate)
        {
            try
            {
                Logger.Log($"Removing from certificate store: " + Util.StringValueOrNullStr(certificate.Subject), 0);
                X509Store store = new X509Store(Resources.Constants_StoreName);
                store.Open(OpenFlags.ReadWrite);
                X509Certificate2 x509Certificate = new X509Certificate2(certificate.RawData);
                store.Remove(x509Certificate);
                store.Close();
                // The flag is cleared only after Remove and Close both return; an exception skips
                // it, and the row keeps showing the certificate as installed.
                certificate.SetInCertStore(false);

                DialogResult dr = Util.ShowMessage(this, Resources.Message_RemoveFinished, CoreResources.Message, MessageBoxButtons.OK, MessageBoxIcon.Information);

                // Refresh
                PopulateList();
            }
            catch (Exception exc)
            {
                // The whole exception goes to the log, while the message box shows only
                // exc.Message.
                Logger.Log(string.Format(Resources.Error_Remove_Logging, exc), 0);
                DialogResult dr = Util.ShowMessage(this, string.Format(Resources.Error_Remove_Detail, exc.Message), CoreResources.Error, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
        }

        /// <summary>
        /// The closing handler logs the close reason first, then this handler runs after the window
        /// is closed.
        /// </summary>
        private void MyCertificatesForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            // Each time this form closes, the current client operation ends, whether the user
            // closed it, picked a login, logged out or exited.
            ClientState.EndOperation();
            Logger.Log(Resources.Log_Info_ListClosed, 0);
        }

        protected override void OnCultureChanged(System.Globalization.CultureInfo culture)
        {
            base.OnCultureChanged(culture);
            UpdateFormTitle();
            // Rebuilding re-reads the resource strings for status, yes/no and the date format, so
            // the existing rows follow the new culture.
            PopulateList();
        }

        /// <summary>
        /// Nothing is appended when there is no current user or the user name is empty. Example:
        /// title "T", user name "U" and a non-Prod environment E give "T [U] (E)". The Prod
        /// environment gives "T [U]".
        /// </summary>
        private void UpdateFormTitle()
        {
            if (ClientState.CurrentUser != null)
            {
                if (!String.IsNullOrEmpty(ClientState.CurrentUser.UserName))
                {
                    // The user name is appended to the current Text, so every call adds another
                    // suffix; OnCultureChanged relies on the base class resetting the title first.
                    Text += $@" [{ClientState.CurrentUser.UserName}]";
                    var env = RegistrySettings.Debug.UserEnv;
                    if (env != ServiceEnvironment.Prod)
                    {
                        Text = string.Format("{0} ({1})", Text, env);
                    }
                }
            }
        }

        /// <summary>
        /// The selection count is checked, but the certificate is then taken from FocusedItem. With
        /// MultiSelect off these normally refer to the same row.
        /// </summary>
        private void listViewCertificates_DoubleClick(object sender, EventArgs e)
        {
            if (listViewCertificates.SelectedItems.Count == 0)
            {
                return;
            }
            HSMCertificate hsmCert = listViewCertificates.FocusedItem == null ? null : listViewCertificates.FocusedItem.Tag as HSMCertificate;
            if (hsmCert == null) // No SelectedItem
            {
                DialogResult dr = Util.ShowMessage(this, Resources.Error_NullHSMCertificate, CoreResources.Error, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            // Open .CER file
            OpenCertificate(hsmCert);
        }

        /// <summary>
        /// With MultiSelect off, index 0 is the only selected row. The label reports either an
        /// already expired date or the close-expiry note.
        /// </summary>
        private void listViewCertificates_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (listViewCertificates.SelectedItems == null || listViewCertificates.SelectedItems.Count == 0)
            {
                labelExpiration.Visible = false;
                return;
            }

            HSMCertificate hsmCert = listViewCertificates.SelectedItems[0].Tag as HSMCertificate;
            if (hsmCert == null)
            {
                labelExpiration.Visible = false;
                return;
            }

            // This compares against DateTime.Now at selection time, not the instant PopulateList
            // captured. A row can become expired between a rebuild and a later selection.
            if (hsmCert.NotAfter.CompareTo(DateTime.Now) < 0)
            {
                labelExpiration.Visible = true;
                labelExpiration.Text = string.Format(Resources.MyCerts_ExpiredOn, hsmCert.NotAfter.ToString(CoreResources.Format_DateTime_atHM));
            }
            else
            {
                // The "close to expiry" note depends on the colour set by PopulateList, so the
                // 30-day rule there and this check must keep the same colour constant.
                if (listViewCertificates.SelectedItems[0].ForeColor == Colors.LVI_CLOSEEXPIRATION)
                {
                    labelExpiration.Visible = true;
                    labelExpiration.Text = Resources.MyCerts_CloseExpiration;
                }
            }
        }

        /// <summary>
        /// Both token items route to SwitchProvider and differ only in the provider type.
        /// </summary>
        private void menuItemSoftToken_Click(object sender, EventArgs e)
        {
            Logger.Log($"Menu Item: 'Use software token'", 0);
            SwitchProvider(SystemStore.ProviderType.Software);
        }

        private void menuItemHardToken_Click(object sender, EventArgs e)
        {
            Logger.Log($"Menu Item: 'Use hardware token'", 0);
            SwitchProvider(SystemStore.ProviderType.Hardware);
        }

        /// <summary>
        /// Opens a store, asks it to change the HSM provider, and on success refreshes provider
        /// names in mCertificates and rebuilds the list. The user-space registry value is then
        /// written whatever the outcome.
        /// </summary>
        private void SwitchProvider(SystemStore.ProviderType providerType)
        {
            Logger.Log("showing provider: " + providerType + "...", 0);
            // Paired with Unindent at the end. Both try blocks catch their exceptions, so the log
            // indentation is always restored.
            Logger.Indent();

            SystemStore store = null;
            // WaitCursor stays on through the store work and the registry write, and is reset just
            // before returning.
            Cursor = Cursors.WaitCursor;
            try
            {
                store = new SystemStore();
                bool opened = store.Open();
                int result = store.ChangeHSMProvider(providerType);
                // A positive result is treated as success: provider names are refreshed into
                // mCertificates and the list is redrawn. Zero or less means no matching provider
                // was found.
                if (result > 0)
                {
                    Logger.Log(string.Format("Error: SystemStore::ChangeHSMProvider: {0}", result), 0);
                    store.UpdateProviderNames(ref mCertificates);
                    // Refresh
                    PopulateList();
                }
                else
                {
                    Logger.Log($"Error: SystemStore::ChangeHSMProvider: Not found.", 0);
                }
            }
            catch (Exception ex)
            {
                Logger.Log("The current provider can not be changed due to the following reason: " + ex.ToString(), 0);
                DialogResult dr = Util.ShowMessage(this, string.Format(Resources.Error_SwitchProvider_Detail, ex.Message), CoreResources.Error, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                if (store != null && store.Opened)
                {
                    store.Close();
                }
            }

            try
            {
                // The user-space setting is written even when the switch failed or threw, storing
                // 2 for hardware and 1 for software.
                Microsoft.Win32.Registry.SetValue(Registry.Keys.User.ETOKEN, Registry.Values.Provider,
                    providerType == SystemStore.ProviderType.Hardware ? 2 : 1);
            }
            catch (Exception exception)
            {
                Logger.Log($"Failed to update provider setting in registry: " + exception.Message, 0);
            }

            Cursor = Cursors.Default;
            Logger.Unindent();
            Logger.Log("Returned from ProviderControl", 0);
        }

        /// <summary>
        /// Returns silently when no start dialog is registered.
        /// </summary>
        private void menuItemManageYubikeys_Click(object sender, EventArgs e)
        {
            Logger.Log($"Menu Item: 'Manage my Yubikeys'", 0);
            MainForm mainForm = ClientState.Dialogs.mStartDlg;
            if (mainForm == null)
            {
                return;
            }
            mainForm.ShowAboutDialog(this);
        }

        private void menuItemViewYubikey_Click(object sender, EventArgs e)
        {
            Logger.Log($"Menu Item: 'View Yubikey console (YubiKey Manager - only)'", 0);
            // OnSetupDialogClosed is passed as the callback, so the Add Login submenu is rebuilt
            // when the setup dialog closes. With no start dialog the ?. skips the call entirely.
            ClientState.Dialogs.mStartDlg?.ShowSetupDialog(this, OnSetupDialogClosed);
        }

        /// <summary>
        /// Selected_Custom logins are always requested. Id602 and Sofa are added as flag bits only
        /// when CurrentUserData reports an eToken for them. The submenu is cleared first, so calls
        /// from Load and after setup do not duplicate items.
        /// </summary>
        private void AddLogins()
        {
            StoredLoginManager.StoredLoginType loginTypes = StoredLoginManager.StoredLoginType.Selected_Custom;
            if (CurrentUserData.IsETokenAvailableFor602ID)
            {
                loginTypes |= StoredLoginManager.StoredLoginType.Id602;
            }
            if (CurrentUserData.IsETokenAvailableForSofaLogin)
            {
                loginTypes |= StoredLoginManager.StoredLoginType.Sofa;
            }
            List<AppLogin> logins = LoginVault.GetLogins(loginTypes, false, true);
            menuItemAddLogin.DropDownItems.Clear();
            foreach (var login in logins)
            {
                // Once domain resolving has been done, the default login is left out of the list.
                if (login.IsDefault && ClientState.DomainResolvingPerformed)
                {
                    continue;
                }
                // The Tag carries the AppLogin that menuItemLogin_Click reads back and passes to
                // LogInAs.
                ToolStripMenuItem menuItem = new ToolStripMenuItem(login.Alias) { Tag = login };
                menuItem.Click += menuItemLogin_Click;
                int index = menuItemAddLogin.DropDownItems.Add(menuItem);
            }
            // The Add Login menu is shown only when at least one login item was added.
            menuItemAddLogin.Visible = menuItemAddLogin.DropDownItems.Count > 0;
        }

        private void menuItemLogin_Click(object sender, EventArgs e)
        {
            Logger.Log($"Menu Item: 'Add Login'", 0);
            var menuItem = sender as ToolStripMenuItem;
            if (menuItem == null) return;

            // The dialog is closed and its reference cleared before the new login starts, so the
            // start dialog does not reuse this instance.
            Close();
            // A Tag that is not an AppLogin reaches LogInAs as null through the as cast.
            ClientState.Dialogs.mStartDlg?.LogInAs(menuItem.Tag as AppLogin);
            ClientState.Dialogs.mCertsDlg = null;
        }

        private void menuItemLogOut_Click(object sender, EventArgs e)
        {
            Logger.Log($"Menu Item: 'Log out / Get a different token'", 0);
            // Log out ends the session without clearing the default login. Exit ends it with a
            // different flag, clears the default login and starts a new import.
            Close();
            ClientState.Dialogs.mCertsDlg = null;
            if (ClientState.Dialogs.mStartDlg != null)
            {
                // Open dialogs are closed before the session ends, and services are stopped last.
                // Close has already raised FormClosed, so EndOperation ran before these calls.
                ClientState.Dialogs.mStartDlg.CloseDialogs();
                ClientState.Dialogs.mStartDlg.EndSession(false, false);
                ClientState.Dialogs.mStartDlg.StopServices();
            }
        }

        private void menuItemExit_Click(object sender, EventArgs e)
        {
            Logger.Log($"Menu Item: 'Exit'", 0);
            Close();
            ClientState.Dialogs.mCertsDlg = null;
            if (ClientState.Dialogs.mStartDlg != null)
            {
                ClientState.Dialogs.mStartDlg.CloseDialogs();
                // The second flag differs from log out. The default login is then cleared, and a
                // fresh import starts from the start dialog.
                ClientState.Dialogs.mStartDlg.EndSession(false, true);
                bool cleared = LoginVault.ClearDefaultLogin(true);
                ClientState.Dialogs.mStartDlg.ImportCertificates();
            }
        }

        /// <summary>
        /// This is async void, so an exception after the await goes to the UI thread's handler
        /// instead of to the caller.
        /// </summary>
        public async void ReloadCertificatesAsync()
        {
            // The chained assignment disables both controls in one statement. They are re-enabled
            // after the await, before any result handling.
            this.listViewCertificates.Enabled = menuStripMain.Enabled = false;
            // Paired with EndWaiting after the await. The await cannot throw here, because the
            // task body catches nothing and only returns values.
            BeginWaiting();

            // The service call runs off the UI thread and returns either a certificate list or an
            // error string; the result's type decides the path after the await.
            var task = Task.Run(() =>
            {
                // This is true when the service is null as well as when it is unavailable, so
                // ListCertsEx below is reached only with a non-null service.
                if (ClientState.HsmService?.Available != true)
                {
                    return Resources.Error_HSM_NotAvailable;
                }
                // A return of 0 means success with certs filled. Any other value returns
                // errorMessage instead.
                if (ClientState.HsmService.ListCertsEx(string.Empty, null, out List<HSMCertificate> certs, false, out string errorMessage) == 0)
                {
                    return certs;
                }
                // The cast to object gives the three returns a common type, so Task.Run yields
                // Task<object>. Without it, string and List would have no common type.
                return (object)errorMessage;
            });

            await task;

            EndWaiting();
            listViewCertificates.Enabled = menuStripMain.Enabled = true;

            // The task has completed by now, so Result does not block. A null error message
            // matches neither pattern, and nothing is shown.
            if (task.Result is List<HSMCertificate> list)
            {
                PopulateList(list);
            }
            else if (task.Result is string errorMessage)
            {
                DialogResult dr = Util.ShowMessage(this, string.Format(Resources.Error_ListCerts_Detail, errorMessage), CoreResources.Error, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void menuItemReload_Click(object sender, EventArgs e)
        {
            Logger.Log($"Menu Item: 'Import Cables Sign'", 0);
            // The call is fire-and-forget: the handler returns at the first await, while the list
            // and menu stay disabled until the reload finishes.
            ReloadCertificatesAsync();
        }

        /// <summary>
        /// CheckOnClick flips Checked before this event fires, so PopulateList sees the new filter
        /// state.
        /// </summary>
        private void menuItemUsableOnly_CheckedChanged(object sender, EventArgs e)
        {
            Logger.Log($"Menu: Display 'Usable certificates only'", 0);
            PopulateList();
        }

        /// <summary>
        /// Reading the machine key here means a machine-wide setting added while the dialog is open
        /// still takes effect on the next menu open.
        /// </summary>
        private void menuItemActions_DropDownOpening(object sender, EventArgs e)
        {
            // This runs every time the Actions menu opens; the provider can be changed only with
            // at least one listed certificate and when no machine-wide setting exists.
            menuItemChangeProvider.Enabled = listViewCertificates.Items.Count > 0
                && (int)Util.Registry_GetValue_Safe(Registry.Keys.Machine.ETOKEN, Registry.Values.Provider, -1) < 0;
        }

        private void contextMenuCertificate_Opening(object sender, CancelEventArgs e)
        {
        }

        private void MyCertificatesForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            Logger.Log($"Exiting the app - {e.CloseReason}", 0);
        }

        /// <summary>
        /// Called by the start dialog once the setup dialog closes, so logins changed there show up
        /// in the submenu.
        /// </summary>
        private void OnSetupDialogClosed()
        {
            Logger.Log("Setup dialog closed, refreshing logins.", 0);
            AddLogins();
        }

        /// <summary>
        /// Releases the component container, then lets the base form dispose its controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates the controls, wires every event handler and applies localized text, sizes and
        /// positions from the form's resource file. The column order set here is the order
        /// PopulateList fills sub-items in.
        /// </summary>
        private void InitializeComponent()
        {
            components = new Container();
            ComponentResourceManager resources = new ComponentResourceManager(typeof(MyCertificatesForm));
            contextMenuCertificate = new ContextMenuStrip(components);
            menuItemContextHeader = new ToolStripMenuItem();
            menuItemOpenCertificate = new ToolStripMenuItem();
            separatorContext = new ToolStripSeparator();
            menuItemInstall = new ToolStripMenuItem();
            menuItemRemove = new ToolStripMenuItem();
            buttonClose = new Button();
            flowLayoutPanelNotes = new FlowLayoutPanel();
            labelCustomNote = new Label();
            labelExpiration = new Label();
            menuStripMain = new MenuStrip();
            menuItemActions = new ToolStripMenuItem();
            menuItemUsableOnly = new ToolStripMenuItem();
            separatorActions1 = new ToolStripSeparator();
            menuItemChangeProvider = new ToolStripMenuItem();
            menuItemSoftToken = new ToolStripMenuItem();
            menuItemHardToken = new ToolStripMenuItem();
            separatorActions2 = new ToolStripSeparator();
            menuItemReload = new ToolStripMenuItem();
            menuItemExit = new ToolStripMenuItem();
            separatorActions3 = new ToolStripSeparator();
            menuItemLogOut = new ToolStripMenuItem();
            menuItemAddLogin = new ToolStripMenuItem();
            menuItemViewYubikey = new ToolStripMenuItem();
            menuItemManageYubikeys = new ToolStripMenuItem();
            listViewCertificates = new ListView();
            columnSubject = new ColumnHeader();
            columnSerialNumber = new ColumnHeader();
            columnExpiration = new ColumnHeader();
            columnAuthMode = new ColumnHeader();
            columnStatus = new ColumnHeader();
            columnInCertStore = new ColumnHeader();
            columnProvider = new ColumnHeader();
            contextMenuCertificate.SuspendLayout();
            flowLayoutPanelNotes.SuspendLayout();
            menuStripMain.SuspendLayout();
            SuspendLayout();
            //
            // contextMenuCertificate
            //
            resources.ApplyResources(contextMenuCertificate, "contextMenuCertificate");
            contextMenuCertificate.ImageScalingSize = new Size(20, 20);
            contextMenuCertificate.Items.AddRange(new ToolStripItem[] { menuItemContextHeader, menuItemOpenCertificate, separatorContext, menuItemInstall, menuItemRemove });
            contextMenuCertificate.Name = "contextMenuCertificate";
            contextMenuCertificate.Opening += contextMenuCertificate_Opening;
            contextMenuCertificate.ItemClicked += contextMenuCertificate_ItemClicked;
            //
            // menuItemContextHeader
            //
            resources.ApplyResources(menuItemContextHeader, "menuItemContextHeader");
            menuItemContextHeader.Name = "menuItemContextHeader";
            //
            // menuItemOpenCertificate
            //
            resources.ApplyResources(menuItemOpenCertificate, "menuItemOpenCertificate");
            menuItemOpenCertificate.Name = "menuItemOpenCertificate";
            //
            // separatorContext
            //
            resources.ApplyResources(separatorContext, "separatorContext");
            separatorContext.Name = "separatorContext";
            //
            // menuItemInstall
            //
            resources.ApplyResources(menuItemInstall, "menuItemInstall");
            menuItemInstall.Name = "menuItemInstall";
            //
            // menuItemRemove
            //
            resources.ApplyResources(menuItemRemove, "menuItemRemove");
            menuItemRemove.Name = "menuItemRemove";
            //
            // buttonClose
            //
            resources.ApplyResources(buttonClose, "buttonClose");
            buttonClose.DialogResult = DialogResult.Cancel;
            buttonClose.Name = "buttonClose";
            buttonClose.UseVisualStyleBackColor = true;
            buttonClose.Click += buttonClose_Click;
            //
            // flowLayoutPanelNotes
            //
            resources.ApplyResources(flowLayoutPanelNotes, "flowLayoutPanelNotes");
            flowLayoutPanelNotes.Controls.Add(labelCustomNote);
            flowLayoutPanelNotes.Controls.Add(labelExpiration);
            flowLayoutPanelNotes.Name = "flowLayoutPanelNotes";
            //
            // labelCustomNote
            //
            resources.ApplyResources(labelCustomNote, "labelCustomNote");
            labelCustomNote.Name = "labelCustomNote";
            //
            // labelExpiration
            //
            resources.ApplyResources(labelExpiration, "labelExpiration");
            labelExpiration.Name = "labelExpiration";
            //
            // menuStripMain
            //
            resources.ApplyResources(menuStripMain, "menuStripMain");
            menuStripMain.ImageScalingSize = new Size(20, 20);
            menuStripMain.Items.AddRange(new ToolStripItem[] { menuItemActions, menuItemAddLogin, menuItemViewYubikey, menuItemManageYubikeys });
            menuStripMain.Name = "menuStripMain";
            //
            // menuItemActions
            //
            resources.ApplyResources(menuItemActions, "menuItemActions");
            menuItemActions.DropDownItems.AddRange(new ToolStripItem[] { menuItemUsableOnly, separatorActions1, menuItemChangeProvider, separatorActions2, menuItemReload, menuItemExit, separatorActions3, menuItemLogOut });
            menuItemActions.Name = "menuItemActions";
            menuItemActions.DropDownOpening += menuItemActions_DropDownOpening;
            //
            // menuItemUsableOnly
            //
            resources.ApplyResources(menuItemUsableOnly, "menuItemUsableOnly");
            menuItemUsableOnly.CheckOnClick = true;
            menuItemUsableOnly.Name = "menuItemUsableOnly";
            menuItemUsableOnly.CheckedChanged += menuItemUsableOnly_CheckedChanged;
            //
            // separatorActions1
            //
            resources.ApplyResources(separatorActions1, "separatorActions1");
            separatorActions1.Name = "separatorActions1";
            //
            // menuItemChangeProvider
            //
            resources.ApplyResources(menuItemChangeProvider, "menuItemChangeProvider");
            menuItemChangeProvider.DropDownItems.AddRange(new ToolStripItem[] { menuItemSoftToken, menuItemHardToken });
            menuItemChangeProvider.Name = "menuItemChangeProvider";
            //
            // menuItemSoftToken
            //
            resources.ApplyResources(menuItemSoftToken, "menuItemSoftToken");
            menuItemSoftToken.Name = "menuItemSoftToken";
            menuItemSoftToken.Click += menuItemSoftToken_Click;
            //
            // menuItemHardToken
            //
            resources.ApplyResources(menuItemHardToken, "menuItemHardToken");
            menuItemHardToken.Name = "menuItemHardToken";
            menuItemHardToken.Click += menuItemHardToken_Click;
            //
            // separatorActions2
            //
            resources.ApplyResources(separatorActions2, "separatorActions2");
            separatorActions2.Name = "separatorActions2";
            //
            // menuItemReload
            //
            resources.ApplyResources(menuItemReload, "menuItemReload");
            menuItemReload.Name = "menuItemReload";
            menuItemReload.Click += menuItemReload_Click;
            //
            // menuItemExit
            //
            resources.ApplyResources(menuItemExit, "menuItemExit");
            menuItemExit.Name = "menuItemExit";
            menuItemExit.Click += menuItemExit_Click;
            //
            // separatorActions3
            //
            resources.ApplyResources(separatorActions3, "separatorActions3");
            separatorActions3.Name = "separatorActions3";
            //
            // menuItemLogOut
            //
            resources.ApplyResources(menuItemLogOut, "menuItemLogOut");
            menuItemLogOut.Name = "menuItemLogOut";
            menuItemLogOut.Click += menuItemLogOut_Click;
            //
            // menuItemAddLogin
            //
            resources.ApplyResources(menuItemAddLogin, "menuItemAddLogin");
            menuItemAddLogin.Name = "menuItemAddLogin";
            //
            // menuItemViewYubikey
            //
            resources.ApplyResources(menuItemViewYubikey, "menuItemViewYubikey");
            menuItemViewYubikey.Name = "menuItemViewYubikey";
            menuItemViewYubikey.Click += menuItemViewYubikey_Click;
            //
            // menuItemManageYubikeys
            //
            resources.ApplyResources(menuItemManageYubikeys, "menuItemManageYubikeys");
            menuItemManageYubikeys.Name = "menuItemManageYubikeys";
            menuItemManageYubikeys.Click += menuItemManageYubikeys_Click;
            //
            // listViewCertificates
            //
            resources.ApplyResources(listViewCertificates, "listViewCertificates");
            listViewCertificates.Columns.AddRange(new ColumnHeader[] { columnSubject, columnSerialNumber, columnExpiration, columnAuthMode, columnStatus, columnInCertStore, columnProvider });
            listViewCertificates.FullRowSelect = true;
            listViewCertificates.GridLines = true;
            listViewCertificates.HideSelection = false;
            listViewCertificates.MultiSelect = false;
            listViewCertificates.Name = "listViewCertificates";
            listViewCertificates.ShowItemToolTips = true;
            listViewCertificates.UseCompatibleStateImageBehavior = false;
            listViewCertificates.View = View.Details;
            listViewCertificates.SelectedIndexChanged += listViewCertificates_SelectedIndexChanged;
            listViewCertificates.DoubleClick += listViewCertificates_DoubleClick;
            listViewCertificates.MouseClick += listViewCertificates_MouseClick;
            //
            // columns
            //
            resources.ApplyResources(columnSubject, "columnSubject");
            resources.ApplyResources(columnSerialNumber, "columnSerialNumber");
            resources.ApplyResources(columnExpiration, "columnExpiration");
            resources.ApplyResources(columnAuthMode, "columnAuthMode");
            resources.ApplyResources(columnStatus, "columnStatus");
            resources.ApplyResources(columnInCertStore, "columnInCertStore");
            resources.ApplyResources(columnProvider, "columnProvider");
            //
            // MyCertificatesForm
            //
            resources.ApplyResources(this, "$this");
            AutoScaleMode = AutoScaleMode.Font;
            CancelButton = buttonClose;
            Controls.Add(flowLayoutPanelNotes);
            Controls.Add(menuStripMain);
            Controls.Add(buttonClose);
            Controls.Add(listViewCertificates);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MainMenuStrip = menuStripMain;
            MaximizeBox = false;
            Name = "MyCertificatesForm";
            FormClosing += MyCertificatesForm_FormClosing;
            FormClosed += MyCertificatesForm_FormClosed;
            Load += MyCertificatesForm_Load;
            contextMenuCertificate.ResumeLayout(false);
            flowLayoutPanelNotes.ResumeLayout(false);
            flowLayoutPanelNotes.PerformLayout();
            menuStripMain.ResumeLayout(false);
            menuStripMain.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }

        /// <summary>
        /// Selects how the dialog behaves. FromContext is the constructor default, and AfterImport
        /// gives the reduced post-import view.
        /// </summary>
        public enum Mode
        {
            FromContext = 0,
            /// <summary>
            /// Compared in the constructor, PopulateList and the context menu handler to hide
            /// menus, columns and the custom note.
            /// </summary>
            AfterImport = 1,
        }
    }
}
