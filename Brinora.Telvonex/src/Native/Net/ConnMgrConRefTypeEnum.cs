/*
 * Connection reference kinds: network access point or proxy.
 */
namespace Brinora.Telvonex.Native.Net
{
	public enum ConnMgrConRefTypeEnum : byte
	{
		ConRefType_NAP = 0,

		ConRefType_PROXY = 1
	}
}
