// Organizer's jobs from the start (the app of AppJobTests, in its domain) against the stand-in server and the stand-in
// desktop agent, then the rules they rest on.
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using Brinora.Telvonex.Component;
using Brinora.Telvonex.Component.Files;
using Brinora.Telvonex.Component.Organizer;
using Brinora.Telvonex.Core;
using Brinora.Telvonex.Smartui;
using Brinora.Telvonex.Stubs.Server;
using Xunit;
using static Brinora.Telvonex.Tests.AppFixture;
using OrgComponent = Brinora.Telvonex.Component.Organizer.Component;

namespace Brinora.Telvonex.Tests
{
	public class OrganizerJobTests
	{
		// The domain of AppJobTests: one app and one server (its HTTP port is fixed) for all the jobs.
		public static void Job(Type scenarios, string name)
		{
			FieldInfo f = typeof(AppJobTests).GetField("gDomain", BindingFlags.NonPublic | BindingFlags.Static);
			AppDomain d;
			lock (typeof(AppJobTests))
				if ((d = (AppDomain)f.GetValue(null)) == null)
					f.SetValue(null, d = AppDomain.CreateDomain("AppJobTests", null, AppDomain.CurrentDomain.SetupInformation));
			Runner runner = (Runner)d.CreateInstanceAndUnwrap(typeof(Runner).Assembly.FullName, typeof(Runner).FullName);
			string failure = runner.Run(scenarios.AssemblyQualifiedName, name);
			Assert.True(failure == null, failure);
		}

		public class Runner : MarshalByRefObject
		{
			public string Run(string type, string name)
			{
				try
				{
					Type t = Type.GetType(type);
					t.GetMethod(name).Invoke(Activator.CreateInstance(t), null);
					return null;
				}
				catch (Exception e)
				{
					return (e is TargetInvocationException ? e.InnerException : e).ToString();
				}
			}
		}

		private static void Job(string name) { Job(typeof(OrganizerScenarios), name); }

		[Fact] public void Home() { Job(nameof(OrganizerScenarios.Home)); }
		[Fact] public void BrowseInboxSentItemsSubfolderAndRefresh() { Job(nameof(OrganizerScenarios.BrowseInboxSentItemsSubfolderAndRefresh)); }
		[Fact] public void ReadMailAndShowMore() { Job(nameof(OrganizerScenarios.ReadMailAndShowMore)); }
		[Fact] public void MarkReadUnread() { Job(nameof(OrganizerScenarios.MarkReadUnread)); }
		[Fact] public void DeleteMail() { Job(nameof(OrganizerScenarios.DeleteMail)); }
		[Fact] public void SearchWithPaging() { Job(nameof(OrganizerScenarios.SearchWithPaging)); }
		[Fact] public void SettingsReadBackAfterRestart() { Job(nameof(OrganizerScenarios.SettingsReadBackAfterRestart)); }
		[Fact] public void DesktopUnreachable() { Job(nameof(OrganizerScenarios.DesktopUnreachable)); }
		[Fact] public void BrowseMergesDesktopChanges() { Job(nameof(OrganizerScenarios.BrowseMergesDesktopChanges)); }
		[Fact] public void SaveSenderAsContact() { Job(nameof(OrganizerScenarios.SaveSenderAsContact)); }
		[Fact] public void AttachmentsFromTheDesktop() { Job(nameof(OrganizerScenarios.AttachmentsFromTheDesktop)); }
		[Fact] public void DesktopDisksAndFolders() { Job(nameof(OrganizerScenarios.DesktopDisksAndFolders)); }
		[Fact] public void DesktopFilePreviewAndOpen() { Job(nameof(OrganizerScenarios.DesktopFilePreviewAndOpen)); }
		[Fact] public void DesktopFileDownloadToLocalFolder() { Job(nameof(OrganizerScenarios.DesktopFileDownloadToLocalFolder)); }
		[Fact] public void UploadToDesktopNotSupported() { Job(nameof(OrganizerScenarios.UploadToDesktopNotSupported)); }
	}

	public class OrganizerScenarios
	{
		private static DesktopAgent gAgent;
		private static string gDesk;
		private readonly AppFixture fApp = AppFixture.Instance;
		private readonly OrgComponent fOrg;

		public OrganizerScenarios()
		{
			typeof(AppJobScenarios).GetMethod("Online", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(new AppJobScenarios(fApp), new object[] { "bob" });
			fOrg = (OrgComponent)MoApp.INST.ComponentManager.GetComponent("ORGANIZER");
			Assert.True(Wait(() => fOrg.Status == ComponentStatus.NORMAL));
			if (gAgent == null)
			{
				gDesk = Path.Combine(fApp.Dir, "desktop-bob");
				Mail("Inbox/hello.eml", "Alice Smith <alice@example.com>", "Hello Bob", "2026-12-01 10:00", "1", "See you soon.");
				Mail("Inbox/long.eml", "Carl <carl@example.com>", "Long story", "2026-11-02 09:00", "0", new string('x', 6000) + "END");
				Mail("Inbox/report.eml", "Dora <dora@example.com>", "Report", "2026-11-03 09:00", "0", "Attached.");
				Directory.CreateDirectory(Path.Combine(gDesk, "Mail/Inbox/report.eml.files"));
				File.WriteAllText(Path.Combine(gDesk, "Mail/Inbox/report.eml.files/report.txt"), "figures");
				Mail("Inbox/Projects/plan.eml", "Erin <erin@example.com>", "The plan", "2026-10-01 08:00", "1", "Step one.");
				Mail("Sent Items/answer.eml", "Bob <bob@example.com>", "Re: Hello", "2026-12-02 11:00", "0", "Thanks.");
				for (int i = 1; i <= 12; i++)
					Mail("Inbox/Budget/b" + i + ".eml", "Finance <fin@example.com>", "Budget " + i, "2025-01-" + (10 + i) + " 08:00", "0", "Numbers.");
				Directory.CreateDirectory(Path.Combine(gDesk, "Disks/C/docs"));
				File.WriteAllText(Path.Combine(gDesk, "Disks/C/docs/readme.txt"), "hello from the PC");
				gAgent = new DesktopAgent(fApp.Server.TcpPort, "bob" + Postfix, "secret", gDesk);
				gAgent.Start();
				// the app's store outlives a run: start from an empty Organizer
				OrganizerDataManager store = (OrganizerDataManager)Get(fOrg, "fDataManager");
				foreach (Email e in store.Emails.Cast<Email>().ToArray()) store.RemoveEmail(e);
				foreach (Folder f in store.Folders.Cast<Folder>().Where(f => f != Folder.PARENT_DIR_IND).ToArray()) store.RemoveFolder(f);
			}
		}

		private static void Mail(string path, string from, string subject, string date, string unread, string body)
		{
			string file = Path.Combine(gDesk, "Mail", path);
			Directory.CreateDirectory(Path.GetDirectoryName(file));
			File.WriteAllText(file, "From: " + from + "\nTo: bob@example.com\nSubject: " + subject + "\nDate: " + date + "\nUnread: " + unread + "\n\n" + body);
		}

		private static T Top<T>(bool settled = true) where T : SmartCanvas
		{
			T c = null;
			Assert.True(Wait(() => (c = Ui(() => Canvas) as T) != null && (bool)Get(c, "fShown") && (!settled || Ui(() => Overlay) == null)), "shown " + typeof(T).Name + ": " + Ui(() => Canvas) + " " + Ui(() => Overlay is SmartMsgBox ? ((SmartMsgBox)Overlay).Text : ""));
			return c;
		}

		private static object[] Entries(SmartListView view)
		{
			return Ui(() => Enumerable.Range(0, view.NumOfItems).Select(i => view.GetType().GetMethod("EntryAt", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(view, new object[] { i })).ToArray());
		}

		private static string[] Lines(SmartListView view, int line)
		{
			return Entries(view).Select(e => ((ISmartListEntry)e).LineTextAt(line)).ToArray();
		}

		private static void Select(SmartListView view, Func<object, bool> match)
		{
			int idx = Array.FindIndex(Entries(view), e => match(e));
			Assert.True(idx >= 0, "no such entry");
			Ui(() => Get(view, "fListCtrl").GetType().GetProperty("SelectedItemIdx").SetValue(Get(view, "fListCtrl"), idx, null));
		}

		private static void Click(SmartListView view, string line)
		{
			Select(view, e => ((ISmartListEntry)e).LineTextAt(0) == line || ((ISmartListEntry)e).LineTextAt(1) == line);
			Call(view, "OnItemClicked");
		}

		private static void Cmd(SmartCanvas view, string field)
		{
			Ui(() => view.CommandFired((SmartCommand)Get(view, field), new SmartCommandEventArgs()));
		}

		private EmailListView OpenFolder(string category)
		{
			Ui(() => fOrg.OpenMainView());
			OrganizerMainView home = Top<OrganizerMainView>();
			Click(home, S(category));
			EmailListView list = Top<EmailListView>();
			Assert.True(Wait(() => Ui(() => Overlay) == null && list.NumOfItems > 0));
			return list;
		}

		private Email Stored(string id)
		{
			return ((OrganizerDataManager)Get(fOrg, "fDataManager")).GetEmail(id);
		}

		public void Home()
		{
			Ui(() => fOrg.OpenMainView());
			Assert.Equal(new[] { S("INBOX"), S("SENT_ITEMS"), S("SEARCH") }, Lines(Top<OrganizerMainView>(), 0));
		}

		public void BrowseInboxSentItemsSubfolderAndRefresh()
		{
			EmailListView inbox = OpenFolder("INBOX");
			Assert.Contains("Hello Bob", Lines(inbox, 1));
			Assert.Contains("Projects", Lines(inbox, 0));
			Click(inbox, "Projects");
			Assert.True(Wait(() => Lines(inbox, 1).Contains("The plan")), string.Join(",", Lines(inbox, 1)));
			Assert.Equal("..", ((Folder)Entries(inbox)[0]).Name);
			Cmd(inbox, "fRefreshCmd");
			Box("NO_NEW_EMAIL");
			CloseOverlays();
			Assert.Contains("Re: Hello", Lines(OpenFolder("SENT_ITEMS"), 1));
		}

		public void ReadMailAndShowMore()
		{
			EmailListView inbox = OpenFolder("INBOX");
			Click(inbox, "Long story");
			EmailContentView view = Top<EmailContentView>();
			Assert.True(Wait(() => !Stored("Mail/Inbox/long.eml").IsEmptyBody));
			Assert.Equal(5000, Stored("Mail/Inbox/long.eml").Body.Content.Length);
			Assert.False(Stored("Mail/Inbox/long.eml").Completed);
			Cmd(view, "fCmdMore");
			Assert.True(Wait(() => Stored("Mail/Inbox/long.eml").Completed));
			Assert.EndsWith("END", Stored("Mail/Inbox/long.eml").Body.Content);
		}

		public void MarkReadUnread()
		{
			EmailListView inbox = OpenFolder("INBOX");
			Select(inbox, e => e is Email && ((Email)e).Subject == "Hello Bob");
			bool before = Stored("Mail/Inbox/hello.eml").IsUnread;
			Cmd(inbox, "fMarkAsCmd");
			Assert.True(Wait(() => File.ReadAllText(Path.Combine(gDesk, "Mail/Inbox/hello.eml")).Contains("Unread: " + (before ? "0" : "1"))));
			Assert.Equal(!before, Stored("Mail/Inbox/hello.eml").IsUnread);
		}

		public void DeleteMail()
		{
			Mail("Inbox/spam.eml", "Spam <spam@example.com>", "Win now", "2026-12-03 10:00", "1", "...");
			EmailListView inbox = OpenFolder("INBOX");
			if (!Lines(inbox, 1).Contains("Win now")) { Cmd(inbox, "fRefreshCmd"); Assert.True(Wait(() => Lines(inbox, 1).Contains("Win now"))); }
			CloseOverlays();
			Select(inbox, e => e is Email && ((Email)e).Subject == "Win now");
			Cmd(inbox, "fDeleteCmd");
			Press(Box("CONFIRM_DELETION"), "YES");
			Assert.True(Wait(() => !File.Exists(Path.Combine(gDesk, "Mail/Inbox/spam.eml"))));
			Assert.Null(Stored("Mail/Inbox/spam.eml"));
			Assert.DoesNotContain("Win now", Lines(inbox, 1));
		}

		public void SearchWithPaging()
		{
			Ui(() => fOrg.OpenMainView());
			Click(Top<OrganizerMainView>(), S("SEARCH"));
			SearchView search = Top<SearchView>();
			Call(search, "OnConfirmed");
			Box("PLEASE_ENTER_THE_KEYWORD_TO_SEARCH");
			CloseOverlays();
			SetText(search, "fTxtBoxKeyword", "budget");
			Call(search, "OnConfirmed");
			EmailListView result = Top<EmailListView>();
			Assert.True(Wait(() => result.NumOfItems == 10 && result.Title.Contains("1-10/12")), result.Title);
			Cmd(result, "fCmdNextResult");
			Assert.True(Wait(() => result.NumOfItems == 2 && result.Title.Contains("11-12/12")), result.Title);
			ArrayList before = Pending(fOrg);
			Cmd(result, "fCmdPreviousResult");
			// the answer, once listed, shows the result list again; the search view comes after that
			Assert.True(Wait(() => result.NumOfItems == 10 && Lines(result, 1).Contains("Budget 12") && Pending(fOrg).Cast<object>().All(before.Contains)), result.Title);
			// dates: only January 20 to 31, 2025
			Ui(() => search.Show());
			Top<SearchView>();
			Ui(() => ((SmartDateControl)Get(search, "fDateBoxStartTime")).Value = new DateTime(2025, 1, 20));
			Ui(() => ((SmartDateControl)Get(search, "fDateBoxEndTime")).Value = new DateTime(2025, 1, 31));
			Call(search, "OnConfirmed");
			Assert.True(Wait(() => result.NumOfItems == 3), result.Title);
		}

		public void SettingsReadBackAfterRestart()
		{
			Ui(() => fOrg.OpenMainView());
			Cmd(Top<OrganizerMainView>(), "fCmdSetting");
			OrganizerSettingEditorView editor = Top<OrganizerSettingEditorView>();
			SetText(editor, "fTextBoxMaxNumOfEmails", "7");
			Call(editor, "OnConfirmed");
			Assert.Equal(7, Ui(() => new OrganizerSetting().MaxNumOfEmails));
			Ui(() => fOrg.Setting.MaxNumOfEmails = Component.Organizer.Constants.MAX_NUMBER_OF_EMAIL);
			Ui(() => fOrg.Setting.StoreToRegistry());
		}

		public void DesktopUnreachable()
		{
			gAgent.Stop();
			try
			{
				Ui(() => fOrg.OpenMainView());
				Click(Top<OrganizerMainView>(), S("SENT_ITEMS"));
				EmailListView sent = Top<EmailListView>(false);
				// an empty folder asks the desktop when shown, a filled one on refresh
				if (sent.NumOfItems > 0) Cmd(sent, "fRefreshCmd");
				Box("CAN_NOT_SYNCHRONIZE_WITH_TELVONEX_DESKTOP");
			}
			finally
			{
				CloseOverlays();
				gAgent = new DesktopAgent(fApp.Server.TcpPort, "bob" + Postfix, "secret", gDesk);
				gAgent.Start();
			}
		}

		// A refresh takes the desktop's changes: a new mail is added, a gone one removed, a changed one merged.
		public void BrowseMergesDesktopChanges()
		{
			EmailListView inbox = OpenFolder("INBOX");
			Mail("Inbox/new.eml", "Fred <fred@example.com>", "Fresh", "2026-12-04 10:00", "1", "New.");
			Mail("Inbox/gone.eml", "Gus <gus@example.com>", "Gone soon", "2026-12-04 09:00", "1", "Old.");
			Cmd(inbox, "fRefreshCmd");
			Assert.True(Wait(() => Stored("Mail/Inbox/gone.eml") != null && Ui(() => Overlay) == null));
			File.Delete(Path.Combine(gDesk, "Mail/Inbox/gone.eml"));
			File.WriteAllText(Path.Combine(gDesk, "Mail/Inbox/new.eml"), File.ReadAllText(Path.Combine(gDesk, "Mail/Inbox/new.eml")).Replace("Fresh", "Fresher"));
			Cmd(inbox, "fRefreshCmd");
			Assert.True(Wait(() => Stored("Mail/Inbox/gone.eml") == null && Stored("Mail/Inbox/new.eml").Subject == "Fresher"));
			Assert.Contains("Fresher", Lines(inbox, 1));
		}

		public void SaveSenderAsContact()
		{
			Click(OpenFolder("SENT_ITEMS"), "Re: Hello");
			Assert.DoesNotContain(Get(Top<EmailContentView>(), "fCmdSaveSender"), MenuCmds(Top<EmailContentView>()));
			Click(OpenFolder("INBOX"), "Hello Bob");
			EmailContentView mail = Top<EmailContentView>();
			Cmd(mail, "fCmdSaveSender");
			Brinora.Telvonex.Component.Contact.LocalContactEditorView editor = Top<Brinora.Telvonex.Component.Contact.LocalContactEditorView>();
			Assert.Equal(new[] { "Alice", "Smith", "alice@example.com" }, new[] { "fFirstNameBox", "fLastNameBox", "fEmailBox" }.Select(f => Ui(() => (string)Get(Get(editor, f), "Text"))).ToArray());
		}

		private static object[] MenuCmds(SmartCanvas view)
		{
			return Ui(() => ((ISmartMenuCommandProvider)view).MenuCmds.Cast<object>().ToArray());
		}

		// The temp copy a download leaves (the headless machine may not open it: then CANNOT_OPEN_FILE).
		private static bool Downloaded(string name, string content)
		{
			try { return MoApp.INST.TempFolder.GetFiles(name + "*").Any(f => File.ReadAllText(f.FullName) == content); }
			catch (IOException) { return false; } // still being written
		}

		// A downloaded file is then opened; where nothing can open it (a headless machine) that ends in CANNOT_OPEN_FILE.
		private static void Opened()
		{
			Wait(() => { SmartMsgBox box = Ui(() => Overlay) as SmartMsgBox; return box != null && box.Text == S("CANNOT_OPEN_FILE"); }, 3000);
			CloseOverlays();
		}

		public void AttachmentsFromTheDesktop()
		{
			foreach (FileInfo f in MoApp.INST.TempFolder.GetFiles("report*")) f.Delete();
			Click(OpenFolder("INBOX"), "Report");
			EmailContentView mail = Top<EmailContentView>();
			Cmd(mail, "fCmdAttachments");
			VirtualFolderListView att = Top<VirtualFolderListView>();
			Assert.Equal(new[] { "report.txt" }, Lines(att, 0));
			Click(att, "report.txt");
			Assert.True(Wait(() => Downloaded("report.txt", "figures")));
			Opened();
		}

		private FileListView DesktopDocs()
		{
			IComponent files = MoApp.INST.ComponentManager.GetComponent("FILES");
			Ui(() => files.OpenMainView());
			FileListView view = Top<FileListView>();
			Call(view, "GotoRoot");
			Call(view, "OnRefreshFired");
			Assert.True(Wait(() => Entries(view).Any(e => e is DesktopDisk && ((DesktopDisk)e).Name == "C")));
			CloseOverlays();
			Click(view, "C");
			Assert.True(Wait(() => Lines(view, 0).Contains("docs")));
			Click(view, "docs");
			Assert.True(Wait(() => Lines(view, 0).Contains("readme.txt")));
			return view;
		}

		public void DesktopDisksAndFolders()
		{
			Assert.IsType<DesktopFile>(Entries(DesktopDocs()).Single(e => e is AbstractFile && ((AbstractFile)e).Name == "readme.txt"));
		}

		public void DesktopFilePreviewAndOpen()
		{
			FileListView docs = DesktopDocs();
			foreach (FileInfo f in MoApp.INST.TempFolder.GetFiles("readme*")) f.Delete();
			Select(docs, e => e is DesktopFile && ((DesktopFile)e).Name == "readme.txt");
			Cmd(docs, "fCmdPreview");
			Assert.True(Wait(() => Downloaded("readme.txt", "hello from the PC")));
			Opened();
			foreach (FileInfo f in MoApp.INST.TempFolder.GetFiles("readme*")) f.Delete();
			Click(docs, "readme.txt");
			Assert.True(Wait(() => Downloaded("readme.txt", "hello from the PC")));
			Opened();
		}

		public void DesktopFileDownloadToLocalFolder()
		{
			FileListView docs = DesktopDocs();
			string dir = Path.Combine(fApp.Dir, "saved-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			Select(docs, e => e is DesktopFile && ((DesktopFile)e).Name == "readme.txt");
			Cmd(docs, "fCmdDownload");
			// the local folder picker: its Save here hands the chosen folder on
			FileListView picker = null;
			Assert.True(Wait(() => (picker = Ui(() => Canvas) as FileListView) != docs && picker != null && (bool)Get(picker, "fShown")));
			Ui(() => ((Component._Interfaces.FolderSelectedHandler)Get(picker, "fFolderSelectedHandler"))(dir, "saved", FolderSelectedType.LOCAL));
			Assert.True(Wait(() => File.Exists(Path.Combine(dir, "readme.txt"))));
			Assert.Equal("hello from the PC", File.ReadAllText(Path.Combine(dir, "readme.txt")));
			Assert.True(Wait(() => { SmartMsgBox box = Ui(() => Overlay) as SmartMsgBox; return box != null && box.Text.Contains(S("SAVED_AS")); }));
		}

		public void UploadToDesktopNotSupported()
		{
			string local = Path.Combine(fApp.Dir, "up.txt");
			File.WriteAllText(local, "up");
			Component._Interfaces.IFilesComponent files = (Component._Interfaces.IFilesComponent)MoApp.INST.ComponentManager.GetComponent("FILES");
			Ui(() => files.DoUploadFile(local, "up.txt", 2, "docs", "Disks/C/docs", FolderSelectedType.DESKTOP));
			Box("UPLOADING_FILE_FROM_MOBILE_DEVICE_TO_DESKTOP_HAS_NOT_BEEN_SUPPORTED_YET");
			Assert.False(File.Exists(Path.Combine(gDesk, "Disks/C/docs/up.txt")));
		}
	}
}
