using System;
using System.Configuration;
using System.IO;
using System.Reflection;
using QuameLor.Core;
using Xunit;

namespace Tests
{
    [Collection("registry")]
    public class CoreClassesTests
    {
        static CoreClassesTests()
        {
            Util.Initialize("Tests");
            Util.SetCallingApp(eCallingApp.eToken);
        }

        // The settings dialog sets the mode by its names; every web request of the core gets the proxy by the core's names.
        [Theory]
        [InlineData(ProxySettings.ProxyMode.None, false)]
        [InlineData(ProxySettings.ProxyMode.CustomURL, true)]
        public void ProxyModeSetByTheDialogIsAppliedToRequests(ProxySettings.ProxyMode mode, bool custom)
        {
            var saved = Common.ProxySettings;
            Common.ProxySettings = new ProxySettings { Mode = mode, URL = "http://proxy.example:8080/", Username = "proxyuser", Password = "proxy secret" };
            try
            {
                var request = Util.ApplyProxy(System.Net.WebRequest.Create("https://ws.example/WS/asmx"));

                if (!custom)
                {
                    Assert.Null(request.Proxy);
                    return;
                }
                var proxy = Assert.IsType<System.Net.WebProxy>(request.Proxy);
                Assert.Equal(new Uri("http://proxy.example:8080/"), proxy.Address);
                Assert.Equal("proxyuser", ((System.Net.NetworkCredential)proxy.Credentials).UserName);
            }
            finally
            {
                Common.ProxySettings = saved;
            }
        }

        // The home folder is resolved under the local application data folder. With the eToken's name empty (a hidden string), the
        // older home folders it looks for are that parent folder itself: it holds the home folder, so nothing of it is moved away.
        [Fact]
        public void HomeFolderLeavesTheParentThatHoldsItInPlace()
        {
            string parent = Path.Combine(Path.GetTempPath(), "home-test-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(parent);
            File.WriteAllText(Path.Combine(parent, "users-own.txt"), "kept");
            // No earlier home folder of the user's is taken for this run.
            var settings = (SettingsBase)typeof(Util).Assembly.GetType("QuameLor.Core.Properties.Settings").GetProperty("Default", BindingFlags.Public | BindingFlags.Static).GetValue(null);
            object usersHome = settings["HomeFolderEToken"];
            settings["HomeFolderEToken"] = string.Empty;
            try
            {
                Assert.Equal(Path.Combine(parent, "Dalvavia"), Util.ResolveWorkingFolder(parent, null));
                Assert.Equal("kept", File.ReadAllText(Path.Combine(parent, "users-own.txt")));
            }
            finally
            {
                settings["HomeFolderEToken"] = usersHome;
                Directory.Delete(parent, true);
            }
        }
    }
}
