/*
 * Unit tests for separate pieces of the signer: how a sign record is written as CSV and saved
 * back, how a signing profile is read from XML and written out again, how a profile without a
 * certificate is refused, MIME-type lookups, ISDS status polling delays, version comparison, and
 * the update dialog's handling of an unsigned download. The static constructor initializes Util
 * once before any test runs. The tests share no fields; one test swaps Common.UserData and puts it
 * back. The update test sets private members by reflection and answers its message boxes from a
 * timer.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using QuameLor.Core;
using QuameLor.Core.Properties;
using QuameLor.Core.ISDS.AdvancedAuthentication.MEP;
using QuameLor.Core.SignLog;
using QuameLor.Core.SigningProfiles;
using Xunit;

namespace Tests
{
    public class SignerPartsTests
    {
        static SignerPartsTests()
        {
            Util.Initialize("Tests");
        }

        /// <summary>
        /// A record with every exported column filled, so that each column of the CSV row has a
        /// value the test can find.
        /// </summary>
        private static SignRecord Record()
        {
            return new SignRecord {
                DocumentInput = @"C:\docs\contract.pdf",
                SigningTime = new DateTime(2024, 3, 1, 10, 15, 0, DateTimeKind.Local),
                SigningCertSubjectCN = "Jan Novak",
                SigningCertSerial = "01-A2",
                SigningCertStorageType = SignRecord.KeyStorageType.QSCD,
                Visualized = true,
                SigType = QuameLor.Core.SignLog.SignatureType.PAdES,
                Reason = "Approved",
                Location = "Brno",
            };
        }

        // The history list exports each record as one CSV row, in the list's column order; the signer's
        // identity is the program's user.
        [Fact]
        public void SignRecordCsvRowKeepsTheColumnOrder()
        {
            CurrentUserData user = Common.UserData;
            // The user is set only while the record is built, yet ToCSVRow runs after the original
            // user is back; the expected "jan.novak" column therefore has to be taken when the
            // record is built.
            Common.UserData = new CurrentUserData("jan.novak", "secret", "https://ws.example/WS/asmx");
            SignRecord record;
            try
            {
                record = Record();
            }
            finally
            {
                // Restoring in finally keeps a failed construction from leaving the test user
                // behind for other tests.
                Common.UserData = user;
            }
            string csv = record.ToCSVRow();

            string[] columns = { "2024-03-01 10:15", @"C:\docs\contract.pdf", "Jan Novak", "01-A2", "PAdES (PDF)", "\u2713", "Approved", "Brno", "jan.novak" };
            int at = 0;
            foreach (string column in columns)
            {
                // Each search starts after the end of the previous match, so only the order is
                // checked and separators are ignored: "2024-03-01 10:15" is found at 0, which
                // moves `at` to 16 before the path is looked for.
                int found = csv.IndexOf(column, at, StringComparison.Ordinal);
                Assert.True(found >= 0, $"'{column}' missing or out of order in '{csv}'");
                at = found + column.Length;
            }
            // The placeholder input is exported as readable text rather than as the constant
            // itself.
            record.DocumentInput = SignRecord.PLACEHOLDER_FORM_DATA;
            Assert.Contains("Form data", record.ToCSVRow());
        }

        // A line that cannot be read is written back unchanged when the log is saved again.
        [Fact]
        public void UnreadableSignRecordIsSavedBackUnchanged()
        {
            // Plain text that is not a protected record, kept with its CRLF so the test can show
            // the line is returned byte for byte.
            var record = new SignRecord("not a protected record\r\n");

            Assert.True(record.LoadFailure);
            Assert.Equal("not a protected record\r\n", record.GetSaveString());
        }

        /// <summary>
        /// Flags use both "True" and "1"/"0" forms, Header is switched off with use="0" while still
        /// having text, and created is a tick count.
        /// </summary>
        private const string ProfileXml =
            "<SigningProfile id=\"7f0c1f9e-8a5e-4c55-9d1b-2f4bb7b0f001\" alias=\"Work\" user=\"*\" created=\"638000000000000000\"><Default/>"
            + "<Signature hash=\"A1B2C3\"><Visualization use=\"True\"><Image use=\"1\">sig.png</Image><Header use=\"0\">Head</Header><Text use=\"True\">Signed</Text></Visualization>"
            + "<TimeStamp use=\"True\"><URL>https://tsa.example/tsa</URL><User>tsuser</User><Password>tspass</Password></TimeStamp>"
            + "<Reason>Approved</Reason><Location>Brno</Location></Signature></SigningProfile>";

        private static XmlElement Element(string xml)
        {
            var doc = new XmlDocument();
            doc.LoadXml(xml);
            return doc.DocumentElement;
        }

        // Profiles are stored as XML; loading one and writing it out again keeps its settings.
        [Fact]
        public void SigningProfileReadFromXmlAndWrittenBack()
        {
            var profile = new SigningProfile(Element(ProfileXml), false);
            // The second profile is built from the first one's output, and the loop asserts the
            // same values on both, so a change lost in ToXml shows up as a failure on `again`.
            var again = new SigningProfile(profile.ToXml(new XmlDocument()), false);

            foreach (var p in new[] { profile, again })
            {
                Assert.Equal("Work", p.Alias);
                Assert.True(p.ForAll);
                Assert.True(p.IsDefault);
                Assert.Equal(SigningProfile.SigningProfileType.Signature, p.Type);
                Assert.Equal("A1B2C3", p.CertificateHash);
                Assert.True(p.Visualize);
                Assert.Equal("sig.png", p.SignatureImageFile);
                Assert.False(p.UseHeader);
                // The header is switched off, so its "Head" text is expected to be dropped rather
                // than loaded.
                Assert.Null(p.Header);
                Assert.Equal("Signed", p.Text);
                Assert.True(p.AddTimeStamp);
                Assert.Equal("https://tsa.example/tsa", p.TSA.Url);
                Assert.Equal("tsuser", p.TSA.User);
                Assert.Equal("tspass", p.TSA.Password);
                Assert.Equal("Approved", p.Reason);
                Assert.Equal("Brno", p.Location);
                // The created attribute is read as raw DateTime ticks.
                Assert.Equal(new DateTime(638000000000000000), p.CreatedUTC);
            }
        }

        // A signature profile without a certificate is refused when signing: no certificate and the "not set" error.
        [Fact]
        public void SigningProfileWithoutCertificateIsRefused()
        {
            // A Signature element with no hash attribute, so the profile names no certificate.
            var profile = new SigningProfile(Element("<SigningProfile id=\"x\" alias=\"NoCert\" user=\"*\"><Signature/></SigningProfile>"), false);
            var reported = new List<SigningProfileCheckError>();

            // The callback records each error and returns false; the test expects exactly one
            // error, CertificateNotSet, a null certificate and a CertificateError set on the
            // profile.
            var cert = profile.ResolveCertificate((error, context) => { reported.Add(error); return false; }, null);

            Assert.Null(cert);
            Assert.Equal(new List<SigningProfileCheckError> { SigningProfileCheckError.CertificateNotSet }, reported);
            Assert.NotNull(profile.CertificateError);
        }

        // Attachments are typed by extension and files from servers named by MIME type.
        [Theory]
        [InlineData("PDF", "application/pdf", ".pdf")]
        [InlineData(".docx", "application/vnd.openxmlformats-officedocument.wordprocessingml.document", ".docx")]
        [InlineData("zfo", "application/zip", null)]
        [InlineData("unknown", null, null)]
        public void MimeTypeMapBothWays(string extension, string mimeType, string extensionBack)
        {
            // Lookups accept upper case and a leading dot ("PDF", ".docx"). "zfo" maps to
            // application/zip, yet application/zip maps back to no extension, and an unknown
            // extension gives null in both directions.
            Assert.Equal(mimeType, MimeTypeMap.GetMimeType(extension));
            Assert.Equal(extensionBack, MimeTypeMap.GetExtension(mimeType, true));
        }

        [Fact]
        public void MimeTypeMapExtensionWithoutDot()
        {
            // The MIME type is matched without regard to case, and false returns the extension
            // without its dot.
            Assert.Equal("pdf", MimeTypeMap.GetExtension("APPLICATION/PDF", false));
        }

        // The mobile-key login polls as GetStatusAndWait does: wait, ask, advance, while the strategy allows.
        private static List<int> PollDelays(StatusUpdateCheckStrategy strategy)
        {
            var delays = new List<int>();
            do
            {
                // The delay is recorded before UpdateDelay, so the first entry is the starting
                // delay. Because the loop is do/while, there is always at least one entry, and the
                // 1000 cap ends a strategy that would never stop.
                delays.Add(strategy.CurrentDelay);
                strategy.UpdateDelay();
            }
            while (strategy.CanWaitMore() && delays.Count < 1000);
            return delays;
        }

        [Fact]
        public void IsdsStatusPollingIntervals()
        {
            // ConstantStatusUpdateCheckStrategy(4, 40) gives 40 waits of 4 each. The linear one
            // grows by 3 and stops after 8. The geometric one doubles from 1 to 64, seven waits. A
            // constant strategy with 0 still yields its single first wait.
            var constant = PollDelays(new ConstantStatusUpdateCheckStrategy(4, 40));
            Assert.Equal(40, constant.Count);
            Assert.All(constant, d => Assert.Equal(4, d));
            Assert.Equal(new[] { 2, 5, 8 }, PollDelays(new LinearStatusUpdateCheckStrategy(2, 3, 10)));
            Assert.Equal(new[] { 1, 2, 4, 8, 16, 32, 64 }, PollDelays(new GeometricStatusUpdateCheckStrategy()));
            Assert.Equal(new[] { 7 }, PollDelays(new ConstantStatusUpdateCheckStrategy(7, 0)));
        }

        // The update check offers a new version only when the online one compares higher than the running one.
        [Theory]
        [InlineData("3.1.0", "3.0.9", Util.CompareVersionsResult.FirstHigher)]
        [InlineData("3.0.0", "3.0", Util.CompareVersionsResult.Equal)]
        [InlineData("2.9.10", "3.0", Util.CompareVersionsResult.SecondHigher)]
        [InlineData("<html>", "3.0", Util.CompareVersionsResult.Error)]
        [InlineData(null, "3.0", Util.CompareVersionsResult.Error)]
        public void UpdateVersionComparison(string online, string current, Util.CompareVersionsResult expected)
        {
            // Parts are compared as numbers ("2.9.10" is lower than "3.0"), a missing trailing
            // part equals zero, and text that is not a version, or null, gives Error.
            Assert.Equal(expected, Util.CompareVersions(online, current));
        }

        // A downloaded installer without a valid signature is not taken silently: the user is warned
        // that it is not signed before anything else. Runs the download-completed step of the update dialog
        // in "download only" mode, answering each message box as it comes (Mono's boxes are forms).
        [Fact]
        public void UnsignedDownloadedInstallerIsWarnedAbout()
        {
            string file = Path.GetTempFileName();
            // A few bytes starting with the "MZ" executable header and carrying no signature, so
            // the signature check has to fail.
            File.WriteAllBytes(file, new byte[] { (byte)'M', (byte)'Z', 0x90, 0, 3, 0, 0, 0 });
            var flags = BindingFlags.NonPublic | BindingFlags.Instance;
            var captions = new List<string>();
            using (var dlg = new NewVersionDlg(new NewVersionInfo { Version = "99.0" }, false))
            using (var timer = new Timer { Interval = 50 })
            {
                // The path of the downloaded file and the flag that selects download-only mode,
                // normally set before the download starts.
                typeof(NewVersionDlg).GetField("m_sTempAppFile", flags).SetValue(dlg, file);
                typeof(NewVersionDlg).GetField("m_bInstall", flags).SetValue(dlg, false);
                // Each box is recorded once, since the timer keeps ticking while a box closes. The
                // dialog itself is left out.
                var answered = new HashSet<Form>();
                timer.Tick += (s, e) => {
                    foreach (Form box in Application.OpenForms.Cast<Form>().Where(f => f != dlg && !f.InvokeRequired && f.Visible && answered.Add(f)).ToList())
                    {
                        captions.Add(box.Text);
                        box.DialogResult = DialogResult.OK;
                    }
                };
                timer.Start();

                // Calls the completion handler as a finished, uncancelled download without error
                // would. It shows its boxes modally, and the timer answers them from inside their
                // message loops.
                typeof(NewVersionDlg).GetMethod("wc_DownloadFileCompleted", flags).Invoke(dlg, new object[] { null, new AsyncCompletedEventArgs(null, false, null) });
            }
            // Deleted only after the dialog is disposed, since the dialog held its path.
            File.Delete(file);

            // Two boxes are expected, the warning first and then the message.
            Assert.Equal(2, captions.Count);
            Assert.EndsWith(Resources.Warning, captions[0]);
            Assert.EndsWith(Resources.Message, captions[1]);
        }
    }
}
