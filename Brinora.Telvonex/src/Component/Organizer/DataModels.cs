/*
 * Defines the list items of the organizer's mail list and the folder record that is stored in the
 * database. AbstractEmailItem supplies each item's icon, two text lines, side text and sort order,
 * casting itself to Email or Folder according to its Type, so an item's Type must match its
 * runtime class. Folder adds mail counts and an entry ID, reads and writes itself in two binary
 * layouts, and exposes its fields as table columns by index. One shared Folder instance marks the
 * parent-directory row.
 */
using System;
using System.Drawing;
using System.IO;

using Brinora.Telvonex.Data;
using Brinora.Telvonex.Resources;
using Brinora.Telvonex.Util;

using Brinora.Telvonex.Smartui;

namespace Brinora.Telvonex.Component.Organizer {

	#region Classes

    /// <summary>
    /// AbstractEmailItem is a base class that Folder and Email implement 
    /// to use with smart list view.
    /// Implements the ISmartListEntry for the use of SmartListView.
    /// </summary>
    public class AbstractEmailItem : ISmartListEntry, IComparable {
        /// <summary>
        /// Selects which branch the list-entry members below use to render this item. The
        /// constructor sets it to EMAIL.
        /// </summary>
        private EmailItemType fType;
        protected string fName;

        public EmailItemType Type {
            get { return fType; }
            set { fType = value; }
        }

        public string Name {
            get { return fName; }
            set { fName = value; }
        }

        /// <summary>
        /// Abstract Email Item is either a folder or an email.
        /// Returns true if the item is a folder.
        /// </summary>
        public bool IsDir {
            // The parent-directory marker counts as a folder here, so it also takes the folder
            // branches in CompareTo.
            get {return (fType==EmailItemType.FOLDER || fType==EmailItemType.PARENT_DIR_IND);}
        }
	
	    /// <summary>
        /// Abstract Email Item is either a folder or an email.
        /// Returns true if the item is an email.
        /// </summary>
	    public bool IsEmail{
		    get {return fType == EmailItemType.EMAIL;}
	    }

        // Parent folder entry id of this email
        private string fParentFolderID; 
        /// <summary>
        /// Entry ID of the containing folder, empty by default. EmailListViewContentProvider adds
        /// no parent-directory row when the current folder ID is empty.
        /// </summary>
        public string ParentFolderID {
            get { return fParentFolderID; }
            set { fParentFolderID = value; }
        }

        /// <summary>
        /// EmailListViewContentProvider shows only items whose index equals the current category's
        /// FolderIndex and whose ParentFolderID equals the current folder.
        /// </summary>
        protected FolderIndex fFolderIndex;
        public FolderIndex FolderIndex {
            get { return fFolderIndex; }
            set { fFolderIndex = value; }
        }

        /// <summary>
        /// Sets the type and name data.
        /// </summary>
        public AbstractEmailItem() {
            fType = EmailItemType.EMAIL;
            fName = "";
            fParentFolderID = "";
        }

		#region IEntry Members

		Image Brinora.Telvonex.Smartui.ISmartListEntry.Icon {
			get {
                // The EMAIL branch casts to Email, so an item typed EMAIL that is not an Email
                // instance throws InvalidCastException.
                switch (fType) {
                    case EmailItemType.EMAIL:
                        return ((Email)this).GetIcon();

                    case EmailItemType.FOLDER:
                        return ImageResources.INSTANCE.Get("FOLDER");

                    case EmailItemType.PARENT_DIR_IND:
                        return ImageResources.INSTANCE.Get("PARENT_DIR_IND");

                    default:
                        return AbstractImageResources.BLANK_IMAGE_16_16;
                }
			}
		}

        public Image SecondaryIcon {
            get { 
                // Only Email instances can show the attachment icon; folders and every other item
                // get the empty image.
                if (this is Email && ((Email)this).HasAttachment())
                    return ImageResources.INSTANCE.Get("ATT");
                else
                    return AbstractImageResources.EMPTY_IMAGE;
            }
        }

        /// <summary>
        /// Every item reserves two lines, including folders, whose second line stays empty.
        /// </summary>
        int Brinora.Telvonex.Smartui.ISmartListEntry.NumOfTextLines {
			get { return 2; }
		}

        String Brinora.Telvonex.Smartui.ISmartListEntry.LineTextAt(int index) {
			switch (fType) {
                case EmailItemType.EMAIL:
                    if (index == 0) {
                        if (((Email)this).IsIncoming)
                            return ((Email)this).GetDisplaySender();
                        else
                            return ((Email)this).To;
                        
                    } else if (index == 1) {
                        return AbstractStringResources.IsEmptyString(((Email)this).Subject) ? StringResources.INST.Get("NO_SUBJECT") : ((Email)this).Subject;
                    }
                    return "";

                case EmailItemType.FOLDER:
                    if (index == 0) return fName;
                    return "";

                case EmailItemType.PARENT_DIR_IND:
                    return "";

                default:
                    return "";
			}
		}

        System.Drawing.Color Brinora.Telvonex.Smartui.ISmartListEntry.LineForeColorAt(int index) {
			return System.Drawing.Color.Black;
		}

        String Brinora.Telvonex.Smartui.ISmartListEntry.AdditionalInfoText {
			get { 
                switch (fType) {
                    case EmailItemType.EMAIL:
                        // SentTime is narrowed to int before conversion. A time from today is
                        // shown as hour and minute, and any other day as month and day.
                        DateTime dateTime = TimeConverter.TimeStampToDateTime((int)((Email)this).SentTime);
                        if (TimeConverter.IsToday(dateTime))
                            return TimeConverter.DateTimeToHourMinString(dateTime);
                        else 
                            return TimeConverter.DateTimeToMonthDayString(dateTime);

                    case EmailItemType.FOLDER:
                        // Folders show their mail count in parentheses: with NumOfEmail 12 the
                        // text is an opening parenthesis, 12, a space, the EMAILS text and a
                        // closing parenthesis.
                        return "(" + ((Folder)this).NumOfEmail + " " + StringResources.INST.Get("EMAILS") + ")";

                    case EmailItemType.PARENT_DIR_IND:
                        return "";

                    default:
                        return "";
				}
			}
		}

        System.Drawing.Color Brinora.Telvonex.Smartui.ISmartListEntry.AdditionalInfoForeColor {
			get { return System.Drawing.Color.Black; }
		}

		/// <summary>
		/// Every item, including the parent-directory marker, reports itself as checkable.
		/// </summary>
		bool Brinora.Telvonex.Smartui.ISmartListEntry.IsCheckable {
			get { return true; }
		}
		#endregion
		
		#region IComparable Members

		/// <summary>
		/// Ranks items in tiers. The parent-directory marker compares greater than other items,
		/// folders compare greater than emails, and folders compare among themselves in reversed
		/// name order: with this named "a" and other named "b", "b".CompareTo("a") gives 1. Emails
		/// in the same parent folder compare by SentTime, later being greater, with equal times
		/// broken by Subject. Any other pair compares equal, and a null or non-item argument gives
		/// -1.
		/// </summary>
		int System.IComparable.CompareTo(object obj) {
			AbstractEmailItem other = obj as AbstractEmailItem;
			if(other!=null){
                // up dir can only be first item
                if (other.Type == EmailItemType.PARENT_DIR_IND) return -1;
                else if (Type == EmailItemType.PARENT_DIR_IND) return 1;
                // dir always come before files
				if (other.IsDir && !IsDir) return -1;
				else if (!other.IsDir && IsDir) return 1;
				else if (other.IsDir && IsDir) return other.Name.CompareTo(Name);
                else if (other.ParentFolderID == ParentFolderID && other is Email && this is Email) {
                    // second sort by time
                    if (((Email)this).SentTime == ((Email)other).SentTime) return ((Email)this).Subject.CompareTo(((Email)other).Subject);
                    else if (((Email)this).SentTime > ((Email)other).SentTime) return 1;
                    else return -1;
                } else return 0;
			} else return -1;
		}
		#endregion
    }

    #region Folder
    /// <summary>
    /// A mail folder that can be stored in the database.
    /// Implements the ISmartListEntry for the use of SmartListView.
    /// </summary>
    public class Folder : AbstractEmailItem, IStorable {
        // Marked for quickly check if it is a parent dir indicator
        public static readonly Folder PARENT_DIR_IND;
        /// <summary>
        /// Builds the single shared marker once, with zero counts and a non-empty entry ID.
        /// EmailListViewContentProvider adds this same instance to the list inside any subfolder.
        /// </summary>
        static Folder() {
            PARENT_DIR_IND = new Folder();
            PARENT_DIR_IND.Name = "..";
            PARENT_DIR_IND.Type = EmailItemType.PARENT_DIR_IND;
            PARENT_DIR_IND.ParentFolderID = "";
            // NumOfEmail is set before NumOfUnreadEmail because the unread setter clamps against
            // it.
            PARENT_DIR_IND.NumOfEmail = 0;
            PARENT_DIR_IND.NumOfUnreadEmail = 0;
            PARENT_DIR_IND.FolderEntryID = "xxxxxxxxxxxxxxx";
        }

        private int fNumOfEmail;
		private int fNumOfUnreadEmail;
        protected string fFolderEntryID;
		
		public int NumOfEmail {
			get { return fNumOfEmail; }
			set { fNumOfEmail = value; }
		}

		public int NumOfUnreadEmail {
			get { return fNumOfUnreadEmail; }
			// Clamps into the range 0 to NumOfEmail, so NumOfEmail must be set first. With 5
			// mails, setting 8 stores 5 and setting -2 stores 0.
			set { fNumOfUnreadEmail = (value < 0) ? 0 : (value < fNumOfEmail) ? value : fNumOfEmail; }
		}

        public string FolderEntryID {
            get { return fFolderEntryID; }
            set { fFolderEntryID = value; }
        }

		/// <summary> Sets the data to default value </summary>
		public Folder() {
			fNumOfEmail = 0; fNumOfUnreadEmail = 0;
            fName = ""; fFolderEntryID = "";
			ParentFolderID = "";
		}

        /// <summary> Sets the data to the same as the given folder </summary>
        /// <param name="folder"></param>
        public Folder(Folder folder) {
            // Copies every field including Type, so a copy of the marker is also typed
            // PARENT_DIR_IND while being a different instance.
            fNumOfEmail = folder.NumOfEmail; fNumOfUnreadEmail = folder.NumOfUnreadEmail;
            fName = folder.Name; fFolderIndex = folder.FolderIndex;
            fFolderEntryID = folder.FolderEntryID; ParentFolderID = folder.ParentFolderID;
            this.Type = folder.Type;
        }

        #region IStorable Members
        /// <summary>
        /// Reads only the entry ID, name and mail count, using the WithByteLeng string readers. The
        /// unread count, folder index, parent ID and type keep their current values.
        /// </summary>
        public void FromNetworkStream(Stream stream) {
            // Read in the sync list in order
            BinaryReader reader = new BinaryReader(stream);
            fFolderEntryID = IOUtils.ReadUTF8WithByteLeng(reader);
            fName = IOUtils.ReadUTF8WithByteLeng(reader);
            fNumOfEmail = IOUtils.ReadInt32(reader);
        }

        public void FromStream(Stream stream) {
            // Read in the data
            BinaryReader reader = new BinaryReader(stream);
            // Reads the fields in exactly the order ToStream writes them. The counts go straight
            // into fields, so the unread clamp is not applied here.
            fFolderEntryID = IOUtils.ReadUTF8WithShortLeng(reader);
            fName = IOUtils.ReadUTF8WithShortLeng(reader);
            fNumOfEmail = IOUtils.ReadInt32(reader);
            fNumOfUnreadEmail = IOUtils.ReadInt32(reader);
            FolderIndex = (FolderIndex)IOUtils.ReadByte(reader);
            ParentFolderID = IOUtils.ReadUTF8WithShortLeng(reader);
            Type = (EmailItemType)IOUtils.ReadByte(reader);
        }

        public void ToStream(Stream stream) {
            // Write out all the data fields
            BinaryWriter writer = new BinaryWriter(stream);
            // The field order and the WithShortLeng string calls must stay in step with
            // FromStream, or stored folders read back shifted. FolderIndex and Type are each
            // written as a single byte.
            IOUtils.WriteUTF8WithShortLeng(writer, fFolderEntryID);
            IOUtils.WriteUTF8WithShortLeng(writer, fName);
            IOUtils.WriteInt32(writer, fNumOfEmail);
            IOUtils.WriteInt32(writer, fNumOfUnreadEmail);
            IOUtils.WriteByte(writer, (byte)FolderIndex);
            IOUtils.WriteUTF8WithShortLeng(writer, ParentFolderID);
            IOUtils.WriteByte(writer, (byte)Type);
        }
        #endregion

        #region IStorable Members
        /// <summary>
        /// The column count comes from Constants.FOLDER_COLUMNS, while DataAt answers indices 0
        /// through 6.
        /// </summary>
        public int NumOfColumn {
            get { return Constants.FOLDER_COLUMNS.Length; }
        }

        public string TableName {
            get { return "ORGANIZER_FOLDER_BODY"; }
        }

        public int[] KeyIdx {
            get { return Constants.FOLDER_KEYS; }
        }

        public string ColNameAt(int idx) {
            // An index at or past the column count raises OrganizerException.
            if (idx < NumOfColumn)
                return Constants.FOLDER_COLUMNS[idx];
            else
                throw new OrganizerException("Index out of bound: " + idx);
        }

        /// <summary>
        /// Index 0 is the key column. FolderIndex and Type are returned as enum values rather than
        /// the bytes that ToStream writes.
        /// </summary>
        public object DataAt(int idx) {
            switch (idx) {
                // key cols
                case 0: return fFolderEntryID;
                // non-key cols
                case 1: return fName;
                case 2: return fNumOfEmail;
                case 3: return fNumOfUnreadEmail;
                case 4: return FolderIndex;
                case 5: return ParentFolderID;
                case 6: return Type;
                default: throw new OrganizerException("Index out of bound: " + idx);
            }
        }

        #endregion


        /// <summary>
        /// Applies the new folder's name to this folder.
        /// Return true if any changes was applied.
        /// </summary>
        public bool MergeChanges(Folder newFolder) {
            // Only the name is compared and merged; counts, IDs and type are left unchanged. The
            // return value tells the caller whether anything changed.
            bool changed = false;
            if (newFolder.Name != this.Name) {
                this.Name = newFolder.Name;
                changed = true;
            }
            return changed;
        }

    }
    #endregion
    #endregion

}
