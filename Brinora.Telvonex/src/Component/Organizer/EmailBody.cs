using System;
using System.IO;
using Brinora.Telvonex.Data;
using Brinora.Telvonex.Util;

namespace Brinora.Telvonex.Component.Organizer
{
	/// <summary>
	/// This object holds the material of a given emails' body
	/// </summary>
	public class EmailBody : IStorable
	{
		// hiden variables
		private int fFullLeng;	// data base field "LENGTH" 
		private int fOffSet;	// data base file "OFFSET"
		private string fContent; // data base file "CONTENT" in base 64 String
		private string fKey;	// data base file "KEY" 
		

		/// <summary>
		/// Creating a empty EmailBody.
		/// The constructor method could also be accessible but this is another way to hide it.
		/// </summary>
		/// <returns></returns>
		public static EmailBody CreateEmptyBody()
		{
			return new EmailBody(0, 0, "" );
		}
		
		/// <summary>
		/// Get or set the email's contact. The content will be in base 64
		/// </summary>
		public string Content
		{
			get { return fContent; }
			set 
			{
				fContent = value;
				if(fContent == null)
					fContent = "";
				fFullLeng = fContent.Length;
				fOffSet = 0;
			}
		}

		
		/// <summary>
		/// Valid when this email is bigger than the maximum account were allow to have in the mobile phone prior to the data base maximum accept
		/// Return the full email length in byte.
		/// </summary>
		public int FullLeng
		{
			get { return fFullLeng;}
		}

		/// <summary>
		/// Get and set the offset of the given email.
		/// It will always be 0 until the GetContent has been invoked.
		/// </summary>
		public int Offset
		{
			get	{ return fOffSet; }	
			set	{ fOffSet = value; }
		}

		/// <summary>
		/// Indicating whether the email body is completed.
		/// </summary>
		public bool Completed 
		{
			get { return fContent.Length >= fFullLeng;}
		}
	
		/// <summary>
		/// Get and set the email body's key. It's normally the body's own id. 
		/// The key will be used during the communication with the email server.
		/// It should not be accessible by developers.
		/// </summary>
		internal string Key
		{
			get { return fKey; }
			set { if(value == null) value = ""; fKey = value; }
		}

		/// <summary>
		/// Constructor.
		/// Key, and is used to establish unique email body ID between data base table EMAIL_MAIL and EMAIL_BODY
		/// </summary>
		/// <param name="fullLeng"></param>
		/// <param name="offset"></param>
		/// <param name="content"></param>
		/// <returns></returns>
		public EmailBody (int fullLeng, int offset, string content) 
		{
			if(fullLeng < 0 || offset < 0 || offset > fullLeng)
				throw new OrganizerException("The given length or offset doestn't fall into valid range");

			Key = null; // Assigning a empty string for key. The key will be an integer string once it gets stored in the database
			Content = content; // Passing the content to property to help maintain the valid range of variables. 
			this.fFullLeng = fullLeng;
			this.fOffSet = offset;
		}
		
		/// <summary>
		/// Constructor. Creating a EmailBody with FullLeng, Offset, Content equal to 0, 0, "".
		/// </summary>
		public EmailBody():this(0,0,"")
		{}
	
		/// <summary>
		/// Paring a given content to this content
		/// </summary>
		/// <param name="contentPart"></param>
		public void AppendContent(string contentPart)
		{
			fContent+=contentPart;
		}
		
		/// <summary>
		/// Appending a given email body to this content. Normally the given body is an email body for a given email which 
		/// was fetch by function GetContent(ActStatusEntry) and <code> Offset </code> was set to a non-zero integer.
		/// </summary>
		/// <param name="body"></param>
		public void AppendContent(EmailBody body)
		{
            if(body.fFullLeng != fFullLeng)
				throw new OrganizerException("The given body can't be appended");
			fContent = body.fContent;
		}
		#region Package level IO methods
		/// <summary>
		/// Write this object into the given stream
		/// </summary>
		/// <param name="stream">Stream this object going to write to</param>
		internal void ToNetWorkStream(Stream stream)
		{
			// go through stream checking
			if(stream == null || !stream.CanWrite)
				throw new OrganizerException("The given stream is null or not readable");
			BinaryWriter writer = new BinaryWriter(stream);
			IOUtils.WriteInt32 (writer, fFullLeng);
			IOUtils.WriteInt32(writer, fOffSet);
			IOUtils.WriteUTF8WithIntLeng(writer, fContent);
		}
		/// <summary>
		/// Reading from the given stream then converting it to an EmailBody
		/// Invoked by EmailManager
		/// </summary>
		/// <param name="stream">Stream to be read from</param>
		internal void FromNetWorkStream(Stream stream)
		{
			// go through stream checking
			if(stream == null || !stream.CanRead)
				throw new OrganizerException("The given stream is null or not writable");
			BinaryReader reader = new BinaryReader(stream);
			fFullLeng = IOUtils.ReadInt32(reader);
			fOffSet = IOUtils.ReadInt32(reader);
			int leng = IOUtils.ReadInt32(reader);
			if (leng < 0 || (stream.CanSeek && leng > stream.Length - stream.Position))
				throw new OrganizerException("The given content length is out of range: " + leng);
			fContent = TextConverter.FromUTF8(ReadContentBytes(reader, leng));
		}

		/// <summary>
		/// Reads up to the given number of bytes in chunks, so that memory grows only with the data actually present
		/// </summary>
		private static byte[] ReadContentBytes(BinaryReader reader, int leng)
		{
			const int CHUNK_SIZE = 4096;
			MemoryStream buffer = new MemoryStream();
			int remaining = leng;
			while (remaining > 0)
			{
				byte[] chunk = reader.ReadBytes(Math.Min(CHUNK_SIZE, remaining));
				buffer.Write(chunk, 0, chunk.Length);
				remaining -= chunk.Length;
				if (chunk.Length == 0)
					break;
			}
			return buffer.ToArray();
		}
		#endregion
		#region IO methods 
		/// <summary>
		/// Converting the given stream to this object
		/// </summary>
		/// <param name="stream"></param>
		public void FromStream(Stream stream)
		{
			BinaryReader reader = new BinaryReader(stream);
			fKey = IOUtils.ReadUTF8WithShortLeng(reader);
			FromNetWorkStream(stream);
		}
		/// <summary>
		/// Write this object into the given stream
		/// </summary>
		/// <param name="stream">Stream going to write to</param>
		public void ToStream(Stream stream)
		{
			BinaryWriter writer = new BinaryWriter(stream);
			IOUtils.WriteUTF8WithShortLeng(writer, fKey);
			ToNetWorkStream(stream);
		}
		#endregion
		/// <summary>
		/// Number of columns defined for EmailBody table in the local data store
		/// </summary>
		public int NumOfColumn
		{
			get {return Constants.EMAIL_BODY_COLUMNS.Length;}
		}
		/// <summary>
		/// Table name defined for EmailBody table in the local data store
		/// </summary>
		public string TableName
		{
			get {return "ORGANIZER_EMAIL_BODY";}
		}
		/// <summary>
		/// Key indexes defined for EmailBody table in the local data store
		/// </summary>
		public int[] KeyIdx
		{
			get {return Constants.EMAIL_BODY_KEYS;}
		}
		/// <summary>
		/// Column name of the given index defined for EmailBody table in the local data store
		/// </summary>
		/// <param name="idx"></param>
		/// <returns></returns>
		public string ColNameAt(int idx)
		{
			if(idx < NumOfColumn)
				return Constants.EMAIL_BODY_COLUMNS[idx];
			 throw new OrganizerException ("Index out of bound: " + idx);
		}
		/// <summary>
		/// Getting the object stored in the given index. The index is magic. Please be sure about the column definition
		/// when using this method
		/// </summary>
		/// <param name="idx"></param>
		/// <returns></returns>
		public Object DataAt(int idx)
		{
			switch(idx) 
			{
				case 0: return fKey;
				case 1: return fFullLeng;
				case 2: return fOffSet;
				case 3: return fContent;
				default: throw new OrganizerException ("Index out of bound: " + idx);
			}
		}
	}
}
