/*
 * Receives PIM store change notifications in a hidden window and raises ItemAdded, ItemChanged or
 * ItemDeleted. Unless Utilities.IsMagneto is true, the constructor opens the appointment, contact
 * and task databases with this window's handle in the notification block. It maps each database
 * object id to its folder, and database messages are decoded through that map. Messages from
 * PIM_ITEM_CREATED_LOCAL upward carry the folder themselves and tell local changes from remote
 * ones. Dispose closes the database handles.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;
using Microsoft.WindowsCE.Forms;
using InTheHand.WindowsMobile.PocketOutlook;

namespace InTheHand.PimStore
{
	internal class PimStoreMessageWindow : MessageWindow, IDisposable
	{
		const int DB_CEOID_CREATED = 0x0401;
		const int DB_CEOID_RECORD_DELETED = 0x0403;
		const int DB_CEOID_CHANGED = 0x0406; 
		
		const int PIM_ITEM_CREATED_LOCAL = 0x8100;
		const int PIM_ITEM_DELETED_LOCAL = 0x8101;
		const int PIM_ITEM_CHANGED_LOCAL = 0x8102;
	
		const int PIM_ITEM_CREATED_REMOTE = 0x8105;
		const int PIM_ITEM_DELETED_REMOTE = 0x8106;
		const int PIM_ITEM_CHANGED_REMOTE = 0x8107;
				
		PoomStore parent;
		
		public event PimItemEventHandler ItemAdded;
		public event PimItemEventHandler ItemChanged;
		public event PimItemEventHandler ItemDeleted;

		/// <summary>
		/// Handles from the three opens; Dispose closes and zeroes each one, skipping zero slots.
		/// </summary>
		uint[] handles = new uint[3];
		/// <summary>
		/// Maps each database object id returned by CeOpenDatabaseEx to its folder, keyed as the
		/// lParam of database notifications arrives.
		/// </summary>
		Hashtable tables = new Hashtable();

		[DllImport("coredll.dll", SetLastError = true)]
		static extern uint CeOpenDatabaseEx( 
			InTheHand.WindowsCE.CEGuid pceguid, 
			out int oidDbase, 
			string tableName, 
			uint sortProperty, 
			int flags, 
			byte[] notification);
		
		[DllImport("coredll.dll", SetLastError=true)]
		static extern int CloseHandle(uint hObject);

		public PimStoreMessageWindow(PoomStore parent) : base()
		{
			this.parent = parent;
			
			if (!Utilities.IsMagneto)
			{
				byte[] notification = new byte[20];
				
				BitConverter.GetBytes(notification.Length).CopyTo(notification, 0);
				// The same notification block, with this window's handle at offset 4, is passed to
				// all three opens.
				BitConverter.GetBytes((int)Hwnd).CopyTo(notification, 4);
				
				int handle;
				
				handles[0] = CeOpenDatabaseEx(parent.volume.Guid, out handle, "Appointments Database", 0, 0, notification);
				tables.Add(handle, FolderType.Calendar);
				handles[1] = CeOpenDatabaseEx(parent.volume.Guid, out handle, "Contacts Database", 0, 0, notification);
				tables.Add(handle, FolderType.Contact);
				handles[2] = CeOpenDatabaseEx(parent.volume.Guid, out handle, "Tasks Database", 0, 0, notification);
				tables.Add(handle, FolderType.Task);
			}
			
		}
		
		protected override void WndProc(ref Microsoft.WindowsCE.Forms.Message m)
		{		
			// Only messages above 1024 are examined, but every message still reaches base.WndProc.
			if (m.Msg > 1024)
			{
				if (m.Msg >= PIM_ITEM_CREATED_LOCAL)
				{
					// wParam is the object id and the low 16 bits of lParam the folder, so an
					// lParam of 0x00010002 gives folder 2.
					PimItemEventArgs e = new PimItemEventArgs((int)m.WParam, (FolderType)(short)(int)m.LParam);
					
					switch((uint)m.Msg)
					{
						case PIM_ITEM_CREATED_LOCAL:
							e.local = true;
							OnItemAdded(e);
							break;
						case PIM_ITEM_CREATED_REMOTE:
							OnItemAdded(e);
							break;
						case PIM_ITEM_CHANGED_LOCAL:
							e.local = true;
							OnItemChanged(e);
							break;
						case PIM_ITEM_CHANGED_REMOTE:
							OnItemChanged(e);
							break;
						case PIM_ITEM_DELETED_LOCAL:
							e.local = true;
							OnItemDeleted(e);
							break;
						case PIM_ITEM_DELETED_REMOTE:
							OnItemDeleted(e);
							break;
					}
				}
				else
				{
					
					// Database messages carry the object id in wParam and the database's object id
					// in lParam, which selects the folder from tables; an id not in the map gives
					// null, and the cast throws.
					PimItemEventArgs e = new PimItemEventArgs((int)m.WParam, 0);
					
					int handle = m.LParam.ToInt32();
					
					e.folder = (FolderType)tables[handle];
					
					switch((uint)m.Msg)
					{
						case DB_CEOID_CREATED:
							OnItemAdded(e);
							break;
						case DB_CEOID_CHANGED:
							OnItemChanged(e);
							break;
						case DB_CEOID_RECORD_DELETED:
							OnItemDeleted(e);
							break;
						default:
							break;
					}
				} //else
			}
			
			base.WndProc (ref m);
		} //WndProc

		protected void OnItemAdded (PimItemEventArgs e)
		{
			if (ItemAdded != null)
			{
				ItemAdded(this, e);
			}
		}
		
		protected void OnItemChanged (PimItemEventArgs e)
		{
			if (ItemChanged != null)
			{
				ItemChanged(this, e);
			}
		}
		
		protected void OnItemDeleted (PimItemEventArgs e)
		{
			if (ItemDeleted != null)
			{
				ItemDeleted(this, e);
			}
		}
		
		
		public new void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
		
		~PimStoreMessageWindow()
		{
			Dispose(false);
		}
		
		/// <summary>
		/// Runs on both the explicit and finalizer paths; zeroing each handle makes a repeated call
		/// skip it.
		/// </summary>
		protected void Dispose(bool disposing)
		{
			for (int i = 0; i < handles.Length; i++)
			{
				if (handles[i] != 0)
				{
					CloseHandle(handles[i]);
					handles[i] = 0;
				}
			}
			
			base.Dispose();
		}
	}
}
