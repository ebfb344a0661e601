/*
 * Turns the object ids sent with a menu click into PIM items of the given type. A zero id leaves a
 * null slot, so ids {5, 0, 9} give an item, null and an item, keeping the sender's order and
 * length.
 */
using System;

namespace InTheHand.WindowsMobile.PocketOutlook.ContextMenus
{
	/// <summary>MenuExtension event arguments.</summary>
	public class MenuExtensionEventArgs : EventArgs
	{ 		
		PimItem[] items;
	
		internal MenuExtensionEventArgs(int[] oids, ItemType type) 
		{ 
			this.items = new PimItem[oids.Length];
			for (int i = 0; i < items.Length; i++)
			{
				if (oids[i] == 0) continue;

				switch (type)
				{
					case ItemType.Appointment:
						items[i] = new Appointment(new ItemId(oids[i]));
						break;
					case ItemType.Contact:
						items[i] = new Contact(new ItemId(oids[i]));
						break;
					case ItemType.Task:
						items[i] = new Task(new ItemId(oids[i]));
						break;
					default:
						// For any other type, the item id decides the concrete class.
						items[i] = PimItem.FromItemId(new ItemId(oids[i]));
						break;
				}
			}
		}
		
		/// <summary>
		/// An array of Outlook Items.
		/// </summary>
		public PimItem[] SelectedItems 
		{
			get 
			{ 
				return(items);
			}
		}
	}
}
