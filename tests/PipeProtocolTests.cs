/*
 * Each test drives the eToken pipe server with a raw message string through its non-public Listen
 * method, then checks the reply and what reached OnCommandReceived. Receive builds a fresh server
 * whose handler stores the command and data in this instance's fields and answers "True".
 * Encrypted builds the "command;cipherVersion;base64" form a client sends. A reply constant
 * together with mCommand still being null shows that the server rejected the message before any
 * handler ran.
 */
using System.Collections.Generic;
using System.Reflection;
using System.Threading.Tasks;
using Newtonsoft.Json;
using QuameLor.Core;
using QuameLor.Core.eToken;
using QuameLor.Core.Login;
using Xunit;
using Server = QuameLor.Core.eToken.eTokenPipeServer;

namespace Tests
{
    /// <summary>
    /// The eToken pipe server from the message text to what its command handler gets and what the
    /// client is answered. Windows named pipes don't run under Mono, so a message goes in where the
    /// transport hands it over (the base server's request event).
    /// </summary>
    public class PipeProtocolTests
    {
        private const string LoginXml = "<login username=\"jan.novak\" password=\"secret\" url=\"https://ws.example/WS/asmx\" alias=\"Work\" />";

        /// <summary>
        /// Stays null until the handler runs; the malformed and unknown-command tests rely on that
        /// to show no dispatch happened.
        /// </summary>
        private eTokenCommand? mCommand;
        private object mData;

        static PipeProtocolTests()
        {
            Util.Initialize("Tests");
            Util.SetCallingApp(eCallingApp.eToken);
        }

        private string Receive(string message)
        {
            // A new server per call keeps handlers from piling up: CommandsCarryTheirPayload calls
            // Receive five times, and on one shared server each call would add another subscriber.
            var server = new Server(Server.eTokenPipeServerType.Communication, "tests.pipe");
            server.OnCommandReceived += (sender, command, data, pid) =>
            {
                mCommand = command;
                mData = data;
                // This "True" is what Receive returns whenever a command is dispatched, so a
                // different reply means the server answered on its own.
                return Task.FromResult(bool.TrueString);
            };
            MethodInfo transportHandOver = typeof(Server).GetMethod("Listen", BindingFlags.Instance | BindingFlags.NonPublic);
            // Result blocks until the server's reply task completes, so each assertion sees the
            // handler's effects.
            return ((Task<string>)transportHandOver.Invoke(server, new object[] { message, 1u })).Result;
        }

        /// <summary>
        /// The tail is appended after the base64 field; ";listener", for example, becomes the
        /// fourth field, read as the response receiver ID.
        /// </summary>
        private static string Encrypted(string command, string payload, string tail = "")
        {
            var param = Server.EncryptedParam.Encrypt(payload, out RetCodes retCode);
            Assert.Equal(RetCodes.OK, retCode);
            return command + ";" + param.CipherVersion + ";" + param.EncryptedDataInBase64 + tail;
        }

        [Theory]
        [InlineData(Server.PIPE_PROTOCOL_GET_VERSION, eTokenCommand.GetVersion)]
        [InlineData(Server.PIPE_PROTOCOL_LOGOUT, eTokenCommand.Logout)]
        [InlineData(Server.PIPE_MSG_CONNECT, eTokenCommand.CallOnLoadSOTokens)]
        [InlineData(Server.PIPE_LOAD_PIN_CACHE + ";" + Server.PIPE_DELIM, eTokenCommand.PinCacheInfo)]
        public void PlainCommandReachesTheHandler(string message, eTokenCommand expected)
        {
            // None of these commands carries a payload, so the handler must get null data.
            Assert.Equal(bool.TrueString, Receive(message));
            Assert.Equal(expected, mCommand);
            Assert.Null(mData);
        }

        [Fact]
        public void CommandsCarryTheirPayload()
        {
            // The "1" after the command is handed over as LoginData.defaultLogin.
            Receive(Server.PIPE_PROTOCOL_ISCONNECTED + ";1");
            Assert.Equal(eTokenCommand.StartSession, mCommand);
            Assert.Equal(eTokenConnectionCheckPipeClient.LoginData.defaultLogin, mData);

            Receive(Server.PIPE_SAVE_PIN_CACHE + ";" + Server.PIPE_DELIM + ";cachedata");
            Assert.Equal(eTokenCommand.SetSignInfo, mCommand);
            Assert.Equal("cachedata", mData);

            // Text after the delimiter is parsed as key=value, so "ALIAS=Seal" becomes a
            // LoginExData with CertAlias "Seal".
            Receive(Server.PIPE_PROTOCOL_LOGIN_EX + ";" + Server.PIPE_DELIM + ";ALIAS=Seal");
            Assert.Equal(eTokenCommand.CheckImportedData, mCommand);
            Assert.Equal("Seal", ((LoginExData)mData).CertAlias);

            // The JSON array is deserialized into a List<string> for the handler.
            Receive(Server.PIPE_PROTOCOL_GET_LOGIN_ID_INTERSECTION + ";[\"a\",\"b\"]");
            Assert.Equal(eTokenCommand.GetSignInfo, mCommand);
            Assert.Equal(new List<string> { "a", "b" }, mData);

            // This login XML is sent unencrypted, unlike the encrypted commands below, and the
            // listener still follows it as the third field.
            Receive(Server.PIPE_PROTOCOL_LOGIN + ";" + LoginXml + ";listener");
            Assert.Equal(eTokenCommand.Login, mCommand);
            var login = (eTokenLogInCommandProperties)mData;
            Assert.Equal("jan.novak", login.Login.Username);
            Assert.Equal("listener", login.ResponseReceiverId);
        }

        [Fact]
        public void EncryptedCommandsAreDecryptedForTheHandler()
        {
            Receive(Encrypted(Server.PIPE_PROTOCOL_ADD_LOGIN, LoginXml));
            Assert.Equal(eTokenCommand.StoredLogin, mCommand);
            Assert.Equal("Work", ((AppLogin)mData).Alias);

            Receive(Encrypted(Server.PIPE_PROTOCOL_IMPORT_SINGLE, LoginXml, ";listener"));
            Assert.Equal(eTokenCommand.Import, mCommand);
            var import = (eTokenImportCommandProperties)mData;
            Assert.Equal("jan.novak", import.Login.Username);
            Assert.Equal("listener", import.ResponseReceiverId);

            // The handshake payload is JSON inside the encrypted field, deserialized into an
            // eTokenHandshakeRequest.
            Receive(Encrypted(Server.PIPE_PROTOCOL_HANDSHAKE, JsonConvert.SerializeObject(new eTokenHandshakeRequest { CommunicationPipeRequested = true })));
            Assert.Equal(eTokenCommand.ClientHandshake, mCommand);
            Assert.True(((eTokenHandshakeRequest)mData).CommunicationPipeRequested);
        }

        // What the import client sends without a login: the listener ID still lands in the fourth field.
        [Fact]
        public void ImportWithoutLoginKeepsTheListener()
        {
            // The second and third fields are empty (no cipher version, no data), yet the server
            // still reads the fourth field.
            Receive(Server.PIPE_PROTOCOL_IMPORT_SINGLE + ";;;listener");

            var import = (eTokenImportCommandProperties)mData;
            Assert.Null(import.Login);
            Assert.Equal("listener", import.ResponseReceiverId);
        }

        [Theory]
        [InlineData(Server.PIPE_PROTOCOL_ADD_LOGIN + ";7")]
        [InlineData(Server.PIPE_PROTOCOL_ADD_LOGIN + ";x;abc")]
        [InlineData(Server.PIPE_PROTOCOL_HANDSHAKE + ";1")]
        [InlineData(Server.PIPE_PROTOCOL_LOGIN_EX + ";ALIAS=Seal")]
        [InlineData(Server.PIPE_SAVE_PIN_CACHE + ";cachedata")]
        [InlineData(Server.PIPE_PROTOCOL_GET_LOGIN_ID_INTERSECTION + ";[not json")]
        public void MalformedMessageIsAnsweredWithBadParam(string message)
        {
            // The cases cover data missing after the version, a non-numeric version "x", a
            // handshake without a payload, LOGIN_EX and SAVE_PIN_CACHE without PIPE_DELIM, and
            // unparsable JSON.
            Assert.Equal(Server.PIPE_BAD_PARAM, Receive(message));
            Assert.Null(mCommand);
        }

        [Fact]
        public void UnknownCommandIsAnsweredAsUnsupported()
        {
            // A command name the server doesn't recognize gets PIPE_UNKNOWN_CMD, not
            // PIPE_BAD_PARAM.
            Assert.Equal(Server.PIPE_UNKNOWN_CMD, Receive("_eToken_000000_Reboot"));
            Assert.Null(mCommand);
        }
    }
}
