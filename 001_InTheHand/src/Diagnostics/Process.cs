/*
 * Starts a program or opens a document through the shell's ShellExecuteEx, passing the file name,
 * the argument string and the verb of a ProcessStartInfo. A failed start throws Win32Exception
 * with the system's error code.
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
		private Process() { }

		/// <summary>
		/// Starts the application or document fileName with the given command-line arguments.
		/// </summary>
		public static void Start(string fileName, string arguments)
		{
			Start(new ProcessStartInfo(fileName, arguments));
		}

		/// <summary>
		/// Starts the application or document described by startInfo.
		/// </summary>
		public static void Start(ProcessStartInfo startInfo)
		{
			ShellExecuteInfo sei = new ShellExecuteInfo();
			sei.cbSize = Marshal.SizeOf(sei);
			sei.lpVerb = startInfo.verb;
			sei.lpFile = startInfo.fileName;
			sei.lpParameters = startInfo.arguments;
			sei.nShow = 1; // SW_SHOWNORMAL
			if (!NativeMethods.ShellExecuteEx(sei))
			{
				throw new Win32Exception(Marshal.GetLastWin32Error());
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
