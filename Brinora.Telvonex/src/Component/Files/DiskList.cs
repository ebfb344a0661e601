using System;
using System.Collections;

namespace Brinora.Telvonex.Component.Files
{
	public class DiskList
	{
		private ArrayList fInnerList;
		public object SyncRoot { get{ return fInnerList.SyncRoot; } }

		public DiskList()
		{
			fInnerList = new ArrayList(20);
		}

		public int Add(object value)
		{
			return fInnerList.Add(value);
		}

		public void Clear()
		{
			fInnerList.Clear();
		}

		public bool Contains(AbstractDisk value)
		{
			return fInnerList.Contains(value);
		}

		public int IndexOf(AbstractDisk value)
		{
			return fInnerList.IndexOf(value);
		}

		public void Insert(int index, AbstractDisk value)
		{
			fInnerList.Insert(index, value);
		}

		public void Remove(AbstractDisk value)
		{
			fInnerList.Remove(value);
		}

		public void RemoveAt(int index)
		{
			fInnerList.RemoveAt(index);
		}

		public AbstractDisk this[int index] 
		{
			get { return (AbstractDisk)fInnerList[index]; }
			set { fInnerList[index] = value; }
		}

		public int Count { get { return fInnerList.Count; } }
		public IEnumerator GetEnumerator()
		{
			return fInnerList.GetEnumerator();
		}

		public AbstractDisk[] ToArray()
		{
			return (AbstractDisk[])fInnerList.ToArray(typeof(AbstractDisk));
		}
	}
}
