namespace QuameLor.Core.Login.Agent
{
    /// <summary>
    /// Contains data that is returned from a "verifyLogin" operation on 
    /// the LoginAgent.
    /// </summary>
    public class LoginVerificationResponse
    {
        private CurrentUserData _userData;
        private WebServiceInfo _ltdInfo;
        private WebServiceInfo _lansaTroInfo;

        #region Constructors

        public LoginVerificationResponse() { }
      

        #endregion Constructors

        #region Public Properties

        public CurrentUserData UserData { get { return _userData; } set { _userData = value; } }
        /// <summary>
        /// Info about LTD WebService (used temporaly for debug purpose
        /// until LansaTro is fully operational).
        /// </summary>
        public WebServiceInfo LTDInfo { get { return _ltdInfo; } set { _ltdInfo = value; } }
        /// <summary>
        /// Info about LansaTro WebService.
        /// </summary>
        public WebServiceInfo LansaTroInfo { get { return _lansaTroInfo; } set { _lansaTroInfo = value; } }
        /// <summary>
        /// If current login information is sufficient in order to access
        /// LTD Service.
        /// </summary>
        public bool LTDAvailable
        {
            // A missing LTDInfo reads as unavailable, so callers never need to check it for null
            // first.
            get
            {
                if (LTDInfo != null)
                {
                    return LTDInfo.Available;
                }

                // If missing parameter, then assume false.
                return false;
            }
        }
        /// <summary>
        /// If current login information is sufficient in order to access
        /// LansaTro Service.
        /// </summary>
        public bool LansaTroAvailable
        {
            // The same rule as for LTDAvailable: a missing LansaTroInfo reads as unavailable.
            get 
            {
                if (LansaTroInfo != null)
                {
                    return LansaTroInfo.Available;
                }

                // If missing parameter, then assume false.
                return false; 
            }
        }
        #endregion Public Properties
    }
}
