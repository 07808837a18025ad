// Stand-in for SecureBlackbox's other flavour, namespace SecureBlackbox.X509, as NewVersionDlg.cs uses it: its
// TElX509Certificate is the SBX509 one, which the rest of the code takes, plus loading from a stream.
using System.IO;

namespace SecureBlackbox.X509
{
    public class TElX509Certificate : SBX509.TElX509Certificate
    {
        /// <summary>Loads the certificate from the rest of the stream; the format (DER or PEM) is told from the data.</summary>
        public void LoadFromStream(Stream stream, int format)
        {
            using (var buffer = new MemoryStream())
            {
                stream.CopyTo(buffer);
                LoadFromBuffer(buffer.ToArray());
            }
        }
    }
}
