/*
 * Provides a dialog that shows wrapped, centered text, and a message box built on it that maps its
 * buttons to result flags. SmartTextDialog splits its text into lines for a given width and caches
 * them until the text or layout changes. It uses that cache both to measure the content height and
 * to paint. SmartMsgBox turns the bits of a style value into commands in a fixed order and keeps a
 * parallel array of their flags. When one of its own commands fires, it stores that flag as Result
 * and raises GotResult.
 */
using System.Collections;
using System.Drawing;
using Brinora.Telvonex.Resources;
using Brinora.Telvonex.Util;

namespace Brinora.Telvonex.Smartui
{
	public abstract class SmartTextDialog : SmartGlowingDlg
	{
		private const int TEXT_BOUNDARY_MARGIN_X	= 2,
			TEXT_BOUNDARY_MARGIN_Y	= 3,
			TEXT_LINE_SPACING		= 1;
			
		private string			fText;
		
		private string[]		fTextLines;
		private bool			fTextLineUpdated;
		
		private Color			fTextColor;

		public string Text
		{
			get { return fText; }
			set 
			{
				// Setting the same string does nothing. Otherwise null becomes an empty string,
				// and both the line cache and the region are marked stale so the next layout
				// splits and measures again.
				if (fText == value)
					return;
					
				if (value == null)
        			fText = "";
        		else
					fText 		= value;
					
				fTextLineUpdated	= false;
				RegionUpdated 	= false;
			}
		}
		
		protected virtual Color TextColor
		{
			get { return fTextColor; }
			set 
			{
				fTextColor = value;
			}
		}
		
		public SmartTextDialog(string title, Image titleImage, string text) 
			: base(title, titleImage)
		{
			Text = text;
        	TextColor = SmartDrawable.ColorScheme.MsgBoxFore;
			
			fTextLineUpdated	= false;
		}
		
		protected override void DoUpdate()
		{
			// Cleared before the base update, so the lines are split again for the current content
			// width.
			fTextLineUpdated 	= false;
			
			base.DoUpdate();
			
			UpdateTextLines(ContentRegion.Width);
		}
		
		protected override void PaintContent(SmartGraphics g, System.Drawing.Rectangle clipRect)
		{
        	int     x           = ContentRegion.X,
            		y           = ContentRegion.Y,
            		width       = ContentRegion.Width,
					height      = ContentRegion.Height;
            	
        	int 	textHeight 		= SmartOverlay.FontHeight + TEXT_LINE_SPACING;
			int		textLeftMargin	= x + TEXT_BOUNDARY_MARGIN_X;
			int		textTopMargin	= y + (height - (1 + fTextLines.Length * textHeight) >> 1);
			
        	for (int i = 0; i < fTextLines.Length; i++)
        	{
				// Each line is centered within the content width less the left and right margins.
				StringUtils.DrawString(g, fTextLines[i], SmartOverlay.Font, TextColor,
					textLeftMargin, textTopMargin, width - (TEXT_BOUNDARY_MARGIN_X << 1), textHeight, HAlign.CENTER, VAlign.CENTER);
					
				textTopMargin	+= textHeight;
        	}
		}
		
		protected override int MeasureContentHeight(int width)
		{
        	if (!fTextLineUpdated)
				UpdateTextLines(width - (TEXT_BOUNDARY_MARGIN_X << 1));

			// Allows FontHeight plus 2 pixels per line, plus the top and bottom margins. With
			// FontHeight 12 and 3 lines that is 14 * 3 + 6 = 48.
			return (2 + SmartOverlay.FontHeight) * fTextLines.Length + (TEXT_BOUNDARY_MARGIN_Y << 1);
		}
		
		private void UpdateTextLines(int width)
		{
			// The cached lines stay until the Text setter or DoUpdate clears the flag, so
			// whichever width arrives first after that decides the split.
			if (fTextLineUpdated) return;
			
			ArrayList lines = StringUtils.SplitText(SmartOverlay.Font, fText, width);
			fTextLines = (string[]) lines.ToArray(typeof(string));
			
			fTextLineUpdated = true;
		}
	}
	
	public class SmartMsgBox : SmartTextDialog
	{
		public static SmartMsgBox Info(string message)
		{
			return new SmartMsgBox(StringResources.INST.Get("INFORMATION"), message, SmartMsgBoxStyle.OK);
		}
		
		public static SmartMsgBox Error(string message)
		{
			return new SmartMsgBox(StringResources.INST.Get("ERROR"), message, SmartMsgBoxStyle.OK);
		}
		
		public static SmartMsgBox Confirm(string message)
		{
			return new SmartMsgBox(StringResources.INST.Get("CONFIRM"), message, SmartMsgBoxStyle.YES_NO);
		}
		public static SmartMsgBox ConfirmMultiple(string message)
		{
			return new SmartMsgBox(StringResources.INST.Get("CONFIRM"), message, SmartMsgBoxStyle.YES_NO|SmartMsgBoxStyle.YESTOALL|SmartMsgBoxStyle.NOTOALL);
		}

		private SmartMsgBoxStyle[]				fBtnTypes;
		private SmartMsgBoxStyle 				fResult;
		
		public SmartMsgBoxStyle Result
		{
			get {	return fResult;	}
		}

		public event SmartMsgBoxEventHandler GotResult;

		/// <summary>
		/// Buttons are added in the fixed order Yes, No, OK, Cancel, Yes to all, No to all, however
		/// the flags were combined. fBtnTypes and Commands are built side by side, so the same
		/// index names a button's command and its flag.
		/// </summary>
		public SmartMsgBox(string title, Image titleImage, string text, SmartMsgBoxStyle style) : base(title, titleImage, text)
		{
			ArrayList 		cmds = new ArrayList(10);
			ArrayList					btns = new ArrayList(10);
			
			if ((style & SmartMsgBoxStyle.YES) != 0)
			{
				btns.Add(SmartMsgBoxStyle.YES);
				cmds.Add(new SmartCommand(StringResources.INST.Get("YES")));
			}
			if ((style & SmartMsgBoxStyle.NO) != 0)
			{
				btns.Add(SmartMsgBoxStyle.NO);
				cmds.Add(new SmartCommand(StringResources.INST.Get("NO")));
			}
			if ((style & SmartMsgBoxStyle.OK) != 0)
			{
				btns.Add(SmartMsgBoxStyle.OK);
				cmds.Add(new SmartCommand(StringResources.INST.Get("OK")));
			}   
			if ((style & SmartMsgBoxStyle.CANCEL) != 0)
			{
				btns.Add(SmartMsgBoxStyle.CANCEL);
				cmds.Add(new SmartCommand(StringResources.INST.Get("CANCEL")));
			}
			if ((style & SmartMsgBoxStyle.YESTOALL) != 0)
			{
				btns.Add(SmartMsgBoxStyle.YESTOALL);
				cmds.Add(new SmartCommand(StringResources.INST.Get("YESTOALL")));
			}
			if ((style & SmartMsgBoxStyle.NOTOALL) != 0)
			{
				btns.Add(SmartMsgBoxStyle.NOTOALL);
				cmds.Add(new SmartCommand(StringResources.INST.Get("NOTOALL")));
			}
			
			// NONE remains the result until one of the box's own commands fires.
			fResult = SmartMsgBoxStyle.NONE;
			fBtnTypes = (SmartMsgBoxStyle[]) btns.ToArray(typeof(SmartMsgBoxStyle));
			Commands  = (SmartCommand[]) cmds.ToArray(typeof(SmartCommand));
		}

		public SmartMsgBox(string title, string text, SmartMsgBoxStyle style) : this(title, null, text, style)
		{}
		

		~SmartMsgBox()
		{
		}

		/// <summary>
		/// The base class gets the command first. If it marks the event handled, Result stays
		/// unchanged and no event is raised.
		/// </summary>
		public override void CommandFired(SmartCommand command, SmartCommandEventArgs e)
		{
			base.CommandFired(command, e);
			
			if (e.Handled) return;
			
			// find btn index of the command clicked
			int i = 0;
			for (; i < Commands.Length; i++)
			{
				if (Commands[i] == command)
					break;
			}

			// yep, found the command among the defined commands
			if (i < Commands.Length)
			{
				// A command found in Commands stores its flag and raises GotResult. Any other
				// command resets Result to NONE without raising the event.
				fResult = fBtnTypes[i];
				
				if (GotResult != null)
				{
					GotResult(this);
				}
			}
			else
			{
				fResult = SmartMsgBoxStyle.NONE;
			}
		}
	}
}
