/*
 * Exception SofaLoginInfoParser throws for a null response, carrying only a message.
 */
using System;

namespace QuameLor.Core.Login.Sofa
{
    public class SofaLoginParserException : System.Exception
    {
        public SofaLoginParserException(string msg)
            : base(msg)
        {
            /* вызывает конструктор прямого предка */
        }
    }
}
