/*
 * Exception with a fixed message from the resources that wraps the exception passed to it.
 */
using QuameLor.Core.Properties;
using System;

namespace QuameLor.Core.MSAL
{
    public class MSALInteractiveLoginCancelledException : Exception
    {
        public MSALInteractiveLoginCancelledException(Exception innerException) : base(Resources.Error_MSAL_OAuthCancelled, innerException)
        {

        }
    }
}
