/*
 * A two-list dialog for copying stored logins into the vault. The left list holds logins from
 * StoredLoginManager, and the right list holds the logins already in LoginVault, shown in gray.
 * Selecting a left login and adding it runs alias and duplicate checks, then appends a blue copy
 * with STICKY origin to the right list. Blue rows can be removed until they are committed.
 * Committing passes every blue row to LoginVault.AddLogin. _PendingAdded counts the uncommitted
 * blue rows and enables the commit button, while TotalAdded sums successful adds across commits so
 * the caller can read it after the dialog closes.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Collections.Generic;

using System.Drawing;
using QuameLor.Core.Logging;
using QuameLor.Core.Login;
using QuameLor.Core;

namespace App
{
	public class LoginImportDialog : LocalizedForm
	{
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.ListView LstMine;
		private System.Windows.Forms.ListView LstImport;
		private System.Windows.Forms.ColumnHeader columnHeaderAlias;
		private System.Windows.Forms.ColumnHeader columnHeaderAlias2;
		private System.Windows.Forms.ColumnHeader columnHeaderName;
		private System.Windows.Forms.ColumnHeader columnHeaderName2;
		private System.Windows.Forms.ColumnHeader columnHeaderURL;
		private System.Windows.Forms.ColumnHeader columnHeaderURL2;

		/// <summary>
		/// Read-only to callers and raised only by ImportFromLocal, so it reports vault adds from
		/// every commit during this dialog's lifetime.
		/// </summary>
		public int TotalAdded
		{
			get { return _TotalAdded; }
			private set { _TotalAdded = value; }
		}
		private int _TotalAdded = 0;

		private System.Windows.Forms.Button btnImportAdd;
		private System.Windows.Forms.Button BtnStickyRem;
		private System.Windows.Forms.Button btnStickyAdd;
		private System.Windows.Forms.Label lblMine;
		private System.Windows.Forms.Label lblImport;
		private System.Windows.Forms.Button btnCancel;
		private System.Windows.Forms.Label lblMineCount;
		private System.Windows.Forms.Label lblImportCount;

		private System.Windows.Forms.Button ImportButton;
		/// <summary>
		/// Counts blue rows not yet committed: BtnAdd_Click raises it, BtnStkRem_Click lowers it,
		/// and exportButton_Click resets it to zero.
		/// </summary>
		private int _PendingAdded;
		private Label label1;
		private FlowLayoutPanel flowLayoutPanel1;
		private FlowLayoutPanel flowLayoutPanel2;
		/// <summary>
		/// Row colour is the only marker of a row's state: gray rows already exist in the vault,
		/// and blue rows are pending copies that ImportFromLocal will add.
		/// </summary>
		private Color colourSelected = Color.Gray;
		private Color colourAdded = Color.Blue;

		/// <summary>
		/// InitializeComponent must run first because both populate methods write to the list views
		/// and count labels it creates.
		/// </summary>
		public LoginImportDialog()
		{
			InitializeComponent();
			PopulateMine();
			PopulateSticky();
		}

		private void PopulateMine()
		{
			Logger.Log(StringPool.ReadString(1504), Logger.Verbosity.FunctionHeader);
			Logger.Indent(1);
			LstMine.Items.Clear();

			StoredLoginManager.StoredLoginType loginType;
			// The flag picks the login type passed to GetLogins, which sets which stored logins
			// appear on the left.
			if (CurrentUserData.IsETokenAvailableFor602ID)
				loginType = StoredLoginManager.StoredLoginType.Login602ETokenManage;
			else
				loginType = StoredLoginManager.StoredLoginType.LoginEToken;

			IList<AppLogin> logins = StoredLoginManager.GetLogins(loginType, true);

			foreach (AppLogin login in logins)
			{
				string asURL = string.Empty;
				AppLoginCompany apploginCompany = login as AppLoginCompany;
				if (apploginCompany != null)
				{
					asURL = apploginCompany.URL;
				}
				// Columns are alias, username and URL. Only AppLoginCompany logins have a URL, so
				// other logins get an empty third column.
				ListViewItem item = new ListViewItem(new string[] { login.Alias, login.Username, asURL });
				item.Tag = login;
				LstMine.Items.Add(item);
			}
			// The pooled string is a format that takes the row count as its argument.
			lblMineCount.Text = string.Format(StringPool.ReadString(1561), LstMine.Items.Count);
			Logger.Unindent(1);
		}

		private void PopulateSticky()
		{
			Logger.Log(StringPool.ReadString(1572), Logger.Verbosity.FunctionHeader);
			Logger.Indent(1);
			LstImport.Items.Clear();

			IList<AppLogin> sticky = LoginVault.GetLogins(StoredLoginManager.StoredLoginType.Login602ETokenManage, false, true);

			foreach (AppLogin login in sticky)
			{
				// OAuth logins from the vault are never shown, so they can't take part in the
				// alias clash check in BtnAdd_Click.
				if (login is _AppLoginOAuth)
					continue;

				string asURL = string.Empty;
				AppLoginCompany apf = login as AppLoginCompany;
				if (apf != null)
				{
					asURL = apf.URL;
				}

				ListViewItem item = new ListViewItem(new string[] { login.Alias, login.Username, asURL });
				item.ForeColor = colourSelected;
				item.Tag = login;

				ListViewItem poItem = LstImport.Items.Add(item);
			}

			lblImportCount.Text = string.Format(StringPool.ReadString(1561), LstImport.Items.Count);
			Logger.Unindent(1);
		}

		private void LstMine_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			AppLogin login = null;
			if (LstMine.SelectedItems.Count > 0)
			{
				login = LstMine.SelectedItems[0].Tag as QuameLor.Core.Login.AppLogin;
			}
			// The add button is enabled only when a login is selected and its origin is not
			// ETOKEN. LstMine has MultiSelect off, so at most one row is selected.
			btnImportAdd.Enabled = login != null && login.Origin != AppLogin.eOrigin.ETOKEN;
		}

		private void BtnAdd_Click(object sender, EventArgs e)
		{
			Logger.Log(StringPool.ReadString(1629) + LstMine.SelectedItems.Count + StringPool.ReadString(1662), Logger.Verbosity.FunctionHeader);
			Logger.Indent(1);

			foreach (ListViewItem item in LstMine.SelectedItems)
			{
				AppLogin pf = (AppLogin)item.Tag;
				if (pf != null)
				{
					Logger.Log(StringPool.ReadString(1681) + Util.StringValueOrNullStr(pf.Alias) + StringPool.ReadString(1730) + pf.Username + StringPool.ReadString(1749), Logger.Verbosity.FunctionHeader);

					string asOrigAlias = pf.Alias;

					bool alreadyExists = LoginVault.HasAlias(asOrigAlias);
					bool badAlias = false;

					// Text is the first column, which holds the alias. The comparison is exact and
					// case-sensitive, and it covers both gray rows and pending blue rows.
					foreach (ListViewItem line in LstImport.Items)
					{
						if (line.Text.Equals(asOrigAlias))
						{
							Logger.Log(StringPool.ReadString(1754), Logger.Verbosity.FunctionHeader);
							badAlias = true;
							break;
						}
					}

					AppLogin pfConflict;
					// A matching login only prompts the user. Answering No skips this login, and
					// Yes goes on to the alias check.
					if (LoginVault.TryFindMatchingLogin(pf, out pfConflict))
					{
						Logger.Log(StringPool.ReadString(1817) + pf.ID + StringPool.ReadString(1860), Logger.Verbosity.FunctionHeader);
						var userResponse = Util.ShowMessage(
							this,
							string.Format(eToken.Properties.Resources.LoginImport_LoginWithIDExists, pf.Alias, pf.Username, pfConflict.Alias),
							QuameLor.Core.Properties.Resources.Warning,
							MessageBoxButtons.YesNo,
							MessageBoxIcon.Information,
							false
							);
						if (userResponse == DialogResult.No)
						{
							continue;
						}
					}

					// Either a vault alias or a right-list alias clash forces the user to pick a
					// new alias. Cancelling skips the login without adding a row.
					if (alreadyExists || badAlias)
					{
						Logger.Log(StringPool.ReadString(1895), Logger.Verbosity.FunctionHeader);
						AliasEntryDialog dlg = new AliasEntryDialog(
							asOrigAlias
							, string.Format(eToken.Properties.Resources.LoginImport_AliasExists, asOrigAlias)
							);

						if (dlg.ShowDialog(this) == DialogResult.Cancel)
						{
							Logger.Log(StringPool.ReadString(1958), Logger.Verbosity.FunctionHeader);
							continue;
						}
						asOrigAlias = dlg.Alias;
					}

					AppLogin pfNew = null;
					string urlStr = string.Empty;
					// The copy keeps the source ID, username and password but takes the final
					// alias and STICKY origin. Any login that is neither AppLogin602 nor
					// AppLoginSofa must be an AppLoginCompany, or the cast throws.
					if (pf is AppLogin602)
					{
						pfNew = new AppLogin602(pf.ID, asOrigAlias, pf.Username, pf.Password,
									AppLogin.eOrigin.STICKY, false, QuameLor.Core.ServiceEnvironment.None);
					}
					else if (pf is AppLoginSofa)
					{
						pfNew = new AppLoginSofa(pf.ID, asOrigAlias, pf.Username, pf.Password,
									AppLogin.eOrigin.STICKY, false, QuameLor.Core.ServiceEnvironment.None);
					}
					else
					{
						AppLoginCompany apfCompany = (AppLoginCompany)pf;
						urlStr = apfCompany.URL;
						pfNew = new AppLoginCompany(pf.ID, asOrigAlias, pf.Username, pf.Password,
									urlStr, AppLogin.eOrigin.STICKY, false);
					}

					System.Windows.Forms.ListViewItem poItem = new ListViewItem(
						new string[] { pfNew.Alias, pfNew.Username, urlStr });
					// This must stay equal to colourAdded, because ImportFromLocal selects rows by
					// that colour.
					poItem.ForeColor = System.Drawing.Color.Blue;
					poItem.Tag = pfNew;
					LstImport.Items.Add(poItem);

					Logger.Log(StringPool.ReadString(2063), Logger.Verbosity.FunctionHeader);
					// Scrolls to the row just appended so the user sees it.
					LstImport.EnsureVisible(LstImport.Items.Count - 1);

					++_PendingAdded;
				}

			}

			// Enables the commit button once at least one copy is pending.
			btnStickyAdd.Enabled = _PendingAdded > 0;

			Logger.Unindent(1);
			Logger.Log(StringPool.ReadString(2150), Logger.Verbosity.FunctionHeader);
		}

		private void LstSticky_SelectedIndexChanged(object sender, EventArgs e)
		{
			bool hasAlreadyAdded = false;
			foreach (ListViewItem item in LstImport.SelectedItems)
			{
				// A single gray row in the selection disables removal, so vault rows can't be
				// taken off the list.
				if (item.ForeColor == colourSelected)
				{
					hasAlreadyAdded = true;
					break;
				}
			}

			BtnStickyRem.Enabled = (LstImport.Items.Count > 0) && !hasAlreadyAdded;
		}

		private void BtnStkRem_Click(object sender, EventArgs e)
		{
			foreach (ListViewItem item in LstImport.SelectedItems)
			{
				Logger.Log(StringPool.ReadString(2177) + item.SubItems[0].Text +
							StringPool.ReadString(2210) + item.SubItems[1].Text +
							StringPool.ReadString(2235), Logger.Verbosity.FunctionHeader);
				LstImport.Items.Remove(item);
				// Each removed row lowers the pending count. For example, two pending rows both
				// removed bring it from 2 to 0, which disables the commit button.
				--_PendingAdded;
			}

			// The selection is gone after removal, so the button stays off until a new selection
			// re-enables it.
			BtnStickyRem.Enabled = false;
			btnStickyAdd.Enabled = _PendingAdded > 0;
		}

		private int ImportFromLocal()
		{
			Logger.Log(StringPool.ReadString(2306), Logger.Verbosity.FunctionHeader);
			Logger.Indent(1);

			int itemsadded = 0;

			foreach (ListViewItem item in LstImport.Items)
			{
				// Gray vault rows are skipped, so only pending copies reach AddLogin.
				if (item.ForeColor != colourAdded)
					continue;

				AppLogin rec = item.Tag as AppLogin;

				if (rec != null)
				{
					Logger.Log(StringPool.ReadString(2345) + Util.StringValueOrNullStr(rec.Alias), Logger.Verbosity.FunctionHeader);
					// Only a true return is counted. Failed adds are logged, and their row keeps
					// its colour until the list is rebuilt.
					if (LoginVault.AddLogin(rec) == true)
					{
						Logger.Log(StringPool.ReadString(2378), Logger.Verbosity.FunctionHeader);
						++itemsadded;
					}
					else
					{
						Logger.Log(StringPool.ReadString(2411), Logger.Verbosity.FunctionHeader);
					}
				}

			}
			// For example, with three blue rows of which two are accepted, the method returns 2
			// and TotalAdded grows by 2.
			TotalAdded += itemsadded;
			Logger.Log(string.Format("Added {0} users", itemsadded), Logger.Verbosity.FunctionHeader);

			Logger.Unindent(1);
			Logger.Log(StringPool.ReadString(2575), Logger.Verbosity.FunctionHeader);
			return itemsadded;
		}

        private void CancelButton_Click(object sender, System.EventArgs e)
        {
			// Closes without committing, so pending blue rows are discarded.
			DialogResult = DialogResult.Cancel;
			Close();
        }

        private void ImportButton_Click(object sender, System.EventArgs e)
        {
			// Commits the pending rows before closing with OK, so TotalAdded already includes them
			// when the caller reads it.
			ImportFromLocal();
			DialogResult = DialogResult.OK;
			Close();
        }

        private void exportButton_Click(object sender, System.EventArgs e)
        {
			int totalAdded = ImportFromLocal();
			// Every pending row was just attempted, so the counter and button reset regardless of
			// how many adds failed.
			_PendingAdded = 0;
			btnStickyAdd.Enabled = false;
			// Rebuilding from the vault turns the accepted copies gray and drops blue rows whose
			// add failed.
			PopulateSticky();
		}

		protected override void Dispose( bool disposing )
		{
			// Owned components are released only on an explicit Dispose, not from the finalizer
			// path.
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(LoginImportDialog));
			this.LstMine = new System.Windows.Forms.ListView();
			this.columnHeaderAlias = new System.Windows.Forms.ColumnHeader();
			this.columnHeaderName = new System.Windows.Forms.ColumnHeader();
			this.columnHeaderURL = new System.Windows.Forms.ColumnHeader();
			this.LstImport = new System.Windows.Forms.ListView();
			this.columnHeaderAlias2 = new System.Windows.Forms.ColumnHeader();
			this.columnHeaderName2 = new System.Windows.Forms.ColumnHeader();
			this.columnHeaderURL2 = new System.Windows.Forms.ColumnHeader();
			this.lblMine = new System.Windows.Forms.Label();
			this.lblImport = new System.Windows.Forms.Label();
			this.btnImportAdd = new System.Windows.Forms.Button();
			this.BtnStickyRem = new System.Windows.Forms.Button();
			this.ImportButton = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.label1 = new System.Windows.Forms.Label();
			this.btnStickyAdd = new System.Windows.Forms.Button();
			this.lblMineCount = new System.Windows.Forms.Label();
			this.lblImportCount = new System.Windows.Forms.Label();
			this.flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
			this.flowLayoutPanel2 = new System.Windows.Forms.FlowLayoutPanel();
			this.flowLayoutPanel1.SuspendLayout();
			this.flowLayoutPanel2.SuspendLayout();
			this.SuspendLayout();
			// 
			// LstMine
			// 
			this.LstMine.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeaderAlias,
            this.columnHeaderName,
            this.columnHeaderURL});
			this.LstMine.FullRowSelect = true;
			this.LstMine.GridLines = true;
			this.LstMine.HideSelection = false;
			resources.ApplyResources(this.LstMine, "LstMine");
			this.LstMine.MultiSelect = false;
			this.LstMine.Name = "LstMine";
			this.LstMine.ShowItemToolTips = true;
			this.LstMine.UseCompatibleStateImageBehavior = false;
			this.LstMine.View = System.Windows.Forms.View.Details;
			this.LstMine.SelectedIndexChanged += new System.EventHandler(this.LstMine_SelectedIndexChanged);
			// 
			// columnHeaderAlias
			// 
			resources.ApplyResources(this.columnHeaderAlias, "columnHeaderAlias");
			// 
			// columnHeaderName
			// 
			resources.ApplyResources(this.columnHeaderName, "columnHeaderName");
			// 
			// columnHeaderURL
			// 
			resources.ApplyResources(this.columnHeaderURL, "columnHeaderURL");
			// 
			// LstImport
			// 
			this.LstImport.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeaderAlias2,
            this.columnHeaderName2,
            this.columnHeaderURL2});
			this.LstImport.FullRowSelect = true;
			this.LstImport.GridLines = true;
			this.LstImport.HideSelection = false;
			resources.ApplyResources(this.LstImport, "LstImport");
			this.LstImport.Name = "LstImport";
			this.LstImport.ShowItemToolTips = true;
			this.LstImport.UseCompatibleStateImageBehavior = false;
			this.LstImport.View = System.Windows.Forms.View.Details;
			this.LstImport.SelectedIndexChanged += new System.EventHandler(this.LstSticky_SelectedIndexChanged);
			// 
			// columnHeaderAlias2
			// 
			resources.ApplyResources(this.columnHeaderAlias2, "columnHeaderAlias2");
			// 
			// columnHeaderName2
			// 
			resources.ApplyResources(this.columnHeaderName2, "columnHeaderName2");
			// 
			// columnHeaderURL2
			// 
			resources.ApplyResources(this.columnHeaderURL2, "columnHeaderURL2");
			// 
			// lblMine
			// 
			resources.ApplyResources(this.lblMine, "lblMine");
			this.lblMine.Name = "lblMine";
			// 
			// lblImport
			// 
			resources.ApplyResources(this.lblImport, "lblImport");
			this.lblImport.Name = "lblImport";
			// 
			// btnImportAdd
			// 
			resources.ApplyResources(this.btnImportAdd, "btnImportAdd");
			this.btnImportAdd.Name = "btnImportAdd";
			this.btnImportAdd.UseVisualStyleBackColor = true;
			this.btnImportAdd.Click += new System.EventHandler(this.BtnAdd_Click);
			// 
			// BtnStickyRem
			// 
			resources.ApplyResources(this.BtnStickyRem, "BtnStickyRem");
			this.BtnStickyRem.Name = "BtnStickyRem";
			this.BtnStickyRem.UseVisualStyleBackColor = true;
			this.BtnStickyRem.Click += new System.EventHandler(this.BtnStkRem_Click);
			// 
			// ImportButton
			// 
			resources.ApplyResources(this.ImportButton, "ImportButton");
			this.ImportButton.Name = "ImportButton";
			this.ImportButton.UseVisualStyleBackColor = true;
			this.ImportButton.Click += new System.EventHandler(this.ImportButton_Click);
			// 
			// btnCancel
			// 
			resources.ApplyResources(this.btnCancel, "btnCancel");
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.UseVisualStyleBackColor = true;
			this.btnCancel.Click += new System.EventHandler(this.CancelButton_Click);
			// 
			// label1
			// 
			resources.ApplyResources(this.label1, "label1");
			this.label1.Name = "label1";
			// 
			// btnStickyAdd
			// 
			resources.ApplyResources(this.btnStickyAdd, "btnStickyAdd");
			this.btnStickyAdd.Name = "btnStickyAdd";
			this.btnStickyAdd.UseVisualStyleBackColor = true;
			this.btnStickyAdd.Click += new System.EventHandler(this.exportButton_Click);
			// 
			// lblMineCount
			// 
			resources.ApplyResources(this.lblMineCount, "lblMineCount");
			this.lblMineCount.Name = "lblMineCount";
			// 
			// lblImportCount
			// 
			resources.ApplyResources(this.lblImportCount, "lblImportCount");
			this.lblImportCount.Name = "lblImportCount";
			// 
			// flowLayoutPanel1
			// 
			this.flowLayoutPanel1.Controls.Add(this.lblMine);
			this.flowLayoutPanel1.Controls.Add(this.lblMineCount);
			resources.ApplyResources(this.flowLayoutPanel1, "flowLayoutPanel1");
			this.flowLayoutPanel1.Name = "flowLayoutPanel1";
			// 
			// flowLayoutPanel2
			// 
			this.flowLayoutPanel2.Controls.Add(this.lblImport);
			this.flowLayoutPanel2.Controls.Add(this.lblImportCount);
			resources.ApplyResources(this.flowLayoutPanel2, "flowLayoutPanel2");
			this.flowLayoutPanel2.Name = "flowLayoutPanel2";
			// 
			// LoginImportDialog
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.flowLayoutPanel2);
			this.Controls.Add(this.flowLayoutPanel1);
			this.Controls.Add(this.btnStickyAdd);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.ImportButton);
			this.Controls.Add(this.BtnStickyRem);
			this.Controls.Add(this.btnImportAdd);
			this.Controls.Add(this.LstImport);
			this.Controls.Add(this.LstMine);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "LoginImportDialog";
			this.ShowIcon = false;
			this.flowLayoutPanel1.ResumeLayout(false);
			this.flowLayoutPanel1.PerformLayout();
			this.flowLayoutPanel2.ResumeLayout(false);
			this.flowLayoutPanel2.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion
	}
}
