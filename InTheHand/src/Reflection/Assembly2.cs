/*
 * Finds the entry assembly by asking GetModuleFileName for the current process's executable path
 * and loading that file with Assembly.LoadFrom. It returns null when the path cannot be obtained.
 */
using System;
using System.Text;
using System.Reflection;
using System.IO;

namespace InTheHand.Reflection
{
	/// <summary>
	/// Extends the Assembly class under .NET CF with methods provided by the
	/// full .NET Framework Assembly
	/// </summary>
	/// <exclude />
	public sealed class Assembly2
	{
		[System.Runtime.InteropServices.DllImport("coredll.dll", SetLastError = true)]
		private static extern int GetModuleFileName(IntPtr hModule, byte[] lpFilename, int nSize);

		private Assembly2() { }

		/// <summary>
		/// Supports compatibility with the full .NET Framework Assembly
		/// </summary>
		/// <exclude/>
		public static Assembly GetEntryAssembly()
		{
			byte[] szBuff = new byte[512];

			// The 512-byte buffer holds 256 UTF-16 characters, nSize 255 limits the copy, and ret
			// counts characters, so a 20-character path decodes from the first 40 bytes.
			int ret = GetModuleFileName(System.IntPtr.Zero, szBuff, 255);

			if (ret > 0)
			{
				if (ret > 255)
					throw new System.IO.PathTooLongException("Assembly name is longer than MAX_PATH characters.");

				string s = System.Text.Encoding.Unicode.GetString(szBuff, 0, ret * 2);
				return Assembly.LoadFrom(s);
			}
			else
				return null;
		}

	}
}
