/*
 * Exception with a message plus an optional numeric error code and error text, set only at
 * construction.
 */
using System;

namespace QuameLor.Core.Exceptions
{
    public class WSException : Exception
    {
        private int errorCode;

        public int ErrorCode
        {
            get { return errorCode; }
            private set { errorCode = value; }
        }
        private string errorMessage;

        public string ErrorMessage
        {
            get { return errorMessage; }
            private set { errorMessage = value; }
        }
        /// <summary>
        /// Message-only form: ErrorCode becomes 0 and ErrorMessage null, so zero may mean no code
        /// was given.
        /// </summary>
        public WSException(string msg) : this(msg, 0, null) { }
        public WSException(string msg, int errorCode, string errorMessage) : base(msg)
        {
            ErrorCode = errorCode;
            ErrorMessage = errorMessage;
        }
    }
}
