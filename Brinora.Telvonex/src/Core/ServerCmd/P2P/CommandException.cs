using System;

namespace Brinora.Telvonex.Core.ServerCmd.P2P
{
	public class CommandException : Exception
	{
		public CommandException(string msg, Exception innerException) : base(msg, innerException) {}
	}
}
