using System;
using System.Collections;

using InTheHand.Runtime.InteropServices;
using InTheHand.WindowsMobile.PocketOutlook;

namespace InTheHand.WindowsMobile.PocketOutlook
{
	/// <summary>
	/// A collection of changed recurrence instances
	/// </summary>
	public sealed class RecurrenceExceptionCollection : MarshalByRefObject, System.Collections.IList, ICollection, IEnumerable, IDisposable
	{
		private Appointment appointment = null;
		private PimStore.IExceptions exceptions = null;

		internal RecurrenceExceptionCollection(Appointment appointment, PimStore.IExceptions pIExceptions)
		{
			this.appointment = appointment;
			this.exceptions = pIExceptions;
		}

		#region IDisposable Members

		/// <summary>
		/// Call this to release the COM interface 
		/// </summary>
		public void Dispose()
		{
      if (exceptions != null)
      {
				Marshal2.ReleaseComObject(exceptions);
        exceptions = null;
      }
			GC.SuppressFinalize(this);
		}

		#endregion

		/// <summary>
		/// Finalizer
		/// </summary>
		~RecurrenceExceptionCollection() 
		{
			Dispose();
		}

		/// <summary>
		/// Returns an item from the collection
		/// </summary>
		public RecurrenceException this[int index]
		{
			get
			{
				if (index < 0 || index >= this.Count)
					throw new IndexOutOfRangeException();

				PimStore.IException pimException;
				exceptions.Item(index + 1, out pimException);

				if (pimException != null)
				{
					return new RecurrenceException(this.appointment, pimException);
				}
				else	return null;
			}
		}

		/// <summary>
		/// Returns the count of items in the collection
		/// </summary>
		public int Count
		{
			get
			{
				int c;
				exceptions.get_Count(out c);
				return c;
			}
		}
	
		#region IEnumerable Members

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return new RecurrenceExceptionEnumerator(this);
		}

		private sealed class RecurrenceExceptionEnumerator : System.Collections.IEnumerator
		{
			RecurrenceExceptionCollection m_Exceptions = null;
			int position;

			public RecurrenceExceptionEnumerator(RecurrenceExceptionCollection Exceptions)
			{
				m_Exceptions = Exceptions;
				this.position = -1;
			}

			/// <summary>
			/// Resets the collection when enumeration finishes or needs to be restarted
			/// </summary>
			public void Reset()
			{
				position = -1;
			}

			public object Current
			{
				get 
				{
					return m_Exceptions[position];
				}
			}

			/// <summary>
			/// Move to the next item in the enumeration
			/// </summary>
			/// <returns>True if the move succeeds, otherwise false</returns>
			public bool MoveNext()
			{
				this.position++;
				if (this.position < this.m_Exceptions.Count)
				{
					return true;
				}
				return false;
			}
		}
		#endregion

		#region IList Members

		/// <summary>
		/// Returns whether the collection is read-only (it always is)
		/// </summary>
		bool System.Collections.IList.IsReadOnly
		{
			get
			{
				return true;
			}
		}

		object System.Collections.IList.this[int index]
		{
			get
			{
				return this[index];
			}
			set
			{
			}
		}

		void System.Collections.IList.RemoveAt(int index)
		{
		}

		void System.Collections.IList.Insert(int index, object value)
		{
		}

		void System.Collections.IList.Remove(object value)
		{
		}

		/// <summary>
		/// Stubbed to always return false
		/// </summary>
		bool System.Collections.IList.Contains(object value)
		{
			return false;
		}

		void System.Collections.IList.Clear()
		{
		}

		/// <summary>
		/// Stubbed to return zero
		/// </summary>
		int System.Collections.IList.IndexOf(object value)
		{
			return 0;
		}

		int System.Collections.IList.Add(object value)
		{
			return 0;
		}

		bool System.Collections.IList.IsFixedSize
		{
			get
			{
				return true;
			}
		}

		#endregion

		#region ICollection Members

		bool System.Collections.ICollection.IsSynchronized
		{
			get
			{
				return false;
			}
		}

		void System.Collections.ICollection.CopyTo(Array array, int index)
		{
			for (int i = 0; i < this.Count; i++)
			{
				array.SetValue(this[i], i + index);
			}
		}

		object System.Collections.ICollection.SyncRoot
		{
			get
			{
				return this;
			}
		}

		#endregion
	}
}
