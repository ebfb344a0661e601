/*
 * A splash-style canvas paints an icon with two centred text lines below it on an AntiqueWhite
 * background. Its "SIP" menu command switches the Windows CE on-screen input panel on and off
 * through coredll's SipShowIM. Any key press that the base class leaves unhandled calls
 * SwitchBack.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using System.Runtime.InteropServices;

using Microsoft.WindowsCE.Forms;

using Brinora.Telvonex.Smartui;
using Brinora.Telvonex.Resources;
using Brinora.Telvonex.Util;



namespace Brinora.Telvonex.Smartui
{
	public class TestCanvas : SmartCanvas
	{
        /// <summary>
        /// This is a native call into the Windows CE core library.
        /// </summary>
        [DllImport("coredll.dll", SetLastError=true)]
        private static extern bool SipShowIM(uint dwFlag); 
        
        private const uint SIPF_OFF=0;
		private const uint SIPF_ON=1;
		
		private SmartCommand fCmdSIP;
		private InputPanel fPnl;
		
		public TestCanvas()
		{
			fCmdSIP = new SmartCommand("SIP");
			fCmdSIP.Listener = this;
			
			fPnl = new InputPanel();
			fPnl.Enabled = false;
		}
		
		protected override void ContributeMenuCmd(System.Collections.ArrayList cmds)
		{
			base.ContributeMenuCmd(cmds);
			        
            cmds.Add(fCmdSIP);
		}
		
		/// <summary>
		/// prev holds the last flag sent; it starts at SIPF_ON, so the first command sends
		/// SIPF_OFF.
		/// </summary>
		uint prev = SIPF_ON;
		public override void CommandFired(SmartCommand command, SmartCommandEventArgs e)
		{
			base.CommandFired(command, e);
			if (e.Handled) return;
			
			if (command == fCmdSIP)
			{
				if (prev == SIPF_ON)
					prev = SIPF_OFF;
				else
					prev = SIPF_ON;
				
				SipShowIM(prev);
			}
		}
		
		protected override void PaintCanvas(SmartGraphics g, Rectangle clipRect)
		{
			int width = Size.Width;
			int height = Size.Height;
			Font font = SmartCanvas.Font;
			g.Clear(Color.AntiqueWhite);

			Image icon = ImageResources.INSTANCE.Get("TELVONEX_ICON");
			Color foreColor = ColorScheme.CanvasFore;
			int fontHeight = FontHeight;
			
			int x = 0;
			// The block is the icon plus four font heights, centred vertically; for example,
			// height 300, icon 100 and font 12 give (300-100-48)>>1 = 76.
			int y = (height - icon.Height - (fontHeight<<2)) >> 1;

			ImageUtils.DrawImage(g, icon, x, y, width, height, AbstractImageResources.MASK_IMG_ATTR, 
				HAlign.CENTER, VAlign.TOP, false);
			
			// One blank font line separates the icon from the first text line.
			y += icon.Height;
			y += fontHeight;
			
			StringUtils.DrawString(g, StringResources.INST.Get("TELVONEX"), 
				font, foreColor, x, y, width, height, HAlign.CENTER, VAlign.TOP);
			// The two text lines are two pixels further apart than one font height.
			y += fontHeight + 2;
			StringUtils.DrawString(g, StringResources.INST.Get("BRINORA") + " " + StringResources.INST.Get("YEAR"),
				font, foreColor, x, y, width, height, HAlign.CENTER, VAlign.TOP);
		}
		
		protected internal override void OnKeyDown(System.Object sender, KeyEventArgs e)
		{
			base.OnKeyDown(sender, e);
			if (e.Handled) return;
			
			SwitchBack();
		}

		protected internal override bool ShowSysMenu
		{
			get { return true; }
		}
		
		public override bool SuppressOverlay
		{
			get { return true; }
		}
	}
}
