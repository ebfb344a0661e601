// The MoChat jobs (friends between the service's own users) from the start, against the stand-in server's MOCHAT
// service; a second client connection (Peer) is the other user.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Brinora.Telvonex.Component._Interfaces;
using Brinora.Telvonex.Component.Chat;
using Brinora.Telvonex.Component.Files;
using Brinora.Telvonex.Component.Contact;
using Brinora.Telvonex.Component.MoChat;
using Brinora.Telvonex.Smartui;
using Brinora.Telvonex.Stubs.Server;
using Xunit;
using static Brinora.Telvonex.Tests.AppFixture;
using MoAction = Brinora.Telvonex.Component.MoChat.Action;
using WireType = Brinora.Telvonex.Net.MoNet.MessageType;

namespace Brinora.Telvonex.Tests
{
	public partial class AppJobTests
	{
		[Fact] public void MoChatSyncFriends() { Job(nameof(AppJobScenarios.MoChatSyncFriends)); }
		[Fact] public void MoChatAddFriendApprovedByOther() { Job(nameof(AppJobScenarios.MoChatAddFriendApprovedByOther)); }
		[Fact] public void MoChatDeleteFriend() { Job(nameof(AppJobScenarios.MoChatDeleteFriend)); }
		[Fact] public void MoChatChatWithSnapshotAndFile() { Job(nameof(AppJobScenarios.MoChatChatWithSnapshotAndFile)); }
		[Fact] public void MoChatSearchFriends() { Job(nameof(AppJobScenarios.MoChatSearchFriends)); }
		[Fact] public void MoChatFriendProfileAndPicture() { Job(nameof(AppJobScenarios.MoChatFriendProfileAndPicture)); }
		[Fact] public void MoChatEditPersonalInfoAndPicture() { Job(nameof(AppJobScenarios.MoChatEditPersonalInfoAndPicture)); }
	}

	public partial class AppJobScenarios
	{
		private static MoChatComponent MoChat { get { return MoChatComponent.INST; } }
		private MoChatService MoChatServer { get { return (MoChatService)fApp.Server.Services[Stubs.Server.MessageType.MOCHAT]; } }

		// bob online with exactly the given friends (approved), his list synced as the Refresh command does it.
		private void Friends(params string[] friends)
		{
			ChatOnline();
			MoChatServer.Friends.Change(rows =>
			{
				rows.RemoveAll(x => x[0] == "bob" + Postfix || x[1] == "bob" + Postfix);
				foreach (string f in friends) rows.Add(new[] { "bob" + Postfix, f + Postfix, "1" });
			});
			System.Collections.ArrayList before = Pending(MoChat);
			Ui(() => ((IChatRequestProcessor)MoChat).RefreshContact(MoChat.MoChatAccnt));
			// the refresh answered (its box shown, closed below), for bob: "me" may still be the user logged in before
			Sure(() => MoChat.MyContact != null && MoChat.MyContact.AccntName == "bob" + Postfix && MoChat.MoChatContactColl.Count == friends.Length
				&& Array.TrueForAll(friends, f => MoChat.MoChatDataManager.HasContact(f + Postfix))
				&& Pending(MoChat).Cast<object>().All(before.Contains), "friends synced");
			CloseOverlays();
		}

		private static MoContact Friend(string user) { return MoChat.MoChatDataManager.GetContact(user + Postfix); }

		private static byte[] Jpeg(int width, int height)
		{
			using (Bitmap b = new Bitmap(width, height))
			{
				using (Graphics g = Graphics.FromImage(b)) g.Clear(Color.SteelBlue);
				MemoryStream m = new MemoryStream();
				b.Save(m, ImageFormat.Jpeg);
				return m.ToArray();
			}
		}

		private static MoChatPacket MoChatOf(Peer peer, MoAction action)
		{
			return peer.Next(WireType.MOCHAT, MoChatPacket.FromByte, p => p.Action == action);
		}

		// The peer's own friend list: [version, self, friends...].
		private static MoChatPacket PeerFriends(Peer peer)
		{
			peer.Send(WireType.MOCHAT, new MoChatPacket(MoAction.GET_MY_FRIEND, 0));
			return MoChatOf(peer, MoAction.GET_MY_FRIEND);
		}

		public void MoChatSyncFriends()
		{
			Friends("dave");
			Assert.Equal("bob" + Postfix, MoChat.MyContact.AccntName);
			Assert.Equal(ApproveStatus.APPROVED, Friend("dave").ApprStatus);
			// the last friend deleted elsewhere goes at the next sync, and "me" stays
			Friends();
			Assert.Null(Friend("dave"));
		}

		public void MoChatAddFriendApprovedByOther()
		{
			Friends();
			using (Peer erin = new Peer(fApp, "erin"))
			{
				Ui(() => ((IChatRequestProcessor)MoChat).OpenAddContactEditorView(MoChat.MoChatAccnt));
				AddMoFriendEditorView editor = Top<AddMoFriendEditorView>();
				SetText(editor, "fFriendNameBox", "erin");
				Call(editor, "OnConfirmed");
				Press(Box("MOCNTC_ADD"), "OK");
				MoContact asking = (MoContact)MoChatOf(erin, MoAction.NEW_FRIEND_REQ).Content[0];
				Assert.Equal("bob" + Postfix, asking.AccntName);
				Assert.Equal(ApproveStatus.TO_BE_APPROVED, asking.ApprStatus);
				Sure(() => Friend("erin") != null && Friend("erin").ApprStatus == ApproveStatus.WAITING_APPROVAL, "waiting");

				erin.Send(WireType.MOCHAT, new MoChatPacket(MoAction.APPROVE_FRIEND, asking));
				Sure(() => Friend("erin").ApprStatus == ApproveStatus.APPROVED && Friend("erin").UirID > 0, "approved");
				Assert.Equal(MoChatService.APPROVED, MoChatServer.Status("erin" + Postfix, "bob" + Postfix));
			}
		}

		public void MoChatDeleteFriend()
		{
			Friends("erin", "dave");
			using (Peer erin = new Peer(fApp, "erin"))
			{
				// erin's client coming online is pushed to her friends
				PeerFriends(erin);
				Sure(() => Friend("erin").Presence == ContactPresence.ONLINE, "erin online");
				Ui(() => ((IChatRequestProcessor)MoChat).RequestDelContacts(MoChat.MoChatAccnt, new ChatContact[] { Friend("erin").ChatCnctAdapter }));
				Assert.Null(Friend("erin"));
				Assert.Equal(MoChat.MyContact.UirID, MoChatOf(erin, MoAction.DEL_FRIEND).Content[0]);
				Assert.Null(MoChatServer.Status("bob" + Postfix, "erin" + Postfix));
				// deleted in Contact's Friends: he goes from the list once the server has dropped him
				Ui(() => Contacts.OpenMoChatContactListView());
				Tap(Top<ContactListView>(), e => e == Friend("dave").CnctItemAdapter);
				Command(Top<ContactDetailView>(), "fCmdDelete");
				Sure(() => Friend("dave") == null, "dave deleted");
			}
		}

		public void MoChatChatWithSnapshotAndFile()
		{
			using (Peer dave = new Peer(fApp, "dave"))
			{
				Friends("dave");
				Assert.True(Friend("dave").ChatCnctAdapter.IsOnline);
				Ui(() => MoChat.RequestChat(Friend("dave").CnctItemAdapter));
				ChatSessionView view = Top<ChatSessionView>();
				ChatSession session = (ChatSession)Get(view, "fSession");
				Type(view, "hi dave");
				MoChatPacket got = MoChatOf(dave, MoAction.SEND_MSG);
				Assert.Equal(MoChat.MyContact.UirID, got.Content[0]);
				Assert.Equal(ChatMsgType.TEXT, got.Content[2]);
				Assert.Equal("hi dave", got.Content[3]);

				byte[] snapshot = Jpeg(160, 120);
				Ui(() => Chat.RequestSendSnapshot(session, snapshot));
				Assert.Equal(snapshot, MoChatOf(dave, MoAction.SEND_MSG).Content[3]);
				// F1 in the input opens the menu, whose Send file opens the Files picker; its pick of a file on the server is sent
				Key(Get(view, "InputBox"), Keys.F1);
				object menu = Get(SmartRenderer.INST, "Menu");
				Assert.True(((ISmartMenu)menu).MenuItemVisible);
				int sendFile = ((System.Collections.ArrayList)Get(menu, "fMenuCmds")).IndexOf(Get(view, "fCmdSendFile"));
				Assert.InRange(sendFile, 0, 8);
				Key(SmartRenderer.INST, Keys.D1 + sendFile);
				BaseFileListView picker = Top<BaseFileListView>();
				FileSelectedHandler picked = (FileSelectedHandler)Get(picker, "fFileSelectedHandler");
				Ui(() => picked("f7", "notes.txt", 12, FileSelectedType.REMOTE));
				Assert.Equal("f7|notes.txt|12", MoChatOf(dave, MoAction.SEND_MSG).Content[3]);
				Assert.Equal(4, session.NumOfEntries);

				MoContact bob = (MoContact)PeerFriends(dave).Content[2];
				dave.Send(WireType.MOCHAT, new MoChatPacket(MoAction.SEND_MSG, bob, bob, ChatMsgType.TEXT, "hello bob"));
				Sure(() => session.NumOfEntries == 5, "answer");
				Assert.Equal("> hello bob", session.GetDocSection()[4].Content);
				Ui(() => Chat.CloseAllSession());
			}
		}

		public void MoChatSearchFriends()
		{
			Friends();
			MoChatServer.Profile("dave" + Postfix);
			MoChatServer.Profiles.Change(rows => rows.Find(x => x[1] == "dave" + Postfix)[2] = "Davey");
			Ui(() => MoChat.OpenSearchFriendView());
			SearchFriendView search = Top<SearchFriendView>();
			SetText(search, "fTxtBoxNickname", "davey");
			Call(search, "OnConfirmed");
			Top<SearchResultView>();
			Assert.Equal(1, MoChat.MoChatSearchResultColl.Count);
			MoContact found = (MoContact)new System.Collections.ArrayList(MoChat.MoChatSearchResultColl)[0];
			Assert.Equal("dave" + Postfix, found.AccntName);
			Assert.Equal(ApproveStatus.TO_BE_APPROVED, found.ApprStatus);

			Ui(() => MoChat.OpenSearchFriendView());
			Top<SearchFriendView>();
			SetText(search, "fTxtBoxNickname", "nobody");
			Call(search, "OnConfirmed");
			Box("THERE_ARE_NO_RESULTS_FOUND");
		}

		public void MoChatFriendProfileAndPicture()
		{
			using (Peer dave = new Peer(fApp, "dave"))
			{
				Friends("dave");
				MoContact self = (MoContact)PeerFriends(dave).Content[1], d = Friend("dave");
				// a friend's picture, and his next one, are pushed to the list and fetched from the portrait
				foreach (Size size in new[] { new Size(480, 360), new Size(480, 240) })
				{
					dave.Send(WireType.MOCHAT, new MoChatPacket(MoAction.UPLOAD_PICTURE, self, Jpeg(size.Width, size.Height)));
					Assert.Equal((byte)UploadPictureStatus.SUCCESS, MoChatOf(dave, MoAction.UPLOAD_PICTURE).Content[0]);
					Sure(() => d.HasPicture && d.Portrait == null, "picture pushed");
					Ui(() => MoChat.OpenContactDetailViewForMoComp(d.CnctItemAdapter));
					Tap(Top<ContactDetailView>(), e => e is PortraitEntry);
					Sure(() => d.Portrait != null, "portrait");
				}
				Assert.Equal(new Size(240, 120), d.Portrait.Size);
			}
		}

		public void MoChatEditPersonalInfoAndPicture()
		{
			Friends();
			Ui(() => MoChat.OpenPersonalInfoEditor());
			PersonalInfoEditorView editor = Top<PersonalInfoEditorView>();
			// a field still in view takes the focus where it stands, after the view scrolled down to the picture
			Control phone = Ui(() => (Control)Get(Get(editor, "fTxtBoxPhone"), "NativeControl")), picture = Ui(() => (Control)Get(Get(editor, "fImgButtonMyPict"), "NativeControl"));
			Ui(() => picture.Focus());
			int scrolled = Ui(() => phone.Parent.Top);
			Assert.True(scrolled < 0);
			Ui(() => phone.Focus());
			Assert.Equal(scrolled, Ui(() => phone.Parent.Top));
			SetText(editor, "fTxtBoxNick", "Bobby");
			SetText(editor, "fTxtBoxName", "Bob Example");
			Call(editor, "OnConfirmed");
			Sure(() => MoChatServer.Profile("bob" + Postfix)[2] == "Bobby" && MoChatServer.Profile("bob" + Postfix)[3] == "Bob Example", "profile saved");
			// what the camera dialog's picture is handed to
			Ui(() => MoChat.RequestUploadPicture(Jpeg(160, 120), null));
			Sure(() => File.Exists(Path.Combine(fApp.Dir, "server", "mochat", "pictures", MoChat.MyContact.UirID + ".jpg")), "picture saved");
		}
	}
}
