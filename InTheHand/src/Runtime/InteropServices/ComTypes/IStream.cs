/*
 * The COM IStream methods, as implemented by CStream over a native stream and consumed by ComStream.
 * Unlike the framework's ComTypes.IStream, Read and Write return their byte counts as out values.
 */
using System;

namespace InTheHand.Runtime.InteropServices.ComTypes
{
	/// <summary>
	/// Provides the managed definition of the IStream interface.
	/// </summary>
	public interface IStream
	{
		void Read(byte[] pv, int cb, out int pcbRead);
		void Write(byte[] pv, int cb, out int pcbWritten);
		void Seek(long dlibMove, int dwOrigin, out long plibNewPosition);
		void SetSize(long libNewSize);
		void CopyTo(IStream pstm, long cb, IntPtr pcbRead, IntPtr pcbWritten);
		void Commit(int grfCommitFlags);
		void Revert();
		void LockRegion(long libOffset, long cb, int dwLockType);
		void UnlockRegion(long libOffset, long cb, int dwLockType);
		void Stat(out System.Runtime.InteropServices.STATSTG pstatstg, int grfStatFlag);
		void Clone(out IStream ppstm);
	}
}
