/*
 * Loads debug overrides from registry values and exposes them as read-only properties and
 * environment predicates: service environments, service URLs and SOFA connection settings. Load
 * must run before the properties hold anything but their defaults. Most values come from the key
 * returned by Util.GetCallerHKCU. The PDFA, QWS and AWS URLs and the ISDS environment come from
 * the Signer user key and are read only when Util.GetCallingApp reports the Signer. Environment
 * values are accepted only after a case-insensitive enum parse, and each setting falls back to a
 * default when its value is absent.
 */
using QuameLor.Core.Logging;
using System;


namespace QuameLor.Core
{
    public class DebugValues
    {
        private int SkipTaskCheckOption;

        public DebugValues() { }

        public string PDFA_Url { get; private set; }
        public string QWS_Url { get; private set; }
        public string AWS_Url { get; private set; }
        public ServiceEnvironment UserEnv { get; private set; }

        public bool UrlShortFormEnabled { get; private set; }
        public string SofaURL { get; private set; }
        public string SofaUser { get; private set; }
        public string SofaPass { get; private set; }
        /// <summary>
        /// True for any positive SkipTaskCheckOption; zero, the field's default, or a negative
        /// value gives false.
        /// </summary>
        public bool SkipTaskCheck { get { return SkipTaskCheckOption > 0; } }
        public NoParentMode NoParentBehavior { get; private set; }
        public ServiceEnvironment ISDSEnv { get; private set; }

        public enum NoParentMode
        {
            Default = 0,
            NoParentTopMost = 1,
            NoParentNoTopMost = 2,
        }

        public void Load()
        {
            const string MOJEID_ENV_PRE = nameof(ServiceEnvironment.Pre);
            const string MOJEID_ENV_DEV = nameof(ServiceEnvironment.Dev);
            const string MOJEID_ENV_PROD = nameof(ServiceEnvironment.Prod);
            const string MOJEID_ENV_TEST = nameof(ServiceEnvironment.Test);
            const string MOJEID_ENV_VITP = nameof(ServiceEnvironment.Vitp);
            // nameof yields the constant's own identifier, so each registry value name equals its
            // constant name, for example Debug_SOFAURL.
            const string Debug_SOFAURL = nameof(Debug_SOFAURL);
            const string Debug_SOFAUser = nameof(Debug_SOFAUser);
            const string Debug_SOFAPass = nameof(Debug_SOFAPass);
            const string Debug_SkipTaskCheck = nameof(Debug_SkipTaskCheck);
            const string Debug_NoParent = nameof(Debug_NoParent);
            const string Debug_UserEnv = nameof(Debug_UserEnv);
            const string Debug_PDFA_Url = nameof(Debug_PDFA_Url);
            const string Debug_QWS_Url = nameof(Debug_QWS_Url);
            const string Debug_AWS_Url = nameof(Debug_AWS_Url);
            const string Debug_ShorterUrlAllowed = nameof(Debug_ShorterUrlAllowed);
            const string Debug_ISDSEnv = nameof(Debug_ISDSEnv);

            // Most values below are read from this key; the Signer-specific ones use
            // Constants.Registry.Keys.User.SIGNER instead.
            var hkEntry = Util.GetCallerHKCU();

            // read UserEnv from registry..
            var _env = Util.Registry_GetValue_Safe(hkEntry, Debug_UserEnv, "", false) as string;
            if (!string.IsNullOrEmpty(_env))
            {
                Logger.Log("Ze systému načtena ENV:" + _env, Logger.Verbosity.DEFAULT);
                // Parsing ignores case, so "dev" and "DEV" both give Dev; Vitp is refused here
                // even though it parses.
                if (Enum.TryParse(_env, true, out ServiceEnvironment env) && env != ServiceEnvironment.Vitp)
                {
                    this.UserEnv = env;
                }
                else
                {
                    // A refused or unparsable value is only logged, and UserEnv keeps whatever it
                    // held before this call.
                    var msgUnsupportedEnv = $"Zadaná env:{_env} není akceptovatelná v tomto kontextu! Bude nastaveno jako PROD";
                    Logger.Log(msgUnsupportedEnv, Logger.Verbosity.DEFAULT);
                }


                // These URL overrides sit inside the UserEnv branch, so they are read only when a
                // non-empty Debug_UserEnv value exists and the caller is the Signer, whether or
                // not that value parsed.
                if (Util.GetCallingApp() == eCallingApp.Signer)
                {
                    this.PDFA_Url = Util.Registry_GetValue_Safe(Constants.Registry.Keys.User.SIGNER, Debug_PDFA_Url, "", false) as string;
                    if (!string.IsNullOrEmpty(this.PDFA_Url))
                    {
                        Logger.Log("Ze systému načtena PDFA_Url: " + this.PDFA_Url, Logger.Verbosity.DEFAULT);
                    }

                    this.QWS_Url = Util.Registry_GetValue_Safe(Constants.Registry.Keys.User.SIGNER, Debug_QWS_Url, "", false) as string;
                    if (!string.IsNullOrEmpty(this.QWS_Url))
                    {
                        Logger.Log("Ze systému načtena QWS_Url: " + this.QWS_Url, Logger.Verbosity.DEFAULT);
                    }

                    this.AWS_Url = Util.Registry_GetValue_Safe(Constants.Registry.Keys.User.SIGNER, Debug_AWS_Url, "", false) as string;
                    if (!string.IsNullOrEmpty(this.AWS_Url))
                    {
                        Logger.Log("Ze systému načtena AWS_Url: " + this.AWS_Url, Logger.Verbosity.DEFAULT);
                    }
                }

            }

            if (Util.GetCallingApp() == eCallingApp.Signer)
            {
                var _Setting_ISDSEnv = Util.Registry_GetValue_Safe(Constants.Registry.Keys.User.SIGNER, nameof(Debug_ISDSEnv), "", false) as string;
                // Unlike UserEnv, Test is the value refused here while Vitp is accepted; a missing
                // or empty value fails the parse and the whitespace check below skips it without
                // logging.
                if (Enum.TryParse(_Setting_ISDSEnv, true, out ServiceEnvironment ienv) && ienv != ServiceEnvironment.Test)
                {
                    this.ISDSEnv = ienv;
                }
                else if(!String.IsNullOrWhiteSpace(_Setting_ISDSEnv))
                {
                    Logger.Log("Envirotnment('" + _Setting_ISDSEnv + "') for ISDS nebylo správně nastaveno, měla by být například Dev, Vitp, Pre nebo Prod.", Logger.Verbosity.DEFAULT);
                }
            }

            // read ShorterUrlAllowed from registry..
            var _val_DSigLink = (int)(Util.Registry_GetValue_Safe(hkEntry, Debug_ShorterUrlAllowed, -1, false));
            // The default -1 applies when the value is absent; only exactly 1 enables the short
            // form, so 0, 2 or -1 all give false.
            this.UrlShortFormEnabled = _val_DSigLink == 1 ? true : false;


            // read SOFAURL from registry..
            this.SofaURL = Util.Registry_GetValue_Safe(hkEntry, Debug_SOFAURL, "", false) as string;

            // ..optionally even user..
            this.SofaUser = Util.Registry_GetValue_Safe(hkEntry, Debug_SOFAUser, null, false) as string;

            // ..and pass!
            this.SofaPass = Util.Registry_GetValue_Safe(hkEntry, Debug_SOFAPass, null, false) as string;
        }

        /// <summary>
        /// Each predicate is an exact comparison against the property set by Load, so before Load
        /// they test default(ServiceEnvironment).
        /// </summary>
        public bool UserEnv_IsPRE() { return this.UserEnv == ServiceEnvironment.Pre; }
        public bool UserEnv_IsDEV() { return this.UserEnv == ServiceEnvironment.Dev; }
        public bool UserEnv_IsTEST() { return this.UserEnv == ServiceEnvironment.Test; }
        public bool UserEnv_IsPROD() { return this.UserEnv == ServiceEnvironment.Prod; }

        /// <summary>
        /// There is no ISDS test predicate, which matches Load, since Load never assigns Test to
        /// ISDSEnv.
        /// </summary>
        public bool ISDS_IsPRE() { return this.ISDSEnv == ServiceEnvironment.Pre; }

        public bool ISDS_IsDEV() { return this.ISDSEnv == ServiceEnvironment.Dev; }
        public bool ISDS_IsVITP() { return this.ISDSEnv == ServiceEnvironment.Vitp; }
        public bool ISDS_IsPROD() { return this.ISDSEnv == ServiceEnvironment.Prod; }

    }
}
