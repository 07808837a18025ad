/*
 * Extends the SignerInfo client so each outgoing request gets the app user agent, a timeout, proxy
 * settings and one of two sign-in modes. The mode depends on the constructor: with a user name, a
 * Basic Authorization header; with a domain and no user name, the current Windows user's default
 * credentials. GetWebRequest applies all of this to each request.
 */
using System;
using System.DirectoryServices.ActiveDirectory;
using QuameLor.Core.FormFlowSignerInfoService;
using QuameLor.Core.Logging;
using System.Net;
using System.Text;

namespace QuameLor.Core.FormFlow
{
    public class FormFlowSignerInfoServiceEx : SignerInfo
    {
        private Domain _domain;

        private string _ffUser = "";

        private string _ffPassword = "";

        private string _ltdUrl = string.Empty;

        public FormFlowSignerInfoServiceEx(string url, string username, string password)
        {
            Logger.Log("WS URL: " + url + "...", Logger.Verbosity.DEFAULT);
            Url = url;
            _ffUser = username;
            _ffPassword = password;
            // Credentials are set only for a non-empty user; GetWebRequest also adds its own Basic
            // header.
            if (!string.IsNullOrEmpty(username))
            {
                base.Credentials = new NetworkCredential(username, Util.StringOrEmpty(password));
            }
        }

        public FormFlowSignerInfoServiceEx(string url, Domain adDomain)
        {
            Logger.Log("WS URL: " + url + "...", Logger.Verbosity.DEFAULT);
            Url = url;
            // A null user sends GetWebRequest to the domain branch.
            _ffUser = null;
            _ffPassword = null;
            _domain = adDomain;
        }

        protected override WebRequest GetWebRequest(Uri uri)
        {
            // Indents the log while the request is built; the finally block undoes it even if
            // building fails.
            Logger.Indent(1);
            try
            {
                WebRequest request = base.GetWebRequest(uri);
                ((HttpWebRequest)request).UserAgent = Common.AppUserAgent;
                // The value is in milliseconds, so 180000 means 3 minutes.
                request.Timeout = 180000;
                if (!string.IsNullOrWhiteSpace(_ffUser))
                {
                    // For example, "user" and "pw" give "user:pw" before Base64; a null password
                    // gives "user:".
                    string s = _ffUser + ":" + _ffPassword;
                    s = Convert.ToBase64String(Encoding.UTF8.GetBytes(s));
                    request.Headers.Add("Authorization", "Basic " + s);
                }
                else if (_domain != null)
                {
                    // Used only with no user name and a domain; with neither, no authentication is
                    // added.
                    request.Credentials = CredentialCache.DefaultNetworkCredentials.GetCredential(uri, "NTLM");
                    request.UseDefaultCredentials = true;
                }
                Util.ApplyProxy(request);
                ((HttpWebRequest)request).AllowAutoRedirect = true;
                return request;
            }
            finally
            {
                Logger.Unindent(1);
            }
        }
    }
}
