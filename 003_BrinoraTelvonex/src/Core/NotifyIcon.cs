namespace Brinora.Telvonex.Core
{
    /// <summary>
    /// The phone's tray icon (Shell_NotifyIcon on the device); a desktop host has no such tray,
    /// so the icon is only held, not shown.
    /// </summary>
    public class NotifyIcon
    {
        private string fIconResName;

        public void Add(string iconResName)
        {
            fIconResName = iconResName;
        }

        public void Remove()
        {
            fIconResName = null;
        }
    }
}
