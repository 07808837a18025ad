using System;
using System.Text;
using QuameLor.Core.Logging;

namespace QuameLor.Core
{
    /// <summary>
    /// Wraps and encapsulates a string back to encrypted format and protect it against simple RAM dumping attempts. 
    /// In general only one such object should wrap one password in the whole application.
    /// For getting the real string use ToString().
    /// </summary>
    public class EncryptedString
    {
        /// <summary>
        /// Creates new instance of encrypted value
        /// </summary>
        /// <param name="str">string to encrypt</param>
        public EncryptedString(string str)
        {
            Set(str);
        }

        ~EncryptedString()
        {
            // force reset
            this.m = 0;
            this.mstring = string.Empty;
        }

        /// <summary>
        /// Encrypt a new value
        /// </summary>
        /// <param name="str">string to encrypt</param>
        public void Set(string str)
        {
            // m selects the key passed to GetKeyForVersion and must stay unchanged between
            // encrypting and decrypting; it is 0 only for a null string.
            m = (str == null ? 0 : (new Random().Next(2, 30)));
            _encrypt(str);
        }

        private int m;
        private string mstring;



        private void _encrypt(string str)
        {
            if (str == null)
                mstring = null;
            else
            {
                string result = Util.EncryptAESToCompoundString(str, Util.GetKeyForVersion(m), false, true, out RetCodes ret);
                // The compound string is UTF-8 encoded and then ZBase32 encoded; _decrypt reverses
                // these steps in the opposite order.
                mstring = result == null ? null : new ZBase32Encoder().Encode(Encoding.UTF8.GetBytes(result));
            }
        }

        private string _decrypt()
        {
            if (mstring == null)
                return null;

            byte[] data = new ZBase32Encoder().Decode(mstring);
            return Util.DecryptAESToString(Encoding.UTF8.GetString(data), Util.GetKeyForVersion(m), true, out RetCodes ret);
        }

        /// <summary>
        /// Returns null both for a null value and when decryption throws; the exception is only
        /// logged.
        /// </summary>
        public override string ToString()
        {
            try
            {
                return _decrypt();
            }
            catch (Exception e)
            {
                Logger.Log($"Caught exception when decrypting a string: {e}");
                return null;
            }
        }
    }
}
