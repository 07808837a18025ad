/*
 * Holds the user details read from a SecuStamp login reply: ticket counts, master link, user id,
 * names, address, login and email, plus a licence date field. Subclasses fill the protected fields
 * while parsing, and callers read them through get-only properties. The numeric fields start at
 * -1, so a -1 that survives parsing means no value was assigned. SecustampParserException is the
 * error type the plain-text parser throws when it cannot read a reply.
 */
using System;

namespace QuameLor.Core.Login.SecuStamp
{
    /// <summary>
    /// Abstract parser of information from SecuStamp.
    /// </summary>
    public abstract class SecustampInfoParser : LoginInfoParser
    {
        public DateTime SignerLicenseValidUntil;

        protected int mTSCount = -1;
        protected int mSTCount = -1;
        /// <summary>
        /// Defaults to false; a subclass must set it explicitly.
        /// </summary>
        protected bool mIsMaster;
        protected int mMasterUserID = -1;
        protected long mIDUser = -1;
        protected string mFirstName;
        protected string mLastName;
        protected string mAddress;
        protected string mLogin;
        protected string mEmail;

        /// <summary>
        /// Protected so that only parsing subclasses can create an instance and fill its fields.
        /// </summary>
        protected SecustampInfoParser() { }

        public int TSCount
        {
            get { return mTSCount; }
        }

        public int STCount
        {
            get { return mSTCount; }
        }

        public bool IsMaster
        {
            get { return mIsMaster; }
        }

        public int MasterUserID
        {
            get { return mMasterUserID; }
        }

        public long IDUser
        {
            get { return mIDUser; }
        }

        public string FirstName
        {
            get { return mFirstName; }
        }

        public string LastName
        {
            get { return mLastName; }
        }

        public string Address
        {
            get { return mAddress; }
        }

        public string Login
        {
            get { return mLogin; }
        }

        public string Email
        {
            get { return mEmail; }
        }
    }

    /// <summary>
    /// Generic exception thrown by the <see cref="SecustampPlainInfoParser"/>.
    /// </summary>
    public class SecustampParserException : Exception
    {
        /// <summary>
        /// Carries only a message, which the plain parser takes from resource strings.
        /// </summary>
        public SecustampParserException(string msg) : base(msg) { }
    }
}
