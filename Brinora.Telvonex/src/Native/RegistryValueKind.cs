/*
 * Registry value types; values 5 and 6 are not listed.
 */
using System;

namespace Brinora.Telvonex.Native
{
	public enum RegistryValueKind
	{
		// The registry value kinds as enumerated by Win32
		Unknown=0,
		String=1,
		ExpandString=2,
		Binary=3,
		DWord=4,
		MultiString=7
	};
}
