/*
 * Example of InTheHand.WindowsMobile.PocketOutlook.dll: calls its public entry points in turn, on
 * the stand-in phone of stubs/device, and prints what comes back. Window messages (change
 * notifications, intercepted SMS, menu clicks) are pumped for a few seconds where they are awaited.
 * Run: MONO_IOMAP=all mono examples/PocketOutlook/bin/Debug/net48/PocketOutlookExample.exe
 */
using System;
using System.Threading;
using System.Windows.Forms;
using InTheHand.WindowsMobile.PocketOutlook;
using InTheHand.WindowsMobile.PocketOutlook.ContextMenus;
using InTheHand.WindowsMobile.PocketOutlook.MessageInterception;

namespace InTheHand.Examples
{
    static class Program
    {
        static OutlookSession session;

        static void Main()
        {
            session = new OutlookSession();
            Run("tasks, with a recurrence", Tasks);
            Run("appointments, with a recurrence, an exception and recipients", Appointments);
            Run("contacts", Contacts);
            Run("change notifications", Notifications);
            Run("time zone from its index", TimeZones);
            Run("categories", Categories);
            Run("beam, show dialog, find on map", ItemCommands);
            Run("launch Pocket Outlook and Messaging", Launch);
            Run("e-mail and SMS accounts", Accounts);
            Run("SMS messages in the store", SmsStore);
            Run("send an SMS", SendSms);
            Run("intercept an incoming SMS", Intercept);
            Run("context-menu extension", MenuExtensionClick);
            session.Dispose();
        }

        static void Run(string job, ThreadStart action)
        {
            Console.WriteLine(job + ":");
            try
            {
                action();
            }
            catch (Exception e)
            {
                Console.WriteLine("  failed: " + e.GetType().Name + ": " + e.Message);
            }
        }

        // Lets the window messages the phone sends reach their windows.
        static void Pump(int milliseconds)
        {
            DateTime end = DateTime.Now.AddMilliseconds(milliseconds);
            while (DateTime.Now < end)
            {
                Application.DoEvents();
                Thread.Sleep(50);
            }
        }

        static void Tasks()
        {
            TaskCollection tasks = session.Tasks.Items;
            Task task = tasks.AddNew();
            task.Subject = "Call back";
            task.Importance = Importance.High;
            task.StartDate = DateTime.Today;
            task.DueDate = DateTime.Today.AddDays(1);
            task.RecurrencePattern.RecurrenceType = RecurrenceType.Weekly;
            task.RecurrencePattern.DaysOfWeekMask = DaysOfWeek.Monday | DaysOfWeek.Thursday;
            task.RecurrencePattern.Occurrences = 4;
            task.Update();
            Console.WriteLine("  added \"" + task.Subject + "\" (" + task.ItemId + "), " + tasks.Count + " task(s)");

            Task read = new Task(task.ItemId);
            Console.WriteLine("  read: " + read.Subject + ", " + read.Importance + ", due " + read.DueDate.ToShortDateString()
                + ", recurring " + read.IsRecurring + " (" + read.RecurrencePattern.RecurrenceType + " "
                + read.RecurrencePattern.DaysOfWeekMask + " x" + read.RecurrencePattern.Occurrences + ")");
            read.Complete = true;
            read.Update();
            Console.WriteLine("  edited: complete = " + new Task(task.ItemId).Complete);
            Task found = (Task)tasks.Find("[Subject] = \"Call back\"");
            Console.WriteLine("  found by subject: " + (found == null ? "(none)" : found.ItemId.ToString()));
            read.Delete();
            Console.WriteLine("  deleted, " + tasks.Count + " task(s)");
        }

        static void Appointments()
        {
            AppointmentCollection appointments = session.Appointments.Items;
            Appointment meeting = appointments.AddNew();
            DateTime start = DateTime.Today.AddDays(1).AddHours(9);
            meeting.Subject = "Stand-up";
            meeting.Location = "Room 1";
            meeting.Start = start;
            meeting.Duration = TimeSpan.FromMinutes(15);
            meeting.RecurrencePattern.RecurrenceType = RecurrenceType.Daily;
            meeting.RecurrencePattern.Occurrences = 5;
            meeting.Recipients.Add(new Recipient("Ann", "ann@example.com"));
            meeting.Update();
            Console.WriteLine("  added \"" + meeting.Subject + "\" at " + meeting.Start + ", " + meeting.Recipients.Count
                + " recipient(s), recurring " + meeting.IsRecurring);

            Appointment second = meeting.RecurrencePattern.GetOccurrence(start.AddDays(1));
            second.Subject = "Stand-up (moved)";
            second.Start = start.AddDays(1).AddHours(1);
            second.Update();
            Appointment read = (Appointment)PimItem.FromItemId(meeting.ItemId);
            Console.WriteLine("  exceptions: " + read.RecurrencePattern.Exceptions.Count);
            foreach (RecurrenceException exception in read.RecurrencePattern.Exceptions)
            {
                Console.WriteLine("    " + exception.OriginalDate.ToShortDateString() + ": "
                    + (exception.Deleted ? "deleted" : exception.AppointmentItem.Subject));
            }
            foreach (Recipient recipient in read.Recipients)
            {
                Console.WriteLine("  recipient: " + recipient.Name + " <" + recipient.Address + ">");
            }
            read.Delete();
            Console.WriteLine("  deleted, " + appointments.Count + " appointment(s)");
        }

        static void Contacts()
        {
            ContactCollection contacts = session.Contacts.Items;
            Contact contact = contacts.AddNew();
            contact.FirstName = "Ann";
            contact.LastName = "Lee";
            contact.MobileTelephoneNumber = "+15550100";
            contact.Email1Address = "ann@example.com";
            contact.CompanyName = "Example Ltd";
            contact.Birthday = new DateTime(1990, 5, 17);
            contact.Update();

            Contact read = new Contact(contact.ItemId);
            Console.WriteLine("  read: " + read.FirstName + " " + read.LastName + ", " + read.MobileTelephoneNumber + ", "
                + read.Email1Address + ", " + read.CompanyName + ", born " + read.Birthday.ToShortDateString());
            read.HomeTelephoneNumber = "+15550111";
            read.Update();
            Console.WriteLine("  edited: home " + new Contact(contact.ItemId).HomeTelephoneNumber + "; " + contacts.Count + " contact(s)");
            contacts.Remove(read);
            Console.WriteLine("  removed, " + contacts.Count + " contact(s)");
        }

        static void Notifications()
        {
            TaskCollection tasks = session.Tasks.Items;
            PimItemEventHandler added = delegate (object sender, PimItemEventArgs e) { Console.WriteLine("  added item " + e.ItemId); };
            PimItemEventHandler changed = delegate (object sender, PimItemEventArgs e) { Console.WriteLine("  changed item " + e.ItemId); };
            PimItemEventHandler deleted = delegate (object sender, PimItemEventArgs e) { Console.WriteLine("  deleted item " + e.ItemId); };
            tasks.ItemAdded += added;
            tasks.ItemChanged += changed;
            tasks.ItemDeleted += deleted;
            Task task = tasks.AddNew();
            task.Subject = "Watched";
            task.Update();
            Pump(500);
            task.Subject = "Watched, changed";
            task.Update();
            Pump(500);
            task.Delete();
            Pump(500);
            tasks.ItemAdded -= added;
            tasks.ItemChanged -= changed;
            tasks.ItemDeleted -= deleted;
        }

        static void Categories()
        {
            Task task = session.Tasks.Items.AddNew();
            task.Subject = "Filed";
            task.Categories = "Work, Calls";
            task.Update();
            Console.WriteLine("  " + string.Join(", ", session.Categories ?? new string[0]));
            task.Delete();
        }

        static void TimeZones()
        {
            // the phone's indexes of Pacific, Eastern, W. Europe and China time
            foreach (int i in new int[] { 4, 35, 110, 210 })
            {
                OutlookTimeZone zone = session.GetTimeZoneFromIndex(i);
                Console.WriteLine("  " + i + ": " + zone.StandardName + ", bias " + zone.Bias + " min, DST " + zone.SupportsDst
                    + ", UTC offset in July " + zone.GetUtcOffset(new DateTime(DateTime.Today.Year, 7, 1)));
            }
        }

        static void ItemCommands()
        {
            Task task = session.Tasks.Items.AddNew();
            task.Subject = "Beamed";
            task.Update();
            task.Beam();
            Console.WriteLine("  beamed \"" + task.Subject + "\"");
            task.ShowDialog();
            Console.WriteLine("  showed its dialog");
            task.Delete();

            Appointment appointment = session.Appointments.Items.AddNew();
            appointment.Subject = "Lunch";
            appointment.Location = "Main Street 1";
            appointment.Start = DateTime.Today.AddHours(12);
            appointment.Update();
            try
            {
                appointment.FindOnMap();
                Console.WriteLine("  found \"" + appointment.Location + "\" on the map");
            }
            finally
            {
                appointment.Delete();
            }
        }

        static void Launch()
        {
            PimApplication.DisplayCalendar(CalendarView.Week, DateTime.Today);
            PimApplication.DisplayContacts();
            PimApplication.DisplayTasks();
            MessagingApplication.DisplayComposeForm("SMS", "+15550100", "", "Hello");
            MessagingApplication.Synchronize();
            Console.WriteLine("  started Calendar (week view), Contacts, Tasks, the SMS compose form and a synchronisation");
        }

        static void Accounts()
        {
            foreach (EmailAccount account in session.EmailAccounts)
            {
                Console.WriteLine("  e-mail account: " + account.Name);
            }
            Console.WriteLine("  SMS account: " + (session.SmsAccount == null ? "(no phone)" : session.SmsAccount.Name));
        }

        static void SmsStore()
        {
            SmsAccount sms = session.SmsAccount;
            SmsMessage message = new SmsMessage("+15550100", "Stored by the example");
            message.Update();
            Console.WriteLine("  saved to Sent Items (" + sms.SentItems.Count + " message(s)) as " + message.ItemId);

            SmsMessage read = new SmsMessage(message.ItemId);
            Console.WriteLine("  read: \"" + read.Body + "\" to " + read.To[0].Address);
            read.MoveTo(sms.DeletedItems);
            Console.WriteLine("  moved: Sent Items " + sms.SentItems.Count + ", Deleted Items " + sms.DeletedItems.Count);
            read.Delete();
            Console.WriteLine("  deleted: Deleted Items " + sms.DeletedItems.Count);
            Console.WriteLine("  Inbox: " + sms.Inbox.Count + " message(s)");
        }

        static void SendSms()
        {
            new SmsMessage("+15550100", "Sent by the example").Send();
            Console.WriteLine("  sent to +15550100");
            try
            {
                new SmsMessage("12", "To nobody").Send();
                Console.WriteLine("  sent to 12");
            }
            catch (SmsException e)
            {
                Console.WriteLine("  to 12: " + e.GetType().Name + ": " + e.Message);
            }
        }

        static void Intercept()
        {
            using (MessageInterceptor interceptor = new MessageInterceptor(InterceptionAction.NotifyAndDelete))
            {
                interceptor.MessageCondition = new MessageCondition(MessageProperty.Body, MessagePropertyComparisonType.StartsWith, "Telvonex", false);
                interceptor.MessageReceived += delegate (object sender, MessageInterceptorEventArgs e)
                {
                    SmsMessage received = (SmsMessage)e.Message;
                    Console.WriteLine("  intercepted \"" + received.Body + "\" (" + received.To.Count + " address(es) on it)");
                };
                Console.WriteLine("  waiting 5 s for an incoming SMS starting \"Telvonex\" (rule " + interceptor.ApplicationLaunchId + ")");
                Pump(5000);
            }

            using (MessageInterceptor launcher = new MessageInterceptor(InterceptionAction.Notify))
            {
                launcher.MessageCondition = new MessageCondition(MessageProperty.Sender, MessagePropertyComparisonType.Equal, "+15550100");
                launcher.EnableApplicationLauncher("TelvonexExample", "/usr/bin/touch", "/tmp/telvonex-example-launched");
                Console.WriteLine("  launcher enabled: " + MessageInterceptor.IsApplicationLauncherEnabled("TelvonexExample")
                    + ", starts " + launcher.ApplicationToLaunch + " " + launcher.ApplicationArguments);
                launcher.DisableApplicationLauncher();
                Console.WriteLine("  launcher disabled: enabled = " + MessageInterceptor.IsApplicationLauncherEnabled("TelvonexExample"));
            }
        }

        static void MenuExtensionClick()
        {
            Contact contact = session.Contacts.Items.AddNew();
            contact.FirstName = "Ann";
            contact.LastName = "Lee";
            contact.FileAs = "Lee, Ann";
            contact.Update();
            using (MenuExtension menu = new MenuExtension("Send with Telvonex", ExtensibleMenu.Contacts))
            {
                menu.Click += delegate (object sender, MenuExtensionEventArgs e)
                {
                    foreach (PimItem item in e.SelectedItems)
                    {
                        Console.WriteLine("  chosen: " + item);
                    }
                };
                Console.WriteLine("  waiting 5 s for the menu item \"" + menu.Text + "\" to be chosen on contact " + contact.ItemId
                    + " (extension " + menu.ApplicationLaunchId + ")");
                Pump(5000);
            }
            contact.Delete();
        }
    }
}
