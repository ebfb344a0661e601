// The Email jobs from the start, through the Email component that Program.Main creates, against the stand-in
// server's mailboxes (<data>/mail) and file store.
using System;
using System.Collections;
using System.IO;
using System.Linq;
using Brinora.Telvonex.Component;
using Brinora.Telvonex.Component.Contact;
using Brinora.Telvonex.Component.Email;
using Brinora.Telvonex.Core;
using Brinora.Telvonex.Smartui;
using MimeKit;
using Xunit;
using static Brinora.Telvonex.Tests.AppFixture;
using EmailComponent = Brinora.Telvonex.Component.Email.Component;
using Mail = Brinora.Telvonex.Component.Email.Email;

namespace Brinora.Telvonex.Tests
{
	public class EmailJobTests
	{
		private static void Job(string name) { FilesJobTests.Job(typeof(EmailJobScenarios), name); }

		[Fact] public void AddEditDeleteAccounts() { Job(nameof(EmailJobScenarios.AddEditDeleteAccounts)); }
		[Fact] public void StartServiceSyncsAccounts() { Job(nameof(EmailJobScenarios.StartServiceSyncsAccounts)); }
		[Fact] public void PushedMailCountedAndIndicated() { Job(nameof(EmailJobScenarios.PushedMailCountedAndIndicated)); }
		[Fact] public void GetNewMailAndListIt() { Job(nameof(EmailJobScenarios.GetNewMailAndListIt)); }
		[Fact] public void ReadLongMailAndShowMore() { Job(nameof(EmailJobScenarios.ReadLongMailAndShowMore)); }
		[Fact] public void ComposeAndSendAndBadAddress() { Job(nameof(EmailJobScenarios.ComposeAndSendAndBadAddress)); }
		[Fact] public void ReplyReplyAllForward() { Job(nameof(EmailJobScenarios.ReplyReplyAllForward)); }
		[Fact] public void DraftSentLater() { Job(nameof(EmailJobScenarios.DraftSentLater)); }
		[Fact] public void ResendAfterGoingOnline() { Job(nameof(EmailJobScenarios.ResendAfterGoingOnline)); }
		[Fact] public void DeleteMail() { Job(nameof(EmailJobScenarios.DeleteMail)); }
		[Fact] public void AttachLocalAndStoredFilesThenOpenAttachments() { Job(nameof(EmailJobScenarios.AttachLocalAndStoredFilesThenOpenAttachments)); }
		[Fact] public void SaveSenderAsContact() { Job(nameof(EmailJobScenarios.SaveSenderAsContact)); }
		[Fact] public void ComposeForAContactOfAnotherComponent() { Job(nameof(EmailJobScenarios.ComposeForAContactOfAnotherComponent)); }
		[Fact] public void SendRemoteFileByEmail() { Job(nameof(EmailJobScenarios.SendRemoteFileByEmail)); }
		[Fact] public void SettingsReadBackAndPurge() { Job(nameof(EmailJobScenarios.SettingsReadBackAndPurge)); }
	}

	public class EmailJobScenarios : FilesJobScenarios
	{
		private const string BOB = "bob@mail.example", DAVE = "dave@mail.example";
		private readonly EmailComponent fEmail;
		private readonly string fMail;

		public EmailJobScenarios(AppFixture app) : base(app)
		{
			fEmail = (EmailComponent)MoApp.INST.ComponentManager.GetComponent("EMAIL");
			fMail = Path.Combine(app.Dir, "server", "mail");
			Mailbox(BOB, "mailpw", "pop.mail.example");
			Mailbox(DAVE, "davepw", "imap.mail.example");
			// no contacts on the phone (other jobs add some): a new mail opens in the editor, not at the contact picker first
			Component.Contact.Component contacts = (Component.Contact.Component)MoApp.INST.ComponentManager.GetComponent("CONTACT");
			ContactItem[] all;
			lock (contacts.LocalContacts.SyncRoot) all = contacts.LocalContacts.Cast<ContactItem>().ToArray();
			Ui(() => contacts.RemoveContacts(all));
		}

		private void Mailbox(string address, string password, string host)
		{
			Directory.CreateDirectory(Path.Combine(fMail, address, "inbox"));
			File.WriteAllText(Path.Combine(fMail, address, "account.txt"), "password=" + password + "\ntype=POP3\nhost=" + host + "\n");
		}

		private object Manager { get { return Get(fEmail, "fManager"); } }
		private Mail[] Mails { get { lock (Get(Manager, "fEmails")) return ((ICollection)Get(Manager, "fEmails")).Cast<Mail>().ToArray(); } }
		private string[] AccountAddrs { get { return fEmail.Accounts.Cast<EmailAccount>().Select(a => a.EmailAddr).ToArray(); } }

		// bob's account on the server, synchronised to the phone
		private void WithAccount()
		{
			File.WriteAllText(Path.Combine(fMail, "users", "bob" + Postfix + ".txt"), BOB + "\tPOP3\tpop.mail.example\t" + BOB + "\tmailpw\t0\n");
			Do("StartMailService");
			Sure(() => AccountAddrs.SequenceEqual(new[] { BOB }), "account synchronised");
		}

		private string Drop(string subject, string body, string attachment = null)
		{
			MimeMessage msg = new MimeMessage { Subject = subject, Date = DateTimeOffset.Now };
			msg.From.Add(new MailboxAddress("Erin", "erin@other.example"));
			msg.To.Add(new MailboxAddress("", BOB));
			msg.Cc.Add(new MailboxAddress("", "frank@other.example"));
			BodyBuilder b = new BodyBuilder { TextBody = body };
			if (attachment != null) b.Attachments.Add(attachment, System.Text.Encoding.ASCII.GetBytes("data of " + attachment));
			msg.Body = b.ToMessageBody();
			string name = Guid.NewGuid().ToString("N") + ".eml";
			msg.WriteTo(Path.Combine(fMail, BOB, "inbox", name));
			return BOB + "/" + name;
		}

		private Mail Received(string id)
		{
			Mail mail = null;
			Sure(() => (mail = Mails.FirstOrDefault(m => m.MailID == id)) != null, "received " + id);
			return mail;
		}

		private static void BoxKey(string key)
		{
			Sure(() => (OverlayText ?? "").StartsWith(S(key)), "box " + key);
			CloseOverlays();
		}

		private EmailEditorView Editor()
		{
			EmailEditorView editor = Top<EmailEditorView>();
			// the mail to edit goes into the fields at the next paint
			Filled(editor);
			return editor;
		}

		// A canvas takes what it shows at its next paint.
		private static void Filled(SmartCanvas view)
		{
			Ui(() => view.Invalidate());
			Sure(() => !(bool)Get(view, "fHasOutstandingUpdate"), "filled " + view.GetType().Name);
		}

		public void AddEditDeleteAccounts()
		{
			File.Delete(Path.Combine(fMail, "users", "bob" + Postfix + ".txt"));
			Do("StartMailService");
			Sure(() => AccountAddrs.Length == 0, "no accounts");
			Call(fEmail, "OpenNewAccntEditView");
			EmailAccountEditorView editor = Top<EmailAccountEditorView>();
			Filled(editor);
			SetText(editor, "fTextBoxMailAddr", BOB);
			SetText(editor, "fTextBoxPwd", "wrong");
			Command(editor, "ADD");
			BoxKey("LOGIN_FAILED");
			// an address with no mailbox: the settings can't be detected, the full form comes, the server is not found
			SetText(editor, "fTextBoxMailAddr", "x@nowhere.example");
			Command(editor, "ADD");
			BoxKey("PROMPT_CANNOT_DETECT_EMAIL_SETTINGS");
			Assert.True(Ui(() => ((SmartLabel)Get(editor, "fLabelStatus")).Visible));
			SetText(editor, "fTextBoxUserName", "x");
			SetText(editor, "fTextBoxServerAddr", "pop.nowhere.example");
			Command(editor, "ADD");
			BoxKey("EMAIL_SERVER_NOT_REACHABLE");
			// the full form for bob's mailbox
			SetText(editor, "fTextBoxMailAddr", BOB);
			SetText(editor, "fTextBoxUserName", "bob");
			SetText(editor, "fTextBoxPwd", "mailpw");
			SetText(editor, "fTextBoxServerAddr", "pop.mail.example");
			Ui(() => ((SmartComboBox)Get(editor, "fComboBoxServerType")).SelectedIdx = 0);
			Command(editor, "ADD");
			BoxKey("EMAIL_ACCOUNT_ADDED");
			Assert.Equal(new[] { BOB }, AccountAddrs);
			Assert.Contains(BOB + "\tPOP3\tpop.mail.example\tbob\tmailpw\t0", File.ReadAllText(Path.Combine(fMail, "users", "bob" + Postfix + ".txt")));
			// a second account is refused to a normal user
			Call(fEmail, "OpenNewAccntEditView");
			editor = Top<EmailAccountEditorView>();
			Filled(editor);
			SetText(editor, "fTextBoxMailAddr", DAVE);
			SetText(editor, "fTextBoxPwd", "davepw");
			Command(editor, "ADD");
			BoxKey("ONLY_ONE_EMAIL_ACCOUNT");
			// edit: a wrong password is reported as the account's status
			EmailAccount account = fEmail.Accounts.Cast<EmailAccount>().Single();
			Do("OpenAccntEditView", account);
			editor = Top<EmailAccountEditorView>();
			Filled(editor);
			SetText(editor, "fTextBoxPwd", "changed");
			Command(editor, "UPDATE");
			Sure(() => fEmail.Accounts.Cast<EmailAccount>().Single().Status == AccountStatus.LOGIN_FAIL, "login failure stored");
			CloseOverlays();
			// delete
			Do("SendDeleteAccounts", new ArrayList(fEmail.Accounts));
			Assert.Empty(AccountAddrs);
			Sure(() => File.ReadAllText(Path.Combine(fMail, "users", "bob" + Postfix + ".txt")).Trim() == "", "deleted on the server");
		}

		public void StartServiceSyncsAccounts()
		{
			WithAccount();
			// an account the server no longer has goes at the next start of the service
			File.WriteAllText(Path.Combine(fMail, "users", "bob" + Postfix + ".txt"), "");
			Do("StartMailService");
			Sure(() => AccountAddrs.Length == 0, "account removed");
		}

		public void PushedMailCountedAndIndicated()
		{
			WithAccount();
			Ui(() => MoApp.INST.ComponentManager.AcitveComponent = null);
			string id = Drop("Hello", "Pushed body");
			Mail mail = Received(id);
			Assert.True(mail.IsUnread);
			Assert.Equal("Erin", mail.From.Name);
			Assert.Equal(new[] { "frank@other.example" }, mail.CCs.Cast<EmailContact>().Select(c => c.Address));
			// the status changes just after the mail is listed
			Sure(() => fEmail.Status == ComponentStatus.ATTENTION, "attention");
			Assert.True(fEmail.ShowIndicator);
			ComponentPreviewEntryList entries = new ComponentPreviewEntryList(5);
			Ui(() => fEmail.PopulatePreview(entries));
			int unread = Mails.Count(m => m.IsUnread);
			Assert.Equal(unread + " " + S(unread == 1 ? "UNREAD_EMAIL" : "UNREAD_EMAILS"), ((IComponentPreviewEntry)((IList)Get(entries, "fEntries"))[0]).LineTextAt(0));
			Assert.Contains(mail, ((IEnumerable)Get(entries, "fEntries")).Cast<object>());
		}

		public void GetNewMailAndListIt()
		{
			WithAccount();
			Ui(() => fEmail.OpenMainView());
			EmailListView list = Top<EmailListView>();
			// the watcher is slower than a command: the list's "Get new e-mails" fetches it at once
			string id = Drop("Listed", "body");
			Command(list, "GET_NEW_EMAILS");
			Received(id);
			Sure(() => Entries(list).OfType<Mail>().Any(m => m.MailID == id), "listed");
			Assert.Same(Mails.OrderByDescending(m => m.Date).First(), Entries(list)[0]);
		}

		public void ReadLongMailAndShowMore()
		{
			WithAccount();
			string body = string.Concat(Enumerable.Repeat("0123456789", 700));
			Mail mail = Received(Drop("Long", body));
			Assert.Equal(5000, mail.Body.Content.Length);
			Assert.True(mail.FullLeng >= 7000 && !mail.Completed);
			Do("OpenEmailContentView", mail);
			EmailContentView view = Top<EmailContentView>();
			Assert.False(mail.IsUnread);
			// the header's lines run to their newlines, and the mail opened again is laid out the same
			string[] shown = DocLines(view);
			Assert.Equal(S("TO") + ":  <" + BOB + ">", shown[1]);
			Do("OpenEmailContentView", mail);
			Assert.Equal(shown, DocLines(view));
			// read to its end, then another mail opens at its top
			SmartDocControl doc = (SmartDocControl)Get(view, "fDocCtrl");
			Ui(() => { doc.ScrollToBottom(); view.Invalidate(); });
			Sure(() => Ui(() => doc.TopUnitIdx) > 0, "read to its end");
			Do("OpenEmailContentView", Received(Drop("Short", "short body")));
			Assert.Equal(0, Ui(() => doc.TopUnitIdx));
			Do("OpenEmailContentView", mail);
			// after "more" the header lines stay, above the whole body shown once
			int header = Array.FindIndex(shown, l => l.Length > 0 && body.StartsWith(l));
			Command(view, "SHOW_MORE");
			Sure(() => mail.Completed, "whole body");
			Assert.Equal(body, mail.Body.Content.TrimEnd());
			Sure(() => { string[] now = DocLines(view); return now.Take(header).SequenceEqual(shown.Take(header)) && string.Concat(now.Skip(header)).TrimEnd() == body; }, "header and whole body");
		}

		// The text lines the view shows, as laid out at its last paint.
		private static string[] DocLines(SmartDocView view)
		{
			Filled(view);
			IList lines = (IList)Get(Get(view, "fDocCtrl"), "fDocViewLines");
			return Ui(() => lines.Cast<object>().Select(l => new string((char[])Get(l, "fText"), (int)Get(l, "fStart"), (int)Get(l, "fLen"))).ToArray());
		}

		private EmailEditorView Compose()
		{
			// with contacts on the phone, Compose first shows the contact picker; the editor is what follows it
			Component._Interfaces.IContactComponent contacts = (Component._Interfaces.IContactComponent)Get(fEmail, "fContactComponent");
			if (contacts == null || contacts.IsEmpty)
				Do("OpenComposeNewEmail");
			else
				Do("OpenEditEmailView", Do("CreateDraft"), true);
			return Editor();
		}

		public void ComposeAndSendAndBadAddress()
		{
			WithAccount();
			EmailEditorView editor = Compose();
			SetText(editor, "fTextBoxTO", "da#ve");
			SetText(editor, "fTextBoxSubject", "Hi Dave");
			Command(editor, "SEND");
			BoxKey("EMAIL_ACCOUNT_INVALID");
			SetText(editor, "fTextBoxTO", DAVE);
			SetText(editor, "fTextBoxBody", "Body for Dave");
			Mail mail = ToEdit(editor);
			Command(editor, "SEND");
			Sure(() => mail.Status == EmailStatus.DELIVERED, "delivered");
			MimeMessage got = Directory.GetFiles(Path.Combine(fMail, DAVE, "inbox")).Select(f => MimeMessage.Load(f)).Single(m => m.Subject == "Hi Dave");
			Assert.Equal("Hi Dave", got.Subject);
			Assert.Equal(BOB, got.From.Mailboxes.Single().Address);
			Assert.Equal("Body for Dave", got.TextBody.TrimEnd());
			Assert.True(File.Exists(Path.Combine(fMail, BOB, "sent", mail.MailID + ".eml")));
		}

		public void ReplyReplyAllForward()
		{
			WithAccount();
			Mail mail = Received(Drop("Topic", "Original text", "a.txt"));
			Do("OpenReplyEmail", mail);
			Mail reply = ToEdit(Editor());
			Assert.Equal(S("RE") + ": Topic", reply.Subject);
			Assert.Equal(new[] { "erin@other.example" }, reply.TOs.Cast<EmailContact>().Select(c => c.Address));
			Assert.Contains("Original text", reply.Body.Content);
			Do("OpenReplyAllEmail", mail);
			Assert.Equal(new[] { "erin@other.example", "frank@other.example" }, ToEdit(Editor()).TOs.Cast<EmailContact>().Select(c => c.Address));
			Do("OpenForwardEmail", mail);
			Mail forward = ToEdit(Editor());
			Assert.Equal(S("FW") + ": Topic", forward.Subject);
			Assert.Equal("a.txt", forward.GetAttachment(0).FileName);
			// the reply sent: the original is marked replied
			Do("OpenReplyEmail", mail);
			EmailEditorView editor = Editor();
			SetText(editor, "fTextBoxBody", "Thanks");
			Command(editor, "SEND");
			Sure(() => mail.Status == EmailStatus.REPLIED, "replied");
		}

		public void DraftSentLater()
		{
			WithAccount();
			EmailEditorView editor = Compose();
			SetText(editor, "fTextBoxTO", DAVE);
			SetText(editor, "fTextBoxSubject", "Draft");
			Mail draft = ToEdit(editor);
			Call(editor, "OnConfirmed");
			Assert.True(draft.IsDraft);
			Assert.Contains(draft, Mails);
			Do("SendEmail", draft);
			Sure(() => draft.Status == EmailStatus.DELIVERED, "draft delivered");
		}

		public void ResendAfterGoingOnline()
		{
			WithAccount();
			Mail mail = new Mail((EmailAccount)Do("GetAccnt", BOB));
			mail.AddTO(new EmailContact(DAVE, DAVE));
			mail.Subject = "Later";
			MoApp.INST.Logout();
			Sure(() => MoApp.INST.Communicator.IsOffline, "offline");
			Do("SendEmail", mail);
			BoxKey("EMAIL_SEND_NEXT_ONLINE");
			Assert.True(mail.ToBeDelivered);
			Fire("fCmdGoOnline");
			Sure(() => mail.Status == EmailStatus.DELIVERED, "resent when online");
			// a mail the server could not send is sent again by the list's Resend
			EmailEditorView editor = Compose();
			SetText(editor, "fTextBoxTO", DAVE);
			Call2(editor, "OnAttachmentSelected", "bob" + Postfix + "/docs/later.txt", "later.txt", 5, Component.Files.FileSelectedType.REMOTE);
			Mail failed = ToEdit(editor);
			Command(editor, "SEND");
			BoxKey("EMAIL_SEND_RETRIEVE_ATTACHMENT_ERR");
			Assert.True(failed.IsErroneous);
			Put("docs/later.txt", System.Text.Encoding.ASCII.GetBytes("later"));
			Ui(() => fEmail.OpenMainView());
			EmailListView list = Top<EmailListView>();
			int at = Array.IndexOf(Entries(list), failed);
			Ui(() => ((SmartListControl)Get(list, "fListCtrl")).SelectedItemIdx = at);
			Command(list, "RESEND");
			Sure(() => failed.Status == EmailStatus.DELIVERED, "resent after the error");
		}

		public void DeleteMail()
		{
			WithAccount();
			string id = Drop("Delete me", "x");
			Mail mail = Received(id);
			string file = Path.Combine(fMail, id);
			Do("RequestDeleteEmail", mail);
			Assert.DoesNotContain(mail, Mails);
			Sure(() => !File.Exists(file.Replace(BOB + "/", BOB + "/inbox/")), "deleted on the server");
		}

		public void AttachLocalAndStoredFilesThenOpenAttachments()
		{
			WithAccount();
			string local = Path.Combine(DeviceRoot, "My Documents", "photo.txt");
			File.WriteAllText(local, "local attachment");
			Put("docs/stored.txt", System.Text.Encoding.ASCII.GetBytes("stored"));
			EmailEditorView editor = Compose();
			SetText(editor, "fTextBoxTO", DAVE);
			Call2(editor, "OnAttachmentSelected", "bob" + Postfix + "/docs/stored.txt", "stored.txt", 6, Component.Files.FileSelectedType.REMOTE);
			Call2(editor, "OnAttachmentSelected", local, "photo.txt", 16, Component.Files.FileSelectedType.LOCAL);
			Sure(() => ToEdit(editor).Attachments.Count == 2, "uploaded and attached");
			Assert.Equal("local attachment", File.ReadAllText(Path.Combine(Store, ".mail", "photo.txt")));
			Mail mail = ToEdit(editor);
			Command(editor, "SEND");
			Sure(() => mail.Status == EmailStatus.DELIVERED, "delivered with attachments");
			MimeMessage got = MimeMessage.Load(Directory.GetFiles(Path.Combine(fMail, DAVE, "inbox")).OrderBy(File.GetLastWriteTimeUtc).Last());
			Assert.Equal(new[] { "stored.txt", "photo.txt" }, got.Attachments.Select(a => ((MimePart)a).FileName));
			// an incoming mail's attachment, opened through the Files virtual folder
			CloseOverlays();
			Mail incoming = Received(Drop("With file", "see file", "notes.txt"));
			Do("OpenEmailContentView", incoming);
			Command(Top<EmailContentView>(), "ATTACHMENTS");
			Component.Files.VirtualFolderListView folder = Top<Component.Files.VirtualFolderListView>();
			On(folder, "notes.txt", "OnOpenFired");
			string temp = Path.Combine(MoApp.INST.TempFolder.FullName, "notes.txt");
			Opened(temp);
			Sure(() => (Written(temp) ?? new byte[0]).SequenceEqual(System.Text.Encoding.ASCII.GetBytes("data of notes.txt")), "attachment opened");
		}

		// Calls a method of the object with these arguments, internal and private ones included.
		private static object Call2(object o, string method, params object[] args)
		{
			System.Reflection.MethodInfo m = o.GetType().GetMethods(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public)
				.Single(x => x.Name == method && x.GetParameters().Length == args.Length);
			return Ui(() => m.Invoke(o, args));
		}

		private object Do(string method, params object[] args) { return Call2(fEmail, method, args); }
		private static Mail ToEdit(EmailEditorView editor) { return (Mail)Get(editor, "EmailToEdit"); }

		public void SaveSenderAsContact()
		{
			WithAccount();
			Mail mail = Received(Drop("From a stranger", "hello"));
			Do("OpenEmailContentView", mail);
			Command(Top<EmailContentView>(), "SAVE_SENDER");
			Component.Contact.LocalContactEditorView editor = Top<Component.Contact.LocalContactEditorView>();
			Sure(() => Ui(() => ((SmartTextBox)Get(editor, "fEmailBox")).Text) == "erin@other.example", "sender's address in the contact editor");
		}

		public void ComposeForAContactOfAnotherComponent()
		{
			WithAccount();
			Ui(() => ((Component._Interfaces.IEmailComponent)fEmail).ComposeForContact("Dave", DAVE, "Hello", "Dear Dave"));
			Mail mail = ToEdit(Editor());
			Assert.Equal(new object[] { DAVE, "Hello", "Dear Dave", BOB }, new object[] { mail.GetTO(0).Address, mail.Subject, mail.Body.Content, mail.MailBox });
		}

		public void SendRemoteFileByEmail()
		{
			WithAccount();
			Put("mailme/report.txt", new byte[] { 1, 2, 3 });
			Component.Files.FileListView view = OpenMoSpace("mailme");
			On(view, "report.txt", "OnSendByEmailFired");
			// the draft goes to the editor, shown at once or after the contact picker when the phone has contacts
			EmailAttachment attachment = null;
			Sure(() => Get(fEmail, "fEmailEditorView") != null && ToEdit((EmailEditorView)Get(fEmail, "fEmailEditorView")).Attachments.Count == 1
				&& (attachment = ToEdit((EmailEditorView)Get(fEmail, "fEmailEditorView")).GetAttachment(0)).FileName == "report.txt", "draft with the file");
			Assert.Equal(new object[] { "bob" + Postfix + "/mailme/report.txt", "report.txt", 3 }, new object[] { attachment.FileID, attachment.FileName, attachment.FileSize });
		}

		public void SettingsReadBackAndPurge()
		{
			WithAccount();
			string tag = Guid.NewGuid().ToString("N");
			for (int i = 0; i < 12; i++) Drop(tag + i, "x");
			Do("RetrieveNewEmails");
			Sure(() => Mails.Count(m => m.Subject.StartsWith(tag)) == 12, "12 more mails");
			Mail newest = Mails.OrderBy(m => m).Last();
			Do("OpenSettingView");
			EmailSettingEditorView editor = Top<EmailSettingEditorView>();
			Filled(editor);
			SetText(editor, "fTextBoxMaxNumOfEmails", "10");
			Call(editor, "OnConfirmed");
			Assert.Equal(10, Mails.Length);
			Assert.Contains(newest, Mails);
			object setting = Activator.CreateInstance(typeof(EmailComponent).Assembly.GetType("Brinora.Telvonex.Component.Email.EmailSetting"), true);
			Assert.Equal(10, Get(setting, "MaxNumOfEmails"));
			Call2(fEmail, "set_MaxNumOfEmails", 50);
		}
	}
}
