/*
 * Runs a menu bar along the bottom of a renderer's visible area, plus a popup list of commands
 * that slides up from the bottom. The indicators are image panels. CalcRegions places them,
 * UpdatePosition applies their bounds, and each paint function hides its own panel when its show
 * rule no longer holds. Commands come from a provider: they are read at once if the list is open,
 * otherwise held until ShowMenuItem. Key events, mouse events forwarded by the renderer and the
 * panels' own mouse handlers all lead to the same show, hide and fire methods. Renderer, canvas
 * and scroll bar events trigger UpdatePosition so the layout follows the screen.
 */
namespace Brinora.Telvonex.Smartui {
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using Brinora.Telvonex.Logging;
using Brinora.Telvonex.Resources;
using Brinora.Telvonex.Smartui.CustContrl;
using Brinora.Telvonex.Util;

  internal sealed class SmartMenu : ISmartMenu {
    private const int SCREEN_MARGIN_X = 0;
    private const int SCREEN_MARGIN_Y = 0;
    /// <summary>
    /// Horizontal gap in pixels that CalcRegions leaves between the keyboard indicator and the back
    /// indicator to its right.
    /// </summary>
    private const int KEYBOARD_BACK_IND_SPACING = 8;
    /// <summary>
    /// Offset in pixels of the list's drop shadow. The shadow is filled first and the background is
    /// painted over it, so the shadow shows only along the right and bottom edges.
    /// </summary>
    private const int SHADOW_SHIFT = 3;
    private const int ITEM_TEXT_BORDER_MARGIN_X = 8;
    private const int BOTTOM_MARGIN = 4;
    private const int ITEM_SELECT_FRAME_MARGIN_X = 3;
    private const int ITEM_SELECT_FRAME_MARGIN_Y = 1;
    private const int ITEM_TEXT_SPACING_Y = 2;
    private const int SEPERATOR_MARGIN_X = 2;
    /// <summary>
    /// Vertical pixels each separator adds. Layout height, hit testing and painting all use this
    /// value, so they must agree on it.
    /// </summary>
    private const int SEPERATOR_REGION_HEIGHT = 3;
    private const int SEPERATOR_Y_OFFSET = 1;

    private const int MENU_HEADER_TEXT_MARGIN_Y = 1;
    /// <summary>
    /// Smallest step in pixels that CalcNextSlidePos moves the slide offset, so the animation ends
    /// after a few frames instead of halving forever.
    /// </summary>
    private const int DEFAULT_MIN_SLIDING_SPEED = 4;

    /// <summary>
    /// Sentinel that DoPopulate compares by reference. A provider marks a divider by placing this
    /// exact instance in its command array; any other command with empty text is drawn as an
    /// ordinary item.
    /// </summary>
    public static readonly SmartCommand SEPERATOR = new SmartCommand("");
    private static readonly ILog Logger = LogManager.GetLogger(typeof(SmartMenu));
    private static readonly Font Font = AbstractImageResources.DEFAULT_MENU_FONT;
    private static readonly Font BoldFont = AbstractImageResources.DEFAULT_MENU_FONT_BOLD;
    private static readonly int FontHeight = AbstractImageResources.DEFAULT_MENU_FONT_HEIGHT;
    /// <summary>
    /// Width reserved for the right-aligned shortcut digit: twice the menu font width, since the
    /// left shift by one doubles it.
    /// </summary>
    private static readonly int SHORTCUT_REGION_WIDTH = AbstractImageResources.DEFAULT_MENU_FONT_WIDTH << 1;
    /// <summary>
    /// Header row and item row heights derived from the font height. For example, a font height of
    /// 12 gives a 14 px header and 16 px items.
    /// </summary>
    private static readonly int MENU_HEADER_HEIGHT = FontHeight + 2;
    private static readonly int MENU_ITEM_HEIGHT = FontHeight + 4;

    private static readonly ISmartColorScheme ColorScheme = SmartDrawable.ColorScheme;

    /// <summary>
    /// Each event's accessors lock this instance while adding or removing a handler. ShowMenuItem
    /// raises PreMenuShown, HideMenuItem raises PostMenuHidden, ShowIndicator raises IndicatorShown
    /// and Hide raises IndicatorHidden.
    /// </summary>
    private SmartEventHandler fPreMenuShown;
    public event SmartEventHandler PreMenuShown {
      add {
        lock(this) {
          fPreMenuShown += value;
        }
      }
      remove {
        lock(this) {
          fPreMenuShown -= value;
        }
      }
    }

    private SmartEventHandler fPostMenuHidden;
    public event SmartEventHandler PostMenuHidden {
      add {
        lock(this) {
          fPostMenuHidden += value;
        }
      }
      remove {
        lock(this) {
          fPostMenuHidden -= value;
        }
      }
    }

    private SmartEventHandler fIndicatorShown;
    public event SmartEventHandler IndicatorShown {
      add {
        lock(this) {
          fIndicatorShown += value;
        }
      }
      remove {
        lock(this) {
          fIndicatorShown -= value;
        }
      }
    }

    private SmartEventHandler fIndicatorHidden;
    public event SmartEventHandler IndicatorHidden {
      add {
        lock(this) {
          fIndicatorHidden += value;
        }
      }
      remove {
        lock(this) {
          fIndicatorHidden -= value;
        }
      }
    }

    /**
     * if set to null, it will not be shown as title
     */
    public string MenuTitle {
      get {
        return fMenuHeader;
      }
      set {
        // A null title is stored as an empty string, so the getter returns "" rather than null.
        // PaintMenuItem still reserves the header row.
        fMenuHeader = (value == null) ? "" : value;
      }
    }

    public bool IndicatorVisible {
      get {
        return fIndicatorVisible;
      }
    }

    public bool MenuItemVisible {
      get {
        return fMenuItemVisible;
      }
    }

    public bool IsBusy {
      get {
        // && binds tighter than ||. The menu is therefore busy while a slide is in progress, or,
        // on WM5 or later only, whenever the list is open.
        return Sliding || Brinora.Telvonex.Native.EnvironmentEx.IsWM5OrLater && fMenuItemVisible;
      }
    }

    public int BottomLine {
      get {
        // Top edge of the back indicator, which is the y where the bottom bar begins. It only has
        // a value after CalcRegions has run.
        return fRightIndRegion.Y;
      }
    }

    /// <summary>
    /// Width of the widest command text, measured in the bold font that the selected item uses.
    /// CalcRegions uses it to size the list.
    /// </summary>
    private int fMaxItemTextWidth;
    private int fSelectedIdx;

    private int SelectedIdx {
      get {
        return fSelectedIdx;
      }
      // The setter wraps around. With 3 items, Up from 0 gives -1 and becomes 2, and Down from 2
      // gives 3 and becomes 0. With an empty list, setting 0 stays 0. Every set refreshes the list
      // panel.
      set {
        fSelectedIdx = value;
        if (fSelectedIdx >= fMenuCmds.Count)
          fSelectedIdx = 0;
        if (fSelectedIdx < 0)
          fSelectedIdx = fMenuCmds.Count - 1;
        fCtrlMenuItem.Refresh();
      }
    }

    /// <summary>
    /// SmartCommand items in display order. The lock on its SyncRoot guards both this list and
    /// fSeperators.
    /// </summary>
    private ArrayList fMenuCmds;
    /// <summary>
    /// Ascending item indices, each meaning a divider is drawn before the command at that index.
    /// Two separators in a row store the same index twice.
    /// </summary>
    private ArrayList fSeperators;

    /// <summary>
    /// Layout rectangles in renderer coordinates. CalcRegions fills them and UpdatePosition copies
    /// them to the panels' Bounds.
    /// </summary>
    private Rectangle fMenuItemRegion = new Rectangle();
    private Rectangle fMenuIndRegion = new Rectangle();
    private Rectangle fRightIndRegion = new Rectangle();
    private Rectangle fSIPIndRegion = new Rectangle();
    private Rectangle fExitIndRegion = new Rectangle();
    private Rectangle fHomeIndRegion = new Rectangle();
    /// <summary>
    /// Strip of the bottom bar that no indicator covers, recomputed by CalcNonOccludedRegions.
    /// </summary>
    private Rectangle fNonOccludedRegion = new Rectangle();
    private Rectangle fShowHideIndRegion = new Rectangle();

    private PainterPanel fCtrlMenuInd;
    private PainterPanel fCtrlRightInd;
    private PainterPanel fCtrlMenuItem;
    private PainterPanel fCtrlSIPInd;
    private PainterPanel fCtrlExitInd;
    private PainterPanel fCtrlHomeInd;
    private PainterPanel fCtrlShowHideInd;

    /// <summary>
    /// Provider held back by PopulateMenu while the list is closed. ShowMenuItem reads its commands
    /// and then clears the field.
    /// </summary>
    private ISmartMenuCommandProvider fOutStandingProvider;
    private bool fMenuItemVisible;
    private bool fIndicatorVisible;

    private string fMenuHeader;

    private Image fIndMenu;
    private Image fIndBack;
    private Image fIndDown;
    private Image fIndKeyboard;
    private Image fIndExit;
    private Image fIndHome;
    private Image fIndHideInd;
    private Image fIndShowInd;

    private SmartRenderer fRenderer;

    private ISmartScrollBar fCurScrollBar;
    private SmartScrollBarEventHandler fScrollBarVisibilityChangedHandler;

    /// <summary>
    /// The menu, list and back panels are always created and start hidden. The keyboard panel and
    /// the panels' own mouse handlers are created only on PPC. The handler for scroll bar
    /// visibility is kept in a field so that OnCanvasChanged can detach the very same delegate
    /// later.
    /// </summary>
    public SmartMenu(SmartRenderer renderer) {

      fRenderer = renderer;

      fMenuCmds = new ArrayList(10);
      fSeperators = new ArrayList(4);

      fMaxItemTextWidth = 0;
      fCtrlMenuInd = new PainterPanel(new PaintFunction(MenuIndPaintFunc));
      fCtrlMenuItem = new PainterPanel(new PaintFunction(MenuItemPaintFunc));
      fCtrlRightInd = new PainterPanel(new PaintFunction(BackIndPaintFunc));

      fCtrlMenuInd.Hide();
      fCtrlMenuItem.Hide();
      fCtrlRightInd.Hide();

      fMenuItemVisible = false;
      fIndicatorVisible = false;

      // Default list header, taken from the string resources.
      fMenuHeader = StringResources.INST.Get("MENU");

      fIndMenu = ImageResources.INSTANCE.Get("IND_MENU");
      fIndBack = ImageResources.INSTANCE.Get("IND_BACK");
      fIndDown = ImageResources.INSTANCE.Get("IND_DOWN");

      // On other platforms the panels get no mouse handlers here. There, OnMouseDown is the route
      // that calls the indicator handlers.
      if (Brinora.Telvonex.Native.EnvironmentEx.IsPPC) {
        fIndKeyboard = ImageResources.INSTANCE.Get("IND_KEYBOARD");
        fCtrlSIPInd = new PainterPanel(new PaintFunction(KeyboardIndPaintFunc));
        fCtrlSIPInd.Hide();
        fCtrlSIPInd.MouseDown += new MouseEventHandler(OnCtrlSIPIndMouseDown);
          fCtrlMenuInd.MouseDown += new MouseEventHandler(OnCtrlMenuIndMouseDown);
          fCtrlRightInd.MouseDown += new MouseEventHandler(OnCtrlBackIndMouseDown);
          fCtrlMenuItem.MouseDown += new MouseEventHandler(OnCtrlMenuItemMouseDown);
          fCtrlMenuItem.MouseMove += new MouseEventHandler(OnCtrlMenuItemMouseMove);
          fCtrlMenuItem.MouseUp += new MouseEventHandler(OnCtrlMenuItemMouseUp);

        // The input panel event is hooked only when the renderer has one, so the keyboard
        // indicator can follow it being opened and closed.
        if (renderer.InputPanel != null)
          renderer.InputPanel.EnabledChanged += new EventHandler(OnInputPanelEnabledChanged);
      }

      // Any change of visible region or top canvas leads to UpdatePosition, keeping the indicators
      // pinned to the current bottom edge.
      renderer.VisibleRgnChanged += new SmartEventHandler(OnRendererVisibleRgnChanged);
      renderer.CanvasChanged += new SmartEventHandler(OnCanvasChanged);
      fScrollBarVisibilityChangedHandler = new SmartScrollBarEventHandler(OnScrollbarVisibilityChanged);
    }

    public Rectangle NonOccludedFooterRegion {
      get {
        return fNonOccludedRegion;
      }
    }

    /// <summary>
    /// Starts as true so that a mouse up with no matching mouse down on the list never fires a
    /// command.
    /// </summary>
    private bool fMouseMoved = true;
    private Point fPosMouseDown = new Point();

    /// <summary>
    /// Mouse-down entry point used by the renderer. It returns true only when the point hits a
    /// visible indicator and the matching handler ran. Clicks on the list are not found by PanelAt,
    /// so they return false here.
    /// </summary>
    public bool OnMouseDown(object sender, MouseEventArgs e) {
      PainterPanel c = PanelAt(e.X, e.Y);
        if (c == null) return false;

        if (c == fCtrlMenuInd) {
          OnCtrlMenuIndMouseDown(sender, e);
          return true;
        } else if (c == fCtrlSIPInd) {
          OnCtrlSIPIndMouseDown(sender, e);
          return true;
        } else if (c == fCtrlRightInd) {
          OnCtrlBackIndMouseDown(sender, e);
          return true;
        } else if (c == fCtrlExitInd) {
          OnCtrlExitIndMouseDown(sender, e);
          return true;
        } else if (c == fCtrlHomeInd) {
          OnCtrlHomeIndMouseDown(sender, e);
          return true;
        } else if (c == fCtrlShowHideInd) {
          OnCtrlShowHideIndMouseDown(sender, e);
          return true;
        } else return false;
    }

    /// <summary>
    /// Performs no action. It reports whether the point lies on an indicator so the caller can
    /// consume the event.
    /// </summary>
    public bool OnMouseUp(object sender, MouseEventArgs e) {
      return (PanelAt(e.X, e.Y) != null);
    }

    public bool OnMouseMove(object sender, MouseEventArgs e) {
      return (PanelAt(e.X, e.Y) != null);
    }

    /// <summary>
    /// Hit testing uses enlarged targets. Inflate(w, h) grows the rectangle by w on each side and h
    /// above and below, giving three times the size. The menu indicator's X is then reset to its
    /// left edge, so its target extends 2w to the right. The right-hand indicators are re-anchored
    /// at their right edge and extend 2w to the left. The checks run in a fixed order, so where
    /// targets overlap the earlier panel wins.
    /// </summary>
    private PainterPanel PanelAt(int x, int y) {
      Rectangle r;
      if (fCtrlMenuInd.Visible) {
        r = fMenuIndRegion;
          // Example: a 20x20 indicator at (0,300) inflates to (-20,280,60,60); resetting X gives
          // (0,280,60,60), covering x 0..59 and y 280..339.
          r.Inflate(r.Width, r.Height);
          r.X = fMenuIndRegion.X;
          if (r.Contains(x, y)) return fCtrlMenuInd;
      }
      if (fCtrlRightInd.Visible) {
        r = fRightIndRegion;
          r.Inflate(r.Width, r.Height);
          // Right is the original right edge and r.Width is now 3w, so the new X is the old X
          // minus 2w and the right edge stays put.
          r.X = fRightIndRegion.Right - r.Width;
          if (r.Contains(x, y)) return fCtrlRightInd;
      }
      if (fCtrlSIPInd != null && fCtrlSIPInd.Visible) {
        r = fSIPIndRegion;
          r.Inflate(r.Width, r.Height);
          r.X = fSIPIndRegion.Right - r.Width;
          if (r.Contains(x, y)) return fCtrlSIPInd;
      }
      if (fCtrlExitInd != null && fCtrlExitInd.Visible) {
        // Exit, home and show/hide targets stay centred, growing by their own size on every side.
        r = fExitIndRegion;
          r.Inflate(r.Width, r.Height);
          if (r.Contains(x, y)) return fCtrlExitInd;
      }
      if (fCtrlHomeInd != null && fCtrlHomeInd.Visible) {
        r = fHomeIndRegion;
          r.Inflate(r.Width, r.Height);
          if (r.Contains(x, y)) return fCtrlHomeInd;
      }
      if (fCtrlShowHideInd != null && fCtrlShowHideInd.Visible) {
        r = fShowHideIndRegion;
          r.Inflate(r.Width, r.Height);
          if (r.Contains(x, y)) return fCtrlShowHideInd;
      }
      return null;
    }

    /// <summary>
    /// Controls for the host to add. The keyboard panel is included only on PPC, where it exists,
    /// and the list panel is always last.
    /// </summary>
    public Control[] GetMenuCtrls() {
      if (!Brinora.Telvonex.Native.EnvironmentEx.IsPPC) {
        return new Control[] {fCtrlMenuInd, fCtrlRightInd, fCtrlMenuItem};
      } else {
        return new Control[] {fCtrlMenuInd, fCtrlRightInd, fCtrlSIPInd, fCtrlMenuItem};
      }
    }

    /// <summary>
    /// Recomputes all regions, then assigns Bounds only where they differ from the current ones.
    /// Optional panels are skipped while they are null.
    /// </summary>
    public void UpdatePosition() {
      CalcRegions(GraphicsUtils.GRAPHICS);
      if (!fCtrlMenuInd.Bounds.Equals(fMenuIndRegion))
        fCtrlMenuInd.Bounds = fMenuIndRegion;
      if (!fCtrlRightInd.Bounds.Equals(fRightIndRegion))
        fCtrlRightInd.Bounds = fRightIndRegion;
      if (!fCtrlMenuItem.Bounds.Equals(fMenuItemRegion))
        fCtrlMenuItem.Bounds = fMenuItemRegion;
      if (fCtrlSIPInd != null) {
        if (!fCtrlSIPInd.Bounds.Equals(fSIPIndRegion))
          fCtrlSIPInd.Bounds = fSIPIndRegion;
      }
      if (fCtrlExitInd != null) {
        if (!fCtrlExitInd.Bounds.Equals(fExitIndRegion))
          fCtrlExitInd.Bounds = fExitIndRegion;
      }
      if (fCtrlHomeInd != null) {
        if (!fCtrlHomeInd.Bounds.Equals(fHomeIndRegion))
          fCtrlHomeInd.Bounds = fHomeIndRegion;
      }
      if (fCtrlShowHideInd != null) {
        if (!fCtrlShowHideInd.Bounds.Equals(fShowHideIndRegion))
          fCtrlShowHideInd.Bounds = fShowHideIndRegion;
      }
    }

    public void ShowIndicator() {
      // A zero height means the regions are still the empty rectangles set at construction, so the
      // layout is computed before anything is shown.
      if (fMenuIndRegion.Height == 0) {
        UpdatePosition();
      }
      fIndicatorVisible = true;
      fCtrlMenuInd.Show();
      if (fCtrlExitInd != null)
        fCtrlExitInd.Show();
      if (fCtrlShowHideInd != null)
        fCtrlShowHideInd.Show();
      // Whether the back, home and keyboard indicators appear depends on the renderer and canvas
      // state, so ShowOtherIndIfNeeded decides that.
      ShowOtherIndIfNeeded();
      if (fCtrlShowHideInd != null)
        fCtrlShowHideInd.Invalidate();
      if (fIndicatorShown != null)
        fIndicatorShown(this, SmartEventArgs.Empty);
    }

    /// <summary>
    /// Hides the whole bar and the list at once and cancels any slide in progress. It raises
    /// IndicatorHidden only; PostMenuHidden is not raised here.
    /// </summary>
    public void Hide() {
      fSlideDir = Direction.NONE;
      fSlidingY = 0;
      fSlidingX = 0;
      fCtrlMenuInd.Hide();
      fCtrlMenuItem.Hide();
      fCtrlRightInd.Hide();
      if (fCtrlSIPInd != null)
        fCtrlSIPInd.Hide();
      if (fCtrlExitInd != null)
        fCtrlExitInd.Hide();
      if (fCtrlHomeInd != null)
        fCtrlHomeInd.Hide();
      fIndicatorVisible = false;
      fMenuItemVisible = false;
      if (fCtrlShowHideInd != null)
        fCtrlShowHideInd.Invalidate();
      if (fIndicatorHidden != null)
        fIndicatorHidden(this, SmartEventArgs.Empty);
    }

    /// <summary>
    /// A held-back provider is read first. DoPopulate runs UpdatePosition, so the list height
    /// already counts the new items when SlideDir = IN copies it as the starting offset. If there
    /// are no commands, the list stays hidden and its flag stays false. The back indicator is still
    /// refreshed and the renderer takes focus either way.
    /// </summary>
    public void ShowMenuItem() {
      if (fOutStandingProvider != null) {
        DoPopulate(fOutStandingProvider);
        fOutStandingProvider = null;
      }

        // Opening the list always starts with the first item selected.
        SelectedIdx = 0;
        if (fMenuCmds.Count > 0) {
          SlideDir = Direction.IN;
          fMenuItemVisible = true;
          // PreMenuShown is raised before the panel is shown and before the first slide frame is
          // painted.
          if (fPreMenuShown != null)
            fPreMenuShown(this, SmartEventArgs.Empty);
          fCtrlMenuItem.Show();
          fCtrlMenuInd.Refresh();
        }
        ShowOtherIndIfNeeded();
        fCtrlRightInd.Refresh();
        fRenderer.Focus();
      }

      /// <summary>
      /// Closes the list without animation by clearing the slide state first. Then it refreshes the
      /// menu and back indicators, because the back indicator switches from the down image to the
      /// back image or hides.
      /// </summary>
      public void HideMenuItem() {
        fSlideDir = Direction.NONE;
        fSlidingY = 0;
        fSlidingX = 0;
        fCtrlMenuItem.Hide();
        fMenuItemVisible = false;
        fCtrlMenuInd.Refresh();
        ShowOtherIndIfNeeded();
        fCtrlRightInd.Refresh();
        if (fPostMenuHidden != null)
          fPostMenuHidden(this, SmartEventArgs.Empty);
      }

      /// <summary>
      /// Clears both lists under the list lock and resets the measured width. The list region is
      /// not recalculated until the next UpdatePosition.
      /// </summary>
      public void ClearMenu() {
        lock(fMenuCmds.SyncRoot) {
          fMenuCmds.Clear();
          fSeperators.Clear();
        }
        fMaxItemTextWidth = 0;
      }

      /// <summary>
      /// The old commands are dropped in both cases. While the list is closed, only the latest
      /// provider is kept; its MenuCmds are read when the list next opens, so two calls before
      /// opening leave only the second provider's commands.
      /// </summary>
      public void PopulateMenu(ISmartMenuCommandProvider provider) {
        ClearMenu();
        if (MenuItemVisible) {
          DoPopulate(provider);
          fOutStandingProvider = null;
        } else {
          fOutStandingProvider = provider;
        }
        ShowOtherIndIfNeeded();
      }

      /* Key handling */
      public void OnKeyUp(object sender, KeyEventArgs e) {
        // F1 toggles the list on key up; OnKeyDown marks F1 as handled, so each press toggles
        // once. F2 only closes the list.
        if (e.KeyCode == Keys.F1) {
          if (!MenuItemVisible)
            ShowMenuItem();
          else
            HideMenuItem();
          e.Handled = true;
        } else if (e.KeyCode == Keys.F2 && MenuItemVisible) {
          HideMenuItem();
          e.Handled = true;
        }
      }

      /// <summary>
      /// F8 toggles the whole bar. While the list is open, Up and Down move the wrapping selection,
      /// Enter fires the selected item, and the digit keys fire items directly. Any exception
      /// thrown while handling, including one from a fired command, is logged and not passed on.
      /// </summary>
      public void OnKeyDown(object sender, KeyEventArgs e) {
        try {
          if (e.KeyCode == Keys.F8) {
            if (IndicatorVisible)
              Hide();
            else
              ShowIndicator();
            e.Handled = true;
          } else {
            if (e.KeyCode == Keys.F1) {
              e.Handled = true;
            } else if (e.KeyCode == Keys.F2 && MenuItemVisible) {
              e.Handled = true;
            } else if (MenuItemVisible) {
              switch (e.KeyCode) {
                case Keys.Up:
                  SelectedIdx = SelectedIdx - 1;
                  e.Handled = true;
                  break;
                case Keys.Down:
                  SelectedIdx = SelectedIdx + 1;
                  e.Handled = true;
                  break;
                case Keys.Enter:
                  FireCommand();
                  e.Handled = true;
                  break;
                // D1 to D9 fire items 0 to 8 and D0 fires item 9. This matches the (index + 1) %
                // 10 labels that PaintMenuItem draws. Items past the tenth have no digit key, and
                // a digit beyond the count does nothing but is still consumed.
                case Keys.D1:
                  if (fMenuCmds.Count > 0)
                    FireCommand(0);
                  e.Handled = true;
                  break;
                case Keys.D2:
                  if (fMenuCmds.Count > 1)
                    FireCommand(1);
                  e.Handled = true;
                  break;
                case Keys.D3:
                  if (fMenuCmds.Count > 2)
                    FireCommand(2);
                  e.Handled = true;
                  break;
                case Keys.D4:
                  if (fMenuCmds.Count > 3)
                    FireCommand(3);
                  e.Handled = true;
                  break;
                case Keys.D5:
                  if (fMenuCmds.Count > 4)
                    FireCommand(4);
                  e.Handled = true;
                  break;
                case Keys.D6:
                  if (fMenuCmds.Count > 5)
                    FireCommand(5);
                  e.Handled = true;
                  break;
                case Keys.D7:
                  if (fMenuCmds.Count > 6)
                    FireCommand(6);
                  e.Handled = true;
                  break;
                case Keys.D8:
                  if (fMenuCmds.Count > 7)
                    FireCommand(7);
                  e.Handled = true;
                  break;
                case Keys.D9:
                  if (fMenuCmds.Count > 8)
                    FireCommand(8);
                  e.Handled = true;
                  break;
                case Keys.D0:
                  if (fMenuCmds.Count > 9)
                    FireCommand(9);
                  e.Handled = true;
                  break;
              }
            }
          }

          // While the list is open, every key down is consumed, so keys do not reach the canvas
          // underneath.
          if (e.Handled == false)
            e.Handled = MenuItemVisible;
        } catch (Exception e2) {
          if (Logger.IsErrorEnabled)
            Logger.Error("SmartMenu OnKeyDown", e2);
        }
      }

      /// <summary>
      /// Fires only when the release is inside the list, lands on an item, and the pointer never
      /// moved more than the threshold since mouse down. fMouseMoved stays true once set until the
      /// next mouse down. So dragging to highlight an item and then releasing selects it without
      /// firing it.
      /// </summary>
      private void OnCtrlMenuItemMouseUp(object sender, MouseEventArgs e) {
        fRenderer.OnUserInput();
          if (Math.Abs(fPosMouseDown.X - e.X) > SmartConstants.MOUSE_MOVED_THRESHHOLD
            || Math.Abs(fPosMouseDown.Y - e.Y) > SmartConstants.MOUSE_MOVED_THRESHHOLD) {
            fMouseMoved = true;
          }
          if (fCtrlMenuItem.ClientRectangle.Contains(e.X, e.Y)
            && SelectMenuItemAt(e.X, e.Y)
            && !fMouseMoved)
            FireCommand();
      }

      /// <summary>
      /// Dragging moves the highlight to whichever item is under the pointer.
      /// </summary>
      private void OnCtrlMenuItemMouseMove(object sender, MouseEventArgs e) {
        fRenderer.OnUserInput();
          if (Math.Abs(fPosMouseDown.X - e.X) > SmartConstants.MOUSE_MOVED_THRESHHOLD
            || Math.Abs(fPosMouseDown.Y - e.Y) > SmartConstants.MOUSE_MOVED_THRESHHOLD) {
            fMouseMoved = true;
          }
          SelectMenuItemAt(e.X, e.Y);
      }

      /// <summary>
      /// Resets drag tracking and records the start point that the move and up handlers measure the
      /// threshold from.
      /// </summary>
      private void OnCtrlMenuItemMouseDown(object sender, MouseEventArgs e) {
        fRenderer.OnUserInput();
          fMouseMoved = false;
          fPosMouseDown = new Point(e.X, e.Y);
          SelectMenuItemAt(e.X, e.Y);
      }

      /// <summary>
      /// Turns a panel-relative point into an item index by walking down the rows. The subtracted
      /// header height plus 3 matches the header line and gap that PaintMenuItem draws. Returns
      /// true and selects the item when the remaining y falls within one item row.
      /// </summary>
      private bool SelectMenuItemAt(int x, int y) {
        bool rtn = false;
        if (fCtrlMenuItem.ClientRectangle.Contains(x, y)) {
          y -= (MENU_HEADER_HEIGHT + 3);
          // check which position the "menuCmds" belong to
          IEnumerator seperatorIter = fSeperators.GetEnumerator();
          int currSeperator;
          if (seperatorIter.MoveNext()) {
            currSeperator = (int)seperatorIter.Current;
          } else {
            currSeperator = -1;
          }
          int cmdIdx;
          // Example with a 14 px header, 16 px items and no separators: y = 50 becomes 33, then 17
          // after item 0 and 1 after item 1. The loop stops with cmdIdx 2. A point in the header
          // gives a negative y, so the loop does not run and item 0 is selected.
          for (cmdIdx = 0;
            cmdIdx < fMenuCmds.Count && y > MENU_ITEM_HEIGHT;
            cmdIdx++) {
            if (cmdIdx == currSeperator) {
              y -= SEPERATOR_REGION_HEIGHT;
              if (seperatorIter.MoveNext()) {
                currSeperator = (int)seperatorIter.Current;
              } else {
                currSeperator = -1;
              }
            }
            y -= MENU_ITEM_HEIGHT;
          }
          if (y < MENU_ITEM_HEIGHT) {
            SelectedIdx = cmdIdx;
            rtn = true;
            fCtrlMenuItem.Invalidate();
          }
        }
        return rtn;
      }

      /// <summary>
      /// Moves the visibility subscription from the old top canvas's scroll bar to the new one, so
      /// only the current bar triggers relayout. The layout is then recomputed, because the back
      /// indicator's X depends on that scroll bar.
      /// </summary>
      private void OnCanvasChanged(object sender, SmartEventArgs args) {
        if (fCurScrollBar != null) {
          fCurScrollBar.VisibilityChanged -= fScrollBarVisibilityChangedHandler;
        }
        SmartCanvas canvas = fRenderer.TopCanvas;
        if (canvas != null) {
          fCurScrollBar = fRenderer.TopCanvas.ScrollBar;
        } else {
          fCurScrollBar = null;
        }
        if (fCurScrollBar != null) {
          fCurScrollBar.VisibilityChanged += fScrollBarVisibilityChangedHandler;
        }
        UpdatePosition();
      }

      /// <summary>
      /// The back indicator moves left or right when the scroll bar appears or disappears.
      /// </summary>
      private void OnScrollbarVisibilityChanged(ISmartScrollBar sender) {
        UpdatePosition();
      }

      private void OnRendererVisibleRgnChanged(object sender, SmartEventArgs e) {
        UpdatePosition();
      }

      /// <summary>
      /// The keyboard indicator acts as a button to open the input panel, so it shows only while
      /// the bar is visible, the canvas allows it and the input panel is not enabled.
      /// fNonOccludedRegion is not recalculated here.
      /// </summary>
      private void OnInputPanelEnabledChanged(object sender, System.EventArgs e) {
        if (fCtrlSIPInd != null && IndicatorVisible) {
          SmartCanvas canvas = fRenderer.TopCanvas;
          if (canvas != null && canvas.AllowSIP && !fRenderer.InputPanel.Enabled)
            fCtrlSIPInd.Show();
          else
            fCtrlSIPInd.Hide();
        }
      }

      private void OnCtrlShowHideIndMouseDown(object sender, MouseEventArgs e) {
        if (fIndicatorVisible)
          Hide();
        else
          ShowIndicator();
      }

      private void OnCtrlHomeIndMouseDown(object sender, MouseEventArgs e) {
        fRenderer.OnUserInput();
        fRenderer.SwitchToHome();
      }

      private void OnCtrlSIPIndMouseDown(object sender, MouseEventArgs e) {
        fRenderer.OnUserInput();
        // Toggles the input panel; this handler runs only when the keyboard panel exists, which
        // happens only where InputPanel was present.
        if (!fRenderer.InputPanel.Enabled)
          fRenderer.InputPanel.Show();
        else
          fRenderer.InputPanel.Hide();
      }

      /// <summary>
      /// The right indicator has two roles: while the list is open it closes the list, otherwise it
      /// asks the top canvas to switch back.
      /// </summary>
      private void OnCtrlBackIndMouseDown(object sender, MouseEventArgs e) {
        fRenderer.OnUserInput();
        if (fMenuItemVisible)
          HideMenuItem();
        else {
          if (fRenderer.TopCanvas != null)
            fRenderer.TopCanvas.SwitchBack();
        }
      }

      private void OnCtrlMenuIndMouseDown(object sender, MouseEventArgs e) {
        fRenderer.OnUserInput();
        if (!MenuItemVisible)
          ShowMenuItem();
        else
          HideMenuItem();
      }

      private void OnCtrlExitIndMouseDown(object sender, MouseEventArgs e) {
        // Closes the input panel before hiding the renderer's top-level control, which is cast to
        // a Form.
        fRenderer.InputPanel.Hide();
        ((Form)fRenderer.TopLevelControl).Hide();
      }

      /// <summary>
      /// The back indicator shows when the bar is visible and either the list is open, since it
      /// then closes the list, or the renderer can switch back. The home and keyboard rules match
      /// their paint functions. The free strip is recomputed last, because it depends on which
      /// indicators are visible.
      /// </summary>
      private void ShowOtherIndIfNeeded() {
        if ((fRenderer.CanSwitchBack || MenuItemVisible) && IndicatorVisible)
          fCtrlRightInd.Show();
        else
          fCtrlRightInd.Hide();
        if (fCtrlHomeInd != null) {
            if (IndicatorVisible && fRenderer.CanSwitchBack)
              fCtrlHomeInd.Show();
            else
              fCtrlHomeInd.Hide();
          }
        if (fCtrlSIPInd != null) {
            SmartCanvas canvas = fRenderer.TopCanvas;
            if (IndicatorVisible && canvas != null && canvas.AllowSIP && !fRenderer.InputPanel.Enabled)
              fCtrlSIPInd.Show();
            else
              fCtrlSIPInd.Hide();
          }
        CalcNonOccludedRegions();
      }

      /// <summary>
      /// The strip runs from 1 px right of the menu indicator to 1 px left of the keyboard
      /// indicator if that is visible, otherwise the back indicator. Example: a 20 px menu
      /// indicator at 0 and the back indicator at 220 give X 21 and width 198, covering x 21..218.
      /// </summary>
      private void CalcNonOccludedRegions() {
        fNonOccludedRegion.X = fMenuIndRegion.X + fMenuIndRegion.Width + 1;
        if (fCtrlSIPInd != null && fCtrlSIPInd.Visible)
          fNonOccludedRegion.Width = fSIPIndRegion.X - fNonOccludedRegion.X - 1;
        else
          fNonOccludedRegion.Width = fRightIndRegion.X - fNonOccludedRegion.X - 1;
        fNonOccludedRegion.Y = fMenuIndRegion.Top;
        fNonOccludedRegion.Height = fMenuIndRegion.Height;
      }

      /// <summary>
      /// Runs under the list lock. A separator records the index the next real command will get, so
      /// a separator before command k stores k and a leading separator stores 0. Each real
      /// command's width is measured in bold to keep fMaxItemTextWidth large enough for the
      /// selected style. UpdatePosition then resizes the list.
      /// </summary>
      private void DoPopulate(ISmartMenuCommandProvider provider) {
        lock(fMenuCmds.SyncRoot) {
          SmartCommand[] cmds = provider.MenuCmds;
          foreach(SmartCommand cmd in cmds) {
            if (cmd == SEPERATOR) {
              fSeperators.Add(fMenuCmds.Count);
              continue;
            }
            int cmdWidth = StringUtils.MeasureString(cmd.Text, BoldFont).Width;
            if (cmdWidth > fMaxItemTextWidth)
              fMaxItemTextWidth = cmdWidth;
            fMenuCmds.Add(cmd);
          }
          UpdatePosition();
        }
      }

      /// <summary>
      /// Draws the hide image while the bar is visible and the show image otherwise.
      /// </summary>
      private void ShowHidePaintFunc(PainterPanel panel, PaintEventArgs e) {
        Graphics g = e.Graphics;
        {
            if (fIndicatorVisible)
                g.DrawImage(fIndHideInd, 0, 0);
            else
                g.DrawImage(fIndShowInd, 0, 0);
        }
      }

      /// <summary>
      /// Each indicator paint function re-checks its show rule and hides its own panel instead of
      /// drawing when the rule fails, so a stale panel removes itself on its next paint.
      /// </summary>
      private void BackIndPaintFunc(PainterPanel panel, PaintEventArgs e) {
        if (IndicatorVisible) {
            Graphics g = e.Graphics;
            {
                // The down image signals that tapping closes the open list; the back image signals
                // navigation back.
                if (fMenuItemVisible)
                    g.DrawImage(fIndDown, 0, 0);
                else
                    g.DrawImage(fIndBack, 0, 0);
            }
        } else {
            fCtrlRightInd.Hide();
        }
      }

      private void MenuIndPaintFunc(PainterPanel panel, PaintEventArgs e) {
        if (IndicatorVisible) {
            Graphics g = e.Graphics;
            {
                g.DrawImage(fIndMenu, 0, 0);
            }
        } else {
            fCtrlMenuInd.Hide();
        }
      }

      private void KeyboardIndPaintFunc(PainterPanel panel, PaintEventArgs e) {
        SmartCanvas canvas = fRenderer.TopCanvas;
        // Same rule as ShowOtherIndIfNeeded and OnInputPanelEnabledChanged: visible bar, a canvas
        // that allows SIP, and the input panel not enabled.
        if (IndicatorVisible && canvas != null && canvas.AllowSIP && !fRenderer.InputPanel.Enabled) {
            Graphics g = e.Graphics;
            {
                g.DrawImage(fIndKeyboard, 0, 0);
            }
        } else {
            fCtrlSIPInd.Hide();
        }
      }

      private void HomeIndPaintFunc(PainterPanel panel, PaintEventArgs e) {
        if (IndicatorVisible && fRenderer.CanSwitchBack) {
            Graphics g = e.Graphics;
            {
                g.DrawImage(fIndHome, 0, 0);
            }
        } else {
            fCtrlHomeInd.Hide();
        }
      }

      private void ExitIndPaintFunc(PainterPanel panel, PaintEventArgs e) {
        if (IndicatorVisible) {
            e.Graphics.DrawImage(fIndExit, 0, 0);
        } else {
            fCtrlExitInd.Hide();
        }
      }

      /// <summary>
      /// Paints the list into the renderer's back buffer, clipped to the list region, then hands
      /// BitlitToControl a target rectangle shifted by the slide offset. During a slide-in the
      /// offset starts at the full height and shrinks, so the list rises from the bottom edge. Each
      /// paint advances the offset and invalidates the panel, so the animation is driven by
      /// repaints. When the offset reaches zero, the direction resets to NONE, and a slide-out also
      /// hides the panel.
      /// </summary>
      private void MenuItemPaintFunc(PainterPanel panel, PaintEventArgs e) {
        if (!MenuItemVisible)
          fCtrlMenuItem.Hide();
        // Applies the current layout if Bounds and the list region have drifted apart.
        if (fCtrlMenuItem.Bounds != fMenuItemRegion)
          fCtrlMenuItem.Bounds = fMenuItemRegion;
        SmartGraphics g = fRenderer.BackBufferGraphics;
        g.Clip = new Region(fMenuItemRegion);
        g.Clear(SmartDrawable.ColorScheme.CanvasBack);
        PaintMenuItem(g, fMenuItemRegion.X, fMenuItemRegion.Y, fMenuItemRegion.Width, fMenuItemRegion.Height);
        // paint backbuffer to menu
        Rectangle clientRgn = panel.ClientRectangle;
        if (SlideDir == Direction.IN) {
          // slide in
          clientRgn.Y = clientRgn.Y + fSlidingY;
        } else if (SlideDir == Direction.OUT) {
          g.Clear(SmartDrawable.ColorScheme.CanvasBack);
          clientRgn.Y = clientRgn.Y - fMenuItemRegion.Height + fSlidingY;
        }
        fRenderer.BackBuffer.BitlitToControl(panel, e, clientRgn, fMenuItemRegion);
        if (Sliding) {
          CalcNextSlidePos();
          fCtrlMenuItem.Invalidate();
        } else if (SlideDir != Direction.NONE) {
          if (SlideDir == Direction.OUT)
            fCtrlMenuItem.Hide();
          SlideDir = Direction.NONE;
        }
        g.ResetClip();
      }

      /// <summary>
      /// Draws the shadow, background, centred bold header, rule line, items and outer border.
      /// Items advance by MENU_ITEM_HEIGHT, and each separator inserts a grey line and
      /// SEPERATOR_REGION_HEIGHT before its item. The selected item gets a filled, bordered frame
      /// and the bold font. Nothing is drawn while the list is empty or closed.
      /// </summary>
      private void PaintMenuItem(SmartGraphics g, int x, int y, int width, int height) {
        lock(fMenuCmds.SyncRoot) {
          if (fMenuCmds.Count == 0 || !MenuItemVisible)
            return;
          Brush b = new SolidBrush(ColorScheme.MenuShadow);
          g.FillRectangle(b, x + SHADOW_SHIFT, y + SHADOW_SHIFT, width, height);
          b.Dispose();
          b = new SolidBrush(ColorScheme.MenuBack2);
          g.FillRectangle(b, x, y, width, height);
          int yCoord = y + MENU_HEADER_TEXT_MARGIN_Y;
          // header
          StringUtils.DrawString(g, fMenuHeader, BoldFont,
            ColorScheme.MenuHeaderFore, x, yCoord, width, MENU_HEADER_HEIGHT,
            Brinora.Telvonex.Util.HAlign.CENTER, Brinora.Telvonex.Util.VAlign.CENTER);
          yCoord += MENU_HEADER_HEIGHT;
          // shorten line
          using (Pen p = new Pen(Color.Gray)) {
            g.DrawLine(p, x + 2, yCoord + 1, x + width - 4, yCoord + 1);
          }
          // The 3 px gap after the header line is the same 3 that CalcRegions and SelectMenuItemAt
          // add after the header.
          yCoord += 3;
          int itemTextX = x + ITEM_TEXT_BORDER_MARGIN_X;
          int itemTextWidth = width - (ITEM_TEXT_BORDER_MARGIN_X + 2);
          int itemTextHeight = FontHeight + 2;
          int selectFrameX = itemTextX - ITEM_SELECT_FRAME_MARGIN_X;

          // Reads the selection once, so the whole frame is painted against a single index.
          int selectedIdx = fSelectedIdx;
          IEnumerator seperatorIter = fSeperators.GetEnumerator();
          int currSeperator;
          if (seperatorIter.MoveNext()) {
            currSeperator = (int)seperatorIter.Current;
          } else {
            currSeperator = -1;
          }
          for (int cmdIdx = 0; cmdIdx < fMenuCmds.Count; cmdIdx++) {
            if (cmdIdx == currSeperator) {
              using (Pen p = new Pen(Color.Gray)) {
                g.DrawLine(p, selectFrameX, yCoord + 1, selectFrameX + itemTextWidth, yCoord + 1);
              }
              yCoord += SEPERATOR_REGION_HEIGHT;
              if (seperatorIter.MoveNext()) {
                currSeperator = (int)seperatorIter.Current;
              } else {
                currSeperator = -1;
              }
            }
            SmartCommand cmd = (SmartCommand)fMenuCmds[cmdIdx];
            Color cmdForeColor = ColorScheme.MenuFore;
            Font cmdFont = Font;
            if (cmdIdx == selectedIdx) {
              int selectFrameY = yCoord + ITEM_TEXT_SPACING_Y - ITEM_SELECT_FRAME_MARGIN_Y;
              b = new SolidBrush(ColorScheme.MenuSelectedItemBack);
              g.FillRectangle(b, selectFrameX, selectFrameY, itemTextWidth, itemTextHeight);
              b.Dispose();
              Pen p = new Pen(ColorScheme.MenuSelectedItemBorder);
              g.DrawRectangle(p, selectFrameX, selectFrameY, itemTextWidth, itemTextHeight);
              p.Dispose();
              cmdForeColor = ColorScheme.MenuSelectedItemFore;
              cmdFont = BoldFont;
            }
            StringUtils.DrawString(g, cmd.Text, cmdFont, cmdForeColor, itemTextX, yCoord + 2);
            // Shortcut labels go to the first ten items only: index 0 shows "1" and index 9 shows
            // "0", matching the digit keys in OnKeyDown.
            if (cmdIdx <= 9) {
              StringUtils.DrawString(g, ((cmdIdx + 1) % 10).ToString(), cmdFont, cmdForeColor,
                selectFrameX, yCoord + 2, itemTextWidth, itemTextHeight,
                Brinora.Telvonex.Util.HAlign.RIGHT, Brinora.Telvonex.Util.VAlign.CENTER);
            }
            yCoord += MENU_ITEM_HEIGHT;
          }
          // small frame
          Pen p1 = new Pen(ColorScheme.MenuBorder);
          // Width and height are reduced by 1 so the outline's right and bottom edges fall inside
          // the region.
          g.DrawRectangle(p1, x, y, width - 1, height - 1);
          p1.Dispose();
        }
      }

      /// <summary>
      /// Fires the current selection, as used by Enter and mouse release.
      /// </summary>
      private void FireCommand() {
          FireCommand(SelectedIdx);
        }

        /// <summary>
        /// The list is hidden before the check, so a command always runs with the list closed and
        /// PostMenuHidden already raised. An out-of-range index also closes the list and then
        /// throws, for example index 3 when there are 3 commands.
        /// </summary>
        private void FireCommand(int cmdIdx) {
          HideMenuItem();
          if (cmdIdx < fMenuCmds.Count && cmdIdx >= 0)
            ((SmartCommand)fMenuCmds[cmdIdx]).FireCommand();
          else
            throw new ArgumentOutOfRangeException("The given command idx is out of range");
        }

        /// <summary>
        /// Lookup that returns null instead of throwing for an index outside 0..Count-1.
        /// </summary>
        private SmartCommand GetCommand(int index) {
          if (index >= fMenuCmds.Count || index < 0)
            return null;
          return (SmartCommand)fMenuCmds[index];
        }

        /// <summary>
        /// Draws the back image only when the renderer can switch back, the list is closed and the
        /// bar is visible; otherwise it hides the right panel.
        /// </summary>
        private void PaintBackIndicator(System.Drawing.Graphics g, int x, int y, int width, int height) {
          if (fRenderer.CanSwitchBack && !MenuItemVisible && IndicatorVisible)
            g.DrawImage(fIndBack, x, y);
          else
            fCtrlRightInd.Hide();
        }

/******** Layout calculation ******************/
        private void CalcRegions(SmartGraphics g) {
          // A top canvas that is not a SmartView is treated like one with no visible scroll bar.
          SmartView canvas = fRenderer.TopCanvas as SmartView;

          // The back indicator sits at the bottom-right, shifted left by the scroll bar width when
          // the bar is visible. The keyboard indicator is placed to its left, so this must be
          // computed first.
          fRightIndRegion.Size = fIndBack.Size;
          if (canvas != null && canvas.ScrollBar.Visible) {
            fRightIndRegion.X = fRenderer.VisibleRgnWidth - canvas.ScrollBar.Width - fRightIndRegion.Width;
          } else {
            fRightIndRegion.X = fRenderer.VisibleRgnWidth - fRightIndRegion.Width;
          }
          fRightIndRegion.Y = fRenderer.VisibleRgnHeight - fRightIndRegion.Height;

          if (fCtrlSIPInd != null) {
            fSIPIndRegion.Size = fIndKeyboard.Size;
            fSIPIndRegion.X = fRightIndRegion.X - fSIPIndRegion.Width - KEYBOARD_BACK_IND_SPACING;
            fSIPIndRegion.Y = fRightIndRegion.Y;
          }

          fMenuIndRegion.Size = fIndMenu.Size;
          fMenuIndRegion.X = 0;
          fMenuIndRegion.Y = fRenderer.VisibleRgnHeight - fMenuIndRegion.Height;

          if (fCtrlExitInd != null) {
            fExitIndRegion.Size = fIndExit.Size;
            fExitIndRegion.X = fRenderer.VisibleRgnWidth - fExitIndRegion.Width;
            fExitIndRegion.Y = 0;
          }

          if (fCtrlHomeInd != null) {
            fHomeIndRegion.Size = fIndHome.Size;
            // The home indicator is placed left of the exit indicator, so it depends on the exit
            // region computed just above.
            fHomeIndRegion.X = fExitIndRegion.X - fHomeIndRegion.Width;
            fHomeIndRegion.Y = 0;
          }

          if (fCtrlShowHideInd != null) {
            fShowHideIndRegion.Size = fIndShowInd.Size;
            fShowHideIndRegion.X = 0;
            fShowHideIndRegion.Y = 0;
          }
        
          // Height is the header, the 3 px gap, every item, every separator and the bottom margin.
          // Example: a 14 px header, 16 px items, 5 items and 1 separator give 14+3+80+3+4 = 104.
          fMenuItemRegion.Height = MENU_HEADER_HEIGHT + 3
            + fMenuCmds.Count * MENU_ITEM_HEIGHT
            + fSeperators.Count * SEPERATOR_REGION_HEIGHT + BOTTOM_MARGIN;
          // Width is the text plus the shortcut area plus 16, but at least half the visible width.
          // Example: text 60 and shortcut 14 give 90, which is raised to 120 on a 240 px wide
          // area.
          fMenuItemRegion.Width = fMaxItemTextWidth + SHORTCUT_REGION_WIDTH + 16;
          fMenuItemRegion.Width = (fMenuItemRegion.Width > (fRenderer.VisibleRgnWidth >> 1))
            ? fMenuItemRegion.Width : (fRenderer.VisibleRgnWidth >> 1);
          fMenuItemRegion.X = 0;
          // The list is anchored to the bottom-left corner, so its bottom edge meets the bottom of
          // the visible region.
          fMenuItemRegion.Y = fRenderer.VisibleRgnHeight - fMenuItemRegion.Height;
        }

/******** Sliding ****************************/
        private bool Sliding {
          get {
            return fSlidingY != 0;
          }
        }

        enum Direction : byte {IN, OUT, NONE};

        private Direction fSlideDir;

        /// <summary>
        /// Setting IN or OUT loads the offsets from the current list size, so the layout must be up
        /// to date first. NONE leaves the offsets as they are, which is why Hide and HideMenuItem
        /// zero them separately.
        /// </summary>
        private Direction SlideDir {
          get {
            return fSlideDir;
          }
          set {
            if (value == Direction.IN) {
              fSlidingY = fMenuItemRegion.Height;
              fSlidingX = -fMenuItemRegion.Width;
            } else if (value == Direction.OUT) {
              fSlidingY = -fMenuItemRegion.Height;
              fSlidingX = fMenuItemRegion.Width;
            }
            fSlideDir = value;
          }
        }

        private int fSlidingY;
        private int fSlidingX;

        /// <summary>
        /// Moves each offset toward zero by half its magnitude, but by at least
        /// DEFAULT_MIN_SLIDING_SPEED, and clamps at zero. Unary minus binds before the shift, so
        /// -fSlidingY &gt;&gt; 1 halves the magnitude. Example from 104: 52, 26, 13, 7, 3, 0, which
        /// is six frames.
        /// </summary>
        private void CalcNextSlidePos() {
          int absY = 0;
          int absX = 0;
          if (fSlidingY > 0)
            absY = fSlidingY >> 1;
          else
            absY = -fSlidingY >> 1;
          if (fSlidingX > 0)
            absX = fSlidingX >> 1;
          else
            absX = -fSlidingX >> 1;
          if (absY < DEFAULT_MIN_SLIDING_SPEED)
            absY = DEFAULT_MIN_SLIDING_SPEED;
          if (absX < DEFAULT_MIN_SLIDING_SPEED)
            absX = DEFAULT_MIN_SLIDING_SPEED;
          if (Sliding) {
            if (fSlidingY > 0) {
              fSlidingY = fSlidingY - absY;
              if (fSlidingY < 0)
                fSlidingY = 0;
            } else if (fSlidingY < 0) {
              fSlidingY = fSlidingY + absY;
              if (fSlidingY > 0)
                fSlidingY = 0;
            }
            if (fSlidingX > 0) {
              fSlidingX = fSlidingX - absX;
              if (fSlidingX < 0)
                fSlidingX = 0;
            } else if (fSlidingX < 0) {
              fSlidingX = fSlidingX + absX;
              if (fSlidingX > 0)
                fSlidingX = 0;
            }
          }
        }
    }
}
