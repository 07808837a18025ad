/*
 * Runs a named-pipe server that turns each text message from a client into a typed eToken command
 * and hands it to whoever subscribes to OnCommandReceived. The constructor hooks Listen onto the
 * base PipeServer's raw message event. For each message, Listen finds the command token at its
 * start, splits the rest on ';', and checks and decrypts the fields. It also parses any login XML
 * through ParseLoginXML before awaiting the subscriber, whose string becomes the reply. Malformed
 * input yields PIPE_BAD_PARAM and unmatched messages yield PIPE_UNKNOWN_CMD. EncryptedParam pairs
 * a cipher version number with AES data, the same two fields Handshake and Import messages carry.
 */
using QuameLor.Core.Login;
using QuameLor.Core.Pipes;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Xml;
using QuameLor.Core.Logging;

namespace QuameLor.Core.eToken
{
    /// <summary>
    /// Pipe server whose pipe name comes from its server type unless a pipe id is given, and which
    /// raises a typed command event in place of the base class's raw string event.
    /// </summary>
    public class eTokenPipeServer : PipeServer
    {
        /// <summary>
        /// Hides the base delegate type. Handlers get the parsed command, its data object (null, an
        /// AppLogin, a properties object, a list or a string depending on the command) and the
        /// client's process id, and return the reply text.
        /// </summary>
        public new delegate Task<string> CommandReceivedHandler(eTokenPipeServer sender, eTokenCommand command, object data, uint clientProcessId);
        /// <summary>
        /// TrayIcon has the same underlying value as HandShake, so PipeTypeToName gives both the
        /// handshake pipe name.
        /// </summary>
        public enum eTokenPipeServerType { Communication, ConnectionCheck, HandShake, TrayIcon = HandShake }

        /// <summary>
        /// Takes the pipe name from the server type, so servers of one type built this way share
        /// one pipe name.
        /// </summary>
        public eTokenPipeServer(eTokenPipeServerType type) : this(type, PipeTypeToName(type)) { }

        public eTokenPipeServer(eTokenPipeServerType type, string pipeId) : base(pipeId, type.ToString())
        {
            ServerType = type;
            // Every raw message the base server receives now goes through Listen, which does all
            // parsing before OnCommandReceived is raised.
            base.OnCommandReceived += Listen;
        }

        public event CommandReceivedHandler OnCommandReceived;
        public eTokenPipeServerType ServerType { get; private set; }

        /// <summary>
        /// Maps a server type to its pipe name. Communication, and any value not named in the
        /// switch, falls to the communication pipe name.
        /// </summary>
        private static string PipeTypeToName(eTokenPipeServerType type)
        {
            switch (type)
            {
                case eTokenPipeServerType.HandShake: return Util.GetHandshakePipeName();
                case eTokenPipeServerType.ConnectionCheck: return Util.GetConnectionCheckPipeName();
                default: return Util.GetCommunicationPipeName();
            }
        }
        /// <summary>
        /// Fields of a message are split on ';', so no field can itself contain a ';'.
        /// </summary>
        internal static readonly char[] PIPE_MSG_CONTENT_SEPARATOR = new[] { ';' };

        // Command tokens: a message starts with one of them (eToken_Info holds the wire strings).
        public const string PIPE_PROTOCOL_HANDSHAKE = eToken_Info.Handshake;
        public const string PIPE_PROTOCOL_ISCONNECTED = eToken_Info.IsConnected;
        public const string PIPE_PROTOCOL_IMPORT_SINGLE = eToken_Info.Import;
        public const string PIPE_PROTOCOL_IMPORT_SINGLE_AND_DISPLAY = eToken_Info.ImportAndDisplay;
        public const string PIPE_PROTOCOL_IMPORT_SUCCESSFUL = eToken_Info.ImportSuccessful;
        public const string PIPE_PROTOCOL_LOGIN = eToken_Info.Login;
        public const string PIPE_PROTOCOL_LOGIN_EX = eToken_Info.LoginEx;
        public const string PIPE_PROTOCOL_LOGIN_FAILED = eToken_Info.LoginFailed;
        public const string PIPE_PROTOCOL_LOGIN_SUCCESSFUL = eToken_Info.LoginSuccessful;
        public const string PIPE_PROTOCOL_LOGOUT = eToken_Info.Logout;
        public const string PIPE_PROTOCOL_GET_VERSION = eToken_Info.GetVersion;
        public const string PIPE_PROTOCOL_ADD_LOGIN = eToken_Info.AddLogin;
        public const string PIPE_PROTOCOL_UPDATE_LOGIN = eToken_Info.UpdateLogin;
        public const string PIPE_PROTOCOL_REMOVE_LOGIN = eToken_Info.RemoveLogin;
        public const string PIPE_PROTOCOL_SWITCH_USER = eToken_Info.SwitchUser;
        public const string PIPE_PROTOCOL_LOGIN_EXISTS = eToken_Info.HasLogin;
        public const string PIPE_PROTOCOL_GET_LOGIN_ID_INTERSECTION = eToken_Info.GetLoginIDIntersection;
        public const string PIPE_LOAD_PIN_CACHE = eToken_Info.LoadPinCache;
        public const string PIPE_SAVE_PIN_CACHE = eToken_Info.SavePinCache;
        public const string PIPE_MSG_CONNECT = eToken_Info.Open;

        /// <summary>
        /// The field that must follow the command token of LoginEx, LoadPinCache and
        /// SavePinCache, marking where the command's data begins.
        /// </summary>
        public const string PIPE_DELIM = "|";

        /// <summary>
        /// Replies: a message the server can't take, and a command it doesn't know. They are the
        /// base server's failure strings, so PipeServer.IsFailure recognises them.
        /// </summary>
        public const string PIPE_BAD_PARAM = ResponseStrings.ERROR;
        public const string PIPE_UNKNOWN_CMD = ResponseStrings.UNSUPPORTED;

        /// <summary>
        /// Parses one message and awaits the matching handler. The tests run in order and the first
        /// token that matches wins, so the position of a branch decides which command a message is
        /// taken for. Some commands use StartsWith and take parameters; others use Equals and match
        /// only the bare token. Any exception, whether from parsing or from the handler, is logged
        /// and answered with PIPE_BAD_PARAM.
        /// </summary>
        private async Task<string> Listen(string pipeMessage, uint clientProcessId)
        {
            // An empty message, or a server with no subscriber, gets an empty reply without any
            // parsing.
            if (string.IsNullOrEmpty(pipeMessage) || OnCommandReceived == null)
            {
                return string.Empty;
            }

            try
            {
                if (pipeMessage.StartsWith(PIPE_PROTOCOL_HANDSHAKE))
                {
                    // Expects "token;cipherVersion;encryptedJson". Any fields after the third are
                    // ignored, and fewer than three give PIPE_BAD_PARAM.
                    var commandArr = pipeMessage.Split(PIPE_MSG_CONTENT_SEPARATOR);
                    if (commandArr.Length >= 3)
                    {
                        try
                        {
                            // Decryption must report OK; any other code is answered as a bad
                            // parameter before the JSON is touched.
                            var decText = EncryptedParam.Decrypt(commandArr[1], commandArr[2], out RetCodes retErrorCode);
                            if (retErrorCode != RetCodes.OK)
                            {
                                return PIPE_BAD_PARAM;
                            }
                            var data = JsonConvert.DeserializeObject<eTokenHandshakeRequest>(decText);
                            return await OnCommandReceived(this, eTokenCommand.Handshake, data, clientProcessId);
                        }
                        catch (Exception) { }
                    }
                    return PIPE_BAD_PARAM;
                }
                else if (pipeMessage.StartsWith(PIPE_PROTOCOL_ISCONNECTED))
                {
                    // The login-data option stays None when the second field is absent or names no
                    // defined value.
                    var loginData = eTokenConnectionCheckPipeClient.LoginData.None;

                    string[] splitCommand = pipeMessage.Split(PIPE_MSG_CONTENT_SEPARATOR);
                    if (splitCommand.Length > 1)
                    {
                        // A failed parse leaves loginDataInt at 0, which then goes through the
                        // same IsDefined check as any other number. For example, "IsConnected;2"
                        // is used as value 2 only if 2 is defined in LoginData.
                        int.TryParse(splitCommand[1], out int loginDataInt);
                        if (Enum.IsDefined(typeof(eTokenConnectionCheckPipeClient.LoginData), loginDataInt))
                        {
                            loginData = (eTokenConnectionCheckPipeClient.LoginData)loginDataInt;
                        }
                    }

                    return await OnCommandReceived(this, eTokenCommand.IsConnected, loginData, clientProcessId);
                }
                else if (pipeMessage.StartsWith(PIPE_PROTOCOL_IMPORT_SINGLE))
                {
                    // The encrypted login is optional. When the third field is missing or empty,
                    // decText stays null, ParseLoginXML returns null, and the handler gets
                    // properties with a null login.
                    string decText = null;
                    string[] commandArr = pipeMessage.Split(PIPE_MSG_CONTENT_SEPARATOR);
                    string encVersion = commandArr.Length >= 2 ? commandArr[1] : null;
                    string encData = commandArr.Length >= 3 ? commandArr[2] : null;
                    if (!string.IsNullOrEmpty(encData))
                    {
                        // The decryption error code is discarded; only a null result counts as
                        // failure here.
                        decText = EncryptedParam.Decrypt(encVersion, encData, out var _);
                        if (decText == null)
                        {
                            return PIPE_BAD_PARAM;
                        }
                    }

                    // An optional fourth field names who should get the reply.
                    var responseReceiverId = (commandArr.Length >= 4 ? commandArr[3] : null);
                    var login = ParseLoginXML(decText, true);
                    var cmdProps = new eTokenImportCommandProperties(login, responseReceiverId);
                    var retWithUrl = await OnCommandReceived(this, eTokenCommand.Import, cmdProps, clientProcessId);

                    // The receiver id is read after the handler has run. The handler's reply is
                    // returned only when an id is present; otherwise the client gets null.
                    if (string.IsNullOrWhiteSpace(cmdProps.ResponseReceiverId))
                    {
                        return null;
                    }
                    else
                    {
                        return retWithUrl;
                    }
                }
                else if (pipeMessage.StartsWith(PIPE_PROTOCOL_IMPORT_SINGLE_AND_DISPLAY))
                {
                    // Same field layout and checks as the Import branch:
                    // "token;cipherVersion;encryptedXml;receiverId", with the last three optional.
                    string decText = null;
                    string[] commandArr = pipeMessage.Split(PIPE_MSG_CONTENT_SEPARATOR);
                    string encVersion = commandArr.Length >= 2 ? commandArr[1] : null;
                    string encData = commandArr.Length >= 3 ? commandArr[2] : null;
                    if (!string.IsNullOrEmpty(encData))
                    {
                        decText = EncryptedParam.Decrypt(encVersion, encData, out var _);
                        if (decText == null)
                        {
                            return PIPE_BAD_PARAM;
                        }
                    }

                    // Optional fourth field naming who should get the reply.
                    var responseReceiverId = (commandArr.Length >= 4 ? commandArr[3] : null);
                    var login = ParseLoginXML(decText, true);
                    var cmdProps = new eTokenImportCommandProperties(login, responseReceiverId);
                    var retWithUrl = await OnCommandReceived(this, eTokenCommand.ImportAndDisplay, cmdProps, clientProcessId);

                    // As with Import, a blank receiver id after the handler means the handler's
                    // reply is dropped and null is returned.
                    if (string.IsNullOrWhiteSpace(cmdProps.ResponseReceiverId))
                    {
                        return null;
                    }
                    else
                    {
                        return retWithUrl;
                    }
                }
                else if (pipeMessage.Equals(PIPE_PROTOCOL_IMPORT_SUCCESSFUL))
                {
                    return await OnCommandReceived(this, eTokenCommand.ImportSuccessful, null, clientProcessId);
                }
                else if (pipeMessage.StartsWith(PIPE_PROTOCOL_LOGIN))
                {
                    // Splits without RemoveEmptyEntries, so empty fields keep their positions. For
                    // example, "Login;;1234" gives a null login, because empty XML parses to null,
                    // and the PIN "1234".
                    string[] commandArr = pipeMessage.Split(PIPE_MSG_CONTENT_SEPARATOR);
                    // The login XML travels unencrypted in the second field.
                    var login = commandArr.Length >= 2 ? ParseLoginXML(commandArr[1]) : null;
                    var pin = commandArr.Length >= 3 ? commandArr[2] : null;
                    var loginData = new eTokenLogInCommandProperties(login, pin);
                    return await OnCommandReceived(this, eTokenCommand.LogIn, loginData, clientProcessId);
                }
                else if (pipeMessage.StartsWith(PIPE_PROTOCOL_LOGIN_EX))
                {
                    // Empty fields are dropped, so the second remaining field must be exactly "|".
                    // Everything after it is handed to LoginExData starting at index 2.
                    string[] commandArr = pipeMessage.Split(PIPE_MSG_CONTENT_SEPARATOR, StringSplitOptions.RemoveEmptyEntries);
                    var restOfCommand = commandArr.Length >= 2 ? commandArr[1] : null;
                    if (!PIPE_DELIM.Equals(restOfCommand))
                    {
                        return PIPE_BAD_PARAM;
                    }

                    LoginExData loginData = null;
                    // With nothing after the "|", the handler receives null data.
                    if (commandArr.Length > 2)
                    {
                        loginData = new LoginExData(commandArr, 2);
                    }
                    return await OnCommandReceived(this, eTokenCommand.LogInEx, loginData, clientProcessId);
                }
                else if (pipeMessage.Equals(PIPE_PROTOCOL_LOGIN_FAILED))
                {
                    // Exact match: a LoginFailed token followed by anything else is not treated as
                    // this command.
                    return await OnCommandReceived(this, eTokenCommand.LoginFailed, null, clientProcessId);
                }
                else if (pipeMessage.Equals(PIPE_PROTOCOL_LOGIN_SUCCESSFUL))
                {
                    return await OnCommandReceived(this, eTokenCommand.LoginSuccessful, null, clientProcessId);
                }
                else if (pipeMessage.Equals(PIPE_PROTOCOL_LOGOUT))
                {
                    return await OnCommandReceived(this, eTokenCommand.LogOut, null, clientProcessId);
                }
                else if (pipeMessage.Equals(PIPE_PROTOCOL_GET_VERSION))
                {
                    return await OnCommandReceived(this, eTokenCommand.GetVersion, null, clientProcessId);
                }
                else if (pipeMessage.StartsWith(PIPE_PROTOCOL_ADD_LOGIN))
                {
                    // Expects "token;cipherVersion;encryptedXml". Because empty fields are
                    // removed, "AddLogin;;3;data" still reads 3 as the version.
                    string[] splitCommand = pipeMessage.Split(PIPE_MSG_CONTENT_SEPARATOR, StringSplitOptions.RemoveEmptyEntries);
                    var encVersion = splitCommand.Length >= 2 ? splitCommand[1] : null;
                    var encData = splitCommand.Length >= 3 ? splitCommand[2] : null;
                    if (string.IsNullOrEmpty(encVersion) || string.IsNullOrEmpty(encData))
                    {
                        return PIPE_BAD_PARAM;
                    }

                    // The version must be a positive integer; 0, negatives and non-numbers are
                    // rejected.
                    bool parseSuccess = int.TryParse(encVersion, out int cipherType);
                    if (!parseSuccess || cipherType <= 0)
                    {
                        return PIPE_BAD_PARAM;
                    }

                    // A version with no known key is rejected rather than decrypted with a missing
                    // key.
                    byte[] encryptKey = Util.GetKeyForVersion(cipherType);
                    if (encryptKey == null)
                    {
                        return PIPE_BAD_PARAM;
                    }

                    string loginXmlResult;
                    RetCodes errorCode;
                    // The decryption error code is not checked; an empty or null result alone
                    // marks failure.
                    loginXmlResult = Util.DecryptAESToString((CompoundString)encData, encryptKey, false, out errorCode);
                    if (string.IsNullOrEmpty(loginXmlResult))
                    {
                        return PIPE_BAD_PARAM;
                    }
                    // Logs only that data arrived, never the login contents.
                    Logger.DebugLog("AddLogin: login data received");

                    var login = ParseLoginXML(loginXmlResult);
                    return await OnCommandReceived(this, eTokenCommand.AddLogin, login, clientProcessId);
                }
                else if (pipeMessage.StartsWith(PIPE_PROTOCOL_UPDATE_LOGIN))
                {
                    // Same layout and checks as AddLogin, but decrypts with the flag set to true.
                    string[] splitCommand = pipeMessage.Split(PIPE_MSG_CONTENT_SEPARATOR, StringSplitOptions.RemoveEmptyEntries);
                    var encVersion = splitCommand.Length >= 2 ? splitCommand[1] : null;
                    var encData = splitCommand.Length >= 3 ? splitCommand[2] : null;
                    if (string.IsNullOrEmpty(encVersion) || string.IsNullOrEmpty(encData))
                    {
                        return PIPE_BAD_PARAM;
                    }

                    bool parseSuccess = int.TryParse(encVersion, out int cipherType);
                    if (!parseSuccess || cipherType <= 0)
                    {
                        return PIPE_BAD_PARAM;
                    }

                    byte[] encryptKey = Util.GetKeyForVersion(cipherType);
                    if (encryptKey == null)
                    {
                        return PIPE_BAD_PARAM;
                    }

                    // errorCode goes unread; an empty result is the failure signal.
                    string loginXmlResult = Util.DecryptAESToString((CompoundString)encData, encryptKey, true, out var errorCode);
                    if (string.IsNullOrEmpty(loginXmlResult))
                    {
                        return PIPE_BAD_PARAM;
                    }

                    Logger.DebugLog("UpdateLogin: login data received");

                    var login = ParseLoginXML(loginXmlResult);
                    return await OnCommandReceived(this, eTokenCommand.UpdateLogin, login, clientProcessId);
                }
                else if (pipeMessage.StartsWith(PIPE_PROTOCOL_REMOVE_LOGIN))
                {
                    // Same layout, version check and key lookup as UpdateLogin, with the flag set
                    // to true.
                    string[] splitCommand = pipeMessage.Split(PIPE_MSG_CONTENT_SEPARATOR, StringSplitOptions.RemoveEmptyEntries);
                    var encVersion = splitCommand.Length >= 2 ? splitCommand[1] : null;
                    var encData = splitCommand.Length >= 3 ? splitCommand[2] : null;
                    if (string.IsNullOrEmpty(encVersion) || string.IsNullOrEmpty(encData))
                    {
                        return PIPE_BAD_PARAM;
                    }

                    bool parseSuccess = int.TryParse(encVersion, out int cipherType);
                    if (!parseSuccess || cipherType <= 0)
                    {
                        return PIPE_BAD_PARAM;
                    }

                    byte[] encryptKey = Util.GetKeyForVersion(cipherType);
                    if (encryptKey == null)
                    {
                        return PIPE_BAD_PARAM;
                    }

                    string loginXmlResult = Util.DecryptAESToString((CompoundString)encData, encryptKey, true, out var errorCode);
                    if (string.IsNullOrEmpty(loginXmlResult))
                    {
                        return PIPE_BAD_PARAM;
                    }

                    Logger.DebugLog("RemoveLogin: login data received");

                    var login = ParseLoginXML(loginXmlResult);
                    return await OnCommandReceived(this, eTokenCommand.RemoveLogin, login, clientProcessId);
                }
                else if (pipeMessage.StartsWith(PIPE_PROTOCOL_SWITCH_USER))
                {
                    // Same layout and checks as UpdateLogin.
                    string[] splitCommand = pipeMessage.Split(PIPE_MSG_CONTENT_SEPARATOR, StringSplitOptions.RemoveEmptyEntries);
                    var encVersion = splitCommand.Length >= 2 ? splitCommand[1] : null;
                    var encData = splitCommand.Length >= 3 ? splitCommand[2] : null;

                    if (string.IsNullOrEmpty(encVersion) || string.IsNullOrEmpty(encData))
                    {
                        return PIPE_BAD_PARAM;
                    }

                    bool parseSuccess = int.TryParse(encVersion, out int cipherType);
                    if (!parseSuccess || cipherType <= 0)
                    {
                        return PIPE_BAD_PARAM;
                    }

                    byte[] encryptKey = Util.GetKeyForVersion(cipherType);
                    if (encryptKey == null)
                    {
                        return PIPE_BAD_PARAM;
                    }

                    string loginXmlResult = Util.DecryptAESToString((CompoundString)encData, encryptKey, true, out var errorCode);
                    if (string.IsNullOrEmpty(loginXmlResult))
                    {
                        return PIPE_BAD_PARAM;
                    }

                    // Passes false, so a login without an alias keeps an empty alias instead of
                    // taking the username.
                    var login = ParseLoginXML(loginXmlResult, false);
                    return await OnCommandReceived(this, eTokenCommand.SwitchUser, login, clientProcessId);
                }
                else if (pipeMessage.StartsWith(PIPE_PROTOCOL_LOGIN_EXISTS))
                {
                    // Same layout and checks as AddLogin, with the decryption flag false.
                    string[] splitCommand = pipeMessage.Split(PIPE_MSG_CONTENT_SEPARATOR, StringSplitOptions.RemoveEmptyEntries);
                    var encVersion = splitCommand.Length >= 2 ? splitCommand[1] : null;
                    var encData = splitCommand.Length >= 3 ? splitCommand[2] : null;
                    if (string.IsNullOrEmpty(encVersion) || string.IsNullOrEmpty(encData))
                    {
                        return PIPE_BAD_PARAM;
                    }

                    bool parseSuccess = int.TryParse(encVersion, out int cipherType);
                    if (!parseSuccess || cipherType <= 0)
                    {
                        return PIPE_BAD_PARAM;
                    }

                    byte[] encryptKey = Util.GetKeyForVersion(cipherType);
                    if (encryptKey == null)
                    {
                        return PIPE_BAD_PARAM;
                    }

                    string loginXmlResult;
                    RetCodes errorCode;
                    loginXmlResult = Util.DecryptAESToString((CompoundString)encData, encryptKey, false, out errorCode);
                    if (string.IsNullOrEmpty(loginXmlResult))
                    {
                        return PIPE_BAD_PARAM;
                    }
                    Logger.DebugLog("LoginExists: login data received");

                    var login = ParseLoginXML(loginXmlResult);
                    return await OnCommandReceived(this, eTokenCommand.HasLogin, login, clientProcessId);
                }
                else if (pipeMessage.StartsWith(PIPE_LOAD_PIN_CACHE))
                {
                    // The "|" field is required even though no data follows it. The handler gets
                    // null.
                    string[] splitCommand = pipeMessage.Split(PIPE_MSG_CONTENT_SEPARATOR, StringSplitOptions.RemoveEmptyEntries);
                    var restOfCommand = splitCommand.Length >= 2 ? splitCommand[1] : null;
                    if (!PIPE_DELIM.Equals(restOfCommand))
                    {
                        return PIPE_BAD_PARAM;
                    }
                    return await OnCommandReceived(this, eTokenCommand.LoadPinCache, null, clientProcessId);
                }
                else if (pipeMessage.StartsWith(PIPE_SAVE_PIN_CACHE))
                {
                    // Requires the "|" field, like LoadPinCache. The next non-empty field, if any,
                    // reaches the handler as a raw string.
                    string[] splitCommand = pipeMessage.Split(PIPE_MSG_CONTENT_SEPARATOR, StringSplitOptions.RemoveEmptyEntries);
                    var restOfCommand = splitCommand.Length >= 2 ? splitCommand[1] : null;
                    if (!PIPE_DELIM.Equals(restOfCommand))
                    {
                        return PIPE_BAD_PARAM;
                    }
                    return await OnCommandReceived(this, eTokenCommand.SavePinCache, splitCommand.Length >= 3 ? splitCommand[2] : null, clientProcessId);
                }
                else if (pipeMessage.StartsWith(PIPE_PROTOCOL_GET_LOGIN_ID_INTERSECTION))
                {
                    string[] splitCommand = pipeMessage.Split(PIPE_MSG_CONTENT_SEPARATOR, StringSplitOptions.RemoveEmptyEntries);
                    // The second field is parsed as a JSON string list, which cannot contain ';'
                    // because of the split. A JSON error is caught by the outer handler and
                    // answered with PIPE_BAD_PARAM.
                    return splitCommand.Length > 1 ? await OnCommandReceived(this, eTokenCommand.GetLoginIDIntersection, JsonConvert.DeserializeObject<List<string>>(splitCommand[1]), clientProcessId) : PIPE_BAD_PARAM;
                }
                else if (pipeMessage.StartsWith(PIPE_MSG_CONNECT))
                {
                    // Prefix match with no parameters read; anything after the token is ignored.
                    return await OnCommandReceived(this, eTokenCommand.Open, null, clientProcessId);
                }

                // Reached only when no branch matched. The message is logged in full before the
                // unsupported reply.
                Logger.Log($"Unknown command: {Util.StringValueOrNullStr(pipeMessage)}", Logger.Verbosity.DEFAULT);
                return PIPE_UNKNOWN_CMD;
            }
            catch (Exception ex)
            {
                // Catches failures from every branch, including those thrown by the awaited
                // handler, so the client always gets a reply string.
                Logger.Log($"Critical error occurred: {ex.ToString()}", Logger.Verbosity.DEFAULT);
                return PIPE_BAD_PARAM;
            }
        }
        /// <summary>
        /// Builds an AppLogin from the first &lt;login&gt; element of the XML. Returns null when
        /// the input is null or empty, when no login element exists, or when parsing throws; a
        /// thrown error is also logged.
        /// </summary>
        private AppLogin ParseLoginXML(string loginXml, bool setAliasToUsernameIfNotSet = true)
        {
            if (!string.IsNullOrEmpty(loginXml))
            {
                try
                {
                    XmlDocument doc = new XmlDocument();
                    // With no resolver, the parser fetches no external resources that the document
                    // refers to.
                    doc.XmlResolver = null;
                    doc.LoadXml(loginXml);

                    const string ELEM_LOGIN_NAME = "login";
                    const string ATTR_LOGIN_URL = "url";
                    const string ATTR_LOGIN_USERNAME = "username";
                    const string ATTR_LOGIN_PASSWORD = "password";
                    const string ATTR_LOGIN_COMPANY_DESCRIPTION = "companyDescription";
                    const string ATTR_LOGIN_ALIAS = "alias";
                    const string ATTR_LOGIN_TYPE = "type";

                    XmlNodeList elements = doc.GetElementsByTagName(ELEM_LOGIN_NAME);
                    if (elements != null && elements.Count > 0)
                    {
                        // Only the first login element is read; any others are ignored.
                        if (elements[0] is XmlElement login)
                        {
                            AppLogin logInData = null;
                            // GetAttribute returns an empty string for a missing attribute, so
                            // every value here is a string, never null. HTML entities in the
                            // values are decoded.
                            var url = System.Web.HttpUtility.HtmlDecode(login.GetAttribute(ATTR_LOGIN_URL));
                            var username = System.Web.HttpUtility.HtmlDecode(login.GetAttribute(ATTR_LOGIN_USERNAME));
                            var password = System.Web.HttpUtility.HtmlDecode(login.GetAttribute(ATTR_LOGIN_PASSWORD));
                            var companyDescription = System.Web.HttpUtility.HtmlDecode(login.GetAttribute(ATTR_LOGIN_COMPANY_DESCRIPTION));
                            var alias = System.Web.HttpUtility.HtmlDecode(login.GetAttribute(ATTR_LOGIN_ALIAS));
                            var type = System.Web.HttpUtility.HtmlDecode(login.GetAttribute(ATTR_LOGIN_TYPE));

                            // An empty alias falls back to the username only when the caller
                            // allows it; SwitchUser does not.
                            if (string.IsNullOrEmpty(alias) && setAliasToUsernameIfNotSet)
                            {
                                alias = username;
                            }

                            // A missing or unparsable last-used attribute leaves isLastUsed false.
                            bool parseSuccess = bool.TryParse(login.GetAttribute(AppLogin.LAST_USED_XML_ATTR), out bool isLastUsed);

                            // A non-empty company description always gives a company login,
                            // whatever the type attribute says. Without one, the type decides
                            // between the Sofa and 602 logins.
                            if (string.IsNullOrEmpty(companyDescription))
                            {
                                // The type is compared case-insensitively with the enum member's
                                // name, so "sl_sofa" also selects the Sofa login. An empty type
                                // selects AppLogin602.
                                if (StoredLoginManager.StoredLoginType.SL_SOFA.ToString().Equals(type, StringComparison.OrdinalIgnoreCase))
                                {
                                    logInData = new AppLoginSofa(url, alias, username, password, AppLogin.eOrigin.NotSet, isLastUsed, ServiceEnvironment.Prod);
                                }
                                else
                                {
                                    logInData = new AppLogin602(url, alias, username, password, AppLogin.eOrigin.NotSet, isLastUsed, ServiceEnvironment.Prod);
                                }
                            }
                            else
                            {
                                logInData = new AppLoginCompany(url, alias, username, password, companyDescription, AppLogin.eOrigin.NotSet, isLastUsed);
                            }
                            return logInData;
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.Log("ParseLoginXML error: " + ex.ToString(), Logger.Verbosity.DEFAULT);
                }
            }
            return null;
        }
        /// <summary>
        /// Pairs a cipher version number with AES-encrypted data. These are the two fields that
        /// Handshake and Import messages carry as the second and third parts, which Decrypt turns
        /// back into text.
        /// </summary>
        public class EncryptedParam
        {
            private EncryptedParam(int version, string dataInBase64)
            {
                CipherVersion = version;
                EncryptedDataInBase64 = dataInBase64;
            }

            /// <summary>
            /// Picks a random cipher version and its key, then encrypts. If no key exists for the
            /// version, the data is null and errorCode stays EncryptionError; the returned object
            /// still carries the chosen version.
            /// </summary>
            public static EncryptedParam Encrypt(string data, out RetCodes errorCode)
            {
                errorCode = RetCodes.EncryptionError;
                int cipherVersion = Util.GetRandomCipherVersion(128); // AES128
                byte[] encryptKey = Util.GetKeyForVersion(cipherVersion);
                var encrypted = encryptKey != null ? Util.EncryptAESToCompoundString(data, encryptKey, false, true, out errorCode) : null;

                return new EncryptedParam(cipherVersion, encrypted);
            }

            /// <summary>
            /// magicStr is the decimal cipher version and encStr the encrypted data. Returns the
            /// plain text, or null on any failure. errorCode is InvalidParameter for an empty input
            /// and DecryptionError for a bad version or missing key. After the decryption call it
            /// holds whatever that call reports.
            /// </summary>
            public static string Decrypt(string magicStr, string encStr, out RetCodes errorCode)
            {
                errorCode = RetCodes.DecryptionError;
                if (string.IsNullOrEmpty(magicStr) || string.IsNullOrEmpty(encStr))
                {
                    errorCode = RetCodes.InvalidParameter;
                    return null;
                }

                bool parseSuccess = int.TryParse(magicStr, out int cipherType);
                if (!parseSuccess || cipherType <= 0)
                {
                    return null;
                }

                byte[] decryptKey = Util.GetKeyForVersion(cipherType);
                if (decryptKey == null)
                {
                    return null;
                }

                // An empty decrypted result is treated as failure and returned as null, not as an
                // empty string.
                string decryptResult = Util.DecryptAESToString((CompoundString)encStr, decryptKey, false, out errorCode);
                if (!string.IsNullOrEmpty(decryptResult))
                {
                    return decryptResult;
                }

                return null;
            }

            /// <summary>
            /// The version number that selects the key; it is sent as the text field before the
            /// encrypted data.
            /// </summary>
            public int CipherVersion { get; private set; }
            /// <summary>
            /// The encrypted data as produced by EncryptAESToCompoundString.
            /// </summary>
            public string EncryptedDataInBase64 { get; private set; }
        }
    }
}
