/*
 * The phone's soft input panel (SIP, the on-screen keyboard): shows and hides it, tells whether
 * it is up and what part of the screen stays visible, and keeps the desktop work area that the
 * panel changes so it can be put back.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Brinora.Telvonex.Native
{
	public class InputPanelEx : IDisposable
	{
		private const uint SIPF_OFF = 0, SIPF_ON = 1;
		private const uint SPI_SETWORKAREA = 47, SPI_GETWORKAREA = 48, SPIF_SENDCHANGE = 2;

		[StructLayout(LayoutKind.Sequential)]
		private struct SIPINFO
		{
			public int cbSize;
			public uint fdwFlags;
			public RECT rcVisibleDesktop;
			public RECT rcSipRect;
			public int dwImDataSize;
			public IntPtr pvImData;
		}

		[DllImport("coredll.dll")]
		private static extern int SipShowIM(uint flags);

		[DllImport("coredll.dll")]
		private static extern int SipGetInfo(ref SIPINFO info);

		[DllImport("coredll.dll")]
		private static extern int SystemParametersInfo(uint action, uint param, ref RECT rect, uint winIni);

		private RECT fWorkArea;

		public event EventHandler EnabledChanged;

		public InputPanelEx(Control owner)
		{
			InitForNewScreenSize();
		}

		private SIPINFO Info
		{
			get
			{
				SIPINFO info = new SIPINFO();
				info.cbSize = Marshal.SizeOf(typeof(SIPINFO));
				SipGetInfo(ref info);
				return info;
			}
		}

		public bool Enabled
		{
			get { return (Info.fdwFlags & SIPF_ON) != 0; }
		}

		/// <summary>
		/// The screen area not covered by the panel.
		/// </summary>
		public Rectangle VisibleDesktop
		{
			get
			{
				RECT r = Info.rcVisibleDesktop;
				return Rectangle.FromLTRB(r.left, r.top, r.right, r.bottom);
			}
		}

		public void Show()
		{
			SetPanel(SIPF_ON);
		}

		public void Hide()
		{
			SetPanel(SIPF_OFF);
		}

		private void SetPanel(uint flags)
		{
			bool wasEnabled = Enabled;
			SipShowIM(flags);
			if (wasEnabled != Enabled && EnabledChanged != null)
				EnabledChanged(this, EventArgs.Empty);
		}

		/// <summary>
		/// Remembers the work area of the current screen size, which RestoreWorkArea puts back.
		/// </summary>
		public void InitForNewScreenSize()
		{
			SystemParametersInfo(SPI_GETWORKAREA, 0, ref fWorkArea, 0);
		}

		public void RestoreWorkArea()
		{
			SystemParametersInfo(SPI_SETWORKAREA, 0, ref fWorkArea, SPIF_SENDCHANGE);
		}

		public void Dispose()
		{
			RestoreWorkArea();
		}
	}
}
