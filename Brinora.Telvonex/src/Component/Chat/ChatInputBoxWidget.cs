/*
 * Wraps a WinForms TextBox in a small native control (ChatInputBox) and exposes that control to
 * the smart UI layer through NativeControl, forwarding input mode, selection and caret scrolling
 * to the inner TextBox. Key events from the TextBox are re-raised on the container, except a
 * carriage-return KeyPress, which is swallowed. On PPC the container also lays out and paints a
 * text-only send caption at its right edge, and a press-and-release inside that area raises
 * OnKeyDown with Keys.Return, so listeners treat it like the Return key. Elsewhere the send region
 * stays empty and the TextBox fills the full width.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Brinora.Telvonex.Smartui;
using Brinora.Telvonex.Native;
using Brinora.Telvonex.Util;

namespace Brinora.Telvonex.Component.Chat
{
    public class ChatInputBoxWidget : SmartWidget
	{
        /// <summary>
        /// The smart layer places and shows this control; DoPaint is left empty because the control
        /// paints itself.
        /// </summary>
        internal override Control NativeControl
        {
            get
            {
                return fInputBox;
            }
        }

		/// <summary>
		/// Write-only: the enum is cast to uint and passed to MSCore with the inner TextBox, not
		/// the container.
		/// </summary>
		public InputMode InputMode
		{
			set
			{
				MSCore.SetInputMode(fInputBox.TextBox,(uint)value);
			}
		}
	
    	public int SelectionStart
		{
			get
			{
				return fInputBox.SelectionStart;
			}
			set
			{
				fInputBox.SelectionStart = value;
			}
		}

        private ChatInputBox fInputBox;

        public ChatInputBoxWidget()
        {
            fInputBox = new ChatInputBox();
        }

		public void ScrollToCaret()
		{
			fInputBox.ScrollToCaret();
        }

        internal protected override void DoPaint(SmartGraphics g, Rectangle clipRect)
        {
            //the child is a native control, no painting is needed
        }

        internal protected override void OnMouseDown(object sender,MouseEventArgs e)
        {
                base.OnMouseDown(sender,e);
        }

        /// <summary>
        /// Container control that owns the TextBox and the send region and decides their layout in
        /// OnResize.
        /// </summary>
        private class ChatInputBox : Control
        {
			/// <summary>
			/// These statics are read once when the type initializes, so later changes to the
			/// shared scheme or font are not picked up.
			/// </summary>
			private static readonly ISmartColorScheme ColorScheme = SmartDrawable.ColorScheme;
			private static readonly Font Font = SmartCanvas.Font;
			private static readonly int FontHeight = SmartCanvas.FontHeight;

			/// <summary>
			/// With the border margins at 0 the border rectangle is drawn on the control's
			/// outermost pixels.
			/// </summary>
			private const int ELEMENT_BOARDER_MARGIN_X = 0;
            private const int ELEMENT_BOARDER_MARGIN_Y = 0;            
			private const int BTN_TEXTBOX_SPACING = 2;
			private const int SEND_BTN_INNER_TEXT_MARGIN = 1;
			private const int SEND_BTN_BOARDER_WIDTH = 1;

			private TextBox fTextBox;
            /// <summary>
            /// Stays Rectangle.Empty off PPC; DrawBtn's early return and both mouse hit tests rely
            /// on that.
            /// </summary>
            private Rectangle fSendBtnRgn;

            private string fCaption;
            override public string Text
            {
                get
                {
                    return fTextBox.Text;
                }
                set
                {
                    fTextBox.Text = value;
                }
            }

            public int SelectionStart
            {
                get
                {
                    return fTextBox.SelectionStart;
                }
                set
                {
                    fTextBox.SelectionStart = value;
                }
            }

            public TextBox TextBox
            {
                get
                {
                    return fTextBox;
                }
            }

            /// <summary>
            /// Set on mouse down and read on mouse up, so a click only counts if it both starts and
            /// ends on the send region.
            /// </summary>
            private bool fPressedOnBtn = false;
			public ChatInputBox()
			{
				fCaption = StringResources.INST.Get("SEND");
                fTextBox = new TextBox();
				fTextBox.Font = Font;
                fTextBox.ForeColor = ColorScheme.CanvasFore;
                fTextBox.BackColor = ColorScheme.CanvasBack;
				MSCore.SetInputMode(fTextBox,0);
                Controls.Add(fTextBox);

				fTextBox.KeyDown += OnTextBoxKeyDown;
				fTextBox.KeyPress += OnTextBoxKeyPress;
				fTextBox.KeyUp += OnTextBoxKeyUp;
								
				UpdateHeight();
			}

			private void OnTextBoxKeyUp(object sender, KeyEventArgs e)
			{
				OnKeyUp(e);
			}

			private void OnTextBoxKeyPress(object sender, KeyPressEventArgs e)
			{
				// The carriage return is marked handled and not re-raised, so the TextBox gets no
				// Enter character and container KeyPress listeners never see it; KeyDown for
				// Return is still forwarded.
				if (e.KeyChar == '\r')
				{
					e.Handled = true;
				}
				else
				{
					OnKeyPress(e);
				}
			}

			private void OnTextBoxKeyDown(object sender, KeyEventArgs e)
			{
				OnKeyDown(e);
			}

			/// <summary>
			/// On PPC the target is FontHeight + 4 (a FontHeight of 13 gives 17), but never less
			/// than the TextBox's own height; off PPC h stays 0, so the TextBox height is used.
			/// </summary>
			private void UpdateHeight()
			{
				int h = 0;
				if (EnvironmentEx.IsPPC)
				{
					h = FontHeight + 4;
				}

				if (h < fTextBox.Height)
					h = fTextBox.Height;				

				Height = h;
			}

			public void ScrollToCaret()
			{
				fTextBox.ScrollToCaret();
			}

			protected override void OnGotFocus(EventArgs e)
			{
				base.OnGotFocus (e);
				fTextBox.Focus();
			}

			/// <summary>
			/// Example on PPC: Width 200 and a caption 30 wide give a send region 34 wide at X 166,
			/// and the TextBox gets 200 - 0 - 2 - 34 = 164.
			/// </summary>
			protected override void OnResize(EventArgs e)
			{
				base.OnResize (e);
				if (EnvironmentEx.IsPPC)
				{
					fSendBtnRgn.Height = Height;
					fSendBtnRgn.Width = 2 + StringUtils.MeasureString(fCaption,Font).Width + 2;
					fSendBtnRgn.X = Width - fSendBtnRgn.Width;
					fSendBtnRgn.Y = 0; 
				}
				else
				{
					fSendBtnRgn = Rectangle.Empty;
				}

				fTextBox.Top = 0;
				fTextBox.Left = 0;
				fTextBox.Height = Height;
				if (EnvironmentEx.IsPPC)
				{
					fTextBox.Width = Width - fTextBox.Left - BTN_TEXTBOX_SPACING - fSendBtnRgn.Width;
				}
				else
				{
					fTextBox.Width = Width - fTextBox.Left;
				}
			}

			/// <summary>
			/// Skipped because OnPaint clears the whole surface itself.
			/// </summary>
			protected override void OnPaintBackground(PaintEventArgs e)
			{
				//prevent flicker
			}

			protected override void OnPaint(PaintEventArgs e)
			{
				Graphics g = e.Graphics;
				{
					// Clear first, then the caption, then the border last so the caption cannot
					// overwrite it.
					g.Clear(ColorScheme.CanvasBack);
					DrawBtn(g);
					
					using(Pen p = new Pen(ColorScheme.InputBoxBorder))
					{
						// Width and height are reduced by 1 because DrawRectangle covers one pixel
						// beyond the given size on the right and bottom.
						g.DrawRectangle(p,ELEMENT_BOARDER_MARGIN_X,ELEMENT_BOARDER_MARGIN_Y,
							Width-1-ELEMENT_BOARDER_MARGIN_X*2,Height-1-ELEMENT_BOARDER_MARGIN_Y*2);
					}
				}
			}

			/// <summary>
			/// Clips to the send region so a long caption cannot spill onto the TextBox area, and
			/// offsets the text by border width plus inner margin (2 px).
			/// </summary>
			private void DrawBtn(Graphics g)
			{
				if (fSendBtnRgn.IsEmpty) return;

				g.Clip = new Region(fSendBtnRgn);
				int borderOffset = SEND_BTN_BOARDER_WIDTH + SEND_BTN_INNER_TEXT_MARGIN; 
				int x = fSendBtnRgn.X + borderOffset;
				int y = fSendBtnRgn.Y + borderOffset;			
				Brush textBrush = new SolidBrush(ColorScheme.ButtonFore);
				g.DrawString(fCaption,Font,textBrush,x,y);
				
				textBrush.Dispose();
				g.ResetClip();
			}

			protected override void OnMouseDown(MouseEventArgs e)
			{
				base.OnMouseDown (e);
				fPressedOnBtn = fSendBtnRgn.Contains(e.X,e.Y);
			}

			protected override void OnMouseUp(MouseEventArgs e)
			{
				base.OnMouseUp (e);								
				// Raises OnKeyDown on this control, so KeyDown listeners see the same Keys.Return
				// they get from the TextBox.
				if (fPressedOnBtn && fSendBtnRgn.Contains(e.X,e.Y))
				{					
					OnKeyDown(new KeyEventArgs(Keys.Return));
				}
			}

			protected override void OnMouseMove(MouseEventArgs e)
			{
				base.OnMouseMove (e);
			}
		}
	}
}
