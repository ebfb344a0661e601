/*
 * Starts a program or opens a document through the shell's ShellExecuteEx, passing the file name,
 * the argument string and the verb of a ProcessStartInfo. A failed start throws Win32Exception
 * with the system's error code. The process handle the shell returns (or OpenProcess gives for a
 * process id) lets Kill end the process; Close releases the handle.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace InTheHand.Diagnostics
{
	/// <summary>
	/// Provides access to starting processes - emulates the full .NET version
	/// </summary>
	/// <exclude />
	public sealed class Process
	{
		// OpenProcess access: the handle may end the process
		private const uint PROCESS_TERMINATE = 0x0001;
		// ShellExecuteEx fMask: the started process's handle is returned in hProcess
		private const int SEE_MASK_NOCLOSEPROCESS = 0x00000040;

		private IntPtr handle;

		private Process(IntPtr handle)
		{
			this.handle = handle;
		}

		/// <summary>
		/// Starts the application or document fileName with the given command-line arguments.
		/// </summary>
		public static Process Start(string fileName, string arguments)
		{
			return Start(new ProcessStartInfo(fileName, arguments));
		}

		/// <summary>
		/// Starts the application or document described by startInfo.
		/// </summary>
		public static Process Start(ProcessStartInfo startInfo)
		{
			ShellExecuteInfo sei = new ShellExecuteInfo();
			sei.cbSize = Marshal.SizeOf(sei);
			sei.lpVerb = startInfo.verb;
			sei.lpFile = startInfo.fileName;
			sei.lpParameters = startInfo.arguments;
			sei.nShow = 1; // SW_SHOWNORMAL
			sei.fMask = SEE_MASK_NOCLOSEPROCESS;
			if (!NativeMethods.ShellExecuteEx(sei))
			{
				throw new Win32Exception(Marshal.GetLastWin32Error());
			}
			// A document opened in a running program gives no process handle.
			return sei.hProcess == IntPtr.Zero ? null : new Process(sei.hProcess);
		}

		/// <summary>
		/// Gets the running process with the id processId.
		/// </summary>
		public static Process GetProcessById(int processId)
		{
			IntPtr h = NativeMethods.OpenProcess(PROCESS_TERMINATE, false, processId);
			if (h == IntPtr.Zero)
			{
				throw new ArgumentException("No process is running with the id " + processId, "processId");
			}
			return new Process(h);
		}

		/// <summary>
		/// Ends the process at once.
		/// </summary>
		public void Kill()
		{
			if (!NativeMethods.TerminateProcess(handle, -1))
			{
				throw new Win32Exception(Marshal.GetLastWin32Error());
			}
		}

		/// <summary>
		/// Releases the process handle.
		/// </summary>
		public void Close()
		{
			if (handle != IntPtr.Zero)
			{
				NativeMethods.CloseHandle(handle);
				handle = IntPtr.Zero;
			}
		}

		/// <summary>
		/// SHELLEXECUTEINFO; the strings are passed as UTF-16, as the device's shell expects.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
		internal class ShellExecuteInfo
		{
			public int cbSize;
			public int fMask;
			public IntPtr hwnd;
			public string lpVerb;
			public string lpFile;
			public string lpParameters;
			public string lpDirectory;
			public int nShow;
			public IntPtr hInstApp;
			public IntPtr lpIDList;
			public string lpClass;
			public IntPtr hkeyClass;
			public int dwHotKey;
			public IntPtr hIcon;
			public IntPtr hProcess;
		}
	}
}
