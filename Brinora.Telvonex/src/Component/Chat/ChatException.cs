/*
 * Defines a chat-specific exception whose constructors pass the message, and optionally the
 * causing exception, straight to Exception.
 */
namespace Brinora.Telvonex.Component.Chat
{
	using System;

	public class ChatException : Exception
	{
		public ChatException (string msg) : base(msg)
		{
		}
		
		public ChatException(string msg,Exception innerException) : base(msg,innerException)
		{
		}
	}
}
