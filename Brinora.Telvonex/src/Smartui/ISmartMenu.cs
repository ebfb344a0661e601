namespace Brinora.Telvonex.Smartui
{
	using System.Windows.Forms;
	using System.Drawing;

	/// <summary>
	/// the interface of the menu to be assigned to a specific canvas
	/// </summary>
	public interface ISmartMenu
	{		
		/// <summary>
		/// triggered before the menu is shown
		/// </summary>
		event SmartEventHandler PreMenuShown;
		/// <summary>
		/// trggered after the menu is hidden
		/// </summary>
		event SmartEventHandler PostMenuHidden;
		/// <summary>
		/// triggered after the indicator is shown
		/// </summary>
		event SmartEventHandler IndicatorShown;
		/// <summary>
		/// triggered after the indicator is hidden
		/// </summary>
		event SmartEventHandler IndicatorHidden;
		/// <summary>
		/// the title of the menu 
		/// </summary>
		string MenuTitle
		{
			get; set;
		}

		/// <summary>
		/// the bottom line Y position of the shown menu
		/// </summary>
		int BottomLine { get; }

		/// <summary>
		/// whether the menu is visible
		/// </summary>
		bool MenuItemVisible { get; }

		bool IndicatorVisible { get; }

		/// <summary>
		/// whether the handling of a previous command is pending 
		/// </summary>
		bool IsBusy
		{
			get;
		}

		/// <summary>
		/// MouseDown event handler
		/// </summary>
		bool OnMouseDown(object sender, MouseEventArgs e);
		/// <summary>
		/// MouseUp event handler
		/// </summary>
		bool OnMouseUp(object sender, MouseEventArgs e);
		/// <summary>
		/// MouseMove event handler
		/// </summary>
		bool OnMouseMove(object sender, MouseEventArgs e);
		void UpdatePosition();
		/// <summary>
		/// KeyDown event handler
		/// </summary>
		void OnKeyDown(object sender, KeyEventArgs args);
		/// <summary>
		/// KeyUp event handler
		/// </summary>
		void OnKeyUp(object sender, KeyEventArgs args);
		/// <summary>
		/// get the controls to be hosted by the panel
		/// </summary>
		/// <remarks>
		/// the implementors need to new the controls to be hold by the hosting panel 
		/// and to be placed at the right positions 
		/// </remarks>
		Control[] GetMenuCtrls();

		void ClearMenu();
		/// <summary>
		/// hide the menu
		/// </summary>
		void Hide();
		/// <summary>
		/// hide the menu item, while still keep the indicator visible if has set
		/// </summary>
		void HideMenuItem();
		/// <summary>
		/// populate the command to the menu
		/// </summary>
		/// <param name="provider">the command provider that supplies the static commands</param>
		void PopulateMenu(ISmartMenuCommandProvider provider);
		/// <summary>
		/// show the indicator
		/// </summary>
		void ShowIndicator();
		/// <summary>
		/// show the menu item 
		/// </summary>
		void ShowMenuItem();
		
		/// <summary>
		/// the rectangle region of the non-occludded area inside the menu
		/// </summary>
		Rectangle NonOccludedFooterRegion
		{
			get;
		}
	}
}
