using System;
using System.Text;

namespace InTheHand.WindowsCE.Forms
{
    /// <summary>
    /// A <see cref="Microsoft.WindowsCE.Forms.MessageWindow"/> with a window title, by which other
    /// programs find the window.
    /// </summary>
    public class MessageWindow2 : Microsoft.WindowsCE.Forms.MessageWindow
    {
        /// <summary>
        /// Gets or sets the window title.
        /// </summary>
        public string Text
        {
            get
            {
                byte[] buffer = new byte[512];
                int length = NativeMethods.GetWindowText(Hwnd, buffer, buffer.Length / 2);
                return Encoding.Unicode.GetString(buffer, 0, length * 2);
            }
            set
            {
                NativeMethods.SetWindowText(Hwnd, value);
            }
        }
    }
}
