namespace QuameLor.Core.Js
{
    /// <summary>
    /// Encoding of certificate data. NewVersionDlg passes PEM where the name helper takes the
    /// person (1 = subject), so its value stays 1.
    /// </summary>
    public static class CryptoFormat
    {
        public const short PEM = 1;
    }
}
