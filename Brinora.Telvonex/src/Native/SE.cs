/*
 * Error codes from launching a file or program; ERR_DLLNOTFOUND, which is 32, is listed before the
 * codes 26 to 31.
 */
namespace Brinora.Telvonex.Native
{
	/// <summary>
	/// SE_Constants
	/// </summary>
	public enum SE
	{
		ERR_FNF              = 2,
		ERR_PNF              = 3,
		ERR_ACCESSDENIED     = 5,
		ERR_OOM              = 8,
		ERR_DLLNOTFOUND      = 32,
		ERR_SHARE            = 26,
		ERR_ASSOCINCOMPLETE  = 27,
		ERR_DDETIMEOUT       = 28,
		ERR_DDEFAIL          = 29,
		ERR_DDEBUSY          = 30,
		ERR_NOASSOC          = 31
	}
}
