/*
 * Copies length characters, starting at offset, from a StringBuilder into a new string; the range
 * must lie within the builder.
 */
using System.Text;

namespace QuameLor.Core.ClassExtensions
{
    public static class StringBuilderExtension
    {
        public static string Substring(this StringBuilder builder, int offset, int length)
        {
            var s = new char[length];
            builder.CopyTo(offset, s, 0, length);
            return new string(s);
        }
    }
}
