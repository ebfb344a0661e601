namespace InTheHand.WindowsMobile.PocketOutlook
{
    /// <summary>
    /// Days of the week, combinable.
    /// </summary>
    [System.Flags]
    public enum DaysOfWeek
    {
        Sunday = 1,
        Monday = 2,
        Tuesday = 4,
        Wednesday = 8,
        Thursday = 16,
        Friday = 32,
        Saturday = 64,
    }
}
