/*
 * Extends a generated SOAP client to talk to a remote signing service and to reconcile the
 * certificates it reports with the Windows "My" certificate store. SetUserData chooses the service
 * URL from the current user and sets the Available flag, which ListCertsEx checks before it builds
 * a user-data prefix and calls ListCerts2, falling back to ListCerts on a SOAP fault. Extra
 * headers for a single call are stored in a shared field by setAdditionalHeaders, then applied and
 * cleared by the GetWebRequest override, so they must be set right before each call.
 * GetVersionInfo probes the service, follows HTTP redirects by replacing Url, and sets the
 * separate hasAV flag read by IsAvailable. The static store helpers mark, filter and remove
 * HSMCertificate entries by comparing them with store certificates that come from an eToken.
 */
using QuameLor.Core.ClassExtensions;
using QuameLor.Core.FormFlow;
using QuameLor.Core.HSMService;
using Exception = System.Exception;
using QuameLor.Core.Logging;
using QuameLor.Core.Properties;
using SBWinCertStorage;
using SBX509;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Security;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Services.Protocols;
using static QuameLor.Core.HSM.HSMWebServiceEx;

namespace QuameLor.Core.HSM
{
    /// <summary>
    /// Every SOAP call made through this client passes through the GetWebRequest and GetWebResponse
    /// overrides below, which attach user configuration and one-shot headers.
    /// </summary>
    public class HSMWebServiceEx : TSPWebService
    {
        /// <summary>
        /// Adds an Imported flag that starts false and can only be switched to true, never back.
        /// </summary>
        public class PKCS11CertInfoEx : PKCS11CertInfo2
        {
            public bool Imported { get; private set; }

            public PKCS11CertInfoEx() : base() { }

            public void SetImported()
            {
                Imported = true;
            }
        }

        /// <summary>
        /// Immutable bundle of a result code, a status message and an optional payload, all fixed
        /// by the constructor.
        /// </summary>
        public class HSMError
        {
            public int Result { get; private set; }
            public string StatusMessage { get; private set; }
            public Object Data { get; private set; }

            public HSMError(int result, string message, Object data = null)
            {
                Result = result;
                StatusMessage = message;
                Data = data;
            }
        }

        /// <summary>
        /// Plain mutable holder for a list result; nothing here fills it.
        /// </summary>
        public class ListCertsResponse
        {
            public int Result;
            public List<HSMCertificate> Certificates;
            public string StatusMessage;
        }

        /// <summary>
        /// Captures the generated client's Url at construction, before SetUserData replaces it, so
        /// clearing the user can restore it.
        /// </summary>
        internal readonly string DefaultURL;

        private bool hasPerformDomainResolvingFlag = false;

        /// <summary>
        /// URLs already visited in the current redirect chain of GetVersionInfo; null outside a
        /// chain, created by the outermost call and cleared in that call's finally.
        /// </summary>
        private HashSet<string> redirectVisited = null;

        /// <summary>
        /// The starting URL is counted in the set too, so at most 49 redirect targets are followed
        /// before the chain stops.
        /// </summary>
        private const int MaxRedirectHops = 50;

        /// <summary>
        /// Drives URL selection, request configuration in GetWebRequest and the user-data prefix in
        /// ListCertsEx; null means no user.
        /// </summary>
        private CurrentUserData CurrentUser = null;

        private bool _Available = false;
        /// <summary>
        /// Set only by SetUserData; it gates ListCertsEx and is independent of hasAV, which
        /// IsAvailable reports.
        /// </summary>
        public bool Available { get { return _Available; } private set { _Available = value; } }

        private bool _HasListCerts2 = false;
        /// <summary>
        /// True after ListCerts2 answered without a SOAP fault on the last ListCertsEx, even when
        /// its result code was non-zero.
        /// </summary>
        public bool HasListCerts2 { get { return _HasListCerts2; } private set { _HasListCerts2 = value; } }

        private SDKInfo _sdkInfo = null;
        public SDKInfo sdkInfo
        {
            get => _sdkInfo;
            // Assigning a new SDK info immediately recomputes hasAV from it.
            set
            {
                _sdkInfo = value;

                updateAVAvailableFlags();
            }
        }

        /// <summary>
        /// hasAV becomes true only for a non-null info with both a non-empty product name and a
        /// non-empty version.
        /// </summary>
        private void updateAVAvailableFlags()
        {
            hasAV = sdkInfo != null && !string.IsNullOrEmpty(sdkInfo.ProductName) && !string.IsNullOrEmpty(sdkInfo.Version);
        }

        /// <summary>
        /// Written by the sdkInfo setter and by SetAvailable, whichever runs last wins; read only
        /// through IsAvailable.
        /// </summary>
        private bool hasAV = false;

        /// <summary>
        /// Holds the failure text passed to SetAvailable; reset to null whenever availability is
        /// set to true.
        /// </summary>
        private string Unavailable_reason = null;

        public HSMWebServiceEx(CurrentUserData userData) : base()
        {
            // The base constructor has already set Url, so this records the client's built-in
            // address.
            DefaultURL = this.Url;
            SetUserData(userData);
        }

        /// <summary>
        /// Overrides hasAV directly, bypassing the sdkInfo check; a reason is kept only when the
        /// service is marked unavailable.
        /// </summary>
        public void SetAvailable(bool available, string reason = null)
        {
            hasAV = available;
            Unavailable_reason = available ? null : reason;
        }

        public bool IsAvailable()
        {
            return hasAV;
        }

        /// <summary>
        /// Switching users re-targets the client; a null user restores the default URL, drops
        /// credentials and marks the client unavailable.
        /// </summary>
        public void SetUserData(CurrentUserData userData)
        {
            CurrentUser = userData;

            if (CurrentUser != null)
            {
                try
                {
                    // URL precedence is RemoteSigningURL, then the FFAuth LansaTro URL, then the
                    // user's plain URL. An empty string at one level falls through to the next.
                    string url = !string.IsNullOrEmpty(CurrentUser.RemoteSigningURL) ? CurrentUser.RemoteSigningURL :
                        !string.IsNullOrEmpty(CurrentUser.FFAuth?.LansaTroUrl) ? CurrentUser.FFAuth.LansaTroUrl : CurrentUser.URL;

                    if (string.IsNullOrWhiteSpace(url))
                    {
                        Logger.Log("WS SetUserData: No URL, cannot setup AV", Logger.Verbosity.DEFAULT);
                    }
                    else
                    {
                        // When the helper accepts the URL's ending, the address is rewritten by
                        // TranslateWSToQWS before use; the out value is discarded.
                        if (Util.CheckUrlEnding_LTD(url, out bool _))
                        {
                            Logger.Log("WS SetUserData: URL HTTP, converting to webservice", Logger.Verbosity.DEFAULT);
                            url = Util.TranslateWSToQWS(url, true);
                        }
                    }

                    // Assigned even when no URL was found, so an empty or blank address can end up
                    // in Url.
                    this.Url = url;

                    Logger.Log("WS SetUserData: Setup AV webservice: " + url, Logger.Verbosity.DEFAULT);

                    // Available turns true whenever no exception was thrown, including the case
                    // where no URL was found above.
                    Available = true;

                }
                catch (Exception x)
                {
                    Logger.Log("WS SetUserData: error parsing WebService URL: " + x.Message, Logger.Verbosity.DEFAULT);
                    Available = false;
                }
            }
            else
            {
                this.Url = DefaultURL;
                this.Credentials = null;
                Available = false;
            }
        }

        /// <summary>
        /// Called by the SOAP plumbing for each outgoing request; it sets the timeout, applies user
        /// settings plus any pending one-shot headers, and notifies the request agent before
        /// handing the request back.
        /// </summary>
        protected override WebRequest GetWebRequest(Uri uri)
        {
            Logger.Indent();
            try
            {
                WebRequest request = base.GetWebRequest(uri);
                request.Timeout = 180000;//3 minuty

                WebServiceUtils.ConfigureWebRequest(request, CurrentUser, additionalRequestHeaders);

                // Clearing right after use makes headers from setAdditionalHeaders apply to
                // exactly one request, so they cannot leak into the next call.
                clearAdditionalHeaders();

                var res = WSRequestAgent.WsRequestExecuting(request);

                return request;
            }
            finally
            {
                Logger.Unindent();
            }
        }

        /// <summary>
        /// The agent is notified before the base class fetches the response, so it runs even when
        /// fetching throws.
        /// </summary>
        protected override WebResponse GetWebResponse(WebRequest request)
        {
            WSRequestAgent.WsResponseReceived(request); //no response

            return base.GetWebResponse(request);
        }

        /// <summary>
        /// Returns null for null input; otherwise builds a certificate object from the raw bytes
        /// and tags it with the HSM alias so later code can tie it to the remote key.
        /// </summary>
        public static TElX509Certificate GetTElX509Certificate(PKCS11CertInfo2 certInfo)
        {
            if (certInfo == null)
                return null;

            TElX509Certificate xCert = new TElX509Certificate();
            xCert.LoadFromBuffer(certInfo.X509CertData);
            xCert.SetNativeHSMAlias(certInfo.Alias);

            return xCert;
        }

        /// <summary>
        /// Replaces any pending one-shot headers with the given ones; null leaves the pending set
        /// empty. Each value becomes its own "key: value" entry, so header X with values a and b
        /// yields "X: a" and "X: b".
        /// </summary>
        private void setAdditionalHeaders(WebHeaderCollection headers)
        {
            if (additionalRequestHeaders == null)
                additionalRequestHeaders = new WebHeaderCollection();
            else
                clearAdditionalHeaders();

            if (headers == null)
                return;

            for (int i = 0; i < headers.Count; i++)
            {
                string key = headers.GetKey(i);
                string[] vals = headers.GetValues(key);
                foreach (string val in vals)
                    additionalRequestHeaders.Add(key + ": " + val);
            }
        }

        /// <summary>
        /// No-op until the collection has been created by setAdditionalHeaders.
        /// </summary>
        private void clearAdditionalHeaders()
        {
            if (additionalRequestHeaders == null)
                return;
            additionalRequestHeaders.Clear();
        }

        /// <summary>
        /// Created lazily on the first setAdditionalHeaders call and reused afterwards.
        /// </summary>
        private WebHeaderCollection additionalRequestHeaders = null;

        /// <summary>
        /// Returns 0 with a null list and null message when Available is false, -1 when an
        /// exception occurs before any service result, otherwise the service's result code. Every
        /// path assigns both out parameters unless an exception is rethrown.
        /// </summary>
        public int ListCertsEx(string Params, WebHeaderCollection additionalHeaders, out PKCS11CertInfo[] CertList, bool rethrow, out string StatusMessage)
        {
            Logger.Indent();

            int rslt = -1;

            try
            {
                if (!Available)
                {
                    Logger.Log("Not available: " + Url + ".", Logger.Verbosity.DEFAULT);
                    CertList = null;
                    StatusMessage = null;
                    return 0;
                }

                // With FFUserID u1, org ID 7, multi-company on and Params "x", the request string
                // becomes "<userdata>u1</userdata><login>7<company>7</company></userdata>x";
                // without multi-company it is "<userdata>u1<company>7</company></userdata>x".
                // Without FFAuth only Params is sent.
                string userData = "";

                if(CurrentUser != null && CurrentUser.FFAuth != null)
                {
                    userData = "<userdata>" + CurrentUser.FFAuth.FFUserID;

                    FFOrganization org = CurrentUser.FFAuth.SelectedFFOrganization;

                    if(org != null)
                    {
                        Logger.Log("Selected org: " + Util.StringValueOrNullStr(org.Name) + " with ID " + org.ID + ".", Logger.Verbosity.DEFAULT);

                        if(CurrentUser.FFAuth.UseMultiCompanySoftCardId)
                        {
                            Logger.Log("MultiCompanySoftCardId enabled and adding login and type tags to userdata.", Logger.Verbosity.DEFAULT);
                            userData += "</userdata><login>" + org.ID;
                        }

                        userData += "<company>" + org.ID;
                    }

                    // Closing tags are appended only when Params is non-blank; otherwise the
                    // prefix is sent without them.
                    if (!string.IsNullOrWhiteSpace(Params))
                    {
                        userData += "</company></userdata>";
                    }
                }

                try
                {
                    Logger.Log("Trying to call WS ListCerts2.", Logger.Verbosity.DEFAULT);

                    // Headers are staged immediately before the call because GetWebRequest clears
                    // them after each request; the fallback below stages them again for the same
                    // reason.
                    setAdditionalHeaders(additionalHeaders);

                    OverrideListCerts2MethodHTTPType("get");

                    rslt = ListCerts2(userData + Util.StringOrEmpty(Params), "", out PKCS11CertInfo2[] CertList2, out StatusMessage);

                    Logger.Log("Response from WS ListCerts2: " + rslt + ", " + Util.StringValueOrNullStr(StatusMessage), Logger.Verbosity.DEFAULT);

                    if (rslt == 0)
                    {
                        // Array covariance allows a PKCS11CertInfo2[] to be viewed as
                        // PKCS11CertInfo[] for logging without copying.
                        PKCS11CertInfo[] boo = CertList2;
                        this.LogCertList(boo);
                    }

                    HasListCerts2 = true;

                    if (rslt == 0)
                        {
                            // Copying into a new base-typed array avoids handing out a covariant
                            // PKCS11CertInfo2[], into which storing a plain PKCS11CertInfo would
                            // throw ArrayTypeMismatchException; the elements themselves are still
                            // the derived instances.
                            CertList = new PKCS11CertInfo[CertList2.Length];
                            for (int z = 0; z < CertList2.Length; z++)
                            {
                                CertList[z] = CertList2[z];
                            }
                        }
                        else
                        {
                            CertList = null;
                        }
                }
                catch (SoapException x)
                {
                    HasListCerts2 = false;
                    Logger.Log("WS ListCerts2: error: " + x.Message, Logger.Verbosity.DEFAULT);
                    Logger.Log("WS ListCerts2: fallback to ListCerts...", Logger.Verbosity.DEFAULT);

                    setAdditionalHeaders(additionalHeaders);

                    //fallback to ListCerts
                    OverrideListCerts2MethodHTTPType("get");
                    // ListCerts fills CertList directly with base-typed entries, so no copy is
                    // needed.
                    rslt = ListCerts(userData + Util.StringOrEmpty(Params), "", out CertList, out StatusMessage);
                    Logger.Log("Response from WS ListCerts: " + rslt + ", " + Util.StringValueOrNullStr(StatusMessage), Logger.Verbosity.DEFAULT);

                    if (rslt == 0)
                    {
                        LogCertList(CertList);
                    }
                }
                
            }
            catch (Exception x)
            {
                Logger.Log("ListCertsEx: error: " + x.ToString(), Logger.Verbosity.DEFAULT);
                Util.LogInnerException(x);
                if (rethrow)
                    throw;
                StatusMessage = x.Message;
                CertList = null;
            }
            finally
            {
                Logger.Unindent();
            }

            return rslt;
        }

        /// <summary>
        /// Always returns a non-null list. Each certificate is wrapped with its store state from
        /// CheckCertInCertStore, which may also remove disabled or revoked eToken copies from the
        /// store; entries whose processing throws are logged and dropped, so the result can be
        /// shorter than the service list.
        /// </summary>
        public int ListCertsEx(string Params, WebHeaderCollection additionalHeaders, out List<HSMCertificate> Certificates, bool rethrow, out string StatusMessage)
        {
            int rslt = ListCertsEx(Params, additionalHeaders, out PKCS11CertInfo[] CertList, rethrow, out StatusMessage);

            Certificates = new List<HSMCertificate>();

            if (CertList != null)
            {
                foreach (PKCS11CertInfo certInfo in CertList)
                {
                    try
                    {
                        bool imported = CheckCertInCertStore(certInfo, out string provName);
                        Certificates.Add(new HSMCertificate(certInfo, imported, provName));
                    }
                    catch (Exception x)
                    {
                        Logger.Log("Error while processing WS certificate: " + x.ToString(), Logger.Verbosity.DEFAULT);
                        continue;
                    }
                }
                //throw away bytes to save memory
                foreach (PKCS11CertInfo certInfo in CertList)
                {
                    // After this loop the raw certificate bytes of every listed entry are gone, so
                    // callers must not rely on X509CertData afterwards.
                    certInfo.X509CertData = null;
                }
            }

            return rslt;
        }

        /// <summary>
        /// Null lists are skipped silently and null elements are skipped in the loop, so the logged
        /// count equals the number of non-null entries; PKCS11CertInfo2 entries also report
        /// AuthMode.
        /// </summary>
        private void LogCertList(PKCS11CertInfo[] CertList)
        {
            if (CertList == null)
            {
                return;
            }

            if (CertList.Length == 0)
            {
                Logger.Log("ListCerts: returned an empty list.", Logger.Verbosity.DEFAULT);
                return;
            }

            // Starts at 1 for one-based numbering, so the total logged below is NoOfCerts - 1.
            int NoOfCerts = 1;
            StringBuilder sbCertDetails = new StringBuilder();

            foreach (object oCertificate in CertList)
            {
                PKCS11CertInfo2 cert2 = oCertificate as PKCS11CertInfo2;
                if (cert2 != null)
                {
                    sbCertDetails.AppendLine(string.Format("{0}. Alias: {1}, State: {2}, AuthMode: {3}", NoOfCerts++, cert2.Alias, cert2.Status, cert2.AuthMode));
                }
                else
                {
                    PKCS11CertInfo cert = oCertificate as PKCS11CertInfo;
                    if (cert != null)
                    {
                        sbCertDetails.AppendLine(string.Format("{0}. Alias: {1}, State: {2}", NoOfCerts++, cert.Alias, cert.Status));
                    }
                }
            }
            Logger.Log(string.Format("ListCerts provided {0} certificates for using of the AV webservice:\n{1}", NoOfCerts - 1, sbCertDetails), Logger.Verbosity.DEFAULT);
        }

        /// <summary>
        /// Queries ListCerts2 with an alias filter and returns the first certificate found, or
        /// null; the result code is not consulted, only whether any certificate came back, and no
        /// one-shot headers or Available check are applied.
        /// </summary>
        public TElX509Certificate GetCertWithAlias(string alias, out string error)
        {
            PKCS11CertInfo2[] CertList;
            int rslt = ListCerts2("<alias>" + alias, "", out CertList, out error);
            
            if(CertList != null && CertList.Length > 0)
            {
                return GetTElX509Certificate(CertList[0]);
            }
            else
            {
                if(string.IsNullOrEmpty(error))
                {
                    Logger.Log("GetCertWithAlias - WS ListCerts2 error: WS returned empty response - certificate for sign with alias \"" + alias + "\" not found. Returned empty response", Logger.Verbosity.DEFAULT);
                }
                else
                {
                    Logger.Log("GetCertWithAlias - WS ListCerts2 error: WS returned empty response - certificate for sign with alias \"" + alias + "\" not not found. WS error message: " + error, Logger.Verbosity.DEFAULT);
                }
                return null;
            }
        }

        /// <summary>
        /// Returns the certificates that still need importing: entries already in the store leave
        /// the list, foreign eToken certificates are added as NOTONLIST for the strategy to judge,
        /// store copies may be removed, and expired entries are filtered by the import rule. On any
        /// failure the input list is returned unchanged.
        /// </summary>
        public static List<HSMCertificate> FilterAlreadyImportedHSMCertificates(List<HSMCertificate> hsmCerts, CertStorageUpdateStrategy strategy, ExpiredImportRule expiredImportRule, ExpiredRemovalRule expiredRemovalRule, PreStorageUpdateCallback preStorageUpdateCallback, out int hsmCertsCurrentlyInStore)
        {
            Logger.Log(string.Format("PreStorageUpdateRule = {0}, PreStorageImportRule = {1}, PreStorageRemovalRule = {2}", strategy, expiredImportRule, expiredRemovalRule), Logger.Verbosity.DEFAULT);
            Logger.Indent();

            hsmCertsCurrentlyInStore = 0;

            try
            {
                int hsmCertsInCertStore = 0;

                using (TElWinCertStorage CertStore = new TElWinCertStorage()
                {
                    ReadOnly = false
                })
                {
                    try
                    {
                        // A failure to open the store is logged and the method goes on with
                        // whatever the store holds, which may be nothing.
                        CertStore.SystemStores.Add("My");
                    }
                    catch (Exception x)
                    {
                        Logger.Log("FilterAlreadyImportedHSMCertificates - WS Core Error while opening \"My\" system certificate store: " + x.Message,
                            Logger.Verbosity.DEFAULT);
                    }

                    if (CertStore.Count > 0)
                    {
                        int certStoreCount = CertStore.Count;

                        // Counts eToken certificates currently in the store; iterations run
                        // concurrently, hence Interlocked on the shared counter.
                        Parallel.For(0, certStoreCount, (int u, ParallelLoopState pls) =>
                        {
                            TElX509Certificate xCert = CertStore.get_Certificates(u);
                            // Certificates whose issuer common name contains this fixed marker
                            // text are excluded, as are certificates not from an eToken; the same
                            // filter recurs in every store scan here.
                            if (xCert == null || xCert.IssuerName.CommonName.Contains("VAŠE ZNAČKA"))
                                return;

                            if (xCert.IsFromEToken() == false)
                                return;

                            int ccc = Interlocked.Increment(ref hsmCertsInCertStore);
                        });
                    }

                    hsmCertsCurrentlyInStore = hsmCertsInCertStore;

                    Logger.Log("FilterAlreadyImportedHSMCertificates - #CertsInCertStore: " + hsmCertsCurrentlyInStore, Logger.Verbosity.DEFAULT);

                    //No HSM cert or cert import not desired
                    if ((hsmCerts == null || hsmCerts.Count == 0) && strategy == CertStorageUpdateStrategy.KeepAll)
                        return hsmCerts;

                    // With a null list and any strategy other than KeepAll, execution continues
                    // and AddRange below throws, so the outer catch returns the null input.
                    int hsmCertsCount = hsmCerts == null ? 0 : hsmCerts.Count;
                    ConcurrentBag<HSMCertificate> otherCerts = new ConcurrentBag<HSMCertificate>();

                    //NOTE: Certificate order has to be maintained
                    if (CertStore.Count > 0)
                    {
                        // Each eToken store certificate is matched to a listed one by binary
                        // comparison; matches are flagged on the listed entry with their store
                        // index, and unmatched ones go into a ConcurrentBag because worker threads
                        // add to it concurrently, leaving its order arbitrary.
                        Parallel.For(0, CertStore.Count, (int n, ParallelLoopState pls) =>
                        {
                            using (TElX509Certificate xCert = CertStore.get_Certificates(n))
                            {
                                if (xCert == null || xCert.IssuerName.CommonName.Contains("VAŠE ZNAČKA"))
                                    return;

                                if (xCert.IsFromEToken() == false)
                                    return;

                                bool found = false;
                                for (int i = 0; i < hsmCertsCount; i++)
                                {
                                    if (hsmCerts[i].CompareBinary(xCert) == true)
                                    {
                                        xCert.Debug_BreakpointCondition();

                                        string ctrName = xCert.GetContainerName2(true);
                                        // A missing container name counts as a match; otherwise
                                        // the container name must equal the alias ignoring case.
                                        if (ctrName == null || hsmCerts[i].Alias.EqualsIgnoreCase(ctrName) == true)
                                        {
                                            Logger.Log("Certificate " + Util.StringValueOrNullStr(xCert.SubjectName.CommonName) + " for alias " + Util.StringValueOrNullStr(hsmCerts[i].Alias) +
                                                ", SN " + Util.StringValueOrNullStr(BitConverter.ToString(xCert.SerialNumber)) + " is already present in certificate store (Firefox)",
                                                Logger.Verbosity.DEFAULT);

                                            hsmCerts[i].SetInCertStore(true, n);
                                            found = true;
                                            break;
                                        }
                                    }
                                }

                                if (!found)
                                {
                                    HSMCertificate otherCert = new HSMCertificate(xCert, HSMCertificate.CertStatus.NOTONLIST);
                                    otherCert.SetInCertStore(true, n);
                                    otherCerts.Add(otherCert);
                                }
                            }
                        });
                    }

                    //Merge all found certs together
                    List<HSMCertificate> allCerts = new List<HSMCertificate>();
                    // Listed certificates come first, followed by the foreign store certificates
                    // collected in parallel.
                    allCerts.AddRange(hsmCerts);
                    foreach (HSMCertificate otherCert in otherCerts)
                    {
                        if (otherCert != null)
                        {
                            allCerts.Add(otherCert);
                        }
                    }

                    CertStorageUpdateStrategy theStrategy = strategy;
                    // Only the Ask strategy consults the callback, which sees the merged list and
                    // returns the strategy actually applied; without a callback Ask is applied as
                    // is.
                    if (strategy == CertStorageUpdateStrategy.Ask && preStorageUpdateCallback != null)
                    {
                        //Callback to Core for platform-dependent certificate filtering
                        theStrategy = preStorageUpdateCallback(allCerts);
                    }

                    //Filter out certs in cert store, that were removed from WS listcerts
                    if (allCerts.Count > 0)
                    {
                        if(allCerts.Count > 1)
                            allCerts.Sort((a, b) => a.CertStoreIndex == b.CertStoreIndex ? 0 : (a.CertStoreIndex > b.CertStoreIndex ? 1 : -1));

                        Logger.Log("FilterAlreadyImportedHSMCertificates - #certsAvailable: " + allCerts.Count, Logger.Verbosity.DEFAULT);
                        Logger.Log("FilterAlreadyImportedHSMCertificates - PreStorageUpdateRule: " + theStrategy, Logger.Verbosity.DEFAULT);
                        Logger.Log("FilterAlreadyImportedHSMCertificates - PreStorageImportRule: " + expiredImportRule, Logger.Verbosity.DEFAULT);
                        Logger.Log("FilterAlreadyImportedHSMCertificates - PreStorageRemovalRule: " + expiredRemovalRule, Logger.Verbosity.DEFAULT);

                        int removedCertsCounter = 0;
                        // Walking from the end lets RemoveAt drop entries without shifting
                        // unvisited ones, and store removals of higher indices happen first so
                        // lower indices still point at the right certificates.
                        for (int u = allCerts.Count - 1; u >= 0; u--)
                        {
                            HSMCertificate hsmCert = allCerts[u];
                            try
                            {
                                if (hsmCert.InCertStore == true)
                                {
                                    bool removeCert = false;

                                    if (theStrategy == CertStorageUpdateStrategy.RemoveForeignAndInvalid)
                                    {
                                        // RemoveForeignAndInvalid removes any in-store entry that
                                        // is NOTONLIST or not EVALID.
                                        if (hsmCert.Status == HSMCertificate.CertStatus.NOTONLIST || hsmCert.Status != HSMCertificate.CertStatus.EVALID)
                                        {
                                            removeCert = true;
                                        }
                                    }
                                    else if (theStrategy == CertStorageUpdateStrategy.RemoveOnlyMyInvalidOnes)
                                    {
                                        // RemoveOnlyMyInvalidOnes spares foreign certificates and
                                        // removes only listed ones whose status is not EVALID.
                                        if (hsmCert.Status != HSMCertificate.CertStatus.NOTONLIST && hsmCert.Status != HSMCertificate.CertStatus.EVALID)
                                        {
                                            removeCert = true;
                                        }
                                    }

                                    // Expiry rules apply only to listed in-store certificates not
                                    // already marked; with any other removal rule an expired
                                    // certificate stays in the store.
                                    if (!removeCert && hsmCert.Status != HSMCertificate.CertStatus.NOTONLIST)
                                    {
                                        if (!hsmCert.IsValid)
                                        {
                                            if (expiredRemovalRule == ExpiredRemovalRule.KeepAllExpiredCertificates)
                                            {
                                                Logger.Log("FilterAlreadyImportedHSMCertificates - PreStorageRemovalRule is KeepAllExpiredCertificate, not removing " + hsmCert.SubjectName.Name + " cert", Logger.Verbosity.DEFAULT);
                                                removeCert = false;
                                            }
                                            else if (expiredRemovalRule == ExpiredRemovalRule.RemoveAllExpiredCertificates)
                                            {
                                                removeCert = true;
                                            }
                                            else if (expiredRemovalRule == ExpiredRemovalRule.KeepExpiredCipheringCertificates)
                                            {
                                                removeCert = !hsmCert.IsForCiphering;

                                                if (!removeCert)
                                                {
                                                    Logger.Log("FilterAlreadyImportedHSMCertificates - PreStorageRemovalRule is KeepExpiredCipheringCertificate and " + hsmCert.SubjectName.Name + " is Certificate for ciphering, not removing", Logger.Verbosity.DEFAULT);
                                                }
                                            }
                                        }
                                    }

                                    if (removeCert)
                                    {
                                        Logger.Log("FilterAlreadyImportedHSMCertificates - removing cert from store: " + Util.StringValueOrNullStr(hsmCert.SubjectName.Name) + ", index " + hsmCert.CertStoreIndex, Logger.Verbosity.DEFAULT);
                                        CertStore.Remove(hsmCert.CertStoreIndex);
                                        removedCertsCounter++;
                                        // Keeps the out count of eToken certificates in the store
                                        // in step with each removal.
                                        hsmCertsCurrentlyInStore--;
                                    }
                                    // In-store entries always leave the result, removed or not,
                                    // since they need no import.
                                    allCerts.RemoveAt(u);
                                }
                                else
                                {
                                    // Not-in-store entries stay on the import list unless they are
                                    // expired and the import rule excludes them; an unrecognised
                                    // rule keeps them.
                                    if (!hsmCert.IsValid)
                                    {
                                        bool keepCert = true;

                                        if (expiredImportRule == ExpiredImportRule.AllowOnlyValidCertificates)
                                        {
                                            keepCert = false;
                                        }
                                        else if (expiredImportRule == ExpiredImportRule.AllowExpiredCipheringCertificates)
                                        {
                                            keepCert = hsmCert.IsForCiphering;
                                        }
                                        else if (expiredImportRule == ExpiredImportRule.AllowExpiredCertificates)
                                        {
                                            keepCert = true;
                                        }

                                        if (!keepCert)
                                        {
                                            allCerts.RemoveAt(u);
                                            Logger.Log("FilterAlreadyImportedHSMCertificates - excluding cert from import list due to enabled ExpiredImportRule: " + hsmCert.Alias + ", " + hsmCert.SubjectName.Name + ", serial " + hsmCert.SerialNumber + ", expired", Logger.Verbosity.DEFAULT);
                                        }
                                    }
                                }
                            }
                            catch (System.Exception x)
                            {
                                // Errors for one entry are logged with details read back from the
                                // store at its recorded index, and the loop moves on.
                                TElX509Certificate eCert = CertStore.get_Certificates(hsmCert.CertStoreIndex);
                                Logger.Log(String.Format("FilterAlreadyImportedHSMCertificates - Error processing TElX509Certificate for HSMCertificate with alias {0} SubjKeyCommonName {1} SerialNumber {2}: {3}", hsmCert.Alias, eCert.SubjectName.CommonName, eCert.SerialNumber, x),
                                    Logger.Verbosity.DEFAULT);
                            }
                        }

                        Logger.Log("FilterAlreadyImportedHSMCertificates - #expiredCertsRemoved: " + removedCertsCounter, Logger.Verbosity.DEFAULT);
                    }

                    // The result holds only not-in-store entries, ordered by CertStoreIndex.
                    return allCerts;
                }

            }
            catch (Exception x)
            {
                Logger.Log("FilterAlreadyImportedHSMCertificates - Core Error: " + x, Logger.Verbosity.DEFAULT);
                return hsmCerts;
            }
            finally
            {
                Logger.Unindent();
                Logger.Log("Leaving FilterAlreadyImportedHSMCertificates()", Logger.Verbosity.DEFAULT);
            }
        }


        /// <summary>
        /// Scans the store for a binary match of the given certificate and reports whether one is
        /// present plus its crypto provider name. A disabled or revoked match that comes from an
        /// eToken is removed from the store and reported as not found; one from another source
        /// stays and is reported as found.
        /// </summary>
        private bool CheckCertInCertStore(PKCS11CertInfo p11CertInfo, out string cryptoProviderName)
        {
            bool found = false;
            string provName = null;

            Logger.Log("CheckCertInCertStore - WS Core Start: " + Util.StringValueOrNullStr(p11CertInfo.Alias) + ".", Logger.Verbosity.DEFAULT);
            Logger.Indent();

            try
            {
                using (TElWinCertStorage CertStore = new TElWinCertStorage()
                {
                    ReadOnly = false
                })
                {
                    try
                    {
                        CertStore.SystemStores.Add("My");
                    }
                    catch (Exception x)
                        {
                        Logger.Log(String.Format("CheckCertInCertStore - Error while opening \"My\" system certificate store: {0}", x),
                            Logger.Verbosity.DEFAULT);
                    }

                    // The scan runs from the highest index down; a match that is not disabled or
                    // revoked does not stop it, so a later match at a lower index overwrites
                    // provName.
                    if (CertStore.Count > 0)
                    {
                        //NOTE: Certificate order has to be maintained
                        for (int n = CertStore.Count - 1; n >= 0; n--)
                        {
                            using (TElX509Certificate xCert = CertStore.get_Certificates(n))
                            {
                                if (xCert == null)
                                    continue;

                                if (xCert.IssuerName.CommonName.Contains("VAŠE ZNAČKA"))
                                    continue;

                                if (p11CertInfo.CompareBinary(xCert) == true)
                                {
                                    xCert.Debug_BreakpointCondition();

                                    try
                                    {
                                        string ctrName = xCert.GetContainerName2(true);
                                        // A container name that is present, differs from the alias
                                        // and is not a GUID rules the match out; if reading the
                                        // name throws, the match is kept.
                                        if (ctrName != null && !p11CertInfo.Alias.EqualsIgnoreCase(ctrName) && !Guid.TryParse(ctrName, out Guid _))
                                            continue;
                                    }
                                    catch (Exception) { }

                                    Logger.Log("CheckCertInCertStore - Certificate " + Util.StringValueOrNullStr(xCert.SubjectName.CommonName) + " for alias " + Util.StringValueOrNullStr(p11CertInfo.Alias) +
                                        ", SN " + Util.StringValueOrNullStr(BitConverter.ToString(xCert.SerialNumber)) + " is already present in certificate store (Firefox)",
                                        Logger.Verbosity.DEFAULT);
                                    found = true;
                                    provName = xCert.GetCryptoProviderName();
                                    if (p11CertInfo.IsDisabled() || p11CertInfo.IsRevoked())
                                    {
                                        if (xCert.IsFromEToken() == false)
                                        {
                                            Logger.Log(p11CertInfo.Status + ", won't remove it from store: " + Util.StringValueOrNullStr(xCert.SubjectName.CommonName) + " SN " + Util.StringValueOrNullStr(BitConverter.ToString(xCert.SerialNumber)) + ", provider: " + Util.StringValueOrNullStr(provName), Logger.Verbosity.DEFAULT);
                                        }
                                        else
                                        {
                                            try
                                            {
                                                Logger.Log("CheckCertInCertStore - removing cert from store: " + Util.StringValueOrNullStr(p11CertInfo.Alias) + ", " + Util.StringValueOrNullStr(xCert?.SubjectName.CommonName) + ", " + p11CertInfo.Status, Logger.Verbosity.DEFAULT);
                                                CertStore.Remove(n);
                                                Logger.Log("CheckCertInCertStore - removing cert from store " + Util.StringValueOrNullStr(p11CertInfo.Alias) + ", DONE", Logger.Verbosity.DEFAULT);
                                                // The certificate is gone from the store, so the
                                                // caller is told it is not there and gets no
                                                // provider.
                                                found = false;
                                                provName = null;
                                            }
                                            catch(Exception x)
                                            {
                                                Logger.Log("CheckCertInCertStore - failed removing cert from store: " + p11CertInfo.Status + ", " + x, Logger.Verbosity.DEFAULT);
                                            }
                                        }

                                        // The scan stops only after handling a disabled or revoked
                                        // match.
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception x)
            {
                Logger.Log("CheckCertInCertStore - WS Core Error: " + x, Logger.Verbosity.DEFAULT);
            }
            finally
            {
                Logger.Unindent();
                Logger.Log("CheckCertInCertStore - WS Core Finish, found = " + found, Logger.Verbosity.DEFAULT);
                // Assigned in finally so the out value is set on every path, including after a
                // caught error.
                cryptoProviderName = provName;
            }

            return found;
        }

        /// <summary>
        /// For each list entry, searches the store by SHA-1 and container name; a match marks the
        /// entry as in the store with its index and provider name. Entries without a match keep
        /// their previous state.
        /// </summary>
        public static void ResolveImported(List<HSMCertificate> list)
        {
            Logger.Log("Entering ResolveImported()", Logger.Verbosity.DEFAULT);
            Logger.Indent();

            try
            {
                using (TElWinCertStorage CertStore = new TElWinCertStorage()
                {
                    ReadOnly = false
                })
                {
                    try
                    {
                        CertStore.SystemStores.Add("My");
                    }
                    catch (Exception x)
                    {
                        Logger.Log(String.Format("ResolveImported - Error while opening \"My\" system certificate store: {0}", x),
                            Logger.Verbosity.DEFAULT);
                    }

                    if (CertStore.Count > 0)
                    {
                        foreach (HSMCertificate p11CertInfo in list)
                        {
                            //NOTE: Certificate order has to be maintained
                            Parallel.For(0, CertStore.Count, (int n, ParallelLoopState pls) =>
                            {
                                using (TElX509Certificate xCert = CertStore.get_Certificates(n))
                                {
                                    if (xCert == null)
                                        return;

                                    if (xCert.IssuerName.CommonName.Contains("VAŠE ZNAČKA"))
                                        return;

                                    if (p11CertInfo.CompareSHA1(xCert) == true)
                                    {
                                        xCert.Debug_BreakpointCondition();

                                        string ctrName = xCert.GetContainerName2(true);
                                        // Here the alias comparison runs from the container name
                                        // side; a missing container name still counts as a match.
                                        if (ctrName == null || ctrName.EqualsIgnoreCase(p11CertInfo.Alias) == true)
                                        {
                                            p11CertInfo.SetInCertStore(true, n);
                                            //Optimized: read provider name only when needed
                                            p11CertInfo.UpdateProviderName(xCert.GetCryptoProviderName());
                                            pls.Stop();
                                        }
                                    }
                                }
                            });
                        }
                    }
                }
            }
            catch (Exception x)
            {
                Logger.Log("ResolveImported - WS Core Error: " + x.ToString(), Logger.Verbosity.DEFAULT);
            }
            finally
            {
                Logger.Unindent();
                Logger.Log("Leaving ResolveImported()", Logger.Verbosity.DEFAULT);
            }
        }
        

        /// <summary>
        /// Resets the domain-resolving flag; the class itself only ever sets it to false.
        /// </summary>
        public void ClearDomainResolvingPerformedFlag()
        {
            Logger.Log("WS clear av domain flag", Logger.Verbosity.DEFAULT);

            hasPerformDomainResolvingFlag = false;
        }

        /// <summary>
        /// Probes the service with the parameterless GetVersionInfo. On success it parses and
        /// stores the SDK info, marks the service available and returns the raw string; on failure
        /// it follows redirects or records a reason, marks the service unavailable and returns
        /// null, unless rethrow lets the exception escape.
        /// </summary>
        public string GetVersionInfo(bool log, bool rethrow)
        {
            String rslt = null;

            Logger.Log("WS Check signer webservice location...", Logger.Verbosity.DEFAULT);
            Logger.Indent();

            try
            {
                string sdkInfoStr = GetVersionInfo();
                
                if (sdkInfoStr != null)
                {
                    if(log)
                        Logger.Log("Received VersionInfo: " + sdkInfoStr + ".", Logger.Verbosity.DEFAULT);

                    // The sdkInfo setter recomputes hasAV from the parsed info, but
                    // SetAvailable(true) just below then forces it to true.
                    sdkInfo = new SDKInfo(sdkInfoStr);

                    if (log)
                        Logger.Log(string.Format("WS Maximal request size to server is {0} bytes", sdkInfo.MaxRequestLength), Logger.Verbosity.DEFAULT);

                    SetAvailable(true, null);
                    return sdkInfoStr;
                }
                else
                {
                    //nemalo by sa stat
                    if (log)
                    {
                        Logger.Log("WS not available (it seems). Response is null", Logger.Verbosity.DEFAULT);
                        // The resource message becomes the unavailability reason only when logging
                        // is on; otherwise the reason stays null.
                        rslt = Resources.Error_Login_NullResponse;
                    }
                }
            }
            catch (WebException x)
            {
                HttpWebResponse resp = x.Response as HttpWebResponse;
                // -1 stands for a failure with no HTTP response, so no redirect handling applies.
                int status = (resp == null ? -1 : (int)resp.StatusCode);

                Logger.Log("WS not available web exception status: " + status + ", Message: " + x.Message, Logger.Verbosity.DEFAULT);

                //check redirection on invalid url
                if (status == 301 || status == 302 || status == 307)
                {
                    //check header for correct address
                    string reurl = x.Response.Headers["Location"];

                    if (!String.IsNullOrEmpty(reurl))
                    {
                        if (reurl.StartsWith("/"))
                        {
                            try
                            {
                                Uri u = new Uri(Url);
                                reurl = u.Scheme + "://" + u.Host + reurl;
                                Logger.Log("redirect - building new address " + reurl, Logger.Verbosity.DEFAULT);
                            }
                            catch (Exception x1)
                            {
                                Logger.Log("redirect - error during URL preperation: " + x1.Message, Logger.Verbosity.DEFAULT);
                            }
                        }

                        // The redirect target becomes the new Url and the probe is retried
                        // recursively, unless that target was already visited in this chain or
                        // the chain is too long.
                        // Each hop replaces Url for all later calls.
                        bool firstHop = redirectVisited == null;
                        // Trace: Url A returns 302 to B, so the set becomes {A, B}, Url becomes B
                        // and the call recurses; if B redirects back to A, Add returns false, the
                        // nested call records the failure and returns null, and that null is
                        // returned here.
                        if (firstHop)
                            redirectVisited = new HashSet<string> { Url };
                        try
                        {
                            if (redirectVisited.Add(reurl) && redirectVisited.Count <= MaxRedirectHops)
                            {
                                Url = reurl;
                                return GetVersionInfo(log, rethrow);
                            }
                        }
                        finally
                        {
                            // Only the outermost call clears the set, so all nested calls in one
                            // chain share it.
                            if (firstHop)
                                redirectVisited = null;
                        }
                    }
                }

                //do not override original exception
                rslt = x.Message;

                if (rethrow)
                    throw;
            }
            catch (Exception x)
            {
                Logger.Log("WS not available error: " + x.ToString(), Logger.Verbosity.DEFAULT);
                rslt = x.Message;
                if (rethrow)
                    throw;
            }
            finally
            {
                Logger.Unindent();
                Logger.Log("Leaving GetVersionInfo()", Logger.Verbosity.DEFAULT);
            }

            // Reached only on failure paths that did not rethrow; a successful or redirected probe
            // has already returned.
            SetAvailable(false, rslt);

            return null;
        }

        private void OverrideListCerts2MethodHTTPType(string value)
        {

        }

        /// <summary>
        /// Values are explicit; default(HsmCertType) is 0, which matches neither name.
        /// </summary>
        public enum HsmCertType
        {
            QualifiedSigning = 1,
            Seal = 2
        }

        /// <summary>
        /// Invoked by FilterAlreadyImportedHSMCertificates only for the Ask strategy, with the
        /// merged list of listed and foreign store certificates; the returned strategy is the one
        /// applied.
        /// </summary>
        public delegate CertStorageUpdateStrategy PreStorageUpdateCallback(List<HSMCertificate> otherCerts);
    }
}
