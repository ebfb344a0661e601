namespace InTheHand.WindowsMobile.PocketOutlook
{
    /// <summary>
    /// The week of the month in which a recurring item falls.
    /// </summary>
    public enum WeekOfMonth
    {
        First = 1,
        Second = 2,
        Third = 3,
        Fourth = 4,
        Last = 5,
    }
}
