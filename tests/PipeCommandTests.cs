using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using App;
using QuameLor.Core;
using QuameLor.Core.eToken;
using QuameLor.Core.Login;
using Xunit;
using Server = QuameLor.Core.eToken.eTokenPipeServer;

namespace Tests
{
    /// <summary>
    /// Commands from other programs, from the message text to the running program's reply. Windows
    /// named pipes don't run under Mono, so a message goes in where the transport hands it over (the
    /// base server's request event) and MainForm's handler is attached as MainForm_Load attaches it.
    /// The login store is static, so tests using it share a collection and don't run in parallel.
    /// </summary>
    [Collection("LoginVault")]
    public class PipeCommandTests : IDisposable
    {
        private readonly MainForm mForm;
        private readonly Server mServer = new Server(Server.eTokenPipeServerType.Communication, "tests.pipe");

        static PipeCommandTests()
        {
            Util.Initialize("Tests");
            Util.SetCallingApp(eCallingApp.eToken);
        }

        public PipeCommandTests()
        {
            SetLoginStore(null);
            ClientState.Session = null;
            mForm = new MainForm(new string[0]);
            MethodInfo handler = typeof(MainForm).GetMethod("PipeServer_OnCommandReceived", BindingFlags.Instance | BindingFlags.NonPublic);
            mServer.OnCommandReceived += (Server.CommandReceivedHandler)Delegate.CreateDelegate(typeof(Server.CommandReceivedHandler), mForm, handler);
        }

        public void Dispose()
        {
            mForm.Dispose();
            ClientState.Dialogs.mStartDlg = null;
            SetLoginStore(null);
            ClientState.Session = null;
        }

        // LoginVault keeps its logins in a static list; null makes it load them again.
        private static void SetLoginStore(List<AppLogin> logins)
        {
            typeof(LoginVault).GetField("storedLogins", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, logins);
        }

        private static List<AppLogin> Stored()
        {
            return LoginVault.GetLogins(StoredLoginManager.StoredLoginType.All, false, false);
        }

        private static string LoginXml(string url, string alias, string password)
        {
            return "<login username=\"jan.novak\" password=\"" + password + "\" url=\"" + url + "\" alias=\"" + alias + "\" />";
        }

        private static string Receive(Server server, string message)
        {
            MethodInfo transportHandOver = typeof(Server).GetMethod("Listen", BindingFlags.Instance | BindingFlags.NonPublic);
            return ((Task<string>)transportHandOver.Invoke(server, new object[] { message, 1u })).Result;
        }

        /// <summary>The message a client sends: the command, then the payload as the handshake's EncryptedParam.</summary>
        private string Send(string command, string payload)
        {
            var param = Server.EncryptedParam.Encrypt(payload, out RetCodes retCode);
            Assert.Equal(RetCodes.OK, retCode);
            return Receive(mServer, command + ";" + param.CipherVersion + ";" + param.EncryptedDataInBase64);
        }

        // Senders pick the cipher version at random (2 to 100, as MainForm does) and the handler detects it; a fixed one keeps each run the same.
        private const int CipherVersion = 57;

        /// <summary>
        /// The PIN cache as the provider sends it back to be kept (and as GetPinCacheInfo hands it
        /// out): a 5-byte format header, then the PinCache record, as a 3DES compound string.
        /// </summary>
        private string SavePinCache(byte[] header, params string[] containers)
        {
            var cache = new TlvWriter(PinCache.ObjectTag);
            cache.AddBytes(new VersionRecord(2).Serialize());
            foreach (string container in containers)
            {
                var entry = new TlvWriter(PinCacheEntry.ObjectTag);
                entry.AddTaggedBytes(PinCacheEntry.ContainerTag, Encoding.UTF8.GetBytes(container));
                entry.AddTaggedBytes(PinCacheEntry.UpdatedAtTag, BitConverter.GetBytes(Native.GetTickCount64()));
                cache.AddBytes(entry.Close());
            }
            string encrypted = Util.Encrypt3DESToCompoundString(header.Concat(cache.Close()).ToArray(), CipherVersion, true);
            return Receive(mServer, Server.PIPE_SAVE_PIN_CACHE + ";" + Server.PIPE_DELIM + ";" + encrypted);
        }

        /// <summary>The encrypted commands the protocol tests leave out reach the handler under the App's names.</summary>
        [Fact]
        public void EncryptedCommandsReachTheHandlerUnderTheAppsNames()
        {
            var got = new List<(eTokenCommand, object)>();
            var server = new Server(Server.eTokenPipeServerType.Communication, "tests.capture");
            server.OnCommandReceived += (sender, command, data, pid) =>
            {
                got.Add((command, data));
                return Task.FromResult(bool.TrueString);
            };
            string[] commands = { Server.PIPE_PROTOCOL_UPDATE_LOGIN, Server.PIPE_PROTOCOL_REMOVE_LOGIN, Server.PIPE_PROTOCOL_SWITCH_USER, Server.PIPE_PROTOCOL_LOGIN_EXISTS, Server.PIPE_PROTOCOL_IMPORT_SINGLE_AND_DISPLAY };
            foreach (string command in commands)
            {
                var param = Server.EncryptedParam.Encrypt(LoginXml("https://ws.example/a", "Work", "secret"), out RetCodes _);
                Assert.Equal(bool.TrueString, Receive(server, command + ";" + param.CipherVersion + ";" + param.EncryptedDataInBase64 + ";listener"));
            }

            Assert.Equal(new[] { eTokenCommand.UpdateStoredLogin, eTokenCommand.DeleteStoredLogin, eTokenCommand.ShowStoredLogin, eTokenCommand.ETokenAvailable, eTokenCommand.ImportKsp }, got.Select(g => g.Item1).ToArray());
            Assert.All(got.Take(4), g => Assert.Equal("secret", ((AppLogin)g.Item2).Password));
            var import = (eTokenImportCommandProperties)got[4].Item2;
            Assert.Equal(("jan.novak", "listener"), (import.Login.Username, import.ResponseReceiverId));
        }

        /// <summary>
        /// Add numbers a taken alias and update edits the stored login. Their replies aren't checked:
        /// the store file can't be written here (its name is a hidden string), so both answer "False".
        /// </summary>
        [Fact]
        public void AddAndUpdateChangeTheLoginStore()
        {
            Send(Server.PIPE_PROTOCOL_ADD_LOGIN, LoginXml("https://ws.example/a", "Work", "secret"));
            Send(Server.PIPE_PROTOCOL_ADD_LOGIN, LoginXml("https://ws.example/b", "Work", "secret"));
            Send(Server.PIPE_PROTOCOL_UPDATE_LOGIN, LoginXml("https://ws.example/b", "Work", "changed"));

            Assert.Equal(new[] { ("Work", "secret"), ("Work2", "changed") }, Stored().Select(l => (l.Alias, l.Password)));
            Assert.Equal(bool.FalseString, Send(Server.PIPE_PROTOCOL_ADD_LOGIN, "<other />"));
        }

        [Fact]
        public void HasAndRemoveAnswerFromTheLoginStore()
        {
            string login = LoginXml("https://ws.example/a", "Work", "secret");
            Send(Server.PIPE_PROTOCOL_ADD_LOGIN, login);

            Assert.Equal(bool.TrueString, Send(Server.PIPE_PROTOCOL_LOGIN_EXISTS, login));
            Assert.Equal(bool.FalseString, Send(Server.PIPE_PROTOCOL_LOGIN_EXISTS, LoginXml("https://ws.example/other", "Work", "secret")));
            // Removing the last login leaves nothing to write, so the removal is saved here too.
            Assert.Equal(bool.TrueString, Send(Server.PIPE_PROTOCOL_REMOVE_LOGIN, login));
            Assert.Empty(Stored());
            Assert.Equal(bool.FalseString, Send(Server.PIPE_PROTOCOL_REMOVE_LOGIN, login));
            Assert.Equal(bool.FalseString, Send(Server.PIPE_PROTOCOL_LOGIN_EXISTS, login));
            Assert.Equal(bool.FalseString, Send(Server.PIPE_PROTOCOL_UPDATE_LOGIN, login));
        }

        /// <summary>
        /// The encrypted PIN cache is decrypted and read into the session; a second one adds only
        /// the containers the session lacks; an unknown header is refused.
        /// </summary>
        [Fact]
        public void PinCacheSentBackIsDecryptedIntoTheSession()
        {
            byte[] currentFormat = { 0xC2, 0x32, 0x19, 0x4F, 0x0E };

            Assert.Equal(bool.TrueString, SavePinCache(currentFormat, "card-1"));
            Assert.Equal(bool.TrueString, SavePinCache(currentFormat, "card-1", "card-2"));
            Assert.Equal(bool.FalseString, SavePinCache(new byte[] { 1, 2, 3, 4, 5 }, "card-3"));

            Assert.Equal(new[] { "card-1", "card-2" }, ClientState.Session.CachedSessions.Select(e => e.Container).OrderBy(c => c));
            Assert.False(ClientState.Session.LegacyFormat);
        }
    }
}
