/*
 * Predefined registry root key handles, all with the top bit set.
 */
namespace Brinora.Telvonex.Native
{
	enum RootKeys : uint
	{
		ClassesRoot = 0x80000000,
		CurrentUser = 0x80000001,
		LocalMachine = 0x80000002,
		Users = 0x80000003
	}
		
}
