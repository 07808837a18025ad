using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using QuameLor.Core;
using QuameLor.Core.HSM;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The stand-in signing service on a free loopback port, with its own fresh data folder; its users get their
    /// certificates made at start (a valid one, an expired one, an expired ciphering one).
    /// </summary>
    public sealed class SigningServerFixture : IDisposable
    {
        public const string User = "carol";
        public const string Password = "s3cret";
        public const string OtherUser = "dave";

        private readonly string dataFolder = Path.Combine(Path.GetTempPath(), "SigningServer-" + Guid.NewGuid().ToString("N"));
        private readonly SigningServer.Server server;

        public SigningServerFixture()
        {
            Util.Initialize("Tests");
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            server = new SigningServer.Server(port, dataFolder);
            server.AddUser(User, Password);
            server.AddUser(OtherUser, "other");
            server.Start();
        }

        public string Url => server.Url;

        public void Dispose()
        {
            server.Stop();
            Directory.Delete(dataFolder, true);
        }
    }

    /// <summary>
    /// The core's client of the remote signing service (HSMWebServiceEx) against the stand-in server.
    /// </summary>
    public class SigningServiceTests : IClassFixture<SigningServerFixture>
    {
        private readonly SigningServerFixture server;

        public SigningServiceTests(SigningServerFixture server)
        {
            this.server = server;
        }

        private HSMWebServiceEx Service(string password = SigningServerFixture.Password)
        {
            return new HSMWebServiceEx(new CurrentUserData(SigningServerFixture.User, password, server.Url));
        }

        private List<HSMCertificate> ListCerts()
        {
            Assert.Equal(0, Service().ListCertsEx(string.Empty, null, out List<HSMCertificate> certs, true, out string message));
            return certs;
        }

        /// <summary>
        /// The list reload and the timed import (no rethrow) get a failed result and the service's message
        /// when the password no longer holds. (The login dialog's rethrowing call runs in LoginFlowTests.)
        /// </summary>
        [Fact]
        public void ListCertsEx_WrongPasswordGivesAFailedResultWithTheMessage()
        {
            Assert.NotEqual(0, Service("wrong").ListCertsEx(string.Empty, null, out List<HSMCertificate> none, false, out string error));
            Assert.False(string.IsNullOrEmpty(error));
        }

        /// <summary>Certificates not yet in the store: the import rule decides which expired ones stay in the import list.</summary>
        [Theory]
        [InlineData(ExpiredImportRule.AllowOnlyValidCertificates, new[] { "carol" })]
        [InlineData(ExpiredImportRule.AllowExpiredCipheringCertificates, new[] { "carol", "carol-cipher-expired" })]
        [InlineData(ExpiredImportRule.AllowExpiredCertificates, new[] { "carol", "carol-cipher-expired", "carol-expired" })]
        public void FilterAlreadyImported_AppliesTheExpiredImportRule(ExpiredImportRule rule, string[] expected)
        {
            List<HSMCertificate> toImport = HSMWebServiceEx.FilterAlreadyImportedHSMCertificates(ListCerts(), CertStorageUpdateStrategy.KeepAll,
                rule, ExpiredRemovalRule.KeepAllExpiredCertificates, null, out int inStore);

            Assert.Equal(expected, toImport.Select(c => c.Alias).OrderBy(a => a, StringComparer.Ordinal));
        }
    }
}
