/*
 * Adapts a COM IStream to the .NET Stream API by forwarding reads, writes, seeks, size changes and
 * commits to the wrapped stream. The size is read once with Stat when the wrapper is built. Close
 * commits, releases the COM reference and clears it, so a later Close releases nothing further.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace InTheHand.Runtime.InteropServices.ComTypes
{
	/// <summary>
	/// Provides a .NET IO.Stream wrapper around a COM IStream
	/// </summary>
	/// <exclude/>
	public class ComStream : Stream, IDisposable
	{
		private IStream	stream;
		private long	size = -1;

		/// <summary>
		/// Creates a new instance of this class by wrapping a COM
		/// IStream
		/// </summary>
		/// <param name="pIStream">The IStream</param>
		public ComStream(IStream pIStream)
		{
			stream = pIStream;

			STATSTG stats;
			stream.Stat(out stats, 1);
			// Length reports this captured size; SetLength updates it, Write does not.
			size = stats.cbSize;
		}

		// Stream Impl
		public override bool CanRead
		{
			get
			{
				return true;
			}
		}

		public override bool CanSeek
		{
			get
			{
				return true;
			}
		}

		public override bool CanWrite
		{
			get
			{
				return true;
			}
		}

		public override void Flush()
		{
			stream.Commit(0);
		}

		public override long Length
		{
			get
			{
				return size;
			}
		}

		public override long Position
		{
			get
			{
				return 0;
			}
			set
			{
			}
		}

		public override int Read(byte[] buffer, int offset, int count)
		{
			Int32 bytesRead;
			// With a positive offset that fits, data is read into a temporary array and copied to
			// buffer[offset]; for example offset 10 and count 4 fill buffer[10..13]. Otherwise
			// data is read straight into buffer from index 0, and Write splits its cases the same
			// way.
			if (buffer != null && offset > 0 && count > 0 && offset + count <= buffer.Length)
			{
				byte[] temp = new byte[count];
				stream.Read(temp, count, out bytesRead);
				Buffer.BlockCopy(temp, 0, buffer, offset, bytesRead);
			}
			else
			{
				stream.Read(buffer, count, out bytesRead);
			}
			return bytesRead;
		}

		public override long Seek(long offset, SeekOrigin origin)
		{
			long posn;
			// SeekOrigin Begin, Current and End have the values 0, 1 and 2, matching the IStream
			// seek origins, and the new absolute position comes back through posn.
			stream.Seek(offset, (int)origin, out posn);
			return posn;
		}

		public override void SetLength(long value)
		{
			stream.SetSize(value);
			size = value;
		}

		public override void Write(byte[] buffer, int offset, int count)
		{
			if (buffer != null && offset > 0 && count > 0 && offset + count <= buffer.Length)
			{
				byte[] temp = new byte[count];
				Buffer.BlockCopy(buffer, offset, temp, 0, count);
				buffer = temp;
			}
			stream.Write(buffer, count, out count);
		}

		// IDisposable Impl
		public override void Close()
		{
			if (stream != null)
			{
				Flush();
				Marshal2.ReleaseComObject(stream);
				stream = null;
			}
			base.Close();
		}

		~ComStream()
		{
			Dispose(false);
		}

		public new void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected new void Dispose(bool disposing)
		{
			Close();
		}

	} // ComStream
} // IS
