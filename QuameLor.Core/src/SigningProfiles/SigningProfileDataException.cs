/*
 * Exception type that only passes its given message to the base Exception.
 */
using System;

namespace QuameLor.Core.SigningProfiles
{
    public class SigningProfileDataException : Exception
    {
        public SigningProfileDataException(string msg) : base(msg)
        {

        }
    }
}
