// Stand-in for the app's server: a received packet and the big-endian helpers to read and write packets.
using System;
using System.IO;
using System.Text;

namespace Brinora.Telvonex.Stubs.Server {
	public class Packet {
		public int Type;
		public int Recipient;
		public string MsgID;
		public byte[] Payload;
		public byte[] Raw;

		// SYSTEM packets have a 12-byte header; all others carry a byte-length message ID after it.
		public static Packet Parse(byte[] data) {
			BinaryReader r = new BinaryReader(new MemoryStream(data));
			Packet p = new Packet();
			p.Raw = data;
			p.Type = Wire.ReadInt(r);
			p.Recipient = Wire.ReadInt(r);
			Wire.ReadInt(r);
			p.MsgID = p.Type == MessageType.SYSTEM ? "" : Wire.ReadStr(r);
			p.Payload = r.ReadBytes(data.Length - (int)r.BaseStream.Position);
			return p;
		}

		public static byte[] Build(int type, int recipient, string msgID, byte[] payload) {
			MemoryStream m = new MemoryStream();
			BinaryWriter w = new BinaryWriter(m);
			Wire.WriteInt(w, type);
			Wire.WriteInt(w, recipient);
			Wire.WriteInt(w, 0);
			if (type != MessageType.SYSTEM) Wire.WriteStr(w, msgID);
			w.Write(payload);
			return m.ToArray();
		}

		public static byte[] Sys(int sysMsgType, byte[] payload) {
			return Build(MessageType.SYSTEM, sysMsgType, null, payload);
		}
	}

	public static class Wire {
		public static int ReadInt(BinaryReader r) {
			byte[] b = r.ReadBytes(4);
			if (b.Length < 4) throw new EndOfStreamException();
			return (b[0] << 24) | (b[1] << 16) | (b[2] << 8) | b[3];
		}

		public static string ReadStr(BinaryReader r) {
			return Encoding.UTF8.GetString(r.ReadBytes(r.ReadByte()));
		}

		public static void WriteInt(BinaryWriter w, int v) {
			w.Write(new byte[] { (byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v });
		}

		// The client reads a byte length, so longer strings are cut at 255 bytes.
		public static void WriteStr(BinaryWriter w, string s) {
			byte[] b = Encoding.UTF8.GetBytes(s ?? "");
			int n = Math.Min(b.Length, 255);
			w.Write((byte)n);
			w.Write(b, 0, n);
		}

		public static byte[] Ints(params int[] values) {
			MemoryStream m = new MemoryStream();
			BinaryWriter w = new BinaryWriter(m);
			foreach (int v in values) WriteInt(w, v);
			return m.ToArray();
		}
	}
}
