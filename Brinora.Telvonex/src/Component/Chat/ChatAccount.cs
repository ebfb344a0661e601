/*
 * Represents one chat login as a storable, sortable and listable record, and passes nearly all of
 * its data to the single ChatUIR held in fAcctUIR. The IStorable members forward column names,
 * values and stream I/O to that record. The ISmartListEntry members turn the record's type and
 * presence into an icon and two text lines. Setting Presence to a new value raises
 * PresenceChanged. Ordering puts MoChat accounts after all others, and Key is built once from Type
 * and ID and then cached.
 */
using System;
using System.Drawing;
using System.Collections;
using System.IO;
using Microsoft.WindowsCE.Forms;
using Brinora.Telvonex.Data;
using Brinora.Telvonex.Resources;
using Brinora.Telvonex.Smartui;
using Brinora.Telvonex.Util;
using Brinora.Telvonex.Logging;

namespace Brinora.Telvonex.Component.Chat
{
	public class ChatAccount : IStorable, ISmartListEntry, IComparable
	{
		/// <summary>
		/// Field set used by the one-argument ToStream, so a plain ToStream writes only the
		/// nickname field of the record.
		/// </summary>
		private static UIRFieldType[] ACCNT_FIELDS = new UIRFieldType[] {
				UIRFieldType.NICK
			};

		/// <summary>
		/// Raised with this account only after Presence really changes, because assigning the value
		/// it already holds returns early.
		/// </summary>
		public ChatAccountEventHandler PresenceChanged;
		
		private ChatUIR             fAcctUIR;
		private Hashtable           fContacts;
		private string				fKey;
		
		#region Property
		
		public string ID
		{
			get	{	return fAcctUIR.ID;		}
		}

		public AccountType Type
		{
			get	{	return fAcctUIR.Type;	}
			set {	fAcctUIR.Type = value; }	
		}

		public ContactPresence Presence
		{
			get	{	return fAcctUIR.Presence;	}
			set	{
			    if (fAcctUIR.Presence == value) 
			        return;
			        
				fAcctUIR.Presence = value;
				OnPresenceChanged();
			}
		}

		public bool IsOnline
		{
			// ONLINE, BUSY and AWAY count as online. SIGNING_IN and OFFLINE do not, so an account
			// that is still signing in gets the gray-scale icon.
			get	{	return ((fAcctUIR.Presence == ContactPresence.ONLINE)
								|| (fAcctUIR.Presence == ContactPresence.BUSY)
								|| (fAcctUIR.Presence == ContactPresence.AWAY));	}
		}

		public bool IsOffline
		{
			get	{	return fAcctUIR.Presence == ContactPresence.OFFLINE;	}
		}
		
		public bool IsLoggingin
		{
			get	{	return fAcctUIR.Presence == ContactPresence.SIGNING_IN;	}
		}
		
		public bool IsMoChat
		{
			get	{	return Type == AccountType.MOCHAT;	}
		}
		
		
		public string PWD
		{
			set	{	fAcctUIR.PWD = value;	}
		}

		public virtual string Desc
		{
			get { return ID; }
		}
		
		#endregion
		

		/// <summary>
		/// Chains to the parameterless constructor first, so fAcctUIR exists and Presence is
		/// OFFLINE before type, ID and password are assigned.
		/// </summary>
		public ChatAccount(AccountType type, string id, string password) : this()
		{
			fAcctUIR.Type  = type;
			fAcctUIR.ID    = id;
			fAcctUIR.PWD   = password;
		}

		public ChatAccount(AccountType type, string id) : this(type, id, null)
		{
		}

		/// <summary>
		/// Presence is set on the record directly rather than through the property, so no
		/// PresenceChanged event fires during construction.
		/// </summary>
		public ChatAccount() 
		{
			fContacts = new Hashtable(100);
			fAcctUIR  = new ChatUIR();
			fAcctUIR.Presence = ContactPresence.OFFLINE;
		}
		
		#region IStorable
		
		public int NumOfColumn
		{
			get { return fAcctUIR.NumOfColumn; }
		}

		public string TableName
		{
			get { return "CHAT_ACCNT"; }
		}

		public int[] KeyIdx
		{
			get { return fAcctUIR.KeyIdx; }
		}

		public string ColNameAt(int idx)
		{
			return fAcctUIR.ColNameAt(idx);
		} 

		public object DataAt(int idx)
		{
			return fAcctUIR.DataAt(idx);
		}

		public void ToStream(Stream stream)
		{
			fAcctUIR.ToStream(stream, ACCNT_FIELDS);
		}
		
		public void ToStream(Stream stream, UIRFieldType[] fields)
		{
			fAcctUIR.ToStream(stream, fields);
		}
		
		public void FromStream(Stream stream)
		{
			fAcctUIR.FromStream(stream);
		}
		#endregion

		#region ISmartListEntry - for contact list

		public Image Icon
		{
			get
			{
				// Each known type maps to an image of the same name, and the gray-scale variant
				// marks any presence that IsOnline rejects. Unknown types get a blank 16 by 16
				// image in both cases.
				if (IsOnline) {
					switch (Type) {
						case AccountType.MSN: 	return ImageResources.INST.Get("MSN");		
						case AccountType.GTALK:	return ImageResources.INST.Get("GTALK");
						case AccountType.MOCHAT: return ImageResources.INST.Get("MOCHAT");
						case AccountType.YAHOO: return ImageResources.INST.Get("YAHOO");
						case AccountType.QQ: return ImageResources.INST.Get("QQ");
						default: 				return AbstractImageResources.BLANK_IMAGE_16_16;
					}
				}
				else 
				{
					switch (Type) {
						case AccountType.MSN: 	return ImageResources.INST.GetGrayScale("MSN");		
						case AccountType.GTALK:	return ImageResources.INST.GetGrayScale("GTALK");
						case AccountType.MOCHAT: return ImageResources.INST.GetGrayScale("MOCHAT");
						case AccountType.YAHOO: return ImageResources.INST.GetGrayScale("YAHOO");
						case AccountType.QQ: return ImageResources.INST.GetGrayScale("QQ");
						default: 				return AbstractImageResources.BLANK_IMAGE_16_16;
					}
				} 
			}
		}

		public Image SecondaryIcon
		{
			get { return AbstractImageResources.EMPTY_IMAGE; }
		}

		public int NumOfTextLines
		{
			get	{	return 2;	}
		}

		public virtual string LineTextAt(int index)
		{
			if (index == 0) {
				return ID;
			} else if (index == 1) {
				return Constants.PRESENCE_TEXT[(int) Presence];
			}
			else 
				return "";
		}

		public Color LineForeColorAt(int index)
		{
			return Color.Black;
		}

		public string AdditionalInfoText
		{
			get { return ""; }
		}

		public Color AdditionalInfoForeColor
		{
			get { return Color.Black; }
		}

		public virtual bool IsCheckable
		{
			get { return true; }
		}
		
		#endregion

		/// <summary>
		/// If this account is not MoChat and the other is, it returns -1, and the reverse case
		/// returns 1, so MoChat accounts sort last. When both have the same MoChat status, the
		/// ChatUIR comparison decides. Anything that is not a ChatAccount, including null, compares
		/// as -1.
		/// </summary>
		public int CompareTo(object obj)
		{
			ChatAccount 	obj_ = obj as ChatAccount;
			if (obj_ != null)
			{
				if (obj_.IsMoChat && !IsMoChat)
					return -1;
				else if (IsMoChat && !obj_.IsMoChat)
						return 1;
				else
				    return fAcctUIR.CompareTo(obj_.fAcctUIR);
			}
			else
			{
				return -1;
			}
		}

		/// <summary>
		/// Equal exactly when CompareTo gives 0, that is, when the MoChat status matches and the
		/// ChatUIR records compare as 0.
		/// </summary>
		public override bool Equals(object obj)
		{
			return CompareTo(obj) == 0;
		}

		public override int GetHashCode()
		{
			return ID.GetHashCode() + Type.GetHashCode();
		}

		#region Key
		/// <summary>
		/// Computed on first read and then cached in fKey, so changing Type afterwards does not
		/// change the returned key.
		/// </summary>
		public virtual string Key
		{
			get
			{
				if (fKey == null)
					fKey = GenKey(Type, ID);
				return fKey;
			}
		}
		#endregion
		#region Event
		private void OnPresenceChanged()
		{
			if (PresenceChanged != null)
				PresenceChanged(this);
		}	

		#endregion

		#region Static Methods
		/// <summary>
		/// Appends the type's numeric byte value to the ID as text. For example, ID "abc" with a
		/// type whose value is 3 gives "abc3".
		/// </summary>
		public static string GenKey(AccountType accntType, string id)
		{
			return id + (byte)accntType;
		}
		#endregion

	}
}
