/*
 * Wireless encryption states; each WEP name has an Encryption1 alias with the same value, so
 * comparisons treat the two alike and ToString may show either name.
 */
namespace Brinora.Telvonex.Native.Net
{
	public enum WEPStatus : int
	{
		Ndis802_11WEPEnabled = 0,
		Ndis802_11Encryption1Enabled = Ndis802_11WEPEnabled,
		Ndis802_11WEPDisabled = 1,
		Ndis802_11EncryptionDisabled = Ndis802_11WEPDisabled,
		Ndis802_11WEPKeyAbsent = 2,
		Ndis802_11Encryption1KeyAbsent = Ndis802_11WEPKeyAbsent,
		Ndis802_11WEPNotSupported = 3,
		Ndis802_11EncryptionNotSupported = Ndis802_11WEPNotSupported,
		Ndis802_11Encryption2Enabled = 4,
		Ndis802_11Encryption2KeyAbsent =5,
		Ndis802_11Encryption3Enabled = 6,
		Ndis802_11Encryption3KeyAbsent = 7
	}
}
