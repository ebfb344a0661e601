/*
 * A phone number paired with its address type.
 */
namespace Brinora.Telvonex.Native
{
	public struct PhoneAddress
	{
		public AddressType AddressType;
		public string  Address;
	}
}
