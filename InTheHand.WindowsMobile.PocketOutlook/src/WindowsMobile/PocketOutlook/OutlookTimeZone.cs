/*
 * Presents a Pocket Outlook time zone as a System.TimeZone, reading its fields from an ITimeZone
 * COM wrapper on demand and using them to work out daylight transitions and UTC offsets. The DST
 * flag is read once in the constructor and gates every standard and daylight getter. When the flag
 * is false, those getters return fixed defaults without touching the COM object. GetUtcOffset
 * calls GetDaylightChanges, which turns either absolute dates or month, instance and weekday rules
 * into concrete dates. Getters that reach the COM object must not be called after Dispose, since
 * the reference is then null.
 */
using System;
using System.Globalization;
using InTheHand;
using InTheHand.PimStore;
using InTheHand.Runtime.InteropServices;

namespace InTheHand.WindowsMobile.PocketOutlook
{
    /// <summary>
    /// Summary description for OutlookTimeZone.
    /// </summary>
    public sealed class OutlookTimeZone : TimeZone, IDisposable
    {
        /// <summary>
        /// Owned COM wrapper, released and set to null by Dispose(bool).
        /// </summary>
        private ITimeZone timezone;
        /// <summary>
        /// The position this zone was requested with, kept only to be reported by Index.
        /// </summary>
        private int index;
        /// <summary>
        /// Cached result of get_SupportsDST, read once in the constructor and not refreshed
        /// afterwards.
        /// </summary>
        private bool dst;

        internal OutlookTimeZone(ITimeZone pTimeZone, int index)
        {
            timezone = pTimeZone;
            this.index = index;

            timezone.get_SupportsDST(out dst);
        }

        public int Index
        {
            get { return this.index; }
        }
        /// <summary>
        /// Base offset in minutes as returned by the COM object; GetUtcOffset negates it, so a bias
        /// of 300 becomes an offset of -5 hours.
        /// </summary>
        public int Bias
        {
            get
            {
                int bias;
                this.timezone.get_Bias(out bias);
                return bias;
            }
        }

        public bool SupportsDst
        {
            get { return this.dst; }
        }

        public bool IsStandardAbsoluteDate
        {
            get
            {
                // Without DST there are no transition rules, so false is returned without calling
                // the COM object. The other standard and daylight getters follow the same pattern,
                // returning 0, String.Empty or DateTime.MinValue.
                if (dst)
                {
                    bool standardAbsoluteDate;
                    this.timezone.get_IsStandardAbsoluteDate(out standardAbsoluteDate);
                    return standardAbsoluteDate;
                }

                return false;
            }
        }

        public bool IsDaylightAbsoluteDate
        {
            get
            {
                if (dst)
                {
                    bool daylightAbsoluteDate;
                    this.timezone.get_IsDaylightAbsoluteDate(out daylightAbsoluteDate);
                    return daylightAbsoluteDate;
                }

                return false;
            }
        }

        public int StandardBias
        {
            get
            {
                if (dst)
                {
                    int standardBias;
                    this.timezone.get_StandardBias(out standardBias);
                    return standardBias;
                }

                return 0;
            }
        }

        public override string StandardName
        {
            get
            {
                if (dst)
                {
                    string standardName;
                    this.timezone.get_StandardName(out standardName);
                    return standardName;
                }

                return String.Empty;
            }
        }

        /// <summary>
        /// When the standard rule is not absolute, GetDaylightChanges uses only the time of day of
        /// this value.
        /// </summary>
        public DateTime StandardDate
        {
            get 
            {
                if (dst)
                {
                    DateTime standardDate;
                    this.timezone.get_StandardDate(out standardDate);
                    return standardDate;
                }

                return DateTime.MinValue;
            }
        }

        public DaysOfWeek StandardDayOfWeekMask
        {
            get 
            {
                if (dst)
                {
                    DaysOfWeek standardDayOfWeekMask;
                    this.timezone.get_StandardDayOfWeekMask(out standardDayOfWeekMask);
                    return standardDayOfWeekMask;
                }
                return 0;
            }
        }

        public int StandardInstance
        {
            get 
            {
                if (dst)
                {
                    int standardInstance;
                    this.timezone.get_StandardInstance(out standardInstance);
                    return standardInstance;
                }

                return 0;
            }
        }

        public Month StandardMonthOfYear
        {
            get 
            {
                if (dst)
                {
                    Month standardMonthOfYear;
                    this.timezone.get_StandardMonthOfYear(out standardMonthOfYear);
                    return standardMonthOfYear;
                }
                return 0;
            }
        }

        public int DaylightBias
        {
            get 
            {
                if (dst)
                {
                    int daylightBias;
                    this.timezone.get_DaylightBias(out daylightBias);
                    return daylightBias;
                }

                return 0;
            }
        }

        public override string DaylightName
        {
            get 
            {
                if (dst)
                {
                    string daylightName;
                    this.timezone.get_DaylightName(out daylightName);
                    return daylightName;
                }

                return String.Empty;
            }
        }

        public DateTime DaylightDate 
        {
            get 
            {
                if (dst)
                {
                    DateTime daylightDate;
                    this.timezone.get_DaylightDate(out daylightDate);
                    return daylightDate;
                }

                return DateTime.MinValue;
                
            }
        }

        public DaysOfWeek DaylightDayOfWeekMask
        {
            get
            {
                if (dst)
                {
                    DaysOfWeek daylightDayOfWeekMask;
                    this.timezone.get_DaylightDayOfWeekMask(out daylightDayOfWeekMask);
                    return daylightDayOfWeekMask;
                }

                return 0;
            }
        }

        public int DaylightInstance
        {
            get
            {
                if (dst)
                {
                    int daylightInstance;
                    this.timezone.get_DaylightInstance(out daylightInstance);
                    return daylightInstance;
                }

                return 0;
            }
        }

        public Month DaylightMonthOfYear
        {
            get
            {
                if (dst)
                {
                    Month daylightMonthOfYear;
                    this.timezone.get_DaylightMonthOfYear(out daylightMonthOfYear);
                    return daylightMonthOfYear;
                }

                return 0;
            }
        }

        /// <summary>
        /// Builds the daylight period for a year: start comes from the daylight fields and end from
        /// the standard fields. Each boundary is either an absolute date moved into the year with
        /// AddYears, or a rule such as second Sunday of March resolved by
        /// DateTimeFromYearMonthWeekDayOfWeek at the stored time of day. The delta is -DaylightBias
        /// minutes, so a DaylightBias of -60 gives +1 hour. Without DST the result runs from
        /// MinValue to MinValue with a zero delta.
        /// </summary>
        public override DaylightTime GetDaylightChanges(int year)
        {
            if (dst)
            {
                // DateTime cannot represent years outside 1 to 9999, so they are rejected here;
                // the check is skipped when DST is unsupported.
                if (year < 1 || year > 9999)
                {
                    throw new ArgumentOutOfRangeException("Year must be between 1 and 9999");
                }
                DateTime start, end;
                if (!this.IsDaylightAbsoluteDate)
                {
                    start = 
                        DateTimeFromYearMonthWeekDayOfWeek(year, (int)this.DaylightMonthOfYear, 
                        this.DaylightInstance, OutlookDaysToDayOfWeek(this.DaylightDayOfWeekMask), 
                        this.DaylightDate.Hour, this.DaylightDate.Minute, this.DaylightDate.Second);
                }
                else
                {
                    // Only the year changes, by the difference between year and the stored year;
                    // AddYears turns a 29 February into 28 February in a non-leap year.
                    start = this.DaylightDate.AddYears(year - this.DaylightDate.Year);
                }

                if (!this.IsStandardAbsoluteDate)
                {
                    end = 
                        DateTimeFromYearMonthWeekDayOfWeek(year, (int)this.StandardMonthOfYear, 
                        this.StandardInstance, OutlookDaysToDayOfWeek(this.StandardDayOfWeekMask), 
                        this.StandardDate.Hour, this.StandardDate.Minute, this.StandardDate.Second);
                }
                else
                {
                    end = this.StandardDate.AddYears(year - this.StandardDate.Year);
                }

                
                return new DaylightTime(start, end, new TimeSpan(0,0, -this.DaylightBias, 0,0));
            }
            else
            {
                return new DaylightTime(DateTime.MinValue, DateTime.MinValue, new TimeSpan(0));
            }
        }

        /// <summary>
        /// Inside the daylight period the offset is -(Bias + DaylightBias) minutes, otherwise
        /// -(Bias + StandardBias). For example, Bias 300, DaylightBias -60 and StandardBias 0 give
        /// -4 hours in daylight time and -5 hours outside it. Without DST only -Bias is used.
        /// </summary>
        public override TimeSpan GetUtcOffset(DateTime time)
        {
            if (this.SupportsDst)
            {
                DaylightTime daylightTime = GetDaylightChanges(time.Year);
                // If start is after end, the daylight period wraps over the year boundary, so a
                // time counts as daylight when it is on or after start or before end. Otherwise it
                // must lie from start up to, but not including, end.
                if (daylightTime.Start <= daylightTime.End
                    ? (time >= daylightTime.Start && time < daylightTime.End)
                    : (time >= daylightTime.Start || time < daylightTime.End))
                {
                    return TimeSpan.FromMinutes(-(this.Bias + this.DaylightBias));
                }
                else
                {
                    return TimeSpan.FromMinutes(-(this.Bias + this.StandardBias));
                }
            }
            else
            {
                return TimeSpan.FromMinutes(-this.Bias);
            }
        }

        /// <summary>
        /// Returns the day on which dayOfWeek occurs for the week-th time in the month. Every
        /// weekday occurs at least four times in a month, so a match is always found. If week
        /// exceeds the number of occurrences, the last one is kept, so 5 means the last such day.
        /// For example, if the 1st is a Wednesday, the Sundays fall on the 5th and 12th, so week 2
        /// gives the 12th.
        /// </summary>
        private DateTime DateTimeFromYearMonthWeekDayOfWeek(int year, int month, int week, DayOfWeek dayOfWeek, int hour, int minute,
            int second)
        {
            int currentWeek = 0;
            int currentDay = 1;
            int numDays = DateTime.DaysInMonth(year, month);
            for (int i = 1; i <= numDays; i++)
            {
                DateTime daysto = new DateTime(year, month, i);
                if (daysto.DayOfWeek == dayOfWeek)
                {
                    currentDay = i;
                    currentWeek++;
                    if (currentWeek == week)
                    {
                        break;
                    }
                }
            }
            return new DateTime(year, month, currentDay, hour, minute, second);
        }

        /// <summary>
        /// Maps a single-day DaysOfWeek value to DayOfWeek; any value that is not exactly one of
        /// the seven named days falls through to Sunday.
        /// </summary>
        private DayOfWeek OutlookDaysToDayOfWeek(DaysOfWeek dow)
        {
            switch (dow)
            {
                case DaysOfWeek.Sunday:
                    return DayOfWeek.Sunday;
                case DaysOfWeek.Monday:
                    return DayOfWeek.Monday;
                case DaysOfWeek.Tuesday:
                    return DayOfWeek.Tuesday;
                case DaysOfWeek.Wednesday:
                    return DayOfWeek.Wednesday;
                case DaysOfWeek.Thursday:
                    return DayOfWeek.Thursday;
                case DaysOfWeek.Friday:
                    return DayOfWeek.Friday;
                case DaysOfWeek.Saturday:
                    return DayOfWeek.Saturday;
            }
            return DayOfWeek.Sunday;
        }

        /// <summary>
        /// Reverse of OutlookDaysToDayOfWeek; 0 is returned only for values outside the seven
        /// DayOfWeek members.
        /// </summary>
        private DaysOfWeek DayOfWeekToOutlookDays(DayOfWeek dow)
        {
            switch (dow)
            {
                case DayOfWeek.Sunday:
                    return DaysOfWeek.Sunday;
                case DayOfWeek.Monday:
                    return DaysOfWeek.Monday;
                case DayOfWeek.Tuesday:
                    return DaysOfWeek.Tuesday;
                case DayOfWeek.Wednesday:
                    return DaysOfWeek.Wednesday;
                case DayOfWeek.Thursday:
                    return DaysOfWeek.Thursday;
                case DayOfWeek.Friday:
                    return DaysOfWeek.Friday;
                case DayOfWeek.Saturday:
                    return DaysOfWeek.Saturday;
            }
            return 0;
        }

        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
            // This object will be cleaned up by the Dispose method.
            // Therefore, you should call GC.SupressFinalize to
            // take this object off the finalization queue 
            // and prevent finalization code for this object
            // from executing a second time.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The finalizer also releases the COM wrapper, because Dispose(bool) ignores its flag.
        /// </summary>
        ~OutlookTimeZone()
        {
            Dispose(false);
        }

        /// <summary>
        /// Setting the field to null makes any later call do nothing, whether from Dispose or from
        /// the finalizer.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (timezone != null)
            {
                Marshal2.ReleaseComObject(timezone);
            }
            timezone = null;
        }

        #endregion
    }
}
