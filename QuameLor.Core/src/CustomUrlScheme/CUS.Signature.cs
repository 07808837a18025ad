using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using QuameLor.Core.Exceptions;
using QuameLor.Core.FAS;
using SBX509;

namespace QuameLor.Core.CustomUrlScheme
{
    public partial class CUS
    {
        /// <summary>
        /// Signs data.Data (SHA-256) with the certificate's private key, RSA (PKCS#1 v1.5) or
        /// ECDSA, and checks the signature against the certificate's public key; a signature that
        /// fails the check is still returned, with pkvrInvalidSignature. Throws when the key
        /// cannot be used, for example when the user cancels or the PIN is wrong.
        /// </summary>
        public static void GetSignature(FormSignData data, TElX509Certificate cert, out byte[] signedData, out string certAsBase64, out TSBPublicKeyVerificationResult verificationResult)
        {
            if (data == null)
                throw new ArgumentNullException(nameof(data));
            if (cert == null)
                throw new ArgumentNullException(nameof(cert));

            byte[] content = data.Data ?? new byte[0];
            certAsBase64 = Convert.ToBase64String(cert.CertificateBinary);

            X509Certificate2 x509 = cert.ToX509Certificate2(true);
            using (RSA rsa = x509.GetRSAPrivateKey())
            {
                if (rsa != null)
                {
                    signedData = rsa.SignData(content, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
                    using (RSA pub = x509.GetRSAPublicKey())
                    {
                        verificationResult = pub.VerifyData(content, signedData, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1)
                            ? TSBPublicKeyVerificationResult.pkvrSuccess
                            : TSBPublicKeyVerificationResult.pkvrInvalidSignature;
                    }
                    return;
                }
            }
            using (ECDsa ecdsa = x509.GetECDsaPrivateKey())
            {
                if (ecdsa != null)
                {
                    signedData = ecdsa.SignData(content, HashAlgorithmName.SHA256);
                    using (ECDsa pub = x509.GetECDsaPublicKey())
                    {
                        verificationResult = pub.VerifyData(content, signedData, HashAlgorithmName.SHA256)
                            ? TSBPublicKeyVerificationResult.pkvrSuccess
                            : TSBPublicKeyVerificationResult.pkvrInvalidSignature;
                    }
                    return;
                }
            }
            throw new AlgorithmMismatchException("The certificate has no RSA or ECDSA private key to sign with.");
        }
    }
}
