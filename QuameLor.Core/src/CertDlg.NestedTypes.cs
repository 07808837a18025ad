/*
 * Holds the helper types of the certificate selection dialog: an options object, a list-view
 * sorter, a credential-window watcher and per-certificate loading workers. CertDlgOptions is built
 * for one DialogConfiguration, and SetConfiguration derives which buttons, controls and
 * certificate sources are shown. SetTimeStampCheckBox can then adjust the timestamp checkbox from
 * web API parameters, and CertSuitabilityOptions turns the filter booleans into flags.
 * CertLoadItem.LoadCertificate passes those flags to IsSuitableCertificate for each certificate in
 * the owner's storage, then classifies where the key lives and adds a coloured ListViewItem to a
 * shared CertLoadState. That shared state uses ConcurrentBag collections and Interlocked counters.
 */
using QuameLor.Core.BrowserExtensions;
using QuameLor.Core.ClassExtensions;
using QuameLor.Core.CustomUrlScheme.WebAPI;
using QuameLor.Core.Logging;
using SBPublicKeyCrypto;
using SBX509;
using System;
using System.Collections.Concurrent;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;

namespace QuameLor.Core
{
    #region Certificate selection dialog

    /// <summary>
    /// Dialog pro vyber certifikatu
    /// </summary>
    public partial class CertDlg : FormWithWait
    {
        /// <summary>
        /// Nastaveni dialogu pro vyber certifikatu
        /// </summary>
        public class CertDlgOptions
        {
            /// <summary>
            /// Konfigurace dialogu pro vyber certifikatu
            /// </summary>
            public enum DialogConfiguration
            {
                /// <summary>
                /// Default configuration (for all file types)
                /// </summary>
                Default,
                /// <summary>
                /// Default configuration without visualization (for all file types)
                /// </summary>
                DefaultWithoutVisualization,
                /// <summary>
                /// Default configuration for office documents
                /// </summary>
                DefaultOffice,
                /// <summary>
                /// Default configuration for PDF documents
                /// </summary>
                PDFVisual,
                /// <summary>
                /// Default configuration for WEBAPI operation for PDF documents
                /// </summary>
                PDFVisualWebAPI,
                /// <summary>
                /// Default data for data file
                /// </summary>
                DefaultData,
                /// <summary>
                /// Dialog is set for selection of any certificate
                /// </summary>
                ChooseCert,
                /// <summary>
                /// Dialog is set for selection of any certificate with visual representation only
                /// </summary>
                ChooseCertWithImage,
                /// <summary>
                /// Dialog is set for selection of any certificate with enabled time stamping option
                /// </summary>
                ChooseCertWithTimeStamp,
                /// <summary>
                /// Signing profile settings
                /// </summary>
                SigningProfile,
                /// <summary>
                /// Dialog is set for authentication only
                /// </summary>
                ChooseCertAuth,
                /// <summary>
                /// Certificates for Codesigning
                /// </summary>
                CodeSigningCertsOnly
            }

            /// <summary>
            /// Druhy certifikatu
            /// </summary>
            [Flags]
            public enum CertificateType
            {
                Public = 0x1,
                QualifiedSigning = 0x2,
                QualifiedSeal = 0x4,
                /// <summary>
                /// The zero value, meaning no type bit is set; Log treats CertType equal to 0 as
                /// "no restriction to report".
                /// </summary>
                None = 0,
                /// <summary>
                /// Combines all three bits, 0x1 | 0x2 | 0x4 = 0x7.
                /// </summary>
                All = Public | QualifiedSigning | QualifiedSeal,
                /// <summary>
                /// Has the same numeric value as Public (0x1), so the two names are interchangeable
                /// in comparisons and flag tests.
                /// </summary>
                Unqualified = Public,
            }

            /// <summary>
            /// Abstract base class for nested classes to decluttering CertDlg class.
            /// In particular, no need for passing long lists of parameters to events handlers.
            /// </summary>
            public abstract class CertDlgControlOptions
            {
                /// <summary>
                /// Indication whether underlying control element is visible or invisible
                /// </summary>
                public bool             Visible;

                /// <summary>
                /// Indication whether underlying control element is enabled or disabled
                /// </summary>
                public bool             Enabled;

                /// <summary>
                /// Controls start visible and enabled, and SetConfiguration only switches off what
                /// a given configuration hides or disables.
                /// </summary>
                public CertDlgControlOptions()
                {
                    Visible = Enabled = true;
                }
            }

            /// <summary>
            /// Configuration of certificate dialog's checkbox with timestamp checkbox
            /// </summary>
            public class CertDlgCheckBoxOptions : CertDlgControlOptions
            {
                /// <summary>
                /// Indication whether underlying control element is checked or not
                /// </summary>
                public bool             Checked;

                public CertDlgCheckBoxOptions()
                {
                    // The timestamp checkbox starts checked, so configurations that don't clear
                    // it, or reset it from the registry or the web service check, keep it ticked.
                    Checked = true;
                }
            }

            /// <summary>
            /// Configuration of certificate dialog's reason combobox 
            /// </summary>
            public class CertDlgComboOptions : CertDlgControlOptions
            {
                /// <summary>
                /// String which should be present in combo box (ignored unless Visible is true)
                /// Must be case insensitive!!!
                /// </summary>
                public string           PresetText;

                public CertDlgComboOptions()
                {
                    // No preset text by default.
                    PresetText = null;
                }
            }

            /// <summary>
            /// Configuration of certificate dialog's location text box 
            /// </summary>
            public class CertDlgLocationOptions : CertDlgControlOptions
            {
                /// <summary>
                /// Text describing location (should be present in text box, ignored unless Visible is true)
                /// </summary>
                public string           Text;

                public CertDlgLocationOptions()
                {
                    // Starts as an empty string rather than null.
                    Text = string.Empty;
                }
            }

            /// <summary>
            /// Set to false by the constructor and never changed by SetConfiguration.
            /// </summary>
            public bool                 MakeTopMost;
            public bool                 ShowValidCertificatesOnly;
            public bool                 ShowSelfSignedCertificates;
            public bool                 ShowCertsWithoutDigitalSignatureKeyUsage;
            public bool                 ShowCertsWithoutDocumentSigningExtKeyUsage;
            public bool                 ShowSelectButton;
            public bool                 ShowPreviewButton;
            public bool                 ShowImportButton;
            public bool                 ShowRefreshButton;
            /// <summary>
            /// Stays None (0) unless ChooseCertAuth restricts it to Public, and SetConfiguration
            /// never resets it for the other configurations.
            /// </summary>
            public CertificateType      CertType;
            public CertDlgCheckBoxOptions TimeStampCheckbox;
            public CertDlgComboOptions  ReasonCombo;
            public CertDlgLocationOptions Locality;
            /// <summary>
            /// The four listing switches are reset by every SetConfiguration call and then narrowed
            /// per configuration; LoadCertificate reads the eToken and EC switches.
            /// </summary>
            public bool                 AllowBluetoothCertificatesListing;
            public bool                 AllowNativeHSMCertificatesListing;
            public bool                 AllowETokenCertificatesListing;
            public bool                 AllowECCertificatesListing;
            /// <summary>
            /// Derived only from the configuration in SetConfiguration; ShowVisualImagePreview
            /// starts as a copy of it.
            /// </summary>
            public bool                 VisualSignatureMode;
            public bool                 ShowVisualImagePreview;
            public bool                 AllowImageChange;
            public bool                 AllowShowAll;
            /// <summary>
            /// SetConfiguration resets this to false, and SetTimeStampCheckBox does not change it.
            /// </summary>
            public bool                 TimeStampRequired;
            /// <summary>
            /// Only ChooseCertAuth and CodeSigningCertsOnly set this to false, and SetConfiguration
            /// never sets it back to true. A later SetConfiguration on the same instance therefore
            /// keeps false.
            /// </summary>
            public bool CompareSigningCertKeyLengthWithRegistry = true;
            public bool AllowAllCertificatesForRemoteSigning;

            public DialogConfiguration  Configuration;

            /// <summary>
            /// Null unless ChooseCertAuth, SigningProfile or CodeSigningCertsOnly set it to the
            /// BtnApply resource text.
            /// </summary>
            public string               SelectButtonText;

            /// <summary>
            /// The add-text and edit-text flags are assigned only in the SigningProfile branch and
            /// otherwise keep their earlier value, false on a new instance.
            /// </summary>
            public bool                 ShowAddTextCheckbox;

            public bool                 ShowEditTextCheckbox;
            
            /// <summary>
            /// The three control option objects must exist before SetConfiguration runs, because it
            /// writes their Visible, Checked and Enabled fields directly. Calling it first would
            /// throw a NullReferenceException.
            /// </summary>
            public CertDlgOptions(DialogConfiguration Config)
            {
                Logger.Log(A.cdf737f97909ca679823dea3805220f8d.c08f9929d101551add6612a6850e54c32(165383) + Config.ToString() + A.cdf737f97909ca679823dea3805220f8d.c08f9929d101551add6612a6850e54c32(3243), Logger.Verbosity.DEFAULT);

                MakeTopMost = false;
                TimeStampCheckbox = new CertDlgCheckBoxOptions();
                ReasonCombo = new CertDlgComboOptions();
                Locality = new CertDlgLocationOptions();

                SetConfiguration(Config);
            }

            /// <summary>
            /// True when either HSM source is allowed. After SetConfiguration, native HSM starts
            /// false and eToken true, so this is true. ChooseCertAuth keeps eToken true, so it is
            /// still true. CodeSigningCertsOnly clears both, so it is false.
            /// </summary>
            public bool AllowHSMCertificatesListing
            {
                get
                {
                    return AllowNativeHSMCertificatesListing || AllowETokenCertificatesListing ;
                }
            }

            /// <summary>
            /// Resets a common set of fields first, then the first matching configuration branch
            /// applies its overrides and returns. Fields not reset here, such as the key-usage
            /// flags, CertType, SelectButtonText and the control options, keep whatever an earlier
            /// call left. Only Default, DefaultWithoutVisualization, PDFVisual and PDFVisualWebAPI
            /// match no branch and reach the final check at the end.
            /// </summary>
            public void SetConfiguration(DialogConfiguration Config)
            {
                ShowSelfSignedCertificates = true;
                ShowValidCertificatesOnly = true;
                ShowSelectButton = true;
                ShowPreviewButton = false;
                ShowImportButton = true;
                ShowRefreshButton = true;
                AllowBluetoothCertificatesListing = true;
                AllowNativeHSMCertificatesListing = false;
                AllowETokenCertificatesListing = true;
                AllowECCertificatesListing = true;                
                Configuration = Config;
                // Example: PDFVisual gives true and DefaultOffice gives false. ChooseCertWithImage
                // stays true because its branch below does not touch this flag.
                VisualSignatureMode = Config == DialogConfiguration.Default || Config == DialogConfiguration.PDFVisual || Config == DialogConfiguration.PDFVisualWebAPI || Config == DialogConfiguration.ChooseCertWithImage || Config == DialogConfiguration.SigningProfile;
                ShowVisualImagePreview = VisualSignatureMode;
                AllowImageChange = true;
                AllowShowAll = true;
                TimeStampRequired = false;

                if (Config == DialogConfiguration.DefaultOffice)
                {
                    // Enabled is already true on a fresh instance; this sets it again in case an
                    // earlier call disabled it.
                    ReasonCombo.Enabled = true;
                    AllowBluetoothCertificatesListing = false;
                    AllowECCertificatesListing = false;
                    return;
                }
                if (Config == DialogConfiguration.DefaultData)
                {
                    // Chained assignment: both Checked and Visible become false.
                    TimeStampCheckbox.Visible = TimeStampCheckbox.Checked = false;
                    ReasonCombo.Visible = false;
                    ShowPreviewButton = true;
                    Locality.Visible = false;
                    return;
                }
                // Both choose-certificate configurations also admit certificates without the
                // digital signature key usage or the document signing extended key usage, through
                // CertSuitabilityOptions.
                if (Config == DialogConfiguration.ChooseCert || Config == DialogConfiguration.ChooseCertWithImage)
                {
                    ShowCertsWithoutDigitalSignatureKeyUsage = true;
                    ShowCertsWithoutDocumentSigningExtKeyUsage = true;
                    TimeStampCheckbox.Visible = TimeStampCheckbox.Checked = false;
                    ReasonCombo.Visible = false;
                    // Chained assignment hides both the import button and the preview button.
                    ShowPreviewButton = ShowImportButton = false;
                    ShowRefreshButton = true;
                    Locality.Visible = false;
                    return;
                }
                if (Config == DialogConfiguration.ChooseCertWithTimeStamp)
                {
                    TimeStampCheckbox.Visible = true;
                    // The initial tick follows the registry setting for adding timestamps instead
                    // of the default true.
                    TimeStampCheckbox.Checked = RegistrySettings.DocumentSignatures.AddTimeStamps;
                    ReasonCombo.Visible = false;
                    ShowPreviewButton = false;
                    ShowImportButton = false;
                    ShowRefreshButton = true;
                    Locality.Visible = false;
                    AllowBluetoothCertificatesListing = false;
                    return;
                }
                if (Config == DialogConfiguration.ChooseCertAuth)
                {
                    ShowCertsWithoutDigitalSignatureKeyUsage = true;
                    ShowCertsWithoutDocumentSigningExtKeyUsage = true;
                    TimeStampCheckbox.Visible = TimeStampCheckbox.Checked = false;
                    ReasonCombo.Visible = false;
                    ShowPreviewButton = false;
                    ShowImportButton = false;
                    ShowRefreshButton = true;
                    Locality.Visible = false;
                    // Restricting to Public makes LoadCertificate pass only the Public type bit to
                    // IsSuitableCertificate.
                    CertType = CertificateType.Public;
                    SelectButtonText = Core.Properties.Resources.BtnApply;
                    AllowBluetoothCertificatesListing = false;
                    AllowNativeHSMCertificatesListing = false;
                    AllowETokenCertificatesListing = true;
                    CompareSigningCertKeyLengthWithRegistry = false;
                    return;
                }
                if (Config == DialogConfiguration.SigningProfile)
                {
                    SelectButtonText = Core.Properties.Resources.BtnApply;

                    // The add-text and edit-text checkboxes are shown in every special mode except
                    // KB.
                    ShowAddTextCheckbox = Common.SpecMode != SpecialMode.KB;
                    ShowEditTextCheckbox = Common.SpecMode != SpecialMode.KB;
                    return;
                }
                if (Config == DialogConfiguration.CodeSigningCertsOnly)
                {
                    TimeStampCheckbox.Visible = false;
                    ReasonCombo.Visible = false;
                    Locality.Visible = false;
                    // Clears all three device sources, so AllowHSMCertificatesListing becomes
                    // false, while AllowECCertificatesListing stays true from the reset above.
                    AllowBluetoothCertificatesListing = AllowETokenCertificatesListing = AllowNativeHSMCertificatesListing =  false;                    
                    ShowImportButton = true;
                    ShowPreviewButton = false;
                    CompareSigningCertKeyLengthWithRegistry = false;
                    SelectButtonText = Core.Properties.Resources.BtnApply;
                    return;
                }

                // Reached only by the four configurations without their own branch. When the web
                // service is not enabled for the account, the timestamp checkbox is unticked but
                // left visible and enabled.
                if (!Util.IsWSEnabledForCurrentAccount())
                {
                    TimeStampCheckbox.Checked = false;
                }
            }

            /// <summary>
            /// A null argument leaves the checkbox as SetConfiguration set it. Required forces it
            /// ticked and disabled so the user cannot untick it. Otherwise both Checked and Enabled
            /// take the Allowed value: Allowed false gives unticked and disabled, and Allowed true
            /// gives ticked and enabled, overriding an earlier untick.
            /// </summary>
            public void SetTimeStampCheckBox(WebAPITimestampParams watsParams)
            {
                if (watsParams == null)
                    return;

                if (watsParams.Required)
                {
                    TimeStampCheckbox.Enabled = false;
                    TimeStampCheckbox.Checked = true;
                    return;
                }

                // Chained assignment: Enabled takes Allowed first, and Checked takes the same
                // value.
                TimeStampCheckbox.Checked = TimeStampCheckbox.Enabled = watsParams.Allowed;                
            }

            /// <summary>
            /// Writes one log line for each restrictive setting: valid certificates only, a
            /// non-zero CertType, disabled Bluetooth, EC or eToken listing, and a disabled image
            /// change. Permissive settings produce no output.
            /// </summary>
            public void Log()
            {
                if (ShowValidCertificatesOnly)
                {
                    Logger.Log(A.cdf737f97909ca679823dea3805220f8d.c08f9929d101551add6612a6850e54c32(164999), Logger.Verbosity.DEFAULT);
                }

                // CertType is formatted into the message, so a combined value is logged with its
                // flag names.
                if (CertType != 0)
                {
                    Logger.Log(string.Format(A.cdf737f97909ca679823dea3805220f8d.c08f9929d101551add6612a6850e54c32(165068), CertType), Logger.Verbosity.DEFAULT);
                }

                if (!AllowBluetoothCertificatesListing)
                {
                    Logger.Log(A.cdf737f97909ca679823dea3805220f8d.c08f9929d101551add6612a6850e54c32(165133), Logger.Verbosity.DEFAULT);
                }

                if (!AllowECCertificatesListing)
                {
                    Logger.Log(A.cdf737f97909ca679823dea3805220f8d.c08f9929d101551add6612a6850e54c32(165198), Logger.Verbosity.DEFAULT);
                }

                if (!AllowETokenCertificatesListing)
                {
                    Logger.Log(A.cdf737f97909ca679823dea3805220f8d.c08f9929d101551add6612a6850e54c32(165275), Logger.Verbosity.DEFAULT);
                }

                if (!AllowImageChange)
                {
                    Logger.Log(A.cdf737f97909ca679823dea3805220f8d.c08f9929d101551add6612a6850e54c32(165334), Logger.Verbosity.DEFAULT);
                }
            }

            /// <summary>
            /// Builds a fresh flag set on every read, with nothing cached.
            /// ShowValidCertificatesOnly is inverted: true adds no flag, and false adds
            /// AllowNotValid. Example: after the Default configuration with fresh key-usage flags,
            /// the result is AllowSelfSigned alone. ChooseCert gives AllowSelfSigned |
            /// AllowNoDigitalSignatureKeyUsage | AllowNoDocumentSigningExtKeyUsage.
            /// </summary>
            public CertSuitabilityOptions CertSuitabilityOptions
            {
                get
                {
                    CertSuitabilityOptions options = 0;

                    if (!ShowValidCertificatesOnly)
                    {
                        options |= CertSuitabilityOptions.AllowNotValid;
                    }
                    if (ShowSelfSignedCertificates)
                    {
                        options |= CertSuitabilityOptions.AllowSelfSigned;
                    }
                    if (ShowCertsWithoutDigitalSignatureKeyUsage)
                    {
                        options |= CertSuitabilityOptions.AllowNoDigitalSignatureKeyUsage;
                    }
                    if (ShowCertsWithoutDocumentSigningExtKeyUsage)
                    {
                        options |= CertSuitabilityOptions.AllowNoDocumentSigningExtKeyUsage;
                    }

                    return options;
                }
            }
        }
        #region List sort

        /// <summary>
        /// Třída pro řazení položek v seznamu certifikátů podle sloupců
        /// </summary>
        private class CertListSorter : ListSorter
        {
            /// <summary>
            /// Starts with SortOrder.None, which CompareValuesInColumn treats like ascending.
            /// </summary>
            public CertListSorter () : base(0, SortOrder.None, false)
            {

            }

            /// <summary>
            /// A null item compares as equal. Columns 2 and 3 are parsed with DateTime.TryParse,
            /// which uses the current culture. If either cell fails to parse, Result stays 0 and
            /// the rows count as equal. Every other column goes through CompareStrings. For a
            /// descending sort the sign is flipped, so a raw result of 1 is returned as -1.
            /// </summary>
            protected override int CompareValuesInColumn(ListViewItem lvi1, ListViewItem lvi2, int column)
            {
                if (lvi1 == null || lvi2 == null)
                {
                    return 0;
                }

                int Result = 0;

                switch (column)
                {
                    case 2:
                    case 3:
                        DateTime T1;
                        if (DateTime.TryParse(lvi1.SubItems[column].Text, out T1))
                        {
                            DateTime T2;
                            if (DateTime.TryParse(lvi2.SubItems[column].Text, out T2))
                            {
                                Result = T1.CompareTo(T2);
                            }
                        }
                        break;
                    default:
                        Result = CompareStrings(lvi1.SubItems[column].Text, lvi2.SubItems[column].Text);
                        break;
                }
                // SortOrder.None falls in with ascending, so an unsorted sorter still returns the
                // natural order.
                if (OrderOfSort == SortOrder.Ascending || OrderOfSort == SortOrder.None)
                {
                    return Result;
                }
                else if (OrderOfSort == SortOrder.Descending)
                {
                    return -Result;
                }
                else
                {
                    // Reached only for a SortOrder value that is neither None, Ascending nor
                    // Descending.
                    return 0;
                }
            }
        }
        #endregion

        /// <summary>
        /// Shared between the watcher's timer ticks and the owning dialog. CredentialDialogFound
        /// latches true on the first detection so the discovery is logged once, and RemainingTicks
        /// is the countdown that ends the watch.
        /// </summary>
        private sealed class CredentialDialogWatchState
        {
            public bool CredentialDialogFound;
            public int RemainingTicks;
            public CertDlg Owner;
        }

        private sealed class CredentialDialogWatcher
        {
            public string ProcessName;
            public CredentialDialogWatchState State;

            /// <summary>
            /// On every tick, walks the window handles returned by
            /// Util.EnumerateProcessWindowHandles. The first window recognised as a credential
            /// dialog is made topmost again and the loop stops. The countdown runs whether or not a
            /// dialog was found, so the timer is stopped only by reaching zero.
            /// </summary>
            internal void OnTimerTick(object sender, EventArgs e)
            {
                Logger.DebugLog(A.cdf737f97909ca679823dea3805220f8d.c08f9929d101551add6612a6850e54c32(165456));

                foreach (nint handle in Util.EnumerateProcessWindowHandles())
                {
                    WindowWrapper window = new WindowWrapper(handle);
                    // The out argument overwrites ProcessName for every window tested, so after
                    // the loop it holds the value from the last window checked.
                    if (window.IsWindowCredentialDialog(out ProcessName))
                    {
                        window.SetTopMost();

                        if (!State.CredentialDialogFound)
                        {
                            Logger.Log(A.cdf737f97909ca679823dea3805220f8d.c08f9929d101551add6612a6850e54c32(165535) + window.GetWindowText() + A.cdf737f97909ca679823dea3805220f8d.c08f9929d101551add6612a6850e54c32(165604) + ProcessName + A.cdf737f97909ca679823dea3805220f8d.c08f9929d101551add6612a6850e54c32(165625), Logger.Verbosity.DEFAULT);
                            State.CredentialDialogFound = true;
                        }
                        break;
                    }
                }
                // Post-decrement tests the value before lowering it. With RemainingTicks = 2,
                // ticks see 2, 1 and 0, so StopTimer runs on the third tick and the field ends at
                // -1.
                if (State.RemainingTicks-- == 0)
                {
                    State.Owner.StopTimer();
                    if (!State.CredentialDialogFound)
                    {
                        Logger.Log(A.cdf737f97909ca679823dea3805220f8d.c08f9929d101551add6612a6850e54c32(165670), Logger.Verbosity.DEFAULT);
                    }
                }
            }
        }

        /// <summary>
        /// One instance is shared by every CertLoadItem call of a load. Results go into
        /// ConcurrentBag collections so several indices can be added at once. SSCDConnected decides
        /// whether eToken certificates are usable.
        /// </summary>
        private sealed class CertLoadState
        {
            public CertDlg Owner;
            public ConcurrentBag<int> CertIndices;
            public bool SSCDConnected;
            public ConcurrentBag<ListViewItem> CertItems;

            internal void RequestRetry()
            {
                // Delegates to the owner's WindowsElevationPrompt with the fixed arguments 5 and
                // 2000.
                Owner.WindowsElevationPrompt(5, 2000);
            }
        }

        /// <summary>
        /// CollectIndices makes each processed index be recorded. SkipStorageDetection leaves the
        /// hardware and HSM classification out, so items keep black text and the default storage
        /// label.
        /// </summary>
        private sealed class CertLoadItem
        {
            public bool CollectIndices;
            public bool SkipStorageDetection;
            public CertLoadState Scope;

            /// <summary>
            /// Pokus o nacteni certifikatu
            /// </summary>
            /// <param name="index">cislo oznacujici index v kontejneru certifikatu</param>
            internal void LoadCertificate(int index)
            {
                bool ExpiredCert = false;
                bool QualifiedCert = false;
                bool NonQualifiedCert = false;
                bool Etoken = false;
                bool CanBeUsedForDigitalSignature = false;
                bool AddCert = true;

                try
                {
                    // Reads the certificate from the owner's mCertStorage; a null entry is logged
                    // and nothing is added.
                    TElX509Certificate cert = Scope.Owner.mCertStorage.Certificates[index];
                    if (cert == null)
                    {
                        Logger.Log(A.cdf737f97909ca679823dea3805220f8d.c08f9929d101551add6612a6850e54c32(9003) + index + A.cdf737f97909ca679823dea3805220f8d.c08f9929d101551add6612a6850e54c32(9034), Logger.Verbosity.DEFAULT);
                        return;
                    }

                    // The index is recorded before the suitability test, so CertIndices also
                    // receives indices of certificates rejected below.
                    if (CollectIndices)
                    {
                        Scope.CertIndices.Add(index);
                    }

                    // Filtering uses the owner's two certificate filters, the options' CertType
                    // and the flags from CertSuitabilityOptions. The call takes cert by ref, so
                    // the instance used afterwards, and stored in the item's Tag, is whatever it
                    // leaves there. Only a rejection flagged as expired is counted, atomically, in
                    // neSelectableCerts.
                    if (!IsSuitableCertificate(ref cert, Scope.Owner.fasCertificateFilter, Scope.Owner.webApiCertificateFilter, Scope.Owner.Options.CertType, Scope.Owner.Options.CertSuitabilityOptions, out ExpiredCert))
                    {
                        if (ExpiredCert)
                        {
                            Interlocked.Increment(ref Scope.Owner.neSelectableCerts);
                        }
                        return;
                    }

                    // EC-key certificates with EC listing disabled are dropped entirely when
                    // native HSM is off on the owner. With native HSM on, they are kept but marked
                    // unavailable through AddCert.
                    if (cert.KeyMaterial is TElECKeyMaterial
                        && !Scope.Owner.Options.AllowECCertificatesListing)
                    {
                        if (!Scope.Owner.nativeHsmEnabled)
                        {
                            Logger.Log(A.cdf737f97909ca679823dea3805220f8d.c08f9929d101551add6612a6850e54c32(165743) + cert.GetCertDisplayName(1, CertDisplayNameOptions.CommonName) + A.cdf737f97909ca679823dea3805220f8d.c08f9929d101551add6612a6850e54c32(165798), Logger.Verbosity.DEFAULT);
                            return;
                        }
                        else
                        {
                            Logger.Log(A.cdf737f97909ca679823dea3805220f8d.c08f9929d101551add6612a6850e54c32(165893) +
                                        cert.GetCertDisplayName(1, CertDisplayNameOptions.CommonName) + A.cdf737f97909ca679823dea3805220f8d.c08f9929d101551add6612a6850e54c32(165950), Logger.Verbosity.DEFAULT);
                            AddCert = false;
                        }
                    }

                    // eToken certificates need both the option and a connected SSCD. If either is
                    // missing, the native HSM switch decides between dropping the certificate and
                    // listing it as unavailable, as for EC keys.
                    Etoken = cert.IsFromEToken();
                    if (Etoken)
                    {
                        if (!Scope.Owner.Options.AllowETokenCertificatesListing || !Scope.SSCDConnected)
                        {
                            if (!Scope.Owner.nativeHsmEnabled)
                            {
                                Logger.Log(A.cdf737f97909ca679823dea3805220f8d.c08f9929d101551add6612a6850e54c32(165995) + cert.GetCertDisplayName(1, CertDisplayNameOptions.CommonName) + A.cdf737f97909ca679823dea3805220f8d.c08f9929d101551add6612a6850e54c32(166068),
                                    Logger.Verbosity.DEFAULT);
                                return;
                            }
                            else
                            {
                                Logger.Log(A.cdf737f97909ca679823dea3805220f8d.c08f9929d101551add6612a6850e54c32(166153) + cert.GetCertDisplayName(1, CertDisplayNameOptions.CommonName) + A.cdf737f97909ca679823dea3805220f8d.c08f9929d101551add6612a6850e54c32(166228),
                                    Logger.Verbosity.DEFAULT);
                                AddCert = false;
                            }
                        }
                    }

                    // Only used in the log line below; it does not affect whether the item is
                    // added.
                    CanBeUsedForDigitalSignature = cert.CanBeUsedForDigitalSignature();


                    Logger.Log(string.Format(A.cdf737f97909ca679823dea3805220f8d.c08f9929d101551add6612a6850e54c32(166355),
                        cert.SubjectName.CommonName, cert.GetCertDisplayName(2, CertDisplayNameOptions.CommonName), cert.ValidTo.ToLocalTime().ToShortDateString(), cert.PrivateKeyExists,
                        CanBeUsedForDigitalSignature, QualifiedCert, NonQualifiedCert, Etoken),
                    Logger.Verbosity.DEFAULT);

                    Color CertColor = Color.Black;
                    string CertInKeyType = A.cdf737f97909ca679823dea3805220f8d.c08f9929d101551add6612a6850e54c32(9071);

                    // Hardware detection runs only when not skipped. Certificates on hardware are
                    // split into qualified-on-QSCD and other hardware, each with its own colour
                    // and its own Interlocked counter. Native HSM or eToken certificates not
                    // reported as on hardware get the HSM colour and a storage label chosen by
                    // Etoken.
                    if (!SkipStorageDetection)
                    {                
                        // Zjištění, zda je certifikát na bezpečném zařízení
                        bool OnHardware;
                        if (cert.IsOnHardware(out OnHardware))
                        {
                            if (cert.IsQualifiedOnQSCD())
                            {
                                CertColor = Constants.Colors.LVI_QSCD;
                                Interlocked.Increment(ref Scope.Owner.neQscd);
                                QualifiedCert = true;
                            }
                            else
                            {
                                CertColor = Constants.Colors.LVI_NONQSCD;
                                Interlocked.Increment(ref Scope.Owner.neNonqscd);
                                NonQualifiedCert = true;
                            }
                        }
                        else if (cert.IsFromNativeHSM() || Etoken)
                        {
                            CertColor = Constants.Colors.LVI_HSM;
                            CertInKeyType = Etoken ? Core.Properties.Resources.CertDlg_Storage_Keychain602 : Core.Properties.Resources.CertDlg_Storage_HSM;
                        }
                    }

                    // The list item is built from the certificate with the storage label chosen
                    // above.
                    ListViewItem item =
                        cert.ToListViewItem(CertInKeyType);

                    // An unavailable certificate is still added to the bag but drawn in the
                    // LVI_UNAVAILABLE colour instead of its storage colour.
                    item.ForeColor = AddCert ? CertColor : Constants.Colors.LVI_UNAVAILABLE;
                    item.Tag = cert;
                    Scope.CertItems.Add(item);
                    // A certificate is preselected only when the owner's CertHash is non-blank and
                    // equals the certificate ID exactly, compared ordinally and case-sensitively.
                    // Setting Selected after the Add still applies, because the bag holds the same
                    // item object.
                    if (!string.IsNullOrWhiteSpace(Scope.Owner.CertHash))
                    {
                        if (Scope.Owner.CertHash.Equals(cert.CreateCertificateID()))
                            item.Selected = true;
                    }
                }
                catch (Exception ex)
                {
                    // Any exception drops only this certificate, with its index and the exception
                    // text logged. Counters already incremented for it are not rolled back.
                    Logger.Log(A.cdf737f97909ca679823dea3805220f8d.c08f9929d101551add6612a6850e54c32(166603) + index + A.cdf737f97909ca679823dea3805220f8d.c08f9929d101551add6612a6850e54c32(47988) + ex.ToString(), Logger.Verbosity.DEFAULT);
                    //Nespravny certifikat - nebude zobrazen
                }
            }
        }

        /// <summary>
        /// Same shape as CertLoadState, used for HSM loading. RequestRetry delegates to the owner
        /// with the same fixed arguments 5 and 2000.
        /// </summary>
        private sealed class HSMCertLoadState
        {
            public CertDlg Owner;
            public ConcurrentBag<int> CertIndices;
            public bool SSCDConnected;
            public ConcurrentBag<ListViewItem> CertItems;

            internal void RequestRetry()
            {
                Owner.WindowsElevationPrompt(5, 2000);
            }
        }

        /// <summary>
        /// Unlike CertLoadItem, which receives its index as a method argument, this item carries
        /// its index as a field.
        /// </summary>
        private sealed class HSMCertLoadItem
        {
            public int Index;
            public bool CollectIndices;
            public bool SkipStorageDetection;
            public HSMCertLoadState Scope;
        }

        private sealed partial class CertReadJob
        {
            /// <summary>
            /// Per-job state: a lock object, a completion flag, a cancellation token, an attempt
            /// counter, the HSM item to read and a continuation that takes an object argument.
            /// </summary>
            public object SyncRoot;
            public bool Finished;
            public CancellationToken Cancellation;
            public int Attempts;
            public HSMCertLoadItem Item;
            public Action<object> Continuation;
        }
    }
    #endregion
}
