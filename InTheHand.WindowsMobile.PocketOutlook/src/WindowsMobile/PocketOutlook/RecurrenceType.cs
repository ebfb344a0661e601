namespace InTheHand.WindowsMobile.PocketOutlook
{
    /// <summary>
    /// How often a recurring item repeats.
    /// </summary>
    public enum RecurrenceType
    {
        /// <summary>Every Interval days.</summary>
        Daily = 0,
        /// <summary>On the days of DaysOfWeekMask every Interval weeks.</summary>
        Weekly = 1,
        /// <summary>On DayOfMonth every Interval months.</summary>
        Monthly = 2,
        /// <summary>On the Instance-th DaysOfWeekMask day every Interval months.</summary>
        MonthByNumber = 3,
        /// <summary>On DayOfMonth of MonthOfYear.</summary>
        Yearly = 5,
        /// <summary>On the Instance-th DaysOfWeekMask day of MonthOfYear.</summary>
        YearByNumber = 6,
    }
}
