/*
 * Describes one web service by its URL, an availability flag and a version string. All three are
 * plain settable fields: Available starts false and the strings start null until set.
 */
namespace QuameLor.Core.Login.Agent
{
    /// <summary>
    /// Each web service advertises its availability and version info.
    /// </summary>
    public class WebServiceInfo
    {
        private string _url;
        private bool _available;
        private string _versionInfo;

        #region Constructors

        public WebServiceInfo() { }
#endregion Constructors

#region Public Properties

        public string Url { get { return _url; } set { _url = value; } }
        public bool Available { get { return _available; } set { _available = value; } }
        public string VersionInfo { get { return _versionInfo; } set { _versionInfo = value; } }
#endregion Public Properties
    }
}
