/*
 * Bit flags for reminder alerts; each value is a distinct bit, so options combine with OR.
 */
using System;
using System.Runtime.CompilerServices;

namespace InTheHand.WindowsMobile.PocketOutlook
{
    [Flags]
    enum ReminderOptions
    {
        None = 0,
        Led = 1,
        Vibrate = 2,
        Dialog = 4,
        Sound = 8,
        Repeat = 16
    }
}
