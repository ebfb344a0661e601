/*
 * Keeps the call history in a synchronized hashtable keyed by each record's Key, mirrored in the
 * MOTALK_RECORD table of the application data store. Load must run first: it creates or loads the
 * table, then refills the cache from SelectAll, logging rather than throwing when a record fails
 * to load. Adds and removes write to the store before they change the cache. Each add then trims
 * the history to the setting's maximum by deleting the record with the earliest StartCallTime
 * until the count fits.
 */
using System;
using System.Collections;

using Brinora.Telvonex.Core;
using Brinora.Telvonex.Component;
using Brinora.Telvonex.Data;
using Brinora.Telvonex.Logging;
using Brinora.Telvonex.Native;
using Brinora.Telvonex.Resources;
using Brinora.Telvonex.Util;
using Brinora.Telvonex.Net;

namespace Brinora.Telvonex.Component.MoTalk
{
    /// <summary>
    /// The main data management class for MoTalk.
    /// 
    /// It is responsible for holding and managing the call records.
    /// 
    /// Data are cached in memory and retrieved from local database on startup. 
    /// </summary>        
    public class MoTalkDataManager
    {
		private static readonly ILog Logger = LogManager.GetLogger(typeof(MoTalkDataManager));
        // map<CallRecordEntry.Key, CallRecordEntry>
        private Hashtable fCallRecords;
        private MoTalkSetting fSetting;
        private Component fComponent;
        
        public ICollection CallRecords
        {
            get { return fCallRecords.Values; }
        }
                
        public MoTalkDataManager(MoTalkSetting setting)
        {
            // Initial capacity is 10; the Synchronized wrapper serializes each single read or
            // write on the table.
            fCallRecords = Hashtable.Synchronized(new Hashtable(10));
            fSetting = setting;
        }
                
        internal void Load()
        {
            // A newly created table is empty, so LoadCallRecords then finds nothing; an existing
            // table is loaded before it is read.
            if (!MoApp.INST.DataStore.HasTable("MOTALK_RECORD"))
                MoApp.INST.DataStore.CreateTable("MOTALK_RECORD", typeof(CallRecordEntry), Constants.MOTALK_RECORD_COLUMNS, Constants.MOTALK_RECORD_TYPES, Constants.MOTALK_RECORD_KEYS);
            else
                MoApp.INST.DataStore.LoadTable("MOTALK_RECORD", typeof(CallRecordEntry));
            // load call records
            try
            {
                LoadCallRecords();
            }
            catch (Exception ex)
            {
                if (Logger.IsErrorEnabled)
                    Logger.Error("error while loading CallRecord", ex);
            }
        }

        private void LoadCallRecords()
        {
            // Cleared first, so a repeated load replaces the cache rather than merging into it.
            // Rows that are not CallRecordEntry objects are skipped. A duplicate Key makes
            // Hashtable.Add throw, which Load logs, leaving only the records read so far.
            fCallRecords.Clear();
            IEnumerator e = MoApp.INST.DataStore.SelectAll("MOTALK_RECORD");
            while (e.MoveNext())
            {
                CallRecordEntry callRecord = e.Current as CallRecordEntry;
                if (callRecord != null)
                {
                    fCallRecords.Add(callRecord.Key, callRecord);
                }
            }
        }
        
        /// <summary>
        /// Returns null for an unknown key instead of throwing.
        /// </summary>
        public CallRecordEntry GetCallRecord(String key)
        {
            if (fCallRecords.ContainsKey(key))
                return (CallRecordEntry) fCallRecords[key];
            else
                return null;
        }

        public bool HasCallRecord(String key)
        {
            return fCallRecords.ContainsKey(key);
        }
        
        /// <summary>
        /// A record whose key is already cached is neither stored nor replaced, but the purge still
        /// runs.
        /// </summary>
        public void AddCallRecord(CallRecordEntry callRecord)
        {
            if (!HasCallRecord(callRecord.Key))
            {
                MoApp.INST.DataStore.Insert(callRecord);
                fCallRecords.Add(callRecord.Key, callRecord);
            }
            PurgeRedundantCallRecords();
        }
        
        public void RemoveCallRecord(CallRecordEntry callRecord)
        {
            if (HasCallRecord(callRecord.Key))
            {
                MoApp.INST.DataStore.Delete(callRecord);
                fCallRecords.Remove(callRecord.Key);
            }
        }

        /// <summary>
        /// A maximum of zero or less turns the limit off. Example: with a maximum of 50 and 52
        /// records, two passes each remove the earliest record.
        /// </summary>
        internal void PurgeRedundantCallRecords()
        {
            while (fSetting.MaxNumberOfCallRecord > 0 && CallRecords.Count > fSetting.MaxNumberOfCallRecord) 
                RemoveOldestCallRecord();
        }

        /// <summary>
        /// Linear scan for the smallest StartCallTime; because the comparison is strict, on a tie
        /// the first record met in hashtable order is removed. Returns without doing anything when
        /// there are no records.
        /// </summary>
        private void RemoveOldestCallRecord()
        {
            if (CallRecords.Count == 0) return;

            IEnumerator e = CallRecords.GetEnumerator();
            e.MoveNext();
            CallRecordEntry oldest = (CallRecordEntry)e.Current;
            while (e.MoveNext())
            {
                CallRecordEntry callRecord = (CallRecordEntry)e.Current;
                if (callRecord.StartCallTime < oldest.StartCallTime) oldest = callRecord;
            }
            RemoveCallRecord(oldest);
        }
    }
}
