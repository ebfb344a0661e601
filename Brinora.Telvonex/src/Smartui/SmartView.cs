using System.Drawing;

using Brinora.Telvonex;
using Brinora.Telvonex.Smartui;
using Brinora.Telvonex.Resources;
using Brinora.Telvonex.Smartui.CustContrl;
using Brinora.Telvonex.Util;

namespace Brinora.Telvonex.Smartui
{
	public abstract class SmartView : SmartCanvas
	{
		protected const int DEFAULT_HEADER_HEIGHT = 6; //pixel, the height of the default header region.
		protected const int DEFAULT_FOOTER_HEIGHT = 5; //pixel, the height of the default footer region.
		protected const int TITLE_SIDE_MARGIN = 10; //pixel, the left/right marigin of the title/header string.
		protected const int TITLE_INNER_MARGIN = 1; //pixel, the inner marign of the title string in vertical alignment
		protected const int TITLE_IMAGE_MARGIN = 3; //pixel, the marigin between the title and the string 

		protected const int WIDGET_RIGHT_MARGIN = 2; //pixel, the right marign of the widgets
		protected const int WIDGET_SPACING = 2; //pixel, the spacing between the widgets.

		private Image fHeaderImage;
		private string fTitle;
		private string[] fDisplayTitleLines; //Each line shall upto 1 element in this array.
		private Rectangle fHeaderRegion; //Header region, including icon + title
		private Rectangle fFooterRegion; //Footer region
		private Rectangle fContentRegion; //The region between the footer & header. The content of the concret class is suppose
		//to be rendered inside this region.

		private bool fTitleUpdated; //indicates whether the title has been wrapped and updated for the client.
		private bool fRegionUpdated; //indicates whether all the private regions have been updated for rendering.

		private HAlign fTitleHAlign;
		private VAlign fTitleVAlign;
		private bool fTitleTextWrap;
		
		public static int WIDGET_LEFT_MARGIN = 2;

		public virtual string Title
		{
			get{
				return fTitle;
			}
			set{
				if (value == null)
					fTitle = "";
				else
					fTitle = value;
				UpdateTitle();
			}
		}
		public bool TitleTextWrap
		{
			get
			{
				return fTitleTextWrap;
			}
			set
			{
				if (fTitleTextWrap == value)
					return;
				fTitleTextWrap = value;
				UpdateTitle();
			}
		}
		public HAlign TitleHAlign
		{
			get{ return fTitleHAlign;}
			set{fTitleHAlign = value;Invalidate();}
		}

		private VAlign TitleVAlign
		{
			get{return fTitleVAlign;}
			set{fTitleVAlign = value;Invalidate();}
		}

		public Image HeaderImage
		{
			get{
				return fHeaderImage;
			}
			set{
				fHeaderImage = value;
				UpdateTitle();
			}
		}
		
		protected bool RegionUpdated
		{
			get{ return fRegionUpdated;}
			set{fRegionUpdated = false;}
		}
		
		protected Rectangle ContentRegion
		{
			get{ return fContentRegion;}
		}
		
		protected Rectangle HeaderRegion
		{
			get{ return fHeaderRegion;}
		}
		
		protected Rectangle FooterRegion
		{
			get{return fFooterRegion;}
		}
		
		//Constructor, for SmartView, the title & titleImage is required.
		public SmartView(string title, Image headerImage):base()
		{
			fTitleTextWrap = true;
			fHeaderImage = headerImage;
			fContentRegion = new Rectangle();
			fFooterRegion = new Rectangle();
			fHeaderRegion = new Rectangle();
			fHeaderRegion.Width = Width;
			fContentRegion.Width = Width;
			fFooterRegion.Width = Width;
			fRegionUpdated = false;
			fTitleUpdated = false;
			
			Title = title;
			TitleHAlign = HAlign.CENTER;
			TitleVAlign = VAlign.CENTER;			
		}
		public SmartView(string title):this(title, null)
		{
		}
		public SmartView():this(null, null)
		{
		}

		~SmartView()
		{

		}

		protected override void OnRendererVisibleRgnChanged(SmartRendererVisibleRgnChangedEventArgs e)
		{
			base.OnRendererVisibleRgnChanged(e);
			
			if(e.HeightChanged)
				fRegionUpdated = false;
		}

		protected sealed override void PaintCanvas(SmartGraphics g, Rectangle clipRect)
		{
			if(!fRegionUpdated)
			{
				CalcRegions(g);
			}
			
			g.Clear(ColorScheme.CanvasBack);
			
			PaintContent(g, clipRect);
			
			PaintHeader(g, clipRect);
				
			PaintFooter(g, clipRect);			
		}
		
		protected void CalcHeaderFooterRegion(SmartGraphics g)
		{
//			(0, 0) _____________________________
//   			  	|  ICON       TITLE           |
//   			  	|_____________________________|

			fHeaderRegion.X = 0;
			fHeaderRegion.Y = 0;
			fHeaderRegion.Width = Width;//Always completely determined

			if(!fTitleUpdated)
				DoUpdateTitle();

			if(ShowHeader)
			{   
				//height calculation, the height of header region = max (icon height, title height)
				fHeaderRegion.Height = (FontHeight + WIDGET_SPACING) * fDisplayTitleLines.Length;//title height
				if (!AbstractImageResources.IsEmpty(HeaderImage))//including icon
				{	
					fHeaderRegion.Height = fHeaderRegion.Height >  (HeaderImage.Height + 4) ?fHeaderRegion.Height :  HeaderImage.Height + 4;
				}
								
				if (fHeaderRegion.Height < DEFAULT_HEADER_HEIGHT)
					fHeaderRegion.Height = DEFAULT_HEADER_HEIGHT;
			}
			else
			{
				fHeaderRegion.Height = 0;
			}
//			(0, fFooterRegion.Y)|----------------|
			fFooterRegion.X = 0;
			fFooterRegion.Width = Width;
			
			if(ShowFooter)
				fFooterRegion.Height = DEFAULT_FOOTER_HEIGHT;
			else
				fFooterRegion.Height = 0;
				
			fFooterRegion.Y = Height - fFooterRegion.Height;
		}
		
		protected virtual void CalcRegions(SmartGraphics g)
		{
			if(fRegionUpdated)
				return;

			int widgetAreaWidth = Width;
			int widgetAreaHeight = Height;
			
			CalcHeaderFooterRegion(g);

//			(0, fContentRegion.X)  ______________________
//		 						(0)|                      |(widgetAreaWidth)
//  					   			   |Title & Content Body 	  |
//                                                      |                      |
//the width of the panel is the width of       (fContentRegion.Y) ----------------------
//the widgetArea

			fContentRegion.X = 0;
			fContentRegion.Y = fHeaderRegion.Height;
			fContentRegion.Width = widgetAreaWidth;   
			fContentRegion.Height = fFooterRegion.Y - fContentRegion.Y; 
			
			fRegionUpdated = true;
		}

		protected virtual void PaintHeader(SmartGraphics g, Rectangle clipRect)
		{		
			if(!fHeaderRegion.IntersectsWith(clipRect))
				return;

			
if(!fTitleUpdated)
				DoUpdateTitle();
			
			int x = HeaderRegion.X;
			int y = HeaderRegion.Y;
			int w = HeaderRegion.Width;
			int refW = HeaderRegion.Width;
			int h = HeaderRegion.Height;
			
			if (refW <= 0 || h <= 0)
				return;
			//Clear the Title bar region..
			using(Brush brush = new SolidBrush(HeaderBackColor))
			{
				g.FillRectangle(brush, x, y, w, h);
			}
			
			if(!ShowHeader)
				return;

			int sx = x;
			int sy = y;
			
			if (HeaderImage != null)
			//draw the header icon
			{

				ImageUtils.DrawImage(g, HeaderImage, sx + TITLE_INNER_MARGIN, y, w, h, AbstractImageResources.MASK_IMG_ATTR, HAlign.LEFT, VAlign.CENTER, false);
				//adjust the start position of the title text
				
				w -= HeaderImage.Width + TITLE_IMAGE_MARGIN;
				sx += HeaderImage.Width + TITLE_IMAGE_MARGIN;
			}
			
			int titleLineHeight = FontHeight + WIDGET_SPACING;
			for (int i = 0; i < fDisplayTitleLines.Length; i++)
			{
				StringUtils.DrawString(g, fDisplayTitleLines[i], Font, HeaderForeColor, sx, sy, w, titleLineHeight, TitleHAlign, TitleVAlign);
				sy += titleLineHeight;
			}
			
			using (Pen pen = new Pen(ColorScheme.HeaderFooterContentSeperator))
			{
				g.DrawLine(pen, x, y + h - 1, x + refW, y + h - 1);
			}			
		}
		
		protected virtual void PaintFooter(SmartGraphics g, Rectangle clipRect)
		{			
			if(!fFooterRegion.IntersectsWith(clipRect))
				return;
			
			int x = FooterRegion.X;
			int y = FooterRegion.Y;
			int w = FooterRegion.Width;
			int h = FooterRegion.Height;
			if (w <= 0 || h <= 0 || !ShowFooter)
				return;
			
			//Clear the Title bar region..
			using(Brush brush = new SolidBrush(FooterBackColor))
			{
				g.FillRectangle(brush, x, y, w, h);
			}

			using (Pen pen = new Pen(ColorScheme.HeaderFooterContentSeperator))
			{
				g.DrawLine(pen, x, y, x + w, y);
			}
		}

		protected override void DoUpdate()
		{
			base.DoUpdate();
			
			fRegionUpdated = false;
			CalcRegions(GraphicsUtils.GRAPHICS);
			
			OnContentChanged();
		}
		
		protected virtual void PaintContent(SmartGraphics g, Rectangle clipRect)
		{
		}

		protected virtual bool ShowFooter
		{
			get{return false;}
		}

		protected virtual bool ShowHeader
		{
			get{return true;}
		}

		protected virtual Color ShadowColor
		{
			get{return ColorScheme.HeavyShadow;}
		}

		protected virtual Color HeaderBackColor
		{
			get{return ColorScheme.DocumentViewHeaderBack;}
		}
		protected virtual Color HeaderForeColor
		{
			get{return ColorScheme.DocumentViewHeaderFore;}
		}
		protected virtual Color FooterBackColor
		{
			get{return ColorScheme.DocumentViewFooterBack;}
		}

		protected virtual Color FooterForeColor
		{
			get{return ColorScheme.DocumentViewFooterFore;}
		}

		protected void LayoutWidget()
		{
			if(!fRegionUpdated)
				CalcRegions(GraphicsUtils.GRAPHICS);
				
       		int x = fContentRegion.X;
       		int y = fContentRegion.Y;
       		                            
       		//account for the width of the scrollbar..
       		int visWidth = fContentRegion.Width - WIDGET_LEFT_MARGIN - SmartView.WIDGET_RIGHT_MARGIN - ScrollBarControl.DEFAULT_WIDTH;
       		x += WIDGET_LEFT_MARGIN;
       		y += SmartView.WIDGET_SPACING;
       		
			int newX=0;

   			foreach(SmartWidget widget in Widgets)
   			{
   				if (widget.Visible)
   				{   					
	       			switch(widget.Align)
	       			{
	       			case HAlign.LEFT:
						widget.Location = new Point(x, y);
	       				widget.Width = visWidth;
	       				break;
	       			case HAlign.CENTER:
	       				if ((visWidth - widget.Width)/2 > 0 && (visWidth - widget.Width)/2 < visWidth)
	       					newX = (visWidth - widget.Width)/2;
	       				else
	       					newX = 0;
	       				
	       				widget.Location = new Point(x + newX, y);
	       				break;
	       			case HAlign.RIGHT:
	       				if (visWidth - widget.Width > 0 && visWidth - widget.Width < visWidth )
	       					newX = visWidth - widget.Width;
	       				else
	       					newX = 0;
	       					
	       				widget.Location = new Point(x + newX, y);
	       				break;
	       			default:
	       				widget.Location = new Point(x, y);
	       				widget.Width = visWidth;
	       				break;
	       			}
		       		y += widget.Height + SmartView.WIDGET_SPACING;
				}
   			}

			if (Visible)
			{
	   			Renderer.UpdateScrollBar();      				   			   			 
			}
		}
		
		protected override void DoRelease()
		{
			base.DoRelease();			

			fDisplayTitleLines = null;
		}
   		
   		protected void UpdateTitle()
   		{
   			fTitleUpdated = false;
   			fRegionUpdated = false;
   		}
   			
   		private void DoUpdateTitle()
   		{
   			if(fTitleUpdated)
   				return;
   			
			int w = Width - TITLE_SIDE_MARGIN * 2;//there are 10 pixels on each side of the title region for margin
			
			//if the icon exists, it will occupy some of the title space
			if (!AbstractImageResources.IsEmpty(HeaderImage))
			{
				w -= HeaderImage.Width + TITLE_IMAGE_MARGIN;
			}

			if(fTitleTextWrap)
			{
				System.Collections.ArrayList lines = StringUtils.SplitText(Font, Title, w);
				fDisplayTitleLines = (string [])lines.ToArray(typeof(string));
			}
			else
			{
				fDisplayTitleLines = new string[1];
				fDisplayTitleLines[0] = StringUtils.TrimTextToWidth(Font, Title, w);
			}
				
			fTitleUpdated = true;
   		}
	}
}
