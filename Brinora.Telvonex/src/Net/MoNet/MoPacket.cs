/*
 * Encodes and decodes packets made of a header followed by raw payload bytes. The header holds a
 * message type, a recipient ID, a zero word, an optional length-prefixed message ID and sometimes
 * an inner type. For system packets the recipient ID carries a SysMsgType, which decides which
 * header fields follow. Desktop traffic is wrapped under an outer MOBILE_DESKTOP or DESKTOP_MOBILE
 * type, with the real type after the message ID. Create builds a packet directly from received
 * bytes.
 */
using System;
using System.IO;
using Brinora.Telvonex.Util;

namespace Brinora.Telvonex.Net.MoNet {
	/// <summary>
	/// Summary description for MoPacket.
	/// </summary>
	public class MoPacket: AbstractPacket {
		private MessageType fMsgType;
		private uint fRecipientID;
		private string fMsgID;
		private bool fIsFailedPacket;
		private byte[] fPayload;
		private DeviceType fDeviceType;

		private static readonly byte[] EMPTY_DATA = new byte[0];
		#region Constructors
		/// <summary>
		/// System packet: the SysMsgType is stored as the recipient ID, with no message ID and the
		/// mobile device type.
		/// </summary>
		public MoPacket(MessageType type, SysMsgType sysMsgType, byte[] payload) : this(type, (uint)sysMsgType, null, payload, DeviceType.MOBILE) {
		}

        public MoPacket(MessageType type, uint recipientID, string msgID, byte[] payload, DeviceType deviceType) {

			fIsFailedPacket = false;
			fDeviceType = deviceType;
			fMsgType = type;
			fRecipientID = recipientID;
			// A null message ID or payload becomes an empty value, so the getters return empty
			// values rather than null for such packets.
			fMsgID = (msgID == null) ? string.Empty : msgID;
			fPayload = payload == null ? EMPTY_DATA : payload;
		}

		MoPacket() {
		}
		#endregion
		#region overriden methods
        public override byte[] ToByte() {

			MemoryStream bos = new MemoryStream();
			BinaryWriter dos = new BinaryWriter(bos);

			// A MOORG packet is sent as a system packet to TO_MY_WEB that carries MOORG_LOGON and
			// the payload. fMsgType and fRecipientID are overwritten, so after this call Type
			// reads SYSTEM.
			if(fMsgType == MessageType.MOORG) {
				fMsgType = MessageType.SYSTEM;
				IOUtils.WriteInt32(dos, (int)fMsgType);
				fRecipientID = (uint)SysMsgType.TO_MY_WEB;
				IOUtils.WriteInt32(dos, (int)fRecipientID);
				IOUtils.WriteInt32(dos, 0);
				IOUtils.WriteUTF8WithByteLeng(dos, fMsgID);
				IOUtils.WriteInt32(dos, (int)DeviceType.MOBILE);
				IOUtils.WriteInt32(dos, (int)MessageType.MOORG_LOGON);
				dos.Write(fPayload);	//That's password
			}
			else {
				// Desktop packets go out under MOBILE_DESKTOP, and the real type is written after
				// the message ID below.
				if(IsDesktopMsg) {
					IOUtils.WriteInt32(dos, (int)MessageType.MOBILE_DESKTOP);
				}
				else {
					IOUtils.WriteInt32(dos, (int)fMsgType);
				}

				IOUtils.WriteInt32(dos, (int)fRecipientID);					
				IOUtils.WriteInt32(dos, 0);

				if(!IsSysMsg) {
					IOUtils.WriteUTF8WithByteLeng(dos, fMsgID);
				}
                if (IsDesktopMsg)
                {
                    IOUtils.WriteInt32(dos, (int)fMsgType);
                }
                dos.Write(fPayload);
			}
			
			return bos.ToArray();
		}
	
		public override void FromByte(byte[] data) {
			FromByte(data, data.Length);
		}

		public override void FromByte(byte[] data, int len) {
			if(len < 0 || len > data.Length) {
				throw new ArgumentOutOfRangeException("len");
			}
			// Reads only the first len bytes; each ReadInt32 takes 4 bytes, so the three fixed
			// words end at offset 12.
			BinaryReader dis = new BinaryReader(new MemoryStream(data, 0, len));
			fMsgType = (MessageType)IOUtils.ReadInt32(dis);
			fRecipientID = (uint)IOUtils.ReadInt32(dis);
			IOUtils.ReadInt32(dis);

            int HEADER_LENGTH;
			if(IsSysMsg) {
				switch((SysMsgType)fRecipientID) {
					case SysMsgType.ONDELIVERYFAILURE:
						HEADER_LENGTH = 16;
						fMsgID = string.Empty;
						break;
					case SysMsgType.TO_MY_MOBILE:
                        fMsgID = IOUtils.ReadUTF8WithByteLeng(dis);
						fMsgType = (MessageType)IOUtils.ReadInt32(dis);
						// 13 covers the three words plus the byte at offset 12, which the code
						// takes as the ID length. The extra 4 is the inner type; the desktop case
						// below adds 8 to cover the device type as well.
						HEADER_LENGTH = 13 + MsgIDLength(data, len) + 4;
						break;
					case SysMsgType.TO_MY_DESKTOP:
						fMsgID = IOUtils.ReadUTF8WithByteLeng(dis);
						DeviceType deviceType = (DeviceType)IOUtils.ReadInt32(dis);
						fMsgType = (MessageType)IOUtils.ReadInt32(dis);
						HEADER_LENGTH = 13 + MsgIDLength(data, len) + 8;
						break;
					case SysMsgType.TO_MY_WEB:
					default:
						HEADER_LENGTH = 12;
						fMsgID = string.Empty;
						break;
				}
			}
			else {
				HEADER_LENGTH = 13 + MsgIDLength(data, len);
				fMsgID = IOUtils.ReadUTF8WithByteLeng(dis);
			}
			// Desktop-sourced packets carry the real type in one more 4-byte word after the header
			// read so far.
			if(fMsgType == MessageType.DESKTOP_MOBILE) {
				fDeviceType = DeviceType.DESKTOP;
				fMsgType = (MessageType)IOUtils.ReadInt32(dis);
				HEADER_LENGTH += 4;
			}
			else {
				fDeviceType = DeviceType.MOBILE;
			}
			// Rejects a header longer than the data, so the payload size is never negative before
			// everything after the header is copied.
			if(HEADER_LENGTH > len) {
				throw new IOException("Packet shorter than its header");
			}
			fPayload = new byte[len - HEADER_LENGTH];
			Array.Copy(data, HEADER_LENGTH, fPayload, 0, fPayload.Length);

			// Only the low byte of the recipient ID is compared. The first two payload bytes are
			// zeroed, so at least two bytes are required.
			if(fMsgType == MessageType.MOORG && (byte)fRecipientID == (int)SysMsgType.TO_MY_WEB) {
				if(fPayload.Length < 2) {
					throw new IOException("Packet payload too short");
				}
				fPayload[0] = 0;
				fPayload[1] = 0;
			}
		}

		/// <summary>
		/// Returns the byte at offset 12 as the message ID length; the data must be longer than 12
		/// bytes.
		/// </summary>
		private static int MsgIDLength(byte[] data, int len) {
			if(len <= 12) {
				throw new IOException("Packet shorter than its header");
			}
			return data[12];
		}

		#region Utils method
        public bool IsSysMsg {
			get {
				return fMsgType == MessageType.SYSTEM;
			}
		}

		public bool IsSysMsgType(SysMsgType fType) {
			// Compares only the low byte of the recipient ID, so IDs that differ only above that
			// byte match the same type.
			return IsSysMsg && (byte)fRecipientID == (byte)fType;
		}

		public bool IsDesktopMsg {
			get {
				return fDeviceType == DeviceType.DESKTOP;
			}
		}

        public uint RecipientID 
        {
			get {
				return fRecipientID;
			}
		}

        public MessageType Type {
			get {
				return fMsgType;
			}
		}

		public override string MessageID {
			get {
				return fMsgID;
			}
		}

		public override byte[] Payload {
			get {
				return fPayload;
			}
		}

		public override DeviceType DeviceType {
			get {
				return fDeviceType;
			}
		}

		public override Protocal Protocal {
			get { return Protocal.MoNet; }
		}

        public override RouteInfo RouteInfo {
			get {
				// A new route object is built on every read from the current type.
				return new MoRouteInfo(fMsgType);
			}
		}
		#endregion
		
		/// <summary>
		/// Parses received bytes into a new packet; length and header errors from FromByte are
		/// thrown to the caller.
		/// </summary>
		public static MoPacket Create(byte[] data, int len) {
			MoPacket p = new MoPacket();
			p.FromByte(data,len);
			return p;
		}

		#endregion
	}
}
