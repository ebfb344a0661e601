/*
 * Declares the native Windows CE and OLE functions the library calls through P/Invoke: coredll for
 * process and handle functions, ole32 for creating COM objects and GUIDs, and oleaut32 for
 * DispCallFunc. ComObject uses DispCallFunc to call methods at v-table offsets. Each function
 * returns a raw HRESULT or success flag that callers must check themselves.
 */
using System;
using System.Runtime.InteropServices;
using InTheHand.Runtime.InteropServices;

namespace InTheHand
{
	/// <summary>
	/// Managed wrappers around native (unmanaged) methods. Used internally.
	/// </summary>
	internal sealed class NativeMethods
	{
		/// <summary>
		/// Closes an open object handle.
		/// </summary>
		/// <param name="hObject">Handle to an open object. </param>
		/// <returns>true for success or false for failure.</returns>
		/// <remarks>http://msdn.microsoft.com/library/default.asp?url=/library/en-us/dllproc/base/closehandle.asp </remarks>
		[DllImport("coredll.dll", SetLastError = true)]
		internal static extern bool CloseHandle(IntPtr hObject);

		/// <summary>
		/// Windows API - required to create COM components by P/Invoke, typically to obtain an interface pointer for the COM component. 
		/// </summary>
		/// <param name="rclsid"> Reference to a CLSID specification that identifies the COM component to create and run. </param>
		/// <param name="pUnkOuter"> Address of the IUnknown interface of the controlling object. </param>
		/// <param name="dwClsContext"> One or more of the DWORDs from the CLSCTX enumeration. See the CLSCTX topic for additional information. </param>
		/// <param name="riid"> Reference to the IID specification that will be used to communicate with this in-process handler. </param>
		/// <param name="ppv"> Pointer to the caller-allocated pointer variable. </param>
		/// <returns> HRESULT value </returns>
		/// <remarks>http://msdn.microsoft.com/library/default.asp?url=/library/en-us/com/c_createinstance.asp </remarks>
		[DllImport("ole32.dll", SetLastError = true)]
		internal static extern int CoCreateInstance(ref Guid rclsid, IntPtr pUnkOuter,
			int dwClsContext, ref Guid riid, ref IntPtr ppv);

		/// <summary>
		/// Calls the function at byte offset oVft in pvInstance's v-table with cActuals arguments,
		/// whose types are listed in prgvt and whose VARIANTs are pointed to by prgpvarg. The
		/// callee's return value is stored in the VARIANT at pvargResult; the int returned here
		/// reports only whether the call itself could be made.
		/// </summary>
		[DllImport("oleaut32.dll", SetLastError = true)]
		internal extern static int DispCallFunc(IntPtr pvInstance, int oVft, int CallConv, InTheHand.Runtime.InteropServices.VarEnum vtReturn,
			int cActuals, short[] prgvt, IntPtr[] prgpvarg, IntPtr pvargResult);

		/// <summary>
		/// Returns an HRESULT, zero on success, and writes the new GUID into pguid.
		/// </summary>
		[DllImport("ole32.dll", SetLastError = true)]
		internal static extern int CoCreateGuid(ref Guid pguid);

		[DllImport("coredll.dll", SetLastError = true)]
		internal static extern bool TerminateProcess(IntPtr hProcess, int uExitCode);

		[DllImport("coredll.dll", SetLastError = true)]
		internal static extern bool ShellExecuteEx([In, Out] InTheHand.Diagnostics.Process.ShellExecuteInfo ex);

		/// <summary>
		/// Returns IntPtr.Zero on failure; a non-zero handle is meant to be passed to CloseHandle
		/// afterwards.
		/// </summary>
		[DllImport("coredll.dll", SetLastError = true)]
		internal static extern IntPtr OpenProcess(uint fdwAccess, Boolean fInherit, Int32 IDProcess);

		/// <summary>
		/// Private dummy constructor to prevent this class from being constructed.
		/// </summary>
		private NativeMethods() { }
	} // NativeMethods
}
