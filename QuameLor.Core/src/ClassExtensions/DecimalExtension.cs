using System;

namespace QuameLor.Core.ClassExtensions
{
    public static class DecimalExtension
    {
        /// <summary>
        /// The whole part of the value; a value outside the long range throws OverflowException.
        /// </summary>
        public static long ToLong(this decimal value)
        {
            return decimal.ToInt64(value);
        }
    }
}
