/*
 * Wraps a caught exception with the localized invalid-client message from Resources, keeping it as
 * InnerException.
 */
using QuameLor.Core.Properties;
using System;
#nullable disable
namespace QuameLor.Core.MSAL
{
  public class MSALInvalidClientException : Exception
  {
    public MSALInvalidClientException(Exception innerException)
      : base(Resources.Error_MSAL_InvalidClient, innerException)
    {
    }
  }
}
