namespace QuameLor.Core.ASN1.Model
{
    /// <summary>
    /// The certificates [0] of a timestamp token's SignedData.
    /// </summary>
    public class ExtendedCertificate
    {
        public ExtendedCertificate(ASN1A0Attribute certificates)
        {
            ASN1 = certificates;
        }

        public ASN1A0Attribute ASN1 { get; private set; }
    }
}
