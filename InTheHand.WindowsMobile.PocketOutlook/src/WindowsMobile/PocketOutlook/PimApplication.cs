using System;
using InTheHand.Diagnostics;

namespace InTheHand.WindowsMobile.PocketOutlook
{
	/// <summary>
	/// Provides methods to display core Pocket PC applications.
	/// </summary>
	public class PimApplication
	{
        private PimApplication()
        {
        }

		/// <summary>
		/// Opens the Calendar application.
		/// </summary>
		public static void DisplayCalendar()
		{
            // launch the pocket outlook calendar
            const string app = "poutlook.exe";
            Process.Start(app, "calendar");
		}

		/// <summary>
		/// Opens the Calendar application to the specified CalendarView.
		/// </summary>
		/// <param name="view">The new CalendarView for the Calendar application.</param>
		public static void DisplayCalendar(CalendarView view)
		{
            // launch the pocket outlook calendar
            const string app = "poutlook.exe";
            Process.Start(app, "calendar -v" + (char)view);
		}

		/// <summary>
		/// Opens the Calendar application to the specified CalendarView and DateTime.
		/// </summary>
		/// <param name="view">The new CalendarView of Calendar application.</param>
		/// <param name="date">The new DateTime for the Calendar application.</param>
		public static void DisplayCalendar(CalendarView view, System.DateTime date)
		{
            // launch the pocket outlook calendar
            const string app = "poutlook.exe";
            Process.Start(app, "calendar -v" + (char)view + " -d" + date.ToString("yyyyMMdd"));
		}
		/// <summary>
		/// Opens the Contacts application.
		/// </summary>
		public static void DisplayContacts()
		{
            // launch the pocket outlook contacts
            const string app = "poutlook.exe";
            Process.Start(app, "contacts");

		}

		/// <summary>
		/// Opens the Tasks application.
		/// </summary>
		public static void DisplayTasks()
		{
            // launch the pocket outlook tasks
            const string app = "poutlook.exe";
            Process.Start(app, "tasks");
		}
	}
}
