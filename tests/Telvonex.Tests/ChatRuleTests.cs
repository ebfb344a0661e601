// The rules the Chat and MoChat jobs rest on: their packets' layouts (search conditions included), smiley tags and a
// session's bookkeeping.
using System;
using System.Drawing;
using System.IO;
using System.Text;
using Brinora.Telvonex.Component.Chat;
using Brinora.Telvonex.Component.MoChat;
using Brinora.Telvonex.Smartui;
using Xunit;
using ChatAction = Brinora.Telvonex.Component.Chat.Action;
using MoAction = Brinora.Telvonex.Component.MoChat.Action;

namespace Brinora.Telvonex.Tests
{
	public class ChatRuleTests
	{
		private static byte[] Bytes(params object[] parts)
		{
			MemoryStream m = new MemoryStream();
			foreach (object o in parts)
			{
				byte[] b = o is string ? Encoding.UTF8.GetBytes((string)o) : o is int ? new byte[] { (byte)((int)o >> 24), (byte)((int)o >> 16), (byte)((int)o >> 8), (byte)(int)o } : (byte[])o;
				m.Write(b, 0, b.Length);
			}
			return m.ToArray();
		}

		private static byte[] B(params byte[] b) { return b; }

		[Fact]
		public void ChatPacketsCarryTheirFieldsBothWays()
		{
			// registering sends the password as the account's one field
			byte[] reg = new ChatPacket(ChatAction.REGISTER_ACCOUNT, new ChatAccount(AccountType.MSN, "me@x", "pw")).ToByte();
			Assert.Equal(Bytes(B(9, 1, 4), "me@x", B(1, 1, 2), "pw"), reg);

			// an incoming message names the contact first, then the account
			ChatPacket chat = ChatPacket.FromByte(Bytes(B(1, 1, 5), "pal@x", B(0, 1, 4), "me@x", B(0), 2, "hi"));
			Assert.Equal("pal@x", ((ChatContact)chat.Content[0]).ID);
			Assert.Equal("me@x", ((ChatAccount)chat.Content[1]).ID);
			Assert.Equal("hi", chat.Content[2]);

			ChatPacket login = ChatPacket.FromByte(Bytes(B(4, 1, 4), "me@x", B(0, 6)));
			Assert.Equal(LoginResult.ERR_NEED_VCODE, login.Content[1]);

			// a contact update: presence is a length byte and the value, a nick a length-prefixed string
			ChatPacket update = ChatPacket.FromByte(Bytes(B(7, 1, 4), "me@x", B(0, 1, 5), "pal@x", B(2, 3, 1, 2, 4, 3), "Pal"));
			ChatContact pal = (ChatContact)update.Content[1];
			Assert.Equal(ContactPresence.AWAY, pal.Presence);
			Assert.Equal("Pal", pal.Nick);
		}

		[Fact]
		public void MoChatPacketsCarryTheirFieldsBothWays()
		{
			SearchFriendsInfo info = new SearchFriendsInfo();
			info.Gender = "0";
			info.Presense = "1";
			info.NickName = "da";
			info.WithPictureOnly = "0";
			// empty optional conditions are left out; gender, presence and picture always go
			byte[] search = new MoChatPacket(MoAction.SEARCH, 0, (short)20, info).ToByte();
			Assert.Equal(Bytes(B(0x0c, 0), 0, B(0, 20, 1, 0, 1), "0", B(2, 0, 1), "1", B(6, 0, 2), "da", B(9, 0, 1), "0"), search);

			// the friend list: its version, me first, then the friends with their fields as strings
			byte[] friend = Bytes(B(9), 8, B(5), "dave@", B(3, 1, 0, 1), "3", B(3, 0, 1), "1", B(24, 0, 1), "1");
			MoChatPacket list = MoChatPacket.FromByte(Bytes(B(0x02, 0), 5, B(0, 2, 9), 7, B(4), "bob@", B(0), friend));
			Assert.Equal(5, list.Content[0]);
			Assert.Equal("bob@", ((MoContact)list.Content[1]).AccntName);
			MoContact dave = (MoContact)list.Content[2];
			Assert.Equal(8, dave.UirID);
			Assert.Equal(ApproveStatus.APPROVED, dave.ApprStatus);
			Assert.Equal(ContactPresence.ONLINE, dave.Presence);
			Assert.True(dave.HasPicture);

			MoChatPacket msg = MoChatPacket.FromByte(Bytes(B(0x01, 0), 8, 7, B(0, 0, 2), "yo"));
			Assert.Equal(new object[] { 8, 7, ChatMsgType.TEXT, "yo" }, msg.Content.ToArray());
		}

		[Fact]
		public void SmileyTagsAreFoundWhereTheyStartAndEndWithinTheRange()
		{
			SmileyManager smileys = new SmileyManager();
			smileys.LoadSmileys();
			char[] text = "a:)b:p:".ToCharArray();
			Assert.Null(smileys.DetectTag(text, 0, 6));
			ISmartDocLineTag tag = smileys.DetectTag(text, 1, 6);
			Assert.Equal(new[] { 1, 2 }, new[] { tag.StartIdx, tag.EndIdx });
			Assert.NotNull(tag.Image);
			// a tag running past the end of the range is no tag; a lone ':' at the end neither
			Assert.Null(smileys.DetectTag(text, 1, 1));
			Assert.Null(smileys.DetectTag(text, 6, 6));
			ISmartDocLineTag[] tags = smileys.DetectTags(text, 0, 6);
			Assert.Equal(new[] { 1, 4 }, Array.ConvertAll(tags, t => t.StartIdx));
			Assert.Single(smileys.DetectTags(text, 2, 5));
			// a smiley wider than the line takes a line of its own
			Assert.Equal(new object[] { 0, 2, 2, 1 }, StringUtils2.SplitTextToLineIdx(SystemFonts.DefaultFont, smileys, ":)a".ToCharArray(), 1).ToArray());
		}

		[Fact]
		public void SessionFollowsPresenceUnreadAndClosesOnce()
		{
			ChatAccount account = new ChatAccount(AccountType.MSN, "me@x");
			account.Presence = ContactPresence.ONLINE;
			ChatContact contact = new ChatContact(AccountType.MSN, "pal@x", account.Key);
			contact.Presence = ContactPresence.ONLINE;
			ChatSession session = new ChatSession(account, contact);
			int changes = 0;
			session.StatusChanged += s => changes++;
			Assert.Equal(SessionStatus.ONLINE, session.Status);
			Assert.True(contact.IsChatting);

			contact.Presence = ContactPresence.OFFLINE;
			Assert.Equal(SessionStatus.OFFLINE, session.Status);
			account.Presence = ContactPresence.OFFLINE;
			contact.Presence = ContactPresence.BUSY;
			Assert.Equal(SessionStatus.OFFLINE, session.Status);
			Assert.Equal(1, changes);

			session.AddChatEntry(new ChatEntry("hi", ChatEntryType.INCOMING));
			Assert.True(session.HasUnreadMsg);
			session.Activate();
			Assert.Same(session, ChatSession.ActiveSession);
			Assert.False(session.HasUnreadMsg);
			session.AddChatEntry(new ChatEntry("ok", ChatEntryType.OUTGOING));
			Assert.False(session.HasUnreadMsg);
			Assert.Equal(new[] { "> hi", "< ok" }, Array.ConvertAll(session.GetDocSection(), s => s.Content));

			session.Close();
			session.Close();
			Assert.Null(ChatSession.ActiveSession);
			Assert.False(contact.IsChatting);
			account.Presence = ContactPresence.ONLINE;
			Assert.Equal(1, changes);
		}
	}
}
