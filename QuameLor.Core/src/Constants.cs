/*
 * Gathers the program's shared constants in one static class with nested groups: application
 * names, web-service endings and addresses, registry paths and value names, pipe names, list
 * colours, HTTP header names, work file names and XML names. Many members are aliases of another
 * member, so one literal feeds several names and changing it changes all of them. C# copies const
 * values into every assembly that reads them, so a changed const reaches another assembly only
 * when that assembly is rebuilt. Members set from ProtectedStrings.Get calls are plain static
 * fields, not consts, and get their values when their class is first initialized, in the order
 * they are written.
 */
using System;
using System.Drawing;
using QuameLor.Core.Login;
using static QuameLor.Core.Constants.Visualization;

namespace QuameLor.Core
{
    public static class Constants
    {

        /// <summary>
        /// Because this is a const, any test on it is fixed when the reading code is compiled, so
        /// changing it needs a rebuild of each assembly that reads it.
        /// </summary>
        public const Boolean Debug = false ;

        /// <summary>
        /// 1024 × 1024 = 1048576 bytes, the binary megabyte.
        /// </summary>
        public const Int64 MEGABYTE = 1048576;

        public const string APP_NAME_SIGNER_LONG = "Long-Term Docs Signer";
        public const string APP_NAME_SIGNER_SHORT = "Signer";
        /// <summary>
        /// The short endings are the last path segment alone, and the long ones add the folder
        /// before it: "/ltd.asmx" against "/ltd/ltd.asmx".
        /// </summary>
        public const string URL_WS_END_LTD_SHORT = "/ltd.asmx";
        public const string URL_WS_END_QWS_SHORT = "/default.asmx";
        public const string URL_WS_END_LTD = "/ltd/ltd.asmx";
        public const string URL_WS_END_QWS = "/lansatro/default.asmx";
        /// <summary>
        /// The Offline names are aliases of the endings above, so each pair always holds the same
        /// text.
        /// </summary>
        public const string URL_Ending_LTD_Offline = URL_WS_END_LTD;
        public const string URL_Ending_LTD_Offline_ShortForm = URL_WS_END_LTD_SHORT;
        public const string URL_Ending_QWeb_Offline = URL_WS_END_QWS;
        public const string URL_Ending_QWeb_Offline_ShortForm = URL_WS_END_QWS_SHORT;
        /// <summary>
        /// The same text is exposed again as XML.Attributes.ATTR_ENCRYPTION.
        /// </summary>
        public const string XML_ATTR_ENCRYPTION_MODE = "encryption-mode";

        public const bool USE_ISSUER_IN_VISSIGN = true;
        public const bool USE_SIGNATURE_BREACH_WARNING = true;
        public const bool TSA_LOGIN_IN_REGISTRY = true;

        public const bool USE_PROXY_SETTINGS = true;

        // URI scheme do handleru
        public const string SCHEME_CALL_SIGNER = "call-signer";
        /// <summary>
        /// These two schemes include their trailing colon and SCHEME_CALL_SIGNER does not, so code
        /// that joins or compares them must treat the two forms differently.
        /// </summary>
        public const string SCHEME_JLNP = "jnlp:";
        public const string SCHEME_FORMFLOW = "formflow:";

        /// <summary>
        /// 7 × 60 × 1000 = 420000 milliseconds.
        /// </summary>
        internal const Int32 SEVEN_MINUTES_AS_MS = 420000;

        internal const Int32 INT32_NO_VALUE = -999999;

        /// <summary>
        /// 20 / (24 × 60) = 0.0138888…, cut after nine digits, so the value is a hair under twenty
        /// minutes: 0.013888888 × 1440 = 19.99999872 minutes.
        /// </summary>
        internal const Double TWENTY_MINUTES_AS_DAY_DOUBLE = 0.013888888;

        /// <summary>
        /// Dividing centimetres by this gives inches, e.g. 5.08 / 2.54 = 2 inches.
        /// </summary>
        internal const Double CM_PER_INCH = 2.54;

        #region Standalone počínaje touto verzí

        /// <summary>
        /// This is held as text, and the Regex.APP_VERSION pattern accepts it because it has two
        /// numeric parts.
        /// </summary>
        public const string SIGNER_STANDALONE_SINCE_VERSION = "5.0";

        #endregion

        #region CLOSEEXPIRATION

        public const int CLOSEEXPIRATION_THRESHOLD = 30;

        #endregion

        #region Certs

        /// <summary>
        /// These are two distinct selectors, 1 and 2, one for each name of a certificate.
        /// </summary>
        public const Int16 CERT_SUBJECT = 1;
        public const Int16 CERT_ISSUER = 2;
        public const Int32 ERROR_REVOCATION_CHECK_FAILURE = 384;

        #endregion

        #region HSM
        #region Autostart
        /// <summary>
        /// The same text is also Registry.Values.AUTOSTART and REG_ENT_START_WITH_WIN, so renaming
        /// it changes the name the Run-key entry is written and looked up under.
        /// </summary>
        public const string ETOKEN_AUTOSTART_APP_NAME = "seldetor eToken";
        public const string ETOKEN_ASSEMBLY_NAME = "eToken";
        /// <summary>
        /// The three pipe names share a prefix and differ only in the last character of its first
        /// part. Both ends of a named pipe must use exactly the same name, so a one-character slip
        /// here joins a different pipe.
        /// </summary>
        internal const string PIPE_ID_HANDSHAKE = "F3AC5B78C6CC_eToken_Handshake";
        internal const string PIPE_ID_fALLBACK = "F3AC5B78C6CD_eToken";
        internal const string PIPE_ID_HANDSHAKE_RESPONSE = "F3AC5B78C6CE_eToken";
        /// <summary>
        /// The two provider names differ only in the case of the last word. SignerKSP_Name exposes
        /// the lower-case one and KSP_Name the other.
        /// </summary>
        internal const string KSP_NAME = "Dalvavia Cloud Key Storage Provider";
        internal const string KSP_NAME_OLDSTYLE = "Dalvavia Cloud Key Storage provider";
        internal const string CSP_NAME = "Dalvavia Cloud Cryptographic Provider";
        /// <summary>
        /// These public aliases let other assemblies read the internal names above.
        /// </summary>
        public const string KSP_Name = KSP_NAME;
        public const string SignerKSP_Name = KSP_NAME_OLDSTYLE;
        public const string CSP_Name = CSP_NAME;
        #endregion

        /// <summary>
        /// Color is a struct and cannot be a const, so these are static readonly fields that are
        /// set when the class is initialized.
        /// </summary>
        public static class Colors
        {
            public static readonly Color LVI_BLUETOOTH = Color.Blue;
            public static readonly Color LVI_QSCD = Color.Green;
            public static readonly Color LVI_NONQSCD = Color.Chocolate;
            public static readonly Color LVI_HSM = Color.DarkOrchid;
            public static readonly Color LVI_UNAVAILABLE = Color.Silver;
            /// <summary>
            /// The three-argument FromArgb overload gives a fully opaque colour (alpha 255).
            /// </summary>
            public static readonly Color LVI_CLOSEEXPIRATION = Color.FromArgb(222, 172, 7);

            #region signature colors
            public static readonly Color SIGNATURE_VALID = Color.Green;
            public static readonly Color SIGNATURE_INDETERMINATE = Color.DarkOrange;
            public static readonly Color SIGNATURE_INVALID = Color.Red;
            #endregion

            #region certificate list colors
            /// <summary>
            /// This takes the system window-text colour instead of a fixed value, so it follows the
            /// Windows colour scheme.
            /// </summary>
            public static readonly Color CERT_OK = SystemColors.WindowText;
            public static readonly Color REMOTE_CREDS = Color.DarkBlue;
            /// <summary>
            /// Background colours stay light, so the item text remains readable on them.
            /// </summary>
            public static readonly Color CERT_NATIVEHSM_BACKGROUND = Color.Lavender;
            public static readonly Color CERT_ZACL_RECOMMENDED = Color.Honeydew;
            #endregion
        }


        #region PIN cache
        /// <summary>
        /// All lifetimes here are in minutes, and the default of 5 lies between the minimum of 1
        /// and the normal maximum of 60.
        /// </summary>
        public const int PinCache_Lifetime_Minimum = 1; //minut
        public const int PinCache_Lifetime_Maximum_Default = 60; //minut
        public const int PinCache_Lifetime_Default = 5; //minut

        /// <summary>
        /// The multiplier scales the normal 60-minute ceiling: 60 × 24 = 1440 minutes, one day, for
        /// the extra lifetime.
        /// </summary>
        public const int PinCache_Lifetime_Extra_Multiplier = 24;
        public const int PinCache_Lifetime_Maximum_Extra = 60 * PinCache_Lifetime_Extra_Multiplier; //minut

        public const string PinCachePipeID = "D335A061B5C4_Signer"; //reserved win pipe name
        public const string PipeCommand_GetPinCacheMode = "_Signer_sjbGK9_GetPinCacheMode";
        #endregion PIN cache

        #region Handshake

        internal const string PIPE_ID_HANDSHAKE_ARG1 = "SignerLoginAgentPipe";
        internal const string PIPE_ID_HANDSHAKE_ARG2 = "SignerLoginAgentHandshakePipe";

        #endregion Handshake

        #endregion

        /// <summary>
        /// Being an enum constant, this is fixed at compile time like the strings.
        /// </summary>
        public const LoginEncryptionMode DEFAULT_ENCRYPTION_MODE = LoginEncryptionMode.ProtectedPassword;

        /// <summary>
        /// These fields get their text from ProtectedStrings.Get during static initialization.
        /// Because they are not const, they cannot appear in attributes, switch labels or other
        /// const expressions.
        /// </summary>
        public static string REG_ENT_TSA_PASS = ProtectedStrings.Get(21693);
        public static string REG_ENT_PROXY_PASS = ProtectedStrings.Get(21734);
        public static string REG_ENT_LOGIN_PASS = ProtectedStrings.Get(21779);
        /// <summary>
        /// Obsolete only makes the compiler warn at each use; the fields still get their values.
        /// </summary>
        [Obsolete] public static string REG_ENT_ISDS_USER = ProtectedStrings.Get(21824);
        [Obsolete] public static string REG_ENT_ISDS_PASS = ProtectedStrings.Get(21867);
        public static string REG_ENT_ISDS_LOGINS = ProtectedStrings.Get(21910);
        public static string REG_ENT_BTSECTOKEN = ProtectedStrings.Get(21957);
        public static string REG_ENT_APPLOGINS = ProtectedStrings.Get(21998);
        public static string APP_NAME_ETOKEN = ProtectedStrings.Get(22043);

        public static class URL
        {
            public const string SIGNER = "https://www.vendor.example/signer";
            public const string ETOKEN = "https://www.vendor.example/e-token";
            [Obsolete] public const string DEFAULT_GENCERT = "https://www.stampservice.example/testca/genuc";
            public const string QS_REGISTER = "https://www.vendor.example/lansatro";
            public const string TS_BUY = "http://vendor.example/links/buyqts";
            public const string MANAGE_ACCOUNT = "http://vendor.example/links/login";

            /// <summary>
            /// Each service has four environments. The LIVE, TEST and PRE addresses end in the
            /// short endings above, /ltd.asmx for LTD and /default.asmx for QWS.
            /// </summary>
            internal const string LTD_LIVE = "https://pdfa.signservice.example/ltd.asmx";
            internal const string LTD_TEST = "https://pdfatest.signservice.example/ltd.asmx";
            internal const string LTD_PRE = "https://pdfapre.signservice.example/ltd.asmx";
            internal const string LTD_DEV = "https://pdfadev2.signservice.example/LTD.asmx";
            internal const string QWS_LIVE = "https://qws.signservice.example/default.asmx";
            internal const string QWS_TEST = "https://qwstest.signservice.example/default.asmx";
            internal const string QWS_PRE = "https://qwspre.signservice.example/default.asmx";
            internal const string QWS_DEV = "https://qwsdev2.signservice.example/default.asmx";
            /// <summary>
            /// This points at the live environment, so code using QWS, like XMLRPC below, reaches
            /// production.
            /// </summary>
            internal const string QWS = QWS_LIVE;
            /// <summary>
            /// The default PDF (LTD) web service of each environment.
            /// </summary>
            internal const string XMLRPC = LTD_LIVE;
            internal const string XMLRPC_TEST = LTD_TEST;
            internal const string XMLRPC_PRE = LTD_PRE;
            internal const string XMLRPC_DEV = LTD_DEV;
            /// <summary>
            /// Endings swapped when an LTD address is turned into its QWS address and back; the
            /// DIFERENTIAL pair is the short form.
            /// </summary>
            internal const string WS_SIGN_CALL = URL_WS_END_LTD;
            internal const string WS_SIGN_DIFERENTIAL_XMLRPC = URL_WS_END_LTD_SHORT;
            internal const string QWS_SIGN_ASHX = URL_WS_END_QWS;
            internal const string QWS_SIGN_DIFERENTIAL_ASHX = URL_WS_END_QWS_SHORT;
            /// <summary>
            /// A lower-case LTD address ending in SIGNER_WS_XMLRPC gets its last path segment
            /// replaced by SIGNER_TSA to give the time-stamp address of the same service.
            /// </summary>
            internal const string SIGNER_WS_XMLRPC = URL_WS_END_LTD_SHORT;
            internal const string SIGN_SERVICES = "/";
            internal const string SIGNER_TSA = "tsa.asmx";
            public const string SUPPORT = "https://www.vendor.example/support";
            internal const string ELEARNING = "http://vendor.example/links/register";

            internal const string ID_DEV = "https://iddev2.vendor.example/Fac2/QS602ID/Login?logintype=602ID";

            public const string DEFAULT_GETPROXY = "https://www.google.cz";
            /// <summary>
            /// This is set at static initialization like the fields above, so it cannot be used
            /// where a const is required.
            /// </summary>
            public static string DEFAULT_TIMESTAMP = ProtectedStrings.Get(168950);
            [Obsolete] public static string DEFAULT_TIMESTAMP_SECUSTAMP = ProtectedStrings.Get(169017);
        }

        public static class Registry
        {
            #region constants
            /// <summary>
            /// These are the full root hive names as written at the start of a registry path, e.g.
            /// HKEY_CURRENT_USER followed by a backslash and a subkey.
            /// </summary>
            public const string HKCR = "HKEY_CLASSES_ROOT";
            public const string HKCC = "HKEY_CURRENT_CONFIG";
            public const string HKCU = "HKEY_CURRENT_USER";
            public const string HKLM = "HKEY_LOCAL_MACHINE";
            #endregion

            #region keys
            public static class Keys
            {
                public static class Machine
                {
                    /// <summary>
                    /// SIGNER_KB and SIGNER_LOGIN_AGENT append to SIGNER, and static initializers
                    /// run in the order written. If these lines were moved above SIGNER, it would
                    /// still be null at that point, and string concatenation treats null as empty,
                    /// so only the appended part would remain.
                    /// </summary>
                    public static readonly string SIGNER = ProtectedStrings.Get(175889);
                    public static readonly string SIGNER_KB = SIGNER + ProtectedStrings.Get(176012);
                    public static readonly string SIGNER_LOGIN_AGENT = SIGNER + ProtectedStrings.Get(176019);
                    public static readonly string ETOKEN = ProtectedStrings.Get(176042);
                    public static readonly string AUTOSTART = ProtectedStrings.Get(176135);
                }
                public static class User
                {
                    public static readonly string SIGNER = ProtectedStrings.Get(176265);
                    /// <summary>
                    /// This passes the same number as Machine.SIGNER_KB, but appends it to the user
                    /// SIGNER key instead of the machine one.
                    /// </summary>
                    public static readonly string SIGNER_KB = SIGNER + ProtectedStrings.Get(176012);
                    [Obsolete] public static readonly string KEYCHAIN = ProtectedStrings.Get(176386);
                    public static readonly string ETOKEN = ProtectedStrings.Get(176487);
                    public static readonly string AUTOSTART = ProtectedStrings.Get(176578);
                    /// <summary>
                    /// The eToken key relative to HKEY_CURRENT_USER, for OpenSubKey and CreateSubKey.
                    /// </summary>
                    public const string GLOBALS = Subkeys.ETOKEN;
                }
                /// <summary>
                /// Although it sits under Keys, this holds the value name "HomeFolder", as an alias
                /// of Values.HOMEFOLDER.
                /// </summary>
                public const string REG_KEY_HOME_FOLDER = Values.HOMEFOLDER;
            }
            #endregion

            #region subkeys
            /// <summary>
            /// These paths are relative to a hive and have no leading backslash, which is the form
            /// RegistryKey.OpenSubKey and CreateSubKey expect.
            /// </summary>
            public static class Subkeys
            {
                #region signer
                public const string SIGNER = @"Software\Dalvavia\Long-Term Docs Signer";
                #endregion

                #region etoken
                /// <summary>
                /// The Obsolete attribute here only warns; it does not stop the key from being
                /// read.
                /// </summary>
                [Obsolete("Legacy, ale zachovavam kvuli presunu polozek do HKCU eTokenu, takze nemazat!")]
                public const string KEYCHAIN = @"Software\Dalvavia\Keychain602";
                #endregion

                #region eToken
                public const string ETOKEN = @"Software\Dalvavia\eToken";
                #endregion

                /// <summary>
                /// Under HKLM or HKCU this is the Windows key whose values each hold a command line
                /// that is started at logon.
                /// </summary>
                internal const string RUN = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Run";
            }
            #endregion

            #region hodnoty
            public static class Values
            {

                public const string WSINTERVAL = "WSInterval";
                public const string INSTALLDIR = "InstallDir";


                #region autorizace
                /// <summary>
                /// These three names are aliased below as LTDAUTH_URL, LTDAUTH_USR and LTDAUTH_PSW,
                /// and AUTH_PASS also as REG_SUB_AUTH_KEY.
                /// </summary>
                internal const string AUTH_URL = "AuthURL";
                internal const string AUTH_USER = "AuthUser";
                internal const string AUTH_PASS = "AuthPass";
                #endregion
                #region proxy
                internal const string PROXY_MODE = "ProxyMode";
                internal const string PROXY_URL = "ProxyURL";
                internal const string PROXY_USER = "ProxyUser";
                internal const string PROXY_PASS = "ProxyPass";
                internal const string PROXY_COMPAT = "ProxyCompat";
                #endregion
                internal const string WS_TIMEOUT = "WSTimeOut";
                /// <summary>
                /// Its Obsolete message names LOGENABLED as the value to use.
                /// </summary>
                [Obsolete("Od 12.12.2018 se jiz nepouziva. Pouzij LOGENABLED.")]
                internal const string LOGDISABLED = "LogDisabled";
                internal const string LOGENABLED = "LogEnabled";
                internal const string CUSTOMLOGFILE = "CustomLogFile";
                internal const string MAXLOGMB = "MaxLogMB";
                internal const string DEBUG_SAVEUNRESOLVEDCERTIFICATES = "Debug_SaveUnresolvedCertificates";
                internal const string SKIPCERTORIGINCHECK = "SkipCertOriginCheck";
                internal const string LOGCERTEXCLUSIONREASON = "LogCertExclusionReason";
                internal const string SHOWUNAVAILABLECERTS = "ShowUnavailableCerts";
                internal const string CERTLISTTIMEOUT = "CertListTimeout";
                internal const string CERTLISTTHREADS = "CertListThreads";
                internal const string LOGINENCRYPTIONMODE = "LoginEncryptionMode";
                internal const string FORCEUILANG = "ForceUILang";
                internal const string MINIMUMKEYLENGTH_SIGN = "MinimumKeyLength_Sign";
                internal const string PINCACHEMODE = "PINCacheMode";
                internal const string VISCHECKBOXMODE = "VisualizationCheckboxMode";
                internal const string SIGRESERVEDSPACE = "SignatureReservedSpace";
                internal const string NATIVEHWCERTCHECK = "NativeHWCertCheck";
                internal const string HOMEFOLDER = "HomeFolder";

                #region the same values under the names RegistrySettings reads them by
                /// <summary>
                /// These aliases change whenever their targets change.
                /// </summary>
                internal const string VERBOSE_LOGFILE = LOGENABLED;
                internal const string LOG_FILE = CUSTOMLOGFILE;
                internal const string LOG_EXCLUSION_REASON = LOGCERTEXCLUSIONREASON;
                internal const string HW_CERT_CHECK = NATIVEHWCERTCHECK;
                internal const string PIN_CACHE_MODE = PINCACHEMODE;
                internal const string MINIMUM_SIGNATURE_KEY_LENGTH = MINIMUMKEYLENGTH_SIGN;
                internal const string PROXY_USR = PROXY_USER;
                internal const string PROXY_PWD = PROXY_PASS;
                internal const string LTDAUTH_URL = AUTH_URL;
                internal const string LTDAUTH_USR = AUTH_USER;
                internal const string LTDAUTH_PSW = AUTH_PASS;
                /// <summary>
                /// A bare eToken here resolves to the nested Values.eToken class, which is the
                /// nearest in scope, even though it is declared further down. Consts can refer to
                /// later declarations because they do not depend on initialization order.
                /// </summary>
                internal const string AUTOLOGIN = eToken.AUTOLOGIN;
                internal const string NOTIFYALREADYRUNNING = eToken.ALREADYRUNNINGMESSAGE;
                internal const string SHOWNONEWCERTIFICATESMSG = eToken.SHOW_NONEWCERTS_MESSAGE;
                /// <summary>
                /// Unlike its neighbours, this alias is public, so it is visible outside the
                /// assembly.
                /// </summary>
                public const string Provider = eToken.PROVIDER;
                /// <summary>
                /// The value name under the Run key, and the switch written after the quoted path
                /// in it.
                /// </summary>
                internal const string AUTOSTART = ETOKEN_AUTOSTART_APP_NAME;
                internal const string INSTALLED_BY_ETOKEN = "AutoStart";
                #endregion


                public static class eToken
                {
                    public const string ALREADYRUNNINGMESSAGE = "AlreadyRunningMessage";
                    public const string AUTOLOGIN = "AutoLogin";
                    public const string AUTOLOGOUT = "AutoLogout";
                    public const string LOGINTIMEOUT = "LoginTimeout";
                    public const string PROVIDER = "Provider";
                    public const string IMPORT_RULE = "ExpiredHSMImportRule";
                    public const string REMOVAL_RULE = "ExpiredHSMRemovalRule";
                    public const string PINCACHE_ACTIVE = "PinCacheActive";
                    public const string PINCACHE_LIFETIME = "PinCacheLifetime";
                    public const string PINCACHE_EXTRA_LIFETIME = "PinCacheExtraLifetime";
                    public const string UPDATEINTERVAL = "UpdateInterval";
                    public const string OMIT_TRAYSTARTNOTIFICATION = "OmitTrayStartNotification";
                    public const string INSTALLED_FROM_BUNDLE = "InstalledFromBundle";
                    public const string KEYCHAIN_HKCU_DATA_COPIED = "KeychainHKCUDataCopied";
                    public const string SHOW_NONEWCERTS_MESSAGE = "ShowNoNewCertsMessage";
                }
            }

            public static class ValueNames
            {
                /// <summary>
                /// Values the user sets in the signer key.
                /// </summary>
                public static class UserSet
                {
                    /// <summary>
                    /// DWORD: absent or 0 keeps the default, 2 selects the CSP, any other value the KSP.
                    /// </summary>
                    public const string STORE_PROVIDER_TYPE = "StoreProviderType";
                }
            }
            #endregion
        }

        public static class Regex
        {
            public const string APP_VERSION = @"^\d+(\.\d+){1,3}$";
            /// <summary>
            /// This matches only the bare 8-4-4-4-12 hexadecimal form with hyphens. A GUID written
            /// with surrounding braces or without hyphens fails.
            /// </summary>
            public const string GUID = @"^([0-9A-Fa-f]{8}[-][0-9A-Fa-f]{4}[-][0-9A-Fa-f]{4}[-][0-9A-Fa-f]{4}[-][0-9A-Fa-f]{12})$";
            /// <summary>
            /// This needs at least two numeric arcs: "2.25" matches, but "2" and "2..5" do not.
            /// OID.CertificateExtensions.COCOM_FILTER matches it.
            /// </summary>
            public const String OID = @"^[0-9]+(\.[0-9]+)+$";
        }

        public static class Providers
        {
            public static class JsonKeys
            {
                public const string USERDATA_USER = "user";
                public const string USERDATA_PASS = "pass";
                public const string USERDATA_URL = "url";

                public const string USERDATA_FF_URL = "FFURL";
                public const string USERDATA_FF_USERID = "FFUserID";
                public const string USERDATA_FF_ORGID = "FFOrgID";

                public const string USERDATA_USERSPACE = "userspace";
                public const string USERDATA_ACCESSTOKEN = "accessToken";
            }
            public static class Errors
            {
                public const UInt32 WRONG_PIN = 12;
                public const UInt32 CANCELLED = 1223;
                public const UInt32 KEY602_TIMEOUT = 1460;
                public const UInt32 KEY602_REJECTED = 4320;
            }
        }

        public static class EnvVars
        {
            /// <summary>
            /// These names are read again through EnvironmentVariables, where ETOKEN_HOME appears
            /// as TOKEN_LTD_APP_FOLDER.
            /// </summary>
            public const string SIGNER_HOME = "602SIGNER_HOME";
            public const string ETOKEN_HOME = "602ETOKEN_HOME";
        }

        public static class PostSignum
        {
            /// <summary>
            /// The default of 4096 stays above the minimum of 3072.
            /// </summary>
            public const Int32 DEFAULT_KEYLENGTH = 4096;
            public const Int32 MINIMUM_KEYLENGTH = 3072;
        }


        #region eToken

        /// <summary>
        /// This is a different class from Registry.Values.eToken, which is why REG_ENT_AUTOLOGIN
        /// and its neighbours name that one fully.
        /// </summary>
        public static class eToken
        {

            #region application invoker paths
            public static class Invoker
            {
                public const string SIGNER = "/Signer";
                public const string KSP = "/602KSP";
                public const string CSP = "/602CSP";
                public const string AUTOSTART = "/AutoStart";
                public const string MSI = "/MSI";
            }
            #endregion

            #region startovací parametry programu / service
            public static class StartParameter
            {
                public const string Quiet = "-q";
                public const string NoLogin = "-nologin";
                public const string AutoStartUpdate = "-autostartupdate";
                public const string RemoveAutoStart = "-removeautostart";
            }
            #endregion
        }


        #endregion

        #region eToken

        public const Int32 HSM_PIN_MIN_LENGTH = 5;
        public const Int32 HSM_PUK_MIN_LENGTH = 8;

		public const Int32 CRL_DEFAULT_LIFETIME = 5; //sekund

        /// <summary>
        /// 2500 milliseconds is 2.5 seconds.
        /// </summary>
        public const Int32 ETOKEN_CHECK_INTERVAL_MS = 2500;

        #endregion

        #region ASN1
        /// <summary>
        /// HTTP header names compare case-insensitively, so the lower-case "traceparent" and the
        /// mixed-case names behave alike on the wire.
        /// </summary>
        public static class Headers
        {
            public const string Authorization = "Authorization";
            public const string Traceparent = "traceparent";
            public const string UserAgent = "User-Agent";
            public const string XRT = "X-RT";
            public const string XSecToken = "X-SecToken";
            public const string XTSReason = "X-TS-Reason";
            public const string XUserAgent = "X-User-Agent";
            public const string XUserEnv = "X-User-Env";
            public const string XUserLang = "X-User-Lang";
            public const string XUserName = "X-User-Name";
            public const string XUserRole = "X-User-Role";
            public const string XUserSpace = "X-UserSpace";
            public const string XUserTrial = "X-User-Trial";
            //CSPI-536
            public const string XInternalID = "X-Internal-ID";
            //CSPI-1736
            public const string XDateTime = "X-DateTime";
        }
        public static class Visualization
        {
            public const String AREA_DESIGN_ANNOTATION_CONTENT = "LTDS_Visual_Area";
            internal static class AnnotationImageContent
            {
                public const String SETTINGS = "$SettingsImage$";
                public const String TORIGHT = "$DefaultImage$";
            }
            internal static class DefaultVisualReferences
            {
                internal const String DEFAULT_ANNOTATION_IMAGE_FILE = "LTS_image_2.png";
                internal const String DEFAULT_ANNOTATION_QRCODE_IMAGE_FILE = "LTS_image_3.png";
                internal const String DEFAULT_VISUAL_AREA_APPEARANCE_FILE = "LTDS_image_2021.png";
            }

        }

        /// <summary>
        /// A real encoded length is never negative, so -1 cannot be confused with any actual
        /// length.
        /// </summary>
        public const Int32 ASN1_INDEFINITE_LENGTH = -1;


        internal static class FileConstants
        {
            // Použít pro ukládané/zálohované soubory
            internal const String WorkFileSecure = "s602ltds.save.pdf";

            // Použít pro soubory, do kterých nebude ukládano
            internal const String WorkFileRO = "s602ltds.tosign.pdf";

            // Použít pro výstupní soubory
            internal const String WorkFileOut = "s602ltds.signed.pdf";

            /// <summary>
            /// All work files share one prefix and the .pdf extension and differ only in the middle
            /// part, so they can sit side by side in one folder.
            /// </summary>
            internal const String WorkDisplayFile = "s602ltds.display.pdf";
            internal const String WorkFileRemap = "s602ltds.rmsgn.pdf";
            internal const String WorkFileBackup = "s602ltds.backup.pdf";
            internal const String WorkFileInputFix = "s602ltds.inputfix.pdf";
        }

        #endregion

        #region Error
        internal const String ERROR_ID_NOTSUPPORTED_MULTIPLE_XADES_ENVELOPED = "multiple_xades_enveloped";
        #endregion

        #region Registry names used in the settings dialog and the login data
        /// <summary>
        /// The names below are shown in the log text only.
        /// </summary>
        public const string REG_ENT_START_WITH_WIN = ETOKEN_AUTOSTART_APP_NAME;
        /// <summary>
        /// Written in full, because a bare eToken here would resolve to Constants.eToken, which has
        /// no such members.
        /// </summary>
        public const string REG_ENT_AUTOLOGIN = Registry.Values.eToken.AUTOLOGIN;
        public const string REG_ENT_NOTIFY_ALREADY_RUNNING = Registry.Values.eToken.ALREADYRUNNINGMESSAGE;
        public const string REG_ENT_SHOW_NEW_CERTIFICATES_MESSAGE = Registry.Values.eToken.SHOW_NONEWCERTS_MESSAGE;
        /// <summary>
        /// Prefix of the product keys under HKEY_CURRENT_USER; "ETOKEN" appended gives the eToken
        /// key (registry names ignore case).
        /// </summary>
        public const string REG_KEY_SETTINGS = @"Software\Dalvavia\";
        /// <summary>
        /// The value that holds the protected password of the stored service login.
        /// </summary>
        public const string REG_SUB_AUTH_KEY = Registry.Values.AUTH_PASS;
        /// <summary>
        /// The log file name used when logging is switched on from the settings dialog.
        /// </summary>
        public const string REG_VALUE_LOG_FILE_PATH = "eToken.log";

        public static class ProductStrings
        {
            /// <summary>
            /// This is an alias of Registry.Subkeys.SIGNER, a path relative to a hive.
            /// </summary>
            public const string SIGNERSUBKEY = Registry.Subkeys.SIGNER;
        }
        #endregion

        #region Environment and folders
        public static class EnvironmentVariables
        {
            /// <summary>
            /// These aliases cross names: the token folder reads ETOKEN_HOME and the lite signer
            /// folder reads SIGNER_HOME.
            /// </summary>
            public const string TOKEN_LTD_APP_FOLDER = EnvVars.ETOKEN_HOME;
            public const string SIGNER_LITE_APP_FOLDER = EnvVars.SIGNER_HOME;
        }

        public static class LocalAppData
        {
            public const string FOLDER_NAME = "Dalvavia";
            /// <summary>
            /// Environment variables in it are expanded before use.
            /// </summary>
            public const string BACKUP_ZIPPED_FOLDER = @"%LOCALAPPDATA%\Dalvavia\Backup";
        }

        /// <summary>
        /// The calling application of a process that was not started from a tool window.
        /// </summary>
        public static class ToolWindow
        {
            public const eCallingApp None = eCallingApp.eToken;
        }

        public static class Character
        {
            public const char SLASH = '/';
        }

        /// <summary>
        /// File name, without extension, of the user's signature image copied into the application
        /// data folder.
        /// </summary>
        public const string SIGNATURE_IMAGE_FILE_NAME = "SignatureImage";
        #endregion

        #region Signing profiles
        /// <summary>
        /// Image markers of a signing profile; they are the keywords ImagePathResolver knows: the
        /// built-in default image, and the user's own image.
        /// </summary>
        public const string ATTR_IMAGE_NULL = "Visualization";
        /// <summary>
        /// The profile directory and image file names are built by putting these prefixes in front
        /// of a further part.
        /// </summary>
        public const string ATTR_IMAGE_PROGRAM = "Incoming";
        public const string C_SIGNING_PROFILES_DIR = "SigningProfile_";
        public const string C_SIGNING_PROFILES_FILE_PREFIX = "image_";
        /// <summary>
        /// A profile's certificate hash starts with these when the certificate is an HSM or SBT
        /// one; they are the label prefixes of those certificates.
        /// </summary>
        public const string CERT_HASH_SUFFIX_HSM = "hsm:";
        public const string CERT_HASH_SUFFIX_SBT = "sbt:";
        public const string CHECK_PROFILE_CERTREVOCATION = "checkCertRevocation";
        public const string CHECK_PROFILE_CERTREVOCATION_FAILUREWARNING = "checkCertRevocationFailureWarning";

        public static class OID
        {
            public static class CertificateExtensions
            {
                /// <summary>
                /// Private extension marking certificates that are never offered in the list.
                /// </summary>
                public const string COCOM_FILTER = "2.25.183734392734592634726104936551846912738";
            }
        }
        #endregion

        #region Logins
        /// <summary>
        /// This takes its text from AppLogin, so it follows any change made there.
        /// </summary>
        public const string INTEGRATION_LOGIN_END_POINT = AppLogin.NODE_VERIFYING_ENDPOINT;
        public const string INTEGRATION_LOGIN_ENVIRONMENT = "ServiceEnvironment";
        /// <summary>
        /// A role starting with the plan prefix carries the plan number after its last '-'.
        /// </summary>
        public const string LOGIN_ROLE_LANSATRO = "Lansatro";
        /// <summary>
        /// LOGIN_ROLE_LANSATRO is itself the start of this prefix, so a StartsWith test for the
        /// plain role also matches plan roles. For example, "Lansatro-Plan-2" carries plan 2.
        /// </summary>
        public const string LOGIN_ROLE_QS_PLAN_PREFIX = "Lansatro-Plan-";
        /// <summary>
        /// This is an alias of URL.QS_REGISTER.
        /// </summary>
        public const string QUALIFIED_SIGNER_SERVICE_URL = URL.QS_REGISTER;
        public const string REGISTRATION_URL_602ID = "https://id.vendor.example/Fac2/QS602ID/Register";
        public const string REGISTRATION_URL_602ID_DEV = "https://iddev2.vendor.example/Fac2/QS602ID/Register";

        public static class Http
        {
            /// <summary>
            /// {0} is empty for production and the lower-case environment name otherwise.
            /// </summary>
            public const string URL_ACCOUNT_INFO = "https://sofa{0}.signservice.example/accountinfo";
        }

        public static class XML
        {
            public static class Elements
            {
                public static class Login
                {
                    /// <summary>
                    /// These XML names are taken from AppLogin, so the stored logins and the
                    /// reading code use the same element names.
                    /// </summary>
                    public const string ELEMENT_LOGINS_ROOT = AppLogin.NODE_ROOT;
                    public const string ELEMENT_LOGIN = AppLogin.NODE_LOGIN;
                }
            }
            public static class Attributes
            {
                public const string ATTR_TYPE = AppLogin.ATTR_TYPE;
                /// <summary>
                /// This is an alias of XML_ATTR_ENCRYPTION_MODE, the text "encryption-mode".
                /// </summary>
                public const string ATTR_ENCRYPTION = XML_ATTR_ENCRYPTION_MODE;
            }
        }

        /// <summary>
        /// This is a composite format string. string.Format puts its first argument in place of
        /// {0}, e.g. a message "denied" gives "Pipe access failed: denied".
        /// </summary>
        public const string PipeAccessException = "Pipe access failed: {0}";
        #endregion
    }



}
