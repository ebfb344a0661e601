// The server's desktop side: the phone's packets reach the user's desktop agent and back, the desktop status is pushed
// as the agent comes and goes, and without an agent ORGANIZER gets ERROR and a desktop request a delivery failure.
using System;
using System.IO;
using System.Net.Sockets;
using System.Text;
using Brinora.Telvonex.Net;
using Brinora.Telvonex.Net.MoNet;
using Brinora.Telvonex.Stubs.Server;
using Xunit;
using MessageType = Brinora.Telvonex.Net.MoNet.MessageType;
using SysMsgType = Brinora.Telvonex.Net.MoNet.SysMsgType;

namespace Brinora.Telvonex.Tests
{
	public class DesktopRelayTests
	{
		private readonly NetworkStream fPhone;

		public DesktopRelayTests()
		{
			fPhone = new TcpClient("127.0.0.1", Server.TcpPort).GetStream();
			Send(new MoPacket(MessageType.SYSTEM, SysMsgType.LOGIN, new Communicator().GenPasskey("ann", "pw")));
			Assert.Equal(0, Receive().Payload[3]);
		}

		private static readonly TelvonexServer Server = Start();

		private static TelvonexServer Start()
		{
			TelvonexServer s = new TelvonexServer(0, 0, Path.Combine(Path.GetTempPath(), "telvonex-relay-" + Guid.NewGuid().ToString("N")));
			s.Start();
			s.Accounts.Add(new Account { Id = "ann", Password = "pw" });
			return s;
		}

		private void Send(MoPacket p)
		{
			byte[] b = p.ToByte();
			fPhone.Write(new byte[] { (byte)(b.Length >> 24), (byte)(b.Length >> 16), (byte)(b.Length >> 8), (byte)b.Length }, 0, 4);
			fPhone.Write(b, 0, b.Length);
		}

		private MoPacket Receive()
		{
			BinaryReader r = new BinaryReader(fPhone);
			byte[] len = r.ReadBytes(4);
			byte[] b = r.ReadBytes((len[0] << 24) | (len[1] << 16) | (len[2] << 8) | len[3]);
			return MoPacket.Create(b, b.Length);
		}

		[Fact]
		public void RelayAndStatusWhileTheAgentComesAndGoes()
		{
			string desk = Path.Combine(Path.GetTempPath(), "telvonex-desk-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(Path.Combine(desk, "Disks/C"));
			DesktopAgent agent = new DesktopAgent(Server.TcpPort, "ann", "pw", desk);
			agent.Start();
			MoPacket status = Receive();
			Assert.Equal(new object[] { MessageType.CONTACT, (byte)3 }, new object[] { status.Type, status.Payload[0] });

			// INBOX, BROWSE with no fields: the agent answers ERROR, through the server, as a desktop packet
			Send(new MoPacket(MessageType.ORGANIZER, 0, "m1", new byte[] { 1, 1, 0 }, DeviceType.MOBILE));
			MoPacket answer = Receive();
			Assert.Equal(new object[] { MessageType.ORGANIZER, DeviceType.DESKTOP, "m1", 1, 0 },
				new object[] { answer.Type, answer.DeviceType, answer.MessageID, (int)answer.Payload[0], (int)answer.Payload[1] });

			// a desktop FILE request: the disks
			Send(new MoPacket(MessageType.FILE, 0, "m4", Encoding.UTF8.GetBytes("\bls -root"), DeviceType.DESKTOP));
			answer = Receive();
			Assert.Equal(new object[] { MessageType.FILE, DeviceType.DESKTOP, "m4", "\bls -root\u0001C\u0007Disks/C" },
				new object[] { answer.Type, answer.DeviceType, answer.MessageID, Encoding.UTF8.GetString(answer.Payload) });

			agent.Stop();
			status = Receive();
			Assert.Equal(new object[] { MessageType.CONTACT, (byte)2 }, new object[] { status.Type, status.Payload[0] });

			Send(new MoPacket(MessageType.ORGANIZER, 0, "m2", new byte[] { 2, 1, 0 }, DeviceType.MOBILE));
			answer = Receive();
			Assert.Equal(new object[] { MessageType.ORGANIZER, DeviceType.MOBILE, "m2", 2, 0 },
				new object[] { answer.Type, answer.DeviceType, answer.MessageID, (int)answer.Payload[0], (int)answer.Payload[1] });

			Send(new MoPacket(MessageType.FILE, 0, "m3", new byte[] { 0 }, DeviceType.DESKTOP));
			answer = Receive();
			Assert.True(answer.IsSysMsgType(SysMsgType.ONDELIVERYFAILURE));
			MoPacket failed = MoPacket.Create(answer.Payload, answer.Payload.Length);
			Assert.Equal(new object[] { MessageType.FILE, DeviceType.DESKTOP, "m3" }, new object[] { failed.Type, failed.DeviceType, failed.MessageID });
		}
	}
}
