/*
 * Exception carrying only a caller-supplied message, with no extra data.
 */
using System;

namespace QuameLor.Core.Exceptions
{
    public class AlgorithmMismatchException : Exception
    {
        public AlgorithmMismatchException(string msg): base(msg)
        {
        }
    }
}
