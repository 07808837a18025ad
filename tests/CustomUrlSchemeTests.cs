/*
 * Tests of the custom URL scheme handling. A task document is wrapped into a link, either Base64
 * or percent-escaped, and CUS.Parse turns it into an FASTask whose fields and version check are
 * asserted. Two tests start an HttpListener on a free loopback port, let CUS post its response
 * there, and inspect what arrives. MakeCertificate builds self-signed RSA certificates with
 * BouncyCastle and loads them as TElX509Certificate objects for the signing and filter tests. The
 * tests rely on the static constructor's settings, and each posting test sets Common.ProxySettings
 * before it sends.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using System.Xml;
using QuameLor.Core;
using QuameLor.Core.CustomUrlScheme;
using QuameLor.Core.CustomUrlScheme.WebAPI;
using QuameLor.Core.FAS;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;
using SBX509;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The custom URL scheme: tasks parsed from a link, a response posted back to a listener on
    /// 127.0.0.1, and the web API certificate filter.
    /// </summary>
    public class CustomUrlSchemeTests
    {
        static CustomUrlSchemeTests()
        {
            Util.Initialize("Tests");
            Common.AppVersion = "2.1.0.300";
        }

        /// <summary>
        /// The userAgent carries the Firefox/128.0 token that the parse test expects back as
        /// browser and version. The package url, id and data are the values it asserts field by
        /// field.
        /// </summary>
        private static string TaskXml(string minVersion)
        {
            return "<task Type=\"sign\"><userAgent>Mozilla/5.0 (X11) Firefox/128.0</userAgent><lang>EN</lang>" +
                   "<minVersion>" + minVersion + "</minVersion>" +
                   "<package><url>http://127.0.0.1/forms/doc.pdf</url><id>doc-42</id></package><data>QUJD</data></task>";
        }

        /// <summary>
        /// Padding example: a 301-byte payload has remainder 1, so two spaces are added to reach
        /// 303 bytes. Plain XML is escaped with Uri.EscapeDataString instead, and both forms end
        /// with a '/'.
        /// </summary>
        private static string Link(string xml, bool base64)
        {
            // A payload whose length is a multiple of 3 has no Base64 padding, which the parser
            // would take for an '=' appended by the browser.
            while (base64 && Encoding.UTF8.GetByteCount(xml) % 3 != 0)
                xml += " ";
            return Common.APP_PROTOCOL_SCHEME + "//" + (base64 ? Convert.ToBase64String(Encoding.UTF8.GetBytes(xml)) : Uri.EscapeDataString(xml)) + "/";
        }

        /// <summary>
        /// The two cases cover both link encodings and both outcomes of the minVersion comparison.
        /// </summary>
        [Theory]
        [InlineData(true, "0.0.1", true)]
        [InlineData(false, "999.0.0.0", false)]
        public void Parse_ReadsTheTaskFromBase64OrPlainXml(bool base64, string minVersion, bool supported)
        {
            var task = Assert.IsType<FASTask>(CUS.Parse(Link(TaskXml(minVersion), base64)));

            Assert.Equal("sign", task.Type);
            Assert.Equal("http://127.0.0.1/forms/doc.pdf", task.PackageUrl);
            Assert.Equal("doc-42", task.DocId);
            Assert.Equal("QUJD", task.XHRPackageDataInBase64);
            Assert.Equal("EN", task.Lang);
            Assert.Equal(FASTask.CUSBrowser.Firefox, task.Browser);
            Assert.Equal("128.0", task.BrowserVersion);
            Assert.Equal(supported, task.CurrentVersionSupported);
        }

        [Fact]
        public void Parse_DocumentWithoutTaskElement_IsRefused()
        {
            // A well-formed document whose root is not a task yields null rather than an
            // exception.
            Assert.Null(CUS.Parse(Link("<export><lang>EN</lang></export>", false)));
        }

        [Fact]
        public void Parse_MalformedDocument_IsRethrown()
        {
            // The unclosed lang element makes the XML unparsable, and the XmlException reaches the
            // caller.
            Assert.Throws<XmlException>(() => CUS.Parse(Link("<task><lang>EN</task>", false)));
        }

        /// <summary>
        /// Binding to port 0 lets the system pick a free port. The probe is stopped so the
        /// HttpListener can take that port afterwards.
        /// </summary>
        private static int FreeLoopbackPort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        [Fact]
        public async Task SendGetAreaResponse_PostsTheResponseDocument()
        {
            var task = (FASTask)CUS.Parse(Link(TaskXml("0.0.1"), false));
            // Proxy settings are set explicitly so the post to the loopback listener does not
            // depend on settings left by another test.
            Common.ProxySettings = new ProxySettings { Mode = ProxySettings.ProxyMode.NO_PROXY };

            int port = FreeLoopbackPort();

            var doc = new XmlDocument();
            string path = null;
            using (var listener = new HttpListener())
            {
                listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
                listener.Start();
                // Serves exactly one request: it records the path, loads the body into doc and
                // answers 200. The test awaits this task after the response, so path and doc are
                // filled before the asserts read them.
                Task serve = Task.Run(() =>
                {
                    HttpListenerContext ctx = listener.GetContext();
                    path = ctx.Request.Url.PathAndQuery;
                    doc.Load(ctx.Request.InputStream);
                    ctx.Response.StatusCode = 200;
                    ctx.Response.Close();
                });

                // BaseUrl joined with RespUrl gives the "/resp" path checked below. Page 1 and the
                // corners (10,20) and (110,70) come back as "1,10,20,110,70" in pdfcoordinates.
                var data = new FormGetAreaData
                {
                    DocID = task.DocId,
                    BaseUrl = "http://127.0.0.1:" + port + "/",
                    RespUrl = "resp",
                    Result = CUSResult.OK,
                    Page = 1, X1 = 10, Y1 = 20, X2 = 110, Y2 = 70
                };
                // The response is disposed right after its status is checked, so its connection is
                // released before the test waits for the server task.
                using (HttpWebResponse response = CUS.SendGetAreaResponse(data))
                    Assert.Equal(HttpStatusCode.OK, response.StatusCode);
                await serve;
            }

            Assert.Equal("/resp", path);
            // Each step takes the first child: Export, task, area, appmessage twice, data,
            // response, coordinates, field. CUSResult.OK appears as result "1" on both response
            // and coordinates.
            XmlElement export = doc.DocumentElement;
            Assert.Equal("Export", export.LocalName);
            Assert.Equal(Common.FAS_XML_NAMESPACE, export.NamespaceURI);
            Assert.Equal("1.0", export.GetAttribute("version"));
            var el = (XmlElement)export.FirstChild;
            Assert.Equal("task", el.LocalName);
            el = (XmlElement)el.FirstChild;
            Assert.Equal("area", el.LocalName);
            Assert.Contains("area:1.0", el.GetAttribute("protocols"));
            el = (XmlElement)el.FirstChild;
            Assert.Equal("appmessage", el.LocalName);
            el = (XmlElement)el.FirstChild;
            Assert.Equal("appmessage", el.LocalName);
            Assert.Equal("doc-42", el.GetAttribute("taskid"));
            el = (XmlElement)el.FirstChild;
            Assert.Equal("data", el.LocalName);
            el = (XmlElement)el.FirstChild;
            Assert.Equal("response", el.LocalName);
            Assert.Equal("1", el.GetAttribute("result"));
            el = (XmlElement)el.FirstChild;
            Assert.Equal("coordinates", el.LocalName);
            Assert.Equal("1", el.GetAttribute("result"));
            el = (XmlElement)el.FirstChild;
            Assert.Equal("field", el.LocalName);
            Assert.Equal("1,10,20,110,70", el.GetAttribute("pdfcoordinates"));
        }

        // A certificate with no private key can't sign: after the error dialog the page gets one
        // response, the cancel, and no second one.
        [Fact]
        public void SignAndSendResponse_SigningFailure_PostsOnlyTheCancel()
        {
            Common.ProxySettings = new ProxySettings { Mode = ProxySettings.ProxyMode.NO_PROXY };
            int port = FreeLoopbackPort();

            var results = new System.Collections.Concurrent.ConcurrentQueue<string>();
            using (var listener = new HttpListener())
            {
                listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
                listener.Start();
                // Unlike the single-request server above, this loop keeps answering requests so
                // that any second post would also be recorded. Stopping the listener makes
                // GetContext throw one of the two caught exceptions, which ends the task.
                Task serve = Task.Run(() =>
                {
                    try
                    {
                        while (true)
                        {
                            HttpListenerContext ctx = listener.GetContext();
                            var doc = new XmlDocument();
                            doc.Load(ctx.Request.InputStream);
                            // The XPath takes the first element in document order that has a
                            // result attribute, one value per posted document.
                            results.Enqueue(((XmlElement)doc.SelectSingleNode("//*[@result]")).GetAttribute("result"));
                            ctx.Response.StatusCode = 200;
                            ctx.Response.Close();
                        }
                    }
                    catch (HttpListenerException) { }
                    catch (ObjectDisposedException) { }
                });

                var data = new FormSignData { DocID = "doc-42", BaseUrl = "http://127.0.0.1:" + port + "/", RespUrl = "resp", Data = new byte[] { 1, 2, 3 } };
                // WhenShown gets a predicate that matches the error dialog, a handler that answers
                // it with OK, and the signing call to run. A null response from
                // SignAndSendResponse is skipped by the ?. operator.
                FormAccess.WhenShown(f => f is DetailedMessageDlg, dlg => dlg.DialogResult = System.Windows.Forms.DialogResult.OK,
                    () => CUS.SignAndSendResponse(data, MakeCertificate("No Key", 7), false, null, null)?.Close());
                // Stopping the listener ends the serving loop, and the wait gives the task up to
                // five seconds to finish.
                listener.Stop();
                serve.Wait(5000);
            }

            // Exactly one recorded result, the cancel, proves that no second response was posted
            // after the failure.
            Assert.Equal(new[] { Common.RESULT_CANCEL }, results);
        }

        /// <summary>
        /// Issuer and subject share the same CN, so the certificate is self-signed. Validity runs
        /// from a day ago to 30 days ahead, so the current time falls inside it. Only the encoded
        /// certificate is loaded, so the result carries no private key, which the signing-failure
        /// test relies on.
        /// </summary>
        private static TElX509Certificate MakeCertificate(string cn, long serial)
        {
            var keys = new RsaKeyPairGenerator();
            keys.Init(new KeyGenerationParameters(new SecureRandom(), 2048));
            AsymmetricCipherKeyPair key = keys.GenerateKeyPair();
            var generator = new X509V3CertificateGenerator();
            generator.SetSerialNumber(Org.BouncyCastle.Math.BigInteger.ValueOf(serial));
            generator.SetIssuerDN(new X509Name("CN=" + cn));
            generator.SetSubjectDN(new X509Name("CN=" + cn));
            generator.SetNotBefore(DateTime.UtcNow.AddDays(-1));
            generator.SetNotAfter(DateTime.UtcNow.AddDays(30));
            generator.SetPublicKey(key.Public);
            var cert = new TElX509Certificate();
            cert.LoadFromBuffer(generator.Generate(new Asn1SignatureFactory("SHA256WithRSA", key.Private)).GetEncoded());
            return cert;
        }

        [Fact]
        public void WebAPICertificateFilter_SerialRule_PassesOnlyThatCertificate()
        {
            TElX509Certificate wanted = MakeCertificate("Wanted Signer", 0x1234);
            TElX509Certificate other = MakeCertificate("Other Signer", 0x5678);

            // The rule's XML names are hidden strings, so the serial rule is set as parsing would, in the
            // form a page writes it: the serial's bytes in hex, most significant first, between dashes.
            var filter = new WebAPICertificateFilter(null);
            // The setter is non-public, so GetSetMethod(true) is needed to reach it. Serial 0x1234
            // has the bytes 12 34, which gives "12-34", while the other certificate's 0x5678 would
            // give "56-78" and fail the rule.
            typeof(WebAPICertificateFilter).GetProperty("RequiredSerial").GetSetMethod(true)
                .Invoke(filter, new object[] { "12-34" });

            Assert.True(filter.EvaluateCertificate(wanted));
            Assert.False(filter.EvaluateCertificate(other));
        }
    }
}
