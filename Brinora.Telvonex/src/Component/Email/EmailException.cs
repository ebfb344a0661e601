/*
 * Error of the e-mail component: a message, optionally with its cause.
 */
using System;

namespace Brinora.Telvonex.Component.Email
{
    public class EmailException : Exception
    {
        public EmailException(string msg) : base(msg)
        {
        }

        public EmailException(string msg, Exception innerException) : base(msg, innerException)
        {
        }
    }
}
