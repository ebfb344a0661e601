// Stand-in for the app's server: one client connection, over TCP or over the HTTP (WAP) tunnel.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;

namespace Brinora.Telvonex.Stubs.Server {
	public abstract class Session {
		// The logged-in user ID, or null before a successful LOGIN.
		public string User { get; internal set; }

		public abstract void Send(byte[] packet);
		public abstract void Close();

		// Replies to a component request under the request's type and message ID.
		public void Reply(Packet request, byte[] payload) {
			Send(Packet.Build(request.Type, 0, request.MsgID, payload));
		}
	}

	class TcpSession : Session {
		private readonly TcpClient fClient;
		private readonly NetworkStream fStream;

		public TcpSession(TcpClient client) {
			fClient = client;
			fStream = client.GetStream();
		}

		public override void Send(byte[] packet) {
			try {
				lock (fStream) {
					fStream.Write(Wire.Ints(packet.Length), 0, 4);
					fStream.Write(packet, 0, packet.Length);
				}
			} catch (Exception) {
				Close();
			}
		}

		public override void Close() {
			fClient.Close();
		}

		// Returns the next frame's packet, or null when the client has gone.
		public byte[] ReadFrame() {
			try {
				byte[] len = ReadFully(4);
				return len == null ? null : ReadFully((len[0] << 24) | (len[1] << 16) | (len[2] << 8) | len[3]);
			} catch (Exception) {
				return null;
			}
		}

		private byte[] ReadFully(int n) {
			byte[] b = new byte[n];
			for (int pos = 0; pos < n; ) {
				int read = fStream.Read(b, pos, n - pos);
				if (read <= 0) return null;
				pos += read;
			}
			return b;
		}
	}

	class WapSession : Session {
		public readonly string Cookie = Guid.NewGuid().ToString("N");
		public bool Closed;
		private readonly Queue<byte[]> fQueue = new Queue<byte[]>();

		public override void Send(byte[] packet) {
			lock (fQueue) fQueue.Enqueue(packet);
		}

		public override void Close() {
			Closed = true;
		}

		// The queued frames; a zero-length frame when there are none, so the body is never empty.
		public byte[] Drain() {
			MemoryStream m = new MemoryStream();
			lock (fQueue) {
				while (fQueue.Count > 0) {
					byte[] p = fQueue.Dequeue();
					m.Write(Wire.Ints(p.Length), 0, 4);
					m.Write(p, 0, p.Length);
				}
			}
			if (m.Length == 0) m.Write(Wire.Ints(0), 0, 4);
			return m.ToArray();
		}
	}
}
