/*
 * Hosts hidden windows that receive menu-click data as WM_COPYDATA and raise MenuClicked with the
 * selected items. Create builds a window either on the calling thread or on one shared pump
 * thread. It starts that thread on first use and later asks it for new windows by posting
 * WM_NEWWINDOW. The static windows list holds the pumped handles, and its first entry is where the
 * pump's requests go. WndProc queues the payload and posts itself WM_MENUCLICKED, so the event
 * fires from the message loop after the copy-data send has returned. Disposing the last pumped
 * window stops the pump.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;
using InTheHand.WindowsCE;
using InTheHand.WindowsCE.Forms;
using System.Threading;

namespace InTheHand.WindowsMobile.PocketOutlook.ContextMenus
{
	internal class MenuMessageWindow : InTheHand.WindowsCE.Forms.MessageWindow2, IDisposable
	{ 
		internal const string WindowPrefix = "MenuExtension_";
		const int WM_QUIT = 0x0012;
		const int WM_COPYDATA = 0x004A;
		const int WM_APP = 0x8000;
		const int WM_MENUCLICKED = WM_APP + 1;
		const int WM_NEWWINDOW = WM_APP + 2;
		/// <summary>
		/// Written by the pump thread while its loop runs; StopMessagePump spins until it clears.
		/// </summary>
		static bool pumping = false;
		static ArrayList windows = new ArrayList();
		/// <summary>
		/// Hand-off slot: the pump thread stores each window it creates here, and Create polls
		/// until it is non-null.
		/// </summary>
		static MenuMessageWindow newWindow = null;
		static Thread pumpThread = null;
		protected Queue messageQueue;


		public event MenuExtensionEventHandler MenuClicked;


		public MenuMessageWindow() 
			: base() 
		{ 
			messageQueue = new Queue();
		}
		

		public static MenuMessageWindow Create(bool useCustomMessagePump)
		{
			// The type lock serializes callers, so only one waits on the newWindow hand-off at a
			// time.
			lock (typeof(MenuMessageWindow))
			{
				MenuMessageWindow mmw = null;

				if (useCustomMessagePump)
				{
					newWindow = null;
					
					if (pumpThread == null)
					{						
						pumpThread = new Thread(new ThreadStart(MessagePump));			
						pumpThread.Start();						
						while (newWindow == null) Thread.Sleep(100);
						mmw = newWindow;
					}
					else
					{						
						Microsoft.WindowsCE.Forms.Message message = new Microsoft.WindowsCE.Forms.Message();
						message.Msg = WM_NEWWINDOW;
						// The request is posted to the first pumped window, so GetMessage on the
						// pump thread receives it and the new window is created on that thread.
						message.HWnd = (IntPtr) windows[0];
						Microsoft.WindowsCE.Forms.MessageWindow.PostMessage(ref message);

						while (newWindow == null)
							Thread.Sleep(100);

						mmw = newWindow;
					}

					newWindow = null;
				}
			
				else
					mmw = new MenuMessageWindow();
			
				return(mmw);
			}
		}
	

		/// <summary>Release the window handle and other operating system resources.</summary>
		public new void Dispose()
		{
			// Windows built on the caller's thread are not in the list. The pump is stopped only
			// for the last pumped window, and before removal, because StopMessagePump posts to
			// windows[0].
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
			MenuMessageWindow firstWindow = new MenuMessageWindow();
			lock (windows)
				windows.Add(firstWindow.Hwnd);
			pumping = true;
			newWindow = firstWindow;
			
			InTheHand.WindowsCE.NativeMethods.MSG msg;
			// GetMessage returns false on WM_QUIT, which ends the loop. WM_NEWWINDOW is handled
			// here instead of being dispatched, and every message is followed by a half-second
			// pause.
			while (InTheHand.WindowsCE.NativeMethods.GetMessage(out msg, IntPtr.Zero, 0, 0))
			{
				if (msg.message == WM_NEWWINDOW)
				{
					MenuMessageWindow addedWindow = new MenuMessageWindow();
					lock (windows)
						windows.Add(addedWindow.Hwnd);
					newWindow = addedWindow;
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
						// The payload is a run of 8-byte records with the object id in the second
						// four bytes. A cbData of 24 gives three ids, read at offsets 4, 12 and
						// 20, and dwData gives the item type.
						InTheHand.WindowsCE.NativeMethods.COPYDATASTRUCT copyData;			

						//Marshal data from Pointer to Struct
						copyData = (InTheHand.WindowsCE.NativeMethods.COPYDATASTRUCT)
							(Marshal.PtrToStructure(msg.LParam, typeof(InTheHand.WindowsCE.NativeMethods.COPYDATASTRUCT)));
		
						//Instantiate a new integer array for item oids.
						int[] oids = new int[copyData.cbData/8];

						//Marshal the object ids to the array.
						for (int i = 0; i<oids.Length; i++)
							oids[i] = Marshal.ReadInt32(copyData.lpData, 8*i + 4);					
				
						ItemType it = (ItemType)copyData.dwData;
					
						//Enqueue the object ids and item type to the message queue.				
						messageQueue.Enqueue(oids);
						// Ids and type are queued as a pair and must be dequeued in the same
						// order.
						messageQueue.Enqueue(it);


						//Post a temporary window message to resume with an event raising.
						Microsoft.WindowsCE.Forms.Message pMessage = 
							Microsoft.WindowsCE.Forms.Message.Create(Hwnd, 
							WM_MENUCLICKED, IntPtr.Zero, IntPtr.Zero);

						// The posted message defers the event until the send returns; an exception
						// while reading the payload drops the click without notice.
						Microsoft.WindowsCE.Forms.MessageWindow.PostMessage(ref pMessage);
					}

					catch (Exception) { }
					break;


				case WM_MENUCLICKED:

					// A WM_MENUCLICKED with nothing queued is ignored.
					if (messageQueue.Count > 0)
					{
						int[] oids = (int[])messageQueue.Dequeue();
						ItemType it = (ItemType) messageQueue.Dequeue();				
						
						if (MenuClicked != null)
							MenuClicked(this, new MenuExtensionEventArgs(oids, it));
					}
					break;
			}

		base.WndProc(ref msg);
		}
	}
}
