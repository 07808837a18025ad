// Stand-in for the remote signing service (the SOAP service at a Company login's ".asmx" URL, namespace
// http://dalvavia.com/lansatro/). It is a small SOAP 1.1 server on 127.0.0.1 only, answering the operations the core's
// client (QuameLor.Core.HSMService.TSPWebService / HSMWebServiceEx) calls: GetVersionInfo, ListCerts and ListCerts2.
// Everything it answers comes from its own data folder:
//   users.txt            one "name:password" a line; the client sends them as HTTP basic authentication, and a request
//                        without them or with a wrong password gets HTTP 401, as the client code expects of a failed login.
//   <name>/              that user's certificates: *.pfx/*.p12 (empty password) or *.cer/*.crt/*.der/*.pem; the alias is
//                        the file name without its extension. A user whose folder holds none gets three made at start
//                        and kept there: a valid signing certificate, an expired one, and an expired ciphering one.
//   <name>/status.txt    optional, "alias status [authmode]" a line: the status (default ENABLED) and auth mode (default
//                        PIN) that the listing reports for that certificate, passed on as written.
// Start: mono SigningServer.exe [port (8085)] [data folder (data/ beside the exe)] [name:password ...]
// The name:password pairs given on the command line are added to users.txt.
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Xml.Linq;

[assembly: AssemblyVersion("1.0.0.0")]

namespace SigningServer
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 8085;
            string data = args.Length > 1 ? args[1] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data");

            Server server = new Server(port, data);
            foreach (string pair in args.Skip(2))
            {
                int colon = pair.IndexOf(':');
                if (colon <= 0)
                {
                    Console.Error.WriteLine("Not a name:password pair: " + pair);
                    return 2;
                }
                server.AddUser(pair.Substring(0, colon), pair.Substring(colon + 1));
            }

            server.Start();
            Console.WriteLine("Signing service stand-in listening on " + server.Url + " (data: " + Path.GetFullPath(data) + ")");

            ManualResetEvent stop = new ManualResetEvent(false);
            Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
            stop.WaitOne();
            server.Stop();
            return 0;
        }
    }

    public class Server
    {
        public const string ServiceNamespace = "http://dalvavia.com/lansatro/";
        private static readonly XNamespace Soap = "http://schemas.xmlsoap.org/soap/envelope/";
        private static readonly XNamespace Ns = ServiceNamespace;
        private static readonly string[] CertExtensions = { ".pfx", ".p12", ".cer", ".crt", ".der", ".pem" };
        // Certificate extension whose presence marks a certificate for ciphering.
        private const string CipheringOid = "1.3.159.1.17.1";

        private readonly HttpListener listener = new HttpListener();
        private readonly string dataFolder;
        private readonly SecureRandom random = new SecureRandom();

        public int Port { get; }
        public string Url => "http://127.0.0.1:" + Port + "/TSPWebService.asmx";

        public Server(int port, string dataFolder)
        {
            Port = port;
            this.dataFolder = dataFolder;
            Directory.CreateDirectory(dataFolder);
        }

        private string UsersFile => Path.Combine(dataFolder, "users.txt");

        public void AddUser(string name, string password)
        {
            if (!ReadUsers().ContainsKey(name))
                File.AppendAllText(UsersFile, name + ":" + password + "\n");
        }

        public void Start()
        {
            foreach (string user in ReadUsers().Keys)
                EnsureCertificates(user);

            listener.Prefixes.Add("http://127.0.0.1:" + Port + "/");
            listener.Start();
            new Thread(Listen) { IsBackground = true, Name = "SigningServer" }.Start();
        }

        public void Stop()
        {
            listener.Stop();
            listener.Close();
        }

        private void Listen()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                ThreadPool.QueueUserWorkItem(_ => Handle(context));
            }
        }

        private void Handle(HttpListenerContext context)
        {
            HttpListenerResponse response = context.Response;
            try
            {
                string user = Authenticate(context.Request);
                if (user == null)
                {
                    Console.WriteLine(DateTime.Now + " refused: no or wrong credentials");
                    response.StatusCode = 401;
                    response.AddHeader("WWW-Authenticate", "Basic realm=\"SigningServer\"");
                    Write(response, "text/plain", "Unauthorized");
                    return;
                }

                XElement operation;
                using (StreamReader reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                    operation = XDocument.Parse(reader.ReadToEnd()).Root?.Element(Soap + "Body")?.Elements().FirstOrDefault();

                XElement answer = null;
                if (operation != null && operation.Name.Namespace == Ns)
                {
                    switch (operation.Name.LocalName)
                    {
                        case "GetVersionInfo":
                            answer = new XElement(Ns + "GetVersionInfoResponse", new XElement(Ns + "GetVersionInfoResult", VersionInfo()));
                            break;
                        case "ListCerts":
                            answer = ListCerts(user, operation, "ListCerts", "PKCS11CertInfo", false);
                            break;
                        case "ListCerts2":
                            answer = ListCerts(user, operation, "ListCerts2", "PKCS11CertInfo2", true);
                            break;
                    }
                }
                Console.WriteLine(DateTime.Now + " " + user + ": " + (operation?.Name.LocalName ?? "(no operation)") + (answer == null ? " -> fault" : ""));

                if (answer == null)
                {
                    response.StatusCode = 500;
                    answer = new XElement(Soap + "Fault",
                        new XElement("faultcode", "soap:Client"),
                        new XElement("faultstring", "Server did not recognize the operation " + (operation?.Name.ToString() ?? "(none)") + "."));
                }
                XElement envelope = new XElement(Soap + "Envelope",
                    new XAttribute(XNamespace.Xmlns + "soap", Soap.NamespaceName),
                    new XElement(Soap + "Body", answer));
                Write(response, "text/xml; charset=utf-8", envelope.ToString(SaveOptions.DisableFormatting));
            }
            catch (Exception x)
            {
                Console.WriteLine(DateTime.Now + " error: " + x);
                try
                {
                    response.StatusCode = 500;
                    Write(response, "text/plain", x.Message);
                }
                catch (Exception) { }
            }
        }

        private static void Write(HttpListenerResponse response, string contentType, string body)
        {
            byte[] bytes = new UTF8Encoding(false).GetBytes(body);
            response.ContentType = contentType;
            response.ContentLength64 = bytes.Length;
            response.OutputStream.Write(bytes, 0, bytes.Length);
            response.Close();
        }

        /// <summary>
        /// HTTP basic authentication against users.txt; returns the user name, or null when refused.
        /// </summary>
        private string Authenticate(HttpListenerRequest request)
        {
            string header = request.Headers["Authorization"];
            if (header == null || !header.StartsWith("Basic ", StringComparison.OrdinalIgnoreCase))
                return null;
            string pair;
            try
            {
                pair = Encoding.UTF8.GetString(Convert.FromBase64String(header.Substring(6).Trim()));
            }
            catch (FormatException)
            {
                return null;
            }
            int colon = pair.IndexOf(':');
            if (colon <= 0)
                return null;
            string name = pair.Substring(0, colon);
            return ReadUsers().TryGetValue(name, out string password) && password == pair.Substring(colon + 1) ? name : null;
        }

        private Dictionary<string, string> ReadUsers()
        {
            Dictionary<string, string> users = new Dictionary<string, string>();
            if (File.Exists(UsersFile))
            {
                foreach (string line in File.ReadAllLines(UsersFile))
                {
                    int colon = line.IndexOf(':');
                    if (colon > 0 && !line.StartsWith("#"))
                        users[line.Substring(0, colon).Trim()] = line.Substring(colon + 1);
                }
            }
            return users;
        }

        private static string VersionInfo()
        {
            return "product=SigningServer (stand-in);version=" + typeof(Server).Assembly.GetName().Version + ";wsversion=1";
        }

        /// <summary>
        /// The user's certificates; "&lt;alias&gt;name" in Params narrows the list to that alias.
        /// </summary>
        private XElement ListCerts(string user, XElement operation, string name, string itemName, bool withAuthMode)
        {
            string parameters = (string)operation.Element(Ns + "Params") ?? "";
            string alias = null;
            int at = parameters.IndexOf("<alias>", StringComparison.Ordinal);
            if (at >= 0)
            {
                alias = parameters.Substring(at + "<alias>".Length);
                int end = alias.IndexOf('<');
                if (end >= 0)
                    alias = alias.Substring(0, end);
            }

            Dictionary<string, string[]> statuses = ReadStatuses(user);
            XElement list = new XElement(Ns + "CertList");
            foreach (KeyValuePair<string, byte[]> cert in ReadCertificates(user))
            {
                if (alias != null && !cert.Key.Equals(alias, StringComparison.OrdinalIgnoreCase))
                    continue;
                statuses.TryGetValue(cert.Key, out string[] status);
                XElement item = new XElement(Ns + itemName,
                    new XElement(Ns + "Alias", cert.Key),
                    new XElement(Ns + "Status", status?.ElementAtOrDefault(0) ?? "ENABLED"),
                    new XElement(Ns + "X509CertData", Convert.ToBase64String(cert.Value)));
                if (withAuthMode)
                    item.Add(new XElement(Ns + "AuthMode", status?.ElementAtOrDefault(1) ?? "PIN"));
                list.Add(item);
            }

            return new XElement(Ns + name + "Response",
                new XElement(Ns + name + "Result", 0),
                list,
                new XElement(Ns + "StatusMessage", list.HasElements ? "" : (alias != null ? "No certificate with alias " + alias : "No certificates")));
        }

        private Dictionary<string, string[]> ReadStatuses(string user)
        {
            Dictionary<string, string[]> statuses = new Dictionary<string, string[]>(StringComparer.OrdinalIgnoreCase);
            string file = Path.Combine(dataFolder, user, "status.txt");
            if (File.Exists(file))
            {
                foreach (string line in File.ReadAllLines(file))
                {
                    string[] words = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                    if (words.Length >= 2 && !words[0].StartsWith("#"))
                        statuses[words[0]] = words.Skip(1).ToArray();
                }
            }
            return statuses;
        }

        private IEnumerable<string> CertificateFiles(string user)
        {
            string folder = Path.Combine(dataFolder, user);
            if (!Directory.Exists(folder))
                return Enumerable.Empty<string>();
            return Directory.GetFiles(folder)
                .Where(f => CertExtensions.Contains(Path.GetExtension(f).ToLowerInvariant()))
                .OrderBy(f => Path.GetFileNameWithoutExtension(f), StringComparer.Ordinal);
        }

        /// <summary>
        /// Alias (file name) and DER bytes of each of the user's certificates.
        /// </summary>
        private IEnumerable<KeyValuePair<string, byte[]>> ReadCertificates(string user)
        {
            foreach (string file in CertificateFiles(user))
            {
                byte[] der;
                string ext = Path.GetExtension(file).ToLowerInvariant();
                if (ext == ".pfx" || ext == ".p12")
                {
                    Pkcs12Store store = new Pkcs12StoreBuilder().Build();
                    using (FileStream fs = File.OpenRead(file))
                        store.Load(fs, new char[0]);
                    string entry = store.Aliases.FirstOrDefault(a => store.IsKeyEntry(a)) ?? store.Aliases.First();
                    der = store.GetCertificate(entry).Certificate.GetEncoded();
                }
                else
                {
                    der = new X509CertificateParser().ReadCertificate(File.ReadAllBytes(file)).GetEncoded();
                }
                yield return new KeyValuePair<string, byte[]>(Path.GetFileNameWithoutExtension(file), der);
            }
        }

        /// <summary>
        /// A user with no certificate files gets a valid signing certificate, an expired one and an expired ciphering one.
        /// </summary>
        private void EnsureCertificates(string user)
        {
            if (CertificateFiles(user).Any())
                return;
            string folder = Path.Combine(dataFolder, user);
            Directory.CreateDirectory(folder);
            DateTime now = DateTime.UtcNow;
            MakeCertificate(Path.Combine(folder, user + ".pfx"), user, now.AddDays(-1), now.AddYears(2), false);
            MakeCertificate(Path.Combine(folder, user + "-expired.pfx"), user + " (expired)", now.AddYears(-2), now.AddYears(-1), false);
            MakeCertificate(Path.Combine(folder, user + "-cipher-expired.pfx"), user + " (ciphering, expired)", now.AddYears(-2), now.AddYears(-1), true);
            Console.WriteLine("Made certificates for " + user + " in " + folder);
        }

        private void MakeCertificate(string path, string commonName, DateTime notBefore, DateTime notAfter, bool ciphering)
        {
            RsaKeyPairGenerator keys = new RsaKeyPairGenerator();
            keys.Init(new KeyGenerationParameters(random, 2048));
            AsymmetricCipherKeyPair pair = keys.GenerateKeyPair();

            X509Name name = new X509Name(new[] { X509Name.CN, X509Name.O }, new[] { commonName, "SigningServer stand-in" });
            X509V3CertificateGenerator gen = new X509V3CertificateGenerator();
            gen.SetSerialNumber(new BigInteger(64, random).Add(BigInteger.One));
            gen.SetIssuerDN(name);
            gen.SetSubjectDN(name);
            gen.SetNotBefore(notBefore);
            gen.SetNotAfter(notAfter);
            gen.SetPublicKey(pair.Public);
            gen.AddExtension(X509Extensions.KeyUsage, true, new KeyUsage(ciphering
                ? KeyUsage.KeyEncipherment | KeyUsage.DataEncipherment
                : KeyUsage.DigitalSignature | KeyUsage.NonRepudiation));
            if (ciphering)
                gen.AddExtension(CipheringOid, false, DerNull.Instance);
            X509Certificate cert = gen.Generate(new Asn1SignatureFactory("SHA256WITHRSA", pair.Private, random));

            Pkcs12Store store = new Pkcs12StoreBuilder().Build();
            string alias = Path.GetFileNameWithoutExtension(path);
            store.SetKeyEntry(alias, new AsymmetricKeyEntry(pair.Private), new[] { new X509CertificateEntry(cert) });
            using (FileStream fs = File.Create(path))
                store.Save(fs, new char[0], random);
        }
    }
}
