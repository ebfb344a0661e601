/*
 * Holds date limits for store values, MinValue and MaxValue, plus None as a marker date; the
 * private constructor prevents creating instances.
 */
using System;

namespace InTheHand.WindowsMobile.PocketOutlook
{
    /// <summary>
    /// Class to encapsulate Date and Time values from the PocketOutlook store
    /// </summary>
    public class OutlookDateTime
    {
		static public readonly DateTime MinValue = new DateTime(1970, 01, 01);
		static public readonly DateTime MaxValue = new DateTime(2036, 11, 05);
		static public readonly DateTime None = new DateTime(4500, 12, 31);

        private OutlookDateTime()
        {
        }
    }
}
