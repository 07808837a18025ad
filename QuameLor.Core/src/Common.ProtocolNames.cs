using SBX509;
using QuameLor.Core.ClassExtensions;

namespace QuameLor.Core
{
    /// <summary>
    /// Common: the names of the custom-URL-scheme (FAS) protocol, HTTP and header names, and the
    /// signature image markers.
    /// </summary>
    public partial class Common
    {
        #region FAS request and response XML
        /// <summary>
        /// Prefix of the links that carry a task; it is removed before the task is decoded.
        /// </summary>
        public const string APP_PROTOCOL_SCHEME = Constants.SCHEME_CALL_SIGNER + ":";

        /// <summary>
        /// Responses are written in the default namespace, without a prefix, as the general error
        /// response is.
        /// </summary>
        public const string FAS_XML_NAMESPACE = "http://www.vendor.example/securitytoken/Identification.asmx";
        public const string FAS_XML_PREFIX = "";
        public const string XMLNameSpaceDeclaration = "xmlns";
        public const string Version = "version";
        public const string CURRENT_FAS_PROTOCOL_VER = "1.0";

        public const string TaskRootElement = "task";
        public const string RequestRootElement = "request";

        public const string ExportRootElement = "Export";
        public const string TaskElement = "task";
        public const string APPMESSAGEElement = "appmessage";
        public const string APPVERSION_PROTOCOLVERSIONS_ATTRIBUTE = "protocols";
        public const string TaskID = "taskid";
        public const string AppDataElement = "data";
        public const string ResponseNode = "response";

        /// <summary>
        /// The element named after the task inside the response; the names follow the protocol
        /// list written in every response.
        /// </summary>
        public const string SignRootElement = "sign";
        public const string SendRootElement = "send";
        public const string GetAreaRootElement = "area";
        public const string RedactRootElement = "anonymize";
        public const string ListCertsRootElement = "listcerts";
        public const string MakeCertRootElement = "makecert";
        public const string MakePFXRootElement = "makepfx";
        public const string AttachRootElement = "attach";
        public const string ChooseCertRootElement = "choosecert";
        public const string InfoRootElement = "info";

        /// <summary>
        /// Result values, the same numbers the string responses write.
        /// </summary>
        public const string RESULT_ATTRIBUTE = "result";
        public const string RESULT_OK = "1";
        public const string RESULT_CANCEL = "2";
        public const string RESULT_ERROR = "3";
        public const string DETAIL_ATTRIBUTE = "detail";

        public const string ResponseCertElement = "certificate";
        public const string CertIdAttribute = "id";
        public const string REASON_ATTRIBUTE = "reason";
        public const string LOCATION_ATTRIBUTE = "location";
        public const string ContentElement = "content";
        public const string ResponseSignedDataElement = "signedData";
        public const string ResponseAttachmentElement = "attachment";
        public const string NameAttribute = "name";
        public const string REQUEST_ATTRIBUTE = "request";
        public const string ResponseClientElement = "client";
        public const string VersionAttribute = "version";
        public const string ResponseContentElement = "content";
        public const string IdAttribute = "id";
        public const string ReturnCodeAttribute = "returncode";
        public const string DefaultReturnCode = "200";
        public const string HeaderAttribute = "headers";
        public const string ResponseCoordinatesElement = "coordinates";
        public const string FIELDElement = "field";
        public const string ValueAttribute = "value";
        /// <summary>
        /// Holds "page,x1,y1,x2,y2".
        /// </summary>
        public const string PdfCoordinatesAttribute = "pdfcoordinates";
        public const string ResponseOutputElement = "output";
        public const string ResponseCertsElement = "certificates";
        public const string CUSFormatAttribute = "format";
        public const string CertificateListFormatJSON = "json";
        #endregion

        #region HTTP
        public const string HTTP_GET_METHOD = "GET";
        public const string HTTP_POST_METHOD = "POST";
        public const string HTTP_HEAD_METHOD = "HEAD";
        public const string HTTPS_PREFIX = "https://";
        public const string ContentTypeXML = "text/xml; charset=utf-8";
        /// <summary>
        /// Header lines of a task are split on either line ending.
        /// </summary>
        public const string HTTP_HEADER_SEPARATOR = "\r\n";
        public const string HTTP_HEADER_SEPARATOR2 = "\n";

        /// <summary>
        /// The challenge header; the scheme names are lower case because the header value is
        /// lowered before it is searched.
        /// </summary>
        public const string WWW_AUTHENTICATE = "WWW-Authenticate";
        public const string BASIC_AUTHENTICATION = "basic";
        public const string NTLM_AUTHENTICATION = "ntlm";
        public const string NEGOTIATE_AUTHENTICATION = "negotiate";
        public const string CERT_AUTHENTICATION_LABEL = "certificate";
        public const string CUSTOM_AUTH_HEADER = Constants.Headers.Authorization;
        public const string CUSTOM_AUTH_BASIC = "Basic ";

        /// <summary>
        /// User name sent with a token in place of a password.
        /// </summary>
        public const string TOKEN_USER_NAME = "token";
        #endregion

        #region Request headers
        public const string TRACEPARENT = Constants.Headers.Traceparent;
        public const string XEREG_ACTION = "X-EReg-Action";
        public const string XEREG_ACTION_GENERAL = "general";
        public const string XEREG_ACTION_SOFA = "sofa";
        public const string XUSR = Constants.Headers.XUserName;
        public const string XUSRROLES = Constants.Headers.XUserRole;
        public const string XUSRENV = Constants.Headers.XUserEnv;
        public const string XUSRSUBS = Constants.Headers.XUserTrial;
        public const string XUSRSUBS_TRIAL = "1";
        #endregion

        #region Signature image
        /// <summary>
        /// Markers in place of an image path: the built-in default image and the current user's
        /// own image. They are the signing profile's markers.
        /// </summary>
        public const string CONST_OWNCERT_SIGIMAGE_DEFAULT = Constants.ATTR_IMAGE_NULL;
        public const string CONST_OWNCERT_SIGIMAGE_CURRENT = Constants.ATTR_IMAGE_PROGRAM;
        #endregion

        /// <summary>
        /// The installation folder.
        /// </summary>
        public static string InstallPath => InstallDir;

        /// <summary>
        /// The application version as it is shown to the user.
        /// </summary>
        public static string VersionToString()
        {
            return AppVersion;
        }

        /// <summary>
        /// True for a certificate of the local certificate stores, false for one held by a native
        /// HSM or an SBT token (those carry a label prefix instead).
        /// </summary>
        public static bool IsCertFromLocalSystemStore(TElX509Certificate cert)
        {
            return cert != null && !cert.IsFromNativeHSM() && !cert.IsFromSBT();
        }
    }
}
