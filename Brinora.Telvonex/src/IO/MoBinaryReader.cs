/*
 * Reads the application's binary wire format from a stream. Multi-byte integers are stored
 * big-endian and converted to host order, and strings and byte arrays carry a length prefix of
 * one, two or four bytes. It mirrors MoBinaryWriter, so each Read must come in the same order, and
 * with the same prefix width, as the matching Write. All reads go through one BinaryReader that
 * holds the stream position.
 */
using System;
using System.Text;
using System.IO;
using System.Net;
using System.Diagnostics;

namespace Brinora.Telvonex.IO
{
    /// <summary>
    /// A specialized BinaryReader.
    /// </summary>
    public class MoBinaryReader
    {
        #region public methods

        public MoBinaryReader(Stream input)
        {
            fReader = new BinaryReader(input);
        }

        public bool End
        {
            get
            {
                // The stream must support Length and Position; this compares them without reading
                // anything.
                return fReader.BaseStream.Position >= fReader.BaseStream.Length;
            }
        }

        public Stream BaseStream
        {
            get
            {
                return fReader.BaseStream;
            }
        }

        #region read with length

        /// <summary>
        /// Reads bytes whose length is saved as an Int32 before them.
        /// </summary>
        public byte[] ReadBytesWithIntLen()
        {
            // The big-endian prefix is read first. BinaryReader.ReadBytes returns fewer bytes if
            // the stream ends early and throws for a negative count.
            return fReader.ReadBytes(this.ReadInt32());
        }

        /// <summary>
        /// Reads bytes whose length is saved as an Int16 before them.
        /// </summary>
        public byte[] ReadBytesWithShortLen()
        {
            return fReader.ReadBytes(this.ReadInt16());
        }

        public byte[] ReadBytes(int len)
        {
            return (fReader.ReadBytes(len));
        }

        public string ReadUTF8WithByteLen()
        {
            // A one-byte prefix allows 0 to 255 bytes of text.
            return ReadUTF8WithLen(ReadByte());
        }

        public string ReadUTF8WithShortLen()
        {
            return ReadUTF8WithLen(this.ReadInt16());
        }

        public string ReadUTF8WithIntLen()
        {
            return ReadUTF8WithLen(this.ReadInt32());
        }

        public string ReadUTF8WithLen(int len)
        {
            // A zero or negative length returns an empty string without consuming any bytes.
            if (len > 0)
                return FromUTF8(fReader.ReadBytes(len));
            else
                return string.Empty;
        }

        #endregion

        public byte ReadByte()
        {
            return fReader.ReadByte();
        }

        public Int16 ReadInt16()
        {
            return IPAddress.NetworkToHostOrder(fReader.ReadInt16());
        }

        public Int32 ReadInt32()
        {
            return IPAddress.NetworkToHostOrder(fReader.ReadInt32());
        }

        public Int64 ReadInt64()
        {
            return IPAddress.NetworkToHostOrder(fReader.ReadInt64());
        }

        public bool ReadBool()
        {
            // Only the byte 1 reads as true, and 0 or any other value reads as false.
            return (this.ReadByte() == 1);
        }

        public void Close()
        {
            // Closing the BinaryReader also closes the underlying stream.
            fReader.Close();
        }

        public int ReadIntWithShortLen()
        {
            short len = this.ReadInt16();
            // In debug builds only, this asserts that the prefix is a positive power of two, such
            // as 1, 2, 4 or 8.
            Debug.Assert(len > 0 && (((len - 1) & len) == 0));
            byte[] bytes = fReader.ReadBytes(len);
            switch (len)
            {
                // A single byte is returned unsigned, in the range 0 to 255.
                case 1: return bytes[0];
                // Two bytes are sign-extended. On a little-endian host, bytes FF FE give 0xFEFF
                // from BitConverter, which is swapped to 0xFFFE and returned as -2.
                case 2: return IPAddress.NetworkToHostOrder(BitConverter.ToInt16(bytes, 0));
                case 4: return IPAddress.NetworkToHostOrder(BitConverter.ToInt32(bytes, 0));
                // Any other length, such as 8, consumes its bytes and returns 0.
                default: return 0;
            }
        }

        #endregion

        #region private functions
        private string FromUTF8(byte[] data)
        {
            return System.Text.Encoding.UTF8.GetString(data, 0, data.Length);
        }

        #endregion

        #region Members

        private BinaryReader fReader;

        #endregion
    }
}
