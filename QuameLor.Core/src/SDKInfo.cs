/*
 * Parses a semicolon-separated list of key=value pairs describing an SDK installation and its
 * licence into publicly read-only properties. Each pair is matched case-insensitively against
 * attribute names taken from the resources. Unknown keys and pairs without '=' are ignored, and a
 * later duplicate overwrites an earlier one. Some keys have side effects during parsing: the
 * logging key switches logging on or off in every registered configuration, and several keys are
 * written to the log. IsValid then requires a product name and rejects the data when either expiry
 * date parses and lies in the past.
 */
using System;
using QuameLor.Core.ClassExtensions;
using QuameLor.Core.Config;
using QuameLor.Core.Logging;

namespace QuameLor.Core
{
    public class SDKInfo
    {
        public bool FromFormFlowAuth = false;

        const decimal MAX_REQUEST_LENGTH_MIN_SANE = 1048576;//1MB
        const decimal MAX_REQUEST_LENGTH_MAX_SANE = 10485760; //10 MB
        const decimal MAX_REQUEST_LENGTH_DEFAULT = 5242880; //5 MB

        /// <summary>
        /// Null or empty input leaves every property at its default, so IsValid returns false.
        /// Otherwise RawString keeps the input exactly as given.
        /// </summary>
        public SDKInfo(String str)
        {
            if (string.IsNullOrEmpty(str))
            {
                return;
            }
            RawString = str;
            String[] shlup = str.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
            char[] equal = new[] { '=' };
            {
                foreach (String pseglick in shlup)
                {
                    // Split has no limit, so only the text between the first and second '=' is
                    // kept as the value: a=b=c gives b.
                    String[] bloup = pseglick.Trim().Split(equal);

                    if (bloup.Length >= 2)
                    {
                        // Quotes are removed anywhere in the value, not just at its ends, so "x"
                        // gives x and x"y gives xy.
                        string value = bloup[1].Trim().Replace("\"", "");
                        if (bloup[0].EqualsIgnoreCase(Properties.Resources.ATTRIBUTE_PRODUCT))
                        {
                            ProductName = value;
                        }
                        else if (bloup[0].EqualsIgnoreCase(Util.ATTRIBUTE_VERSION))
                        {
                            Version = value;
                        }
                        else if (bloup[0].EqualsIgnoreCase(Properties.Resources.ATTRIBUTE_WS_VERSION) || bloup[0].EqualsIgnoreCase(Properties.Resources.ATTRIBUTE_WS_VERSION_OLD))
                        {
                            WSVersion = value;
                        }
                        else if (bloup[0].EqualsIgnoreCase(Properties.Resources.ATTRIBUTE_CHECK_LICENSE))
                        {
                            CheckLicense = value;
                        }
                        else if (bloup[0].EqualsIgnoreCase(Properties.Resources.ATTRIBUTE_EXPIRATION))
                        {
                            Expiration = value;
                        }
                        else if (bloup[0].EqualsIgnoreCase(Properties.Resources.ATTRIBUTE_LICENCED_FOR))
                        {
                            LicenceFor = value;
                        }
                        else if (bloup[0].EqualsIgnoreCase(Properties.Resources.ATTRIBUTE_INSTALL_DIR))
                        {
                            InstallDir = value;
                        }
                        else if (bloup[0].EqualsIgnoreCase(Properties.Resources.ATTRIBUTE_ENVIRONMENT))
                        {
                            Logger.Log(Properties.Resources.SDK_DATA_FOUND_ENVIRONMENT + value, Logger.Verbosity.DEFAULT);
                            Environment = value;
                        }
                        else if (bloup[0].EqualsIgnoreCase(Properties.Resources.ATTRIBUTE_MAX_REQUEST_LENGTH))
                        {
                            // Only values from 1 MB to 10 MB inclusive are accepted. 2097152 is
                            // stored, while 20971520 or text that does not parse keeps the 5 MB
                            // default.
                            if (decimal.TryParse(bloup[1], out var decLongLen))
                            {
                                var longLen = decLongLen.ToLong();
                                if (longLen >= MAX_REQUEST_LENGTH_MIN_SANE && longLen <= MAX_REQUEST_LENGTH_MAX_SANE)
                                {
                                    MaxRequestLength = longLen;
                                }
                            }
                        }
                        else if (bloup[0].EqualsIgnoreCase(Properties.Resources.ATTRIBUTE_LOGGING))
                        {
                            Logger.Log(Properties.Resources.SDK_DATA_FOUND_LOGGING + value, Logger.Verbosity.DEFAULT);
                            // A value that does not parse leaves the flag false, which turns
                            // logging off for every component group.
                            bool.TryParse(value, out var f_endpoint_wants_logging);
                            foreach (var config in ConfigurationManager.Configurations)
                            {
                                // The argument labels the caller as SDKInfo.SDKInfo(str). Settings
                                // are fetched, changed and applied for each configuration in turn.
                                var settings = config.ProvideSettings($"{nameof(SDKInfo)}.{nameof(SDKInfo)}({nameof(str)})");
                                settings.SetForAllComponentGroups(f_endpoint_wants_logging);
                                config.ApplySettings(settings);
                            }
                        }
                        else if (bloup[0].EqualsIgnoreCase(Properties.Resources.ATTRIBUTE_REMOTE_SIGNING))
                        {
                            Logger.Log(Properties.Resources.SDK_DATA_FOUND_REMOTE_SIGNING + value, Logger.Verbosity.DEFAULT);
                            // Only a value equal to Util.CONFIG_YES enables it. Any other text
                            // sets false, even after an earlier pair enabled it.
                            RemoteSigning = Util.CONFIG_YES.Equals(value);
                        }
                        else if (bloup[0].EqualsIgnoreCase(Properties.Resources.ATTRIBUTE_LIC_CERT_VALID_TO))
                        {
                            LicCertValidTo = value;
                        }
                        else if (bloup[0].EqualsIgnoreCase(Properties.Resources.ATTRIBUTE_HSM_CERTIFICATES_MANAGEMENT))
                        {
                            Logger.Log(Properties.Resources.SDK_DATA_FOUND_HSM_MGMT + value, Logger.Verbosity.DEFAULT);
                            HSMCertsManagement = Util.CONFIG_YES.Equals(value);
                        }
                    }
                }
            }
        }
        public string RawString { get; private set; }
        public string ProductName { get; private set; }
        public string Version { get; private set; }
        public string WSVersion { get; private set; }
        public string CheckLicense { get; private set; }
        public string Expiration { get; private set; }
        public string LicenceFor { get; private set; }
        public string InstallDir { get; private set; }
        public string Environment { get; private set; }

        /// <summary>
        /// Maximum length of a request containing unsigned file content
        /// </summary>
        public long MaxRequestLength { get; } = MAX_REQUEST_LENGTH_DEFAULT.ToLong();

        public bool LogClientSignature { get; } = true;

        public bool RemoteSigning { get; private set; } = false;
        public string LicCertValidTo { get; private set; }
        public bool HSMCertsManagement { get; private set; } = false;

        /// <summary>
        /// A missing ProductName alone makes the data invalid. A date that fails to parse is not
        /// treated as expired, so only parseable dates in the past reject the data.
        /// </summary>
        public bool IsValid()
        {
            if (string.IsNullOrEmpty(ProductName))
            {
                return false;
            }

            if (!string.IsNullOrEmpty(Expiration))
            {
                if (DateTime.TryParse(Expiration, out var expTime))
                {
                    // ToLocalTime treats a parse result of unspecified kind as UTC. A plain date
                    // with no offset is therefore shifted by the local UTC offset before it is
                    // compared with DateTime.Now.
                    var localtime = expTime.ToLocalTime();

                    if (localtime.CompareTo(DateTime.Now) < 0)
                    {
                        return false;
                    }
                }
            }

            if (!string.IsNullOrEmpty(LicCertValidTo))
            {
                // The same expiry check is applied to LicCertValidTo, and either check alone can
                // reject the data.
                if (DateTime.TryParse(LicCertValidTo, out var expTime))
                {
                    var localtime = expTime.ToLocalTime();

                    if (localtime.CompareTo(DateTime.Now) < 0)
                    {
                        return false;
                    }
                }
            }

            return true;
        }
    }
}
