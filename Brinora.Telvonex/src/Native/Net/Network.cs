/*
 * Wraps the Windows CE WNet functions from coredll to map and disconnect network drives, look up
 * the remote name behind a local one, and list connected or browsable resources. Strings passed to
 * native code are copied into native memory and freed right after the call that uses them.
 * Enumeration opens a handle, fetches one 16 KB buffer of NETRESOURCE entries, closes the handle,
 * and copies each entry's names into NetworkResource objects. Most nonzero native results are
 * raised as Win32Exception, with the NetworkErrors name as the message.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;
using System.Collections;
using System.ComponentModel;

namespace Brinora.Telvonex.Native.Net
{
	/// <summary>
	/// This is a wrapper class for the network APIs for Windows CE 5.0.
	/// </summary>
	public class Network 
	{
		/// <summary>
		/// WNetAddConnection3
		/// </summary>
		[DllImport("coredll")]
		private static extern int WNetAddConnection3(IntPtr hwndOwner, NETRESOURCE lpNetResource, string lpPassword, string lpUserName, int dwFlags);

		/// <summary>
		/// WNetCancelConnection2
		/// </summary>
		[DllImport("coredll")]
		private static extern int WNetCancelConnection2(string lpName, int dwFlags, int fForce);

		/// <summary>
		/// WNetGetConnection
		/// </summary>
		[DllImport("coredll")]
		private static extern int WNetGetConnection(string lpLocalName, StringBuilder lpRemoteName, ref int lpnLength);

		/// <summary>
		/// WNetOpenEnum
		/// </summary>
		[DllImport("coredll")]
		private static extern int WNetOpenEnum(int dwScope, int dwType, int dwUsage, NETRESOURCE lpNetResource, ref IntPtr lphEnum);

		/// <summary>
		/// WNetOpenEnum
		/// </summary>
		[DllImport("coredll")]
		private static extern int WNetOpenEnum(int dwScope, int dwType, int dwUsage, IntPtr lpNetResource, ref IntPtr lphEnum);

		/// <summary>
		/// WNetEnumResource
		/// </summary>
		[DllImport("coredll")]
		private static extern int WNetEnumResource(IntPtr hEnum, ref int lpcCount, IntPtr lpBuffer, ref int lpBufferSize);

		/// <summary>
		/// WNetCloseEnum
		/// </summary>
		[DllImport("coredll")]
		private static extern int WNetCloseEnum(IntPtr hEnum);

		/// <summary>
		/// Scope values, used for NETRESOURCE.dwScope and as the first WNetOpenEnum argument.
		/// </summary>
		private const int RESOURCE_CONNECTED		= 1;
		private const int RESOURCE_GLOBALNET		= 2;
		private const int RESOURCE_REMEMBERED		= 3;

		/// <summary>
		/// Resource type filters, used for dwType and for the WNetOpenEnum type argument.
		/// </summary>
		private const int RESOURCETYPE_ANY			= 0;
		private const int RESOURCETYPE_DISK			= 1;
		private const int RESOURCETYPE_PRINT		= 2;

		private const int RESOURCEDISPLAYTYPE_GENERIC		= 0;
		private const int RESOURCEDISPLAYTYPE_DOMAIN		= 1;
		private const int RESOURCEDISPLAYTYPE_SERVER		= 2;
		private const int RESOURCEDISPLAYTYPE_SHARE			= 3;
		private const int RESOURCEDISPLAYTYPE_FILE			= 4;
		private const int RESOURCEDISPLAYTYPE_GROUP			= 5;

		/// <summary>
		/// Usage flags for NETRESOURCE.dwUsage.
		/// </summary>
		private const int RESOURCEUSAGE_CONNECTABLE = 1;
		private const int RESOURCEUSAGE_CONTAINER	= 2;

		/// <summary>
		/// NETRESOURCE structure
		/// </summary>
		private class NETRESOURCE 
		{
			public int dwScope;
			public int dwType;
			public int dwDisplayType;
			public int dwUsage;
			public IntPtr lpLocalName;
			public IntPtr lpRemoteName;
			public IntPtr lpComment;
			public IntPtr lpProvider;
		}

        /// <summary>
        /// Native return codes, named so that a failure's ToString gives a readable exception
        /// message. A code not listed here formats as its number.
        /// </summary>
        public enum NetworkErrors : int
        {
            NoError = 0,
            AccessDenied = 5,
            InvalidHandle = 6,
            NotEnoughMemory = 8,
            NotSupported = 50,
            UnexpectedNetError = 59,
            InvalidPassword = 86,
            InvalidParameter = 87,
            InvalidLevel = 124,
            Busy = 170,
            MoreData = 234,
            InvalidAddress = 487,
            ConnectionUnavailable = 1201,
            DeviceAlreadyRemembered = 1202,
            ExtentedError = 1208,
            Cancelled = 1223,
            Retry = 1237,
            BadUsername = 2202,
            NoNetwork = 1222
        }

		/// <summary>
		/// MapDrive maps a device drive to a remote resource.
		/// </summary>
		public static void MapDrive(IntPtr hwnd, string netRes, string shareName, string userName, string password)
		{
			NETRESOURCE lpNetRes = new NETRESOURCE();
			lpNetRes.dwScope		= RESOURCE_REMEMBERED;
			lpNetRes.dwType		= RESOURCETYPE_DISK;
			lpNetRes.dwDisplayType = RESOURCEDISPLAYTYPE_SHARE;
			lpNetRes.dwUsage		= RESOURCEUSAGE_CONNECTABLE;
			// Both strings are copied to native memory and freed after the connect call, whatever
			// it returns.
			lpNetRes.lpRemoteName	= MarshalEx.StringToHGlobalUni(netRes);
			lpNetRes.lpLocalName	= MarshalEx.StringToHGlobalUni(shareName);
			lpNetRes.lpComment	= IntPtr.Zero;
			lpNetRes.lpProvider	= IntPtr.Zero;
			
			int dwFlags = 0;
			// Asks for the connection to be remembered in the user profile, matching the
			// RESOURCE_REMEMBERED scope set above.
			dwFlags += 0x00000001;	//CONNECT_UPDATE_PROFILE

			int nRet = WNetAddConnection3(hwnd, lpNetRes, password, userName, dwFlags);
			MarshalEx.FreeHLocal(lpNetRes.lpRemoteName);
			MarshalEx.FreeHLocal(lpNetRes.lpLocalName);
			// The exception is thrown only after freeing, so a failed call still releases the two
			// native strings.
			if(0 != nRet)
				throw new Win32Exception(nRet, ((NetworkErrors) nRet).ToString());
		}

		
		/// <summary>
		/// Disconnect
		/// </summary>
		public static void Disconnect(string shareName, bool force)
		{
			// A null or empty name is ignored and never reaches the native call.
			if(shareName != null && shareName != String.Empty)
			{
				// This passes the same 0x1 flag value as MapDrive, and force becomes 1 or 0.
				int nRet = WNetCancelConnection2(shareName, 0x00000001 ,force?1:0);
				if(0 != nRet)
					throw new Win32Exception(nRet, ((NetworkErrors) nRet).ToString());
			}
		}

		/// <summary>
		/// GetRemoteName
		/// </summary>
		public static string GetRemoteName(string shareName)
		{
			// The buffer and the size both allow 255 characters, and any nonzero result throws.
			StringBuilder sb = new StringBuilder(255);
			int	nSize = 255;

			int nRet = WNetGetConnection(shareName, sb, ref nSize);
			if(0 != nRet)
				throw new Win32Exception(nRet, ((NetworkErrors) nRet).ToString());

			return sb.ToString();
		}
				
		public static NetworkResource[] GetConnectedResources() 
		{
			NETRESOURCE lpNetRes = new NETRESOURCE();
			IntPtr hEnum = IntPtr.Zero;
			
			// Passing IntPtr.Zero selects the overload that takes no starting container resource.
			int nRet = WNetOpenEnum(RESOURCE_CONNECTED, RESOURCETYPE_ANY, 0, IntPtr.Zero, ref hEnum);
			if(0 != nRet)
				throw new Win32Exception(nRet, ((NetworkErrors) nRet).ToString());

			// 0x4000 is 16384 bytes of native buffer.
			int nBufferSize = 0x4000;
			IntPtr buffer = MarshalEx.AllocHLocal(nBufferSize);
			if (buffer == IntPtr.Zero)
			{
				WNetCloseEnum(hEnum);
				throw new System.OutOfMemoryException("There's not enough native memory.");
			}

			uint dwResultCount = uint.MaxValue;
			// uint.MaxValue cast to int is -1, which asks for as many entries as fit in the
			// buffer. On return, the variable holds the count actually written.
			int nResultCount = (int) dwResultCount;
			int dwStructSize = Marshal.SizeOf(typeof(NETRESOURCE));
			ArrayList resources = new ArrayList();

			nRet = WNetEnumResource(hEnum, ref nResultCount, buffer, ref nBufferSize);
			// The handle is closed after one enumeration call, so entries beyond the first buffer
			// are not read.
			WNetCloseEnum(hEnum);
			// Any nonzero result leaves the list empty. The buffer is still freed below, and an
			// empty array is returned instead of an exception.
			if(0 == nRet)
			{
				IntPtr lpEnum = buffer;
				for(int i = 0; i < nResultCount; i++) 
				{
					lpNetRes = (NETRESOURCE)Marshal.PtrToStructure(lpEnum, typeof(NETRESOURCE));

					NetworkResource resource = new NetworkResource(Marshal.PtrToStringUni(lpNetRes.lpLocalName), Marshal.PtrToStringUni(lpNetRes.lpRemoteName));

					resources.Add(resource);
					// Entries lie back to back in the buffer, so each step advances by the
					// marshaled size of NETRESOURCE.
					lpEnum = new IntPtr(lpEnum.ToInt32() + dwStructSize);
				}
			}
			
			MarshalEx.FreeHLocal(buffer);

			return (NetworkResource[])resources.ToArray(typeof(NetworkResource));
		}

		
		/// <summary>
		/// Lists disk resources under remoteName. Unlike GetConnectedResources, a failed
		/// enumeration throws here, and every entry gets an empty share name.
		/// </summary>
		public static NetworkResource[] GetNetworkResources(string remoteName) 
		{
			NETRESOURCE lpNetRes = new NETRESOURCE();
			lpNetRes.dwScope		= RESOURCEUSAGE_CONTAINER;
			lpNetRes.dwType		= RESOURCETYPE_DISK;
			lpNetRes.dwUsage		= RESOURCEUSAGE_CONTAINER;
			lpNetRes.lpRemoteName	= MarshalEx.StringToHGlobalUni(remoteName);
			lpNetRes.lpLocalName	= MarshalEx.StringToHGlobalUni("");
			lpNetRes.lpComment	= IntPtr.Zero;
			lpNetRes.lpProvider	= IntPtr.Zero;
			
			IntPtr hEnum = IntPtr.Zero;
			int nRet = WNetOpenEnum(RESOURCE_GLOBALNET, RESOURCETYPE_ANY, 0, lpNetRes, ref hEnum);
			// The native strings are freed right after the open call, before its result is
			// checked.
			MarshalEx.FreeHLocal(lpNetRes.lpRemoteName);
			MarshalEx.FreeHLocal(lpNetRes.lpLocalName);
			if(0 != nRet)
				throw new Win32Exception(nRet, ((NetworkErrors) nRet).ToString());

			int nBufferSize = 0x4000;
			IntPtr buffer = MarshalEx.AllocHLocal(nBufferSize);
			if (buffer == IntPtr.Zero)
			{
				WNetCloseEnum(hEnum);
				throw new System.OutOfMemoryException("There's not enough native memory.");
			}

			uint dwResultCount = uint.MaxValue;
			int nResultCount = (int) dwResultCount;
			int dwStructSize = Marshal.SizeOf(typeof(NETRESOURCE));
			ArrayList resources = new ArrayList();

			nRet = WNetEnumResource(hEnum, ref nResultCount, buffer, ref nBufferSize);
			WNetCloseEnum(hEnum);
			if(0 == nRet)
			{
				IntPtr lpEnum = buffer;
				for(int i = 0; i < nResultCount; i++) 
				{
					lpNetRes = (NETRESOURCE)Marshal.PtrToStructure(lpEnum, typeof(NETRESOURCE));
					NetworkResource resource = new NetworkResource("", Marshal.PtrToStringUni(lpNetRes.lpRemoteName));

					resources.Add(resource);
					lpEnum = new IntPtr(lpEnum.ToInt32() + dwStructSize);
				}
			}
			else 
			{
				// The buffer is freed before throwing, so the error path releases it too.
				MarshalEx.FreeHLocal(buffer);
				throw new Win32Exception(nRet, ((NetworkErrors) nRet).ToString());
			}
			
			MarshalEx.FreeHLocal(buffer);
			return (NetworkResource[])resources.ToArray(typeof(NetworkResource));
		}
	}

	/// <summary>
	/// NetworkResource
	/// </summary>
	public class NetworkResource 
	{
		private string shareName;
		private string remoteName;

		/// <summary>
		/// Values are stored as given and exposed read-only.
		/// </summary>
		internal NetworkResource(string shareName, string remoteName) 
		{
			this.shareName = shareName;
			this.remoteName = remoteName;
		}

		public string ShareName
		{
			get {return shareName;}
		}

		public string RemoteName
		{
			get {return remoteName;}
		}
	}
}
