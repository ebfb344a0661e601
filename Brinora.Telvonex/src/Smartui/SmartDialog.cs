/*
 * Draws a dialog box centred in the renderer's visible region, stacked as a header (wrapped title
 * plus optional image), content painted by a subclass, and a footer column of one button per
 * command. Setting Commands builds one SmartDialogButton per command and makes the dialog each
 * command's listener, so a click or Enter fires the command and CommandFired closes the dialog.
 * UpdateRegions computes the layout lazily, sizing the regions and the dialog itself. Any change
 * to the title, image or commands clears RegionUpdated, so the next paint lays out again.
 */
#region using directives

using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using Brinora.Telvonex.Logging;
using Brinora.Telvonex.Resources;
using Brinora.Telvonex.Util;

#endregion

namespace Brinora.Telvonex.Smartui {

	public abstract class SmartDialog : SmartOverlay, ISmartCommandListener {
		/// <summary>
		/// With one button per line, every modulo test against this constant is true, so each
		/// button gets its own row in the footer.
		/// </summary>
		private const int MAX_NUM_OF_BTNS_PER_LINE = 1;

		private const int DEFAULT_HEADER_HEIGHT = 8;
		private const int DEFAULT_FOOTER_HEIGHT = 8;

		/// <summary>
		/// Width and Height include the shadow, so the bordered box is this many pixels narrower
		/// and shorter than the overlay bounds.
		/// </summary>
		private const int SHADOW_SHIFT = 3;
		private const int BOARDER_WIDTH = 1;

		private const int MIN_BUTTON_X_SPACING = 2; // min pixels horizontal spacing between button text
		private const int MIN_BUTTON_Y_SPACING = 2; // min pixels vertical spacing between button text

		private const int BUTTON_BOARDER_MARGIN = 10; // 5 + 5, top + bottom

		private const int TITLE_SIDE_MARGIN = 5; // left status.Width + right status.Width
		private const int TITLE_LINE_SPACING = 1; // spacing between the lines of the title

		private const int HEADER_IMAGE_TEXT_SPACING = 3;

		private static readonly ILog Logger = LogManager.GetLogger(typeof(SmartDialog));

		public object CustomObj {
			get { return fCustomObj; }
			set { fCustomObj = value; }
		}
		/// <summary>
		/// Subclasses can override this to change the colour that frames the focused button's face.
		/// </summary>
		protected internal virtual Color FocusedBtnBorder { get { return fFocusedBtnBorder; } }

		private string Title {
			get { return fTitle; }
			set {
				// Null becomes empty, so SplitText always gets a string; a new title may wrap to a
				// different number of lines, hence the relayout.
				if (value == null) fTitle = ""; else fTitle = value;
				RegionUpdated = false;
			}
		}
		private Image HeaderImage {
			get { return fHeaderImage; }
			set {
				if (fHeaderImage == value) return;
				fHeaderImage = value;
				RegionUpdated = false;
			}
		}
		private SmartDialogButton FocusedBtn {
			get {
				if (fFocusedBtnIdx >= 0 && fFocusedBtnIdx < fButtons.Length)
					return fButtons[fFocusedBtnIdx];
				else
					return null;
			}
		}
		private int FocusedBtnIdx {
			get { return fFocusedBtnIdx; }
			set {
				// Clamps to [0, Length-1]: with 3 buttons, 5 becomes 2 and -1 becomes 0. With no
				// buttons the index ends at 0 and FocusedBtn stays null.
				if (value < fButtons.Length)
					fFocusedBtnIdx = value;
				else
					fFocusedBtnIdx = fButtons.Length - 1;

				if (fFocusedBtnIdx < 0) fFocusedBtnIdx = 0;

				if (FocusedBtn != null)
					FocusedBtn.Focus();

				Repaint();
			}
		}
		protected SmartCommand[] Commands {
			get { return fCmds; }
			set {
				// Null is treated as no commands, so fButtons is never null once the constructor
				// has run.
				if (value != null)
					fCmds = value;
				else
					fCmds = new SmartCommand[0];

				fButtons = new SmartDialogButton[fCmds.Length];
				for (int i = 0; i < fCmds.Length; i++) {
					// Each button measures its own text here, and the dialog becomes the listener,
					// so firing any of these commands reaches CommandFired.
					fButtons[i] = new SmartDialogButton(this, fCmds[i]);
					fCmds[i].Listener = this;
				}
				// Focus starts on the first button; OnShown later moves it to the default index.
				FocusedBtnIdx = 0;
				RegionUpdated = false;
			}
		}
		protected bool RegionUpdated {
			get { return fRegionUpdated; }
			set {
				fRegionUpdated = value;
				// Always invalidates, so changing the title, image or commands also schedules a
				// repaint; DoUpdate and UpdateRegions write the field directly instead.
				Invalidate();
			}
		}
		protected Rectangle HeaderRegion { get { return fHeaderRegion; } }
		protected Rectangle FooterRegion { get { return fFooterRegion; } }
		protected Rectangle ContentRegion { get { return fContentRegion; } }

		private SmartDialogButton[] fButtons;
		private int fFocusedBtnIdx;
		private Color fFocusedBtnBorder = SmartDrawable.ColorScheme.FocusedBtnBack;

		private SmartCommand[] fCmds;
		private object fCustomObj;

		private int fDefaultBtnIdx;
		protected bool fRegionUpdated = false;
		private Rectangle fHeaderRegion;
		private Rectangle fContentRegion = new Rectangle();
		private Rectangle fFooterRegion = new Rectangle();

		/// <summary>
		/// Widest button width after layout; every button is stretched to it, and PaintFooter
		/// positions buttons with it.
		/// </summary>
		private int fMaxBtnWidth;
		private string fTitle;
		/// <summary>
		/// Title lines that fit the header width; UpdateRegions fills them and PaintHeader reads
		/// them, so the header can only be painted after a layout.
		/// </summary>
		string[] fTitleLines;
		private Image fHeaderImage;

		protected abstract void PaintContent(SmartGraphics g, Rectangle clipRect);
		/// <summary>
		/// Receives the inner width chosen by UpdateRegions; the height returned goes straight into
		/// the dialog's total Height.
		/// </summary>
		protected abstract int MeasureContentHeight(int width);

		protected SmartDialog(string title, Image titleImage, SmartCommand[] cmds, int defaultBtnIdx) {
			// these 2 commands are important for draw the non backlit border on smartphone
			Commands = cmds;
			// Commands must be assigned first, because the default index check below reads
			// fCmds.Length.
			Title = title;
			HeaderImage = titleImage;
			fDefaultBtnIdx = defaultBtnIdx;
			// An out-of-range default, such as 4 with 2 commands, or any value when there are
			// none, falls back to the first button.
			if (fDefaultBtnIdx >= fCmds.Length || fDefaultBtnIdx < 0) fDefaultBtnIdx = 0;
		}
		protected SmartDialog(string title, SmartCommand[] commands, int defaultBtnIdx)
			: this(title, null, commands, defaultBtnIdx) {
		}
		protected SmartDialog(string title, Image titleImage)
			: this(title, titleImage, null, 0) {
		}
		~SmartDialog() {
			// for testing purpose only
		}
		protected internal override void OnShown() {
			base.OnShown();
			FocusedBtnIdx = fDefaultBtnIdx;
		}
		protected override void DoUpdate() {
			// Clears the field without Invalidate, then lays out again at once after the base
			// update.
			fRegionUpdated = false;
			base.DoUpdate();
			UpdateRegions(GraphicsUtils.GRAPHICS);
		}
		protected sealed override void PaintOverlay(SmartGraphics g, Rectangle clipRect) {
			if (!fRegionUpdated) UpdateRegions(GraphicsUtils.GRAPHICS);

			int x = X;
			int y = Y;

			// shadow
			Brush br = new SolidBrush(ColorScheme.DialogShadow);
			// Painted in this order: the shadow, then the border fill shifted back up-left over
			// it, then the body inset by the border width. The result is a one-pixel border with
			// the shadow showing along the right and bottom.
			g.FillRectangle(br, x + SHADOW_SHIFT, y + SHADOW_SHIFT, Width - SHADOW_SHIFT, Height - SHADOW_SHIFT);
			br.Dispose();

			// boarder
			br = new SolidBrush(ColorScheme.DialogBorder);
			g.FillRectangle(br, x, y, Width - SHADOW_SHIFT, Height - SHADOW_SHIFT);
			br.Dispose();

			// body
			br = new SolidBrush(ColorScheme.DialogBack);
			g.FillRectangle(br, x + BOARDER_WIDTH, y + BOARDER_WIDTH, Width - SHADOW_SHIFT - 2 * BOARDER_WIDTH, Height - SHADOW_SHIFT - 2 * BOARDER_WIDTH);
			br.Dispose();

			// Content is painted first, so the header and footer fills cover anything drawn
			// outside ContentRegion.
			PaintContent(g, clipRect);
			PaintHeader(g, clipRect);
			PaintFooter(g, clipRect);
		}
		private void UpdateRegions(SmartGraphics g) {
			if (fRegionUpdated) return;

			fFooterRegion.Width = 0;
			fFooterRegion.Height = 0;

			int tallestBtnInLine = 0;

			fMaxBtnWidth = 0;
			int idx = 0;
			// Adds one row per button, using the running maximum height: buttons 20 and 24 pixels
			// tall add 22 then 26, and the margin below brings the footer to 58.
			for (; idx < fButtons.Length; idx++) {
				if (fButtons[idx].Height > tallestBtnInLine)
					tallestBtnInLine = fButtons[idx].Height;

				if (fMaxBtnWidth < fButtons[idx].Width)
					fMaxBtnWidth = fButtons[idx].Width;

				if ((idx + 1) % MAX_NUM_OF_BTNS_PER_LINE == 0) {
					fFooterRegion.Height += tallestBtnInLine + MIN_BUTTON_Y_SPACING;
				}
			}

			// reset button width
			idx = 0;
			// Equal widths keep the column aligned.
			for (; idx < fButtons.Length; idx++) {
				fButtons[idx].Width = fMaxBtnWidth;
			}

			if (idx % MAX_NUM_OF_BTNS_PER_LINE != 0) {
				fFooterRegion.Height += tallestBtnInLine + MIN_BUTTON_Y_SPACING;
			}

			fFooterRegion.Height += BUTTON_BOARDER_MARGIN;

			int dialogMinWidth;
			// With more buttons than fit one line, the minimum is one button plus spacing on both
			// sides. Otherwise it is all buttons side by side: one 48-pixel button gives 48 + 2*2
			// = 52.
			if (fButtons.Length > MAX_NUM_OF_BTNS_PER_LINE)
				dialogMinWidth = fMaxBtnWidth + 2 * MIN_BUTTON_X_SPACING;
			else
				dialogMinWidth = fMaxBtnWidth * fButtons.Length
					+ (fButtons.Length + 1) * MIN_BUTTON_X_SPACING;


			// The inner width is derived from the current overlay width and only widened to fit
			// the buttons, so the dialog keeps its width or grows.
			int width = Width - 2 * BOARDER_WIDTH - SHADOW_SHIFT;
			if (width < dialogMinWidth) width = dialogMinWidth;

			fFooterRegion.Width = width;

			int fontHeight = FontHeight;

			int maxTextWidth = width - BUTTON_BOARDER_MARGIN;
			if (fFooterRegion.Height < DEFAULT_FOOTER_HEIGHT)
				fFooterRegion.Height = DEFAULT_FOOTER_HEIGHT;

			if (!AbstractImageResources.IsEmpty(HeaderImage)) {
				maxTextWidth -= HeaderImage.Width + HEADER_IMAGE_TEXT_SPACING;
			}
			ArrayList lines = StringUtils.SplitText(Font, Title, maxTextWidth);
			fTitleLines = (string[])lines.ToArray(typeof(string));

			fHeaderRegion.Width = width;
			// Each title line takes the font height plus one pixel above and below: two lines at
			// font height 12 give 2*(12+2) = 28.
			fHeaderRegion.Height = (fontHeight + 2 * TITLE_LINE_SPACING) * fTitleLines.Length;

			if (!AbstractImageResources.IsEmpty(HeaderImage)) {
				// The header is at least the image height plus 4, so a tall icon fits.
				fHeaderRegion.Height = fHeaderRegion.Height > HeaderImage.Height + 4 ? fHeaderRegion.Height : HeaderImage.Height + 4;
			}

			if (fHeaderRegion.Height < DEFAULT_HEADER_HEIGHT)
				fHeaderRegion.Height = DEFAULT_HEADER_HEIGHT;

			fContentRegion.Width = width;
			// Content is measured at the final inner width, once header and footer widths are
			// fixed.
			fContentRegion.Height = MeasureContentHeight(width);

			Width = width + 2 * BOARDER_WIDTH + SHADOW_SHIFT;
			Height = fContentRegion.Height + fFooterRegion.Height + fHeaderRegion.Height + 2 * BOARDER_WIDTH + SHADOW_SHIFT;
			// Centres the dialog; the shift halves the spare space, for example (240-200)>>1 = 20.
			X = (Renderer.VisibleRgnWidth - Width) >> 1;
			Y = (Renderer.VisibleRgnHeight - Height) >> 1;

			// Regions stack inside the border from the top (header, content, footer), and the
			// shadow strip stays outside them.
			int xx = X + BOARDER_WIDTH;
			int yy = Y + BOARDER_WIDTH;
			fHeaderRegion.X = xx;
			fHeaderRegion.Y = yy;

			fContentRegion.X = xx;
			fContentRegion.Y = yy + fHeaderRegion.Height;

			fFooterRegion.X = xx;
			fFooterRegion.Y = fContentRegion.Y + fContentRegion.Height;

			fRegionUpdated = true;
		}
		protected virtual void PaintHeader(SmartGraphics g, Rectangle clipRect) {
			int x = fHeaderRegion.X;
			int y = fHeaderRegion.Y;
			int width = fHeaderRegion.Width;
			int height = fHeaderRegion.Height;

			if (width <= 0 || height <= 0) return;

			Brush br = new SolidBrush(ColorScheme.DialogHeaderBack);
			g.FillRectangle(br, x, y, width, height);
			br.Dispose();

			// The image is left-aligned and vertically centred across the header, and the width
			// for the title text is then reduced.
			if (HeaderImage != null) {
				ImageUtils.DrawImage(g, HeaderImage, x + BOARDER_WIDTH, y, width, height, AbstractImageResources.MASK_IMG_ATTR, HAlign.LEFT, VAlign.CENTER, false);
				width -= HeaderImage.Width + HEADER_IMAGE_TEXT_SPACING;
				x += HeaderImage.Width + HEADER_IMAGE_TEXT_SPACING;
			}

			int xx = x;
			int yy = y;
			// Must match the line height used in UpdateRegions, so the title lines fill the header
			// exactly.
			int singleLineHeight = FontHeight + 2 * TITLE_LINE_SPACING;
			for (int i = 0; i < fTitleLines.Length; i++) {
				StringUtils.DrawString(g, fTitleLines[i], Font, ColorScheme.DialogHeaderFore,
					xx, yy, width, singleLineHeight, HAlign.CENTER, VAlign.CENTER);
				yy += singleLineHeight;
			}
		}
		protected virtual void PaintFooter(SmartGraphics g, Rectangle clipRect) {

			// the buttons are painted with this rect as the client rect as it has the same height as the rect and no boarder
			int x = fFooterRegion.X;
			int y = fFooterRegion.Y;
			int width = fFooterRegion.Width;
			int height = fFooterRegion.Height;

			if (width <= 0 || height <= 0) return;

			Brush br = new SolidBrush(ColorScheme.DialogFooterBack);
			g.FillRectangle(br, fFooterRegion.X, fFooterRegion.Y, width, height);
			br.Dispose();

			if (fButtons.Length == 0) return;

			int btnPerLine; // number of buttons per line
			btnPerLine = fButtons.Length < MAX_NUM_OF_BTNS_PER_LINE ? fButtons.Length : MAX_NUM_OF_BTNS_PER_LINE;

			// The spare width is split into btnPerLine+1 parts: with width 100 and 60-pixel
			// buttons, xGap is 20 and xOffset is x + 20.
			int xGap = (width - fMaxBtnWidth * btnPerLine) / (btnPerLine + 1); // horizontal gap between buttons
			int xOffset = x + ((width - fMaxBtnWidth * btnPerLine - xGap * (btnPerLine - 1)) >> 1); // x offset of the buttons in a line

			// calc the button x and y
			int xx = xOffset;
			int yy = y;
			int numLines = (int)System.Math.Ceiling((float)fButtons.Length / MAX_NUM_OF_BTNS_PER_LINE);
			// Usable height is shared equally between rows: a 58-pixel footer with 2 rows gives
			// (58-10)/2 = 24, and each button is centred vertically in its row.
			int btnLineHeight = (height - BUTTON_BOARDER_MARGIN) / numLines;
			for (int i = 0; i < fButtons.Length; i++) {
				// Buttons are repositioned on every paint, so the rectangles that stylus hit
				// testing uses are current only after the footer has been painted.
				fButtons[i].X = xx + ((fMaxBtnWidth - fButtons[i].Width) >> 1); // use fMaxBtnWidth instead of each btn's width
				fButtons[i].Y = yy + ((btnLineHeight - fButtons[i].Height) >> 1);
				fButtons[i].DoPaint(g, clipRect);
				if ((i + 1) % MAX_NUM_OF_BTNS_PER_LINE == 0) {
					yy += btnLineHeight;
					xx = xOffset; // for last line, centre align it, setting xx to xOffset
				} else {
					xx += fMaxBtnWidth + xGap;
				}
			}
		}
		protected internal override void OnKeyDown(object sender, KeyEventArgs e) {
			try {
				// Keys that are not handled return false, and exceptions are logged instead of
				// leaving the key event.
				e.Handled = NavigateButton(e.KeyCode);
			} catch (Exception t) {
				if (Logger.IsErrorEnabled) Logger.Error("SmartDialog OnKeyDown", t);
			}
		}
		private bool NavigateButton(Keys key) {
			bool ret = true;
			if (fButtons.Length == 0) return false;

			// With one button per line, the row equals the index and the column is 0.
			int btnIdx = FocusedBtnIdx / MAX_NUM_OF_BTNS_PER_LINE;
			int idxInBtnLine = FocusedBtnIdx % MAX_NUM_OF_BTNS_PER_LINE;

			int btnLines = (int)System.Math.Ceiling((float)fButtons.Length / MAX_NUM_OF_BTNS_PER_LINE);
			switch (key) {
				case Keys.Up:
					// Up from the first row wraps to the last button; other moves rely on the
					// FocusedBtnIdx setter to clamp, so Down on the last button stays put.
					if (btnIdx > 0)
						FocusedBtnIdx -= MAX_NUM_OF_BTNS_PER_LINE;
					else
						FocusedBtnIdx = fButtons.Length - 1;
					break;
				case Keys.Down:
					if (btnIdx < btnLines)
						FocusedBtnIdx += MAX_NUM_OF_BTNS_PER_LINE;
					break;
				case Keys.Left:
					if (FocusedBtnIdx > 0)
						FocusedBtnIdx--;
					break;
				case Keys.Right:
					if (FocusedBtnIdx < fButtons.Length - 1)
						FocusedBtnIdx++;
					break;
				case Keys.Enter:
					// FocusedBtn is non-null here because an empty button list returned earlier.
					FocusedBtn.OnButtonClicked();
					break;
				default:
					ret = false;
					break;
			}
			return ret;
		}
		public virtual void CommandFired(SmartCommand command, SmartCommandEventArgs e) {
			// By default any button closes the dialog; subclasses override this to act on the
			// command.
			Close();
		}
		protected override void ContributeMenuCmd(ArrayList cmds) {
			base.ContributeMenuCmd(cmds);
			// Offers the same commands on the menu, and since they share the listener, choosing
			// one there also reaches CommandFired.
			cmds.AddRange(Commands);
		}

		/* mouse/pen input handlers */

		protected internal override void OnMouseDown(object sender, MouseEventArgs e) {
			base.OnMouseDown(sender, e);

			// Event coordinates are relative to the overlay, so X and Y are added to compare them
			// with renderer-space rectangles.
			int x = e.X + X;
			int y = e.Y + Y;

			if (RectangleToRenderer.Contains(x, y)) {
				SelectBtnAt(x, y);
			}
		}
		protected internal override void OnMouseMove(object sender, MouseEventArgs e) {
			base.OnMouseMove(sender, e);

			int x = e.X + X;
			int y = e.Y + Y;

			// Dragging across buttons moves focus but fires nothing.
			if (RectangleToRenderer.Contains(x, y)) {
				SelectBtnAt(x, y);
			}
		}
		protected internal override void OnMouseUp(object sender, MouseEventArgs e) {
			base.OnMouseUp(sender, e);

			int x = e.X + X;
			int y = e.Y + Y;
			// Fires only on a tap that did not move; a release after a drag just leaves focus
			// where it is.
			if (RectangleToRenderer.Contains(x, y) && !MouseMoved) {
				if (SelectBtnAt(x, y))
					FocusedBtn.OnButtonClicked();
			}
		}
		private bool SelectBtnAt(int x, int y) {
			bool ret = false;
			for (int i = 0; i < fButtons.Length; i++) {
				// The first hit wins; a miss returns false, so the caller fires nothing.
				if (fButtons[i].RectangleToRenderer.Contains(x, y)) {
					FocusedBtnIdx = i;
					ret = true;
					break;
				}
			}
			return ret;
		}
		class SmartDialogButton : SmartDrawable {
			private const int DEFAULT_BUTTON_WIDTH = 30;
			private const int DEFAULT_BUTTON_HEIGHT = 6;
			private const int TEXT_MARGIN_X = 2;
			private const int TEXT_MARGIN_Y = 1;
			private const int BTN_BOARDER_WIDTH = 1;
			private SmartDialog fParent;
			private SmartCommand fCommand;
			private static readonly Font FONT = AbstractImageResources.DEFAULT_DLG_FONT;

			internal SmartDialogButton(SmartDialog parent, SmartCommand command) {
				fParent = parent;
				fCommand = command;
				Size size = StringUtils.MeasureString(fCommand.Text, Font);

				Width = size.Width + 2 * TEXT_MARGIN_X + 2 * BTN_BOARDER_WIDTH;
				// The minimum width is a fifth of the visible width, so a 240-pixel region gives
				// at least 48; the dialog later widens every button to the widest.
				if (Width < Renderer.VisibleRgnWidth / 5) Width = Renderer.VisibleRgnWidth / 5;

				Height = size.Height + 2 * TEXT_MARGIN_Y + 2 * BTN_BOARDER_WIDTH;
				if (Height < DEFAULT_BUTTON_HEIGHT) Height = DEFAULT_BUTTON_HEIGHT;
			}
			internal void OnButtonClicked() { fCommand.FireCommand(); }
			protected internal override void DoPaint(SmartGraphics g, Rectangle clipRect) {
				Brush br;
				int xx = X;
				int yy = Y;
				int ww = Width - BTN_BOARDER_WIDTH - BTN_BOARDER_WIDTH;
				int hh = Height - BTN_BOARDER_WIDTH - BTN_BOARDER_WIDTH;
				// Unfocused buttons get a two-tone edge, ButtonBorder2 on the top and left and
				// ButtonBorder on the bottom and right; focused buttons get a FocusedBtnBorder
				// fill with an inset FocusedBtnBack face.
				if (!Focused) {
					// background
					br = new SolidBrush(ColorScheme.ButtonBack);
					g.FillRectangle(br, xx, yy, Width, Height);
					br.Dispose();

					// boarder
					br = new SolidBrush(ColorScheme.ButtonBorder2);
					g.FillRectangle(br, xx, yy, Width, BTN_BOARDER_WIDTH);
					g.FillRectangle(br, xx, yy, BTN_BOARDER_WIDTH, Height);
					br.Dispose();

					br = new SolidBrush(ColorScheme.ButtonBorder);
					g.FillRectangle(br, xx, yy + Height - BTN_BOARDER_WIDTH, Width, BTN_BOARDER_WIDTH);
					g.FillRectangle(br, xx + Width - BTN_BOARDER_WIDTH, yy, BTN_BOARDER_WIDTH, Height);
					br.Dispose();
				} else {
					// background
					br = new SolidBrush(fParent.FocusedBtnBorder); // border color
					g.FillRectangle(br, xx, yy, Width, Height);
					br.Dispose();

					br = new SolidBrush(ColorScheme.FocusedBtnBack);
					g.FillRectangle(br, xx + BTN_BOARDER_WIDTH, yy + BTN_BOARDER_WIDTH, ww, hh);
					br.Dispose();
				}

				Color color;
				if (!Focused) color = ColorScheme.ButtonFore;
				else color = ColorScheme.FocusedBtnFore;

				// Text is centred in the area inside the one-pixel border.
				StringUtils.DrawString(g, fCommand.Text, Font, color, xx + BTN_BOARDER_WIDTH, yy + BTN_BOARDER_WIDTH,
					Width - BTN_BOARDER_WIDTH * 2, Height - BTN_BOARDER_WIDTH * 2,
					HAlign.CENTER, VAlign.CENTER);
			}
		}
	}
}
