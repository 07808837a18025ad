/*
 * Shows the about dialog. The constructor adds a toolkit version line when assembly version info
 * is present, and loading fills the localized version text and then either shows an update that is
 * already known or starts one background check. That check stores its result in the shared
 * ClientState, and its completion handler reveals the update link, which opens a dialog for the
 * pending version.
 */
using System;

using System.Windows.Forms;
using System.ComponentModel;
using QuameLor.Core;
using System.Globalization;

namespace App
{
  public partial class AboutForm : LocalizedForm
  {
    public AboutForm()
    {
      InitializeComponent();
      // Without assembly version info, the toolkit label keeps the visibility and text set by the
      // designer resources.
      if (ClientState.AssemblyVersionInfo != null)
      {
        labelToolkitVersion.Visible = true;
        labelToolkitVersion.Text = ClientState.Provider.ToString() + StringPool.ReadString(260) + ClientState.AssemblyVersionInfo.FileVersion;
      }
    }

    void OnFormLoad(object sender, EventArgs e)
    {
      InitText();
      // When IsNewVersionAvailable is already set, this form neither shows nor checks for updates.
      if (!ClientState.IsNewVersionAvailable)
      {
        if (ClientState.PendingVersionInfo != null)
        {
          ShowUpdateAvailableText();
        }
        else if (!ClientState.IsUpdateRequired)
        {
          BackgroundWorker worker = new BackgroundWorker();
          worker.DoWork += (workerSender, workerArgs) =>
          {
            // The flag is raised before the fetch, so later loads of this form start no second
            // check and only show a result that is already stored in PendingVersionInfo.
            ClientState.IsUpdateRequired = true;
            ClientState.PendingVersionInfo = Util.GetNewVersionInfo(false, 100);
          };
          // In WinForms, RunWorkerCompleted is raised back on the UI thread, so the handler can
          // update the link label directly.
          worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(UpdateCheckedCompleted);
          worker.RunWorkerAsync();
        }
      }
    }

    private void ShowUpdateAvailableText()
    {
      // A null PendingVersionInfo or an empty download URL returns early and leaves the link
      // hidden.
      if (string.IsNullOrEmpty(ClientState.PendingVersionInfo?.DownloadUrl))
      {
        return;
      }

      linkLabelUpdateAvailable.Text = string.Format(eToken.Properties.Resources.About_UpdateAvailable, ClientState.PendingVersionInfo.Version);
      linkLabelUpdateAvailable.Visible = true;
    }

    void OnLinkSupportClick(object sender, LinkLabelLinkClickedEventArgs e)
    {
      Util.OpenLink(this, eToken.Properties.Resources.About_Manual_Link);
    }

    private void LinkLabelLicense_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
    {
      // The link's displayed text is used as the mail address.
      Util.OpenLink(this, ("mailto:" + linkLabelLicense.Text));
    }

    protected override void OnCultureChanged(CultureInfo culture)
    {
      base.OnCultureChanged(culture);

      // The version format string comes from culture-dependent resources, so the text is rebuilt
      // after the base class has applied the new culture.
      InitText();
    }

    void InitText()
    {
      labelVersion.Text = string.Format(eToken.Properties.Resources.About_Version, Util.StringOrEmpty(Common.AppVersion));
    }

    private void OnUpdateLinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
    {
      NewVersionDlg newVersionDlg = new NewVersionDlg(ClientState.PendingVersionInfo, false);
      var result = newVersionDlg.ShowDialog(this);
    }

    private void UpdateCheckedCompleted(object sender, RunWorkerCompletedEventArgs e)
    {
      // A check that yields null leaves the update link hidden.
      if (ClientState.PendingVersionInfo != null)
      {
        ShowUpdateAvailableText();
      }
    }
  }
}
