/*
 * Adapts a native PIM item collection to managed calls. Each method forwards to the underlying COM
 * object through PropertyGet or Invoke, using a fixed member number. Methods that return an item
 * pass the raw pointer through GetClass, which turns it into an IAppointment, IContact or ITask
 * wrapper. Methods that receive a pointer back pin a boxed IntPtr.Zero in a GCHandle, pass the
 * handle to Invoke and read the pointer from its target. The handle is freed in a finally block,
 * so the pin is released even when Invoke throws.
 */
using System;
using System.Runtime.InteropServices;
using InTheHand.Runtime.InteropServices;

namespace InTheHand.PimStore
{
	/// <summary>
	/// Wraps the native collection of PIM items.
	/// </summary>
	internal class IPOutlookItemCollection : ComObject
	{
		public IPOutlookItemCollection()
		{
		}

		// Returns the typed appointment, contact or task interface for an item pointer
		private object GetClass(IntPtr pItem)
		{
			// A zero pointer means there is no item, so null is returned without any Release.
			if (pItem == IntPtr.Zero)
			{
				return null;
			}

			IntPtr pInterface = IntPtr.Zero;

			// Interfaces are tried in the order appointment, contact, task, and the first one the
			// item supports wins. The matching path releases the original pointer because the
			// typed wrapper is built on the queried one.
			Guid iidAppointment = new Guid("5B43F691-202C-11d2-8F18-0000F87A4335");
			Marshal2.QueryInterface(pItem, ref iidAppointment, out pInterface);
			if (pInterface != IntPtr.Zero)
			{
				IAppointment appointment = (IAppointment)Marshal2.GetTypedObjectForIUnknown(pInterface, typeof(IAppointment));
				Marshal2.Release(pItem);
				return appointment;
			}

			Guid iidContact = new Guid("7F804E40-2010-11d2-8F18-0000F87A4335");
			Marshal2.QueryInterface(pItem, ref iidContact, out pInterface);
			if (pInterface != IntPtr.Zero)
			{
				IContact contact = (IContact)Marshal2.GetTypedObjectForIUnknown(pInterface, typeof(IContact));
				Marshal2.Release(pItem);
				return contact;
			}

			Guid iidTask = new Guid("37C78CE0-202C-11d2-8F18-0000F87A4335");
			Marshal2.QueryInterface(pItem, ref iidTask, out pInterface);
			if (pInterface != IntPtr.Zero)
			{
				ITask task = (ITask)Marshal2.GetTypedObjectForIUnknown(pInterface, typeof(ITask));
				Marshal2.Release(pItem);
				return task;
			}

			// When no known interface matches, the item pointer is still released and the caller
			// gets null.
			Marshal2.Release(pItem);
			return null;
		}

		public void Add(out object ppolItem)
		{
			// The property comes back as an int and becomes the pointer of the new item, which
			// GetClass then types.
			IntPtr pItem = new IntPtr((int)PropertyGet(28, InTheHand.Runtime.InteropServices.VarEnum.VT_I4));
			ppolItem = GetClass(pItem);
		}

		public void get_Count(out int pnCount)
		{
			pnCount = (int)PropertyGet(32, InTheHand.Runtime.InteropServices.VarEnum.VT_I4);
		}

		public void Find(string pwszRestriction, out object ppItem)
		{
			GCHandle handle = GCHandle.Alloc(IntPtr.Zero, GCHandleType.Pinned);
			try
			{
				Invoke(36, new object[] { pwszRestriction, handle });
				// If the handle's target still holds zero after the call, GetClass returns null,
				// so a search that finds nothing yields a null item.
				ppItem = GetClass((IntPtr)handle.Target);
			}
			finally
			{
				handle.Free();
			}
		}

		public void FindNext(out object ppItem)
		{
			GCHandle handle = GCHandle.Alloc(IntPtr.Zero, GCHandleType.Pinned);
			try
			{
				Invoke(40, new object[] { handle });
				ppItem = GetClass((IntPtr)handle.Target);
			}
			finally
			{
				handle.Free();
			}
		}

		public void Item(int iIndex, out object ppolItem)
		{
			GCHandle handle = GCHandle.Alloc(IntPtr.Zero, GCHandleType.Pinned);
			try
			{
				Invoke(44, new object[] { iIndex, handle });
				ppolItem = GetClass((IntPtr)handle.Target);
			}
			finally
			{
				handle.Free();
			}
		}

		public void Remove(int iIndex)
		{
			Invoke(48, new object[] { iIndex });
		}

		public void Restrict(string pwszRestriction, out IPOutlookItemCollection ppolItems)
		{
			GCHandle handle = GCHandle.Alloc(IntPtr.Zero, GCHandleType.Pinned);
			try
			{
				Invoke(52, new object[] { pwszRestriction, handle });
				// Unlike the item methods, the result is wrapped directly as another collection
				// rather than passed through GetClass.
				ppolItems = (IPOutlookItemCollection)Marshal2.GetTypedObjectForIUnknown((IntPtr)handle.Target, typeof(IPOutlookItemCollection));
			}
			finally
			{
				handle.Free();
			}
		}

		public void Sort(string pwszProperty, bool fDescending)
		{
			Invoke(56, new object[] { pwszProperty, fDescending });
		}

		public void get_IncludeRecurrences(out bool pfIncludeRecurrences)
		{
			pfIncludeRecurrences = (bool)PropertyGet(60, InTheHand.Runtime.InteropServices.VarEnum.VT_BOOL);
		}

		public void put_IncludeRecurrences(bool fIncludeRecurrences)
		{
			Invoke(64, new object[] { fIncludeRecurrences });
		}
	}
}
