/*
 * Ranks prime-test confidence from ExtraLow at 0 up to Provable at 5.
 */
namespace Mono.Math.Prime {

    internal enum ConfidenceFactor {
        ExtraLow = 0,
        Low = 1,
        Medium = 2,
        High = 3,
        ExtraHigh = 4,
        Provable = 5,
    }
}
