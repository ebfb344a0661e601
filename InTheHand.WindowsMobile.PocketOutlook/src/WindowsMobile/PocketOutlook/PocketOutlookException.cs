using System;

namespace InTheHand.WindowsMobile.PocketOutlook
{
    /// <summary>
    /// A specialized exception class that is used to holds exceptions from within CF Pocket Outlook.
    /// </summary>
    public class PocketOutlookException: ApplicationException
    {
        public PocketOutlookException() { }
        public PocketOutlookException(string message) : base(message) { }
        public PocketOutlookException(string message, Exception innerException) : base(message, innerException) { }
    }
}
