/*
 * Prepares an outgoing HTTP request for the app's web service by applying a proxy, a user agent, a
 * trace header, the app's custom headers and a registration action header. It then chooses one
 * authentication scheme from the current user data, in this order: a Basic header with a fetched
 * token, a Basic header with the user name and password, an OAuth Bearer token, or Windows
 * Negotiate credentials. After authentication it adds user identity, role, environment and
 * subscription headers, and copies the caller's extra headers last. The domain and SID found
 * during Negotiate checks are kept in static fields that persist between calls.
 */
using QuameLor.Core.ClassExtensions;
using QuameLor.Core.Logging;
using System;
using System.DirectoryServices.ActiveDirectory;
using System.Linq;
using System.Net;
using System.Security.Principal;
using System.Text;
using System.Web;

namespace QuameLor.Core
{
    public class WebServiceUtils
    {
        /// <summary>
        /// When false, the Negotiate path looks up the computer's domain on each call.
        /// </summary>
        private static readonly bool _isNoDomainModel = false;

        /// <summary>
        /// Assigned only when a lookup succeeds, so a domain found on an earlier call stays set
        /// after a later lookup fails.
        /// </summary>
        private static Domain _computerDomain;
        private static SecurityIdentifier _computerDomainUserLoggedInSid;

        public static void ConfigureWebRequest(WebRequest request, CurrentUserData userData, WebHeaderCollection additionalHeaders = null)
        {
            WebRequest p = Util.ApplyProxy(request);

            // Any User-Agent the caller already set is kept, and the app's agent is appended after
            // a space.
            string additionalUserAgent = Util.StringOrEmpty(request.Headers[HttpRequestHeader.UserAgent]);

            ((HttpWebRequest)request).UserAgent = additionalUserAgent + " " + Common.AppUserAgent;

            // A trace context supplied by the caller is kept, and a new one is generated only when
            // none is present.
            if (request.Headers[Common.TRACEPARENT] == null)
            {
                request.Headers.Add(Common.TRACEPARENT, Traceparent.GenerateNew(false).ToString());
            }

            request.AddXUserAgentHeader();
            request.AddXRTHeader();
            request.AddXUserLangHeader();
            request.AddXDateTimeHeader_DEBUG();

            // An action header from the caller wins. Otherwise the action is the general one, or
            // the SOFA one when the associated login verifies against the SofaLogin endpoint.
            if (additionalHeaders == null || !additionalHeaders.AllKeys.Contains(Common.XEREG_ACTION))
            {
                string regAction = Common.XEREG_ACTION_GENERAL;
                if (userData?.AssociatedAppLogin != null)
                {
                    if (userData.AssociatedAppLogin.LoginVerifyingEndpoint == Login.eVerifyingEndpoint.SofaLogin)
                    {
                        regAction = Common.XEREG_ACTION_SOFA;
                    }
                }

                request.Headers.Add(Common.XEREG_ACTION, regAction);
            }

            if (userData != null)
            {
                string authUserName = null;
                string authPassword = null;

                // A token provider takes priority over every other scheme, and a new token is
                // fetched on each call.
                if (userData.FFAuth != null)
                {
                    Logger.Log("User authentication by FFA token provider.", Logger.Verbosity.DEFAULT);

                    authUserName = Common.TOKEN_USER_NAME;
                    authPassword = userData.FFAuth.FetchNewToken();
                }
                else if (!(userData.AssociatedAppLogin is Login._AppLoginOAuth))
                {
                    authUserName = userData.UserName;
                    authPassword = userData.Password;
                }

                if (!string.IsNullOrEmpty(authUserName))
                {
                    //FFA token or simple login/password authorthentication
                    string basicPair = Convert.ToBase64String(Encoding.UTF8.GetBytes(authUserName + ":" + authPassword));
                    // The Basic value is the UTF-8 pair "name:password" in Base64; for example,
                    // "a" and "b" give "a:b", which encodes as "YTpi".
                    request.Headers.Add(HttpRequestHeader.Authorization,
                                        "Basic " + basicPair);
                }
                else if (userData?.AssociatedAppLogin is Login._AppLoginOAuth appLoginOAuth)
                {
                    //OAuth based authentication 
                    string accessToken = appLoginOAuth.GetAccessToken(true);
                    // When no access token is returned, no Authorization header is sent.
                    if (accessToken != null)
                    {
                        request.Headers.Add(HttpRequestHeader.Authorization,
                                            "Bearer " + accessToken);
                    }
                }
                else
                {
                    //AD anonymous authentication by Negotiate Authorization

                    if (!_isNoDomainModel)
                    {
                        try
                        {
                            // GetComputerDomain throws on a machine that is not joined to a
                            // domain; the exception is logged and the previous field value stays.
                            _computerDomain = Domain.GetComputerDomain();
                        }
                        catch (Exception e)
                        {
                            Logger.Log("No logged in domain found by reason: " + e.Message, Logger.Verbosity.DEFAULT);
                        }

                        Util.LogWindowsIdentity(_computerDomain != null);

                        if (_computerDomain != null)
                        {
                            Logger.Log("Client logged in domain: " + _computerDomain.Name + "'", Logger.Verbosity.DEFAULT);
                        }
                        else
                        {
                            // Without a domain, the current Windows user's SID is read so it can
                            // be checked as an Azure Active Directory account; any failure here is
                            // ignored.
                            try
                            {
                                WindowsIdentity currentWindowsIdentity = WindowsIdentity.GetCurrent();
                                _computerDomainUserLoggedInSid = currentWindowsIdentity?.User;
                                if (Util.IsAzureActiveDomainUser(_computerDomainUserLoggedInSid))
                                {
                                    Logger.Log("User id is AzureActiveDirectory '" + currentWindowsIdentity?.Name + "'", Logger.Verbosity.DEFAULT);
                                }
                            }
                            catch (Exception)
                            {
                            }
                        }
                    }
                    else
                    {
                        Logger.Log("Running in No-Domain build mode. Domain check skipped.", Logger.Verbosity.DEFAULT);
                    }

                    // Negotiate credentials are set only for a domain or Azure AD user. Otherwise
                    // the request carries no authentication.
                    if (_computerDomain != null || Util.IsAzureActiveDomainUser(_computerDomainUserLoggedInSid))
                    {
                        Logger.Log("Client authenticating by Default Network Credentials", Logger.Verbosity.DEFAULT);
                        request.Credentials = CredentialCache.DefaultNetworkCredentials.GetCredential(request.RequestUri, "NEGOTIATE");
                        request.UseDefaultCredentials = true;
                    }
                }

                // Append user environment information (if available) to the user name header
                string userNameHeader;
                // In KB mode, the header is the URL-encoded Windows account name. Otherwise it is
                // the short app name plus "/", then an optional type prefix and the login name, so
                // a SOFA login "user1" gives "<short name>/SOFA:user1". Without a login name, the
                // URL-encoded Windows account name is used instead.
                if (Common.SpecMode == SpecialMode.KB)
                {
                    userNameHeader = HttpUtility.UrlEncode(WindowsIdentity.GetCurrent()?.Name);
                }
                else
                {
                    userNameHeader = Common.APP_NAME_SHORT + "/";
                    if (!string.IsNullOrEmpty(userData.UserName))
                    {
                        if (userData.Type == CurrentUserData.LoginType.Login602ID)
                        {
                            userNameHeader += "602ID:";
                        }
                        else if (userData.Type == CurrentUserData.LoginType.LoginSofa)
                        {
                            userNameHeader += "SOFA:";
                        }
                        userNameHeader += userData.UserName;
                    }
                    else
                    {
                        userNameHeader += HttpUtility.UrlEncode(WindowsIdentity.GetCurrent()?.Name);
                    }
                }
                request.Headers.Add(Common.XUSR, userNameHeader);

                if (!Util.IsNullOrEmpty(userData.Roles))
                {
                    // Roles are sent as a single comma-separated value, for example "a,b".
                    request.Headers.Add(Common.XUSRROLES, string.Join(",", userData.Roles.ToArray()));
                }

                request.Headers.Add(Common.XUSRENV, Util.GetUserEnvForCurrentLogin().ToString());
                if (userData.IsSignerSubscriptionInTrial())
                {
                    request.Headers.Add(Common.XUSRSUBS, Common.XUSRSUBS_TRIAL);
                }

                if (additionalHeaders != null)
                {
                    // The caller's headers are added last. Because they are copied inside the
                    // userData block, they are not added when userData is null. Adding a name that
                    // is already present adds another value rather than replacing the existing
                    // one.
                    foreach (string key in additionalHeaders.AllKeys)
                    {
                        request.Headers.Add(key, additionalHeaders[key]);
                    }
                }
            }
        }
    }
}
