/*
 * Presents a native Windows Forms control through the SmartDrawable interface. Every geometry,
 * colour, font, text, enabled and focus property reads and writes the control returned by the
 * abstract NativeControl getter, so a subclass supplies that one control and inherits the rest.
 * Focus, key and mouse events are forwarded by attaching subscribers directly to the native
 * control. Visibility and alignment are also kept in fields here. Visibility is written through to
 * the native control as well, while alignment stays local for whatever container reads it.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Brinora.Telvonex.Util;

namespace Brinora.Telvonex.Smartui
{
    public abstract class SmartWidget : SmartDrawable, IDisposable
    {
        /// <summary>
        /// Cached copy of the last Visible value. The Visible getter returns this field rather than
        /// asking the native control.
        /// </summary>
        private bool fVisible;
        private bool fDisposed;
        /// <summary>
        /// Horizontal alignment that stays in this object and is never applied to the native
        /// control. The parameterless constructor starts it at HAlign.LEFT.
        /// </summary>
        private HAlign fAlign;

        /// <summary>
        /// The finalizer runs only if Dispose was never called, because Dispose suppresses
        /// finalization. It passes false to mark this as the finalizer path.
        /// </summary>
        ~SmartWidget()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            // Suppressing finalization after the explicit call keeps the finalizer from running
            // the dispose logic a second time.
            GC.SuppressFinalize(this);
        }

        #region INTERNAL

        // task added to the thread to dispose a control
        private class DisposeTask
        {
            private Control fCtrlToDispose;
            internal readonly EventHandler TaskEventHandler;

            public DisposeTask(Control ctrl)
            {
                fCtrlToDispose = ctrl;
                TaskEventHandler = new EventHandler(TaskFunc);
            }

            private void TaskFunc(object sender, EventArgs args)
            {
                fCtrlToDispose.Dispose();
            }
        }

        /// The native control peer of this object
        internal abstract System.Windows.Forms.Control NativeControl { get; }

        /// New style event system
        #region NEWEVENT

        public event EventHandler GotFocus
        {
            // Handlers are attached to the native control itself, so when the event fires the
            // sender argument is the native control, not this widget. The same holds for every
            // event below.
            add
            {
                // The lock makes concurrent subscribe and unsubscribe calls take turns.
                // NativeControl is read once for the lock and again for the subscription, so the
                // getter must return the same instance every time for both to apply to one object.
                lock (NativeControl)
                {
                    NativeControl.GotFocus += value;
                }
            }
            remove
            {
                lock (NativeControl)
                {
                    NativeControl.GotFocus -= value;
                }
            }
        }

        public event EventHandler LostFocus
        {
            add
            {
                lock (NativeControl)
                {
                    NativeControl.LostFocus += value;
                }
            }
            remove
            {
                lock (NativeControl)
                {
                    NativeControl.LostFocus -= value;
                }
            }
        }

        public event KeyEventHandler KeyDown
        {
            add
            {
                lock (NativeControl)
                {
                    NativeControl.KeyDown += value;
                }
            }
            remove
            {
                lock (NativeControl)
                {
                    NativeControl.KeyDown -= value;
                }
            }
        }

        public event KeyEventHandler KeyUp
        {
            add
            {
                lock (NativeControl)
                {
                    NativeControl.KeyUp += value;
                }
            }
            remove
            {
                lock (NativeControl)
                {
                    NativeControl.KeyUp -= value;
                }
            }
        }

        public event MouseEventHandler MouseUp
        {
            add
            {
                lock (NativeControl)
                {
                    NativeControl.MouseUp += value;
                }
            }
            remove
            {
                lock (NativeControl)
                {
                    NativeControl.MouseUp -= value;
                }
            }
        }

        public event MouseEventHandler MouseDown
        {
            add
            {
                lock (NativeControl)
                {
                    NativeControl.MouseDown += value;
                }
            }
            remove
            {
                lock (NativeControl)
                {
                    NativeControl.MouseDown -= value;
                }
            }
        }
        #endregion NEWEVENT
        #endregion INTERNAL

        #region ABSTRACT
        /// <summary>
        /// All geometry properties below store nothing here. The native control is the only place
        /// size and position live, so reading them back always reflects what the native control
        /// accepted.
        /// </summary>
        public override Size Size
        {
            set
            {
                NativeControl.Size = value;
            }
            get
            {
                return NativeControl.Size;
            }
        }

        public override Point Location
        {
            set
            {
                NativeControl.Location = value;
            }
            get
            {
                return NativeControl.Location;
            }
        }

        public override int X
        {
            set
            {
                // Point is a struct and Location returns a copy, so the X coordinate cannot be
                // changed in place. A new Point keeps the current Y and replaces X, for example
                // (5, 8) with X = 12 becomes (12, 8).
                NativeControl.Location = new Point(value, NativeControl.Location.Y);
            }
            get
            {
                return NativeControl.Location.X;
            }
        }

        public override int Y
        {
            set
            {
                // Same approach as X: the current X is kept and only Y is replaced.
                NativeControl.Location = new Point(NativeControl.Location.X, value);
            }
            get
            {
                return NativeControl.Location.Y;
            }
        }

        public override int Height
        {
            set
            {
                NativeControl.Height = value;
            }
            get
            {
                return NativeControl.Height;
            }
        }


        public override int Width
        {
            set
            {
                NativeControl.Width = value;
            }
            get
            {
                return NativeControl.Width;
            }
        }

        public override Rectangle RectangleToRenderer
        {
            set
            {
                // Bounds sets position and size in one assignment. This avoids the two separate
                // updates that setting Location and then Size would cause.
                NativeControl.Bounds = value;
            }
            get
            {
                return NativeControl.Bounds;
            }
        }

        public override Color BackColor
        {
            set
            {
                NativeControl.BackColor = value;
            }
            get
            {
                return NativeControl.BackColor;
            }
        }

        public override Color ForeColor
        {
            set
            {
                NativeControl.ForeColor = value;
            }
            get
            {
                return NativeControl.ForeColor;
            }
        }

        #endregion ABSTRACT

        #region GETTER and SETTER 
        public virtual Font Font
        {
            set
            {
                // The control is sized to the measured font height plus 5 percent. For example, a
                // height of 20 gives 21, so a control 18 pixels high grows to 21. The int cast
                // truncates, so a height of 10 gives 10.5 → 10 and adds nothing.
                int height = StringUtils.MeasureFontHeight(value);
                int tmp = (int)((double)height * 1.05);
                // The height only ever grows. A taller control is left as it is when a smaller
                // font is set.
                if (tmp > NativeControl.Height)
                    NativeControl.Height = tmp;
                // The font is assigned after the height change, so the control is already tall
                // enough when the new font takes effect.
                NativeControl.Font = value;
            }
            get
            {
                return NativeControl.Font;
            }
        }

        public bool Enabled
        {
            get
            {
                return NativeControl.Enabled;
            }
            set
            {
                NativeControl.Enabled = value;
            }
        }

        public string Text
        {
            set
            {
                NativeControl.Text = value;
            }
            get
            {
                return NativeControl.Text;
            }
        }

        public override bool Focused
        {
            get
            {
                return NativeControl.Focused;
            }
        }

        public bool Visible
        {
            set
            {
                fVisible = value;
                // Both the cache and the native control are updated, so the getter matches the
                // value most recently set through this property.
                NativeControl.Visible = value;
            }
            get
            {
                return fVisible;
            }
        }

        /// Alignment in its container.
        public HAlign Align
        {
            get
            {
                return fAlign;
            }
            set
            {
                fAlign = value;
            }
        }

        public bool CanBeFocused
        {
            // The answer depends only on the runtime type. Subclasses of these three types are
            // also excluded, and every other widget reports true whatever its Enabled or Visible
            // state.
            get
            {
                // Label or line (in pessimistic screen) will never get focus
                return !(this is SmartLabel) && !(this is SmartLineWidget) && !(this is SmartPictureBox);
            }
        }
        #endregion GETTER and SETTER

        #region PUBLIC

        ///Construct an widget at default position.
        /// (0, 0) with size 10 * 10.
        public SmartWidget()
            : this(0, 0, 10, 10)
        {
            // The defaults are set after the chained constructor has passed (0, 0, 10, 10) to the
            // base. Apart from fVisible, which the chained constructor also sets, they therefore
            // apply only to widgets built through this parameterless constructor.
            fVisible = true;
            fDisposed = false;
            fAlign = HAlign.LEFT;
        }

        /// <summary>
        /// Construct a widget at a specified position and bounds.
        /// </summary>
        /// <param name="x">
        /// The X coordinate of the initial position.
        /// </param>
        /// <param name="y">
        /// The y coordinate of the initial position.
        /// </param>
        /// <param name="width">
        /// The initial width.
        /// </param>
        /// <param name="height">
        /// The initial height.
        /// </param>
        public SmartWidget(int x, int y, int width, int height)
            : base(x, y, width, height)
        {
            fVisible = true;
        }

        /// Receive the focus from the event framework.
        public override bool Focus()
        {
            // The base is notified first, and the return value reflects only whether the native
            // control actually accepted focus.
            base.Focus();
            return NativeControl.Focus();
        }

        /// Update the widget
        public void Refresh()
        {
            // In Windows Forms, Refresh invalidates the control and repaints it at once, before
            // returning.
            NativeControl.Refresh();
        }

        /// Refresh regardless of its modified proces
        public void Invalidate()
        {
            // Invalidate only marks the control for repainting. The paint then happens later, on
            // the next message-loop pass, unlike Refresh.
            NativeControl.Invalidate();
        }

        #endregion PUBLIC

        #region DEVELOPER

        /// Notify the widget has been added to the renderer
        protected internal virtual void OnAddedToRenderer()
        {
        }

        /// Notify the widget has been removed from the renderer
        protected internal virtual void OnRemovedFromRenderer()
        {
        }
        #endregion DEVELOPER 

        #region PRIVATE

        private void Dispose(bool disposing)
        {
            if (!fDisposed)
            {
            }
        }

        #endregion PRIVATE 
    }
}
