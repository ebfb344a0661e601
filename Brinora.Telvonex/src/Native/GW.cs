/*
 * Relationship codes for finding a related window; MAX equals CHILD and serves as the upper bound.
 */
namespace Brinora.Telvonex.Native
{
	/// <summary>
	/// GetWindow() Constants
	/// </summary>
	public enum GW : uint
	{
		HWNDFIRST       = 0,
		HWNDLAST        = 1,
		HWNDNEXT        = 2,
		HWNDPREV        = 3,
		OWNER           = 4,
		CHILD           = 5,

		MAX             = 5
	}
}
