using System;
using System.Drawing;
using System.Windows.Forms;

namespace Brinora.Telvonex.Smartui
{
	public delegate void ComboBoxEventHandler(object sender, EventArgs e);

	/// <summary>
	/// A drop-down list to pick one of its items; SelectedItemChanged follows every change of the
	/// selection. An index past the items selects nothing (-1).
	/// </summary>
	public class SmartComboBox : SmartWidget
	{
		private ComboBox fComboBox;

		public event ComboBoxEventHandler SelectedItemChanged;

		internal override Control NativeControl
		{
			get { return fComboBox; }
		}

		public SmartComboBox()
		{
			fComboBox = new ComboBox();
			fComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
			fComboBox.SelectedIndexChanged += new EventHandler(OnSelectedIndexChanged);
		}

		public int SelectedIdx
		{
			get { return fComboBox.SelectedIndex; }
			set { fComboBox.SelectedIndex = (value >= 0 && value < fComboBox.Items.Count) ? value : -1; }
		}

		public object SelectedItem
		{
			get { return fComboBox.SelectedItem; }
			set { fComboBox.SelectedItem = value; }
		}

		public void AddItem(object item)
		{
			fComboBox.Items.Add(item);
		}

		public void AddItems(Array items)
		{
			foreach (object item in items) fComboBox.Items.Add(item);
		}

		public void Clear()
		{
			fComboBox.Items.Clear();
		}

		private void OnSelectedIndexChanged(object sender, EventArgs e)
		{
			if (SelectedItemChanged != null) SelectedItemChanged(this, e);
		}

		protected internal override void DoPaint(SmartGraphics g, Rectangle clipRect)
		{
		}
	}
}
