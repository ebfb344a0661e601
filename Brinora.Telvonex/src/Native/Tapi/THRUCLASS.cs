/*
 * GPRS peak and mean throughput classes of CELLGPRSQOSSETTINGS; as in the other class enums,
 * zero is unknown, 1 is subscribed and CLASS_n has the value n + 1.
 */
namespace Brinora.Telvonex.Native.Tapi
{
	public enum PEAKTHRUCLASS : int {
		CLASS_UNKNOWN = 0, CLASS_SUBSCRIBED = 1,
		CLASS_1 = 2, CLASS_2 = 3, CLASS_3 = 4, CLASS_4 = 5, CLASS_5 = 6, CLASS_6 = 7, CLASS_7 = 8, CLASS_8 = 9, CLASS_9 = 10
	}

	/// <summary>
	/// BESTEFFORT follows CLASS_18.
	/// </summary>
	public enum MEANTHRUCLASS : int {
		CLASS_UNKNOWN = 0, CLASS_SUBSCRIBED = 1,
		CLASS_1 = 2, CLASS_2 = 3, CLASS_3 = 4, CLASS_4 = 5, CLASS_5 = 6, CLASS_6 = 7, CLASS_7 = 8, CLASS_8 = 9, CLASS_9 = 10,
		CLASS_10 = 11, CLASS_11 = 12, CLASS_12 = 13, CLASS_13 = 14, CLASS_14 = 15, CLASS_15 = 16, CLASS_16 = 17, CLASS_17 = 18,
		CLASS_18 = 19, BESTEFFORT = 20
	}
}
