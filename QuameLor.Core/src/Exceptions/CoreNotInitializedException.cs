/*
 * Sealed exception whose message always comes from the Error_CoreNotInitialized resource string.
 */
using QuameLor.Core.Properties;
using System;

namespace QuameLor.Core.Exceptions
{
    public sealed class CoreNotInitializedException : Exception
    {
        public CoreNotInitializedException() : base(Resources.Error_CoreNotInitialized)
        {
        }
    }
}
