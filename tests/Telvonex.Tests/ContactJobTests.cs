// The Contact jobs from the start: the local contacts on the stand-in phone's Pocket Outlook, a direct call, upload
// and download, the services other components call, and the answers to downloaded duplicates. A contact picked for
// another component and a MoTalk call from a contact are MoTalk's jobs (MoTalkJobTests).
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Brinora.Telvonex.Component;
using Brinora.Telvonex.Component.Contact;
using Brinora.Telvonex.Component.MoChat;
using Brinora.Telvonex.Smartui;
using Xunit;
using static Brinora.Telvonex.Tests.AppFixture;
using ContactComponent = Brinora.Telvonex.Component.Contact.Component;
using OlContact = InTheHand.WindowsMobile.PocketOutlook.Contact;

namespace Brinora.Telvonex.Tests
{
	public partial class AppJobTests
	{
		[Fact] public void ContactMainViewWithCounts() { Job(nameof(AppJobScenarios.ContactMainViewWithCounts)); }
		[Fact] public void ContactLocalViewAddEditDelete() { Job(nameof(AppJobScenarios.ContactLocalViewAddEditDelete)); }
		[Fact] public void ContactDirectCall() { Job(nameof(AppJobScenarios.ContactDirectCall)); }
		[Fact] public void ContactUploadAndDownload() { Job(nameof(AppJobScenarios.ContactUploadAndDownload)); }
		[Fact] public void ContactServices() { Job(nameof(AppJobScenarios.ContactServices)); }
		[Fact] public void ContactDuplicateOverriddenAlone() { Job(nameof(AppJobScenarios.ContactDuplicateOverriddenAlone)); }
		[Fact] public void ContactDuplicateAnswersToAll() { Job(nameof(AppJobScenarios.ContactDuplicateAnswersToAll)); }
	}

	public partial class AppJobScenarios
	{
		private static ContactComponent Contacts { get { return (ContactComponent)App.ComponentManager.GetComponent("CONTACT"); } }
		private static int OnPhone { get { return Ui(() => Contacts.OlContacts.Count); } }

		// Online with contacts loaded; the local contacts are taken off the phone after the job, as other components'
		// jobs start with none (Email's compose first offers to pick one).
		private void ContactOnline()
		{
			Online("bob");
			Sure(() => Contacts.CanOpen, "contacts loaded");
		}

		private void ContactJob(System.Action job)
		{
			ContactOnline();
			try { job(); }
			finally
			{
				CloseOverlays();
				Ui(() => Contacts.RemoveContacts(Contacts.LocalContacts.Cast<ContactItem>().ToArray()));
			}
		}

		private static ISmartListEntry[] Rows(SmartListView view)
		{
			object ctrl = Get(view, "fListCtrl");
			return Ui(() => Enumerable.Range(0, view.NumOfItems)
				.Select(i => (ISmartListEntry)ctrl.GetType().GetMethod("EntryAt").Invoke(ctrl, new object[] { i })).ToArray());
		}

		private static void Tap(SmartListView view, Func<ISmartListEntry, bool> match)
		{
			object ctrl = Get(view, "fListCtrl");
			int i = Array.FindIndex(Rows(view), e => match(e));
			Assert.True(i >= 0, "no such row in " + view.GetType().Name);
			Ui(() => ctrl.GetType().GetProperty("SelectedItemIdx").SetValue(ctrl, i, null));
			Call(view, "OnItemClicked");
		}

		private static void Command(SmartCanvas view, string field)
		{
			Ui(() => view.CommandFired((SmartCommand)Get(view, field), new SmartCommandEventArgs()));
		}

		private static LocalContact Local(string name)
		{
			lock (Contacts.LocalContacts.SyncRoot) return Contacts.LocalContacts.Cast<LocalContact>().FirstOrDefault(c => c.Name == name);
		}

		// A contact typed into the editor of a new contact, as the local list's New command opens it.
		private LocalContact NewLocal(string first, string last, string mobile, string email = "")
		{
			Ui(() => Contacts.OpenNewContactView());
			LocalContactEditorView editor = Top<LocalContactEditorView>();
			SetText(editor, "fFirstNameBox", first);
			SetText(editor, "fLastNameBox", last);
			SetText(editor, "fMobileBox", mobile);
			SetText(editor, "fEmailBox", email);
			Call(editor, "OnConfirmed");
			Sure(() => Local(first + " " + last) != null, "added " + first);
			return Local(first + " " + last);
		}

		public void ContactMainViewWithCounts()
		{
			ContactJob(() =>
			{
				Ui(() => Contacts.OpenMainView());
				ContactCategoryListView main = Top<ContactCategoryListView>();
				ContactCategory[] categories = Ui(() => (ContactCategory[])main.Input);
				Assert.Equal(4, Rows(main).Length);
				Tap(main, e => e == categories[0]);
				Call(Top<ContactListView>(), "OnRefreshFired");
				int friends = MoChatComponent.INST.MoChatContactColl.Count;
				Assert.Equal("(" + OnPhone + ")", categories[0].AddInfo);
				Assert.Equal("(" + friends + ")", categories[1].AddInfo);
				ComponentPreviewEntryList preview = new ComponentPreviewEntryList(4);
				Ui(() => Contacts.PopulatePreview(preview));
				Assert.Equal(OnPhone + " " + S("LOCAL_CONTC"), preview[0].LineTextAt(0));
				Assert.Equal(friends + " " + S("MO_FRIEND"), preview[1].LineTextAt(0));
			});
		}

		public void ContactLocalViewAddEditDelete()
		{
			ContactJob(() =>
			{
				Ui(() => Contacts.OpenLocalContactListView());
				ContactListView list = Top<ContactListView>();
				int before = OnPhone;
				Call(list, "OnNewFired");
				Call(Top<LocalContactEditorView>(), "OnConfirmed");
				Box("CONTACT_NAME_REQUIRED");
				CloseOverlays();
				LocalContact ann = NewLocal("Ann", "Local", "5550101");
				Assert.Equal(before + 1, OnPhone);
				Assert.Equal("Ann", Ui(() => new OlContact(ann.ItemID).FirstName));

				Tap(Top<ContactListView>(), e => e == ann);
				ContactDetailView detail = Top<ContactDetailView>();
				Assert.Contains(Rows(detail), e => e is MobileEntry && e.LineTextAt(1) == "5550101");
				Command(detail, "fCmdEdit");
				LocalContactEditorView editor = Top<LocalContactEditorView>();
				SetText(editor, "fMobileBox", "5550102");
				Call(editor, "OnConfirmed");
				Top<ContactDetailView>();
				Assert.Equal("5550102", Ui(() => new OlContact(ann.ItemID).MobileTelephoneNumber));

				Command(detail, "fCmdDelete");
				Top<ContactListView>();
				Assert.Null(Local("Ann Local"));
				Assert.Equal(before, OnPhone);
			});
		}

		// (the MoTalk call-back from the same box: MoTalkJobTests.CallFromContactDetail)
		public void ContactDirectCall()
		{
			ContactJob(() =>
			{
				LocalContact cal = NewLocal("Cal", "Caller", "5550200");
				Ui(() => Contacts.OpenContactDetailView(cal));
				Tap(Top<ContactDetailView>(), e => e is MobileEntry);
				SmartMsgBox box = null;
				Sure(() => (box = Ui(() => Overlay) as SmartMsgBox) != null, "call box");
				Press(box, "DIRECT_CALL");
				string calls = Path.Combine(InTheHandJobTests.DeviceDir, "calls.txt");
				Sure(() => File.Exists(calls) && File.ReadAllText(calls).Contains("5550200"), "dialled");
			});
		}

		public void ContactUploadAndDownload()
		{
			ContactJob(() =>
			{
				Ui(() => Contacts.OpenLocalContactListView());
				Top<ContactListView>();
				NewLocal("Uma", "Uploaded", "5550500");
				ContactListView list = Top<ContactListView>();
				Assert.Contains(Get(list, "fCmdDownloadContact"), Ui(() => ((ISmartMenuCommandProvider)list).MenuCmds));
				Command(list, "fCmdUploadContact");
				Box("UPLOAD_CONTACT_SUCCEEDED");
				CloseOverlays();
				Ui(() => Contacts.RemoveContacts(new ContactItem[] { Local("Uma Uploaded") }));
				Command(list, "fCmdDownloadContact");
				// the others are on the phone still: none of them is replaced
				Sure(() =>
				{
					SmartMsgBox box = Ui(() => Overlay) as SmartMsgBox;
					if (box != null && box.Text.Contains(S("OVERRIDE"))) Press(box, "NOTOALL");
					return Local("Uma Uploaded") != null && box == null;
				}, "downloaded");
				Assert.Equal("5550500", MobileOnPhone("Uma Uploaded"));
			});
		}

		public void ContactServices()
		{
			ContactJob(() =>
			{
				NewLocal("Sam", "Served", "5550400", "sam@mail.example");
				Assert.True(Contacts.HasContact("Sam Served", "SAM@mail.example"));
				Assert.False(Contacts.HasContact("Sam Served", "other@mail.example"));
				Assert.Equal("Sam Served", Contacts.LookupName("5550400"));
				Assert.Equal("", Contacts.LookupName("5550499"));
				Ui(() => Contacts.AddContact("Ada Added", "ada@mail.example"));
				LocalContactEditorView editor = Top<LocalContactEditorView>();
				Assert.Equal("Added", Ui(() => (string)Get(Get(editor, "fLastNameBox"), "Text")));
				Call(editor, "OnConfirmed");
				Sure(() => Contacts.HasContact("Ada Added", "ada@mail.example"), "added through the service");
			});
		}

		// Downloaded contacts, handed to Contact one by one as the MOCHAT reader thread does; returns the questions asked.
		private static string[] Download(string answer, params LocalContact[] contacts)
		{
			Delegate handler = (Delegate)Get(MoChatComponent.INST, "fAddOrUpdateContact");
			Thread reader = new Thread(() => { for (int i = 0; i < contacts.Length; i++) handler.DynamicInvoke(contacts[i], i, contacts.Length); });
			reader.Start();
			var asked = new System.Collections.Generic.List<string>();
			while (reader.IsAlive)
			{
				SmartMsgBox box = Ui(() => Overlay) as SmartMsgBox;
				if (box != null && box.Text.Contains(S("OVERRIDE")) && !asked.Contains(box.Text))
				{
					asked.Add(box.Text);
					Press(box, answer);
				}
				Thread.Sleep(50);
			}
			return asked.ToArray();
		}

		private static LocalContact Downloaded(string first, string last, string mobile)
		{
			LocalContact c = (LocalContact)Activator.CreateInstance(typeof(LocalContact), true);
			c.FirstName = first; c.LastName = last; c.MobileNumber = mobile; c.EmailAddress = c.HomeNumber = c.OfficeNumber = "";
			return c;
		}

		private static string MobileOnPhone(string name) { return Ui(() => new OlContact(Local(name).ItemID).MobileTelephoneNumber); }

		public void ContactDuplicateOverriddenAlone()
		{
			ContactJob(() =>
			{
				NewLocal("Dan", "Dupe", "1");
				NewLocal("Eva", "Dupe", "1");
				string[] asked = Download("YES", Downloaded("dan", "DUPE", "2"), Downloaded("Fin", "Dupe", "2"));
				Assert.Single(asked);
				Assert.Contains("dan DUPE", asked[0]);
				Assert.Equal("2", MobileOnPhone("dan DUPE"));
				Assert.Equal("1", MobileOnPhone("Eva Dupe"));
				Assert.Equal("2", MobileOnPhone("Fin Dupe"));
				Assert.Null(Local("Dan Dupe"));
			});
		}

		public void ContactDuplicateAnswersToAll()
		{
			ContactJob(() =>
			{
				NewLocal("Gil", "Twice", "1");
				NewLocal("Hal", "Twice", "1");
				Assert.Single(Download("NOTOALL", Downloaded("Gil", "Twice", "2"), Downloaded("Hal", "Twice", "2")));
				Assert.Equal("1", MobileOnPhone("Gil Twice"));
				Assert.Equal("1", MobileOnPhone("Hal Twice"));
				Assert.Single(Download("YESTOALL", Downloaded("Gil", "Twice", "3"), Downloaded("Hal", "Twice", "3")));
				Assert.Equal("3", MobileOnPhone("Gil Twice"));
				Assert.Equal("3", MobileOnPhone("Hal Twice"));
				Assert.Equal(2, Download("NO", Downloaded("Gil", "Twice", "4"), Downloaded("Hal", "Twice", "4")).Length);
				Assert.Equal("3", MobileOnPhone("Gil Twice"));
			});
		}
	}
}
