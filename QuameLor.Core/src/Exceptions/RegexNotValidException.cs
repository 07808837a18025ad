/*
 * Wraps an inner exception together with a pattern and a description; the base message is empty,
 * so the details live only in Pattern, Description and InnerException.
 */
using System;

#pragma warning disable CS1591

namespace QuameLor.Core.Exceptions
{
    public class RegexNotValidException : Exception
    {
        private string pattern;

        public string Pattern
        {
            get { return pattern; }
            private set { pattern = value; }
        }
        private string description;

        public string Description
        {
            get { return description; }
            private set { description = value; }
        }

        public RegexNotValidException(string pattern, string description, Exception originalException) : base("", originalException)
        {
            Pattern = pattern;
            Description = description;
        }
    }
}
