namespace InTheHand.WindowsMobile.PocketOutlook
{
    /// <summary>
    /// Handles an item added to, changed in or deleted from a Pocket Outlook folder.
    /// </summary>
    public delegate void PimItemEventHandler(object sender, PimItemEventArgs e);
}
