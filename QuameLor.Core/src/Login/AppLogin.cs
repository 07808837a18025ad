/*
 * Holds one stored login (alias, user name, password, default flag, origin, ID and verifying
 * endpoint) for the 602 ID, Sofa and company subclasses. A login is either built in memory, where
 * the ID constructor mints a GUID when none is given, or read back from a login XML element by the
 * XmlElement constructor. Subclasses extend both directions: their ToXml calls BuildBaseXML first
 * and then appends its own nodes. Equality runs through Equals(object, bool), which subclasses
 * extend, and EditCredentials and ClearEditedFlag drive the Edited flag.
 */
using System;
using System.Drawing;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;
using System.Xml;

using QuameLor.Core.Interfaces;
using QuameLor.Core.ClassExtensions;
using QuameLor.Core.Logging;
using QuameLor.Core.Properties;

namespace QuameLor.Core.Login
{
    public abstract class AppLogin : IMyXmlConvertible
    {
        /// <summary>
        /// Placeholder for the last list view column of a login kind that has no value for it;
        /// AppLogin602 uses it where company logins show their URL.
        /// </summary>
        protected const string LVI_TEXT_NONE = "---";

        /// <summary>
        /// Element and attribute names of the stored login XML: a login element carries type and id
        /// attributes and alias, user, pass and an empty default child.
        /// </summary>
        public const string NODE_ROOT = "logins";
        public const string NODE_LOGIN = "login";
        public const string NODE_ALIAS = "alias";
        public const string NODE_USER = "user";
        public const string NODE_PASS = "pass";
        public const string NODE_DEFAULT = "default";
        public const string NODE_VERIFYING_ENDPOINT = "verifyingEndpoint";

        public const string ATTR_TYPE = "type";
        public const string ATTR_ID = "id";
        public const string LAST_USED_XML_ATTR = "lastUsed";

        // User name sent with a FormFlow token in place of a password login.
        public const string AuthorizationSchemeFormFlow = FormFlow.FFAuth.SDK_USER;

        /// <summary>
        /// AddDialog shares the value of Settings, so the numbering runs NotSet 0, Registry 1, File
        /// 2, LoginDialog 3, Settings and AddDialog 4, AppCompany 5.
        /// </summary>
        public enum eOrigin
        {
            NotSet,
            Registry,
            File,
            LoginDialog,
            Settings,
            // AddDialog is the App's name for Settings; the rest are the App's own origins.
            AddDialog = Settings,
            AppCompany,
            AppCustomSDK,
            AppSofa,
            ETOKEN,
            STICKY
        }

        AppLogin.eOrigin mOrigin = eOrigin.NotSet;
        private eVerifyingEndpoint mLoginVerifyingEndpoint;

        private string alias;
        private string username;
        private string password;
        private bool isDefault;
        private bool presentInEtoken;
        private string id;
        private bool edited;
        private bool eTokenTransferOfferedFlag;

        #region Getters and setters

        public eVerifyingEndpoint LoginVerifyingEndpoint 
        { 
            get { return mLoginVerifyingEndpoint; }
            set
            {
                // Every assignment is logged, including the one made while a company login is
                // parsed from XML.
                Logger.Log(string.Format("Login {0} ({1}): setting endpoint {2}", Alias, ID, value), Logger.Verbosity.DEFAULT);

                mLoginVerifyingEndpoint = value;
            }
        
        }

        public string Alias
        {
            // BuildBaseXML reads the raw alias, username and password fields rather than these
            // properties, while Equals and the list view code use the properties.
            get { return this.alias.StringOrEmpty(); }
            set { this.alias = value; }
        }

        public string Username
        {
            get { return this.username.StringOrEmpty(); }
            set { this.username = value; }
        }

        public string Password
        {
            get { return this.password.StringOrEmpty(); }
            set { this.password = value; }
        }

        public bool IsDefault
        {
            get { return this.isDefault; }
            set { this.isDefault = value; }
        }

        [Obsolete("use Origin.Registry instead")]
        public bool IsLegacy
        {
            get { return this.Origin == eOrigin.Registry; }
        }

        [Obsolete("use Origin.File instead")]
        public bool LoadedFromFile
        {
            get { return this.Origin == eOrigin.File; }
        }

        public bool PresentInEToken
        {
            get { return this.presentInEtoken; }
            set { this.presentInEtoken = value; }
        }

        public string ID 
        {
            get { return this.id; }
            set { this.id = value; }
        }


        /// <summary>
        /// Set by EditCredentials, and so also by Clear; it is reset only by ClearEditedFlag or by
        /// a subclass through the protected setter.
        /// </summary>
        public bool Edited
        {
            get { return this.edited; }
            protected set { this.edited = value; }
        }

        public AppLogin.eOrigin Origin
        {
            get { return mOrigin; }
            set { mOrigin = value; }
        }

        public bool eTokenTransferOffered
        {
            get { return this.eTokenTransferOfferedFlag; }
            set { this.eTokenTransferOfferedFlag = value; }
        }

        /// <summary>
        /// Maps the runtime subclass to its StoredLoginType name, which matches the type attribute
        /// written by the 602 and company ToXml methods; any other subclass yields an empty string.
        /// </summary>
        public string TypeString
        {
            get
            {
                if (this is AppLogin602)
                    return StoredLoginManager.StoredLoginType.SL_602.ToString();
                else if (this is AppLoginSofa)
                    return StoredLoginManager.StoredLoginType.SL_SOFA.ToString();
                else if (this is AppLoginCompany)
                    return StoredLoginManager.StoredLoginType.SL_COMPANY.ToString();
                else
                    return string.Empty;
            }
        }
        #endregion

        /// <summary>
        /// A null, empty or whitespace id means a new login, so a fresh GUID string is assigned and
        /// logged; any other id, such as one read from a file, is kept as given.
        /// </summary>
        public AppLogin(string id)
        {
            if (string.IsNullOrWhiteSpace(id))
            {
                // We are creating one, so generate
                this.ID = Guid.NewGuid().ToString();

                Logger.DebugLog("Generated new ID for login: " + this.ID);
            }
            else
            {
                // Loading the login from file, so use the provided one
                this.ID = id;
            }

            this.PresentInEToken = false;
        }

        /// <summary>
        /// With a null element this returns at once, leaving ID null and Origin NotSet.
        /// </summary>
        public AppLogin(XmlElement el, LoginEncryptionMode encryptionMode)
        {
            this.PresentInEToken = false;

            if (el == null)
                return;

            // GetAttribute yields an empty string when the id attribute is missing, so such a
            // login keeps an empty ID, gets no id attribute when written back and skips the ID
            // shortcut in Equals.
            this.ID = el.GetAttribute(AppLogin.ATTR_ID);

            this.Alias = el.GetTextOfFirstNodeWithName(AppLogin.NODE_ALIAS);
            this.username = el.GetTextOfFirstNodeWithName(AppLogin.NODE_USER);

            string p = el.GetTextOfFirstNodeWithName(AppLogin.NODE_PASS);

            bool ok;

            // The pass text is unprotected only in ProtectedPassword mode, with the CurrentUser
            // scope and the REG_ENT_APPLOGINS entropy that BuildBaseXML uses when protecting, so
            // the mode must match the one the file was written with; in any other mode the text is
            // taken as is.
            if (p != null)
                this.password = encryptionMode == LoginEncryptionMode.ProtectedPassword ? Util.Unprotect(p, Encoding.UTF8.GetBytes(Constants.REG_ENT_APPLOGINS), out ok, DataProtectionScope.CurrentUser) : p;

            // Any default element below the login, however empty, marks it as the default.
            XmlNodeList nl = el.GetElementsByTagName(AppLogin.NODE_DEFAULT);
            this.IsDefault = nl != null && nl.Count > 0;

            this.Origin = eOrigin.File;
        }

        public abstract XmlElement ToXml(ref XmlDocument doc, LoginEncryptionMode desiredEncryptionMode);

        /// <summary>
        /// Builds the shared part of a login element in the order alias, user, pass, default, and
        /// subclasses append their own nodes after it. A null document yields null, which both
        /// subclass ToXml methods check before appending.
        /// </summary>
        protected XmlElement BuildBaseXML(ref XmlDocument doc, StoredLoginManager.StoredLoginType type, LoginEncryptionMode desiredEncryptionMode)
        {
            if (doc == null)
                return null;

            XmlElement tiLogin = doc.CreateElement(AppLogin.NODE_LOGIN);
            tiLogin.SetAttribute(AppLogin.ATTR_TYPE, type.ToString());
            if (!string.IsNullOrEmpty(this.ID)) tiLogin.SetAttribute(AppLogin.ATTR_ID, this.ID);

            XmlElement tiAlias = doc.CreateElement(AppLogin.NODE_ALIAS);
            tiAlias.AppendChild(doc.CreateTextNode(this.alias));
            tiLogin.AppendChild(tiAlias);

            // The pass node sits inside this check, so a password is written only together with a
            // non-empty user name; a login with a password but no user name is stored without it.
            if (!string.IsNullOrEmpty(this.username))
            {
                XmlElement tiUser = doc.CreateElement(AppLogin.NODE_USER);

                XmlNode xn = tiUser.AppendChild(doc.CreateTextNode(this.username));
                tiLogin.AppendChild(tiUser);

                if (!string.IsNullOrEmpty(this.password))
                {
                    XmlElement tiPass = doc.CreateElement(AppLogin.NODE_PASS);
                    // In ProtectedPassword mode the text is the output of Util.Protect with the
                    // CurrentUser scope, the counterpart of the Unprotect call in the XML
                    // constructor.
                    tiPass.AppendChild(
                        doc.CreateTextNode(desiredEncryptionMode == LoginEncryptionMode.ProtectedPassword ? Util.Protect(this.password, Constants.REG_ENT_APPLOGINS, DataProtectionScope.CurrentUser) : this.password));

                    XmlNode xnPw = tiLogin.AppendChild(tiPass);
                }
            }

            if (this.IsDefault)
            {
                // Just an empty node is enough
                XmlNode xnDef = tiLogin.AppendChild(doc.CreateElement(AppLogin.NODE_DEFAULT));
            }

            return tiLogin;
        }


        #region Helper methods
        ~AppLogin()
        {
            this.Clear();
        }

        public override string ToString()
        {
            return Alias;
        }

        public void EditCredentials (string username, string password)
        {
            this.username = username;
            this.password = password;
            this.edited = true;
        }

        public void ClearEditedFlag()
        {
            this.edited = false;
        }

        // Compares the logins.
        // Returns TRUE if all data is same, FALSE otherwise.
        public bool Equals(object obj)
        {
            return Equals(obj, true);
        }

        // Compares the logins.
        // Returns TRUE if all data is same, FALSE otherwise.
        public virtual bool Equals(object obj, bool compareAliases)
        {
            if (obj == null || this.GetType() != obj.GetType())
                return false;

            AppLogin that = (AppLogin)obj;

            if (!string.IsNullOrEmpty(this.ID))
                // Comparing by IDs is enough
                if (this.ID.Equals(that.ID))
                    return true;

            if (compareAliases)
                if (!this.Alias.Equals(that.Alias, StringComparison.OrdinalIgnoreCase))
                    return false;

            if (!this.Username.Equals(that.Username, StringComparison.OrdinalIgnoreCase))
                return false;

            if (!this.Password.Equals(that.Password, StringComparison.OrdinalIgnoreCase))
                return false;

            return true;

        }


        /// <summary>
        /// Goes through EditCredentials, so clearing a login leaves Edited set.
        /// </summary>
        public void Clear()
        {
            this.EditCredentials(string.Empty, string.Empty);
            this.Alias = string.Empty;
        }
        #endregion

        public abstract ListViewItem ToListViewItem(object tag);

        /// <summary>
        /// Company logins always qualify; 602 ID and Sofa logins qualify only when the matching
        /// CurrentUserData flag reports an eToken for that login kind.
        /// </summary>
        public bool IsAcceptableByEToken()
        {
            return ((this is AppLoginCompany)
                || (this is AppLogin602 && CurrentUserData.IsETokenAvailableFor602ID)
                || (this is AppLoginSofa && CurrentUserData.IsETokenAvailableForSofaLogin));
        }

        public void SetETokenTransferOffered()
        {
            this.eTokenTransferOffered = true;
        }

        /// <summary>
        /// Default logins show in bold in the rows built by the subclasses' ToListViewItem.
        /// </summary>
        protected FontStyle GetFontStyle()
        {
            if (IsDefault)
            {
                return FontStyle.Bold;
            }

            return FontStyle.Regular;
        }

        public abstract bool EqualsToUserData(CurrentUserData userData);
    }
}
