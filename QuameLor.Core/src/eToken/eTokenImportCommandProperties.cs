/*
 * Pairs an AppLogin with a response receiver id, both fixed at construction and read-only
 * afterwards; ToString prints both, writing NULL for a missing value.
 */
using QuameLor.Core.ClassExtensions;
using QuameLor.Core.Login;
using QuameLor.Core.Logging;

namespace QuameLor.Core.eToken
{
    public class eTokenImportCommandProperties
    {
        string mResponseReceiverId;
        AppLogin mLogin;

        public eTokenImportCommandProperties(AppLogin login, string responseReceiverId)
        {
            mLogin = login;
            mResponseReceiverId = responseReceiverId;
        }

        public string ResponseReceiverId
        {
            get { return mResponseReceiverId; }
        }

        public AppLogin Login { get { return mLogin; } }

        /// <summary>
        /// Example: a null login and receiver "r1" give "Login NULL, Receiver r1".
        /// </summary>
        public override string ToString()
        {
            return string.Format("Login {0}, Receiver {1}",
                mLogin == null ? "NULL" : mLogin.ToString(),
                mResponseReceiverId == null ? "NULL" : mResponseReceiverId);
        }
    }
}
