namespace QuameLor.Core.ASN1.Model
{
    /// <summary>
    /// SET / SET OF (0x31).
    /// </summary>
    public class ASN1Set : ASN1Object
    {
        public ASN1Set(int tag, byte[] value) : base(tag, value) { }
    }
}
