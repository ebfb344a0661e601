/*
 * Stand-in for the Compact Framework's Microsoft.WindowsCE.Forms.MessageWindow (the CF-only
 * assembly is absent on the desktop). A hidden Windows Forms control owns the window: every message
 * it receives reaches WndProc, and the base WndProc hands it on to the control's own processing.
 * PostMessage queues a message for a MessageWindow of this process; it reaches WndProc on the
 * thread that created the window, once that thread pumps messages. Messages to other windows are
 * dropped.
 */
using System;
using System.Collections;
using System.Windows.Forms;

namespace Microsoft.WindowsCE.Forms
{
	public class MessageWindow : IDisposable
	{
		private static Hashtable windows = Hashtable.Synchronized(new Hashtable());
		private HostControl host;
		private IntPtr hwnd;

		public MessageWindow()
		{
			host = new HostControl(this);
			hwnd = host.Handle;
			windows[hwnd] = this;
		}

		public IntPtr Hwnd
		{
			get { return hwnd; }
		}

		protected virtual void WndProc(ref Message m)
		{
			System.Windows.Forms.Message s = System.Windows.Forms.Message.Create(m.HWnd, m.Msg, m.WParam, m.LParam);
			host.BaseWndProc(ref s);
			m.Result = s.Result;
		}

		public static void PostMessage(ref Message m)
		{
			MessageWindow window = (MessageWindow)windows[m.HWnd];
			if (window != null)
			{
				Message posted = m;
				window.host.BeginInvoke((MethodInvoker)delegate { window.WndProc(ref posted); });
			}
		}

		public void Dispose()
		{
			windows.Remove(hwnd);
			host.Dispose();
		}

		private class HostControl : Control
		{
			private MessageWindow owner;

			internal HostControl(MessageWindow owner)
			{
				this.owner = owner;
			}

			protected override void WndProc(ref System.Windows.Forms.Message s)
			{
				Message m = Message.Create(s.HWnd, s.Msg, s.WParam, s.LParam);
				owner.WndProc(ref m);
				s.Result = m.Result;
			}

			internal void BaseWndProc(ref System.Windows.Forms.Message s)
			{
				base.WndProc(ref s);
			}
		}
	}
}
