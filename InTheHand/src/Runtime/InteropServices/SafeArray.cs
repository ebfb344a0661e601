/*
 * A one-dimensional SAFEARRAY of bytes in the device's 32-bit layout: cDims @0, fFeatures @2,
 * cbElements @4, cLocks @8, pvData @12, then the bound {cElements @16, lLbound @20}. The IntPtr
 * constructor copies the elements out of a native array; ToHLocal builds a new native array in
 * one LocalAlloc block (header, then the elements), which belongs to the caller, who frees it with
 * Marshal2.FreeHGlobal. An instance itself holds no native memory.
 */
using System;
using System.Runtime.InteropServices;

namespace InTheHand.Runtime.InteropServices
{
	/// <summary>
	/// Marshals a byte array to and from a native SAFEARRAY.
	/// </summary>
	public sealed class SafeArray : IDisposable
	{
		private const int HeaderSize = 24;
		private byte[] data;

		public SafeArray() { }

		/// <summary>
		/// Copies the elements of the native SAFEARRAY at psa.
		/// </summary>
		public SafeArray(IntPtr psa)
		{
			int length = Marshal.ReadInt32(psa, 4) * Marshal.ReadInt32(psa, 16);
			data = new byte[length];
			if (length > 0)
			{
				Marshal.Copy(Marshal2.ReadIntPtr(psa, 12), data, 0, length);
			}
		}

		/// <summary>
		/// The elements, as a byte array.
		/// </summary>
		public object Data
		{
			get { return data; }
			set { data = (byte[])value; }
		}

		/// <summary>
		/// Returns a new native SAFEARRAY holding a copy of Data.
		/// </summary>
		public IntPtr ToHLocal()
		{
			int length = data == null ? 0 : data.Length;
			IntPtr psa = Marshal2.AllocHGlobal(HeaderSize + length);
			Marshal.WriteInt16(psa, 0, 1);
			Marshal.WriteInt32(psa, 4, 1);
			Marshal.WriteInt32(psa, 12, psa.ToInt32() + HeaderSize);
			Marshal.WriteInt32(psa, 16, length);
			if (length > 0)
			{
				Marshal.Copy(data, 0, IntPtr.Add(psa, HeaderSize), length);
			}
			return psa;
		}

		public void Dispose()
		{
			data = null;
		}
	}
}
