/*
 * Read and write flags, where ReadWrite is Read | Write, which is 3.
 */
namespace Brinora.Telvonex.Native.IO
{
	public enum FileAccessEx : int
	{
		Read      = 1,
		Write     = 2,
		ReadWrite = 3
	}
}
