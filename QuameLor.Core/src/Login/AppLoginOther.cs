/*
 * Represents a generic login that carries a username, a password and a remember flag, and checks
 * whether it matches the current user's data. The id goes to the AppLogin base through every
 * constructor. The username and password are assigned to members inherited from that base. The
 * display text comes from a resource string.
 */
using QuameLor.Core.ClassExtensions;
using QuameLor.Core.Login;
using System.Windows.Forms;
using System.Xml;

namespace QuameLor.Core.Login
{
    /// <summary>
    /// Generic login method.
    /// </summary>
    public class AppLoginOther : AppLogin
    {
        /// <summary>
        /// Backing field for Remember; it stays false unless a constructor or the setter changes
        /// it.
        /// </summary>
        bool mRemember = false;

        #region Constructors

        /// <summary>
        /// Passes a null id to the base and leaves username, password and Remember at their
        /// defaults.
        /// </summary>
        public AppLoginOther() : base(null) { }
        /// <summary>
        /// Chains to the four-argument constructor with a null id, so both paths run the same
        /// assignments.
        /// </summary>
        public AppLoginOther(string username, string password, bool remember) : this(null, username, password, remember) { }

        public AppLoginOther(string id, string username, string password, bool remember) : base(id)
        {
            Username = username;
            Password = password;
            Remember = remember;
        }

        #endregion Constructors

        #region IAppLogin implementation

        public override XmlElement ToXml(ref XmlDocument doc, LoginEncryptionMode desiredEncryptionMode)
        {
            return null;
        }

        #endregion IAppLogin implementation

        #region Properties

        public bool Remember
        {
            get { return mRemember; }
            set { mRemember = value; }
        }

        #endregion Properties

        public override string ToString()
        {
            return Properties.Resources.Login_Other;
        }

        public override ListViewItem ToListViewItem(object tag)
        {
            return null;
        }

        /// <summary>
        /// Returns false for null data. Each side counts as equal when both values are null;
        /// otherwise the comparison is made through EqualsIgnoreCase. A null on only one side makes
        /// the ?? fall back to false, so a null Username never matches a non-null UserName.
        /// </summary>
        public override bool EqualsToUserData(CurrentUserData userData)
        {
            if (userData == null) return false;
            var usernameEqual = userData.UserName == null && Username == null
                           || (userData.UserName?.EqualsIgnoreCase(Username) ?? false);

            var passwordEqual = (userData.Password == null && Password == null)
                                || (Password?.EqualsIgnoreCase(userData.Password) ?? false);
            return usernameEqual && passwordEqual;
        }
    }
}
