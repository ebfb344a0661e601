/*
 * Base for everything drawn through the shared SmartRenderer: it holds a screen rectangle and
 * colours, tracks focus, shown state and whether a press moved, and gathers menu commands. Every
 * geometry setter ignores an unchanged value and otherwise raises Resize through OnResize. OnShown
 * and OnHidden raise Shown and Hidden only when the state really changes, so repeated calls raise
 * nothing. Subclasses supply DoPaint and add menu entries by overriding ContributeMenuCmd, which
 * MenuCmds calls again on each read.
 */
using System;
using System.Drawing;
using Brinora.Telvonex.Smartui;
using System.Windows.Forms;

using Brinora.Telvonex.Native;
using System.Collections;

namespace Brinora.Telvonex.Smartui
{
	public abstract class SmartDrawable : ISmartMenuCommandProvider
	{
		/// <summary>
		/// Colour scheme shared by all drawables, built once from the screen width that
		/// GetSystemMetrics reports.
		/// </summary>
		protected internal static readonly ISmartColorScheme ColorScheme = new DefaultColorScheme(MSCore.GetSystemMetrics(SM.CXSCREEN));
		protected internal static readonly SmartTimer Timer = SmartTimer.INSTANCE;
        /// <summary>
        /// MenuCmds returns this when nothing is contributed, so callers get an empty array instead
        /// of null and no new array is allocated.
        /// </summary>
        protected static readonly SmartCommand[] EmptyCommands = new SmartCommand[0];

		/// <summary>
		/// Only one drawable counts as focused at a time; Focus replaces it, and nothing here
		/// clears it.
		/// </summary>
		private static SmartDrawable gFocused = null;

		public event SmartEventHandler Shown;
		public event SmartEventHandler Hidden;
		public event SmartEventHandler Resize;

		public virtual bool Focused
		{
            get { return this == gFocused; }
		}

		public virtual int X
		{
			get { return fScreenRectangle.X; }
			set
			{
				if (fScreenRectangle.X == value) return;
				fScreenRectangle.X = value;
				OnResize();
			}
		}
		public virtual int Y
		{
			get { return fScreenRectangle.Y; }
			set
			{
				if (fScreenRectangle.Y == value) return;
				fScreenRectangle.Y = value;
				OnResize();
			}
		}
		public virtual int Width
		{
			get { return fScreenRectangle.Width; }
			set
			{
				if (fScreenRectangle.Width == value) return;
				fScreenRectangle.Width = value;
				OnResize();
			}
		}
		public virtual int Height
		{
			get { return fScreenRectangle.Height; }
			set
			{
				if (fScreenRectangle.Height == value) return;
				fScreenRectangle.Height = value;
				OnResize();
			}
		}
        /// <summary>
        /// Size and Location are compared and set as whole values, so changing both parts raises
        /// Resize once, while setting Width and then Height raises it twice.
        /// </summary>
        public virtual Size Size
        {
            get { return fScreenRectangle.Size; }
            set
            {
                if (fScreenRectangle.Size == value) return;
                fScreenRectangle.Size = value;
                OnResize();
            }
        }
        public virtual Point Location
        {
            get { return fScreenRectangle.Location; }
            set
            {
                if (fScreenRectangle.Location == value) return;
                fScreenRectangle.Location = value;
                OnResize();
            }
        }
		/// <summary>
		/// Replaces the whole rectangle at once, raising Resize only once.
		/// </summary>
		public virtual Rectangle RectangleToRenderer
		{
			get { return fScreenRectangle; }
			set
			{
				if (fScreenRectangle == value) return;
				fScreenRectangle = value;
				OnResize();
			}
		}
		public virtual Rectangle EffectiveMouseEventRgn
        {
			get { return fScreenRectangle; }
		}
		/// <summary>
		/// Always starts at the origin and uses the virtual Width and Height, so in a SmartCanvas
		/// it follows the renderer's region.
		/// </summary>
		public Rectangle ClientRectangle
		{ 
			get { return new Rectangle(0, 0, Width, Height);	}
		}
        public virtual Color BackColor
        {
            get { return fBackColor; }
            set { fBackColor = value; }
        }
        public virtual Color ForeColor
        {
            get { return fForeColor; }
            set { fForeColor = value; }
        }
		public bool InvokeNeeded 
		{
			get { return Renderer.InvokeNeeded;}
		}

		protected SmartRenderer Renderer
		{
			get	{return SmartRenderer.INST;}
		}

		/// <summary>
		/// Default drawable is 10x10 at the origin.
		/// </summary>
		public SmartDrawable() : this(0, 0, 10, 10) {}

		private bool fShown = false;
		private bool fMouseMoved = false;
		
		private System.Drawing.Rectangle fScreenRectangle;
		private System.Drawing.Color fForeColor;
		private System.Drawing.Color fBackColor;
		private System.Drawing.Point fPosMouseDown;
		
		/// <summary>
		/// Fields are assigned directly rather than through the properties, so building a drawable
		/// raises no Resize.
		/// </summary>
		public SmartDrawable(int x, int y, int width, int height){
            fScreenRectangle = new Rectangle();
			fScreenRectangle.X = x;
			fScreenRectangle.Y = y;
			fScreenRectangle.Height = height;
			fScreenRectangle.Width = width;
			fBackColor = System.Drawing.Color.White;
			fForeColor = System.Drawing.Color.Black;
		}
			
		/// <summary>
		/// Gives the renderer input focus and records this drawable as the focused one; it always
		/// returns true.
		/// </summary>
		public virtual bool Focus()
		{
			Renderer.Focus();
			gFocused = this;
			return true;
		}

		protected internal virtual void OnShown()
		{
			if (!fShown) {
				fShown = true;
				if (Shown != null) Shown(this, SmartEventArgs.Empty);
			}
		}
		
		protected internal virtual void OnHidden()
		{
			if (fShown) {
				fShown = false;
				if (Hidden != null) Hidden(this, SmartEventArgs.Empty);
			}
		}

		protected internal abstract void DoPaint(SmartGraphics g, System.Drawing.Rectangle clipRect);

		protected virtual void OnResize()
		{
			if (Resize != null) Resize(this, SmartEventArgs.Empty);
		}

		protected internal virtual void OnKeyDown(object sender, KeyEventArgs e){		
		}

		protected internal virtual void OnKeyUp(object sender, KeyEventArgs e)	{}

		protected bool MouseMoved
		{
			get {return fMouseMoved;}
		}

		protected Point MouseDownPos
		{
			get {return fPosMouseDown;}
		}

		/// <summary>
		/// Records the press point and resets the moved flag; OnMouseMove and OnMouseUp measure
		/// against this point.
		/// </summary>
		protected internal virtual void OnMouseDown(object sender, MouseEventArgs e)
		{
			fMouseMoved = false;
			fPosMouseDown = new Point(e.X, e.Y);
		}

		/// <summary>
		/// A difference equal to the threshold does not count as movement; only a strictly larger
		/// difference on either axis does, and the flag then stays true until the next mouse down.
		/// </summary>
		protected internal virtual void OnMouseUp(object sender, MouseEventArgs e)
		{
			if (Math.Abs(fPosMouseDown.X - e.X) > SmartConstants.MOUSE_MOVED_THRESHHOLD ||
				Math.Abs(fPosMouseDown.Y - e.Y) > SmartConstants.MOUSE_MOVED_THRESHHOLD)
			{
				fMouseMoved = true;
			}
		}

		/// <summary>
		/// Same test as OnMouseUp, so a drag that goes past the threshold and returns to the start
		/// still counts as moved.
		/// </summary>
		protected internal virtual void OnMouseMove(object sender, MouseEventArgs e)
		{
			if (Math.Abs(fPosMouseDown.X - e.X) > SmartConstants.MOUSE_MOVED_THRESHHOLD ||
				Math.Abs(fPosMouseDown.Y - e.Y) > SmartConstants.MOUSE_MOVED_THRESHHOLD)
			{
				fMouseMoved = true;
			}
		}

		public SmartCommand[] MenuCmds
		{
			get
			{
				// A new list is filled on each read, so contributions reflect the current state.
				ArrayList aCmds = new ArrayList();
				ContributeMenuCmd(aCmds);
				if (aCmds.Count == 0) return EmptyCommands;
				return (SmartCommand[])aCmds.ToArray(typeof(SmartCommand));
			}
		}

        /// <summary>
        /// Overrides append SmartCommand items to cmds; the base adds none.
        /// </summary>
        protected virtual void ContributeMenuCmd(ArrayList cmds) { }
    }
}
