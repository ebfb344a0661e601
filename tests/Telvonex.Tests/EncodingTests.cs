using System.IO;
using System.IO.Compression;
using System.Text;
using Brinora.Telvonex.IO;
using Brinora.Telvonex.Util;
using Xunit;

namespace Brinora.Telvonex.Tests
{
	public class EncodingTests
	{
		private static byte[] Write(System.Action<BinaryWriter> write)
		{
			MemoryStream ms = new MemoryStream();
			BinaryWriter w = new BinaryWriter(ms);
			write(w);
			w.Flush();
			return ms.ToArray();
		}

		private static byte[] WriteMo(System.Action<MoBinaryWriter> write)
		{
			MemoryStream ms = new MemoryStream();
			write(new MoBinaryWriter(ms));
			return ms.ToArray();
		}

		private static byte[] GZip(byte[] data)
		{
			MemoryStream ms = new MemoryStream();
			using (GZipStream z = new GZipStream(ms, CompressionMode.Compress, true)) z.Write(data, 0, data.Length);
			return ms.ToArray();
		}

		[Fact]
		public void IOUtils_WritesNetworkOrderAndReadsBack()
		{
			byte[] bytes = Write(w =>
			{
				IOUtils.WriteInt32(w, 0x01020304);
				IOUtils.WriteInt16(w, 0x0506);
				IOUtils.WriteByte(w, 7);
				IOUtils.WriteUTF8WithByteLeng(w, "h\u00e9");
				IOUtils.WriteUTF8WithShortLeng(w, "ab");
				IOUtils.WriteUTF8WithIntLeng(w, "c");
				IOUtils.WriteBytesWithIntLeng(w, new byte[] { 9, 8 });
				IOUtils.WriteUnicode(w, "A");
			});
			Assert.Equal(new byte[] {
				1, 2, 3, 4,  5, 6,  7,
				3, (byte)'h', 0xC3, 0xA9,
				0, 2, (byte)'a', (byte)'b',
				0, 0, 0, 1, (byte)'c',
				0, 0, 0, 2, 9, 8,
				(byte)'A', 0 }, bytes);

			BinaryReader r = new BinaryReader(new MemoryStream(bytes));
			Assert.Equal(0x01020304, IOUtils.ReadInt32(r));
			r.ReadBytes(2);
			Assert.Equal(7, IOUtils.ReadByte(r));
			Assert.Equal("h\u00e9", IOUtils.ReadUTF8WithByteLeng(r));
			Assert.Equal("ab", IOUtils.ReadUTF8WithShortLeng(r));
			Assert.Equal("c", IOUtils.ReadUTF8WithIntLeng(r));
			Assert.Equal(new byte[] { 9, 8 }, IOUtils.ReadBytesWithIntLeng(r));
			Assert.Equal("A", TextConverter.FromUnicode(r.ReadBytes(2)));
		}

		[Fact]
		public void IOUtils_RejectsBadLength()
		{
			BinaryReader r = new BinaryReader(new MemoryStream(new byte[] { 0xFF, 0xFF, 0xFF, 0xFF, 1 }));
			Assert.Empty(IOUtils.ReadBytesWithIntLeng(r));
		}

		[Fact]
		public void MoBinaryWriter_WritesBigEndianAndReaderReadsBack()
		{
			byte[] bytes = WriteMo(w =>
			{
				w.WriteInt64(0x0102030405060708L);
				w.WriteInt32(-2);
				w.WriteInt16(0x0A0B);
				w.WriteByte(0xEE);
				w.WriteBool(true);
				w.WriteBool(false);
				w.WriteUTF8WithByteLen("x");
				w.WriteUTF8WithShortLen("\u4e2d");
				w.WriteUTF8WithIntLen("");
				w.WriteBytesWithIntLen(new byte[] { 5 });
				w.WriteBytesWithShortLen(new byte[] { 6, 7 });
				w.WriteInt32WithShortLen(0x11223344);
				w.WriteInt16WithShortLen(0x5566);
				w.WriteByteWithShortLen(0x77);
			});
			Assert.Equal(new byte[] {
				1, 2, 3, 4, 5, 6, 7, 8,
				0xFF, 0xFF, 0xFF, 0xFE,
				0x0A, 0x0B,  0xEE,  1, 0,
				1, (byte)'x',
				0, 3, 0xE4, 0xB8, 0xAD,
				0, 0, 0, 0,
				0, 0, 0, 1, 5,
				0, 2, 6, 7,
				0, 4, 0x11, 0x22, 0x33, 0x44,
				0, 2, 0x55, 0x66,
				0, 1, 0x77 }, bytes);

			MoBinaryReader r = new MoBinaryReader(new MemoryStream(bytes));
			Assert.Equal(0x0102030405060708L, r.ReadInt64());
			Assert.Equal(-2, r.ReadInt32());
			Assert.Equal(0x0A0B, r.ReadInt16());
			Assert.Equal(0xEE, r.ReadByte());
			Assert.True(r.ReadBool());
			Assert.False(r.ReadBool());
			Assert.Equal("x", r.ReadUTF8WithByteLen());
			Assert.Equal("\u4e2d", r.ReadUTF8WithShortLen());
			Assert.Equal("", r.ReadUTF8WithIntLen());
			Assert.Equal(new byte[] { 5 }, r.ReadBytesWithIntLen());
			Assert.Equal(new byte[] { 6, 7 }, r.ReadBytesWithShortLen());
			Assert.Equal(0x11223344, r.ReadIntWithShortLen());
			Assert.Equal(0x5566, r.ReadIntWithShortLen());
			Assert.Equal(0x77, r.ReadIntWithShortLen());
			Assert.True(r.End);
		}

		[Fact]
		public void GZipUtils_InflatesWhatGZipStreamDeflates()
		{
			byte[] data = Encoding.UTF8.GetBytes(new string('z', 5000) + "end \u4e2d");
			MemoryStream src = new MemoryStream();
			src.WriteByte(1);
			byte[] zipped = GZip(data);
			src.Write(zipped, 0, zipped.Length);

			src.Position = 1;
			Assert.Equal(data, GZipUtils.Decompress(src));

			src.Position = 1;
			MemoryStream dst = new MemoryStream();
			GZipUtils.DecompressToStream(src, dst);
			Assert.Equal(data, dst.ToArray());

			src.Position = 0;
			Assert.Equal(data, NetUtils.GetUnzipped(src).ToArray());
		}

		[Fact]
		public void NetUtils_LeavesUnzippedPayload()
		{
			MemoryStream src = new MemoryStream(new byte[] { 0, 42 });
			MemoryStream result = NetUtils.GetUnzipped(src);
			Assert.Equal(42, result.ReadByte());
		}
	}
}
