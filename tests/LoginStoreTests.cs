using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using App;
using QuameLor.Core;
using QuameLor.Core.EncryptedFiles;
using QuameLor.Core.Login;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The encrypted login store file and the stored-logins XML inside it, as LoginVault and
    /// StoredLoginManager write and read them.
    /// </summary>
    public class LoginStoreTests : IDisposable
    {
        // LoginVault's cipher version and salt id.
        private const int CipherVersion = 2;
        private const int SaltId = 10;
        private const string StoreXml = "<logins><login type=\"SL_COMPANY\"><alias>Firma \u017d</alias></login></logins>";

        private readonly string path = Path.Combine(Path.GetTempPath(), "LoginStoreTests-" + Guid.NewGuid().ToString("N") + ".dat");

        public LoginStoreTests()
        {
            Util.Initialize("Tests");
        }

        public void Dispose()
        {
            File.Delete(path);
        }

        [Theory]
        [InlineData(true, SaltId)]
        [InlineData(false, SaltId + 1)]
        public void DamagedFileOrWrongSaltDoesNotGiveTheContent(bool damaged, int saltId)
        {
            new EncryptedStringFile(path).EncryptContent(StoreXml, CipherVersion, null, SaltId, null);
            if (damaged)
            {
                using (FileStream fs = File.Open(path, FileMode.Open))
                    fs.SetLength(fs.Length / 2);
            }

            Assert.NotEqual(StoreXml, new EncryptedStringFile(path).DecryptContent(false, saltId, null));
        }

        // A file that can't be encrypted (no key for the version) keeps the caller's fallback text.
        [Fact]
        public void FallbackTextIsSavedWhenTheContentCannotBeEncrypted()
        {
            new EncryptedStringFile(path).EncryptContent(StoreXml, CipherVersion, () => "fallback", 1000, null);

            Assert.Equal("fallback", File.ReadAllText(path));
        }

        [Fact]
        public void StoredLoginsXmlGivesEachLoginKindAndSkipsUnknownTypes()
        {
            string xml = "<logins encryption-mode=\"1\">"
                + "<login type=\"SL_602\" id=\"1\"><alias>a602</alias><user>u602</user><pass>p602</pass><ServiceEnvironment>test</ServiceEnvironment></login>"
                + "<login type=\"sl_company\" id=\"2\"><alias>aCo</alias><user>uCo</user><pass>pCo</pass><url>https://ws.example/a.asmx</url><verifyingEndpoint>SofaLogin</verifyingEndpoint><default /></login>"
                + "<login type=\"SL_SOFA\" id=\"3\"><alias>aSofa</alias><user>uSofa</user><env>Pre</env></login>"
                + "<login type=\"SL_OAUTH\" id=\"4\"><alias>aEntra</alias></login>"
                + "<login type=\"SL_OTHER\" id=\"5\"><alias>skipped</alias></login>"
                + "</logins>";

            var logins = StoredLoginXmlHelper.ParseStoredLoginsXml(xml, LoginEncryptionMode.Aesl256Q, out bool _);

            Assert.Equal(new[] { typeof(AppLogin602), typeof(AppLoginCompany), typeof(AppLoginSofa), typeof(AppLoginMSEntra) }, logins.Select(l => l.GetType()));
            var l602 = (AppLogin602)logins[0];
            Assert.Equal(("1", "a602", "u602", "p602", ServiceEnvironment.Test, false), (l602.ID, l602.Alias, l602.Username, l602.Password, l602.Env, l602.IsDefault));
            var company = (AppLoginCompany)logins[1];
            Assert.Equal(("https://ws.example/a.asmx", eVerifyingEndpoint.SofaLogin, true), (company.URL, company.LoginVerifyingEndpoint, company.IsDefault));
            var sofa = (AppLoginSofa)logins[2];
            Assert.Equal(("uSofa", "", ServiceEnvironment.Pre), (sofa.Username, sofa.Password, sofa.Env));
            Assert.Equal(("4", "aEntra"), (logins[3].ID, logins[3].Alias));
        }

        // An older (version 1) logins file that can't be read stays as it is: the load stops instead of
        // rewriting the file with the empty list.
        [Fact]
        public void UnreadableOlderLoginsFileIsKept()
        {
            FieldInfo version = typeof(StoredLoginManager).GetField("_EncryptionVersion", BindingFlags.Static | BindingFlags.NonPublic);
            object earlierVersion = version.GetValue(null);
            string unreadable = StoreXml.Substring(0, 20);
            using (var signerStore = new SignerLoginsFile())
            {
                try
                {
                    File.WriteAllText(signerStore.FilePath, unreadable);
                    version.SetValue(null, 1);

                    StoredLoginManager.GetLogins(StoredLoginManager.StoredLoginType.SL_ALL, false);

                    Assert.Equal(unreadable, File.ReadAllText(signerStore.FilePath));
                }
                finally
                {
                    version.SetValue(null, earlierVersion);
                }
            }
        }
    }

    /// <summary>
    /// The Signer's stored-logins file (StoredLoginManager) for a test: the file the user has there is put
    /// aside and back afterwards, and the logins read from it are dropped before and after.
    /// </summary>
    internal sealed class SignerLoginsFile : IDisposable
    {
        private static readonly FieldInfo LoginsRead = typeof(StoredLoginManager).GetField("_AppLogins", BindingFlags.Static | BindingFlags.NonPublic);

        public readonly string FilePath;
        private readonly string usersFile;

        public SignerLoginsFile()
        {
            Util.SetCallingApp(eCallingApp.Signer);
            FilePath = Path.Combine(Util.GetHomeFolder(), "applogins.dat");
            Util.SetCallingApp(eCallingApp.eToken);
            usersFile = File.Exists(FilePath) ? FilePath + "." + Guid.NewGuid().ToString("N") + ".tests-kept" : null;
            if (usersFile != null)
                File.Move(FilePath, usersFile);
            LoginsRead.SetValue(null, null);
        }

        public void Dispose()
        {
            if (File.Exists(FilePath))
            {
                File.SetAttributes(FilePath, FileAttributes.Normal);
                File.Delete(FilePath);
            }
            if (usersFile != null)
                File.Move(usersFile, FilePath);
            LoginsRead.SetValue(null, null);
        }
    }

    /// <summary>
    /// The program's login store (LoginVault) for a test. The store file's name and the XML root name
    /// it is saved under are hidden strings (empty here): the file LoginVault names is its home folder
    /// itself, and a save can't build the XML, so SaveLogins fails and changes stay in memory. A test
    /// hands LoginVault a store file of its own to read (LoginVault keeps a path while its file
    /// exists), or starts from an empty store.
    /// </summary>
    internal sealed class TestVault : IDisposable
    {
        public readonly string FilePath = Path.Combine(Path.GetTempPath(), "TestVault-" + Guid.NewGuid().ToString("N") + ".dat");

        public TestVault(params AppLogin[] inFile)
        {
            Util.Initialize("Tests");
            if (inFile.Length == 0)
            {
                Set("storedLogins", new List<AppLogin>());
                return;
            }
            // As SaveLogins writes it (cipher version 2, salt 10), under the helper's default root.
            string xml = StoredLoginXmlHelper.BuildXmlDocument(inFile.ToList(), null).OuterXml;
            new EncryptedStringFile(FilePath).EncryptContent(xml, 2, null, 10, null);
            Set("localStoreFilePath", FilePath);
            Set("storedLogins", null);
        }

        private static void Set(string field, object value)
        {
            typeof(LoginVault).GetField(field, BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, value);
        }

        public void Dispose()
        {
            Set("storedLogins", null);
            Set("localStoreFilePath", null);
            if (File.Exists(FilePath))
                File.SetAttributes(FilePath, FileAttributes.Normal);
            File.Delete(FilePath);
        }
    }

    [Collection("LoginVault")]
    public class LoginVaultTests
    {
        private static AppLoginCompany Company(string alias, string id = null, bool isDefault = false)
        {
            return new AppLoginCompany(id, alias, "jan", "secret", "https://ws.example/a.asmx", AppLogin.eOrigin.AddDialog, isDefault);
        }

        private static List<AppLogin> Stored()
        {
            return LoginVault.GetLogins(StoredLoginManager.StoredLoginType.All, false, true);
        }

        [Fact]
        public void TheStoreFileIsReadAndItsLoginsFoundByAliasAndId()
        {
            AppLoginCompany work = Company("Work", null, true);
            using (new TestVault(work, new AppLogin602("Home", "jan602", "pw602", AppLogin.eOrigin.AddDialog, false)))
            {
                Assert.Equal(new[] { ("Home", "pw602"), ("Work", "secret") }, Stored().Select(l => (l.Alias, l.Password)));
                Assert.True(LoginVault.HasAlias("WORK"));
                Assert.False(LoginVault.HasAlias("Office"));
                Assert.Equal("Work", LoginVault.FindExistingLogin(Company("other", work.ID.ToUpperInvariant())).Alias);
                Assert.True(LoginVault.TryFindMatchingLogin(Company("other", work.ID), out AppLogin found));
                Assert.Equal("Work", found.Alias);
                Assert.Equal("Work", LoginVault.GetDefaultLogin().Alias);
            }
        }
    }
}
