/*
 * Owns the session with the native PIM application. The constructor opens the platform-specific
 * database volume, creates a message window, logs on and builds the appointment, contact and task
 * folders. It then routes the window's added, changed and deleted notifications to the matching
 * folder's item collection. Dispose tears this down in order: folders, logoff, window, volume and
 * finally the COM object. The beam folder is created lazily on first use.
 */
using System;
using InTheHand.Runtime.InteropServices;
using InTheHand.WindowsCE;
using System.Windows.Forms;

namespace InTheHand.WindowsMobile.PocketOutlook
{
	/// <summary>
	/// This is an internal class that wraps the core PIM COM objects.
	/// </summary>
	class PoomStore : IDisposable
	{

		private PimStore.IPOutlookApp outlookApplication;
		private PimStore.PimStoreMessageWindow messageWindow;
		internal Volume volume;
		private AppointmentFolder appointments;
		private ContactFolder contacts;
		private TaskFolder tasks;
		private BeamFolder infrared;

		private bool disposed = false;

		public PoomStore()
		{
			outlookApplication = new PimStore.IPOutlookApp();

			volume = new Volume();

			// The volume path depends on the platform: a named file on Magneto, a fixed storage
			// path on Smartphone, and the parameterless default otherwise.
			if (Utilities.IsMagneto)
			{
				volume.Open("pim.vol", true);
			}
			else if (Utilities.IsSmartphone())
			{
				volume.Open(@"\Storage\mxip_initdb.vol");
			}
			else
			{
				volume.Open();
			}
			// The message window has to exist before Logon, because on Magneto its handle is
			// passed to Logon; other platforms log on with a zero handle.
			messageWindow = new PimStore.PimStoreMessageWindow(this);

			if (Utilities.IsMagneto)
			{
				outlookApplication.Logon(messageWindow.Hwnd);
			}
			else
			{
				outlookApplication.Logon(System.IntPtr.Zero);
			}

			appointments = new AppointmentFolder(outlookApplication);
			contacts = new ContactFolder(outlookApplication);
			tasks = new TaskFolder(outlookApplication);

			// Handlers are attached only after all three folders exist, because each handler
			// dereferences Appointments, Contacts or Tasks.
			messageWindow.ItemAdded += new PimItemEventHandler(messageWindow_ItemAdded);
			messageWindow.ItemChanged += new PimItemEventHandler(messageWindow_ItemChanged);
			messageWindow.ItemDeleted += new PimItemEventHandler(messageWindow_ItemDeleted);
		}

		private void messageWindow_ItemDeleted(object sender, PimItemEventArgs e)
		{
			// Folder types other than Calendar, Contact and Task match no case and are ignored.
			switch (e.folder)
			{
				case FolderType.Calendar:
					Appointments.Items.OnItemDeleted(e);
					break;
				case FolderType.Contact:
					Contacts.Items.OnItemDeleted(e);
					break;
				case FolderType.Task:
					Tasks.Items.OnItemDeleted(e);
					break;
			}
		}

		private void messageWindow_ItemChanged(object sender, PimItemEventArgs e)
		{
			switch (e.folder)
			{
				case FolderType.Calendar:
					Appointments.Items.OnItemChanged(e);
					break;
				case FolderType.Contact:
					Contacts.Items.OnItemChanged(e);
					break;
				case FolderType.Task:
					Tasks.Items.OnItemChanged(e);
					break;
			}
		}

		private void messageWindow_ItemAdded(object sender, PimItemEventArgs e)
		{
			switch (e.folder)
			{
				case FolderType.Calendar:
					Appointments.Items.OnItemAdded(e);
					break;
				case FolderType.Contact:
					Contacts.Items.OnItemAdded(e);
					break;
				case FolderType.Task:
					Tasks.Items.OnItemAdded(e);
					break;
			}
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected internal virtual void Dispose(bool disposing)
		{
			// Repeat calls return here, so teardown runs at most once.
			if (disposed)
			{
				return;
			}

			// The folders are disposed only on the disposing path, that is, when called through
			// Dispose().
			if (disposing)
			{
				if (contacts != null)
				{
					contacts.Dispose();
					contacts = null;
				}
				if (appointments != null)
				{
					appointments.Dispose();
					appointments = null;
				}
				if (tasks != null)
				{
					tasks.Dispose();
					tasks = null;
				}
				if (infrared != null)
				{
					infrared.Dispose();
					infrared = null;
				}
			}

			outlookApplication.Logoff();

			// make sure the logoff messages are evaluated in the MessageWindow before the MessageWindow is disposed.
			Application.DoEvents();

			if (messageWindow != null)
			{
				messageWindow.Dispose();
				messageWindow = null;
			}
			if (volume != null)
			{
				volume.Dispose();
				volume = null;
			}

			// The COM object is released after logoff and after the window and volume are gone.
			// Once outlookApplication is null, CreateItem and the other forwarding methods can no
			// longer be used.
			Marshal2.ReleaseComObject(outlookApplication);
			outlookApplication = null;

			disposed = true;

			// Keeps this instance reachable until the end of the method, so it cannot be finalized
			// while teardown is still running.
			GC.KeepAlive(this);
		}

		public object CreateItem(ItemType type)
		{
			object unk;
			outlookApplication.CreateItem(type, out unk);
			return unk;
		}

		public object GetItemFromOid(int oid)
		{
			object unk;
			outlookApplication.GetItemFromOid(oid, out unk);
			return unk;
		}
		public PimStore.ITimeZone GetTimeZoneFromIndex(int index)
		{
			PimStore.ITimeZone tz;
			outlookApplication.GetTimeZoneFromIndex(index, out tz);
			return tz;
		}

		public AppointmentFolder Appointments
		{
			get { return appointments; }
		}
		public ContactFolder Contacts
		{
			get { return contacts; }
		}
		public TaskFolder Tasks
		{
			get { return tasks; }
		}
		public BeamFolder Beam
		{
			get
			{
				// Created on first access and cached; Dispose disposes it only if it was ever
				// created.
				if (infrared == null)
				{
					infrared = new BeamFolder(outlookApplication);
				}
				return infrared;
			}
		}
	}
}
