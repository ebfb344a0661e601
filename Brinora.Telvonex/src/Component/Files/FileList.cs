using System.Collections;

namespace Brinora.Telvonex.Component.Files
{
	/// <summary>
	/// Specialized collection class only for a set of file.	
	/// </summary>
	public class FileList
	{
        private ArrayList fInnerList;

        public object SyncRoot { get { return fInnerList.SyncRoot; } }

		public FileList()
		{
			fInnerList = new ArrayList();
		}
		
		/// <summary>
		/// Create a FileList with a initial capacity
		/// </summary>
		/// <param name="count">Initial capacity. Count of items will not be affected by this parameter.</param>
		public FileList(int count)
		{
			fInnerList = new ArrayList(count);
		}

        public int Add( AbstractFile value )
        {
            return fInnerList.Add(value);
        }

        public void Clear(  )
        {
            fInnerList.Clear();
        }

        public bool Contains( AbstractFile value )
        {
            return fInnerList.Contains(value);
        }

        public int IndexOf( AbstractFile value )
        {
            return fInnerList.IndexOf(value);
        }

        public void Insert( int index, AbstractFile value )
        {
            fInnerList.Insert(index,value);
        }

        public void Remove( AbstractFile value )
        {
            fInnerList.Remove(value);
        }

        public void RemoveAt( int index )
        {
            fInnerList.RemoveAt(index);
        }

        public AbstractFile this[ int index ]
        {
            get
            {
                return (AbstractFile)fInnerList[index];
            }
            set
            {
                fInnerList[index] = value;
            }
        }

        public int Count
        {
            get
            {
                return fInnerList.Count;
            }
        }

        public IEnumerator GetEnumerator(  )
        {
            return fInnerList.GetEnumerator();
        }

        /// <summary>
        /// Get a array containing AbstractFile instances all from this instance.
        /// </summary>
        /// <returns>An array of AbstractFile instance. Like AbstractFile[]</returns>
        public AbstractFile[] ToArray()
        {
            return (AbstractFile[]) fInnerList.ToArray(typeof(AbstractFile));
        }
	}
}
