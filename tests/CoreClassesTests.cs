using System;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using QuameLor.Core;
using QuameLor.Core.HSM;
using QuameLor.Core.HSMService;
using Xunit;

namespace Tests
{
    [Collection("registry")]
    public class CoreClassesTests
    {
        /// <summary>
        /// A self-signed certificate (CN=SystemStore Test, O=Tests) as the remote service lists it.
        /// </summary>
        private const string TestCertificate =
            "MIICMjCCAZugAwIBAgIUOgM7WF0qw4tncbACIL5A7JRGoaUwDQYJKoZIhvcNAQELBQAwKzEZMBcGA1UEAwwQU3lzdGVtU3RvcmUgVGVzdDEOMAwGA1UECgwFVGVzdHMwHhcNMjYxMjE0MDY0MTM3WhcNMzYxMjExMDY0MTM3WjArMRkwFwYDVQQDDBBTeXN0ZW1TdG9yZSBUZXN0MQ4wDAYDVQQKDAVUZXN0czCBnzANBgkqhkiG9w0BAQEFAAOBjQAwgYkCgYEAyxHHH0NJNkFlNn2KRcyS6T0mV3asBhV925eDo7krplLI2gTsyKGfz89CL3q6aYoJ1Vl4man5VHVYijcoy3Uiu/AwQyhfC/S0F0PWnbFEtnfCKm1utQ90N2i0JAfF5Enbu3A8yEHf5m9p4b/lCEJJGOurNifyQurKsP/tPrb+lZkCAwEAAaNTMFEwHQYDVR0OBBYEFIsBCQdgH8mNgCBOB52RaqEFLAqRMB8GA1UdIwQYMBaAFIsBCQdgH8mNgCBOB52RaqEFLAqRMA8GA1UdEwEB/wQFMAMBAf8wDQYJKoZIhvcNAQELBQADgYEATKThvFpzRYaLIi1q07MT3F6QbT/kFvI3VKl+VGNGRMZeTX3xFgUodXWL2Eo23JuAY3Rs+iSWXq9mbMVrhukZ0wQuiTWHyN22M0M+ly9bZvFVUwwEkdrqH5Uci8qRrMFks9OzNO/PGqrwtKff4d8eyqRl7j2Vj8XBlX4Q/hOsvdA=";

        static CoreClassesTests()
        {
            Util.Initialize("Tests");
            Util.SetCallingApp(eCallingApp.eToken);
        }

        // The settings dialog saves the proxy through RegistrySettings.Proxy; the next start loads it with Util.LoadProxySettings.
        [Theory(Skip = "The eToken registry keys (Constants.Registry.Keys.*.ETOKEN) are hidden strings, empty here, so RegistrySettings.Proxy neither saves nor loads.")]
        [InlineData(ProxySettings.ProxyMode.None, "http://proxy.example:8080", ProxySettings.ProxyMode.NO_PROXY, false)]
        [InlineData(ProxySettings.ProxyMode.SystemIE, null, ProxySettings.ProxyMode.IE_PROXY, true)]
        [InlineData(ProxySettings.ProxyMode.CustomURL, "http://proxy.example:8080", ProxySettings.ProxyMode.CUSTOM_PROXY, true)]
        [InlineData(ProxySettings.ProxyMode.CustomURL, "", ProxySettings.ProxyMode.IE_PROXY, false)]
        [InlineData(ProxySettings.ProxyMode.AUTO, null, ProxySettings.ProxyMode.IE_PROXY, false)]
        public void ProxySettingsSavedToTheRegistryLoadBack(ProxySettings.ProxyMode saved, string url, ProxySettings.ProxyMode loaded, bool withCredentials)
        {
            RegistrySettings.Proxy.ModeInt = (int)saved;
            RegistrySettings.Proxy.URL = url;
            RegistrySettings.Proxy.UserName = "proxyuser";
            RegistrySettings.Proxy.EncryptedPassword = Util.Protect("proxy secret", Constants.REG_ENT_PROXY_PASS, System.Security.Cryptography.DataProtectionScope.CurrentUser);
            RegistrySettings.Proxy.Compat = 0;
            RegistrySettings.Proxy.Save();

            ProxySettings settings = Util.LoadProxySettings(eCallingApp.eToken);

            Assert.Equal(loaded, settings.Mode);
            Assert.Equal(withCredentials ? "proxyuser" : null, settings.Username);
            Assert.Equal(withCredentials ? "proxy secret" : null, settings.Password);
            Assert.True(settings.Editable);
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

        // Importing puts the service's certificate into CurrentUser\My once, however often it is imported.
        [Fact]
        public void SystemStoreAddsTheCertificateToTheUsersStoreOnce()
        {
            var certInfo = new PKCS11CertInfo { Alias = "SystemStore Test", Status = "ENABLED", X509CertData = Convert.FromBase64String(TestCertificate) };
            var cert = new HSMCertificate(certInfo, false, null);
            var store = new SystemStore();
            try
            {
                Assert.True(store.Open());
                store.AddCert(cert, null, -1);
                Assert.True(store.AddCert(cert, null));
                store.Close();

                using (var check = new X509Store(StoreName.My, StoreLocation.CurrentUser))
                {
                    check.Open(OpenFlags.ReadOnly);
                    Assert.Single(check.Certificates.Find(X509FindType.FindByThumbprint, cert.Thumbprint, false));
                }
            }
            finally
            {
                using (var cleanup = new X509Store(StoreName.My, StoreLocation.CurrentUser))
                {
                    cleanup.Open(OpenFlags.ReadWrite);
                    cleanup.Remove(new X509Certificate2(cert.RawData));
                }
            }
        }

        // A stored login sent over the pipe gets the first numbered alias that is still free.
        [Fact]
        public void NameIncrementorGivesTheNextFreeName()
        {
            var taken = new HashSet<string> { "Work", "Work 2", "Work 3" };
            var incrementor = new NameIncrementor("Work", false, 2);

            string alias = "Work";
            while (taken.Contains(alias))
                alias = incrementor.Increment(" ");

            Assert.Equal("Work 4", alias);
        }
    }
}
