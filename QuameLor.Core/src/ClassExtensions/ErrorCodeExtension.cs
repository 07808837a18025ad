/*
 * Maps a signer error code to a web API result: OK stays OK, Cancelled becomes SigningCanceled,
 * and every other code becomes FailedToSignDocument.
 */
using QuameLor.Core.CustomUrlScheme.WebAPI;

namespace QuameLor.Core.ClassExtensions
{
    public static class ErrorCodeExtension
    {
        public static WebAPIDetailedResult ToWebAPIDetailedResult(this SignerErrorCode errorCode)
        {
            return errorCode == SignerErrorCode.OK ? WebAPIDetailedResult.OK :
                errorCode == SignerErrorCode.Cancelled ? WebAPIDetailedResult.SigningCanceled :
                WebAPIDetailedResult.FailedToSignDocument;
        }
    }
}
