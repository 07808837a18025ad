using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using Newtonsoft.Json;
using static System.FormattableString;
using static QuameLor.Core.Util;
using m_Logger = QuameLor.Core.Logging.Logger;

namespace QuameLor.Core
{
    /// <summary>
    ///     Properties of a file under sign, including file path, a hash value, hash algorithm  & file length.
    /// </summary>
    public class FileProperties
    {
        /// <summary>
        ///     Underlying store for Path
        /// </summary>
        private string mFilePath;

        /// <summary>
        ///     Underlying store for LoadLength
        /// </summary>
        private long mFileLength;

        /// <summary>
        ///     Underlying store for HashHex
        /// </summary>
        /// <remarks>
        ///     Initialize to empty string in case something expects this not to be null (json)
        /// </remarks>
        private string mFileHash = string.Empty;

        /// <summary>
        ///     Cache the algorithm we built the hash within
        /// </summary>
        private HashAlg mHashAlg = HashAlg.SHA256;

        /// <summary>
        ///     Default Ctor
        /// </summary>
        public FileProperties()
        {
        }

        /// <summary>
        ///     Create the FileProperties object for a file with a known length
        /// </summary>
        /// <param name="path">Path to file under sign</param>
        /// <param name="hashAlg">Algorithm to compute hash of the file's content</param>
        public FileProperties(string path, HashAlg hashAlg = HashAlg.SHA256)
        {
            // The path is kept even if hashing or reading the length fails; in that case the
            // length stays 0.
            Path = path;
            HashHex = Util.ComputeFileHashHex(path, hashAlg, false);
            m_Logger.Log(string.Format("FileProps::FileProps({0}, {1})", hashAlg, HashHex), m_Logger.Verbosity.DEFAULT);
            try
            {
                var fi = new FileInfo(path);
                // A failure to read the length is swallowed, so a 0 may mean either an empty file
                // or an unreadable one.
                LoadLength = fi.Length;
            }
            catch (Exception) { }
        }

        /// <summary>
        ///     Create the FileProperties object for a file with a known length and hash past the document digestion
        /// </summary>
        /// <param name="path">Path to file under sign</param>
        /// <param name="hash">hash data of digested file already computed elsewhere</param>
        /// <param name="hashAlg">Algorithm to compute hash of the file's content</param>
        /// <param name="length">length sized to consider during document digest</param>
        public FileProperties(string path, string hash, HashAlg hashAlg, long length)
        {
            // Trusts the caller's hash and length; hashAlg is not stored, so ToString reports
            // SHA256 whatever was passed in.
            Path = path;
            HashHex = hash;
            LoadLength = length;
        }

        /// <summary>
        ///     Create the FilePropeties object with a known data length & hash algorithm
        /// </summary>
        /// <param name="data"></param>
        /// <param name="dataLen"></param>
        /// <param name="hashAlg">Algorithm to compute hash of the file's content</param>
        /// <remarks>
        /// We do not assume the data array is the length of the raw input this is based upon. It must be passed
        /// and understood as such to prevent spurious attempts to hash garbage data.
        /// </remarks>
        public FileProperties(byte[] data, int dataLen, HashAlg hashAlg = HashAlg.SHA256)
        {
            // Set before hashing, so the length is recorded even when hashing throws, which leaves
            // HashHex empty.
            LoadLength = dataLen;
            try
            {
                mHashAlg = hashAlg;
                HashAlgorithm hasher;
                switch (mHashAlg)
                {
                    case HashAlg.SHA1:
                        hasher = new SHA1Managed();
                        break;

                    case HashAlg.SHA384:
                        hasher = new SHA384Managed();
                        break;

                    case HashAlg.SHA512:
                        hasher = new SHA512Managed();
                        break;

                    case HashAlg.MD5:
                        hasher = MD5.Create();
                        break;

                    case HashAlg.SHA256:
                    // Any value without a case of its own falls back to SHA-256.
                    default:
                        hasher = new SHA256Managed();
                        break;
                }
                // Only the first dataLen bytes are hashed; the hex is upper case, unlike the
                // lower-case keys in MyCRLAgeInfo.
                HashHex = BitConverter.ToString(hasher.ComputeHash(data, 0, dataLen)).Replace("-", string.Empty);
                m_Logger.Log(string.Format("FileProps::FileProps({0}, {1})", hashAlg, HashHex), m_Logger.Verbosity.DEFAULT);
            }
            catch (Exception) { }
        }

        /// <summary>
        ///     Create the FilePropeties object from an existing stream
        /// </summary>
        /// <param name="stream">stream to read length from</param>
        public FileProperties(Stream stream)
        {
            try
            {
                // Streams that cannot seek throw here, and the length is left at 0.
                LoadLength = stream.Length;
            }
            catch (Exception) { }
        }

        /// <summary>
        ///     Get the Path to the file under sign
        /// </summary>
        public string Path
        {
            get { return mFilePath; }
            private set { mFilePath = value; }
        }

        /// <summary>
        ///     Report the number of bytes involved in this document (to be successively hashed later or currently)
        /// </summary>
        public long LoadLength
        {
            get { return mFileLength; }
            private set { mFileLength = value; }
        }

        /// <summary>
        ///     Get the hash value (hex string) computed for this file
        /// </summary>
        public string HashHex
        {
            get { return mFileHash; }
            private set { mFileHash = value; }
        }

        /// <summary>
        /// Provide the JSON-like view of this object
        /// </summary>
        /// <returns>JSON-like view of this object</returns>
        public override string ToString()
        {
            // Values are inserted without JSON escaping, so a path containing backslashes or
            // quotes gives text that is not valid JSON.
            return string.Format("{{\"Path\":\"{0}\",\"LoadLength\":{1}," +
                "\"HashAlg\":\"{2}\"," +
                "\"HashHex\":\"{3}\"}}", Path, LoadLength, mHashAlg, HashHex);
        }
    }
}
