/*
 * Base of the text input widgets. InputMode sets the device's input mode of the box, and
 * DigitOnly makes the box refuse every typed character but digits (control keys such as
 * Backspace still pass). CreateWordWrapTextBox gives a multi-line box that wraps words.
 */
using System.Drawing;
using System.Windows.Forms;
using Brinora.Telvonex.Native;
using Brinora.Telvonex.Smartui.CustContrl;

namespace Brinora.Telvonex.Smartui
{
	public abstract class SmartTextBox : SmartWidget
	{
		private class DigitFilter : ITextBoxInputFilter
		{
			public bool Filtered(char c)
			{
				return !char.IsDigit(c) && !char.IsControl(c);
			}
		}

		private class WordWrapTextBox : SmartTextBox
		{
			private CustWordWrapTextBox fTextBox = new CustWordWrapTextBox();

			internal override Control NativeControl
			{
				get { return fTextBox; }
			}
		}

		private ITextBoxInputFilter fFilter;
		private KeyPressEventHandler fKeyPressHandler;

		public static SmartTextBox CreateWordWrapTextBox()
		{
			return new WordWrapTextBox();
		}

		public InputMode InputMode
		{
			set { MSCore.SetInputMode(NativeControl, (uint)value); }
		}

		public bool DigitOnly
		{
			set
			{
				fFilter = value ? new DigitFilter() : null;
				if (fKeyPressHandler == null)
				{
					fKeyPressHandler = new KeyPressEventHandler(OnKeyPress);
					NativeControl.KeyPress += fKeyPressHandler;
				}
			}
		}

		private void OnKeyPress(object sender, KeyPressEventArgs e)
		{
			if (fFilter != null && fFilter.Filtered(e.KeyChar)) e.Handled = true;
		}

		protected internal override void DoPaint(SmartGraphics g, Rectangle clipRect)
		{
		}
	}
}
