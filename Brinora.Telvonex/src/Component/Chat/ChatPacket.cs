/*
 * Encodes and decodes chat protocol messages as byte arrays made of one action byte followed by a
 * payload laid out per action. An outgoing packet holds an action and an ordered list of objects:
 * ToByte reads that list by position, writes accounts through their ToStream and strings or bytes
 * through IOUtils. FromByte reads the action byte and rebuilds the content list in a layout of its
 * own for each action, which often differs from the outgoing one. For example, a LOGIN reply
 * carries an account plus a result byte. Any exception in either direction is rethrown wrapped in
 * a ChatException.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Drawing;
using Brinora.Telvonex.Net;
using Brinora.Telvonex.Util;

namespace Brinora.Telvonex.Component.Chat
{
    public class ChatPacket : IDataPacket
    {
        /// <summary>
        /// Written as a single byte, so every Action value must fit in 0..255.
        /// </summary>
        private Action fAction;
        public Action Action { get { return fAction; } }

        /// <summary>
        /// Untyped list whose meaning depends on position and on fAction. Content returns this same
        /// list, so items a caller adds through it are what ToByte later encodes.
        /// </summary>
        private ArrayList fContent;
        public IList Content { get { return fContent; } }
        /// <summary>
        /// Chains through the other constructors, so fContent already exists before the loop
        /// appends the arguments in their given order.
        /// </summary>
        public ChatPacket(Action action, params object[] data)
            : this(action)
        {
            foreach (object o in data)
                fContent.Add(o);
        }
        public ChatPacket(Action action)
            : this()
        {
            fAction = action;
        }
        /// <summary>
        /// Used by FromByte, which sets fAction directly after construction.
        /// </summary>
        private ChatPacket()
        {
            fContent = new ArrayList();
        }

        /// <summary>
        /// Shared zero-length array passed to ToStream when no extra UIRFieldType entries are
        /// requested.
        /// </summary>
        private static readonly UIRFieldType[] EMPTY_UIR_FIELDS = new UIRFieldType[0];
        #region IDataPacket ≥…‘±

        /// <summary>
        /// The action byte is always written, even when the content list is too short for the
        /// action's payload. In that case the result is that one byte alone.
        /// </summary>
        public byte[] ToByte()
        {
            MemoryStream outStream = new MemoryStream();
            try
            {
                BinaryWriter writer = new BinaryWriter(outStream);
                writer.Write((byte)fAction);
                switch (fAction)
                {
                    case Action.CHAT:
                        // Layout is account, contact, then the message written with
                        // WriteUTF8WithIntLeng; the receiving side must read with the matching
                        // IntLeng variant.
                        if (fContent.Count >= 3)
                        {
                            ChatAccount ma = fContent[0] as ChatAccount;
                            ChatContact mc = fContent[1] as ChatContact;
                            String msg = fContent[2] as string;
                            ma.ToStream(outStream, EMPTY_UIR_FIELDS);
                            mc.ToStream(outStream, EMPTY_UIR_FIELDS);
                            IOUtils.WriteUTF8WithIntLeng(writer, msg);
                        }
                        break;

                    case Action.ADD_CONTACT:
                        // Needs both an account and a contact. If either item has the wrong type,
                        // nothing beyond the action byte is written.
                        if (fContent.Count > 1)
                        {
                            ChatAccount ma = fContent[0] as ChatAccount;
                            ChatContact mc = fContent[1] as ChatContact;
                            if (ma != null && mc != null)
                            {
                                ma.ToStream(outStream, EMPTY_UIR_FIELDS);
                                IOUtils.WriteUTF8WithByteLeng(writer, mc.ID);
                            }
                        }
                        break;
                    case Action.DELETE_CONTACT:
                        if (fContent.Count > 1)
                        {
                            ChatAccount ma = fContent[0] as ChatAccount;
                            ChatContact mc = fContent[1] as ChatContact;
                            if (ma != null && mc != null)
                            {
                                ma.ToStream(outStream, EMPTY_UIR_FIELDS);
                                IOUtils.WriteUTF8WithByteLeng(writer, mc.ID);
                            }
                        }
                        break;
                    case Action.REGISTER_ACCOUNT:
                        if (fContent.Count > 0)
                        {
                            ChatAccount ma = fContent[0] as ChatAccount;
                            if (ma != null)
                            {
                                // Registration is the only action that passes UIRFieldType.PWD
                                // instead of the empty field list.
                                ma.ToStream(outStream, new UIRFieldType[] { UIRFieldType.PWD });
                            }
                        }
                        break;
                    case Action.GET_MYACCOUNTS:
                        break;
                    case Action.DELETE_ACCOUNT:
                    // These five actions share one payload: just the account, or nothing if item 0
                    // is not a ChatAccount.
                    case Action.LOGIN:
                    case Action.GET_OFFLINE_CONTACTS:
                    case Action.GET_ONLINE_CONTACTS:
                    case Action.LOGOUT:
                        if (fContent.Count > 0)
                        {
                            ChatAccount ma = fContent[0] as ChatAccount;
                            if (ma != null)
                            {
                                ma.ToStream(outStream, EMPTY_UIR_FIELDS);
                            }
                        }
                        break;

                    case Action.ON_CONTACT_UPDATED:
                        break;
                    case Action.ON_DISCONNECTED:
                        break;
                    case Action.ON_NOTIFICATION:
                        break;
                    case Action.GET_VCODE:
                        // Item 1 is unboxed straight to byte, so it must be a boxed byte; any
                        // other boxed type throws and ends up wrapped in ChatException.
                        if (fContent.Count > 1)
                        {
                            ChatAccount ma = fContent[0] as ChatAccount;
                            if (ma != null)
                            {
                                ma.ToStream(outStream, EMPTY_UIR_FIELDS);
                            }
                            IOUtils.WriteByte(writer, (byte)fContent[1]);
                        }
                        break;
                    case Action.CONTINUE_LOGIN_WITH_VCODE:
                        if (fContent.Count > 1)
                        {
                            ChatAccount ma = fContent[0] as ChatAccount;
                            if (ma != null)
                            {
                                ma.ToStream(outStream, EMPTY_UIR_FIELDS);
                            }
                            // Item 1 must be a string; it follows the account as a ByteLeng
                            // string.
                            IOUtils.WriteUTF8WithByteLeng(writer, (string)fContent[1]);
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                throw new ChatException("Encode failed", ex);
            }
            finally
            {
                // Closing here is harmless because MemoryStream.ToArray still returns the written
                // bytes after the stream is closed.
                if (outStream != null) outStream.Close();
            }
            return outStream.ToArray();
        }

        /// <summary>
        /// Decoded content order differs from encoded order. CHAT comes back as contact, account,
        /// message, while ToByte expects account first.
        /// </summary>
        public static ChatPacket FromByte(byte[] data)
        {
            ChatPacket p = new ChatPacket();
            MemoryStream inStream = new MemoryStream(data);
            try
            {
                BinaryReader reader = new BinaryReader(inStream);
                p.fAction = (Action)(byte)inStream.ReadByte();
                switch (p.fAction)
                {
                    case Action.CHAT:
                        ChatContact mc = new ChatContact();
                        mc.FromStream(inStream);
                        ChatAccount ma = new ChatAccount();
                        ma.FromStream(inStream);
                        String msg = IOUtils.ReadUTF8WithIntLeng(reader);
                        p.fContent.Add(mc);
                        p.fContent.Add(ma);
                        p.fContent.Add(msg);
                        break;
                    case Action.ADD_CONTACT:
                        break;
                    case Action.DELETE_CONTACT:
                        break;
                    case Action.REGISTER_ACCOUNT:
                        ma = new ChatAccount();
                        ma.FromStream(inStream);
                        // The account is read only to move the stream past it; the content list
                        // keeps just the RegAccntResult.
                        p.fContent.Add((RegAccntResult)reader.ReadByte());
                        break;

                    case Action.DELETE_ACCOUNT:
                        break;
                    case Action.GET_MYACCOUNTS:
                        // Reads accounts until the input is used up, so an empty remainder yields
                        // a packet with no content.
                        while (inStream.Position < inStream.Length)
                        {
                            ma = new ChatAccount();
                            ma.FromStream(inStream);
                            p.fContent.Add(ma);
                        }
                        break;
                    case Action.LOGIN:
                        ma = new ChatAccount();
                        ma.FromStream(inStream);
                        p.fContent.Add(ma);
                        p.fContent.Add((LoginResult)reader.ReadByte());
                        break;
                    case Action.LOGOUT:
                        break;
                    case Action.GET_OFFLINE_CONTACTS:
                    case Action.GET_ONLINE_CONTACTS:
                    // These replies share one layout: one account, then zero or more contacts
                    // filling the rest of the data.
                    case Action.ON_CONTACT_UPDATED:
                        ma = new ChatAccount();
                        ma.FromStream(inStream);
                        p.fContent.Add(ma);
                        while (inStream.Position < inStream.Length)
                        {
                            ChatContact m = new ChatContact();
                            m.FromStream(inStream);
                            p.fContent.Add(m);
                        }
                        break;
                    case Action.ON_DISCONNECTED:
                        ma = new ChatAccount();
                        ma.FromStream(inStream);
                        p.fContent.Add(ma);
                        // Content becomes the account followed by the DisconnectedReason.
                        p.fContent.Add((DisconnectedReason)reader.ReadByte());
                        break;
                    case Action.ON_NOTIFICATION:
                        break;
                    case Action.GET_VCODE:
                        ma = new ChatAccount();
                        ma.FromStream(inStream);
                        p.fContent.Add(ma);
                        // The image bytes are read with an int-sized length prefix and wrapped in
                        // a new stream that the Bitmap is built from; that stream is not closed
                        // here.
                        MemoryStream barcodeStream = new MemoryStream(IOUtils.ReadBytesWithIntLeng(reader));
                        Bitmap bitmap = new Bitmap(barcodeStream);
                        p.fContent.Add(bitmap);
                        
                        break;
                    case Action.CONTINUE_LOGIN_WITH_VCODE:
                        break;
                }
            }
            catch (Exception ex)
            {
                // Covers short data and malformed images alike. The caller sees only ChatException
                // with the original error as inner exception.
                throw new ChatException("Decode failed", ex);
            }
            finally
            {
                if (inStream != null) inStream.Close();
            }
            return p;
        }

        #endregion
    }
}
