/*
 * Defines a contact-specific exception whose constructor passes the message straight to Exception.
 */
namespace Brinora.Telvonex.Component.Contact
{
	using System;

	public class ContactException : Exception
	{
		public ContactException(string msg) : base(msg)
		{
		}
	}
}
