using System;

namespace QuameLor.Core.ClassExtensions
{
    public static class StringExtension
    {
        /// <summary>
        /// Ordinal comparison ignoring case; two nulls are equal, a null and a string are not.
        /// </summary>
        public static bool EqualsIgnoreCase(this string str, string other)
        {
            return string.Equals(str, other, StringComparison.OrdinalIgnoreCase);
        }

        public static bool ContainsIgnoreCase(this string str, string value)
        {
            return str != null && value != null && str.IndexOf(value, StringComparison.OrdinalIgnoreCase) >= 0;
        }

        public static bool HasHttpScheme(this string url)
        {
            return url != null && url.StartsWith(Uri.UriSchemeHttp + Uri.SchemeDelimiter, StringComparison.OrdinalIgnoreCase);
        }

        public static bool HasHttpsScheme(this string url)
        {
            return url != null && url.StartsWith(Uri.UriSchemeHttps + Uri.SchemeDelimiter, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// The string, or an empty string for null.
        /// </summary>
        public static string StringOrEmpty(this string str)
        {
            return str ?? string.Empty;
        }
    }
}
