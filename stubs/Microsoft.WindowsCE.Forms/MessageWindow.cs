/*
 * Stand-in for the Compact Framework's Microsoft.WindowsCE.Forms.MessageWindow (the CF-only
 * assembly is absent on the desktop). A hidden Windows Forms control owns the window: every message
 * it receives reaches WndProc, and the base WndProc hands it on to the control's own processing.
 * Each window registers with the stand-in phone (stubs/device, windows.c), which keeps the posted
 * messages: PostMessage (from here or from the phone) queues one there, and it reaches WndProc on
 * the thread that created the window, once that thread pumps messages: its Windows Forms loop, or
 * the phone's GetMessage/DispatchMessage for a thread that pumps itself. Messages sent by the phone
 * (SendMessage) reach WndProc at once. Messages to other windows are dropped.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Microsoft.WindowsCE.Forms
{
	public class MessageWindow : IDisposable
	{
		private static Hashtable windows = Hashtable.Synchronized(new Hashtable());
		private HostControl host;
		private IntPtr hwnd;

		private delegate IntPtr PhoneCallback(IntPtr hwnd, int msg, IntPtr wparam, IntPtr lparam, int posted);
		private static PhoneCallback phoneCallback = FromPhone;

		[DllImport("coredll.dll")]
		private static extern void MessageWindowRegister(IntPtr hwnd, PhoneCallback callback);
		[DllImport("coredll.dll")]
		private static extern void MessageWindowUnregister(IntPtr hwnd);
		[DllImport("coredll.dll")]
		private static extern bool MessageWindowNext(IntPtr hwnd, out int msg, out IntPtr wparam, out IntPtr lparam);
		[DllImport("coredll.dll", EntryPoint = "PostMessage")]
		private static extern bool PostNative(IntPtr hwnd, int msg, IntPtr wparam, IntPtr lparam);

		public MessageWindow()
		{
			host = new HostControl(this);
			hwnd = host.Handle;
			windows[hwnd] = this;
			MessageWindowRegister(hwnd, phoneCallback);
		}

		// A message posted to (posted 1) or sent to the window by the phone.
		private static IntPtr FromPhone(IntPtr hwnd, int msg, IntPtr wparam, IntPtr lparam, int posted)
		{
			MessageWindow window = (MessageWindow)windows[hwnd];
			if (window == null)
				return IntPtr.Zero;
			if (posted != 0)
			{
				if (window.host.IsHandleCreated)
					window.host.BeginInvoke((MethodInvoker)window.TakePosted);
				return IntPtr.Zero;
			}
			Message m = Message.Create(hwnd, msg, wparam, lparam);
			window.WndProc(ref m);
			return m.Result;
		}

		private void TakePosted()
		{
			int msg;
			IntPtr wparam, lparam;
			while (MessageWindowNext(hwnd, out msg, out wparam, out lparam))
			{
				Message m = Message.Create(hwnd, msg, wparam, lparam);
				WndProc(ref m);
			}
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
			PostNative(m.HWnd, m.Msg, m.WParam, m.LParam);
		}

		public void Dispose()
		{
			MessageWindowUnregister(hwnd);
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
