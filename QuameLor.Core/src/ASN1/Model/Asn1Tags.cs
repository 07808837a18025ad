namespace QuameLor.Core
{
    /// <summary>
    /// Universal tag numbers as the stream parser reports them.
    /// </summary>
    public static class Asn1Tags
    {
        public const int OctetString = 0x04;
        public const int ObjectIdentifier = 0x06;
    }
}
