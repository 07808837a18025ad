/*
 * Shows a fixed-size dialog with a hand stock icon, a wrapped message, an OK button and an
 * optional register button that opens a link. The constructor fills in the texts, grows the form
 * by however much the message label grew, loads the icon and plays the system beep. The register
 * and OK buttons close the dialog with DialogResult Yes and Ignore. The stock icon is released
 * when the form closes.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Media;
using System.Windows.Forms;
using QuameLor.Core.Logging;

namespace QuameLor.Core
{
    public class NotRegisteredDlg : Form
    {
        private string _regUrl = null;
        private StockIcon _stockIcon = null;

        private IContainer components;
        private PictureBox pictureBoxIcon;
        private Label labelMessage;
        private FlowLayoutPanel flowLayoutPanel;
        private Button buttonRegister;
        private Button buttonOK;

        public NotRegisteredDlg(string message, string title, string regUrl, string regButtonText, string okButtonText = null)
        {
            InitializeComponent();

            Logger.Log(nameof(NotRegisteredDlg), Logger.Verbosity.DEFAULT);

            int formerHeight = labelMessage.Height;

            // A maximum height of 0 leaves the height unbounded, so only the width is fixed and
            // long text can grow the label downward.
            labelMessage.MaximumSize = new Size(labelMessage.Width, 0);
            labelMessage.Text = message;

            if (string.IsNullOrEmpty(regUrl))
                buttonRegister.Visible = false;
            else
            {
                // An empty URL hides the button, so the click handler only runs once a URL has
                // been stored.
                _regUrl = regUrl;
                buttonRegister.Text = regButtonText;
            }

            if (!string.IsNullOrEmpty(okButtonText))
            {
                buttonOK.Text = okButtonText;
            }

            if (!String.IsNullOrEmpty(title))
                Text = title;

            // Only growth is applied: a label going from 20 to 52 pixels adds 32 to the form, and
            // a label that shrinks leaves the form height unchanged.
            int diff = labelMessage.Height - formerHeight;
            if (diff > 0)
                Height += diff;

            _stockIcon = new StockIcon(MessageBoxIcon.Hand, false);
            pictureBoxIcon.Image = _stockIcon.GetImage();

            SystemSounds.Beep.Play();
        }

        void buttonRegister_Click(object sender, EventArgs e)
        {
            Util.OpenLink(this, _regUrl, null);
        }

        void flowLayoutPanel_Paint(object sender, PaintEventArgs e)
        {
            // Recenters the button panel on every paint; with a form width of 400 and a panel
            // width of 180, Left becomes 110.
            flowLayoutPanel.Left = (Width - flowLayoutPanel.Width) / 2;
        }

        void NotRegisteredDlg_FormClosing(object sender, FormClosingEventArgs e)
        {
            _stockIcon?.Destroy();
        }

        #region Windows Form Designer generated code

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                components?.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(NotRegisteredDlg));
            this.pictureBoxIcon = new PictureBox();
            this.labelMessage = new Label();
            this.flowLayoutPanel = new FlowLayoutPanel();
            this.buttonRegister = new Button();
            this.buttonOK = new Button();
            ((ISupportInitialize)(this.pictureBoxIcon)).BeginInit();
            this.flowLayoutPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // pictureBoxIcon
            // 
            resources.ApplyResources(this.pictureBoxIcon, "pictureBoxIcon");
            this.pictureBoxIcon.Name = "pictureBoxIcon";
            this.pictureBoxIcon.TabStop = false;
            // 
            // labelMessage
            // 
            resources.ApplyResources(this.labelMessage, "labelMessage");
            this.labelMessage.Name = "labelMessage";
            // 
            // flowLayoutPanel
            // 
            resources.ApplyResources(this.flowLayoutPanel, "flowLayoutPanel");
            this.flowLayoutPanel.BackColor = SystemColors.Control;
            this.flowLayoutPanel.Controls.Add(this.buttonRegister);
            this.flowLayoutPanel.Controls.Add(this.buttonOK);
            this.flowLayoutPanel.Name = "flowLayoutPanel";
            this.flowLayoutPanel.Paint += new PaintEventHandler(this.flowLayoutPanel_Paint);
            // 
            // buttonRegister
            // 
            resources.ApplyResources(this.buttonRegister, "buttonRegister");
            this.buttonRegister.DialogResult = DialogResult.Yes;
            this.buttonRegister.Name = "buttonRegister";
            this.buttonRegister.UseVisualStyleBackColor = true;
            this.buttonRegister.Click += new System.EventHandler(this.buttonRegister_Click);
            // 
            // buttonOK
            // 
            this.buttonOK.DialogResult = DialogResult.Ignore;
            resources.ApplyResources(this.buttonOK, "buttonOK");
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.UseVisualStyleBackColor = true;
            // 
            // NotRegisteredDlg
            // 
            this.AutoScaleMode = AutoScaleMode.None;
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this.flowLayoutPanel);
            this.Controls.Add(this.labelMessage);
            this.Controls.Add(this.pictureBoxIcon);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "NotRegisteredDlg";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.FormClosing += new FormClosingEventHandler(this.NotRegisteredDlg_FormClosing);
            ((ISupportInitialize)(this.pictureBoxIcon)).EndInit();
            this.flowLayoutPanel.ResumeLayout(false);
            this.flowLayoutPanel.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
