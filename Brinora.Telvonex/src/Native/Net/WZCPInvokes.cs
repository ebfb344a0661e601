using System;
using System.Runtime.InteropServices;

namespace Brinora.Telvonex.Native.Net
{
	class WZCPInvokes
	{
		[DllImport("wzcsapi")]
		public static extern UInt32 WZCQueryInterface(
			string pSrvAddr,
			INTFFlags dwInFlags,
			ref INTF_ENTRY pIntf,
			out INTFFlags pdwOutFlags
			);

		[DllImport("wzcsapi")]
		public static extern UInt32 WZCEnumInterfaces(
			string pSrvAddr,
			ref INTFS_KEY_TABLE pIntfs
			);

		[DllImport("wzcsapi")]
		public static extern UInt32 WZCSetInterface(
			string pSrvAddr,
			INTFFlags dwInFlags,
			ref INTF_ENTRY pIntf,
			object pdwOutFlags);


		[DllImport("wzcsapi")]
		public static extern void WZCDeleteIntfObj(ref INTF_ENTRY Intf);

		[DllImport("wzcsapi")]
		public static extern void WZCDeleteIntfObj(IntPtr p);

		[DllImport("wzcsapi")] // out WZC_WLAN_CONFIG, but we will not
		public static extern void WZCPassword2Key(
			WZC_WLAN_CONFIG pwzcConfig, // allow out on WZC_WLAN_CONFIG object
			string cszPassword );

	}
}
