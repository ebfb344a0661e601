namespace InTheHand.WindowsMobile.PocketOutlook
{
    /// <summary>
    /// The kind of recipient of a message (the MAPI recipient types).
    /// </summary>
    public enum RecipientCollectionType
    {
        To = 1,
        Cc = 2,
        Bcc = 3,
    }
}
