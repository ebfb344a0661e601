namespace InTheHand.WindowsMobile.PocketOutlook.MessageInterception
{
    /// <summary>
    /// Handles a message intercepted by a <see cref="MessageInterceptor"/>.
    /// </summary>
    public delegate void MessageInterceptorEventHandler(object sender, MessageInterceptorEventArgs e);

    /// <summary>
    /// Tells the owner of a condition that the condition is about to change.
    /// </summary>
    internal delegate void ConditionChangedEventHandler();
}
