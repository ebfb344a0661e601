/*
 * Exposes a recurrence pattern COM object through typed getters and setters. Getters call
 * PropertyGet with the VARIANT type they expect and cast or unbox the result; setters box the
 * value into an object array for Invoke, turning enums into int first. get_Exceptions and
 * GetOccurrence return further COM objects, wrapped through Marshal2.GetTypedObjectForIUnknown as
 * IExceptions and IAppointment.
 */
using System;

using InTheHand.Runtime.InteropServices;
using InTheHand.WindowsMobile.PocketOutlook;

namespace InTheHand.PimStore
{
	/// <summary>
	/// Member numbers for Invoke and PropertyGet; the getters run from 28 to 76 and the matching
	/// setters from 80 to 128 in the same order, each step being 4.
	/// </summary>
	enum IRecurrencePatternIndex
	{
		get_RecurrenceType = 28,
		get_PatternStartDateTime = 32,
		get_StartTime = 36,
		get_EndTime = 40,
		get_PatternEndDateTime = 44,
		get_NoEndDateTime = 48,
		get_Occurrences = 52,
		get_Interval = 56,
		get_DayOfWeekMask = 60,
		get_DayOfMonth = 64,
		get_Instance = 68,
		get_Duration = 72,
		get_MonthOfYear = 76,
		put_RecurrenceType = 80,
		put_PatternStartDateTime = 84,
		put_StartTime = 88,
		put_EndTime = 92,
		put_PatternEndDateTime = 96,
		put_NoEndDateTime = 100,
		put_Occurrences = 104,
		put_Interval = 108,
		put_DayOfWeekMask = 112,
		put_DayOfMonth = 116,
		put_Instance = 120,
		put_Duration = 124,
		put_MonthOfYear = 128,
		get_Exceptions = 132,
		GetOccurrence = 140,
	}

	class IRecurrencePattern : ComObject
	{
		public void get_RecurrenceType(out RecurrenceType plRecType)
		{
			// The VT_I4 result is cast straight to the enum, and C# does no range check, so a
			// number with no named member comes back as an unnamed RecurrenceType value.
			plRecType = (RecurrenceType)PropertyGet(
				(int)IRecurrencePatternIndex.get_RecurrenceType, VarEnum.VT_I4);
		}

		public void get_PatternStartDateTime(out DateTime pst)
		{
			pst = (DateTime)PropertyGet(
				(int)IRecurrencePatternIndex.get_PatternStartDateTime,
				VarEnum.VT_DATE);
		}

		public void get_StartTime(out DateTime pst)
		{
			pst = (DateTime)PropertyGet(
				(int)IRecurrencePatternIndex.get_StartTime,
				VarEnum.VT_DATE);
		}

		public void get_EndTime(out DateTime pst)
		{
			pst = (DateTime)PropertyGet(
				(int)IRecurrencePatternIndex.get_EndTime,
				VarEnum.VT_DATE);
		}

		public void get_PatternEndDateTime(out DateTime pst)
		{
			pst = (DateTime)PropertyGet(
				(int)IRecurrencePatternIndex.get_PatternEndDateTime,
				VarEnum.VT_DATE);
		}

		public void get_NoEndDateTime(out bool pfNoEndDateTime)
		{
			// The cast unboxes, so this relies on PropertyGet handing back a boxed bool for
			// VT_BOOL; any other boxed type throws InvalidCastException.
			pfNoEndDateTime = (bool)PropertyGet(
				(int)IRecurrencePatternIndex.get_NoEndDateTime,
				VarEnum.VT_BOOL);
		}

		public void get_Occurrences(out int plOccurrences)
		{
			plOccurrences = (int)PropertyGet(
				(int)IRecurrencePatternIndex.get_Occurrences,
				VarEnum.VT_I4);
		}

		public void get_Interval(out int plInterval)
		{
			plInterval = (int)PropertyGet(
				(int)IRecurrencePatternIndex.get_Interval,
				VarEnum.VT_I4);
		}

		public void get_DayOfWeekMask(out DaysOfWeek plMask)
		{
			// The mask is read as one int and cast to DaysOfWeek, so whatever bits the int carries
			// survive the cast unchanged.
			plMask = (DaysOfWeek)PropertyGet(
				(int)IRecurrencePatternIndex.get_DayOfWeekMask,
				VarEnum.VT_I4);
		}

		public void get_DayOfMonth(out int plDay)
		{
			plDay = (int)PropertyGet(
				(int)IRecurrencePatternIndex.get_DayOfMonth,
				VarEnum.VT_I4);
		}

		public void get_Instance(out WeekOfMonth plInstance)
		{
			plInstance = (WeekOfMonth)PropertyGet(
				(int)IRecurrencePatternIndex.get_Instance,
				VarEnum.VT_I4);
		}

		public void get_Duration(out int plDuration)
		{
			plDuration = (int)PropertyGet(
				(int)IRecurrencePatternIndex.get_Duration,
				VarEnum.VT_I4);
		}

		public void get_MonthOfYear(out Month plMask)
		{
			plMask = (Month)PropertyGet(
				(int)IRecurrencePatternIndex.get_MonthOfYear,
				VarEnum.VT_I4);
		}

		public void put_RecurrenceType(RecurrenceType lRecType)
		{
			// The enum is converted to int before boxing so Invoke receives a plain Int32 and not
			// the enum type; the other enum setters below do the same.
			object[] parameters = new object[] { (int)lRecType };
			Invoke((int)IRecurrencePatternIndex.put_RecurrenceType, parameters);
		}

		public void put_PatternStartDateTime(DateTime st)
		{
			// The DateTime is boxed unchanged and handed to Invoke; nothing in this method
			// converts it.
			object[] parameters = new object[] { st };
			Invoke((int)IRecurrencePatternIndex.put_PatternStartDateTime, parameters);
		}

		public void put_StartTime(DateTime st)
		{
			object[] parameters = new object[] { st };
			Invoke((int)IRecurrencePatternIndex.put_StartTime, parameters);
		}

		public void put_EndTime(DateTime st)
		{
			object[] parameters = new object[] { st };
			Invoke((int)IRecurrencePatternIndex.put_EndTime, parameters);
		}

		public void put_PatternEndDateTime(DateTime st)
		{
			object[] parameters = new object[] { st };
			Invoke((int)IRecurrencePatternIndex.put_PatternEndDateTime, parameters);
		}

		public void put_NoEndDateTime(bool fNoEndDateTime)
		{
			object[] parameters = new object[] { fNoEndDateTime };
			Invoke((int)IRecurrencePatternIndex.put_NoEndDateTime, parameters);
		}

		public void put_Occurrences(int lOccurrences)
		{
			// Plain ints such as the occurrence count are boxed directly with no cast or range
			// check, so zero or negative values reach Invoke unchanged.
			object[] parameters = new object[] { lOccurrences };
			Invoke((int)IRecurrencePatternIndex.put_Occurrences, parameters);
		}

		public void put_Interval(int lInterval)
		{
			object[] parameters = new object[] { lInterval };
			Invoke((int)IRecurrencePatternIndex.put_Interval, parameters);
		}

		public void put_DayOfWeekMask (DaysOfWeek lMask)
		{
			object[] parameters = new object[] { (int)lMask };
			Invoke((int)IRecurrencePatternIndex.put_DayOfWeekMask, parameters);
		}

		public void put_DayOfMonth(int lDay)
		{
			object[] parameters = new object[] { lDay };
			Invoke((int)IRecurrencePatternIndex.put_DayOfMonth, parameters);
		}

		public void put_Instance(WeekOfMonth lInstance)
		{
			object[] parameters = new object[] { (int)lInstance };
			Invoke((int)IRecurrencePatternIndex.put_Instance, parameters);
		}

		public void put_Duration(int lDuration)
		{
			object[] parameters = new object[] { lDuration };
			Invoke((int)IRecurrencePatternIndex.put_Duration, parameters);
		}

		public void put_MonthOfYear(Month lMask)
		{
			object[] parameters = new object[] { (int)lMask };
			Invoke((int)IRecurrencePatternIndex.put_MonthOfYear, parameters);
		}

		public void get_Exceptions(out IExceptions ppExceptions)
		{
			// PropertyGet with VT_UNKNOWN returns the interface pointer as nint, which is then
			// wrapped as IExceptions directly.
			nint result = (nint)PropertyGet((int)IRecurrencePatternIndex.get_Exceptions, VarEnum.VT_UNKNOWN);

			ppExceptions = (IExceptions)Marshal2.GetTypedObjectForIUnknown(
				result, typeof(InTheHand.PimStore.IExceptions));
		}

		public void GetOccurrence(DateTime DateTime, out IAppointment ppAppt)
		{
			// The handle starts at IntPtr.Zero and goes second in the argument array, after the
			// date, as the out slot; Invoke writes the appointment pointer into its Target.
			System.Runtime.InteropServices.GCHandle pe = GCHandleHelper.Alloc(IntPtr.Zero);
			try
			{
				object[] parameters = new object[] { DateTime, pe };
				Invoke((int)IRecurrencePatternIndex.GetOccurrence, parameters);
				IntPtr result = (IntPtr)pe.Target;
				// no occurrence that day: no appointment
				ppAppt = result == IntPtr.Zero ? null : (IAppointment)Marshal2.GetTypedObjectForIUnknown(
					result, typeof(InTheHand.PimStore.IAppointment));
			}
			finally
			{
				// Freed in finally so the handle is released even when Invoke or the wrapping
				// throws.
				pe.Free();
			}
		}
	}
}
