/*
 * Stand-in for the Compact Framework's Microsoft.WindowsCE.Forms.InputPanel (the CF-only assembly
 * is absent on the desktop). The desktop has no soft input panel, so this one is simulated: a
 * keyboard strip of the device SIP's height along the bottom of the primary screen's working area,
 * which covers that strip of the visible desktop while Enabled.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Microsoft.WindowsCE.Forms
{
	public class InputPanel
	{
		private const int SipHeight = 80;
		private bool enabled;

		public event EventHandler EnabledChanged;

		public InputPanel() { }

		public bool Enabled
		{
			get { return enabled; }
			set
			{
				if (enabled == value)
					return;
				enabled = value;
				if (EnabledChanged != null)
					EnabledChanged(this, EventArgs.Empty);
			}
		}

		public Rectangle Bounds
		{
			get
			{
				Rectangle area = Screen.PrimaryScreen.WorkingArea;
				return new Rectangle(area.Left, area.Bottom - SipHeight, area.Width, SipHeight);
			}
		}

		public Rectangle VisibleDesktop
		{
			get
			{
				Rectangle area = Screen.PrimaryScreen.WorkingArea;
				if (enabled)
					area.Height -= SipHeight;
				return area;
			}
		}
	}
}
