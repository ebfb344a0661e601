namespace InTheHand.WindowsMobile.PocketOutlook
{
    /// <summary>
    /// A message property that a condition tests, or that a recipient row holds.
    /// </summary>
    public enum MessageProperty
    {
        /// <summary>The text of the message.</summary>
        Body = 0,
        /// <summary>The sender's address.</summary>
        Sender = 1,
        /// <summary>The message's subject.</summary>
        Subject = 2,
        /// <summary>A recipient's display name (PR_DISPLAY_NAME).</summary>
        DisplayName = 0x3001001F,
        /// <summary>A recipient's address (PR_EMAIL_ADDRESS).</summary>
        EmailAddress = 0x3003001F,
    }
}
