/*
 * A Web API failure whose message is supplied by the caller rather than taken from resources; the
 * input and the cause are kept.
 */
using System;

namespace QuameLor.Core.CustomUrlScheme.WebAPI.Exceptions
{
	public class WebAPIProcessingException : WebAPIException
	{
		public WebAPIProcessingException(string Input, string Message, Exception InnerException)
			: base(Input, Message, InnerException)
		{
		}
	}
}
