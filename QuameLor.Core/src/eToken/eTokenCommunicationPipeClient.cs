/*
 * Sends eToken commands over the communication pipe. Both import methods follow one path:
 * SerializeLoginTypeScopedInfo turns the login into a single Params XML element,
 * eTokenPipeServer.EncryptedParam.Encrypt encrypts it, and Send delivers a four-field
 * ';'-separated line led by an eToken_Info token. A null login still sends the line, with empty
 * cipher and data fields, while a serialization or encryption failure sends nothing and only logs.
 * Open and the three status notifications send a bare token.
 */
using System;
using System.IO;

using System.Web;
using System.Xml;
using QuameLor.Core.Login;
using QuameLor.Core.Logging;
using QuameLor.Core.Pipes;
using static QuameLor.Core.Logging.Logger;

namespace QuameLor.Core.eToken
{
    public class eTokenCommunicationPipeClient : PipeClient
    {
        public delegate void OnSwitchUserResultHandler(eTokenCommunicationPipeClient sender, bool result);

        /// <summary>
        /// The parameterless form uses Util's communication pipe name; pass a pipe ID to choose the
        /// pipe explicitly.
        /// </summary>
        public eTokenCommunicationPipeClient() :
            this(Util.GetCommunicationPipeName())
        { }
        public eTokenCommunicationPipeClient(string pipeId) :
            base(pipeId)
        {
        }


        public event OnSwitchUserResultHandler OnSwitchUserResult;


        /// <summary>
        /// Returns String.Empty for a null login, otherwise one attribute-only element such as
        /// &lt;Params ID=".." Type=".." Alias=".." Username=".." Password=".."
        /// IsDefault="True"/&gt;.
        /// </summary>
        private string SerializeLoginTypeScopedInfo(AppLogin login)
        {
            string params_ = String.Empty;
            if (null != login)
            {
                XmlDocument xmlDocument = new XmlDocument();
                XmlElement paramsNode = xmlDocument.CreateElement("Params");
                // Values are HTML-encoded before SetAttribute and XML-escaped again on save, so a
                // reader that parses the XML still sees HTML-encoded text: & in a password arrives
                // as &amp;. Null strings become empty through Util.StringOrEmpty.
                paramsNode.SetAttribute("ID", HttpUtility.HtmlEncode(Util.StringOrEmpty(login.ID)));
                paramsNode.SetAttribute("Type", HttpUtility.HtmlEncode(login.TypeString));
                paramsNode.SetAttribute("Alias", HttpUtility.HtmlEncode(Util.StringOrEmpty(login.Alias)));
                paramsNode.SetAttribute("Username", HttpUtility.HtmlEncode(Util.StringOrEmpty(login.Username)));
                paramsNode.SetAttribute("Password", HttpUtility.HtmlEncode(Util.StringOrEmpty(login.Password)));
                // LoginUrl is added only for AppLoginCompany logins, so the attribute set varies
                // by login type.
                if (login is AppLoginCompany loginCompany)
                {
                    paramsNode.SetAttribute("LoginUrl", HttpUtility.HtmlEncode(Util.StringOrEmpty(loginCompany.URL)));
                }
                // IsDefault is written as "True" or "False" and, unlike the other attributes, is
                // not HTML-encoded.
                paramsNode.SetAttribute("IsDefault", login.IsDefault ? bool.TrueString : bool.FalseString);
                XmlNode paramsNodeInserted = xmlDocument.AppendChild(paramsNode);
                using (StringWriter sw = new StringWriter())
                {
                    // OmitXmlDeclaration leaves just the element with no <?xml?> header; disposing
                    // the XmlWriter before sw.ToString flushes it, otherwise the string could be
                    // incomplete.
                    using (XmlWriter xmlWriter = XmlWriter.Create(sw, new XmlWriterSettings() { OmitXmlDeclaration = true }))
                    {
                        xmlDocument.Save(xmlWriter);
                    }
                    params_ = sw.ToString();
                }
            }
            return params_;
        }


        /// <summary>
        /// Without a login, only the token and the listener ID are sent. With one, it sends
        /// token;cipherVersion;base64;listenerID. Exceptions are logged, not thrown.
        /// </summary>
        public void SendImportCommand(AppLogin login, string responseListenerID)
        {
            Log("+++ SendImportCommand +++", Verbosity.DEFAULT);
            // Indent is undone by Unindent in finally, so log indentation is restored on early
            // returns and on exceptions.
            Indent();
            try
            {
                string loginTypeScopedInfo;
                if (login != null)
                {
                    loginTypeScopedInfo = SerializeLoginTypeScopedInfo(login);
                    if (string.IsNullOrEmpty(loginTypeScopedInfo))
                    {
                        Log("Login metadata is NULL or empty string, no import command will be sent.", Verbosity.DEFAULT);
                        return;
                    }
                    // Encrypt reports its result code through pipeResultCode; a null result or
                    // empty base64 counts as failure and stops the command, with the code logged.
                    eTokenPipeServer.EncryptedParam encryptedData = eTokenPipeServer.EncryptedParam.Encrypt(loginTypeScopedInfo, out RetCodes pipeResultCode);
                    if (string.IsNullOrEmpty(encryptedData?.EncryptedDataInBase64))
                    {
                        Log(string.Format("Login data encryption has failed ({0}) no import command will be sent.", pipeResultCode), Verbosity.DEFAULT);
                        return;
                    }
                    // Fields: token;cipherVersion;base64;listenerID. Base64 text has no ';', so
                    // the data field cannot break the split; a null listener ID becomes empty.
                    string responseReceived = Send(string.Format("{0};{1};{2};{3}", eToken_Info.Import, encryptedData.CipherVersion, encryptedData.EncryptedDataInBase64, Util.StringOrEmpty(responseListenerID)), false, CONNECTION_TIMEOUT);
                }
                else
                {
                    // Three ';' keep the four-field layout, leaving cipher version and data empty.
                    string responseReceived = Send(eToken_Info.Import + ";;;" + Util.StringOrEmpty(responseListenerID), false, CONNECTION_TIMEOUT);
                }
            }
            catch (Exception ex)
            {
                Log(String.Format(Constants.PipeAccessException, ex), Verbosity.DEFAULT);
            }
            finally
            {
                Unindent();
                Log("---SendImportCommand---", Verbosity.DEFAULT);
            }

        }

        /// <summary>
        /// Identical flow to SendImportCommand except for the eToken_Info.ImportAndDisplay token;
        /// keep both in step when the command layout changes.
        /// </summary>
        public void SendImportAndDisplayCommand(AppLogin login, string responseListenerID)
        {
            Log("+++ SendImportAndDisplayCommand +++", Verbosity.DEFAULT);
            Indent();
            try
            {
                string loginTypeScopedInfo;
                if (login != null)
                {
                    loginTypeScopedInfo = SerializeLoginTypeScopedInfo(login);
                    if (string.IsNullOrEmpty(loginTypeScopedInfo))
                    {
                        Log("Login metadata is NULL or empty string, no import command will be sent.", Verbosity.DEFAULT);
                        return;
                    }
                    eTokenPipeServer.EncryptedParam encryptedData = eTokenPipeServer.EncryptedParam.Encrypt(loginTypeScopedInfo, out RetCodes pipeResultCode);
                    if (string.IsNullOrEmpty(encryptedData?.EncryptedDataInBase64))
                    {
                        Log(string.Format("Login data encryption has failed ({0}) no import command will be sent.", pipeResultCode), Verbosity.DEFAULT);
                        return;
                    }
                    string responseReceived = Send(string.Format("{0};{1};{2};{3}", eToken_Info.ImportAndDisplay, encryptedData.CipherVersion, encryptedData.EncryptedDataInBase64, Util.StringOrEmpty(responseListenerID)), false, CONNECTION_TIMEOUT);
                }
                else
                {
                    string responseReceived = Send(eToken_Info.ImportAndDisplay + ";;;" + Util.StringOrEmpty(responseListenerID), false, CONNECTION_TIMEOUT);
                }
            }
            catch (Exception ex)
            {
                Log(String.Format(Constants.PipeAccessException, ex), Verbosity.DEFAULT);
            }
            finally
            {
                Unindent();
                Log("---SendImportAndDisplayCommand---", Verbosity.DEFAULT);
            }
        }

        public void SendOpenCommand()
        {
            try
            {
                // Uses a fixed timeout of 1500 instead of CONNECTION_TIMEOUT, and the reply is
                // discarded; a failure here is only logged.
                _ = Send(eToken_Info.Open, false, 1500);
            }
            catch (Exception ex)
            {
                Log(String.Format("There was an error opening master key in eToken subsystem application ({0})", ex), Verbosity.DEFAULT);
            }
        }

        /// <summary>
        /// Unlike the import and Open methods, these three notifications have no try/catch, so any
        /// exception from Send reaches the caller.
        /// </summary>
        public void SendImportSuccessfulMessage()
        {
            string response = Send(eToken_Info.ImportSuccessful, false, CONNECTION_TIMEOUT);
        }

        public void SendLoginFailedMessage()
        {
            string response = Send(eToken_Info.LoginFailed, false, CONNECTION_TIMEOUT);
        }

        public void SendLoginSuccessfulMessage()
        {
            string response = Send(eToken_Info.LoginSuccessful, false, CONNECTION_TIMEOUT);
        }
    }
}
