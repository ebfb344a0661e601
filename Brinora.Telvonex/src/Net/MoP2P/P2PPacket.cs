/*
 * Encodes and decodes MoP2P packets. ToByte writes, in order: the P2P_BYTES marker, one
 * device-type byte, a length byte plus the ASCII service name, a fixed five-byte ASCII data ID, a
 * length byte plus the ASCII message ID (a 0 length byte when there is none), and then the raw
 * payload. FromByte reads the same layout back. It turns short or malformed input into
 * UnknownPacketException.
 */
using System;
using System.IO;
using Brinora.Telvonex.Util;

namespace Brinora.Telvonex.Net.MoP2P
{
	public class P2PPacket : AbstractPacket
	{
		// 5 byte
		private const int DID_LENG = 5;
		
		public override Protocal Protocal
		{
			get
			{
				return Brinora.Telvonex.Net.Protocal.MoP2P;
			}
		}
		
		private DeviceType fDeviceType;
		public override DeviceType DeviceType
		{
			get
			{
				return fDeviceType;
			}
		}
		
		public override RouteInfo RouteInfo
		{
			get
			{
				return new P2PRouteInfo(fToFromServiceType, fDataID);
			}
		}
		
		private string fToFromServiceType;
		public string ToFrom
		{
			get
			{
				return fToFromServiceType;
			}
			
			set
			{
				fToFromServiceType = value;
			}
		}
		
		private string fDataID;
		public string DataID
		{
			get
			{
				return fDataID;
			}
			
			set
			{
				// Normalizes the value to exactly DID_LENG characters, since the wire format has
				// no length byte for it. Null gives five spaces, "ab" gives "   ab", and "abcdefg"
				// gives "abcde".
				if (value == null) value = new string(' ', DID_LENG);
				if (value.Length < DID_LENG) value = value.PadLeft(DID_LENG, ' ');
				else value = value.Substring(0, DID_LENG);
				fDataID = value;
			}
		}
		
		private string fMessageID;
		public override string MessageID
		{
			get
			{
				return fMessageID;
			}
		}
		
		private byte[] fPayload;
		public override byte[] Payload
		{
			get
			{
				return fPayload;
			}
		}
		
		/// <summary>
		/// These shorter constructors pass default(DeviceType). This one also passes a null message
		/// ID, which is written as a zero length byte.
		/// </summary>
		public P2PPacket(string toFromService, string dataID, byte[] payload) : this(toFromService, default(DeviceType), dataID, null, payload)
		{
		}
		
		public P2PPacket(string toFromService, string dataID, string messageID, byte[] payload): this(toFromService, default(DeviceType), dataID, messageID, payload)
		{
		}
		
		public P2PPacket(string toFromService, DeviceType type, string dataID, string messageID, byte[] payload)
		{
			fToFromServiceType = toFromService;
			fDeviceType = type;
			fMessageID = messageID;
			fPayload = payload;
			// Set through the property so that the data ID is normalized.
			DataID = dataID;
		}
		
		/// <summary>
		/// Leaves every field unset; Create fills them in with FromByte.
		/// </summary>
		public P2PPacket()
		{
		}
		
		public override byte[] ToByte()
		{
			System.IO.MemoryStream stream = new System.IO.MemoryStream();
			WriteHeader(stream);
			WritePayload(stream);
			
			byte[] data = stream.ToArray();
			stream.Close();
			return data;
		}
		
		public override void FromByte(byte[] byteData, int len)
		{
			try
			{
				int ptr = 0;
				
				// verify the protocal
				if (!NetUtils.ContentEqual(byteData, ptr, Constants.P2P_BYTES, 0, Constants.P2P_BYTES.Length)) throw new UnknownPacketException("The protocal must be p2p");
				ptr += Constants.P2P_BYTES.Length;
				
				// Read device type
				DeviceType type = (DeviceType) (byteData[ptr]);
				ptr++;
				
				// Read service_type
				string toFromService = TextConverter.FromASCII(byteData, ptr + 1, byteData[ptr]).ToUpper();
				ptr += byteData[ptr] + 1;
				
				// Read data_id
				string dataID = TextConverter.FromASCII(byteData, ptr, DID_LENG);
				ptr += DID_LENG;
				
				// Read message id
				string messageID = TextConverter.FromASCII(byteData, ptr + 1, byteData[ptr]);
				ptr += byteData[ptr] + 1;

				// Read payload
				byte[] payload = new byte[len - ptr];
				Array.Copy(byteData, ptr, payload, 0, payload.Length);
				
				// Fields are assigned only after every read succeeds, so a failed parse leaves the
				// packet's earlier values in place.
				fMessageID = messageID;
				fToFromServiceType = toFromService;
				fPayload = payload;
				fDeviceType = type;
				DataID = dataID;
			}
			catch (System.IndexOutOfRangeException)
			{
				// Reading past the end of the array lands here. All three caught cases are
				// reported as too short.
				throw new UnknownPacketException("The package is too short");
			}
			catch (System.OverflowException)
			{
				throw new UnknownPacketException("The package is too short");
			}
			catch (System.ArgumentException)
			{
				throw new UnknownPacketException("The package is too short");
			}

		}
		
		public override void FromByte(byte[] byteData)
		{
			FromByte(byteData, byteData.Length);
		}
		
		private void WriteHeader(System.IO.MemoryStream stream)
		{
			stream.Write(Constants.P2P_BYTES, 0, Constants.P2P_BYTES.Length);
			stream.WriteByte((byte) fDeviceType);
			
			byte[] data = TextConverter.ToASCII(fToFromServiceType);
			// The length byte counts characters, which equals the ASCII byte count.
			stream.WriteByte((byte) fToFromServiceType.Length);
			stream.Write(data, 0, data.Length);
			
			data = TextConverter.ToASCII(fDataID);
			stream.Write(data, 0, data.Length);

			if (fMessageID != null)
			{
				data = TextConverter.ToASCII(fMessageID);
				stream.WriteByte((byte) data.Length);
				stream.Write(data, 0, data.Length);
			}
			else
			{
				stream.WriteByte((byte) 0);
			}
		}
		
		private void WritePayload(System.IO.MemoryStream stream)
		{
			if (fPayload != null) stream.Write(fPayload, 0, fPayload.Length); 
		}
		
		public static P2PPacket Create(byte[] byteData, int len)
		{
			P2PPacket binary = new P2PPacket();
			binary.FromByte(byteData, len);
			return binary;
		}
	}
}
