/*
 * A date field: it shows the date in the long or short format with a drop-down arrow, and a tap
 * (or Enter) drops a month calendar under it on the form. Picking a day sets Value and closes
 * the calendar; HidePicker closes it too. The WinForms names are qualified here because this
 * namespace has its own DateTimePicker and DateTimePickerFormat.
 */
using System;
using System.Drawing;

namespace Brinora.Telvonex.Smartui.CustContrl
{
	public class DateTimePicker : System.Windows.Forms.Control
	{
		private const int ARROW_WIDTH = 12;

		private DateTime fValue = DateTime.Today;
		private DateTimePickerFormat fFormat = DateTimePickerFormat.Long;
		private System.Windows.Forms.MonthCalendar fCalendar;

		public DateTime Value
		{
			get { return fValue; }
			set
			{
				fValue = value;
				Invalidate();
			}
		}

		public DateTimePickerFormat Format
		{
			get { return fFormat; }
			set
			{
				fFormat = value;
				Invalidate();
			}
		}

		public DateTimePicker()
		{
			BackColor = SystemColors.Window;
			ForeColor = SystemColors.WindowText;
		}

		public void HidePicker()
		{
			if (fCalendar != null && fCalendar.Parent != null)
				fCalendar.Parent.Controls.Remove(fCalendar);
		}

		private void ShowPicker()
		{
			System.Windows.Forms.Control top = TopLevelControl;
			if (top == null) return;
			if (fCalendar == null)
			{
				fCalendar = new System.Windows.Forms.MonthCalendar();
				fCalendar.MaxSelectionCount = 1;
				fCalendar.DateSelected += new System.Windows.Forms.DateRangeEventHandler(OnDateSelected);
			}
			fCalendar.SetDate(fValue);
			Point p = top.PointToClient(PointToScreen(new Point(0, Height)));
			if (p.Y + fCalendar.Height > top.ClientSize.Height) p.Y = top.PointToClient(PointToScreen(Point.Empty)).Y - fCalendar.Height;
			if (p.X + fCalendar.Width > top.ClientSize.Width) p.X = top.ClientSize.Width - fCalendar.Width;
			fCalendar.Location = new Point(Math.Max(p.X, 0), Math.Max(p.Y, 0));
			top.Controls.Add(fCalendar);
			fCalendar.BringToFront();
			fCalendar.Focus();
		}

		private void OnDateSelected(object sender, System.Windows.Forms.DateRangeEventArgs e)
		{
			Value = e.Start.Date + fValue.TimeOfDay;
			HidePicker();
			Focus();
		}

		private void TogglePicker()
		{
			if (fCalendar != null && fCalendar.Parent != null) HidePicker(); else ShowPicker();
		}

		protected override void OnPaint(System.Windows.Forms.PaintEventArgs e)
		{
			Graphics g = e.Graphics;
			g.Clear(Enabled ? BackColor : SystemColors.Control);
			string text = (fFormat == DateTimePickerFormat.Long) ? fValue.ToLongDateString() : fValue.ToShortDateString();
			using (Brush brush = new SolidBrush(ForeColor))
			{
				SizeF size = g.MeasureString(text, Font);
				g.DrawString(text, Font, brush, 2, (Height - size.Height) / 2);
				int ax = Width - ARROW_WIDTH + 2, ay = (Height - 4) / 2;
				g.FillPolygon(brush, new Point[] { new Point(ax, ay), new Point(ax + 8, ay), new Point(ax + 4, ay + 4) });
			}
			using (Pen pen = new Pen(Focused ? SystemColors.Highlight : SystemColors.ControlDark))
			{
				g.DrawRectangle(pen, 0, 0, Width - 1, Height - 1);
			}
		}

		protected override void OnMouseDown(System.Windows.Forms.MouseEventArgs e)
		{
			base.OnMouseDown(e);
			Focus();
			TogglePicker();
		}

		protected override void OnKeyDown(System.Windows.Forms.KeyEventArgs e)
		{
			base.OnKeyDown(e);
			if (e.KeyCode == System.Windows.Forms.Keys.Enter)
			{
				TogglePicker();
				e.Handled = true;
			}
		}

		protected override void OnGotFocus(EventArgs e)
		{
			base.OnGotFocus(e);
			Invalidate();
		}

		protected override void OnLostFocus(EventArgs e)
		{
			base.OnLostFocus(e);
			Invalidate();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && fCalendar != null)
			{
				HidePicker();
				fCalendar.Dispose();
			}
			base.Dispose(disposing);
		}
	}
}
