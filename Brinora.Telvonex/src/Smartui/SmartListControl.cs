/*
 * Shows a vertically scrolling list of entries supplied by a content provider, wrapping each entry
 * in a nested item that lays out its text rows, icons, checkbox and additional info and caches its
 * own height. Setting Input, ContentProvider, TextWrap or FixedListItemLines only marks the items
 * stale. The next paint calls DoUpdate, which rebuilds the items from the provider, sorts them,
 * filters them into the visible list, sizes them to the content width, and then resets or keeps
 * the selection. Scrolling is tracked in pixels through a viewport Y offset, which is turned into
 * item indices by walking item heights. Arrow keys move the selection with an accelerating step,
 * while drags and quick swipes move the viewport from background threads that share the drag
 * fields with the mouse handlers.
 */
using System;
using System.Windows.Forms;
using System.Collections;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.CompilerServices;
using System.Threading;

using Brinora.Telvonex.Util;
using Brinora.Telvonex.Resources;

using Brinora.Telvonex.Logging;

namespace Brinora.Telvonex.Smartui
{
	public class SmartListControl : SmartDrawable, ISmartScrollable
	{
		/// <summary>
		/// Serves two purposes: it is the interval after which a held arrow key doubles its scroll
		/// step, and it is the milliseconds-per-second divisor in the swipe speed math.
		/// </summary>
		private const int ACC_SCROLLING_TIMEOUT = 1000; // in milliseconds 
		/// <summary>
		/// Base amount taken off the swipe speed on each inertia frame; the amount taken off grows
		/// by this value every frame.
		/// </summary>
		private const int INERTIA_SMALL = 10; // how quick do dat speed deccelerates into nothing
		/// <summary>
		/// Used as the sleep between inertia frames in ActionAfterRelease.
		/// </summary>
		private const int INERTIA_MID = 20; // how quick do dat speed deccelerates into nothing
		/// <summary>
		/// Used as the idle sleep of the drag thread while no mouse move is waiting to be applied.
		/// </summary>
		private const int INERTIA_LARGE = 50; // how quick do dat speed deccelerates into nothing
		/// <summary>
		/// A press released within this many milliseconds counts as a swipe and starts an inertial
		/// slide.
		/// </summary>
		private const int ACCL_START_THRESHOLD = 600;
		
		private static readonly ILog Logger;
		/// <summary>
		/// Every item draws its text with this font; the bold variant is not used by the code shown
		/// here.
		/// </summary>
		protected internal static readonly Font Font = AbstractImageResources.DEFAULT_CANVAS_FONT;
		protected internal static readonly Font BoldFont = AbstractImageResources.DEFAULT_CANVAS_FONT_BOLD;
		/// <summary>
		/// Height of one text row, used both to size items and to step between rows when painting.
		/// </summary>
		protected static readonly int FontHeight = AbstractImageResources.DEFAULT_CANVAS_FONT_HEIGHT;
		private static readonly DefaultEmptyListPromptProvider DefaultEmptyListPromptProvider = new DefaultEmptyListPromptProvider();
		private static readonly ISmartListContentProvider DEFAULT_CONTENT_PROVIDER = new DefaultListContentProvider();
		
		/// <summary>
		/// Handlers receive a SmartListEventArgs that carries the previously selected entry, not
		/// the newly selected one.
		/// </summary>
		private SmartEventHandler fSelectionChanged;

		public event SmartEventHandler SelectionChanged
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				fSelectionChanged += value;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				fSelectionChanged -= value;
			}
		}

		static SmartListControl()
		{
			Logger = LogManager.GetLogger(typeof(SmartListControl));
		}

		/// <summary>
		/// Orders items by their bound entries' CompareTo; DESC swaps the arguments. SortItems
		/// never builds this comparer for NONE, so the assert branch is reached only if another
		/// order value is passed in.
		/// </summary>
		private class SmartListViewItemComparer : IComparer
		{
			private SmartListSortOrder fOrder;

			internal SmartListViewItemComparer(SmartListSortOrder order)
			{
				this.fOrder = order;
			}

			public int Compare(Object x, Object y)
			{
				SmartListItem item1 = (SmartListItem)x;
				SmartListItem item2 = (SmartListItem)y;

				switch (fOrder)
				{
					case SmartListSortOrder.ASC:
						return item1.BindedEntry.CompareTo(item2.BindedEntry);
					case SmartListSortOrder.DESC:
						return item2.BindedEntry.CompareTo(item1.BindedEntry);
					default:
						Debug.Assert(false);
						return 0;
				}
			}
		}

		/// <summary>
		/// One row of the list bound to one entry. It caches that entry's trimmed or wrapped text
		/// rows and their colors, and fUpdated says whether the cache and height are current.
		/// Changing the width, the entry or the multi-select mode clears fUpdated, so the next read
		/// of Height or the next paint lays the row out again.
		/// </summary>
		private class SmartListItem : SmartDrawable
		{
			private const int BORDER_WIDTH_X = 1;
			private const int BORDER_WIDTH_Y = 1;
			private const int BORDER_MARGIN = 1;
			private const int ADD_MARGIN = 2;
			private const int IMAGE_MARGIN = 2;

			private const int MAX_ADD_INFO_SIZE = 40;

			private String[] fTextLines;
			private Color[] fLineForeColors;

			private ISmartListEntry fBindedEntry;

			private bool fSelected;
			private bool fChecked;
			/// <summary>
			/// False until UpdateTextLines and UpdateHeight have run for the current width, entry
			/// and mode.
			/// </summary>
			private bool fUpdated;

			private bool fInMultiSelectMode;

			private SmartListControl fParent;

			public bool IsCheckable
			{
				get
				{
					return fBindedEntry.IsCheckable;
				}
			}

			public override int Width
			{
				get
				{
					return base.Width;
				}
				set
				{
					if (base.Width == value) return;

					base.Width = value;

					fUpdated = false;
				}
			}

			/// <summary>
			/// Reading Height may lay the row out, so summing heights (UpdateTotalHeight) or
			/// walking them (CalcItemIdxAtCoorY) can trigger text measurement.
			/// </summary>
			public override int Height 
			{ 
				get 
				{ 
					if (!fUpdated)
						Update();
					return base.Height; 
				}
			}

			internal ISmartListEntry BindedEntry 
			{ 
				get 
				{
					return fBindedEntry;
				} 
				set
				{
					fBindedEntry = value;

					// Binding null leaves the layout flag as it is; the constructors have already
					// cleared it.
					if (fBindedEntry == null) 
						return;

					fUpdated = false;
				}
			}

			internal bool Selected 
			{
				get
				{
					return fSelected;
				}
				set
				{
					fSelected = value;
				}
			}

			internal bool Checked
			{
				get
				{
					return fChecked;
				}
				set
				{
					// Entries that are not checkable always read as unchecked, even when
					// CheckAllItems sets them.
					if (IsCheckable)
						fChecked = value;
					else
						fChecked = false;
				}
			}

			internal bool InMultiSelectMode
			{
				get
				{
					return fInMultiSelectMode;
				}
				set
				{
					if (fInMultiSelectMode == value) return;

					// The checkbox column changes the width left for text, so toggling the mode
					// drops the check and forces a new layout.
					fInMultiSelectMode = value;
					
					fChecked = false;

					fUpdated = false;
				}
			}

			internal bool TextWrap
			{
				get
				{
					return fParent.TextWrap;
				}
			}

			/// <summary>
			/// The height of 10 given to the base is a placeholder; UpdateHeight replaces it on the
			/// first read of Height.
			/// </summary>
			internal SmartListItem(SmartListControl parent, ISmartListEntry elem, int x, int y, int width) : base(x, y, width, 10)
			{
				this.fParent = parent;

				this.fSelected = false;
				this.fChecked = false;

				this.fInMultiSelectMode = false;

				this.fUpdated = false;
				BindedEntry = elem;
			}

			internal SmartListItem(SmartListControl parent, ISmartListEntry entry, int width)
				: this(parent, entry, 0, 0, width)
			{
			}

			internal SmartListItem(SmartListControl parent, int width)
				: this(parent, null, 0, 0, width)
			{
			}

			private bool IsImage()
			{
				// An entry with no text lines, no additional info and no cached rows is drawn as a
				// single icon centered in the whole row.
				if (fBindedEntry.NumOfTextLines
					== 0 && AbstractStringResources.IsEmptyString(fBindedEntry.AdditionalInfoText)
					&& (fTextLines == null || fTextLines.Length == 0))
				{
					return true;
				}
				else
				{
					return false;
				}
			}

			protected override internal void DoPaint(SmartGraphics g, Rectangle clipRect)
			{
				// Unbound rows paint nothing.
				if (fBindedEntry == null)
					return;

				if (!fUpdated)
					Update();

				// we need to re-check this, because painting may trigger Update()
				if (!RectangleToRenderer.IntersectsWith(clipRect))
					return;

				int localX = X;
				int localY = Y;
				int localWidth = Width;
				int localHeight = Height;

				if (localWidth <= 0 || localHeight <= 0)
					return;

				Brush brush;
				// The inner box excludes the one-pixel border and the one-pixel margin on each
				// side, so a 100-pixel row has a 96-pixel inner width.
				int innerWidth = localWidth - 2 * BORDER_WIDTH_X - 2 * BORDER_MARGIN;
				int innerHeight = localHeight - 2 * BORDER_WIDTH_Y - 2 * BORDER_MARGIN;

				ImageAttributes mIA = AbstractImageResources.MASK_IMG_ATTR;
				Font font = SmartListControl.Font;

				// lp is the running left offset. It grows as the checkbox and icon columns are
				// placed, so the text starts after them.
				int lp = BORDER_WIDTH_X + BORDER_MARGIN;
				int tp = BORDER_WIDTH_Y + BORDER_MARGIN;

				if (Selected)
				{
					brush = new SolidBrush(ColorScheme.ListViewSelectedItemBack);
				}
				else
				{
					brush = new SolidBrush(BackColor);
				}

				g.FillRectangle(brush, localX, localY, localWidth, localHeight);

				brush.Dispose();

				//draw checkbox
				Image icon = BindedEntry.Icon;

				if (InMultiSelectMode)
				{
					Image checkbox;
					if (Checked)
					{
						checkbox = ImageResources.INSTANCE.Get("ICON_CHECKED");
					}
					else
					{
						checkbox = ImageResources.INSTANCE.Get("ICON_UNCHECKED");
					}

					// The checkbox is drawn only for checkable entries, but lp still advances by
					// its width, so text lines up across checkable and non-checkable rows.
					if (IsCheckable)
					{
						ImageUtils.DrawImage(g, checkbox, localX + lp, localY + tp, innerWidth, innerHeight, mIA, HAlign.LEFT, VAlign.CENTER, false);
					}

					lp += checkbox.Width + ADD_MARGIN;
				}

				if (IsImage())
				{
					if (!AbstractImageResources.IsEmpty(icon) && !AbstractImageResources.IsBlank(icon))
						ImageUtils.DrawImage(g, icon,
							localX + lp, localY + tp, innerWidth, innerHeight, mIA, HAlign.CENTER, VAlign.CENTER, false);
				}
				else
				{
					// draw icon -----------------------------------------
					if (!AbstractImageResources.IsEmpty(icon))
					{
						if (!AbstractImageResources.IsBlank(icon))
							ImageUtils.DrawImage(g, icon,
								localX + lp, localY + tp, innerWidth, innerHeight, mIA, HAlign.LEFT, VAlign.CENTER, false);

						// draw secondary icon -----------------------
						Image secIcon = fBindedEntry.SecondaryIcon;
						if (!AbstractImageResources.IsEmpty(secIcon))
						{
							if (!AbstractImageResources.IsBlank(secIcon))
								ImageUtils.DrawImage(g, secIcon, localX + lp, localY + tp + ((innerHeight - icon.Height) >> 1),
									icon.Width, icon.Height, mIA,
									HAlign.RIGHT, VAlign.BOTTOM, false);
						}

						// A blank icon is not drawn, but it still reserves its column.
						lp += icon.Width + ADD_MARGIN;
					}

					// draw the text ------------------------------------
					if (fTextLines.Length != 0)
					{
						int fontH = SmartListControl.FontHeight;
						int mfontH = 0;
						// Centers the block of rows vertically and then adds 2 for border and
						// margin. For example, an inner height of 40 with 2 rows of 14 gives
						// (40-28)/2+2 = 8.
						int mtp = (innerHeight - fTextLines.Length * (fontH + mfontH)) / 2 + BORDER_WIDTH_X + BORDER_MARGIN;
						for (int j = 0; j < fTextLines.Length; j++)
						{
							// A null row is skipped, but it still takes up its vertical slot.
							if ((Object)fTextLines[j] != null)
							{
								if (Selected)
								{
									StringUtils.DrawString(g, fTextLines[j], font, ColorScheme.ListViewSelectedItemFore,
										localX + lp, localY + mtp);
								}
								else
								{
									StringUtils.DrawString(g, fTextLines[j], font, fLineForeColors[j], 
										localX + lp, localY + mtp);
								}
							}

							mtp += (fontH + mfontH);
						}
					}

					// draw additional info ------------------------------
					if (!AbstractStringResources.IsEmptyString(fBindedEntry.AdditionalInfoText))
					{
						// The additional info is right-aligned at the top across the full row.
						// UpdateTextLines shortened the first row to leave room for it.
						StringUtils.DrawString(g, fBindedEntry.AdditionalInfoText, font, fBindedEntry.AdditionalInfoForeColor,
							localX, localY, localWidth - BORDER_WIDTH_X - BORDER_MARGIN, localHeight, HAlign.RIGHT, VAlign.TOP);
					}
				}

				// draw the border --------------------------------------
				if (Selected)
				{
					Pen pen = new Pen(ColorScheme.ListViewSelectedItemBorder);
					// Drawing width-1 by height-1 keeps the pen's right and bottom edges inside
					// the row rectangle.
					g.DrawRectangle(pen, localX, localY, localWidth - 1, localHeight - 1);
					pen.Dispose();
				}
			}

			private void UpdateHeight()
			{
				// A row with no text still reserves one text row of height.
				int nLines = fTextLines.Length > 0 ? fTextLines.Length : 1;

				// Example: 3 rows of 14 plus a 2-pixel margin gives 44. A 48-pixel icon would
				// raise this to 48.
				int height = FontHeight * nLines + 2 * BORDER_MARGIN;

				Image icon = BindedEntry.Icon;

				if (!AbstractImageResources.IsEmpty(icon) && icon.Height > height)
					height = icon.Height;

				base.Height = height;
			}

			private void UpdateTextLines()
			{
				// Returns at once if the cache is still valid.
				if (fUpdated) return;

				if (fBindedEntry == null)
				{
					fTextLines = new String[0];
					fLineForeColors = new Color[0];

					fUpdated = true;
					return;
				}

				Font font = SmartListControl.Font;
				Image icon = fBindedEntry.Icon;

				// Text width budget: the row width minus border and margin, minus the checkbox
				// column in multi-select mode, minus the icon and its margin. For example, 200
				// leaves 196, and a 32-pixel icon leaves 162.
				int totalWidth = Width - 2 * BORDER_WIDTH_X - 2 * BORDER_MARGIN;

				if (fInMultiSelectMode)
				{
					totalWidth -= ImageResources.INSTANCE.Get("ICON_CHECKED").Width + ADD_MARGIN;
				}
				if (!AbstractImageResources.IsEmpty(icon))
				{
					totalWidth -= icon.Width + IMAGE_MARGIN;
				}
				int width;
				if (!AbstractStringResources.IsEmptyString(fBindedEntry.AdditionalInfoText))
				{
					// Only the first row is shortened further, by the measured width of the
					// additional info plus two spaces. With the 162 above and 40 for the info, the
					// first row gets 122.
					width = totalWidth - StringUtils.MeasureString(fBindedEntry.AdditionalInfoText + new String(' ', ADD_MARGIN), font).Width;
				}
				else
				{
					width = totalWidth;
				}

				if (!TextWrap)
				{
					// Without wrapping, each entry line becomes exactly one row, trimmed to its
					// width budget.
					fTextLines = new String[fBindedEntry.NumOfTextLines];
					fLineForeColors = new Color[fBindedEntry.NumOfTextLines];

					for (int i = 0; i < fTextLines.Length; i++)
					{
						if (i == 0)
						{
							fTextLines[i] = StringUtils.TrimTextToWidth(font, fBindedEntry.LineTextAt(i), width);
						}
						else
						{
							fTextLines[i] = StringUtils.TrimTextToWidth(font, fBindedEntry.LineTextAt(i), totalWidth);
						}

						fLineForeColors[i] = fBindedEntry.LineForeColorAt(i);
					}
				}
				else
				{
					// With wrapping, each entry line is split using FixedListItemLines and padded
					// with empty strings to at least that many rows, so every entry line takes the
					// same number of rows. Each row keeps its source line's color; with 2 fixed
					// lines and 3 entry lines, this gives 6 rows.
					ArrayList tLines = new ArrayList(fBindedEntry.NumOfTextLines * 2);
					ArrayList tfLines = new ArrayList(fBindedEntry.NumOfTextLines * 2);

					for (int i = 0; i < fBindedEntry.NumOfTextLines; i++)
					{
						ArrayList split;
						if (i == 0)
						{
							split = StringUtils.SplitText(font, fBindedEntry.LineTextAt(i), width, fParent.FixedListItemLines);
						}
						else
						{
							split = StringUtils.SplitText(font, fBindedEntry.LineTextAt(i), totalWidth, fParent.FixedListItemLines);
						}

						while (split.Count < fParent.FixedListItemLines)
						{
							split.Add("");
						}

						tLines.AddRange(split);

						for (int j = 0; j < split.Count; j++)
						{
							tfLines.Add(fBindedEntry.LineForeColorAt(i));
						}
					}

					fTextLines = (String[])tLines.ToArray(typeof(String));
					fLineForeColors = (Color[])tfLines.ToArray(typeof(Color));
				}
			}

			private void Update()
			{
				// The text rows must come first, because UpdateHeight sizes the row from their
				// count. The flag is set last, which makes the cache valid for both.
				UpdateTextLines();
				UpdateHeight();
				fUpdated = true;
			}
		}

		/// <summary>
		/// One-shot flag: the next DoUpdate keeps the selection index and then clears the flag.
		/// </summary>
		private bool fPreserveViewPort = false;

		private SmartListView fContainerView;

		private ISmartListContentProvider fContentProvider;

		private bool fInMultiSelectMode;
		private bool fTextWrap;

		// input with which the content provider is called
		private Object fInput;

		// contains all of the items
		protected Object fItemLock = new Object();
		/// <summary>
		/// Items that pass the filters, in display order. Selection indices, viewport walking and
		/// painting all use this list.
		/// </summary>
		private ArrayList fListItems;
		/// <summary>
		/// Every item built from the provider, including those hidden by filters, so filters can be
		/// reapplied without a rebuild.
		/// </summary>
		private ArrayList fAllItems;

		private SmartListSortOrder fSortOrder;

		private int fTopItemIdx;
		/// <summary>
		/// Index into fListItems, clamped by the SelectedItemIdx setter.
		/// </summary>
		private int fSelectedIdx;

		/// <summary>
		/// Number of rows each entry line takes in wrap mode.
		/// </summary>
		private int fFixedListItemLines;

		/// <summary>
		/// False means the next paint rebuilds all items from the provider.
		/// </summary>
		private bool fItemUpdated;

		// -------------- SB

		private Rectangle fInnerContentRegion;

		private SmartScrollBar fScrollBar;

		// the viewport
		private Rectangle fViewPort;
		/// <summary>
		/// Sum of the heights of the visible items, which is the viewport's pixel range.
		/// </summary>
		private int fTotalHeight;

		/// <summary>
		/// If this is null, the empty-list prompt is an empty string.
		/// </summary>
		private ISmartListControlEmptyPromptProvider fEmptyPromptProvider;

		private ArrayList fContentFilters;

		/// <summary>
		/// Shared with the drag and inertia threads. It is true while a press that began on the
		/// content is held; clearing it ends DragContentProc and stops ActionAfterRelease.
		/// </summary>
		private bool fMouseDownOnContent = false;
		/// <summary>
		/// Vertical pixels from the press point to the latest mouse move; it is positive when the
		/// pointer moved down.
		/// </summary>
		private int fMouseShift = 0;

		private int fMousePressedTime = 0;
		private int fMousePressDuration = 0;

		/// <summary>
		/// Number of mouse moves not yet applied. OnMouseMove increments it and the drag thread
		/// decrements it for each frame it applies.
		/// </summary>
		private int fServeCounter = 0;
		/// <summary>
		/// Viewport offset at the press; drag positions are computed from it, not from the current
		/// offset.
		/// </summary>
		private int fViewPortYAtMouseDown = 0;

		/// <summary>
		/// Rows moved per arrow key event; it doubles while keys are held and is reset by OnKeyUp.
		/// </summary>
		private int fScrollStep;
		/// <summary>
		/// -1 means no arrow key is being held.
		/// </summary>
		private int fLastAccScrollTime;

		private int fLastMouseY;

		public SmartListControl(SmartListView listView)
		{
			this.fLastAccScrollTime = -1;
			this.fScrollStep = 1;

			this.fContainerView = listView;

			this.fEmptyPromptProvider = DefaultEmptyListPromptProvider;
			this.fFixedListItemLines = 1;
			this.fAllItems = new ArrayList();
			this.fListItems = new ArrayList();
			this.fContentFilters = new ArrayList(3);

			this.fTextWrap = false;
			this.fSortOrder = SmartListSortOrder.NONE;
			this.fScrollBar = new SmartScrollBar(this);

			// There are no items yet, so this clamps to 0 and raises no event because the previous
			// and new selections are both null.
			SelectedItemIdx = 0;
			InMultiSelectMode = false;
			// Set last; it only marks the items stale, and the actual build happens at the first
			// paint.
			ContentProvider = DEFAULT_CONTENT_PROVIDER;
		}

		public object ItemLock
		{
			get
			{
				return fItemLock;
			}
		}

		public ISmartListContentProvider ContentProvider
		{
			get
			{
				return fContentProvider;
			}
			set
			{
				// The items are rebuilt from the new provider on the next paint.
				fContentProvider = value;
				Update();
			}
		}

		public void AddContentFilter(ISmartListContentFilter filter)
		{
			// A filter takes effect only at the next Filter call or rebuild.
			fContentFilters.Add(filter);
		}

		public void RemoveContentFilter(ISmartListContentFilter filter)
		{
			fContentFilters.Remove(filter);
		}

		public ISmartListControlEmptyPromptProvider EmptyPromptProvider
		{
			set
			{
				fEmptyPromptProvider = value;
			}
		}

		public SmartListSortOrder Order
		{
			get
			{
				return fSortOrder;
			}

			set
			{
				lock (fItemLock)
				{
					// The selected item object is remembered before sorting, and its new index is
					// looked up afterwards, so the same entry stays selected. No repaint is
					// requested here.
					SmartListItem selected = SelectedItem;
					fSortOrder = value;
					SortItems();
					if (selected != null)
						fSelectedIdx = fListItems.IndexOf(selected);
				}
			}
		}

		public Object Input
		{
			get
			{
				return fInput;
			}

			set 
			{
				// Compared by reference: assigning the same object again does not rebuild even if
				// its contents changed, so call Update for that case.
				if (fInput == value) return;

				fInput = value;
				Update();
			}
		}

		public bool TextWrap
		{
			get
			{
				return fTextWrap;
			}
			set
			{
				if (fTextWrap == value) return;

				fTextWrap = value;
				Update();
			}
		}

		public int FixedListItemLines
		{
			get
			{
				return fFixedListItemLines;
			}
			set
			{
				if (fFixedListItemLines == value) return;
				fFixedListItemLines = value;
				Update();
			}
		}

		private String EmptyListPrompt
		{
			get
			{
				if (fEmptyPromptProvider != null)
				{
					return fEmptyPromptProvider.EmptyListPrompt;
				}
				else
				{
					return "";
				}
			}
		}

		public bool IsEmpty
		{
			get
			{
				return NumOfItems == 0;
			}
		}

		public bool InMultiSelectMode
		{
			get
			{
				return fInMultiSelectMode;
			}

			set
			{
				// Propagated to every item, filtered or not, so refiltering shows consistent rows.
				// Each item drops its check when the mode changes.
				if (fInMultiSelectMode == value)
					return;

				fInMultiSelectMode = value;

				lock (fItemLock)
				{
					for (int i = 0; i < fAllItems.Count; i++)
					{
						((SmartListItem)fAllItems[i]).InMultiSelectMode = value;
					}
				}
			}
		}

		public bool PreserveViewPort
		{
			set
			{
				// Applies only to the next rebuild.
				fPreserveViewPort = value;
			}
		}

		// return all list items
		public IList Entries
		{
			// Returns a snapshot of the visible entries in display order; filtered-out entries are
			// not included.
			get
			{
				lock (fItemLock)
				{
					ArrayList all = new ArrayList(fListItems.Count);
					foreach (SmartListItem i in fListItems)
						all.Add(i.BindedEntry);
					return all;
				}
			}
		}

		public ArrayList CheckedEntries
		{
			get
			{
				// Only visible items are examined, so checked items hidden by a filter are not
				// returned.
				lock (fItemLock)
				{
					ArrayList results = new ArrayList(fListItems.Count);
					foreach (SmartListItem i in fListItems)
					{
						if (i.Checked)
							results.Add(i.BindedEntry);
					}

					return results;
				}
			}
		}

		public ISmartListEntry SelectedEntry
		{
			get
			{
				lock (fItemLock)
				{
					return (SelectedItem != null) ? SelectedItem.BindedEntry : null;
				}
			}
		}

		public int NumOfItems
		{
			get
			{
				lock (fItemLock)
				{
					return fListItems.Count;
				}
			}
		}

		public int SelectedItemIdx
		{
			get
			{
				return fSelectedIdx;
			}

			set
			{
				// Clamps the value: past the end selects the last item, and a negative value
				// selects 0. With 5 items, 9 becomes 4 and -3 becomes 0. On an empty list the
				// index is 0 with no selected item. The event fires, with the previous entry, only
				// when the selected item object actually changes.
				lock (fItemLock)
				{
					SmartListItem prevSelection = SelectedItem;

					//must unselect first
					if (SelectedItem != null)
						SelectedItem.Selected = false;

					if (value < NumOfItems)
						fSelectedIdx = value;
					else
						fSelectedIdx = NumOfItems - 1;

					if (fSelectedIdx < 0)
						fSelectedIdx = 0;

					if (SelectedItem != null)
					{
						SelectedItem.Selected = true;
					}

					if (prevSelection != SelectedItem)
					{
						if (prevSelection != null)
							OnSelectedEntryChanged(prevSelection.BindedEntry);
						else
							OnSelectedEntryChanged(null);
					}
				}
			}
		}

		public SmartScrollBar ScrollBar
		{
			get
			{
				return fScrollBar;
			}
		}

		private SmartListItem SelectedItem
		{
			get
			{
				lock (fItemLock)
				{
					// Null when the list is empty or the index is out of range.
					if (fSelectedIdx >= 0 && fSelectedIdx < NumOfItems)
						return (SmartListItem)fListItems[fSelectedIdx];
					return null;
				}
			}
		}

		private Rectangle InnerContentRegion
		{
			get
			{
				return fInnerContentRegion;
			}
		}

		public void BringViewPortToSelection()
		{
			BringViewPortToSelection(Rectangle.Empty);
		}

		private void BringViewPortToSelection(Rectangle rectToInvalidate)
		{
			// Finds the item at the top edge of the viewport and the last item fully above the
			// visible bottom. It scrolls just enough to bring the selection between them; if the
			// selection is already fully visible, it only repaints the given rectangle.
			if (NumOfItems <= 0)
				return;

			// firstly, get the scrolling movement can already make the movement complete
			// if the totalHeight is larger than this list control
			int theItemIdx = 0;
			int theY = fViewPort.Y;
			// With 20-pixel items and a viewport Y of 40, this yields item 2 and theY = -20,
			// meaning item 2 ends 20 pixels below the top edge.
			CalcItemIdxAtCoorY(ref theY, ref theItemIdx);


			int BOTTOM_TOUCH_ITEM = theItemIdx;

			// True when the top item starts exactly at the viewport top and so is fully shown.
			// When the top item is cut off and selected, the code scrolls up to reveal it.
			bool partialFormerHidden = (theY + ItemAt(BOTTOM_TOUCH_ITEM).Height == 0);
			// theY becomes the space left below the end of the top item; with 100 visible pixels,
			// -20 becomes 80.
			theY += FullyVisibleHeight;

			theItemIdx = BOTTOM_TOUCH_ITEM + 1;
			for (; theItemIdx < NumOfItems; theItemIdx++)
			{
				theY -= ItemAt(theItemIdx).Height;
				if (theY < 0)
				{
					break;
				}
			}

			bool partialLatterHidden;
			if (theItemIdx == NumOfItems)
				partialLatterHidden = true;
			else
				partialLatterHidden = (theY >= 0)
					|| (theY + ItemAt(theItemIdx).Height == 0);

			int OTHER_BOTTOM_TOUCH_ITEM;
			if (partialLatterHidden)
				OTHER_BOTTOM_TOUCH_ITEM = theItemIdx - 1;
			else
				OTHER_BOTTOM_TOUCH_ITEM = theItemIdx;

			if (SelectedItemIdx < BOTTOM_TOUCH_ITEM
				|| SelectedItemIdx == BOTTOM_TOUCH_ITEM && !partialFormerHidden)
			{
				// When the selection is the cut-off top item, the count is 0 and the viewport only
				// shifts to align that item.
				ScrollViewPortUp(BOTTOM_TOUCH_ITEM - SelectedItemIdx);
				fContainerView.Invalidate(RectangleToRenderer);
			}
			else if (SelectedItemIdx > OTHER_BOTTOM_TOUCH_ITEM
				|| SelectedItemIdx == OTHER_BOTTOM_TOUCH_ITEM && !partialLatterHidden)
			{
				ScrollViewPortDown(SelectedItemIdx - OTHER_BOTTOM_TOUCH_ITEM);
				fContainerView.Invalidate(RectangleToRenderer);
			}
			else
			{
				if (!rectToInvalidate.IsEmpty)
				{
					fContainerView.Invalidate(rectToInvalidate);
				}
			}
		}

		/// <summary>
		/// Reorders both lists and repaints. Unlike the Order setter, the selection index is left
		/// unchanged.
		/// </summary>
		public void Sort()
		{
			SortItems();
			fContainerView.Invalidate();
		}

		public void Filter()
		{
			// Reapplies the filters to the existing items without asking the provider again, then
			// returns to the top and selects the first item.
			FilterItems();
			UpdateScrollBar();
			fViewPort.Y = 0;
			SelectedItemIdx = 0;
		}

		public void Update()
		{
			// Only marks the items stale; the provider is queried again on the next paint.
			this.fItemUpdated = false;
		}

		// mark the item to be refreshed in the next draw
		public void Release()
		{
			// Empties the visible list at once, so NumOfItems reads 0 until the next paint
			// rebuilds the items.
			this.fListItems.Clear();
			this.fItemUpdated = false;
		}

		public ISmartListEntry EntryAt(int idx)
		{
			lock (fItemLock)
			{
				// Returns null for an index outside the visible list.
				if (idx >= 0 && idx < fListItems.Count)
				{
					return ((SmartListItem)fListItems[idx]).BindedEntry;
				}
				else
				{
					return null;
				}
			}
		}

		public void CheckAllItems()
		{
			lock (fItemLock)
			{
				// Works outside multi-select mode as well. Non-checkable items stay unchecked
				// because of the Checked setter.
				for (int i = 0; i < fListItems.Count; i++)
				{
					((SmartListItem)fListItems[i]).Checked = true;
				}

				fContainerView.Invalidate(RectangleToRenderer);
			}
		}

		public void UncheckAllItems()
		{
			lock (fItemLock)
			{
				for (int i = 0; i < fListItems.Count; i++)
				{
					((SmartListItem)fListItems[i]).Checked = false;
				}
				fContainerView.Invalidate(RectangleToRenderer);
			}
		}

		public void CheckSelectedItem()
		{
			CheckItemAt(SelectedItemIdx);
		}

		public void CheckItemAt(int idx)
		{
			// Toggles only in multi-select mode, then repaints just that row.
			if (InMultiSelectMode)
			{
				if (idx < NumOfItems)
				{
					if (ItemAt(idx).IsCheckable)
						ItemAt(idx).Checked = !ItemAt(idx).Checked;

					fContainerView.Invalidate(ItemAt(idx).RectangleToRenderer);
				}
			}
		}

		protected override internal void DoPaint(SmartGraphics g, Rectangle clipRect)
		{
			PaintInnerContent(g, clipRect);
			// The scrollbar is not painted while the renderer is sliding.
			if (!Renderer.Sliding)
				fScrollBar.DoPaint(g, clipRect);
		}

		protected override void OnResize()
		{
			base.OnResize();
			UpdateScrollBar();
		}

		internal void DoUpdate()
		{
			// Remembers the selection index only when PreserveViewPort was set before this
			// rebuild.
			int preservedIdx = 0;
			if (fPreserveViewPort)
				preservedIdx = SelectedItemIdx;

			fItemUpdated = false;

			// Items are first built at the full control width; UpdateScrollBar then narrows them
			// to the content width if a scrollbar is needed.
			UpdateItems(Width);
			UpdateScrollBar();

			if (fPreserveViewPort)
			{
				// Assigned after the rebuild, so the setter clamps the old index against the new
				// list.
				SelectedItemIdx = preservedIdx;
				fPreserveViewPort = false;
			}
			else
			{
				fViewPort.Y = 0;
				SelectedItemIdx = 0;
			}
		}

		private void PaintInnerContent(SmartGraphics g, Rectangle clipRect)
		{
			int localX = X;
			int localY = Y;
			int localWidth = Width - fScrollBar.Width;
			int localHeight = Height;

			// The rebuild runs before the clip test, so layout is brought up to date even when
			// nothing here is drawn.
			if (!fItemUpdated)
				DoUpdate();

			if (!RectangleToRenderer.IntersectsWith(clipRect))
				return;

			// Clips to the control so that partially visible rows do not spill outside it; the
			// clip is reset at the end.
			g.Clip = new Region(RectangleToRenderer);

			// verify the viewport
			if (fViewPort.Y < 0)
				fViewPort.Y = 0;
			// Clamps the viewport into [0, total - visible]. With a total of 300, 100 visible
			// pixels and Y = 250, Y becomes 200. Content shorter than the visible area is pinned
			// to 0.
			if (fTotalHeight > FullyVisibleHeight)
			{
				if (fViewPort.Y + FullyVisibleHeight > fTotalHeight)
					fViewPort.Y = fTotalHeight - FullyVisibleHeight;
			}
			else
			{
				if (fViewPort.Y != 0)
					fViewPort.Y = 0;
			}

			int theY = fViewPort.Y;

			lock (fItemLock)
			{

				if (NumOfItems == 0)
				{
					StringUtils.DrawString(g, EmptyListPrompt, Font,
						ColorScheme.ListViewEmptyFore, X, Y + 2, Width, Height, HAlign.CENTER, VAlign.CENTER);
				}
				else
				{
					int suggI = theY;
					int j = 0;
					CalcItemIdxAtCoorY(ref suggI, ref j);

					int startIdx = j;

					if (startIdx < NumOfItems)
					{
						Color[] backs = ColorScheme.ListViewItemBacks;

						int accumWidth = 0;
						// Starts drawing above the top edge by the hidden part of the first row.
						// With 20-pixel rows and Y = 50, the first row is item 2, suggI is -10,
						// and drawing starts at -10.
						int accumHeight = -(ItemAt(startIdx).Height + suggI);

						// draw each item
						for (int i = startIdx; i < NumOfItems; i++)
						{
							SmartListItem item = ItemAt(i);

							// calculate the x position for the item
							item.BackColor = backs[(i % backs.Length)];
							item.X = accumWidth + localX;
							item.Y = accumHeight + localY;

							item.DoPaint(g, clipRect);

							accumHeight += item.Height;
							// Stops after the first row that reaches past the bottom of the
							// control.
							if (accumHeight > localHeight)
							{
								break;
							}
						}
					}
				}
			}
			g.ResetClip();
		}

		private void UpdateScrollBar()
		{
			// the scrollbar
			if (fTotalHeight > Height)
			{
				fScrollBar.Visible = true;
				fScrollBar.Height = Height;
				fScrollBar.Location = Location;
				fScrollBar.X = X + Width - fScrollBar.Width;

				fInnerContentRegion = RectangleToRenderer;
				fInnerContentRegion.Width -= fScrollBar.Width;
			}
			else
			{
				fInnerContentRegion = RectangleToRenderer;
				fScrollBar.Visible = false;
			}

			for (int i = 0; i < NumOfItems; i++)
			{
				if (ItemAt(i).Width != fInnerContentRegion.Width)
				{
					// Setting a new width clears the item's layout flag, which matters because
					// wrapped rows can change height with width.
					ItemAt(i).Width = fInnerContentRegion.Width;
				}
			}

			// Recomputed after resizing, because row heights may have changed.
			UpdateTotalHeight();
		}

		private void UpdateTotalHeight()
		{
			lock (fItemLock)
			{
				int totalHeight = 0;
				for (int i = 0; i < fListItems.Count; i++)
				{
					// Reading Height lays out any stale row before adding it.
					totalHeight += ItemAt(i).Height;
				}
				fTotalHeight = totalHeight;
			}
		}

		// update the layout of the widget
		private void UpdateItems(int width)
		{
			// Returns at once if the items are current. Otherwise it discards all items and builds
			// one per provider entry at the given width; a null input or provider leaves the list
			// empty. Sorting happens before filtering so that the filtered list inherits the
			// order.
			if (fItemUpdated)
				return;

			lock (fItemLock)
			{
				fAllItems.Clear();
				fListItems.Clear();
				
				if (fInput != null && fContentProvider != null)
				{
					ISmartListEntry[] entries = fContentProvider.GetEntries(fInput);
					for (int i = 0; i < entries.Length; i++)
					{
						SmartListItem item = new SmartListItem(this, entries[i], width);
						item.InMultiSelectMode = InMultiSelectMode;
						fAllItems.Add(item);
					}
				}

				SortItems();
				FilterItems();
			}

			fItemUpdated = true;
		}		

		private void FilterItems()
		{
			lock (fItemLock)
			{
				fListItems.Clear();
				// An item is kept unless some filter reports it as filtered; the filter loop stops
				// at the first one that does.
				if (fContentFilters.Count == 0)
				{
					for (int i = 0; i < fAllItems.Count; i++)
						fListItems.Add(fAllItems[i]);
				}
				else
				{
					for (int i = 0; i < fAllItems.Count; i++)
					{
						SmartListItem item = (SmartListItem)fAllItems[i];
						bool filtered = false;

						for (int j = 0; j < fContentFilters.Count; j++)
						{
							filtered |= ((ISmartListContentFilter)fContentFilters[j]).IsFiltered(item.BindedEntry);
							if (filtered)
							{
								break;
							}
						}

						if (!filtered)
							fListItems.Add(item);
					}
				}

				// Every Selected flag is cleared, so the caller must reselect through
				// SelectedItemIdx.
				for (int i = 0; i < fListItems.Count; i++)
				{
					((SmartListItem)fListItems[i]).Selected = false;
				}

				UpdateTotalHeight();
			}
		}

		private void SortItems()
		{
			lock (fItemLock)
			{
				try
				{
					// NONE keeps the provider's order. Both lists are sorted so that fListItems
					// keeps the same order as fAllItems without filtering again.
					if (fSortOrder != SmartListSortOrder.NONE)
					{
						fAllItems.Sort(new SmartListViewItemComparer(fSortOrder));
						fListItems.Sort(new SmartListViewItemComparer(fSortOrder));
					}
				}
				catch (Exception)
				{
				}
			}
		}

		//----------------------------------------------------------------
		//       Private Methods
		//----------------------------------------------------------------

		private SmartListItem ItemAt(int idx)
		{
			lock (fItemLock)
			{
				// Returns null for an out-of-range index rather than throwing.
				if (idx >= 0 && idx < fListItems.Count)
				{
					return (SmartListItem)fListItems[idx];
				}
				else
				{
					return null;
				}
			}
		}

		private void OnSelectedEntryChanged(ISmartListEntry prevEntry)
		{
			// Raised from inside the SelectedItemIdx setter while the item lock is held.
			if (fSelectionChanged != null)
				fSelectionChanged(this, new SmartListEventArgs(prevEntry));
		}

		protected override internal void OnHidden()
		{
			// Clearing the flag ends any running drag thread and stops an inertia slide.
			fMouseDownOnContent = false;
			base.OnHidden();
		}

		// ------------------------------------------------------------------
		// ISmartScrollable Interface
		// ------------------------------------------------------------------

		public int UnitsPerScreen
		{
			// The scrollable units are pixels: one screen is the fully visible height, the top
			// unit is the viewport Y, and the count is the total content height.
			get
			{
				return FullyVisibleHeight;
			}
		}

		public int TopUnitIdx
		{
			get
			{
				return fViewPort.Y;
			}
			set
			{
				// Not clamped here; PaintInnerContent clamps it on the next paint.
				fViewPort.Y = value;
				fContainerView.Invalidate();
			}
		}

		public int NumOfUnits
		{
			get
			{
				return fTotalHeight;
			}
		}

		public void ToNextPage()
		{
			if (NumOfItems > 0)
			{
				// Finds the item that crosses the fully visible bottom edge.
				int theY = fViewPort.Y + FullyVisibleHeight;
				int theItemIdx = 0;

				CalcItemIdxAtCoorY(ref theY, ref theItemIdx);
				//if the above function does not return within context 
				//  it will return a index out of range

				bool partiallyHidden;
				if (theItemIdx == NumOfItems)
					partiallyHidden = (theY >= 0);
				else
					partiallyHidden = (theY >= 0) || (theY + ItemAt(theItemIdx).Height == 0);

				int newSelection;
				if (partiallyHidden)
					newSelection = theItemIdx - 1;
				else
					newSelection = theItemIdx;

				if (SelectedItemIdx != newSelection)
				{
					if (!partiallyHidden)
						fViewPort.Y += -theY;
					SelectedItemIdx = newSelection;
					fContainerView.Invalidate();
				}
				else
				{
					if (fViewPort.Y + FullyVisibleHeight < fTotalHeight)
					{
						// If the selection is already on the last visible row, the viewport
						// advances by one screen less that row's height, so the row stays at the
						// top. The call then repeats to select the new last row, and it stops once
						// the end of the content is in view.
						fViewPort.Y += FullyVisibleHeight - ItemAt(newSelection).Height;
						if (fViewPort.Y > fTotalHeight - FullyVisibleHeight)  // avoid exceeding maximum
						{
							fViewPort.Y = fTotalHeight - FullyVisibleHeight;
						}
						ToNextPage();
					}
				}
			}
		}

		public void ToPrevPage()
		{
			if (NumOfItems > 0)
			{
				// Finds the item at the top edge of the viewport.
				int theY = fViewPort.Y;
				int theItemIdx = 0;

				CalcItemIdxAtCoorY(ref theY, ref theItemIdx);

				int newSelection = theItemIdx;

				bool partiallyHidden = (theY + ItemAt(newSelection).Height == 0);
				if (SelectedItemIdx != newSelection)
				{
					if (!partiallyHidden)
						fViewPort.Y -= ItemAt(newSelection).Height + theY;
					SelectedItemIdx = newSelection;
					fContainerView.Invalidate();
				}
				else
				{
					if (fTotalHeight > FullyVisibleHeight && fViewPort.Y > 0)
					{
						// If the selection is already the top row, the viewport moves back one
						// screen less that row's height and the call repeats; it stops once Y
						// reaches 0.
						fViewPort.Y -= FullyVisibleHeight - ItemAt(newSelection).Height;
						if (fViewPort.Y  < 0) // avoid exceeding maximum
							fViewPort.Y = 0;
						ToPrevPage();
					}
				}
			}
		}

		public void ScrollDown(int cUnits)
		{
			Rectangle rect = Rectangle.Empty;
			if (SelectedItem != null)
				rect = SelectedItem.RectangleToRenderer;

			// The setter clamps the new index, so stepping past the end selects the last item.
			SelectedItemIdx += cUnits;

			Rectangle newRect = Rectangle.Empty;
			if (SelectedItem != null)
				newRect = SelectedItem.RectangleToRenderer;

			// The old and new row rectangles are joined so that both repaint when no scroll is
			// needed. For example, (0,40,100,20) and (0,80,100,20) give the span from 40 to 100.
			BringViewPortToSelection(Rectangle.FromLTRB(
				(rect.Left < newRect.Left) ? rect.Left : newRect.Left,
				(rect.Top < newRect.Top) ? rect.Top : newRect.Top,
				(rect.Right > newRect.Right) ? rect.Right : newRect.Right,
				(rect.Bottom > newRect.Bottom) ? rect.Bottom : newRect.Bottom));
		}

		public void ScrollUp(int cUnits)
		{
			Rectangle rect = Rectangle.Empty;
			if (SelectedItem != null)
				rect = SelectedItem.RectangleToRenderer;

			// The setter clamps a negative result to 0.
			SelectedItemIdx -= cUnits;

			Rectangle newRect = Rectangle.Empty;
			if (SelectedItem != null)
				newRect = SelectedItem.RectangleToRenderer;

			BringViewPortToSelection(Rectangle.FromLTRB(
				(rect.Left < newRect.Left) ? rect.Left : newRect.Left,
				(rect.Top < newRect.Top) ? rect.Top : newRect.Top,
				(rect.Right > newRect.Right) ? rect.Right : newRect.Right,
				(rect.Bottom > newRect.Bottom) ? rect.Bottom : newRect.Bottom));
		}

		private int FullyVisibleHeight
		{
			get
			{
				// Only the part of the control above the menu's bottom line counts as visible.
				// With Y = 20, Height = 300 and a bottom line at 280, this is 260.
				if (Y + Height < Renderer.Menu.BottomLine)
					return Height;
				else
					return Renderer.Menu.BottomLine - Y;
			}
		}

		private void ScrollViewPortDown(int cItems)
		{
			if (NumOfItems > 0)
			{
				int theY = fViewPort.Y + FullyVisibleHeight;
				int theItemIdx = 0;

				// Finds the item at the fully visible bottom edge, in the same way as ToNextPage.
				CalcItemIdxAtCoorY(ref theY, ref theItemIdx);
				//if the above function does not return within context 
				//  it will return a index out of range

				bool partiallyHidden;
				if (theItemIdx == NumOfItems)
					partiallyHidden = true;
				else
					partiallyHidden = (theY >= 0)
						|| (theY + ItemAt(theItemIdx).Height == 0);

				int newSelection;
				if (partiallyHidden)
					newSelection = theItemIdx - 1;
				else
					newSelection = theItemIdx;

				{
					int extraShift = 0;
					if (!partiallyHidden)
						extraShift = -theY;

					// try not to involve the selection
					int displacement = 0;
					// Then the heights of up to cItems following items are added, stopping at the
					// end of the list. Any overshoot is clamped at the next paint.
					for (int i = 1; i <= cItems; i++) // this did not include the shift
					{
						if (i + newSelection < NumOfItems)
							displacement += ItemAt(i + newSelection).Height;
						else
							break;
					}

					fViewPort.Y += extraShift + displacement;
				}
			}
		}

		private void ScrollViewPortUp(int cItems)
		{
			if (NumOfItems > 0)
			{
				int theY = fViewPort.Y;
				int theItemIdx = 0;

				CalcItemIdxAtCoorY(ref theY, ref theItemIdx);

				int newSelection = theItemIdx;

				// True when the top item starts exactly at the viewport top.
				bool partiallyHidden = (theY + ItemAt(newSelection).Height == 0);
				{
					int extraShift = 0;
					if (!partiallyHidden)
						extraShift = ItemAt(newSelection).Height + theY;

					// try not to involve the selection
					int displacement = 0;
					for (int i = 1; i <= cItems; i++) // this included the shift
					{
						displacement += ItemAt(newSelection - i).Height;
					}

					fViewPort.Y -= extraShift + displacement;
					if (fViewPort.Y < 0) 
					{
						fViewPort.Y = 0;
					}
				}
			}
		}

		private void CalcItemIdxAtCoorY(ref int itemY, ref int itemIdx)
		{
			// calculate the i -- the item index
			for (itemIdx = 0; itemIdx < NumOfItems; itemIdx++)
			{
				itemY -= ItemAt(itemIdx).Height;
				if (itemY < 0)
					return;
			}
		}

		private void DragContentProc()
		{
			// Runs on its own thread for each content press and exits at once if the content fits.
			// Each pending move sets the viewport to its Y at the press minus the drag shift, so
			// dragging down moves the content down. The value is clamped to [0, total - Height]
			// and repainted only when it changes, with 25 ms between frames.
			if (fTotalHeight > Height)
			{
				while (fMouseDownOnContent)
				{
					if (fServeCounter <= 0)
					{
						Thread.Sleep(INERTIA_LARGE);
						continue;
					}

					int newTopUnitIdx = fViewPortYAtMouseDown - fMouseShift;
					if (newTopUnitIdx < 0)
						newTopUnitIdx = 0;
					else if (newTopUnitIdx > fTotalHeight - Height)
						newTopUnitIdx = fTotalHeight - Height;

					if (fViewPort.Y != newTopUnitIdx)
					{
						fViewPort.Y = newTopUnitIdx;
						fContainerView.Invalidate(RectangleToRenderer);
					}

					fServeCounter--;
					Thread.Sleep(25);
				}
			}
		}

		protected override internal void OnMouseDown(object sender, MouseEventArgs e)
		{
			base.OnMouseDown(sender, e);

			// An empty list ignores presses, including presses on the scrollbar.
			if (NumOfItems == 0)
				return;

			int x = e.X;
			int y = e.Y;
			if (fScrollBar.EffectiveMouseEventRgn.Contains(x, y))
			{
				this.fMouseDownOnContent = false;
				fScrollBar.OnMouseDown(sender, e);
			}
			else if (InnerContentRegion.Contains(x, y))
			{
				// The row under the pointer is selected at the press itself, before any drag.
				SelectItemAt(x, y);

				this.fMouseDownOnContent = true; // used when draging the mouse

				this.fViewPortYAtMouseDown = fViewPort.Y;
				this.fMouseShift = 0;
				fServeCounter = 0;

				this.fMousePressedTime = Environment.TickCount;

				this.fMousePressDuration = 0;

				// A new drag thread is started for every content press; it ends when the flag is
				// cleared.
				Thread th = new Thread(new ThreadStart(DragContentProc));
				th.Start();
			}
			else
				this.fMouseDownOnContent = false;
		}

		protected override internal void OnMouseMove(object sender, MouseEventArgs e)
		{
			base.OnMouseMove(sender, e);

			if (NumOfItems == 0)
				return;

			int x = e.X;
			int y = e.Y;
			if (fScrollBar.EffectiveMouseEventRgn.Contains(x, y))
			{
				this.fMouseDownOnContent = false;
				fScrollBar.OnMouseMove(sender, e);
			}
			else if (InnerContentRegion.Contains(x, y))
			{
				if (fMouseDownOnContent)
				{
					if (fTotalHeight > Height)
					{
						// The shift is measured from the base class's press position, not from the
						// previous move.
						this.fMouseShift = y - MouseDownPos.Y;
						this.fLastMouseY = y;
						fServeCounter++;
					}
				}
			}
			else
			{
				// Moving outside the content area cancels the drag.
				this.fMouseDownOnContent = false;
			}
		}

		protected override internal void OnMouseUp(Object sender, MouseEventArgs e)
		{
			base.OnMouseUp(sender, e);

			if (NumOfItems == 0)
				return;

			int x = e.X;
			int y = e.Y;

			this.fMouseDownOnContent = false;
			if (fScrollBar.EffectiveMouseEventRgn.Contains(x, y))
			{
				fScrollBar.OnMouseUp(sender, e);
			}
			else if (InnerContentRegion.Contains(x, y))
			{
				// A tap without movement toggles the row's check in multi-select mode and
				// otherwise raises the container's item-click event.
				if (!MouseMoved)
				{
					if (InMultiSelectMode)
						CheckItemAt(SelectedItemIdx);
					else
						fContainerView.FireItemClickedEvent();
				}
			}

			this.fMouseDownOnContent = false;

			// The duration is measured from the press on the content; a short press starts the
			// inertia thread below.
			fMousePressDuration = Environment.TickCount - fMousePressedTime;

			// if the press was very short (indicates mouse swipe), slide the lider with some inertia
			if (fMousePressDuration <= ACCL_START_THRESHOLD)
			{
				Thread th = new Thread(new ThreadStart(ActionAfterRelease));
				th.Start();
			}
		}

		private void ActionAfterRelease()
		{
			// The duration guard prevents division by zero in the speed computation.
			if (fTotalHeight > Height && fMousePressDuration > 0)
			{
				int shiftDelta = INERTIA_SMALL;

				// extrapolage a linear slide to not make it look like it is stopping right away
				int speedPerSecond = Math.Abs(fMouseShift * ACC_SCROLLING_TIMEOUT / fMousePressDuration);

				// The slide moves the viewport opposite to the finger, so an upward swipe
				// (negative shift) scrolls further down the list.
				int direction = (fMouseShift > 0 ? -1 : 1);
				long startTime = Environment.TickCount;
				long oldTime = startTime;

				int mult = 1;

				// a new touch stops the slide, so only its drag moves the view
				while (speedPerSecond > 0 && !fMouseDownOnContent && fContainerView.Equals(Renderer.TopCanvas))
				{
					// Each frame moves by the elapsed milliseconds times the speed, divided by
					// 1000.
					int shift = (int)((Environment.TickCount - oldTime) * speedPerSecond * direction / ACC_SCROLLING_TIMEOUT);
					oldTime = Environment.TickCount;
					int newTopUnitIdx = fViewPort.Y + shift;
					if (newTopUnitIdx < 0)
						newTopUnitIdx = 0;
					else if (newTopUnitIdx > fTotalHeight - Height)
						newTopUnitIdx = fTotalHeight - Height;

					fViewPort.Y = newTopUnitIdx;
					fContainerView.Invalidate(RectangleToRenderer);

					// The speed drops by 10, 20, 30 and so on per frame, so 400 px/s stops after 9
					// frames, since 10 + 20 + … + 90 = 450. The loop also ends if the container
					// stops being the renderer's top canvas.
					speedPerSecond -= shiftDelta * mult; // slow the slide down faster and faster
					mult++;
					Thread.Sleep(INERTIA_MID);
				}
			}
		}

		private bool SelectItemAt(int x, int y)
		{
			lock (fItemLock)
			{
				if (NumOfItems == 0)
					return false;

				int itemIdx = -1;
				// Converts the screen y into a content offset: with the control at Y 30, a
				// viewport Y of 50 and a click at 45, the offset is 65, which is item 3 for
				// 20-pixel rows.
				int localY = y - Y + fViewPort.Y;

				CalcItemIdxAtCoorY(ref localY, ref itemIdx);

				// A click below the last row returns NumOfItems and selects nothing.
				if (0 <= itemIdx && itemIdx < NumOfItems)
				{
					Rectangle rect = Rectangle.Empty;
					if (SelectedItem != null)
						rect = SelectedItem.RectangleToRenderer;

					SelectedItemIdx = itemIdx;

					Rectangle newRect = Rectangle.Empty;
					if (SelectedItem != null)
						newRect = SelectedItem.RectangleToRenderer;

					fContainerView.Invalidate(Rectangle.FromLTRB(
						(rect.Left < newRect.Left) ? rect.Left : newRect.Left,
						(rect.Top < newRect.Top) ? rect.Top : newRect.Top,
						(rect.Right > newRect.Right) ? rect.Right : newRect.Right,
						(rect.Bottom > newRect.Bottom) ? rect.Bottom : newRect.Bottom));
					return true;
				}

				return false;
			}
		}

		protected override internal void OnKeyDown(Object sender, KeyEventArgs e)
		{
			base.OnKeyDown(sender, e);

			if (e.Handled)
			{
				return;
			}

			try
			{
				// The first arrow press records the time, and every key-down at least 1000 ms
				// after the last doubling doubles the step. Holding a key therefore moves 1, then
				// 2, then 4 rows per event.
				if (fLastAccScrollTime < 0)
				{
					fLastAccScrollTime = Environment.TickCount;
				}

				if (fLastAccScrollTime > 0)
				{
					if ((Environment.TickCount - fLastAccScrollTime) >= ACC_SCROLLING_TIMEOUT)
					{
						fScrollStep *= 2;
						fLastAccScrollTime = Environment.TickCount;
					}
				}

				e.Handled = true;

				switch (e.KeyCode)
				{
					case Keys.Up:
						ScrollUp(fScrollStep);
						break;
					case Keys.Down:
						ScrollDown(fScrollStep);
						break;
					case Keys.Right:
						ToNextPage();
						break;
					case Keys.Left:
						ToPrevPage();
						break;
					// Other keys are handed back as unhandled.
					default:
						e.Handled = false;
						break;
				}
			}
			catch (Exception ex)
			{
				// Exceptions from scrolling are logged and not rethrown.
				if (Logger.IsErrorEnabled)
					Logger.Error("SmartListControl OnKeyDown", ex);
			}
		}

		protected override internal void OnKeyUp(object sender, KeyEventArgs e)
		{
			base.OnKeyUp(sender, e);

			if (e.Handled) return;
			// Releasing any key not handled by the base resets the step to one row and ends the
			// acceleration.
			fScrollStep = 1;
			fLastAccScrollTime = -1;
		}
	}
}
