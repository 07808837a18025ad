using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using App;
using QuameLor.Core;
using QuameLor.Core.Login;
using Xunit;
using Xunit.Abstractions;

namespace Tests
{
    [Collection("LoginVault")]
    public class ScratchSettingsTests
    {
        private readonly ITestOutputHelper o;
        public ScratchSettingsTests(ITestOutputHelper o) { this.o = o; }

        [Fact]
        public void Scratch()
        {
            Util.Initialize("Tests"); QuameLor.Core.Logging.Logger.InitLogging("/tmp/settings/scratch.log", 1);
            using (var v = new TestVault())
            {

                o.WriteLine("after load exists " + File.Exists(v.FilePath) + " path " + typeof(LoginVault).GetField("localStoreFilePath", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null));
                bool r = LoginVault.AddLogin(new AppLoginCompany("Work", "jan", "pw", "https://ws.example/a.asmx", AppLogin.eOrigin.AddDialog, false));
                o.WriteLine("add " + r + " exists " + File.Exists(v.FilePath) + " len " + (File.Exists(v.FilePath) ? new FileInfo(v.FilePath).Length : -1));
                o.WriteLine("reload " + v.Reload().Count);
                typeof(LoginVault).GetField("storedLogins", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, new System.Collections.Generic.List<AppLogin> { new AppLoginCompany("Work", "jan", "pw", "https://ws.example/a.asmx", AppLogin.eOrigin.AddDialog, false) });
                string xml = (string)typeof(LoginVault).GetMethod("BuildStoredLoginsXmlString", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, null);
                o.WriteLine("xml " + xml);
                new QuameLor.Core.EncryptedFiles.EncryptedStringFile(v.FilePath).EncryptContent(xml, 2, null, 10, null);
                o.WriteLine("exists " + File.Exists(v.FilePath));
            }
        }
    }
}
