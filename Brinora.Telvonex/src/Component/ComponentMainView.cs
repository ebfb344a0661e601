/*
 * Renders a home screen that shows one component at a time: the clock at the top, the current
 * component's icon and name, its preview entries below a separator, and a row of status squares at
 * the bottom. Components arrive through AddComponent. Changing the current index clears a shared
 * entry list, lets the new component fill it, and rebinds a fixed pool of PreviewItem drawables to
 * those entries. Keys, taps and the indicator row switch components. Each switch starts a slide
 * that PaintCanvas moves forward itself, by calling CalcNextSlidingPos and invalidating until the
 * offset reaches zero. Two locks guard the component list and the preview items, and a timer
 * subscribed while the view is shown pulses the attention colours.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Imaging;
using Brinora.Telvonex.Smartui;
using System.Windows.Forms;
using Brinora.Telvonex.Resources;
using Brinora.Telvonex.Logging;
using Brinora.Telvonex.Core;
using Brinora.Telvonex.Native;
using Brinora.Telvonex.Util;

namespace Brinora.Telvonex.Component {
  /// <summary>
  /// ComponentMainView
  /// 1. draw time on top of the screen
  /// 2. draw component 
  /// 3. maintain list of components
  /// </summary>
  public class ComponentMainView : SmartCanvas {
    /// <summary>
    /// Size of the PreviewItem pool built in the constructor and the capacity passed to the entry
    /// list.
    /// </summary>
    private const int MAX_NUM_OF_PREVIEW_ITEMS = 4;

    /// uses to control the margin of the whole screen
    private const int SCREEN_X_MARGIN          = 4;
    private const int SCREEN_Y_MARGIN          = 2;

    private const int MAX_ICON_SIZE            = 64;
    private const int ICON_TEXT_MARGIN         = 5;

    private const int LINE_SEPERATOR_WIDTH     = 1;
    private const int LINE_PREVIEW_MARGIN      = 5;
    private const int PREVIEW_INNER_MARGIN     = 4;

    private const int LINE_NAME_MARGIN         = 3;

    private const int COMPONENT_INDICATOR_BORDER_MARGIN_Y  = 2;
    private const int COMPONENT_INDICATOR_BORDER_MARGIN_X  = 2;
    private const int COMPONENT_INDICATOR_SPACING          = 1;

    private const string ARROW                 = "> ";

    /// <summary>
    /// Shared by every instance and by the nested PreviewItem; it is built once from the screen
    /// width reported by GetSystemMetrics.
    /// </summary>
    protected internal static readonly ComponentMainViewColorScheme ComponentMainViewColorScheme
      = new ComponentMainViewColorScheme(Native.MSCore.GetSystemMetrics(SM.CXSCREEN));

    //[For Sliding]
    private int COMPONENT_INDICATOR_SIZE;
    private static readonly ILog Logger = LogManager.GetLogger(typeof(ComponentMainView));
    private static readonly int DEFAULT_MIN_SLIDING_SPEED = MoApp.INST.Renderer.VisibleRgnWidth / 12;

    //Sliding distance
    private int fSlidingX;

    private bool fSliding;

    /// <summary>
    /// If an item is selected.
    /// </summary>
    protected IComponentPreviewEntry SelectedEntry {
      // Null when nothing is selected (index -1) or the selected slot is past the current entry
      // count; otherwise the entry bound to that slot.
      get { lock (fItemLock) { return (SelectedItem != null) ? SelectedItem.BindedEntry : null; } } }

    protected int NumOfPreviewItems {
      get { return fEntryList.Count; } }

    protected int NumOfComponents {
      get { return fComponents.Count; } }

    /// <summary>
    /// Returns null whenever the index is outside the list, which is the case with no components,
    /// because the index setter then stores -1.
    /// </summary>
    protected IComponent CurComponent {
      get { lock (fComponentLock) {
        if (fCurComponentIdx >= 0 && fCurComponentIdx < fComponents.Count)
          return (IComponent) fComponents[fCurComponentIdx];
        return null; } } 
      }
    //[For Sliding] //fSlidingX, length of sliding == Width
    private ArrayList fComponents;

    PreviewItem[] fPreviewItems;
    private object fComponentLock = new Object();
    private object fItemLock = new Object();

    ComponentPreviewEntryList fEntryList;

    private int fCurComponentIdx;
    private int fSelectedItemIdx;

    private int fMaxIconHeight;

    ColorGlower fSelectedAttentionGlower;
    ColorGlower fAttentionGlower;
    Color fSelectedAttentionColor;
    Color fAttentionColor;

    SmartTimerCallBack fTimerCallback;

    /// <summary>
    /// Only slots below NumOfPreviewItems count, so slots in the pool that hold no entry are never
    /// treated as selected.
    /// </summary>
    PreviewItem SelectedItem {
      get { lock (fItemLock) {
        if (fSelectedItemIdx >= 0 && fSelectedItemIdx < NumOfPreviewItems)
          return fPreviewItems[fSelectedItemIdx];
        return null; } } 
    }

    private int SelectedItemIdx {
      get { return fSelectedItemIdx; }
      // Moving with Up and Down cycles through -1, meaning the icon and title row: with 3 items,
      // index 2 plus one gives 3, which is not below 3 and becomes -1; -1 minus one gives -2,
      // which wraps to 2. The old item is deselected first so only one item carries the Selected
      // flag.
      set { lock (fItemLock) {
        if (SelectedItem != null) SelectedItem.Selected = false;
        if (value < NumOfPreviewItems) fSelectedItemIdx = value;
        else fSelectedItemIdx = -1;
        if (fSelectedItemIdx < -1) fSelectedItemIdx = NumOfPreviewItems - 1;
        if (SelectedItem != null) SelectedItem.Selected = true;
        Invalidate();
      } }
    }

    private int CurComponentIdx {
      get { return fCurComponentIdx; }
      // Wraps in both directions: with 3 components, -1 becomes -1+3=2 and 3 becomes 3%3=0.
      // Setting the current value again returns early, so the previews are not rebuilt. During a
      // slide the repaint is left to the animation loop in PaintCanvas.
      set { lock (fComponentLock) {
        if (fCurComponentIdx == value) return;

        if (fComponents.Count == 0) {
          fCurComponentIdx = -1;
          return;
        }

        fCurComponentIdx = value;
        while (fCurComponentIdx < 0) fCurComponentIdx += fComponents.Count;

        fCurComponentIdx %= fComponents.Count;

        UpdateItems();
        if (!Sliding) Invalidate();
      } }
    }

    private bool Sliding {
      get { return fSliding; }
    }

    SmartCommand fOpenCmd;
    //[For Sliding] //fSlidingStartTime, time of sliding start, time paint the screen
    int fLastPaintTime; ///lats sliding time
    int fSlidingStartTime = -1; //time when sliding start

    SmartCommand[] fMenuCmds;

    public ComponentMainView() {
      //[For Sliding] // SIZE of status icon at the down right
      COMPONENT_INDICATOR_SIZE = (Width > Height ? Width : Height) / 30;
      //[For Sliding]  // fSlindingX, no sliding so =0
      fSlidingX = 0;

      fSliding = false;
      fOpenCmd = new SmartCommand(StringResources.INST.Get("OPEN"));
      fOpenCmd.Listener = this;
      fMenuCmds = new SmartCommand[] { fOpenCmd };
      //[For Sliding]
      fComponents = new ArrayList(8);

      fEntryList = new ComponentPreviewEntryList(MAX_NUM_OF_PREVIEW_ITEMS);

      fMaxIconHeight = MAX_ICON_SIZE;   /// max height of Icon
      // The pool is filled once; UpdateItems only rebinds entries, so painting never has to check
      // for a null slot.
      fPreviewItems = new PreviewItem[MAX_NUM_OF_PREVIEW_ITEMS];
      for (int i = 0; i < fPreviewItems.Length; i++) {
        fPreviewItems[i] = new PreviewItem(this);
      }

      fAttentionColor = ComponentMainViewColorScheme.ComponentAttention;
      fSelectedAttentionColor = ComponentMainViewColorScheme.ComponentSelectedAttention;
      fAttentionGlower = new ColorGlower(fAttentionColor, ColorGlower.Mode.SWING);
      fSelectedAttentionGlower = new ColorGlower(fSelectedAttentionColor, ColorGlower.Mode.SWING);

      // The delegate is kept in a field so the same instance can be passed to Subscribe in OnShown
      // and to Unsubscribe in OnHidden and the finalizer.
      fTimerCallback = new SmartTimerCallBack(TimerCallbackFunc);
    }

    ~ComponentMainView() {
      SmartDrawable.Timer.Unsubscribe(fTimerCallback);
    }

    public override void CommandFired(SmartCommand command, SmartCommandEventArgs e) {
      // Returns when an earlier listener has handled the command. The Open command opens the
      // current component's main view and marks the command handled; any other command is left for
      // other listeners.
      if (e.Handled) return;

      if (command == fOpenCmd && CurComponent != null) {
        CurComponent.OpenMainView();
        e.Handled = true;
        return;
      }
    }

    /// <summary>
    /// Add a new component
    /// </summary>
    /// <param name="component"></param>
    public void AddComponent(IComponent component) {
      // Also records the tallest icon seen, since the paint layout and the tap zones reserve
      // fMaxIconHeight (at least 64) for every component's icon. The PreviewChanged subscription
      // lets a component ask for a redraw while it is current.
      lock (fComponentLock) {
        if (component != null) {
          fComponents.Add(component);
          if (component.Icon.Height > fMaxIconHeight) fMaxIconHeight = component.Icon.Height;
          component.PreviewChanged += new ComponentChangedHandler(ComponentPreviewChanged);
        }
      }
    }

    protected internal override void OnHidden() {
      base.OnHidden();

      // Clears the slide state so the next show starts with the icon settled at its centre.
      SmartDrawable.Timer.Unsubscribe(fTimerCallback);
      fSliding = false;
      fSlidingX = 0;
    }

    protected internal override void OnShown() {
      base.OnShown();

      // Clears the component manager's active component while this screen is shown.
      MoApp.INST.ComponentManager.AcitveComponent = null;

      Renderer.MenuTitle = StringResources.INST.Get("MAIN_MENU");
      SmartDrawable.Timer.Subscribe(fTimerCallback);
    }

    protected override void DoUpdate() {
      base.DoUpdate();
      
      UpdateItems();
    }

    /// <summary>
    /// SreenLayout
    /// [TIMESTAMP]
    /// ====[APPINDICATOR]=====
    ///  left ICONNAME Right
    /// -------------
    /// Name
    /// =======MSG1=============
    /// =======MSG2=============
    /// =======MSG3=============
    /// =======MSG4=============
    /// =====================
    /// 
    /// </summary>
    /// <param name="g"></param>
    /// <param name="clipRect"></param>
    protected override void PaintCanvas(SmartGraphics g, Rectangle clipRect) {
      // Layout runs top to bottom with y as the cursor: clock, icon, name, separator, previews,
      // then the indicator row at a fixed place near the bottom.
      g.Clear(ComponentMainViewColorScheme.CanvasBack);

      Brush foreground;
      int realMarginW = Width - SCREEN_X_MARGIN * 2;
      int displayH = (Height - SCREEN_Y_MARGIN * 2);
      int fontH = FontHeight;
      int x = SCREEN_X_MARGIN;
      /// y is the Y of  [TIMESTAMP]
      /// then y = Y of Icon
      /// then y = Y of Name
      int y = SCREEN_Y_MARGIN;
      Font font = Font;
      Color fontColor = ComponentMainViewColorScheme.MainFore;
      ImageAttributes attr = AbstractImageResources.MASK_IMG_ATTR;
      string time = Util.TimeConverter.DateTimeToHourMinString(DateTime.Now);

      /// 1. draw Time [TIMESTAMP]
      StringUtils.DrawString(g, time, font, ForeColor, x, y, realMarginW, displayH, HAlign.CENTER, VAlign.TOP);

      // With no components, only the clock is drawn.
      if (NumOfComponents == 0) return;

      /// y = Y of Icon
      y = displayH / 2 - fMaxIconHeight - fontH;

      bool sliding = Sliding;
      int slidingX = fSlidingX;
      IComponent curComp, otherComp;
      int anotherIconX;
      Size s;
      int arrowX, arrowY, lineWidth;

      lock (fComponentLock) {
        curComp = CurComponent;

        /// Y of sliding back
        if (slidingX > 0) anotherIconX = (CurComponentIdx - 1 + NumOfComponents) % NumOfComponents;
        else anotherIconX = (CurComponentIdx + 1 + NumOfComponents) % NumOfComponents;
        otherComp = ComponentAt(anotherIconX);

        if (curComp != null) {
          if (!sliding) {
            /// 2. Draw ICON
            ImageUtils.DrawImage(g, curComp.Icon, x, y, realMarginW, displayH, attr, HAlign.CENTER, VAlign.TOP, false);
          }
          else {
            // Current icon is drawn shifted by the remaining offset, and the neighbour one
            // realMarginW further on the side it is leaving, so the two move together until the
            // offset is 0.
            ImageUtils.DrawImage(g, curComp.Icon, x + slidingX, y, realMarginW, displayH, attr, HAlign.CENTER, VAlign.TOP, false);

            int anotherSlidingX;
            if (slidingX < 0) anotherSlidingX = realMarginW;
            else anotherSlidingX = -realMarginW;

            //[For Sliding]
            if (slidingX == 0) fSliding = false;
            ImageUtils.DrawImage(g, otherComp.Icon, x + slidingX + anotherSlidingX, y, realMarginW, displayH, attr, HAlign.CENTER, VAlign.TOP, false);
          }

          /// number space between icon and name
          y += fMaxIconHeight + ICON_TEXT_MARGIN;
          s = StringUtils.MeasureString(ARROW, font);

          arrowX = x;
          arrowY = y;

          x += s.Width;
          // Width shared by the separator and the preview items, measured from just after the
          // arrow column.
          lineWidth = realMarginW - x - s.Width + 4;
          StringUtils.DrawShadowedString(g, curComp.DisplayName, font, fontColor, ComponentMainViewColorScheme.ComponentNameShadow,  x, y);

          y += fontH + LINE_NAME_MARGIN;

          // Separator and preview items are left out during a slide, because the entry list
          // already belongs to the new component.
          if (!sliding) {
            // Draw line
            foreground = new SolidBrush(ComponentMainViewColorScheme.MainSeperatorLine);
            g.FillRectangle(foreground, x, y, lineWidth, LINE_SEPERATOR_WIDTH);
            foreground.Dispose();

            // Draw liens
            y += LINE_PREVIEW_MARGIN;

            // Draw preview items
            lock (fItemLock) {
              for (int i = 0; i < NumOfPreviewItems; i++) {
                PreviewItem item = ItemAt(i);
                // Arrow moves from the name row to the row of the selected item; with no selection
                // it stays beside the name.
                if (item.Selected) {
                  arrowY = y;
                }

                item.X = x;
                item.Y = y;
                item.Width = lineWidth;
                item.DoPaint(g, clipRect);

                y += item.Height + PREVIEW_INNER_MARGIN;
              }
            }
          }

          // Draw arrow
          if (!sliding) StringUtils.DrawString(g, ARROW, font, fontColor, arrowX, arrowY);
        }

        /// ======[A=====]
        y = displayH - COMPONENT_INDICATOR_BORDER_MARGIN_Y - COMPONENT_INDICATOR_SIZE;
        // Centres the row of squares: Width 240, margin 4, size 10, spacing 1 and 3 components
        // give x = (240-8-33)/2 = 99. OnMouseUp repeats this formula for hit testing, so the two
        // must be changed together.
        x = (Width - SCREEN_X_MARGIN * 2 - (COMPONENT_INDICATOR_SIZE + COMPONENT_INDICATOR_SPACING) * NumOfComponents) / 2;
        for (arrowY = 0; arrowY < NumOfComponents; arrowY++) {
          IComponent comp = ComponentAt(arrowY);
          // The current component gets the selected variant of each status colour. Attention
          // colours come from the glower fields, which the timer changes each tick, so that square
          // pulses.
          if (arrowY == CurComponentIdx) {
            switch (comp.Status) {
              case ComponentStatus.ATTENTION:
                foreground = new SolidBrush(fSelectedAttentionColor);
                break;
              case ComponentStatus.INACCESSIBLE:
                foreground = new SolidBrush(ComponentMainViewColorScheme.ComponentSelectedInaccessible);
                break;
              case ComponentStatus.LOADING:
                foreground = new SolidBrush(ComponentMainViewColorScheme.ComponentSelectedLoading);
                break;
              case ComponentStatus.NORMAL:
                foreground = new SolidBrush(ComponentMainViewColorScheme.ComponentSelectedNormal);
                break;
              default:
                foreground = new SolidBrush(ComponentMainViewColorScheme.ComponentSelectedNormal);
                break;
            }
          } else {
            switch (comp.Status) {
              case ComponentStatus.ATTENTION:
                foreground = new SolidBrush(fAttentionColor);
                break;
              case ComponentStatus.INACCESSIBLE:
                foreground = new SolidBrush(ComponentMainViewColorScheme.ComponentInaccessible);
                break;
              case ComponentStatus.LOADING:
                foreground = new SolidBrush(ComponentMainViewColorScheme.ComponentLoading);
                break;
              case ComponentStatus.NORMAL:
                foreground = new SolidBrush(ComponentMainViewColorScheme.ComponentNormal);
                break;
              default:
                foreground = new SolidBrush(ComponentMainViewColorScheme.ComponentNormal);
                break;
            }
          }
          g.FillRectangle(foreground, x, y, COMPONENT_INDICATOR_SIZE, COMPONENT_INDICATOR_SIZE);
          x += COMPONENT_INDICATOR_SIZE + COMPONENT_INDICATOR_SPACING;
          foreground.Dispose();
        }

      }

      //[For Sliding]
      if (sliding) {
        // Paint drives the animation: each sliding frame moves the offset toward 0 and requests
        // the next frame.
        CalcNextSlidingPos();
        Invalidate();
      }
    }

    /// <summary>
    /// Returns the entry bound to a slot, or null when idx is not below the current entry count.
    /// </summary>
    protected IComponentPreviewEntry EntryAt(int idx) {
      lock (fItemLock) {
        if (idx >= 0 && idx < NumOfPreviewItems)
          return fPreviewItems[idx].BindedEntry;
        return null;
      }
    }

    protected override void ContributeMenuCmd(ArrayList cmds) {
      base.ContributeMenuCmd(cmds);
      cmds.AddRange(fMenuCmds);
    }

    protected internal override void OnKeyDown(object sender, KeyEventArgs e) {
      base.OnKeyDown(sender, e);
      if (e.Handled) return;

      try {
        // Handled is set first and reset only for unlisted keys, so every other key is left to
        // other handlers.
        e.Handled = true;
        switch (e.KeyCode) {
          case Keys.Left:
            SwitchComponent(DIRECTION.LEFT);
            break;
          case Keys.Right:
            SwitchComponent(DIRECTION.RIGHT);
            break;
          case Keys.Up:
            // Goes through the wrapping setter, so pressing Up from the first item moves to -1,
            // the icon and title row.
            SelectedItemIdx--;
            break;
          case Keys.Down:
            SelectedItemIdx++;
            break;
          case Keys.Enter:
          // The 1 key acts the same as Enter.
          case Keys.D1:
            OnPreviewEntryClicked();
            break;
          default:
            e.Handled = false;
            break;
        }
      } catch (Exception ex) {
        if (Logger.IsErrorEnabled) 
          Logger.Error("ComponentMainView OnKeyDown", ex);
      }
    }

    protected internal override bool ShowSysMenu { get { return true; } }

    protected void OnPreviewEntryClicked() {
      // Nothing opens unless CanOpen is true. Index -1 opens the component's main view; otherwise
      // the selected entry's view opens.
      lock (fItemLock) { lock (fComponentLock) {
        if (CurComponent != null) {
          if (CurComponent.CanOpen) {
            if (SelectedItemIdx == -1) {
              CurComponent.OpenMainView();
            } else if (SelectedEntry != null) {
              CurComponent.OpenViewForEntry(SelectedEntry);
            }
          }
        }
      } }
    }

    enum DIRECTION : byte {
      LEFT = 0, RIGHT = 1
    }

    private void SwitchComponent(DIRECTION dir) {
      // The new index may be -1 or equal to the count; the CurComponentIdx setter wraps it, while
      // the unwrapped value still chooses the slide direction.
      if (dir == DIRECTION.LEFT)
        SwitchComponent(CurComponentIdx - 1);
      else
        SwitchComponent(CurComponentIdx + 1);
    }

    // 1. Switch new Component index
    // 2. Set animation starting Time
    // 3. Set animation Time/Tick to current;
    private void SwitchComponent(int newComponentIdx) {
      //not sliding or slide distance less than half the screen.
      if (NumOfComponents == 1 || newComponentIdx == CurComponentIdx) return;
      // During a slide, another switch is accepted only once the offset is within half a width of
      // the end.
      if (Sliding && Math.Abs(fSlidingX) > Width / 2) return;

      fSliding = true;

      // A smaller index, including -1 from wrapping past the first component, starts the new icon
      // one content width to the left; a larger one starts it to the right. Both then move toward
      // 0.
      if (newComponentIdx < CurComponentIdx) {
        fSlidingX = -Width + SCREEN_X_MARGIN * 2;
      } else {
        fSlidingX = Width - SCREEN_X_MARGIN * 2;
      }
      CurComponentIdx = newComponentIdx;

      // Both times are set to now, so the first CalcNextSlidingPos measures elapsed time from the
      // switch itself.
      fLastPaintTime = fSlidingStartTime = Environment.TickCount;

      Repaint();
    }

    /// <summary>
    /// Calculate a smooth curving between 0 and fSlidingX
    /// </summary>
    private void CalcNextSlidingPos() {
      //Speed of sliding
      int delta;
      // Sets the minimum step per frame, so the slide keeps moving even when frames come close
      // together.
      int DEFAULT_MOVEMENT_SPEED = Width / SmartConstants.DEFAULT_MIN_SLIDING_SPEED_FACTOR;
      if (fLastPaintTime > 0) {
        int curTick = Environment.TickCount;
        int timeToAnimationEnd = (fSlidingStartTime + SmartConstants.DEFAULT_SLIDING_TIME) - curTick;
        //start animation + 0.25 sec < current tick, finish sliding!
        if (timeToAnimationEnd <= 0) delta = Math.Abs(fSlidingX);
        else delta = (curTick - fLastPaintTime) * Math.Abs(fSlidingX) / timeToAnimationEnd;

        if (delta < DEFAULT_MOVEMENT_SPEED) delta = DEFAULT_MOVEMENT_SPEED;
      } else {
        delta = DEFAULT_MOVEMENT_SPEED;
      }

      if (Sliding) {
        if (fSlidingX > 0) {
          fSlidingX -= delta;
          // Clamps at 0 so the offset never overshoots, and PaintCanvas then sees exactly 0 and
          // ends the slide.
          if (fSlidingX < 0) fSlidingX = 0;
        } else if (fSlidingX < 0) {
          fSlidingX += delta;
          if (fSlidingX > 0) fSlidingX = 0;
        }
      }

      fLastPaintTime = Environment.TickCount;
    }

    private void UpdateItems() {
      // The list is cleared before the component fills it, so entries from the previous component
      // never remain.
      fEntryList.Clear();
      lock (fComponentLock) {
        if (CurComponent != null) CurComponent.PopulatePreview(fEntryList);
      }
      lock (fItemLock) {
        for (int i = 0; i < fPreviewItems.Length; i++) {
          // Slots beyond the filled count are unbound, and every Selected flag is cleared.
          if (i < fEntryList.Count) fPreviewItems[i].BindedEntry = fEntryList[i];
          else fPreviewItems[i].BindedEntry = null;
          fPreviewItems[i].Selected = false;
        }
      }
      // Selection always resets to -1 after a rebuild, i.e. to the icon and title row.
      fSelectedItemIdx = -1;
    }

    private PreviewItem ItemAt(int idx) {
      lock (fItemLock) {
        if (idx >= 0 && idx < NumOfPreviewItems) return fPreviewItems[idx];
        return null; 
      }
    }

    private IComponent ComponentAt(int idx) {
      lock (fComponentLock) {
        if (idx >= 0 && idx < fComponents.Count) return (IComponent) fComponents[idx];
        return null;
      }
    }

    private void TimerCallbackFunc(SmartTimer timer) {
      if (Visible) {
        // getNextGlow is called twice per tick on each glower, and only the first result is kept.
        // The new colours reach the screen through the indicator squares, as UpdateCanvas asks the
        // timer to repaint.
        fAttentionColor = fAttentionGlower.getNextGlow();
        fAttentionGlower.getNextGlow();
        fSelectedAttentionColor = fSelectedAttentionGlower.getNextGlow();
        fSelectedAttentionGlower.getNextGlow();
        timer.UpdateCanvas = true;
      }
    }

    private void ComponentPreviewChanged(IComponent component) {
      // Changes from components that are not current are ignored; they will repopulate when they
      // become current.
      if (component == CurComponent) {
        Refresh();
      }
    }

    protected internal override void OnMouseDown(object sender, MouseEventArgs e) {
      base.OnMouseDown(sender, e);
      // Taps are ignored while sliding or with no component.
      if (fSliding || CurComponent == null) return;

      // Taps in the upper band on either side of the centred icon switch components. midPoint is
      // the icon's left edge: X 0, Width 240 and a 64-pixel icon give 88, so taps before 88 go
      // left and taps after 152 go right.
      if (Y + ICON_TEXT_MARGIN * 4 <= e.Y && e.Y <= Height / 2) {
        int midPoint = (X + Width - CurComponent.Icon.Width) / 2;
        if (X <= e.X && e.X < midPoint) {
          SwitchComponent(DIRECTION.LEFT);
          return;
        } else if (midPoint + CurComponent.Icon.Width < e.X && e.X <= X + Width) {
          SwitchComponent(DIRECTION.RIGHT);
          return;
        }
      }

      SelectPreviewAt(e.X, e.Y);
    }

    protected internal override void OnMouseUp(object sender, MouseEventArgs e) {
      base.OnMouseUp(sender, e);
      if (fSliding) return;

      // A drag does not count as a tap. A tap that hits a preview, the icon or the title opens it;
      // otherwise it is tested against the indicator squares.
      if (!MouseMoved) {
        if (!SelectPreviewAt(e.X, e.Y)) {
          int y = Height - SCREEN_Y_MARGIN * 2 - COMPONENT_INDICATOR_BORDER_MARGIN_Y - COMPONENT_INDICATOR_SIZE;
          int x = (Width - SCREEN_X_MARGIN * 2 - (COMPONENT_INDICATOR_SIZE + COMPONENT_INDICATOR_SPACING) * NumOfComponents) / 2;
          if (e.Y >= y && e.Y <= y + COMPONENT_INDICATOR_SIZE) {
            for (int i = 0; i < NumOfComponents; i++) {
              if (e.X >= x && e.X <= x + COMPONENT_INDICATOR_SIZE) {
                SwitchComponent(i);
                return;
              }
              x += COMPONENT_INDICATOR_SIZE + COMPONENT_INDICATOR_SPACING;
            }
          }
        } else {
          OnPreviewEntryClicked();
        }
      }
    }

    protected internal override void OnMouseMove(object sender, MouseEventArgs e) {
      base.OnMouseMove(sender, e);
      // While dragging, selection follows the pointer, except during a slide.
      if (fSliding) return;
      SelectPreviewAt(e.X, e.Y);
    }

    /// <summary>
    /// Hit tests three zones in order: icon, name row, then each preview item's rectangle. Icon and
    /// name set the index to -1 so a later open goes to the main view. Returns false when nothing
    /// is hit, letting OnMouseUp try the indicator row.
    /// </summary>
    private bool SelectPreviewAt(int x, int y) {
      if (CurComponent == null) return false;
      int realH = Height - SCREEN_Y_MARGIN * 2;
      int realW = Width - SCREEN_X_MARGIN * 2;
      int titleX = (X + realW - CurComponent.Icon.Width) / 2;
      int titleY = Y + realH / 2 - fMaxIconHeight - FontHeight;
      // select icon
      if (titleX <= x && x <= titleX + CurComponent.Icon.Width
        && titleY <= y && y <= titleY + fMaxIconHeight) {
        SelectedItemIdx = -1;
        return true;
      }
      // select title
      else {
        int arrowSize = SCREEN_X_MARGIN + StringUtils.MeasureString(ARROW, Smartui.SmartCanvas.Font).Width;
        int titleTop = (realH / 2) - FontHeight;
        if (arrowSize <= x && x <= arrowSize + realW
          && titleTop <= y && y <= titleTop + FontHeight + LINE_PREVIEW_MARGIN + LINE_NAME_MARGIN) {
          SelectedItemIdx = -1;
          return true;
        }
        // select any preview items
        else {
          lock (fItemLock) {
            for (int i = 0; i < NumOfPreviewItems; i++) {
              if (ItemAt(i).RectangleToRenderer.Contains(x, y)) {
                SelectedItemIdx = i;
                return true;
              }
            }
          }
        }
      }

      return false;
    }

    /// <summary>
    /// Draws one preview entry: background, primary icon on the left with an optional secondary
    /// icon on its lower right corner, trimmed text lines, and right aligned additional info.
    /// </summary>
    internal class PreviewItem : SmartDrawable {
      private const int BORDER_WIDTH    = 0;
      private const int BORDER_MARGIN   = 0;
      private const int ADD_MARGIN      = 1;
      private const int IMAGE_MARGIN    = 4;
     /* Info width*/
      private const int MAX_ADD_INFO_SIZE = 200;

      private string fAddInfoText;
      private string[] fTextLines;
      private IComponentPreviewEntry fBindedEntry;

      private bool fSelected;
      private ComponentMainView fParent;

      internal IComponentPreviewEntry BindedEntry {
        get { return fBindedEntry; }
        set {
          fBindedEntry = value;
          if (fBindedEntry == null) return;

          fTextLines = new string[fBindedEntry.NumOfTextLines];
          for (int i = 0; i < fTextLines.Length; i++) {
            fTextLines[i] = "";
          }
          fAddInfoText = fBindedEntry.AdditionalInfoText;
          if (StringUtils.MeasureString(fAddInfoText, Smartui.SmartCanvas.Font).Width > MAX_ADD_INFO_SIZE)
            fAddInfoText = StringUtils.TrimTextToWidth(Smartui.SmartCanvas.Font, fAddInfoText, MAX_ADD_INFO_SIZE);
          // Height is one font line per text line, with at least one line, raised to the icon
          // height: 2 lines at 14 pixels give 28, and a 32-pixel icon raises it to 32.
          int height = (fTextLines.Length > 0 ? fTextLines.Length : 1) * Smartui.SmartCanvas.FontHeight;
          Height = height;

          // height will be at least icon's height
          Image icon = fBindedEntry.Icon;
          if (icon != null && icon.Height > Height)
            Height = icon.Height;

          // Text is trimmed again here and whenever Width changes, because the available width
          // depends on both.
          UpdateLineText();
        }
      }

      public override int Height {
        get { return base.Height; }
      }

      public override int Width {
        get { return base.Width; }
        set {
          // Trimming is redone only when the width actually changes; PaintCanvas sets Width on
          // every paint.
          if (Width == value) return;
          base.Width = value;
          UpdateLineText();
        }
      }

      internal bool Selected {
        get { return fSelected; }
        set { fSelected = value; }
      }

      internal PreviewItem(ComponentMainView parent, IComponentPreviewEntry elem) {
        fParent = parent;
        fSelected = false;
        BindedEntry = elem;
      }

      internal PreviewItem(ComponentMainView parent) : this(parent, null) { }

      protected internal override void DoPaint(SmartGraphics g, Rectangle clipRect) {
        int x, y, w, h;
        x = X;
        y = Y;
        w = Width;
        h = Height;

        if (w <= 0 || h <= 0) {
          return;
        }
 
        // Unbound slots draw nothing.
        if (fBindedEntry == null) {
          return;
        }

        Brush foreground;
#region Background

        foreground = Selected ? new SolidBrush(ComponentMainViewColorScheme.PreviewSelectedItemBack) : new SolidBrush(BackColor);
        g.FillRectangle(foreground, x, y, w, h);
        foreground.Dispose();

#endregion

#region Icon
        h = h;
        w = w;

        int offsetX = 0;
        int offsetY = 0;

        // Draw icon

        ImageAttributes attr = AbstractImageResources.MASK_IMG_ATTR;
        Font font = Smartui.SmartCanvas.Font;
        // PRIMARY Icon
        Image icon = fBindedEntry.Icon;

        if (!AbstractImageResources.IsEmpty(icon)) {
          if (!AbstractImageResources.IsBlank(icon))
            ImageUtils.DrawImage(g, icon, x + offsetX, y + offsetY, w, h,
                               attr, HAlign.LEFT, VAlign.CENTER, false);
          // SECONDARY Icon

          Image secondraryIcon = fBindedEntry.SecondaryIcon;
          if (!AbstractImageResources.IsEmpty(secondraryIcon)) {
            if (!AbstractImageResources.IsBlank(secondraryIcon))
              ImageUtils.DrawImage(g, secondraryIcon, x + offsetX, y + offsetY + ((h - icon.Height) / 2), icon.Width, h,
                                   attr, HAlign.RIGHT, VAlign.BOTTOM, false);
          }

          // Text starts after the icon plus PREVIEW_INNER_MARGIN; UpdateLineText subtracts
          // IMAGE_MARGIN for the same gap.
          offsetX += icon.Width + PREVIEW_INNER_MARGIN;
        }
#endregion

#region Texts
        Color fontColor = Selected ? ComponentMainViewColorScheme.PreviewSelectedItemFore : ForeColor;

        // Draw text
        if (fTextLines.Length != 0) {
          int fontH = Smartui.SmartCanvas.FontHeight;
          // Centres the lines vertically: height 32 with 2 lines of 14 gives a top gap of 2.
          int topSp = (h - fTextLines.Length * fontH) / 2;
          for (int i = 0; i < fTextLines.Length; i++) {
            StringUtils.DrawString(g, fTextLines[i], font, fontColor, x + offsetX, y + offsetY + topSp);
            topSp += fontH;
          }
        }

        if (!AbstractStringResources.IsEmptyString(fAddInfoText)) {
          // Additional info is aligned to the right edge of the full item; UpdateLineText kept
          // room for it by narrowing the text lines.
          StringUtils.DrawString(g, fAddInfoText, font, fontColor, x, y, w, h,
            HAlign.RIGHT, VAlign.CENTER);
        }
#endregion
      }

      private void UpdateLineText() {
        if (fBindedEntry == null) {
          fTextLines = new string[0];
        } else {
          Font font = Smartui.SmartCanvas.Font;
          // Width left for text is the item width minus the icon and its margin, minus the
          // additional info and one space: 200 - (32+4) - (40+4) = 120.
          int w = Width;
          Image icon = fBindedEntry.Icon;
          if (!AbstractImageResources.IsEmpty(icon)) {
            w -= icon.Width + IMAGE_MARGIN;
          }
     
          if (!AbstractStringResources.IsEmptyString(fAddInfoText)) {
            w -= StringUtils.MeasureString(fAddInfoText, font).Width + StringUtils.MeasureChar(' ', font).Width;
          }

          for (int i = 0; i < fTextLines.Length; i++) {
            fTextLines[i] = StringUtils.TrimTextToWidth(font, fBindedEntry.LineTextAt(i), w);
          }
        }
      }

    }

  }

}
