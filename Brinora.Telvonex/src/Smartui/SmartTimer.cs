/*
 * Runs one shared System.Threading.Timer that ticks every 100 ms while it has subscribers. Each
 * tick calls every subscribed callback, then redraws the canvas and refreshes the overlay through
 * the renderer if those flags were raised since the last tick. Subscribe and Unsubscribe keep a
 * hashtable of callbacks alongside the multicast delegate. They start the timer on the first
 * subscription unless it is suspended, and stop it when the delegate becomes empty. A processing
 * flag drops any tick that arrives while the previous one is still running.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using System.Runtime.CompilerServices;

namespace Brinora.Telvonex.Smartui
{
    public sealed class SmartTimer: IDisposable
    {
        #region Data Members
        // Data members
        private const int TIMER_PERIOD = 100;

        private SmartTimerCallBack fTimerEvent;

        /**
          * The timer
          */
        private Timer fTimer;
        private bool fUpdateCanvas;
        private bool fUpdateOverlay;
        private bool fUpdateMenu;

        private Mutex fUpdateUIMutex;

        /// <summary>
        /// Keyed by the callback itself, so subscribing the same delegate twice is rejected instead
        /// of adding it to fTimerEvent a second time.
        /// </summary>
        private Hashtable fCallbacks;

        bool fSuspended = false;
        /// <summary>
        /// Timer callbacks run on pool threads, so without this flag a slow tick could overlap the
        /// next one.
        /// </summary>
        bool fProcessing = false;
        #endregion

        private static SmartTimer gInstance = null;
        internal static SmartTimer INSTANCE
        {
            get
            {
                if (gInstance == null)
                    gInstance = new SmartTimer();

                return gInstance;
            }
        } //INSTANCE

        public event SmartTimerCallBack TimerEvent
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                fTimerEvent += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                fTimerEvent -= value;
            }
        }

        #region Constructors and Destructors
        private SmartTimer()
        {
            // Due time and period of int.MaxValue keep the timer idle until Subscribe or Resume
            // calls Change.
            fTimer = new Timer(new TimerCallback(TimerCallBackFunc), null, int.MaxValue, int.MaxValue);
            fUpdateUIMutex = new Mutex();
            fCallbacks = Hashtable.Synchronized(new Hashtable(20));
            fUpdateCanvas = false;
            fUpdateMenu = false;
            fUpdateOverlay = false;
        } //SmartTimer

        ~SmartTimer()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            // Check to see if Dispose has already been called.
            if (fTimer == null) return;

            // Clearing fTimer first makes later Subscribe, Unsubscribe, Suspend and tick calls
            // return early.
            Timer t = fTimer;
            fTimer = null;
            t.Change(int.MaxValue, int.MaxValue);
            t.Dispose();
            if (disposing) fUpdateUIMutex.Close();
        } //Dispose
        #endregion

        #region Operation
        public void Suspend()
        {
            if (fTimer != null)
            {
                fSuspended = true;
                // A value of -1 disables both the due time and the period.
                fTimer.Change(-1, -1);
            }
        } //Suspend


        public void Resume()
        {
            // With no subscribers, Resume only clears fSuspended, so a later Subscribe starts
            // the timer.
            if (fTimer != null)
            {
                fSuspended = false;
                if (fTimerEvent != null) fTimer.Change(TIMER_PERIOD, TIMER_PERIOD);
            }
        } //Resume

        public void Subscribe(SmartTimerCallBack callback)
        {
            if (fTimer == null) return;
            lock (fCallbacks.SyncRoot)
            {
                if (callback == null) return;
                if (fCallbacks.ContainsKey(callback)) return;

                this.fTimerEvent += callback;
                
                // Calling Change on each new subscription also restarts the 100 ms countdown to
                // the next tick.
                if (!fSuspended) fTimer.Change(TIMER_PERIOD, TIMER_PERIOD);

                fCallbacks.Add(callback, callback);
            }
        }//Subscribe


        public void Unsubscribe(SmartTimerCallBack callback)
        {
            if (fTimer == null) return;
            lock (fCallbacks.SyncRoot)
            {
                if (callback == null) return;
                if (!fCallbacks.ContainsKey(callback)) return;
    
                if (this.fTimerEvent != null) this.fTimerEvent -= callback;
                
                // Ticking stops when the last callback leaves, but fSuspended is left as it was.
                if (this.fTimerEvent == null)
                {
                    fTimer.Change(-1, -1);
                }
                fCallbacks.Remove(callback);
            }
        } //Unsubscribe


        #region Data Members
        public bool UpdateCanvas
        {
            set
            {
                // Setters only raise a flag, and the tick clears it after acting. Assigning false
                // is ignored, so a request stays pending until the next tick.
                if (!fUpdateCanvas && value)
                    fUpdateCanvas = value;
            }
        } //UpdateCanvas

        public bool UpdateOverlay
        {
            set
            {
                if (!fUpdateOverlay && value)
                    fUpdateOverlay = value;
            }
        } //UpdateOverlay

        public bool UpdateMenu
        {
            set
            {
                if (!fUpdateMenu && value)
                    fUpdateMenu = value;
            }
        } //UpdateMenu
        #endregion
        #endregion 

        #region Utilities
        private SmartRenderer Renderer
        {
            get
            {
                return SmartRenderer.INST;
            }
        }

        private void TimerCallBackFunc(object state)
        {
            if (fTimer == null) return;
            if (Renderer.IsDisposed) return;
            // The tick is dropped rather than queued while the previous one has not finished.
            if (fProcessing) return;
            
            this.fProcessing = true;

            try
            {
                // Subscribers run first, so flags they raise are handled in this same tick.
                if (this.fTimerEvent != null) this.fTimerEvent(this);

                if (this.fUpdateCanvas)
                {
                    Renderer.InvalidateCanvas();
                    this.fUpdateCanvas = false;
                }
                if (this.fUpdateMenu)
                {
                    // The menu flag is only cleared; nothing is redrawn for it.
                    this.fUpdateMenu = false;
                }

                if (this.fUpdateOverlay)
                {
                    Renderer.RefreshOverlay();
                    this.fUpdateOverlay = false;
                }
            }
            catch (Exception){}

            // This line is reached even when a callback throws, because the exception is
            // swallowed, so fProcessing cannot stay set.
            fProcessing = false;

        }//TimerCallBackFunc

        #endregion
    }//SmartTimer
} // namespace Brinora.Telvonex.Smartui
