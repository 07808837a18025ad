/*
 * Defines the shape of the Sofa login data and a parser that reads an HTTP login response body as
 * JSON into it with Newtonsoft.Json. The constructor checks initialization and rejects a null
 * response with SofaLoginParserException. It then deserializes the response stream into LoginInfo.
 * The try/finally keeps the logger's indent balanced, and any deserialization exception passes on
 * to the caller.
 */
using System.Net;

using System.IO;
using QuameLor.Core.Logging;


using Newtonsoft.Json;

namespace QuameLor.Core.Login.Sofa
{
    /// <summary>
    /// Newtonsoft.Json fills these properties by name. JSON keys with no matching property are
    /// ignored, and missing keys leave strings null and the account id 0.
    /// </summary>
    public class SofaLoginInfo
    {
        private string _lansaTroSDKUrl;
        private long _technicalAccountId;
        private string _technicalAccountLogin;
        private string _userAccountEmail;
        private string _userAccountId;
        private System.Collections.Generic.List<string> _userAccountRoles;
        public SofaLoginInfo() { }
        public string LansaTroSDKUrl { get { return _lansaTroSDKUrl; } set { _lansaTroSDKUrl = value; } }
        public long TechnicalAccountId { get { return _technicalAccountId; } set { _technicalAccountId = value; } }
        public string TechnicalAccountLogin { get { return _technicalAccountLogin; } set { _technicalAccountLogin = value; } }
        public string UserAccountEmail { get{ return _userAccountEmail; } set { _userAccountEmail = value; } }
        public string UserAccountId { get { return _userAccountId; } set { _userAccountId = value; } }
        public System.Collections.Generic.List<string> UserAccountRoles { get { return _userAccountRoles; } set { _userAccountRoles = value; } }
    }


    public class SofaLoginInfoParser : LoginInfoParser
    {
        #region Constructors

        /// <summary>
        /// Parse an existing response stream from a "login" web request.
        /// </summary>
        /// <param name="response">Existing response stream from "login" web request.</param>
        public SofaLoginInfoParser(HttpWebResponse response)
        {
            Logger.Log("Enter", Logger.Verbosity.DEFAULT);
            Logger.Indent();

            try
            {
                #region Code Contracts

                // This check is inside the try, so the finally still unindents the logger if it
                // throws.
                Util.CheckInitialized();

                #endregion Code Contracts

                if (response == null)
                {
                    Logger.Log("Response body is null.", Logger.Verbosity.DEFAULT);
                    // A null response is the only case this constructor turns into
                    // SofaLoginParserException.
                    throw new SofaLoginParserException(Properties.Resources.Error_Login_NullResponse);
                }

                // Disposing the reader also closes the response stream.
                using (StreamReader streamReader = new StreamReader(response.GetResponseStream()))
                {
                    using (var jsonReader = new JsonTextReader(streamReader))
                    {
                        var ser = new JsonSerializer();
                        // An empty body makes Deserialize return null, so LoginInfo can be null
                        // without any exception.
                        LoginInfo = ser.Deserialize<SofaLoginInfo>(jsonReader);
                    }
                }

            }
            finally
            {
                Logger.Unindent();
                Logger.Log("Exit", Logger.Verbosity.DEFAULT);
            }
        }

        #endregion Constructors

        #region Public Properties

        /// <summary>
        /// LoginInfo is assigned only by the constructor.
        /// </summary>
        public SofaLoginInfo LoginInfo
        {
            get;
            private set;
        }

        #endregion Public Properties
    }
}
