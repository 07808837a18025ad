/*
 * Decodes the time once, in the constructor, so content that fits neither format makes ParseExact
 * throw while the parser builds the tree.
 */
using System;
using System.Globalization;
using System.Text;

namespace QuameLor.Core.ASN1.Model
{
    /// <summary>
    /// GeneralizedTime (0x18) in its DER form YYYYMMDDHHMMSS[.fff]Z, read as UTC.
    /// </summary>
    public class ASN1GeneralizedTime : ASN1Object
    {
        /// <summary>
        /// The second format allows up to seven fraction digits; a missing Z or a local offset
        /// fails.
        /// </summary>
        private static readonly string[] Formats = { "yyyyMMddHHmmss'Z'", "yyyyMMddHHmmss.FFFFFFF'Z'" };

        public ASN1GeneralizedTime(int tag, byte[] value) : base(tag, value)
        {
            DateTime utc = DateTime.ParseExact(Encoding.ASCII.GetString(value), Formats, CultureInfo.InvariantCulture,
                DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal);
            Time = new DateTimeOffset(utc, TimeSpan.Zero);
        }

        public DateTimeOffset Time { get; }
    }
}
