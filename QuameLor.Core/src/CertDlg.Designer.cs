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
        // Controls named only by CertDlg.ProfileAndEvents.cs and the legend labels of CertDlg.Listing.cs.
        private ToolStripMenuItem CertListMenuItem;
        private ToolStripMenuItem UnqualifiedMenuItem;
        private ContextMenuStrip contextMenuStripImage;
        private ToolStripMenuItem UseCurrentImageMenuItem;
        private ToolStripMenuItem UseDefaultImageMenuItem;
        private Panel panelWait;
        private FlowLayoutPanel flowLayoutPanelWait;
        private Label qscdLabel;
        private Label nonQscdLabel;

        // The controls of CertDlg.cs under the other pieces' names.
        private ListView listViewCertificates => certificatesListView;
        private ComboBox comboReason => reasonsCombo;
        private TextBox textBoxLocation => localityTextBox;
        private CheckBox checkBoxTimeStamp => timeStampCheckBox;
        private CheckBox visualSignature_checkBox => _visSigEnableCheckBox;
        private CheckBox checkBoxCustomText => _visSigTextCheckBox;
        private Button buttonSetCustomText => editTextButton;
        private PictureBox pictureBox => visualSignatureImagePictureBox;
        private Button btnOk => selectButton;
        private Button button_RefreshStoreCerts => refreshButton;
        private ToolStripMenuItem PublicMenuItem => showPublicMenuItem;
        private ToolStripMenuItem QualifiedSigningMenuItem => showQualifiedSigningMenuItem;
        private ContextMenuStrip contextMenuStripInfo1 => certificateContextMenu;
        private ToolStripMenuItem InfoMenuItem => certificateMenuItem;
        private Label labelStatus => statusLabel;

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
            qscdLabel = new Label { AutoSize = true, Visible = false, ForeColor = Constants.Colors.LVI_QSCD, Text = "Qualified device (QSCD)" };
            nonQscdLabel = new Label { AutoSize = true, Visible = false, ForeColor = Constants.Colors.LVI_NONQSCD, Text = "Other hardware device" };
            statusFlowLayoutPanel = new FlowLayoutPanel { Location = new Point(12, 282), Size = new Size(600, 60), FlowDirection = FlowDirection.TopDown, WrapContents = false };
            statusFlowLayoutPanel.Controls.AddRange(new Control[] { statusPanel, infoPanel, hintPanel, qscdLabel, nonQscdLabel });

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
