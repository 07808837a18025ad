namespace App
{
  public partial class AboutForm
  {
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
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AboutForm));
      this.labelVersion = new System.Windows.Forms.Label();
      this.labelLegal = new System.Windows.Forms.Label();
      this.labelMainCd = new System.Windows.Forms.Label();
      this.linkLabelSupport = new System.Windows.Forms.LinkLabel();
      this.labelLicense = new System.Windows.Forms.Label();
      this.linkLabelLicense = new System.Windows.Forms.LinkLabel();
      this.labelDisclaimer = new System.Windows.Forms.Label();
      this.pictureBoxLogo = new System.Windows.Forms.PictureBox();
      this.labelToolkitVersion = new System.Windows.Forms.Label();
      this.linkLabelUpdateAvailable = new System.Windows.Forms.LinkLabel();
      ((System.ComponentModel.ISupportInitialize) (this.pictureBoxLogo)).BeginInit();
      this.SuspendLayout();
      // 
      // labelVersion
      // 
      resources.ApplyResources(this.labelVersion, "labelVersion");
      this.labelVersion.Name = "labelVersion";
      // 
      // labelLegal
      // 
      resources.ApplyResources(this.labelLegal, "labelLegal");
      this.labelLegal.Name = "labelLegal";
      // 
      // labelMainCd
      // 
      resources.ApplyResources(this.labelMainCd, "labelMainCd");
      this.labelMainCd.Name = "labelMainCd";
      // 
      // linkLabelSupport
      // 
      this.linkLabelSupport.ActiveLinkColor = System.Drawing.Color.FromArgb(((int) (((byte) (4)))), ((int) (((byte) (39)))), ((int) (((byte) (92)))));
      resources.ApplyResources(this.linkLabelSupport, "linkLabelSupport");
      this.linkLabelSupport.Cursor = System.Windows.Forms.Cursors.Hand;
      this.linkLabelSupport.LinkColor = System.Drawing.Color.FromArgb(((int) (((byte) (4)))), ((int) (((byte) (39)))), ((int) (((byte) (92)))));
      this.linkLabelSupport.Name = "linkLabelSupport";
      this.linkLabelSupport.TabStop = true;
      this.linkLabelSupport.VisitedLinkColor = System.Drawing.Color.FromArgb(((int) (((byte) (4)))), ((int) (((byte) (39)))), ((int) (((byte) (92)))));
      this.linkLabelSupport.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.OnLinkSupportClick);
      // 
      // labelLicense
      // 
      resources.ApplyResources(this.labelLicense, "labelLicense");
      this.labelLicense.Name = "labelLicense";
      // 
      // linkLabelLicense
      // 
      this.linkLabelLicense.ActiveLinkColor = System.Drawing.Color.FromArgb(((int) (((byte) (4)))), ((int) (((byte) (39)))), ((int) (((byte) (92)))));
      resources.ApplyResources(this.linkLabelLicense, "linkLabelLicense");
      this.linkLabelLicense.Cursor = System.Windows.Forms.Cursors.Hand;
      this.linkLabelLicense.LinkColor = System.Drawing.Color.FromArgb(((int) (((byte) (4)))), ((int) (((byte) (39)))), ((int) (((byte) (92)))));
      this.linkLabelLicense.Name = "linkLabelLicense";
      this.linkLabelLicense.TabStop = true;
      this.linkLabelLicense.VisitedLinkColor = System.Drawing.Color.FromArgb(((int) (((byte) (4)))), ((int) (((byte) (39)))), ((int) (((byte) (92)))));
      this.linkLabelLicense.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.LinkLabelLicense_LinkClicked);
      // 
      // labelDisclaimer
      // 
      resources.ApplyResources(this.labelDisclaimer, "labelDisclaimer");
      this.labelDisclaimer.Name = "labelDisclaimer";
      // 
      // pictureBoxLogo
      // 
      resources.ApplyResources(this.pictureBoxLogo, "pictureBoxLogo");
      this.pictureBoxLogo.Name = "pictureBoxLogo";
      this.pictureBoxLogo.TabStop = false;
      // 
      // labelToolkitVersion
      // 
      resources.ApplyResources(this.labelToolkitVersion, "labelToolkitVersion");
      this.labelToolkitVersion.ForeColor = System.Drawing.SystemColors.ControlDark;
      this.labelToolkitVersion.Name = "labelToolkitVersion";
      // 
      // linkLabelUpdateAvailable
      // 
      this.linkLabelUpdateAvailable.ActiveLinkColor = System.Drawing.Color.FromArgb(((int) (((byte) (4)))), ((int) (((byte) (39)))), ((int) (((byte) (92)))));
      resources.ApplyResources(this.linkLabelUpdateAvailable, "linkLabelUpdateAvailable");
      this.linkLabelUpdateAvailable.LinkColor = System.Drawing.Color.FromArgb(((int) (((byte) (4)))), ((int) (((byte) (39)))), ((int) (((byte) (92)))));
      this.linkLabelUpdateAvailable.Name = "linkLabelUpdateAvailable";
      this.linkLabelUpdateAvailable.TabStop = true;
      this.linkLabelUpdateAvailable.VisitedLinkColor = System.Drawing.Color.FromArgb(((int) (((byte) (4)))), ((int) (((byte) (39)))), ((int) (((byte) (92)))));
      this.linkLabelUpdateAvailable.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.OnUpdateLinkClicked);
      // 
      // About
      // 
      resources.ApplyResources(this, "$this");
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.Controls.Add(this.linkLabelUpdateAvailable);
      this.Controls.Add(this.labelToolkitVersion);
      this.Controls.Add(this.pictureBoxLogo);
      this.Controls.Add(this.labelDisclaimer);
      this.Controls.Add(this.linkLabelLicense);
      this.Controls.Add(this.labelLicense);
      this.Controls.Add(this.linkLabelSupport);
      this.Controls.Add(this.labelMainCd);
      this.Controls.Add(this.labelLegal);
      this.Controls.Add(this.labelVersion);
      this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.Name = "About";
      this.Load += new System.EventHandler(this.OnFormLoad);
      ((System.ComponentModel.ISupportInitialize) (this.pictureBoxLogo)).EndInit();
      this.ResumeLayout(false);
      this.PerformLayout();
    }

    #endregion

    private System.ComponentModel.IContainer components;
    private System.Windows.Forms.Label labelVersion;
    private System.Windows.Forms.Label labelLegal;
    private System.Windows.Forms.Label labelMainCd;
    private System.Windows.Forms.LinkLabel linkLabelSupport;
    private System.Windows.Forms.Label labelLicense;
    private System.Windows.Forms.LinkLabel linkLabelLicense;
    private System.Windows.Forms.Label labelDisclaimer;
    private System.Windows.Forms.PictureBox pictureBoxLogo;
    private System.Windows.Forms.Label labelToolkitVersion;
    private System.Windows.Forms.LinkLabel linkLabelUpdateAvailable;
  }
}
