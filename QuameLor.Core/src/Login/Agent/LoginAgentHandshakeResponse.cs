namespace QuameLor.Core.Login.Agent
{
    /// <summary>
    /// Contains data that is returned from a "handshake" operation with the LoginAgent.
    /// </summary>
    public class LoginAgentHandshakeResponse
    {
        private string _agentID;
        private string _commnunicationPipeID;
        #region Constructors

        public LoginAgentHandshakeResponse() { }

      
        #endregion Constructors

        #region Public Properties

        public string AgentID { get { return _agentID; } set { _agentID = value; } }
        /// <summary>
        /// The property name is spelled as it stands; renaming it would change the serialized name.
        /// </summary>
        public string CommnunicationPipeID { get { return _commnunicationPipeID; } set { _commnunicationPipeID = value; } }

        #endregion
    }
}
