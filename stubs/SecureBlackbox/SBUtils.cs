// Stand-in for SecureBlackbox's SBUtils: DigestToStr160, a 160-bit digest (SHA-1) as hex text.
using System;

namespace SBUtils
{
    public static class __Global
    {
        public static string DigestToStr160(byte[] digest, bool lowerCase)
        {
            var hex = BitConverter.ToString(digest).Replace("-", "");
            return lowerCase ? hex.ToLowerInvariant() : hex;
        }
    }
}
