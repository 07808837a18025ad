namespace QuameLor.Core.ASN1.Model
{
    /// <summary>
    /// A distinguished name (RDNSequence), e.g. the name of a timestamp authority.
    /// </summary>
    public class DN
    {
        public DN(ASN1Sequence seq)
        {
            ASN1 = seq;
        }

        public ASN1Sequence ASN1 { get; private set; }
    }
}
