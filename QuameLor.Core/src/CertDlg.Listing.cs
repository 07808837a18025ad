/*
 * Fills the certificate dialog's list from the Windows certificate stores on a BackgroundWorker
 * thread and shows the result on the UI thread. reloadCertificates syncs the type menu, disables
 * the controls and starts the worker. The worker's DoWork handler,
 * populateCertificatesMultiStorePurrAndSmart, opens a fresh storage and runs each certificate
 * through the FAS rule filter or the general filter, then through the Bluetooth, native-HSM,
 * eToken and remote-signing checks, and returns the accepted ListViewItems in a ConcurrentBag as
 * the worker result. certFetchingBackgroundworker_Completed replaces the list contents, sorts and
 * trims columns on first load, and sets hint labels from the counters the worker filled. The older
 * Parallel.For variant follows the same steps but reloadCertificates does not attach it to the
 * worker.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using QuameLor.Core.ClassExtensions;
using QuameLor.Core.CustomUrlScheme.WebAPI;
using QuameLor.Core.FAS.CertificateFilter;
using QuameLor.Core.Logging;
using QuameLor.Core.Properties;
using SBConstants;
using SBCustomCertStorage;
using SBUtils;
using SBWinCertStorage;

namespace QuameLor.Core
{
    public partial class CertDlg : FormWithWait
    {
        /// <summary>
        /// remote changes which certificates survive the eToken/remote check and enables the
        /// recommended-issuer background; filteredByRemoteCreds recolours every item built after it
        /// is set. Both are set to true inside the worker when a generic certificate passes the
        /// document-signature path, and neither populate method resets them, so they stay set for
        /// later runs.
        /// </summary>
        private bool remote, filteredByRemoteCreds;

        /// <summary>
        /// Runs the same pipeline as populateCertificatesMultiStorePurrAndSmart but with
        /// Parallel.For and an index as each item's Tag. It counts only shown items, in neQscd, and
        /// leaves neNonqscd at zero.
        /// </summary>
        [Obsolete]
        private void populateCertificatesMultiStore(object sender, DoWorkEventArgs args)
        {
            // certlist collects accepted items and becomes the worker result; myPairs collects the
            // storage indices of excluded certificates for the optional PEM dump below. Both are
            // concurrent bags because the loop body runs on several threads.
            var certlist = new ConcurrentBag<ListViewItem>();
            var myPairs = new ConcurrentBag<int>();
            neSelectableCerts = 0;
            neQscd = neNonqscd = 0;

            WorkingText(Resources.CertDlg_Resolving_Windows);
            // Replaces the storage field, so any Tag index from an earlier run no longer refers to
            // the same certificate.
            mCertStorage = CreateWinCertStorage(true, true, true);

            Logger.Log("Opening Windows certificate storage, count = " + mCertStorage.Count + " items" +
                       (Options.ShowValidCertificatesOnly ? ", valid only" : "") + ".",
                Logger.Verbosity.DEFAULT);

            // eTokenAllowed comes from the user data: when FAS invoked the dialog it depends on
            // the current type, otherwise on whether remote signing is available. Without user
            // data it stays false, which makes the private-key test below stricter.
            var eTokenAllowed = false;
            if (Common.UserData != null)
                if (Common.WasInvokedByFAS())
                    eTokenAllowed = Common.UserData.IsETokenAllowedForCurrentType();
                else
                    eTokenAllowed = Common.UserData.RemoteSigningAvailable;

            if (mCertStorage.Count > 0)
            {
                var checkForPrivateKeyExistence = false;
                // The machine registry value defaults to 0, so the private-key existence check and
                // the excluded-certificate dump are off unless an administrator sets a positive
                // value.
                checkForPrivateKeyExistence = (int)Util.Registry_GetValue_Safe(Constants.Registry.Keys.Machine.SIGNER,
                                                  RegistrySettings.CertificateFiltering.CHECK_FOR_PRIVATE_KEY_EXISTENCE,
                                                  0) > 0;

                Logger.Log("checkForPrivateKeyExistence=" + checkForPrivateKeyExistence, Logger.Verbosity.DEFAULT);
                bool documentsCertOriginCheckSkipped;
                // When skipping the origin check is configured, generic certificates that would
                // fail the eToken/remote test are kept and mark the run as remote.
                var documentSignatureCheck = RegistrySettings.DocumentSignatures.GetSkipCertOriginCheck(out documentsCertOriginCheckSkipped);
                if (documentSignatureCheck)
                    Logger.Log("documentSignatureCheck=true", Logger.Verbosity.DEFAULT);

                // Native HSM defaults to enabled (registry default 1) for the current user.
                nativeHsmEnabled =
                    (int)Util.Registry_GetValue_Safe(Constants.Registry.Keys.User.SIGNER, RegistrySettings.TSA.ENABLE_NATIVE_HSM, 1) > 0;

                try
                {
                    // DoWork runs off the UI thread, so the column header is changed through
                    // Invoke. A failure here is only logged and listing continues.
                    Invoke(
                        new MethodInvoker(
                            () =>
                            {
                                var version = QuameLor.Core.Common.VersionToString();
                                certificatesListView.Columns[cerificateFilterColumnIndex].Text =
                                    String.Format(Resources.CertDlg_Column_Filter_WithVersion,
                                        $"{version}");
                            }));
                }
                catch (Exception e)
                {
                    Logger.Log("Failed to show selected filter: " + e.Message, Logger.Verbosity.DEFAULT);
                }

                // Each index runs independently; the order in which items reach certlist is not
                // fixed, which is why the completion handler sorts on first load.
                Parallel.For(0, mCertStorage.Count, i =>
                {
                    var cert = mCertStorage[i];

                    var reason = "";
                    var filteredBy = "";

                    // Certificates carrying this extension OID are skipped before any filtering.
                    // They are neither listed nor added to myPairs, so they are not counted as
                    // excluded.
                    if (cert.HasExtension(new TBlobByteData("", new byte[0]),
                            Constants.OID.CertificateExtensions.COCOM_FILTER))
                        return;

                    filteredBy = "";
                    var filterResult = CertificateFilter.ALLOW;
                    // A FAS rule for the certificate takes precedence and its verdict is final;
                    // the general filter runs only when no FAS rule exists.
                    if (fasCertificateFilter.HasCertificateFilteringRule(cert))
                    {
                        filterResult = fasCertificateFilter.Check(cert, Options.CertSuitabilityOptions, out reason);
                        filteredBy = RuleCertificateFilter.Name;
                    }

                    if (filterResult == CertificateFilter.ALLOW &&
                        !fasCertificateFilter.HasCertificateFilteringRule(cert))
                    {
                        filterResult = CertificateFilter.Check(cert, Options.CertSuitabilityOptions, out reason);
                        reason += $"\nCertificate filter version: {CertificateFilter.CertificateFilterVersion}";
                        filteredBy = CertificateFilter.Name;
                    }

                    if (filterResult == CertificateFilter.ALLOW)
                    {
                        // Past the filter, listing flags decide: a certificate is kept when
                        // Bluetooth-only listing is on and the web API filter has a rule for it,
                        // when native-HSM-only listing is on and it is a native HSM certificate,
                        // or when both flags are on and either holds. Every other case, including
                        // both flags off, reaches the exclusion branch.
                        if ((Options.AllowBluetoothCertificatesListing &&
                            Options.AllowNativeHSMCertificatesListing == false &&
                            webApiCertificateFilter != null &&
                            webApiCertificateFilter.HasCertificateFilteringRule(cert)) == false &&
                            (Options.AllowBluetoothCertificatesListing == false &&
                            Options.AllowNativeHSMCertificatesListing &&
                            FiltersHelper.IsNativeHSMCertificate(cert)) == false)
                        {
                            if ((Options.AllowBluetoothCertificatesListing &&
                                Options.AllowNativeHSMCertificatesListing &&
                                (FiltersHelper.IsNativeHSMCertificate(cert) ||
                                webApiCertificateFilter != null && webApiCertificateFilter.HasCertificateFilteringRule(cert)))) { }
                            else
                            {
                                myPairs.Add(i);
                                return;
                            }
                        }

                        // Excluded when eToken use is not allowed, the certificate has a private
                        // key and the TSA HSM is off, or when signing is remote and not every
                        // certificate is allowed for it, unless the document-signature exception
                        // below applies.
                        if ((!eTokenAllowed && Fas.HasCertificateWithPrivateKey(cert, checkForPrivateKeyExistence) &&
                            !QuameLor.Core.HSM.TSA.HSMEnabled) ||
                            remote && !Options.AllowAllCertificatesForRemoteSigning)
                        {
                            if (documentSignatureCheck)
                            {
                                // allow remote / eToken choice for generic certificates
                                if (!FiltersHelper.IsGenericCertificate(cert))
                                {
                                    myPairs.Add(i);
                                    return;
                                }

                                var certString = "fallback";
                                for (var f = 0; f < cert.Fields.Count; f++)
                                    certString += cert.Fields[f].Issuer + "###" + cert.Fields[f].Subject;
                                eTokenAllowed = true;
                                remote = true;
                                filteredByRemoteCreds = true;
                            }
                            else
                            {
                                myPairs.Add(i);
                                return;
                            }
                        }
                    }
                    else
                    {
                        myPairs.Add(i);
                        return;
                    }

                    // Tag holds the storage index so a selection can be mapped back to
                    // mCertStorage.
                    var li = new ListViewItem {Tag = i};
                    // Sub-items follow the item's own text at index 0: issuer 1, subject 2, valid
                    // from 3, valid to 4, key id 5, "0" at 6, filter name 7, algorithm 8, key size
                    // 9.
                    li.SubItems.Add(cert.Fields[0].Issuer);
                    li.SubItems.Add(cert.Fields[0].Subject);
                    li.SubItems.Add(cert.ValidFrom.ToString());
                    li.SubItems.Add(cert.ValidTo.ToString());
                    li.SubItems.Add(cert.GetKeyIdentifier());
                    li.SubItems.Add("0");
                    li.SubItems.Add(filteredBy);
                    li.SubItems.Add(cert.SignAlgorithm);
                    li.SubItems.Add($"{cert.KeyBits} bits");
                    li.ForeColor = Constants.Colors.CERT_OK;
                    // When the resource flag is set, the item shows no icon; otherwise it shows
                    // the suitable icon. The native-HSM and remote-credential branches below
                    // override this choice the same way.
                    li.ImageIndex = QuameLor.Core.Properties.Resources.CertificateSuitableDefaultLogo ? (int)AvailableCertificate.NO_ICON : (int)AvailableCertificate.SUITABLE;

                    if (FiltersHelper.IsNativeHSMCertificate(cert))
                    {
                        li.BackColor = Constants.Colors.CERT_NATIVEHSM_BACKGROUND;
                        li.ImageIndex = QuameLor.Core.Properties.Resources.NativeHSMSuitableLogo ? (int)AvailableCertificate.NO_ICON : (int)AvailableCertificate.NATIVEHSM_SUITABLE;
                    }

                    // With remote signing, certificates marked as top issuer or with a valid
                    // remote-access list get the recommended background. Otherwise a numeric
                    // TOP_ISSUER_ORDER is written into sub-item 9, replacing the key-size text; a
                    // missing or non-numeric value leaves it alone.
                    if (remote && (cert.Attributes["TOP_ISSUER"] == "1" || cert.Attributes["ZACL_VALID"] == "1"))
                    {
                        li.BackColor = Constants.Colors.CERT_ZACL_RECOMMENDED;
                    }
                    else
                    {
                        var number = 0;
                        if (int.TryParse(cert.Attributes["TOP_ISSUER_ORDER"], out number))
                        {
                            li.SubItems[9].Text = number.ToString();
                        }
                    }

                    if (filteredByRemoteCreds)
                    {
                        li.ForeColor = Constants.Colors.REMOTE_CREDS;
                        li.ImageIndex = QuameLor.Core.Properties.Resources.RemoteCredentialsCertificateLogo ? (int)AvailableCertificate.NO_ICON : (int)AvailableCertificate.REMOTE_CREDS;
                    }

                    certlist.Add(li);
                    neQscd++; // shown
                });
                // Runs after every index has finished, because Parallel.For blocks until all
                // iterations complete.
                RestoreCheckboxSelection();
                // With the private-key check on and at least one certificate not excluded, the
                // storage is copied, the excluded indices are removed and the rest is written as
                // PEM to the home folder. Any failure is logged and does not affect the result.
                if (checkForPrivateKeyExistence)
                {
                    if (mCertStorage.Count != myPairs.Count)
                    {
                        try
                        {
                            var defaultCertStorage = new TElMemoryCertStorage();
                            mCertStorage.ExportTo(defaultCertStorage);
                            // Indices are removed highest first so each removal leaves the
                            // remaining lower indices pointing at the same certificates; e.g.
                            // removing 2 then 5 would shift the certificate at 5 to 4.
                            var indicesToRemove = myPairs.OrderByDescending(i => i).ToList();

                            foreach (var index in indicesToRemove)
                                defaultCertStorage.Remove(index);

                            if (defaultCertStorage.Count > 0)
                            {
                                var filePath = Path.Combine(Util.GetHomeFolder(), "erb-filtered-out.pem");
                                Logger.Log("Saving filtered certificates (" + defaultCertStorage.Count + ") to " + filePath, Logger.Verbosity.DEFAULT);
                                using (var stream = new FileStream(filePath, FileMode.Create))
                                {
                                    if (!defaultCertStorage.SaveToStreamPEM(stream, ""))
                                        Logger.Log("Saving filtered certs to failed", Logger.Verbosity.DEFAULT);
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            Logger.Log("ERROR:" + e.ToString(), Logger.Verbosity.DEFAULT);
                        }
                    }
                }
            }

            Logger.Log("populateCertificatesMultiStore: done", Logger.Verbosity.DEFAULT);

            // The bag becomes RunWorkerCompletedEventArgs.Result, which the completion handler
            // checks by type before adding it to the list.
            args.Result = certlist;
        }

        /// <summary>
        /// Attached to the worker by reloadCertificates. It spreads the certificates over a
        /// configurable number of tasks, waits for them with a timeout, and returns accepted items
        /// as a ConcurrentBag&lt;ListViewItem&gt; with each certificate object as its Tag. neQscd
        /// counts certificates allowed by a filter and neNonqscd counts every other certificate
        /// that reached the end of the loop.
        /// </summary>
        private void populateCertificatesMultiStorePurrAndSmart(object sender, DoWorkEventArgs args)
        {
            var certlist = new ConcurrentBag<ListViewItem>();
            var myPairs = new ConcurrentBag<int>();
            neSelectableCerts = 0;
            neQscd = neNonqscd = 0;

            WorkingText(Resources.CertDlg_Resolving_Windows);
            // The storage is replaced on each run; list items carry their certificate as their Tag.
            mCertStorage = CreateWinCertStorage(true, true, true);
            // Logs the count and the suitability options once per run before any filtering, which
            // makes the debug lines per task easier to match.
            Logger.Log($"Opening Windows certificate storage, count = {mCertStorage.Count}, suitability check = {Options.CertSuitabilityOptions}", Logger.Verbosity.DEFAULT);

            var eTokenAllowed = false;
            if (Common.UserData != null)
                if (Common.WasInvokedByFAS())
                    eTokenAllowed = Common.UserData.IsETokenAllowedForCurrentType();
                else
                    eTokenAllowed = Common.UserData.RemoteSigningAvailable;

            if (mCertStorage.Count > 0)
            {
                var checkForPrivateKeyExistence = false;
                checkForPrivateKeyExistence = (int)Util.Registry_GetValue_Safe(Constants.Registry.Keys.Machine.SIGNER,
                                                  RegistrySettings.CertificateFiltering.CHECK_FOR_PRIVATE_KEY_EXISTENCE,
                                                  0) > 0;

                Logger.Log("checkForPrivateKeyExistence=" + checkForPrivateKeyExistence, Logger.Verbosity.DEFAULT);
                bool documentsCertOriginCheckSkipped;
                var documentSignatureCheck = RegistrySettings.DocumentSignatures.GetSkipCertOriginCheck(out documentsCertOriginCheckSkipped);
                if (documentSignatureCheck)
                    Logger.Log("documentSignatureCheck=true", Logger.Verbosity.DEFAULT);

                // A web API filter that disallows HSM turns native HSM off for this run whatever
                // the registry says; otherwise the user registry value applies with enabled as the
                // default.
                if (webApiCertificateFilter != null && !webApiCertificateFilter.HSMAllowed)
                {
                    nativeHsmEnabled = false;
                }
                else
                {
                    nativeHsmEnabled =
                    (int)Util.Registry_GetValue_Safe(Constants.Registry.Keys.User.SIGNER, RegistrySettings.TSA.ENABLE_NATIVE_HSM, 1) > 0;
                }

                var count = mCertStorage.Count;
                // This repeats the outer count check; the local copy also gives the task lambdas a
                // fixed bound for their loops.
                if (count > 0)
                {
                    var cancellationTokenSource = new CancellationTokenSource();
                    // Shared settings for all tasks: the cancellation token they poll and the wait
                    // timeout in seconds from the registry, 45 by default.
                    var op = new
                    {
                        lockObject = new object(),
                        m_bStd = false,
                        cancellationToken = cancellationTokenSource.Token,
                        filterPerPartCachedResultDlgAskForCert = -1,
                        timeout = (int)Util.Registry_GetValue_Safe(Constants.Registry.Keys.User.SIGNER,
                            RegistrySettings.Parallelization.TIMEOUT, 45),
                    };
                    try
                    {
                        // Sets the dialog caption from the worker thread through Invoke; a failure
                        // is only logged.
                        Invoke(new MethodInvoker(delegate { Text = Resources.CertDlg_Caption_Resolving; }));
                    }
                    catch (Exception e)
                    {
                        Logger.Log("Failed to show selected filter: " + e.Message, Logger.Verbosity.DEFAULT);
                    }

                    var maxDegreeOfParallelismValue = (int)Util.Registry_GetValue_Safe(Constants.Registry.Keys.User.SIGNER, RegistrySettings.Parallelization.MAX_DEGREE_OF_PALLELISM, 2);
                    // A registry value of 0 or less still gives one task; the default is 2.
                    var maxDegreeOfParallelism = Math.Max(1, maxDegreeOfParallelismValue);
                    Logger.Log($"Processing {count} certificates with {maxDegreeOfParallelism} tasks (timeout {op.timeout}s)", Logger.Verbosity.DEFAULT);

                    var tasks = new List<Task>();
                    for (var x = 0; x < maxDegreeOfParallelism; x++)
                    {
                        // The state argument is tasks.Count at the moment of the call, which
                        // equals x, so each task gets a distinct number from 0 to
                        // maxDegreeOfParallelism - 1.
                        tasks.Add(Task.Factory.StartNew(y =>
                        {
                            var taskNumber = (int)y;
                            Logger.Log($"in Task({taskNumber}).Start", Logger.Verbosity.DEBUG);

                            // Tasks stride through the storage so every index is visited by
                            // exactly one task. With 2 tasks and 5 certificates, task 0 takes 0,
                            // 2, 4 and task 1 takes 1, 3.
                            for (var i = taskNumber; i < count; i = i + maxDegreeOfParallelism)
                            {
                                // Debug snapshot logged per certificate. Anonymous types are
                                // read-only, so it is rebuilt below rather than changed.
                                var dbgStats = new
                                {
                                    filter = 0,
                                    filterResult0 = false,
                                    filterResult1 = false,
                                    filterResult2 = false,
                                    certguicheck = 0,
                                    addtocertlist = 0,
                                    continueresult = false
                                };

                                Logger.Log($"Task({taskNumber}): process cert {i}.", Logger.Verbosity.DEBUG);
                                // Progress is reported only on indices divisible by 50; e.g. index
                                // 150 of 600 shows 25%. Each such index is handled by one task, so
                                // each step is reported once.
                                if (i % 50 == 0) WorkingText(string.Format(Resources.CertDlg_Resolving_Windows + @" {0}%", ((i) * 100) / count));

                                var j = i;
                                var cert = mCertStorage[j];

                                string reason;

                                // Certificates with this extension OID are skipped before
                                // filtering, are not counted and are not added to myPairs.
                                if (cert.HasExtension(new TBlobByteData("", new byte[0]),
                                        Constants.OID.CertificateExtensions.COCOM_FILTER))
                                    continue;

                                // NO_FILTER stays the result when the FAS filter has no rule and
                                // the general filter gives no verdict; it is accepted like ALLOW
                                // but counted as non-qualified.
                                var filterResult = CertificateFilter.NO_FILTER;

                                if (fasCertificateFilter.HasCertificateFilteringRule(cert))
                                {
                                    filterResult = fasCertificateFilter.Check(cert, Options.CertSuitabilityOptions, out reason);
                                }
                                // The general filter runs only when there is no FAS rule, so a FAS
                                // verdict is never overridden.
                                if (filterResult == CertificateFilter.NO_FILTER && !fasCertificateFilter.HasCertificateFilteringRule(cert))
                                {
                                    filterResult = CertificateFilter.Check(cert, Options.CertSuitabilityOptions, out reason);
                                }

                                // filterResult2 is true when the verdict is one of the three
                                // FILTER_OUT reasons.
                                dbgStats = new
                                {
                                    filter = dbgStats.filter,
                                    filterResult0 = filterResult == CertificateFilter.NO_FILTER,
                                    filterResult1 = filterResult == CertificateFilter.ALLOW,
                                    filterResult2 = filterResult == CertificateFilter.FILTER_OUT.HASH ||
                                        filterResult == CertificateFilter.FILTER_OUT.ISSUER ||
                                        filterResult == CertificateFilter.FILTER_OUT.OLD,
                                    certguicheck = dbgStats.certguicheck,
                                    addtocertlist = dbgStats.addtocertlist,
                                    continueresult = dbgStats.continueresult
                                };

                                Logger.Log($"Task({taskNumber}) : stats: {dbgStats}.", Logger.Verbosity.DEBUG);

                                // Once the timeout cancels the token, every certificate still
                                // evaluated by a running task takes the exclusion branch.
                                if ((filterResult == CertificateFilter.NO_FILTER || filterResult == CertificateFilter.ALLOW) &&
                                    !op.cancellationToken.IsCancellationRequested)
                                {
                                    Logger.Log($"Task({taskNumber}): add cert {i} to list", Logger.Verbosity.DEBUG);

                                    // Excluded here when Bluetooth-only listing is on and the web
                                    // API filter has no rule for the certificate, or when
                                    // native-HSM-only listing is on and it is not a native HSM
                                    // certificate, unless the inner both-flags test passes. With
                                    // both flags off nothing is excluded at this step.
                                    if ((Options.AllowBluetoothCertificatesListing == true &&
                                        Options.AllowNativeHSMCertificatesListing == false &&
                                        webApiCertificateFilter != null &&
                                        webApiCertificateFilter.HasCertificateFilteringRule(cert) == false) ||
                                        (Options.AllowBluetoothCertificatesListing == false &&
                                        Options.AllowNativeHSMCertificatesListing == true &&
                                        FiltersHelper.IsNativeHSMCertificate(cert) == false))
                                    {
                                        if (Options.AllowBluetoothCertificatesListing == true &&
                                            Options.AllowNativeHSMCertificatesListing == true &&
                                            (FiltersHelper.IsNativeHSMCertificate(cert) ||
                                            webApiCertificateFilter != null && webApiCertificateFilter.HasCertificateFilteringRule(cert)))
                                        {
                                            // muze pokracovat
                                        }
                                        else
                                        {
                                            myPairs.Add(j);
                                            // FILTER_OUT.OLD marks exclusion for the rest of this
                                            // iteration: it skips the later checks and keeps the
                                            // item out of certlist.
                                            filterResult = CertificateFilter.FILTER_OUT.OLD; // filter out cert
                                        }
                                    }
                                    if(filterResult != CertificateFilter.FILTER_OUT.OLD)
                                    {
                                        // Excluded when eToken use is not allowed, the certificate
                                        // has a private key, the configured TSA HSM state does not
                                        // match and native HSM is off; or when signing is remote
                                        // and not every certificate is allowed for it.
                                        if ((!eTokenAllowed && Fas.HasCertificateWithPrivateKey(cert, checkForPrivateKeyExistence) && QuameLor.Core.HSM.TSA.CompareConfig(QuameLor.Core.HSM.TSA.HSMEnabled) == false && nativeHsmEnabled == false)
                                           || (remote && Options.AllowAllCertificatesForRemoteSigning == false))
                                        {
                                            // The exception for generic certificates sets
                                            // eTokenAllowed, remote and filteredByRemoteCreds.
                                            // These are shared across tasks, so once set they
                                            // apply to every certificate evaluated afterwards, and
                                            // the two fields stay set after the run.
                                            if (documentSignatureCheck && FiltersHelper.IsGenericCertificate(cert))
                                            {
                                                // allow remote/eToken choice for generic certificates
                                                var certString = "fallback"; // for debug purposes
                                                for (var f = 0; f < cert.Fields.Count; f++) certString += cert.Fields[f].Issuer + "###" + cert.Fields[f].Subject;
                                                eTokenAllowed = true;
                                                remote = true;
                                                filteredByRemoteCreds = true;
                                            }
                                            else
                                            {
                                                myPairs.Add(j);
                                                filterResult = CertificateFilter.FILTER_OUT.OLD; // filter out cert
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    Logger.Log($"Task({taskNumber}): don't add cert {i} to list", Logger.Verbosity.DEBUG);
                                    myPairs.Add(j);
                                    filterResult = CertificateFilter.FILTER_OUT.OLD; // filter out cert
                                }

                                // A list item is built for every certificate that gets this far,
                                // but only accepted ones are added to the list. Certificates
                                // carrying the excluded extension never get here.
                                var li = cert.ToListViewItem(String.Empty);
                                // Unlike the older method, the Tag is the certificate object, so
                                // the item stays valid even after mCertStorage is replaced.
                                li.Tag = cert;
                                li.ForeColor = Constants.Colors.CERT_OK;
                                li.ImageIndex = QuameLor.Core.Properties.Resources.CertificateSuitableDefaultLogo ? (int)AvailableCertificate.NO_ICON : (int)AvailableCertificate.SUITABLE;

                                if (FiltersHelper.IsNativeHSMCertificate(cert))
                                {
                                    li.BackColor = Constants.Colors.CERT_NATIVEHSM_BACKGROUND;
                                    li.ImageIndex = QuameLor.Core.Properties.Resources.NativeHSMSuitableLogo ? (int)AvailableCertificate.NO_ICON : (int)AvailableCertificate.NATIVEHSM_SUITABLE;
                                }

                                // With remote signing, top-issuer or valid remote-access-list
                                // certificates get the recommended background. Otherwise a numeric
                                // TOP_ISSUER_ORDER is written to sub-item 9; a missing or
                                // non-numeric value leaves it unchanged.
                                if (remote && (cert.Attributes["TOP_ISSUER"] == "1" || cert.Attributes["ZACL_VALID"] == "1"))
                                {
                                    li.BackColor = Constants.Colors.CERT_ZACL_RECOMMENDED;
                                }
                                else
                                {
                                    var number = 0;
                                    if (int.TryParse(cert.Attributes["TOP_ISSUER_ORDER"], out number))
                                    {
                                        li.SubItems[9].Text = number.ToString();
                                    }
                                }

                                if (filteredByRemoteCreds)
                                {
                                    li.ForeColor = Constants.Colors.REMOTE_CREDS;
                                    li.ImageIndex = QuameLor.Core.Properties.Resources.RemoteCredentialsCertificateLogo ? (int)AvailableCertificate.NO_ICON : (int)AvailableCertificate.REMOTE_CREDS;
                                }

                                // Only certificates not marked for exclusion are returned.
                                // Excluded ones still fall through to the counters below.
                                if (filterResult != CertificateFilter.FILTER_OUT.OLD)
                                    certlist.Add(li);

                                // Only an explicit ALLOW counts as qualified; NO_FILTER items and
                                // excluded certificates all add to neNonqscd.
                                if (filterResult == CertificateFilter.ALLOW)
                                {
                                    neQscd++;
                                }
                                else
                                {
                                    neNonqscd++;
                                }
                            }
                        }, tasks.Count)
                        );
                    }

                    try
                    {
                        // A timeout of 0 waits without limit (-1). Otherwise the wait is in
                        // milliseconds, e.g. 45 becomes 45000. On expiry the token is cancelled,
                        // and tasks that are still running filter out their remaining
                        // certificates.
                        if (!Task.WaitAll(tasks.ToArray(), op.timeout == 0 ? -1 : op.timeout * 1000))
                        {
                            Logger.Log(string.Format("The filterPerpart took longer than {0}s. Cancelling...", op.timeout), Logger.Verbosity.DEFAULT);
                            cancellationTokenSource.Cancel();
                        }
                        else
                        {
                            Logger.Log("Data satisfying the filter criteria are completed", Logger.Verbosity.DEFAULT);
                        }

                        // The source is disposed only after Cancel, whether or not the wait timed
                        // out. Exceptions from the wait, including faulted tasks, are logged and
                        // the collected bag is still returned.
                        cancellationTokenSource.Dispose();
                    }
                    catch (Exception e)
                    {
                        Logger.Log("Data satisfying the filter criteria are completed with errors: " + e,
                            Logger.Verbosity.DEFAULT);
                    }

                    RestoreCheckboxSelection();

                }
                // With the private-key check on and at least one certificate not in myPairs, the
                // storage is copied and the excluded indices are removed highest first. What
                // remains, the accepted certificates plus any skipped for the extension, is
                // written as PEM to the home folder. Errors are logged only.
                if (checkForPrivateKeyExistence)
                {
                    if (mCertStorage.Count != myPairs.Count)
                    {
                        try
                        {
                            var defaultCertStorage = new TElMemoryCertStorage();
                            mCertStorage.ExportTo(defaultCertStorage);
                            var indicesToRemove = myPairs.OrderByDescending(i => i).ToList();

                            foreach (var index in indicesToRemove)
                                defaultCertStorage.Remove(index);

                            if (defaultCertStorage.Count > 0)
                            {
                                var filePath = Path.Combine(Util.GetHomeFolder(), "erb-filtered-out.pem");
                                Logger.Log($"Saving filtered certificates ({defaultCertStorage.Count}) to {filePath}",
                                    Logger.Verbosity.DEFAULT);

                                using (var stream = new FileStream(filePath, FileMode.Create))
                                {
                                    if (!defaultCertStorage.SaveToStreamPEM(stream, ""))
                                        Logger.Log("Saving filtered certs to failed", Logger.Verbosity.DEFAULT);
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            Logger.Log("ERROR:" + e.ToString(), Logger.Verbosity.DEFAULT);
                        }
                    }
                }
            }

            Logger.Log("populateCertificatesMultiStore: done", Logger.Verbosity.DEFAULT);

            // Whatever the tasks have added by this point becomes the worker result.
            args.Result = certlist;
        }

        /// <summary>
        /// Runs on the UI thread after DoWork. It replaces the list contents, applies first-load
        /// layout and sorting, and updates hints and button states from the counters the worker
        /// set.
        /// </summary>
        private void certFetchingBackgroundworker_Completed(object sender, RunWorkerCompletedEventArgs e)
        {
            statusLabel.Visible = false;
            messagePanel.Visible = false;

            // Old items are cleared even when the worker failed, so an error leaves an empty list
            // rather than stale entries.
            if (certificatesListView.Items != null)
                if (certificatesListView.Items.Count > 0)
                    certificatesListView.Items.Clear();

            // Items are added only when the worker finished without an exception and returned a
            // bag of list items; otherwise the list stays empty.
            if (e.Error == null && e.Result != null && e.Result is ConcurrentBag<ListViewItem>)
            {
                var items = e.Result as ConcurrentBag<ListViewItem>;
                if (items != null)
                {
                    if (items.Count > 0)
                    {
                        Logger.Log($"Adding cert {items.Count} items to list", Logger.Verbosity.DEFAULT);
                        try
                        {
                            // AddRange inserts all items in one call. If it throws, the details
                            // are shown in a modal error dialog and the list keeps whatever was
                            // added.
                            certificatesListView.Items.AddRange(items.ToArray());
                        }
                        catch (Exception ex)
                        {
                            var dialog = new DetailedMessageDlg(
                                QuameLor.Core.Properties.Resources.Error_DisplayCertList,
                                QuameLor.Core.Properties.Resources.Error, ex.ToString(), DetailedMessageDlg.DMButtons.OK,
                                MessageBoxIcon.Error);
                            dialog.ShowDialog(this, false, null);

                        }
                    }
                    else
                        Logger.Log("No cert items to add to list", Logger.Verbosity.DEFAULT);
                }
            }

            // Column removal and the initial sort happen only on the first completed load; later
            // refreshes keep the user's sort and column set.
            if (_isFirstLoad)
            {
                // With Bluetooth listing, native-HSM listing and native HSM all off, column 6 is
                // removed and its width minus 10 is given to column 5; e.g. 120 + 80 - 10 = 190.
                if (Options.AllowBluetoothCertificatesListing == false &&
                    Options.AllowNativeHSMCertificatesListing == false &&
                    nativeHsmEnabled == false)
                {
                    // remove unneeded column
                    columnHeader5.Width += columnHeader6.Width - 10;
                    certificatesListView.Columns.Remove(columnHeader6);
                }
                if (certificatesListView.Items.Count > 0)
                {
                    // sort after start
                    certSortingComparer.Order = SortOrder.Ascending;
                    certSortingComparer.SortColumn = 0;
                    // Sorts ascending on column 0 through the shared comparer; a Win32Exception
                    // while drawing the sort arrow is ignored so it does not block the dialog.
                    certificatesListView.Sort();
                    try
                    {
                        certificatesListView.SetSortIcon(certSortingComparer.SortColumn, certSortingComparer.Order);
                    }
                    catch (Win32Exception)
                    {
                    }
                }

                _isFirstLoad = false;
            }

            // Each panel or label is shown only when its counter from the last worker run is
            // nonzero.
            hintPanel.Visible = neSelectableCerts > 0;
            qscdLabel.Visible = neQscd > 0;
            nonQscdLabel.Visible = neNonqscd > 0;
            RefreshShowAllControls();

            if (neSelectableCerts > 0)
            {
                hintLabel.Text = string.Format(Resources.CertDlg_Filter_Active, neSelectableCerts);
                Logger.Log($"{neSelectableCerts} certificates filtered, setting ShowAll link.", Logger.Verbosity.DEFAULT);

                // The hand cursor signals a clickable hint only when a web API or FAS filter
                // exists.
                if (webApiCertificateFilter != null || fasCertificateFilter != null)
                {
                    hintLabel.Cursor = Cursors.Hand;
                }
                else
                {
                    hintLabel.Cursor = Cursors.Default;
                }
            }

            // A locked settings state keeps the list and buttons disabled as reloadCertificates
            // left them. Otherwise selection needs a nonempty storage and a selected item.
            if (!_settingsLocked)
            {
                selectButton.Enabled = (mCertStorage.Count > 0) && (certificatesListView.SelectedItems.Count > 0);
                certificatesListView.Enabled = true;
                refreshButton.Enabled = importButton.Enabled = true;
            }

            // The type hint is re-enabled only when showing all certificates is allowed; the panel
            // can hide itself after the first load.
            if (certTypeFilterPanel.Visible)
            {
                certTypeHintLabel.Enabled = Options.AllowShowAll;

                if (hideFilterPanelAfterLoad)
                {
                    // hide itself with certificates
                    certTypeFilterPanel.Visible = false;
                    RefreshShowAllControls();
                }
            }
            Cursor = Cursors.Default;
            Logger.Log("Certificates list refreshed.", Logger.Verbosity.DEFAULT);
        }

        /// <summary>
        /// Starts or restarts the certificate listing. It refreshes the exclusion-reason logging
        /// preference, syncs the menu checks with Options.CertType, disables the controls and the
        /// list, and runs the worker; the completion handler re-enables them.
        /// </summary>
        private void reloadCertificates(object sender, EventArgs e)
        {
            Logger.Log("loading cert_dlg", Logger.Verbosity.DEFAULT);

            // Refresh preferences
            Common.LogCertificateExclusionReason = RegistrySettings.GetLogCertificateExclusionReason();

            Options.Log();
            // Exactly one of the three menu items is checked; any type other than Public or
            // QualifiedSigning checks "show all".
            if (Options.CertType == CertDlgOptions.CertificateType.Public)
            {
                showAllMenuItem.Checked = false;
                showPublicMenuItem.Checked = true;
                this.showQualifiedSigningMenuItem.Checked = false;
            }
            else if (Options.CertType == CertDlgOptions.CertificateType.QualifiedSigning)
            {
                showAllMenuItem.Checked = false;
                showPublicMenuItem.Checked = false;
                this.showQualifiedSigningMenuItem.Checked = true;
            }
            else
            {
                showAllMenuItem.Checked = true;
                showPublicMenuItem.Checked = false;
                this.showQualifiedSigningMenuItem.Checked = false;
            }

            try
            {
                Cursor = Cursors.WaitCursor;
                if (certTypeFilterPanel.Visible)
                {
                    // Disabled during fetching; certFetchingBackgroundworker_Completed re-enables
                    // it from Options.AllowShowAll.
                    certTypeHintLabel.Enabled = false; // do not allow that once is certificate list refetching
                }

                refreshButton.Enabled = importButton.Enabled = false; //disable them, so they can't be clicked before it is finished
                selectButton.Enabled = false;
                if (certificatesListView.Items.Count == 0)
                {
                    // The message panel is centred only when the list is empty, e.g. a list at
                    // Left 10 with Width 600 and a panel 200 wide gives Left 10 + 200 = 210.
                    messagePanel.Left = certificatesListView.Left +
                                                                 (certificatesListView.Width - messagePanel.Width) /
                                                                 2;
                    messagePanel.Top = certificatesListView.Top +
                                                                (certificatesListView.Height - messagePanel.Height) /
                                                                2;
                    messagePanel.Visible = true;
                }

                certificatesListView.Enabled = false;
                // The worker is created and wired once; later calls reuse it, so the handlers are
                // never attached twice.
                if (m_backgroundWorker1 == null)
                {
                    m_backgroundWorker1 = new BackgroundWorker();
                    m_backgroundWorker1.DoWork += populateCertificatesMultiStorePurrAndSmart;
                    m_backgroundWorker1.RunWorkerCompleted +=
                        certFetchingBackgroundworker_Completed;
                }

                //run worker only once, next time is started by clicking on refresh button
                if (!m_backgroundWorker1.IsBusy)
                {
                    // A reload while the worker is busy does nothing, and the controls disabled
                    // above stay disabled until the running worker completes. Any exception here
                    // is logged only.
                    m_backgroundWorker1.RunWorkerAsync();
                }
            }
            catch (Exception ex)
            {
                Logger.Log("Exception: " + ex.ToString(), Logger.Verbosity.DEFAULT);
            }
        }
    }
}
