/*
 * Converts one PIM property between a managed id and value and its native record. The record holds
 * the id at offset 0 and, for blobs and MAPI binary values, a byte count at offset 8 and a data pointer at offset 12.
 * Other values pass through native variant conversion.
 */
using System;
using Microsoft.WindowsCE.Forms;
using System.Runtime.InteropServices;
using InTheHand.Runtime.InteropServices;

namespace InTheHand.WindowsMobile.PocketOutlook
{
	[CLSCompliant(false)]
	internal class PropertyValue
	{
		// a MAPI binary property, laid out as a blob
		const InTheHand.Runtime.InteropServices.VarEnum PT_BINARY = (InTheHand.Runtime.InteropServices.VarEnum)0x0102;

		uint id;
		object value;

		public PropertyValue(uint id, object value)
		{
			this.id = id;
			this.value = value;
		}

		public static PropertyValue FromHGlobal(IntPtr ptr)
		{
			uint id = (uint)Marshal.PtrToStructure(ptr, typeof(uint));
            // The type is read as the Int16 at the record's start, the same low 16 bits of the id
            // that the Type property computes.
            InTheHand.Runtime.InteropServices.VarEnum type = (InTheHand.Runtime.InteropServices.VarEnum)Marshal.ReadInt16(ptr, 0);
			object value = null;

			switch (type)
			{
				case InTheHand.Runtime.InteropServices.VarEnum.VT_BLOB:
				case PT_BINARY:
					// Blob bytes are copied into a managed array, so the value no longer refers to
					// the native buffer.
					int count = Marshal.ReadInt32(ptr, 8);
					IntPtr data  = Marshal2.ReadIntPtr(ptr, 12);
					byte[] rgb = new byte[count];
					Marshal.Copy(data, rgb, 0, count);
					value = rgb;
					break;

				default:
					value = Marshal2.GetObjectForNativeVariant(ptr);
					break;
			}

			return new PropertyValue(id, value);
		}
		
		public uint ID
		{
			get {return id;}
			set {id = value;}
		}

        public InTheHand.Runtime.InteropServices.VarEnum Type
		{
            get {return (InTheHand.Runtime.InteropServices.VarEnum)(int)(id&0xffff);}
		}

		public object Value
		{
			get {return value;}
			set {this.value = value;}
		}

		/// <summary>
		/// For a byte array, the data is copied into newly allocated native memory whose address is
		/// written at offset 12; this method does not free that memory.
		/// </summary>
		public void ToHGlobal(IntPtr ptr)
		{
			if (value is byte[])
			{
				byte[] data = (byte[])value;

				// write header
				Marshal.StructureToPtr(id, ptr, false);
				// write the count at the end of the header
				Marshal.WriteInt32(ptr, 8, data.Length);

				// allocate and populate the blob
				IntPtr blob = InTheHand.Runtime.InteropServices.Marshal2.AllocHGlobal(data.Length);
				Marshal.Copy(data, 0, blob, data.Length);

				// link the blob to the header
				Marshal.WriteInt32(ptr, 12, blob.ToInt32());
			}
			else
			{
				Marshal.StructureToPtr(id, ptr, false);
				InTheHand.Runtime.InteropServices.Marshal2.GetNativeVariantForObject(value, ptr);
			}
		}
	}
}
