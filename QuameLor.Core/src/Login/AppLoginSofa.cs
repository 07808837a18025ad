/*
 * Holds a stored login together with a chosen service environment. It can be built from explicit
 * values, from registry user data, or from an XML login element, and it is written back as XML or
 * as a list view row. Base class code handles the shared fields in both directions. This class
 * adds only the env child element, and it writes that element only for non-Prod values, so the
 * environment survives a save and a load.
 */
using QuameLor.Core.ClassExtensions;
using QuameLor.Core.Logging;
using QuameLor.Core.Properties;
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;

namespace QuameLor.Core.Login
{
    public class AppLoginSofa : AppLogin
    {
        /// <summary>
        /// Name of the child element that ToXml writes and the XML constructor reads back.
        /// </summary>
        private const String KEY_XML_ODETA_ENV = "env";

        // User selected Sofa environment.
        public ServiceEnvironment Env { get; set; }

        public AppLoginSofa() : base((String)null)
        {
        }

        /// <summary>
        /// The base class parses the shared fields first. The env text is then parsed ignoring
        /// case, so the Env.ToString() output from ToXml reads back. A missing or empty env leaves
        /// Env at its type default, and unparseable text is only logged.
        /// </summary>
        private AppLoginSofa(XmlElement el, LoginEncryptionMode mode) : base(el, mode)
        {
            if (el != null)
            {
                String sSofaEnvironment = el.GetTextOfFirstNodeWithName(KEY_XML_ODETA_ENV);
                if (!String.IsNullOrEmpty(sSofaEnvironment))
                {
                    if (Enum.TryParse(sSofaEnvironment, true, out ServiceEnvironment env))
                    {
                        Env = env;
                    }
                    else
                    {
                        Logger.Log("AppLoginSofa.AppLoginSofa - unexpected Sofa environment '" + Util.StringValueOrNullStr(sSofaEnvironment) + "' in XML element login " + this.Alias, Logger.Verbosity.DEFAULT);
                    }
                }
            }
        }

        public AppLoginSofa(String alias, String username, String password, AppLogin.eOrigin origin, bool bDefault, ServiceEnvironment env = ServiceEnvironment.Prod) : this(null, alias, username, password, origin, bDefault, env)
        {
        }

        /// <summary>
        /// An empty alias falls back to the username. The first public constructor delegates here
        /// with a null id.
        /// </summary>
        public AppLoginSofa(String id, String alias, String username, String password, AppLogin.eOrigin origin, bool bDefault, ServiceEnvironment env = ServiceEnvironment.Prod) : base(id)
        {
            this.Alias = !String.IsNullOrEmpty(alias) ? alias : username;
            this.Username = username;
            this.Password = password;
            this.Env = env;
            this.IsDefault = bDefault;
            this.Origin = origin;
        }

        /// <summary>
        /// Only LoginSofa user data fills the fields. For null or another login type the
        /// constructor returns early and every property keeps its default. A filled login is marked
        /// as default with Registry origin.
        /// </summary>
        public AppLoginSofa(CurrentUserData registryLogin, String alias, ServiceEnvironment env = ServiceEnvironment.Prod) : base((String)null)
        {
            if (registryLogin == null || registryLogin.Type != CurrentUserData.LoginType.LoginSofa)
            {
                return;
            }

            this.Alias = String.IsNullOrEmpty(alias) ? registryLogin.UserName : alias;
            this.Username = registryLogin.UserName;
            this.Password = registryLogin.Password;
            this.Env = env;
            this.IsDefault = true;
            this.Origin = AppLogin.eOrigin.Registry;
        }

        /// <summary>
        /// Returns the constructed object even when el is null.
        /// </summary>
        public static AppLoginSofa Parse(XmlElement el, LoginEncryptionMode encryptionMode)
        {
            AppLoginSofa login = new AppLoginSofa(el, encryptionMode);

            return login;
        }

        /// <summary>
        /// The result depends on the registry debug environment, not on any instance's Env. The
        /// template's {0} gets an empty string for production and the lowercased environment name
        /// otherwise.
        /// </summary>
        public static String GetAccInfoUrl()
        {
            String accInfoUrl = Constants.Http.URL_ACCOUNT_INFO;

            String lanleraEnvDir = String.Empty;
            if (!RegistrySettings.Debug.UserEnv_IsPROD())
            {
                lanleraEnvDir = RegistrySettings.Debug.UserEnv.ToString().ToLower();
            }

            accInfoUrl = string.Format(accInfoUrl, lanleraEnvDir);

            return accInfoUrl;
        }

        //Method must be only for ListView functionality !!
        private String GetEnvStringWithSpace()
        {
            // Prod adds nothing to the type column. Any other value appends a space and the enum
            // name in parentheses.
            if (Env == ServiceEnvironment.Prod)
            {
                return String.Empty;
            }

            return String.Format(" ({0})", Env);
        }

        public override bool EqualsToUserData(CurrentUserData userData)
        {
            if (userData == null)
            {
                return false;
            }

            // Two nulls match. Otherwise both the user name and the password are compared ignoring
            // case, so values differing only in letter case count as equal.
            bool result = ((userData.UserName == null && this.Username == null) || (userData.UserName != null && userData.UserName.EqualsIgnoreCase(this.Username)))
                          && ((userData.Password == null && this.Password == null) || (this.Password != null && this.Password.EqualsIgnoreCase(userData.Password)));
            return result;
        }

        /// <summary>
        /// Null, empty or whitespace arguments keep the current value, so this cannot clear a
        /// field. Env, IsDefault and Origin are not touched.
        /// </summary>
        public void Change(String newAlias, String newUsername, String newPassword)
        {
            if (!String.IsNullOrWhiteSpace(newAlias))
            {
                this.Alias = newAlias;
            }
            if (!String.IsNullOrWhiteSpace(newUsername))
            {
                this.Username = newUsername;
            }
            if (!String.IsNullOrWhiteSpace(newPassword))
            {
                this.Password = newPassword;
            }
        }

        public override XmlElement ToXml(ref XmlDocument doc, LoginEncryptionMode desiredEncryptionMode)
        {
            XmlElement el = base.BuildBaseXML(ref doc, StoredLoginManager.StoredLoginType.SL_SOFA, desiredEncryptionMode);
            if (el != null)
            {
                // Prod is stored as the absence of an env element. On reload, Env then stays at
                // its type default.
                if (this.Env != ServiceEnvironment.Prod)
                {
                    XmlElement elEnv = doc.CreateElement(KEY_XML_ODETA_ENV);
                    XmlNode xmlNodeContentEnv = elEnv.AppendChild(doc.CreateTextNode(this.Env.ToString()));
                    XmlNode xmlNodeElEnv = el.AppendChild(elEnv);
                }
            }

            return el;
        }

        public override ListViewItem ToListViewItem(object tag)
        {
            // The columns are alias, type label with environment suffix, user name (empty when
            // null) and support URL. The font style comes from the base class.
            ListViewItem itm = new ListViewItem(new string[] {
                Alias,
                Resources.Login_Type_Sofa + GetEnvStringWithSpace(),
                Util.StringOrEmpty(Username),
                Constants.URL.SUPPORT
            });
            itm.Font = new Font(itm.Font, this.GetFontStyle());
            itm.Tag = tag;

            return itm;
        }
    }
}
