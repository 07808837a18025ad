// Stand-in for the string-hiding runtime QuameLor.Core.ProtectedStrings: decodes nothing, every string is empty.
namespace QuameLor.Core
{
    public static class ProtectedStrings
    {
        public static string Get(int id)
        {
            return string.Empty;
        }
    }
}
