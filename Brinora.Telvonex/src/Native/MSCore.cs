/*
 * Wrapper over the phone's core library (coredll): screen metrics, processor information, the
 * code-pointer check, the input mode of a text box and ending the process.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Brinora.Telvonex.Native
{
	public sealed class MSCore
	{
		public enum ProcessorArchitecture : ushort
		{
			Intel = 0,
			MIPS = 1,
			SHX = 4,
			ARM = 5,
			Unknown = 0xFFFF
		}

		/// <summary>
		/// SYSTEM_INFO; only ProcessorArchitecture is read, the rest keeps the native layout.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		public struct SystemInfo
		{
			public ProcessorArchitecture ProcessorArchitecture;
			public ushort Reserved;
			public int PageSize;
			public IntPtr MinimumApplicationAddress;
			public IntPtr MaximumApplicationAddress;
			public IntPtr ActiveProcessorMask;
			public int NumberOfProcessors;
			public int ProcessorType;
			public int AllocationGranularity;
			public short ProcessorLevel;
			public short ProcessorRevision;
		}

		private const int EM_SETINPUTMODE = 0x00DE;

		[DllImport("coredll.dll", EntryPoint = "GetSystemMetrics")]
		private static extern int GetSystemMetricsCE(int nIndex);

		[DllImport("coredll.dll", EntryPoint = "GetSystemInfo")]
		private static extern void GetSystemInfoCE(out SystemInfo info);

		[DllImport("coredll.dll", EntryPoint = "IsBadCodePtr")]
		private static extern int IsBadCodePtrCE(IntPtr fn);

		[DllImport("coredll.dll")]
		private static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);

		private MSCore()
		{
		}

		public static int GetSystemMetrics(SM index)
		{
			return GetSystemMetricsCE((int)index);
		}

		public static SystemInfo GetSystemInfo()
		{
			SystemInfo info;
			GetSystemInfoCE(out info);
			return info;
		}

		public static bool IsBadCodePtr(IntPtr fn)
		{
			return IsBadCodePtrCE(fn) != 0;
		}

		/// <summary>
		/// The mode is one of InputMode's values (spell, T9, numbers, text).
		/// </summary>
		public static void SetInputMode(Control ctrl, uint mode)
		{
			SendMessage(ctrl.Handle, EM_SETINPUTMODE, IntPtr.Zero, new IntPtr(mode));
		}

		public static void TerminateProcess(int exitCode)
		{
			Environment.Exit(exitCode);
		}
	}
}
