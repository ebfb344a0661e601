namespace InTheHand.WindowsMobile.PocketOutlook.MessageInterception
{
    /// <summary>
    /// How a condition compares a property with its value.
    /// </summary>
    public enum MessagePropertyComparisonType
    {
        Equal = 0,
        Contains = 1,
        StartsWith = 2,
    }
}
