/*
 * Holds the last time-stamp response details and a CSR enumeration, where PostSignum implicitly
 * takes 112.
 */
namespace QuameLor.Core
{
    public class Signer
    {
        public TimeStampResponse LastTSResponseAttributes;

        public enum CSR
        {
            Secustamp = 111,
            PostSignum
        };
    }
}
