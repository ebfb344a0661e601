using System;
using System.Runtime.CompilerServices;

namespace InTheHand.WindowsMobile.PocketOutlook
{
    [Flags]
    enum ReminderOptions
    {
        None = 0,
        Dialog = 1,
        Sound = 2,
        Vibrate = 4,
        Led = 8,
        Repeat = 16
    }
}
