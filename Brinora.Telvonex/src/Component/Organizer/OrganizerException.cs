/*
 * Exception carrying only a message, with no members beyond what Exception provides.
 */
using System;

namespace Brinora.Telvonex.Component.Organizer
{
    public class OrganizerException : Exception
    {
        public OrganizerException(string msg) : base(msg)
        {
        }

        /// <summary>
        /// Keeps the cause readable through InnerException.
        /// </summary>
        public OrganizerException(string msg, Exception innerException) : base(msg, innerException)
        {
        }
    }
}
