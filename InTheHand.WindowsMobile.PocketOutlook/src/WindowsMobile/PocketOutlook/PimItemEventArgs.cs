/*
 * Event data for a PIM store change: the item's object id, its folder, and whether the change was
 * local, which the store window sets after construction.
 */
using System;

namespace InTheHand.WindowsMobile.PocketOutlook
{
	/// <summary>
	/// Holds event data.
	/// </summary>
	public class PimItemEventArgs : EventArgs
	{
		int oid;		
		internal FolderType folder;
		internal bool local = false;

		internal PimItemEventArgs(int oid, FolderType folder)
		{
			this.oid = oid;
			this.folder = folder;
		}
		
		public ItemId ItemId
		{ 
			get
			{ 
				return(new ItemId(oid)); 
			}
		}


		public bool Local
		{ 
			get
			{ 
				return(local); 
			}
		}
	}
}
