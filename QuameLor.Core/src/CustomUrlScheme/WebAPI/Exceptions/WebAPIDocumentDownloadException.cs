/*
 * Signals a failed document download; it carries the input, the localized download error text and
 * the underlying exception.
 */
using System;
using QuameLor.Core.Properties;

namespace QuameLor.Core.CustomUrlScheme.WebAPI.Exceptions
{
	public class WebAPIDocumentDownloadException : WebAPIException
	{
		public WebAPIDocumentDownloadException(string input, Exception exception)
			: base(input, Resources.Error_WebAPI_Document_Download, exception)
		{
		}
	}
}
