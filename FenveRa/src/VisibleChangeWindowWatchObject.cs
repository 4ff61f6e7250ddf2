/*
 * Base for watchers that follow one application child window, found through an IHandleFinder, and
 * turn its visibility changes into show and hide notifications. ProcessHookEvent hands show and
 * position-change messages to DoExecute. DoExecute re-finds the window when NeedFindHandle asks
 * for it, then computes the current state through SetCurrentVisibleState and GetVisibleState. It
 * sends a show or hide through the overridable SendShowMessageSync and SendHideMessageSync.
 * visibleState holds the last state confirmed by a zero reply, so a non-zero reply leaves it
 * unchanged and the same change is attempted again on the next message. Subclasses use the redraw
 * hooks to set SetRedrawWindow, which the visibility test receives.
 */
using System;
using Microsoft.Win32;
using Diagnostics = System.Diagnostics;
using Net = System.Net;
using IO = System.IO;
using Threading = System.Threading;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using FenveRa.Extensions;
using message = FenveRa.Extensions.message;

namespace FenveRa
{
    internal abstract class VisibleChangeWindowWatchObject : HostHandleWatchObject,
        IProcessHookEvent
    {
        /// <summary>
        /// Child window being watched. It is zero until the finder returns one, and it can be
        /// replaced whenever NeedFindHandle returns true.
        /// </summary>
        protected IntPtr _windowHandle = IntPtr.Zero;
        /// <summary>
        /// Window that subclasses mark as under redraw suspension, zero when none. GetVisibleState
        /// passes it to IsWindowVisibleSetRedraw.
        /// </summary>
        protected IntPtr SetRedrawWindow = IntPtr.Zero;
        protected IHandleFinder handleFinder;
        protected VisibleChangeWindowMessage showWindowMessage;
        protected VisibleChangeWindowMessage hideWindowMessage;
        /// <summary>
        /// Last state confirmed by a zero reply. It starts Unknown, which forces a handle lookup on
        /// the first DoExecute.
        /// </summary>
        protected VisibleState visibleState;
        protected int itemType;
        protected int hostVersion;

        public VisibleChangeWindowWatchObject(IHandleFinder handleFinder,
            VisibleChangeWindowMessage showWindowMessage, VisibleChangeWindowMessage hideWindowMessage,
            IntPtr hostHandle, int itemType, int hostVersion)
        {
            this.handleFinder = handleFinder;
            this.showWindowMessage = showWindowMessage;
            this.hideWindowMessage = hideWindowMessage;
            this.hostHandle = hostHandle;
            this.itemType = itemType;
            this.hostVersion = hostVersion;
            this._windowHandle = IntPtr.Zero;
            this.visibleState = VisibleState.Unknown;

        }

        public abstract void START_WM_SETREDRAW(IntPtr window);
        public abstract void END_WM_SETREDRAW(IntPtr window);

        /// <summary>
        /// Each message object is disposed once and then nulled, so a second Dispose skips it. The
        /// finder reference is dropped, and the base Dispose runs last.
        /// </summary>
        public override void Dispose()
        {
            handleFinder = null;
            if (showWindowMessage != null)
            {
                showWindowMessage.Dispose();
                showWindowMessage = null;
            }
            if (hideWindowMessage != null)
            {
                hideWindowMessage.Dispose();
                hideWindowMessage = null;
            }
            base.Dispose();
        }

        /// <summary>
        /// A lookup is needed in three cases: the state is Unknown, the host is 2010 and the window
        /// was last Unvisible, or the handle no longer names a window. Example: a 2013 host whose
        /// window is Unvisible with a valid handle keeps its handle. On a 2010 host the same case
        /// looks the window up again on every message.
        /// </summary>
        public virtual bool NeedFindHandle(IntPtr windowHandle
            , VisibleState visibleState, int hostVersion)
        {
            var needFind = visibleState == VisibleState.Unknown ||
                           (hostVersion == (int)OBDELIXHostVersion.v2010 && visibleState == VisibleState.Unvisible) ||
                            !WindowsAPI.IsWindow(windowHandle);
            return needFind;
        }
        /// <summary>
        /// Sends msgGetAppWindowPos with an unmanaged WINDOWPOS buffer to the window. When the
        /// reply equals 77, the buffer is read back and a zero width or height counts as empty. Any
        /// other reply returns currentState unchanged.
        /// </summary>
        internal static bool SubclassedEmptySize(IntPtr windowHandle, bool currentState)
        {
            WindowsAPI.WINDOWPOS wp = new WindowsAPI.WINDOWPOS();
            // The buffer is freed in the finally block on every path, including when SendMessage
            // or the read-back throws.
            IntPtr windowPointer = ObdelixMarshal.NewPtr(wp);

            try
            {
                Marshal.StructureToPtr(wp, windowPointer, false);
                var result = (int)WindowsAPI.SendMessage(windowHandle, (int)SubclassMessages.msgGetAppWindowPos,
                    IntPtr.Zero, windowPointer);

                if (result == 77)
                {
                    wp = ObdelixMarshal.PtrToWINDOWPOS(windowPointer);
                    return wp.cx == 0 || wp.cy == 0;
                }
                return currentState;
            }
            finally
            {
                Marshal.FreeHGlobal(windowPointer);
            }

        }

        /// <summary>
        /// Starts from the window's screen rectangle, where zero or negative width or height is
        /// empty. A handle that is not a window is never empty. On 2013 and later hosts, the
        /// navigation pane and to-do bar also count as empty when their width is 50 or less.
        /// Example: a navigation pane 40 pixels wide is empty on a 2013 host but not on a 2010
        /// host.
        /// </summary>
        public static bool OutlookWindowEmptySize(IntPtr windowHandle, int hostVersion, int itemType)
        {
            var result = false;

            if (WindowsAPI.IsWindow(windowHandle))
            {
                WindowsAPI.RECT rcWindow;
                WindowsAPI.GetWindowRect(windowHandle, out rcWindow);
                result = (rcWindow.Right - rcWindow.Left <= 0 || rcWindow.Bottom - rcWindow.Top <= 0);

                if (hostVersion >= (int)OBDELIXHostVersion.v2013)
                {
                    ObdelixItemType type = (ObdelixItemType)itemType;
                    if (type == ObdelixItemType.OlNavigationPane || type == ObdelixItemType.OlTodoBar)
                    {
                        bool checkWidth = rcWindow.Right - rcWindow.Left <= 50;
                        result = result ? true : checkWidth;
                    }
                }
            }
            // Only an empty result is checked again through the subclass query. Since result is
            // true here, it becomes whatever SubclassedEmptySize returns. Example: a zero-width
            // rectangle whose subclass reports 300 by 200 is treated as not empty.
            if (result)
            {
                var twice = SubclassedEmptySize(windowHandle, result);
                result = !result ? false : twice;
            }

            return result;
        }

        /// <summary>
        /// Overridable hook; the base just delegates to OutlookWindowEmptySize.
        /// </summary>
        public virtual bool EmptySize(IntPtr windowHandle, int hostVersion, int itemType)
        {
            return OutlookWindowEmptySize(windowHandle, hostVersion, itemType); ;
        }



        /// <summary>
        /// Returns Visible only when three things hold: the window is not empty, it is visible
        /// under the redraw-aware test with SetRedrawWindow, and the host is visible. Every other
        /// combination returns Unvisible; Unknown is never returned.
        /// </summary>
        public virtual VisibleState GetVisibleState(IntPtr windowHandle, IntPtr hostHandle, int hostVersion, int itemType)
        {
            VisibleState result;
            var emptySize = EmptySize(windowHandle, hostVersion, itemType);
            var isVisibleRegistered = WindowsAPI.IsWindowVisibleSetRedraw(windowHandle, SetRedrawWindow);
            var isVisibleCurrent = WindowsAPI.IsWindowVisible(hostHandle);

            if (!emptySize && isVisibleRegistered == true && isVisibleCurrent == true)
            {
                result = VisibleState.Visible;
            }
            else
            {
                result = VisibleState.Unvisible;
            }
            return result;
        }

        /// <summary>
        /// Overridable wrapper that writes GetVisibleState's result to the out parameter.
        /// </summary>
        public virtual void SetCurrentVisibleState(out VisibleState currentVisibleState,
            IntPtr windowHandle, IntPtr hostHandle, int hostVersion, int itemType)
        {
            currentVisibleState = GetVisibleState(windowHandle, hostHandle, hostVersion, itemType);
        }

        /// <summary>
        /// The base show path sends through the show message object under a shared mutex.
        /// </summary>
        protected virtual IntPtr SendShowMessageSync(IntPtr wParam, IntPtr lParam)
        {
            return showWindowMessage.SendMessageSync(wParam, lParam,
                Mutexes.ADXOLWatchEngineSendMessage, WatchEngineIsHook);
        }
        protected virtual IntPtr SendHideMessageSync(IntPtr wParam, IntPtr lParam)
        {
            // A visible host gets the synchronous send under the mutex. A hidden host gets a plain
            // SendMessage through the same object.
            if (WindowsAPI.IsWindowVisible(hostHandle))
            {
                return hideWindowMessage.SendMessageSync(wParam, lParam,
                    Mutexes.ADXOLWatchEngineSendMessage, WatchEngineIsHook);
            }
            else
            {
                return hideWindowMessage.SendMessage(wParam, lParam);
            }
        }
        protected override void DoExecute(int Message)
        {
            // Once the host is destroyed, watching stops and no notification is sent.
            bool isActive = WindowsAPI.IsWindow(hostHandle);
            if (!isActive)
            {
                StopWatch = true;
                return;
            }

            // Snapshot taken before visibleState may be reset to Unknown below. The hide branch
            // uses it to know whether a show was confirmed earlier.
            VisibleState oldVisibleState = visibleState;

            if (NeedFindHandle(_windowHandle, visibleState, hostVersion))
            {
                _windowHandle = handleFinder.GetAppWindowHandle(hostVersion, itemType, hostHandle);

                // If the window was confirmed Visible and can no longer be found, a hide is sent
                // here. The block below is skipped for a zero handle.
                if (visibleState == VisibleState.Visible && _windowHandle == IntPtr.Zero)
                {
                    Log.AddMessage(this.GetType().Name + ".hideWindowMessage.SendMessageSync(NeedFindHandle)");
                    SendHideMessageSync(hostHandle, new IntPtr(itemType));
                }
                // Resetting to Unknown makes any state computed next differ from the stored one.
                // Example: a 2010 window last Unvisible is re-found, the state becomes Unknown,
                // and a current Visible then triggers a show.
                visibleState = VisibleState.Unknown;
            }

            if (_windowHandle != IntPtr.Zero)
            {
                VisibleState currentVisibleState;
                SetCurrentVisibleState(out currentVisibleState, _windowHandle, hostHandle, hostVersion, itemType);
                // A change is needed only when the computed state differs from the stored one.
                // Equal states send nothing.
                var needChange = visibleState != currentVisibleState;

                if (needChange)
                {
                    switch (currentVisibleState)
                    {
                        // A show is sent for any change to Visible, including from Unknown. The
                        // state is stored only on a zero reply.
                        case VisibleState.Visible:
                            Log.AddMessage(this.GetType().Name + ".showWindowMessage.SendMessage");
                            var result = (int)SendShowMessageSync(hostHandle, new IntPtr(itemType));

                            if (result == 0)
                            {
                                visibleState = currentVisibleState;
                            }
                            break;
                        case VisibleState.Unvisible:
                            // A hide is sent only if the window was confirmed Visible before this
                            // call. A change from Unknown to Unvisible sends nothing and leaves
                            // the state Unknown, so the next message looks the window up again.
                            if (oldVisibleState == VisibleState.Visible)
                            {
                                Log.AddMessage(this.GetType().Name + ".hideWindowMessage.SendMessage");
                                var returnValue = (int)SendHideMessageSync(hostHandle, new IntPtr(itemType));
                                if (returnValue == 0)
                                {
                                    visibleState = currentVisibleState;
                                }
                            }
                            break;
                        default:
                            break;
                    }
                }
            }

        }

        /// <summary>
        /// Only WM_SHOWWINDOW and WM_WINDOWPOSCHANGED trigger DoExecute. The remaining arguments
        /// are not read.
        /// </summary>
        public void ProcessHookEvent(IntPtr hWnd, int Message, IntPtr wParam, IntPtr lParam)
        {
            switch (Message)
            {
                case message.WM_SHOWWINDOW:
                case message.WM_WINDOWPOSCHANGED:
                    DoExecute(Message);
                    break;
            }
        }

        /// <summary>
        /// Always zero; the watched handle is kept in _windowHandle instead.
        /// </summary>
        public IntPtr WindowHandle
        {
            get { return IntPtr.Zero; }
        }
    }
}
