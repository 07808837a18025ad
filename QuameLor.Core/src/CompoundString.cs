using System;

namespace QuameLor.Core
{
    /// <summary>
    /// The text form of an encrypted value: Base64(ciphertext) and Base64(initialization vector)
    /// joined by <see cref="SEPARATOR"/>. The separator is not a Base64 character, so Split always
    /// gives back the two parts (ss[0] .. ciphertext, ss[1] .. IV). Converts to and from string.
    /// </summary>
    public class CompoundString
    {
        public const char SEPARATOR = '*';

        private readonly string mValue;

        public CompoundString(string value)
        {
            mValue = value;
        }

        public CompoundString(byte[] cipherText, byte[] iv)
            : this(Convert.ToBase64String(cipherText) + SEPARATOR + Convert.ToBase64String(iv))
        {
        }

        public string[] Split()
        {
            return mValue == null ? new string[0] : mValue.Split(SEPARATOR);
        }

        public override string ToString() => mValue;

        public static implicit operator string(CompoundString compound) => compound?.mValue;

        public static implicit operator CompoundString(string value) => value == null ? null : new CompoundString(value);
    }
}
