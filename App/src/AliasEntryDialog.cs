/*
 * A modal dialog that asks for an alias for a stored login. The constructor fills the text box and
 * the optional description. The OK handler refuses names that LoginVault already holds. The Alias
 * property is set only when the dialog closes through OK.
 */
namespace App
{
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;

    using QuameLor.Core;
    using QuameLor.Core.Properties;

    public class AliasEntryDialog : LocalizedForm
    {
        private IContainer components;
        private Label lblName;
        private TextBox txtName;
        private Button btnOk;
        private Button btnCancel;
        private Label lblDescription;
        private FlowLayoutPanel tlpName;
        private Panel pnlAlias;
        private FlowLayoutPanel tlpWrap;
        private Panel pnlButtons;

        public AliasEntryDialog(string alias, string message = null)
        {
            InitializeComponent();
            SetAlias(alias);
            SetMessage(message);
        }

        /// <summary>
        /// Stays null until OK is accepted with a name that LoginVault does not already hold.
        /// </summary>
        public String Alias { get; private set; }

        public void SetAlias(string alias)
        {
            txtName.Text = Util.StringOrEmpty(alias);
        }

        public void SetMessage(string message)
        {
            // A null or empty message keeps the description text loaded from resources.
            if (!String.IsNullOrEmpty(message))
            {
                lblDescription.Text = message;
            }
        }

        private void btnOk_Click(object sender, EventArgs e)
        {
            // If the name is a duplicate and the user picks OK in the warning, the handler returns
            // without closing so the name can be edited. Cancel closes the whole dialog with
            // DialogResult.Cancel and leaves Alias unset.
            if (LoginVault.HasAlias(txtName.Text))
            {
                if (Util.ShowMessage(this, string.Format(Resources.Warning_StoredLogin_AliasExists, txtName.Text), Resources.Warning, MessageBoxButtons.OKCancel, MessageBoxIcon.Warning) == DialogResult.Cancel)
                {
                    DialogResult = DialogResult.Cancel;
                    Close();
                }
                return;
            }
            Alias = txtName.Text;
            DialogResult = DialogResult.OK;
            Close();
        }

        private void txtName_TextChanged(object sender, EventArgs e)
        {
            // Names made only of whitespace cannot be submitted.
            btnOk.Enabled = !string.IsNullOrWhiteSpace(txtName.Text);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(AliasEntryDialog));
            lblName = new Label();
            txtName = new TextBox();
            btnOk = new Button();
            btnCancel = new Button();
            lblDescription = new Label();
            tlpName = new FlowLayoutPanel();
            pnlAlias = new Panel();
            tlpWrap = new FlowLayoutPanel();
            pnlButtons = new Panel();
            tlpName.SuspendLayout();
            pnlAlias.SuspendLayout();
            tlpWrap.SuspendLayout();
            pnlButtons.SuspendLayout();
            SuspendLayout();
            // 
            // lblName
            // 
            resources.ApplyResources(lblName, "lblName");
            lblName.Name = "lblName";
            // 
            // txtName
            // 
            resources.ApplyResources(txtName, "txtName");
            txtName.Name = "txtName";
            txtName.TextChanged += new EventHandler(txtName_TextChanged);
            // 
            // btnOk
            // 
            resources.ApplyResources(btnOk, "btnOk");
            btnOk.Name = "btnOk";
            btnOk.UseVisualStyleBackColor = true;
            btnOk.Click += new EventHandler(btnOk_Click);
            // 
            // btnCancel
            // 
            resources.ApplyResources(btnCancel, "btnCancel");
            btnCancel.DialogResult = DialogResult.Cancel;
            btnCancel.Name = "btnCancel";
            btnCancel.UseVisualStyleBackColor = true;
            // 
            // lblDescription
            // 
            resources.ApplyResources(lblDescription, "lblDescription");
            lblDescription.Name = "lblDescription";
            // 
            // tlpName
            // 
            resources.ApplyResources(tlpName, "tlpName");
            tlpName.Controls.Add(lblDescription);
            tlpName.Controls.Add(pnlAlias);
            tlpName.Name = "tlpName";
            // 
            // pnlAlias
            // 
            pnlAlias.Controls.Add(txtName);
            pnlAlias.Controls.Add(lblName);
            resources.ApplyResources(pnlAlias, "pnlAlias");
            pnlAlias.Name = "pnlAlias";
            // 
            // tlpWrap
            // 
            resources.ApplyResources(tlpWrap, "tlpWrap");
            tlpWrap.Controls.Add(tlpName);
            tlpWrap.Controls.Add(pnlButtons);
            tlpWrap.Name = "tlpWrap";
            // 
            // pnlButtons
            // 
            pnlButtons.Controls.Add(btnCancel);
            pnlButtons.Controls.Add(btnOk);
            resources.ApplyResources(pnlButtons, "pnlButtons");
            pnlButtons.Name = "pnlButtons";
            // 
            // GetAliasForm
            // 
            AcceptButton = btnOk;
            resources.ApplyResources(this, "$this");
            AutoScaleMode = AutoScaleMode.Font;
            CancelButton = btnCancel;
            Controls.Add(tlpWrap);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "GetAliasForm";
            ShowIcon = false;
            ShowInTaskbar = false;
            tlpName.ResumeLayout(false);
            tlpName.PerformLayout();
            pnlAlias.ResumeLayout(false);
            pnlAlias.PerformLayout();
            tlpWrap.ResumeLayout(false);
            tlpWrap.PerformLayout();
            pnlButtons.ResumeLayout(false);
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
