/*
 * Wraps the toolkit's DateTimePicker as a widget. The picker is set to the long date format at a
 * height of 16. Value and HidePicker pass straight through to it, and NativeControl hands it to
 * the host.
 */
using System;
using System.Drawing;

using Brinora.Telvonex.Smartui.CustContrl;

namespace Brinora.Telvonex.Smartui
{
	
	public class SmartDatePicker : SmartWidget
	{
		private DateTimePicker fPicker;
		
		public DateTime Value {
			get { 
				return fPicker.Value;
			}
			set {
				fPicker.Value = value;
			}
		}
		
		public SmartDatePicker()
		{
			fPicker = new Brinora.Telvonex.Smartui.CustContrl.DateTimePicker();
			// The long format shows the full written date.
			fPicker.Format = DateTimePickerFormat.Long;
			fPicker.Height = 16;
		}
		
		public void HidePicker()
		{
			fPicker.HidePicker();
		}
		
		internal override System.Windows.Forms.Control NativeControl 
		{
			get {
				return fPicker;
			}
		}
		
		protected internal override void DoPaint(SmartGraphics g, Rectangle clipRect) {
		}


	}

}
