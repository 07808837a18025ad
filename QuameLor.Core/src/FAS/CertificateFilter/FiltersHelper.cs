using QuameLor.Core.ClassExtensions;
using SBX509;

namespace QuameLor.Core.FAS.CertificateFilter
{
    /// <summary>
    /// The icon of a listed certificate (image index in the list; NO_ICON shows none).
    /// </summary>
    public enum AvailableCertificate
    {
        NO_ICON = -1,
        SUITABLE = 0,
        NATIVEHSM_SUITABLE = 1,
        REMOTE_CREDS = 2
    }

    public static class Fas
    {
        /// <summary>
        /// Whether the certificate counts as one with a private key; without the check every certificate does.
        /// </summary>
        public static bool HasCertificateWithPrivateKey(TElX509Certificate cert, bool checkForPrivateKeyExistence)
        {
            return !checkForPrivateKeyExistence || cert.PrivateKeyExists;
        }
    }

    public static class FiltersHelper
    {
        public static bool IsNativeHSMCertificate(TElX509Certificate cert)
        {
            return cert.IsFromNativeHSM();
        }

        /// <summary>
        /// A certificate kept in the Windows store with no device behind it: not native HSM, eToken or other hardware.
        /// </summary>
        public static bool IsGenericCertificate(TElX509Certificate cert)
        {
            return !cert.IsFromNativeHSM() && !cert.IsFromEToken() && !cert.IsOnHardware(out _);
        }
    }

    public static class RuleCertificateFilter
    {
        public const string Name = "RuleCertificateFilter";
    }

    /// <summary>
    /// The form server task's list of allowed certificates as a rule of the certificate dialog. A task that sets no
    /// list (no filter) has no rule for any certificate.
    /// </summary>
    public static class FASCertificateFilterExtension
    {
        public static bool HasCertificateFilteringRule(this FASCertificateFilter filter, TElX509Certificate cert)
        {
            return filter != null && cert != null;
        }

        public static int Check(this FASCertificateFilter filter, TElX509Certificate cert, CertDlg.CertSuitabilityOptions options, out string reason)
        {
            var resolved = cert;
            if (filter.Resolve(ref resolved))
            {
                reason = "The certificate is on the task's list.";
                return Core.CertificateFilter.ALLOW;
            }
            reason = "The certificate is not on the task's list.";
            return Core.CertificateFilter.FILTER_OUT.HASH;
        }
    }
}
