// InTheHand.WindowsMobile.PocketOutlook's jobs on the stand-in phone (stubs/device), called as examples/PocketOutlook calls them.
using System;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using InTheHand.WindowsMobile.PocketOutlook;
using InTheHand.WindowsMobile.PocketOutlook.ContextMenus;
using InTheHand.WindowsMobile.PocketOutlook.MessageInterception;
using Xunit;

namespace Brinora.Telvonex.Tests
{
	public class PocketOutlookJobTests : IDisposable
	{
		private readonly OutlookSession session;

		public PocketOutlookJobTests()
		{
			PhoneFiles();
			session = new OutlookSession();
		}

		public void Dispose()
		{
			session.Dispose();
		}

		// The files by which the library knows it runs on a phone with Pocket Outlook and Pocket Streets:
		// named with backslashes in the working folder, or, where MONO_IOMAP maps the paths to the root
		// (case-sensitively), in /Windows, which /windows names too.
		internal static string PhoneFiles()
		{
			if (Environment.GetEnvironmentVariable("MONO_IOMAP") == null)
			{
				File.WriteAllText(@"\windows\pimstore.dll", "");
				File.WriteAllText(@"\Windows\PSInt.dll", "");
			}
			else
				System.Diagnostics.Process.Start("sh", "-c \"mkdir -p /Windows && touch /Windows/pimstore.dll /Windows/PSInt.dll"
					+ " && { [ -e /windows ] || ln -s /Windows /windows; }\"").WaitForExit();
			return InTheHandJobTests.DeviceDir;
		}

		internal static void Pump(Func<bool> done)
		{
			for (int i = 0; i < 100 && !done(); i++)
			{
				Application.DoEvents();
				Thread.Sleep(20);
			}
		}

		[Fact]
		public void TasksAreAddedReadEditedAndDeletedWithARecurrence()
		{
			TaskCollection tasks = session.Tasks.Items;
			int before = tasks.Count;
			Task task = tasks.AddNew();
			task.Subject = "Call back";
			task.Importance = Importance.High;
			task.StartDate = new DateTime(2026, 12, 21);
			task.DueDate = new DateTime(2026, 12, 22);
			task.RecurrencePattern.RecurrenceType = RecurrenceType.Weekly;
			task.RecurrencePattern.DaysOfWeekMask = DaysOfWeek.Monday | DaysOfWeek.Thursday;
			task.RecurrencePattern.Occurrences = 4;
			task.Update();
			Assert.Equal(before + 1, tasks.Count);

			Task read = new Task(task.ItemId);
			Assert.Equal("Call back", read.Subject);
			Assert.Equal(Importance.High, read.Importance);
			Assert.Equal(new DateTime(2026, 12, 22), read.DueDate);
			Assert.True(read.IsRecurring);
			Assert.Equal(DaysOfWeek.Monday | DaysOfWeek.Thursday, read.RecurrencePattern.DaysOfWeekMask);
			Assert.Equal(4, read.RecurrencePattern.Occurrences);
			for (int i = 0; i < 5; i++)
				read.RecurrencePattern.Skip();
			Assert.Equal(new DateTime(2026, 12, 31), read.StartDate);	// the fourth and last occurrence
			read.Complete = true;
			read.Update();
			Assert.True(new Task(task.ItemId).Complete);
			Assert.Equal(task.ItemId, ((Task)tasks.Find("[Subject] = \"Call back\"")).ItemId);
			Assert.Contains("Call back", File.ReadAllText(Path.Combine(InTheHandJobTests.DeviceDir, "pim.txt")));

			read.Delete();
			Assert.Equal(before, tasks.Count);
		}

		[Fact]
		public void AppointmentsKeepARecurrenceAnExceptionAndRecipients()
		{
			AppointmentCollection appointments = session.Appointments.Items;
			Appointment meeting = appointments.AddNew();
			DateTime start = new DateTime(2026, 12, 21, 9, 0, 0);
			meeting.Subject = "Stand-up";
			meeting.Start = start;
			meeting.Duration = TimeSpan.FromMinutes(15);
			meeting.RecurrencePattern.RecurrenceType = RecurrenceType.Daily;
			meeting.RecurrencePattern.Occurrences = 5;
			meeting.Recipients.Add(new Recipient("Ann", "ann@example.com"));
			meeting.Update();
			Assert.Equal(start.AddMinutes(15), new Appointment(meeting.ItemId).End);
			Assert.NotNull(meeting.RecurrencePattern.GetOccurrence(start.AddDays(4)));
			Assert.Null(meeting.RecurrencePattern.GetOccurrence(start.AddDays(5)));

			Appointment second = meeting.RecurrencePattern.GetOccurrence(start.AddDays(1));
			second.Subject = "Stand-up (moved)";
			second.Start = start.AddDays(1).AddHours(1);
			second.Update();

			Appointment read = (Appointment)PimItem.FromItemId(meeting.ItemId);
			Assert.True(read.IsRecurring);
			RecurrenceException exception = read.RecurrencePattern.Exceptions[0];
			Assert.Equal(1, read.RecurrencePattern.Exceptions.Count);
			Assert.Equal(start.AddDays(1), exception.OriginalDate);
			Assert.False(exception.Deleted);
			Assert.Equal("Stand-up (moved)", exception.AppointmentItem.Subject);
			Assert.Equal(start.AddDays(1).AddHours(1), exception.AppointmentItem.Start);
			Assert.Equal("ann@example.com", read.Recipients[0].Address);
			Assert.Equal("Ann", read.Recipients[0].Name);
			// a deleted occurrence is none; the days around it keep theirs
			meeting.RecurrencePattern.GetOccurrence(start.AddDays(2)).Delete();
			Assert.Null(meeting.RecurrencePattern.GetOccurrence(start.AddDays(2)));
			Assert.NotNull(meeting.RecurrencePattern.GetOccurrence(start.AddDays(3)));
			read.Delete();
		}

		[Fact]
		public void ContactsKeepTheFieldsTheAppUsesAndTheOthers()
		{
			ContactCollection contacts = session.Contacts.Items;
			int before = contacts.Count;
			Contact contact = contacts.AddNew();
			contact.FirstName = "Ann";
			contact.LastName = "Lee";
			contact.MobileTelephoneNumber = "+15550100";
			contact.Email1Address = "ann@example.com";
			contact.CompanyName = "Example Ltd";
			contact.Birthday = new DateTime(1990, 5, 17);
			contact.Update();

			Contact read = new Contact(contact.ItemId);
			Assert.Equal("Ann", read.FirstName);
			Assert.Equal("Lee", read.LastName);
			Assert.Equal("+15550100", read.MobileTelephoneNumber);
			Assert.Equal("ann@example.com", read.Email1Address);
			Assert.Equal("Example Ltd", read.CompanyName);
			Assert.Equal(new DateTime(1990, 5, 17), read.Birthday);
			read.HomeTelephoneNumber = "+15550111";
			read.Update();
			Assert.Equal("+15550111", new Contact(contact.ItemId).HomeTelephoneNumber);
			Assert.Equal(before + 1, contacts.Count);
			contacts.Remove(read);
			Assert.Equal(before, contacts.Count);
		}

		[Fact]
		public void ChangesToItemsAreNotified()
		{
			TaskCollection tasks = session.Tasks.Items;
			string events = "";
			tasks.ItemAdded += delegate { events += "added "; };
			tasks.ItemChanged += delegate { events += "changed "; };
			tasks.ItemDeleted += delegate { events += "deleted "; };
			Task task = tasks.AddNew();
			task.Subject = "Watched";
			task.Update();
			Pump(() => events == "added ");
			task.Subject = "Watched, changed";
			task.Update();
			Pump(() => events == "added changed ");
			task.Delete();
			Pump(() => events == "added changed deleted ");
			Assert.Equal("added changed deleted ", events);
		}

		[Fact]
		public void TimeZoneComesFromItsIndex()
		{
			OutlookTimeZone pacific = session.GetTimeZoneFromIndex(4);
			Assert.Equal("Pacific Standard Time", pacific.StandardName);
			Assert.True(pacific.SupportsDst);
			Assert.Equal(TimeSpan.FromHours(-7), pacific.GetUtcOffset(new DateTime(2026, 7, 1)));
			Assert.Equal(TimeSpan.FromHours(-8), pacific.GetUtcOffset(new DateTime(2026, 1, 15)));
		}

		[Fact]
		public void CategoryListHoldsTheCategoriesItemsUse()
		{
			Task task = session.Tasks.Items.AddNew();
			task.Subject = "Filed";
			task.Categories = "Holiday, Business";
			task.Update();
			string[] categories = session.Categories;
			task.Delete();
			Assert.Contains("Business", categories);
			Assert.Contains("Holiday", categories);
		}

		[Fact]
		public void ItemsAreBeamedShownAndFoundOnTheMap()
		{
			Task task = session.Tasks.Items.AddNew();
			task.Subject = "Beamed";
			task.Update();
			task.Beam();
			task.ShowDialog();
			Appointment lunch = session.Appointments.Items.AddNew();
			lunch.Subject = "Lunch";
			lunch.Location = "Main Street 1";
			lunch.Update();
			lunch.FindOnMap();
			string log = InTheHandJobTests.LogLines();
			Assert.Contains("Beam\ttask " + task.ItemId + " Beamed\n", log);
			Assert.Contains("Display\ttask " + task.ItemId + " Beamed\n", log);
			Assert.Contains("CePimCommand\ttype 1 oid " + lunch.ItemId + "\n", log);
			task.Delete();
			lunch.Delete();
		}

		[Fact]
		public void PocketOutlookAndMessagingAreLaunched()
		{
			PimApplication.DisplayTasks();
			MessagingApplication.DisplayComposeForm("SMS", "+15550100", "", "Hello");
			string log = InTheHandJobTests.LogLines();
			Assert.Contains("ShellExecuteEx\tpoutlook.exe\n  arguments\ttasks\n", log);
			Assert.Contains("ShellExecuteEx\ttmail.exe\n", log);
		}
	
		// What the phone's radio or shell hands over: a file dropped whole into a folder of the device folder.
		internal static void Drop(string folder, string text)
		{
			string dir = Path.Combine(InTheHandJobTests.DeviceDir, folder), temp = Path.Combine(InTheHandJobTests.DeviceDir, "drop.tmp");
			Directory.CreateDirectory(dir);
			File.WriteAllText(temp, text);
			File.Move(temp, Path.Combine(dir, Guid.NewGuid().ToString("N")));
		}

		[Fact]
		public void EmailAndSmsAccountsAreTheStores()
		{
			Assert.Equal("SMS", session.SmsAccount.Name);
			foreach (EmailAccount account in session.EmailAccounts)
				Assert.Equal("ActiveSync", account.Name);
		}

		[Fact]
		public void SmsMessagesAreCreatedReadMovedAndDeleted()
		{
			SmsAccount sms = session.SmsAccount;
			int sent = sms.SentItems.Count, deleted = sms.DeletedItems.Count;
			SmsMessage message = new SmsMessage("+15550100", "Stored");
			message.Update();
			Assert.Equal(sent + 1, sms.SentItems.Count);

			SmsMessage read = new SmsMessage(message.ItemId);
			Assert.Equal("Stored", read.Body);
			Assert.Equal("+15550100", read.To[0].Address);
			read.Update();   // saving a message read from the store keeps its one recipient
			Assert.Single(new SmsMessage(message.ItemId).To);
			read.MoveTo(sms.DeletedItems);
			Assert.Equal(sent, sms.SentItems.Count);
			Assert.Equal(deleted + 1, sms.DeletedItems.Count);
			read.Delete();
			Assert.Equal(deleted, sms.DeletedItems.Count);
		}

		[Fact]
		public void SmsIsSentAndAnInvalidRecipientRefused()
		{
			new SmsMessage("+15550100", "Sent by the test").Send();
			Assert.Contains("+15550100\tSent by the test\n", File.ReadAllText(Path.Combine(InTheHandJobTests.DeviceDir, "outbox.txt")));
			Assert.Throws<InvalidSmsRecipientException>(() => new SmsMessage("12", "To nobody").Send());
		}

		[Fact]
		public void IncomingSmsIsInterceptedByItsConditionAndDeleted()
		{
			// its window on the library's own pump thread (GetMessage/DispatchMessage); the menu extension's on this one
			using (MessageInterceptor interceptor = new MessageInterceptor(InterceptionAction.NotifyAndDelete, false))
			{
				interceptor.MessageCondition = new MessageCondition(MessageProperty.Body, MessagePropertyComparisonType.StartsWith, "Telvonex", false);
				SmsMessage received = null;
				interceptor.MessageReceived += delegate (object sender, MessageInterceptorEventArgs e) { received = (SmsMessage)e.Message; };
				int inbox = session.SmsAccount.Inbox.Count;
				Drop("incoming", "+15550177\nhello");
				Drop("incoming", "+15550100\ntelvonex code 42");
				Pump(() => received != null);
				Assert.Equal("telvonex code 42", received.Body);
				Assert.Equal("+15550100", received.To[0].Address);
				Assert.Equal(inbox + 1, session.SmsAccount.Inbox.Count);
			}
		}

		[Fact]
		public void IncomingSmsStartsTheApplicationOfItsRule()
		{
			string started = Path.Combine(InTheHandJobTests.DeviceDir, "launched");
			using (MessageInterceptor launcher = new MessageInterceptor(InterceptionAction.Notify))
			{
				launcher.MessageCondition = new MessageCondition(MessageProperty.Sender, MessagePropertyComparisonType.Equal, "+15550199");
				launcher.EnableApplicationLauncher("TelvonexTest", "/usr/bin/touch", started);
			}
			Drop("incoming", "+15550199\nwake up");
			Pump(() => File.Exists(started));
			using (MessageInterceptor launcher = new MessageInterceptor("TelvonexTest"))
				launcher.DisableApplicationLauncher();
			Assert.True(File.Exists(started));
			Assert.False(MessageInterceptor.IsApplicationLauncherEnabled("TelvonexTest"));
		}

		[Fact]
		public void ContextMenuExtensionReceivesTheChosenItems()
		{
			Contact ann = session.Contacts.Items.AddNew();
			ann.FirstName = "Ann";
			ann.LastName = "Menu";
			ann.Update();
			using (MenuExtension menu = new MenuExtension("Send with Telvonex", ExtensibleMenu.Contacts))
			{
				PimItem chosen = null;
				menu.Click += delegate (object sender, MenuExtensionEventArgs e) { chosen = e.SelectedItems[0]; };
				Drop("menu", "Send with Telvonex\n" + ann.ItemId + "\n");
				Pump(() => chosen != null);
				Assert.Equal(ann.ItemId, chosen.ItemId);
				Assert.Equal("Menu", ((Contact)chosen).LastName);
			}
			ann.Delete();
		}

		[Fact]
		public void TheExampleEndsByItselfAfterAnSmsAndAMenuChoiceReachedIt()
		{
			// on a phone of its own, the example gets an SMS and a menu choice while it waits for them
			ProcessStartInfo psi = new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PocketOutlookExample.exe") + "\"");
			psi.UseShellExecute = false;
			psi.RedirectStandardOutput = true;
			psi.EnvironmentVariables["DEVICE_DIR"] = Path.Combine(InTheHandJobTests.DeviceDir, "example");
			string output = "";
			using (Process example = Process.Start(psi))
			{
				example.OutputDataReceived += delegate (object sender, DataReceivedEventArgs e)
				{
					output += e.Data + "\n";
					if (e.Data != null && e.Data.Contains("waiting 5 s for an incoming SMS"))
						Drop("example/incoming", "+15550100\nTelvonex code 7");
					else if (e.Data != null && e.Data.Contains("waiting 5 s for the menu item"))
						Drop("example/menu", "Send with Telvonex\n" + Regex.Match(e.Data, @"on contact (\d+)").Groups[1].Value + "\n");
				};
				example.BeginOutputReadLine();
				bool ended = example.WaitForExit(60000);
				if (ended)
					example.WaitForExit();	// and its output's end
				else
					example.Kill();
				Assert.True(ended, output);
			}
			Assert.Contains("intercepted \"Telvonex code 7\"", output);
			Assert.Contains("chosen: Lee, Ann", output);
		}
	}
}
