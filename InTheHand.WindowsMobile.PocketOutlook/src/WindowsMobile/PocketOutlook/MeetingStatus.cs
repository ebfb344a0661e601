namespace InTheHand.WindowsMobile.PocketOutlook
{
    /// <summary>
    /// Whether an appointment is a meeting.
    /// </summary>
    public enum MeetingStatus
    {
        /// <summary>An appointment without recipients.</summary>
        NonMeeting = 0,
        /// <summary>A meeting request.</summary>
        Meeting = 1,
    }
}
