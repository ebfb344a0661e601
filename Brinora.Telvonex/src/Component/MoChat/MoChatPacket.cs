/*
 * Encodes and decodes binary MoChat packets, where a packet is an Action code plus an untyped
 * ArrayList of arguments whose order and types depend on the action. ToByte writes the action
 * byte, a compression flag that it always sets to false, then the per-action request fields.
 * FromByte reads the action and the flag, inflates the rest with GZip when the flag is set, then
 * rebuilds the content list from the reply layout. Because request and reply layouts differ per
 * action, a decoded packet's content is not the list that was encoded, and both directions wrap
 * any failure in MoChatException.
 */
using System;
using System.Collections;
using System.IO;
using Brinora.Telvonex.Data;
using Brinora.Telvonex.Component;
using Brinora.Telvonex.Component.Contact;
using Brinora.Telvonex.Component.MoChat;
using Brinora.Telvonex.IO;
using Brinora.Telvonex.Net;
using Brinora.Telvonex.Util;
using Brinora.Telvonex.Resources;
using Brinora.Telvonex.Smartui;


namespace Brinora.Telvonex.Component.MoChat
{

    /// <summary>
    /// The Content getter returns the live list rather than a copy, so callers can append arguments
    /// after construction and before ToByte.
    /// </summary>
    public class MoChatPacket : IDataPacket
    {
        public ArrayList Content
        {
            get { return fContent; }
        }

        public Action Action
        {
            get { return fAction; }
        }

        /// <summary>
        /// Appends the params arguments in order, so their positions become the indexes ToByte
        /// reads; for example GET_PICTURE expects (contact, (short)width, (short)height).
        /// </summary>
        public MoChatPacket(Action action, params object[] data) : this(action)
        {
            fContent.AddRange(data);
        }

        /// <summary>
        /// Starts with an empty content list; FromByte calls this with 0 as a placeholder action
        /// and overwrites it.
        /// </summary>
        public MoChatPacket(Action action)
        {
            fAction = action;
            fContent = new ArrayList();
        }

        /// <summary>
        /// Serializes the packet into a new byte array. Each content slot is cast to the exact type
        /// its action expects, so a boxed int where a short is wanted, a missing slot or an object
        /// of the wrong class fails the unbox or index and surfaces as MoChatException("Encode
        /// failed"). Actions with no case write only the action byte and the flag.
        /// </summary>
        public byte[] ToByte()
        {
            MemoryStream stream = new MemoryStream();
            MoBinaryWriter writer = new MoBinaryWriter(stream);

            try
            {
                writer.WriteByte((byte)fAction);
                writer.WriteBool(false); // not compressed
                switch (fAction)
                {
                    // Layout: source id, destination id, message-type byte, then content.
                    // fContent[2] is unboxed as a byte before conversion, and message types other
                    // than TEXT, FILE and IMG write no content.
                    case Action.SEND_MSG:
                        writer.WriteInt32(((MoContact)fContent[0]).UirID); // source
                        writer.WriteInt32(((MoContact)fContent[1]).UirID); // destination
                        ChatMsgType type = (ChatMsgType)(byte)fContent[2];
                        writer.WriteByte((byte)type); // msg type
                        switch (type)
                        {
                            // Text and file messages carry a string with a short length prefix,
                            // and images carry raw bytes with a short length prefix.
                            case ChatMsgType.TEXT:
                            case ChatMsgType.FILE:
                                writer.WriteUTF8WithShortLen((string)fContent[3]); // content
                                break;
                            case ChatMsgType.IMG:
                                writer.WriteBytesWithShortLen((byte[])fContent[3]); // content
                                break;
                        }
                        break;
                    case Action.GET_MY_FRIEND:
                        writer.WriteInt32((int)fContent[0]); // operator
                        break;
                    case Action.GET_DETAIL:
                        writer.WriteInt32(((MoContact)fContent[0]).UirID); // uirid to get
                        break;
                    case Action.ADD_FRIEND:
                        // The contact to add goes out as its identifier string with a byte length
                        // prefix, not as a MoContact.
                        writer.WriteUTF8WithByteLen((string)fContent[0]); // uir to add
                        break;
                    case Action.APPROVE_FRIEND:
                        writer.WriteInt32(((MoContact)fContent[0]).UirID); // uirid to approve
                        break;
                    case Action.GET_PICTURE:
                        writer.WriteInt32(((MoContact)fContent[0]).UirID); // uirid to get
                        // Width and height must be boxed shorts; passing int literals such as 64
                        // fails the unbox.
                        writer.WriteInt16((short)fContent[1]); // width
                        writer.WriteInt16((short)fContent[2]); // height
                        break;
                    case Action.UPLOAD_PICTURE:
                        writer.WriteInt32(((MoContact)fContent[0]).UirID); // uirid
                        // The picture bytes use an int length prefix, unlike the short prefixes
                        // used for chat content.
                        writer.WriteBytesWithIntLen((byte[])fContent[1]); // UirPicture
                        break;
                    case Action.DEL_FRIEND:
                        writer.WriteInt32(((MoContact)fContent[0]).UirID); // uir to del
                        break;
                    case Action.CHANGE_UIR:
                        ((MoContact)fContent[0]).ToStream(writer.BaseStream); // original uir
                        break;
                    // Search layout: the from value as int, the len value as short, then tagged
                    // conditions, each a condition byte followed by a short-prefixed string.
                    // Gender, presence and with-picture are always written, while age bounds,
                    // email, nick, full name and country appear only when non-empty, so a blank
                    // form sends exactly three tags.
                    case Action.SEARCH:
                        writer.WriteInt32((int)fContent[0]); // from
                        writer.WriteInt16((short)fContent[1]); // len
                        SearchFriendsInfo info = (SearchFriendsInfo)fContent[2];
                        writer.WriteByte((byte)SearchFriendConditions.GENDER);
                        writer.WriteUTF8WithShortLen(info.Gender);
                        writer.WriteByte((byte)SearchFriendConditions.PRESENCE);
                        writer.WriteUTF8WithShortLen(info.Presense);
                        if (!AbstractStringResources.IsEmptyString(info.AgeStart))
                        {
                            writer.WriteByte((byte)SearchFriendConditions.AGE_START);
                            writer.WriteUTF8WithShortLen(info.AgeStart);
                        }
                        if (!AbstractStringResources.IsEmptyString(info.AgeEnd))
                        {
                            writer.WriteByte((byte)SearchFriendConditions.AGE_END);
                            writer.WriteUTF8WithShortLen(info.AgeEnd);
                        }
                        if (!AbstractStringResources.IsEmptyString(info.EmailAddress))
                        {
                            writer.WriteByte((byte)SearchFriendConditions.EMAIL);
                            writer.WriteUTF8WithShortLen(info.EmailAddress);
                        }
                        if (!AbstractStringResources.IsEmptyString(info.NickName))
                        {
                            writer.WriteByte((byte)SearchFriendConditions.NICK_NAME);
                            writer.WriteUTF8WithShortLen(info.NickName);
                        }
                        if (!AbstractStringResources.IsEmptyString(info.FullName))
                        {
                            writer.WriteByte((byte)SearchFriendConditions.FULL_NAME);
                            writer.WriteUTF8WithShortLen(info.FullName);
                        }
                        if (!AbstractStringResources.IsEmptyString(info.CountryCode))
                        {
                            writer.WriteByte((byte)SearchFriendConditions.COUNTRY_CODE);
                            writer.WriteUTF8WithShortLen(info.CountryCode);
                        }
                        writer.WriteByte((byte)SearchFriendConditions.WITH_PICTURE_ONLY);
                        writer.WriteUTF8WithShortLen(info.WithPictureOnly);
                        break;
                    // Writes the int in fContent[0], then streams each LocalContact from the
                    // collection in fContent[1] straight into the base stream.
                    case Action.SAVE_CONTACT_LIST:
                        writer.WriteInt32((int)fContent[0]);
                        foreach (LocalContact contact in (ICollection)fContent[1])
                            contact.ToStream(writer.BaseStream);
                        break;
                }
            }
            catch (Exception e)
            {
                // Any encoding fault, including cast and index errors, is rethrown with the
                // original kept as the inner exception.
                throw new MoChatException("Encode failed", e);
            }
            finally
            {       
                // The writer is closed on every path; MemoryStream.ToArray still returns the
                // written bytes after the stream is closed, so the return can follow the finally
                // block.
                writer.Close();
            }

            return stream.ToArray();
        }

        /// <summary>
        /// Builds a packet from received bytes, with content in the reply layout for the action:
        /// ids as ints, message types as ChatMsgType, and contacts as decoded MoContact or
        /// LocalContact objects. An action with no case, or one of the no-reply actions, yields an
        /// empty list, and a truncated or malformed buffer raises MoChatException("Decode failed").
        /// </summary>
        public static MoChatPacket FromByte(byte[] data)
        {
            MoBinaryReader reader = new MoBinaryReader(new MemoryStream(data));
            MoChatPacket packet = new MoChatPacket(0);

            try
            {
                // The action is read before the compression flag, so the action byte itself is
                // never compressed.
                packet.fAction = (Action)reader.ReadByte();
                // decompress if needed
                if (reader.ReadBool())
                {
                    // Everything after the flag is inflated into a new buffer; the outer reader is
                    // closed and replaced, and the finally block then closes whichever reader is
                    // current.
                    MoBinaryReader r = new MoBinaryReader(
                            new MemoryStream(GZipUtils.Decompress(reader.BaseStream)));
                    reader.Close();
                    reader = r;
                }

                switch (packet.fAction)
                {
                    // Decoded SEND_MSG holds [from id, to id, ChatMsgType, content], whereas the
                    // encoded request held MoContact objects in its first two slots.
                    case Action.SEND_MSG:
                        packet.fContent.Add(reader.ReadInt32()); // from
                        packet.fContent.Add(reader.ReadInt32()); // to
                        ChatMsgType type = (ChatMsgType)reader.ReadByte();
                        packet.fContent.Add(type); // type
                        switch (type)
                        {
                            case ChatMsgType.TEXT:
                            case ChatMsgType.FILE:
                                packet.fContent.Add(reader.ReadUTF8WithShortLen()); // content
                                break;
                            case ChatMsgType.IMG:
                                packet.fContent.Add(reader.ReadBytesWithShortLen()); // content
                                break;
                        }
                        break;
                    case Action.GET_MY_FRIEND:
                        packet.fContent.Add(reader.ReadInt32()); // operater
                        // The short count is read but not stored, so content is [operator,
                        // contact, ...]; a count of zero or less adds no contacts.
                        short cnt = reader.ReadInt16();
                        for (int i = 0; i < cnt; ++i)
                        {
                            MoContact contact = new MoContact();
                            contact.FromStream(reader.BaseStream);

                            packet.fContent.Add(contact); // my contact
                        }
                        break;
                    case Action.SEARCH:
                        // Both leading ints are kept, and the count is stored as an int ahead of
                        // the contacts, giving [int, int, count, contact...]; a count of 2 yields
                        // five items.
                        packet.fContent.Add(reader.ReadInt32());
                        packet.fContent.Add(reader.ReadInt32());
                        int c = reader.ReadInt16();
                        packet.fContent.Add(c);
                        for (int i = 0; i < c; i++)
                        {
                            MoContact contact = new MoContact();
                            contact.FromStream(reader.BaseStream);

                            packet.fContent.Add(contact);
                        }
                        break;
                    case Action.DEL_FRIEND:
                        packet.fContent.Add(reader.ReadInt32());
                        break;
                    case Action.UPDATE_FRIEND:
                        MoContact updateContact = new MoContact();
                        updateContact.FromStream(reader.BaseStream);
                        packet.fContent.Add(updateContact);
                        break;
                    case Action.CHANGE_STATUS:
                        MoContact cs = new MoContact();
                        cs.FromStream(reader.BaseStream);
                        packet.fContent.Add(cs);
                        break;
                    case Action.NEW_FRIEND_REQ:
                        MoContact newFriend = new MoContact();
                        newFriend.FromStream(reader.BaseStream);
                        packet.fContent.Add(newFriend);
                        break;
                    case Action.RETRIEVE_CONTACT_LIST:
                        // The total is kept at index 0 and drives the loop, so content is [total,
                        // local contact...].
                        int total = reader.ReadInt32();
                        packet.fContent.Add(total);
                        for (int i = 0; i < total; i++)
                        {
                            LocalContact local = new LocalContact();
                            local.FromStream(reader.BaseStream);
                            packet.fContent.Add(local);
                        }
                        break;
                    // The reply holds the uir id and the picture bytes, read with an int length
                    // prefix.
                    case Action.GET_PICTURE:
                        packet.fContent.Add(reader.ReadInt32());
                        packet.fContent.Add(reader.ReadBytesWithIntLen());
                        break;
                    case Action.UPLOAD_PICTURE:
                        // The upload reply is a single status byte, stored boxed as a byte.
                        packet.fContent.Add(reader.ReadByte());
                        break;
                    case Action.GET_DETAIL:
                    case Action.ADD_FRIEND:
                    case Action.APPROVE_FRIEND:
                    case Action.SAVE_CONTACT_LIST:
                    case Action.CHANGE_UIR:
                        break; // no reply
                }
            }
            catch (Exception e)
            {
                throw new MoChatException("Decode failed", e);
            }
            finally
            {
                reader.Close();
            }
            return packet;
        }

        /// <summary>
        /// Arguments in action-specific order; the encode and decode paths each use their own
        /// layout.
        /// </summary>
        private ArrayList fContent;
        private Action fAction;

    }
}
