namespace InTheHand.WindowsMobile.PocketOutlook
{
    /// <summary>
    /// The sensitivity of an item.
    /// </summary>
    public enum Sensitivity
    {
        Normal = 0,
        Personal = 1,
        Private = 2,
        Confidential = 3,
    }
}
