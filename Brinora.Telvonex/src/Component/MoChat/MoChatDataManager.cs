using System.Collections;

using Brinora.Telvonex.Data;
using Brinora.Telvonex.Logging;
using Brinora.Telvonex.Component.Chat;

using Brinora.Telvonex.Core;


namespace Brinora.Telvonex.Component.MoChat
{
    /// <summary>
    /// <c>MoChatDataManager</c> manages all contacts and to/from data in data store.
    /// <ItemMeta>
    /// Concurrency Level: Class(thread safe) methods AddContact, RemoveContact
    /// GetContact, HasContact, Load
    /// </ItemMeta>
    /// <para>Class is thread safe.</para>
    /// </summary>
    public class MoChatDataManager
    {
        private static ILog Logger = LogManager.GetLogger(typeof(MoChatDataManager));

        private Hashtable fIDContactMap;
        private Hashtable fAccntContactMap;

        public System.Collections.ICollection Contacts
        {
            get { return fAccntContactMap.Values; }
        }

        public object SyncRoot { get { return fIDContactMap.SyncRoot; } }

        private DataStore DataStore { get { return MoApp.INST.DataStore; } }

        private MoContact fMyContact;
        public MoContact MyContact { get { return fMyContact; } }

        public MoChatDataManager()
        {
            fIDContactMap = Hashtable.Synchronized( new Hashtable(40) );
            fAccntContactMap = Hashtable.Synchronized( new Hashtable(40) );
        }

        public void StoreMyContact(MoContact mine)
        {
            fMyContact = mine;
            DataStore.Update(fMyContact);
        }
        /// <summary>
        /// This method loads all UIR data.
        /// </summary>
        public void Load()
        {
            if(!DataStore.HasTable(Constants.MOCHAT_UIR_TABLE))
                DataStore.CreateTable(Constants.MOCHAT_UIR_TABLE, typeof(MoContact),
                    Constants.MOCHAT_DATA_COLUMNS, Constants.MOCHAT_DATA_TYPES, Constants.MOCHAT_UIR_PRIMARY_KEY);
            else
                DataStore.LoadTable(Constants.MOCHAT_UIR_TABLE, typeof(MoContact));

            lock(SyncRoot)
            try
            {
                fIDContactMap.Clear();
                fAccntContactMap.Clear();
                IEnumerator e = DataStore.SelectAll(Constants.MOCHAT_UIR_TABLE);
                while(e.MoveNext())
                {
                    MoContact uir = e.Current as MoContact;
                    if (uir == null)
                        continue;

                    if (uir.AccntName.Equals(MoApp.INST.CurUserID))
                    {
                        fMyContact = uir;
                    }
                    else
                    {
                        uir.Presence = ContactPresence.OFFLINE;
                        if(uir.IsUIRIDValid)
                        {
                            fIDContactMap.Add(uir.UirID, uir);
                        }
                        fAccntContactMap.Add(uir.AccntName, uir);
                    }
                }
            }
            catch(System.Exception e)
            {
                if(Logger.IsErrorEnabled) Logger.Error("Error loading Account", e);
            }
        }

        public void AddContact(MoContact chatUIR)
        {
            lock(SyncRoot)
            {
                if(! this.HasContact(chatUIR.AccntName) )
                {
                    DataStore.Insert(chatUIR);
                    if(chatUIR.IsUIRIDValid)
                    {
                        fIDContactMap.Add(chatUIR.UirID, chatUIR);
                    }
						  fAccntContactMap.Add(chatUIR.AccntName, chatUIR);
                }
            }
        }

        public void AddOrUpdateContact(MoContact chatUIR)
        {
            lock(SyncRoot)
            {
                if(HasContact(chatUIR.AccntName))
                {
                    MoContact oldContact = GetContact(chatUIR.AccntName);
                    oldContact.ChatCnctAdapter.MergeChange(chatUIR.ChatCnctAdapter);
                    if(oldContact.IsUIRIDValid
                        && ! fIDContactMap.ContainsKey(oldContact.UirID) )
                    {
                        fIDContactMap.Add(oldContact.UirID, oldContact);
                    }
                    DataStore.Update(oldContact);
                }
                else
                {
                    AddContact(chatUIR);
                }
            }
        }

        public void RemoveContact(MoContact chatUIR )
        {
            lock(SyncRoot)
            {
                if(this.HasContact(chatUIR.AccntName))
                {
                    DataStore.Delete(chatUIR);
                    fAccntContactMap.Remove(chatUIR.AccntName);
                    if(chatUIR.IsUIRIDValid)
                    {
                        fIDContactMap.Remove(chatUIR.UirID);
                    }
                }
            }
        }

        public void RemoveContact(int uirID)
        {
            lock(SyncRoot)
            {
                if( HasContact(uirID) )
                {
                    RemoveContact(GetContact(uirID));
                }
            }
        }

        public MoContact GetContact(string accntName )
        {
            lock(SyncRoot)
            {
                return this.HasContact(accntName)?
                    (MoContact)fAccntContactMap[accntName] : null;
            }
        }

        public bool HasContact(string accntName)
        {
            return fAccntContactMap.ContainsKey(accntName);
        }

        public MoContact GetContact(int contactID )
        {
            lock(SyncRoot)
            {
                return HasContact(contactID) ?
                    (MoContact) fIDContactMap[contactID] : null;
            }
        }

        public bool HasContact(int contactID)
        {
            return fIDContactMap.ContainsKey(contactID);
        }
    }
}
