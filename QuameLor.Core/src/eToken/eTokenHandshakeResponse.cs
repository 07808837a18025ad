namespace QuameLor.Core.eToken
{
    /// <summary>
    /// Handshake reply carrying server IDs of the pipes. An ID is null when it was not set.
    /// </summary>
    public class eTokenHandshakeResponse
    {
        private string connectionCheckPipeServerID;

        /// <summary>
        /// The connection check pipe server ID.
        /// </summary>
        public string ConnectionCheckPipeServerID { 
            // Writable setters with a default constructor allow creation with an empty object
            // followed by setting properties.
            get => connectionCheckPipeServerID;
            set => connectionCheckPipeServerID = value;
        }

        private string communicationPipeServerID;

        /// <summary>
        /// The communication pipe server ID.
        /// </summary>
        public string CommunicationPipeServerID { 
            get => communicationPipeServerID;
            set => communicationPipeServerID = value;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="eTokenHandshakeResponse"/> class.
        /// </summary>
        public eTokenHandshakeResponse() { }

        /// <summary>
        /// The argument order is the connection-check ID first, then the communication ID.
        /// </summary>
        public eTokenHandshakeResponse(string connPipeId, string commPipeId)
        {
            ConnectionCheckPipeServerID = connPipeId;
            CommunicationPipeServerID = commPipeId;
        }
    }
}
