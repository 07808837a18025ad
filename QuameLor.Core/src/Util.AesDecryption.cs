/*
 * Static helpers of the partial Util class: AES decryption of byte arrays and of base64 compound
 * strings that carry ciphertext and IV, file and stream hashing, system proxy lookup, WinForms
 * dialogs that can be shown from any thread, bounded text-file reading, rewriting between service
 * URL forms, environment-dependent default URLs and per-user pipe IDs. DecryptAESCompoundString
 * and the version-detecting variant split and decode their input, pick key material (the caller's,
 * mDefaultAESKey, or the key for a version byte) and pass the bytes to DecryptAES;
 * DecryptAESToString does the same steps inline but reads the plaintext as text. Each decryptor
 * turns its key material into a 32-byte AES key with SHA-256. Hashing runs from ComputeFileHashHex
 * to ComputeFileHash to ComputeStreamHash. Most methods log failures and return null rather than
 * throw; the decryptors also report an out RetCodes and rethrow only on request.
 */
using System;
using System.Linq;
using System.Text;
using System.IO;
using System.Net;
using System.Windows.Forms;
using System.Diagnostics.Contracts;
using System.Diagnostics;
using System.Web.Security;
using QuameLor.Core;
using QuameLor.Core.Logging;
using Newtonsoft.Json.Linq;


namespace QuameLor.Core
{
    public partial class Util
    {
        // decodification of the public encryption
        public static String DecryptAESToString(CompoundString base64CompoundData, byte[] keyData, Boolean bRethrowException, out RetCodes errorCode)
        {
            Logger.Log("Util.DecryptAESToString() START", Logger.Verbosity.DEFAULT);
            Logger.Indent();
            // errorCode starts as DecryptionError, so any exit that does not set it reports
            // failure; the indent begun above is undone in the finally block on every path.
            errorCode = RetCodes.DecryptionError;
            try
            {
                // Null or empty input is rejected before splitting, with InvalidParameter and
                // null, and is never rethrown even when bRethrowException is true.
                if (string.IsNullOrEmpty(base64CompoundData))
                {
                    Logger.Log("Received an empty parameter - returning null", Logger.Verbosity.DEFAULT);
                    errorCode = RetCodes.InvalidParameter;
                    return null;
                }
                string[] ss = base64CompoundData.Split();        // ss[0] .. CipherText, ss[1] .. IV 
                // A first part that is not valid base64 throws FormatException here, which the
                // catch turns into DecryptionError.
                byte[] ciphertext = Convert.FromBase64String(ss[0]);
                byte[] IV;
                // A single part means no IV; this method reports InvalidParameter, whereas
                // DecryptAESCompoundString reports InvalidFormat for the same input.
                if (ss.Length > 1)
                {
                    IV = Convert.FromBase64String(ss[1]);
                }
                else
                {
                    Logger.Log("MISSING IV (init vector); returning null", Logger.Verbosity.DEFAULT);
                    errorCode = RetCodes.InvalidParameter;
                    return null;
                }

                string result = null;
                // Create an Aes object
                // with the specified key and IV.
                using (System.Security.Cryptography.Aes aesAlg = System.Security.Cryptography.Aes.Create())
                {
                    // The given key bytes, or mDefaultAESKey when keyData is null, are hashed with
                    // SHA-256, so key material of any length becomes a 32-byte AES-256 key;
                    // callers pass the raw secret, not the final key.
                    aesAlg.Key = System.Security.Cryptography.SHA256.Create().ComputeHash(keyData ?? mDefaultAESKey); //32B key
                    // The decoded IV must be 16 bytes, the AES block size; any other length throws
                    // when assigned and ends in the catch with a null result.
                    aesAlg.IV = IV; //16B

                    // Create a decryptor to perform the stream transform.
                    System.Security.Cryptography.ICryptoTransform decryptor = aesAlg.CreateDecryptor(aesAlg.Key, aesAlg.IV);

                    // Create the streams used for decryption.
                    using (MemoryStream msDecrypt = new MemoryStream(ciphertext)) //memory stream of the incoming ciphertext
                    {
                        // Aes.Create defaults to CBC with PKCS7 padding, so a wrong key or IV
                        // usually surfaces as a CryptographicException while the stream is read.
                        using (System.Security.Cryptography.CryptoStream csDecrypt = new System.Security.Cryptography.CryptoStream(msDecrypt, decryptor, System.Security.Cryptography.CryptoStreamMode.Read)) //the stream to read the decrypted text from, using the above memory stream as an input
                        {
                            // StreamReader picks the text encoding from a byte order mark and
                            // otherwise decodes as UTF-8.
                            using (StreamReader srDecrypt = new StreamReader(csDecrypt))
                            {

                                // Read the decrypted bytes from the decrypting stream
                                // and place them in a string.
                                result = srDecrypt.ReadToEnd();
                            }
                        }
                    }
                }
                // OK is set only after the whole plaintext has been read, so a decryption or
                // decoding failure never returns OK.
                errorCode = RetCodes.OK;
                return result;
            }
            catch (Exception e)
            {
                // The bare throw keeps the original stack trace; the finally block still logs the
                // DecryptionError code before the exception leaves.
                Logger.Log("Exception: FAILED TO DECRYPT STRING:\n" + e.ToString(), Logger.Verbosity.DEFAULT);
                errorCode = RetCodes.DecryptionError;
                if (bRethrowException) throw;
                return null;
            }
            finally
            {
                // Runs on every exit, early returns included, so the Indent at the start is always
                // paired and the final code always logged.
                Logger.Unindent();
                Logger.Log("Util.DecryptAESToString() FINISH, retCode: " + errorCode + "\n", Logger.Verbosity.DEFAULT);
            }
        }

        public static byte[] DecryptAES(byte[] data, byte[] keyData, byte[] iv, Boolean rethrowException, out RetCodes errorCode)
        {
            try
            {
                // Null data gives InvalidParameter and null key material gives MissingParameter;
                // the iv is not checked here, and a null or wrongly sized iv fails when assigned
                // and ends in the catch.
                if (data == null)
                {
                    errorCode = RetCodes.InvalidParameter;
                    return null;
                }

                if (keyData == null)
                {
                    errorCode = RetCodes.MissingParameter;
                    return null;
                }

                byte[] bytes = null;
                // Create an Aes object with the specified key and IV.
                using (System.Security.Cryptography.Aes aesAlg = System.Security.Cryptography.Aes.Create())
                {
                    // keyData is hashed even when it is already 32 bytes, so callers hand over key
                    // material, and the compound-string callers rely on this hashing step.
                    aesAlg.Key = System.Security.Cryptography.SHA256.Create().ComputeHash(keyData);
                    aesAlg.IV = iv;

                    // Create a decryptor to perform the stream transform.
                    System.Security.Cryptography.ICryptoTransform decryptor = aesAlg.CreateDecryptor(aesAlg.Key, aesAlg.IV);

                    // Create the streams used for decryption.
                    using (MemoryStream msDecrypt = new MemoryStream(data))
                    {
                        using (System.Security.Cryptography.CryptoStream csDecrypt = new System.Security.Cryptography.CryptoStream(msDecrypt, decryptor, System.Security.Cryptography.CryptoStreamMode.Read))
                        {
                            // With CBC and PKCS7 the plaintext is always shorter than the
                            // ciphertext, so a buffer of the ciphertext length is large enough: 48
                            // ciphertext bytes hold at most 47 plaintext bytes.
                            bytes = new byte[data.Length];

                            // Read returns the count of decrypted bytes it wrote, padding
                            // excluded; if it reports 20 into a 32-byte buffer, the array below is
                            // trimmed to 20 bytes.
                            int readBytes = csDecrypt.Read(bytes, 0, data.Length);
                            Logger.Log(readBytes + " bytes decrypted", Logger.Verbosity.DEFAULT);

                            Array.Resize(ref bytes, readBytes);
                        }
                    }
                }
                // No Logger indent is opened here, so this method's log lines appear at the
                // caller's indentation.
                errorCode = RetCodes.OK;
                return bytes;
            }
            catch (Exception x)
            {
                // Failures are logged once here; with rethrowException true the exception then
                // also passes through the calling method's own catch.
                Logger.Log(string.Format("Exception: FAILED TO DECRYPT ARRAY: {0}", x), Logger.Verbosity.DEFAULT);
                errorCode = RetCodes.DecryptionError;
                if (rethrowException) throw;
                return null;
            }
        }

        public static byte[] DecryptAESCompoundString(CompoundString base64CompoundData, byte[] keyData, Boolean rethrowException, out RetCodes errorCode)
        {
            Logger.Log("Util.DecryptAESCompoundString() START", Logger.Verbosity.DEFAULT);
            Logger.Indent();
            errorCode = RetCodes.DecryptionError;

            try
            {
                // Null or empty input returns InvalidParameter without throwing, whatever
                // rethrowException says.
                if (string.IsNullOrEmpty(base64CompoundData))
                {
                    Logger.Log("Received an empty parameter - returning null", Logger.Verbosity.DEFAULT);
                    errorCode = RetCodes.InvalidParameter;
                    return null;
                }
                string[] ss = base64CompoundData.Split();        // ss[0] .. CipherText, ss[1] .. IV
                // The ciphertext is decoded before the part count is checked, so a malformed first
                // part throws, and is caught, even when the IV is missing.
                byte[] cipherTextBytes = Convert.FromBase64String(ss[0]);
                // Missing IV is reported as InvalidFormat, unlike InvalidParameter in
                // DecryptAESToString.
                if (ss.Length < 2)
                {
                    Logger.Log("MISSING IV (init vector); returning null", Logger.Verbosity.DEFAULT);
                    errorCode = RetCodes.InvalidFormat;
                    return null;
                }
                byte[] ivBytes = Convert.FromBase64String(ss[1]);

                // Null key material falls back to mDefaultAESKey; DecryptAES hashes whichever is
                // chosen.
                byte[] keyBytes = keyData ?? mDefaultAESKey;
                // errorCode is overwritten by DecryptAES's result; with rethrowException false,
                // DecryptAES catches its own exceptions and returns null with DecryptionError, and
                // with true the exception is logged there, logged again by the catch here, and
                // rethrown.
                return DecryptAES(cipherTextBytes, keyBytes, ivBytes, rethrowException, out errorCode);
            }
            catch (Exception e)
            {
                Logger.Log("Exception: FAILED TO DECRYPT STRING:\n" + e.ToString(), Logger.Verbosity.DEFAULT);
                errorCode = RetCodes.DecryptionError;
                if (rethrowException) throw;
                return null;
            }
            finally
            {
                // Runs on every exit, so the indent is undone and the final code from DecryptAES
                // or this method is logged.
                Logger.Unindent();
                Logger.Log("Util.DecryptAESCompoundString() FINISH, retCode: " + errorCode + "\n", Logger.Verbosity.DEFAULT);
            }
        }

        public static byte[] DecryptAESCompoundStringWithVersionDetection(CompoundString base64compoundString, Boolean rethrowException, out RetCodes errorCode)
        {
            try 
            {
            // Only null is rejected here; there is no key parameter, because the key comes from
            // the version byte in the data.
            if (base64compoundString == null) {
                errorCode = RetCodes.InvalidParameter;
                return null;
            }

            string[] ss = base64compoundString.Split();        // ss[0] .. CipherText, ss[1] .. IV
            // Fewer than two parts means no IV and gives InvalidFormat without throwing.
            if (ss.Length < 2)
            {
                errorCode = RetCodes.InvalidFormat;
                return null;
            }

            //bytes
            byte[] cipherBytes = Convert.FromBase64String(ss[0]);

            //decode version
            byte version = cipherBytes[0];
            // copy bytes into a new array
            byte[] pureCipherBytes = new byte[cipherBytes.Length - 1];
            // Byte 0 of the decoded data is a version marker and the rest is ciphertext: 33
            // decoded bytes give the version plus a 32-byte ciphertext; a decoded first part of
            // length zero has already thrown IndexOutOfRangeException on the version read, handled
            // by the catch.
            Array.Copy(cipherBytes, 1, pureCipherBytes, 0, cipherBytes.Length - 1);

            //get key
            byte[] pureKeyBytes = GetKeyForVersion(version);
            // A null key from GetKeyForVersion returns DecryptionError without throwing, whatever
            // rethrowException says.
            if (pureKeyBytes == null) {
                errorCode = RetCodes.DecryptionError;
                return null;
            }

            //to sha from key
            byte[] keyBytes = System.Security.Cryptography.SHA256.Create().ComputeHash(pureKeyBytes);
            // The 32-byte SHA-256 digest of the version key is cut to its first 24 bytes;
            // DecryptAES then hashes these 24 bytes again, so the AES key is SHA-256 of the first
            // 24 bytes of SHA-256 of the version key, and both steps must stay in place to decrypt
            // existing data.
            Array.Resize(ref keyBytes, 24);

            //IV
            byte[] ivBytes = Convert.FromBase64String(ss[1]);

            // The IV is decoded only after a key has been found; errorCode comes from DecryptAES
            // as in the non-versioned method.
            return DecryptAES(pureCipherBytes, keyBytes, ivBytes, rethrowException, out errorCode);
            } catch (Exception x)
                {
                Logger.Log(string.Format("Exception: FAILED TO DECRYPT ARRAY: {0}", x), Logger.Verbosity.DEFAULT);
                errorCode = RetCodes.DecryptionError;
                if (rethrowException) throw;
                return null;
            }
        }

        // Hashing
        public static byte[] ComputeFileHash(string file, HashAlg alg)
        {
            // CheckInitialized is called before anything else; a null or empty path then returns
            // null without logging.
            Util.CheckInitialized();
            if (string.IsNullOrEmpty(file))
                return null;

            try
            {
                // The file is opened read-only and closed once hashed; open failures such as a
                // missing file or denied access are logged and give null.
                using (Stream stream = File.OpenRead(file))
                {
                    return ComputeStreamHash(stream, alg);
                }
            }
            catch (Exception x)
            {
                Logger.Log("Exception: FAILED TO COMPUTE FILE HASH:\n" + x, Logger.Verbosity.DEFAULT);
            }
            return null;
        }
        public static string ComputeFileHashHex(string file, HashAlg alg, bool useDashes = false)
        {
            Util.CheckInitialized();
            try
            {
                if (file == null)
                {
                    return null;
                }
                // The digest from ComputeFileHash goes to BytesToHex, and any exception from
                // either call is logged and turned into null.
                return BytesToHex(ComputeFileHash(file, alg));
            }
            catch (Exception x)
            {
                Logger.Log("Exception: FAILED TO COMPUTE FILE HASH HEX:\n" + x, Logger.Verbosity.DEFAULT);
            }
            return null;
        }

        public static Byte[] ComputeStreamHash(Stream stream, HashAlg alg)
        {
            if (stream == null)
            {
                return null;
            }
            Logger.Log(string.Format("COMPUTE HASH (alg: {0})", alg), Logger.Verbosity.DEFAULT);
            // Rewinds a stream the caller has already read from, so the digest always covers the
            // stream from byte 0.
            if (stream.Position > 0)
                stream.Position = 0;
            try
            {
                // Digest lengths are 16 bytes for MD5, 20 for SHA1, 32 for SHA256, 48 for SHA384
                // and 64 for SHA512; each algorithm reads the stream to its end, the stream is not
                // disposed here, and a HashAlg value without a case gives null.
                switch (alg)
                {
                    case HashAlg.MD5: return new System.Security.Cryptography.MD5Cng().ComputeHash(stream);
                    case HashAlg.SHA1: return new System.Security.Cryptography.SHA1Managed().ComputeHash(stream);
                    case HashAlg.SHA256: return new System.Security.Cryptography.SHA256Managed().ComputeHash(stream);
                    case HashAlg.SHA384: return new System.Security.Cryptography.SHA384Managed().ComputeHash(stream);
                    case HashAlg.SHA512: return new System.Security.Cryptography.SHA512Managed().ComputeHash(stream);
                    default:
                        return null;
                }
            }
            catch (Exception e)
            {
                Logger.Log("Exception: FAILED TO COMPUTE STREAM HASH:\n" + e, Logger.Verbosity.DEFAULT);
            }
            return null;
        }

        public static Uri GetSystemProxyUri(string forUrl)
        {
            if (string.IsNullOrEmpty(forUrl))
                return null;
            // A relative or malformed URL makes the Uri constructor throw; neither this method nor
            // GetSystemProxy catches it.
            Uri u = new Uri(forUrl);

            // System proxy
            Uri sproxy = WebRequest.DefaultWebProxy.GetProxy(u);
            // GetProxy hands back the target URI itself when the request goes direct, so a host
            // equal to the target's host means no proxy and null is returned.
            if (sproxy == null || sproxy.Host.Equals(u.Host))
            {
                Logger.Log("No need for proxy", Logger.Verbosity.DEFAULT);
                return null;
            }
            return sproxy;
        }
        public static WebProxy GetSystemProxy(string forUrl)
        {
            // The indent is undone in finally, also when GetSystemProxyUri throws.
            Logger.Indent();
            try
            {
                Uri sproxy = GetSystemProxyUri(forUrl);
                if (sproxy == null)
                {
                    Logger.Log("No proxy read", Logger.Verbosity.DEFAULT);
                    return null;
                }
                Logger.Log(string.Format("Got proxy \"{0}\" : {1}", sproxy.Host, sproxy.Port), Logger.Verbosity.DEFAULT);
                // The proxy is built only from the URI, so it carries no credentials or bypass
                // list of its own.
                return new WebProxy(sproxy);
            }
            finally
            {
                Logger.Unindent();
            }
        }

        // Dialogs - may be invoked on main thread or non-main thread
        public static DialogResult InvokeMessageBox(IWin32Window owner, string text, string title, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            // Owners that are not a Form, null included, are shown directly on the current thread.
            Form form = owner as Form; //try to cast the owner as a winform
            if (form != null && form.InvokeRequired) //we are probably not on the main thread
            {
                // Invoke blocks until the owner's UI thread has run the delegate and returns its
                // result as object, cast back to DialogResult; the arguments follow
                // MessageBoxDelegate's parameter order, ending with false.
                return (DialogResult)form.Invoke(new MessageBoxDelegate(ShowMessage), owner, text, title, buttons, icon, false); //get back to the main thread via invoke
            }

            return ShowMessage(owner, text, title, buttons, icon);
        }

        private static DialogResult ShowDetailedMessage(IWin32Window owner, string text, string title, string details, DetailedMessageDlg.DMButtons buttons, MessageBoxIcon icon, bool openDetails)
        {
            // A new dialog is built from the parts and shown modally over owner; openDetails is
            // passed on to its ShowDialog.
            DetailedMessageDlg dmDlg = new DetailedMessageDlg(text, title, details, buttons, icon);
            return dmDlg.ShowDialog(owner, openDetails);
        }

        private static DialogResult ShowDetailedMessage(IWin32Window owner, DetailedMessageDlg detailedMessage, bool openDetails)
        {
            // Shows a dialog the caller has already built, so the caller can configure it before
            // this call.
            return detailedMessage.ShowDialog(owner, openDetails);
        }

        public static DialogResult InvokeDetailedMessage(IWin32Window owner, string text, string title, string details, DetailedMessageDlg.DMButtons buttons = DetailedMessageDlg.DMButtons.OK, MessageBoxIcon icon = MessageBoxIcon.Error, bool showDetails = false)
        {
            Form form = owner as Form; //try to cast the owner as a winform
            if (form != null && form.InvokeRequired) //we are probably not on the main thread
            {
                // DetailedMessageBoxDelegate selects the seven-parameter ShowDetailedMessage
                // overload, and the arguments are passed in that order.
                return (DialogResult)form.Invoke(new DetailedMessageBoxDelegate(ShowDetailedMessage), owner, text, title, details, buttons, icon, showDetails); //get back to the main thread via invoke
            }

            return ShowDetailedMessage(owner, text, title, details, buttons, icon, showDetails);
        }

        public static DialogResult InvokeDetailedMessage(IWin32Window owner, DetailedMessageDlg detailedMessage, bool showDetails = false)
        {
            Form form = owner as Form; //try to cast the owner as a winform
            if (form != null && form.InvokeRequired) //we are probably not on the main thread
            {
                // This delegate type selects the three-parameter overload that takes a prepared
                // dialog.
                return (DialogResult)form.Invoke(new ShowDetailedMessageFnOnlyMessageConstructor(ShowDetailedMessage), owner, detailedMessage, showDetails); //get back to the main thread via invoke
            }

            return ShowDetailedMessage(owner, detailedMessage, showDetails);
        }

        public static string ReadStringFile(string path, int maxRead = 4096, Boolean rethrow = false)
        {
            // StringValueOrNullStr lets a null path be logged; a null path then throws when the
            // FileStream is created.
            Logger.Log(string.Format("READING FILE: path {0}, maxRead {1}, rethrow {2}", StringValueOrNullStr(path), maxRead, rethrow), Logger.Verbosity.DEFAULT);
            Logger.Indent();

            string returnValue = null;

            try
            {
                // Opened read-only; open or read errors are rethrown when rethrow is true,
                // otherwise logged by message only, and the method returns null.
                using (FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read))
                {
                    Logger.Log("OpenFile()", Logger.Verbosity.DEFAULT);
                    using (StreamReader sr = new StreamReader(fs))
                    {
                        char[] buffer = new char[2048];
                        StringBuilder sb = new StringBuilder();
                        int read;
                        int n = 0;
                        // maxRead counts characters, not bytes, and each Read asks for at most the
                        // remaining quota capped at the 2048-char buffer: maxRead 5000 reads up to
                        // 2048, 2048, then 904; the loop also ends when Read returns 0 at end of
                        // file, and a maxRead of zero or less gives an empty string.
                        while (n < maxRead && (read = sr.Read(buffer, 0, Math.Min(maxRead - n, 2048))) > 0)
                        {
                            sb.Append(buffer, 0, read);
                            n += read;
                        }

                        returnValue = sb.ToString();
                    }
                }
            }
            catch (Exception x)
            {
                // The exception is rethrown before the log line, so a rethrown failure is not
                // logged here, though finally still runs.
                if (rethrow) throw;
                Logger.Log("Exception: failed ReadStringFile:\n" + x.Message, Logger.Verbosity.DEFAULT);
            }
            finally
            {
                Logger.Unindent();
                Logger.Log("FINISHED READING FILE", Logger.Verbosity.DEFAULT);
            }

            // null only after a caught failure; an empty file gives an empty string.
            return returnValue;
        }

        // suitable only for valid urls!!!  resulting url can be in a not correct format in general case
        public static string TranslateWSToQWS(string WSURL, bool log = true)
        {
            Logger.LogIf(log, "TranslateWSToQWS INPUT: " + StringValueOrNullStr(WSURL), Logger.Verbosity.DEFAULT);
            // Indentation follows the log flag and is undone in finally on every path, early
            // returns included.
            Logger.IndentIf(log);
            try
            {
                if (string.IsNullOrEmpty(WSURL))
                {
                    Logger.LogIf(log, "WSURL is empty, returning null", Logger.Verbosity.DEFAULT);
                    return null;
                }
                bool diffurl;
                // CheckUrlEnding_LTD decides whether the URL is accepted and sets diffurl, which
                // chooses between the differential and the plain marker pair below.
                if (!CheckUrlEnding_LTD(WSURL, out diffurl))
                {
                    Logger.LogIf(log, "QWSURL: " + WSURL + ": does not have correct ending, cancel translate", Logger.Verbosity.DEFAULT);
                    return null;
                }

                int i = WSURL.IndexOf(diffurl ? Constants.URL.WS_SIGN_DIFERENTIAL_XMLRPC : Constants.URL.WS_SIGN_CALL, StringComparison.OrdinalIgnoreCase);
                // The marker is searched ignoring case; i <= 0 rejects both a missing marker (-1)
                // and one at position 0, where no base URL would be left.
                if (i <= 0)
                {
                    Logger.LogIf(log, "QWSURL: " + WSURL + ": does not have correct ending, cancel translate", Logger.Verbosity.DEFAULT);
                    return null;
                }

                //the ending of QWSURL sometimes depends on the version of LTD (diffurl) - that is, the QWS url has to correspond to the LTD in use
                string result = WSURL.Substring(0, i) + (diffurl ? Constants.URL.QWS_SIGN_DIFERENTIAL_ASHX : Constants.URL.QWS_SIGN_ASHX);
                Logger.LogIf(log, "TranslateWSToQWS OUTPUT: " + result, Logger.Verbosity.DEFAULT);
                return result;
            }
            finally
            {
                Logger.UnindentIf(log);
            }
        }

        // suitable only for valid urls!!!  resulting url can be in a not correct format in general case
        public static string TranslateQWSToWS(string QWSURL, bool log = true)
        {
            Logger.LogIf(log, "TranslateQWSToWS INPUT: " + StringValueOrNullStr(QWSURL), Logger.Verbosity.DEFAULT);
            Logger.IndentIf(log);
            try
            {
                if (string.IsNullOrEmpty(QWSURL))
                {
                    Logger.LogIf(log, "WSURL is empty, returning null", Logger.Verbosity.DEFAULT);
                    return null;
                }
                bool diffurl;
                // CheckUrlEnding_QWS accepts the URL and sets diffurl, so the mapping mirrors
                // TranslateWSToQWS with the marker pairs swapped.
                if (!CheckUrlEnding_QWS(QWSURL, out diffurl))
                {
                    Logger.LogIf(log, "QWSURL: " + QWSURL + ": does not have correct ending, cancel translate", Logger.Verbosity.DEFAULT);
                    return null;
                }

                int i = QWSURL.IndexOf(diffurl ? Constants.URL.QWS_SIGN_DIFERENTIAL_ASHX : Constants.URL.QWS_SIGN_ASHX, StringComparison.OrdinalIgnoreCase);
                if (i <= 0)
                {
                    Logger.LogIf(log, "QWSURL: " + QWSURL + ": does not have correct ending, cancel translate", Logger.Verbosity.DEFAULT);
                    return null;
                }

                // Anything after the QWS marker is dropped, so a round trip through both methods
                // recovers the base URL, not any trailing text.
                string result = QWSURL.Substring(0, i) + (diffurl ? Constants.URL.WS_SIGN_DIFERENTIAL_XMLRPC : Constants.URL.WS_SIGN_CALL);
                Logger.LogIf(log, "TranslateQWSToWS OUTPUT: " + result, Logger.Verbosity.DEFAULT);
                return result;
            }
            finally
            {
                Logger.UnindentIf(log);
            }
        }

        public static string TranslateWSToTSA(string WSURL, bool log = true)
        {
            Logger.LogIf(log, "TranslateWSToTSA: WSURL " + StringValueOrNullStr(WSURL) + "\n", Logger.Verbosity.DEFAULT);
            Logger.IndentIf(log);

            try
            {
                if (string.IsNullOrEmpty(WSURL))
                {
                    Logger.LogIf(log, "WSURL is empty, returning default", Logger.Verbosity.DEFAULT);
                    // An empty input gives the default timestamp URL rather than null, unlike the
                    // other translators.
                    return Constants.URL.DEFAULT_TIMESTAMP;
                }
                // The whole URL is lower-cased, so the returned URL is lower-case too.
                string s = WSURL.ToLower();
                if (s.EndsWith(Constants.URL.SIGNER_WS_XMLRPC))
                {
                    string searchFor = Constants.URL.SIGNER_TSA;
                    // A last slash at index 0 or absent skips the rewrite and the method falls
                    // through to the default timestamp URL.
                    int lastSlashIndex = s.LastIndexOf('/');
                    if (lastSlashIndex > 0)
                    {
                        string toReplace = s.Substring(lastSlashIndex + 1);
                        Logger.LogIf(log, "WSURL ends with slash, toReplace is " + toReplace, Logger.Verbosity.DEFAULT);
                        // The text after the last slash is replaced only where it directly follows
                        // SIGN_SERVICES; if that combination is absent, Replace changes nothing
                        // and the lower-cased input is returned.
                        string result = s.Replace(Constants.URL.SIGN_SERVICES + toReplace, Constants.URL.SIGN_SERVICES + searchFor);
                        Logger.LogIf(log, "TranslateWSToTSA OUTPUT: " + result, Logger.Verbosity.DEFAULT);
                        return result;
                    }
                }
                else
                {
                    Logger.LogIf(log, "Cannot translate WS to TSA, returning default timestamp URL", Logger.Verbosity.DEFAULT);
                }
            }
            finally
            {
                Logger.UnindentIf(log);
                Logger.LogIf(log, "TranslateWSToTSA FINISHED\n", Logger.Verbosity.DEFAULT);
            }
            // Reached when the URL lacks the expected ending or has no usable slash.
            return Constants.URL.DEFAULT_TIMESTAMP;
        }

        public static string GetDefaultTSAURL()
        {
            // The registry override is used only while LTD is enabled; otherwise the environment
            // checks below run in order Pre, Dev, Test, then production, and the first match wins.
            if (!string.IsNullOrEmpty(RegistrySettings.Debug.PDFA_Url))
            {
                if (!RegistrySettings.LTDDisabled)
                {
                    return TranslateWSToTSA(RegistrySettings.Debug.PDFA_Url);
                }
            }

            if (RegistrySettings.IsDebugPre()) return TranslateWSToTSA(Constants.URL.XMLRPC_PRE);
            if (RegistrySettings.IsDebugDev()) return TranslateWSToTSA(Constants.URL.XMLRPC_DEV);
            if (RegistrySettings.IsDebugTest()) return TranslateWSToTSA(Constants.URL.XMLRPC_TEST);
            return TranslateWSToTSA(Constants.URL.XMLRPC);
        }

        public static string GetDefaultPDFServiceUrl()
        {
            // Unlike GetDefaultTSAURL, the registry override wins here whether or not LTD is
            // disabled.
            if (!string.IsNullOrEmpty(RegistrySettings.Debug.PDFA_Url)) { Logger.DebugLog("From registry settings: " + RegistrySettings.Debug.PDFA_Url); return RegistrySettings.Debug.PDFA_Url; }
            if (RegistrySettings.IsDebugPre()) return Constants.URL.XMLRPC_PRE;
            if (RegistrySettings.IsDebugDev()) return Constants.URL.XMLRPC_DEV;
            if (RegistrySettings.IsDebugTest()) return Constants.URL.XMLRPC_TEST;
            return Constants.URL.XMLRPC;
        }

        public static string GetDefaultQWSUrl()
        {
            // A registry QWS override wins, then Pre, Dev and Test in that order, then production.
            if (!string.IsNullOrEmpty(RegistrySettings.Debug.QWS_Url)) { Logger.DebugLog("From registry settings: " + RegistrySettings.Debug.QWS_Url); return RegistrySettings.Debug.QWS_Url; }
            if (RegistrySettings.IsDebugPre()) return Constants.URL.QWS_PRE;
            if (RegistrySettings.IsDebugDev()) return Constants.URL.QWS_DEV;
            if (RegistrySettings.IsDebugTest()) return Constants.URL.QWS_TEST;
            return Constants.URL.QWS;
        }

        public static void SetCertValidationCallback(Form parent)
        {
            // The handler is added to the process-wide ServicePointManager hook, so it applies to
            // every connection made through it; each call adds one more subscription.
            ServicePointManager.ServerCertificateValidationCallback += CheckCertValidationCallback;
        }

        internal static string GetPrimaryPipeID()
        {
            // Unlike the secondary and tertiary IDs, this one is built without calling
            // CheckInitialized first.
            return BuildPipeIDForCurrentUser("PrimaryPipe");
        }

        internal static string GetSecondaryPipeID()
        {
            // CheckInitialized runs before the ID is built from the fixed name and the current
            // user.
            CheckInitialized();
            return BuildPipeIDForCurrentUser("SecondaryPipe");
        }

        internal static string GetTertiaryPipeID()
        {
            CheckInitialized();
            return BuildPipeIDForCurrentUser("TertiaryPipe");
        }
    }
}
