namespace InTheHand.WindowsMobile.PocketOutlook
{
    /// <summary>
    /// The importance of a task.
    /// </summary>
    public enum Importance
    {
        Low = 0,
        Normal = 1,
        High = 2,
    }
}
