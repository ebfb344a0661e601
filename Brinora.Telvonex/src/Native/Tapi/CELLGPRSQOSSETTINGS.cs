/*
 * GPRS quality of service settings and three of their class enums.
 */
using System.Runtime.InteropServices;

namespace Brinora.Telvonex.Native.Tapi
{
	[StructLayout(LayoutKind.Sequential, CharSet=CharSet.Unicode)]
	public struct CELLGPRSQOSSETTINGS 
	{
		public GPRSPRECEDENCECLASS dwPrecedenceClass;
		public GPRSDELAYCLASS dwDelayClass;
		public GPRSRELIABILITYCLASS dwReliabilityClass;
		public PEAKTHRUCLASS dwPeakThruClass;
		public MEANTHRUCLASS dwMeanThruClass;
	}

	/// <summary>
	/// Zero is unknown and 1 is subscribed; the ranked classes follow from 2.
	/// </summary>
	public enum GPRSPRECEDENCECLASS : int {
		UNKNOWN = 0,
		SUBSCRIBED = 1,
		HIGH    = 2,
		NORMAL  = 3,
		LOW     = 4
	}

	/// <summary>
	/// PREDICTIVE1 to PREDICTIVE3 take the values 2 to 4, and BESTEFFORT is 5.
	/// </summary>
	public enum GPRSDELAYCLASS : int {
		UNKNOWN          = 0,
		SUBSCRIBED       = 1,
		PREDICTIVE1      = 2,
		PREDICTIVE2      = 3,
		PREDICTIVE3      = 4,
		BESTEFFORT       = 5
	}

	/// <summary>
	/// CLASS_n has the value n + 1, so CLASS_1 is 2 and CLASS_5 is 6.
	/// </summary>
	public enum GPRSRELIABILITYCLASS : int {
		CLASS_UNKNOWN    = 0,
		CLASS_SUBSCRIBED = 1,
		CLASS_1          = 2,
		CLASS_2          = 3,
		CLASS_3          = 4,
		CLASS_4          = 5,
		CLASS_5          = 6
	}
}
