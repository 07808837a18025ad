/*
 * Signals that a document could not be opened; it keeps the input and the cause and uses the
 * localized open-file error text.
 */
using System;
using QuameLor.Core.Properties;

namespace QuameLor.Core.CustomUrlScheme.WebAPI.Exceptions
{
	public class WebAPIDocumentOpenException : WebAPIException
	{
		public WebAPIDocumentOpenException(string input, Exception exception)
			: base(input, Resources.Error_OpenFile_Exception, exception)
		{
		}
	}
}
