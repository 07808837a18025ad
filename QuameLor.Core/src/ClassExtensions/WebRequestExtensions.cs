/*
 * Reads the Traceparent header and adds custom headers to a web request: the value from
 * Util.GetLTDXRT, the application's user agent and a localized language string.
 */
using System.Net;
using QuameLor.Core.Properties;

namespace QuameLor.Core.ClassExtensions
{
	public static class WebRequestExtensions
	{
		public static string GetTraceparentHeaderValue(this WebRequest request)
		{
			// The collection's indexer returns null when the header is absent.
			return request.Headers["Traceparent"];
		}

		public static void AddXDateTimeHeader_DEBUG(this WebRequest request)
		{
		}

		public static void AddXRTHeader(this WebRequest request)
		{
			request.Headers.Add("X-RT", Util.GetLTDXRT());
		}

		public static void AddXUserAgentHeader(this WebRequest request)
		{
			// The header value comes from Common.AppUserAgent and not from the request's own
			// User-Agent.
			request.Headers.Add("X-User-Agent", Common.AppUserAgent);
		}

		public static void AddXUserLangHeader(this WebRequest request)
		{
			request.Headers.Add("X-User-Lang", Resources.WebArchive_Language);
		}
	}
}
