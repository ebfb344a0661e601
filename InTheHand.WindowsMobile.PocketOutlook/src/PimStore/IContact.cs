/*
 * Late-bound wrapper for the Pocket Outlook contact interface. The getters of its fields take
 * slots 28 to 224 in the order of IContactIndex, each setter lies 200 bytes after its getter, and
 * Save, Delete, Copy, Display, get_Oid, put_BodyInk and get_BodyInk follow at 428 to 452.
 * Birthday and Anniversary are dates, every other field a string.
 */
using System;
using System.Runtime.InteropServices;
using InTheHand.Runtime.InteropServices;
using InTheHand.WindowsCE;
using VarEnum = InTheHand.Runtime.InteropServices.VarEnum;

namespace InTheHand.PimStore
{
	enum IContactIndex
	{
		get_Birthday = 28,
		get_Anniversary = 32,
		get_BusinessFaxNumber = 36,
		get_CompanyName = 40,
		get_Department = 44,
		get_Email1Address = 48,
		get_MobileTelephoneNumber = 52,
		get_OfficeLocation = 56,
		get_PagerNumber = 60,
		get_BusinessTelephoneNumber = 64,
		get_JobTitle = 68,
		get_HomeTelephoneNumber = 72,
		get_Email2Address = 76,
		get_Spouse = 80,
		get_Email3Address = 84,
		get_Home2TelephoneNumber = 88,
		get_HomeFaxNumber = 92,
		get_CarTelephoneNumber = 96,
		get_AssistantName = 100,
		get_AssistantTelephoneNumber = 104,
		get_Children = 108,
		get_Categories = 112,
		get_WebPage = 116,
		get_Business2TelephoneNumber = 120,
		get_Title = 124,
		get_FirstName = 128,
		get_MiddleName = 132,
		get_LastName = 136,
		get_Suffix = 140,
		get_HomeAddressStreet = 144,
		get_HomeAddressCity = 148,
		get_HomeAddressState = 152,
		get_HomeAddressPostalCode = 156,
		get_HomeAddressCountry = 160,
		get_OtherAddressStreet = 164,
		get_OtherAddressCity = 168,
		get_OtherAddressState = 172,
		get_OtherAddressPostalCode = 176,
		get_OtherAddressCountry = 180,
		get_BusinessAddressStreet = 184,
		get_BusinessAddressCity = 188,
		get_BusinessAddressState = 192,
		get_BusinessAddressPostalCode = 196,
		get_BusinessAddressCountry = 200,
		get_RadioTelephoneNumber = 204,
		get_FileAs = 208,
		get_Body = 212,
		get_YomiCompanyName = 216,
		get_YomiFirstName = 220,
		get_YomiLastName = 224,
		Save = 428,
		Delete = 432,
		Copy = 436,
		Display = 440,
		get_Oid = 444,
		put_BodyInk = 448,
		get_BodyInk = 452,
	}

	class IContact : ComObject
	{
		// a setter's slot lies this far after its getter's
		const int PutOffset = 200;

		public string GetString(IContactIndex getter)
		{
			return (string)PropertyGet((int)getter, VarEnum.VT_BSTR);
		}

		public void PutString(IContactIndex getter, string value)
		{
			Invoke((int)getter + PutOffset, new object[] { value });
		}

		public DateTime GetDate(IContactIndex getter)
		{
			return (DateTime)PropertyGet((int)getter, VarEnum.VT_DATE);
		}

		public void PutDate(IContactIndex getter, DateTime value)
		{
			Invoke((int)getter + PutOffset, new object[] { value });
		}

		public void Save()
		{
			Invoke((int)IContactIndex.Save);
		}

		public void Delete()
		{
			Invoke((int)IContactIndex.Delete);
		}

		public void Copy(out IContact ppolCopy)
		{
			IntPtr result = (IntPtr)PropertyGet((int)IContactIndex.Copy, VarEnum.VT_UNKNOWN);
			if (result != IntPtr.Zero)
				ppolCopy = (IContact)Marshal2.GetTypedObjectForIUnknown(result, typeof(IContact));
			else
				ppolCopy = null;
		}

		public void Display()
		{
			Invoke((int)IContactIndex.Display);
		}

		public void get_Oid(out int poid)
		{
			poid = (int)PropertyGet((int)IContactIndex.get_Oid, VarEnum.VT_I4);
		}

		public void put_BodyInk(ref CEBlob pcebl)
		{
			GCHandle cebl = GCHandleHelper.Alloc(pcebl);
			try
			{
				Invoke((int)IContactIndex.put_BodyInk, new object[] { cebl });
			}
			finally
			{
				cebl.Free();
			}
		}

		public void get_BodyInk(out CEBlob pcebl)
		{
			GCHandle cebl = GCHandleHelper.Alloc(new CEBlob());
			try
			{
				Invoke((int)IContactIndex.get_BodyInk, new object[] { cebl });
				pcebl = (CEBlob)cebl.Target;
			}
			finally
			{
				cebl.Free();
			}
		}
	}
}
