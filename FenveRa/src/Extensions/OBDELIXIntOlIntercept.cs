/*
 * Tracks a top-level window and eight child regions so that one paint pass can ask each region's
 * window whether it wants to draw into the shared buffer. OBDELIXIntOlExplorer owns one region
 * object per kind. It routes position and handle updates by region type, tests an update rectangle
 * against the regions, and passes each paint to every region. A region sends a private message
 * directly to its window's current procedure, with the buffer DC and update region as parameters.
 * A reply of 77 counts as agreement; the OBDELIXIntGraphics buffer is then filled from the source
 * DC, and plain regions also copy their own pixels into place.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Timers;


namespace FenveRa.Extensions
{
    internal class OBDELIXIntOlRegion
    {
        /// <summary>
        /// Reply value a region's window procedure must return to msgUpdateClipRegion or msgExists
        /// for the region to take part.
        /// </summary>
        internal const int returnCTPReserved = 77;

        /// <summary>
        /// Last reported position of the region; stays all zero until UpdateParam succeeds.
        /// IsUpdating and the source offset of HandleBitBlt read it.
        /// </summary>
        internal WindowsAPI.WINDOWPOS originalPos = new WindowsAPI.WINDOWPOS();
        private IntPtr handle = IntPtr.Zero;
        private OBDELIXIntOlExplorer parent;

        internal OBDELIXIntOlRegion(OBDELIXIntOlExplorer AParent)
        {
            this.parent = AParent;
        }

        internal void Dispose()
        {
            Handle = IntPtr.Zero;
        }

        /// <summary>
        /// True only when the update rectangle covers the whole region, allowing up to 8 pixels of
        /// slack on the left edge. For a region at x=100, y=50, size 200x100 (right 300, bottom
        /// 150), an update rectangle from 105,50 to 300,150 passes because 105 &lt;= 108, while one
        /// starting at x=110 does not.
        /// </summary>
        internal Boolean IsUpdating(Rectangle URect)
        {
            Rectangle r = new Rectangle(this.originalPos.x, this.originalPos.y, this.originalPos.cx, this.originalPos.cy);
            return URect.Left <= (r.Left + 8) && URect.Right >= r.Right && URect.Top <= r.Top && URect.Bottom >= r.Bottom;
        }

        internal virtual void UpdateParam(WindowsAPI.WINDOWPOS ARegionPos, IntPtr AHandle)
        {
            this.originalPos = ARegionPos;
            this.Handle = AHandle;
        }

        /// <summary>
        /// Converts the region's screen rectangle into coordinates relative to the parent's window
        /// rectangle, then moves x left by the parent's left border width. For example, a parent
        /// window at 10,20 with its client area starting at 14 has a 4-pixel border, so a region at
        /// screen 110,70 becomes 100,50 and is drawn at 96,50.
        /// </summary>
        internal virtual Boolean HandleBitBlt(OBDELIXIntGraphics graphics, IntPtr SourceDC, ref IntPtr UpdateRgn)
        {
            Boolean handled = false;

            WindowsAPI.RECT r;
            WindowsAPI.GetWindowRect(this.handle, out r);

            WindowsAPI.WINDOWINFO pi;
            WindowsAPI.GetWindowInfo(parent.Handle, out pi);

            WindowsAPI.RECT re =pi.rcWindow;
            WindowsAPI.RECT rc =pi.rcClient;
            WindowsAPI.OffsetRect(ref r,-re.Left,-re.Top);
            int nLeftBorder = rc.Left-re.Left;

            // Calls whatever procedure is installed on the window right now, not through the
            // message queue. This lets a subclass procedure answer the private message
            // synchronously.
            IntPtr wndProc = WindowsAPI.GetWindowLongCheckUnicode(this.handle, (int)WindowsAPI.WindowLongFlags.WNDPROC);

            if (WindowsAPI.CallWindowProc(wndProc, this.handle, (int)SubclassMessages.msgUpdateClipRegion, graphics.DC, UpdateRgn) == (IntPtr)returnCTPReserved)
            {
                handled = true;
                // The buffer is filled from the whole source DC first. The region's pixels are
                // then copied from their recorded position into its current place, so the order of
                // these two steps matters.
                graphics.UpdateDC(SourceDC);
                WindowsAPI.BitBlt(graphics.DC, r.Left-nLeftBorder, r.Top, r.Right - r.Left, r.Bottom - r.Top, SourceDC, this.originalPos.x, this.originalPos.y, (int)WindowsAPI.TernaryRasterOperations.SRCCOPY);
            }
            return handled;
        }

        internal IntPtr Handle
        {
            get
            {
                return this.handle;
            }
            set
            {
                if (this.handle != value)
                {
                    this.handle = value;
                }
            }
        }

        internal OBDELIXIntOlExplorer Parent
        {
            get
            {
                return parent;
            }
        }
    }

    /// <summary>
    /// Reading-pane variant: it uses the same handshake but only fills the buffer. Any drawing is
    /// left to the window procedure that received the buffer DC.
    /// </summary>
    internal class OBDELIXIntOLReadingPane : OBDELIXIntOlRegion
    {
        internal OBDELIXIntOLReadingPane(OBDELIXIntOlExplorer AParent)
            : base(AParent)
        {
        }
        internal override Boolean HandleBitBlt(OBDELIXIntGraphics graphics, IntPtr SourceDC, ref IntPtr UpdateRgn)
        {
            Boolean handled = false;

            IntPtr wndProc = WindowsAPI.GetWindowLongCheckUnicode(this.Handle, (int)WindowsAPI.WindowLongFlags.WNDPROC);

            if (WindowsAPI.CallWindowProc(wndProc, this.Handle, (int)SubclassMessages.msgUpdateClipRegion, graphics.DC, UpdateRgn) == (IntPtr)returnCTPReserved)
            {
                handled = true;
                graphics.UpdateDC(SourceDC);
            }
            return handled;
        }
    }

    /// <summary>
    /// To-do bar variant: it accepts a new handle and position only from a window that answers
    /// msgExists with the reserved value. Otherwise it keeps the previous values.
    /// </summary>
    internal class OBDELIXIntOlTodoBar : OBDELIXIntOlRegion
    {
        internal OBDELIXIntOlTodoBar(OBDELIXIntOlExplorer AParent)
            : base(AParent)
        {
        }
        internal override void UpdateParam(WindowsAPI.WINDOWPOS ARegionPos, IntPtr AHandle)
        {
            IntPtr wndProc = WindowsAPI.GetWindowLongCheckUnicode(AHandle, (int)WindowsAPI.WindowLongFlags.WNDPROC);
            if (WindowsAPI.CallWindowProc(wndProc, AHandle, (int)SubclassMessages.msgExists, IntPtr.Zero, IntPtr.Zero) == (IntPtr)returnCTPReserved)
            {
                this.originalPos = ARegionPos;
                this.Handle = AHandle;
            }
        }
    }

    /// <summary>
    /// Owns one region object per kind for a single top-level window handle. Region fields become
    /// null only through Dispose, and every method skips null fields.
    /// </summary>
    internal class OBDELIXIntOlExplorer
    {
        private OBDELIXIntOlRegion superGrid;
        private OBDELIXIntOLReadingPane readingPane;
        private OBDELIXIntOlRegion taskView;
        private OBDELIXIntOlRegion navigationPane;
        private OBDELIXIntOlRegion notes;
        private OBDELIXIntOlRegion journal;
        private OBDELIXIntOlRegion webView;
        private OBDELIXIntOlTodoBar todoBar;
        private IntPtr handle = IntPtr.Zero;

        internal OBDELIXIntOlExplorer(IntPtr AHandle)
        {
            this.handle = AHandle;
            superGrid = new OBDELIXIntOlRegion(this);
            readingPane = new OBDELIXIntOLReadingPane(this);
            taskView = new OBDELIXIntOlRegion(this);
            navigationPane = new OBDELIXIntOlRegion(this);
            notes = new OBDELIXIntOlRegion(this);
            journal = new OBDELIXIntOlRegion(this);
            webView = new OBDELIXIntOlRegion(this);
            todoBar = new OBDELIXIntOlTodoBar(this);
        }

        /// <summary>
        /// Disposes every region and nulls its field. After this, IsUpdating returns false,
        /// UpdateParam does nothing and HandleBitBlt returns false. A second call is harmless.
        /// </summary>
        internal void Dispose()
        {
            if (this.superGrid != null)
            {
                this.superGrid.Dispose();
                this.superGrid = null;
            }
            if (this.readingPane != null)
            {
                this.readingPane.Dispose();
                this.readingPane = null;
            }
            if (this.taskView != null)
            {
                this.taskView.Dispose();
                this.taskView = null;
            }
            if (this.navigationPane != null)
            {
                this.navigationPane.Dispose();
                this.navigationPane = null;
            }
            if (this.notes != null)
            {
                this.notes.Dispose();
                this.notes = null;
            }
            if (this.journal != null)
            {
                this.journal.Dispose();
                this.journal = null;
            }
            if (this.webView != null)
            {
                this.webView.Dispose();
                this.webView = null;
            }
            if (this.todoBar != null)
            {
                this.todoBar.Dispose();
                this.todoBar = null;
            }
        }

        /// <summary>
        /// Checks the regions in a fixed order and stops at the first one whose rectangle is fully
        /// covered.
        /// </summary>
        internal Boolean IsUpdating(Rectangle URect)
        {
            Boolean updating = false;
            if (this.superGrid != null)
            {
                updating = this.superGrid.IsUpdating(URect);
            }
            if (!updating && this.readingPane != null)
            {
                updating = this.readingPane.IsUpdating(URect);
            }
            if (!updating && this.taskView != null)
            {
                updating = this.taskView.IsUpdating(URect);
            }
            if (!updating && this.navigationPane != null)
            {
                updating = this.navigationPane.IsUpdating(URect);
            }
            if (!updating && this.notes != null)
            {
                updating = this.notes.IsUpdating(URect);
            }
            if (!updating && this.journal != null)
            {
                updating = this.journal.IsUpdating(URect);
            }
            if (!updating && this.webView != null)
            {
                updating = this.webView.IsUpdating(URect);
            }
            if (!updating && this.todoBar != null)
            {
                updating = this.todoBar.IsUpdating(URect);
            }
            return updating;
        }

        /// <summary>
        /// Forwards the update to the one region object matching the type. Unknown or other values
        /// are ignored.
        /// </summary>
        internal void UpdateParam(OBDELIXIntRegionType ARegionType, WindowsAPI.WINDOWPOS ARegionPos, IntPtr ARegionHandle)
        {
            switch (ARegionType)
            {
                case OBDELIXIntRegionType.Supergrid:
                    if (this.superGrid != null)
                    {
                        this.superGrid.UpdateParam(ARegionPos, ARegionHandle);
                    }
                    break;
                case OBDELIXIntRegionType.ReadingPane:
                    if (this.readingPane != null)
                    {
                        this.readingPane.UpdateParam(ARegionPos, ARegionHandle);
                    }
                    break;
                case OBDELIXIntRegionType.TaskView:
                    if (this.taskView != null)
                    {
                        this.taskView.UpdateParam(ARegionPos, ARegionHandle);
                    }
                    break;
                case OBDELIXIntRegionType.NavigationPane:
                    if (this.navigationPane != null)
                    {
                        this.navigationPane.UpdateParam(ARegionPos, ARegionHandle);
                    }
                    break;
                case OBDELIXIntRegionType.Notes:
                    if (this.notes != null)
                    {
                        this.notes.UpdateParam(ARegionPos, ARegionHandle);
                    }
                    break;
                case OBDELIXIntRegionType.Journal:
                    if (this.journal != null)
                    {
                        this.journal.UpdateParam(ARegionPos, ARegionHandle);
                    }
                    break;
                case OBDELIXIntRegionType.WebView:
                    if (this.webView != null)
                    {
                        this.webView.UpdateParam(ARegionPos, ARegionHandle);
                    }
                    break;
                case OBDELIXIntRegionType.TodoBar:
                    if (this.todoBar != null)
                    {
                        this.todoBar.UpdateParam(ARegionPos, ARegionHandle);
                    }
                    break;
            }
        }

        /// <summary>
        /// Every region gets the paint, even after one has handled it. The call is placed before
        /// "|| anyHandled" so it is never skipped by short-circuit evaluation. Because UpdateDC
        /// copies only once, the shared buffer is filled at most once per pass.
        /// </summary>
        internal Boolean HandleBitBlt(OBDELIXIntGraphics graphics, IntPtr SourceDC, ref IntPtr UpdateRgn)
        {
            Boolean anyHandled = false;
            if (superGrid != null)
            {
                anyHandled = superGrid.HandleBitBlt(graphics, SourceDC, ref UpdateRgn) || anyHandled;
            }
            if (readingPane != null)
            {
                anyHandled = readingPane.HandleBitBlt(graphics, SourceDC, ref UpdateRgn) || anyHandled;
            }
            if (taskView != null)
            {
                anyHandled = taskView.HandleBitBlt(graphics, SourceDC, ref UpdateRgn) || anyHandled;
            }
            if (navigationPane != null)
            {
                anyHandled = navigationPane.HandleBitBlt(graphics, SourceDC, ref UpdateRgn) || anyHandled;
            }
            if (notes != null)
            {
                anyHandled = notes.HandleBitBlt(graphics, SourceDC, ref UpdateRgn) || anyHandled;
            }
            if (journal != null)
            {
                anyHandled = journal.HandleBitBlt(graphics, SourceDC, ref UpdateRgn) || anyHandled;
            }
            if (webView != null)
            {
                anyHandled = webView.HandleBitBlt(graphics, SourceDC, ref UpdateRgn) || anyHandled;
            }
            if (todoBar != null)
            {
                anyHandled = todoBar.HandleBitBlt(graphics, SourceDC, ref UpdateRgn) || anyHandled;
            }
            return anyHandled;
        }

        internal IntPtr Handle
        {
            get
            {
                return this.handle;
            }
        }
    }

}
