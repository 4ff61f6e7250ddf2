/*
 * Carries one splitter drag of an ObdelixContainerPane through DoMouseDown, DoMouseMove and
 * DoMouseUp, which must come in that order. The down point, the last accepted offset (oldPos) and
 * the preview rectangle are shared between them. In dragging mode each move is applied to the
 * owner at once. In traverse mode a 4-pixel strip is drawn by the owner, and in frame mode a
 * separate ObdelixSplitterFrame window is moved. These two modes apply the final offset only on
 * mouse up. Every move is first checked by VerifyConstrains against the enclosing layout window.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Drawing;

namespace FenveRa.Extensions
{
    /// <summary>
    /// Tracks one splitter drag for an ObdelixContainerPane, from mouse down to mouse up, in the motion
    /// mode the owner reports (live dragging, a drawn line, or a floating frame).
    /// </summary>
    internal class ObdelixSplitterRuler
    {
        private ObdelixContainerPane fOwner = null;
        private ObdelixSplitMotion fSplitMotion = ObdelixSplitMotion.none;
        private Point oldPos = new Point(0, 0);
        private Rectangle fClipRect = new Rectangle(0, 0, 0, 0);
        private Rectangle fBounds = new Rectangle(0, 0, 0, 0);
        private Rectangle fMoveRect = new Rectangle(0, 0, 0, 0);
        private bool fMouseDown = false;
        private bool fSplitMove = false;
        private bool fSplitterDragging = false;
        private Point fDownPos = new Point(0, 0);
        private OBDELIXWindowLayout fLayout = OBDELIXWindowLayout.Left;

        private ObdelixSplitterFrame frame = null;
        private WindowsAPI.WINDOWPOS framePos = new WindowsAPI.WINDOWPOS();
        private bool isVertical = true;

        public ObdelixSplitterRuler(ObdelixContainerPane AOwner, Rectangle ASplitBounds)
        {
            fOwner = AOwner;
            fBounds = ASplitBounds;
            fLayout = fOwner.FormLayout;

            // The motion mode and orientation are fixed here for the whole drag; Left and Right
            // layouts move the splitter horizontally.
            this.fSplitMotion = this.fOwner.GetSplitMotion();
            isVertical = ((this.fLayout == OBDELIXWindowLayout.Left) 
                          || (this.fLayout == OBDELIXWindowLayout.Right));
        }
        public void Dispose()
        {
        }

        /// <summary>
        /// Returns true when no ObdelixControl and no AppWindow exist; otherwise both checks must pass.
        /// </summary>
        internal bool VerifyConstrains(Point ASplitPos)
        {
            bool result = true;
            if (fOwner.ObdelixControl != null)
            {
                result = fOwner.ObdelixControl.VerifyConstraints(ASplitPos);
            }

            if (result && (fOwner.AppWindow != null))
            {
                IntPtr parentLayoutHandle = fOwner.AppWindow.Handle;
                // The buffer is one pointer wide, which is enough to receive a window handle, and
                // the finally block frees it even if SendMessage throws.
                IntPtr handlePtr = Marshal.AllocHGlobal(IntPtr.Size);
                try
                {
                    // Asks the app window for a nested layout window; a reply of 77 means the
                    // handle was written into handlePtr and is used instead.
                    IntPtr reply = SubclassMessages.msgExistsLayout.SendMessage(
                        parentLayoutHandle, new IntPtr(16), handlePtr);
                    if (reply.ToInt32() == SubclassMessages.resOk)
                    {
                        parentLayoutHandle = Marshal.ReadIntPtr(handlePtr);
                    }
                }
                finally
                {
                    Marshal.FreeHGlobal(handlePtr);
                }

                WindowsAPI.RECT body = new WindowsAPI.RECT();
                WindowsAPI.RECT split = new WindowsAPI.RECT();
                WindowsAPI.RECT bounds = new WindowsAPI.RECT();

                // All three are screen rectangles. Subtracting the app window parent's origin
                // below puts body and split in that parent's coordinates.
                WindowsAPI.GetWindowRect(parentLayoutHandle, out body);
                WindowsAPI.GetWindowRect(this.fOwner.Handle, out split);
                WindowsAPI.GetWindowRect(this.fOwner.AppWindow.Parent, out bounds);

                WindowsAPI.OffsetRect(ref body, -bounds.Left, -bounds.Top);
                WindowsAPI.OffsetRect(ref split, -bounds.Left, -bounds.Top);

                // The side facing the pane is pushed out by the pane's current size, so the
                // splitter may travel across the pane itself. The other axis is limited to the
                // splitter's own extent, and the travel axis is then shrunk by 10 pixels at each
                // end. For Left, a body.Left of 400 with cx 200 becomes 200, then 210 after
                // InflateRect.
                WindowsAPI.WINDOWPOS panePos = fOwner.ScreenPos;
                switch (fOwner.FormLayout)
                {
                    case OBDELIXWindowLayout.Left:
                        body.Left = body.Left - panePos.cx; 
                        body.Top = split.Top; 
                        body.Bottom = split.Bottom; 

                        WindowsAPI.InflateRect(ref body, -10, 0);
                        break;
                    case OBDELIXWindowLayout.Right:
                        body.Right = body.Right + panePos.cx;
                        body.Top = split.Top;
                        body.Bottom = split.Bottom;

                        WindowsAPI.InflateRect(ref body, -10, 0);
                        break;
                    case OBDELIXWindowLayout.Top:
                        body.Top = body.Top - panePos.cy;
                        // The header margin works together with the shrink below. A HeaderHeight
                        // of 24 adds 14 here and 10 from InflateRect, so the limit moves in by
                        // exactly the header height.
                        if (fOwner.IsHeaderVisible())
                        {
                            body.Top = body.Top + (fOwner.HeaderHeight - 10);
                        }
                        WindowsAPI.InflateRect(ref body, 0, -10);
                        break;
                    case OBDELIXWindowLayout.Bottom:
                        body.Bottom = body.Bottom + panePos.cy;
                        if (fOwner.IsHeaderVisible())
                        {
                            body.Bottom = body.Bottom - (fOwner.HeaderHeight - 10);
                        }
                        WindowsAPI.InflateRect(ref body, 0, -10);
                        break;
                }
                // ASplitPos plus the down point is the current mouse position in the pane, and
                // adding split's origin turns it into parent coordinates, so this tests the
                // pointer itself against the allowed area.
                result = WindowsAPI.PtInRect(ref body, 
                    WindowsAPI.GetApiPoint(ASplitPos.X + fDownPos.X + split.Left, ASplitPos.Y + fDownPos.Y + split.Top));
            }
            return result;
        }

        internal void DoMouseDown(int Param, Point mousePt)
        {
            // Reset first, so the first move in traverse mode redraws the strip at offset (0, 0),
            // where this method drew it.
            oldPos = new Point(0, 0);
            // A drag starts only if the pane is not minimized and EnableSplitterResize returns
            // false; otherwise fMouseDown stays false and later moves are ignored.
            if (!fOwner.IsMinimizedState() && !fOwner.EnableSplitterResize())
            {
                fMouseDown = true;
                fDownPos = mousePt;
                fClipRect = fOwner.GetClipRect();
                fMoveRect = fBounds;
                OBDELIXWindowLayout fLayout = fOwner.FormLayout;
                bool isVertical = (fLayout == OBDELIXWindowLayout.Left) || (fLayout == OBDELIXWindowLayout.Right);

                WindowsAPI.RECT splitBounds = new WindowsAPI.RECT();
                WindowsAPI.RECT windowBounds = new WindowsAPI.RECT();

                // The traverse strip is placed in coordinates relative to the app window parent,
                // while the frame window uses screen coordinates straight from these rectangles.
                WindowsAPI.GetWindowRect(fOwner.AppWindow.Parent, out windowBounds);
                WindowsAPI.GetWindowRect(fOwner.ObdelixHandle, out splitBounds);
                
                fSplitMove = true;
                switch (fSplitMotion)
                {
                    case ObdelixSplitMotion.traverse:
                        fMoveRect.X = fMoveRect.X + (splitBounds.Left - windowBounds.Left);
                        fMoveRect.Y = fMoveRect.Y + (splitBounds.Top - windowBounds.Top);
                        // The strip is narrowed to 4 pixels and centred on the pointer. With the
                        // pane 200 pixels right of the parent and the mouse at X 5, it covers X
                        // 203 to 206.
                        if (isVertical)
                        {
                            fMoveRect.Width = 4;
                            fMoveRect.X = (splitBounds.Left - windowBounds.Left) + mousePt.X - 2;
                        }
                        else
                        {
                            fMoveRect.Height = 4;
                            fMoveRect.Y = (splitBounds.Top - windowBounds.Top) + mousePt.Y - 2;
                        }
                        fOwner.DrawMoveSplitter(oldPos, fMoveRect, false);
                        break;
                    case ObdelixSplitMotion.frame:
                        fMoveRect.X = fMoveRect.X + splitBounds.Left;
                        fMoveRect.Y = fMoveRect.Y + splitBounds.Top;

                        // framePos starts as the bounds in screen coordinates, and one axis is
                        // then cut to the same 4-pixel strip around the pointer.
                        WindowsAPI.RectToWindowPos(fMoveRect, ref framePos);
                        if (this.frame == null)
                        {
                            this.frame = new ObdelixSplitterFrame(this.fOwner);
                        }
                        if (isVertical)
                        {
                            framePos.cx = 4;
                            framePos.x = splitBounds.Left + mousePt.X - 2;
                        }
                        else
                        {
                            framePos.cy = 4;
                            framePos.y = splitBounds.Top + mousePt.Y - 2;
                        }

                        this.frame.UpdatePos(this.framePos);
                        break;
                }
            }
        }

        internal void DoMouseMove(int Param, Point mousePt)
        {
            
            // Param must equal MK_LBUTTON exactly, so a move made with a modifier key or another
            // button also held is ignored.
            if ((Param == (int)WindowsAPI.ModifierKeys.MK_LBUTTON) && fMouseDown && fSplitMove)
            {
                // The offset is measured from the mouse-down point, not from the previous move, so
                // rejected moves do not add up.
                Point spltMove = new Point(mousePt.X - fDownPos.X, mousePt.Y - fDownPos.Y);
                if (VerifyConstrains(spltMove))
                {
                    switch (fSplitMotion)
                    {
                        case ObdelixSplitMotion.dragging:
                            // Guards against re-entry while SyncObdelixRefresh runs during a resize.
                            if (!fSplitterDragging)
                            {
                                fSplitterDragging = true;
                                // For Right and Bottom the total offset since mouse down is
                                // passed. For Left and Top only the change since the last accepted
                                // move is passed. The move is reset to zero after the refresh so a
                                // later refresh does not apply it again.
                                if ((fLayout == OBDELIXWindowLayout.Right) || (fLayout == OBDELIXWindowLayout.Bottom))
                                {
                                    fOwner.SetSplitterMove(spltMove.X, spltMove.Y);
                                }
                                else
                                {
                                    fOwner.SetSplitterMove(spltMove.X - oldPos.X, spltMove.Y - oldPos.Y);
                                }
                                fOwner.SyncObdelixRefresh();
                                oldPos = spltMove; 
                                fOwner.SetSplitterMove(0, 0);
                                fSplitterDragging = false;
                            }
                            break;
                        case ObdelixSplitMotion.traverse:
                            // The strip is redrawn at the last accepted offset and then at the new
                            // one, always from the same fMoveRect base.
                            this.fOwner.DrawMoveSplitter(oldPos, fMoveRect, false);
                            this.fOwner.DrawMoveSplitter(spltMove, fMoveRect, false);
                            oldPos = spltMove; 
                            break;
                        case ObdelixSplitMotion.frame:
                            if (this.frame != null)
                            {
                                // Only the axis the splitter moves along is shifted, by the change
                                // since the last accepted offset.
                                if (this.isVertical)
                                {
                                    framePos.x += (spltMove.X - oldPos.X);
                                }
                                else
                                {
                                    framePos.y += (spltMove.Y - oldPos.Y);
                                }

                                this.frame.UpdatePos(this.framePos);
                            }
                            oldPos = spltMove; 
                            break;
                    }
                }
            }
        }

        internal void DoMouseUp(int Param, Point mousePt)
        {
            // In dragging mode the offset was already applied during moves, so only the final
            // reset below runs.
            if (fSplitMove && !fOwner.EnableSplitterResize())
            {
                this.fMouseDown = false;
                switch (fSplitMotion)
                {
                    case ObdelixSplitMotion.traverse:
                        // The last call passes true, unlike the drawing during the drag, and the
                        // strip's total offset along the moving axis is then applied in one step.
                        fOwner.DrawMoveSplitter(oldPos, fMoveRect, true);
                        if (this.isVertical)
                        {
                            fOwner.SetSplitterMove(oldPos.X, 0);
                        }
                        else
                        {
                            fOwner.SetSplitterMove(0, oldPos.Y);
                        }
                        fOwner.SyncObdelixRefresh();
                        break;
                    case ObdelixSplitMotion.frame:
                        // The frame window is created for each drag in DoMouseDown and removed
                        // here, so a new drag starts with a fresh frame.
                        if (this.frame != null)
                        {
                            this.frame.Hide();
                            this.frame.Dispose();
                            this.frame = null;
                        }
                        if (this.isVertical)
                        {
                            fOwner.SetSplitterMove(oldPos.X, 0);
                        }
                        else
                        {
                            fOwner.SetSplitterMove(0, oldPos.Y);
                        }
                        fOwner.SyncObdelixRefresh();
                        break;
                 }
                 // Cleared after the refresh so the applied offset is not used again by a later
                 // refresh.
                 fOwner.SetSplitterMove(0, 0);
            }
        }
    }
}
