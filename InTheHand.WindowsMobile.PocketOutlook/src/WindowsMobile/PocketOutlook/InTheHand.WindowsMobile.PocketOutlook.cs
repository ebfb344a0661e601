/*
 * Exposes a native recurrence pattern of an appointment or task as typed .NET properties, where
 * each setter writes straight through to the native pattern and then raises its own change event.
 * Most pattern properties first read RecurrenceType and throw NotSupportedException for fields
 * that do not belong to that pattern kind, so RecurrenceType has to be set before the properties
 * that depend on it. AppointmentRecurrence adds start and end times, duration, lookup of one
 * occurrence and access to exceptions, all over the same native pattern. IAppointment forwards
 * each call to its COM base through a fixed index and turns returned interface pointers into typed
 * wrappers or null. MessagingCondition and AccountCondition hold a match rule, notify an owner
 * before any change, and write themselves to and read themselves from registry values.
 */
using System;
using InTheHand.PimStore;
using InTheHand.Win32;
using Microsoft.WindowsCE.Forms;

namespace InTheHand.WindowsMobile.PocketOutlook
{
    /// <summary>
    /// Provides information about the recurrence pattern for an
    /// <see cref="Appointment"/> or for a <see cref="Task"/>.
    /// </summary>
    /// <remarks>
    /// The <b>Recurrence</b> type describes recurrence attributes of tasks and
    /// appointments. Each <b>Task</b> object and each <b>Appointment</b> object is
    /// associated with a <b>Recurrence</b> object through the <b>Recurrence</b>
    /// property of a <b>Task</b> and an <b>Appointement</b>. It is through the
    /// <b>Recurrence</b> object that the user can schedule recurring tasks across a
    /// number of days.
    /// <para>
    /// The user can set the <b>RecurrenceType</b> property to any of the following
    /// <see cref="RecurrenceType"/> constants to set the interval of recurrence:
    /// </para>
    /// <list type="bullet">
    /// <item><description>
    /// <b>RecurrenceType.Daily</b>: A task or an appointment occurs on a daily basis
    /// </description></item>
    /// <item><description>
    /// <b>RecurrenceType.Weekly</b>: A task or an appointment occurs on a weekly basis
    /// </description></item>
    /// <item><description>
    /// <b>RecurrenceType.Monthly</b>: A task or an appointment occurs on a monthly
    /// basis by date. For example, a task is scheduled to occur on the eleventh of
    /// every month.
    /// </description></item>
    /// <item><description>
    /// <b>RecurrenceType.MonthByNumber</b>: A task or an appointment occurs on a
    /// monthly basis by number. For example, an appointment is scheduled to occur on
    /// the first Monday of every month
    /// </description></item>
    /// <item><description>
    /// <b>RecurrenceType.Yearly</b>: A task or an appointment occurs on an yearly basis
    /// by date. For example, a task is scheduled to occur on July 25 of every year
    /// </description></item>
    /// <item><description>
    /// <b>RecurrenceType.YearByNumber</b>: A task or an appointment occurs on an
    /// yearly basis by number. For example, an appointment is scheduled to occur
    /// on July 25 of every year
    /// </description></item>
    /// </list>
    /// <para>
    /// Depending on the value of the <b>RecurrenceType</b> property, the user can also
    /// set other appropriate pattern properties. A task or an appointment repeats
    /// according to parameters you specify in these properties.
    /// </para>
    /// </remarks>
    public class Recurrence
    {
        /// <summary>
        /// The item that owns this pattern. Clear goes through this item rather than through the
        /// pattern object, and AppointmentRecurrence.Exceptions casts it back to Appointment.
        /// </summary>
        internal PimItem parent;
        /// <summary>
        /// Every property reads and writes this native pattern directly and caches nothing, so
        /// values always come from the native store. The field is null after Dispose, and any later
        /// property access then throws NullReferenceException.
        /// </summary>
        internal IRecurrencePattern recurrencePattern;

        /// <summary>
        /// One delegate field per property. Each is raised only by that property's setter or by
        /// Clear, never when the native value changes in some other way.
        /// </summary>
        private EventHandler recurrenceTypeChanged;
        private EventHandler patternStartDateChanged;
        private EventHandler patternEndDateChanged;
        private EventHandler noEndDateChanged;
        private EventHandler occurrencesChanged;
        private EventHandler intervalChanged;
        private EventHandler dayOfWeekMaskChanged;
        private EventHandler dayOfMonthChanged;
        private EventHandler instanceChanged;
        private EventHandler monthOfYearChanged;

        /// <summary>
        /// Internal, so only this library creates instances. The pattern reference passed in
        /// becomes owned by this object and is released in Dispose.
        /// </summary>
        internal Recurrence(PimItem item, IRecurrencePattern recurrence)
        {
            this.parent = item;
            this.recurrencePattern = recurrence;
        }

        internal void Dispose()
        {
            // The null check and the reset to null make a second Dispose call do nothing, so the
            // COM reference is released at most once.
            if (recurrencePattern != null)
            {
                InTheHand.Runtime.InteropServices.Marshal2.ReleaseComObject(
                        recurrencePattern);
                recurrencePattern = null;
            }

            GC.SuppressFinalize(this);
        }

        ///<summary>
        /// Clears recurrence information for the associated item.
        ///</summary>
        public void Clear()
        {
            // Clearing is delegated to the parent item first, and only then are all ten change
            // events raised, because every pattern property may now differ. If
            // ClearRecurrencePattern throws, none of the events is raised.
            parent.ClearRecurrencePattern();
            if (recurrenceTypeChanged != null)
                recurrenceTypeChanged(this, new EventArgs());
            if (occurrencesChanged != null)
                occurrencesChanged(this, new EventArgs());
            if (intervalChanged != null)
                intervalChanged(this, new EventArgs());
            if (dayOfWeekMaskChanged != null)
                dayOfWeekMaskChanged(this, new EventArgs());
            if (dayOfMonthChanged != null)
                dayOfMonthChanged(this, new EventArgs());
            if (monthOfYearChanged != null)
                monthOfYearChanged(this, new EventArgs());
            if (instanceChanged != null)
                instanceChanged(this, new EventArgs());
            if (patternStartDateChanged != null)
                patternStartDateChanged(this, new EventArgs());
            if (patternEndDateChanged != null)
                patternEndDateChanged(this, new EventArgs());
            if (noEndDateChanged != null)
                noEndDateChanged(this, new EventArgs());
        }

        /// <summary>
        /// Sets or gets the recurrence pattern type.
        /// </summary>
        public RecurrenceType RecurrenceType
        {
            get
            {
                RecurrenceType type;
                // The value is read from the native pattern on every call. The guarded properties
                // below call this getter to check their own access, so each guarded get or set
                // costs one extra native call.
                recurrencePattern.get_RecurrenceType(out type);
                return type;
            }
            set
            {
                // The native write comes first, so a failing write raises no event. Changing the
                // type can invalidate other properties: after switching from Monthly to Weekly,
                // reading DayOfMonth throws NotSupportedException.
                recurrencePattern.put_RecurrenceType(value);

                // As with every setter here, the event fires after any successful write, even when
                // the new value equals the old one.
                if (recurrenceTypeChanged != null)
                    recurrenceTypeChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Occurs when the RecurrenceType property value changes.
        /// </summary>
        public event EventHandler RecurrenceTypeChanged
        {
            add { recurrenceTypeChanged += value; }
            remove { recurrenceTypeChanged -= value; }
        }

        /// <summary>
        /// Sets or gets the start date and time of the first pattern occurrence.
        /// </summary>
        public DateTime PatternStartDate
        {
            get
            {
                DateTime date;
                // Unlike most of the properties that follow, this one is not guarded by
                // RecurrenceType and can be read for any pattern kind.
                recurrencePattern.get_PatternStartDateTime(out date);
                return date;
            }
            set
            {
                // The date is passed through unchanged; no comparison with PatternEndDate is made
                // here.
                recurrencePattern.put_PatternStartDateTime(value);

                if (patternStartDateChanged != null)
                    patternStartDateChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Occurs when the PatternStartDate property value changes.
        /// </summary>
        public event EventHandler PatternStartDateChanged
        {
            add { patternStartDateChanged += value; }
            remove { patternStartDateChanged -= value; }
        }

        /// <summary>
        /// Sets or gets the date and time to end the occurrence pattern.
        /// </summary>
        public DateTime PatternEndDate
        {
            get
            {
                DateTime date;
                recurrencePattern.get_PatternEndDateTime(out date);
                return date;
            }
            set
            {
                // No check against PatternStartDate or NoEndDate is made before the write; any
                // consistency rule is left to the native pattern.
                recurrencePattern.put_PatternEndDateTime(value);

                if (patternEndDateChanged != null)
                    patternEndDateChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Occurs when the PatternEndDate property value changes.
        /// </summary>
        public event EventHandler PatternEndDateChanged
        {
            add { patternEndDateChanged += value; }
            remove { patternEndDateChanged -= value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the recurrence pattern is for a period of indefinite length.
        /// </summary>
        public bool NoEndDate
        {
            get
            {
                bool noEnd;
                // Read fresh each time, so a change made by setting PatternEndDate or Occurrences
                // shows up here without any event from this class.
                recurrencePattern.get_NoEndDateTime(out noEnd);
                return noEnd;
            }
            set
            {
                // Raises only NoEndDateChanged, even if the native side adjusts the end date or
                // the occurrence count as a result.
                recurrencePattern.put_NoEndDateTime(value);
                
                if (noEndDateChanged != null)
                    noEndDateChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Occurs when the NoEndDate property value changes.
        /// </summary>
        public event EventHandler NoEndDateChanged
        {
            add { noEndDateChanged += value; }
            remove { noEndDateChanged -= value; }
        }

        /// <summary>
        /// Sets or gets the total number of occurrences of a task or an
        /// appointment in the recurrence pattern.
        /// </summary>
        /// <remarks>
        /// The user can use this property to specify a mutually exclusive
        /// alternative to setting the <b>NoEndDate</b> property to False. The test
        /// in the case of this property is the total number of occurrences not the
        /// ending date as is the case with the <b>NoEndDate</b> property. Either
        /// set this property to a finite number to specify the total number of
        /// repetitions, or set the <b>NoEndDate</b> property to False to keep
        /// repeating indefinitely.
        /// </remarks>
        public int Occurrences
        {
            get
            {
                int occurence;
                recurrencePattern.get_Occurrences(out occurence);
                return occurence;
            }
            set
            {
                // No range check is made here. Any integer, including zero or a negative value, is
                // passed to the native pattern unchanged.
                recurrencePattern.put_Occurrences(value);

                if (occurrencesChanged != null)
                    occurrencesChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Occurs when the Occurences property value changes.
        /// </summary>
        public event EventHandler OccurrencesChanged
        {
            add { occurrencesChanged += value; }
            remove { occurrencesChanged -= value; }
        }

        /// <summary>
        /// Sets or gets the interval between recurring tasks or appointments. 
        /// </summary>
        /// <remarks>
        /// The <b>recurrencePattern</b> interprets the interval value according to the
        /// <see cref="RecurrenceType"/> constant set in the RecurrenceType
        /// property. For example, in the case of
        /// <see cref="RecurrenceType.Monthly">Monthly</see>
        /// or
        /// <see cref="RecurrenceType.MonthByNumber">MonthByNumber</see>
        /// occurrence type interval is in months, and in the case of
        /// <see cref="RecurrenceType.Weekly"/>
        /// type, it is in weeks. For more information about the recurrence pattern, see
        /// <see cref="RecurrenceType"/>.
        /// </remarks>
        public int Interval
        {
            get
            {
                // Only Daily, Monthly, MonthByNumber and Weekly patterns carry an interval. For
                // Yearly or YearByNumber the getter throws before the native interval is touched.
                switch (RecurrenceType)
                {
                    case RecurrenceType.Daily:
                    case RecurrenceType.Monthly:
                    case RecurrenceType.MonthByNumber:
                    case RecurrenceType.Weekly:
                        break;

                    default:
                        throw new NotSupportedException("Interval can only be read on Daily, Monthly, MonthNth and Weekly recurrence patterns. Change the RecurrenceType property first.");
                }

                int interval;
                recurrencePattern.get_Interval(out interval);
                return interval;
            }
            set
            {
                // The range test runs before the type test. So 0 throws
                // ArgumentOutOfRangeException even on a Yearly pattern, 5 on a Yearly pattern
                // throws NotSupportedException, and 2 on a Weekly pattern passes both and is
                // written.
                if (value < 1 || value > 999)
                    throw new ArgumentOutOfRangeException("Interval must be between 1 and 999");

                switch (RecurrenceType)
                {
                    case RecurrenceType.Daily:
                    case RecurrenceType.Monthly:
                    case RecurrenceType.MonthByNumber:
                    case RecurrenceType.Weekly:
                        break;

                    default:
                        throw new NotSupportedException("Interval can only be set on Daily, Monthly, MonthByNumber and Weekly recurrence patterns. Change the RecurrenceType property first.");
                }

                // Written only after both checks pass. The unit of the value depends on the
                // current RecurrenceType, as the remarks describe.
                recurrencePattern.put_Interval(value);

                if (intervalChanged != null)
                    intervalChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Occurs when the Interval property value changes.
        /// </summary>
        public event EventHandler IntervalChanged
        {
            add { intervalChanged += value; }
            remove { intervalChanged -= value; }
        }

        /// <summary>
        /// Sets or gets a combination of days of the week in a recurrence pattern.
        /// </summary>
        public DaysOfWeek DaysOfWeekMask
        {
            get
            {
                // DaysOfWeekMask is valid only for MonthByNumber, YearByNumber and Weekly. Daily,
                // Monthly and Yearly patterns throw here, which mirrors the set of kinds guarded
                // for DayOfMonth.
                switch (RecurrenceType)
                {
                    case RecurrenceType.MonthByNumber:
                    case RecurrenceType.YearByNumber:
                    case RecurrenceType.Weekly:
                        break;

                    default:
                        throw new NotSupportedException("DayOfWeek can only be read on MonthByNumber, YearByNumber, and Weekly recurrence patterns. Change the RecurrenceType property first.");
                }

                DaysOfWeek day;
                recurrencePattern.get_DayOfWeekMask(out day);
                return day;
            }
            set
            {
                switch (RecurrenceType)
                {
                    case RecurrenceType.MonthByNumber:
                    case RecurrenceType.YearByNumber:
                    case RecurrenceType.Weekly:
                        break;

                    default:
                        throw new NotSupportedException("DayOfWeek can only be set on MonthByNumber, YearByNumber, and Weekly recurrence patterns. Change the RecurrenceType property first.");
                }

                // The mask is passed through with no check of which days it contains. The matching
                // event is exposed as DaysOfWeekMaskChanged.
                recurrencePattern.put_DayOfWeekMask(value);

                if (dayOfWeekMaskChanged != null)
                    dayOfWeekMaskChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Occurs when the DayOfWeekMask property value changes.
        /// </summary>
        public event EventHandler DaysOfWeekMaskChanged
        {
            add { dayOfWeekMaskChanged += value; }
            remove { dayOfWeekMaskChanged -= value; }
        }

        /// <summary>
        /// Sets or gets the day of the month on which the recurring task or
        /// appointment repeats during the month.
        /// </summary>
        public int DayOfMonth
        {
            get
            {
                // Only the date-based kinds, Monthly and Yearly, use a day number. The by-number
                // kinds use Instance together with DaysOfWeekMask instead.
                switch (RecurrenceType)
                {
                    case RecurrenceType.Monthly:
                    case RecurrenceType.Yearly:
                        break;

                    default:
                        throw new NotSupportedException("DayOfMonth can only be read on Monthly and Yearly recurrence patterns. Change the RecurrenceType property first.");
                }

                int day;
                recurrencePattern.get_DayOfMonth(out day);
                return day;
            }
            set
            {
                // Only the 1 to 31 range is checked, not the length of any month. For example, 31
                // is accepted and written unchanged even for a pattern that also falls in 30-day
                // months.
                if (value < 1 || value > 31)
                    throw new ArgumentOutOfRangeException("DayOfMonth must be between 1 and 31");

                switch (RecurrenceType)
                {
                    case RecurrenceType.Monthly:
                    case RecurrenceType.Yearly:
                        break;

                    default:
                        throw new NotSupportedException("DayOfMonth can only be set on Monthly and Yearly recurrence patterns. Change the RecurrenceType property first.");
                }


                recurrencePattern.put_DayOfMonth(value);

                if (dayOfMonthChanged != null)
                    dayOfMonthChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Occurs when the DayOfMonth property value changes.
        /// </summary>
        public event EventHandler DayOfMonthChanged
        {
            add { dayOfMonthChanged += value; }
            remove { dayOfMonthChanged -= value; }
        }

        /// <summary>
        /// Sets or gets the week of the month during which the recurring task
        /// or appointment repeats.
        /// </summary>
        public WeekOfMonth Instance
        {
            get
            {
                // Instance exists only for the by-number kinds. A Monthly pattern scheduled on the
                // eleventh, for example, has no week of the month and throws here.
                switch (RecurrenceType)
                {
                    case RecurrenceType.MonthByNumber:
                    case RecurrenceType.YearByNumber:
                        break;

                    default:
                        throw new NotSupportedException("Instance can only be read on MonthByNumber and YearByNumber recurrence patterns. Change the RecurrenceType property first.");
                }

                WeekOfMonth weekOfMonth;
                recurrencePattern.get_Instance(out weekOfMonth);
                return weekOfMonth;
            }
            set
            {
                switch (RecurrenceType)
                {
                    case RecurrenceType.MonthByNumber:
                    case RecurrenceType.YearByNumber:
                        break;

                    default:
                        throw new NotSupportedException("Instance can only be set on MonthByNumber and YearByNumber recurrence patterns. Change the RecurrenceType property first.");
                }

                // The WeekOfMonth value is written without range validation; only the pattern kind
                // is checked.
                recurrencePattern.put_Instance(value);
                
                if (instanceChanged != null)
                    instanceChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Occurs when the Instance property value changes.
        /// </summary>
        public event EventHandler InstanceChanged
        {
            add { instanceChanged += value; }
            remove { instanceChanged -= value; }
        }

        /// <summary>
        /// Sets or gets the month of the year during which the recurring task
        /// or appointment repeats.
        /// </summary>
        /// <remarks>
        /// Common mobile devices may not support all of the
        /// <see cref="InTheHand.WindowsMobile.PocketOutlook.Month"/>
        /// enumeration values that are available for the MonthOfYear property. For
        /// this reason, including remembering that months are zero-based, use the
        /// following values instead, which should work on most mobile devices
        /// <see cref="InTheHand.WindowsMobile.PocketOutlook.Month.January"/> - for January,
        /// <see cref="InTheHand.WindowsMobile.PocketOutlook.Month.April"/> - for April,
        /// <see cref="InTheHand.WindowsMobile.PocketOutlook.Month.July"/> - for July,
        /// and
        /// <see cref="InTheHand.WindowsMobile.PocketOutlook.Month.October"/> - for October.
        /// </remarks>
        public Month MonthOfYear
        {
            get
            {
                // Both yearly kinds need a month. Every monthly, weekly or daily pattern throws
                // here.
                switch (RecurrenceType)
                {
                    case RecurrenceType.Yearly:
                    case RecurrenceType.YearByNumber:
                        break;

                    default:
                        throw new NotSupportedException("MonthOfYear can only be read on Yearly and YearByNumber recurrence patterns. Change the RecurrenceType property first.");
                }

                Month month;
                recurrencePattern.get_MonthOfYear(out month);
                return month;
            }
            set
            {
                switch (RecurrenceType)
                {
                    case RecurrenceType.Yearly:
                    case RecurrenceType.YearByNumber:
                        break;

                    default:
                        throw new NotSupportedException("MonthOfYear can only be set on Yearly and YearByNumber recurrence patterns. Change the RecurrenceType property first.");
                }

                // The Month value is passed through unchecked, so a value a device does not
                // support reaches the native pattern as given.
                recurrencePattern.put_MonthOfYear(value);

                if (monthOfYearChanged != null)
                    monthOfYearChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Occurs when the MonthOfYear property value changes.
        /// </summary>
        public event EventHandler MonthOfYearChanged
        {
            add { monthOfYearChanged += value; }
            remove { monthOfYearChanged -= value; }
        }
    }

    /// <summary>
    /// Provides information about the recurrence pattern for an
    /// <see cref="Appointment"/> object.<br/>
    /// </summary>
    public class AppointmentRecurrence : Recurrence
    {
        /// <summary>
        /// These three events are appointment-only and are raised only by this class's setters. The
        /// base Clear does not raise them.
        /// </summary>
        private EventHandler patternStartTimeChanged;
        private EventHandler patternEndTimeChanged;
        private EventHandler durationChanged;

        /// <summary>
        /// The constructor accepts only an Appointment, not any PimItem. This guarantees that the
        /// cast of parent in Exceptions succeeds.
        /// </summary>
        internal AppointmentRecurrence(Appointment item, IRecurrencePattern pattern) : base(item, pattern) { }

        /// <summary>
        /// Sets or gets the start date and time of the first pattern occurrence.
        /// </summary>
        public DateTime PatternStartTime
        {
            get
            {
                DateTime date;
                // Reads the native start time, which is a separate native field from the one
                // behind PatternStartDate.
                recurrencePattern.get_StartTime(out date);
                return date;
            }
            set
            {
                // Written without checking it against Duration or PatternEndTime.
                recurrencePattern.put_StartTime(value);

                if (patternStartTimeChanged != null)
                    patternStartTimeChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Occurs when the PatternStartTime property value changes.
        /// </summary>
        public event EventHandler PatternStartTimeChanged
        {
            add { patternStartTimeChanged += value; }
            remove { patternStartTimeChanged -= value; }
        }

        /// <summary>
        /// Sets or gets the date and time to end the occurrence pattern.
        /// </summary>
        public DateTime PatternEndTime
        {
            get
            {
                DateTime time;
                // Like PatternStartTime, this reads its own native field, separate from the one
                // behind PatternEndDate.
                recurrencePattern.get_EndTime(out time);
                return time;
            }
            set
            {
                recurrencePattern.put_EndTime(value);

                if (patternEndTimeChanged != null)
                    patternEndTimeChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Occurs when the PatternEndTime property value changes.
        /// </summary>
        public event EventHandler PatternEndTimeChanged
        {
            add { patternEndTimeChanged += value; }
            remove { patternEndTimeChanged -= value; }
        }

        /// <summary>
        /// Sets or gets the duration (in minutes) for a task or an appointment occurrence.
        /// </summary>
        /// <remarks>
        /// The duration must be a value in the range from <i>1 minute</i> to
        /// <i>24 hours</i>. For example, if recurring tasks are scheduled to occur
        /// every day for 90 minutes beginning on June 1, the value of the
        /// <b>Duration</b> property must be set to <b>90</b>. This property must
        /// be set before setting the value of the <see cref="PatternStartTime"/> property.
        /// </remarks>
        public TimeSpan Duration
        {
            get
            {
                int duration;
                recurrencePattern.get_Duration(out duration);
                // The native duration is a whole number of minutes. For example, 90 becomes a
                // TimeSpan of 1 hour 30 minutes.
                return TimeSpan.FromMinutes(duration);
            }
            set
            {
                // The int cast truncates TotalMinutes toward zero. So 90 minutes 45 seconds is
                // stored as 90, and any span shorter than one minute is stored as 0; reading back
                // can therefore differ from what was set. No range check is made here.
                recurrencePattern.put_Duration((int)value.TotalMinutes);

                if (durationChanged != null)
                    durationChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Occurs when the Duration property value changes.
        /// </summary>
        public event EventHandler DurationChanged
        {
            add { durationChanged += value; }
            remove { durationChanged -= value; }
        }

        /// <summary>
        /// Uses the specified date to return an instance of an
        /// <see cref=" InTheHand.WindowsMobile.PocketOutlook.Appointment"/>.
        /// </summary>
        /// <param name="dateOfOccurrence">The date of the instance of the occurrence being referenced.</param>
        /// <returns>An <see cref="Appointment"/> that occurs on the specified date.</returns>
        /// <remarks>
        /// To get an instance of an
        /// <see cref="InTheHand.WindowsMobile.PocketOutlook.Appointment"/> that
        /// represents the information specified in the <b>RecurrencePattern</b>
        /// property of the <see cref="InTheHand.WindowsMobile.PocketOutlook.Appointment"/>,
        /// call the <b>GetOccurrence</b> method and pass in the date of the
        /// occurrence. Although you can set the properties of the
        /// <see cref=" InTheHand.WindowsMobile.PocketOutlook.Appointment"/>
        /// returned by calling the <b>GetOccurrence</b> method, method
        /// calling the <see cref=" InTheHand.WindowsMobile.PocketOutlook.Appointment.Save()"/>
        /// method will throw an exception. <b>GetOccurrence</b> allows an application
        /// to examine the properties of a
        /// <see cref=" InTheHand.WindowsMobile.PocketOutlook.Appointment"/>
        /// to and schedule a meeting at a different time if there is a conflict.
        /// </remarks>
        public Appointment GetOccurrence(DateTime dateOfOccurrence)
        {
            IAppointment item;

            // The native pattern looks up the occurrence by date. A null item means no occurrence
            // was found for that date.
            recurrencePattern.GetOccurrence(dateOfOccurrence, out item);

            if (item != null)
                return new Appointment(item);
            else
                return null;
        }

        /// <summary>
        /// Gets an <see cref=" InTheHand.WindowsMobile.PocketOutlook.RecurrenceExceptionCollection"/>
        /// object that contains all the exceptions in the user's recurring
        /// appointment.
        /// </summary>
        /// <remarks>
        /// The <b>Exceptions</b> collection can be used to access all the
        /// modified appointments; therefore, you can use it to change or delete
        /// one or more of the modified appointments.
        /// </remarks>
        public RecurrenceExceptionCollection Exceptions
        {
            get
            {
                IExceptions items;
                // A new collection wrapper is built on every read of this property, so callers
                // should keep the returned object rather than re-read the property in a loop.
                recurrencePattern.get_Exceptions(out items);
                // The cast cannot fail, because this class is only constructed with an Appointment
                // as its parent.
                return new RecurrenceExceptionCollection((Appointment)parent, items);
            }
        }
    }
}

namespace InTheHand.PimStore
{
    /// <summary>
    /// Each method maps to one fixed index passed to the ComObject base. Getters cast the boxed
    /// result of PropertyGet to the .NET type that matches the VarEnum they request, so the index,
    /// the VarEnum and the cast must all agree.
    /// </summary>
    internal class IAppointment : ComObject
    {
        public void ClearRecurrencePattern()
        {
            // Takes no arguments and returns nothing; any failure surfaces only as an exception
            // from Invoke.
            base.Invoke(28);
        }

        public void GetRecurrencePattern(out IRecurrencePattern ppRecPattern)
        {
            // The interface comes back as a raw IntPtr. A zero pointer gives a null out value
            // instead of a wrapper.
            IntPtr ptrRecPattern = (IntPtr)base.PropertyGet(32, InTheHand.Runtime.InteropServices.VarEnum.VT_UNKNOWN);

            if (ptrRecPattern != IntPtr.Zero)
            {
                // A non-zero pointer is wrapped as a typed IRecurrencePattern object before being
                // handed out.
                ppRecPattern = (IRecurrencePattern)
                        InTheHand.Runtime.InteropServices.Marshal2.GetTypedObjectForIUnknown(
                        ptrRecPattern, typeof(IRecurrencePattern));
            }
            else
                ppRecPattern = null;
        }

        public void get_IsRecurring(out bool pfIsRecurring)
        {
            // VT_BOOL is requested so that the boxed result can be unboxed directly as bool.
            pfIsRecurring = (bool)base.PropertyGet(36, InTheHand.Runtime.InteropServices.VarEnum.VT_BOOL);
        }

        public void get_Subject(out string ppwsz)
        {
            ppwsz = (string)base.PropertyGet(40, InTheHand.Runtime.InteropServices.VarEnum.VT_BSTR);
        }

        public void get_Location(out string ppwsz)
        {
            ppwsz = (string)base.PropertyGet(44, InTheHand.Runtime.InteropServices.VarEnum.VT_BSTR);
        }

        public void get_Categories(out string ppwsz)
        {
            ppwsz = (string)base.PropertyGet(48, InTheHand.Runtime.InteropServices.VarEnum.VT_BSTR);
        }

        public void get_Start(out DateTime pst)
        {
            // VT_DATE is requested so that the result unboxes as DateTime; the same holds for
            // get_End.
            pst = (DateTime)base.PropertyGet(52, InTheHand.Runtime.InteropServices.VarEnum.VT_DATE);
        }

        public void get_Duration(out int pnLen)
        {
            // The duration is read as a plain VT_I4 integer, with no unit conversion applied here.
            pnLen = (int)base.PropertyGet(56, InTheHand.Runtime.InteropServices.VarEnum.VT_I4);
        }

        public void get_End(out DateTime pst)
        {
            pst = (DateTime)base.PropertyGet(60, InTheHand.Runtime.InteropServices.VarEnum.VT_DATE);
        }

        public void get_AllDayEvent(out bool pfAllDay)
        {
            pfAllDay = (bool)base.PropertyGet(64, InTheHand.Runtime.InteropServices.VarEnum.VT_BOOL);
        }

        public void get_BusyStatus(out InTheHand.WindowsMobile.PocketOutlook.BusyStatus pnState)
        {
            // Enum getters read a VT_I4 integer and cast it to the enum. No check is made that the
            // integer names a defined member.
            pnState = (InTheHand.WindowsMobile.PocketOutlook.BusyStatus)base.PropertyGet(68, InTheHand.Runtime.InteropServices.VarEnum.VT_I4);
        }

        public void get_Sensitivity(out InTheHand.WindowsMobile.PocketOutlook.Sensitivity plSensitivity)
        {
            plSensitivity = (InTheHand.WindowsMobile.PocketOutlook.Sensitivity)base.PropertyGet(72, InTheHand.Runtime.InteropServices.VarEnum.VT_I4);
        }

        public void get_Body(out string pwsz)
        {
            pwsz = (string)base.PropertyGet(76, InTheHand.Runtime.InteropServices.VarEnum.VT_BSTR);
        }

        public void get_Recipients(out IRecipients pRecipients)
        {
            // Uses the same zero-pointer rule as GetRecurrencePattern: null when no interface is
            // returned, otherwise a typed IRecipients wrapper.
            IntPtr ptrRecipients = (IntPtr)base.PropertyGet(80, InTheHand.Runtime.InteropServices.VarEnum.VT_UNKNOWN);

            if (ptrRecipients != IntPtr.Zero)
                pRecipients = (IRecipients)InTheHand.Runtime.InteropServices.Marshal2.GetTypedObjectForIUnknown(
                        ptrRecipients, typeof(IRecipients));
            else
                pRecipients = null;
        }

        public void get_MeetingStatus(out InTheHand.WindowsMobile.PocketOutlook.MeetingStatus pnStatus)
        {
            pnStatus = (InTheHand.WindowsMobile.PocketOutlook.MeetingStatus)base.PropertyGet(84, InTheHand.Runtime.InteropServices.VarEnum.VT_I4);
        }

        public void get_ReminderSet(out bool pfReminderSet)
        {
            pfReminderSet = (bool)base.PropertyGet(88, InTheHand.Runtime.InteropServices.VarEnum.VT_BOOL);
        }

        public void get_ReminderSoundFile(out string ppwsz)
        {
            ppwsz = (string)base.PropertyGet(92, InTheHand.Runtime.InteropServices.VarEnum.VT_BSTR);
        }

        public void get_ReminderMinutesBeforeStart(out int plMinutes)
        {
            plMinutes = (int)base.PropertyGet(96, InTheHand.Runtime.InteropServices.VarEnum.VT_I4);
        }

        public void get_ReminderOptions(out InTheHand.WindowsMobile.PocketOutlook.ReminderOptions pdwOptions)
        {
            pdwOptions = (InTheHand.WindowsMobile.PocketOutlook.ReminderOptions)base.PropertyGet(100, InTheHand.Runtime.InteropServices.VarEnum.VT_I4);
        }

        public void put_Subject(string pwsz)
        {
            // Setters pass the new value as the single argument of Invoke.
            base.Invoke(104, pwsz);
        }

        public void put_Location(string pwsz)
        {
            base.Invoke(108, pwsz);
        }

        public void put_Categories(string pwsz)
        {
            base.Invoke(112, pwsz);
        }

        public void put_Start(DateTime st)
        {
            base.Invoke(116, st);
        }

        public void put_Duration(int nLen)
        {
            base.Invoke(120, nLen);
        }

        public void put_End(DateTime st)
        {
            base.Invoke(124, st);
        }

        public void put_AllDayEvent(bool fAllDay)
        {
            base.Invoke(128, fAllDay);
        }

        public void put_BusyStatus(InTheHand.WindowsMobile.PocketOutlook.BusyStatus nState)
        {
            // Enums are cast to int on the way in, mirroring the VT_I4 read in the matching
            // getter.
            base.Invoke(132, (int)nState);
        }

        public void put_Sensitivity(InTheHand.WindowsMobile.PocketOutlook.Sensitivity lSensitivity)
        {
            base.Invoke(136, (int)lSensitivity);
        }

        public void put_Body(string pwsz)
        {
            base.Invoke(140, pwsz);
        }

        public void put_ReminderSet(bool fReminderSet)
        {
            base.Invoke(144, fReminderSet);
        }

        public void put_ReminderSoundFile(string pwsz)
        {
            base.Invoke(148, pwsz);
        }

        public void put_ReminderMinutesBeforeStart(int lMinutes)
        {
            base.Invoke(152, lMinutes);
        }

        public void put_ReminderOptions(InTheHand.WindowsMobile.PocketOutlook.ReminderOptions dwOptions)
        {
            base.Invoke(156, (int)dwOptions);
        }

        public void Save()
        {
            // Save, Send, Delete, Cancel and Display forward with no arguments and return nothing;
            // errors reach the caller only as exceptions from Invoke.
            base.Invoke(160);
        }

        public void Send()
        {
            base.Invoke(164);
        }

        public void Delete()
        {
            base.Invoke(168);
        }

        public void Cancel()
        {
            base.Invoke(172);
        }

        public void Copy(out IAppointment ppolCopy)
        {
            // The copy is obtained through PropertyGet rather than Invoke so that the returned
            // interface pointer can be read. A zero pointer gives null.
            IntPtr ptrCopy = (IntPtr)base.PropertyGet(176, InTheHand.Runtime.InteropServices.VarEnum.VT_UNKNOWN);

            if (ptrCopy != IntPtr.Zero)
                ppolCopy = (IAppointment)InTheHand.Runtime.InteropServices.Marshal2.GetTypedObjectForIUnknown(
                        ptrCopy, typeof(IAppointment));
            else
                ppolCopy = null;
        }

        public void Display()
        {
            base.Invoke(180);
        }

        public void get_Oid(out int poid)
        {
            // The object identifier is read as a VT_I4 integer.
            poid = (int)base.PropertyGet(184, InTheHand.Runtime.InteropServices.VarEnum.VT_I4);
        }

        public void put_BodyInk(ref InTheHand.WindowsCE.CEBlob pcebl)
        {
            // The blob is wrapped in a GCHandle for the duration of the native call.
            System.Runtime.InteropServices.GCHandle blobHandle =
                InTheHand.Runtime.InteropServices.GCHandleHelper.Alloc(pcebl);

            try
            {
                base.Invoke(188, blobHandle);
            }
            finally
            {
                // The finally block frees the handle whether Invoke succeeds or throws, so a
                // handle is never left allocated.
                blobHandle.Free();
            }
        }

        public void get_BodyInk(out InTheHand.WindowsCE.CEBlob pcebl)
        {
            // A fresh, empty CEBlob is wrapped so that the native call has an object to fill.
            System.Runtime.InteropServices.GCHandle blobHandle =
                InTheHand.Runtime.InteropServices.GCHandleHelper.Alloc(new InTheHand.WindowsCE.CEBlob());

            try
            {
                base.Invoke(192, blobHandle);
                // Target is read before the handle is freed below. If Invoke throws, pcebl is
                // never assigned and the exception propagates after the handle is freed.
                pcebl = (InTheHand.WindowsCE.CEBlob)blobHandle.Target;
            }
            finally
            {
                blobHandle.Free();
            }
        }
    }
}


namespace InTheHand.WindowsMobile.PocketOutlook.MessageInterception
{
	/// <summary>
	/// Imposes conditions which must be true of the message for
    /// <see cref="MessageInterceptor"/> to trigger the
    /// <see cref="MessageInterceptor.MessageIntercepted"/> event.
	/// </summary>
    public abstract class MessagingCondition
    {
        /// <summary>
        /// A single owner callback. OnChange raises it before any stored value changes, and the
        /// callback takes no arguments, so the owner learns only that something is about to change.
        /// </summary>
        private ConditionChangedEventHandler onChangeHandler;

        /// <summary>
        /// These fields are written through the public properties, which notify the owner, or
        /// directly by Read, which does not.
        /// </summary>
        private bool caseSensitive;
        private MessagePropertyComparisonType comparisonType;
        private string comparisonValue;


        /// <summary>
        /// The event is internal, so only code in this library can subscribe to it.
        /// </summary>
        internal event ConditionChangedEventHandler OnChangeHandler
        {
            add { onChangeHandler += value; }
            remove { onChangeHandler -= value; }
        }


        /// <summary>
        /// Default constructor.
        /// </summary>
        protected MessagingCondition()
        { }

        /// <summary>
        /// Constructs with comparison type, case-sensitivity and value pre-set.
        /// </summary>
        /// <param name="comparisonType">
        /// The <see cref="MessagePropertyComparisonType"/> to use in the test.
        /// </param>
        /// <param name="caseSensitive">True if the match is to be case-sensitive.</param>
        /// <param name="comparisonValue">
        /// The desired value of the given field that will trigger the condition.
        /// </param>
        protected MessagingCondition(
            MessagePropertyComparisonType comparisonType,
            bool caseSensitive, string comparisonValue)
        {
            // Assigned through the properties, which call OnChange. No handler can be attached yet
            // inside a constructor, so nothing is raised.
            ComparisonType = comparisonType;
            CaseSensitive = caseSensitive;
            // comparisonValue must not be null, because CompareTo is called on it. An empty value
            // is rejected only together with StartsWith; with Equal or Contains an empty value is
            // accepted.
            if (comparisonValue.CompareTo("") == 0 &&
                comparisonType == MessagePropertyComparisonType.StartsWith)
            {
                throw new ArgumentException("Cannot create a MessagingCondition "
                    + "of comparisonType StartsWith and value \"\"",
                    "comparisonValue");
            }
            // Assigned last, after the validation above, so a rejected combination throws before
            // any value is stored.
            ComparisonValue = comparisonValue;
        }


        /// <summary>
        /// Called when any property of a condition is changed.
        /// </summary>
        /// <remarks>
        /// Condition properties should always call this method <i>prior</i>
        /// to changing the relevant data value.  This ensures that the
        /// <see cref="MessageInterceptor"/> to which the condition is
        /// attached is restarted with the new conditions without missing any
        /// messages.
        /// </remarks>
        protected internal virtual void OnChange()
        {
            // Checked for null because the event may have no subscriber; in that case the call
            // does nothing.
            if (onChangeHandler != null)
                onChangeHandler();
        }


        /// <summary>
        /// True if the field comparison is to be case-sensitive.
        /// </summary>
        public bool CaseSensitive
        {
            get { return this.caseSensitive; }
            set
            {
                // OnChange runs before the assignment and fires even when the new value equals the
                // current one.
                OnChange();
                this.caseSensitive = value;
            }
        }

        /// <summary>
        /// The <see cref="MessagePropertyComparisonType"/> to use in the
        /// match test, i.e. Equal, Contains, StartsWith
        /// </summary>
        public MessagePropertyComparisonType ComparisonType
        {
            get { return this.comparisonType; }
            set
            {
                // OnChange runs before the assignment, as for the other properties. No validation
                // is made against ComparisonValue here, so an empty value combined with StartsWith
                // can still be set.
                OnChange();
                this.comparisonType = value;
            }
        }

        /// <summary>
        /// The desired value of the field that will trigger the condition.
        /// </summary>
        public string ComparisonValue
        {
            get { return this.comparisonValue; }
            set
            {
                OnChange();
                // The setter does no validation. Null or empty text is stored as given, and
                // Register later skips writing any match values while the text is null.
                this.comparisonValue = value;
            }
        }


        internal virtual void Read(RegistryKey key)
        {
            // Read loads straight into the fields, skipping OnChange, so loading never notifies
            // the owner. Any value missing from the key leaves the current field unchanged.
            object info;

            info = key.GetValue("MatchType");
            if (info != null)
                this.comparisonType = (MessagePropertyComparisonType)info;

            info = key.GetValue("Value");
            if (info != null)
                this.comparisonValue = info.ToString();

            info = key.GetValue("CaseSensitive");
            if (info != null)
            {
                // Only the integer 1 means case-sensitive; 0 or any other integer gives false. A
                // stored value that is not an int makes this cast throw InvalidCastException.
                if ((int)info == 1)
                {
                    this.caseSensitive = true;
                }
                else
                {
                    this.caseSensitive = false;
                }
            }
        }

        internal virtual void Register(RegistryKey key)
        {
            // Nothing at all is written while comparisonValue is null, not even MatchType or
            // CaseSensitive. For example, value "Work" with Contains and case-sensitive matching
            // writes Value "Work", MatchType as its integer and CaseSensitive 1.
            if (this.comparisonValue != null)
            {
                key.SetValue("Value", this.comparisonValue);
                key.SetValue("MatchType", (int)this.comparisonType);
                // Written as 1 or 0, which is exactly the form Read turns back into a bool.
                key.SetValue("CaseSensitive", (this.caseSensitive) ? 1 : 0);
            }
        }
    }


    /// <summary>
    /// Defines conditions that determine whether a new <i>email</i>
    /// <see cref="Account"/>
    /// being added to the message store triggers a
    /// <see cref="MessageInterceptor.MessageIntercepted"/> event.
    /// </summary>
    internal class AccountCondition : MessagingCondition
    {
        /// <summary>
        /// The account field that the condition tests. It is changed through Field, which notifies
        /// the owner, except when Read loads it.
        /// </summary>
        private AccountField field;

        /// <summary>
        /// Default constructor.  Sets
        /// <see cref="AccountCondition.Field"/> to
        /// <i>DisplayName</i>.
        /// </summary>
        public AccountCondition()
        {
            // Sets the field through the property. The comparison value stays null, so Register
            // writes no match values until ComparisonValue is set.
            this.Field = AccountField.DisplayName;
        }

        /// <summary>
        /// Sets the specified <see cref="AccountCondition.Field"/> to match
        /// case-sensitive, containing the specified text.
        /// </summary>
        /// <param name="field">
        /// The field to be used in the test.
        /// </param>
        /// <param name="match">
        /// The text that must be <i>contained</i> in that field to trigger an
        /// event.
        /// </param>
        public AccountCondition(AccountField field, string match)
            : base(MessagePropertyComparisonType.Contains, true, match)
        {
            // This form always uses Contains with case-sensitive matching. The match text must be
            // non-null, but an empty match is allowed because it is not combined with StartsWith.
            this.Field = field;
        }

        /// <summary>
        /// Sets the specified <see cref="AccountCondition.Field"/> to match
        /// the condition against, the text used to evaluate it, and
        /// case-sensitive.
        /// </summary>
        /// <param name="field">
        /// The field to be used in the test.
        /// </param>
        /// <param name="comparisonType">
        /// The type of comparison, i.e. <i>Equal</i>, <i>StartsWith</i> or
        /// <i>Contains</i>.
        /// </param>
        /// <param name="match">The text that defines the condition.</param>
        public AccountCondition(AccountField field, 
            MessagePropertyComparisonType comparisonType, string match)
            : base(comparisonType, true, match)
        {
            // Case-sensitive matching is fixed to true here. The base constructor rejects empty
            // text only when comparisonType is StartsWith.
            this.Field = field;
        }

        /// <summary>
        /// Sets the specified <see cref="AccountCondition.Field"/> to match
        /// the condition against, the <see cref="MessagingCondition.ComparisonValue"/> used
        /// to evaluate it, the <see cref="MessagingCondition.ComparisonType"/> and
        /// <see cref="MessagingCondition.CaseSensitive"/> properties.
        /// </summary>
        /// <param name="field">
        /// The field to be used in the test.
        /// </param>
        /// <param name="comparisonType">
        /// The type of comparison, i.e. <i>Equal</i>, <i>StartsWith</i> or
        /// <i>Contains</i>.
        /// </param>
        /// <param name="match">
        /// The text that defines the condition.
        /// </param>
        /// <param name="caseSensitive">
        /// Case-sensitive test?  False for insensitive.
        /// </param>
        public AccountCondition(AccountField field, 
            MessagePropertyComparisonType comparisonType,
            string match, bool caseSensitive)
            : base(comparisonType, caseSensitive, match)
        {
            // All four settings come from the caller; only the base rule on empty StartsWith text
            // and non-null text applies.
            this.Field = field;
        }


        /// <summary>
        /// Sets or gets the field of an <i>email account</i> that is to be tested by the condition.
        /// </summary>
        public AccountField Field
        {
            get { return this.field; }
            set
            {
                // OnChange fires before the new field is stored, as it does for the base
                // properties.
                OnChange();
                this.field = value;
            }
        }


        internal override void Read(RegistryKey key)
        {
            // The base fields are loaded first, then the account field from the value stored under
            // the empty name.
            base.Read(key);

            object info;

            info = key.GetValue("");
            if (info != null)
            {
                // The string switch is case-sensitive and matches only the two enum member names.
                // For example, "transportname" throws NotSupportedException, and a stored value
                // that is not a string makes the cast throw.
                switch ((string)info)
                {
                    case "DisplayName":
                        this.field = AccountField.DisplayName;
                        break;
                    case "TransportName":
                        this.field = AccountField.TransportName;
                        break;
                    default:
                        // The throw happens after the base fields have already been loaded, so the
                        // object is left with new match values but its old field.
                        throw new NotSupportedException();
                }
            }
        }

        internal override void Register(RegistryKey key)
        {
            // The base writes match values only when comparisonValue is non-null, but the field
            // name below is always written.
            base.Register(key);

            // Enum ToString yields the member name, which is exactly the text Read accepts, so
            // DisplayName and TransportName both survive a write followed by a read.
            key.SetValue("", this.field.ToString());
        }
    }
}
