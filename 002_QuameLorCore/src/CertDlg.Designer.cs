using System.Drawing;
using System.Windows.Forms;

namespace QuameLor.Core
{
    /// <summary>
    /// The designer half of CertDlg: the controls CertDlg.cs declares, laid out, and the few that only the other pieces
    /// use. Names the other pieces give the same controls point at them.
    /// </summary>
    public partial class CertDlg
    {
        // Controls named only by CertDlg.5.cs and the legend labels of CertDlg.3.cs.
        private ToolStripMenuItem CertListMenuItem;
        private ToolStripMenuItem UnqualifiedMenuItem;
        private ContextMenuStrip contextMenuStripImage;
        private ToolStripMenuItem UseCurrentImageMenuItem;
        private ToolStripMenuItem UseDefaultImageMenuItem;
        private Panel panelWait;
        private FlowLayoutPanel flowLayoutPanelWait;
        private Label c6814c64d759b6a118eff1e74e89d3a1f;
        private Label c6f21f58fa0aa894994e2cb7dc17521ec;

        // The controls of CertDlg.cs under the other pieces' names.
        private ListView cc3a3028e212da9f9cb42f43c2cd11d94 => certificatesListView;
        private ListView listViewCertificates => certificatesListView;
        private ComboBox c5d2a483f3cc75b159808fc8b653d3a1e => reasonsCombo;
        private ComboBox comboReason => reasonsCombo;
        private TextBox cbcd59cb3bd6f2a63aba2ae3e2ffd4cce => localityTextBox;
        private TextBox textBoxLocation => localityTextBox;
        private CheckBox c993e7713b4a5a19150cf8f33da2a378c => timeStampCheckBox;
        private CheckBox checkBoxTimeStamp => timeStampCheckBox;
        private CheckBox c4c38be8a8d08978848242795af605577 => _visSigEnableCheckBox;
        private CheckBox visualSignature_checkBox => _visSigEnableCheckBox;
        private CheckBox ca1b3f7a6f37a1a2c17029f2bf316c099 => _visSigTextCheckBox;
        private CheckBox checkBoxCustomText => _visSigTextCheckBox;
        private Button cab7391db49a55a75ae249ba406149b4b => editTextButton;
        private Button buttonSetCustomText => editTextButton;
        private PictureBox c6a4ba9f0954cc50909a9a2e64f01f052 => visualSignatureImagePictureBox;
        private PictureBox pictureBox => visualSignatureImagePictureBox;
        private Button ccf0941cb2c7f0d4b85a6fc4fa23d8ac5 => selectButton;
        private Button btnOk => selectButton;
        private Button c4dbe541f994d9c34124aee025104dd51 => refreshButton;
        private Button button_RefreshStoreCerts => refreshButton;
        private Button c8f23fe1d5f44fbfcba4e4528e8069b96 => importButton;
        private Label cb756a4d5e42688e07d7d2bf133207ef1 => reasonLabel;
        private ToolStripMenuItem ced3201763c641b9fbe08da50328ab0e7 => showAllMenuItem;
        private ToolStripMenuItem cc8c19baca225f13b899d5a9cb99246eb => showPublicMenuItem;
        private ToolStripMenuItem PublicMenuItem => showPublicMenuItem;
        private ToolStripMenuItem c0100ac3faf1c9974e33007d2c6347acf => showQualifiedSigningMenuItem;
        private ToolStripMenuItem QualifiedSigningMenuItem => showQualifiedSigningMenuItem;
        private ContextMenuStrip contextMenuStripInfo1 => certificateContextMenu;
        private ToolStripMenuItem InfoMenuItem => certificateMenuItem;
        private Panel cdd8b1649d0674f0b3a076f4e128de7a6 => certTypeFilterPanel;
        private Label cd56a8416712720309728b1d661b7c464 => certTypeHintLabel;
        private Panel ce7dc6b2f31cb9ad9c6cd679325898790 => messagePanel;
        private FlowLayoutPanel cfa6d36085f75b831f78869a25298ccea => statusFlowLayoutPanel;
        private Panel c726b364168ca5a08dc49483e57bb5ed9 => statusPanel;
        private Panel c4124afbda9913a19822c8687c0426dc8 => infoPanel;
        private Panel c429d4f3caa0d3b5714befd0e7df234e9 => hintPanel;
        private Label cd71770dd4f374e122b7f62a176a40c7d => hintLabel;
        private Label ce1164dd15bbf19d585d5f556dc804bd2 => statusLabel;
        private Label labelStatus => statusLabel;
        private ColumnHeader c236648db1b13b24da23e73c98917d980 => columnHeader5;
        private ColumnHeader c2c3fb1e4eb6cdf004fe8347fecb03f0f => columnHeader6;

        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            toolTip = new ToolTip(components);

            captionLabel = new Label { Location = new Point(52, 12), Size = new Size(560, 28), Text = "Select the certificate" };
            iconPictureBox = new PictureBox { Location = new Point(12, 8), Size = new Size(32, 32) };

            columnHeader1 = new ColumnHeader { Text = "Issued to", Width = 150 };
            columnHeader2 = new ColumnHeader { Text = "Issued by", Width = 120 };
            columnHeader3 = new ColumnHeader { Text = "Valid from", Width = 80 };
            columnHeader4 = new ColumnHeader { Text = "Valid to", Width = 80 };
            columnHeader5 = new ColumnHeader { Text = "Friendly name", Width = 90 };
            columnHeader6 = new ColumnHeader { Text = "Storage", Width = 76 };
            showAllMenuItem = new ToolStripMenuItem("All certificates");
            showPublicMenuItem = new ToolStripMenuItem("Public certificates");
            showQualifiedSigningMenuItem = new ToolStripMenuItem("Qualified signing certificates");
            showQualifiedSealMenuItem = new ToolStripMenuItem("Qualified seal certificates");
            UnqualifiedMenuItem = new ToolStripMenuItem("Unqualified certificates");
            certificateMenuItem = new ToolStripMenuItem("Certificate details");
            CertListMenuItem = new ToolStripMenuItem("Show");
            CertListMenuItem.DropDownItems.AddRange(new ToolStripItem[] { showAllMenuItem, showPublicMenuItem, showQualifiedSigningMenuItem, showQualifiedSealMenuItem, UnqualifiedMenuItem });
            certificateContextMenu = new ContextMenuStrip(components);
            certificateContextMenu.Items.AddRange(new ToolStripItem[] { certificateMenuItem, CertListMenuItem });
            certificatesListView = new ListView
            {
                Location = new Point(12, 46),
                Size = new Size(600, 200),
                View = View.Details,
                FullRowSelect = true,
                MultiSelect = false,
                HideSelection = false,
                ContextMenuStrip = certificateContextMenu
            };
            certificatesListView.Columns.AddRange(new[] { columnHeader1, columnHeader2, columnHeader3, columnHeader4, columnHeader5, columnHeader6 });

            messageLabel = new Label { Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleCenter, Text = "Reading certificates..." };
            messagePanel = new Panel { Size = new Size(240, 40), Visible = false, BorderStyle = BorderStyle.FixedSingle };
            messagePanel.Controls.Add(messageLabel);

            certTypeFilterLabel = new Label { Location = new Point(0, 4), AutoSize = true };
            certTypeHintLabel = new Label { Location = new Point(200, 4), AutoSize = true, Text = "Show all", Cursor = Cursors.Hand };
            certTypeFilterPanel = new Panel { Location = new Point(12, 250), Size = new Size(400, 24) };
            certTypeFilterPanel.Controls.AddRange(new Control[] { certTypeFilterLabel, certTypeHintLabel });

            refreshButton = new Button { Size = new Size(90, 24), Text = "Refresh" };
            importButton = new Button { Size = new Size(90, 24), Text = "Import..." };
            importFromFileMenuItem = new ToolStripMenuItem("From file...");
            importFromDeviceMenuItem = new ToolStripMenuItem("From device...");
            importContextMenuStrip = new ContextMenuStrip(components);
            importContextMenuStrip.Items.AddRange(new ToolStripItem[] { importFromFileMenuItem, importFromDeviceMenuItem });
            toolButtonsFlowLayoutPanel = new FlowLayoutPanel { Location = new Point(416, 250), Size = new Size(196, 30), FlowDirection = FlowDirection.RightToLeft };
            toolButtonsFlowLayoutPanel.Controls.AddRange(new Control[] { importButton, refreshButton });

            statusLabel = new Label { Dock = DockStyle.Fill };
            statusPanel = new Panel { Size = new Size(595, 18) };
            statusPanel.Controls.Add(statusLabel);
            infoLabel = new Label { Location = new Point(20, 0), AutoSize = true };
            infoPictureBox = new PictureBox { Location = new Point(0, 0), Size = new Size(16, 16) };
            infoPanel = new Panel { Size = new Size(595, 18) };
            infoPanel.Controls.AddRange(new Control[] { infoPictureBox, infoLabel });
            hintLabel = new Label { Dock = DockStyle.Fill };
            hintPanel = new Panel { Size = new Size(595, 18), Visible = false };
            hintPanel.Controls.Add(hintLabel);
            c6814c64d759b6a118eff1e74e89d3a1f = new Label { AutoSize = true, Visible = false, ForeColor = Constants.Colors.LVI_QSCD, Text = "Qualified device (QSCD)" };
            c6f21f58fa0aa894994e2cb7dc17521ec = new Label { AutoSize = true, Visible = false, ForeColor = Constants.Colors.LVI_NONQSCD, Text = "Other hardware device" };
            statusFlowLayoutPanel = new FlowLayoutPanel { Location = new Point(12, 282), Size = new Size(600, 60), FlowDirection = FlowDirection.TopDown, WrapContents = false };
            statusFlowLayoutPanel.Controls.AddRange(new Control[] { statusPanel, infoPanel, hintPanel, c6814c64d759b6a118eff1e74e89d3a1f, c6f21f58fa0aa894994e2cb7dc17521ec });

            _visSigEnableCheckBox = new CheckBox { AutoSize = true, Text = "Visible signature" };
            _visSigTextCheckBox = new CheckBox { AutoSize = true, Text = "Add text" };
            editTextButton = new Button { Size = new Size(90, 24), Text = "Edit text..." };
            visualSignatureFlowLayoutPanel = new FlowLayoutPanel { Location = new Point(0, 0), Size = new Size(500, 30) };
            visualSignatureFlowLayoutPanel.Controls.AddRange(new Control[] { _visSigEnableCheckBox, _visSigTextCheckBox, editTextButton });
            visualSignatureImagePictureBox = new PictureBox { Location = new Point(520, 0), Size = new Size(68, 68), SizeMode = PictureBoxSizeMode.CenterImage, Cursor = Cursors.Hand };
            visualSignaturePanel = new Panel { Size = new Size(600, 70) };
            visualSignaturePanel.Controls.AddRange(new Control[] { visualSignatureFlowLayoutPanel, visualSignatureImagePictureBox });
            UseCurrentImageMenuItem = new ToolStripMenuItem("Use my current image");
            UseDefaultImageMenuItem = new ToolStripMenuItem("Use the default image");
            contextMenuStripImage = new ContextMenuStrip(components);
            contextMenuStripImage.Items.AddRange(new ToolStripItem[] { UseCurrentImageMenuItem, UseDefaultImageMenuItem });

            timeStampCheckBox = new CheckBox { Location = new Point(0, 2), AutoSize = true, Text = "Add a time stamp" };
            timeStampPanel = new Panel { Size = new Size(600, 24) };
            timeStampPanel.Controls.Add(timeStampCheckBox);

            reasonLabel = new Label { Location = new Point(0, 4), AutoSize = true, Text = "Reason:" };
            reasonsCombo = new ComboBox { Location = new Point(80, 0), Size = new Size(510, 21), DropDownStyle = ComboBoxStyle.DropDownList };
            reasonsCombo.Items.AddRange(new object[] { "(no reason)", "I am the author of this document", "I agree with this document", "I have reviewed this document" });
            localityLabel = new Label { Location = new Point(0, 4), AutoSize = true, Text = "Place:" };
            localityTextBox = new TextBox { Location = new Point(77, 0), Size = new Size(510, 21) };
            localityPanel = new Panel { Location = new Point(0, 26), Size = new Size(600, 24) };
            localityPanel.Controls.AddRange(new Control[] { localityLabel, localityTextBox });
            reasonPanel = new Panel { Size = new Size(600, 52) };
            reasonPanel.Controls.AddRange(new Control[] { reasonLabel, reasonsCombo, localityPanel });

            previewButton = new Button { Location = new Point(0, 4), Size = new Size(90, 24), Text = "Preview", Visible = false };
            selectButton = new Button { Location = new Point(404, 4), Size = new Size(90, 24), Text = "Sign", Enabled = false };
            cancelButton = new Button { Location = new Point(500, 4), Size = new Size(90, 24), Text = "Cancel", DialogResult = DialogResult.Cancel };
            buttonsPanel = new Panel { Size = new Size(600, 32) };
            buttonsPanel.Controls.AddRange(new Control[] { previewButton, selectButton, cancelButton });

            optionsFlowLayoutPanel = new FlowLayoutPanel { Location = new Point(12, 344), Size = new Size(604, 200), FlowDirection = FlowDirection.TopDown, WrapContents = false };
            optionsFlowLayoutPanel.Controls.AddRange(new Control[] { visualSignaturePanel, timeStampPanel, reasonPanel, buttonsPanel });

            flowLayoutPanelWait = new FlowLayoutPanel { AutoSize = true };
            panelWait = new Panel { Dock = DockStyle.Fill, Visible = false };
            panelWait.Controls.Add(flowLayoutPanelWait);

            certificatesListView.SelectedIndexChanged += certificatesListView_SelectedIndexChanged;
            certificatesListView.MouseDoubleClick += listView1_MouseDoubleClick;
            certificatesListView.MouseClick += listViewCertificates_MouseClick;
            certificatesListView.ColumnClick += lvw_ColumnClick;
            certificateContextMenu.ItemClicked += contextMenuStripInfo1_ItemClicked;
            showPublicMenuItem.Click += PublicMenuItem_Click;
            showQualifiedSigningMenuItem.Click += QualifiedSigningMenuItem_Click;
            UnqualifiedMenuItem.Click += UnqualifiedMenuItem_Click;
            refreshButton.Click += cmdRefresh_Click;
            importButton.Click += cmdImportCert_Click;
            hintLabel.Click += buttonCertFilter_Click;
            statusFlowLayoutPanel.Resize += pnlParent_Resize;
            _visSigEnableCheckBox.CheckedChanged += chkAddSig_CheckedChanged;
            _visSigTextCheckBox.CheckedChanged += checkBoxCustomText_CheckedChanged;
            editTextButton.Click += buttonSetCustomText_Click;
            visualSignatureImagePictureBox.MouseClick += pictureBox_MouseClick;
            UseCurrentImageMenuItem.Click += UseCurrentImageMenuItem_Click;
            UseDefaultImageMenuItem.Click += UseDefaultImageMenuItem_Click;
            timeStampCheckBox.CheckedChanged += chkUseTimestamp_CheckedChanged;
            reasonsCombo.SelectedIndexChanged += tabReason_SelectedIndexChanging;
            reasonsCombo.EnabledChanged += tabReason_SelectedIndexChanged;
            previewButton.Click += cmdOCSPPreview_Click;
            selectButton.Click += buttonOK_Click;
            panelWait.Resize += panelWait_Resize;

            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(628, 556);
            Controls.AddRange(new Control[] { panelWait, messagePanel, captionLabel, iconPictureBox, certificatesListView, certTypeFilterPanel, toolButtonsFlowLayoutPanel, statusFlowLayoutPanel, optionsFlowLayoutPanel });
            AcceptButton = selectButton;
            CancelButton = cancelButton;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            KeyPreview = true;
            Text = "Certificate";
            Load += CertDlg_Load;
            FormClosing += CertDlg_FormClosing;
            FormClosed += CertDlg_FormClosed;
            KeyDown += CertDlg_KeyDown;
        }
    }
}
