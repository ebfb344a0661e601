/*
 * Unmanaged memory helpers: local heap blocks, Unicode strings and reads at a byte offset.
 */
using System;
using System.Runtime.InteropServices;

namespace Brinora.Telvonex.Native
{
	public sealed class MarshalEx
	{
		private MarshalEx()
		{
		}

		public static IntPtr AllocHLocal(int size)
		{
			return Marshal.AllocHGlobal(size);
		}

		public static void FreeHLocal(IntPtr ptr)
		{
			Marshal.FreeHGlobal(ptr);
		}

		public static IntPtr StringToHGlobalUni(string s)
		{
			return Marshal.StringToHGlobalUni(s);
		}

		public static int ReadInt32(IntPtr ptr, int ofs)
		{
			return Marshal.ReadInt32(ptr, ofs);
		}

		public static IntPtr ReadIntPtr(IntPtr ptr, int ofs)
		{
			return Marshal.ReadIntPtr(ptr, ofs);
		}

		/// <summary>
		/// Reads at most byteLen bytes of UTF-16 text, up to the first NUL.
		/// </summary>
		public static string PtrToStringUni(IntPtr ptr, int ofs, int byteLen)
		{
			string s = Marshal.PtrToStringUni(new IntPtr(ptr.ToInt64() + ofs), byteLen / 2);
			int end = s.IndexOf('\0');
			return end < 0 ? s : s.Substring(0, end);
		}
	}
}
