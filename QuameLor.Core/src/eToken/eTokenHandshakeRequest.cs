namespace QuameLor.Core.eToken
{
    /// <summary>
    /// Sent on the handshake pipe to ask which pipe instances the client wants. Both flags are
    /// false by default.
    /// </summary>
    public class eTokenHandshakeRequest
    {
        private bool connectionCheckPipeRequested;

        /// <summary>
        /// Indicates whether the client requests a connection check pipe instance.
        /// </summary>
        public bool ConnectionCheckPipeRequested { 
            // The public setters and the parameterless constructor allow creation with an empty
            // object followed by setting properties.
            get => connectionCheckPipeRequested;
            set => connectionCheckPipeRequested = value;
        }

        /// <summary>
        /// Indicates whether the client requests a communication pipe instance.
        /// </summary>
        public bool CommunicationPipeRequested {
            get => communicationPipeRequested;
            set => communicationPipeRequested = value;
        }

        private bool communicationPipeRequested;

        /// <summary>
        /// Initializes a new instance of the <see cref="eTokenHandshakeRequest"/> class.
        /// </summary>
        public eTokenHandshakeRequest() { }
    }
}
