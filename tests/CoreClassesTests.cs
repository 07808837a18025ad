using System;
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
    }
}
