/*
 * Builds certificates with BouncyCastle, loads them into TElX509Certificate and checks the core's
 * extension methods. These cover the qualified type taken from the QcType statement, the rule for
 * QSCD, how the display name is put together from CN and O, and the document signing extended key
 * usage. Every certificate shares one key and one serial, and each test looks at only one
 * certificate, so they never meet.
 */
using System;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;
using QuameLor.Core;
using QuameLor.Core.ClassExtensions;
using SBX509;
using Xunit;
using BcBigInteger = Org.BouncyCastle.Math.BigInteger;

namespace Tests
{
    /// <summary>
    /// The certificate rules of TElX509CertificateExtension on certificates made here. They are made with BouncyCastle
    /// because Mono has no CertificateRequest.
    /// </summary>
    public class CertificateRulesTests
    {
        /// <summary>
        /// QC statement OIDs: compliance, SSCD, the QcType statement, and its e-signature and
        /// e-seal values.
        /// </summary>
        private const string QcCompliance = "0.4.0.1862.1.1";
        private const string QcSSCD = "0.4.0.1862.1.4";
        private const string QcType = "0.4.0.1862.1.6";
        private const string QcTypeESign = "0.4.0.1862.1.6.1";
        private const string QcTypeESeal = "0.4.0.1862.1.6.2";

        /// <summary>
        /// Generated once for the class; every certificate here is signed with it.
        /// </summary>
        private static readonly AsymmetricCipherKeyPair Key = MakeKey();

        private static AsymmetricCipherKeyPair MakeKey()
        {
            var generator = new RsaKeyPairGenerator();
            generator.Init(new KeyGenerationParameters(new SecureRandom(), 1024));
            return generator.GenerateKeyPair();
        }

        /// <summary>A certificate with the names given; extend adds its extensions.</summary>
        private static TElX509Certificate MakeCert(string subject, string issuer, Action<X509V3CertificateGenerator> extend = null)
        {
            var generator = new X509V3CertificateGenerator();
            generator.SetSerialNumber(BcBigInteger.ValueOf(0x0A1B));
            // Subject and issuer are parsed from DN strings, so a test can leave out CN or O.
            generator.SetSubjectDN(new X509Name(subject));
            generator.SetIssuerDN(new X509Name(issuer));
            generator.SetNotBefore(DateTime.UtcNow.AddDays(-1));
            generator.SetNotAfter(DateTime.UtcNow.AddDays(1));
            generator.SetPublicKey(Key.Public);
            extend?.Invoke(generator);
            var cert = new TElX509Certificate();
            // The certificate is DER-encoded and loaded from that buffer, as a certificate from a
            // file or store would be.
            cert.LoadFromBuffer(generator.Generate(new Asn1SignatureFactory("SHA256WithRSA", Key.Private)).GetEncoded());
            return cert;
        }

        private static TElX509Certificate MakeQcCert(params Asn1Encodable[] statements)
        {
            // Puts the given statements into the qcStatements extension, added by its OID and
            // marked non-critical.
            return MakeCert("CN=Signer", "CN=CA", g => g.AddExtension("1.3.6.1.5.5.7.1.3", false, new DerSequence(statements)));
        }

        /// <summary>
        /// With no info OIDs, a statement is just its OID. Otherwise the OIDs become a sequence of
        /// statement info; for example, Statement(QcType, QcTypeESign) gives SEQUENCE { QcType,
        /// SEQUENCE { QcTypeESign } }.
        /// </summary>
        private static Asn1Encodable Statement(string oid, params string[] infoOids)
        {
            var id = new DerObjectIdentifier(oid);
            if (infoOids.Length == 0)
                return new DerSequence(id);
            return new DerSequence(id, new DerSequence(Array.ConvertAll(infoOids, o => (Asn1Encodable)new DerObjectIdentifier(o))));
        }

        [Theory]
        [InlineData(QcTypeESign, QualifiedCertificateType.ESIGN)]
        [InlineData(QcTypeESeal, QualifiedCertificateType.ESEAL)]
        [InlineData("0.4.0.1862.1.6.3", QualifiedCertificateType.WEB)]
        [InlineData("0.4.0.1862.1.6.9", QualifiedCertificateType.Unknown)]
        public void QualifiedTypeIsTheQcTypeStatement(string typeOid, QualifiedCertificateType expected)
        {
            // The compliance statement comes first, so the type has to be found among several
            // statements; a QcType value outside the known ones gives Unknown.
            var cert = MakeQcCert(Statement(QcCompliance), Statement(QcType, typeOid));

            Assert.Equal(expected, cert.GetQualifiedCertificateType());
        }

        [Fact]
        public void QualifiedTypeIsNullWithoutQcType()
        {
            Assert.Null(MakeCert("CN=Signer", "CN=CA").GetQualifiedCertificateType());
            // An SSCD statement without a QcType statement still gives null, as does a certificate
            // with no QC extension at all.
            Assert.Null(MakeQcCert(Statement(QcCompliance), Statement(QcSSCD)).GetQualifiedCertificateType());
        }

        [Theory]
        [InlineData(QcTypeESign, true, true)]
        [InlineData(QcTypeESign, false, false)]
        [InlineData(QcTypeESeal, true, false)]
        public void QscdNeedsESignTypeAndQscdStatement(string typeOid, bool withQscd, bool expected)
        {
            // QSCD is reported only when both the SSCD statement and the e-signature type are
            // present; an e-seal with SSCD does not count.
            var cert = withQscd
                ? MakeQcCert(Statement(QcCompliance), Statement(QcSSCD), Statement(QcType, typeOid))
                : MakeQcCert(Statement(QcCompliance), Statement(QcType, typeOid));

            Assert.Equal(expected, cert.IsQualifiedOnQSCD());
        }

        [Theory]
        [InlineData("CN=Signer,O=Org", CertDisplayNameOptions.CommonName, "Signer")]
        [InlineData("CN=Signer,O=Org", CertDisplayNameOptions.CommonNameAndOrg, "Signer (Org)")]
        [InlineData("O=Org", CertDisplayNameOptions.CommonNameAndOrg, "Org")]
        [InlineData("CN=Signer,O=Org", CertDisplayNameOptions.CommonNameOrOrg, "Signer")]
        [InlineData("O=Org", CertDisplayNameOptions.CommonNameOrOrg, "Org")]
        [InlineData("CN=Signer,O=Org", CertDisplayNameOptions.Org, "Org")]
        [InlineData("O=Org", CertDisplayNameOptions.CommonName, "")]
        [InlineData("CN=Signer", CertDisplayNameOptions.Org, "")]
        public void DisplayNameFollowsTheOptions(string subject, CertDisplayNameOptions options, string expected)
        {
            var cert = MakeCert(subject, "CN=Issuer CA,O=CA Org");

            // With 1 the subject's name is used. If a wanted part is missing, the result falls
            // back to the other part or to an empty string, never null; for example, "O=Org" gives
            // "Org" for CommonNameAndOrg and "" for CommonName.
            Assert.Equal(expected, cert.GetCertDisplayName(1, options));
        }

        [Fact]
        public void DisplayNameOfAnyOtherPersonIsTheIssuers()
        {
            var cert = MakeCert("CN=Signer,O=Org", "CN=Issuer CA,O=CA Org");

            // With 2 the issuer's CN and O are used in the same "CN (O)" form.
            Assert.Equal("Issuer CA (CA Org)", cert.GetCertDisplayName(2, CertDisplayNameOptions.CommonNameAndOrg));
        }

        [Theory]
        [InlineData("1.3.6.1.5.5.7.3.36", true)]
        [InlineData("1.3.6.1.5.5.7.3.2", false)]
        public void DocumentSigningUsageIsACustomExtendedKeyUsage(string usageOid, bool expected)
        {
            // A single non-critical extended usage: the document signing OID counts, and any other
            // usage such as client authentication does not.
            var cert = MakeCert("CN=Signer", "CN=CA",
                g => g.AddExtension(X509Extensions.ExtendedKeyUsage, false, new DerSequence(new DerObjectIdentifier(usageOid))));

            Assert.Equal(expected, cert.HasDocumentSigningExtendedKeyUsage());
        }
    }
}
