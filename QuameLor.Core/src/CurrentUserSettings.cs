using System.Linq;
using QuameLor.Core.Logging;
using QuameLor.Core.Properties;
using QuameLor.Core;
using Newtonsoft.Json;

namespace QuameLor.Core
{
    /// <summary>
    /// ForceReload makes settings reload from the server even when local settings are present.
    /// </summary>
    class CurrentUserSettings
    {
        #region config file keys
        /// <summary>
        /// Force a reload of settings data from the server, regardless of presence of configlet
        /// </summary>
        private bool _forceReload;
        #endregion
        public CurrentUserSettings() { }
        public bool ForceReload { get { return _forceReload; } set { _forceReload = value; } }
    }
}
