using System;
using System.Runtime.InteropServices;

namespace InTheHand.MAPI {
	internal static class NativeMethods {

		public const uint MAPI_UNICODE = 0x80000000;
		public const uint MODRECIP_ADD = 0x00000002;

		[System.Diagnostics.CodeAnalysis.SuppressMessage( "Microsoft.Interoperability", "CA1414:MarkBooleanPInvokeArgumentsWithMarshalAs" )]
		[DllImport( "cemapi.dll", SetLastError = true )]
		private static extern int MAPIAllocateBuffer( int cbSize, out IntPtr lppBuffer );

		[System.Diagnostics.CodeAnalysis.SuppressMessage( "Microsoft.Reliability", "CA2006:UseSafeHandleToEncapsulateNativeResources" )]
		[DllImport( "cemapi.dll", SetLastError = true )]
		private static extern int MAPIAllocateMore( int cbSize, IntPtr lpObject, out IntPtr lppBuffer );

		[DllImport( "cemapi.dll", SetLastError = true )]
		internal static extern int MAPIFreeBuffer( IntPtr lpBuffer );

		[DllImport( "cemapi.dll", SetLastError = true )]
		internal static extern void FreeProws( IntPtr lpRowSet );

		[DllImport( "cemapi.dll", SetLastError = true )]
		internal static extern int MAPIInitialize( IntPtr lpMapiInit );

		[DllImport( "cemapi.dll", SetLastError = true )]
		internal static extern int MAPIUninitialize();

		[DllImport( "cemapi.dll", SetLastError = true )]
		internal static extern int MAPILogonEx( Int32 ulUIParam, IntPtr lpszProfileName, IntPtr lpszPassword, IntPtr flFlags, out IntPtr lppSession );




		/// <summary>
		/// Allocates a chunk of memory using the MAPIAllocateBuffer function.
		/// </summary>
		/// <param name="cb">The size in bytes of the memory to allocate.</param>
		/// <returns>A pointer to a chunk of unmanaged memory.</returns>
		public static IntPtr AllocMapi( int cb ) {
			IntPtr lpBuffer;
			int result = MAPIAllocateBuffer( cb, out lpBuffer );
			if( result == 0 )
				return lpBuffer;
			throw new ExternalException( "Error allocating MAPI Buffer: " + result.ToString( "X" ) );
		}

		/// <summary>
		/// Allocates a chunk of memory using the MAPIAllocateMore function.
		/// </summary>
		/// <param name="cb">The size in bytes of the memory to allocate.</param>
		/// <param name="lpObject">An lpBuffer or lpObject already allocated by MAPIAllocateBuffer or MAPIAllocateMore.</param>
		/// <returns>A pointer to a chunk of unmanaged memory.</returns>
		public static IntPtr AllocMoreMapi( int cb, IntPtr lpObject ) {
			IntPtr lpBuffer;
			int result = MAPIAllocateMore( cb, lpObject, out lpBuffer );
			if( result == 0 )
				return lpBuffer;
			throw new ExternalException( "Error allocating MAPI Buffer: " + result.ToString( "X" ) );
		}
	}
}
