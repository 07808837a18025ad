/*
 * Models a login to a company server, adding a URL and a verifying endpoint to the base fields. It
 * is built from values, from legacy CurrentUserData, or from XML through Parse. Parse's private
 * constructor reads the url and endpoint nodes after the base constructor has run, and ToXml
 * appends those nodes after the base ones. Equality extends the base rules with a URL check, and
 * EqualsToUserData matches user name, password and URL against the user's current data.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;

using QuameLor.Core.ClassExtensions;
using QuameLor.Core.Logging;
using QuameLor.Core.Properties;

namespace QuameLor.Core.Login
{
    public class AppLoginCompany : AppLogin
    {
        #region New members
        public const string NODE_URL = "url";

        // Company servers are ASMX web services; a company URL ends with this extension.
        public static class DefaultDocumentEndpoint { public const string FileExtension = "asmx"; }

        private string url;

        public string URL
        {
            get { return this.url.StringOrEmpty(); }
            set { this.url = value; }
        }
        #endregion

        public AppLoginCompany() : base(null)
        {
        }

        public AppLoginCompany(string alias, string username, string password, string url, eOrigin origin, bool bDefault) : this (null, alias, username, password, url, origin, bDefault)
        {
        }

        /// <summary>
        /// The alias is taken as given, with no fallback to the URL as in the legacy constructor.
        /// </summary>
        public AppLoginCompany(string id, string alias, string username, string password, string url, eOrigin origin, bool bDefault) : base(id)
        {
            this.Alias = alias;
            this.URL = url;
            this.Username = username;
            this.Password = password;
            this.IsDefault = bDefault;
            this.Origin = origin;
        }

        /// <summary>
        /// Null data or another login type returns early with a blank login. Otherwise the alias
        /// falls back to the URL, and the login becomes the default with Registry origin.
        /// </summary>
        public AppLoginCompany(CurrentUserData legacy, string alias) : base(null)
        {
            if (legacy == null || legacy.Type != CurrentUserData.LoginType.LoginCompany)
                return;

            this.Alias = string.IsNullOrEmpty(alias) ? legacy.URL : alias;
            this.URL = legacy.URL;
            this.Username = legacy.UserName;
            this.Password = legacy.Password;
            this.IsDefault = true;

            this.Origin = eOrigin.Registry;
        }

        public static AppLoginCompany Parse(XmlElement el, LoginEncryptionMode encryptionMode)
        {
            return new AppLoginCompany(el, encryptionMode);
        }

        #region Private constructors
        private AppLoginCompany(XmlElement el, LoginEncryptionMode encryptionMode) : base (el, encryptionMode)
        {
            this.URL = el.GetTextOfFirstNodeWithName(AppLoginCompany.NODE_URL);

            var eString = el.GetTextOfFirstNodeWithName(Constants.INTEGRATION_LOGIN_END_POINT);

            eVerifyingEndpoint ev; 

            // The endpoint is set only when the node is non-blank and parses, ignoring case;
            // otherwise LoginVerifyingEndpoint keeps its default value.
            if(!string.IsNullOrWhiteSpace(eString) && Enum.TryParse<eVerifyingEndpoint>(eString, true, out ev))
            {
                this.LoginVerifyingEndpoint = ev;
            }
        }
        #endregion

        // Builds an XML node from the item.
        public override XmlElement ToXml(ref XmlDocument doc, LoginEncryptionMode desiredEncryptionMode)
        {
            if (doc == null)
                return null;

            XmlElement tiLogin = this.BuildBaseXML(ref doc, StoredLoginManager.StoredLoginType.SL_COMPANY, desiredEncryptionMode);
            if (tiLogin != null)
            {
                if (this.URL != null)
                {
                    XmlElement tiURL = doc.CreateElement(AppLoginCompany.NODE_URL);

                    XmlNode xn = tiURL.AppendChild(doc.CreateTextNode(this.URL));
                    XmlNode xnUrl = tiLogin.AppendChild(tiURL);
                }

                // The endpoint node is written every time, even when the endpoint was never set,
                // carrying the current value.
                XmlElement tiEnd = doc.CreateElement(Constants.INTEGRATION_LOGIN_END_POINT);

                tiEnd.AppendChild(doc.CreateTextNode(this.LoginVerifyingEndpoint.ToString()));

                XmlNode xnEnd= tiLogin.AppendChild(tiEnd);

                return tiLogin;
            }
            else
                return null;
        }

        #region Helper methods
        public override ListViewItem ToListViewItem(object tag)
        {
            // Unlike the 602 ID row, the fourth column holds the URL rather than the placeholder.
            ListViewItem li = new ListViewItem(new string[] {
                                                this.Alias,
                                                Resources.Login_Type_Company,
                                                this.Username.StringOrEmpty(),
                                                this.URL
                                             });
            li.Font = new Font(li.Font, this.GetFontStyle());
            li.Tag = tag;
            return li;
        }

        /// <summary>
        /// User name, password and URL must all match, ignoring case; alias and endpoint are not
        /// compared.
        /// </summary>
        public override bool EqualsToUserData (CurrentUserData userData)
        {
            if (userData == null)
                return false;

            bool bUserNameOk = (userData.UserName == null && this.Username == null) 
                    || (userData.UserName != null && userData.UserName.EqualsIgnoreCase(this.Username));

            bool bPasswordOk = (userData.Password == null && this.Password == null)
                    || (this.Password != null && this.Password.EqualsIgnoreCase(userData.Password));

            bool bUrlOk = (userData.URL == null && this.URL == null)
                    || (userData.URL != null && userData.URL.EqualsIgnoreCase(this.URL));

            return (bUserNameOk && bPasswordOk && bUrlOk);
        }
        /// <summary>
        /// Alias and URL change only for non-blank input. The user name is always replaced, and the
        /// password is forced empty whenever the new user name is null or empty. For example,
        /// Change("", "", "secret", "") keeps the alias and URL and leaves both user name and
        /// password empty. This matches BuildBaseXML, which writes a password only alongside a user
        /// name.
        /// </summary>
        public void Change(string newAlias, string newUsername, string newPassword, string newUrl)
        {
            if (!string.IsNullOrWhiteSpace(newAlias))
            {
                this.Alias = newAlias;
            }

            // Username and password can contain whitespaces, so take them as they are
            this.Username = newUsername;
            // Note: For SOFASigner, Username is optional and password is not allowed to exist in the file without username
            this.Password = string.IsNullOrEmpty(newUsername) ? string.Empty : newPassword;

            if (!string.IsNullOrWhiteSpace(newUrl))
            {
                this.url = newUrl;
            }
        }

        /// <summary>
        /// The base check returns true at once on equal IDs, but the URL is still compared here, so
        /// two company logins with the same ID and different URLs are unequal. The cast is non-null
        /// because the base check required the same runtime type.
        /// </summary>
        public override bool Equals(object obj, bool compareAliases)
        {
            if (base.Equals(obj, compareAliases))
            {
                // In addition to the generic rules apply URL
                return this.URL != null && this.URL.Equals((obj as AppLoginCompany).URL, StringComparison.OrdinalIgnoreCase);
            }

            return false;
        }
        #endregion
    }
}
