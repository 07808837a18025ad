/*
 * Connection-check pipe client whose constructor uses the given pipe ID, or Util's
 * connection-check pipe name when it is null.
 */
using QuameLor.Core.Pipes;

namespace QuameLor.Core.eToken
{
    public class eTokenConnectionCheckPipeClient : PipeClient
    {

        readonly char[] LineSeparators = new char[] { ';' };


        public enum LoginData { None, User, Alias, defaultLogin = User, stored = Alias }
        private eTokenConnectionCheckPipeClient(string pipeId = null) :
            base(pipeId ?? Util.GetConnectionCheckPipeName())
        { }

    }
}
