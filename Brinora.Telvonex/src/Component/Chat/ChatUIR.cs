/*
 * Represents one chat contact, identified by ID and account type, with presence, password and
 * nick. It can be merged with another instance, stored as a table row and serialized. MergeChange
 * copies only the nick or presence that the other instance has had assigned, so unset values do
 * not overwrite real ones. ToStream writes the type, the ID, a field count and tagged fields;
 * FromStream reads the same layout and applies the fields through the property setters. CompareTo
 * orders by ID, then by account type.
 */
using System;
using System.IO;

using Brinora.Telvonex.Data;
using Brinora.Telvonex.Util;

namespace Brinora.Telvonex.Component.Chat
{
    public class ChatUIR : IChatUIR, IStorable, IComparable
    {
        public string ID
        {
            get{return fID;}
            // The ID, PWD and Nick setters store an empty string when given null.
            set
            {
               	if(value == null)
					fID = "";
				else
					fID = value;
            }
        }

        public string ShortID
        {
            get{return fID;}
        }

        public string PWD
        {
            get{return this.fPWD;}
            set
            {
                if(value == null)
					fPWD = "";
				else
					fPWD = value;
            }
        }

        public string Nick
        {
            get{ return fNick;}
            set
            {
                if(value == null)
					fNick = "";
				else
					fNick = value;
                // The flag is set on every assignment, even to the same value. The five-argument
                // constructor assigns through this setter, so such an instance already counts as
                // having a changed nick.
                fNickChanged = true;
            }
        }

        public AccountType Type
        {
            get{return fType;}
            set{fType = value;}
        }

        public ContactPresence Presence
        {
            get{return fPresence;}
            set{	fPresence = value;
                fPresenceChanged = true;}
        }

        public ChatUIR(string id, AccountType type, ContactPresence presense, string pwd, string nick):this()
		{
			this.fType = type;
			// Presence is assigned to the field directly, so unlike Nick this constructor does not
			// mark it as changed.
			fPresence = presense;
			ID = id;
			PWD = pwd;
			Nick = nick;          
		}

        public ChatUIR(string id, AccountType type):this()
		{
			ID = id;
			this.Type = type;
        }

        public ChatUIR():base()
        {
            fID = "";
            fType = AccountType.MSN;
            fPresence = ContactPresence.OFFLINE;

            fPresenceChanged = false;

            fNick = "";
            fNickChanged = false;

            fPWD = "";
        }

        public void MergeChange(IChatUIR uir)
        {
            ChatUIR a = uir as ChatUIR;
            if (a != null)
            {
                // Merging applies only to the same contact, with equal type and ID; otherwise, or
                // when uir is not a ChatUIR, nothing changes. Assigning through the properties
                // also sets this instance's changed flags.
                if (a.Type == this.Type && a.ID == this.ID)
                {
                    if(a.fNickChanged)
						Nick = a.Nick;

					if(a.fPresenceChanged)
						Presence = a.Presence;
                }
            }
        }

        public int NumOfColumn
        {
            get {return Constants.UID_DATA_COLUMNS.Length;}
        }
		
        public string TableName
        {
            get {return "CHAT_CONTACT";}                
        }

        public int[] KeyIdx
        {
            get{return Constants.UID_PRIMARY_KEY;}
        }

        public string ColNameAt(int idx)
        {
            if(idx < this.NumOfColumn)
				return Constants.UID_DATA_COLUMNS[idx];
            
            return null;
        }

        /// <summary>
        /// Indexes 0 to 4 give the ID, type, presence, password and nick; any other index returns
        /// null.
        /// </summary>
        public object DataAt(int idx)
        {
            switch(idx)
			{
				case 0: return fID;
				case 1: return fType;
				case 2: return fPresence;
				case 3: return fPWD;
				case 4: return fNick;
				default: return null;
			}
        }

        public void ToStream(Stream stream)
        {
            this.ToStream(stream, CHAT_UIR_FIELDS); 
        }

        public void FromStream(Stream stream)
        {
            BinaryReader reader = new BinaryReader(stream);
            fType = (AccountType) reader.ReadByte();
            
            fID = IOUtils.ReadUTF8WithByteLeng(reader);
            
            byte fieldCount = reader.ReadByte();
            for(int i = 0; i < fieldCount; i++)
            {
                byte b;
                // A PRESENCE field carries a length byte, which WriteField always writes as 1,
                // then the value, so the first byte read is discarded. Any other unknown field
                // type is read as a length-prefixed string, which fits the single 0 byte
                // WriteField writes for such types.
                switch((UIRFieldType) reader.ReadByte())
                {
                    case UIRFieldType.NICK: 
                        Nick = IOUtils.ReadUTF8WithByteLeng(reader);
                        break;
                    case UIRFieldType.PRESENCE:
                        b = reader.ReadByte();
                        b = reader.ReadByte();
                        Presence = (ContactPresence) b;
                        break;
                    case UIRFieldType.PWD:
                        PWD = IOUtils.ReadUTF8WithByteLeng(reader);
                        break;
                    default:
                        string skipped = IOUtils.ReadUTF8WithByteLeng(reader);
                        break;
                }
            }
        }

        public void ToStream(Stream stream, UIRFieldType[] fields)
        {
            // A null or unwritable stream, or a null field list, throws ChatException. The type is
            // written as one byte, so only the low byte of the AccountType value is kept.
            if(stream == null || !stream.CanWrite || fields == null)
				throw new ChatException("The given stream is null or not writable");
            
			BinaryWriter writer = new BinaryWriter(stream);
			IOUtils.WriteByte(writer, (byte)fType);
			
			IOUtils.WriteUTF8WithByteLeng(writer, fID);
			IOUtils.WriteByte(writer, (byte)fields.Length);

			for(int i = 0; i < fields.Length; i++)
				this.WriteField(writer, fields[i]); 
        }

        private void WriteField(BinaryWriter writer, UIRFieldType fieldType)
        {
			writer.Write((byte)fieldType);
			switch(fieldType)
			{
				case UIRFieldType.NICK:
					IOUtils.WriteUTF8WithByteLeng(writer, fNick);
					break;
				case UIRFieldType.PRESENCE:
					IOUtils.WriteByte(writer, 1);
					IOUtils.WriteByte(writer, (byte)fPresence);
					break;
				case UIRFieldType.PWD:
					IOUtils.WriteUTF8WithByteLeng(writer, fPWD);
					break;
				default:
					IOUtils.WriteByte(writer, 0);
					break;
			}
        }

        public int CompareTo(object obj)
        {
            ChatUIR a = obj as ChatUIR;
			if(a != null)
			{
				// When IDs are equal, the result is the difference of the type bytes: for example,
				// types 2 and 0 give 2. This instance sorts before any object that is not a
				// ChatUIR, including null.
				if(ID == a.ID)
					return (byte)Type - (byte)a.Type;
				else
					return ID.CompareTo(a.ID);
			}
			else
			{
				return -1;
			}
        }

        //private fields
        private string fID;
        private AccountType fType;

        /// <summary>
        /// Set by the Presence and Nick setters and read by MergeChange on the instance being
        /// merged in; the parameterless constructor clears both.
        /// </summary>
        private bool fPresenceChanged;
        private ContactPresence fPresence;

        private string fPWD;

        private bool fNickChanged;
        private string fNick;

        //UIR fields that can be merged from background storage
        private static readonly UIRFieldType[] CHAT_UIR_FIELDS = new UIRFieldType[]{UIRFieldType.NICK,
                                                                                   UIRFieldType.PRESENCE,
                                                                                   UIRFieldType.PWD};

    }
}
