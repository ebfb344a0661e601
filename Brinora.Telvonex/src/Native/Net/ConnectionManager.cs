/*
 * Opens and releases a data connection (GPRS) to a destination network through the phone's
 * Connection Manager (cellcore), and reports each change of its status.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;

namespace Brinora.Telvonex.Native.Net
{
	public class ConnectionManager
	{
		public static readonly Guid IID_DestNetInternet = new Guid("436EF144-B4FB-4863-A041-8F905A62C572");
		public static readonly Guid IID_DestNetWAP = new Guid("7022E968-5A97-4051-BC1C-C578E2FBA5D9");

		private const int CONNMGR_PARAM_GUIDDESTNET = 0x1;
		private const int STATUS_POLL_MS = 500;
		private const int SYNC_TIMEOUT_MS = 30000;

		[StructLayout(LayoutKind.Sequential)]
		private struct CONNMGR_CONNECTIONINFO
		{
			public int cbSize;
			public int dwParams;
			public int dwFlags;
			public int dwPriority;
			public int bExclusive;
			public int bDisabled;
			public Guid guidDestNet;
			public IntPtr hWnd;
			public int uMsg;
			public IntPtr lParam;
			public int ulMaxCost;
			public int ulMinRcvBw;
			public int ulMaxConnLatency;
		}

		[DllImport("cellcore.dll")]
		private static extern int ConnMgrEstablishConnection(ref CONNMGR_CONNECTIONINFO info, out IntPtr hConnection);

		[DllImport("cellcore.dll")]
		private static extern int ConnMgrEstablishConnectionSync(ref CONNMGR_CONNECTIONINFO info, out IntPtr hConnection, int timeout, out int status);

		[DllImport("cellcore.dll")]
		private static extern int ConnMgrConnectionStatus(IntPtr hConnection, out int status);

		[DllImport("cellcore.dll")]
		private static extern int ConnMgrReleaseConnection(IntPtr hConnection, int lCache);

		private IntPtr fConnection = IntPtr.Zero;
		private ConnectionStatus fStatus = ConnectionStatus.Disconnected;
		private Timer fStatusTimer;

		public event EventHandler ConnectionStatusChanged;

		public ConnectionManager()
		{
			fStatusTimer = new Timer(new TimerCallback(PollStatus), null, Timeout.Infinite, Timeout.Infinite);
		}

		public ConnectionStatus Status
		{
			get
			{
				PollStatus(null);
				return fStatus;
			}
		}

		public void Connect(Guid destination, bool exclusive, ConnectionMode mode)
		{
			Disconnect();
			CONNMGR_CONNECTIONINFO info = new CONNMGR_CONNECTIONINFO();
			info.cbSize = Marshal.SizeOf(typeof(CONNMGR_CONNECTIONINFO));
			info.dwParams = CONNMGR_PARAM_GUIDDESTNET;
			info.dwPriority = (int)ConnectionPriority.UserInteractive;
			info.bExclusive = exclusive ? 1 : 0;
			info.guidDestNet = destination;
			int status;
			if (mode == ConnectionMode.Synchronous)
				ConnMgrEstablishConnectionSync(ref info, out fConnection, SYNC_TIMEOUT_MS, out status);
			else
				ConnMgrEstablishConnection(ref info, out fConnection);
			fStatusTimer.Change(0, STATUS_POLL_MS);
		}

		public void Disconnect()
		{
			fStatusTimer.Change(Timeout.Infinite, Timeout.Infinite);
			if (fConnection != IntPtr.Zero)
			{
				ConnMgrReleaseConnection(fConnection, 0);
				fConnection = IntPtr.Zero;
			}
			SetStatus(ConnectionStatus.Disconnected);
		}

		private void PollStatus(object state)
		{
			IntPtr conn = fConnection;
			int status;
			if (conn != IntPtr.Zero && ConnMgrConnectionStatus(conn, out status) == 0)
				SetStatus((ConnectionStatus)status);
		}

		private void SetStatus(ConnectionStatus status)
		{
			if (status == fStatus)
				return;
			fStatus = status;
			if (ConnectionStatusChanged != null)
				ConnectionStatusChanged(this, EventArgs.Empty);
		}
	}
}
