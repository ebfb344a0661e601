using System;
using System.IO;

using Brinora.Telvonex.Util;

namespace Brinora.Telvonex.Component.Email
{
	/// <summary>
	/// Represent a mail contact uses name and email address.
	/// </summary>	
	public class EmailContact
	{		
		// A free style text represent a contact (e.g. a input address when writting an email)
		private string fAddress;
		
		// contact name
		private string fName;
		
		// The constructors
		
		/// <summary>
		/// Allow initialize an EmailContact using its name and address attributes
		/// </summary>
		/// <param name="name">Name of the contact</param>
		/// <param name="address">Email address of the contact</param>		
		public EmailContact(string name, string address)
		{
			this.Name = name;
			this.Address = address;
		}
		
		/// <summary>
		/// Allow initialize an EmailContact from the stream
		/// </summary>
		/// <param name="stream">A non null and readable stream for read the contact state</param>
		/// <exception cref="EmailException">if the input stream is null or not readable</exception>	
		public EmailContact(Stream stream)
		{
			FromStream(stream);
		}
		
		// Properties
		
		/// <summary>
		/// Get or set a string represent the name of the contact.  The name cannot be null.
		/// </summary>
		public string Name
		{
			set 
			{ 
				fName = value; 
				if(fName == null) 
					fName = ""; 
			}
			
			get { return fName; }
		}
		
		/// <summary>
		/// Get or set a string represent the address of the contact. The address cannot be null.
		/// </summary>
		public string Address
		{
			set 
			{ 
				fAddress = value;
				if(fAddress == null) 
					fAddress = "";
			}
			
			get { return fAddress; }
		}

		// Internal methods
		
		/// <summary>
		/// Serialize this contact to a stream.
		/// </summary>
		/// <param name="stream">An non null and writable stream to which the contact will be serialized</param>
		/// <exception cref="EmailException">if the input stream is null or not writable</exception>
		internal void ToStream(Stream stream)
		{
			if(stream == null || !stream.CanWrite)
				throw new EmailException("The given stream is null or not writable");
			
			BinaryWriter bw = new BinaryWriter(stream);
			IOUtils.WriteUTF8WithByteLeng(bw, fAddress);
			IOUtils.WriteUTF8WithByteLeng(bw, fName);
		}
		
		/// <summary>
		/// Deserialize a contact from a stream
		/// </summary>
		/// <param name="stream">An non null and readable stream where the contact is serialized</param>
		/// <exception cref="EmailException">if the input stream is null or not readable</exception>
		private void FromStream(Stream stream)
		{
			if(stream == null || !stream.CanRead)
				throw new EmailException("The given stream is null or not readable");
			
			BinaryReader br = new BinaryReader(stream);
			fAddress = IOUtils.ReadUTF8WithByteLeng(br);
			fName = IOUtils.ReadUTF8WithByteLeng(br);
		}
		
		/// <summary>
		/// Determine whether obj is an Email contact with the same email address of this contact.
		/// Hence, the equality check ignores the contact name.
		/// </summary>	
		public override bool Equals(object obj)
		{
			EmailContact contact = obj as EmailContact;
			if(contact != null)
				return this.fAddress.Equals(contact.fAddress);	

			return false;
		}
		
		/// <summary>
		/// Serves as a hash function for a particular type. 
		/// </summary>
		/// <returns>The hash code of the email address</returns>
		public override int GetHashCode()
		{
			return this.fAddress.GetHashCode();
		}
	}
}
