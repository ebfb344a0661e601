namespace InTheHand.WindowsMobile.PocketOutlook.MessageInterception
{
    /// <summary>
    /// The account field an account condition tests.
    /// </summary>
    public enum AccountField
    {
        DisplayName = 0,
        TransportName = 1,
    }
}
