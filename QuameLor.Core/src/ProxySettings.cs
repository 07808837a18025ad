namespace QuameLor.Core
{
    /// <summary>
    /// The proxy the program's web requests go through. Util.LoadProxySettings fills it from the
    /// registry (RegistrySettings.Proxy), the settings dialog changes it and saves it back, and
    /// Util.ApplyProxy applies it to a request.
    /// </summary>
    public class ProxySettings
    {
        /// <summary>
        /// Stored in the registry as a number; a stored mode counts only when it is above zero
        /// (RegistrySettings.Proxy.LoadModeInt). The core and the tray program name the same
        /// three modes differently, so each has both names.
        /// </summary>
        public enum ProxyMode
        {
            NO_PROXY = 1,
            IE_PROXY = 2,
            CUSTOM_PROXY = 3,
            /// <summary>
            /// Obsolete; Util.LoadProxySettings turns it into IE_PROXY.
            /// </summary>
            AUTO = 4,

            None = NO_PROXY,
            SystemIE = IE_PROXY,
            CustomURL = CUSTOM_PROXY,
        }

        /// <summary>
        /// Without a usable registry value the system (IE) proxy is used.
        /// </summary>
        public ProxyMode Mode { get; set; } = ProxyMode.IE_PROXY;

        public string URL { get; set; }

        public string Username { get; set; }

        public string Password { get; set; }

        /// <summary>
        /// HTTP/1.0 compatibility: no "Expect: 100-continue".
        /// </summary>
        public bool HTTP10Compatibility { get; set; }

        /// <summary>
        /// Settings that came from HKLM are set by the administrator, so the user can't change
        /// them.
        /// </summary>
        public bool Editable => !RegistrySettings.Proxy.LoadedFromHKLM;
    }
}
