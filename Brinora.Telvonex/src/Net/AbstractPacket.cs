/*
 * Gives packets a shared way to be stored as rows of the offline buffer table and copied to or
 * from streams. Subclasses supply the protocol fields and the byte encoding through ToByte and
 * FromByte, which the row data and both stream methods build on.
 */
using System;
using System.IO;
using Brinora.Telvonex.Data;
using Brinora.Telvonex.Util;

namespace Brinora.Telvonex.Net
{
	public abstract class AbstractPacket : IPacket, IDataPacket, IStorable
	{
	
		public abstract Protocal Protocal {get ;}			
		public abstract byte[] Payload {get;}
		public abstract String MessageID {get;} 		
		public abstract DeviceType DeviceType {get;} 			
		public abstract RouteInfo RouteInfo {get;}		

		private bool fIsFailedPacket = false;

		public bool IsFailedPacket
		{
			set {fIsFailedPacket = value;}
			get {return fIsFailedPacket;}
		}
		#region md interface

		public int NumOfColumn 
		{
			get {return Constants.OFFLINE_BUF_DATA_TYPES.Length;}
		}
		
		public string TableName 
		{
			get { return "OFFLINE_BUF";} 
		}

		public int[] KeyIdx
		{
			get {return Constants.OFFLINE_BUF_KEYS;}
		}
				
		public String ColNameAt(int idx)
		{
			// Indexes at or past NumOfColumn give null.
			if (idx<NumOfColumn)
				return Constants.OFFLINE_BUF_DATA_COLUMNS[idx];
			else
				return null;			
		}	 
		

		public Object DataAt(int idx)
		{
			// Column 0 is the message ID key and column 1 the whole encoded packet from ToByte;
			// other indexes give null.
			switch (idx)
			{
				case 0:
					return this.MessageID;
				case 1:
					return this.ToByte();
				default:
					return null;
			}			 			
		}			

		#endregion

		#region stream interface

		public void ToStream(System.IO.Stream stream)
		{
			byte[] data= this.ToByte();			
			// Neither writer nor reader is closed, so the caller keeps its stream open.
			BinaryWriter writer = new BinaryWriter(stream);
			IOUtils.WriteBytesWithIntLeng(writer, data);
		}

		public void FromStream(System.IO.Stream stream)
		{
			BinaryReader reader = new BinaryReader(stream);
			byte[] data = IOUtils.ReadBytesWithIntLeng(reader);
			this.FromByte(data);
		}


		#endregion
			
		public abstract void FromByte(byte[] data, int len);

		public abstract byte[] ToByte(); 		

		public abstract void FromByte(byte[] data);

	}
}
