/*
 * Exposes three methods of a PIM item COM object, each forwarding its arguments to the base Invoke
 * with a fixed method number.
 */
using System;

namespace InTheHand.PimStore
{
	internal class IItem : ComObject
	{		
		public void GetProps(uint[] rgPropID, uint ulFlags, ushort cProps, out IntPtr prgVals, out int pcbBuffer, IntPtr hHeap)
		{		
			// The id array and the two out values are wrapped in GC handles for the native call.
			// The two out values are read back from their handles, and the finally block frees all
			// three even if Invoke throws.
			System.Runtime.InteropServices.GCHandle pPropID = InTheHand.Runtime.InteropServices.GCHandleHelper.Alloc(rgPropID);
			System.Runtime.InteropServices.GCHandle pVals = InTheHand.Runtime.InteropServices.GCHandleHelper.Alloc(System.IntPtr.Zero);
			System.Runtime.InteropServices.GCHandle pBuffer = InTheHand.Runtime.InteropServices.GCHandleHelper.Alloc(0);
			
			try
			{
				Invoke(0xC /*GetProps*/, pPropID, ulFlags, cProps, pVals, pBuffer, hHeap);
				prgVals = (IntPtr)pVals.Target;
				pcbBuffer = (int)pBuffer.Target;
			}
			finally
			{
				pPropID.Free();
				pVals.Free();
				pBuffer.Free();
			}
		}

		public void SetProps(uint ulFlags, ushort cProps, IntPtr rgVals)
		{
			Invoke(0x10, ulFlags, cProps, rgVals);
		}
		
		public void Display(IntPtr hwndParent)
		{
			Invoke(0x1C /*Display*/, hwndParent.ToInt32());
		}
	}
}
