using System;
using System.Collections;

using InTheHand.MAPI;

namespace InTheHand.WindowsMobile.PocketOutlook
{
	/// <summary>
	/// Contains a collection of recipients
	/// </summary>
	public class RecipientCollection : IEnumerable, IDisposable
	{
		#region Local variables

		/// <summary>
		/// The pimStore recipients interface
		/// </summary>
		private InTheHand.PimStore.IRecipients pimrecipients = null;

		private bool mapi;
		internal ArrayList recipientList;

		#endregion

		#region Internal constructors

		internal RecipientCollection(InTheHand.PimStore.IRecipients recipients)
		{
			this.pimrecipients = recipients;
      mapi = false;
		}

    internal RecipientCollection(Message msg, RecipientCollectionType type) {
      mapi = true;
      recipientList = new ArrayList();
    }

		#endregion

		#region Public properties

		/// <summary>
		/// Retrieves a recipient at the specified index
		/// </summary>
		public Recipient this[int index]
		{
			get
			{
				if (index < 0 || index >= this.Count)
          throw new ArgumentOutOfRangeException();
        if (mapi) {
          return (Recipient)recipientList[index];
        } else {
				InTheHand.PimStore.IRecipient recipient;
				this.pimrecipients.Item(index + 1, out recipient);
				return new Recipient(recipient);
		}
			}
		}

		/// <summary>
		/// The count of recipients in the collection
		/// </summary>
		public int Count
		{
      get {
        if (mapi)
          return recipientList.Count;
        else {
				int count;
				this.pimrecipients.get_Count(out count);
				return count;
		}
			}
		}

		#endregion

		#region Public methods

		/// <summary>
		/// Add a new recipient to the collection
		/// </summary>
		public Recipient Add(Recipient recipient)
		{
      if (mapi) {
        recipientList.Add(recipient);
        return recipient;
      } else {
			InTheHand.PimStore.IRecipient recipientInterface;
			string name = recipient.Name;
			if (String2.IsNullOrEmpty(name))
				name = recipient.Address; //dual purpose...
			this.pimrecipients.Add(name, out recipientInterface);
			recipientInterface.put_Address(recipient.Address);
			return new Recipient(recipientInterface);
		}
		}

		/// <summary>
		/// Removes a recipient
		/// </summary>
		/// <param name="index">The zero-based position of the recipient</param>
		public void Remove(int index)
		{
      if (mapi)
        recipientList.RemoveAt(index);
      else
			this.pimrecipients.Remove(index + 1);
		}

		#endregion

		#region IEnumerable Members

		IEnumerator IEnumerable.GetEnumerator()
		{
			return new RecipientCollection.RecipientCollectionEnumerator(this);
		}
		#endregion

		#region Enumerator

		/// <summary>
		/// Enumerator class
		/// </summary>
		internal class RecipientCollectionEnumerator : IEnumerator
		{
			/// <summary>
			/// The parent collection
			/// </summary>
			private RecipientCollection collection;

			/// <summary>
			/// The current recipient in the enumeration
			/// </summary>
			private Recipient current;

			/// <summary>
			/// The position in the enumeration
			/// </summary>
			private int position;

			/// <summary>
			/// Create a new instance of an Enumerator
			/// </summary>
			/// <param name="parentCollection">The parent collection</param>
			public RecipientCollectionEnumerator(RecipientCollection parentCollection)
			{
				this.collection = parentCollection;
				this.position = -1;
			}

			#region IEnumerator

			/// <summary>
			/// Resets the collection when enumeration finishes or needs to be restarted
			/// </summary>
			public void Reset()
			{
				this.current = null;
				this.position = -1;
			}

			/// <summary>
			/// Gets the current item in the enumeration
			/// </summary>
			public Recipient Current
			{
				get
				{
					return this.current;
				}
			}

			/// <summary>
			/// Gets the current item in the enumeration
			/// </summary>
			object IEnumerator.Current
			{
				get
				{
					return this.current;
				}
			}

			/// <summary>
			/// Move to the next item in the enumeration
			/// </summary>
			/// <returns>True if the move succeeds, otherwise false</returns>
			public bool MoveNext()
			{
				this.position++;
				if (this.position < this.collection.Count)
				{
					this.current = this.collection[this.position];
					return true;
				}
				return false;
			}

			#endregion
		}

		#endregion

    ~RecipientCollection() {
      Dispose(false);
    }

    public void Dispose() {
      Dispose(true);
      GC.SuppressFinalize(this);
    }

    protected void Dispose(bool disposing) {
      if (pimrecipients != null)
        pimrecipients = null;
    }

    public override string ToString() {
      if (this.Count > 0) {
        System.Text.StringBuilder sb = new System.Text.StringBuilder();
        foreach (Recipient recipient in this) {
          sb.Append(recipient.ToString() + "; ");
        }
        return sb.ToString().Substring(0, sb.Length - 2); // remove last "; "
      } else
        return "";
    }
	}
}
