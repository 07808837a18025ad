/*
 * Checks that the core's ASN.1 parser and CMS classes read signed data built by standard
 * libraries, by comparing what they return with what was put in. One RSA key pair, made once for
 * the class, signs every certificate, CMS signature and timestamp token. MakeSignedCms signs
 * content with .NET's SignedCms, using a BouncyCastle certificate carried over through a PKCS#12
 * blob. FirstSigner walks the parsed tree down to the first SignerInfo. The tests check version,
 * content, digest, signing time, signature size and scheme, a timestamp token's TSTInfo, and
 * PKCS7DataExtractor's copy of the content.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Org.BouncyCastle.Asn1;
using PkcsObjectIdentifiers = Org.BouncyCastle.Asn1.Pkcs.PkcsObjectIdentifiers;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Cms;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Tsp;
using Org.BouncyCastle.X509;
using QuameLor.Core;
using QuameLor.Core.ASN1.Classes;
using QuameLor.Core.ASN1.Model;
using Xunit;
using BcAttribute = Org.BouncyCastle.Asn1.Cms.Attribute;
using BcBigInteger = Org.BouncyCastle.Math.BigInteger;
using SignerInfo = QuameLor.Core.ASN1.Classes.SignerInfo;

namespace Tests
{
    public class Asn1Tests
    {
        private const string Sha256Oid = "2.16.840.1.101.3.4.2.1";
        private static readonly DateTime SigningTime = new DateTime(2024, 5, 6, 7, 8, 9, DateTimeKind.Utc);
        /// <summary>
        /// Static and shared, so the 2048-bit key is generated only once; its size is why the
        /// signature asserted below is 256 bytes long.
        /// </summary>
        private static readonly AsymmetricCipherKeyPair Key = MakeKey();

        private static AsymmetricCipherKeyPair MakeKey()
        {
            var generator = new RsaKeyPairGenerator();
            generator.Init(new KeyGenerationParameters(new SecureRandom(), 2048));
            return generator.GenerateKeyPair();
        }

        /// <summary>
        /// Self-signed: issuer and subject are the same name, the serial is 1, and validity spans a
        /// day either side of now so the certificate is current whenever the test runs. The extend
        /// callback adds extensions before signing, as the timestamp test does for the TSA usage.
        /// </summary>
        private static Org.BouncyCastle.X509.X509Certificate MakeCert(string cn, Action<X509V3CertificateGenerator> extend = null)
        {
            var generator = new X509V3CertificateGenerator();
            var name = new X509Name("CN=" + cn);
            generator.SetSerialNumber(BcBigInteger.One);
            generator.SetIssuerDN(name);
            generator.SetSubjectDN(name);
            generator.SetNotBefore(DateTime.UtcNow.AddDays(-1));
            generator.SetNotAfter(DateTime.UtcNow.AddDays(1));
            generator.SetPublicKey(Key.Public);
            extend?.Invoke(generator);
            return generator.Generate(new Asn1SignatureFactory("SHA256WithRSA", Key.Private));
        }

        // A SignedCms holding content, signed with SHA-256 and a signing time attribute.
        private static byte[] MakeSignedCms(byte[] content)
        {
            // CmsSigner needs an X509Certificate2 with its private key, so the BouncyCastle key
            // and certificate are packed into a PKCS#12 store, saved, and loaded back below with
            // the same password.
            var store = new Pkcs12StoreBuilder().Build();
            store.SetKeyEntry("k", new AsymmetricKeyEntry(Key.Private), new[] { new X509CertificateEntry(MakeCert("Signer")) });
            var pfx = new MemoryStream();
            store.Save(pfx, "pw".ToCharArray(), new SecureRandom());
            // Passing false makes the signature attached, so the content is embedded; the content
            // assertion and PKCS7DataExtractor both read it from there.
            var cms = new SignedCms(new System.Security.Cryptography.Pkcs.ContentInfo(content), false);
            var signer = new CmsSigner(new X509Certificate2(pfx.ToArray(), "pw", X509KeyStorageFlags.Exportable));
            signer.DigestAlgorithm = new Oid(Sha256Oid);
            // Adds the signing time as a signed attribute, which gives
            // SignedAttributes.SigningTime a value to compare.
            signer.SignedAttributes.Add(new Pkcs9SigningTime(SigningTime));
            cms.ComputeSignature(signer);
            return cms.Encode();
        }

        // Walks ContentInfo -> [0] SignedData -> signerInfos (the last set) -> first SignerInfo.
        private static SignerInfo FirstSigner(byte[] der)
        {
            // Object 1 of the ContentInfo is the [0] wrapper that follows the content type OID,
            // and GetFirstChild steps into it to reach the SignedData sequence.
            var signedData = ASN1Parser.GetObject(ref der).GetObjectAt(1).GetFirstChild();
            // digestAlgorithms is also a SET and comes earlier, so the last SET is taken to reach
            // signerInfos, whatever optional fields lie between them.
            return new SignerInfo((ASN1Sequence)signedData.objects.Last(o => o is ASN1Set).GetFirstChild());
        }

        [Fact]
        public void SignedCmsIsReadBySignedDataAndSignerInfo()
        {
            byte[] content = { 1, 2, 3 };
            byte[] der = MakeSignedCms(content);

            // Unlike FirstSigner, SignedData is handed the [0] wrapper itself rather than the
            // sequence inside it.
            var signedData = new SignedData(ASN1Parser.GetObject(ref der).GetObjectAt(1) as ASN1A0Attribute);
            // The signer is identified by issuer and serial, CmsSigner's default, and the content
            // type is data, which makes the version 1.
            Assert.Equal("1", signedData.Version);
            Assert.Equal(content, ((ASN1Object)signedData.ContentInfo).GetFirstChild().Value);
            Assert.NotNull(signedData.PKCS7CertificateData);

            var signer = FirstSigner(der);
            Assert.Equal(Sha256Oid, signer.DigestAlgorithmOIDStr);
            // The attribute holds raw UTCTime text (two-digit year, down to seconds, Z for UTC),
            // so SigningTime is compared in that form.
            Assert.Equal("240506070809Z", Encoding.ASCII.GetString(signer.SignedAttributes.SigningTime.Value));
            // The messageDigest attribute is SHA-256 of the content because DigestAlgorithm was
            // set to Sha256Oid.
            Assert.Equal(SHA256.Create().ComputeHash(content), signer.SignedAttributes.MessageDigestOctet.Value);
            Assert.Equal(256, signer.Signature.Value.Length);
            Assert.Equal(SignatureAlgorithm.eSignatureScheme.RSA_PKCS1, signer.SignatureAlgorithm.SignatureScheme);
        }

        // A timestamp token added to the signer as unsigned attribute: its SignedData yields the TSTInfo.
        [Fact]
        public void TimestampTokenInUnsignedAttributesGivesTSTInfo()
        {
            byte[] der = MakeSignedCms(new byte[] { 4, 5 });
            // BouncyCastle's token generator accepts only a certificate carrying a critical
            // extended key usage for time stamping, so the TSA certificate is given one.
            var tsaCert = MakeCert("TSA", g => g.AddExtension(X509Extensions.ExtendedKeyUsage, true,
                new ExtendedKeyUsage(KeyPurposeID.id_kp_timeStamping)));
            var tsGenerator = new TimeStampTokenGenerator(Key.Private, tsaCert, TspAlgorithms.Sha256, "1.2.3.4");
            tsGenerator.SetTsa(new GeneralName(new X509Name("CN=Test TSA")));
            // The 32-byte imprint only has to match SHA-256's length; its contents are never
            // checked.
            var request = new TimeStampRequestGenerator().Generate(TspAlgorithms.Sha256, new byte[32]);
            var genTime = new DateTime(2024, 6, 7, 8, 9, 10, DateTimeKind.Utc);
            // The fixed serial and genTime make the token's time predictable; the token is taken
            // as the DER of its CMS ContentInfo.
            byte[] token = tsGenerator.Generate(request, BcBigInteger.Two, genTime).ToCmsSignedData().GetEncoded("DER");

            // BouncyCastle rebuilds the signed data with the token as the signer's unsigned
            // signature-timestamp attribute. Unsigned attributes lie outside the signature, so the
            // existing signature stays as it was.
            var cms = new CmsSignedData(der);
            var bcSigner = cms.GetSignerInfos().GetSigners().Cast<SignerInformation>().First();
            var unsigned = new Org.BouncyCastle.Asn1.Cms.AttributeTable(new Asn1EncodableVector(
                new BcAttribute(PkcsObjectIdentifiers.IdAASignatureTimeStampToken, new DerSet(Asn1Object.FromByteArray(token)))));
            cms = CmsSignedData.ReplaceSigners(cms, new SignerInformationStore(SignerInformation.ReplaceUnsignedAttributes(bcSigner, unsigned)));

            var unsignedAttributes = FirstSigner(cms.GetEncoded("DER")).UnsignedAttributes;
            // The token is itself a ContentInfo, so object 1 is again the [0] wrapper that
            // SignedData expects.
            var tokenSignedData = new SignedData(unsignedAttributes.TimeStampToken.GetFirstChild().GetObjectAt(1) as ASN1A0Attribute);
            // For a timestamp token, ContentInfo comes back as a TSTInfo rather than raw content;
            // IsType checks this and casts it.
            var tstInfo = Assert.IsType<TSTInfo>(tokenSignedData.ContentInfo);
            // TSTInfo.Time is in local time, so the UTC genTime is converted before the
            // comparison.
            Assert.Equal(genTime.ToLocalTime(), tstInfo.Time);
            Assert.NotNull(tstInfo.GeneralName);
            Assert.Equal(genTime.ToLocalTime(), new TSTInfo(unsignedAttributes.TSTSignedData as ASN1A0Attribute).Time);
            // With only the one signature timestamp present, the archive timestamp list is empty
            // rather than null.
            Assert.Empty(unsignedAttributes.ArchiveTimeStamps);
        }

        // Content of 5000 bytes comes out whole although it is copied in 2048-byte chunks.
        [Fact]
        public void PKCS7DataExtractorCopiesTheSignedContent()
        {
            // 5000 bytes means two full 2048-byte chunks and a last one of 904. The byte values
            // cycle, so a chunk copied out of order would not match.
            byte[] content = Enumerable.Range(0, 5000).Select(i => (byte)i).ToArray();
            var output = new MemoryStream();

            long size = PKCS7DataExtractor.ExtractDataFromStream(new MemoryStream(MakeSignedCms(content)), output);

            Assert.Equal(content.Length, size);
            // The extractor leaves the output stream rewound to position 0.
            Assert.Equal(0, output.Position);
            Assert.Equal(content, output.ToArray());
        }
    }
}
