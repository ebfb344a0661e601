/*
 * Draws one icon per session held by the session manager in a row across the widget, and turns a
 * tap on an inactive icon into a request to the owning component to open that session. DoPaint and
 * OnMouseUp work out the same layout independently. When the icons and margins fit, the row is
 * centred with a fixed step; otherwise the cells start at the left edge and split the width
 * evenly. The active session is drawn last, inside a frame whose colour shows whether the widget
 * has focus.
 */
using System;
using System.Drawing;

using System.Windows.Forms;

using Brinora.Telvonex.Smartui;
using Brinora.Telvonex.Resources;
using Brinora.Telvonex.Util;

namespace Brinora.Telvonex.Component.Chat
{

	public class ChatSessionWidget : SmartDrawable
	{
		private const int SESSION_IND_MARGIN = 2;

		private ChatSessionManager fSessionMgr;
		private Component fComponent;
		
		public ChatSessionWidget(Component component, ChatSessionManager manager)
		{
			fComponent = component;
			fSessionMgr = manager;
		}
		
		protected internal override void DoPaint(SmartGraphics g, Rectangle clipRect)
		{			
			// Nothing is drawn when the dirty area misses the widget; the clip set next is cleared
			// again by ResetClip at the end.
			if (!clipRect.IntersectsWith(RectangleToRenderer)) return;
			
			g.Clip = new Region(RectangleToRenderer);
			
			Color focusedColor;
			if (Focused) 
				focusedColor = Color.Black;
			else
				focusedColor = Color.FromArgb(0xcccccc);
			
			// Only the size of the "_IND" image sets the cell size and the vertical position; the
			// session icons are drawn at the positions it yields.
			Image channelInd = ImageResources.INST.Get("_IND");
			int channelIconWidth = channelInd.Width;
			int x;
			int y = Y + ((Height - channelInd.Height)>>1);
			int dx;
			// For example, a 16-pixel icon, 3 sessions and a margin of 2 give 3*18+2 = 56; a width
			// of 100 centres the row at X+22 with a step of 18, while a width of 40 gives x = X
			// and a step of 40/3 = 13.
			int totalWidth = fSessionMgr.Count * (channelIconWidth + SESSION_IND_MARGIN) + SESSION_IND_MARGIN;
			if (totalWidth > Width) 
			{
				// if there are too many cells in the widget, fit them into its width
				x = X;
				dx = Width / fSessionMgr.Count;
			}
			else 
			{
				// arrange the cells along the widget centre
				x = X + ((Width - totalWidth)>>1); 
				dx = channelIconWidth + SESSION_IND_MARGIN;
			}
			
			// Painting the active cell is put off until after the loop so its frame and icon sit
			// on top; if several sessions are active, the last one wins.
			int selectedX = -1;
			int selectedIndex = -1;
			for (int i = 0; i < fSessionMgr.Count; i++)
			{
				if (fSessionMgr.SessionAt(i).IsActive)
				{
					selectedX = x;
					selectedIndex = i;
				}
				else {
					ImageUtils.DrawImage(g, fSessionMgr.SessionAt(i).Icon, x, y, AbstractImageResources.MASK_IMG_ATTR);
				}
				x += dx;
			}

			if (selectedX >= 0)
			{
				// draw the active cell with focus
				using (Pen pen = new Pen(focusedColor))
				{
					// The frame lies one pixel outside the icon box on every side.
					g.DrawRectangle(pen, selectedX-1, y - 1, channelInd.Width + 1, channelInd.Height + 1);
				}
				ImageUtils.DrawImage(g, fSessionMgr.SessionAt(selectedIndex).Icon, selectedX, y, AbstractImageResources.MASK_IMG_ATTR);
			}
			g.ResetClip();
		}
		
		protected internal override void OnMouseDown(System.Object sender, MouseEventArgs e)
		{
			base.OnMouseDown(sender, e);
		}
		
		protected internal override void OnMouseUp(System.Object sender, MouseEventArgs e)
		{
			base.OnMouseUp(sender, e);
			
			// Only a tap counts, not the end of a drag.
			if (!MouseMoved)
			{
				// This repeats the layout from DoPaint so the hit areas match the drawn cells; a
				// change to one must be made in both.
				Image channelInd = ImageResources.INST.Get("_IND");
				int channelIconWidth = channelInd.Width;
				int x;
				int y = Y + ((Height - channelInd.Height)>>1);
				int dx;
				int totalWidth = fSessionMgr.Count * (channelIconWidth+SESSION_IND_MARGIN) + SESSION_IND_MARGIN;
				if (totalWidth > Width) 
				{
					x = X;
					dx = Width / fSessionMgr.Count;
				}
				else 
				{
					x = X + ((Width - totalWidth)>>1);
					dx = channelIconWidth + SESSION_IND_MARGIN;
				}

				if ((y <= e.Y) && (e.Y <= (y + channelInd.Height)))
				{				
					// The manager's lock keeps the count and the sessions stable while the cells
					// are walked.
					lock (fSessionMgr.SyncRoot) 
					{
						for (int i = 0; i < fSessionMgr.Count; i++)
						{
							if (fSessionMgr.SessionAt(i).IsActive)
							{
								// The active cell's hit area covers only the icon width, both ends
								// included, and touching it stops the scan.
								if ((x <= e.X) && (e.X <= (x + channelIconWidth)))
								{
									break; // do nothing if the selected item is touched
								}
							}
							else {
								// Inactive cells take the full step, with the right end excluded,
								// so next-door cells never both match.
								if ((x <= e.X) && (e.X < (x + dx)))
								{
									fComponent.OpenSessionAt(i);
								}
							}
							x += dx;
						}
					}
				}
			}
		}

		protected internal override void OnMouseMove(System.Object sender, MouseEventArgs e)
		{
			base.OnMouseMove(sender, e);
		}
	}
}
