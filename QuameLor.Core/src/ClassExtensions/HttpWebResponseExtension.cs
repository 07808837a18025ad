/*
 * Reports whether an HTTP response carries a non-blank AutoResponder header; a missing header or
 * one holding only whitespace gives false.
 */
using System.Net;

namespace QuameLor.Core.ClassExtensions
{
    public static class HttpWebResponseExtension
    {
        public static bool IsFiddlerAutoResponse(this HttpWebResponse response)
        {
            return !string.IsNullOrWhiteSpace(response.GetResponseHeader("AutoResponder"));
        }
    }
}
