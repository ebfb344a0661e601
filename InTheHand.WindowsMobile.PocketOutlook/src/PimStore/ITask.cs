/*
 * Wraps a task item COM object: property getters and setters plus Save, Delete, SkipRecurrence,
 * Copy and Display, all dispatched through the base Invoke or PropertyGet by numbers from
 * ITaskIndex. Getters cast the VARIANT result to the C# type; setters box one value, enums cast to
 * int, into an object array. GetRecurrencePattern and Copy receive a pointer and wrap it with
 * Marshal2.GetTypedObjectForIUnknown, giving null for a zero pointer, and the ink body travels as
 * a CEBlob held in a GCHandle.
 */
using System;

using InTheHand.Runtime.InteropServices;
using InTheHand.WindowsCE;
using InTheHand.WindowsMobile.PocketOutlook;

namespace InTheHand.PimStore
{
	/// <summary>
	/// Numbers passed to Invoke and PropertyGet, stepping by 4 from 28 to 176: getters from 36 to
	/// 92, setters from 96 to 144, then the actions, the id and the ink members.
	/// </summary>
	enum ITaskIndex
	{
		ClearRecurrencePattern = 28,
		GetRecurrencePattern = 32,
		get_IsRecurring = 36,
		get_Subject = 40,
		get_Categories = 44,
		get_StartDateTime = 48,
		get_DueDateTime = 52,
		get_DateTimeCompleted = 56,
		get_Importance = 60,
		get_Complete = 64,
		get_Sensitivity = 68,
		get_TeamTask = 72,
		get_Body = 76,
		get_ReminderSet = 80,
		get_ReminderSoundFile = 84,
		get_ReminderTime = 88,
		get_ReminderOptions = 92,
		put_Subject = 96,
		put_Categories = 100,
		put_StartDateTime = 104,
		put_DueDateTime = 108,
		put_Importance = 112,
		put_Complete = 116,
		put_Sensitivity = 120,
		put_TeamTask = 124,
		put_Body = 128,
		put_ReminderSet = 132,
		put_ReminderSoundFile = 136,
		put_ReminderTime = 140,
		put_ReminderOptions = 144,
		Save = 148,
		Delete = 152,
		SkipRecurrence = 156,
		Copy = 160,
		Display = 164,
		get_Oid = 168,
		put_BodyInk = 172,
		get_BodyInk = 176,
	}

	class ITask : ComObject
	{
		public void ClearRecurrencePattern()
		{
			Invoke((int)ITaskIndex.ClearRecurrencePattern);
		}

		public void GetRecurrencePattern(out IRecurrencePattern ppRecPattern)
		{
			// The pattern is fetched like a property: PropertyGet with VT_UNKNOWN yields the
			// interface pointer boxed, and it is unboxed to nint on the next line.
			object res = PropertyGet((int)ITaskIndex.GetRecurrencePattern, VarEnum.VT_UNKNOWN);

			nint result = (nint)res;

			// A zero pointer becomes null, so callers must handle the case where no pattern object
			// comes back.
			if (result != IntPtr.Zero)
				ppRecPattern = (IRecurrencePattern)Marshal2.GetTypedObjectForIUnknown(
					result, typeof(InTheHand.PimStore.IRecurrencePattern));
			else
				ppRecPattern = null;
		}

		public void get_IsRecurring(out bool pfIsRecurring)
		{
			// VT_BOOL results are unboxed with a bool cast; a different boxed type would throw
			// InvalidCastException.
			pfIsRecurring = (bool)PropertyGet((int)ITaskIndex.get_IsRecurring, VarEnum.VT_BOOL);
		}

		public void get_Subject(out string ppwsz)
		{
			ppwsz = (string)PropertyGet((int)ITaskIndex.get_Subject, VarEnum.VT_BSTR);
		}

		public void get_Categories(out string ppwsz)
		{
			ppwsz = (string)PropertyGet((int)ITaskIndex.get_Categories, VarEnum.VT_BSTR);
		}

		public void get_Body(out string ppwsz)
		{
			ppwsz = (string)PropertyGet((int)ITaskIndex.get_Body, VarEnum.VT_BSTR);
		}

		public void get_StartDateTime(out DateTime pst)
		{
			pst = (DateTime)PropertyGet((int)ITaskIndex.get_StartDateTime, VarEnum.VT_DATE);
		}

		public void get_DueDateTime(out DateTime pst)
		{
			pst = (DateTime)PropertyGet((int)ITaskIndex.get_DueDateTime, VarEnum.VT_DATE);
		}

		public void get_DateTimeCompleted(out DateTime pst)
		{
			pst = (DateTime)PropertyGet((int)ITaskIndex.get_DateTimeCompleted, VarEnum.VT_DATE);
		}

		public void get_Importance(out Importance pdwPriority)
		{
			pdwPriority = (Importance)PropertyGet((int)ITaskIndex.get_Importance, VarEnum.VT_I4);
		}

		public void get_Complete(out bool pfCompleted)
		{
			pfCompleted = (bool)PropertyGet((int)ITaskIndex.get_Complete, VarEnum.VT_BOOL);
		}

		public void get_Sensitivity(out Sensitivity plSensitivity)
		{
			plSensitivity = (Sensitivity)PropertyGet((int)ITaskIndex.get_Sensitivity, VarEnum.VT_I4);
		}

		public void get_TeamTask(out bool pfTeamTask)
		{
			pfTeamTask = (bool)PropertyGet((int)ITaskIndex.get_TeamTask, VarEnum.VT_BOOL);
		}

		public void get_ReminderSet(out bool pfReminderSet)
		{
			pfReminderSet = (bool)PropertyGet((int)ITaskIndex.get_ReminderSet, VarEnum.VT_BOOL);
		}

		public void get_ReminderSoundFile(out string ppwsz)
		{
			ppwsz = (string)PropertyGet((int)ITaskIndex.get_ReminderSoundFile, VarEnum.VT_BSTR);
		}

		public void get_ReminderTime(out DateTime pst)
		{
			pst = (DateTime)PropertyGet((int)ITaskIndex.get_ReminderTime, VarEnum.VT_DATE);
		}

		public void get_ReminderOptions(out ReminderOptions pdwOptions)
		{
			pdwOptions = (ReminderOptions)PropertyGet((int)ITaskIndex.get_ReminderOptions, VarEnum.VT_I4);
		}

		public void put_Subject(string pwsz)
		{
			// Strings are boxed as they are, so a null subject reaches Invoke as a null array
			// element.
			object[] parameters = new object[] { pwsz };
			Invoke((int)ITaskIndex.put_Subject, parameters);
		}

		public void put_Categories(string pwsz)
		{
			object[] parameters = new object[] { pwsz };
			Invoke((int)ITaskIndex.put_Categories, parameters);
		}

		public void put_StartDateTime(DateTime st)
		{
			object[] parameters = new object[] { st };
			Invoke((int)ITaskIndex.put_StartDateTime, parameters);
		}

		public void put_DueDateTime(DateTime st)
		{
			object[] parameters = new object[] { st };
			Invoke((int)ITaskIndex.put_DueDateTime, parameters);
		}

		public void put_Importance(Importance dwPriority)
		{
			// Enum setters cast to int before boxing so Invoke sees an Int32; Importance,
			// Sensitivity and ReminderOptions all follow this.
			object[] parameters = new object[] { (int)dwPriority };
			Invoke((int)ITaskIndex.put_Importance, parameters);
		}

		public void put_Complete(bool fCompleted)
		{
			object[] parameters = new object[] { fCompleted };
			Invoke((int)ITaskIndex.put_Complete, parameters);
		}

		public void put_Sensitivity(Sensitivity lSensitivity)
		{
			object[] parameters = new object[] { (int)lSensitivity };
			Invoke((int)ITaskIndex.put_Sensitivity, parameters);
		}

		public void put_TeamTask(bool fTeamTask)
		{
			object[] parameters = new object[] { fTeamTask };
			Invoke((int)ITaskIndex.put_TeamTask, parameters);
		}

		public void put_Body(string pwsz)
		{
			object[] parameters = new object[] { pwsz };
			Invoke((int)ITaskIndex.put_Body, parameters);
		}

		public void put_ReminderSet(bool fReminderSet)
		{
			object[] parameters = new object[] { fReminderSet };
			Invoke((int)ITaskIndex.put_ReminderSet, parameters);
		}

		public void put_ReminderSoundFile(string pwsz)
		{
			object[] parameters = new object[] { pwsz };
			Invoke((int)ITaskIndex.put_ReminderSoundFile, parameters);
		}

		public void put_ReminderTime(DateTime st)
		{
			object[] parameters = new object[] { st };
			Invoke((int)ITaskIndex.put_ReminderTime, parameters);
		}

		public void put_ReminderOptions(ReminderOptions dwOptions)
		{
			object[] parameters = new object[] { (int)dwOptions };
			Invoke((int)ITaskIndex.put_ReminderOptions, parameters);
		}

		/// <summary>
		/// Save, Delete, SkipRecurrence and Display take no arguments and use the Invoke overload
		/// without a parameter array.
		/// </summary>
		public void Save()
		{
			Invoke((int)ITaskIndex.Save);
		}

		public void Delete()
		{
			Invoke((int)ITaskIndex.Delete);
		}

		public void SkipRecurrence()
		{
			Invoke((int)ITaskIndex.SkipRecurrence);
		}

		public void Copy(out ITask ppolCopy)
		{
			// Copy is fetched like a property: PropertyGet with VT_UNKNOWN returns the new task's
			// pointer, and a zero pointer becomes null instead of a wrapper.
			object res = PropertyGet((int)ITaskIndex.Copy, VarEnum.VT_UNKNOWN);
			nint result = (nint)res;
			
			if (result != IntPtr.Zero)
				ppolCopy = (ITask)Marshal2.GetTypedObjectForIUnknown(
					result, typeof(InTheHand.PimStore.ITask));
			else
				ppolCopy = null;
		}

		public void Display()
		{
			Invoke((int)ITaskIndex.Display);
		}

		public void get_Oid(out int poid)
		{
			poid = (int)PropertyGet((int)ITaskIndex.get_Oid, VarEnum.VT_I4);
		}

		public void put_BodyInk(ref CEBlob pcebl)
		{
			// The blob is placed in a GCHandle that Invoke receives as its single argument; pcebl
			// is only read here and is never assigned back.
			System.Runtime.InteropServices.GCHandle cebl = GCHandleHelper.Alloc(pcebl);
			try
			{
				Invoke((int)ITaskIndex.put_BodyInk, new object[] { cebl });
			}
			finally
			{
				// Freed in finally so the handle does not outlive the call even if Invoke throws.
				cebl.Free();
			}
		}

		public void get_BodyInk(out CEBlob pcebl)
		{
			// An empty CEBlob is wrapped as the out slot; Invoke fills it, and Target is cast back
			// to CEBlob before finally frees the handle.
			System.Runtime.InteropServices.GCHandle cebl = GCHandleHelper.Alloc(new CEBlob());
			try
			{
				Invoke((int)ITaskIndex.get_BodyInk, new object[] { cebl });
				pcebl = (CEBlob)cebl.Target;
			}
			finally
			{
				cebl.Free();
			}
		}
	}
}
