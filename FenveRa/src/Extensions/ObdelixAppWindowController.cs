/*
 * Keeps an app window and a chain of docked panes in step, with each controller holding the window
 * handles of its previous and next links and talking to them through msgNegotiateWindowPane
 * requests: a function code in wParam and a RECT buffer or handle in lParam. The head of the
 * chain, with no previous handle, drives layout. When its window is sized, or on a recalculation,
 * it asks its pane for reserved margins: the request runs to the end of the chain, and each link
 * adds its own size on the way back. The head then shrinks its window by those margins and sends
 * the shrunk rectangle outward so each pane places itself on its side and widens the rectangle for
 * the next. Connect, Disconnect and SwapController splice this controller into or out of the
 * chain, and fSizing keeps the head's own window moves from re-entering the negotiation.
 */
namespace FenveRa.Extensions
{
    using System;
    using System.Drawing;
    using System.Runtime.InteropServices;
                          
    // ObdelixAppWindowController
    // subclasses host window and provides functionality for small apps to work
    // within the window layout engines
    //
    // Instances of this class contol visibility
    internal class ObdelixAppWindowController
    {
        /// <summary>
        /// Window handle of the app window, filled by Connect or SwapController; DoRecalcPaneLayout
        /// moves this window.
        /// </summary>
        IntPtr fAppHandle = IntPtr.Zero;
        /// <summary>
        /// This controller's own pane handle, the first target of GetReservedRect and
        /// PlaceWindowAdjacentToRect requests from the head.
        /// </summary>
        IntPtr fPaneHandle = WindowsAPI.NULL;
        IntPtr fPrevHandle = WindowsAPI.NULL;   // the 'inner' or 'left' handle
        IntPtr fNextHandle = WindowsAPI.NULL;   // the 'out' or 'right' handle
        /// <summary>
        /// Rectangle in parent coordinates, before margins are taken out; DoRecalcPaneLayout
        /// shrinks it by the reserved margins to size the app window.
        /// </summary>
        WindowsAPI.RECT fFullClientAreaRect;  //this is the dock to area that the thing that controls us has given us
        /// <summary>
        /// Last rectangle the app window was actually given after margins; DoWindowPosChanging
        /// compares against it so an already shrunk rectangle is not shrunk twice.
        /// </summary>
        WindowsAPI.RECT fPreviewAreaRect;     //this is where we have actually placed ourselves - could be less if we are min'd out
        ObdelixAppWindow fAppWindow;
        ObdelixContainerPane fContainerPane;
        bool fConnected;                      //are we connected with something - is someone telling me where to draw?
        /// <summary>
        /// Re-entrancy guard set while the head moves its own window, so the window-position
        /// handling and the recalculation do not start a second negotiation.
        /// </summary>
        bool fSizing;                         //are we in the middle of getting resized already?
        /// <summary>
        /// Size cached by DoGetReservedRect and reused by DoPlaceWindowAdjacentToRect, so a reserve
        /// request must come before a place request.
        /// </summary>
        Size fRequiredSize = Size.Empty;

        /// <summary>
        /// Subscribes HandleMessage to the app window's negotiation messages; Dispose removes the
        /// same subscription.
        /// </summary>
        internal ObdelixAppWindowController(ObdelixAppWindow AppWindow, ObdelixContainerPane ContainerPane)
        {
            fAppWindow = AppWindow;
            fContainerPane = ContainerPane;
            WindowsAPI.SetRectEmpty(out fFullClientAreaRect);
            WindowsAPI.SetRectEmpty(out fPreviewAreaRect);
                     
            if(fAppWindow != null)
                fAppWindow.OnNegotiateWindowMessage +=
                    new AppWindowMessageHandler(this.HandleMessage);
        }

        /// <summary>
        /// A newly created delegate for the same target and method compares equal, so this removes
        /// the handler added in the constructor.
        /// </summary>
        internal void Dispose()
        {
            if(fAppWindow != null)
                fAppWindow.OnNegotiateWindowMessage -=
                    new AppWindowMessageHandler(this.HandleMessage);
        }
                
        /// <summary>
        /// True only for the connected head of the chain.
        /// </summary>
        internal bool Active
        {
            get { return (fPrevHandle == WindowsAPI.NULL) && fConnected; }
        }

        // managed code handling sizing messages etc.
        internal int HandleMessage(int uMsg, IntPtr wParam, IntPtr lParam)
        {
            // wParam carries the function code; codes not listed here, and any other message, fall
            // through to return 0.
            if(uMsg == (int)SubclassMessages.msgNegotiateWindowPane)
            {
                switch((AppNegotiateFunctionCode)((int)wParam)) // conversion ok
                {
                    case AppNegotiateFunctionCode.AddCustomWindowToTop:
                        return DoAddCustomWindowToTop(lParam);
                    case AppNegotiateFunctionCode.ReplacePrevWindow:
                        return DoReplacePrevWindow(lParam);
                    case AppNegotiateFunctionCode.ReplaceNextWindow:
                        return DoReplaceNextWindow(lParam);
                    case AppNegotiateFunctionCode.GetReservedRect:
                        return DoGetReservedRect(lParam);
                    case AppNegotiateFunctionCode.PlaceWindowAdjacentToRect:
                        return DoPlaceWindowAdjacentToRect(lParam);
                    case AppNegotiateFunctionCode.RecalcPaneLayout:
                        return DoRecalcPaneLayout();
                    case AppNegotiateFunctionCode.GetFullClientArea:
                        return DoGetFullClientArea(lParam);
                }
            }
            else if(uMsg == WindowsAPI.WM_WINDOWPOSCHANGING)
                return DoWindowPosChanging(lParam);
            // Zero also tells a sender that a request was not handled.
            return 0;
        }

        // used to dock across multiple primary panes
        
        internal int DoAddCustomWindowToTop(IntPtr AHandle)
        {
            // Joins only when nothing is already above this link; otherwise 0 is returned, which
            // refuses the request.
            int result = 0;
            if(fPrevHandle == WindowsAPI.NULL)
            {
                fPrevHandle = AHandle;
                // The pane handle is returned as the reply so the caller can address this pane.
                result = (int)fContainerPane.ObdelixHandle;
                fConnected = true;
            }
            return result;
        }

        internal int DoReplacePrevWindow(IntPtr AHandle)
        {
            // Before the old previous link is dropped, its full client area is copied over so this
            // link keeps the same outer bounds.
            if(fPrevHandle != WindowsAPI.NULL)
            {
                IntPtr lpRect = Marshal.AllocHGlobal(Marshal.SizeOf(fFullClientAreaRect));
                // The buffer is filled by the receiver and freed right after it is read back.
                SubclassMessages.msgNegotiateWindowPane.SendMessage(fPrevHandle, new IntPtr
                                                                    ((int)AppNegotiateFunctionCode.GetFullClientArea),
                                                   lpRect); // poorly named

                fFullClientAreaRect = (WindowsAPI.RECT)Marshal.PtrToStructure(lpRect,
                                                                              typeof (WindowsAPI.RECT));
                Marshal.FreeHGlobal(lpRect);
                if(fAppWindow != null)
                    WindowsAPI.RectToWindowPos(fFullClientAreaRect, ref fAppWindow.MainPos);
            }
            // The new handle is stored even when it is NULL, which makes this link the head.
            fPrevHandle = AHandle;
            return 0;
        }

        /// <summary>
        /// Only records the link; no layout is redone here.
        /// </summary>
        internal int DoReplaceNextWindow(IntPtr AHandle)
        {
            fNextHandle = AHandle;
           
            return 0;
        }

        /// <summary>
        /// lParam points to a RECT used as four margins (insets), not as coordinates; if a next
        /// link exists and does not answer 1, this link adds nothing and answers 0.
        /// </summary>
        internal int DoGetReservedRect(IntPtr lParam) // called when our disconnect next window
        {
            //tell the next window to return
            if(fNextHandle != WindowsAPI.NULL &&
               SubclassMessages.msgNegotiateWindowPane.SendMessage(fNextHandle, new IntPtr((int)AppNegotiateFunctionCode.GetReservedRect), lParam)
               != new IntPtr(1))
                return 0;

            // Read after the next link has written its margins, so this link's clamp takes the
            // outer panes' space into account.
            WindowsAPI.RECT theRect = (WindowsAPI.RECT)Marshal.PtrToStructure(lParam, typeof(WindowsAPI.RECT));

            if(fContainerPane != null)
            {
	            Size theSize = new Size(0, 0);
	            // The pane fills in the size it wants; it is cached before clamping and again
	            // after.
	            fContainerPane.GetRequiredSize(ref theSize);
	            fRequiredSize = theSize;

                WindowsAPI.WINDOWPOS pos = new WindowsAPI.WINDOWPOS();
	            // pos gives the app window's current width and height, against which each side's
	            // size is clamped.
	            Utils.GetRefreshPos(fAppWindow.Handle, ref pos);
	            switch(fContainerPane.FormLayout)
	            {
	                case OBDELIXWindowLayout.Left:
	                    // Example: cx 800, Right margin 100 and a wanted width of 750 give a
	                    // clamped width of 700.
	                    if(theSize.Width > pos.cx - theRect.Right)
	                        theSize.Width = pos.cx - theRect.Right;
	                    break;
	                case OBDELIXWindowLayout.Right:
	                    if(theSize.Width > pos.cx - theRect.Left)
	                        theSize.Width = pos.cx - theRect.Left;
	                    break;
	                case OBDELIXWindowLayout.Top:
	                    // Top and Bottom both clamp against the height left after both vertical
	                    // margins.
	                    if(theSize.Height > pos.cy - (theRect.Top + theRect.Bottom))
	                        theSize.Height = pos.cy - (theRect.Top + theRect.Bottom);
	                    break;
	                case OBDELIXWindowLayout.Bottom:
	                    if(theSize.Height > pos.cy - (theRect.Top + theRect.Bottom))
	                        theSize.Height = pos.cy - (theRect.Top + theRect.Bottom);
	                    break;
	                case OBDELIXWindowLayout.Client:
	                    // A Client pane stacks vertically when IsClientLayout is true, and
	                    // horizontally otherwise.
	                    if(fContainerPane.IsClientLayout())
	                    {
	                        if(theSize.Height > pos.cy - (theRect.Top + theRect.Bottom))
	                            theSize.Height = pos.cy - (theRect.Top + theRect.Bottom);
	                    }
	                    else
	                    {
	                        if(theSize.Width > pos.cx - (theRect.Left + theRect.Right))
	                            theSize.Width = pos.cx - (theRect.Left + theRect.Right);
	                    }
	                    break;
	                default:
	                    break;
	            }
	
	            // Outside the hidden state, sizes under 10 are treated as no space: a width of 6
	            // becomes 0.
	            if (!fContainerPane.IsHiddenState())
	            {
	                if (theSize.Width < 10)
	                    theSize.Width = 0;
	                if (theSize.Height < 10)
	                    theSize.Height = 0;
	            }
	
	            // Stored so the following place request uses the clamped size.
	            fRequiredSize = theSize;
	
	            // The size is added to the margin on this pane's side. Example: Left margins of 0
	            // and a width of 200 give a Left margin of 200.
	            switch(fContainerPane.FormLayout)
	            {
	                case OBDELIXWindowLayout.Left:
	                    theRect.Left = theRect.Left + theSize.Width;
	                    break;
	                case OBDELIXWindowLayout.Top:
	                    theRect.Top = theRect.Top + theSize.Height;
	                    break;
	                case OBDELIXWindowLayout.Right:
	                    theRect.Right = theRect.Right + theSize.Width;
	                    break;
	                case OBDELIXWindowLayout.Bottom:
	                    theRect.Bottom = theRect.Bottom + theSize.Height;
	                    break;
	                case OBDELIXWindowLayout.Client:
	                    if(fContainerPane.IsClientLayout())
	                        theRect.Top = theRect.Top + theSize.Height;
	                    else
	                        theRect.Left = theRect.Left + theSize.Width;
	                    break;
	            }
	            // Writes the grown margins back into the caller's buffer for the previous link.
	            Marshal.StructureToPtr(theRect, lParam, false);
	        }
            // Answers 1 even without a pane, so the chain above still goes on.
            return 1;
        }

        /// <summary>
        /// lParam is a RECT in coordinates for the area already taken; this pane is placed just
        /// outside it on its side, the rectangle grows to include the pane, and the result goes on
        /// to the next link.
        /// </summary>
        internal int DoPlaceWindowAdjacentToRect(IntPtr lParam) // another window is moving and telling me to resize 
        {
            WindowsAPI.RECT theRect = (WindowsAPI.RECT)Marshal.PtrToStructure(lParam, typeof(WindowsAPI.RECT));
   
            if(fContainerPane != null)
            {

                Size theSize = new Size(0, 0);

                // Refreshes the full client area from the previous link whenever one exists.
                if(fPrevHandle != WindowsAPI.NULL) // there is a window there? get me all the space
                {
                    IntPtr lpRect = Marshal.AllocHGlobal(Marshal.SizeOf(fFullClientAreaRect));
                    SubclassMessages.msgNegotiateWindowPane.SendMessage(fPrevHandle, new IntPtr((int)AppNegotiateFunctionCode.GetFullClientArea), lpRect); // poorly named

                    fFullClientAreaRect = (WindowsAPI.RECT)Marshal.PtrToStructure(lpRect, typeof(WindowsAPI.RECT));
                    Marshal.FreeHGlobal(lpRect);
                }

                // Uses the size from the last reserve request instead of asking the pane again.
                theSize = fRequiredSize;

                // Only the position and size fields are set below; z-order and activation are left
                // alone.
                WindowsAPI.WINDOWPOS pos = fContainerPane.ScreenPos;  //here is where I am
                pos.flags = WindowsAPI.SWP_NOZORDER | WindowsAPI.SWP_NOACTIVATE;

                switch(fContainerPane.FormLayout)
                {
                    case OBDELIXWindowLayout.Left:
                        // Example: a rectangle Left of 200 and a width of 150 put the pane at x 50
                        // with cx 150, and the rectangle Left becomes 50.
                        pos.x = theRect.Left - theSize.Width;
                        pos.y = theRect.Top;
                        pos.cx = theSize.Width;
                        pos.cy = theRect.Bottom - theRect.Top;
                        theRect.Left = theRect.Left - theSize.Width;
                        break;
                    case OBDELIXWindowLayout.Top:
                        pos.x = theRect.Left;
                        pos.y = theRect.Top - theSize.Height; 
                        pos.cx = theRect.Right - theRect.Left;
                        pos.cy = theSize.Height;
                        theRect.Top = theRect.Top - theSize.Height;
                        break;
                    case OBDELIXWindowLayout.Right:
                        // Equal to theRect.Right, so the pane starts at the rectangle's right
                        // edge.
                        pos.x = theRect.Left + (theRect.Right - theRect.Left);
                        pos.y = theRect.Top;
                        pos.cx = theSize.Width;
                        pos.cy = theRect.Bottom - theRect.Top;
                        theRect.Right = theRect.Right + theSize.Width;
                        break;
                    case OBDELIXWindowLayout.Bottom:
                        pos.x = theRect.Left;
                        pos.y = theRect.Bottom;
                        pos.cx = theRect.Right - theRect.Left;
                        pos.cy = theSize.Height;
                        theRect.Bottom = theRect.Bottom + theSize.Height;
                        break;
                    case OBDELIXWindowLayout.Client:
                        if(fContainerPane.IsClientLayout())
                        {
                            pos.x = theRect.Left;
                            // The offset is taken only when it would not go below 0, so a pane at
                            // the origin stays at 0.
                            if(pos.x >= theSize.Width)
                                pos.x = pos.x - theSize.Width;

	                        pos.y = theRect.Top;
	                        if(pos.y >= theSize.Height)
	                            pos.y = pos.y - theSize.Height;
                          
	                        pos.cx = theRect.Right - theRect.Left;
                            pos.cy = theSize.Height;
	                        theRect.Top = theRect.Top - theSize.Height;
                        }
                        else
                        {
                            pos.x = theRect.Left;
                            if(pos.x >= theSize.Width)
                                pos.x = pos.x - theSize.Width;

                            pos.y = theRect.Top;
                            if(pos.y >= theSize.Height)
                               pos.y = pos.y - theSize.Height;
                            
                            pos.cx = theSize.Width;
                            pos.cy = theRect.Bottom - theRect.Top;
                            theRect.Left = theRect.Left - theSize.Width;
                        }
                        break;
                }

                // The new position is applied to the pane before the grown rectangle is handed on.
                fContainerPane.ScreenPos = pos;
                fContainerPane.DoResize(false);

                // Writes the grown rectangle into the shared buffer, which is then passed on as-is
                // to the next link.
                Marshal.StructureToPtr(theRect, lParam, false);

            }
            // Forwarded even when there is no pane, so panes further out are still placed.
            if(fNextHandle != WindowsAPI.NULL)
            {
                SubclassMessages.msgNegotiateWindowPane.SendMessage(fNextHandle, new IntPtr((int)AppNegotiateFunctionCode.PlaceWindowAdjacentToRect), lParam);
            }
            return 0;
        }

        /// <summary>
        /// Copies the stored full area into the caller's buffer; a NULL buffer is ignored.
        /// </summary>
        internal int DoGetFullClientArea(IntPtr lParam)
        {
            if(lParam != WindowsAPI.NULL)
                Marshal.StructureToPtr(fFullClientAreaRect, lParam, false);
            return 0;
        }

        // moving??? here is where docking and magnetics are controlled
        internal int DoWindowPosChanging(IntPtr lParam)
        {
            // this logic indicates whether sizes are snapping/magnetics
            WindowsAPI.WINDOWPOS pos = (WindowsAPI.WINDOWPOS)Marshal.PtrToStructure(lParam, typeof(WindowsAPI.WINDOWPOS));
            // Only the head reacts, and only to changes that include a size change.
            if((fPrevHandle == WindowsAPI.NULL)
                && !WindowsAPI.IncludesFlag(pos.flags, WindowsAPI.SWP_NOSIZE))
            {
                // With SWP_NOMOVE the x and y in pos carry no position, so they are taken from the
                // window rectangle relative to the parent: a window at screen (300,200) in a
                // parent at (100,50) gives (200,150).
                if(WindowsAPI.IncludesFlag(pos.flags, WindowsAPI.SWP_NOMOVE))
                {
                    WindowsAPI.RECT mainRect;
                    WindowsAPI.GetWindowRect(pos.hwnd, out mainRect);
                    WindowsAPI.RECT parentRect;
                    WindowsAPI.GetWindowRect(WindowsAPI.GetParent(pos.hwnd), out parentRect);
                    WindowsAPI.OffsetRect(ref mainRect, -parentRect.Left, -parentRect.Top);
                    pos.x = mainRect.Left;
                    pos.y = mainRect.Top;
                }

                // Skipped while this controller is already sizing, so its own window moves do not
                // start a second negotiation.
                if(!fSizing)
                {
                    if(fAppWindow != null)
                        fAppWindow.MainPos = pos;

                    fSizing = true;

                    WindowsAPI.RECT newRect;
                    WindowsAPI.SetRectEmpty(out newRect);

                    // Starts from zero margins, which the pane chain fills in through
                    // DoGetReservedRect.
                    IntPtr previewRect = Marshal.AllocHGlobal(Marshal.SizeOf(newRect));
                    Marshal.StructureToPtr(newRect, previewRect, false);
                    // Layout changes only when the chain answers 1; otherwise pos is written back
                    // unchanged.
                    if(SubclassMessages.msgNegotiateWindowPane.SendMessage(fPaneHandle, new IntPtr((int)AppNegotiateFunctionCode.GetReservedRect), previewRect) == new IntPtr(1))
                    {
                        newRect = (WindowsAPI.RECT)Marshal.PtrToStructure(previewRect, typeof(WindowsAPI.RECT));
                        WindowsAPI.RECT realRect;
                        WindowsAPI.SetRectEmpty(out realRect);
                        WindowsAPI.WindowPosToRect(pos, ref realRect);
                        // When the requested rectangle equals the last preview area, it is taken
                        // as already shrunk and is kept.
                        if(!WindowsAPI.EqualRect(ref fPreviewAreaRect, ref realRect))
                        {
                            // we have released the mouse
                            pos.x = pos.x +  newRect.Left;
                            pos.y = pos.y + newRect.Top;
                            // Example: pos (0,0,800,600) with margins Left 200 and Bottom 50
                            // becomes x 200, cx 600, cy 550.
                            pos.cx = pos.cx - (newRect.Left + newRect.Right);
                            pos.cy = pos.cy - (newRect.Top + newRect.Bottom);

                            WindowsAPI.WindowPosToRect(pos, ref fPreviewAreaRect);
                            fFullClientAreaRect = realRect;
                        }
                        // The panes are laid out around the preview area, whether it was just
                        // computed or kept from before.
                        newRect = fPreviewAreaRect;
                        IntPtr xRect = Marshal.AllocHGlobal(Marshal.SizeOf(newRect));
                        Marshal.StructureToPtr(newRect, xRect, false);
                        SubclassMessages.msgNegotiateWindowPane.SendMessage(fPaneHandle, new IntPtr((int)AppNegotiateFunctionCode.PlaceWindowAdjacentToRect), xRect);
                        Marshal.FreeHGlobal(xRect);

                    }
                    Marshal.FreeHGlobal(previewRect);

                    // Writing pos back into lParam makes the window take the shrunk position and
                    // size.
                    Marshal.StructureToPtr(pos, lParam, false);

                    fSizing = false;

                }
            }
            // Always answers 1, whether or not anything changed.
            return 1;
        }

        internal int DoRecalcPaneLayout()
        {
            int result = 0;

            // A link that is not the head passes the request up until it reaches the head, and
            // returns the head's answer.
            if(fPrevHandle != WindowsAPI.NULL)
                result = (int)SubclassMessages.msgNegotiateWindowPane.SendMessage(fPrevHandle, new IntPtr((int)AppNegotiateFunctionCode.RecalcPaneLayout), WindowsAPI.NULL);
            else 
            {
                // done right now to avoid some of the hassles of even needing a thread for this function
                if(fSizing)
                    return 0;

                // Connected: the window is set to the full area less the margins; not connected:
                // it is set back to the full area with no margins.
                if(fConnected)
                {
                    result = 1;
                    WindowsAPI.RECT previewRect;
                    WindowsAPI.SetRectEmpty(out previewRect);

                    IntPtr lpPreviewRect = Marshal.AllocHGlobal(Marshal.SizeOf(previewRect));
                    Marshal.StructureToPtr(previewRect, lpPreviewRect, false);

                    if(SubclassMessages.msgNegotiateWindowPane.SendMessage(fPaneHandle, new IntPtr((int)AppNegotiateFunctionCode.GetReservedRect), lpPreviewRect) == new IntPtr(1))
                    {
                        previewRect = (WindowsAPI.RECT)Marshal.PtrToStructure(lpPreviewRect, typeof(WindowsAPI.RECT));
                        WindowsAPI.RECT newRect;
                        // With no stored full area, it is captured from the current window
                        // rectangle relative to the parent.
                        if(WindowsAPI.IsRectEmpty(ref fFullClientAreaRect))
                        {
                            WindowsAPI.RECT parentRect;
                            WindowsAPI.GetWindowRect(WindowsAPI.GetParent(fAppHandle), out parentRect);
                            WindowsAPI.GetWindowRect(fAppHandle, out fFullClientAreaRect);
                            WindowsAPI.OffsetRect(ref fFullClientAreaRect, -parentRect.Left, -parentRect.Top);
                        }
                        // Example: full area (0,0,800,600) with margins Left 200 and Bottom 50
                        // gives (200,0,800,550), so the window is 600 by 550.
                        newRect = fFullClientAreaRect;
                        newRect.Left += previewRect.Left;
                        newRect.Top += previewRect.Top;
                        newRect.Right -= previewRect.Right;
                        newRect.Bottom -= previewRect.Bottom;

                        // Set before the move so DoWindowPosChanging, which would otherwise react
                        // to this move, is skipped.
                        fSizing = true;
                        WindowsAPI.SetWindowPosAndRestoreStyle(fAppHandle, WindowsAPI.NULL, newRect.Left, newRect.Top, newRect.Right - newRect.Left, newRect.Bottom - newRect.Top, WindowsAPI.SWP_NOZORDER | WindowsAPI.SWP_NOACTIVATE);

                        IntPtr parentWnd = WindowsAPI.GetParent(fAppHandle);
                        // The grandparent is invalidated only while the parent is visible.
                        if(WindowsAPI.IsWindowVisible(parentWnd))
                            WindowsAPI.Invalidate(WindowsAPI.GetParent(parentWnd));

                        fPreviewAreaRect = newRect;
                        IntPtr lpNewRect = Marshal.AllocHGlobal(Marshal.SizeOf(newRect));
                        Marshal.StructureToPtr(newRect, lpNewRect, false);
                        SubclassMessages.msgNegotiateWindowPane.SendMessage(fPaneHandle, new IntPtr((int)AppNegotiateFunctionCode.PlaceWindowAdjacentToRect), lpNewRect);
                        Marshal.FreeHGlobal(lpNewRect);

                        fSizing = false;

                    }
                    Marshal.FreeHGlobal(lpPreviewRect);
                }
                else
                {
                    // Restores the unshrunk area; fPreviewAreaRect then matches the window
                    // rectangle.
                    fSizing = true;
                    WindowsAPI.RECT newRect = fFullClientAreaRect;
                    WindowsAPI.SetWindowPosAndRestoreStyle(fAppHandle, WindowsAPI.NULL, newRect.Left, newRect.Top, newRect.Right - newRect.Left, newRect.Bottom - newRect.Top, WindowsAPI.SWP_NOZORDER | WindowsAPI.SWP_NOACTIVATE);
                    fPreviewAreaRect = newRect;
                    fSizing = false;
                }
                return result;
            }

            return result;
        }

        /// <summary>
        /// With a swap handle, this controller packs its state and sends it to that window; with a
        /// NULL swap handle, it takes on the state packed in lParam.
        /// </summary>
        internal void SwapController(IntPtr swapHandle, IntPtr wParam, IntPtr lParam)
        {
            AppWindowControllerParam controllerParam = new AppWindowControllerParam();

            if(swapHandle != WindowsAPI.NULL)
            {
                controllerParam.FullClientAreaRect = fFullClientAreaRect;
                controllerParam.PreviewAreaRect = fPreviewAreaRect;
                controllerParam.PrevHandle = fPrevHandle;
                controllerParam.NextHandle = fNextHandle;
                // The outgoing side clears its next link and its connected flag; its previous link
                // is left as it is.
                fNextHandle = WindowsAPI.NULL;
                fConnected = false;
                IntPtr lpParam = Marshal.AllocHGlobal(Marshal.SizeOf(controllerParam));
                Marshal.StructureToPtr(controllerParam, lpParam, false);
                // The struct layout sent here is the one the else branch unpacks.
                SubclassMessages.msgSwapController.SendMessage(swapHandle, wParam, lpParam);
                Marshal.FreeHGlobal(lpParam);
            }
            else
            {
                // With a NULL lParam, controllerParam keeps its default values, so the handle
                // checks further down treat the links as NULL.
                if(lParam != WindowsAPI.NULL)
                {
                    controllerParam = (AppWindowControllerParam)Marshal.PtrToStructure(lParam, typeof(AppWindowControllerParam));
                    fFullClientAreaRect = controllerParam.FullClientAreaRect;
                    fPreviewAreaRect = controllerParam.PreviewAreaRect;
                    fPrevHandle = controllerParam.PrevHandle;
                    fNextHandle = controllerParam.NextHandle;
                    fConnected = true;
                    if(fAppWindow != null)
                        fAppHandle = fAppWindow.Handle;
                    if(fContainerPane != null)
                        fPaneHandle = fContainerPane.ObdelixHandle;
                }

                // wParam NULL: this pane takes the old one's place, so both neighbours are pointed
                // at this pane's handle.
                if(wParam == WindowsAPI.NULL)
                {
                    if(fPrevHandle != WindowsAPI.NULL)
                        SubclassMessages.msgNegotiateWindowPane.SendMessage(fPrevHandle,
                            new IntPtr((int)AppNegotiateFunctionCode.ReplaceNextWindow), fPaneHandle);
                    if(fNextHandle != WindowsAPI.NULL)
                        SubclassMessages.msgNegotiateWindowPane.SendMessage(fNextHandle,
                            new IntPtr((int)AppNegotiateFunctionCode.ReplacePrevWindow), fPaneHandle);
                }
                else if(wParam == new IntPtr(1))
                {
                    // wParam 1: the previous link is joined directly to the old next, the old next
                    // now has this pane as its previous, and this controller becomes the head.
                    if(controllerParam.PrevHandle != WindowsAPI.NULL)
                        SubclassMessages.msgNegotiateWindowPane.SendMessage(controllerParam.PrevHandle,
                            new IntPtr((int)AppNegotiateFunctionCode.ReplaceNextWindow), controllerParam.NextHandle);
                    if(controllerParam.NextHandle != WindowsAPI.NULL)
                        SubclassMessages.msgNegotiateWindowPane.SendMessage(controllerParam.NextHandle,
                            new IntPtr((int)AppNegotiateFunctionCode.ReplacePrevWindow), fPaneHandle);
                    fPrevHandle = WindowsAPI.NULL;
                    // With no next link, the old previous is asked for a detached window to adopt
                    // as next, and that window's full client area is then copied.
                    if(fNextHandle == WindowsAPI.NULL)
                    {
                        fNextHandle = SubclassMessages.msgNegotiateWindowPane.SendMessage(controllerParam.PrevHandle,
                            new IntPtr((int)AppNegotiateFunctionCode.UnmatchedDetachWindow), fPaneHandle); // someone is now detached from us. reconnect pane
                        if(fNextHandle != WindowsAPI.NULL)
                        {
                            IntPtr lpRect = Marshal.AllocHGlobal(Marshal.SizeOf(fFullClientAreaRect));
                            SubclassMessages.msgNegotiateWindowPane.SendMessage(fNextHandle, new IntPtr((int)AppNegotiateFunctionCode.GetFullClientArea), lpRect); // poorly named

                            fFullClientAreaRect = (WindowsAPI.RECT)Marshal.PtrToStructure(lpRect, typeof(WindowsAPI.RECT));
                            Marshal.FreeHGlobal(lpRect);
                            if(fAppWindow != null)
                                WindowsAPI.RectToWindowPos(fFullClientAreaRect, ref fAppWindow.MainPos);
                            fConnected = true;
                        }
                    }
                }
            }
        }

        internal bool Connect()
        {
            bool result = false;
            // Links are cleared first, so a failed connect leaves this controller unlinked.
            fNextHandle = WindowsAPI.NULL;
            fPrevHandle = WindowsAPI.NULL;

            // Both a pane and an app window are needed; otherwise the result is false and
            // fConnected is unchanged.
            if (fContainerPane != null && fAppWindow != null)
            {
                fAppHandle = fAppWindow.Handle;

                fPaneHandle = fContainerPane.ObdelixHandle;
                // Set even when no next link is found below.
                fConnected = true;

                if (fAppHandle != WindowsAPI.NULL)
                {
                    IntPtr parentHWND = WindowsAPI.GetParent(fAppHandle);
                    // Walks the sibling windows of the app window in z-order, stopping when
                    // GetWindow returns zero.
                    for (IntPtr theHWND = WindowsAPI.GetWindow(parentHWND, WindowsAPI.GW_CHILD);
                         theHWND.ToInt32() > 0;
                         theHWND = WindowsAPI.GetWindow(theHWND, WindowsAPI.GW_HWNDNEXT))
                    {
                        // The first sibling other than this pane that answers with a non-NULL
                        // handle becomes the next link.
                        if (theHWND != fPaneHandle)
                        {
                            fNextHandle = SubclassMessages.msgNegotiateWindowPane.SendMessage(theHWND,
                                                                             new IntPtr(
                                                                                 (int)
                                                                                 AppNegotiateFunctionCode.
                                                                                     UnmatchedDetachWindow),
                                                                             fPaneHandle);
                            if (fNextHandle != WindowsAPI.NULL)
                                break;
                        }
                    }
                }

                // The full client area is taken from the new next link and copied into the app
                // window's MainPos.
                if(fNextHandle != WindowsAPI.NULL)
                {
                    IntPtr lpRect = Marshal.AllocHGlobal(Marshal.SizeOf(fFullClientAreaRect));
                    SubclassMessages.msgNegotiateWindowPane.SendMessage(fNextHandle, new IntPtr((int)AppNegotiateFunctionCode.GetFullClientArea), lpRect); // poorly named

                    fFullClientAreaRect = (WindowsAPI.RECT)Marshal.PtrToStructure(lpRect, typeof(WindowsAPI.RECT));
                    Marshal.FreeHGlobal(lpRect);
                    if(fAppWindow != null)
                        WindowsAPI.RectToWindowPos(fFullClientAreaRect, ref fAppWindow.MainPos);
                    // True only when a next link was found.
                    result = true;
                }
            }
            
            return result;
        }

        internal bool Disconnect()
        {
            fConnected = false;

            // The neighbours are joined to each other, so the chain closes over the gap this link
            // leaves.
            if(fPrevHandle != WindowsAPI.NULL)
            {
                SubclassMessages.msgNegotiateWindowPane.SendMessage(fPrevHandle,
                    new IntPtr((int)AppNegotiateFunctionCode.ReplaceNextWindow), fNextHandle);
            }
            if(fNextHandle != WindowsAPI.NULL)
            {
                SubclassMessages.msgNegotiateWindowPane.SendMessage(fNextHandle,
                    new IntPtr((int)AppNegotiateFunctionCode.ReplacePrevWindow), fPrevHandle);
            }

            // Runs while fPrevHandle is still set, so a link that is not the head passes the
            // recalculation up the chain; the head restores its full area.
            DoRecalcPaneLayout();

            // Handles and the full area are cleared only after the recalculation has used them;
            // the result is always true.
            fAppHandle = WindowsAPI.NULL;
            fPrevHandle = WindowsAPI.NULL;
            fNextHandle = WindowsAPI.NULL;
            WindowsAPI.SetRectEmpty(out fFullClientAreaRect);
            return true;
        }
    }
}
