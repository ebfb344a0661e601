/*
 * Shows a titled list screen whose rows come from a SmartListControl. The view passes content,
 * filters, sorting, painting, keys and in-content mouse events on to that control. An optional
 * search box at the bottom of the content area adds a text filter to the list. Typing refilters
 * the list and updates the item count in the title. The box opens from the Search menu command or
 * the 0 key. It closes from End search, from Back or Return on an empty box, or when the view is
 * hidden. While it is open, the list is shortened by the box's height, and the box follows the
 * menu indicator's footer region.
 */
using System.Collections;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using System;

using Brinora.Telvonex.Logging;
using Brinora.Telvonex.Resources;
using Brinora.Telvonex.Smartui.CustContrl;
using Brinora.Telvonex.Util;

namespace Brinora.Telvonex.Smartui
{
public class SmartListView : SmartView, ISmartListControlEmptyPromptProvider
{
	/// <summary>
	/// All instances share one static SearchInputBox. Each widget attaches its handlers only
	/// between OnAddedToRenderer and OnRemovedFromRenderer.
	/// </summary>
	private class SearchBoxWidget : SmartWidget
	{
		private static SearchInputBox gSearchBox;

		private SmartListView fListView;

		private EventHandler fSearchBoxTxtChangedHandler;

		private KeyEventHandler fSearchBoxOnKeyDownHandler;
		
		private TextMatchingListContentFilter fContentFilter;
		
		public TextMatchingListContentFilter ContentFilter
		{
			get
			{
				return fContentFilter;
			}
		}
		
		internal override Control NativeControl
		{
			get
			{
				return gSearchBox;
			}
		}

		public SearchBoxWidget(SmartListView listView) : base()
		{
			fContentFilter = new TextMatchingListContentFilter();
			fListView = listView;
			// The delegates are kept in fields so the same instances can later be removed with -=.
			fSearchBoxTxtChangedHandler = new EventHandler(OnSearchBoxTextChanged);
			fSearchBoxOnKeyDownHandler = new KeyEventHandler(OnSearchBoxKeyDown);

			if (gSearchBox == null)  gSearchBox = new SearchInputBox();
		}

		public void ClearSearchText()
		{
			gSearchBox.Text = string.Empty;
			fContentFilter.MatchingText = "";
		}

		protected internal override void DoPaint(SmartGraphics g, Rectangle clipRect)
		{
		}

		protected internal override void OnAddedToRenderer()
		{
			gSearchBox.TextChanged += fSearchBoxTxtChangedHandler;
			gSearchBox.KeyDown += fSearchBoxOnKeyDownHandler;
		}

		protected internal override void OnRemovedFromRenderer()
		{
			gSearchBox.TextChanged -= fSearchBoxTxtChangedHandler;
			gSearchBox.KeyDown -= fSearchBoxOnKeyDownHandler;
		}

		private void OnSearchBoxKeyDown(object sender, KeyEventArgs e)
		{
			// Back or Return on an empty box closes the search and marks the key handled. The key
			// is still passed to the view, whose OnKeyDown returns after its base handler once
			// Handled is set.
			if (e.KeyCode == Keys.Back && gSearchBox.Text.Length == 0 || //back key pressed and search box text is empty
				e.KeyCode == Keys.Return && gSearchBox.Text.Length == 0)   //return key pressed and search box text is empty
			{
				fListView.HideSearchBox();
				e.Handled = true;
			}

			fListView.OnKeyDown(sender, e);
		}
		
		private void OnSearchBoxTextChanged(object sender, EventArgs e)
		{
			// Every text change refilters the list at once, which also refreshes the count in the
			// title.
			fContentFilter.MatchingText = gSearchBox.Text;
			fListView.Filter();
		}
	}
	
	private const int SEARCHBOX_BOARDER_MARGIN_X = 0;

	private const int SEARCHBOX_FOOTER_MARGIN_Y = 0;

	private static readonly ILog Logger = LogManager.GetLogger(typeof(SmartListView));

	private SmartListControl fListCtrl;

	private SmartCommand fCmdSearch;

	private SmartCommand fCmdEndSearch;

	private SearchBoxWidget fSearchBox;

	private SmartEventHandler fPostMenuHiddenHandler;

	private SmartEventHandler fPostOverlayHiddenHandler;
	
	/// <summary>
	/// Set by a change to the visible region and cleared in CalcRegions after the list has scrolled
	/// to its selection.
	/// </summary>
	private bool fNeedAdjustViewToSelection  = false; 

	private SmartEventHandler fMenuIndShown;

	private SmartEventHandler fMenuIndHidden;
	
	public virtual object Input
	{
		get
		{
			return fListCtrl.Input;
		}
		set
		{
			fListCtrl.Input = value;
			Update();
			Invalidate();
		}
	}
	
	public ISmartListContentProvider ContentProvider
	{
		get
		{
			return fListCtrl.ContentProvider;
		}
		set
		{
			fListCtrl.ContentProvider = value;
			Update();
			Invalidate();
		}
	}
	
	/// <summary>
	/// Filter runs right away so both the rows and the title count reflect the new filter.
	/// </summary>
	public void AddContentFilter(ISmartListContentFilter filter)
	{
		fListCtrl.AddContentFilter(filter);
		Filter();
	}

	public void RemoveContentFilter(ISmartListContentFilter filter)
	{
		fListCtrl.RemoveContentFilter(filter);
		Filter();
	}
	
	public SmartListSortOrder Order
	{
		get
		{
			return fListCtrl.Order;
		}
		set
		{
			fListCtrl.Order = value;
			Invalidate();
		}
	}

	public bool InMultiSelectMode
	{
		get
		{
			return fListCtrl.InMultiSelectMode;
		}
		set
		{
			fListCtrl.InMultiSelectMode = value;
			UpdateMenu();
			Invalidate();
		}
	}
	
	public virtual string EmptyListPrompt
	{
		get
		{
			return StringResources.INST.Get("NO_ITEM_IN_LIST");
		}
	}
	
	public int NumOfItems
	{
		get
		{
			return fListCtrl.NumOfItems;
		}
	}
	
	public bool IsEmpty
	{
		get
		{			
			return fListCtrl.IsEmpty;
		}
	}

	public bool TextWrap
	{
		set
		{
			fListCtrl.TextWrap = value;
			Update();
			Invalidate();
		}
	}

	public int FixedListItemLines
	{
		set
		{
			fListCtrl.FixedListItemLines = value;
			Update();
			Invalidate();
		}
	}

	public int SelectedItemIdx
	{
		get
		{
			return fListCtrl.SelectedItemIdx;
		}
	}	
	
	public override string Title
	{
		get
		{
			// Available width is the header width minus 23, minus the header image width if there
			// is one. For example, a 240-wide header with no image leaves 217.
			int width = HeaderRegion.Width - 20 - 3;
			if (HeaderImage != null) width -= this.HeaderImage.Width;
			if (NumOfItems > 0 && ShowNumOfEntries)
			{
				StringBuilder sb = (new StringBuilder(" (")).Append(NumOfItems).Append(")");
				string countStr = sb.ToString();
				Size sizeOfCount = StringUtils.MeasureString(countStr, SmartCanvas.Font);
				Size sizeOfTitle = StringUtils.MeasureString(base.Title, SmartCanvas.Font);
				// When title and count don't fit together, only the title is trimmed, to the width
				// minus the count's width. The count, such as " (12)", always stays whole.
				if (sizeOfCount.Width + sizeOfTitle.Width > width)
				{
					return StringUtils.TrimTextToWidth(SmartCanvas.Font, base.Title, width - sizeOfCount.Width) + countStr;
				}
				else
				{
					return base.Title + countStr;
				}
			}
			else
			{
				return StringUtils.TrimTextToWidth(SmartCanvas.Font, base.Title, width);
			}
		}
		set
		{
			// Spaces, tabs and line breaks are trimmed from both ends unless IsEmptyString reports
			// the value as empty.
			if (!AbstractStringResources.IsEmptyString(value))
			{
				value = value.Trim(new char[] {' ', '\n', '\r', '\t'});
			}
			base.Title = value;
		}
	}
	
	public override ISmartScrollBar ScrollBar
	{
		get
		{
			return fListCtrl.ScrollBar;
		}
	}
	
	protected ArrayList CheckedEntries
	{
		get
		{
			return fListCtrl.CheckedEntries;
		}
	}
	
	protected ISmartListEntry SelectedEntry
	{
		get
		{
			return fListCtrl.SelectedEntry;
		}
	}
	
	protected virtual bool ShowNumOfEntries
	{
		get
		{
			return true;
		}
	}

	public SmartListView() : this(null, null)
	{
	}

	public SmartListView(string title) : this(title, null)
	{
	}

	/// <summary>
	/// The view is the list's empty-prompt provider, so EmptyListPrompt supplies the text for an
	/// empty list. The commands name this view as their listener, which sends them to CommandFired.
	/// The menu-indicator delegates are created once so ShowSearchBox and HideSearchBox add and
	/// remove the same instances.
	/// </summary>
	public SmartListView(string title, Image titleImage) : base(title, titleImage)
	{
		fListCtrl = new SmartListControl(this);
		fListCtrl.EmptyPromptProvider = this;

		fListCtrl.SelectionChanged += new SmartEventHandler(OnListCtrlSelectionChanged);
		fCmdSearch = new SmartCommand(StringResources.INST.Get("SEARCH"));
		fCmdSearch.Listener = this;

		fCmdEndSearch = new SmartCommand(StringResources.INST.Get("END_SEARCH"));
		fCmdEndSearch.Listener = this;

		fMenuIndShown = new SmartEventHandler(OnMenuIndShown);
		fMenuIndHidden = new SmartEventHandler(OnMenuIndHidden);
	}

	private void OnListCtrlSelectionChanged(object sender, SmartEventArgs args)
	{
		OnSelectedEntryChanged(((SmartListEventArgs) args).Entry);
	}
	
	public void Sort()
	{
		fListCtrl.Sort();
		Invalidate();
	}

	public void Filter()
	{
		fListCtrl.Filter();
		UpdateTitle();
		Invalidate();
	}

	public void InvalidateWithViewPortPreserved()
	{
		fListCtrl.PreserveViewPort = true;
		Update();
		Invalidate();
	}
	
	public void RefreshWithViewPortPreserved()
	{
		fListCtrl.PreserveViewPort = true;
		Refresh();
	}

	/// <summary>
	/// Any change to the visible region schedules a scroll to the selection in the next
	/// CalcRegions. Only a width change forces an Update.
	/// </summary>
	protected override void OnRendererVisibleRgnChanged(SmartRendererVisibleRgnChangedEventArgs e)
	{
		base.OnRendererVisibleRgnChanged(e);
		fNeedAdjustViewToSelection = true;
		if (e.WidthChanged) Update();
	}
	
	protected override void ContributeMenuCmd(ArrayList cmds)
	{
		base.ContributeMenuCmd(cmds);
		// The menu offers exactly one of Search or End search, depending on whether the box is
		// showing.
		if (fSearchBox == null || !fSearchBox.Visible)
			cmds.Add(fCmdSearch);
		else
			cmds.Add(fCmdEndSearch);
	}

	public override void CommandFired(SmartCommand command, SmartCommandEventArgs e)
	{
		base.CommandFired(command, e);
		// These commands are handled here only if the base view left them unhandled.
		if (e.Handled) return;

		if (command == fCmdSearch)
		{
			OnSearchFired();
			e.Handled = true;
		}
		else if (command == fCmdEndSearch)
		{
			OnEndSearchFired();
			e.Handled = true;
		}
	}

	protected override void DoUpdate()
	{
		base.DoUpdate();
		fListCtrl.DoUpdate();
		UpdateTitle();
	}

	protected override void CalcRegions(SmartGraphics g)
	{
		base.CalcRegions(g);
		
		if (fSearchBox != null && fSearchBox.Visible)
		{
			UpdateSearchBoxPos();
			// If the list still has the full content height, the box has only just appeared.
			// Shrinking the list could hide the selection, so it is scrolled back into view. For
			// example, 300 of content with a 30-high box leaves the list 270 high.
			bool fullHeight = fListCtrl.Height == ContentRegion.Height;
			fListCtrl.RectangleToRenderer = ContentRegion;
			fListCtrl.Height = ContentRegion.Height - fSearchBox.Height;
			if (fullHeight) fListCtrl.BringViewPortToSelection();
		}
		else
		{
			fListCtrl.RectangleToRenderer = ContentRegion;
		}
		if (fNeedAdjustViewToSelection)  
		{
			fListCtrl.BringViewPortToSelection();
			fNeedAdjustViewToSelection = false;
		}
	}

	protected override void PaintContent(SmartGraphics g, Rectangle clipRect)
	{
		fListCtrl.DoPaint(g, clipRect);
	}

	protected void CheckAllItems()
	{
		fListCtrl.CheckAllItems();
	}
	
	protected void UncheckAllItems()
	{
		fListCtrl.UncheckAllItems();
	}
	
	protected ISmartListEntry EntryAt(int idx)
	{
		return fListCtrl.EntryAt(idx);
	}

	/// <summary>
	/// Return is handled under the list's ItemLock. In multi-select mode it toggles the selected
	/// item's check; otherwise it counts as an item click. Other keys go to the list control first.
	/// </summary>
	protected override internal void OnKeyDown(object sender, KeyEventArgs e)
	{
		base.OnKeyDown(sender, e);
		if (e.Handled) return;
		try
		{
			if (e.KeyCode == Keys.Return)
			{
				e.Handled = true;
				lock(fListCtrl.ItemLock)
				{
					if (InMultiSelectMode)
					{
						fListCtrl.CheckSelectedItem();
					}
					else
					{
						OnItemClicked();
					}
				}
			}
			else 
			{
				fListCtrl.OnKeyDown(sender, e);
				if (!e.Handled)
				{
					e.Handled = true;
					switch (e.KeyCode)
					{
						case Keys.D0:
							if (fSearchBox == null || !fSearchBox.Visible) ShowSearchBox();
							break;
						
						// With the search box open, Back is left unhandled. With it closed, Back
						// is consumed here.
						case Keys.Back:
							if (fSearchBox != null && fSearchBox.Visible) e.Handled = false;
							break;
					
						default:
							e.Handled = false;
							break;
					}
				}
			}
		}
		catch (Exception ex)
		{
			if (Logger.IsErrorEnabled) Logger.Error("SmartListView OnKeyDown", ex);
		}
	}

	protected override internal void OnKeyUp(object sender, KeyEventArgs e)
	{
		base.OnKeyUp(sender, e);
		if (e.Handled) return;
		fListCtrl.OnKeyUp(sender, e);
	}

	internal void FireItemClickedEvent()
	{
		OnItemClicked();
	}

	protected virtual void OnItemClicked()
	{
	}
	
	protected virtual void OnSelectedEntryChanged(ISmartListEntry selectedEntry)
	{
	}

	protected override internal int WidgetWidth
	{
		get
		{
			// While the menu indicator is visible, widgets get only the footer width the indicator
			// doesn't cover.
			if (Renderer.Menu.IndicatorVisible) return Renderer.Menu.NonOccludedFooterRegion.Width; else return ContentRegion.Width;			
		}
	}
	
	/// <summary>
	/// The soft input panel is allowed only while the search box is showing.
	/// </summary>
	protected override internal bool AllowSIP
	{
		get
		{
			return (fSearchBox != null) && fSearchBox.Visible;
		}
	}
	
	protected override internal void OnHidden()
	{
		base.OnHidden();
		// Leaving the view closes the search and drops its filter, so the list comes back
		// unfiltered.
		HideSearchBox();
	}
	
	private void OnSearchFired()
	{
		ShowSearchBox();
	}
	
	private void OnEndSearchFired()
	{
		HideSearchBox();
	}

	/// <summary>
	/// After the menu closes, focus goes back to an open search box. PostOverlayHidden does the
	/// same after an overlay closes.
	/// </summary>
	private void PostMenuHidden(object sender, SmartEventArgs e)
	{
		if (fSearchBox != null && fSearchBox.Visible)
			fSearchBox.Focus();
	}

	private void PostOverlayHidden(object sender, SmartEventArgs e)
	{
		if (fSearchBox != null && fSearchBox.Visible)
			fSearchBox.Focus();
	}

	/// <summary>
	/// The subscriptions made here are undone in HideSearchBox. The box is positioned before it is
	/// added, and its filter goes straight to the list control without refiltering. Setting
	/// RegionUpdated to false makes CalcRegions shorten the list, and UpdateMenu swaps Search for
	/// End search.
	/// </summary>
	private void ShowSearchBox()
	{
		if (fPostMenuHiddenHandler == null) fPostMenuHiddenHandler = new SmartEventHandler(PostMenuHidden);
		Renderer.Menu.PostMenuHidden += fPostMenuHiddenHandler;
		Renderer.Menu.IndicatorShown += fMenuIndShown;
		Renderer.Menu.IndicatorHidden += fMenuIndHidden;

		if (fPostOverlayHiddenHandler == null) fPostOverlayHiddenHandler = new SmartEventHandler(PostOverlayHidden);
		Renderer.PostOverlayHidden += fPostOverlayHiddenHandler;
			
		if (fSearchBox == null)
		{
			fSearchBox = new SearchBoxWidget(this);
		}
		fSearchBox.Visible = true;

		UpdateSearchBoxPos();
		
		Renderer.AddWidget(fSearchBox);
		fListCtrl.AddContentFilter(fSearchBox.ContentFilter);
		fSearchBox.Refresh();
		fSearchBox.Focus();
		RegionUpdated = false;
		UpdateMenu();
	}
	
	private void UpdateSearchBoxPos()
	{
		if (fSearchBox != null && fSearchBox.Visible)
		{
			if (!Renderer.Menu.IndicatorVisible)
			{
				fSearchBox.X = ContentRegion.X;
				fSearchBox.Width = ContentRegion.Width;				
			}
			else
			{
				fSearchBox.X = Renderer.Menu.NonOccludedFooterRegion.X;
				fSearchBox.Width = Renderer.Menu.NonOccludedFooterRegion.Width;
			}
			// The box sits on the bottom edge of the content region. For example, content at Y 40
			// with height 200 and a 30-high box puts the box at Y 210.
			fSearchBox.Y = ContentRegion.Y + ContentRegion.Height - fSearchBox.Height;	
		}
	}

	/// <summary>
	/// Does nothing unless the box is showing. Clearing the text before removing the filter means a
	/// later show starts empty. RemoveContentFilter refilters the list and updates the title count,
	/// and focus returns to the renderer.
	/// </summary>
	private void HideSearchBox()
	{
		if (fSearchBox != null && fSearchBox.Visible)
		{
			if (fPostMenuHiddenHandler != null) Renderer.Menu.PostMenuHidden -= fPostMenuHiddenHandler;
			Renderer.Menu.IndicatorShown -= fMenuIndShown;
			Renderer.Menu.IndicatorHidden -= fMenuIndHidden;
			if (fPostOverlayHiddenHandler != null) Renderer.PostOverlayHidden -= fPostOverlayHiddenHandler;
			
			fSearchBox.Visible = false;
			Renderer.RemoveWidget(fSearchBox);
			fSearchBox.ClearSearchText();
			RemoveContentFilter(fSearchBox.ContentFilter);
			Renderer.Focus();
			Invalidate();
			RegionUpdated = false;
			UpdateMenu();
		}
	}

	private void OnMenuIndShown(object sender, SmartEventArgs e)
	{
		UpdateSearchBoxPos();
	}

	private void OnMenuIndHidden(object sender, SmartEventArgs e)
	{
		UpdateSearchBoxPos();
	}

	protected override bool ShowHeader
	{
		get
		{
			return true;
		}
	}

	protected override Color ShadowColor
	{
		get
		{
			return ColorScheme.LightShadow;
		}
	}
	
	protected override Color HeaderBackColor
	{
		get
		{
			return ColorScheme.ListViewHeaderBack;
		}
	}

	protected override Color HeaderForeColor
	{
		get
		{
			return ColorScheme.ListViewHeaderFore;
		}
	}

	protected override Color FooterBackColor
	{
		get
		{
			return ColorScheme.ListViewFooterBack;
		}
	}

	protected override Color FooterForeColor
	{
		get
		{
			return ColorScheme.ListViewFooterFore;
		}
	}
	
	protected override internal void OnMouseDown(object sender, MouseEventArgs e)
	{
		base.OnMouseDown(sender, e);
		// Event coordinates are relative to the view, so the view's X and Y are added before
		// testing ContentRegion. Clicks on the header or footer therefore never reach the list.
		int x = e.X + X;
		int y = e.Y + Y;		
		if (ContentRegion.Contains(x, y))
		{
			fListCtrl.OnMouseDown(sender, e);
		}
	}

	protected override internal void OnMouseMove(object sender, MouseEventArgs e)
	{
		base.OnMouseMove(sender, e);
		int x = e.X + X;
		int y = e.Y + Y;
		if (ContentRegion.Contains(x, y))
		{
			fListCtrl.OnMouseMove(sender, e);
		}
	}

	protected override internal void OnMouseUp(object sender, MouseEventArgs e)
	{
		base.OnMouseUp(sender, e);
		int x = e.X + X;
		int y = e.Y + Y;
		if (ContentRegion.Contains(x, y))
		{
			fListCtrl.OnMouseUp(sender, e);
		}
	}
}
}
