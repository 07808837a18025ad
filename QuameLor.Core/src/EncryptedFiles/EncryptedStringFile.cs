/*
 * Exposes an encrypted file as text by converting between UTF-8 and bytes around the shared
 * base-class routines, and returns null whenever the byte-level call does.
 */
using System;
using System.Text;

namespace QuameLor.Core.EncryptedFiles
{
    /// <summary>
    /// Text is converted as UTF-8 on both read and write.
    /// </summary>
    public class EncryptedStringFile : EncryptedFile<string>
    {
        public EncryptedStringFile(string path)
        {
            mSrcFilePath = path;
        }

        public override string Load(bool rethrow = true)
        {
            byte[] content = Load_Internal(rethrow);
            if (content == null) return null;
            // For an encrypted file this is the still-encrypted compound text after the header,
            // not the plaintext; DecryptContent gives the plaintext.
            return System.Text.Encoding.UTF8.GetString(content);
        }

        public override string DecryptContent(bool rethrow, int keyOffset = 0, DecryptionOptions options = null)
        {
            byte[] content = DecryptContent_Internal(rethrow, keyOffset, options);
            if (content == null) return null;
            // Bytes that are not valid UTF-8 become replacement characters rather than an error.
            return System.Text.Encoding.UTF8.GetString(content);
        }

        public override void EncryptContent(string data, int version, Func<string> onEncryptFailed, int keyOffset = 0, EncryptionOptions options = null)
        {
            // A null data argument is not checked here before encoding.
            EncryptContent_Internal(System.Text.Encoding.UTF8.GetBytes(data), version, onEncryptFailed, keyOffset, options);
        }
    }
}
