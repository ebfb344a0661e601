/*
 * Signal strength ranks, where a larger value is stronger and zero means not wireless.
 */
namespace Brinora.Telvonex.Native.Net
{
	public enum StrengthType : int
	{
		NotAWirelessAdapter = 0,
		NoSignal = 1,
		VeryLow = 2,
		Low = 3, 
		Good = 4,
		VeryGood = 5,
		Excellent = 6
	}
}
