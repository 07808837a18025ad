namespace QuameLor.Core.HSM
{
    /// <summary>
    /// Whether the HSM (remote signing) may serve the certificate dialog.
    /// </summary>
    public static class TSA
    {
        /// <summary>The settings let the HSM certificates be listed.</summary>
        public static bool HSMEnabled => RegistrySettings.ListHSMCertificates;

        /// <summary>The HSM setting given holds for the logged-in account: enabled, and the account may sign remotely.</summary>
        public static bool CompareConfig(bool hsmEnabled)
        {
            return hsmEnabled && Common.UserData != null && Common.UserData.RemoteSigningAvailable;
        }
    }
}
