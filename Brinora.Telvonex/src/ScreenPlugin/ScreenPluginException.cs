/*
 * Exception thrown for screen plugin failures, carrying only a message string.
 */
using System;
using Brinora.Telvonex.Net;

namespace Brinora.Telvonex.ScreenPlugin
{
    public class ScreenPluginException : Exception
    {
        public ScreenPluginException(string msg) : base(msg) 
        {
        }
    }
}
