/*
 * Abstract base for these Web API errors; it stores the input that led to the failure next to the
 * message and the inner exception.
 */
using System;

namespace QuameLor.Core.CustomUrlScheme.WebAPI.Exceptions
{
	public abstract class WebAPIException : Exception
	{
		public string Input
		{
			get;
			protected set;
		}

		public WebAPIException(string input, string message, Exception innerException)
			: base(message, innerException)
		{
			Input = input;
		}
	}
}
