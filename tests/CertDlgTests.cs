/*
 * Tests the certificate selection dialog in two ways: its suitability filter applied to single
 * certificates, and the dialog itself shown the way a calling program shows it. MakeCertificate
 * builds RSA certificates with digital signature usage, the document signing extended usage and an
 * optional QC type statement. Load hands that DER to the TElX509Certificate class the dialog works
 * with. The tests belong to the "registry" collection, so xUnit does not run them in parallel with
 * others in that collection. This matters because they change process-wide state such as
 * Common.UserData and the current user's certificate store.
 */
using System;
using System.Reflection;
using System.Diagnostics;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Asn1.X509.Qualified;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;
using QuameLor.Core;
using SBX509;
using Xunit;
using CertificateType = QuameLor.Core.CertDlg.CertDlgOptions.CertificateType;
using DialogConfiguration = QuameLor.Core.CertDlg.CertDlgOptions.DialogConfiguration;

namespace Tests
{
    [Collection("registry")]
    public class CertDlgTests
    {
        /// <summary>
        /// QC type statement values for e-signature and e-seal, which CertificateRulesTests maps to
        /// ESIGN and ESEAL.
        /// </summary>
        private const string QcSign = "0.4.0.1862.1.6.1";
        private const string QcSeal = "0.4.0.1862.1.6.2";

        static CertDlgTests()
        {
            // Runs once before any test of the class, so the core is initialised before CertDlg is
            // first touched.
            Util.Initialize("Tests");
        }

        /// <summary>A self-signed signing certificate (digital signature, document signing), of the QC type given (null: none).</summary>
        private static byte[] MakeCertificate(string cn, string qcType, int validDays, string issuerCn = null)
        {
            var keys = new RsaKeyPairGenerator();
            // A 1024-bit key keeps generation quick; every call makes a new key.
            keys.Init(new KeyGenerationParameters(new SecureRandom(), 1024));
            AsymmetricCipherKeyPair key = keys.GenerateKeyPair();
            var generator = new X509V3CertificateGenerator();
            // The serial comes from the clock, so the two certificates the store test makes under
            // one issuer get different serials.
            generator.SetSerialNumber(Org.BouncyCastle.Math.BigInteger.ValueOf(DateTime.Now.Ticks));
            // A null issuerCn makes the certificate self-signed; the store test passes an issuer
            // name, which then shows in the dialog's second column.
            generator.SetIssuerDN(new X509Name("CN=" + (issuerCn ?? cn)));
            generator.SetSubjectDN(new X509Name("CN=" + cn));
            // NotBefore lies 60 days back, so a validDays of -1 gives a certificate that expired
            // yesterday while its period stays well formed.
            generator.SetNotBefore(DateTime.UtcNow.AddDays(-60));
            generator.SetNotAfter(DateTime.UtcNow.AddDays(validDays));
            generator.SetPublicKey(key.Public);
            generator.AddExtension(X509Extensions.KeyUsage, true, new KeyUsage(KeyUsage.DigitalSignature));
            // Adds the document signing extended key usage, marked non-critical.
            generator.AddExtension(X509Extensions.ExtendedKeyUsage, false, new DerSequence(new DerObjectIdentifier("1.3.6.1.5.5.7.3.36")));
            if (qcType != null)
            {
                // Wraps the given type OID in a sequence as the statement info of a QcType
                // statement.
                generator.AddExtension(X509Extensions.QCStatements, false,
                    new DerSequence(new QCStatement(new DerObjectIdentifier("0.4.0.1862.1.6"), new DerSequence(new DerObjectIdentifier(qcType)))));
            }
            return generator.Generate(new Asn1SignatureFactory("SHA256WithRSA", key.Private)).GetEncoded();
        }

        private static TElX509Certificate Load(byte[] der)
        {
            var cert = new TElX509Certificate();
            cert.LoadFromBuffer(der);
            return cert;
        }

        // The dialog lists a certificate only when it is one of the kinds the CertificateType asks for; None and All ask for every kind.
        [Theory]
        [InlineData(QcSign, CertificateType.QualifiedSigning, true)]
        [InlineData(QcSign, CertificateType.Public, false)]
        [InlineData(QcSign, CertificateType.QualifiedSeal, false)]
        [InlineData(QcSeal, CertificateType.QualifiedSeal, true)]
        [InlineData(QcSeal, CertificateType.QualifiedSigning | CertificateType.QualifiedSeal, true)]
        [InlineData(null, CertificateType.Public, true)]
        [InlineData(null, CertificateType.QualifiedSigning, false)]
        [InlineData(QcSign, CertificateType.All, true)]
        [InlineData(null, CertificateType.None, true)]
        public void CertificateTypeChoosesTheKindsListed(string qcType, CertificateType type, bool listed)
        {
            var cert = Load(MakeCertificate("CertDlg Type Test", qcType, 30));
            // Missing private key and self-signed are allowed because the generated certificate
            // has neither a key attached nor an issuer, so only the type decides the result.
            var options = CertDlg.CertSuitabilityOptions.AllowMissingPrivateKey | CertDlg.CertSuitabilityOptions.AllowSelfSigned;

            Assert.Equal(listed, CertDlg.IsSuitableCertificate(ref cert, null, null, type, options, out _));
        }

        // An expired certificate is left out unless the dialog is set to show invalid certificates too.
        [Theory]
        [InlineData(true, false)]
        [InlineData(false, true)]
        public void ExpiredCertificateIsListedOnlyWhenInvalidOnesAreShown(bool validOnly, bool listed)
        {
            var cert = Load(MakeCertificate("CertDlg Expired Test", QcSign, -1));
            // Expired because validDays is -1. The dialog options turn ShowValidCertificatesOnly
            // into suitability flags, and AllowMissingPrivateKey is added because the loaded
            // certificate carries no key.
            var dialogOptions = new CertDlg.CertDlgOptions(DialogConfiguration.ChooseCert) { ShowValidCertificatesOnly = validOnly };

            Assert.Equal(listed, CertDlg.IsSuitableCertificate(ref cert, null, null, CertificateType.All,
                dialogOptions.CertSuitabilityOptions | CertDlg.CertSuitabilityOptions.AllowMissingPrivateKey, out _));
        }

        /// <summary>
        /// Shows the dialog as a calling program does, with the user's login loaded, and lets it run until its load has listed
        /// the stores (the wait cursor goes).
        /// </summary>
        private static void ShowAndWaitForTheListing(CertDlg dlg, Action whileListed)
        {
            // Common.UserData is process-wide, so it is saved here and restored in finally even
            // when an assertion fails.
            CurrentUserData earlierUser = Common.UserData;
            try
            {
                Common.UserData = new CurrentUserData(true);
                // The worker's completion is posted through Mono's WinForms context.
                FormAccess.OnThisThread(() =>
                {
                    dlg.Show();
                    var clock = Stopwatch.StartNew();
                    // Pumps messages until the load resets the wait cursor, or for at most 60
                    // seconds; after a timeout whileListed still runs, so the test fails on its
                    // assertions instead of hanging.
                    while (dlg.Cursor == Cursors.WaitCursor && clock.Elapsed < TimeSpan.FromSeconds(60))
                    {
                        Application.DoEvents();
                    }
                    whileListed();
                });
            }
            finally
            {
                Common.UserData = earlierUser;
            }
        }

        // The dialog opens, reads the user's certificate stores in the background and lists the certificate put there, each value
        // under its heading, leaving out an expired one; choosing it closes the dialog with OK and hands the certificate back
        // with its chain.
        [Fact]
        public void DialogLoadsAndListsTheCertificatesOfTheStore()
        {
            // A unique name per run means only this run's rows match, not leftovers from another
            // run or the user's own certificates.
            string cn = "CertDlg Store Test " + Guid.NewGuid().ToString("N").Substring(0, 8);
            var x509 = new X509Certificate2(MakeCertificate(cn, null, 30, "CertDlg Issuer"));
            var expired = new X509Certificate2(MakeCertificate(cn + " expired", null, -1, "CertDlg Issuer"));
            // Both certificates go into the current user's personal store, where the dialog reads
            // them; finally removes them whatever happens.
            using (var store = new X509Store(StoreName.My, StoreLocation.CurrentUser))
            {
                store.Open(OpenFlags.ReadWrite);
                store.Add(x509);
                store.Add(expired);
            }
            try
            {
                using (var dlg = new CertDlg(DialogConfiguration.ChooseCert))
                {
                    ShowAndWaitForTheListing(dlg, () =>
                    {
                        ListView list = dlg.Controls.OfType<ListView>().Single();
                        // The expired certificate's name also starts with cn, so Single fails if
                        // it was listed: this checks that it was left out.
                        ListViewItem row = list.Items.Cast<ListViewItem>().Single(item => item.Text.StartsWith(cn));
                        // Sub-item 1 is the issuer column, which holds the issuer's CN.
                        Assert.Equal("CertDlg Issuer", row.SubItems[1].Text);
                        Assert.True(list.Enabled);

                        row.Selected = true;
                        // Selecting the row and clicking the accept button takes the path a user's
                        // choice takes, which sets DialogResult and the selection.
                        dlg.AcceptButton.PerformClick();

                        Assert.Equal(DialogResult.OK, dlg.DialogResult);
                        Assert.Equal(x509.RawData, dlg.selectedCert.CertificateBinary);
                        // No certificate named CertDlg Issuer is created, and the chain holds
                        // exactly one certificate.
                        Assert.Equal(1, dlg.chainStorage.Count);
                    });
                }
            }
            finally
            {
                using (var store = new X509Store(StoreName.My, StoreLocation.CurrentUser))
                {
                    store.Open(OpenFlags.ReadWrite);
                    store.Remove(x509);
                    store.Remove(expired);
                }
            }
        }

        // With the settings locked, the dialog's load leaves the time-stamp box disabled.
        [Fact]
        public void TimeStampBoxIsDisabledWhenTheSettingsAreLocked()
        {
            using (var dlg = new CertDlg(DialogConfiguration.ChooseCertWithTimeStamp))
            {
                // The private fields are reached by reflection and set before Show, because the
                // dialog's load is what disables the box; renaming either field breaks this test.
                typeof(CertDlg).GetField("_settingsLocked", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(dlg, true);
                var timeStamp = (CheckBox)typeof(CertDlg).GetField("timeStampCheckBox", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(dlg);

                ShowAndWaitForTheListing(dlg, () => Assert.False(timeStamp.Enabled));
                // The dialog was shown modeless, so it is closed before it is disposed.
                dlg.Close();
            }
        }
    }
}
