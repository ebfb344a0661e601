/*
 * Feeds the home-screen plugin with the connection status and the events that components post.
 * There is no home screen outside the device, so the plugin keeps the last status and the open
 * events of each provider as the messages it would show.
 */
using System;
using System.Collections;
using Brinora.Telvonex.Net;

namespace Brinora.Telvonex.ScreenPlugin
{
	public class MoScreenPlugin : ICommunicatorStatusListener, IDisposable
	{
		private Message fStatus;
		private ArrayList fProviders = new ArrayList();
		private Hashtable fEvents = Hashtable.Synchronized(new Hashtable());

		public MoScreenPlugin()
		{
		}

		public void SendStatusMessage(string status)
		{
			fStatus = new Message(MesssageHeader.STATUS, status);
		}

		public void AddEventProvider(IScreenPluginEventProvider provider)
		{
			lock (fProviders)
			{
				if (fProviders.Contains(provider)) return;
				fProviders.Add(provider);
			}
			provider.EventPosted += new ScreenPluginEventPostedHandler(OnEventPosted);
			provider.EventDismissed += new ScreenPluginEventDismissedHandler(OnEventDismissed);
		}

		private void OnEventPosted(IScreenPluginEventProvider sender, string eventMsg)
		{
			fEvents[sender] = new Message(MesssageHeader.EVENT_POSTED, eventMsg);
		}

		private void OnEventDismissed(IScreenPluginEventProvider sender)
		{
			fEvents.Remove(sender);
		}

		public void CommunicatorStatusChanged(ICommunicator communicator, CommunicatorStatus status)
		{
			switch (status)
			{
				case CommunicatorStatus.ONLINE:
					SendStatusMessage(StringResources.INST.Get("ONLINE"));
					break;
				case CommunicatorStatus.CONNECTING:
				case CommunicatorStatus.TO_AUTHENTICATE:
					SendStatusMessage(StringResources.INST.Get("LOGIN_IN_PROGRESS"));
					break;
				default:
					SendStatusMessage(StringResources.INST.Get("OFFLINE"));
					break;
			}
		}

		public void Dispose()
		{
			lock (fProviders)
			{
				foreach (IScreenPluginEventProvider provider in fProviders)
				{
					provider.EventPosted -= new ScreenPluginEventPostedHandler(OnEventPosted);
					provider.EventDismissed -= new ScreenPluginEventDismissedHandler(OnEventDismissed);
				}
				fProviders.Clear();
			}
			fEvents.Clear();
			fStatus = new Message(MesssageHeader.EXIT);
		}
	}
}
