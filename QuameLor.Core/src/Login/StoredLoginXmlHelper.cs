/*
 * Converts between stored-login XML text and AppLogin objects, and decides which encryption mode
 * applies to them. ParseStoredLoginsXml loads the document and gets a mode from
 * ResolveEncryptionMode, which looks at the root attribute and the registry. It then hands that
 * single mode to each type-specific Parse method. BuildXmlDocument reads the registry in the same
 * way, writes the mode as a number on the root and lets each entry serialize itself with that
 * mode. When resaveNeeded is true, rebuilding with BuildXmlDocument replaces the XML mode with the
 * registry mode, or with ProtectedPassword if the registry has none.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using QuameLor.Core.ClassExtensions;
using QuameLor.Core.Interfaces;
using QuameLor.Core.Logging;
using Microsoft.Win32;

namespace QuameLor.Core.Login
{
    /// <summary>
    /// Simple helper that encapsulates the XML load/parse and XML build of stored logins.
    /// </summary>
    public class StoredLoginXmlHelper
    {
        /// <summary>
        /// Resolves the desired login encryption mode from XML attribute value and registry fallback.
        /// </summary>
        public static LoginEncryptionMode ResolveEncryptionMode(string encryptionModeAttributeValue, LoginEncryptionMode fallbackEncryptionMode, out bool resaveNeeded)
        {
            LoginEncryptionMode loginEncryptionMode = fallbackEncryptionMode;
            Logger.Log(String.Format("StoredLoginXmlHelper.ResolveEncryptionMode - at first, fallback mode was set to current mode: {0}", fallbackEncryptionMode), Logger.Verbosity.DEFAULT);
            Logger.Indent();

            try
            {
                // This overload of Enum.TryParse is case-sensitive. It accepts numeric strings,
                // which is how the integer written by BuildXmlDocument parses back, including
                // numbers that match no defined member. A null or empty attribute fails and goes
                // to the else branch.
                if (Enum.TryParse(encryptionModeAttributeValue, out LoginEncryptionMode encryptionModeEnum))
                {
                    loginEncryptionMode = encryptionModeEnum;
                    Logger.Log("StoredLoginXmlHelper.ResolveEncryptionMode - used encryptionMode information from XML attribute: " + loginEncryptionMode, Logger.Verbosity.DEFAULT);

                    //check if the login encryption mode is set in HKEY_LOCAL_MACHINE or HKEY_CURRENT_USER
                    string registryRoot = "HKEY_LOCAL_MACHINE";
                    string registrySubKey = @"Software\Lanlera\Signer\Settings";
                    // by default, use HKEY_LOCAL_MACHINE value
                    int regValue = (int)Util.Registry_GetValue_Safe(Util.GetCallerHKLM(), registrySubKey, -1, false);

                    if (regValue == -1)
                    {
                        // if HKEY_LOCAL_MACHINE value is not set, use HKEY_CURRENT_USER value
                        regValue = (int)Util.Registry_GetValue_Safe(Util.GetCallerHKCU(), registrySubKey, -1, false);
                        registryRoot = "HKEY_CURRENT_USER";
                    }

                    //if (it is a valid registry value and it is not -1 which stands for not-set)
                    if (Enum.IsDefined(typeof(LoginEncryptionMode), regValue))
                    {
                        Logger.Log(String.Format("StoredLoginManager.LoadFromXml - Found Registry value {0}, from SubKey: {1}", (LoginEncryptionMode)regValue, registryRoot), Logger.Verbosity.DEFAULT);

                        //if the selected login encryption mode saved in the registry differs from the one in the xml file
                        //(then is preferred and xml must be updated)
                        resaveNeeded = loginEncryptionMode != (LoginEncryptionMode)regValue;


                        if (resaveNeeded)
                        {
                            Logger.Log("StoredLoginManager.LoadFromXml - registry value differs from xml value, the xml file should be updated", Logger.Verbosity.DEFAULT);
                        }
                        else
                        {
                            Logger.Log("StoredLoginManager.LoadFromXml - registry value is the same as xml value, no changes necessary", Logger.Verbosity.DEFAULT);
                        }
                    }
                    else
                    {
                        if (regValue != -1)
                        {
                            Logger.Log(String.Format("StoredLoginManager.LoadFromXml - Looking for Registry value {0}, from SubKey: {1}, but it's not defined in LoginEncryptionMode enum ", regValue, registryRoot), Logger.Verbosity.DEFAULT);
                        }

                        // Without a usable registry value the expected mode is ProtectedPassword,
                        // the same default that BuildXmlDocument writes. A resave is therefore
                        // requested only when the XML holds some other mode.
                        resaveNeeded = loginEncryptionMode != LoginEncryptionMode.ProtectedPassword;
                        if (resaveNeeded)
                        {
                            Logger.Log("StoredLoginManager.LoadFromXml - registry value is not available, xml value differs from the default encryption: " + LoginEncryptionMode.ProtectedPassword + ". The xml file should be updated (to add information).", Logger.Verbosity.DEFAULT);
                        }
                        else
                        {
                            Logger.Log("StoredLoginManager.LoadFromXml - registry value is not available, xml value is the default encryption, no changes necessary", Logger.Verbosity.DEFAULT);
                        }
                    }
                }
                else
                {
                    Logger.Log(String.Format("StoredLoginManager.LoadFromXml - unexpected encryptionMode '{0}' in XML attribute, use current encryptionMode: {1}", Util.StringValueOrNullStr(encryptionModeAttributeValue), fallbackEncryptionMode), Logger.Verbosity.DEFAULT);
                    // An unparseable attribute means the file carries no usable mode. The fallback
                    // is used, and a resave is requested so that a mode gets written.
                    loginEncryptionMode = fallbackEncryptionMode;
                    resaveNeeded = true;
                }
            }
            catch (Exception ex)
            {
                Logger.Log(String.Format("StoredLoginManager.LoadFromXml - DtdXML.TryGetEncryptionMode - exception caught, use current encryptionMode: {0}, exception: {1}", fallbackEncryptionMode, ex), Logger.Verbosity.DEFAULT);
                // No resave after a failure. The returned mode is the XML value if it was parsed
                // before the throw, and the fallback otherwise.
                resaveNeeded = false;
            }
            finally
            {
                Logger.Unindent();
                Logger.Log(String.Format("StoredLoginManager.LoadFromXml - Determined login encryption mode: {0}", loginEncryptionMode), Logger.Verbosity.DEFAULT);
            }

            return loginEncryptionMode;
        }

        /// <summary>
        /// Parses stored-login xml text into a list of AppLogin entries.
        /// </summary>
        public static List<AppLogin> ParseStoredLoginsXml(string xml, LoginEncryptionMode fallbackEncryptionMode, out bool resaveNeeded)
        {
            Logger.Log(String.Format("StoredLoginXmlHelper.ParseStoredLoginsXml - at first, fallback mode was set to current mode: {0}", fallbackEncryptionMode), Logger.Verbosity.DEFAULT);
            Logger.Indent();

            LoginEncryptionMode loginEncryptionMode = LoginEncryptionMode.NoEncryption;
            List<AppLogin> loginList = new List<AppLogin>();
            // These per-type counters feed only the summary log. The result is the list itself.
            int cntLoadedLogins = 0;
            int cntLoadedLogins602 = 0;
            int cntLoadedLoginsCompany = 0;
            int cntLoadedLoginsSofa = 0;
            int cntLoadedLoginsMsEntra = 0;
            // Stays false for empty input or a missing root, where no mode is resolved.
            resaveNeeded = false;
            try
            {
                // Null or empty text yields an empty list. Malformed XML is not caught here, so
                // the exception from LoadXml reaches the caller after the finally block logs.
                if (String.IsNullOrEmpty(xml))
                {
                    Logger.Log("StoredLoginXmlHelper.ParseStoredLoginsXml - input xml is empty, ", Logger.Verbosity.DEFAULT);
                    return loginList;
                }

                Logger.DebugLog("StoredLoginXmlHelper.ParseStoredLoginsXml - trying to parse login xml of length " + xml.Length);
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(xml);

                // GetElementsByTagName searches the whole document at any depth. Only the first
                // match supplies the encryption attribute that is passed to ResolveEncryptionMode.
                XmlNodeList nlLogins = doc.GetElementsByTagName(Constants.XML.Elements.Login.ELEMENT_LOGINS_ROOT);
                if (nlLogins == null || nlLogins.Count <= 0)
                {
                    Logger.Log("StoredLoginXmlHelper.ParseStoredLoginsXml - XML parsing - root element for logins is missing", Logger.Verbosity.DEFAULT);
                    return loginList;
                }

                // encryption-mode and encrypted data are "saved" only in the root <logins> element
                loginEncryptionMode = ResolveEncryptionMode((nlLogins[0] as XmlElement)?.GetAttribute(Constants.XML.Attributes.ATTR_ENCRYPTION), fallbackEncryptionMode, out resaveNeeded);

                // Login elements are collected from anywhere in the document, in document order,
                // whichever root they sit under.
                nlLogins = doc.GetElementsByTagName(Constants.XML.Elements.Login.ELEMENT_LOGIN);

                foreach (XmlElement login in nlLogins)
                {
                    // The type is compared with the enum names ignoring case, so "sl_sofa" selects
                    // the Sofa parser. A missing type, or a name matching none of the four
                    // branches, skips that element.
                    string sLoginType = login.GetAttribute(Constants.XML.Attributes.ATTR_TYPE);
                    if (String.IsNullOrEmpty(sLoginType))
                    {
                        Logger.Log("StoredLoginXmlHelper.ParseStoredLoginsXml - XML parsing - login attribute - type is missing", Logger.Verbosity.DEFAULT);
                        continue;
                    }

                    // Each branch ends with continue, so an element reaches at most one parser.
                    if (sLoginType.EqualsIgnoreCase(StoredLoginManager.StoredLoginType.SL_602.ToString()))
                    {
                        AppLogin602 appLogin = AppLogin602.Parse(login, loginEncryptionMode);
                        // A null result from a parser drops the entry without counting it.
                        if (appLogin != null)
                        {
                            loginList.Add(appLogin);
                            cntLoadedLogins602++;
                            cntLoadedLogins++;
                        }
                        continue;
                    }

                    if (sLoginType.EqualsIgnoreCase(StoredLoginManager.StoredLoginType.SL_COMPANY.ToString()))
                    {
                        AppLoginCompany appLoginCompany = AppLoginCompany.Parse(login, loginEncryptionMode);
                        if (appLoginCompany != null)
                        {
                            loginList.Add(appLoginCompany);
                            cntLoadedLoginsCompany++;
                            cntLoadedLogins++;
                        }
                        continue;
                    }

                    if (sLoginType.EqualsIgnoreCase(StoredLoginManager.StoredLoginType.SL_SOFA.ToString()))
                    {
                        AppLoginSofa appLoginSofa = AppLoginSofa.Parse(login, loginEncryptionMode);
                        if (appLoginSofa != null)
                        {
                            loginList.Add(appLoginSofa);
                            cntLoadedLoginsSofa++;
                            cntLoadedLogins++;
                        }
                        continue;
                    }

                    if (sLoginType.EqualsIgnoreCase(StoredLoginManager.StoredLoginType.SL_OAUTH.ToString()))
                    {
                        AppLogin appLoginOAuth = AppLoginMSEntra.Parse(login, loginEncryptionMode);
                        if (appLoginOAuth != null)
                        {
                            loginList.Add(appLoginOAuth);
                            cntLoadedLoginsMsEntra++;
                            cntLoadedLogins++;
                        }
                        continue;
                    }

                    Logger.Log("StoredLoginXmlHelper.ParseStoredLoginsXml - unsupported login type - " + sLoginType + ", skipping to next login", Logger.Verbosity.DEFAULT);
                }

                if (cntLoadedLogins > 0)
                {
                    Logger.Log(String.Format("StoredLoginXmlHelper.ParseStoredLoginsXml - loaded {0} logins (Company={1},602={2},Sofa={3},MsEntra={4})", cntLoadedLogins, cntLoadedLoginsCompany, cntLoadedLogins602, cntLoadedLoginsSofa, cntLoadedLoginsMsEntra), Logger.Verbosity.DEFAULT);
                }
                else
                {
                    Logger.Log("StoredLoginXmlHelper.ParseStoredLoginsXml - no logins found", Logger.Verbosity.DEFAULT);
                }

                return loginList;
            }
            finally
            {
                Logger.Unindent();
                Logger.Log("StoredLoginXmlHelper.ParseStoredLoginsXml - finished", Logger.Verbosity.DEFAULT);
            }
        }

        /// <summary>
        /// Builds the XML document for a list of stored logins.
        /// </summary>
        public static XmlDocument BuildXmlDocument<T>(List<T> logins, string rootName) where T : IMyXmlConvertible
        {
            // A null list is logged as 0 entries, and a null rootName as a placeholder string.
            Logger.Log(string.Format("StoredLoginXmlHelper.BuildXmlDocument - generating XML document '{1}' for {0} entries", logins?.Count ?? 0, Util.StringValueOrNullStr(rootName)), Logger.Verbosity.DEFAULT);
            Logger.Indent();

            // This default is written unless the registry holds a defined mode. It matches what
            // ResolveEncryptionMode expects when the registry is empty.
            LoginEncryptionMode encryptionModeToSetInXml = LoginEncryptionMode.ProtectedPassword;
            try
            {
                //check if the login encryption mode is set in HKEY_LOCAL_MACHINE or HKEY_CURRENT_USER
                string registryRoot = "HKEY_LOCAL_MACHINE";
                string registrySubKey = @"Software\Lanlera\Signer\Settings";

                // by default, use HKEY_LOCAL_MACHINE value
                int regValue = (int)Util.Registry_GetValue_Safe(Constants.Registry.Keys.Machine.SIGNER, registrySubKey, -1, false);

                if (regValue == -1)
                {
                    // if HKEY_LOCAL_MACHINE value is not set, use HKEY_CURRENT_USER value
                    regValue = (int)Util.Registry_GetValue_Safe(Constants.Registry.Keys.User.SIGNER, registrySubKey, -1, false);
                    registryRoot = "HKEY_CURRENT_USER";
                }

                //if (it is a valid registry value and it is not -1 which stands for not-set)
                if (Enum.IsDefined(typeof(LoginEncryptionMode), regValue))
                {
                    Logger.Log(String.Format("StoredLoginManager.BuildXmlDocument - Found Registry value {0}, from SubKey: {1}", (LoginEncryptionMode)regValue, registryRoot), Logger.Verbosity.DEFAULT);
                    encryptionModeToSetInXml = (LoginEncryptionMode)regValue;
                }
                else
                {
                    if (regValue != -1)
                    {
                        Logger.Log(String.Format("StoredLoginManager.BuildXmlDocument - Looking for Registry value {0}, from SubKey: {1}, but it's not defined in LoginEncryptionMode enum. Keeping the default mode for building and XML: {2} ", regValue, registryRoot, LoginEncryptionMode.ProtectedPassword), Logger.Verbosity.DEFAULT);
                    }
                }

                XmlDocument doc = new XmlDocument();
                // A null rootName gives the default logins root. Any other name is not found by
                // ParseStoredLoginsXml, which looks only for the default root.
                XmlElement rootEl = doc.CreateElement(rootName ?? Constants.XML.Elements.Login.ELEMENT_LOGINS_ROOT);
                // encryption-mode is "saved" only in the root <logins> element (not in each login anymore)
                rootEl.SetAttribute(Constants.XML.Attributes.ATTR_ENCRYPTION, ((int)encryptionModeToSetInXml).ToString());

                if (logins != null)
                {
                    foreach (T e in logins)
                    {
                        // Every entry is serialized with the mode written on the root, matching
                        // ParseStoredLoginsXml, which applies that one mode to all logins. Null
                        // elements are skipped, and the rest keep list order.
                        XmlElement el = e.ToXml(ref doc, encryptionModeToSetInXml);
                        if (el != null)
                        {
                            XmlNode xmlNodeElement = rootEl.AppendChild(el);
                        }
                    }
                }

                // The root is attached after its children are added. A null or empty list still
                // produces a root that carries only the encryption attribute.
                XmlNode xmlNodeRootEl = doc.AppendChild(rootEl);

                return doc;
            }
            finally
            {
                Logger.Unindent();
                Logger.Log(string.Format("StoredLoginXmlHelper.BuildXmlDocument - finished"), Logger.Verbosity.DEFAULT);
            }
        }
    }
}
