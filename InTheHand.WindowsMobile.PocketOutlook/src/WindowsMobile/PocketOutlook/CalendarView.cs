namespace InTheHand.WindowsMobile.PocketOutlook
{
    /// <summary>
    /// The views of the Calendar application (the letter its -v option takes).
    /// </summary>
    public enum CalendarView
    {
        Agenda = 'a',
        Day = 'd',
        Week = 'w',
        Month = 'm',
        Year = 'y',
    }
}
