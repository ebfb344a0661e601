/*
 * A read-only ICollection wrapper over a private ArrayList of widgets.
 */
using System;
using System.Collections;

namespace Brinora.Telvonex.Smartui
{
	public class SmartWidgetCollection : ICollection
	{
		internal SmartWidgetCollection(ArrayList controls)
		{
			// The internal constructor copies the elements, so later changes to the source list do
			// not show here. Each element is cast to SmartDrawable, and any other type throws
			// InvalidCastException.
			fList = new ArrayList();
			foreach (SmartDrawable c in controls)
			{
				fList.Add(c);
			}
		}
		
		#region ListWrap
		
		private ArrayList fList;
		
		public SmartWidgetCollection(int size)
		{
			// The size only sets the initial capacity; the collection starts empty.
			fList = new ArrayList(size);
		}
		
		public void CopyTo(Array array, int index)
		{
			fList.CopyTo(array, index);
		}
		
		public int Count
		{
			get
			{
				return fList.Count;
			}
		}
		
		public bool IsSynchronized
		{
			get
			{
				return fList.IsSynchronized;
			}
		}
		
		public object SyncRoot
		{
			get
			{
				return fList.SyncRoot;
			}
		}
		
		public System.Collections.IEnumerator GetEnumerator()
		{
			return fList.GetEnumerator();
		}
		#endregion
	}
}
