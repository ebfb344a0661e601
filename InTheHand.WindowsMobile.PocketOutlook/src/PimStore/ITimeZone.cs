/*
 * Reads the fields of one time zone from a late-bound COM object. Each getter fetches one property
 * slot with a fixed variant type and returns it through an out parameter. The fields are a base
 * bias, a DST flag, and parallel standard and daylight groups of bias, name, date, day-of-week
 * mask, instance and month. OutlookTimeZone combines them to compute transition dates and UTC
 * offsets.
 */
using System;
using InTheHand;
using InTheHand.Runtime.InteropServices;
using InTheHand.WindowsMobile.PocketOutlook;

namespace InTheHand.PimStore
{
    internal class ITimeZone : ComObject
    {
        public ITimeZone()
        {
        }

        public void get_Bias(out int plBias)
        {
            plBias = (int)PropertyGet(28, VarEnum.VT_I4);
        }

        public void get_SupportsDST(out bool pfSupportsDST)
        {
            pfSupportsDST = (bool)PropertyGet(32, VarEnum.VT_BOOL);
        }

        public void get_IsStandardAbsoluteDate(out bool pfAbsolute)
        {
            pfAbsolute = (bool)PropertyGet(36, VarEnum.VT_BOOL);
        }

        public void get_IsDaylightAbsoluteDate(out bool pfAbsolute)
        {
            pfAbsolute = (bool)PropertyGet(40, VarEnum.VT_BOOL);
        }

        public void get_StandardBias(out int plBias)
        {
            plBias = (int)PropertyGet(44, VarEnum.VT_I4);
        }

        public void get_StandardName(out string ppwsz)
        {
            ppwsz = (string)PropertyGet(48, VarEnum.VT_BSTR);
        }

        public void get_StandardDate(out DateTime pDate)
        {
            pDate = (DateTime)PropertyGet(52, VarEnum.VT_DATE);
        }

        /// <summary>
        /// The 32-bit value is cast to DaysOfWeek without checking, so any bit pattern passes
        /// through, including a combination of days or zero.
        /// </summary>
        public void get_StandardDayOfWeekMask(out DaysOfWeek plMask)
        {
            plMask = (DaysOfWeek)PropertyGet(56, VarEnum.VT_I4);
        }

        public void get_StandardInstance(out int plInstance)
        {
            plInstance = (int)PropertyGet(60, VarEnum.VT_I4);
        }

        /// <summary>
        /// Cast to Month without range checking; OutlookTimeZone casts it back to int to use as the
        /// month number.
        /// </summary>
        public void get_StandardMonthOfYear(out Month plMonth)
        {
            plMonth = (Month)PropertyGet(64, VarEnum.VT_I4);
        }

        public void get_DaylightBias(out int plBias)
        {
            plBias = (int)PropertyGet(68, VarEnum.VT_I4);
        }

        public void get_DaylightName(out string ppwsz)
        {
            ppwsz = (string)PropertyGet(72, VarEnum.VT_BSTR);
        }

        public void get_DaylightDate(out DateTime pDate)
        {
            pDate = (DateTime)PropertyGet(76, VarEnum.VT_DATE);
        }

        public void get_DaylightDayOfWeekMask(out DaysOfWeek plMask)
        {
            plMask = (DaysOfWeek)PropertyGet(80, VarEnum.VT_I4);
        }

        public void get_DaylightInstance(out int plInstance)
        {
            plInstance = (int)PropertyGet(84, VarEnum.VT_I4);
        }

        public void get_DaylightMonthOfYear(out Month plMonth)
        {
            plMonth = (Month)PropertyGet(88, VarEnum.VT_I4);
        }
    }
}
