/*
 * Asks the phone to set a named event whenever a system event happens (CeRunAppAtEvent).
 */
using System.Runtime.InteropServices;

namespace Brinora.Telvonex.Native
{
	public sealed class Notify
	{
		private const string NAMED_EVENT_PREFIX = "\\\\.\\Notifications\\NamedEvents\\";

		[DllImport("coredll.dll", CharSet = CharSet.Unicode)]
		private static extern int CeRunAppAtEvent(string appName, int whichEvent);

		private Notify()
		{
		}

		public static void SetEventAtEvent(NamedEvent namedEvent, NotificationEvent notificationEvent)
		{
			CeRunAppAtEvent(NAMED_EVENT_PREFIX + namedEvent.Name, (int)notificationEvent);
		}
	}
}
