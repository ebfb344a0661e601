/*
 * Keeps chat accounts and contacts in two synchronized in-memory hashtables, each keyed by the
 * object's Key. Accounts are mirrored in the "CHAT_ACCNT" table of the application-wide data
 * store. Load must run first to create or load that table and fill the account map. Account add,
 * update and remove calls then write through to the store as they change the map. Contacts live
 * only in memory: an update merges into the instance already held, and closing an account drops
 * the contacts whose owner key matches it.
 */
namespace Brinora.Telvonex.Component.Chat
{
    using Brinora.Telvonex.Core;
    using Brinora.Telvonex.Data;
    using Brinora.Telvonex.Logging;
    using System;
    using System.Collections;
    
	public class ChatDataManager
	{
		private static ILog Logger = LogManager.GetLogger(typeof(ChatDataManager));
		
        private Hashtable fAccnts;
        private Hashtable fContacts;
        private ChatAccount fMoChatAccnt = null;
        
        public ICollection Accounts
		{
			get { return fAccnts.Values; }
		}

		public ICollection Contacts
        {
			get { return fContacts.Values; }
		}
		
		private DataStore DataStore
		{
			get
			{
				return MoApp.INST.DataStore;
			}
		}

		public ChatDataManager()
		{
            // Synchronized wrappers guard each single Hashtable call; the capacities 10 and 400
            // are only starting sizes, and both tables grow as needed.
            fAccnts = Hashtable.Synchronized(new Hashtable(10));
            fContacts = Hashtable.Synchronized(new Hashtable(400));
		}

		public void Load()
		{
			// On first run the table is created empty with the shared UID column layout; otherwise
			// its existing rows are loaded so that SelectAll can return them.
			if (!DataStore.HasTable("CHAT_ACCNT"))
				DataStore.CreateTable("CHAT_ACCNT", typeof(ChatAccount),
				                      Constants.UID_DATA_COLUMNS, Constants.UID_DATA_TYPES, Constants.UID_PRIMARY_KEY);
			else
				//// Initiate table
				DataStore.LoadTable("CHAT_ACCNT", typeof(ChatAccount));

			// A failure while filling the map is logged, not rethrown, so the manager stays usable
			// with whatever accounts were added before the error.
			try
			{
				LoadAccntFromDB();
            } catch (Exception e)
            {
            	if (Logger.IsErrorEnabled)
            		Logger.Error("Error loading Account", e);
            }
		}
		
        public void Save()
        {
        }
        
        private void LoadAccntFromDB()
		{
			// Clearing first makes a repeated load replace the map rather than add to it, since
			// Add would throw on a key that is already present.
			fAccnts.Clear();

			IEnumerator e = DataStore.SelectAll("CHAT_ACCNT");
			while (e.MoveNext())
			{
				// Rows that are not ChatAccount instances are skipped by the as-cast; two rows
				// with the same Key make Add throw, which ends the loop and is caught in Load.
				ChatAccount accnt = e.Current as ChatAccount;
				if (accnt != null)
				{
					fAccnts.Add(accnt.Key, accnt);
				}
			}
        }
		
		public void ClearAccounts()
		{
			DataStore.DeleteAll("CHAT_ACCNT");
			fAccnts.Clear();
		}
		
		/// <summary>
		/// An unknown key is routed to AddAccount, which inserts a new row; a known key replaces
		/// the cached instance and updates its stored row.
		/// </summary>
		public void UpdateAccount(ChatAccount account)
		{
			//// If for some reason the account does not exist, add!
			if (!HasAccount(account))
				AddAccount(account);
			else
			{
				// Remove then Add swaps in the passed instance under the same key, so later
				// lookups return this object rather than the one held before.
				fAccnts.Remove(account.Key);
				fAccnts.Add(account.Key, account);
				DataStore.Update(account);
			}
		}

		public bool HasAccount(ChatAccount account)
		{
			return fAccnts.ContainsKey(account.Key);
		}

		/// <summary>
		/// A key that is already present is ignored, so neither the store nor the map gets a
		/// duplicate.
		/// </summary>
		public void AddAccount(ChatAccount account)
		{
			if (!fAccnts.ContainsKey(account.Key))
			{
				// The store is written before the map, so if Insert throws, the map does not gain
				// an account that has no row.
				DataStore.Insert(account);
				fAccnts.Add(account.Key, account);
			}
		}

		/// <summary>
		/// Remove account
		/// </summary>
		public void RemoveAccount(ChatAccount account)
		{
			//// Delete from DB
			if (fAccnts.ContainsKey(account.Key))
			{
				DataStore.Delete(account);
				fAccnts.Remove(account.Key);
			}
		}


		/// <summary>
		/// Remove account by its key
		/// </summary>
		public void RemoveAccount(string accntKey)
		{
			//// Delete from DB
			if (fAccnts.ContainsKey(accntKey))
			{
				// The cached instance, not a caller's copy, is handed to Delete; an entry that is
				// not a ChatAccount is still removed from the map.
				ChatAccount accnt = fAccnts[accntKey] as ChatAccount;
				if (accnt != null)
					DataStore.Delete(accnt);
				fAccnts.Remove(accntKey);
			}
		}
		
		/// <summary>
		/// Returns null both for an unknown key and for an entry that is not a ChatAccount.
		/// </summary>
		public ChatAccount GetAccnt(string accntKey)
		{
			if (fAccnts.ContainsKey(accntKey))
				return fAccnts[accntKey] as ChatAccount;
			else
				return null;
		}

		public bool HasContact(string key)
		{
			return fContacts.ContainsKey(key);
		}

		/// <summary>
		/// A known key is merged into the existing contact instead of replacing it, so references
		/// held elsewhere to that contact stay current.
		/// </summary>
		public void AddOrUpdateContact(ChatContact contact)
		{
			if (HasContact(contact.Key))
				UpdateContact(contact);
			else
				AddContact(contact);
		}
		
		public void UpdateContact(ChatContact contact)
		{
			ChatContact oldContact = GetContact(contact.Key);
			if (oldContact != null)
			{
				// The argument is passed to MergeChange on the held contact and is never stored
				// itself.
				oldContact.MergeChange(contact);
			}
		}

		public ChatContact GetContact(string key)
		{
			if (fContacts.ContainsKey(key))
				return (ChatContact) fContacts[key];
			else
				return null;
		}

		/// <summary>
		/// Contacts are not persisted; for a duplicate key the first instance added is kept.
		/// </summary>
		public void AddContact(ChatContact contact)
		{
			if (!fContacts.ContainsKey(contact.Key))
				fContacts.Add(contact.Key, contact);
		}

		/// <summary>
		/// Remove contact.
		/// </summary>
		public void RemoveContact(ChatContact contact)
		{
			if (fContacts.ContainsKey(contact.Key))
				fContacts.Remove(contact.Key);
		}

		public void RemoveContact(String key)
		{
			if (fContacts.ContainsKey(key))
				fContacts.Remove(key);
		}

		/// <summary>
		/// Remove contact only. Called when closing an account.
		/// </summary>
		public void RemoveContactForAccnt(ChatAccount account)
		{
			// Keys are copied into an array first, because removing from a Hashtable while
			// enumerating its Keys would invalidate the enumerator.
			object[] cKeys = new object[fContacts.Count];

			/* remove from contacts */
			fContacts.Keys.CopyTo(cKeys, 0);
			for (int i = 0; i < cKeys.Length; i++)
			{
				ChatContact contact = (ChatContact)fContacts[cKeys[i]];

				// A null entry or a failing comparison throws inside the try, and that key is
				// skipped, leaving its entry in place.
				try
				{
					if (contact.OwnerAccntKey == account.Key)
					{
						fContacts.Remove(cKeys[i]);
					}
				} catch (Exception)
				{
				}
			}
		}
	}
}
