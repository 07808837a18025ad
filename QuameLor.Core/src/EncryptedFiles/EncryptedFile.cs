/*
 * Base for files that hold content behind an optional magic header marking 3DES or AES encryption.
 * Load_Internal reads the header and a version byte into shared state (DetectedEncryption,
 * CipherVersion, mUsesSupportedEncryption, mTriDesAboutToUpgrade) and keeps the remaining bytes in
 * mContent. DecryptContent_Internal loads on demand and picks the decryptor from that state.
 * EncryptContent_Internal always writes AES, updates the same state and, after a 3DES load, raises
 * the version by one. By default, decrypting a 3DES file rewrites it as AES; the abstract members
 * expose these steps for a content type T.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using QuameLor.Core.Logging;

namespace QuameLor.Core.EncryptedFiles
{
    public abstract class EncryptedFile<T>
    {
        public enum Encryption { None = 0, TriDES = 1, AES = 2 }

        /// <summary>
        /// Path read by Load_Internal and the default write target of EncryptContent_Internal.
        /// </summary>
        protected string mSrcFilePath;
        /// <summary>
        /// Bytes after the header and version byte, or the whole file when no header matched; null
        /// until loaded, and set back to null to force a reload.
        /// </summary>
        protected byte[] mContent;
        /// <summary>
        /// Version byte from the header, 1 when no header was found or loading failed;
        /// GetKeyForVersion(CipherVersion + keyOffset) selects the key.
        /// </summary>
        int mCipherVersion;
        /// <summary>
        /// True from loading a 3DES file until an AES write succeeds; while set,
        /// EncryptContent_Internal writes with the version plus one.
        /// </summary>
        bool mTriDesAboutToUpgrade;
        /// <summary>
        /// Whether a known header was found; false means mContent is used as raw content.
        /// </summary>
        bool mUsesSupportedEncryption;

        /// <summary>
        /// Each five-byte header is followed by one version byte and then the cipher text.
        /// </summary>
        protected static readonly byte[] ENC_VERSION_PREFIX_MAGIC_BYTES_3DES = { 0x03, 0x0F, 0x0A, 0x24, 0xCC };
        protected static readonly byte[] ENC_VERSION_PREFIX_MAGIC_BYTES_AES  = { 0x04, 0x10, 0x0B, 0x25, 0xCD };

        /// <summary>
        /// Example: an AES file of 5 + 1 + N bytes sets CipherVersion from its sixth byte and
        /// leaves N bytes in mContent; a file without a header is read in full from position 0. On
        /// error the state is reset to version 1 and no encryption, then the exception is rethrown
        /// or logged and mContent returned, which is null when the failure came before it was
        /// allocated.
        /// </summary>
        protected byte[] Load_Internal(bool rethrow)
        {
            Logger.Log("EncryptedFile: Load() - loading encrypted file " + Util.StringValueOrNullStr(mSrcFilePath) + "...", Logger.Verbosity.DEFAULT);
            Logger.Indent();
            try
            {
                mContent = null;
                using (FileStream fileStream = new FileStream(mSrcFilePath, FileMode.Open, FileAccess.Read))
                {
                    /*
                     * Check for and strip off the magic values
                     */
                    int val;
                    // Both headers are five bytes, so one read serves both checks; a file shorter
                    // than five bytes leaves trailing zeros, matches neither and is read as raw
                    // content.
                    byte[] headerBytes = new byte[ENC_VERSION_PREFIX_MAGIC_BYTES_3DES.Length];
                    int bytesRead = fileStream.Read(headerBytes, 0, ENC_VERSION_PREFIX_MAGIC_BYTES_3DES.Length);
                    Logger.DebugLog("read " + bytesRead + " bytes: " + BitConverter.ToString(headerBytes));
                    if (ENC_VERSION_PREFIX_MAGIC_BYTES_3DES.SequenceEqual(headerBytes))
                    {
                        Logger.Log("encrypted content detected - 3DES encryption", Logger.Verbosity.DEFAULT);
                        // A header with no version byte after it is an error, not raw content.
                        if ((val = fileStream.ReadByte()) == -1)
                        {
                            throw new Exception("encrypted file version number could not be read");
                        }
                        CipherVersion = val; Logger.Log(string.Format("password cipher version {0}", CipherVersion), Logger.Verbosity.DEFAULT);
                        mUsesSupportedEncryption = true;
                        DetectedEncryption = Encryption.TriDES;
                        // Marks the file for upgrade, so the next encrypt writes AES under the
                        // next version.
                        mTriDesAboutToUpgrade = true;
                    }
                    else if (ENC_VERSION_PREFIX_MAGIC_BYTES_AES.SequenceEqual(headerBytes))
                    {
                        Logger.Log("encrypted content detected - AES encryption", Logger.Verbosity.DEFAULT);
                        if ((val = fileStream.ReadByte()) == -1)
                        {
                            throw new Exception("encrypted file version number could not be read");
                        }
                        CipherVersion = val; Logger.Log(string.Format("password cipher version {0}", CipherVersion), Logger.Verbosity.DEFAULT);
                        mUsesSupportedEncryption = true;
                        DetectedEncryption = Encryption.AES;
                        mTriDesAboutToUpgrade = false;
                    }
                    else
                    {
                        CipherVersion = 1;
                        mUsesSupportedEncryption = false;
                        Logger.Log(@"encryption not detected", Logger.Verbosity.DEFAULT);
                        DetectedEncryption = Encryption.None;
                        // Rewinds so the five bytes read for the check stay part of the raw
                        // content.
                        fileStream.Position = 0;
                    }

                    // After a header this skips 6 bytes; otherwise it is the whole file length.
                    long bytesToRead = fileStream.Length - fileStream.Position;
                    mContent = new byte[bytesToRead];
                    int totalBytesWritten = 0;
                    int bytesWritten;
                    // Read may return fewer bytes than asked, so it loops until the buffer is full
                    // or a read returns 0.
                    do
                    {
                        bytesWritten = fileStream.Read(mContent, totalBytesWritten, mContent.Length - totalBytesWritten);
                        totalBytesWritten += bytesWritten;
                    } while (bytesWritten > 0 && totalBytesWritten < bytesToRead);
                    Logger.Log(string.Format("file loaded: {0} bytes", totalBytesWritten), Logger.Verbosity.DEFAULT);
                }
            }
            catch (Exception ex)
            {
                // A failed load is treated as unencrypted at version 1.
                CipherVersion = 1;
                mUsesSupportedEncryption = false;
                if (rethrow)
                {
                    throw;
                }
                // A missing file logs only its message; other errors log the full exception.
                Logger.Log("EncryptedFile: Load() - ERROR: " + (ex is FileNotFoundException ? ex.Message : ex.ToString()), Logger.Verbosity.DEFAULT);
            }
            finally
            {
                Logger.Unindent(); Logger.Log("EncryptedFile: Load() done.", Logger.Verbosity.DEFAULT);
            }
            return mContent;
        }

        /// <summary>
        /// Loads first if needed and returns null when there is no content. On error it rethrows or
        /// logs and returns whatever decr held, so a 3DES result decrypted before a failed upgrade
        /// is still returned.
        /// </summary>
        protected byte[] DecryptContent_Internal(bool rethrow, int keyOffset = 0, DecryptionOptions options = null)
        {
            Logger.Log("EncryptedFile: Decrypt(" + rethrow + ", " + keyOffset + "...", Logger.Verbosity.DEFAULT);
            Logger.Indent();
            byte[] decr = null;
            try
            {
                if (mContent == null)
                {
                    Logger.Log("EncryptedFile: Load content first...", Logger.Verbosity.DEFAULT);
                    mContent = Load_Internal(rethrow);
                }

                if (mContent == null)
                {
                    Logger.Log("EncryptedFile: mContent is null so we cannot decrypt anything", Logger.Verbosity.DEFAULT);
                    return decr;
                }

                if (mUsesSupportedEncryption)
                {
                    Logger.Log("EncryptedFile: supported encryption detected - decrypting" + "...", Logger.Verbosity.DEFAULT);
                    if (DetectedEncryption == Encryption.TriDES)
                    {
                        RetCodes rc;
                        // The content is read as UTF-8 text. Example: CipherVersion 3 and
                        // keyOffset 1 use the key for version 4.
                        decr = Util.Decrypt3DESCompoundToBytes(System.Text.Encoding.UTF8.GetString(mContent), Util.GetKeyForVersion(CipherVersion + keyOffset), rethrow, out rc);
                        if (decr != null)
                        {
                            Logger.Log(string.Format("EncryptedFile: decrypted file content: {0} bytes", decr.Length), Logger.Verbosity.DEFAULT);
                        }

                        if (options == null || options.UpgradeCipherAutomatically)
                        {
                            Logger.Log("EncryptedFile: upgrading to new cipher" + "...", Logger.Verbosity.DEFAULT);
                            // Since mTriDesAboutToUpgrade is set, this writes AES at CipherVersion
                            // + 1 over mSrcFilePath with the hidden bit set (options null). With
                            // no fallback, a failed encryption deletes the partial file.
                            EncryptContent_Internal(decr, CipherVersion, null, keyOffset, null);
                            // After a successful write the flag is cleared, so mContent is dropped
                            // and the next call reloads the new AES file; without this, the old
                            // 3DES bytes would meet the already raised CipherVersion and pick the
                            // wrong key.
                            if (!mTriDesAboutToUpgrade) mContent = null;
                        }
                    }
                    else if (DetectedEncryption == Encryption.AES)
                    {
                        RetCodes rc;
                        // AES content is read as UTF-8 text and cast to CompoundString before
                        // decrypting.
                        decr = Util.DecryptAESCompoundString((CompoundString)System.Text.Encoding.UTF8.GetString(mContent), Util.GetKeyForVersion(CipherVersion + keyOffset), rethrow, out rc);
                        if (decr != null)
                        {
                            Logger.Log(string.Format("EncryptedFile: decrypted file content: {0} bytes", decr.Length), Logger.Verbosity.DEFAULT);
                        }
                    }
                }
                else
                {
                    Logger.Log(string.Format("EncryptedFile: no encryption header found, using raw file content: {0} bytes", mContent.Length), Logger.Verbosity.DEFAULT);
                    // Returns the same array as mContent, not a copy.
                    decr = mContent;
                }
            }
            catch (Exception ex)
            {
                if (rethrow)
                {
                    throw;
                }
                Logger.Log("EncryptedFile: Load() - ERROR: " + ex.ToString(), Logger.Verbosity.DEFAULT);
            }
            finally
            {
                Logger.Unindent(); Logger.Log("EncryptedFile: decrypt() done.", Logger.Verbosity.DEFAULT);
            }
            return decr;
        }

        /// <summary>
        /// Always writes AES. When the target already exists, it writes to target + ".$$$" first
        /// and moves the result over the target only after success, so the old file survives a
        /// failed encrypt.
        /// </summary>
        protected void EncryptContent_Internal(byte[] data, int cipherVersion, Func<string> onEncryptFailed, int keyOffset = 0, EncryptionOptions options = null)
        {
            Logger.Log("EncryptedFile: Encrypt(" + cipherVersion + ", " + keyOffset + ")...", Logger.Verbosity.DEFAULT);
            Logger.Indent();
            // Only a finally follows, so errors from creating or writing the file reach the
            // caller, such as the catch in DecryptContent_Internal.
            try
            {
                // SaveAs redirects the output, and the final move goes to that target
                // whenever the target already existed.
                string targetPath = (options == null) ? null : options.SaveAs;
                // With no options or an empty SaveAs, the source file is overwritten.
                if (string.IsNullOrEmpty(targetPath)) targetPath = mSrcFilePath;
                string finalPath = targetPath;
                // Without an existing target the file is written directly, and a failed write
                // deletes that new file.
                bool haveOldFile = File.Exists(targetPath);
                if (haveOldFile)
                {
                    targetPath += ".$$$";
                    Logger.Log("EncryptedFile: intermediate target: " + Util.StringValueOrNullStr(targetPath), Logger.Verbosity.DEFAULT);
                }

                int newCipherVersion = cipherVersion;
                if (mTriDesAboutToUpgrade)
                {
                    Logger.Log("EncryptedFile: encrypting with AES", Logger.Verbosity.DEFAULT);
                    // Example: a 3DES file at version 3 is written as AES version 4.
                    ++newCipherVersion;
                }

                bool wrote = false;
                using (FileStream fileStream = new FileStream(targetPath, FileMode.Create, FileAccess.Write))
                {
                    string encStr;
                    // A null key skips encryption, so no header is written and only the fallback
                    // text, if any, goes out.
                    byte[] key = Util.GetKeyForVersion(newCipherVersion + keyOffset);
                    encStr = key == null ? null : Util.EncryptAESToCompoundString(data, key, out _);

                    if (encStr != null)
                    {
                        // Header and version byte go straight to fileStream before the
                        // StreamWriter's text, so a later Load finds them first. The cast keeps
                        // only the low 8 bits, so version 256 is stored as 0.
                        fileStream.Write(ENC_VERSION_PREFIX_MAGIC_BYTES_AES, 0, ENC_VERSION_PREFIX_MAGIC_BYTES_AES.Length);
                        fileStream.WriteByte((byte)newCipherVersion);
                    }
                    // Disposing the StreamWriter flushes the text and also closes fileStream.
                    using (StreamWriter streamWriter = new StreamWriter(fileStream))
                    {
                        if (encStr != null)
                        {
                            streamWriter.Write(encStr);
                            // State changes only on a successful AES write; a fallback write
                            // leaves it as it was.
                            CipherVersion = newCipherVersion;
                            mUsesSupportedEncryption = true;
                            mTriDesAboutToUpgrade = false;
                            wrote = true;
                        }
                        else if (onEncryptFailed != null)
                        {
                            // Fallback text has no header, so a later Load reads it as raw
                            // content.
                            string fallback = onEncryptFailed();
                            if (fallback != null)
                            {
                                streamWriter.Write(fallback);
                                wrote = true;
                            }
                        }
                    }
                }
                // Move file?
                if (wrote)
                {
                    // Null options set the hidden bit, but a new EncryptionOptions has SetHidden
                    // false and skips it.
                    if (options == null || options.SetHidden)
                    {
                        try
                        { // workaround: changing the file attributes may fail on some caches
                            File.SetAttributes(targetPath, File.GetAttributes(targetPath) | FileAttributes.Hidden);
                        }
                        catch (Exception e)
                        {
                            Logger.Log("EncryptedFile: EncryptContent() - WARNING: unable to set the filesystem attributes of " + Util.StringValueOrNullStr(targetPath) + ", ex: " + e.Message, Logger.Verbosity.DEFAULT);
                        }
                    }
                    // The move happens only when a temp name was used; a false result is only
                    // logged and nothing is thrown.
                    if (haveOldFile && !Util.Move(targetPath, finalPath, MoveOptions.NONE))
                    {
                        Logger.Log("EncryptedFile: OOPS error moving encrypted file to its ultimate destination!", Logger.Verbosity.DEFAULT);
                    }
                }
                else
                {
                    // Nothing usable was written, so the partial file is removed. When no temp
                    // name was used it deletes the original target.
                    try
                    {
                        File.Delete(targetPath);
                    }
                    catch (Exception ex)
                    {
                        Logger.Log("EncryptedFile: Warning: " + Util.StringValueOrNullStr(targetPath) + " not deleted: " + ex.Message + "...", Logger.Verbosity.DEFAULT);
                    }
                }
            }
            finally
            {
                Logger.Unindent(); Logger.Log("EncryptedFile: Encrypt() done.", Logger.Verbosity.DEFAULT);
            }
        }
        /// <summary>
        /// Set only by Load_Internal; a failed load leaves the earlier value.
        /// </summary>
        public Encryption DetectedEncryption { get; private set; }
        /// <summary>
        /// Also changed by EncryptContent_Internal after a successful AES write.
        /// </summary>
        public int CipherVersion { get { return mCipherVersion; } protected set { mCipherVersion = value; } }
        public bool UsesSupportedEncryption { get { return mUsesSupportedEncryption; } protected set { mUsesSupportedEncryption = value; } }
        /// <summary>
        /// Subclass entry points taking the same rethrow, keyOffset and options parameters as the
        /// internal methods.
        /// </summary>
        public abstract T Load(bool rethrow);
        public abstract T DecryptContent(bool rethrow, int keyOffset = 0, DecryptionOptions options = null);
        public abstract void EncryptContent(T data, int cipherVersion, Func<string> onEncryptFailed, int keyOffset = 0, EncryptionOptions options = null);
    }
}
