/*
 * Fills the certificate dialog's list by running several enumCertsWorker instances over one
 * certificate store, each taking the next index from a shared counter until the store's count is
 * reached or cancellation is requested. Each claimed certificate passes IsSuitableCertificate and
 * option filters, is classified as HSM, token, QSCD or other hardware to pick its colour and store
 * label, and becomes a list view item added to the form's lviz collection. The two static finders
 * scan a TElWinCertStorage with Parallel.For and return the first match found, or null.
 */
using System;
using System.DirectoryServices;
using System.Linq;
using System.Windows.Forms;
using System.Threading;
using System.Drawing;
using System.Security;
using System.Security.Cryptography;
using System.Threading.Tasks;
using Newtonsoft.Json;
using QuameLor.Core.ClassExtensions;
using QuameLor.Core.Logging;
using QuameLor.Core.Properties;

namespace QuameLor.Core
{
    public partial class CertDlg : FormWithWait
    {
        /// <summary>
        /// Values are single bits so options can be OR-ed together; AllowALL is 1+2+4+8+16+32+64 =
        /// 127, every other flag set at once.
        /// </summary>
        [Flags()]
        public enum CertSuitabilityOptions
        {
            AllowMissingPrivateKey = 1,
            AllowFiddlerCertificates = 2,
            AllowSelfSigned = 4,
            AllowNotValid = 8,
            AllowAnyStore = 16,
            AllowNoDigitalSignatureKeyUsage = 32,
            AllowNoDocumentSigningExtKeyUsage = 64,
            AllowALL = 127
        }

        /// <summary>
        /// arg is the boxed worker number, used only in log text. Workers share no loop variable:
        /// each index is claimed through Interlocked.Increment, so each certificate is handled by
        /// exactly one worker, and the counter must start one below the first index wanted (for
        /// example -1 to include index 0).
        /// </summary>
        private void enumCertsWorker(object arg)
        {
            int index = (int)arg;
            bool proceedFlag = true;
            DateTime st = DateTime.Now;
            // The timer is enabled once before the loop and disabled after it; its Tick handler
            // disables it first, so the debug collection below runs at most once per worker.
            var wd = new System.Windows.Forms.Timer()
            {
                Interval = 10000
            };
            wd.Tick += (sender, args) =>
            {
                wd.Enabled = false;
                Logger.Log($"[Worker #{index}] Watchdog!: we've been waiting for {wd.Interval}ms. Trying to collect the debug data.", Logger.Verbosity.DEFAULT);
                // lockObj serialises workers here so only one saves the process list; the flag is
                // set only when a filename comes back, so a failed save lets a later watchdog try
                // again.
                lock (lockObj)
                {
                    if (!alreadyCollectedRunningProcessesList)
                    {
                        string filename = Util.SaveRunningProcessesList(null);
                        if (filename != null)
                        {
                            Logger.Log($"[Worker #{index}] Saved running processes list found at \"{filename}\".", Logger.Verbosity.DEFAULT);
                            alreadyCollectedRunningProcessesList = true;
                        }
                    }
                }
            };
            wd.Enabled = true;

            bool isAvailable = true;
            bool isQualifiedOnQSCD = false;
            bool isOnNonQSCDhardware = false;
            bool isOnNonQSCD = false;
            bool isAvailableForSigning = false;
            bool isSelectable = false;
            int i = -1;

            int certsFoundByThisWorker = 0;
            while (proceedFlag)
            {
                // Reset for every certificate so flags from the previous iteration never colour or
                // count this one.
                isAvailable = true;
                isQualifiedOnQSCD = false;
                isOnNonQSCDhardware = false;
                isOnNonQSCD = false;
                isAvailableForSigning = false;
                isSelectable = false;
                i = -1;
                try
                {
                    // Checked before claiming an index so a cancelled worker does not consume one.
                    cts.Token.ThrowIfCancellationRequested();
                    i = Interlocked.Increment(ref sharedCertEnumIndex);
                    // With 5 certificates, indices 0 to 4 are processed; the worker that draws 5
                    // quits, and every other worker draws 6, 7 and so on and quits as well.
                    if (i >= caci.numberOfCertificatesInStore)
                    {
                        var ed = DateTime.Now;
                        var runtime = ed.Subtract(st);
                        Logger.Log($"[Worker #{index}] has seen {certsFoundByThisWorker} certificate(s). It is time to quit. Runtime: {runtime.TotalSeconds}s.");
                        break; //no more work to do - quit the loop
                    }
                    // Counts every claimed index, including null certificates and those filtered
                    // out below.
                    certsFoundByThisWorker++;
                    SBX509.TElX509Certificate certificate = caci._form.winCertStore.Certificates[i];
                    if (certificate == null)
                    {
                        Logger.Log($"[Worker #{index}] Certificate#{i} is null. Skipping.", Logger.Verbosity.DEFAULT);
                        continue;
                    }

                    if (caci.collectDebugInfo)
                    {
                        caci._form.fCertCollectedAtIndex.Add(i);
                    }

                    //check if the certificate is suitable
                    if (!IsSuitableCertificate(
                            ref certificate,
                            caci._form.wincs,
                            caci._form.pk11,
                            caci._form.Options.CertType,
                            caci._form.Options.CertSuitabilityOptions,
                            out isSelectable
                        )
                    )
                    {
                        // A certificate rejected for listing may still be reported as selectable;
                        // the shared counter is incremented atomically because several workers
                        // update it.
                        if (isSelectable)
                        {
                            Interlocked.Increment(ref caci._form.neSelectableCerts);
                        }
                        continue; //no more work to do with this cert
                    }


                    // In code-signing-only mode, every non-code-signing certificate is dropped
                    // after the general suitability test.
                    if (caci._form.Options.Configuration == CertDlgOptions.DialogConfiguration.CodeSigningCertsOnly)
                    {
                        if (!certificate.IsCodeSigning())
                        {
                            Util.LogCertificateExclusionReason(certificate, "Certificate isn't CodeSigning one.");
                            continue;
                        }
                    }
                    // EC certificates are dropped unless allowed; when the form collects debug
                    // info they are kept but marked unavailable, which turns their colour grey
                    // below.
                    if (certificate.KeyMaterial is SBPublicKeyCrypto.TElECKeyMaterial && !caci._form.Options.AllowECCertificatesListing)
                    {
                        if (!caci._form.collectDebugInfo)
                        {
                            Util.LogCertificateExclusionReason(certificate, $@"EC certificates are currently disallowed for signing via this dialog due to the issues we encountered while testing this certificate type; this restriction can be lifted explicitly via composite options");
                            continue;
                        }

                        Logger.Log($@"EC certificate ""{certificate.GetCertDisplayName(1, CertDisplayNameOptions.CommonName)}"" with S/N {BitConverter.ToString(certificate.SerialNumber)} is currently disallowed for signing via this dialog due to the issues we encountered while testing this certificate type; this restriction can be lifted explicitly via composite options; it won't be excluded from display, however - to let you observe its properties");
                        isAvailable = false;
                    }

                    //eTokenCerts filtering
                    var isFromEToken = certificate.IsFromEToken();
                    if (isFromEToken)
                    {
                        // Token certificates need both the option and inspectETokenCertificates;
                        // either one off excludes them, or, in debug mode, shows them as
                        // unavailable.
                        if (!caci._form.Options.AllowETokenCertificatesListing || !caci._form.inspectETokenCertificates)
                        {
                            if (!caci._form.collectDebugInfo)
                            {
                                Util.LogCertificateExclusionReason(certificate, $@"Token certificates are disallowed: options.AllowETokenCertificatesListing:{caci._form.Options.AllowETokenCertificatesListing} _form.inspectETokenCertificates:{caci._form.inspectETokenCertificates}");
                                continue;
                            }
                            Logger.Log($@"Token certificate ""{certificate.GetCertDisplayName(1, CertDisplayNameOptions.CommonName)}"" with S/N {BitConverter.ToString(certificate.SerialNumber)} is currently disallowed for signing because options.AllowETokenCertificatesListing:{caci._form.Options.AllowETokenCertificatesListing} and _form.inspectETokenCertificates:{caci._form.inspectETokenCertificates}; it won't be excluded from display, however - to let you observe its properties", Logger.Verbosity.DEFAULT);
                            isAvailable = false;
                        }
                    }

                    cts.Token.ThrowIfCancellationRequested();
                    // This result only feeds the log line; it does not affect availability or
                    // colour.
                    isAvailableForSigning = certificate.CanBeUsedForDigitalSignature();
                    Logger.Log($"Found cert to display (commonName: `{certificate.SubjectName.CommonName}` textName: `{certificate.GetCertDisplayName(2, CertDisplayNameOptions.CommonName)}` valid to: {certificate.ValidTo.ToLocalTime().ToShortDateString()} S/N:{BitConverter.ToString(certificate.SerialNumber)} PkeyExists:{certificate.PrivateKeyExists} CanBeUsedForDigitalSignature: {isAvailableForSigning})", Logger.Verbosity.DEFAULT);

                    var lviForeColor = System.Drawing.Color.Black;
                    var storeName = LTDConstants.CERT_LOCATION_CURRENTUSER;
                    // With hardware detection skipped, every certificate keeps black text and the
                    // current-user store label.
                    if (!caci.skipHardwareDetection)
                    {
                        // HSM and token certificates take this branch first, so they are never
                        // tested for QSCD and never counted in neQscd or neNonqscd.
                        if (certificate.IsFromNativeHSM() || isFromEToken)
                        {
                            lviForeColor = Constants.Colors.LVI_HSM;
                            storeName = isFromEToken? Resources.CertDlg_Storage_Keychain602: Resources.CertDlg_Storage_HSM;
                        }
                        else if (certificate.IsOnHardware(out _))
                        {
                            // Set for every hardware certificate here, qualified or not; only the
                            // qualified/non-qualified split below picks the colour and counter.
                            isOnNonQSCDhardware = true;
                            if (certificate.IsQualifiedOnQSCD())
                            {
                                lviForeColor = Constants.Colors.LVI_QSCD;
                                Interlocked.Increment(ref caci._form.neQscd);
                                isQualifiedOnQSCD = true;
                            }
                            else
                            {
                                lviForeColor = Constants.Colors.LVI_NONQSCD;
                                Interlocked.Increment(ref caci._form.neNonqscd);
                                isOnNonQSCD = true;
                            }
                        }
                    }
                    var storeKind = isFromEToken ? "eToken" : "system";
                    Logger.Log($"notOnCard: {Util.BytesToHex(certificate.SerialNumber, true, false)} onHardware: {isOnNonQSCDhardware} onQSCD: {isQualifiedOnQSCD} onETS: {isOnNonQSCD} storeName: {storeKind}", Logger.Verbosity.DEFAULT);

                    if (isFromEToken)
                    {
                        Logger.Log($@"keyMaterial link ({nameof(certificate.KeyMaterial)}): is TPkiPk11KeyMaterial.EnumCryptoProviders: provider=""{certificate.SubjectName.CommonName}"" ; UniqueProvider=""{certificate.IssuerName.CommonName}"" ; ContainerName=""{Util.StringValueOrNullStr(certificate.GetCryptoProviderName())}""");
                    }

                    cts.Token.ThrowIfCancellationRequested();
                    var lvi = certificate.ToListViewItem(storeName);
                    // The unavailable colour overrides any hardware colour chosen above.
                    lvi.ForeColor = (isAvailable ? lviForeColor : Constants.Colors.LVI_UNAVAILABLE);
                    // The certificate travels in Tag so the selected row can be mapped back to it.
                    lvi.Tag = certificate;
                    caci._form.lviz.Add(lvi);
                    // Matches by CreateCertificateID; if several certificates share that ID, each
                    // matching row is selected.
                    if (!string.IsNullOrWhiteSpace(caci._form.PreselectedCertificateId))
                    {
                        if (caci._form.PreselectedCertificateId.Equals(certificate.CreateCertificateID()))
                        {
                            lvi.Selected = true;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Only cancellation ends the worker here; any other exception is logged with
                    // the index (-1 if it came before the claim) and the loop moves on to the next
                    // index.
                    if (ex is System.OperationCanceledException)
                    {
                        Logger.Log($"[Worker #{index}] was cancelled.", Logger.Verbosity.DEFAULT);
                        proceedFlag = false;
                        break;
                    }
                    Logger.Log($"An exception occured while trying to display the CertDialog for certificate #{i}: {ex}", Logger.Verbosity.DEFAULT);
                }
            } //while (proceedFlag) ends here

            wd.Enabled = false;
        } //enumCertsWorker() ends here

        /// <summary>
        /// Despite the parameter name, the match is on CreateCertificateID, compared
        /// case-insensitively. A null storage is replaced by a new one reading the current-user and
        /// My system stores; the first matching certificate that passes the relaxed suitability
        /// test is returned, otherwise null.
        /// </summary>
        public static SBX509.TElX509Certificate FindCertificateBySerialNumber(string serialNumber, SBWinCertStorage.TElWinCertStorage wincs)
        {
            SBX509.TElX509Certificate cert = null;

            if (wincs == null)
            {
                wincs = new SBWinCertStorage.TElWinCertStorage();
                wincs.SystemStores.Add(LTDConstants.CERT_LOCATION_CURRENTUSER);
                wincs.SystemStores.Add(LTDConstants.CERT_LOCATION_MY);
            }

            // Checked after any storage creation but before the stores are loaded, so an empty
            // value returns null without loading the stores.
            if (string.IsNullOrEmpty(serialNumber))
            {
                return null;
            }

            // To get the WinAPI certificate handles and other properties

            var T1 = DateTime.Now;
            wincs.LoadFromSystemStores();
            var T2 = DateTime.Now;


            // Iterate through the certificates
            #region for (int i = 0; i < wincs.Count; i++) | parallel --- remaining bits
            var pleOptions = new ParallelOptions
            {
                MaxDegreeOfParallelism = Environment.ProcessorCount
            };
            // Iterations run concurrently; state.Stop prevents new ones from starting, but ones
            // already running may also assign cert, so with several suitable matches which one is
            // returned is not fixed.
            Parallel.For(0, wincs.Count, pleOptions, (int i, ParallelLoopState state) =>
            {
                SBX509.TElX509Certificate certificate = wincs.Certificates[i];
                if (certificate != null)
                {
                    if (certificate.CreateCertificateID().Equals(serialNumber, StringComparison.OrdinalIgnoreCase))
                    {
                        Logger.Log($@"found certificate ""{serialNumber}"": CN=""{certificate.SubjectName.CommonName}"" CA=""{certificate.IssuerName.CommonName}"" serialNumber=""{certificate.GetSerialNumberAsHexString(true)}"" ({certificate.ValidTo.ToString(Resources.Format_DateTime_HMS)})");
                        // Null stores, the default certificate type and AllowALL waive every check
                        // the options can relax; the certificate is passed by ref, so the call may
                        // replace it before it is stored in cert.
                        if (IsSuitableCertificate(ref certificate, null, null, default(CertDlgOptions.CertificateType), CertSuitabilityOptions.AllowALL, out bool isSelectable))
                        {
                            cert = certificate;
                            state.Stop();
                        }
                        else
                        {
                            Logger.Log("Found an appropriate certificate but it is deemed unsuitable for signing her, so the search has been terminated.");
                        }
                    }
                }
            });
            #endregion

            // T1 and T2 surround only LoadFromSystemStores, so the logged time excludes the
            // parallel search.
            var duration = (T2).Subtract(T1).TotalSeconds;
            Logger.Log("findCertificateBySerialNumber based on provided winCert storage, test and locate: " + Math.Round(duration, 3) + " s");
            return cert;

        }

        /// <summary>
        /// Compares propertyValue, case-insensitively, with each certificate's serial number in hex
        /// as produced with the false argument; propertyName takes no part in the match. The
        /// storage is scanned as given, without being loaded, and a match is returned without any
        /// suitability test.
        /// </summary>
        public static SBX509.TElX509Certificate FindCertificateByProperty(string propertyName, string propertyValue, SBWinCertStorage.TElWinCertStorage wincs)
        {

            SBX509.TElX509Certificate cert = null;

            // Iterate through the certificates
            #region for (int i = 0; i < wincs.Count; i++)
            var pleOptions = new ParallelOptions
            {
                MaxDegreeOfParallelism = Environment.ProcessorCount
            };
            // As in the serial-number search, every matching iteration already running may still
            // assign cert after Stop, so with duplicates the result is whichever wrote last.
            Parallel.For(0, wincs.Certificates.Count, pleOptions, (int i, ParallelLoopState state) =>
            {
                SBX509.TElX509Certificate certificate = wincs.Certificates[i];
                if (certificate != null)
                {
                    if (propertyValue.Equals(certificate.GetSerialNumberAsHexString(false), StringComparison.OrdinalIgnoreCase))
                    {
                        Logger.Log("Found the certificate: " + certificate.SubjectName.CommonName + " CA: " + certificate.IssuerName.CommonName);
                        cert = certificate;
                        state.Stop();
                    }
                }
            });
            #endregion

            return cert;
        }

        private delegate void nameHandlerdelegate(string name);
    }




}
