using System;

namespace QuameLor.Core
{
    /// <summary>
    /// Container Object for HTTP code + message, that can be used in a dictionary, simplified.
    /// </summary>
    public class HttpStatus
    {
        /// <summary>
        /// Superclass initializer
        /// </summary>
        public HttpStatus()
        {
        }

        public HttpStatus(int statusCode, string statusMessage)
        {
            mStatusCode = statusCode;
            mStatusMessage = statusMessage;
        }

        /// <summary>
        /// Numeric value of code from which to lookup message string
        /// </summary>
        private int mStatusCode;

        /// <summary>
        /// Text value of message from HTTP request API Response
        /// </summary>
        private string mStatusMessage;

        /// <summary>
        /// Obtain the underlying status code object
        /// </summary>
        /// <returns>numeric HTTP status code</returns>
        public int Code
        {
            get { return mStatusCode; }
        }

        /// <summary>
        /// Obtain the underlying status message associated with the status code
        /// </summary>
        /// <returns>string status message as a simplified display value for the associated code.</returns>
        public string Message
        {
            get { return mStatusMessage; }
        }

        public override string ToString()
        {
            // Gives for example "404 Not Found", or just "404" when the message is null or empty;
            // the default constructor gives "0".
            string str = mStatusCode.ToString();
            if (!string.IsNullOrEmpty(mStatusMessage))
            {
                str += " " + mStatusMessage;
            }
            return str;
        }
    }
}
