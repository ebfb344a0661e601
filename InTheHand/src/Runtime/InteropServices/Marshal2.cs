/*
 * Provides Marshal-style helpers on top of native allocators: task memory from ole32, local heap
 * blocks from coredll standing in for HGlobal, and BSTRs from oleaut32. It converts between
 * managed values and 16-byte native VARIANTs, with the type tag at offset 0 and the value at
 * offset 8. It maps HRESULTs to managed exceptions and calls IUnknown methods on raw pointers.
 * Pointers are read, written and offset as 32-bit integers throughout. The ComObject.pointer field
 * is the state shared with other types: GetTypedObjectForIUnknown sets it, GetIUnknownForObject
 * reads it, and ReleaseComObject clears it.
 */
using System;
using InTheHand.Runtime.InteropServices;
using System.Runtime.InteropServices;
using InTheHand.Runtime.InteropServices.ComTypes;

namespace InTheHand.Runtime.InteropServices
{
	/// <summary>
	/// Summary description for Marshal.
	/// </summary>
	public sealed class Marshal2
	{
        /// <summary>
        /// Backs AllocCoTaskMem; a null result is turned into OutOfMemoryException there.
        /// </summary>
        [DllImport("ole32.dll", EntryPoint = "CoTaskMemAlloc", SetLastError = true)]
        private static extern IntPtr CoTaskMemAlloc(int cb);

        /// <summary>
        /// Backs AllocHGlobal and StringToHGlobalUni, so "HGlobal" memory here is local heap
        /// memory, released by FreeHGlobal through LocalFree.
        /// </summary>
        [DllImport("coredll.dll", EntryPoint = "LocalAlloc")]
        private static extern IntPtr LocalAlloc(uint uFlags, int uBytes);

        [DllImport("oleaut32.dll", EntryPoint = "SysFreeString", SetLastError = true)]
        private static extern int SysFreeString(IntPtr bstr);

        [DllImport("ole32.dll", EntryPoint = "CoTaskMemFree", SetLastError = true)]
        private static extern void CoTaskMemFree(IntPtr ptr);

        [DllImport("coredll.dll", EntryPoint = "LocalFree", SetLastError = true)]
        private static extern IntPtr LocalFree(IntPtr hMem);

        [DllImport("oleaut32.dll", EntryPoint = "SysStringLen", SetLastError = true)]
        private static extern int SysStringLen(IntPtr bstr);

        [DllImport("ole32.dll", EntryPoint = "CoTaskMemRealloc", SetLastError = true)]
        private static extern IntPtr CoTaskMemRealloc(IntPtr pv, int cb);

        [DllImport("coredll.dll", EntryPoint = "LocalReAlloc", SetLastError = true)]
        private static extern IntPtr LocalReAlloc(IntPtr hMem, IntPtr uBytes, int fuFlags);

        /// <summary>
        /// StringToBSTR uses this; its result is released with FreeBSTR.
        /// </summary>
        [DllImport("oleaut32.dll", EntryPoint = "SysAllocString", SetLastError = true)]
        private static extern IntPtr SysAllocString(string s);

        // Methods
        private Marshal2()
        {
        }

        /// <summary>
        /// cb is not validated here; only a null result from the allocator is checked.
        /// </summary>
        public static System.IntPtr AllocCoTaskMem(int cb)
        {
            IntPtr ptr;
            ptr = CoTaskMemAlloc(cb);
            if (ptr == IntPtr.Zero)
            {
                throw new OutOfMemoryException("There is insufficient memory to allocate CoTaskMem block.");
            }
            return ptr;
        }

        /// <summary>
        /// Zero or negative sizes throw ArgumentException. A null returned by LocalAlloc is passed
        /// back unchanged rather than raised as an exception.
        /// </summary>
        public static System.IntPtr AllocHGlobal(int cb)
        {
            if (cb > 0)
            {
                return LocalAlloc(0x40, cb);
            }
            throw new ArgumentException("Size passed to AllocHGlobal must be greater than zero");
        }

        /// <summary>
        /// A null pointer throws instead of being ignored, and the result of SysFreeString is
        /// discarded.
        /// </summary>
        public static void FreeBSTR(System.IntPtr ptr)
        {
            if (ptr != IntPtr.Zero)
            {
                SysFreeString(ptr);
                return;
            }
            throw new ArgumentNullException("Null pointer passed to FreeBSTR");
        }

        /// <summary>
        /// As with FreeBSTR, a zero pointer is rejected with ArgumentNullException before the
        /// native free.
        /// </summary>
        public static void FreeCoTaskMem(System.IntPtr ptr)
        {
            if (ptr == IntPtr.Zero)
            {
                throw new ArgumentNullException("Pointer to be freed is a null reference.");
            }
            CoTaskMemFree(ptr);
        }

        /// <summary>
        /// The return value of LocalFree is discarded, so a failed free goes unreported.
        /// </summary>
        public static void FreeHGlobal(System.IntPtr hglobal)
        {
            if (hglobal != IntPtr.Zero)
            {
                LocalFree(hglobal);
                return;
            }
            throw new ArgumentNullException("Null pointer passed to FreeHGlobal");
        }

        /// <summary>
        /// IsSubclassOf is false for ComObject itself, so only derived types count; a null o throws
        /// NullReferenceException from GetType.
        /// </summary>
        public static bool IsComObject(object o)
        {
            return o.GetType().IsSubclassOf(typeof(ComObject));
        }

        /// <summary>
        /// A null obj or zero pointer returns without writing anything. The tag already at offset 0
        /// is read first because it chooses FILETIME over DATE for DateTime and LPWSTR over BSTR
        /// for string, so the caller must initialise it. For every other type the tag is
        /// overwritten.
        /// </summary>
        public static void GetNativeVariantForObject(object obj, IntPtr pDstNativeVariant)
        {
            if ((obj == null) | (pDstNativeVariant == IntPtr.Zero))
            {
                return;
            }
            VarEnum vt = (VarEnum)Marshal.ReadInt16(pDstNativeVariant);
            // The inline value slot sits 8 bytes into the variant; the address is computed through
            // ToInt32.
            IntPtr pValue = (IntPtr)(pDstNativeVariant.ToInt32() + 8);

            switch (Type.GetTypeCode(obj.GetType()))
            {
                // DBNull sets only the VT_NULL tag; the value bytes are left as they were.
                case TypeCode.DBNull:
                    Marshal.WriteInt16(pDstNativeVariant, 0, (short)VarEnum.VT_NULL);
                    return;

                case TypeCode.Int16:
                    Marshal.WriteInt16(pDstNativeVariant, 0, (short)VarEnum.VT_I2);
                    // Only two bytes are written at offset 8; the rest of the value slot keeps its
                    // old contents.
                    Marshal.WriteInt16(pDstNativeVariant, 8, (short)obj);
                    return;

                case TypeCode.Int32:
                    Marshal.WriteInt16(pDstNativeVariant, 0, (short)VarEnum.VT_I4);
                    Marshal.WriteInt32(pDstNativeVariant, 8, (int)obj);
                    return;

                // StructureToPtr on the boxed float writes its 4 bytes at pValue.
                case TypeCode.Single:
                    Marshal.WriteInt16(pDstNativeVariant, 0, (short)VarEnum.VT_R4);
                    Marshal.StructureToPtr(obj, pValue, false);
                    return;

                case TypeCode.Double:
                    Marshal.WriteInt16(pDstNativeVariant, 0, (short)VarEnum.VT_R8);
                    Marshal.StructureToPtr(obj, pValue, false);
                    return;

                case TypeCode.Decimal:
                    {
                        // a DECIMAL fills the variant itself: scale and sign, Hi32, then Lo64
                        int[] bits = Decimal.GetBits((decimal)obj);
                        // bits[3] holds the scale in bits 16–23 and the sign in bit 31, so
                        // shifting right by 16 leaves both in one short. For example, -1.5m gives
                        // bits {15, 0, 0, 0x80010000}; the short is 0x8001 (scale 1, sign set),
                        // Hi32 is 0, and offsets 8 and 12 get 15 and 0.
                        Marshal.WriteInt16(pDstNativeVariant, 2, (short)(bits[3] >> 16));
                        Marshal.WriteInt32(pDstNativeVariant, 4, bits[2]);
                        Marshal.WriteInt32(pDstNativeVariant, 8, bits[0]);
                        Marshal.WriteInt32(pDstNativeVariant, 12, bits[1]);
                        Marshal.WriteInt16(pDstNativeVariant, 0, (short)VarEnum.VT_DECIMAL);
                        return;
                    }
                case TypeCode.DateTime:
                    // When the caller pre-set VT_FILETIME, the tag is kept and a 64-bit file time
                    // from ToFileTime is stored, which is expressed in UTC.
                    if (vt == VarEnum.VT_FILETIME)
                    {
                        long filetime = ((DateTime)obj).ToFileTime();
                        Marshal.StructureToPtr(filetime, pValue, false);
                    }
                    else
                    {
                        // Any other existing tag is replaced with VT_DATE, and the double produced
                        // by DateTime2.ToOADate is stored.
                        Marshal.WriteInt16(pDstNativeVariant, 0, (short)VarEnum.VT_DATE);
                        double val = DateTime2.ToOADate((DateTime)obj);
                        Marshal.StructureToPtr(val, pValue, false);
                    }
                    return;

                case TypeCode.String:
                    // When the tag is already VT_LPWSTR it stays, and the slot receives a
                    // LocalAlloc block from StringToHGlobalUni that this method never frees.
                    if (vt == VarEnum.VT_LPWSTR)
                    {
                        IntPtr pStr = StringToHGlobalUni(obj.ToString());
                        Marshal.WriteInt32(pDstNativeVariant, 8, pStr.ToInt32());
                        return;
                    }
                    else
                    {
                        // Otherwise a new BSTR is allocated and the tag becomes VT_BSTR; releasing
                        // it with FreeBSTR is left to whoever owns the variant.
                        IntPtr strPtr = StringToBSTR(obj.ToString());
                        Marshal.WriteInt16(pDstNativeVariant, 0, (short)VarEnum.VT_BSTR);
                        Marshal.WriteInt32(pDstNativeVariant, 8, strPtr.ToInt32());
                        return;
                    }

                case TypeCode.Boolean:
                    Marshal.WriteInt16(pDstNativeVariant, 0, (short)VarEnum.VT_BOOL);
                    // True is stored as -1 and false as 0, written as a 32-bit value covering
                    // offsets 8–11.
                    Marshal.WriteInt32(pDstNativeVariant, 8, (bool)obj ? -1 : 0);
                    return;

                case TypeCode.SByte:
                    Marshal.WriteInt16(pDstNativeVariant, 0, (short)VarEnum.VT_I1);
                    Marshal.StructureToPtr(obj, pValue, false);
                    return;

                case TypeCode.Byte:
                    Marshal.WriteInt16(pDstNativeVariant, 0, (short)VarEnum.VT_UI1);
                    // Only the single byte at offset 8 is written.
                    Marshal.WriteByte(pDstNativeVariant, 8, (byte)obj);
                    return;

                case TypeCode.UInt16:
                    Marshal.WriteInt16(pDstNativeVariant, 0, (short)VarEnum.VT_UI2);
                    Marshal.StructureToPtr(obj, pValue, false);
                    return;

                case TypeCode.UInt32:
                    Marshal.WriteInt16(pDstNativeVariant, 0, (short)VarEnum.VT_UI4);
                    Marshal.StructureToPtr(obj, pValue, false);
                    return;

                case TypeCode.Int64:
                    Marshal.WriteInt16(pDstNativeVariant, 0, (short)VarEnum.VT_I8);
                    Marshal.StructureToPtr(obj, pValue, false);
                    return;

                case TypeCode.UInt64:
                    Marshal.WriteInt16(pDstNativeVariant, 0, (short)VarEnum.VT_UI8);
                    Marshal.StructureToPtr(obj, pValue, false);
                    return;

                // TypeCode.Object covers IntPtr, UIntPtr and arrays, so these three are told apart
                // by runtime type checks.
                case TypeCode.Object:
                    if (obj is IntPtr)
                    {
                        Marshal.WriteInt16(pDstNativeVariant, 0, (short)VarEnum.VT_INT);
                        Marshal.StructureToPtr(obj, pValue, false);
                        return;
                    }
                    if (obj is UIntPtr)
                    {
                        Marshal.WriteInt16(pDstNativeVariant, 0, (short)VarEnum.VT_UINT);
                        Marshal.StructureToPtr(obj, pValue, false);
                        return;
                    }
                    if (obj is byte[])
                    {
                        // The tag combines the VT_UI1 element type with the VT_ARRAY flag, and the
                        // slot holds the address from SafeArray.ToHLocal.
                        Marshal.WriteInt16(pDstNativeVariant, 0, (short)(VarEnum.VT_UI1 | VarEnum.VT_ARRAY));
                        SafeArray sa = new SafeArray();
                        sa.Data = (byte[])obj;
                        Marshal.WriteInt32(pDstNativeVariant, 8, (int)sa.ToHLocal());
                        return;
                    }
                    // Any other object type breaks out of the switch and reaches the throw below.
                    break;
            }
            // Types with no case, such as char, end up here.
            throw new InvalidOleVariantTypeException("Type of obj not supported");
        }

        /// <summary>
        /// Reads the tag at offset 0 and finds the value in one of three ways. With VT_BYREF, the
        /// 32-bit pointer at offset 8 is followed, and a zero pointer throws OutOfMemoryException.
        /// With VT_ARRAY alone, the SAFEARRAY is unwrapped and returned before the switch.
        /// Otherwise the value is inline at offset 8.
        /// </summary>
        public static object GetObjectForNativeVariant(IntPtr pSrcNativeVariant)
        {
            if (pSrcNativeVariant != IntPtr.Zero)
            {
                object obj2;
                VarEnum vt = (VarEnum)Marshal.ReadInt16(pSrcNativeVariant, 0);
                IntPtr pValue;
                // A tag with both VT_BYREF and VT_ARRAY takes this branch, and because no case
                // below matches that combination it ends in InvalidOleVariantTypeException.
                if ((vt & VarEnum.VT_BYREF) == VarEnum.VT_BYREF)
                {
                    pValue = (IntPtr)Marshal.ReadInt32(pSrcNativeVariant, 8);
                    if (pValue == IntPtr.Zero)
                    {
                        throw new System.OutOfMemoryException();
                    }
                }
                else
                {
                    if ((vt & VarEnum.VT_ARRAY) == VarEnum.VT_ARRAY)
                    {
                        SafeArray sa = new SafeArray((IntPtr)Marshal.ReadInt32(pSrcNativeVariant, 8));
                        // The array's data is read before Dispose is called on the wrapper.
                        object b = sa.Data;
                        sa.Dispose();
                        return b;
                    }
                    else
                    {
                        pValue = (IntPtr)(pSrcNativeVariant.ToInt32() + 8);
                    }
                }
                switch (vt)
                {
                    // Both empty and null variants come back as a null reference.
                    case VarEnum.VT_EMPTY:
                    case VarEnum.VT_NULL:
                        obj2 = null;
                        break;
                    case VarEnum.VT_I1:
                    case (VarEnum.VT_BYREF|VarEnum.VT_I1):
                        obj2 = Marshal.PtrToStructure(pValue, typeof(sbyte));
                        break;
                    case VarEnum.VT_I2:
                    case (VarEnum.VT_BYREF|VarEnum.VT_I2):
                        obj2 = Marshal.ReadInt16(pValue);
                        break;
                    // VT_ERROR codes come back as plain ints, the same as VT_I4.
                    case VarEnum.VT_I4:
                    case VarEnum.VT_ERROR:
                    case (VarEnum.VT_BYREF|VarEnum.VT_I4):
                    case (VarEnum.VT_BYREF|VarEnum.VT_ERROR):
                        obj2 = Marshal.ReadInt32(pValue);
                        break;
                    case VarEnum.VT_INT:
                    case (VarEnum.VT_BYREF|VarEnum.VT_INT):
                        obj2 = (IntPtr)Marshal.ReadInt32(pValue);
                        break;
                    case VarEnum.VT_R4:
                    case (VarEnum.VT_BYREF|VarEnum.VT_R4):
                        obj2 = Marshal.PtrToStructure(pValue, typeof(float));
                        break;
                    case VarEnum.VT_R8:
                    case (VarEnum.VT_BYREF|VarEnum.VT_R8):
                        obj2 = Marshal.PtrToStructure(pValue, typeof(double));
                        break;
                    case VarEnum.VT_CY:
                    case (VarEnum.VT_BYREF|VarEnum.VT_CY):
                        {
                            long num = (long)Marshal.PtrToStructure(pValue, typeof(long));
                            // The stored 64-bit currency value is converted by
                            // Decimal2.FromOACurrency.
                            obj2 = Decimal2.FromOACurrency(num);
                            break;
                        }
                    case VarEnum.VT_DATE:
                    case (VarEnum.VT_BYREF|VarEnum.VT_DATE):
                        {
                            double num2 = (double)Marshal.PtrToStructure(pValue, typeof(double));
                            obj2 = DateTime2.FromOADate(num2);
                            break;
                        }
                    case VarEnum.VT_BSTR:
                    case (VarEnum.VT_BYREF|VarEnum.VT_BSTR):
                        {
                            IntPtr ptr = (IntPtr)Marshal.ReadInt32(pValue);
                            if (ptr == IntPtr.Zero)
                            {
                                // A null BSTR becomes an empty string, not null; VT_LPWSTR below
                                // does the same.
                                obj2 = "";
                            }
                            else
                            {
                                // PtrToStringBSTR takes the length from SysStringLen rather than
                                // scanning for a terminator.
                                obj2 = PtrToStringBSTR(ptr);
                            }
                            break;
                        }
                    case VarEnum.VT_LPWSTR:
                    case (VarEnum.VT_BYREF|VarEnum.VT_LPWSTR):
                        {
                            IntPtr zero = (IntPtr)Marshal.ReadInt32(pValue);
                            if (zero == IntPtr.Zero)
                            {
                                obj2 = "";
                            }
                            else
                            {
                                obj2 = Marshal.PtrToStringUni(zero);
                            }
                            break;
                        }
                    case VarEnum.VT_BOOL:
                    case (VarEnum.VT_BYREF|VarEnum.VT_BOOL):
                        {
                            ushort num5 = (ushort)Marshal.PtrToStructure(pValue, typeof(ushort));
                            // Any non-zero 16-bit value counts as true, so both 0xFFFF and 1 give
                            // true.
                            obj2 = (num5 != 0);
                            break;
                        }
                    // Only the by-reference form is handled: pValue points at another VARIANT,
                    // which is converted recursively. A plain VT_VARIANT tag falls to default.
                    case (VarEnum.VT_BYREF|VarEnum.VT_VARIANT):
                        obj2 = GetObjectForNativeVariant(pValue);
                        break;

                    case VarEnum.VT_UNKNOWN:
                    case VarEnum.VT_DISPATCH:
                    case (VarEnum.VT_BYREF|VarEnum.VT_UNKNOWN):
                    case (VarEnum.VT_BYREF|VarEnum.VT_DISPATCH):
                        // Interface pointers come back as raw IntPtr values; no AddRef is made
                        // here.
                        obj2 = (IntPtr)Marshal.ReadInt32(pValue);
                        break;

                    case VarEnum.VT_DECIMAL:
                        {
                            // These fields are read from the variant's own offsets, not from
                            // pValue, so only the inline form is supported. The array order
                            // matches the decimal constructor: low, middle, high, then flags. A
                            // short of 0x8001 reads as -32767, and shifting it left by 16 rebuilds
                            // the flags 0x80010000 (sign set, scale 1), undoing the write in
                            // GetNativeVariantForObject.
                            int[] destination = { Marshal.ReadInt32(pSrcNativeVariant, 8), Marshal.ReadInt32(pSrcNativeVariant, 12),
                                Marshal.ReadInt32(pSrcNativeVariant, 4), Marshal.ReadInt16(pSrcNativeVariant, 2) << 16 };
                            obj2 = new decimal(destination);
                            break;
                        }
                    case VarEnum.VT_UI1:
                    case (VarEnum.VT_BYREF|VarEnum.VT_UI1):
                        obj2 = Marshal.ReadByte(pValue);
                        break;

                    case VarEnum.VT_UI2:
                    case (VarEnum.VT_BYREF|VarEnum.VT_UI2):
                        obj2 = (ushort)Marshal.PtrToStructure(pValue, typeof(ushort));
                        break;

                    case VarEnum.VT_UINT:
                    case (VarEnum.VT_BYREF|VarEnum.VT_UINT):
                        obj2 = (UIntPtr)Marshal.PtrToStructure(pValue, typeof(UIntPtr));
                        break;

                    case VarEnum.VT_UI4:
                    case (VarEnum.VT_BYREF|VarEnum.VT_UI4):
                        obj2 = (uint)Marshal.PtrToStructure(pValue, typeof(uint));
                        break;

                    case VarEnum.VT_I8:
                    case (VarEnum.VT_BYREF|VarEnum.VT_I8):
                        obj2 = (long)Marshal.PtrToStructure(pValue, typeof(long));
                        break;

                    case VarEnum.VT_UI8:
                    case (VarEnum.VT_BYREF|VarEnum.VT_UI8):
                        obj2 = (ulong)Marshal.PtrToStructure(pValue, typeof(ulong));
                        break;

                    case VarEnum.VT_CLSID:
                    case (VarEnum.VT_BYREF|VarEnum.VT_CLSID):
                        {
                            byte[] buffer2 = new byte[16];
                            // The slot holds a pointer to 16 bytes of GUID data, which are copied
                            // and passed to the Guid byte-array constructor.
                            IntPtr ptr2 = (IntPtr)Marshal.ReadInt32(pValue);
                            Marshal.Copy(ptr2, buffer2, 0, 16);
                            obj2 = new Guid(buffer2);
                            break;
                        }
                    case VarEnum.VT_FILETIME:
                        {
                            long fileTime = (long)Marshal.PtrToStructure(pValue, typeof(long));
                            // Only the inline form is handled, and FromFileTime converts the value
                            // to local time.
                            obj2 = DateTime.FromFileTime(fileTime);
                            break;
                        }
                    default:
                        // Unlisted tags throw, including by-reference forms of DECIMAL and
                        // FILETIME.
                        throw new InvalidOleVariantTypeException("Variant contains an invalid or unsupported type");
                }
                return obj2;
            }
            // A zero source pointer throws ArgumentNullException.
            throw new ArgumentNullException("GetObjectForNativeVariant requires a valid pointer");
        }

        /// <summary>
        /// Converts cVars consecutive variants spaced 16 bytes apart, so element 2 is read from the
        /// base address plus 32.
        /// </summary>
        public static object[] GetObjectsForNativeVariants(IntPtr aSrcNativeVariant, int cVars)
        {
            if (cVars < 0)
            {
                throw new ArgumentOutOfRangeException("cVars cannot be a negative number.");
            }
            if (cVars == 0)
            {
                // A count of zero returns an empty array before the pointer is checked, so a zero
                // pointer is accepted in that case.
                return new object[0];
            }
            if (aSrcNativeVariant == IntPtr.Zero)
            {
                throw new ArgumentNullException("aSrcNativeVariant");
            }
            object[] objArray2 = new object[cVars];
            for (int i = 0; i < cVars; i++)
            {
                // Any exception for one element is swallowed and that slot is set to null, so one
                // unsupported variant does not stop the rest.
                try
                {
                    objArray2[i] = GetObjectForNativeVariant((IntPtr)(aSrcNativeVariant.ToInt32() + (16 * i)));
                }
                catch
                {
                    objArray2[i] = null;
                }
            }
            return objArray2;
        }

        /// <summary>
        /// Because the length comes from SysStringLen, embedded null characters are kept; a zero
        /// pointer throws.
        /// </summary>
        public static string PtrToStringBSTR(IntPtr ptr)
        {
            if (ptr != IntPtr.Zero)
            {
                int len = SysStringLen(ptr);
                return Marshal.PtrToStringUni(ptr, len);
            }
            throw new ArgumentNullException("Pointer passed to PtrToStringBSTR is Null");
        }

        public static IntPtr ReAllocCoTaskMem(IntPtr pv, int cb)
        {
            IntPtr ptr;
            ptr = CoTaskMemRealloc(pv, cb);
            // A null result throws OutOfMemoryException; the caller keeps its old pointer value.
            if (ptr == IntPtr.Zero)
            {
                throw new OutOfMemoryException("There is insufficient memory to satisfy the request.");

            }
            return ptr;
        }

        public static IntPtr ReAllocHGlobal(IntPtr pv, IntPtr cb)
        {
            // The result of LocalReAlloc, including a null, is returned without checking.
            return LocalReAlloc(pv, cb, 0x40);
        }

        /// <summary>
        /// Calls the function the inline comment numbers 4 through DispCallFunc, with its result
        /// typed VT_I4. The result goes into a 16-byte VARIANT buffer from AllocHGlobal, the same
        /// size as the stride used above.
        /// </summary>
        public static int AddRef(IntPtr pUnk)
        {
            int hr;
            if (pUnk == IntPtr.Zero)
            {
                throw new ArgumentNullException("pUnk");
            }
            IntPtr pret = Marshal2.AllocHGlobal(16);
            
            hr = NativeMethods.DispCallFunc(pUnk, 
                /*VTableFunction Number*/ 4, 
                1, 
                VarEnum.VT_I4, 
                0, 
                null, 
                null, 
                pret);
            // The returned count is the VT_I4 value at offset 8 of that buffer; the status from
            // DispCallFunc in hr is replaced by it.
            hr = Marshal.ReadInt32(pret, 8);
            Marshal2.FreeHGlobal(pret);
            return hr;
        }

        /// <summary>
        /// Pins a boxed copy of iid and a boxed zero IntPtr and passes both handles to
        /// ComObject.Invoke. ppv is read back from the second box after the call. The HRESULT is
        /// returned rather than thrown, so callers must check it; iid is never written back.
        /// </summary>
        public static int QueryInterface(IntPtr pUnk, ref Guid iid, out IntPtr ppv)
        {
            int hr;

            if (pUnk != IntPtr.Zero)
            {
                GCHandle pIID = GCHandleHelper.Alloc(iid);
                GCHandle pppv = GCHandleHelper.Alloc(IntPtr.Zero);
                try
                {
                    hr = ComObject.Invoke(pUnk,
                        0,
                        new object[] { pIID, pppv });
                    ppv = (System.IntPtr)pppv.Target;
                }
                finally
                {
                    // Both handles are freed in finally so they stay pinned only for the call.
                    pppv.Free();
                    pIID.Free();
                }
            }
            else
            {
                throw new ArgumentNullException("pUnk");
            }
            return hr;
        }

        /// <summary>
        /// Same sequence as AddRef, using the function the inline comment numbers 8; the value
        /// returned is read from offset 8 of the result buffer.
        /// </summary>
        public static int Release(IntPtr pUnk)
        {
            int hr;
            if (pUnk == IntPtr.Zero)
            {
                throw new ArgumentNullException("pUnk");
            }
            IntPtr pret = Marshal2.AllocHGlobal(16);
            hr = NativeMethods.DispCallFunc(pUnk,
                /*VTableFunction Number*/ 8,
                1,
                VarEnum.VT_I4,
                0,
                null,
                null,
                pret);
            hr = Marshal.ReadInt32(pret, 8);
            Marshal2.FreeHGlobal(pret);
            return hr;
        }

        /// <summary>
        /// Releases at most one reference. A null argument throws, and a non-ComObject or an
        /// already cleared pointer returns 0.
        /// </summary>
        public static int ReleaseComObject(object o)
        {
            if (o == null)
            {
                throw new ArgumentNullException("o");
            }
            if (o is ComObject)
            {
                // Taking a lock on o means concurrent callers cannot both release the same
                // pointer. The first caller zeroes the pointer, so a second call returns 0.
                lock(o)
                {
                    IntPtr pUnk = ((ComObject)o).pointer;
                    if (pUnk != IntPtr.Zero)
                    {
                        int result = Marshal2.Release(pUnk);
                        ((ComObject)o).pointer = IntPtr.Zero;
                        return result;
                    }
                }
            }
            return 0;
        }

        public static IntPtr ReadIntPtr(IntPtr ptr)
        {
            // Reads 32 bits, so the pointer is treated as 4 bytes wide; the overload below adds an
            // offset.
            return (System.IntPtr)System.Runtime.InteropServices.Marshal.ReadInt32(ptr);
        }

        public static IntPtr ReadIntPtr(IntPtr ptr, int ofs)
        {
            return (System.IntPtr)System.Runtime.InteropServices.Marshal.ReadInt32(ptr, ofs);
        }

        public static IntPtr StringToBSTR(string s)
        {
            // Null throws ArgumentNullException and a null from SysAllocString throws
            // OutOfMemoryException; the caller must release the result with FreeBSTR.
            if (s == null)
            {
                throw new ArgumentNullException("s");
            }
            IntPtr ptr = SysAllocString(s);
            if (ptr == IntPtr.Zero)
            {
                throw new OutOfMemoryException();
            }
            return ptr;
        }

        public static IntPtr StringToHGlobalUni(string s)
        {
            if (s != null)
            {
                // The extra two bytes leave room for a terminator that Copy does not write. For
                // "abc", 8 bytes are allocated and 6 are copied.
                IntPtr ptr = Marshal2.AllocHGlobal((s.Length + 1) * 2);
                Marshal.Copy(s.ToCharArray(), 0, ptr, s.Length);
                return ptr;
            }
            // A null string gives a zero pointer instead of throwing.
            return IntPtr.Zero;
        }

        /// <summary>
        /// Non-negative codes return quietly. Listed negative codes throw a specific managed
        /// exception that usually wraps a COMException as its inner exception; the two cases
        /// without e lose the HRESULT. Any other negative code throws the COMException itself.
        /// </summary>
        public static void ThrowExceptionForHR(int errorCode)
        {
            if (errorCode < 0)
            {
                COMException e = new COMException("COM Error encountered, HRESULT:" + errorCode.ToString(), errorCode);
                switch (errorCode)
                {
                    case -2147467263:
                        throw new NotSupportedException("The Method or Property is not supported.", e);
                    case -2147467262:
                        throw new InvalidCastException("No such interface supported", e);
                    case -2147467261:
                        throw new InvalidOperationException("Invalid pointer.", e);
                    case -2147467259:
                        throw new ExternalException("Unspecified Error", e);
                    case -2147352569:
                        throw new ArgumentException("No named arguments.", e);
                    case -2147352566:
                        throw new ArgumentOutOfRangeException("Argument out of present range.");
                    case -2147352562:
                        throw new ArgumentException("Invalid number of parameters", e);
                    case -2147352560:
                        throw new InvalidOperationException("Invalid callee.", e);
                    case -2147221164:
                        throw new TypeLoadException("Class not registered.", e);
                    case -2147221005:
                        throw new TypeLoadException("Invalid class string", e);
                    case -2147221000:
                        throw new TypeLoadException("DLL for class not found.", e);
                    case -2147024894:
                        throw new System.IO.FileNotFoundException("The system cannot find the file specified.");
                    case -2147024891:
                        throw new System.Security.SecurityException("Access denied.", e);
                    case -2147024888:
                        throw new OutOfMemoryException("Not enough storage is available to process this command.", e);
                    case -2147024882:
                        throw new OutOfMemoryException("Not enough storage is available to complete this operation.", e);
                    case -2147024809:
                        throw new ArgumentException("The parameter is incorrect", e);
                    case -2147024770:
                        throw new TypeLoadException("The specified module could not be found.", e);
                    case -2147024713:
                        throw new System.IO.IOException("Cannot create a file when that file already exists.", e);
                    case -2146825287:
                        throw new ArgumentException("The parameter is incorrect.", e);
                    case -2146825069:
                        throw new InvalidOperationException("Operation is not allowed in this context", e);
                    case -2146825023:
                        throw new InvalidOperationException("Item cannot be found in the collection corresponding to the requested name or ordinal.", e);
                    // These three negative codes are treated like success and return without an
                    // exception.
                    case -2147467260:
                    case -2147024890:
                    case -2147023496:
                        return;
                }
                throw e;
            }
        }

        /// <summary>
        /// Accepts only subclasses of ComObject or IStream, which is mapped to CStream. The
        /// instance is created through its parameterless constructor and then given pUnk directly,
        /// with no AddRef. Any other type throws InvalidCastException, and a null t throws from
        /// IsSubclassOf.
        /// </summary>
        public static object GetTypedObjectForIUnknown(IntPtr pUnk, Type t)
        {
            ComObject typedObject;
            if (pUnk == IntPtr.Zero)
            {
                throw new ArgumentNullException("pUnk");
            }
            if (t.IsSubclassOf(typeof(ComObject)) |
                t == typeof(IStream))
            {
                Type tObj = t;
                if (t == typeof(IStream))
                {
                    tObj = typeof(CStream);
                }
                typedObject = (ComObject)(Activator.CreateInstance(tObj));
                typedObject.pointer = pUnk;
                return typedObject;
            }
            throw new InvalidCastException("t is not a supported type");
        }

        public static IntPtr GetIUnknownForObject(object o)
        {
            // The stored pointer is returned without AddRef. A null or any non-ComObject gives
            // IntPtr.Zero.
            if (o is ComObject)
            {
                return ((ComObject)o).pointer;
            }
            return System.IntPtr.Zero;
        }
    }
}
