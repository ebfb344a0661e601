/*
 * A dialog whose focused button's frame glows: while the dialog is shown, each tick of the shared
 * timer moves the frame colour one step of a swinging ColorGlower and asks for an overlay repaint.
 */
using System.Drawing;
using Brinora.Telvonex.Util;

namespace Brinora.Telvonex.Smartui
{
	public abstract class SmartGlowingDlg : SmartDialog
	{
		private readonly ColorGlower fGlower;
		private readonly SmartTimerCallBack fTimerCallback;
		private Color fGlowColor;

		protected SmartGlowingDlg(string title, Image titleImage) : base(title, titleImage)
		{
			fGlowColor = ColorScheme.FocusedBtnBorder;
			fGlower = new ColorGlower(fGlowColor, ColorGlower.Mode.SWING);
			fTimerCallback = new SmartTimerCallBack(TimerCallbackFunc);
		}

		~SmartGlowingDlg()
		{
			Timer.Unsubscribe(fTimerCallback);
		}

		protected internal override Color FocusedBtnBorder
		{
			get { return fGlowColor; }
		}

		protected internal override void OnShown()
		{
			base.OnShown();
			Timer.Subscribe(fTimerCallback);
		}

		protected internal override void OnHidden()
		{
			base.OnHidden();
			Timer.Unsubscribe(fTimerCallback);
		}

		private void TimerCallbackFunc(SmartTimer timer)
		{
			if (IsVisible)
			{
				fGlowColor = fGlower.getNextGlow();
				timer.UpdateOverlay = true;
			}
		}
	}
}
