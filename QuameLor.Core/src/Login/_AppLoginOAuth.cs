/*
 * Base for OAuth logins: it records the provider and alias, passes XML construction through to
 * AppLogin, and leaves access-token and user-name retrieval abstract for each provider. XML
 * output, list view rows and user-data comparison are stubbed to return null or false, so a
 * subclass overrides ToXml and ToListViewItem to produce anything. ToString falls back from the
 * alias to a provider-specific display name.
 */
using System.Xml;
using QuameLor.Core.Properties;
using System.Windows.Forms;

using C = ObfusticationCore.ObfuscatedString;
using System.Threading.Tasks;

namespace QuameLor.Core.Login
{
    /// <summary>
    /// AppLogin for an OAuth login attempt
    /// </summary>
    public abstract class _AppLoginOAuth : AppLogin, IOAuthDataProvider
    {
        #region IOAuthDataProvider Inheritors: Members

        public abstract Task<string> GetAccessTokenAsync(bool rethrow);

        public abstract string GetAccessToken(bool rethrow);

        public abstract Task<string> GetUserNameAsync(bool rethrow);

        public abstract string GetUserName(bool rethrow);

        #endregion IOAuthDataProvider Inheritors: Members

        #region AppLogin Inheritors: Constructors / Initializers

        /// <summary>
        /// This constructor does not set Provider, so a login built from XML keeps the enum's
        /// default value unless a subclass assigns it.
        /// </summary>
        protected _AppLoginOAuth(XmlElement el, LoginEncryptionMode encryptionMode)
            : base(el, encryptionMode) { }

        public _AppLoginOAuth(OAuthProvider provider, string alias) : this(null, provider, alias) { }

        public _AppLoginOAuth(string id, OAuthProvider provider, string alias) : base(id)
        {
            Provider = provider;
            // Only a null alias is replaced by the fixed fallback; an empty alias is stored as is.
            Alias = alias ?? C.l(3145);
        }

        #endregion AppLogin Inheritors: Constructors / Initializers

        /// <summary>
        /// Set only by the constructors, so it cannot change after construction.
        /// </summary>
        public OAuthProvider Provider { get; private set; }

        #region AppLogin Inheritors: Functions

        #region ToXml

        public override XmlElement ToXml(ref XmlDocument doc, LoginEncryptionMode desiredEncryptionMode)
        {
            // OAuth logins don't store sensitive information; no security is necessary. 
            // Do not risk password-reset-related stuff and just return null.
            return null;
        }

        #endregion ToXml

        public override string ToString()
        {
            // A null or empty alias falls through to the provider name; for example, an Entra
            // login with an empty alias shows the MS Entra resource string, and any other provider
            // shows the generic OAuth one.
            if (!string.IsNullOrEmpty(Alias))
            {
                return Alias;
            }

            if (Provider == OAuthProvider.oapMicrosoftEntra)
            {
                return Resources.Login_OAuth_MSEntra;
            }

            return Resources.Login_OAuth;
        }

        public override ListViewItem ToListViewItem(object tag)
        {
            return null;
        }

        #region EqualsToUserData

        /// <summary>
        /// OAuth doesn't keep track of sensitive user data, so just return false from this bool. 
        /// </summary>
        /// <param name="userData"></param>
        /// <returns></returns>
        public override bool EqualsToUserData(CurrentUserData userData)
        {
            // No user data compares equal to this login unless a subclass overrides this method.
            return false;
        }

        #endregion EqualsToUserData

        #endregion AppLogin Inheritors: Functions
    }
}
