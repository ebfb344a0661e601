/*
 * Holds the criteria and the paging position for an organizer search as plain read-write
 * properties, with no checks on the values set. The constructor's defaults select the inbox, an
 * empty keyword, Unread off and a time range from 0 to Int32.MaxValue.
 */
using System;

namespace Brinora.Telvonex.Component.Organizer
{
    /// <summary>
    /// Contains information for organizer search
    /// </summary>
    public class SearchInfo
    {
        private FolderIndex fFolderIndex;
        private String fKeyword;
        private bool fUnread;
        private int fStartTime;
        private int fEndTime;

        /// <summary>
        /// Paging counters, all zero on construction and changed only through their setters.
        /// </summary>
        private int fCurrentOffset;
        private int fCurrentCount;
        private int fTotalCount;
        private String fParentFolderID;
        
        /// <summary>
        /// Reads and writes fParentFolderID; there is no separate field behind SubFolderID.
        /// </summary>
        public String SubFolderID
        { 
            get { return fParentFolderID;}
            set { fParentFolderID = value;}
        }

        public int CurrentOffset
        {
            get { return fCurrentOffset; }
            set { fCurrentOffset = value; }
        }
        public int TotalCount
        {
            get { return fTotalCount; }
            set { fTotalCount = value; }
        }
        public int CurrentCount
        {
            get { return fCurrentCount; }
            set { fCurrentCount = value; }
        }

        public FolderIndex FolderIndex
        {
            get { return fFolderIndex; }
            set { fFolderIndex = value; }
        }

        public String Keyword
        {
            get { return fKeyword; }
            set { fKeyword = value; }
        }

        public bool Unread
        {
            get { return fUnread; }
            set { fUnread = value; }
        }

        public int StartTime
        {
            get { return fStartTime; }
            set { fStartTime = value; }
        }

        public int EndTime
        {
            get { return fEndTime; }
            set { fEndTime = value; }
        }

        public SearchInfo()
        { 
            fCurrentOffset = 0;
            fCurrentCount = 0;
            fTotalCount = 0;

            fFolderIndex = FolderIndex.INBOX;
            fKeyword = "";
            fUnread = false;
            fStartTime = 0;
            // With StartTime 0 and EndTime at Int32.MaxValue, the default range covers every
            // non-negative int time value.
            fEndTime = Int32.MaxValue;
            fParentFolderID = "";
        }
    }
}
