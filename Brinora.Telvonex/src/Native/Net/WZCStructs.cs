/*
 * Structures and flags of the phone's wireless zero configuration service (wzcsapi), as
 * WZCPInvokes passes them.
 */
using System;
using System.Runtime.InteropServices;

namespace Brinora.Telvonex.Native.Net
{
	/// <summary>
	/// Which fields of an INTF_ENTRY a query or a change covers.
	/// </summary>
	[Flags]
	public enum INTFFlags : uint
	{
		INTF_ALL = 0xFFFFFFFF,
		INTF_ALL_FLAGS = 0x0000FFFF,
		INTF_CM_MASK = 0x00000007,
		INTF_ENABLED = 0x00008000,
		INTF_FALLBACK = 0x00004000,
		INTF_OIDSSUPP = 0x00002000,
		INTF_VOLATILE = 0x00001000,
		INTF_POLICY = 0x00000800,
		INTF_DESCR = 0x00010000,
		INTF_NDISMEDIA = 0x00020000,
		INTF_PREFLIST = 0x00040000,
		INTF_ALL_OIDS = 0xFFF00000,
		INTF_HANDLE = 0x00100000,
		INTF_INFRAMODE = 0x00200000,
		INTF_AUTHMODE = 0x00400000,
		INTF_WEPSTATUS = 0x00800000,
		INTF_SSID = 0x01000000,
		INTF_BSSID = 0x02000000,
		INTF_BSSIDLIST = 0x04000000,
		INTF_LIST_SCAN = 0x08000000,
		INTF_ADDWEPKEY = 0x10000000,
		INTF_REMWEPKEY = 0x20000000,
		INTF_LDDEFWKEY = 0x40000000
	}

	[StructLayout(LayoutKind.Sequential)]
	public struct RAW_DATA
	{
		public int dwDataLen;
		public IntPtr pData;
	}

	[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
	public struct INTF_ENTRY
	{
		public string wszGuid;
		public string wszDescr;
		public int ulMediaState;
		public int ulMediaType;
		public int ulPhysicalMediaType;
		public InfrastructureMode nInfraMode;
		public AuthenticationMode nAuthMode;
		public WEPStatus nWepStatus;
		public WZCCTL dwCtlFlags;
		public int dwCapabilities;
		public RAW_DATA rdSSID;
		public RAW_DATA rdBSSID;
		public RAW_DATA rdBSSIDList;
		public RAW_DATA rdStSSIDList;
		public RAW_DATA rdCtrlData;
		public int bInitialized;
	}

	[StructLayout(LayoutKind.Sequential)]
	public struct INTFS_KEY_TABLE
	{
		public int dwNumIntfs;
		public IntPtr pIntfs;
	}

	/// <summary>
	/// One wireless network's configuration; WZCPassword2Key writes KeyLength and KeyMaterial.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public class WZC_WLAN_CONFIG
	{
		public int Length = Marshal.SizeOf(typeof(WZC_WLAN_CONFIG));
		public WZCCTL dwCtlFlags;
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
		public byte[] MacAddress = new byte[8];
		public int SsidLength;
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
		public byte[] Ssid = new byte[32];
		public int Privacy;
		public int Rssi;
		public NetworkType NetworkTypeInUse;
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
		public int[] Configuration = new int[8];
		public InfrastructureMode InfrastructureMode;
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
		public byte[] SupportedRates = new byte[8];
		public int KeyIndex;
		public int KeyLength;
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
		public byte[] KeyMaterial = new byte[32];
		public AuthenticationMode AuthenticationMode;
		public RAW_DATA rdUserData;
	}
}
