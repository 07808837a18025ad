namespace QuameLor.Core.ASN1.Model
{
    /// <summary>
    /// SEQUENCE (0x30).
    /// </summary>
    public class ASN1Sequence : ASN1Object
    {
        public ASN1Sequence(int tag, byte[] value) : base(tag, value) { }

        /// <summary>
        /// The identifier a sequence opens with, as in an algorithm identifier or an attribute;
        /// null when the first inner element is not an object identifier.
        /// </summary>
        public string OIDStr => (GetFirstChild() as ASN1ObjectIdentifier)?.OIDStr;
    }
}
