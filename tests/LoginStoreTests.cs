using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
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

        [Fact]
        public void StoreFileIsWrittenEncryptedAndReadBack()
        {
            new EncryptedStringFile(path).EncryptContent(StoreXml, CipherVersion, null, SaltId, null);

            EncryptedStringFile file = new EncryptedStringFile(path);
            Assert.Equal(StoreXml, file.DecryptContent(true, SaltId, null));
            Assert.Equal(EncryptedFile<string>.Encryption.AES, file.DetectedEncryption);
            Assert.Equal(CipherVersion, file.CipherVersion);
            Assert.DoesNotContain("Firma", File.ReadAllText(path));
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

        // StoredLoginManager builds the document with no root name and reads it back by type name.
        [Fact]
        public void StoredLoginsXmlBuiltFromLoginsParsesBackToTheSameLogins()
        {
            var logins = new System.Collections.Generic.List<AppLogin>
            {
                new AppLogin602("a602", "u602", "p602", AppLogin.eOrigin.AddDialog, false, ServiceEnvironment.Dev),
                new AppLoginCompany("aCo", "uCo", "pCo", "https://ws.example/a.asmx", AppLogin.eOrigin.AddDialog, true),
                new AppLoginSofa("aSofa", "uSofa", "pSofa", AppLogin.eOrigin.AddDialog, false),
            };
            XmlDocument doc = StoredLoginXmlHelper.BuildXmlDocument(logins, null);

            var back = StoredLoginXmlHelper.ParseStoredLoginsXml(doc.OuterXml, LoginEncryptionMode.Aesl256Q, out bool _);

            Assert.Equal(logins.Select(l => (l.GetType(), l.ID, l.Alias, l.Username, l.Password, l.IsDefault)),
                         back.Select(l => (l.GetType(), l.ID, l.Alias, l.Username, l.Password, l.IsDefault)));
            Assert.Equal(ServiceEnvironment.Dev, ((AppLogin602)back[0]).Env);
        }
    }

    /// <summary>
    /// The program's login store file as LoginVault keeps it. Its file name is a hidden string (empty
    /// here), so the path LoginVault builds is the home folder itself and no file can be written there;
    /// a test points LoginVault's kept path at a file of its own (kept while the file exists) and starts
    /// with an empty store in memory (reading a store with no logins would re-save it, i.e. delete it).
    /// </summary>
    internal sealed class TestVault : IDisposable
    {
        public readonly string FilePath = Path.Combine(Path.GetTempPath(), "TestVault-" + Guid.NewGuid().ToString("N") + ".dat");

        public TestVault()
        {
            Util.Initialize("Tests");
            File.WriteAllText(FilePath, string.Empty);
            Set("localStoreFilePath", FilePath);
            Set("storedLogins", new System.Collections.Generic.List<AppLogin>());
        }

        private static void Set(string field, object value)
        {
            typeof(LoginVault).GetField(field, BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, value);
        }

        /// <summary>Drops the logins held in memory, so the next call reads the file again.</summary>
        public void Forget()
        {
            Set("storedLogins", null);
        }

        public System.Collections.Generic.List<AppLogin> Reload()
        {
            Forget();
            return LoginVault.GetLogins(StoredLoginManager.StoredLoginType.All, false, true);
        }

        public void Dispose()
        {
            Forget();
            Set("localStoreFilePath", null);
            if (File.Exists(FilePath))
                File.SetAttributes(FilePath, FileAttributes.Normal);
            File.Delete(FilePath);
        }
    }

    [Collection("LoginVault")]
    public class LoginVaultTests : IDisposable
    {
        private readonly TestVault vault = new TestVault();

        public void Dispose()
        {
            vault.Dispose();
        }

        private static AppLoginCompany Company(string alias, string id = null)
        {
            return new AppLoginCompany(id, alias, "jan", "secret", "https://ws.example/a.asmx", AppLogin.eOrigin.AddDialog, false);
        }

        [Fact]
        public void AddedLoginsAreFoundByAliasAndIdAfterTheFileIsReadAgain()
        {
            AppLoginCompany work = Company("Work");
            Assert.True(LoginVault.AddLogin(work));
            Assert.True(LoginVault.AddLogin(new AppLogin602("Home", "jan602", "pw", AppLogin.eOrigin.AddDialog, false)));
            Assert.DoesNotContain("secret", File.ReadAllText(vault.FilePath));

            Assert.Equal(new[] { ("Home", false), ("Work", true) }, vault.Reload().Select(l => (l.Alias, l.IsDefault)));
            Assert.True(LoginVault.HasAlias("WORK"));
            Assert.False(LoginVault.HasAlias("Office"));
            Assert.Equal("Work", LoginVault.FindExistingLogin(Company("other", work.ID.ToUpperInvariant())).Alias);
            Assert.True(LoginVault.TryFindMatchingLogin(Company("other", work.ID), out AppLogin found));
            Assert.Equal("Work", found.Alias);
        }

        [Fact]
        public void UpdateChangesTheStoredCredentialsAndKeepsTheAlias()
        {
            AppLoginCompany work = Company("Work");
            LoginVault.AddLogin(work);
            var changed = new AppLoginCompany(work.ID, "Renamed", "eva", "changed", "https://ws.example/b.asmx", AppLogin.eOrigin.AddDialog, false);

            Assert.True(LoginVault.UpdateLogin(changed, out string oldAlias));

            Assert.Equal("Work", oldAlias);
            var stored = (AppLoginCompany)vault.Reload().Single();
            Assert.Equal(("Work", "eva", "changed", "https://ws.example/b.asmx"), (stored.Alias, stored.Username, stored.Password, stored.URL));
        }

        /// <summary>RemoveLoginByAlias takes the login's ID (the pipe command passes it).</summary>
        [Fact]
        public void RemovedLoginsLeaveTheStoreFile()
        {
            AppLoginCompany work = Company("Work"), office = Company("Office");
            LoginVault.AddLogin(work);
            LoginVault.AddLogin(office);
            LoginVault.AddLogin(Company("Home"));

            Assert.True(LoginVault.RemoveLogin(office));
            Assert.True(LoginVault.RemoveLoginByAlias(work.ID, out string removed));

            Assert.Equal("Work", removed);
            Assert.Equal(new[] { "Home" }, vault.Reload().Select(l => l.Alias));
        }
    }
}
