// The rules the Email and Files jobs rest on: the EMAIL and FILE packets as the client encodes and decodes them
// against the stand-in server's services (gzip flag, accounts, chunked upload, partial download), and the mail
// states.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Brinora.Telvonex.Component.Email;
using Brinora.Telvonex.Component.Files;
using Brinora.Telvonex.Stubs.Server;
using Xunit;
using EmailAction = Brinora.Telvonex.Component.Email.Action;
using Mail = Brinora.Telvonex.Component.Email.Email;

namespace Brinora.Telvonex.Tests
{
	public class EmailFilesRuleTests : IDisposable
	{
		private readonly string fDir = Path.Combine(Path.GetTempPath(), "telvonex-rules-" + Guid.NewGuid().ToString("N"));
		private readonly TelvonexServer fServer;

		public EmailFilesRuleTests()
		{
			fServer = new TelvonexServer(0, 0, fDir);
		}

		public void Dispose()
		{
			Directory.Delete(fDir, true);
		}

		private class Recorder : Session
		{
			public readonly List<Packet> Sent = new List<Packet>();
			public Recorder() { typeof(Session).GetProperty("User").SetValue(this, "bob@users.example"); }
			public override void Send(byte[] packet) { lock (Sent) Sent.Add(Packet.Parse(packet)); }
			public override void Close() { }
		}

		private byte[] Ask(int type, byte[] payload, Recorder session)
		{
			session.Sent.Clear();
			fServer.Services[type].Handle(session, Packet.Parse(Packet.Build(type, 0, "m1", payload)));
			return session.Sent.Count == 0 ? null : session.Sent.Single().Payload;
		}

		private static Mail Sample(string body)
		{
			Mail mail = new Mail("bob@mail.example", new EmailContact("Bob", "bob@mail.example"));
			mail.Subject = "Subject ü";
			mail.AddTO(new EmailContact("", "dave@mail.example"));
			mail.AddAttachment(new EmailAttachment("bob@users.example/.mail/a.txt", "a.txt", 3));
			mail.Body.Content = body;
			return mail;
		}

		[Fact]
		public void PushedMailsDecodeWithAndWithoutGzip()
		{
			foreach (string body in new[] { "short", new string('x', 5000) })
			{
				Mail sent = Sample(body);
				// a mail's record is what SEND_EMAIL carries after its action byte
				byte[] records = new EmailPacket(EmailAction.SEND_EMAIL, sent).ToByte().Skip(1)
					.Concat(new EmailPacket(EmailAction.SEND_EMAIL, Sample("second")).ToByte().Skip(1)).ToArray();
				byte[] payload = EmailService.Zipped((byte)EmailAction.ON_PUSH_EMAIL, records);
				Assert.Equal(body.Length > 1000 ? 1 : 0, payload[1]);
				EmailPacket packet = EmailPacket.FromByte(payload);
				Assert.Equal(2, packet.Content.Count);
				Mail got = (Mail)packet.Content[0];
				Assert.Equal(new object[] { sent.MailID, "Subject ü", "dave@mail.example", "a.txt", body, EmailStatus.UNREAD },
					new object[] { got.MailID, got.Subject, got.GetTO(0).Address, got.GetAttachment(0).FileName, got.Body.Content, got.Status });
			}
		}

		[Fact]
		public void AccountsAddedOnlyWhenVerifiedListedAndDeleted()
		{
			string box = Path.Combine(fDir, "mail", "bob@mail.example");
			Directory.CreateDirectory(box);
			File.WriteAllText(Path.Combine(box, "account.txt"), "password=pw\ntype=IMAP\nhost=imap.mail.example\n");
			Recorder s = new Recorder();
			EmailAccount wrong = (EmailAccount)EmailPacket.FromByte(Ask(MessageType.EMAIL, new EmailPacket(EmailAction.UPDATE_ACCOUNT, new EmailAccount("bob@mail.example", "x")).ToByte(), s)).Content[0];
			Assert.Equal(AccountStatus.LOGIN_FAIL, wrong.Status);
			Assert.Equal(0, EmailPacket.FromByte(Ask(MessageType.EMAIL, new EmailPacket(EmailAction.GET_MY_ACCOUNTS).ToByte(), s)).Content.Count);
			EmailAccount ok = (EmailAccount)EmailPacket.FromByte(Ask(MessageType.EMAIL, new EmailPacket(EmailAction.UPDATE_ACCOUNT, new EmailAccount("bob@mail.example", "pw")).ToByte(), s)).Content[0];
			Assert.Equal(new object[] { AccountStatus.OK, ServerType.IMAP, "imap.mail.example" }, new object[] { ok.Status, ok.ServerType, ok.ServerAddr });
			// the sync keeps an account the server lists: accounts are the same by address
			EmailPacket listed = EmailPacket.FromByte(Ask(MessageType.EMAIL, new EmailPacket(EmailAction.START_EMAIL_SERVICE).ToByte(), s));
			Assert.Contains(new EmailAccount("bob@mail.example", ""), listed.Content.Cast<EmailAccount>());
			Assert.Null(Ask(MessageType.EMAIL, new EmailPacket(EmailAction.DELETE_ACCOUNT, ok).ToByte(), s));
			Assert.Equal(0, EmailPacket.FromByte(Ask(MessageType.EMAIL, new EmailPacket(EmailAction.GET_MY_ACCOUNTS).ToByte(), s)).Content.Count);
			EmailAccount unknown = (EmailAccount)EmailPacket.FromByte(Ask(MessageType.EMAIL, new EmailPacket(EmailAction.UPDATE_ACCOUNT, new EmailAccount("who@else.example", "pw")).ToByte(), s)).Content[0];
			Assert.Equal(AccountStatus.CANT_DETECT_EMAIL_SETTING, unknown.Status);
		}

		private FilesPacket AskFile(FilesPacket request, Recorder s)
		{
			return FilesPacket.FromByte(Ask(MessageType.FILE, request.ToByte(), s), Brinora.Telvonex.Net.DeviceType.MOBILE);
		}

		[Fact]
		public void ChunkedUploadThenPartialDownload()
		{
			Recorder s = new Recorder();
			FilesPacket touch = AskFile(new FilesPacket("touch -createParentAtRoot", "bob@users.example", "in", "f.bin"), s);
			Assert.Equal(FileCommandStatus.OK, touch.Content[0]);
			string id = (string)touch.Content[1];
			byte[] data = Enumerable.Range(0, 30000).Select(i => (byte)(i % 251)).ToArray();
			Assert.Equal(FileCommandStatus.OK, AskFile(new FilesPacket("append", new object[] { id, "0", data.Take(20000).ToArray() }), s).Content[0]);
			Assert.Equal(FileCommandStatus.OK, AskFile(new FilesPacket("append", new object[] { id, "1", data.Skip(20000).ToArray() }), s).Content[0]);
			MoFile file = new MoFile("f.bin", false, false, false, data.Length, 0, id, "", null);
			byte[] first = (byte[])AskFile(new FilesPacket("getPartial", file, 0, 20480), s).Content[1];
			byte[] rest = (byte[])AskFile(new FilesPacket("getPartial", file, 20480, 20480), s).Content[1];
			Assert.Equal(data, first.Concat(rest).ToArray());
			// another user's file: no access
			FilesPacket denied = AskFile(new FilesPacket("append", new object[] { "dave@users.example/x", "1", new byte[1] }), s);
			Assert.Equal(FileCommandStatus.DENIED, denied.Content[0]);
			Assert.Equal(FileCommandStatus.NOT_FOUND, AskFile(new FilesPacket("get -c", new MoFile("x", false, false, false, 1, 0, "../x", "", null)), s).Content[0]);
		}

		[Fact]
		public void MailStatesAndTheirStoredRow()
		{
			Mail mail = Sample("b");
			var flags = new Func<Mail, bool>[] { m => m.IsDraft, m => m.IsIncoming, m => m.ToBeDelivered, m => m.IsErroneous, m => m.IsSent };
			var expected = new Dictionary<EmailStatus, string> {
				{ EmailStatus.DRAFT, "10000" }, { EmailStatus.UNREAD, "01000" }, { EmailStatus.REPLIED, "01000" }, { EmailStatus.SENT, "00101" },
				{ EmailStatus.DELIVERED, "00001" }, { EmailStatus.RETRIEVE_ATTACHMENT_ERR, "00011" }, { EmailStatus.UNKNOWN_ERR, "00011" } };
			foreach (var e in expected)
			{
				mail.Status = e.Key;
				Assert.Equal(e.Value, string.Concat(flags.Select(f => f(mail) ? "1" : "0")));
				MemoryStream row = new MemoryStream();
				mail.ToStream(row);
				Mail stored = new Mail();
				stored.FromStream(new MemoryStream(row.ToArray()));
				Assert.Equal(new object[] { e.Key, mail.MailID, "a.txt" }, new object[] { stored.Status, stored.MailID, stored.GetAttachment(0).FileName });
			}
		}
	}
}
