/*
 * Mirrors the Win32 SHELLEXECUTEINFO structure as a class of public fields to be passed to the
 * shell, with every handle and pointer zeroed by default.
 */
using System;
using System.Runtime.InteropServices;

namespace Brinora.Telvonex.Native
{
    [StructLayout(LayoutKind.Sequential)]
    public sealed class ShellExecuteInfo
    {
        /// <summary>
        /// 60 equals fifteen fields of four bytes each, the size on a 32-bit device, so the number
        /// and order of fields must stay as they are.
        /// </summary>
        public UInt32 cbSize = 60;
        public UInt32 fMask = 1024;
        public IntPtr hwnd = IntPtr.Zero;
        public IntPtr lpVerb = IntPtr.Zero;
        public IntPtr lpFile = IntPtr.Zero;
        public IntPtr lpParameters = IntPtr.Zero;
        public IntPtr lpDirectory = IntPtr.Zero;
        public int nShow = 0;
        public IntPtr hInstApp = IntPtr.Zero;
        public IntPtr lpIDList = IntPtr.Zero;
        public IntPtr lpClass = IntPtr.Zero;
        public IntPtr hkeyClass = IntPtr.Zero;
        public UInt32 dwHotKey = 0;
        public IntPtr hIcon = IntPtr.Zero;
        public IntPtr hProcess = IntPtr.Zero;

        public ShellExecuteInfo()
        {
        }
    }
}
