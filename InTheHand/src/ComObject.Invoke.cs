/*
 * The call path with arguments. Each argument becomes a 16-byte VARIANT, built by
 * Marshal2.GetNativeVariantForObject; a GCHandle stands for the address of its pinned object and
 * null for a null pointer, both passed as a pointer-sized VT_INT. The strings, decimals and byte
 * arrays made for the call are freed after it. The callee's HRESULT is returned as is; only a
 * failure of DispCallFunc itself throws.
 */
using System;
using System.Runtime.InteropServices;
using InTheHand.Runtime.InteropServices;
using VarEnum = InTheHand.Runtime.InteropServices.VarEnum;

namespace InTheHand
{
	public partial class ComObject
	{
		/// <summary>
		/// Invokes the function at byte offset ofs in the v-table of pUnk and returns its HRESULT.
		/// </summary>
		internal static int Invoke(IntPtr pUnk, int ofs, object[] args)
		{
			int count = args == null ? 0 : args.Length;
			short[] vts = new short[count];
			IntPtr[] pargs = new IntPtr[count];

			// One zeroed block holds the argument VARIANTs followed by the result VARIANT
			IntPtr block = Marshal2.AllocHGlobal(16 * (count + 1));
			IntPtr pvargResult = IntPtr.Add(block, 16 * count);
			try
			{
				for (int i = 0; i < count; i++)
				{
					pargs[i] = IntPtr.Add(block, 16 * i);
					object arg = args[i] == null ? IntPtr.Zero : args[i];
					if (arg is GCHandle)
					{
						arg = GCHandleHelper.AddrOfPinnedObject((GCHandle)arg);
					}
					Marshal2.GetNativeVariantForObject(arg, pargs[i]);
					vts[i] = Marshal.ReadInt16(pargs[i]);
				}

				int hr = NativeMethods.DispCallFunc(pUnk, ofs, (int)CallingConvention.Winapi,
					VarEnum.VT_I4, count, vts, pargs, pvargResult);
				Marshal2.ThrowExceptionForHR(hr);

				return Marshal.ReadInt32(pvargResult, 8);
			}
			finally
			{
				for (int i = 0; i < count; i++)
				{
					switch ((VarEnum)vts[i])
					{
						case VarEnum.VT_BSTR:
							Marshal2.FreeBSTR(Marshal2.ReadIntPtr(pargs[i], 8));
							break;
						case VarEnum.VT_DECIMAL:
						case VarEnum.VT_UI1 | VarEnum.VT_ARRAY:
							Marshal2.FreeHGlobal(Marshal2.ReadIntPtr(pargs[i], 8));
							break;
					}
				}
				Marshal2.FreeHGlobal(block);
			}
		}
	}
}
