using System;
using System.Collections.Generic;
using System.Collections;

namespace FenveRa.Extensions
{
    /// <summary>
    /// Watches sent messages in the mail host, passes window lifetime events to the registered
    /// watch objects, and reports when the reading pane is shown or hidden.
    /// </summary>
    internal class ADXOLMessageHook: OBDELIXMessageHook
    {
        private ArrayList watchObjects;
        private ADXOLHook fParent;

        public void AddWatchObjects(IProcessHookEvent watchObject)
        {
            if (watchObject != null)
                lock (watchObject)
                {
                    watchObjects.Add(watchObject);
                }
        }

        protected IntPtr HostHandle = IntPtr.Zero;        

        public ADXOLMessageHook(IntPtr ObdelixHostHandle, ADXOLHook parent)
        {
            watchObjects = new ArrayList();
            HostHandle = ObdelixHostHandle;
            fParent = parent;
        }

        /// <summary>
        /// Disposes every watch object that can be disposed. After this the list is null, so adding
        /// objects or handling messages would fail.
        /// </summary>
        public override void Dispose()
        {
            for (int i = 0; i < watchObjects.Count; i++)
                if (watchObjects[i] is IDisposable)
                    (watchObjects[i] as IDisposable).Dispose();
            watchObjects = null;
            base.Dispose();
        }

        private void ProcessWatchObjects(IntPtr hWnd, int message, IntPtr wParam, IntPtr lParam)
        {
            int i = 0;
            if (message == (int)WindowsMessages.WM_SETREDRAW)
            {
                // Redraw off (wParam 0) calls START on every object and then stops. Redraw on
                // calls END and goes on to the per-window dispatch below.
                for (i = 0; i < watchObjects.Count; i++)
                    if ((int)wParam == 0)
                    {
                        (watchObjects[i] as IProcessHookEvent).START_WM_SETREDRAW(hWnd);
                    }
                    else
                    {
                        (watchObjects[i] as IProcessHookEvent).END_WM_SETREDRAW(hWnd);
                    }
                if ((int)wParam == 0)
                    return;
            }
            switch (message)
            {
                case (int)WindowsMessages.WM_SETREDRAW:
                case (int)WindowsMessages.WM_CLOSE:
                case (int)WindowsMessages.WM_WINDOWPOSCHANGED:
                case (int)WindowsMessages.WM_DESTROY:
                case (int)WindowsMessages.WM_NCDESTROY:
                case (int)WindowsMessages.WM_SHOWWINDOW:
                case (int)WindowsMessages.WM_EXITSIZEMOVE:
                    for (i = 0; i < watchObjects.Count; i++)
                        if ((watchObjects[i] as IProcessHookEvent).WindowHandle == hWnd ||
                            (watchObjects[i] as IProcessHookEvent).WindowHandle == IntPtr.Zero)
                        {
                            (watchObjects[i] as IProcessHookEvent).
                                ProcessHookEvent(hWnd, message, wParam, lParam);
                            if ((watchObjects[i] as IProcessHookEvent).StopWatch)
                            {
                                if (watchObjects[i] is IDisposable)
                                    (watchObjects[i] as IDisposable).Dispose();
                                // Objects that ask to stop are disposed and removed. Moving i back
                                // one keeps the next element from being skipped.
                                watchObjects.Remove(watchObjects[i]);
                                i--;
                            }
                        }
                    break;
            }
        }

        protected override void DefaultHandler(WindowsAPI.CWPSTRUCT msg)
        {
            IntPtr obdelixHandle = IntPtr.Zero;
            // Watch objects see every message before the focus and pane logic runs.
            ProcessWatchObjects(msg.hWnd, msg.message, msg.wParam, msg.lParam);
            
            switch (msg.message)
            {                
                case (int)WindowsMessages.WM_SETFOCUS:
                    if (Utils.IsObdelixFormHandle(msg.hWnd, ref obdelixHandle))
                        fParent.ActiveFormHandle = obdelixHandle;
                    else
                        fParent.ActiveFormHandle = IntPtr.Zero;
                    break;
                case (int)WindowsMessages.WM_KILLFOCUS:
                    if (Utils.IsObdelixFormHandle(msg.wParam, ref obdelixHandle))
                        fParent.ActiveFormHandle = obdelixHandle;
                    else
                        fParent.ActiveFormHandle = IntPtr.Zero;

                    break;
                case (int)WindowsMessages.WM_SHOWWINDOW:
                    // Reading pane detection applies only to v2010 and later.
                    if ((int)fParent.HostVersion >= (int)OBDELIXHostVersion.v2010)
                    {
                        if ((msg.hWnd != IntPtr.Zero) && (WindowsAPI.GetClassName(msg.hWnd) == "AfxWndW"))
                        {
                            IntPtr mh = WindowsAPI.GetMainHandle(msg.hWnd);
                            // Reports only when the main window is visible and the pane frame sits
                            // directly under the explorer container class.
                            if ((WindowsAPI.IsWindowVisible(mh)) &&
                                (Utils.GetWindowPath(mh, msg.hWnd) == "rctrl_renwnd32\\AfxWndW"))
                            {
                                Utils.SendMessageFindWindows(WindowsAPI.GetDesktopWindow(), IntPtr.Zero,
                                Utils.OBDELIXOlReceiverWindowCaption, "",
                                (int)SubclassMessages.msgReadingPaneShow,
                                mh, (IntPtr)10, true);
                            }                                
                        }
                    }
                    break;

                case (int)WindowsMessages.WM_WINDOWPOSCHANGING:
                    if ((int)fParent.HostVersion >= (int)OBDELIXHostVersion.v2010)
                    {
                        // WM_WINDOWPOSCHANGING should carry a WINDOWPOS. A zero lParam is skipped
                        // so that no structure is read from address zero.
                        if (msg.lParam != IntPtr.Zero)
                        {
                            WindowsAPI.WINDOWPOS wndPos = (WindowsAPI.WINDOWPOS)System.Runtime.InteropServices.Marshal.PtrToStructure(msg.lParam, typeof(WindowsAPI.WINDOWPOS));
                            if ((wndPos.flags & (int)WindowPlacementFlags.SWP_SHOWWINDOW) > 0)
                            {
                                if (WindowsAPI.GetClassName(msg.hWnd) == "rctrl_renwnd32")
                                {
                                    bool detect = false;
                                    // A top-level container counts when it holds a nested
                                    // container. A child container counts when its parent has the
                                    // same class.
                                    if (WindowsAPI.GetParent(msg.hWnd) == IntPtr.Zero)
                                        detect = Utils.FindAnyChildWindow(msg.hWnd, string.Empty, 
                                            "rctrl_renwnd32", false) != IntPtr.Zero;
                                    else
                                        detect = (WindowsAPI.GetClassName(WindowsAPI.GetParent(msg.hWnd)) == "rctrl_renwnd32");
                                    if (detect)
                                    {
                                        IntPtr mh = WindowsAPI.GetMainHandle(msg.hWnd);
                                        Utils.SendMessageFindWindows(WindowsAPI.GetDesktopWindow(), IntPtr.Zero,
                                        Utils.OBDELIXOlReceiverWindowCaption, "",
                                        (int)SubclassMessages.msgReadingPaneShow,
                                        mh, (IntPtr)10, true);
                                    }
                                }
                            }
                            else
                            {
                                if ((wndPos.flags & (int)WindowPlacementFlags.SWP_HIDEWINDOW) > 0)
                                {
                                    if (WindowsAPI.GetClassName(msg.hWnd) == "rctrl_renwnd32")
                                    {
                                        IntPtr mh = WindowsAPI.GetMainHandle(msg.hWnd);
                                        // A hide is reported only for an untitled container that
                                        // is a direct child of the main window.
                                        if ((WindowsAPI.GetParent(msg.hWnd) == mh) &&
                                            (WindowsAPI.GetWindowText(msg.hWnd) == String.Empty))
                                        {
                                            Utils.SendMessageFindWindows(WindowsAPI.GetDesktopWindow(), IntPtr.Zero,
                                            Utils.OBDELIXOlReceiverWindowCaption, "",
                                            (int)SubclassMessages.msgReadingPaneHide,
                                            mh, (IntPtr)10, true);
                                        }
                                    }
                                }
                            }
                            // Runs for every non-null position change after any pane notice has
                            // been sent.
                            fParent.UpdateOLExplorerParam(msg.hWnd, msg.lParam);
                        }
                    }
                    break;

                case (int)WindowsMessages.WM_SETREDRAW:
                        // Scroll bar redraws in v2010 or later may move the app scroll window. The
                        // parent checks the version again.
                        if (((int)fParent.HostVersion >= (int)OBDELIXHostVersion.v2010) &&
                            (Utils.GetWindowClassName(msg.hWnd) == "NUIScrollbar"))
                            fParent.UpdateOLScrollBar(msg.hWnd);
                    break;

            }
        }
    }
}
