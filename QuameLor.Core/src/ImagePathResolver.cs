/*
 * Turns a requested signature image value into a path, treating the strings Visualization and
 * Incoming as markers rather than files. With fallback on, an empty or missing path becomes
 * Incoming. Incoming becomes the user's signature image when that file exists, and otherwise
 * Visualization, which maps to a default image file from resources.
 */
using System;

using QuameLor.Core.Logging;

namespace QuameLor.Core
{
    public static class ImagePathResolver
    {
        public static bool IsVisualizationTemplate(string str)
        {
            return (str == "Visualization" || str == "Incoming");
        }

        public static string ResolveSignatureImagePath(string str, bool useFallback)
        {
            Logger.Log($"Determining if `{Util.StringValueOrNullStr(str)}` is valid. `{nameof(useFallback)}` is `{useFallback}`", Logger.Verbosity.DEFAULT);
            Logger.Indent();
            string signatureImagePath = str;

            try
            {
                // Without fallback an empty value is left as it is and returned unchanged.
                if (string.IsNullOrEmpty(signatureImagePath))
                {
                    if (useFallback)
                    {
                        Logger.Log($"Signature is `NULL` while `useFallback` is `TRUE`. Going to use fall back", Logger.Verbosity.DEFAULT);
                        signatureImagePath = "Incoming";
                    }
                }
                else if (!IsVisualizationTemplate(signatureImagePath))
                {
                    if (!Util.FileExistsSafe(signatureImagePath) && useFallback)
                    {
                        Logger.Log("Given signature image does not exist and `useFallback` is `TRUE`. Going to use fall back", Logger.Verbosity.DEFAULT);
                        signatureImagePath = "Incoming";
                    }
                }

                if (signatureImagePath == "Incoming")
                {
                    // Without fallback the user's path is returned even when it is null or the
                    // file is missing. With fallback, a missing file and no user image end at the
                    // resource default.
                    if (!useFallback || Util.FileExistsSafe(Common.UserData?.SigImagePath))
                    {
                        signatureImagePath = Common.UserData?.SigImagePath;
                        // The variable is assigned before the return so the finally block logs the
                        // actual result.
                        return signatureImagePath;
                    }
                    else
                    {
                        Logger.Log($"`useFallback` is `TRUE` && `Common.UserData.SigImagePath` is NULL", Logger.Verbosity.DEFAULT);
                        signatureImagePath = "Visualization";
                    }
                }

                if (signatureImagePath == "Visualization")
                {
                    signatureImagePath = Util.GetDefaultSignatureImageFileFromResources();
                }

                return signatureImagePath;
            }
            catch (Exception ex)
            {
                Logger.Log($"Exception occured in `{nameof(ResolveSignatureImagePath)}` : `{ex}`", Logger.Verbosity.DEFAULT);
                // On an exception the value reached so far is returned, which may still be a
                // marker string if the resource lookup throws.
                return signatureImagePath;
            }
            finally
            {
                // This runs on every exit path, so each Indent is matched by an Unindent.
                Logger.Unindent();
                Logger.Log($"`{nameof(ResolveSignatureImagePath)}` will be returning `{Util.StringValueOrNullStr(signatureImagePath)}`", Logger.Verbosity.DEFAULT);
            }
        }
    }
}
