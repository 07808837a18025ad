using System;
using System.IO;
using System.IO.Pipes;
using System.Security.Cryptography;
using System.Text;

namespace QuameLor.Core.Pipes
{
    /// <summary>
    /// The client side of PipeServer: connects to the named pipe on this machine, sends one
    /// message and reads the server's one-message reply. The connection is opened by the first
    /// Send and kept until Dispose, so several messages can go over it.
    /// </summary>
    public class PipeClient : IDisposable
    {
        /// <summary>
        /// Milliseconds to wait for the server to accept the connection.
        /// </summary>
        public const int CONNECTION_TIMEOUT = 5000;

        private const int kMessageBufferSize = 256;

        protected readonly string mPipeName;
        private NamedPipeClientStream mPipe;

        public PipeClient(string pipeName)
        {
            mPipeName = pipeName;
        }

        /// <summary>
        /// Sends the message and returns the server's reply. With encrypt, the message goes as an
        /// AES compound string under a random key version and the reply is decrypted with version
        /// detection, as PipeServer does with its Encrypt flag. The server answers an empty reply
        /// with a single zero byte, which is returned as an empty string. Connection and transfer
        /// errors are thrown.
        /// </summary>
        public string Send(string message, bool encrypt, int timeout)
        {
            if (mPipe == null || !mPipe.IsConnected)
            {
                mPipe?.Dispose();
                mPipe = new NamedPipeClientStream(".", mPipeName, PipeDirection.InOut, PipeOptions.None);
                mPipe.Connect(timeout);
                mPipe.ReadMode = PipeTransmissionMode.Message;
            }

            string request = message ?? string.Empty;
            if (encrypt)
            {
                request = Util.EncryptAESToCompoundString(Encoding.UTF8.GetBytes(request), 2 + PipeServer.GetSecureRandom(150), out RetCodes retCode);
                if (retCode != RetCodes.OK)
                {
                    throw new CryptographicException("Pipe request encryption failed: " + retCode);
                }
            }

            byte[] outBytes = Encoding.UTF8.GetBytes(request);
            mPipe.Write(outBytes, 0, outBytes.Length);
            mPipe.Flush();

            byte[] reply = ReadMessage();
            if (reply.Length == 0 || (reply.Length == 1 && reply[0] == 0))
            {
                return string.Empty;
            }

            if (encrypt)
            {
                byte[] decrypted = Util.DecryptAESCompoundStringWithVersionDetection((CompoundString)Encoding.UTF8.GetString(reply), false, out RetCodes retCode);
                if (decrypted == null || retCode != RetCodes.OK)
                {
                    throw new CryptographicException("Pipe reply decryption failed: " + retCode);
                }
                return Encoding.UTF8.GetString(decrypted);
            }
            return Encoding.UTF8.GetString(reply);
        }

        private byte[] ReadMessage()
        {
            byte[] buffer = new byte[kMessageBufferSize];
            using (MemoryStream message = new MemoryStream())
            {
                do
                {
                    int read = mPipe.Read(buffer, 0, buffer.Length);
                    if (read <= 0)
                    {
                        break;
                    }
                    message.Write(buffer, 0, read);
                }
                while (!mPipe.IsMessageComplete);
                return message.ToArray();
            }
        }

        public void Dispose()
        {
            mPipe?.Dispose();
            mPipe = null;
        }
    }
}
