/*
 * Hosts hidden windows that receive an item id as WM_COPYDATA and raise MessageReceived with the
 * matching text message. Create builds a window either on the caller's thread or by asking one
 * shared pump thread, which hands the window back through the static newWindow slot. The static
 * windows list records the pumped handles, and its first entry is the pump's address. WndProc
 * queues the id and posts WM_MESSAGERECEIVED to itself, so the item is loaded and the event raised
 * after the sender's copy-data call has finished.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;
using InTheHand.WindowsCE;
using InTheHand.WindowsCE.Forms;
using System.Threading;

namespace InTheHand.WindowsMobile.PocketOutlook.MessageInterception
{
	internal class MessagingMessageWindow : InTheHand.WindowsCE.Forms.MessageWindow2, IDisposable
	{ 
		internal const string WindowPrefix = "MAPIMessageIntercept_";
		const int WM_QUIT = 0x0012;
		const int WM_COPYDATA = 0x004A;
		const int WM_APP = 0x8000;
		const int WM_MESSAGERECEIVED = WM_APP + 1;
		const int WM_NEWWINDOW = WM_APP + 2;
		/// <summary>
		/// True while the pump loop runs; cleared once GetMessage returns false.
		/// </summary>
		static bool pumping = false;
		static ArrayList windows = new ArrayList();
		static MessagingMessageWindow newWindow = null;
		/// <summary>
		/// Shared pump thread; null until the first pumped window is requested and again after
		/// StopMessagePump.
		/// </summary>
		static Thread pumpThread = null;
		protected Queue messageQueue;

		public event MessageInterceptorEventHandler MessageReceived;

		public MessagingMessageWindow() 
			: base() 
		{ 
			messageQueue = new Queue();
		}
		

		public static MessagingMessageWindow Create(bool useCustomMessagePump)
		{
			// Holding the type lock keeps two callers from racing over the newWindow hand-off.
			lock (typeof(MessagingMessageWindow))
			{
				MessagingMessageWindow mmw = null;

				if (useCustomMessagePump)
				{
					newWindow = null;
					
					if (pumpThread == null)
					{						
						pumpThread = new Thread(new ThreadStart(MessagePump));			
						// The caller then polls every 100 ms until the new thread has created its
						// first window.
						pumpThread.Start();						
						while (newWindow == null) Thread.Sleep(100);
						mmw = newWindow;
					}
					else
					{						
						Microsoft.WindowsCE.Forms.Message message = new Microsoft.WindowsCE.Forms.Message();
						message.Msg = WM_NEWWINDOW;
						message.HWnd = (IntPtr) windows[0];
						// The request goes to the pump's first window, so the pump thread receives
						// it and creates the window on that thread.
						Microsoft.WindowsCE.Forms.MessageWindow.PostMessage(ref message);

						while (newWindow == null)
							Thread.Sleep(100);

						mmw = newWindow;
					}

					newWindow = null;
				}
			
				else
					mmw = new MessagingMessageWindow();
			
				return(mmw);
			}
		}
	

		/// <summary>Release the window handle and other operating system resources.</summary>
		public new void Dispose()
		{
			// Only pumped windows are listed. Disposing the last one posts WM_QUIT and waits for
			// the pump to end before its handle is removed.
			lock (windows)
			{
				if (windows.Contains(Hwnd))
				{
					if (windows.Count == 1)
						StopMessagePump();
	
					windows.Remove(Hwnd);
				}
			}
			
			base.Dispose();
			GC.SuppressFinalize(this);		
		}
	

		static void MessagePump()
		{
			MessagingMessageWindow first = new MessagingMessageWindow();
			lock (windows)
				windows.Add(first.Hwnd);
			pumping = true;
			newWindow = first;
			
			InTheHand.WindowsCE.NativeMethods.MSG msg;
			while (InTheHand.WindowsCE.NativeMethods.GetMessage(out msg, IntPtr.Zero, 0, 0))
			{
				// WM_NEWWINDOW is acted on in the loop itself rather than dispatched to a window
				// procedure.
				if (msg.message == WM_NEWWINDOW)
				{
					MessagingMessageWindow created = new MessagingMessageWindow();
					lock (windows)
						windows.Add(created.Hwnd);
					newWindow = created;
				}			
				else
					InTheHand.WindowsCE.NativeMethods.DispatchMessage(ref msg);

				// A handler that stopped the pump leaves the loop here, because its WM_QUIT went
				// to the window it disposed and is discarded with it.
				if (pumpThread != Thread.CurrentThread)
					break;

				Thread.Sleep(500);
			}

			if (pumpThread == Thread.CurrentThread)
				pumping = false;
		}


		protected static void StopMessagePump()
		{
			if (pumping)
			{
				Microsoft.WindowsCE.Forms.Message message = new Microsoft.WindowsCE.Forms.Message();
				message.HWnd = (IntPtr) windows[0];
				message.Msg = WM_QUIT;
				Microsoft.WindowsCE.Forms.MessageWindow.PostMessage(ref message);

				// Blocks, polling every 100 ms, until the pump loop has exited, unless called on
				// the pump thread itself, whose loop exits once the current message returns.
				if (Thread.CurrentThread == pumpThread)
					pumping = false;
				else
					while (pumping == true)
						Thread.Sleep(100);
			
				pumpThread = null;
			}		
		}


		// Override to intercept messages for this window...
		protected override void WndProc(ref Microsoft.WindowsCE.Forms.Message msg)
		{
			switch(msg.Msg)
			{
				case WM_COPYDATA:

					try
					{
						// All cbData bytes of the payload become the item id, with no length or
						// layout check.
						InTheHand.WindowsCE.NativeMethods.COPYDATASTRUCT copyData;			

						//Marshal data from Pointer to Struct
						copyData = (InTheHand.WindowsCE.NativeMethods.COPYDATASTRUCT)
							(Marshal.PtrToStructure(msg.LParam, typeof(InTheHand.WindowsCE.NativeMethods.COPYDATASTRUCT)));
		
						//Instantiate a new byte array for the item id.
						byte[] arrayData = new byte[copyData.cbData];

						//Marshal the item id to the array.
						Marshal.Copy(copyData.lpData, arrayData, 0, arrayData.Length);

						ItemId id = new ItemId(arrayData);
						
						//Enqueue the item id to the message queue.				
						messageQueue.Enqueue(id);

						//Post a temporary window message to resume with an event raising.
						Microsoft.WindowsCE.Forms.Message pMessage = 
							Microsoft.WindowsCE.Forms.Message.Create(Hwnd, 
							WM_MESSAGERECEIVED, IntPtr.Zero, IntPtr.Zero);

						// The lookup is deferred through a posted message until the send has
						// returned; any exception while copying the payload is swallowed and that
						// message is lost.
						Microsoft.WindowsCE.Forms.MessageWindow.PostMessage(ref pMessage);
					}

					catch (Exception) { }
					break;


				case WM_MESSAGERECEIVED:

					if (messageQueue.Count > 0)
					{
						ItemId id = (ItemId)messageQueue.Dequeue();

						// Without a subscriber the id is still dequeued, keeping the queue in step
						// with the posted messages.
						if (MessageReceived != null)
						{

							Message m = null;

							try
							{
								// If the id cannot be opened as an SmsMessage, no event is raised.
								m = new SmsMessage(id, true);	
							}

							catch(Exception)
							{
								m = null;
							}

							if (m != null)
							{
								MessageReceived(this, new MessageInterceptorEventArgs(m));
							}
						}					
					}
					break;
			}

			base.WndProc(ref msg);
		}
	}
}
