// The Chat jobs from the start, against the stand-in server's CHAT service; a second client connection (Peer)
// is the other user.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Forms;
using Brinora.Telvonex.Component;
using Brinora.Telvonex.Component.Chat;
using Brinora.Telvonex.Net;
using Brinora.Telvonex.Net.MoNet;
using Brinora.Telvonex.Smartui;
using Brinora.Telvonex.Stubs.Server;
using Xunit;
using static Brinora.Telvonex.Tests.AppFixture;
using ChatComponent = Brinora.Telvonex.Component.Chat.Component;
using ChatAction = Brinora.Telvonex.Component.Chat.Action;
using ChatLogin = Brinora.Telvonex.Component.Chat.LoginResult;
using WireType = Brinora.Telvonex.Net.MoNet.MessageType;

namespace Brinora.Telvonex.Tests
{
	public partial class AppJobTests
	{
		[Fact] public void ChatSeeAccounts() { Job(nameof(AppJobScenarios.ChatSeeAccounts)); }
		[Fact] public void ChatAddEditDeleteAccount() { Job(nameof(AppJobScenarios.ChatAddEditDeleteAccount)); }
		[Fact] public void ChatSignInAndOut() { Job(nameof(AppJobScenarios.ChatSignInAndOut)); }
		[Fact] public void ChatVerificationCode() { Job(nameof(AppJobScenarios.ChatVerificationCode)); }
		[Fact] public void ChatContactListAddDelete() { Job(nameof(AppJobScenarios.ChatContactListAddDelete)); }
		[Fact] public void ChatWithContactNoticeAndListAll() { Job(nameof(AppJobScenarios.ChatWithContactNoticeAndListAll)); }
	}

	public partial class AppJobScenarios
	{
		private static ChatComponent Chat { get { return (ChatComponent)App.ComponentManager.GetComponent("CHAT"); } }
		private static ChatDataManager ChatData { get { return (ChatDataManager)Get(Chat, "fDataManager"); } }
		private ChatService ChatServer { get { return (ChatService)fApp.Server.Services[Stubs.Server.MessageType.CHAT]; } }

		private void ChatOnline()
		{
			Online("bob");
			Sure(() => Chat.CanOpen, "chat loaded");
		}

		// An account of the stand-in network; registered for bob and fetched by the app when mine.
		private ChatAccount NetAccount(string id, string contacts, string vcode = "0", bool mine = true)
		{
			ChatServer.Network.Change(r => r.Add(new[] { "MSN", id, "pw", vcode, contacts }));
			if (!mine) return null;
			ChatServer.Registered.Change(r => r.Add(new[] { "bob" + Postfix, "MSN", id, "pw" }));
			Ui(() => Chat.RequestGetMyAccnts(true));
			Sure(() => Account(id) != null, "account " + id);
			return Account(id);
		}

		private static ChatAccount Account(string id) { return ChatData.GetAccnt(ChatAccount.GenKey(AccountType.MSN, id)); }

		private static ChatContact Contact(ChatAccount a, string id)
		{
			return ChatData.GetContact(new ChatContact(AccountType.MSN, id, a.Key).Key);
		}

		private bool SignedIn(string id)
		{
			IDictionary signed = (IDictionary)Get(ChatServer, "fSignedIn");
			lock (signed) return signed.Contains("MSN\t" + id);
		}

		public void ChatSeeAccounts()
		{
			ChatOnline();
			ChatServer.Registered.Change(r => r.Add(new[] { "bob" + Postfix, "MSN", "see@msn.example", "pw" }));
			Ui(() => Chat.OpenMainView());
			ChatAccntListView view = Top<ChatAccntListView>();
			Call(view, "OnRefreshFired");
			Sure(() => Ui(() => view.NumOfItems) == ChatData.Accounts.Count + 1 && Account("see@msn.example") != null, "listed");
		}

		public void ChatAddEditDeleteAccount()
		{
			ChatOnline();
			NetAccount("add@msn.example", "", "0", false);
			Ui(() => Chat.OpenAccntEditorView());
			ChatAccntEditorView editor = Top<ChatAccntEditorView>();
			SetText(editor, "fIDBox", "add@msn.example");
			SetText(editor, "fPwdBox", "wrong");
			Call(editor, "OnConfirmed");
			Press(Box("CHAT_PWD_INVALID"), "OK");
			Assert.Null(Account("add@msn.example"));
			SetText(editor, "fPwdBox", "pw");
			Call(editor, "OnConfirmed");
			Sure(() => Account("add@msn.example") != null && Ui(() => Canvas) != editor, "added");

			// edit: the network's password changed, the account gets the new one
			ChatServer.Network.Change(r => r.Find(x => x[1] == "add@msn.example")[2] = "pw2");
			ChatAccount a = Account("add@msn.example");
			Ui(() => Chat.OpenAccntEditorView(a));
			Top<ChatAccntEditorView>();
			SetText(editor, "fPwdBox", "pw2");
			Call(editor, "OnConfirmed");
			Sure(() => ChatServer.Registered.Find(x => x[2] == "add@msn.example")[3] == "pw2", "edited");

			Ui(() => Chat.RequestDelAccnts(new[] { a }));
			Assert.Null(Account("add@msn.example"));
			Sure(() => ChatServer.Registered.Find(x => x[2] == "add@msn.example") == null, "deleted");
		}

		public void ChatSignInAndOut()
		{
			ChatOnline();
			ChatAccount a = NetAccount("in@msn.example", "");
			Ui(() => Chat.RequestLogin(a));
			Sure(() => a.IsOnline && SignedIn("in@msn.example"), "signed in");
			Ui(() => Chat.RequestLogout(a));
			Assert.True(a.IsOffline);
			Sure(() => !SignedIn("in@msn.example"), "signed out");
		}

		public void ChatVerificationCode()
		{
			ChatOnline();
			ChatAccount a = NetAccount("code@msn.example", "", "1");
			// opening an offline account with no contacts signs it in, and this one asks for a code
			Ui(() => Chat.OpenContactListView(a));
			ChatVerificationCodeView view = Top<ChatVerificationCodeView>();
			IDictionary codes = (IDictionary)Get(ChatServer, "fCodes");
			Sure(() => Ui(() => ((SmartPictureBox)Get(view, "fCodeImage")).Image) != null, "code image");
			string code;
			lock (codes) code = (string)codes["MSN\tcode@msn.example"];
			SetText(view, "fCodeBox", code);
			Call(view, "OnConfirmed");
			Sure(() => a.IsOnline && SignedIn("code@msn.example"), "signed in with the code");
		}

		public void ChatContactListAddDelete()
		{
			ChatOnline();
			ChatAccount a = NetAccount("list@msn.example", "old@msn.example");
			Ui(() => Chat.OpenContactListView(a));
			Top<ChatContactListView>();
			Sure(() => a.IsOnline, "signed in");
			Ui(() => Chat.RequestGetOfflineContact(a));
			Sure(() => Contact(a, "old@msn.example") != null, "offline contact listed");

			Ui(() => Chat.OpenAddContactEditorView(a));
			AddChatContactEditorView editor = Top<AddChatContactEditorView>();
			SetText(editor, "fIDBox", "old@msn.example");
			Call(editor, "OnConfirmed");
			Press(Box("CONTACT_EXISTS"), "OK");
			SetText(editor, "fIDBox", "new@msn.example");
			Call(editor, "OnConfirmed");
			Sure(() => Contact(a, "new@msn.example") != null, "added here");
			Sure(() => ChatServer.Network.Find(x => x[1] == "list@msn.example")[4] == "old@msn.example,new@msn.example", "added there");

			ChatContact c = Contact(a, "old@msn.example");
			Ui(() => Chat.RequestDelContacts(a, new[] { c }));
			Assert.Null(Contact(a, "old@msn.example"));
			Sure(() => ChatServer.Network.Find(x => x[1] == "list@msn.example")[4] == "new@msn.example", "deleted there");
		}

		public void ChatWithContactNoticeAndListAll()
		{
			ChatOnline();
			ChatAccount a = NetAccount("me@msn.example", "pal@msn.example");
			NetAccount("pal@msn.example", "me@msn.example", "0", false);
			ChatServer.Registered.Change(r => r.Add(new[] { "dave" + Postfix, "MSN", "pal@msn.example", "pw" }));
			Ui(() => Chat.RequestLogin(a));
			Sure(() => a.IsOnline, "signed in");
			Ui(() => Chat.RequestGetOfflineContact(a));
			Sure(() => Contact(a, "pal@msn.example") != null, "pal listed");
			// a message to a contact nobody has signed in waits in the data folder
			ChatSession waiting = new ChatSession(a, Contact(a, "pal@msn.example"));
			Ui(() => Chat.SendChatMsg(waiting, Component.MoChat.ChatMsgType.TEXT, "are you there"));
			Sure(() => ChatServer.Undelivered.Find(x => x[2] == "pal@msn.example") != null, "kept");
			waiting.Close();
			using (Peer pal = new Peer(fApp, "dave"))
			{
				ChatAccount palAccnt = new ChatAccount(AccountType.MSN, "pal@msn.example");
				pal.Send(WireType.CHAT, new ChatPacket(ChatAction.LOGIN, palAccnt));
				Assert.Equal(ChatLogin.SUCCEED, pal.Chat(ChatAction.LOGIN).Content[1]);
				Assert.Equal("are you there", pal.Chat(ChatAction.CHAT).Content[2]);
				Assert.Null(ChatServer.Undelivered.Find(x => x[2] == "pal@msn.example"));
				// the pal's sign-in shows as an online contact
				Sure(() => Contact(a, "pal@msn.example") != null && Contact(a, "pal@msn.example").IsOnline, "pal online");

				ChatContact c = Contact(a, "pal@msn.example");
				Ui(() => Chat.OpenSession(a, c));
				ChatSessionView view = Top<ChatSessionView>();
				ChatSession session = (ChatSession)Get(view, "fSession");
				Assert.Equal(SessionStatus.ONLINE, session.Status);
				Type(view, "");
				Assert.Equal(0, session.NumOfEntries);
				Type(view, "hello :)");
				ChatPacket got = pal.Chat(ChatAction.CHAT);
				Assert.Equal("hello :)", got.Content[2]);
				Assert.Equal("me@msn.example", ((ChatContact)got.Content[0]).ID);
				SmartDocSection sent = session.GetDocSection()[0];
				ISmartDocLineTag[] tags = ChatSessionView.SmileyMgr.DetectTags(sent.Content.ToCharArray(), 0, sent.Content.Length - 1);
				Assert.Equal(new[] { 8, 9 }, new[] { tags[0].StartIdx, tags[0].EndIdx });

				// an answer while the home screen is on top: attention, the indicator, the session first in the preview
				Ui(() => SmartRenderer.INST.SwitchToHome());
				Top<ComponentMainView>();
				pal.Send(WireType.CHAT, new ChatPacket(ChatAction.CHAT, palAccnt, new ChatContact(AccountType.MSN, "me@msn.example", ""), "hi"));
				Sure(() => Chat.Status == ComponentStatus.ATTENTION && session.HasUnreadMsg, "attention");
				Assert.True(Chat.ShowIndicator);
				Assert.Equal("> hi", session.GetDocSection()[1].Content);
				ComponentPreviewEntryList preview = new ComponentPreviewEntryList(4);
				Chat.PopulatePreview(preview);
				Assert.Same(session, preview[0]);
				Assert.Equal("[" + S("SHOW_ALL") + "]", preview[preview.Count - 1].AdditionalInfoText);

				Ui(() => Chat.OpenViewForEntry(preview[preview.Count - 1]));
				ChatSessionListView all = Top<ChatSessionListView>();
				Assert.Equal(1, Ui(() => all.NumOfItems));
				Ui(() => Chat.OnIndicatorNoticed());
				Assert.Same(view, Top<ChatSessionView>());
				Sure(() => !session.HasUnreadMsg, "read");
				Ui(() => Chat.CloseAllSession());
			}
		}

		// Types a line into the chat input and presses Enter.
		private static void Type(ChatSessionView view, string text)
		{
			object box = Get(view, "InputBox");
			Ui(() =>
			{
				((Control)Get(box, "NativeControl")).Text = text;
				view.GetType().GetMethod("OnInputBoxKeyDown", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(view, new object[] { box, new KeyEventArgs(Keys.Return) });
			});
		}

		// Presses a key on a control (a widget: its native one) as the window system delivers it to the focused one.
		private static void Key(object control, Keys key)
		{
			Control c = control as Control ?? (Control)Get(control, "NativeControl");
			MethodInfo wndProc = typeof(Control).GetMethod("WndProc", BindingFlags.Instance | BindingFlags.NonPublic);
			Ui(() => { foreach (int msg in new[] { 0x0100, 0x0101 }) wndProc.Invoke(c, new object[] { Message.Create(c.Handle, msg, (IntPtr)(int)key, IntPtr.Zero) }); });
		}
	}

	// The second user: a client connection of its own, speaking CHAT and MOCHAT through the app's packet classes.
	class Peer : IPacketProcessor, IDisposable
	{
		private readonly ICommunicator fComm = CommunicatorFactory.CreateCommunicator();
		private readonly BlockingCollection<IPacket> fIn = new BlockingCollection<IPacket>();
		private int fSent;

		public Peer(AppFixture app, string user)
		{
			fComm.StartWorkerThread();
			Assert.True(fComm.Connect("127.0.0.1", app.Server.TcpPort, false));
			fComm.RegisterProcessor(this);
			Assert.Equal(AuthenticateResult.SUCCEEDED, fComm.Authenticate(fComm.GenPasskey(user + Postfix, "secret")));
		}

		public Protocal Protocal { get { return Protocal.MoNet; } }

		public RouteInfo[] GetPacketsRouteInfo()
		{
			return new RouteInfo[] { new MoRouteInfo(WireType.CHAT), new MoRouteInfo(WireType.MOCHAT) };
		}

		public void Process(IPacket packet) { fIn.Add(packet); }

		public void Send(WireType type, IDataPacket body)
		{
			fComm.Send(new MoPacket(type, 0u, "peer" + ++fSent, body.ToByte(), DeviceType.MOBILE));
		}

		public ChatPacket Chat(ChatAction action)
		{
			return Next(WireType.CHAT, ChatPacket.FromByte, p => p.Action == action);
		}

		// The next packet of the type that decodes to one that matches, within 20 s; others are skipped.
		public T Next<T>(WireType type, Func<byte[], T> decode, Func<T, bool> match)
		{
			for (IPacket p; fIn.TryTake(out p, 20000); )
			{
				if (((MoRouteInfo)p.RouteInfo).MsgType != type) continue;
				T t = decode(p.Payload);
				if (match(t)) return t;
			}
			throw new TimeoutException("no " + type + " packet");
		}

		public void Dispose() { fComm.Dispose(); }
	}
}
