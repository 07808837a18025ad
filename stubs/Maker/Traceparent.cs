// Stand-in for the maker's trace-id generator (Dalvavia.Generators / Software602.Generators Traceparent),
// which is not available. Builds a W3C Trace Context "traceparent" header value:
// version "00", a 16-byte trace id, an 8-byte parent (span) id and the flags byte, all lower-case hex,
// e.g. 00-4bf92f3577b34da6a3ce929d0e0e4736-00f067aa0ba902b7-01.
using System.Security.Cryptography;

namespace QuameLor.Core
{
    public class Traceparent
    {
        private const string VERSION = "00";
        private const byte FLAG_SAMPLED = 0x01;

        private static readonly RandomNumberGenerator Rng = RandomNumberGenerator.Create();

        private Traceparent(string traceId, string parentId, byte flags)
        {
            TraceId = traceId;
            ParentId = parentId;
            Flags = flags;
        }

        public string TraceId { get; }
        public string ParentId { get; private set; }
        public byte Flags { get; }

        /// <summary>
        /// Starts a new trace with fresh trace and parent ids; <paramref name="sampled"/> sets the sampled flag.
        /// </summary>
        public static Traceparent GenerateNew(bool sampled)
        {
            return new Traceparent(RandomHex(16), RandomHex(8), sampled ? FLAG_SAMPLED : (byte)0);
        }

        /// <summary>
        /// Keeps the trace id and gives the next request its own parent (span) id.
        /// </summary>
        public void GenerateNewParentId()
        {
            ParentId = RandomHex(8);
        }

        public override string ToString()
        {
            return VERSION + "-" + TraceId + "-" + ParentId + "-" + Flags.ToString("x2");
        }

        // W3C forbids an all-zero trace or parent id, so such a draw is repeated.
        private static string RandomHex(int byteCount)
        {
            byte[] bytes = new byte[byteCount];
            bool allZero;
            do
            {
                lock (Rng)
                {
                    Rng.GetBytes(bytes);
                }
                allZero = true;
                foreach (byte b in bytes)
                {
                    if (b != 0)
                    {
                        allZero = false;
                        break;
                    }
                }
            }
            while (allZero);

            var sb = new System.Text.StringBuilder(byteCount * 2);
            foreach (byte b in bytes)
            {
                sb.Append(b.ToString("x2"));
            }
            return sb.ToString();
        }
    }
}
