/*
 * Exposes an encrypted file as raw bytes. Each public method hands its arguments straight to the
 * matching base-class routine, so loading, decrypting, upgrading from 3DES and writing AES all
 * happen in EncryptedFile.
 */
using System;

namespace QuameLor.Core.EncryptedFiles
{
    /// <summary>
    /// Byte-array view of an encrypted file; all work is delegated to the shared internal methods.
    /// </summary>
    public class EncryptedBinaryFile : EncryptedFile<byte[]>
    {
        public EncryptedBinaryFile(string path)
        {
            mSrcFilePath = path;
        }

        public override byte[] Load(bool rethrow = true)
        {
            return Load_Internal(rethrow);
        }

        public override byte[] DecryptContent(bool rethrow, int keyOffset = 0, DecryptionOptions options = null)
        {
            return DecryptContent_Internal(rethrow, keyOffset, options);
        }

        /// <summary>
        /// The version is the cipher version for the key, and the base class adds one while a 3DES
        /// header that was read still awaits its upgrade.
        /// </summary>
        public override void EncryptContent(byte[] data, int version, Func<string> onEncryptFailed, int keyOffset = 0, EncryptionOptions options = null)
        {
            EncryptContent_Internal(data, version, onEncryptFailed, keyOffset, options);
        }
    }
}
