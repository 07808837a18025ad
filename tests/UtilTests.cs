using System;
using System.Text;
using System.Text.RegularExpressions;
using QuameLor.Core;
using Xunit;

namespace Tests
{
    public class UtilTests
    {
        private static readonly byte[] PinCacheInfo = Encoding.UTF8.GetBytes("pin cache info \u00e9\u0161");

        public UtilTests()
        {
            Util.Initialize(string.Empty);
        }

        // MainForm sends the pin cache info with a random cipher version and reads it back by detecting it.
        [Theory]
        [InlineData(2)]
        [InlineData(57)]
        [InlineData(100)]
        public void TripleDesCompoundStringRoundTripDetectsVersion(int version)
        {
            string compound = Util.Encrypt3DESToCompoundString(PinCacheInfo, version, true);
            RetCodes retCode = RetCodes.InvalidParameter;

            byte[] decrypted = Util.Decrypt3DESWithVersionDetection(compound, false, ref retCode);

            Assert.Equal(PinCacheInfo, decrypted);
            Assert.Equal(RetCodes.OK, retCode);
        }

        [Fact]
        public void TripleDesCompoundStringTamperedIsRefused()
        {
            string[] parts = new CompoundString(Util.Encrypt3DESToCompoundString(PinCacheInfo, 7, true)).Split();
            byte[] cipher = Convert.FromBase64String(parts[0]);
            Array.Resize(ref cipher, cipher.Length - 1);
            string tampered = new CompoundString(cipher, Convert.FromBase64String(parts[1]));
            RetCodes retCode = RetCodes.OK;

            Assert.Null(Util.Decrypt3DESWithVersionDetection(tampered, false, ref retCode));
            Assert.Equal(RetCodes.DecryptionError, retCode);
        }

        // The pipe server answers with a versioned AES compound string that its clients decrypt by detecting the version.
        [Fact]
        public void AesVersionedCompoundStringRoundTrip()
        {
            string compound = Util.EncryptAESToCompoundString(PinCacheInfo, 42, out RetCodes encCode);

            byte[] decrypted = Util.DecryptAESCompoundStringWithVersionDetection(compound, false, out RetCodes decCode);

            Assert.Equal(RetCodes.OK, encCode);
            Assert.Equal(PinCacheInfo, decrypted);
            Assert.Equal(RetCodes.OK, decCode);
        }

        // Server and clients of each eToken pipe build the same per-user name; the three pipes differ.
        [Fact]
        public void EtokenPipeNamesArePerUserAndDistinct()
        {
            string userPart = Util.BuildPipeIDForCurrentUser(string.Empty);
            string[] names = { Util.GetHandshakePipeName(), Util.GetConnectionCheckPipeName(), Util.GetCommunicationPipeName() };

            Assert.Equal(3, new System.Collections.Generic.HashSet<string>(names).Count);
            Assert.All(names, n => Assert.EndsWith(userPart, n));
            Assert.Equal(names[2], Util.GetCommunicationPipeName());
        }

        // Every web request carries a W3C traceparent; a follow-up request keeps the trace and gets a new parent id.
        [Fact]
        public void WebRequestsCarryW3CTraceparent()
        {
            var format = new Regex("^00-([0-9a-f]{32})-([0-9a-f]{16})-0[01]$");
            Traceparent traceparent = Traceparent.GenerateNew(false);

            string first = Util.CreateHttpWebRequest("http://127.0.0.1:9/version.txt", "GET", traceparent).Headers["traceparent"];
            traceparent.GenerateNewParentId();
            string second = Util.CreateHttpWebRequest("http://127.0.0.1:9/setup.msi", "HEAD", traceparent).Headers["traceparent"];
            string fresh = Util.CreateHttpWebRequest("http://127.0.0.1:9/").Headers["traceparent"];

            Match m1 = format.Match(first), m2 = format.Match(second), m3 = format.Match(fresh);
            Assert.True(m1.Success && m2.Success && m3.Success, first + " | " + second + " | " + fresh);
            Assert.Equal(m1.Groups[1].Value, m2.Groups[1].Value);
            Assert.NotEqual(m1.Groups[2].Value, m2.Groups[2].Value);
            Assert.NotEqual(m1.Groups[1].Value, m3.Groups[1].Value);
        }
    }
}
