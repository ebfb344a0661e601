/*
 * How a file open treats existing and missing files, numbered 1 to 6.
 */
namespace Brinora.Telvonex.Native.IO
{
	public enum FileCreateDisposition : int
	{
		CreateNew        = 1,
		CreateAlways     = 2,
		OpenExisting     = 3,
		OpenAlways       = 4,
		TruncateExisting = 5,
		OpenForLoader    = 6
	}

}
