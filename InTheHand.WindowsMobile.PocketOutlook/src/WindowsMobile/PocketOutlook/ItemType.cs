namespace InTheHand.WindowsMobile.PocketOutlook
{
    /// <summary>
    /// The types of Pocket Outlook item (the device's item type numbers).
    /// </summary>
    public enum ItemType
    {
        /// <summary>An appointment.</summary>
        Appointment = 1,
        /// <summary>A contact.</summary>
        Contact = 2,
        /// <summary>A task.</summary>
        Task = 3,
    }
}
