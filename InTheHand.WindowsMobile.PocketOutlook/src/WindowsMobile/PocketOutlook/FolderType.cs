namespace InTheHand.WindowsMobile.PocketOutlook
{
    /// <summary>
    /// The default Pocket Outlook folders (the values the device's GetDefaultFolder takes).
    /// </summary>
    public enum FolderType
    {
        /// <summary>The Calendar folder.</summary>
        Calendar = 9,
        /// <summary>The Contacts folder.</summary>
        Contact = 10,
        /// <summary>The Tasks folder.</summary>
        Task = 13,
        /// <summary>The infrared (beam) folder.</summary>
        Infrared = 102,
    }
}
