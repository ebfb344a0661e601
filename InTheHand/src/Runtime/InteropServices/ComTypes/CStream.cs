/*
 * Exposes a native stream pointer, held in the inherited pointer field, through the managed
 * IStream interface by forwarding calls to ComObject.Invoke. Each forwarding method pins its
 * buffer and any boxed out-value with a GCHandle and calls Invoke with a fixed number for that
 * method. It then turns a negative HRESULT into an exception through Marshal2.ThrowExceptionForHR,
 * reads results back from the pinned boxes, and frees every handle in a finally block.
 * Marshal2.GetTypedObjectForIUnknown builds instances of this class when IStream is requested and
 * assigns the pointer right after construction.
 */
using System;
using System.Runtime.InteropServices;

namespace InTheHand.Runtime.InteropServices.ComTypes
{
    /// <summary>
    /// Wraps a native IStream pointer.
    /// </summary>
    internal class CStream : ComObject, IStream
    {
        /// <summary>
        /// Activator.CreateInstance in Marshal2.GetTypedObjectForIUnknown needs this parameterless
        /// constructor; the pointer is assigned only after it runs.
        /// </summary>
        public CStream()
        {
        }

        /// <summary>
        /// cb is passed unchanged next to the pinned pv, so it must not exceed pv.Length. The count
        /// comes back through a pinned boxed int whose Target is read after the call.
        /// </summary>
        public void Read(byte[] pv, int cb, out int pcbRead)
        {
            GCHandle hBuffer = GCHandle.Alloc(pv, GCHandleType.Pinned);
            GCHandle hRead = GCHandle.Alloc(0, GCHandleType.Pinned);
            try
            {
                int hr = ComObject.Invoke(pointer, 12, new object[] { hBuffer, cb, hRead });
                Marshal2.ThrowExceptionForHR(hr);
                // This line is reached only when ThrowExceptionForHR did not throw. On an error
                // the exception leaves the method and pcbRead is never assigned.
                pcbRead = (int)hRead.Target;
            }
            finally
            {
                // The finally block frees both handles on success and on exception, so neither
                // array stays pinned.
                hBuffer.Free();
                hRead.Free();
            }
        }

        /// <summary>
        /// Same pattern as Read: cb must not exceed pv.Length, and the written count comes back
        /// through the pinned boxed int hWritten.
        /// </summary>
        public void Write(byte[] pv, int cb, out int pcbWritten)
        {
            GCHandle hBuffer = GCHandle.Alloc(pv, GCHandleType.Pinned);
            GCHandle hWritten = GCHandle.Alloc(0, GCHandleType.Pinned);
            try
            {
                int hr = ComObject.Invoke(pointer, 16, new object[] { hBuffer, cb, hWritten });
                Marshal2.ThrowExceptionForHR(hr);
                pcbWritten = (int)hWritten.Target;
            }
            finally
            {
                hBuffer.Free();
                hWritten.Free();
            }
        }

        public void Seek(long dlibMove, int dwOrigin, out long plibNewPosition)
        {
            long newPosition = 0L;
            // Pinning boxes a copy, so the local newPosition never changes; the new position has
            // to be read from hPosition.Target.
            GCHandle hPosition = GCHandle.Alloc(newPosition, GCHandleType.Pinned);
            try
            {
                int hr = ComObject.Invoke(pointer, 20, new object[] { dlibMove, dwOrigin, hPosition });
                Marshal2.ThrowExceptionForHR(hr);
                plibNewPosition = (long)hPosition.Target;
            }
            finally
            {
                hPosition.Free();
            }
        }

        public void SetSize(long libNewSize)
        {
            // The size is passed as a pinned boxed copy of libNewSize, not as the value itself.
            GCHandle hSize = GCHandle.Alloc(libNewSize, GCHandleType.Pinned);
            try
            {
                int hr = ComObject.Invoke(pointer, 24, new object[] { hSize });
                Marshal2.ThrowExceptionForHR(hr);
            }
            finally
            {
                hSize.Free();
            }
        }

        public void CopyTo(IStream pstm, long cb, IntPtr pcbRead, IntPtr pcbWritten)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public void Commit(int grfCommitFlags)
        {
            int hr = ComObject.Invoke(pointer, 32, new object[] { grfCommitFlags });
            Marshal2.ThrowExceptionForHR(hr);
        }

        public void Revert()
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public void LockRegion(long libOffset, long cb, int dwLockType)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public void UnlockRegion(long libOffset, long cb, int dwLockType)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public void Stat(out STATSTG pstatstg, int grfStatFlag)
        {
            byte[] buffer = new byte[72];
            // Only cbSize is filled, from the 64-bit value at byte 8 of the buffer. Every other
            // STATSTG field keeps its default, and grfStatFlag is forwarded unchanged.
            GCHandle hBuffer = GCHandleHelper.Alloc(buffer);
            try
            {
                int hr = ComObject.Invoke(pointer, 48, new object[] { hBuffer, grfStatFlag });
                Marshal2.ThrowExceptionForHR(hr);
                pstatstg = new STATSTG();
                pstatstg.cbSize = BitConverter.ToInt64(buffer, 8);
            }
            finally
            {
                hBuffer.Free();
            }
        }

        public void Clone(out IStream ppstm)
        {
            throw new Exception("The method or operation is not implemented.");
        }
    }
}
