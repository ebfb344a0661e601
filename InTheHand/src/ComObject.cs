/*
 * Wraps a raw COM interface pointer, created with CoCreateInstance as an in-process server, and
 * calls its methods by byte offset into the v-table through DispCallFunc. Each call and the
 * release lock the instance, so calls on one object are serialized and cannot overlap disposal.
 * The no-argument call paths and PropertyGet throw ObjectDisposedException once the pointer is
 * zero. Dispose, or the finalizer, releases the COM reference and zeroes the pointer.
 */
using System;
using InTheHand.Runtime.InteropServices;

namespace InTheHand
{
    /// <summary>
    /// Acts as a base class for any dynamically loaded COM objects.
    /// </summary>
    /// <exclude />
    public partial class ComObject : IDisposable
    {
        /// <summary>
        /// Leaves the pointer zero, so the no-argument Invoke and InvokePreserveSig and PropertyGet
        /// throw ObjectDisposedException until the pointer is set.
        /// </summary>
        public ComObject() { }

        /// <summary>
        /// Create the underlying COM object for the specified clsid.
        /// </summary>
        /// <param name="clsid"></param>
        protected internal ComObject(Guid clsid)
        {
            this.pointer = CreateInstance(clsid);
        }

        /// <summary>
        /// Create the underlying COM object for the specified clsid,
        /// requesting the specified interface.
        /// </summary>
        /// <param name="clsid"></param>
        /// <param name="iid"></param>
        protected internal ComObject(Guid clsid, Guid iid)
        {
            this.pointer = CreateInstance(clsid, iid);
        }

        /// <summary>
        /// Create an instance of the specified COM object (class ID,
        /// CLSID) and return the equivalent pointer.
        /// </summary>
        /// <param name="clsid"></param>
        /// <returns></returns>
        protected static IntPtr CreateInstance(Guid clsid)
        {
            // Result type is IUnknown
            Guid riid = new Guid("{00000000-0000-0000-C000-000000000046}");
            return ComObject.CreateInstance(clsid, riid);
        }

        /// <summary>
        /// Create an instance of the specified COM object (class ID,
        /// CLSID) and return the equivalent pointer, requesting the
        /// given interface (iid).
        /// </summary>
        /// <param name="clsid"></param>
        /// <param name="iid"></param>
        /// <returns></returns>
        protected static IntPtr CreateInstance(Guid clsid, Guid iid)
        {
            IntPtr ptr = IntPtr.Zero;

            // To make DispCallFunc calls, CLSCTX must be CLSCTX.INPROC_SERVER (1)
            int hr = NativeMethods.CoCreateInstance(ref clsid,
                IntPtr.Zero, 1, ref iid, ref ptr);

            // The simplifies error handling.
            Marshal2.ThrowExceptionForHR(hr);

            // The returned pointer carries one COM reference; a ComObject holding it releases that
            // reference in Dispose.
            return ptr;
        }

        /// <summary>
        /// Invokes the function at the indicated v-table offset.
        /// <para>
        /// This method is used to invoke functions on COM objects that 
        /// indicate failure via HRESULT. The caller must examine the
        /// return value for correct result analysis.
        /// </para>
        /// </summary>
        /// <param name="ofs">The decimal v-table offset in <em>bytes</em>.</param> 
        /// <param name="args">The arguments to pass to the method. May be
        /// omitted if the method expects no arguments.
        /// </param>
        protected int InvokePreserveSig(int ofs, params object[] args)
        {
            // Locking on the instance keeps the call from overlapping Dispose, which takes the
            // same lock before releasing the pointer.
            lock (this)
            {
                return ComObject.Invoke(this.pointer, ofs, args);
            }
        }

        /// <summary>
        /// Invokes the function at the indicated v-table offset.
        /// <para>
        /// This method is used to invoke functions on COM objects that 
        /// indicate failure by HRESULT and for which the caller wishes to
        /// use exceptions to indicate failure.
        /// </para>
        /// </summary>
        /// <param name="ofs">The decimal v-table offset in <em>bytes</em>.</param> 
        /// <param name="args">The arguments to pass to the method. May be
        /// omitted if the method expects no arguments.
        /// </param>
        protected void Invoke(int ofs, params object[] args)
        {
            lock (this)
            {
                int hr = ComObject.Invoke(this.pointer, ofs, args);
                Marshal2.ThrowExceptionForHR(hr);
            }
            // Keeps this instance reachable until the call has finished, so the finalizer cannot
            // release the pointer while native code is still using it.
            GC.KeepAlive(this);
        }

        /// <summary>
        /// This code invokes a method which takes no arguments and
        /// returns an HRESULT.
        /// 
        /// This method will not throw an exception on a failure HRESULT.
        /// </summary>
        /// <param name="ofs">Offset into vtable.</param>
        /// <returns>HRESULT</returns>
        protected int InvokePreserveSig(int ofs)
        {
            lock (this)
            {
                // A zero pointer means Dispose has run or no object was ever created.
                if (this.pointer == IntPtr.Zero)
                {
                    // The object has been disposed
                    throw new ObjectDisposedException(null, "COM Object has been released");
                }

                // Allocate the result VARIANT
                IntPtr pvargResult = Marshal2.AllocHGlobal(16);

                // Make the native call to invoke the method.
                int hr = NativeMethods.DispCallFunc(this.pointer, ofs, (int)System.Runtime.InteropServices.CallingConvention.Winapi,
                    VarEnum.VT_I4, 0, null, null, pvargResult);

                // Check the return value
                if (hr < 0) Marshal2.FreeHGlobal(pvargResult);
                Marshal2.ThrowExceptionForHR(hr);

                // Read the method's return value from *(int*)(pvargResult+8)
                hr = System.Runtime.InteropServices.Marshal.ReadInt32(pvargResult, 8);

                // Release the result structure memory
                Marshal2.FreeHGlobal(pvargResult);

                // This is the called method's own HRESULT, returned as is; only a failure of
                // DispCallFunc itself throws above.
                return hr;
            }
        }

        /// <summary>
        /// This code invokes a method which takes no arguments and
        /// returns an HRESULT.
        /// 
        /// This method will throw an exception on a failure HRESULT.
        /// </summary>
        /// <param name="ofs">Offset into vtable.</param>
        protected void Invoke(int ofs)
        {
            // A call such as Invoke(12) with no arguments binds to this overload rather than the
            // params one, because C# prefers the non-expanded form.
            lock (this)
            {
                if (this.pointer == IntPtr.Zero)
                {
                    // The object has been disposed
                    throw new ObjectDisposedException(null, "COM Object has been released");
                }

                // Allocate the result VARIANT
                IntPtr pvargResult = Marshal2.AllocHGlobal(16);

                // Make the native call to invoke the method.
                int hr = NativeMethods.DispCallFunc(this.pointer, ofs, (int)System.Runtime.InteropServices.CallingConvention.Winapi,
                    VarEnum.VT_I4, 0, null, null, pvargResult);

                // Check the return value
                if (hr < 0) Marshal2.FreeHGlobal(pvargResult);
                Marshal2.ThrowExceptionForHR(hr);

                // Read the method's return value from *(int*)(pvargResult+8)
                hr = System.Runtime.InteropServices.Marshal.ReadInt32(pvargResult, 8);

                // Release the result structure memory
                Marshal2.FreeHGlobal(pvargResult);

                // Check the return value - will throw an exception on failure HRESULT
                Marshal2.ThrowExceptionForHR(hr);
            }
            GC.KeepAlive(this);
        }

        /// <summary>
        /// Calls a property getter that takes one out-pointer and returns an HRESULT, then converts
        /// the value it wrote into a managed object according to type; types not listed in the
        /// switch give null.
        /// </summary>
        protected object PropertyGet(int ofs, VarEnum type)
        {
			object returnValue;

			lock (this)
			{
				if (this.pointer == IntPtr.Zero)
				{
					// The object has been disposed
					throw new ObjectDisposedException(null, "COM Object has been released");
				}

				object value = null;

				// One block holds the argument VARIANT, the value it points to and the result VARIANT
				IntPtr[] ppvarg = new IntPtr[1];
				// Layout: bytes 0-15 hold the argument, 16-31 the value slot and 32-47 the result.
				// One AllocHGlobal here and one FreeHGlobal in the finally cover all three, and
				// the 32-bit int address arithmetic requires 32-bit pointers.
				ppvarg[0] = Marshal2.AllocHGlobal(48);

				IntPtr pValue = (IntPtr)((int)ppvarg[0] + 16);
				IntPtr pvargResult = (IntPtr)((int)ppvarg[0] + 32);

				System.Runtime.InteropServices.Marshal.WriteInt16(ppvarg[0], 0, (short)type);
				// The argument's data field at offset 8 holds the value slot's address. Because
				// prgvt passes the argument as VT_I4, the method receives that address as its
				// out-pointer and writes the property value into bytes 16-31.
				System.Runtime.InteropServices.Marshal.WriteInt32(ppvarg[0], 8, pValue.ToInt32());
				int hr = NativeMethods.DispCallFunc(this.pointer, ofs,
					(int)System.Runtime.InteropServices.CallingConvention.Winapi, VarEnum.VT_I4, 1,
					new short[] { (short)VarEnum.VT_I4 }, ppvarg, pvargResult);

				// Check for error
				if (hr < 0) Marshal2.FreeHGlobal(ppvarg[0]);
				Marshal2.ThrowExceptionForHR(hr);

				// Get return value
				hr = System.Runtime.InteropServices.Marshal.ReadInt32(pvargResult, 8);

				// The finally frees the block both when the method's HRESULT throws and when the
				// conversion completes.
				try
				{
					// Will throw an exception on failure HRESULT
					Marshal2.ThrowExceptionForHR(hr);

					switch (type)
					{
						// Narrow types read only their own width from the slot: VT_UI1 reads byte
						// 16, VT_I2 reads bytes 16-17, and VT_I4 and VT_ERROR read bytes 16-19.
						case VarEnum.VT_UI1:
							value = System.Runtime.InteropServices.Marshal.ReadByte(ppvarg[0], 16);		// First 16 bytes contains the VARIANT structure
							break;
						case VarEnum.VT_I2:
							value = System.Runtime.InteropServices.Marshal.ReadInt16(ppvarg[0], 16);
							break;
						case VarEnum.VT_I4:
						case VarEnum.VT_ERROR:
							value = System.Runtime.InteropServices.Marshal.ReadInt32(ppvarg[0], 16);
							break;
						case VarEnum.VT_BOOL:
							int retBool = System.Runtime.InteropServices.Marshal.ReadInt16(ppvarg[0], 16);
							value = (retBool == 0 ? false : true);
							break;
						case VarEnum.VT_VARIANT:
							// The slot is read as a whole VARIANT written by the method, which the
							// 16 bytes at offset 16 can hold.
							value = Marshal2.GetObjectForNativeVariant(pValue);
							break;
						case VarEnum.VT_DISPATCH:
						case VarEnum.VT_UNKNOWN:
							// The interface pointer is returned as a raw IntPtr and its reference
							// is not released here, so the caller owns it.
							value = (IntPtr)System.Runtime.InteropServices.Marshal.ReadInt32(ppvarg[0], 16);
							break;
						case VarEnum.VT_BSTR:
							IntPtr bstrValue = (IntPtr)System.Runtime.InteropServices.Marshal.ReadInt32(ppvarg[0], 16);
							// The BSTR is copied into a managed string and then freed, because an
							// out-parameter BSTR belongs to the caller; a null BSTR becomes the
							// empty string.
							if (bstrValue != IntPtr.Zero)
							{
								value = Marshal2.PtrToStringBSTR(bstrValue);
								Marshal2.FreeBSTR(bstrValue);
							}
							else
								value = "";
							break;
						// The floating, date and currency cases read four or eight bytes from the
						// slot. Dates pass through DateTime2.FromOADate, so 2.5 becomes 1 January
						// 1900 12:00, and currency passes through Decimal2.FromOACurrency, so
						// 123456 becomes 12.3456.
						case VarEnum.VT_R4:
							value = (float)System.Runtime.InteropServices.Marshal.PtrToStructure(pValue, typeof(float));
							break;
						case VarEnum.VT_R8:
							value = (double)System.Runtime.InteropServices.Marshal.PtrToStructure(pValue, typeof(double));
							break;
						case VarEnum.VT_DATE:
							double dateValue = (double)System.Runtime.InteropServices.Marshal.PtrToStructure(pValue, typeof(double));
							value = DateTime2.FromOADate(dateValue);
							break;
						case VarEnum.VT_CY:
							long currencyVal = (long)System.Runtime.InteropServices.Marshal.PtrToStructure(pValue, typeof(long));
							value = Decimal2.FromOACurrency(currencyVal);
							break;
					} // switch
				}
				finally
				{
					Marshal2.FreeHGlobal(ppvarg[0]);
				}
                GC.KeepAlive(this.pointer);

				returnValue = value;
			}

			return returnValue;
		}

		/// <summary>
		/// The COM pointer itself.
		/// </summary>
		internal IntPtr pointer = IntPtr.Zero;

		/// <summary>
		/// Determines whether the specified Object is equal to the current Object.
		/// </summary>
		/// <param name="obj">The Object to compare with the current Object.</param>
		/// <returns>true if the specified Object is equal to the current Object;
		/// otherwise, false.
		/// </returns>
		public override bool Equals(object obj)
		{
			// Two wrappers around the same interface pointer compare equal, and two disposed
			// wrappers, both with a zero pointer, do as well; otherwise equality falls back to
			// reference identity.
			if (obj is ComObject)
			{
				ComObject _o = obj as ComObject;
				if (this.pointer == _o.pointer)
				{
					return true;
				}
			}
			return base.Equals(obj);
		}

		/// <summary>
		/// Serves as a hash function for a particular type.
		/// </summary>
		/// <returns>A hash code for the current object.</returns>
		public override int GetHashCode()
		{
			// Matches the pointer comparison in Equals; after Dispose the pointer is zero, so the
			// hash becomes 0 and a disposed instance is no longer found under its old hash in a
			// hash-based collection.
			return this.pointer.ToInt32();
		}

		/// <summary>
		/// Releases all resources used by instances of the this type.
		/// </summary>
		/// <param name="disposing"></param>
		protected virtual void Dispose(bool disposing)
		{
			lock (this)
			{
				// Offset 8 is the third 4-byte v-table slot, IUnknown::Release. Its result is a
				// reference count rather than an HRESULT and is ignored. InvokePreserveSig
				// re-enters this lock, which Monitor allows.
				if (this.pointer != IntPtr.Zero)
				{
					// Release ref to com object
					this.InvokePreserveSig(8);

					// Zeroing the pointer makes later calls throw ObjectDisposedException and
					// makes a second Dispose skip the release.
					this.pointer = IntPtr.Zero;
				}
			}

			// If not done then GC will see a reference to the pointer
			// and will attempt to release it again, in addition to the
			// above manual release.
			GC.KeepAlive(this);
		}
		#region IDisposable Members

		/// <summary>
		/// Releases all resources used by this instance.
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		#endregion

		/// <summary>
		/// Destructor.
		/// </summary>
		~ComObject()
		{
			// The finalizer takes the same release path, so an undisposed object still has its COM
			// reference released, on the finalizer thread.
			Dispose(false);
		}
	}
}
