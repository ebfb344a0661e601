/*
 * Sharing modes, where ReadWrite is Read | Write and Delete is 4.
 */
namespace Brinora.Telvonex.Native.IO
{
	public enum FileShare : int
	{
		None       = 0,
		Read       = 1,
		Write      = 2,
		ReadWrite  = 3,
		Delete     = 4
	}
}
