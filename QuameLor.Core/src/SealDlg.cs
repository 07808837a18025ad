/*
 * Provides a modal PIN-entry dialog, a settings holder for signing, a read-only preview of bytes
 * decoded as UTF-8, and a double-precision size. SealDlg reads its option flags once in the
 * constructor to pick which hash panel shows and whether OK starts enabled. Each text change
 * re-checks whether OK is allowed. OK or Return copies the PIN and checkbox state into fields that
 * the read-only properties expose, then closes with DialogResult.OK. SignatureProperties gets its
 * defaults from Reset, which the constructor calls.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Text;
using System.Windows.Forms;

namespace QuameLor.Core
{
    public class SealDlg : Form
    {
        #region Nested Types

        /// <summary>
        /// The values are separate bits, so they combine: DisplayHashCheckbox | AllowEmptyPIN is 3,
        /// and each one is tested with a bitwise AND against mOptions.
        /// </summary>
        [Flags]
        public enum Options
        {
            DisplayHashCheckbox = 1,
            AllowEmptyPIN = 1 << 1,
        }

        #endregion //Nested Types

        #region Fields

        const bool mIsFinalVaraint = true;

        /// <summary>
        /// These are written only in btnOK_Click, so after Cancel PIN stays null and HashOnly stays
        /// false on a new dialog.
        /// </summary>
        string mPIN;
        bool mHash;
        /// <summary>
        /// Kept so that TextChanged can re-check AllowEmptyPIN after construction.
        /// </summary>
        Options mOptions;

        private IContainer components = null;
        private Label mLblPIN;
        private TextBox mPINTextBox;
        private Button mBtnOK;
        private Button mBtnCancel;
        private OpenFileDialog mOpenFileDialog;
        private CheckBox mOptHash;
        private FlowLayoutPanel mFlowPanel;
        private Panel mPnlPIN;
        private Panel mPnlHashRegular;
        private Panel mPnlHashEmpty;

        #endregion //Fields

        #region Construction

        /// <summary>
        /// With the default options the hash checkbox is shown and a non-blank PIN is required.
        /// </summary>
        public SealDlg(Options options = Options.DisplayHashCheckbox, string title = null)
        {
            InitializeComponent();
            mOptions = options;
            bool bHashCheckBox = (mOptions & Options.DisplayHashCheckbox) != 0;
            mPnlHashRegular.Visible = bHashCheckBox;
            // Exactly one of the two hash panels is visible.
            mPnlHashEmpty.Visible = !bHashCheckBox;
            // The box starts blank and TextChanged has not fired yet, so OK starts disabled unless
            // empty PINs are allowed.
            mBtnOK.Enabled = (mOptions & Options.AllowEmptyPIN) != 0;
            // A null, empty or whitespace title keeps the caption from resources.
            if (!string.IsNullOrWhiteSpace(title))
                this.Text = title;
        }

        #endregion //Construction

        #region Properties

        public string PIN { get { return mPIN; } }
        public bool HashOnly { get { return mHash; } }

        #endregion //Properties

        #region Messages

        private void btnOK_Click(object sender, EventArgs e)
        {
            // When the text box is disabled, mPIN keeps its earlier value, which is null on a
            // fresh dialog.
            if (mPINTextBox.Enabled)
                mPIN = mPINTextBox.Text;
            // This is read even when the checkbox panel is hidden.
            mHash = mOptHash.Checked;
            this.DialogResult = DialogResult.OK;
            this.Close();
        }

        private void mPINTextBox_TextChanged(object sender, EventArgs e)
        {
            // Trim makes whitespace-only input count as empty: "  " gives length 0, so OK stays
            // disabled unless AllowEmptyPIN is set.
            mBtnOK.Enabled = (mOptions & Options.AllowEmptyPIN) != 0 || mPINTextBox.Text.Trim().Length > 0;
        }

        private void mPINTextBox_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Return)
            {
                // Return submits only while OK is enabled, so the TextChanged rule also governs
                // the keyboard; btnOK_Click ignores its arguments, so nulls are passed.
                if (mBtnOK.Enabled) btnOK_Click(null, null);
            }
        }

        #endregion //Messages

        private void SealDlg_Load(object sender, EventArgs e)
        {
            this.ActiveControl = mPINTextBox;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// The text box masks input with the system password character, and Cancel closes with
        /// DialogResult.Cancel without calling btnOK_Click.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(SealDlg));
            this.mLblPIN = new Label();
            this.mPINTextBox = new TextBox();
            this.mBtnOK = new Button();
            this.mBtnCancel = new Button();
            this.mOpenFileDialog = new OpenFileDialog();
            this.mOptHash = new CheckBox();
            this.mFlowPanel = new FlowLayoutPanel();
            this.mPnlHashEmpty = new Panel();
            this.mPnlPIN = new Panel();
            this.mPnlHashRegular = new Panel();
            this.mFlowPanel.SuspendLayout();
            this.mPnlPIN.SuspendLayout();
            this.mPnlHashRegular.SuspendLayout();
            this.SuspendLayout();
            // 
            // mLblPIN
            // 
            resources.ApplyResources(this.mLblPIN, "mLblPIN");
            this.mLblPIN.Name = "mLblPIN";
            // 
            // mPINTextBox
            // 
            resources.ApplyResources(this.mPINTextBox, "mPINTextBox");
            this.mPINTextBox.Name = "mPINTextBox";
            this.mPINTextBox.UseSystemPasswordChar = true;
            this.mPINTextBox.TextChanged += new EventHandler(this.mPINTextBox_TextChanged);
            this.mPINTextBox.KeyUp += new KeyEventHandler(this.mPINTextBox_KeyUp);
            // 
            // mBtnOK
            // 
            resources.ApplyResources(this.mBtnOK, "mBtnOK");
            this.mBtnOK.Name = "mBtnOK";
            this.mBtnOK.UseVisualStyleBackColor = true;
            this.mBtnOK.Click += new EventHandler(this.btnOK_Click);
            // 
            // mBtnCancel
            // 
            resources.ApplyResources(this.mBtnCancel, "mBtnCancel");
            this.mBtnCancel.DialogResult = DialogResult.Cancel;
            this.mBtnCancel.Name = "mBtnCancel";
            this.mBtnCancel.UseVisualStyleBackColor = true;
            // 
            // mOptHash
            // 
            resources.ApplyResources(this.mOptHash, "mOptHash");
            this.mOptHash.Name = "mOptHash";
            this.mOptHash.UseVisualStyleBackColor = true;
            // 
            // mFlowPanel
            // 
            resources.ApplyResources(this.mFlowPanel, "mFlowPanel");
            this.mFlowPanel.Controls.Add(this.mPnlHashEmpty);
            this.mFlowPanel.Controls.Add(this.mPnlPIN);
            this.mFlowPanel.Controls.Add(this.mPnlHashRegular);
            this.mFlowPanel.Name = "mFlowPanel";
            // 
            // mPnlHashEmpty
            // 
            resources.ApplyResources(this.mPnlHashEmpty, "mPnlHashEmpty");
            this.mPnlHashEmpty.Name = "mPnlHashEmpty";
            // 
            // mPnlPIN
            // 
            this.mPnlPIN.Controls.Add(this.mLblPIN);
            this.mPnlPIN.Controls.Add(this.mPINTextBox);
            resources.ApplyResources(this.mPnlPIN, "mPnlPIN");
            this.mPnlPIN.Name = "mPnlPIN";
            // 
            // mPnlHashRegular
            // 
            this.mPnlHashRegular.Controls.Add(this.mOptHash);
            resources.ApplyResources(this.mPnlHashRegular, "mPnlHashRegular");
            this.mPnlHashRegular.Name = "mPnlHashRegular";
            // 
            // SealDlg
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.mFlowPanel);
            this.Controls.Add(this.mBtnCancel);
            this.Controls.Add(this.mBtnOK);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SealDlg";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.Load += new EventHandler(this.SealDlg_Load);
            this.mFlowPanel.ResumeLayout(false);
            this.mPnlPIN.ResumeLayout(false);
            this.mPnlPIN.PerformLayout();
            this.mPnlHashRegular.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        #endregion
    }

    /// <summary>
    /// Plain mutable fields that carry the settings for one signature.
    /// </summary>
    public class SignatureProperties
    {
        public string Locality;
        public string Reason;
        public string Contact;

        public string Text;
        public Rectangle? VisSignRect;
        public int VisSignPage;
        public bool AddTimestamp;
        public string TSAURL;

        public string TSAUsername;
        public string TSAPassword;

        public string ImagePath;

        public VisualSignatureImageOrigin ImageOrigin;

        public string BGLogoPath;

        public bool UseImage;
        public bool UseTransparency;
        public bool DisableMessages;

        public bool UseText;
        public bool UseHeaderText;
        public string HeaderText;

        public bool SigningEmptyField;
        public string EmptySignatureFieldName;

        public bool TimeStampAdded;
        public SignLog.SignatureType SigType;
        public bool BluetoothRememberBatchSigningCertPass;

        public string HashAlgorithm;

        /// <summary>
        /// Kept out of JSON output, since it holds a live UI control.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public System.Windows.Forms.Control UIContext;

        public DateTime SignatureTime;

        public string JobID;

        public bool DisposeDocument;

        public int DigestAlgoritm;


        public uint ReservedSpace;

        public SignatureProperties()
        {
            Reset();
        }

        /// <summary>
        /// Fields not assigned here, such as ImageOrigin, BGLogoPath, SigningEmptyField,
        /// EmptySignatureFieldName and ReservedSpace, keep their current values when Reset is
        /// called on a used instance.
        /// </summary>
        public void Reset()
        {
            Locality = Reason = Contact = null;
            Text = null;
            HeaderText = null;
            VisSignPage = 0;
            VisSignRect = null;
            AddTimestamp = false;
            UseImage = true;
            UseTransparency = true;
            // If Common.DefaultTSA is null, all three TSA fields become null.
            TSAURL = Common.DefaultTSA?.Url;
            TSAUsername = Common.DefaultTSA?.User;
            TSAPassword = Common.DefaultTSA?.Password;
            ImagePath = null;
            SigType = SignLog.SignatureType.Default;
            DisableMessages = false;
            TimeStampAdded = false;
            BluetoothRememberBatchSigningCertPass = false;
            HashAlgorithm = "";
            UseText = UseHeaderText = true;
            UIContext = null;
            SignatureTime = DateTime.MinValue;
            JobID = null;
            DisposeDocument = true;
            DigestAlgoritm = 28932;
        }
    }

    public class SignDataPreviewDlg : Form
    {
        #region Fields

        private IContainer components = null;
        private TextBox mDataTextBox;
        private Button btnOK;
        private Label mLblData;

        #endregion //Fields

        #region Construction

        /// <summary>
        /// When data is null, the box stays empty.
        /// </summary>
        public SignDataPreviewDlg(byte[] data)
        {
            InitializeComponent();
            if (data != null)
            {
                try
                {
                    mDataTextBox.Text = Encoding.UTF8.GetString(data);
                }
                catch (Exception ex)
                {
                    // If decoding throws, the exception text is shown in an error dialog, and the
                    // preview still opens with an empty box.
                    DetailedMessageDlg dlg = new DetailedMessageDlg(Properties.Resources.Error_SignDataPreview,
                        Properties.Resources.Error, ex.ToString(),
                        DetailedMessageDlg.DMButtons.OK, MessageBoxIcon.Error);
                    DialogResult dlgResult = dlg.ShowDialog(this, false);
                }
            }
            // The OK button takes focus instead of the read-only text.
            this.btnOK.Select();
            this.btnOK.Focus();
        }

        #endregion //Construction

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// btnOK closes the dialog with DialogResult.Cancel, and the text box is read-only.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(SignDataPreviewDlg));
            this.mDataTextBox = new TextBox();
            this.btnOK = new Button();
            this.mLblData = new Label();
            this.SuspendLayout();
            // 
            // mDataTextBox
            // 
            resources.ApplyResources(this.mDataTextBox, "mDataTextBox");
            this.mDataTextBox.Name = "mDataTextBox";
            this.mDataTextBox.ReadOnly = true;
            // 
            // btnOK
            // 
            resources.ApplyResources(this.btnOK, "btnOK");
            this.btnOK.DialogResult = DialogResult.Cancel;
            this.btnOK.Name = "btnOK";
            this.btnOK.UseVisualStyleBackColor = true;
            // 
            // mLblData
            // 
            resources.ApplyResources(this.mLblData, "mLblData");
            this.mLblData.Name = "mLblData";
            // 
            // SignDataPreviewDlg
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.mLblData);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.mDataTextBox);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SignDataPreviewDlg";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }

    public class SizeD
    {
        public double Width;
        public double Height;

        public SizeD()
        {
        }

        /// <summary>
        /// Builds a square: SizeD(3) gives Width 3 and Height 3.
        /// </summary>
        public SizeD(double size) : this(size, size)
        {
        }

        public SizeD(double width, double height)
        {
            Width = width;
            Height = height;
        }

        public override string ToString()
        {
            // Formats with the current culture, for example "2.5x4".
            return $"{Width}x{Height}";
        }
    }
}
