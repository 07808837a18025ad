/*
 * Builds a certificate cache key by prefixing its alias with the current user's selected
 * organization ID, or with nothing.
 */
using QuameLor.Core.HSM;


namespace App
{
    using QuameLor.Core;

    public static class CertificateExtensions
    {
        public static string GetCacheKey(this HSMCertificate certificate)
        {
            var user = ClientState.CurrentUser;
            return (user?.FFAuth?.SelectedFFOrganization?.ID ?? string.Empty) + certificate.Alias;
        }
    }

}
