// Stand-in for the string-hiding runtime's table A.cdf737f97909ca679823dea3805220f8d: decodes nothing, every string is empty.
namespace A
{
    public static class cdf737f97909ca679823dea3805220f8d
    {
        public static string c08f9929d101551add6612a6850e54c32(int id)
        {
            return string.Empty;
        }
    }
}
