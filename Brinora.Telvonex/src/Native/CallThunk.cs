/*
 * Builds small machine-code stubs in unmanaged memory and runs them through CallWindowProc; each
 * stub calls a native function pointer with arguments taken from an int array. The constructor
 * picks an x86 or ARM stub from the processor that MSCore.GetSystemInfo reports and keeps the
 * stub's address. Call passes the stub, the shared MessageWindow handle and the argument array to
 * CallWindowProc, which enters the stub as if it were a window procedure. The static MessageWindow
 * is created on the first allocation and shared by all instances. Dispose frees the stub memory
 * with FreeHLocal.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.WindowsCE.Forms;

namespace Brinora.Telvonex.Native
{
	/// <summary>
	/// Summary description for CallThunk.
	/// </summary>
	public class CallThunk : IDisposable
	{
		/// <summary>
		/// Shared by every instance. Call uses its Hwnd, so it must exist before any Call; this
		/// holds because the constructor always runs AllocateCallThunk first.
		/// </summary>
		static MessageWindow m_wnd;

		/// <summary>
		/// Used as a trampoline: pfn is the stub, and the int array is marshalled as a pointer in
		/// the message slot, so the stub gets the array's address as its second argument.
		/// </summary>
		[DllImport("coredll.dll", SetLastError=true)]
			internal static extern IntPtr CallWindowProc(IntPtr pfn, IntPtr hWnd, int[] ParamArray, int p1, int p2);


		public IntPtr Thunk
		{
			get{return m_pCallThunk;}
		}

		/// <summary>
		/// NumArgs is how many entries of the array given to Call the stub reads. On a processor
		/// other than x86 or ARM the stored pointer is IntPtr.Zero.
		/// </summary>
		public CallThunk(IntPtr pfnTarget, int NumArgs)
		{
			m_pCallThunk = AllocateCallThunk(pfnTarget, NumArgs);
		}

		/// <summary>
		/// Params must hold at least as many entries as NumArgs given at construction. The target's
		/// return value comes back as the result of CallWindowProc.
		/// </summary>
		public IntPtr Call(int[] Params)
		{
			return CallWindowProc(m_pCallThunk, m_wnd.Hwnd, Params, 0, 0);
		}

		internal static IntPtr AllocateCallThunk(IntPtr pfnTarget, int NumArgs)
		{
			if (null==m_wnd)
				m_wnd = new MessageWindow();

			// Both checks run after the MessageWindow is created, so a rejected pointer still
			// leaves the shared window in place.
			if (pfnTarget == IntPtr.Zero)
			{ 
				// ERROR_INVALID_PARAMETER
				throw new ArgumentNullException("pfnTarget","Argument can not be null");
			}

			if (MSCore.IsBadCodePtr(pfnTarget))
			{
				// ERROR_INVALID_PARAMETER
				throw new ArgumentException("Argument must point to valid code area","pfnTarget");
			}
			// Get the system information, which tells us
			// what processor we are using.
			MSCore.SystemInfo sysInfo = MSCore.GetSystemInfo();
			// Any architecture other than Intel and ARM falls through to return IntPtr.Zero
			// without allocating.
			switch(sysInfo.ProcessorArchitecture)
			{
				case MSCore.ProcessorArchitecture.Intel:
					return AllocateCallThunkX86(pfnTarget, NumArgs);
				case MSCore.ProcessorArchitecture.ARM :
					return AllocateCallThunkARM(pfnTarget, NumArgs);
			}

			return IntPtr.Zero;
		}

		// This function allocates memory for a thunk and
		// writes x86 opcodes for the thunk into it.
		internal static IntPtr AllocateCallThunkX86(IntPtr pfnTarget, int NumArgs)
		{
			IntPtr       pCallThunk;
			byte[]        CallTemplate;
			int          iIndex = 0;

			// One fixed 1024-byte block. The stub is 20 + 3 * NumArgs bytes, for example 29 bytes
			// for three arguments, and the unused tail of the template is copied as zeros.
			pCallThunk = MarshalEx.AllocHLocal(1024);

			CallTemplate = new byte[1024];

			CallTemplate[iIndex++] = 0x55;                  // push ebp
			CallTemplate[iIndex++] = 0x8b;                  // mov ebp, esp
			CallTemplate[iIndex++] = 0xec;
			CallTemplate[iIndex++] = 0x8b;                  // mov eax, [ebp+12] - parameters
			CallTemplate[iIndex++] = 0x45;
			CallTemplate[iIndex++] = 0x0c;
    
			// push all parameters
			for(int i=0; i < NumArgs; i++) 
			{ 
				// Each pass emits three bytes and moves eax on by one int, so array entries are
				// pushed in order from index 0 to NumArgs - 1.
				CallTemplate[iIndex++] = 0xff;                  // push [eax]
				CallTemplate[iIndex++] = 0x30;
				CallTemplate[iIndex++] = 0x40;                  // add eax, 4
			}

			CallTemplate[iIndex++] = 0xB8;                     // mov eax, <target function>
			// The target address is stored lowest byte first by shifting the 32-bit value; an
			// address of 0x00012345 gives the bytes 45 23 01 00.
			CallTemplate[iIndex++] = (byte)(pfnTarget.ToInt32());
			CallTemplate[iIndex++] = (byte)(pfnTarget.ToInt32()>>8);
			CallTemplate[iIndex++] = (byte)(pfnTarget.ToInt32()>>16);
			CallTemplate[iIndex++] = (byte)(pfnTarget.ToInt32()>>24);
			CallTemplate[iIndex++] = 0xFF;                     // call eax
			CallTemplate[iIndex++] = 0xD0;
			CallTemplate[iIndex++] = 0x83;                     // add esp, <size of all parameters>
			CallTemplate[iIndex++] = 0xC4;
			// One byte holds the stack adjustment, four bytes per pushed argument; three arguments
			// give 12.
			CallTemplate[iIndex++] = (byte)(NumArgs * 4);
    
			CallTemplate[iIndex++] = 0x8b;                  // mov esp, ebp
			CallTemplate[iIndex++] = 0xe5;
			CallTemplate[iIndex++] = 0x5D;                  // pop ebp
			CallTemplate[iIndex++] = 0xC3;                  // ret
    
			// copy template into the allocated memory
			System.Runtime.InteropServices.Marshal.Copy(CallTemplate, 0, pCallThunk, CallTemplate.Length);
			return pCallThunk;
		}

		// This function allocates memory for a thunk and
		// writes ARM opcodes for the thunk into it.
		internal static IntPtr AllocateCallThunkARM(IntPtr pfnTarget, int numarg)
		{
			IntPtr       pCallThunk;
			uint[] 	CallTemplate;

			// Same 1024-byte block as on x86, matching the 256 four-byte words of the template,
			// all of which are written.
			pCallThunk = MarshalEx.AllocHLocal(1024);

			
			CallTemplate = new uint[256];
			
			// r6 is the number of arguments at index 4 or above, plus one: numarg 6 gives 3 and
			// numarg 2 gives 1. Several words below scale their immediates by r6 times four bytes.
			int r6;
			if(numarg<=4)
				r6=0;
			else
				r6=numarg-4;
			r6++;
			int 	codesize=0;
			// Code words are written from word 0 upward through codesize, and word pc (28, or
			// just past the code when it is longer) later receives the target address.
			int 	pc=Math.Max(28, 20+3*(r6-1));
			CallTemplate[codesize++]=0xe1a0c00d;
			CallTemplate[codesize++]=0xe92d0003;
			CallTemplate[codesize++]=0xe92d5800;
			CallTemplate[codesize++]=(uint)(0xe24dd000+r6*4);
			// Its immediate depends on the distance to word pc: with pc 28 at codesize 4 it adds
			// (28 - 4 - 2) << 2 = 88.
			CallTemplate[codesize]=(uint)(0xe59f3000+((pc-codesize-2)<<2));
			codesize++;
			CallTemplate[codesize++]=(uint)(0xe58d3000+((r6-1)<<2));
			
			// Arguments at index 4 and above are emitted from the last one down, three words each.
			// Indices 0 to 3 get two words each in the blocks that follow, highest index first.
			for(int i=numarg-1;i>3;i--){
				CallTemplate[codesize++]=(uint)(0xe59d3000+((r6+4)<<2));
				CallTemplate[codesize++]=(uint)(0xe5932000+(i<<2));
				CallTemplate[codesize++]=(uint)(0xe58d2000+((i-4)<<2));
				}
			if(numarg>=4){
				CallTemplate[codesize++]=(uint)(0xe59de000+((r6+4)<<2));
				CallTemplate[codesize++]=0xe59e300c;
				
			}
			if(numarg>=3){
				CallTemplate[codesize++]=(uint)(0xe59d2000+((r6+4)<<2));
				CallTemplate[codesize++]=0xe5922008;
			}

			if(numarg>=2){
				CallTemplate[codesize++]=(uint)(0xe59d1000+((r6+4)<<2));
				CallTemplate[codesize++]=0xe5911004;
			}
			if(numarg>=1){
				CallTemplate[codesize++]=(uint)(0xe59d0000+((r6+4)<<2));
				CallTemplate[codesize++]=0xe5900000;
			}
			CallTemplate[codesize++]=0xe58f007c;
			CallTemplate[codesize++]=(uint)(0xe59db000+(r6-1)*4);
			CallTemplate[codesize++]=0xe1a0e00f;
			CallTemplate[codesize++]=0xe1a0f00b;
			CallTemplate[codesize++]=(uint)(0xe28dd000+r6*4);
			CallTemplate[codesize++]=0xe89da800;
			// Written after all code words, so the target address lands in word pc, which lies
			// past the code.
			CallTemplate[pc]=(uint)(Int32)pfnTarget;
			// Each word is written as a 32-bit value at byte offset i * 4.
			for(int i = 0;i < CallTemplate.Length;i++)
				Marshal.WriteInt32(pCallThunk,i*4,(Int32)CallTemplate[i]);
			return pCallThunk;
		}
			
		private IntPtr m_pCallThunk;
		#region IDisposable Members

		public void Dispose()
		{
			// Only the stub memory is released; the static MessageWindow stays for other
			// instances.
			if(m_pCallThunk!=IntPtr.Zero) MarshalEx.FreeHLocal(m_pCallThunk);
		}

		#endregion
	}
}
