/*
 * Applies the RC4 stream cipher: a 256-entry permutation is shuffled by the key, then each data
 * byte is XORed with the next keystream byte, so Decrypt is the same call as Encrypt.
 */
namespace QuameLor.Core
{
    /// <summary>
    /// RC4 encryption/decryption
    /// </summary>
    public class RC4
    {
        public RC4()
        {
        }

        public static byte[] Encrypt(byte[] pwd, byte[] data)
        {
            int a, i, j, k, t, x;
            int[] s = new int[256];
            int[] key = new int[256];
            byte[] cipher;

            cipher = new byte[data.Length];

            // The key is repeated to fill 256 slots, so a 5-byte key fills key[5] with pwd[0]. An
            // empty pwd makes i % pwd.Length throw DivideByZeroException.
            for (i = 0; i < 256; i++)
            {
                key[i] = pwd[i % pwd.Length];
                s[i] = i;
            }
            for (j = i = 0; i < 256; i++)
            {
                j = (j + s[i] + key[i]) % 256;
                x = s[i];
                s[i] = s[j];
                s[j] = x;
            }
            i = j = 0;
            for (a = 0; a < data.Length; a++)
            {
                i++;
                i %= 256;
                j += s[i];
                j %= 256;
                x = s[i];
                s[i] = s[j];
                s[j] = x;
                t = s[(s[i] + s[j]) % 256];
                // The output has the same length as data. The state is rebuilt from pwd on every
                // call, so nothing carries over between calls.
                cipher[a] = (byte)(data[a] ^ t);
            }
            return cipher;
        }

        public static byte[] Decrypt(byte[] pwd, byte[] data)
        {
            return Encrypt(pwd, data);
        }
    }
}
