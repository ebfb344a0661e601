/*
 * Wraps two PIM store COM interfaces, a folder and a recipient, as ComObject subclasses. Each
 * method passes the number from its matching index enum to the base Invoke or PropertyGet; getters
 * name the VARIANT type they expect and cast the result, and a call that returns a pointer through
 * an out argument uses a GCHandle as the slot.
 */
using System;

using InTheHand.Runtime.InteropServices;
using InTheHand.WindowsMobile.PocketOutlook;

namespace InTheHand.PimStore
{
	enum IFolderIndex
	{
		get_Items = 28,
		get_DefaultItemType = 32,
		AddItemToInfraredFolder = 40,
		SendToInfrared = 44,
	}

	class IFolder : ComObject
	{
		public void get_Items( out IPOutlookItemCollection ppolItems)
		{
			// The handle starts at IntPtr.Zero and serves as the out slot; after Invoke its Target
			// holds the collection pointer, and finally frees the handle even when Invoke throws.
			System.Runtime.InteropServices.GCHandle items = GCHandleHelper.Alloc(IntPtr.Zero);
			try
			{
				Invoke((int)IFolderIndex.get_Items, new object[] { items });
				IntPtr result = (IntPtr)items.Target;
				ppolItems = (IPOutlookItemCollection)Marshal2.GetTypedObjectForIUnknown(
					result, typeof(IPOutlookItemCollection));
			}
			finally
			{
				items.Free();
			}
		}

		public void get_DefaultItemType(out ItemType polItem)
		{
			polItem = (ItemType)base.PropertyGet((int)IFolderIndex.get_DefaultItemType, VarEnum.VT_I4);
		}

		public void AddItemToInfraredFolder(ItemType olItem, object polItem)
		{
			// polItem must be a ComObject, since otherwise the as cast yields null and the
			// GetHashCode call throws NullReferenceException.
			object[] parameters = new object[] {
                                               (int)olItem, (polItem as ComObject).GetHashCode(),
			                                   };
			Invoke((int)IFolderIndex.AddItemToInfraredFolder, parameters);
		}

		public void SendToInfrared()
		{
			Invoke((int)IFolderIndex.SendToInfrared);
		}
	}

	enum IRecipientIndex
	{
		put_Address = 28,
		get_Address = 32,
		get_Name = 36,
	}

	class IRecipient : ComObject
	{
		public void put_Address(string pwsz)
		{
			object[] parameters = new object[] { pwsz };
			Invoke((int)IRecipientIndex.put_Address, parameters);
		}

		public void get_Address(out string ppwsz)
		{
			ppwsz = (string)PropertyGet((int)IRecipientIndex.get_Address, VarEnum.VT_BSTR);
		}

		public void get_Name(out string ppwsz)
		{
			ppwsz = (string)PropertyGet((int)IRecipientIndex.get_Name, VarEnum.VT_BSTR);
		}
	}
}
