/*
 * Keeps an in-memory list of packets that mirrors the OFFLINE_BUF table in the application data
 * store. Load comes first: it creates or loads that table using the subclass's PacketType, then
 * refills the list from the table's rows. Add, Remove and Clear change the list and the table
 * together.
 */
using System;
using System.Collections;

using Brinora.Telvonex.Core;
using Brinora.Telvonex.Data;

namespace Brinora.Telvonex.Net 
{
    public abstract class PacketBuffer
    {
        protected abstract Type PacketType { get; } 
        private ArrayList fBuffer;

        public PacketBuffer()
        {
            fBuffer = new ArrayList(100);
        }

        public ICollection Packets { get { return fBuffer; } } 

        public object SyncRoot { get { return fBuffer.SyncRoot; } } 

        public void Load()
        {
            // load offline packets buffer
            if (!MoApp.INST.DataStore.HasTable("OFFLINE_BUF"))
                MoApp.INST.DataStore.CreateTable("OFFLINE_BUF", PacketType,
                    Constants.OFFLINE_BUF_DATA_COLUMNS, Constants.OFFLINE_BUF_DATA_TYPES, Constants.OFFLINE_BUF_KEYS);
            else
                MoApp.INST.DataStore.LoadTable("OFFLINE_BUF", PacketType);

            // The list is cleared before refilling so repeated Load calls do not duplicate
            // packets; rows that are not IPacket are skipped.
            fBuffer.Clear();
            IEnumerator iter = MoApp.INST.DataStore.SelectAll("OFFLINE_BUF");
            while (iter.MoveNext()) {
                IPacket aMsg = iter.Current as IPacket;
                if (aMsg != null) fBuffer.Add(aMsg);
            }
        }

        public void Add (IPacket packet)
        {
            fBuffer.Add(packet);
            // The packet must also implement IStorable, or this cast throws after the packet has
            // already joined the list.
            MoApp.INST.DataStore.Insert((IStorable)packet);

        }

        public void Remove (IPacket packet)
        {
            fBuffer.Remove(packet);
            MoApp.INST.DataStore.Delete((IStorable)packet);
        }

        public void Clear()
        {
            fBuffer.Clear();
            if (MoApp.INST.DataStore.HasTable("OFFLINE_BUF"))
                MoApp.INST.DataStore.DeleteAll("OFFLINE_BUF");
        }
    }
}
