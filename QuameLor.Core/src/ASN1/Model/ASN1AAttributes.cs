namespace QuameLor.Core.ASN1.Model
{
    /// <summary>
    /// Constructed context-specific [0] (0xA0), e.g. the signed attributes of a signer or the
    /// explicit content of a ContentInfo.
    /// </summary>
    public class ASN1A0Attribute : ASN1Object
    {
        public ASN1A0Attribute(int tag, byte[] value) : base(tag, value) { }
    }

    /// <summary>
    /// Constructed context-specific [1] (0xA1), e.g. the unsigned attributes of a signer.
    /// </summary>
    public class ASN1A1Attribute : ASN1Object
    {
        public ASN1A1Attribute(int tag, byte[] value) : base(tag, value) { }
    }

    /// <summary>
    /// Constructed context-specific [2] (0xA2).
    /// </summary>
    public class ASN1A2Attribute : ASN1Object
    {
        public ASN1A2Attribute(int tag, byte[] value) : base(tag, value) { }
    }

    /// <summary>
    /// Constructed context-specific [3] (0xA3).
    /// </summary>
    public class ASN1A3Attribute : ASN1Object
    {
        public ASN1A3Attribute(int tag, byte[] value) : base(tag, value) { }
    }

    /// <summary>
    /// Constructed context-specific [4] (0xA4), e.g. a directory name in a GeneralName.
    /// </summary>
    public class ASN1A4Attribute : ASN1Object
    {
        public ASN1A4Attribute(int tag, byte[] value) : base(tag, value) { }
    }
}
