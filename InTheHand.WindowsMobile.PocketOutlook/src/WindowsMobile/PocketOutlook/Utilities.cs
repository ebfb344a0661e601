/*
 * Gathers native helpers used across the Pocket Outlook wrapper: window and message imports, a
 * platform check, a map lookup through Pocket Streets, database table names, and one shared
 * PoomStore. The store is built on the first read of PoomStore and released through
 * ReferenceCount, so callers pair each increment with a decrement. When the count returns to zero
 * the store is disposed, and the next read builds a fresh one.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using InTheHand.WindowsCE;

namespace InTheHand.WindowsMobile.PocketOutlook
{
	internal class Utilities
	{
		[DllImport("coredll.dll", EntryPoint="PeekMessage", SetLastError=true)]
		public static extern bool PeekMessage(byte[] lpMsg, IntPtr hWnd, uint wMsgFilterMin, uint wMsgFilterMax, uint removeMessage);

		[DllImport("coredll.dll", SetLastError=true)]
		public static extern bool GetMessage(byte[] lpMsg, IntPtr hWnd, uint wMsgFilterMin, uint wMsgFilterMax);
		[DllImport("coredll.dll", SetLastError=true)]
		public static extern IntPtr GetActiveWindow();
		[DllImport("coredll.dll", SetLastError=true)]
		public static extern bool CloseHandle(uint handle);
		[DllImport("coredll.dll", SetLastError=true)]
		public static extern bool SystemParametersInfo(uint action, uint size, byte[] buffer, uint winini);
		[DllImport("PSInt.dll", EntryPoint="CePimCommand", SetLastError=true)]
		public static extern void do_FindOnMap(IntPtr hWnd, int pimType, uint dataCount, ref int oid);
		[DllImport(@"\Program Files\Microsoft Pocket Streets\PSPimInt.dll", EntryPoint="CePimCommand", SetLastError=true)]
		public static extern void do_FindOnMap12(IntPtr hWnd, int pimType, uint dataCount, ref int oid);

		public static bool IsSmartphone()
		{
			const uint SPI_GETPLATFORMTYPE = 257;
			const int ERROR_ACCESS_DENIED = 5;
			byte[] b = new byte[32];

			if (SystemParametersInfo(SPI_GETPLATFORMTYPE, (uint)b.Length, b, 0))
			{
				// The 32-byte buffer decodes as 16 UTF-16 characters; padding nulls are trimmed
				// and case is ignored before comparing.
				string platform = System.Text.Encoding.Unicode.GetString(b, 0, b.Length);
				if (platform.TrimEnd(new char[]{'\0'}).ToLower() == "smartphone")
				{
					return true;
				}
			}
			else if (Marshal.GetLastWin32Error() == ERROR_ACCESS_DENIED)
			{
				// A call refused with access denied is also counted as a smartphone.
				return true;
			}
			return false;
		}

		internal static void FindOnMap(int id, PocketOutlook.ItemType pt)
		{
			// The PSInt.dll in \Windows is tried first, then the copy in the Pocket Streets
			// folder; both export CePimCommand and receive one item id with no owner window.
			if (File.Exists(@"\Windows\PSInt.dll"))
			{
				do_FindOnMap(IntPtr.Zero, (int)pt, 1, ref id);
			}
			else if (File.Exists(@"\Program Files\Microsoft Pocket Streets\PSPimInt.dll"))
			{
				do_FindOnMap12(IntPtr.Zero, (int)pt, 1, ref id);
			}
			else
			{
				throw new ExternalException("Pocket Streets 2002 SP1 or later not found");
			}
		}

		internal static Guid iidIItem;

		private Utilities() {}

		internal const string AppointmentsTable = "Appointments Database";
		internal const string ContactsTable = "Contacts Database";
		internal const string TasksTable = "Tasks Database";
		internal const string CategoriesTable = @"\Categories Database";

		internal static bool IsMagneto;

		private static int referenceCount = 0;
		internal static int ReferenceCount
		{
			get { return referenceCount; }
			set
			{
				// Example: two increments then two decrements give 1, 2, 1, 0; at 0 the store is
				// disposed and cleared.
				referenceCount = value;
				if (referenceCount == 0 && poomStore != null)
				{
					poomStore.Dispose();
					poomStore = null;
				}
			}
		}

		internal static void IncrementStaticPoomStoreRefCount()
		{
			ReferenceCount++;
		}

		internal static void DecrementStaticPoomStoreRefCount()
		{
			ReferenceCount--;
		}

		private static PoomStore poomStore;

		internal static PoomStore PoomStore
		{
			get
			{
				// Without pimstore.dll on the device no store is created and this getter returns
				// null.
				if (poomStore == null && File.Exists(@"\windows\pimstore.dll"))
				{
					poomStore = new PoomStore();
				}
				return poomStore;
			}
		}
	}
}
