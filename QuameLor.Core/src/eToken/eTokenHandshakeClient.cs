/*
 * Pipe client fixed to the handshake pipe name from Util.
 */
using QuameLor.Core.Pipes;

namespace QuameLor.Core.eToken
{
    public class eTokenHandshakeClient : PipeClient
    {
        public eTokenHandshakeClient() : base(Util.GetHandshakePipeName()) { }
    }
}
