/*
 * Log levels numbered in alphabetical order, so comparing values does not rank severity.
 */
namespace Brinora.Telvonex.Logging
{
	public enum Level : byte
	{
		Debug = 0,
		Error = 1,
		Fatal = 2,
		Info  = 3,
		Warn  = 4,
		All   = 5
	}
}
