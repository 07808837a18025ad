/*
 * Groups the custom URL scheme's auth methods, call results and response channels as enums with
 * explicit values.
 */
namespace QuameLor.Core.CustomUrlScheme {

    public enum AuthMethod {
        UNKNOWN = -1,
        NONE = 0,
        BASIC = 1,
        NTLM = 2,
        CERT = 3,
        SMS = 4,
        TOKEN = 5,
        MEP = 6,
        ERROR = 7,
    }

    public enum CUSResult {
        /// <summary>
        /// Only success is non-negative; every failure is below zero.
        /// </summary>
        OK = 0,
        ERROR = -1,
        CANCEL = -2,
    }

    public enum ResponseMode {
        CUS = 0,
        NATIVE_MESSAGE = 1,
        ACTIVE_X = 2,
    }
}
