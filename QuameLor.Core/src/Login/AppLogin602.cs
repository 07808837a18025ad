/*
 * Models a 602 ID login, which adds a ServiceEnvironment to the base fields. Instances come from
 * explicit values, from legacy CurrentUserData, or from a login XML element through Parse. ToXml
 * writes the base element and adds an environment node only for non-Prod environments. The list
 * view row shows that environment next to the type label.
 */
using System;
using System.Windows.Forms;
using System.Xml;

using QuameLor.Core.ClassExtensions;
using QuameLor.Core.Logging;
using QuameLor.Core.Properties;

namespace QuameLor.Core.Login
{
    public class AppLogin602 : AppLogin
    {

        public AppLogin602() : base(null)
        {
        }

        public AppLogin602(string alias, string username, string password, eOrigin origin, bool bDefault, ServiceEnvironment env = ServiceEnvironment.Prod) : this(null, alias, username, password, origin, bDefault, env)
        {
        }

        /// <summary>
        /// A null or empty alias falls back to the user name, so a login made from a user name and
        /// password alone is listed under the user name.
        /// </summary>
        public AppLogin602(string id, string alias, string username, string password, eOrigin origin, bool bDefault, ServiceEnvironment env = ServiceEnvironment.Prod) : base(id)
        {
            this.Alias = string.IsNullOrEmpty(alias) ? username : alias;
            this.Username = username;
            this.Password = password;
            this.Env = env;
            this.IsDefault = bDefault;

            this.Origin = origin;
        }

        /// <summary>
        /// For null data or any type other than Login602ID this returns early, leaving a login with
        /// only a fresh GUID and Origin NotSet. A converted login is always marked as the default
        /// with Registry origin.
        /// </summary>
        public AppLogin602 (CurrentUserData legacy, string alias, ServiceEnvironment env = ServiceEnvironment.Prod) : base(null)
        {
            if (legacy == null || legacy.Type != CurrentUserData.LoginType.Login602ID)
                return;

            this.Alias = string.IsNullOrEmpty(alias) ? legacy.UserName : alias;
            this.Username = legacy.UserName;
            this.Password = legacy.Password;
            this.Env = env;
            this.IsDefault = true;

            this.Origin = eOrigin.Registry;
        }

        private const string BACK_COMPAT_ENV_NODE = "env";
        public ServiceEnvironment Env { get; set; }

        private AppLogin602(XmlElement el, LoginEncryptionMode encryptionMode) : base(el, encryptionMode)
        {
            if (el == null)
                return;

            // A missing or empty environment node leaves Env untouched. A value that fails the
            // case-insensitive parse is logged together with the alias and also leaves Env as it
            // was.
            string env = el.GetTextOfFirstNodeWithName(Constants.INTEGRATION_LOGIN_ENVIRONMENT);
            if (!string.IsNullOrEmpty(env))
            {
                //
                // For some reason we named the node "ServiceEnvironment" instead of "Env", but then used both "env" and "ServiceEnvironment" names.
                // Presumanlibly because of some back-compat issues. Let's do the same, therefore :(
                //
                ServiceEnvironment newEnv;
                if (Enum.TryParse(env, true, out newEnv))
                {
                    this.Env = newEnv;
                }
                else
                {
                    Logger.Log("Failed to parse ServiceEnvironment from login file! Value = " + Util.StringValueOrNullStr(env) + ", login alias is " + this.Alias, Logger.Verbosity.DEFAULT);
                }
            }
        }

        public static AppLogin602 Parse(XmlElement el, LoginEncryptionMode encryptionMode)
        {
            return new AppLogin602(el, encryptionMode);
        }

        /// <summary>
        /// Prod is written as no node at all, so the element for a Prod login holds only the base
        /// nodes.
        /// </summary>
        public override XmlElement ToXml(ref XmlDocument doc, LoginEncryptionMode desiredEncryptionMode)
        {
            XmlElement tiLogin = this.BuildBaseXML(ref doc, StoredLoginManager.StoredLoginType.SL_602, desiredEncryptionMode);

            //
            // For some reason we named the node "ServiceEnvironment" instead of "Env", but then used both "env" and "ServiceEnvironment" names.
            // Presumanlibly because of some back-compat issues. Let's do the same, therefore :(
            //
            if (tiLogin != null && this.Env != ServiceEnvironment.Prod)
            {
                XmlElement tiEnv = doc.CreateElement(Constants.INTEGRATION_LOGIN_ENVIRONMENT);
                XmlNode xnEnv = tiEnv.AppendChild(doc.CreateTextNode(this.Env.ToString()));
                XmlNode xnEnv2 = tiLogin.AppendChild(tiEnv);
            }

            return tiLogin;
        }

        public override ListViewItem ToListViewItem(object tag)
        {
            ListViewItem li = new ListViewItem(new string[] {
                                                this.Alias,
                                                Resources.Login_Type_602ID + EnvString(),
                                                this.Username.StringOrEmpty(),
                                                LVI_TEXT_NONE
                                             });
            li.Font = new System.Drawing.Font(li.Font, this.GetFontStyle());
            li.Tag = tag;
            return li;
        }

        /// <summary>
        /// Suffix for the type column: empty for Prod, otherwise a space and the environment name
        /// in brackets, appended to the 602 ID label.
        /// </summary>
        private string EnvString()
        {
            if (this.Env == ServiceEnvironment.Prod)
            {
                // No special environment? Then no env string.
                return string.Empty;
            }
            else
            {
                return string.Format(" [{0}]", this.Env);
            }
        }

        /// <summary>
        /// Only the user name and password are compared, case-insensitively through
        /// EqualsIgnoreCase. Alias and Env play no part, so a stored login matches the user data
        /// whichever environment it targets.
        /// </summary>
        public override bool EqualsToUserData(CurrentUserData userData)
        {
            if (userData == null)
            {
                return false;
            }

            bool bUserNameOk = (userData.UserName == null && this.Username == null)
                   || (userData.UserName != null && userData.UserName.EqualsIgnoreCase(this.Username));

            bool bPasswordOk = (userData.Password == null && this.Password == null)
                   || (this.Password != null && this.Password.EqualsIgnoreCase(userData.Password));

            return bUserNameOk && bPasswordOk;
        }

        /// <summary>
        /// Any argument that is null, empty or whitespace leaves its field as it is. For example,
        /// Change("", "", "new") replaces only the password, and Change can never clear a field.
        /// </summary>
        public void Change(string newAlias, string newUsername, string newPassword)
        {
            if (!string.IsNullOrWhiteSpace(newAlias))
            {
                this.Alias = newAlias;
            }

            if (!string.IsNullOrWhiteSpace(newUsername))
            {
                this.Username = newUsername;
            }

            if (!string.IsNullOrWhiteSpace(newPassword))
            {
                this.Password = newPassword;
            }
        }
    }
}
