using System;
using System.Collections.Generic;
using System.DirectoryServices.ActiveDirectory;
using QuameLor.Core.FormFlowSignerInfoService;
using QuameLor.Core.Logging;

namespace QuameLor.Core.FormFlow
{
    public class FFAuth
    {
        public const string SDK_USER = "FF_TOKEN";

        private string _securesignUrl;

        private User _user;

        public List<FFOrganization> FFOrganizations;

        private FormFlowSignerInfoServiceEx _service;

        private bool _useMultiCompanySoftcardId;

        /// <summary>
        /// -1 means no call has succeeded yet and 0 means success. GetInfo and FetchNewToken each
        /// overwrite it, and so does any exception they catch.
        /// </summary>
        private int _status = -1;

        private string _statusMessage = string.Empty;

        /// <summary>
        /// Set from outside through SetSelectedFFOrganizationIndex without a range check; the
        /// SelectedFFOrganization getter does the check.
        /// </summary>
        private int _selectedOrganizationIndex = -1;

        public string FFURL { get; private set; }
        /// <summary>
        /// Stays -1 until GetInfo has filled _user.
        /// </summary>
        public int FFUserID
        {
            get
            {
                if (_user != null)
                {
                    return _user.id_user;
                }
                return -1;
            }
        }
        public string FFUserName { get; private set; }
        public string FFPassword { get; private set; }
        public string FFToken { get; private set; }
        public string LTDUrl { get; private set; }

        public string LansaTroUrl => _securesignUrl;

        public int FFOrganizationCount
        {
            get
            {
                if (FFOrganizations != null)
                {
                    return FFOrganizations.Count;
                }
                return 0;
            }
        }

        public int LastStatus => _status;

        public string LastStatusMessage => _statusMessage;

        public bool Successful => _status == 0;

        public FFOrganization SelectedFFOrganization
        {
            get
            {
                if (FFOrganizations == null)
                {
                    return null;
                }
                // With exactly one organization the stored index is ignored, so no selection is
                // needed; for example, index -1 with Count 1 still returns entry 0.
                if (FFOrganizations.Count == 1)
                {
                    return FFOrganizations[0];
                }
                // An index outside the list gives null instead of throwing.
                if (_selectedOrganizationIndex < 0 || FFOrganizations.Count <= _selectedOrganizationIndex)
                {
                    return null;
                }
                return FFOrganizations[_selectedOrganizationIndex];
            }
        }

        public Domain ADDomain { get; private set; }

        public bool UseMultiCompanySoftCardId => _useMultiCompanySoftcardId;

        public static bool CheckUrl(string url)
        {
            if (url != null)
            {
                return url.StartsWith("ff://");
            }
            return false;
        }

        public static string ResolveUrl(string url)
        {
            if (!CheckUrl(url))
            {
                return url;
            }
            return url.Replace("ff://", "https://");
        }

        public FFAuth(string Url, string Username, string Password)
        {
            FFURL = ResolveUrl(Url);
            FFUserName = Username;
            FFPassword = Password;
            FFToken = null;
            LTDUrl = string.Empty;
            _securesignUrl = string.Empty;
            _user = null;
            FFOrganizations = new List<FFOrganization>();
            _status = -1;
            _statusMessage = null;
            _useMultiCompanySoftcardId = false;
            // An empty user name means domain sign-in. If the lookup fails, the failure is logged
            // and ADDomain stays null, so the user-name constructor is used with the empty name.
            if (string.IsNullOrEmpty(FFUserName))
            {
                try
                {
                    ADDomain = Domain.GetComputerDomain();
                    Logger.Log("AD Domain: " + ADDomain.Name, Logger.Verbosity.DEFAULT);
                }
                catch (Exception ex)
                {
                    Logger.Log("Cannot obtain domain info - " + ex.Message, Logger.Verbosity.DEFAULT);
                }
            }
            // This choice is fixed for the life of the object.
            if (ADDomain == null)
            {
                _service = new FormFlowSignerInfoServiceEx(FFURL, FFUserName, FFPassword);
            }
            else
            {
                _service = new FormFlowSignerInfoServiceEx(FFURL, ADDomain);
            }
        }

        public bool GetInfo()
        {
            Logger.Log("Getting information for FormFlow user " + FFUserName + "...", Logger.Verbosity.DEFAULT);
            try
            {
                _user = new User();
                Organization[] orgs;
                // Status, message and the multi-company flag are written straight into the fields,
                // so after a failed status they hold the service's values for this call.
                Components components = _service.GetInfo(out _user, out orgs, out _status, out _statusMessage, out _useMultiCompanySoftcardId, out var isFFVersionEngine);
                if (_status == 0)
                {
                    if (components != null)
                    {
                        // The multi-company flag is kept only when the engine reports
                        // isFFVersionEngine.
                        if (!isFFVersionEngine)
                        {
                            _useMultiCompanySoftcardId = false;
                        }
                        if (!string.IsNullOrEmpty(components.LtdSdkUrl))
                        {
                            LTDUrl = components.LtdSdkUrl.Trim().Replace("ff://", string.Empty);
                            Logger.Log("LTD URL: " + LTDUrl, Logger.Verbosity.DEFAULT);
                        }
                        else
                        {
                            Logger.Log("LTD URL is not defined", Logger.Verbosity.DEFAULT);
                        }
                        if (!string.IsNullOrEmpty(components.LansaTroSdkUrl))
                        {
                            _securesignUrl = components.LansaTroSdkUrl.Trim().Replace("ff://", string.Empty);
                            Logger.Log("LansaTro URL: " + _securesignUrl, Logger.Verbosity.DEFAULT);
                        }
                        else
                        {
                            Logger.Log("LansaTro URL is not defined", Logger.Verbosity.DEFAULT);
                        }
                    }
                    // The list is rebuilt only on a success status; after a failure status the
                    // previous list stays.
                    FFOrganizations.Clear();
                    if (orgs != null)
                    {
                        foreach (Organization organization in orgs)
                        {
                            // Organizations without an organizationRsmId are dropped.
                            if (!string.IsNullOrEmpty(organization.organizationRsmId))
                            {
                                FFOrganizations.Add(new FFOrganization(organization.name, organization.organizationRsmId));
                            }
                        }
                        if (FFOrganizationCount > 1)
                        {
                            // Sorts by name ignoring case, using lower-cased copies.
                            FFOrganizations.Sort((FFOrganization lhs, FFOrganization rhs) => lhs.Name.ToLower().CompareTo(rhs.Name.ToLower()));
                        }
                    }
                }
                return Successful;
            }
            catch (Exception ex)
            {
                // A thrown exception becomes status -1 with its message, so callers read the
                // failure through LastStatusMessage instead of catching it.
                Logger.Log("Exception: " + ex.ToString(), Logger.Verbosity.DEFAULT);
                _status = -1;
                _statusMessage = ex.Message;
            }
            return false;
        }

        public string FetchNewToken()
        {
            Logger.Log("Fetching new token...", Logger.Verbosity.DEFAULT);
            // Cleared first, so an exception leaves FFToken null and the method returns null.
            FFToken = null;
            try
            {
                FFToken = _service.GetToken(out _status, out _statusMessage);
                Logger.Log("Token fetched", Logger.Verbosity.DEFAULT);
            }
            catch (Exception ex)
            {
                Logger.Log("Exception: " + ex.Message, Logger.Verbosity.DEFAULT);
                _status = -1;
                _statusMessage = ex.Message;
            }
            return FFToken;
        }

        public void SetSelectedFFOrganizationIndex(int index)
        {
            _selectedOrganizationIndex = index;
        }

        /// <summary>
        /// The LansaTro address takes precedence; the LTD address is used only when LansaTro is
        /// empty.
        /// </summary>
        public string GetAuthURL()
        {
            if (!string.IsNullOrEmpty(_securesignUrl))
            {
                return _securesignUrl;
            }
            // Before a successful GetInfo, both addresses still hold the empty strings set in the
            // constructor.
            return Util.StringOrEmpty(LTDUrl);
        }
    }
}
