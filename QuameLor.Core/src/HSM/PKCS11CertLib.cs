using QuameLor.Core.HSMService;
using SBX509;

namespace QuameLor.Core.HSM
{
    /// <summary>
    /// Looks a certificate up among the certificates of the PKCS#11 tokens.
    /// </summary>
    public static class PKCS11CertLib
    {
        /// <summary>
        /// The token's record of the certificate; null when no token holds it. No PKCS#11 library is loaded in this
        /// build, so no token is there to hold one.
        /// </summary>
        public static PKCS11CertInfo2 GetCertInfo(TElX509Certificate cert)
        {
            return null;
        }
    }
}
