/*
 * Writes the same big-endian, length-prefixed format that MoBinaryReader reads. Strings are
 * encoded as UTF-8 before their byte count is written. The WithShortLen integer writers put a
 * two-byte size ahead of the value, so ReadIntWithShortLen can tell how wide it is. Everything
 * goes through one BinaryWriter around the given stream.
 */
using System;
using System.Text;
using System.IO;
using System.Net;

namespace Brinora.Telvonex.IO
{
	/// <summary>
    /// A specialized BinaryWriter.
	/// </summary>
	public class MoBinaryWriter
	{	
		#region public methods
        public MoBinaryWriter(Stream output)
		{
			fWriter = new BinaryWriter(output);
		}

        public Stream BaseStream
        {
            get
            {
                return fWriter.BaseStream;
            }
        }

        #region write with length

        public void WriteUTF8WithIntLen(String text)
		{
			// The prefix counts UTF-8 bytes, not characters, so "é" writes a length of 2. A null
			// string throws from Encoding.GetBytes.
			byte[] bytes = ToUTF8(text);
            WriteInt32(bytes.Length);
			fWriter.Write(bytes);
		}

		public void WriteUTF8WithShortLen(String text)
		{
			byte[] bytes = ToUTF8(text);
            // The cast wraps lengths above 32767: 40000 bytes writes a prefix of -25536, and all
            // 40000 bytes still follow.
            WriteInt16((short)bytes.Length);
			fWriter.Write(bytes);
		}

		public void WriteUTF8WithByteLen(String text)
		{
			byte[] bytes = ToUTF8(text);
			// The cast keeps only the low eight bits of the length: 300 bytes writes a prefix of
			// 44, and all 300 bytes still follow.
			WriteByte((byte)bytes.Length);
			fWriter.Write(bytes);
		}

        /// <summary>
        /// Without length
        /// </summary>
        public void WriteUTF8(string text)
        {
            // No count is written, so the reader must learn the byte count some other way, for
            // example by calling ReadUTF8WithLen with a known length.
            byte[] bytes = ToUTF8(text);
            fWriter.Write(bytes);
        }
        #endregion

        #region write bytes

        public void WriteBytesWithIntLen(byte[] bytes)
        {
            WriteInt32(bytes.Length);
            fWriter.Write(bytes);
        }

        public void WriteBytesWithShortLen(byte[] bytes)
        {
            WriteInt16((short)(bytes.Length));
            fWriter.Write(bytes);
        }

        public void WriteBytes(byte[] bytes)
        {
            fWriter.Write(bytes);
        }
        #endregion

        #region write with length 4 bytes

        public void WriteInt32WithShortLen(Int32 number)
        {
    		// The size prefix 4 tells ReadIntWithShortLen to read an Int32.
    		WriteInt16(4);
            WriteInt32(number);
        }

        public void WriteInt16WithShortLen(Int16 number)
        {
            WriteInt16(2);
            WriteInt16(number);
        }

		public void WriteByteWithShortLen(byte number)
		{
			// A prefix of 1 makes the reader return this byte unsigned.
			WriteInt16(1);
			WriteByte(number);
		}

        #endregion

        public void WriteInt64(Int64 number)
        {
            // HostToNetworkOrder makes the value big-endian before BinaryWriter stores it.
            fWriter.Write(IPAddress.HostToNetworkOrder(number));
        }

        public void WriteInt32(Int32 number)
		{
			fWriter.Write(IPAddress.HostToNetworkOrder(number));
		}

		public void WriteInt16(Int16 number)
		{
			fWriter.Write(IPAddress.HostToNetworkOrder(number));
		}

        public void WriteByte(byte b)
        {
            fWriter.Write(b);
        }

        /// <summary>
        /// true: byte 1, false: byte 0
        /// </summary>
        public void WriteBool(bool b)
        {
            if (b)
            {
                // The 1 or 0 byte pairs with ReadBool, which treats only 1 as true.
                WriteByte((byte)1);
            }
            else
            {
                WriteByte((byte)0);
            }
        }

		public void Close()
		{
            // Closing the BinaryWriter also closes the underlying stream.
            fWriter.Close();
		}
		#endregion

		#region private
		private byte[] ToUTF8(string str)
		{
			return System.Text.Encoding.UTF8.GetBytes(str);
		}

		#endregion

        #region Members
        private BinaryWriter fWriter;
        #endregion
	}
}
