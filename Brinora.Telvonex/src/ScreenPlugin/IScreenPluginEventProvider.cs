/*
 * A component that posts events (e.g. new messages) to the home-screen plugin, and the header
 * byte of a plugin queue message.
 */
namespace Brinora.Telvonex.ScreenPlugin
{
	public delegate void ScreenPluginEventPostedHandler(IScreenPluginEventProvider sender, string eventMsg);
	public delegate void ScreenPluginEventDismissedHandler(IScreenPluginEventProvider sender);

	public interface IScreenPluginEventProvider
	{
		event ScreenPluginEventPostedHandler EventPosted;
		event ScreenPluginEventDismissedHandler EventDismissed;
		void OnEventNoticed();
	}

	public enum MesssageHeader : byte
	{
		STATUS = 1,
		EVENT_POSTED = 2,
		EVENT_DISMISSED = 3,
		EXIT = 4
	}
}
