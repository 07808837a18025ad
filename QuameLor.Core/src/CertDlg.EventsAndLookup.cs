/*
 * Handles the certificate dialog's UI events (custom reason entry, certificate import, visual
 * signature and timestamp toggles, certificate details) and provides static lookups that search
 * the Windows certificate stores. CreateWinCertStorage builds one read-only storage over the
 * Personal, CA and Root stores. FindLocalCertificateById and FindCertificateBySerialNumber scan
 * that storage in parallel and stop at a match. IsSuitableCertificate runs a fixed sequence of
 * exclusion checks and stops at the first one that fails. The reason-combo handlers share
 * ReasonDefaultIndex and ComboReasonFiringSurpressed, so a cancelled custom entry falls back to
 * the last accepted choice.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Security.Cryptography;
using System.Threading.Tasks;
using System.Windows.Forms;
using QuameLor.Core.ClassExtensions;
using QuameLor.Core.CustomUrlScheme.WebAPI;
using QuameLor.Core.FAS.CertificateFilter;
using QuameLor.Core.HSM;
using QuameLor.Core.HSMService;
using Exception = System.Exception;
using QuameLor.Core.Logging;
using QuameLor.Core.Properties;
using QuameLor.Core.SigningProfiles;
using SBCustomCertStorage;
using SBWinCertStorage;
using SBX509;

namespace QuameLor.Core
{
  public partial class CertDlg : FormWithWait
  {
    #region User Interface events

    // Preview function
    private void cmdOCSPPreview_Click(object sender, System.EventArgs e)
    {
      // Opens the preview modally with this form as owner, showing whatever previewData currently
      // holds.
      new SignDataPreviewDlg(previewData).ShowDialog(this);
    }

    private void tabReason_SelectedIndexChanged(object sender, System.EventArgs e)
    {
      // The label follows the combo's enabled state each time the selection changes, so the two
      // never show different states.
      reasonLabel.Enabled = reasonsCombo.Enabled;
    }

    //if user selects to add a custom reason, but doesn't specify it - revert the choice back
    private void tabReason_SelectedIndexChanging(object sender, System.EventArgs e)
    {
      // Index 1 is treated as the custom-reason entry. The callback is asked for text only when
      // custom reasons are enabled and the change was not flagged as suppressed.
      if (reasonsCombo.SelectedIndex == 1)
      {
        if (m_useReasonCustom)
        {
          if (!ComboReasonFiringSurpressed)
          {
            string reason = null;
            if (Callbacks.OnCertDlgCustomReason != null)
            {
              // The callback receives the current CustomReason as its starting text and this
              // dialog as owner. A null or blank result is handled as a cancel.
              reason = QuameLor.Core.Callbacks.OnCertDlgCustomReason.Invoke(CustomReason, this);
            }
            else
            {
              Logger.Log("OnCustomReason must be set.", Logger.Verbosity.DEFAULT);
            }
            if (!string.IsNullOrWhiteSpace(reason))
            {
              // Non-blank text becomes both the active Reason and the stored CustomReason, so the
              // next prompt starts from it.
              this.Reason = CustomReason = reason;
            }
            else
            {
              // On cancel the combo goes back to the last accepted index. The early return skips
              // clearing ComboReasonFiringSurpressed below.
              reasonsCombo.SelectedIndex = ReasonDefaultIndex;
              ReasonDefaultIndex = reasonsCombo.SelectedIndex;
              return;
            }
          }
        }
      }
      // Records the accepted index so a later cancelled custom entry has a choice to revert to.
      // Clearing the flag means a suppression covers only one change.
      ReasonDefaultIndex = reasonsCombo.SelectedIndex;
      ComboReasonFiringSurpressed = false;
    }

    private void cmdImportCert_Click(object sender, System.EventArgs e)
    {
      Logger.Log("Import CMD click (in CertDlg)...", Logger.Verbosity.DEFAULT);
      
      // Ignore is the default, so when no import callback is set the local file import below runs.
      // A callback that returns Ignore also falls through to it.
      var result = DialogResult.Ignore;
      if(Callbacks.OnImportCert != null)
      {
        result = QuameLor.Core.Callbacks.OnImportCert(this);
      }
      // OK means the callback already imported the certificate, so only a list refresh is needed.
      // Any other result, such as Cancel, skips both branches and only logs completion.
      if (result == DialogResult.OK)
      {
        Logger.Log("Requested on-line import ", Logger.Verbosity.DEFAULT);

        cmdRefresh_Click(sender, e);
        return;
      }
      else if (result == DialogResult.Ignore)
      {
        try
        {
          if (m_opendialog == null)
          {
            // The dialog is created once and reused on later clicks. Its filter accepts PKCS#12
            // files with .p12 or .pfx extensions.
            m_opendialog = new OpenFileDialog() { Title = QuameLor.Core.Properties.Resources.FileDialog_Title_Open_SelectCertificate, Filter = Resources.FileDialog_PKCS12 + "|*.p12;*.pfx" };
          }

          // Clears the previous file name so a reused dialog does not preselect the last file.
          m_opendialog.FileName = "";

          if (m_opendialog.ShowDialog(this) == DialogResult.OK)
          {
            Logger.Log("Importing certificate...", Logger.Verbosity.DEFAULT);

            // If the system importer reports failure, the method returns without refreshing the
            // list and without the completion log.
            if (!Util.RunSystemCertImporter(m_opendialog.FileName, this.Handle))
            {
              return;
            }

            Logger.Log("Calling import callback ", Logger.Verbosity.DEFAULT);

            cmdRefresh_Click(sender, e);
          }
        }
        catch (Exception ex)
        {
          Logger.Log("Error: " + ex.ToString(), Logger.Verbosity.DEFAULT);
          // The full exception goes to the log, while the user sees only its message inside the
          // localized import error text.
          var result2 = Util.ShowMessage(this, string.Format(QuameLor.Core.Properties.Resources.Error_Import, ex.Message), QuameLor.Core.Properties.Resources.Error, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
      }
      Logger.Log("Import CMD done (in CertDlg).", Logger.Verbosity.DEFAULT);
    }

    private void chkAddSig_CheckedChanged(object sender, System.EventArgs e)
    {
      // The text checkbox and the edit button need the visual signature enabled and settings
      // unlocked. The image box instead depends on AllowImageChange.
      _visSigTextCheckBox.Enabled = editTextButton.Enabled = _visSigEnableCheckBox.Checked && !_settingsLocked;
      visualSignatureImagePictureBox.Enabled = _visSigEnableCheckBox.Checked && Options.AllowImageChange;
    }

    private void chkUseTimestamp_CheckedChanged(object sender, EventArgs e)
    {
      // When a timestamp is required, toggling the box runs neither the subscription check nor the
      // account check.
      if (Options.TimeStampRequired)
        return;

      if (timeStampCheckBox.Checked)
      {
        // When skipTimeStampSubscriptionCheck is set, the box can be checked without either check
        // running.
        if (!skipTimeStampSubscriptionCheck)
        {
          var isValid = true;
          // With no callback set, the subscription counts as valid and only the account check can
          // untick the box.
          if (QuameLor.Core.Callbacks.OnCheckValidSubscription != null)
            isValid = QuameLor.Core.Callbacks.OnCheckValidSubscription(Common.UserData.SignerSubscriptionMode, true, this);
          if (!isValid)
            timeStampCheckBox.Checked = false;

          // Runs even after the subscription check has already unticked the box. Only this failure
          // shows the not-registered warning.
          if (!Util.IsWSEnabledForCurrentAccount())
          {
            timeStampCheckBox.Checked = false;
            Util.DisplayNotRegisteredWarning(this);
          }
        }
      }
    }

    /// <summary>
    /// Each requested store is added in its own try, so a store that fails to open is logged while
    /// the others are still added. The result may hold no stores at all, which callers detect
    /// through Count.
    /// </summary>
    public static SBWinCertStorage.TElWinCertStorage CreateWinCertStorage(bool storeMY = true, bool storeCA = true, bool storeROOT = true)
    {
      var storage = new TElWinCertStorage { ReadOnly = true };
      if (storeMY)
      {
        try
        {
          storage.SystemStores.Add(QuameLor.Core.Consts.CERT_STORE_PERSONAL);
        }
        catch (Exception ex)
        {
          Logger.Log("Error: " + ex.Message, Logger.Verbosity.DEFAULT);
        }
      }
      if (storeCA)
      {
        try
        {
          storage.SystemStores.Add(QuameLor.Core.Consts.CERT_STORE_CA);
        }
        catch (Exception ex)
        {
          Logger.Log("Error: " + ex.Message, Logger.Verbosity.DEFAULT);
        }
      }
      if (storeROOT)
      {
        try
        {
          storage.SystemStores.Add(QuameLor.Core.Consts.CERT_STORE_ROOT);
        }
        catch (Exception ex)
        {
          Logger.Log("Error: " + ex.Message, Logger.Verbosity.DEFAULT);
        }
      }
      return storage;
    }

    #endregion User Interface events

    #region ListView events
    private void lvw_ColumnClick(object sender, ColumnClickEventArgs e)
    {
      // Sorting on a header click is handled entirely by the list view's ColumnClicked.
      certificatesListView.ColumnClicked(e);
    }
    #endregion ListView events

    #region Global events

    private void pnlParent_Resize(object sender, EventArgs e)
    {
      // The three panels take the flow layout width minus 5 pixels. For example, a width of 400
      // gives 395 for each panel.
      statusPanel.Width = infoPanel.Width = hintPanel.Width = statusFlowLayoutPanel.Width - 5;
    }

    private void cmdViewInfo_Click(object sender, System.EventArgs e)
    {
      // With nothing selected the click is ignored without any message.
      if (certificatesListView.SelectedItems == null || certificatesListView.SelectedItems.Count == 0)
      {
        // didn't select anything
        return;
      }
      var item1 = certificatesListView.SelectedItems[0];
      // An item with no Tag cannot be shown, so the error is both logged and displayed.
      if (item1 == null || item1.Tag == null)
      {
        Logger.Log("ERROR: no selected item or item.Tag is empty", Logger.Verbosity.DEFAULT);
        var result = Util.ShowMessage(this, Resources.Error_CertDlg_EmptyTag, Resources.Error, MessageBoxButtons.OK, MessageBoxIcon.Error);
        return;
      }

      TElX509Certificate cert;
      // The Tag is either an SBX509 certificate or a PKCS11CertInfo2, which is converted through
      // HSMWebServiceEx before display. A Tag of any other type does nothing.
      if ((cert = item1.Tag as TElX509Certificate) != null)
      {
        Util.DisplaySystemCertInfo(this, cert);
      }
      else
      {

        PKCS11CertInfo2 pCert;
        if ((pCert = item1.Tag as PKCS11CertInfo2) != null)
        {
          TElX509Certificate cert2 = HSMWebServiceEx.GetTElX509Certificate(pCert);

          Util.DisplaySystemCertInfo(this, cert2);
        }
      }
    }
    #endregion Global events

    #region Utility methods

    /// <summary>
    /// The checks run in order, and the first failure logs its reason and returns false.
    /// bFilteredOut is true only when the WebAPI or FAS filter rejects the certificate. cert is
    /// passed by ref because fasFilter.Resolve can replace it, so callers should use the reference
    /// as it is after the call.
    /// </summary>
    public static bool IsSuitableCertificate(ref TElX509Certificate cert, FASCertificateFilter fasFilter, WebAPICertificateFilter wapiFilter, CertDlgOptions.CertificateType certType, CertSuitabilityOptions options, out bool bFilteredOut)
    {
      bFilteredOut = false;
      #region Unsuitable common part

      // Each Allow flag in options turns off exactly one check. Here AllowMissingPrivateKey admits
      // certificates without a private key.
      if (!cert.PrivateKeyExists && !((options & CertSuitabilityOptions.AllowMissingPrivateKey) != 0))
      {
        Util.LogCertificateExclusionReason(cert, "Certificate excluded bcs no private key exists");
        return false;
      }
      if(!options.HasFlag(CertSuitabilityOptions.AllowNoDigitalSignatureKeyUsage) && !cert.HasDigitalSignatureKeyUsage())
      {
        Util.LogCertificateExclusionReason(cert, "Certificate excluded bcs no DigitalSignature KeyUsage");
        return false;
      }
      if(!options.HasFlag(CertSuitabilityOptions.AllowNoDocumentSigningExtKeyUsage) && !cert.HasDocumentSigningExtendedKeyUsage())
      {
        Util.LogCertificateExclusionReason(cert, "Certificate excluded bcs no Document Signing Extended KeyUsage");
        return false;
      }

      var ci = cert.IssuerName;
      // Any issuer common name containing the Fiddler constant is excluded unless
      // AllowFiddlerCertificates is set.
      if (ci.CommonName.Contains(QuameLor.Core.Consts.FIDDLER_CERT_ISSUER_CN) && ((options & CertSuitabilityOptions.AllowFiddlerCertificates) == 0))
      {
        Util.LogCertificateExclusionReason(cert, "Certificate excluded bcs it is a Fiddler certificate");
        return false;
      }

      if (wapiFilter != null && !wapiFilter.EvaluateCertificate(cert))
      {
        bFilteredOut = true;
        Util.LogCertificateExclusionReason(cert, "Certificate excluded bcs not matching WebAPI filter.");
        return false;
      }

      #endregion Unsuitable common part


      // None skips the type check entirely. Otherwise the requested flags combine as alternatives:
      // Public|QualifiedSeal accepts a public certificate that has no qualified seal.
      if (certType != CertDlgOptions.CertificateType.None)
      {

        var bCertFound = false;


        if (certType.HasFlag(CertDlgOptions.CertificateType.Public))
        {
          if (cert.IsPublic())
          {
            bCertFound = true;
          }
        }

        if (certType.HasFlag(CertDlgOptions.CertificateType.QualifiedSigning))
        {
          if (cert.IsQcSign())
          {
            bCertFound = true;
          }
        }

        if (certType.HasFlag(CertDlgOptions.CertificateType.QualifiedSeal))
        {
          if (cert.IsQcSeal())
          {
            bCertFound = true;
          }
        }

        if (!bCertFound)
        {
          Util.LogCertificateExclusionReason(cert, $"Certificate excluded because it fails CertificateType ({certType})");
          return false;
        }

      }


      if (!options.HasFlag(CertSuitabilityOptions.AllowSelfSigned))
      {
        // Only a cvSelfSigned result excludes the certificate here. Every other validity outcome
        // passes this step.
        mSigningValidator.Validate(cert, ref mValidity, ref mValidityReason);

        if (mValidity == TSBCertificateValidity.cvSelfSigned)
        {
          Util.LogCertificateExclusionReason(cert, "Certificate excluded bcs it is self-signed");
          return false;
        }
      }
      if (!options.HasFlag(CertSuitabilityOptions.AllowNotValid))
      {
        // Only expiry is compared, in local time, so a certificate that is not yet valid still
        // passes. AllowNotValid skips this check.
        var validTo = cert.ValidTo.ToLocalTime();
        if (validTo.CompareTo(DateTime.Now) < 0)
        {
          Util.LogCertificateExclusionReason(cert, "Certificate excluded bcs its ValidTo is in the past");
          return false;
        }
      }

      // A certificate from the local system store passes if StorageName is null, starts with the
      // hardware prefix, or equals Personal. Any other store needs AllowAnyStore.
      if (QuameLor.Core.Common.IsCertFromLocalSystemStore(cert))
      {
        //Verify storage
        if (cert.StorageName != null && !cert.StorageName.StartsWith(Consts.CERT_STORE_HARDWARE, StringComparison.OrdinalIgnoreCase))
        {
          if (!Consts.CERT_STORE_PERSONAL.Equals(cert.StorageName, StringComparison.OrdinalIgnoreCase))
          {
            if (!options.HasFlag(CertSuitabilityOptions.AllowAnyStore))
            {
              Util.LogCertificateExclusionReason(cert, "Certificate excluded bcs its storage name is neither a nothing/Hardware/Personal");
              return false;
            }
          }
        }
      }

      // filter out only  certs linked to FAS
      if (fasFilter != null)
      {
        // The FAS filter runs last, so it only sees certificates that passed every earlier check.
        if (!fasFilter.Resolve(ref cert))
        {
          bFilteredOut = true;
          Util.LogCertificateExclusionReason(cert, "Certificate excluded because it doesn't match the filter");
          return false;
        }
      }

      return true;
    }

    /// <summary>
    /// Returns a new memory storage holding the matching certificate and, when buildChain is set,
    /// its chain. It returns null on an empty id, when there are no stores, when nothing matches,
    /// or on an exception.
    /// </summary>
    public static SBCustomCertStorage.TElMemoryCertStorage FindLocalCertificateById(string id, bool buildChain = false)
    {
      var wTerm = id;
      Logger.Log("Scheme: It was opened with certificate " + Util.StringValueOrNullStr(wTerm) + " ...", Logger.Verbosity.DEFAULT);

      Logger.Indent(1);
      SBCustomCertStorage.TElMemoryCertStorage retVal = null;

      try
      {
        TElWinCertStorage cs;

        Util.CheckInitialized();

        // An empty id returns null, but only after CheckInitialized has run.
        if (string.IsNullOrEmpty(wTerm))
        {
          Logger.Log("Processing the learning mode...", Logger.Verbosity.DEFAULT);
          return null;
        }

        cs = CreateWinCertStorage();

        if (cs.Count > 0)
        {
          Logger.Log(String.Format("Scheme: looking for certificate in {0} stores...", cs.Count), Logger.Verbosity.DEFAULT);

          TElX509Certificate certWithKey = null;
          var paroptions = new ParallelOptions();

          // AllowALL relaxes the suitability checks, so a match depends mainly on SearchId and key
          // size.
          var options = CertSuitabilityOptions.AllowALL;

          // Stops as soon as some iteration finds a match. When several certificates match, which
          // one is returned does not follow store order.
          var r = Parallel.For(0, cs.Count, paroptions, (j, state) =>
          {
            TElX509Certificate cert_i;
            cert_i = cs.get_Certificates(j);
            if (cert_i.SearchId.Equals(wTerm, StringComparison.OrdinalIgnoreCase))
            {
              // Keys shorter than 512 bits are skipped even when their SearchId matches.
              if (cert_i.PublicKeySize >= 512)
              {
                if (IsSuitableCertificate(ref cert_i, options))
                {
                  certWithKey = cert_i;
                  state.Stop();
                }
              }
            }
          }); //Parallel.foreach

          if (certWithKey != null)
          {
            retVal = new SBCustomCertStorage.TElMemoryCertStorage();

            // The signer is added with true as the second argument, while chain certificates below
            // are added with false.
            retVal.Add(certWithKey, true);

            if (buildChain)
            {
              Core.Logging.Logger.Log("Checking certificate chain...", Core.Logging.Logger.Verbosity.DEFAULT);

              // The chain is built from the same stores. The Contains check keeps entries already
              // present, such as the signer itself, from being added twice, and null entries are
              // skipped.
              var certificateChain = cs.BuildChain(certWithKey);

              int i2 = 0;

              while (i2 < certificateChain.Count)
              {
                TElX509Certificate certChainCertificate = certificateChain.get_Certificates(i2);

                if (certChainCertificate == null)
                {
                  Logger.Log("Got null certificate, skipping...", Logger.Verbosity.DEFAULT);
                }
                else
                {
                  bool alreadyAdded = retVal.Contains(certChainCertificate);
                  if (alreadyAdded)
                  {
                    Logger.Log($"Certificate {i2} is already in the cstorage...", Logger.Verbosity.DEFAULT);
                  }
                  else
                  {
                    Logger.Log($"Adding certificate {i2}: CN={certChainCertificate.SubjectName.CommonName}, issuer CN={certChainCertificate.IssuerName.CommonName}, serial {System.BitConverter.ToString(certChainCertificate.SerialNumber)}, validTo {certChainCertificate.ValidTo}", Logger.Verbosity.DEFAULT);
                    retVal.Add(certChainCertificate, false);
                  }
                }
                i2++;
              } //while
            }
          }
          else
          {
            Logger.Log(string.Format("Cert not found on the local machine or hasn't got a private key."), Logger.Verbosity.DEFAULT);
          }

          // This return is inside the try, so the finally block still unindents the log and
          // records completion.
          return retVal;
        }
        else
        {
          Logger.Log("No certificate stores", Logger.Verbosity.DEFAULT);
        }
      }
      catch (Exception e)
      {
        Core.Logging.Logger.Log("Scheme: Exception while analyzing certificates: " + e.ToString(), Core.Logging.Logger.Verbosity.DEFAULT);
      }
      finally
      {
        Logger.Unindent(1);
        Logger.Log("Scheme: finished analyzing certificates.", Logger.Verbosity.DEFAULT);
      }

      return null;
    }

    /// <summary>
    /// Colons are removed before a case-insensitive comparison with SerialNumberString, so "01:ab"
    /// matches "01AB". Only certificates with a private key qualify, and no suitability checks are
    /// applied.
    /// </summary>
    public static TElX509Certificate FindCertificateBySerialNumber(string sn)
    {
      Logger.Indent(1);
      Logger.Log("Scheme: It was opened with certificate " + sn + " ...", Logger.Verbosity.DEFAULT);
      try
      {
        if (string.IsNullOrWhiteSpace(sn))
        {
          Logger.Log("Scheme: Learning mode...", Logger.Verbosity.DEFAULT);
          return null;
        }

        var sn2 = sn.Replace(":", "");

        var cs = CreateWinCertStorage();

        if (cs.Count > 0)
        {
          TElX509Certificate certWithKey = null;

          var r = Parallel.For(0, cs.Count, (j, state) =>
          {
            TElX509Certificate cert_i;
            cert_i = cs.get_Certificates(j);
            if (cert_i.SerialNumberString.Equals(sn2, StringComparison.OrdinalIgnoreCase))
            {
              if (cert_i.PrivateKeyExists)
              {
                certWithKey = cert_i;

                state.Stop();

              }
            }
          });

          // When the storage has no stores, execution falls through to the final null return.
          return certWithKey;
        }
      }
      catch (Exception e)
      {
        Core.Logging.Logger.Log("Error: " + e.ToString(), Core.Logging.Logger.Verbosity.DEFAULT);
      }
      finally
      {
        Logger.Log("Scheme: finished analyzing certificates.", Logger.Verbosity.DEFAULT);
        Logger.Unindent(1);
      }

      return null;
    }
    #endregion Utility methods

    // Util methods to display or open an image for visual signature
    private void ReloadSignatureImage()
    {
      // With preview disabled, the picture box is hidden and no image is loaded.
      if (!Options.ShowVisualImagePreview)
      {
        visualSignatureImagePictureBox.Visible = false;
        return;
      }
      try
      {
        // Falls back in order: the profile's image file, then the configured default image file,
        // then the built-in default image.
        VisualSignatureImage = profile?.SignatureImageFile;
        if (string.IsNullOrEmpty(VisualSignatureImage))
        {
          VisualSignatureImage = Settings.SignatureImageSettings.DefaultImageFile;
        }
        if (string.IsNullOrEmpty(VisualSignatureImage))
        {
          VisualSignatureImage = Settings.SignatureImageSettings.DefaultImage;
        }
        // Any failure while loading is only logged, and the picture box keeps its previous image.
        ReloadImageFromFile();
      }
      catch(Exception ex)
      {
        Logger.Log("ReloadSignatureImage error: " + ex.ToString(), Logger.Verbosity.DEFAULT);
      }
    }

    // user tries to view default immage
    private void LoadDefaultSignatureImage()
    {
      // The stream is disposed in the finally block even if Image.FromStream throws.
      var stream = QuameLor.Core.Util.GetDefaultSignatureImageResourceStream(out var imageFileName);
      try
      {
        var imageFromStream = Image.FromStream(stream);
        if (imageFromStream != null)
        {
          VisualSignatureImage = Settings.SignatureImageSettings.DefaultImage;
          // Images wider or taller than 128 pixels become a 128x128 thumbnail without keeping the
          // aspect ratio, so 256x64 becomes 128x128. Smaller images are copied into a new Bitmap,
          // so the picture box does not depend on the disposed stream.
          if (imageFromStream.Width > 128 || imageFromStream.Height > 128)
          {
            var resizedVersion = imageFromStream.GetThumbnailImage(128, 128, () => false, IntPtr.Zero);
            visualSignatureImagePictureBox.Image = resizedVersion ?? imageFromStream;
          }
          else
          {
            visualSignatureImagePictureBox.Image = new Bitmap(imageFromStream);
          }
        }
      }
      finally
      {
        stream?.Dispose();
      }
    }
  }
}
