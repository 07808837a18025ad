// Stand-in for the string-hiding runtime that decodes the App's string pool (App.StreamDecoder).
// It decodes nothing: it hands back a pool of zeros, so every StringPool.ReadString(n) reads as an empty string.
using System.IO;

namespace App
{
    public static class StreamDecoder
    {
        // The largest offset the App reads is 43780; each read needs its length byte.
        private const int PoolSize = 43781;

        public static byte[] Decode(long key, Stream resource)
        {
            return new byte[PoolSize];
        }
    }
}
