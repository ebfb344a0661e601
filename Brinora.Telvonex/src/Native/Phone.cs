/*
 * Dials a number through the phone application (phone.dll PhoneMakeCall).
 */
using System.Runtime.InteropServices;

namespace Brinora.Telvonex.Native
{
	public sealed class Phone
	{
		private const int PMCF_DEFAULT = 1, PMCF_PROMPTBEFORECALLING = 2;

		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
		private struct PHONEMAKECALLINFO
		{
			public int cbSize;
			public int dwFlags;
			public string pszDestAddress;
			public string pszAppName;
			public string pszCalledParty;
			public string pszComment;
		}

		[DllImport("phone.dll")]
		private static extern int PhoneMakeCall(ref PHONEMAKECALLINFO info);

		private Phone()
		{
		}

		/// <summary>
		/// With prompt, the phone asks the user before it dials.
		/// </summary>
		public static void MakeCall(string number, bool prompt)
		{
			PHONEMAKECALLINFO info = new PHONEMAKECALLINFO();
			info.cbSize = Marshal.SizeOf(typeof(PHONEMAKECALLINFO));
			info.dwFlags = prompt ? PMCF_PROMPTBEFORECALLING : PMCF_DEFAULT;
			info.pszDestAddress = number;
			PhoneMakeCall(ref info);
		}
	}
}
