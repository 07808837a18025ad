namespace QuameLor.Core.ASN1.Model
{
    /// <summary>
    /// OCTET STRING (0x04). Its content is kept as bytes; ProcessChildren parses it as DER when
    /// it wraps encoded content (e.g. the TSTInfo of a timestamp token).
    /// </summary>
    public class ASN1OctetString : ASN1Object
    {
        public ASN1OctetString(int tag, byte[] value) : base(tag, value) { }

        public void ProcessChildren()
        {
            ASN1Parser.ReadAll(Value, 0, Value.Length, this);
        }
    }
}
