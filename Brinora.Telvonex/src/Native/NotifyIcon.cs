/*
 * The app's icon in the notification area (tray). It lives in Core, where MoApp finds it before
 * the Windows Forms class of the same name.
 */
using System.Drawing;
using System.Reflection;

namespace Brinora.Telvonex.Core
{
	public class NotifyIcon
	{
		private System.Windows.Forms.NotifyIcon fIcon;

		/// <summary>
		/// The resource names an icon of the program file ("#32512", IDI_APPLICATION: its main icon).
		/// </summary>
		public void Add(string iconResource)
		{
			string exe = Assembly.GetExecutingAssembly().Location;
			fIcon = new System.Windows.Forms.NotifyIcon();
			fIcon.Icon = Icon.ExtractAssociatedIcon(exe);
			fIcon.Text = System.IO.Path.GetFileNameWithoutExtension(exe);
			fIcon.Visible = true;
		}

		public void Remove()
		{
			if (fIcon == null)
				return;
			fIcon.Visible = false;
			fIcon.Dispose();
			fIcon = null;
		}
	}
}
