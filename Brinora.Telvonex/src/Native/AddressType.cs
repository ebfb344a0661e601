/*
 * Phone number type codes used in a PhoneAddress.
 */
namespace Brinora.Telvonex.Native
{
	public enum AddressType
	{
		Unknown        = 0,
		International  = 1,
		National       = 2,
		NetworkSpecific= 3,
		Subscriber     = 4,
		Alphanumeric   = 5,
		Abbreviated    = 6
	}
}
