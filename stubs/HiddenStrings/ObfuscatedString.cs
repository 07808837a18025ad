// Stand-in for the string-hiding runtime ObfusticationCore.ObfuscatedString: decodes nothing, every string is empty.
namespace ObfusticationCore
{
    public static class ObfuscatedString
    {
        public static string l(int id)
        {
            return string.Empty;
        }
    }
}
