using System;

namespace Brinora.Telvonex.Smartui
{
	public class SmartEventArgs : EventArgs
	{
		public static new readonly SmartEventArgs Empty = new SmartEventArgs();

		public SmartEventArgs()
		{
		}
	}

	/// <summary>
	/// A listener sets Handled to stop the classes below it from acting on the command.
	/// </summary>
	public class SmartCommandEventArgs : SmartEventArgs
	{
		private bool fHandled;

		public bool Handled
		{
			get { return fHandled; }
			set { fHandled = value; }
		}
	}

	public class SmartRendererVisibleRgnChangedEventArgs : SmartEventArgs
	{
		private readonly bool fHeightChanged;
		private readonly bool fWidthChanged;

		public SmartRendererVisibleRgnChangedEventArgs(bool heightChanged, bool widthChanged)
		{
			fHeightChanged = heightChanged;
			fWidthChanged = widthChanged;
		}

		public bool HeightChanged
		{
			get { return fHeightChanged; }
		}

		public bool WidthChanged
		{
			get { return fWidthChanged; }
		}
	}
}
