using System;
using System.Runtime.InteropServices;
using InTheHand.Runtime.InteropServices;

namespace InTheHand.WindowsCE
{
    /// <summary>
    /// A counted block of bytes in native memory, laid out as the device's CEBLOB: the byte count,
    /// then the 32-bit address of the bytes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct CEBlob
    {
        private int dwCount;
        private int lpb;

        /// <summary>
        /// Copies the bytes into native memory, which <see cref="Free"/> releases.
        /// </summary>
        public static CEBlob FromByteArray(byte[] data)
        {
            CEBlob blob = new CEBlob();
            if (data != null && data.Length > 0)
            {
                IntPtr p = Marshal2.AllocHGlobal(data.Length);
                Marshal.Copy(data, 0, p, data.Length);
                blob.dwCount = data.Length;
                blob.lpb = p.ToInt32();
            }
            return blob;
        }

        /// <summary>
        /// Copies the bytes into a new array (empty when the blob holds none).
        /// </summary>
        public byte[] ToByteArray()
        {
            byte[] data = new byte[lpb == 0 ? 0 : dwCount];
            if (data.Length > 0)
            {
                Marshal.Copy(new IntPtr(lpb), data, 0, data.Length);
            }
            return data;
        }

        /// <summary>
        /// Releases the native bytes.
        /// </summary>
        public void Free()
        {
            if (lpb != 0)
            {
                Marshal2.FreeHGlobal(new IntPtr(lpb));
                lpb = 0;
                dwCount = 0;
            }
        }
    }
}
