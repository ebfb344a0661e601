namespace InTheHand.WindowsMobile.PocketOutlook
{
    /// <summary>
    /// How an appointment shows the user's time.
    /// </summary>
    public enum BusyStatus
    {
        Free = 0,
        Tentative = 1,
        Busy = 2,
        OutOfOffice = 3,
    }
}
