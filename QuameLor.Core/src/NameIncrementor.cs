namespace QuameLor.Core
{
    /// <summary>
    /// Makes names unique by numbering: "name", "name2", "name3", … with a separator between the
    /// name and the number. The caller asks for the next name until it finds a free one.
    /// </summary>
    public class NameIncrementor
    {
        private readonly string mBaseName;
        private bool mBaseNameGiven;
        private int mNext;

        /// <param name="baseName">The name to number.</param>
        /// <param name="includeBaseName">Whether the first Increment gives the name itself,
        /// unnumbered; false when the caller has already found the name taken.</param>
        /// <param name="firstNumber">The first number given.</param>
        public NameIncrementor(string baseName, bool includeBaseName, int firstNumber)
        {
            mBaseName = baseName ?? string.Empty;
            mBaseNameGiven = !includeBaseName;
            mNext = firstNumber;
        }

        /// <summary>
        /// The next candidate name: the base name and the next number, joined by separator.
        /// </summary>
        public string Increment(string separator)
        {
            if (!mBaseNameGiven)
            {
                mBaseNameGiven = true;
                return mBaseName;
            }
            return mBaseName + separator + mNext++;
        }
    }
}
