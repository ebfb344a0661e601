namespace InTheHand.WindowsMobile.PocketOutlook.MessageInterception
{
    /// <summary>
    /// What happens to an intercepted message once the interceptor is notified.
    /// </summary>
    public enum InterceptionAction
    {
        /// <summary>The message stays in the Inbox.</summary>
        Notify = 0,
        /// <summary>The message is deleted once the interceptor has read it.</summary>
        NotifyAndDelete = 1,
    }
}
