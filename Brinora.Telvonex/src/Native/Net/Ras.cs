/*
 * Lists active dial-up (RAS) connections through coredll. It fills an unmanaged buffer, grows the
 * buffer once if it is too small, and decodes each 52-byte entry into a RasConnection. The buffer
 * is freed on both the success and the failure path.
 */
using System;

using System.Runtime.InteropServices;

namespace Brinora.Telvonex.Native.Net {
	public class Ras {

		const int RASBASE = 600;
	    const int ERROR_SUCCESS = 0;
		const int ERROR_BUFFER_TOO_SMALL = 603;
		const int ERROR_INVALID_SIZE = 632;

		[DllImport("coredll.dll", CharSet = CharSet.Unicode, SetLastError = true)]
		public static extern int RasHangUp(IntPtr pRasConn);

		[DllImport("coredll.dll", CharSet = CharSet.Unicode, SetLastError = true)]
		static extern int RasEnumConnections(IntPtr lpConn, ref int lpcb, ref int lpcConnections);

		public static RasConnection[] RasEnumConnections() {
			int bufSize = RasConnection.SIZE;
			int numConn = 0;
			IntPtr buf = MarshalEx.AllocHLocal(bufSize);
			// The first entry's size field must hold the structure size before the call.
			Marshal.WriteInt32(buf, RasConnection.SIZE);

			int result = RasEnumConnections(buf, ref bufSize, ref numConn);

			// The call updates bufSize to the size it needs, so the retry uses a buffer of that
			// size.
			if (result == ERROR_BUFFER_TOO_SMALL) {
				MarshalEx.FreeHLocal(buf);
				buf = MarshalEx.AllocHLocal(bufSize);
				Marshal.WriteInt32(buf, RasConnection.SIZE);
				result = RasEnumConnections(buf, ref bufSize, ref numConn);
			}

			if (result == ERROR_SUCCESS) {
				// The entry count is numConn, the number of connections the call reports.
				RasConnection[] rasConn = new RasConnection[numConn];
				for (int i = 0; i < numConn; ++i) {
					rasConn[i] = new RasConnection();
					rasConn[i].FromRaw(buf, RasConnection.SIZE * i);
				}

				MarshalEx.FreeHLocal(buf);
				return rasConn;
			} else {
				MarshalEx.FreeHLocal(buf);
				// Any other result gives an empty array.
				return new RasConnection[] { };
			}
		}
	}

	public class RasConnection {
		public const int SIZE = 52;
		public int dwSize;
		public IntPtr hRasConn;
		public string szEntryName;

		public RasConnection() {
			dwSize = 0;
			hRasConn = IntPtr.Zero;
			szEntryName = String.Empty;
		}

		/// <summary>
		/// Reads one entry at the given offset: its size at +0, the connection handle at +4, and
		/// the entry name as a Unicode string from +8.
		/// </summary>
		public void FromRaw(IntPtr ptr, int offset) {
			dwSize = MarshalEx.ReadInt32(ptr, offset);
			hRasConn = MarshalEx.ReadIntPtr(ptr, offset + 4);
			szEntryName = MarshalEx.PtrToStringUni(ptr, offset + 8, dwSize - 8);
		}
	}
}
