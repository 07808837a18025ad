using System;
using System.IO;
using System.Net;
using QuameLor.Core.CustomUrlScheme;
using SBX509;

namespace QuameLor.Core.FAS
{
    /// <summary>
    /// A request to send data (sBase64in, with the headers sHeadersIn) to sUrl on the page's
    /// behalf, and what came back: the return code, the response headers and the body.
    /// </summary>
    public class FormSendData : FormData
    {
        private byte[] mOutput;

        public string sUrl { get; set; }

        public string sBase64in { get; set; }

        public string sHeadersIn { get; set; }

        public string sHeadersOut { get; set; }

        public int nRetCode { get; set; }

        public CookieCollection Cookies { get; set; }

        /// <summary>
        /// UNKNOWN until the server's challenge or a probe tells which login it wants.
        /// </summary>
        public AuthMethod auth { get; set; } = AuthMethod.UNKNOWN;

        public string AuthUsername { get; set; }

        public string AuthPassword { get; set; }

        public TElX509Certificate AuthCertificate { get; set; }

        public bool LoginSetByUser { get; set; }

        public HttpStatus Status { get; set; }

        /// <summary>
        /// The body that came back, read as UTF-8 text.
        /// </summary>
        public string OutputRaw => mOutput == null ? null : System.Text.Encoding.UTF8.GetString(mOutput);

        /// <summary>
        /// The body that came back in Base64; empty when nothing came back.
        /// </summary>
        public string OutputBase64 => mOutput == null ? string.Empty : Convert.ToBase64String(mOutput);

        public void SetOutput(string output)
        {
            mOutput = output == null ? null : System.Text.Encoding.UTF8.GetBytes(output);
        }

        public void SetOutput(byte[] output)
        {
            mOutput = output;
        }

        /// <summary>
        /// Reads the stream to its end and closes it.
        /// </summary>
        public void SetOutput(Stream output)
        {
            if (output == null)
            {
                mOutput = null;
                return;
            }
            using (output)
            using (MemoryStream ms = new MemoryStream())
            {
                output.CopyTo(ms);
                mOutput = ms.ToArray();
            }
        }

        /// <summary>
        /// A copy of this request, for the login dialog to change without touching the original.
        /// </summary>
        public FormSendData Clone()
        {
            return (FormSendData)MemberwiseClone();
        }
    }
}
