/*
 * Indexes for querying system metrics such as screen size, scroll bars, borders and icons; values
 * 9 and 10 are skipped.
 */
namespace Brinora.Telvonex.Native
{
	public enum SM
	{
		CXSCREEN            = 0,
		CYSCREEN            = 1,
		CXVSCROLL           = 2,
		CYHSCROLL           = 3,
		CYCAPTION           = 4,
		CXBORDER            = 5,
		CYBORDER            = 6,
		CXDLGFRAME          = 7,
		CYDLGFRAME          = 8,
		CXICON              = 11,
		CYICON              = 12,
	}
}
