namespace InTheHand.WindowsMobile.PocketOutlook.ContextMenus
{
    /// <summary>
    /// The Pocket Outlook list menus that take an extension (numbered as the item type they list).
    /// </summary>
    public enum ExtensibleMenu
    {
        Calendar = 1,
        Contacts = 2,
        Tasks = 3,
    }
}
