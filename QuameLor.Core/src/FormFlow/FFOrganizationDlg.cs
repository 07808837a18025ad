/*
 * Shows a fixed-size modal dialog for picking one organization. The names go into a drop-down list
 * in list order, so a combo index equals the list index. OK is enabled only while something is
 * selected. If the chosen entry has an empty ID, OK first asks the user to confirm. It then stores
 * the index in SelectedIndex and closes with DialogResult.OK; Cancel closes through its own
 * DialogResult.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using QuameLor.Core.Properties;

namespace QuameLor.Core.FormFlow
{
    public class FFOrganizationDlg : Form
    {
        private List<FFOrganization> _ffOrgs;

        private int _selectedIndex;

        private IContainer components;

        private Label lblOrgSelect;

        private ComboBox cmbOrgs;

        private Button btnOK;

        private Button btnCancel;

        public int SelectedIndex
        {
            get
            {
                return _selectedIndex;
            }
            private set
            {
                _selectedIndex = value;
            }
        }

        public FFOrganizationDlg(List<FFOrganization> list)
        {
            InitializeComponent();
            // Setting cmbOrgs.SelectedIndex to 0 below raises SelectedIndexChanged, whose handler
            // turns OK back on, so OK stays off only when the list is empty.
            btnOK.Enabled = false;
            _ffOrgs = list;
            if (cmbOrgs == null)
            {
                return;
            }
            if (list != null)
            {
                foreach (FFOrganization item in list)
                {
                    // Items are added in order so positions line up with _ffOrgs.
                    int index = cmbOrgs.Items.Add(item.Name);
                }
                if (cmbOrgs.Items.Count > 0)
                {
                    cmbOrgs.SelectedIndex = 0;
                }
            }
        }

        private void btnOK_Click(object sender, System.EventArgs e)
        {
            // Answering No keeps the dialog open; Yes, or a non-empty ID, accepts the choice.
            if (string.IsNullOrEmpty(_ffOrgs[cmbOrgs.SelectedIndex].ID) && Util.ShowMessage(this, string.Format(Resources.Warning_FormFlow_OrganizationHasNoRmsId, _ffOrgs[cmbOrgs.SelectedIndex].Name), Resources.Warning, MessageBoxButtons.YesNo, MessageBoxIcon.Question, false) == DialogResult.No)
            {
                return;
            }
            // Set only here; after Cancel it keeps its default of 0, so DialogResult tells the two
            // cases apart.
            SelectedIndex = cmbOrgs.SelectedIndex;
            DialogResult = DialogResult.OK;
            Close();
        }

        private void cmbOrgs_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            btnOK.Enabled = cmbOrgs.SelectedIndex >= 0;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Text, sizes and positions come from the form's resources through ApplyResources; the
        /// code sets only behaviour such as DropDownList style and the event handlers.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(FFOrganizationDlg));
            lblOrgSelect = new System.Windows.Forms.Label();
            cmbOrgs = new System.Windows.Forms.ComboBox();
            btnOK = new System.Windows.Forms.Button();
            btnCancel = new System.Windows.Forms.Button();
            SuspendLayout();
            resources.ApplyResources(lblOrgSelect, "lblOrgSelect");
            lblOrgSelect.Name = "lblOrgSelect";
            resources.ApplyResources(cmbOrgs, "cmbOrgs");
            cmbOrgs.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            cmbOrgs.FormattingEnabled = true;
            cmbOrgs.Name = "cmbOrgs";
            cmbOrgs.SelectedIndexChanged += new System.EventHandler(cmbOrgs_SelectedIndexChanged);
            resources.ApplyResources(btnOK, "btnOK");
            btnOK.Name = "btnOK";
            btnOK.UseVisualStyleBackColor = true;
            btnOK.Click += new System.EventHandler(btnOK_Click);
            resources.ApplyResources(btnCancel, "btnCancel");
            btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            btnCancel.Name = "btnCancel";
            btnCancel.UseVisualStyleBackColor = true;
            resources.ApplyResources(this, "$this");
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            Controls.Add(btnCancel);
            Controls.Add(btnOK);
            Controls.Add(cmbOrgs);
            Controls.Add(lblOrgSelect);
            FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "FFOrganizationDlg";
            ShowIcon = false;
            ResumeLayout(performLayout: false);
        }
    }
}
