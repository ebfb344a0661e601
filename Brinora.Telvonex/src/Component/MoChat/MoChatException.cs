/*
 * Exception with no extra state; both constructors pass straight to Exception.
 */
using System;

namespace Brinora.Telvonex.Component.MoChat
{
    public class MoChatException : Exception
    {
        public MoChatException(string msg) : base(msg)
        {
        }

        /// <summary>
        /// The cause remains readable through InnerException.
        /// </summary>
        public MoChatException(string msg, Exception innerException) : base(msg, innerException)
        {
        }
    }
}
