/*
 * Lays out an ISmartDocument's sections as a vertical list of SmartDocLine rows and paints the
 * rows that fall inside a pixel viewport. Text is wrapped to the content width, images take one
 * row each, and the control scrolls by keys, scroll bar, finger drag and inertial flicks. Layout
 * starts on the paint path. UpdateDocLines lays out sections up to a "light-weight" index
 * synchronously and hands the rest to one static background TextProcessThread, which appends rows
 * and asks for repaints. fLineLock guards the row list and fTotalHeight, which both threads touch.
 * fLineUpdateRequested records that layout is done or handed off; Update() clears it so the next
 * paint lays out again.
 */
namespace Brinora.Telvonex.Smartui {
    using System;
    using System.Windows.Forms;
    using System.Drawing;
    using System.Collections;
    using System.Threading;


    using Brinora.Telvonex.Logging;
    using Brinora.Telvonex.Resources;
    using Brinora.Telvonex.Util;

    public class SmartDocControl : SmartDrawable, ISmartScrollable {

        /// <summary>
        /// Temporarily left and right margin to solve that ScrollBar is hided when PocketIE is visible
        /// </summary>
        private const int BOARDER_LEFT_MARGIN = 2, BOARDER_RIGHT_MARGIN = 0;

        /// <summary>
        /// Vertical padding, applied at both the top and the bottom of the content area, so visible
        /// content height is the visible height minus 2 * BOARDER_Y_MARGIN.
        /// </summary>
        private const int BOARDER_Y_MARGIN = 2;

        /// <summary>
        /// Accelerated scrolling timeout in milliseconds
        /// </summary>
        private const int ACC_SCROLLING_TIMEOUT = 1000; // 1 sec

        /// <summary>
        /// INERTIA_SMALL is both the initial capacity of the row list and the per-step speed
        /// decrement in ActionAfterRelease; INERTIA_LARGE is the idle sleep in DragContentProc.
        /// </summary>
        private const int INERTIA_SMALL = 10;
        private const int INERTIA_MID = 20;
        private const int INERTIA_LARGE = 50;

        /// <summary>
        /// a press released within ACCL_START_THRESHOLD (ms) starts inertial scrolling
        /// </summary>
        private const int ACCL_START_THRESHOLD = 600;

        /// <summary>
        /// One worker thread with a single task slot; a newly assigned task replaces any pending
        /// one. It is shared by every SmartDocControl through the static TextProcThread field, so
        /// only one control's remaining sections are laid out at a time.
        /// </summary>
        protected class TextProcessThread {

            private AutoResetEvent fEvent;

            private ProcessTask fTask;

            private bool fStopped;

            private readonly Object SyncRoot;

            /// <summary>
            /// The thread is a background thread, so it does not keep the process alive; it blocks
            /// on fEvent until the first task arrives.
            /// </summary>
            public TextProcessThread() {
                fStopped = false;
                fEvent = new AutoResetEvent(false);
                SyncRoot = new Object();
                new Thread(new ThreadStart(ThreadProc)) { IsBackground = true }.Start();
            }

            /// <summary>
            /// Setting the event under the lock wakes ThreadProc if it is idle; if it is busy, it
            /// picks up the new task after the current DoProcess returns.
            /// </summary>
            public void AssignTask(ProcessTask task) {
                lock (SyncRoot) {
                    fTask = task;
                    fEvent.Set();
                }
            }

            /// <summary>
            /// Lets UpdateDocLines skip starting a second layout of the same control while this one
            /// is still pending or running.
            /// </summary>
            public bool IsUpdatingMe(SmartDocControl control) {
                lock (SyncRoot) {
                    return fTask != null && fTask.DocCtrl == control;       
                }
            }

            /// <summary>
            /// Only empties the slot; a DoProcess already running goes on until its control's
            /// fCanUpdate turns false or its sections run out.
            /// </summary>
            public void StopTask() {
                lock (SyncRoot) {
                    fTask = null;
                }
            }

            /// <summary>
            /// fStopped is set before the event so a thread waiting in WaitOne wakes, sees the flag
            /// and leaves its loop.
            /// </summary>
            public void Stop() {
                lock (SyncRoot) {
                    fTask = null;                    
                }
                fStopped = true;
                fEvent.Set();
            }

            /// <summary>
            /// Reads the slot without the lock and runs the task it saw. Exceptions from DoProcess
            /// are swallowed so the worker survives a bad document, and the finally block empties
            /// the slot only if no newer task replaced it.
            /// </summary>
            private void ThreadProc() {
                while (!fStopped) {
                    ProcessTask task = fTask;
                    if (task == null) {
                        fEvent.WaitOne();
                    } else {
                        try {
                            DoProcess(task);
                        } catch (Exception) {

                        } finally {
                            lock (SyncRoot) {
                                if (fTask == task) fTask = null; // a task assigned meanwhile still runs
                            }
                        }
                    }
                }
            }

            /// <summary>
            /// Continues the layout that UpdateDocLines began, appending rows to the control one at
            /// a time with AddDocLine (which takes fLineLock) so painting can show rows as they
            /// arrive. It re-reads the section array from the document rather than using the one
            /// stored in the task.
            /// </summary>
            private void DoProcess(ProcessTask task) {
                SmartDocControl docCtrl = task.DocCtrl;
                int width = task.Width;
                ISmartDocument document = docCtrl.fDocument;

                SmartDocSection[] sections = document.GetDocSection();

                int secIdx;

                // For an immutable document, resumes after the last section recorded as laid out
                // and records all sections as done. In either case the start is then raised to the
                // task's StartSectionIdx, so sections laid out on the paint thread are not added
                // twice.
                if (document.SectionImmutable) {
                    /// if immutable, we have previous calculated lines
                    secIdx = docCtrl.fLastUpdatedDocPartIdx + 1;
                    docCtrl.fLastUpdatedDocPartIdx = sections.Length - 1;
                } else {
                    secIdx = 0;
                }
                if (secIdx < task.StartSectionIdx) {
                    secIdx = task.StartSectionIdx;
                } 
                while (secIdx < sections.Length) {
                    if (!docCtrl.fCanUpdate) {
                        break; /// lost all interest on this job
                    }
                    SmartDocSection section = sections[secIdx];
                    secIdx++;
                    // Remembers where this section's rows begin, so that UpdateDocLines can later
                    // remove exactly the rows of the last section and lay it out again.
                    docCtrl.fLastSectionFirstLine = docCtrl.fDocViewLines.Count;

                    if (section.Type == DocSectionType.TEXT) {
                        char[] content = section.Content.ToCharArray();
                        ArrayList /*int*/ lines;

                        if (docCtrl.fDocTagDetector == null) {
                            lines = StringUtils.SplitTextToLineIdx(Font, content, width);
                        } else {
                            lines =
                                StringUtils2.SplitTextToLineIdx(Font, docCtrl.fDocTagDetector, content, width);
                        }
                        // The splitter returns a flat list of (start, length) pairs, for example
                        // [0, 12, 12, 8] gives rows over chars 0..11 and 12..19. Stepping by 2
                        // while i < Count - 1 ignores a trailing unpaired entry.
                        if (lines.Count > 0) {
                            for (int i = 0; i < lines.Count - 1; i += 2) {
                                if (!docCtrl.fCanUpdate) {
                                    break; /// lost all interest on this job
                                }                                
                                int start = (int)lines[i];
                                int len = (int) lines[i + 1];
                                docCtrl.AddDocLine(new SmartDocLine(docCtrl, content, start, len, section.ForeColor, section.BackColor, Font));
                                UpdateCtrlWhenNeeded(docCtrl);
                            }
                        } else {
                            // A section that yields no pairs still gets one zero-length row, so an
                            // empty text section occupies one blank line.
                            docCtrl.AddDocLine(new SmartDocLine(docCtrl, content, 0, 0, section.ForeColor, section.BackColor, 
                                Font));
                            UpdateCtrlWhenNeeded(docCtrl);
                        }
                    } else if (section.Type == DocSectionType.IMAGE) {
                        docCtrl.AddDocLine(new SmartDocLine(docCtrl,section.Image));
                    }
                    // secIdx has already been advanced, so this fires right after the section
                    // before HeaderSectionIdx is laid out. For example, with HeaderSectionIdx 2
                    // and 30 px of rows from sections 0 and 1, the view top moves to 30 and those
                    // sections sit above the visible area unless the viewport is being preserved.
                    if (secIdx == document.HeaderSectionIdx) {
                        if (!docCtrl.fPreserveViewPort) {
                            docCtrl.fViewPort.Y = docCtrl.fTotalHeight;
                        }
                        /// we are transparent now, trigger a paint
                        docCtrl.Invalidate();
                    }
                }
                // Reaching the end means the job finished. Otherwise it stopped because fCanUpdate
                // went false, and Update() clears fLineUpdateRequested so the next paint lays the
                // document out again.
                if (secIdx == sections.Length) {
                    docCtrl.fPreserveViewPort = false;
                    if (task.ScrollToBottomWhenDone) {
                        docCtrl.fNeedScrollToBottom = true;
                    }
                    docCtrl.Invalidate();
                } else {
                    docCtrl.Update();                    
                }
                docCtrl.InformFinishUpdate();
            }

            /// <summary>
            /// Only once the laid-out height extends past the bottom of the current view does it
            /// pause 2 ms and request a repaint, once per appended row.
            /// </summary>
            private void UpdateCtrlWhenNeeded(SmartDocControl docCtrl) {
                if (docCtrl.ViewPort.Y + docCtrl.Height < docCtrl.fTotalHeight) {
                    Thread.Sleep(2);
                    docCtrl.Invalidate();                    
                }
            }
        }

        /// <summary>
        /// Immutable description of one background layout job. Width is already reduced by the
        /// margins, and StartSectionIdx is the first section not laid out synchronously.
        /// </summary>
        protected class ProcessTask {
            public readonly SmartDocControl DocCtrl;
            public readonly int Width;
            public readonly bool ScrollToBottomWhenDone;
            public readonly int StartSectionIdx;
            public readonly SmartDocSection[] Sections;

            public ProcessTask(SmartDocControl docCtrl, int width, bool scrollToBottomWhenDone, int startSectionIdx, SmartDocSection[] sections) {
                Sections = sections;
                StartSectionIdx = startSectionIdx;
                ScrollToBottomWhenDone = scrollToBottomWhenDone;
                DocCtrl = docCtrl;
                Width = width;
            }
        }

        /// <summary>
        /// When true, layout does not move the view below the header sections and all sections are
        /// laid out on the paint thread; it resets to false once every section has been laid out.
        /// </summary>
        private bool fPreserveViewPort = false;

        /// <summary>
        /// Index of the first doc line of the last section laid out
        /// </summary>
        private int fLastSectionFirstLine;

        /// <summary>
        /// Guards fDocViewLines and fTotalHeight, which the paint thread reads while the worker
        /// thread appends. PaintInnerContent holds it for the whole paint pass, so AddDocLine waits
        /// for the paint to finish.
        /// </summary>
        private object fLineLock = new object();

        /// <summary>
        /// One laid-out row: either a run of a shared char array (fStart, fLen) drawn with inline
        /// tag images, or a single image.
        /// </summary>
        private class SmartDocLine : SmartDrawable {
            protected internal static readonly Font Font = AbstractImageResources.DEFAULT_CANVAS_FONT;
            protected static readonly int FontHeight = AbstractImageResources.DEFAULT_CANVAS_FONT_HEIGHT;

            private int fStart;
            private int fLen;
            private char[] fText;
            private SmartDocControl fParent;
            private ISmartDocLineTag[] fTags;
            private Image fImage;
            private DocSectionType fType;
            /// <summary>
            /// For text, the first read detects the tags and sets the height to the larger of
            /// FontHeight and the tallest tag image; later reads return that cached value.
            /// AddDocLine makes the first read when the row is appended, so tag detection happens
            /// then.
            /// </summary>
            public override int Height {
                get {
                    if (fType == DocSectionType.TEXT) {
                        if (fTags == null) {
                            UpdateTags();

                            int height = FontHeight;

                            for (int i = 0; i < fTags.Length; i++) {
                                if (height < fTags[i].Image.Height) {
                                    height = fTags[i].Image.Height;
                                }
                            }

                            base.Height = height;
                        }
                    }
                    return base.Height;
                }
                set {
                    base.Height = value;
                }
            }

            public DocSectionType DocSectionType {
                get {
                    return fType;
                }
            }

            internal SmartDocLine(SmartDocControl parent, char[] text, int start, int len, 
                Color foreColor, Color backColor, Font font) {
                fParent = parent;
                fText = text;
                fStart = start;
                fLen = len;
                ForeColor = foreColor;
                BackColor = backColor;
                Height = FontHeight;
                fType = DocSectionType.TEXT;
            }

            internal SmartDocLine(SmartDocControl parent, Image image) {
                fParent = parent;
                fImage = image;
                Height = image.Height;
                fType = DocSectionType.IMAGE;
            }

            /// <summary>
            /// Text rows fill the background and then alternate plain text runs and tag images left
            /// to right. Each tag replaces the characters StartIdx..EndIdx inclusive, and x
            /// advances by the measured run width or the image width.
            /// </summary>
            protected internal override void DoPaint(SmartGraphics g, Rectangle clipRect) {
                if (Width <= 0 || Height <= 0) return;
                if (fType == DocSectionType.TEXT) {
                    Brush b = new SolidBrush(BackColor);
                    g.FillRectangle(b, RectangleToRenderer);
                    b.Dispose();
                    if (fTags == null) UpdateTags();

                    int i = 0, iText = fStart;
                    int x = X;
                    // Text sits on the bottom of the row, so a taller tag image pushes it down:
                    // with FontHeight 14 and a 20 px tag, the text is drawn 6 px below Y.
                    int y = Y + Height - FontHeight;
                    while (i < fTags.Length && iText < fStart + fLen) {
                        if (iText < fTags[i].StartIdx) {
                            g.DrawSubStringEx(fText, iText, fTags[i].StartIdx - iText, Font, ForeColor, BackColor, x, y);
                            x += StringUtils.MeasureString(fText, Font, iText, fTags[i].StartIdx - iText).Width;
                        }
                        ImageUtils.DrawImage(g, fTags[i].Image, x, y, AbstractImageResources.MASK_IMG_ATTR); 

                        x += fTags[i].Image.Width;
                        iText = fTags[i].EndIdx + 1;
                        i++;
                    }
                    if (iText < fStart + fLen)
                        g.DrawSubStringEx(fText, iText, fStart + fLen - iText, Font, ForeColor, BackColor, x, y);

                } else if (fType == DocSectionType.IMAGE) {
                    // Centres the image in the clip width less the scroll bar. For example, a clip
                    // width of 240, a scroll bar of 10 and an image of 100 give X + (240 - 10 + 2
                    // - 100) / 2 = X + 66.
                    int x = X + (clipRect.Width - fParent.ScrollBar.Width + 2 - fImage.Width) / 2;
                    int y = Y;
                    ImageUtils.DrawImage(g, fImage, x, y, AbstractImageResources.MASK_IMG_WHITE_ATTR);
                }
            }

            /// <summary>
            /// The detector receives an inclusive end index, fStart + fLen - 1; without a detector
            /// the row has no tags and paints as plain text.
            /// </summary>
            private void UpdateTags() {
                if (fParent.DocTagDetector != null) {
                    // we need to do some lazy evaluation to save performance!
                    fTags = fParent.DocTagDetector.DetectTags(fText, fStart, fStart + fLen - 1);
                } else {
                    fTags = SmartDocLineTag.EmptyTagArr;
                }
            }
        }

        protected static readonly Font Font = AbstractImageResources.DEFAULT_CANVAS_FONT;
        protected static readonly int FontHeight = AbstractImageResources.DEFAULT_CANVAS_FONT_HEIGHT;

        private static readonly ILog Logger = LogManager.GetLogger(typeof(SmartDocControl));

        /// <summary>
        /// Ends the shared worker for all controls; nothing in this class creates another one
        /// afterwards.
        /// </summary>
        internal static void StopTextProcThread() {
            TextProcThread.Stop();
        }

        /// <summary>
        /// Public properties
        /// </summary>
        public ISmartDocLineTagDetector DocTagDetector {
            get {
                return fDocTagDetector;
            }
            // Tags change both line breaking and row heights, so changing the detector forces a
            // fresh layout on the next paint.
            set {
                if (fDocTagDetector == value) return;
                fDocTagDetector = value;
                this.fLineUpdateRequested = false;
                Update();
            }
        }

        public ISmartDocument Input {
            get {
                return fDocument;
            }
            // A new document resets the incremental-layout index to -1, so an immutable document
            // is laid out from its first section, and puts the view back at the top.
            set {
                if (fDocument == value) return;
                fDocument = value;
                fLastUpdatedDocPartIdx = -1;
                fViewPort.Y = 0;
                this.fLineUpdateRequested = false;
                Update();
            }
        }

        public bool PreserveViewPort {
            set {
                fPreserveViewPort = value;
            }
        }

        public bool ShowFrame {
            set {
                fShowFrame = value;
            }
        }

        public SmartScrollBar ScrollBar {
            get {
                return fScrollBar;
            }

        }

        /// <summary>
        /// Protected properties
        /// </summary>
        protected internal Rectangle ViewPort {
            get {
                return fViewPort;
            }
            set {
                fViewPort = value;
            }
        }

        protected internal int NumOfLines {
            get {
                return fDocViewLines.Count;
            }
        }


        private Rectangle InnerContentRegion {
            get {
                return fInnerContentRegion;
            }
        }

        /// <summary>
        /// Index of the last section counted as laid out for an immutable document; -1 means none,
        /// which makes UpdateDocLines clear all rows first.
        /// </summary>
        private int fLastUpdatedDocPartIdx = -1;

        private ArrayList fDocViewLines;

        private ISmartDocument fDocument;

        /// <summary>
        /// True once layout has been done or handed to the worker; PaintInnerContent calls DoUpdate
        /// whenever it is false.
        /// </summary>
        private bool fLineUpdateRequested;

        /// <summary>
        /// Sum of the heights of all rows in fDocViewLines, kept in step by AddDocLine,
        /// RemoveDocLine and ClearDocLine under fLineLock. It is also the scroll range in pixels.
        /// </summary>
        private int fTotalHeight;

        private SmartScrollBar fScrollBar;

        private Rectangle fViewPort;

        private bool fShowFrame;

        private ISmartDocLineTagDetector fDocTagDetector;

        private SmartCanvas fContainerCanvas;

        private Rectangle fInnerContentRegion;

        private bool fMouseDownOnContent = false;
        private int fMouseShift = 0;
        private int fMousePressedTime = 0;
        private int fMousePressDuration = 0;

        /// <summary>
        /// Consumed by the next PaintInnerContent, which moves the view so the last content height
        /// of rows is visible.
        /// </summary>
        private bool fNeedScrollToBottom;

        /// <summary>
        /// Worker keep-going flag: set when a task is assigned, cleared by OnHidden, and checked
        /// before each section and each row in DoProcess.
        /// </summary>
        private bool fCanUpdate;

        protected readonly static TextProcessThread TextProcThread;

        /// <summary>
        /// Keyboard acceleration: fScrollStep is how many rows an arrow key scrolls, and
        /// fLastAccScrollTime is the tick of the last doubling, or -1 when no key is held.
        /// </summary>
        private int fScrollStep;
        private int fLastAccScrollTime;

        static SmartDocControl() {
            TextProcThread = new TextProcessThread();
        }
 
        public SmartDocControl(SmartCanvas containerCanvas) {
            fScrollStep = 1;
            fLastAccScrollTime = -1;
            fNeedScrollToBottom = false;
            this.fContainerCanvas = containerCanvas;
            fScrollBar = new SmartScrollBar();
            fScrollBar.Scrollable = this;
            fScrollBar.Visible = true;
            fShowFrame = true;
            fPreserveViewPort = false;

            fDocViewLines = new ArrayList(INERTIA_SMALL);
        }

        public void ScrollToBottom() {
            fNeedScrollToBottom = true;
        }

        /// <summary>
        /// Does not lay out directly; it marks layout as stale and repaints, and the repaint runs
        /// DoUpdate.
        /// </summary>
        public void Update() {
            fLineUpdateRequested = false;
            Invalidate();
        }

        public void Invalidate() {
            fContainerCanvas.Invalidate();
        }

        /// <summary>
        /// Clips drawing to this control, paints the rows, then, unless the renderer is sliding,
        /// places the scroll bar along the right edge at full height and draws the frame (black
        /// when focused).
        /// </summary>
        protected internal override void DoPaint(SmartGraphics g, Rectangle clipRect) {
            g.Clip = new Region(RectangleToRenderer);
            PaintInnerContent(g, clipRect);
            if (!Renderer.Sliding) {
                fScrollBar.X = Width - fScrollBar.Width;
                fScrollBar.Y = Y;
                fScrollBar.Height = Height;
                fScrollBar.DoPaint(g, clipRect);
            }

            if (!Renderer.Sliding && fShowFrame) {
                Color c;
                if (Focused) c = Color.Black;
                else c = Color.FromArgb(0xcccccc);
                using (Pen p = new Pen(c)) {
                    g.DrawRectangle(p, X, Y, Width - 1, Height - 1);
                }
            }
            g.ResetClip();
        }

        /// <summary>
        /// Stops any drag loop and tells a running background layout of this control to give up.
        /// </summary>
        protected internal override void OnHidden() {
            base.OnHidden();
            fMouseDownOnContent = false;
            fCanUpdate = false;
        }

		/// <summary>
		/// The content region used for hit testing excludes the scroll bar. The layout width also
		/// excludes both margins, and UpdateDocLines subtracts the left margin once more: with
		/// Width 240 and a 10 px scroll bar, 228 is passed and text wraps at 226.
		/// </summary>
		protected internal void DoUpdate() {
            fLineUpdateRequested = false;
			fInnerContentRegion = new Rectangle(X, Y, Width - fScrollBar.Width, Height);
            UpdateDocLines(Width - fScrollBar.Width - (BOARDER_LEFT_MARGIN + BOARDER_RIGHT_MARGIN));
		}

        protected internal void DoRelease() {
            fDocViewLines.Clear();
            fLineUpdateRequested = false;
        }

        /// <summary>
        /// Runs layout if it is stale, applies a pending scroll-to-bottom, and then paints rows
        /// from the one containing the view top until the content height is filled.
        /// </summary>
        private void PaintInnerContent(SmartGraphics g, Rectangle clipRect) {
            int x = X + BOARDER_LEFT_MARGIN;
            int y = Y + BOARDER_Y_MARGIN;

            int contentWidth = Width - fScrollBar.Width - (BOARDER_LEFT_MARGIN + BOARDER_RIGHT_MARGIN);
            int contentHeight = FullyVisibleHeight - 2 * BOARDER_Y_MARGIN;

            // On the first paint, or after Update(), this lays out synchronously and may start the
            // worker for the remaining sections.
            if (!fLineUpdateRequested) DoUpdate();
            // Clamped at 0, so a document shorter than the view stays at the top.
            if (fNeedScrollToBottom) {
                fViewPort.Y = fTotalHeight - contentHeight;
                if (fViewPort.Y < 0) fViewPort.Y = 0;
                fNeedScrollToBottom = false;
            }
            int topOfY = fViewPort.Y;
            
            int lineIdx, endItem;

            lock (fLineLock) {
                // Subtracts row heights from the view top until it goes negative, which finds the
                // first visible row. With 14 px rows and a view top of 20: 20 - 14 = 6, then 6 -
                // 14 = -8, so row 1 is first.
                int aboveTopY = topOfY;

                for (lineIdx = 0; lineIdx < NumOfLines; lineIdx++) {
                    aboveTopY -= LineAt(lineIdx).Height;
                    if (aboveTopY < 0) {
                        break;
                    }
                }
                int rectTop = lineIdx;
                if (rectTop < NumOfLines) {
                    int itemX = 0;
                    // Continuing that trace, itemY = -(14 - 8) = -6, so row 1 starts 6 px above
                    // the content top and its upper 6 px are clipped.
                    int itemY = -(LineAt(rectTop).Height + aboveTopY);

                    for (endItem = rectTop; endItem < NumOfLines; endItem++) {
                        SmartDocLine line = LineAt(endItem);
                        line.X = itemX + x;
                        line.Y = itemY + y;
                        line.Width = contentWidth;
                        line.DoPaint(g, clipRect);
                        itemY += line.Height;

                        // Stops after the first row whose bottom passes the content height, so a
                        // partly visible last row is still drawn.
                        if (itemY > contentHeight) {
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds the row's height, which triggers tag detection for text rows, while holding the
        /// lock so a concurrent paint never sees the list and total out of step.
        /// </summary>
        private void AddDocLine(SmartDocLine docLine) {
            lock (fLineLock) {
                fDocViewLines.Add(docLine);
                fTotalHeight += docLine.Height;
            }
        }

        /// <summary>
        /// Subtracts the row's height before removing it, keeping fTotalHeight equal to the sum of
        /// the remaining rows.
        /// </summary>
        private void RemoveDocLine(int iPosition) {
            lock (fLineLock) {
                // free old text
                if (fDocViewLines.Count > 0) {
                    fTotalHeight -= ((SmartDocLine)fDocViewLines[iPosition]).Height;
                    fDocViewLines.RemoveAt(iPosition);
                }
            }
        }

        private void InformFinishUpdate() {
        }

        private void ClearDocLine() {
            lock (fLineLock) {
                fDocViewLines.Clear();
                fTotalHeight = 0;
            }
        }

        /// <summary>
        /// Returns the last section index laid out on the paint thread. Everything is laid out
        /// there for immutable documents or when preserving the viewport; otherwise layout goes
        /// through HeaderSectionIdx. For example, with 10 sections and HeaderSectionIdx 3, sections
        /// 0..3 are done here and 4..9 go to the worker.
        /// </summary>
        private int GetLightWeightSectionIdx(ISmartDocument document, int sectionCnt) {
            if (document.SectionImmutable || fPreserveViewPort) {
                // if immutable, just split the last one
                return sectionCnt - 1;
            } else {
                return document.HeaderSectionIdx;
            }
        }

        /// <summary>
        /// Performing splitting line based on character
        /// Guarantee to update each Idx in top-down manner. 
        /// Usually totalHeight is updated in the middle. After that it's only total height that changes.
        /// </summary>
        /// <param name="width"></param>
        private void UpdateDocLines(int width) {
            // Skipped while layout is current or the worker is still busy with this control;
            // returning early leaves fLineUpdateRequested untouched, so a zero width or missing
            // document is retried on the next paint.
            if (fLineUpdateRequested) return;
            if (TextProcThread.IsUpdatingMe(this)) return;

            width -= BOARDER_LEFT_MARGIN;
            if (width <= 0) return;
    
            ISmartDocument document = fDocument;
            if (document == null) return;
            // Mutable documents are always laid out from scratch; immutable ones keep earlier rows
            // and only add sections appended since.
            if (!fDocument.SectionImmutable || fLastUpdatedDocPartIdx < 0) {
                ClearDocLine();
            }

            SmartDocSection[] sections = fDocument.GetDocSection();

            ArrayList /*int*/ lines;

            /// If we are array, we will not do recalculation. Because we canot assume that the array content are the same!
            if (fDocument.SectionImmutable && fLastUpdatedDocPartIdx == sections.Length - 1 && sections.Length != 0) {
                /// last section may be partially computed -> please be compute again
                /// remove the lines it was laid out with, not a count from its current content
                while (fDocViewLines.Count > fLastSectionFirstLine) RemoveDocLine(fDocViewLines.Count - 1);
                
                // For example, with 5 sections all done, fLastSectionFirstLine 40 and 47 rows, 7
                // rows are removed and the index drops to 3, so section 4 is laid out again below.
                fLastUpdatedDocPartIdx--;
            }

            int secIdx;

            // Records every current section as done before laying them out; secIdx starts at the
            // first section not yet laid out.
            if (document.SectionImmutable) {
                // if immutable, just split the last one
                secIdx = fLastUpdatedDocPartIdx + 1;
                fLastUpdatedDocPartIdx = sections.Length - 1;
            } else {
                secIdx = 0;
            }
            // This loop repeats DoProcess's per-section work without the fCanUpdate checks or the
            // repaints after each row.
            int lightWeightIdx = GetLightWeightSectionIdx(fDocument, sections.Length);

            while (secIdx <= lightWeightIdx) {
                SmartDocSection section = sections[secIdx];
                secIdx++;
                fLastSectionFirstLine = fDocViewLines.Count;

                if (section.Type == DocSectionType.TEXT) {
                    char[] content = section.Content.ToCharArray();

                    if (fDocTagDetector == null) {
                        lines = StringUtils.SplitTextToLineIdx(Font, content, width);
                    } else {
                        lines =
                            StringUtils2.SplitTextToLineIdx(Font, fDocTagDetector, content, width);
                    }
                    if (lines.Count > 0) {
                        for (int i = 0; i < lines.Count - 1; i+= 2) {
                            int start = (int) lines[i];
                            int len = (int)lines[i + 1];
                            AddDocLine(new SmartDocLine(this, content, start, len, section.ForeColor, section.BackColor, 
                                Font));
                        }
                    } else {
                        AddDocLine(new SmartDocLine(this, content, 0, 0, section.ForeColor, section.BackColor, 
                            Font));
                    }
                } else if (section.Type == DocSectionType.IMAGE) {
                    AddDocLine(new SmartDocLine(this, section.Image));
                }
                // Same header handling as in DoProcess: once the sections before HeaderSectionIdx
                // are laid out, the view top is placed just below them.
                if (secIdx == fDocument.HeaderSectionIdx) {
                    /// we are transparent now
                    if (!fPreserveViewPort) {
                        fViewPort.Y = fTotalHeight;
                    }
                }
            }
            // Leftover sections go to the shared worker along with the pending scroll-to-bottom
            // request; fCanUpdate is set first so the worker does not stop at once.
            if (secIdx < sections.Length) {
                fCanUpdate = true;
                TextProcThread.AssignTask(new ProcessTask(this, width, fNeedScrollToBottom, secIdx, sections));
                
            } else {
                fPreserveViewPort = false;
            }
            // Set even when the worker is still running; IsUpdatingMe, and DoProcess calling
            // Update() when interrupted, cover that case.
            fLineUpdateRequested = true;
        }

        private SmartDocLine LineAt(int idx) {
            lock (fLineLock) {
                if (idx >= 0 && idx < fDocViewLines.Count) return (SmartDocLine)fDocViewLines[idx];
                return null;
            }
        }

        /// <summary>
        /// Arrow keys scroll: Up and Down move fScrollStep rows, while Right and Left move a page.
        /// Other keys stay unhandled for the base class.
        /// </summary>
        protected internal override void OnKeyDown(object sender, KeyEventArgs e) {
            base.OnKeyDown(sender, e);
            if (e.Handled) return;
            try {
                // The first key-down records the time. Every later key-down at least
                // ACC_SCROLLING_TIMEOUT ms after the last doubling doubles the step, so holding
                // Down scrolls 1 row per repeat, then 2 after a second, then 4, and so on.
                if (fLastAccScrollTime < 0) {
                    fLastAccScrollTime = Environment.TickCount;
                }
                if (fLastAccScrollTime > 0) {
                    if (Environment.TickCount - fLastAccScrollTime >= ACC_SCROLLING_TIMEOUT) {
                        fScrollStep *= 2;
                        fLastAccScrollTime = Environment.TickCount;
                    }
                }

                e.Handled = true;

                switch (e.KeyCode) {

                    case System.Windows.Forms.Keys.Up:
                        ScrollUp(fScrollStep);
                        break;

                    case System.Windows.Forms.Keys.Down:
                        ScrollDown(fScrollStep);
                        break;

                    case Keys.Right:
                        ToNextPage();
                        break;

                    case Keys.Left:
                        ToPrevPage();
                        break;

                    default:
                        e.Handled = false;
                        break;
                }
            } catch (Exception ex) {
                if (Logger.IsErrorEnabled) Logger.Error("SmartDocControl OnKeyDown", ex);
            }

        }

        /// <summary>
        /// Releasing a key drops the step back to one row and restarts the acceleration timing.
        /// </summary>
        protected internal override void OnKeyUp(object sender, KeyEventArgs e) {
            base.OnKeyUp(sender, e);
            if (e.Handled) return;
            fScrollStep = 1;
            fLastAccScrollTime = -1;
        }

        private int fViewPortYAtMouseDown = 0;
        /// <summary>
        /// Number of mouse moves not yet applied by DragContentProc. OnMouseMove raises it and the
        /// drag loop applies one move per 25 ms tick.
        /// </summary>
        private int fServeCounter = 0;

        /// <summary>
        /// Runs on its own thread for one press and does nothing if the content fits. While the
        /// press lasts, it sleeps 50 ms when no move is pending; otherwise it sets the view to the
        /// start position minus the finger shift, clamped to [0, fTotalHeight - (Height - 2 *
        /// margin)].
        /// </summary>
        private void DragContentProc() {
            if (fTotalHeight > Height - BOARDER_Y_MARGIN * 2) {
                while (fMouseDownOnContent) {
                    if (fServeCounter <= 0) {
                        Thread.Sleep(INERTIA_LARGE);
                    } else {
                        // Dragging the finger up 30 px from a view top of 100 gives a shift of -30
                        // and a new top of 130, so the content follows the finger.
                        int newViewPortY = fViewPortYAtMouseDown - fMouseShift;
                        if (newViewPortY < 0)
                            newViewPortY = 0;
                        else if (newViewPortY > fTotalHeight - (Height - BOARDER_Y_MARGIN * 2)) newViewPortY = fTotalHeight - (Height - BOARDER_Y_MARGIN * 2);
                        if (fViewPort.Y != newViewPortY) {
                            fViewPort.Y = newViewPortY;
                            fContainerCanvas.Invalidate(RectangleToRenderer);
                        }
                        fServeCounter--;
                        Thread.Sleep(25);
                    }
                }
            }
        }

        private int fLastMouseY;

        /// <summary>
        /// Ignored when there are no rows. A press on the scroll bar goes to it; a press in the
        /// content starts a new drag thread and records the start time and view position for the
        /// flick computed on release.
        /// </summary>
        protected internal override void OnMouseDown(object sender, MouseEventArgs e) {
            base.OnMouseDown(sender, e);
            if (NumOfLines == 0) return;
            int x = e.X;
            int y = e.Y;
            fMouseShift = 0;
            fLastMouseY = e.Y;
            if (fScrollBar.EffectiveMouseEventRgn.Contains(x, y)) {
                fMouseDownOnContent = false;
                fScrollBar.OnMouseDown(sender, e);
            } else if (InnerContentRegion.Contains(x, y)) {
                fMouseDownOnContent = true;
                fViewPortYAtMouseDown = fViewPort.Y;
                fServeCounter = 0;
                fMousePressedTime = Environment.TickCount;
                fMousePressDuration = 0;
                new Thread(new ThreadStart(DragContentProc)).Start();
            } else {
                fMouseDownOnContent = false;
            }
        }

        /// <summary>
        /// Moving onto the scroll bar or out of the content area ends the drag; moving inside it
        /// records the shift from the press point, but only when content is taller than the
        /// control.
        /// </summary>
        protected internal override void OnMouseMove(object sender, MouseEventArgs e) {
            base.OnMouseMove(sender, e);
            if (NumOfLines == 0) return;
            int x = e.X;
            int y = e.Y;
            if (fScrollBar.EffectiveMouseEventRgn.Contains(x, y)) {
                fMouseDownOnContent = false;
                fScrollBar.OnMouseMove(sender, e);
            } else if (InnerContentRegion.Contains(x, y)) {
                if (fMouseDownOnContent && fTotalHeight > Height) {
                    fMouseShift = y - MouseDownPos.Y;
                    fLastMouseY = y;
                    fServeCounter++;
                }
            } else {
                fMouseDownOnContent = false;
            }
        }

        /// <summary>
        /// Always ends the drag. A release within ACCL_START_THRESHOLD ms of the press starts
        /// inertial scrolling. After a scroll-bar press fMouseShift is still 0 from OnMouseDown, so
        /// the computed speed is 0 and nothing moves.
        /// </summary>
        protected internal override void OnMouseUp(object sender, MouseEventArgs e) {
            base.OnMouseUp(sender, e);
            if (NumOfLines == 0) return;
            int x = e.X;
            int y = e.Y;
            if (fScrollBar.EffectiveMouseEventRgn.Contains(x, y)) {
                fScrollBar.OnMouseUp(sender, e);
            }
            fMouseDownOnContent = false;
            fMousePressDuration = Environment.TickCount - fMousePressedTime;
            if (fMousePressDuration <= ACCL_START_THRESHOLD) {
                new Thread(new ThreadStart(ActionAfterRelease)).Start();
            }
        }

        /// <summary>
        /// Turns the last drag into a flick that decays. Each pass moves the view by elapsed ms *
        /// speed / 1000, clamped like the drag, and the loop ends when the speed drops to 0 or
        /// below or this control's canvas is no longer on top.
        /// </summary>
        private void ActionAfterRelease() {
            if (fTotalHeight > Height - BOARDER_Y_MARGIN * 2 && fMousePressDuration > 0) {
                int decreateLength = INERTIA_SMALL;
                // Speed in pixels per second: a shift of -120 px over a 300 ms press gives 120 *
                // 1000 / 300 = 400.
                int S = Math.Abs(fMouseShift * ACC_SCROLLING_TIMEOUT / fMousePressDuration);
                // The view moves opposite to the finger shift, so a downward drag (positive shift)
                // lowers the view top and reveals earlier content.
                int i = fMouseShift > 0 ? -1 : 1;
                long startTime, currentTime, lastAccessTime;
                currentTime = Environment.TickCount;
                startTime = currentTime;
                lastAccessTime = startTime;
                int counter = 1;
                while (S > 0 && fContainerCanvas.Equals(Renderer.TopCanvas)) {
                    int shift = (int) ((Environment.TickCount - lastAccessTime) * S * i / 1000);
                    lastAccessTime = Environment.TickCount;
                    int newViewPortY = fViewPort.Y + shift;
                    if (newViewPortY < 0)
                        newViewPortY = 0;
                    else if (newViewPortY > fTotalHeight - (Height - BOARDER_Y_MARGIN * 2))
                        newViewPortY = fTotalHeight - (Height - BOARDER_Y_MARGIN * 2);
                    fViewPort.Y = newViewPortY;
                    fContainerCanvas.Invalidate(RectangleToRenderer);
                    // The decrement grows by INERTIA_SMALL each pass (10, 20, 30, ...), so speed
                    // falls by 5n(n+1) after n passes; 400 px/s reaches 0 or below after 9 passes
                    // (cumulative 450).
                    S -= decreateLength * counter;
                    counter++;
                }
            }
        }

        /**
        * Return number of the first item that is visible in the view
        * Invariant: 0 <= TopUnitIdx, TopUnitIdx + UnitsPerScreen < Total number of units
        */

        public int TopUnitIdx {
            // Units for ISmartScrollable are pixels: the top unit is the view's Y offset and the
            // unit count is fTotalHeight.
            get {
                return fViewPort.Y;
            }
            set {
                fViewPort.Y = value;
                fContainerCanvas.Invalidate();
            }
        }

        /// <summary>
        /// The visible content height, that is the height not hidden by the menu, less the top and
        /// bottom padding.
        /// </summary>
        public int UnitsPerScreen {
            get {
                return FullyVisibleHeight - 2 * BOARDER_Y_MARGIN;
            }
        }

        /**
        * Return the total number of the items
        */
        public int NumOfUnits {
            get {
                return fTotalHeight;
            }
        }

        /// <summary>
        /// Moves one content height forward less the height of row 0, which becomes the overlap.
        /// With a 200 px visible height and 14 px rows, it moves 196 - 14 = 182, clamped so the
        /// last page ends at the bottom.
        /// </summary>
        public void ToNextPage() {
            if (fTotalHeight > FullyVisibleHeight) {
                fViewPort.Y += FullyVisibleHeight - 2 * BOARDER_Y_MARGIN;
                if (NumOfLines > 0) {
                    fViewPort.Y -= LineAt(0).Height;
                }
                if (fViewPort.Y > fTotalHeight - (FullyVisibleHeight - 2 * BOARDER_Y_MARGIN)) fViewPort.Y = fTotalHeight - (FullyVisibleHeight - 2 * BOARDER_Y_MARGIN);
                fContainerCanvas.Invalidate(RectangleToRenderer);
            }
        }

        /// <summary>
        /// The mirror of ToNextPage, moving back by a content height less row 0's height and
        /// clamped at 0.
        /// </summary>
        public void ToPrevPage() {
            if (fTotalHeight > FullyVisibleHeight || fViewPort.Y > 0) {
                fViewPort.Y -= FullyVisibleHeight - 2 * BOARDER_Y_MARGIN;
                if (NumOfLines > 0) {
                    fViewPort.Y += LineAt(0).Height;
                }
                if (fViewPort.Y < 0) fViewPort.Y = 0;
                fContainerCanvas.Invalidate(RectangleToRenderer);
            }
        }

        /// <summary>
        /// Finds the row cut by the bottom of the view and scrolls just enough to show it fully,
        /// plus the heights of the next cUnit - 1 rows. If the view bottom is at or past the last
        /// row, y stays at 0 or above and the view does not move.
        /// </summary>
        public void ScrollDown(int cUnit) {
           
            if (fTotalHeight > FullyVisibleHeight) {
                int y = fViewPort.Y + FullyVisibleHeight - 2 * BOARDER_Y_MARGIN;
                int idx = 0;
                CalcItemIdxAtCoorY(ref y, ref idx);

                // After CalcItemIdxAtCoorY, -y is the part of that row below the view. It is
                // capped at 7 * BOARDER_Y_MARGIN, so a tall image row is revealed that many pixels
                // per step.
                if (y < -BOARDER_Y_MARGIN * 7) y = -BOARDER_Y_MARGIN * 7;
                if (idx >= NumOfLines) {
                   idx = NumOfLines - 1;
                }
                // Example: with 14 px rows and a 196 px content height at view top 0, row 14 lies
                // entirely below, y = -14, and one step moves the view down 14.
                if (y < 0) {
                    int offset = -y;
                    for (int i = 1; i < cUnit; i++) {
                        if (i + idx < NumOfLines)
                            offset += LineAt(i + idx).Height;
                        else {
                            break;
                        }
                        
                    }
                    fViewPort.Y += offset;
                }
                fContainerCanvas.Invalidate(RectangleToRenderer);
            }
        }

        /// <summary>
        /// Finds the row at the view top and scrolls back to show its hidden upper part, plus the
        /// heights of the cUnit - 1 rows before it, clamped at 0.
        /// </summary>
        public void ScrollUp(int cUnit) {
            if (fTotalHeight > FullyVisibleHeight || fViewPort.Y > 0) {
                int y = fViewPort.Y;
                int idx = 0;
                CalcItemIdxAtCoorY(ref y, ref idx);

                // Here -y is the part of that row at or below the view top, capped like in
                // ScrollDown.
                if (y < -7 * BOARDER_Y_MARGIN)  y = -7 * BOARDER_Y_MARGIN;
                if (idx < NumOfLines) {
					int offset = y;
					// For a text row cut at the top, height + y is the hidden upper part: with 14
					// px rows and a view top of 20, y = -8 and the view moves up 6 to align row 1.
					// A row already aligned moves back by its own height; an image row moves back
					// by -y.
					if (LineAt(idx).DocSectionType == DocSectionType.TEXT) {
						if (y != -LineAt(idx).Height) offset = LineAt(idx).Height + y;
						else offset = LineAt(idx).Height;
					} else
						offset = -y;
					// The extra rows are counted only while the index stays at 0 or above.
					for (int i = 1; i < cUnit && idx - i >= 0; i++) {
						offset += LineAt(idx - i).Height;
					}
					fViewPort.Y -= offset;
					
                    if (fViewPort.Y < 0) {
                        fViewPort.Y = 0;                        
                    }
                }
                fContainerCanvas.Invalidate(RectangleToRenderer);
            }
        }

        /// <summary>
        /// Walks the rows, subtracting heights from lineY. It returns at the first row whose bottom
        /// passes lineY, leaving lineY as minus the part of that row from the given coordinate
        /// down. If none does, lineIdx ends at NumOfLines and lineY stays at 0 or above.
        /// </summary>
        private void CalcItemIdxAtCoorY(ref int lineY, ref int lineIdx) {
            lineIdx = 0;
            for (; lineIdx < NumOfLines; lineIdx++) {
                lineY -= LineAt(lineIdx).Height;
                if (lineY < 0) return;
            }
        }

        /// <summary>
        /// The control's height cut off at the menu's bottom line. For example, Y 40 and Height 260
        /// with the menu line at 268 give 228.
        /// </summary>
        private int FullyVisibleHeight {
            get {
				if (Y + Height < Renderer.Menu.BottomLine)
					return Height;
				else
					return Renderer.Menu.BottomLine - Y;
            }
        }
    }
}
