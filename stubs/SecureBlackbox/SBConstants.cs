// Stand-in for SecureBlackbox's SBConstants: the OIDs, algorithm numbers and the byte blob the project uses.
namespace SBConstants
{
    public static class __Global
    {
        /// <summary>2.5.4.42, given name, in its encoded form.</summary>
        public static readonly byte[] SB_CERT_OID_GIVEN_NAME = { 0x55, 0x04, 0x2A };

        /// <summary>2.5.4.4, surname, in its encoded form.</summary>
        public static readonly byte[] SB_CERT_OID_SURNAME = { 0x55, 0x04, 0x04 };
    }

    public static class Unit
    {
        public const int SB_ALGORITHM_DGST_SHA1 = 0x7101;
    }

    /// <summary>A named byte buffer.</summary>
    public class TBlobByteData
    {
        public TBlobByteData(string name, byte[] data)
        {
            Name = name;
            Data = data;
        }

        public string Name { get; }

        public byte[] Data { get; set; }
    }
}
