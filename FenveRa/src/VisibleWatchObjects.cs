using System;
using FenveRa.Extensions;

namespace FenveRa
{
    /// <summary>
    /// Base for pane watchers. It keeps the pane window handle and its last reported VisibleState,
    /// and on each hook event decides whether to send the show, hide or minimize message.
    /// Subclasses supply the WM_SETREDRAW bookkeeping and may replace the three Send methods.
    /// </summary>
    abstract class VisibleMinimizeUnvisibleChangeWatchObject : HostHandleWatchObject, IProcessHookEvent
    {
        /// <summary>
        /// Implementations set or clear SetRedrawWindow, which GetVisibleState passes to
        /// IsWindowVisibleSetRedraw.
        /// </summary>
        public abstract void START_WM_SETREDRAW(IntPtr window);
        public abstract void END_WM_SETREDRAW(IntPtr window);

        protected IHandleFinder handleFinder;

        protected VisibleChangeWindowMessage showWindowMessage;
        protected VisibleChangeWindowMessage hideWindowMessage;
        protected VisibleChangeWindowMessage minimizeWindowMessage;

        /// <summary>
        /// The pane window found by handleFinder. Zero means no lookup has found one yet, or the
        /// last lookup failed.
        /// </summary>
        protected IntPtr _windowHandle = IntPtr.Zero;
        protected IntPtr SetRedrawWindow = IntPtr.Zero;
        /// <summary>
        /// The last state that was reported successfully. Unknown forces a new lookup on the next
        /// DoExecute.
        /// </summary>
        protected VisibleState visibleState;

        protected int itemType;
        protected int hostVersion;

        /// <summary>
        /// Latches to true the first time the host is seen existing and visible. ExistsHostHandle
        /// uses it for 2010 and 2013 hosts.
        /// </summary>
        protected bool Host2010WasShowed;

        /// <summary>
        /// True when the handle must be looked up again. That happens when the state is Unknown (as
        /// on the first call, set by the constructor), when a v2000 host's pane is Unvisible, or
        /// when the handle is no longer a window. A zero handle fails IsWindow, so it always
        /// triggers a lookup.
        /// </summary>
        public virtual bool NeedFindHandle(IntPtr windowHandle, VisibleState visibleState, int hostVersion)
        {
            bool result = (visibleState == VisibleState.Unknown) ||
                          ((hostVersion == (int)OBDELIXHostVersion.v2000) && (visibleState == VisibleState.Unvisible)) ||
                          !WindowsAPI.IsWindow(windowHandle);
            return result;
        }

        /// <summary>
        /// A window counts as empty when its width plus height is at most zero, or when the handle
        /// is not a window. For example, a rect of (10,0)-(10,200) sums to 0+200=200 and is not
        /// empty, while (5,5)-(5,5) sums to 0 and is empty. The version and item type parameters do
        /// not affect the result.
        /// </summary>
        public static bool OutlookWindowEmptySize(IntPtr windowHandle, int hostVersion, int itemType)
        {
            bool result = false;
            {
                if (WindowsAPI.IsWindow(windowHandle))
                {
                    WindowsAPI.RECT rect = new WindowsAPI.RECT();
                    WindowsAPI.GetWindowRect(windowHandle, out rect);
                    result = ((rect.Right - rect.Left + rect.Bottom - rect.Top) <= 0);
                }
                else
                {
                    result = true;
                }
            }
            return result;
        }

        /// <summary>
        /// Minimized means a width above 0 and at most 50, checked only for hosts at v2007 or later
        /// by enum value. A width of 30 gives true, 0 or 51 gives false, and a non-window gives
        /// false.
        /// </summary>
        public static bool OutlookWindowMinimizeSize(IntPtr windowHandle, int hostVersion, int itemType)
        {
            if (hostVersion < (int)OBDELIXHostVersion.v2007)
            {
                return false;
            }

            if (WindowsAPI.IsWindow(windowHandle))
            {
                WindowsAPI.RECT rect = new WindowsAPI.RECT();
                WindowsAPI.GetWindowRect(windowHandle, out rect);
                bool result =
                    ((0 < (rect.Right - rect.Left)) && ((rect.Right - rect.Left) <= 50));
                return result;
            }
            return false;
        }

        /// <summary>
        /// Returns Visible or Minimize only when the window is non-empty, passes
        /// IsWindowVisibleSetRedraw with SetRedrawWindow, and the host itself is visible. Every
        /// other case gives Unvisible, never Unknown.
        /// </summary>
        virtual public VisibleState GetVisibleState(IntPtr windowHandle, IntPtr hostHandle, int hostVersion, int itemType)
        {
            VisibleState result;
            if (!OutlookWindowEmptySize(windowHandle, hostVersion, itemType) &&
                WindowsAPI.IsWindowVisibleSetRedraw(windowHandle, SetRedrawWindow) &&
                WindowsAPI.IsWindowVisible(hostHandle)
                )
            {
                if (OutlookWindowMinimizeSize(windowHandle, hostVersion, itemType))
                {
                    result = VisibleState.Minimize;
                }
                else
                {
                    result = VisibleState.Visible;
                }
            }
            else
            {
                result = VisibleState.Unvisible;
            }
            return result;
        }
        /// <summary>
        /// Starts with no pane handle and the state Unknown, so the first DoExecute performs a
        /// lookup and reports whatever state it finds.
        /// </summary>
        public VisibleMinimizeUnvisibleChangeWatchObject(IHandleFinder handleFinder, VisibleChangeWindowMessage showWindowMessage, VisibleChangeWindowMessage hideWindowMessage, VisibleChangeWindowMessage minimizeWindowMessage, IntPtr hostHandle, int itemType, int hostVersion)
        {
            this.handleFinder = handleFinder;
            this.showWindowMessage = showWindowMessage;
            this.hideWindowMessage = hideWindowMessage;
            this.minimizeWindowMessage = minimizeWindowMessage;
            this.hostHandle = hostHandle;
            this.itemType = itemType;
            this.hostVersion = hostVersion;

            _windowHandle = IntPtr.Zero;
            visibleState = VisibleState.Unknown;
        }
        /// <summary>
        /// Disposes and nulls each message. The Send methods dereference these fields, so DoExecute
        /// must not run after Dispose.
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
            if (minimizeWindowMessage != null)
            {
                minimizeWindowMessage.Dispose();
                minimizeWindowMessage = null;
            }
            base.Dispose();
        }
        /// <summary>
        /// In hook mode the message is sent directly. Otherwise SendMessageSync is used with the
        /// shared watch-engine mutex. DoExecute treats a zero return as success.
        /// </summary>
        virtual protected IntPtr SendShowMessage(IntPtr wParam, IntPtr lParam)
        {
            if (WatchEngineIsHook)
            {
                return showWindowMessage.SendMessage(wParam, lParam);
            }
            else
            {
                return showWindowMessage.SendMessageSync(wParam, lParam, Mutexes.ADXOLWatchEngineSendMessage, WatchEngineIsHook);
            }
        }
        /// <summary>
        /// When the host is not visible, the hide message is sent directly whatever the mode. Only
        /// a visible host goes through the hook-mode choice.
        /// </summary>
        virtual protected IntPtr SendHideMessage(IntPtr wParam, IntPtr lParam)
        {
            if (WindowsAPI.IsWindowVisible(hostHandle))
            {
                if (WatchEngineIsHook)
                {
                    return hideWindowMessage.SendMessage(wParam, lParam);
                }
                else
                {
                    return hideWindowMessage.SendMessageSync(wParam, lParam, Mutexes.ADXOLWatchEngineSendMessage, WatchEngineIsHook);
                }
            }
            else
            {
                return hideWindowMessage.SendMessage(wParam, lParam);
            }
        }
        /// <summary>
        /// Minimize always goes through SendMessageSync, passing the hook flag instead of branching
        /// on it.
        /// </summary>
        virtual protected IntPtr SendMinimizeMessage(IntPtr wParam, IntPtr lParam)
        {
            return minimizeWindowMessage.SendMessageSync(wParam, lParam, Mutexes.ADXOLWatchEngineSendMessage, WatchEngineIsHook);
        }
        /// <summary>
        /// For v2000 to v2007 the host must exist and be visible now. For v2010 and v2013, a host
        /// that has never been visible still counts while it exists, but once seen visible, hiding
        /// it makes this false. Example: a 2010 host created hidden returns true, and after being
        /// shown and hidden again it returns false. Any other version throws.
        /// </summary>
        virtual protected bool ExistsHostHandle()
        {
            if (!Host2010WasShowed)
            {
                Host2010WasShowed = WindowsAPI.IsWindow(hostHandle) && WindowsAPI.IsWindowVisible(hostHandle);
            }
            switch ((OBDELIXHostVersion)hostVersion)
            {
                case OBDELIXHostVersion.v2000:
                case OBDELIXHostVersion.v2002:
                case OBDELIXHostVersion.v2003:
                case OBDELIXHostVersion.v2007: return WindowsAPI.IsWindow(hostHandle) && WindowsAPI.IsWindowVisible(hostHandle);
                case OBDELIXHostVersion.v2010:
                case OBDELIXHostVersion.v2013: return WindowsAPI.IsWindow(hostHandle) && (!Host2010WasShowed || WindowsAPI.IsWindowVisible(hostHandle));
                default: throw (new Exception("Unknown Host Version"));
            }
        }
        protected override void DoExecute(int Message)
        {
            // Once the host is gone, the watch is flagged to stop and nothing else is done.
            if (!ExistsHostHandle())
            {
                this.StopWatch = true;
                return;
            }
            // Saved before a lookup can reset visibleState to Unknown, so the Unvisible case below
            // can still tell whether a show or minimize was reported earlier.
            VisibleState lastVisibleState = visibleState;

            if (NeedFindHandle(_windowHandle, visibleState, hostVersion))
            {
                _windowHandle = handleFinder.GetAppWindowHandle(hostVersion, itemType, hostHandle);
                // A pane that was reported Visible and now has no window gets a hide message.
                // Resetting to Unknown afterwards makes any state found below count as a change,
                // so that state is reported again.
                if (visibleState == VisibleState.Visible && _windowHandle == IntPtr.Zero)
                {
                    SendHideMessage(hostHandle, (IntPtr)itemType);
                }
                visibleState = VisibleState.Unknown;
            }

            if (_windowHandle != IntPtr.Zero)
            {
                VisibleState windowVisibleState = GetVisibleState(_windowHandle, hostHandle, hostVersion, itemType);
                // visibleState only changes when a send returns zero. A failed send therefore
                // leaves the difference in place, and the same message is tried on the next event.
                bool windowStateWasChanged = visibleState != windowVisibleState;

                if (windowStateWasChanged)
                {
                    switch (windowVisibleState)
                    {
                        case VisibleState.Minimize:
                            if (SendMinimizeMessage(hostHandle, (IntPtr)itemType) == IntPtr.Zero)
                            {
                                visibleState = windowVisibleState;
                            }
                            break;
                        case VisibleState.Visible:
                            if (SendShowMessage(hostHandle, (IntPtr)itemType) == IntPtr.Zero)
                            {
                                visibleState = windowVisibleState;
                            }
                            break;
                        case VisibleState.Unvisible:
                            // Hide is sent only after a show or minimize was reported. Trace: on
                            // the first event the last state is Unknown and the pane is Unvisible,
                            // so nothing is sent. The state stays Unknown, which causes another
                            // lookup next time.
                            if (lastVisibleState == VisibleState.Visible || lastVisibleState == VisibleState.Minimize)
                            {
                                if (SendHideMessage(hostHandle, (IntPtr)itemType) == IntPtr.Zero)
                                {
                                    visibleState = windowVisibleState;
                                }
                            }
                            break;

                    }
                }
            }
        }

        #region IProcessHookEvent Members
        /// <summary>
        /// Only SHOWWINDOW and WINDOWPOSCHANGED trigger a check. The message arguments are not
        /// consulted, because DoExecute reads the current window state itself.
        /// </summary>
        public void ProcessHookEvent(IntPtr hWnd, int Message, IntPtr wParam, IntPtr lParam)
        {
            switch (Message)
            {
                case (int)WM.SHOWWINDOW:
                case (int)WM.WINDOWPOSCHANGED:
                    {
                        DoExecute(Message);
                        break;
                    }
            }
        }
        /// <summary>
        /// Always zero for these watchers.
        /// </summary>
        public IntPtr WindowHandle
        {
            get { return IntPtr.Zero; }
        }
        #endregion
    }

    /// <summary>
    /// Navigation pane watcher for 2010 hosts. It reports changes by calling FenveRaManager
    /// directly instead of sending window messages.
    /// </summary>
    class NavigationPaneVisibleMinimizeUnvisibleChangeWatchObjectV2010 : VisibleMinimizeUnvisibleChangeWatchObject
    {
        public NavigationPaneVisibleMinimizeUnvisibleChangeWatchObjectV2010(IHandleFinder handleFinder, 
                                                                            VisibleChangeWindowMessage showWindowMessage,
                                                                            VisibleChangeWindowMessage hideWindowMessage,
                                                                            VisibleChangeWindowMessage minimizeWindowMessage,
                                                                            IntPtr hostHandle, int itemType, int hostVersion)
            : base(handleFinder, showWindowMessage, hideWindowMessage, minimizeWindowMessage, hostHandle, itemType, hostVersion)
        {
        }

        public override void Dispose()
        {
            base.Dispose();
        }

        protected override void DoExecute(int Message)
        {
            // A skipped call leaves visibleState unchanged, so a change seen during a transaction
            // is picked up by a later event.
            if (FenveRaManager.Singleton.hookTransactionWindowHandle != IntPtr.Zero)
            {
                return;
            }

            base.DoExecute(Message);
        }

        protected override IntPtr SendShowMessage(IntPtr wParam, IntPtr lParam)
        {
            Log.AddMessage(Log.AddinName + " NavigationPaneVisibleMinimizeUnvisibleChangeWatchObjectV2010.SendShowMessage");
            // Returns zero on this path too, so DoExecute records the new state even though no
            // notification was made.
            if (FenveRaManager.Singleton.hookTransactionWindowHandle != IntPtr.Zero)
            {
                return IntPtr.Zero;
            }

            using (new LogEvent(Log.AddinName + " OnCommonExplorerWindowShow"))
            {
                // EndHookTransaction sits in finally, so the transaction opened on _windowHandle
                // is closed even if the handler throws.
                try
                {
                    FenveRaManager.Singleton.StartHookTransaction(_windowHandle);
                    // wParam is the host handle and lParam the item type, exactly as DoExecute
                    // passes them.
                    FenveRaManager.Singleton.OnCommonExplorerWindowShow(wParam, (int)lParam);
                }
                finally
                {
                    FenveRaManager.Singleton.EndHookTransaction(_windowHandle);
                }
            }
            return IntPtr.Zero;
        }

        protected override IntPtr SendHideMessage(IntPtr wParam, IntPtr lParam)
        {
            Log.AddMessage(Log.AddinName + " NavigationPaneVisibleMinimizeUnvisibleChangeWatchObjectV2010.SendShowMessage");
            if (FenveRaManager.Singleton.hookTransactionWindowHandle != IntPtr.Zero)
            {
                return IntPtr.Zero;
            }

            using (new LogEvent(Log.AddinName + " OnCommonExplorerWindowHide"))
            {
                // Same transaction bracketing as the show path, around the hide handler.
                try
                {
                    FenveRaManager.Singleton.StartHookTransaction(_windowHandle);
                    FenveRaManager.Singleton.OnCommonExplorerWindowHide(wParam, (int)lParam);
                }
                finally
                {
                    FenveRaManager.Singleton.EndHookTransaction(_windowHandle);
                }
            }
            return IntPtr.Zero;
        }

        protected override IntPtr SendMinimizeMessage(IntPtr wParam, IntPtr lParam)
        {
            Log.AddMessage(Log.AddinName + " NavigationPaneVisibleMinimizeUnvisibleChangeWatchObjectV2010.SendShowMessage");
            if (FenveRaManager.Singleton.hookTransactionWindowHandle != IntPtr.Zero)
            {
                return IntPtr.Zero;
            }

            using (new LogEvent(Log.AddinName + " OnCommonExplorerWindowMinimize"))
            {
                // Same bracketing around the minimize handler. The method returns zero whether or
                // not the handler ran.
                try
                {
                    FenveRaManager.Singleton.StartHookTransaction(_windowHandle);
                    FenveRaManager.Singleton.OnCommonExplorerWindowMinimize(wParam, (int)lParam);
                }
                finally
                {
                    FenveRaManager.Singleton.EndHookTransaction(_windowHandle);
                }
            }
            return IntPtr.Zero;
        }
        /// <summary>
        /// Acts only under 2010 and only for the watched pane: it remembers the window whose redraw
        /// started.
        /// </summary>
        public override void START_WM_SETREDRAW(IntPtr window)
        {
            if (FenveRaManager.Singleton.OutlookVersion == OBDELIXOutlookVersion.v2010 && _windowHandle == window)
            {
                SetRedrawWindow = window;
                Log.AddMessage(String.Format("{0}.START_WM_SETREDRAW {1:X}", GetType().Name, (long)window));
            }
        }
        /// <summary>
        /// Clears SetRedrawWindow only when the same window ends redrawing. An end for another
        /// window leaves it set.
        /// </summary>
        public override void END_WM_SETREDRAW(IntPtr window)
        {
            if (FenveRaManager.Singleton.OutlookVersion == OBDELIXOutlookVersion.v2010 && SetRedrawWindow == window)
            {
                SetRedrawWindow = IntPtr.Zero;
                Log.AddMessage(String.Format("{0}.END_WM_SETREDRAW {1:X}", GetType().Name, (long)window));
            }
        }
    }

    /// <summary>
    /// To-Do Bar counterpart of the navigation pane watcher above, with the same direct manager
    /// calls and transaction guard but without the extra log line.
    /// </summary>
    class TodoBarVisibleMinimizeUnvisibleChangeWatchObjectV2010 : VisibleMinimizeUnvisibleChangeWatchObject
    {
        public TodoBarVisibleMinimizeUnvisibleChangeWatchObjectV2010(IHandleFinder handleFinder, VisibleChangeWindowMessage showWindowMessage, VisibleChangeWindowMessage hideWindowMessage, VisibleChangeWindowMessage minimizeWindowMessage, IntPtr hostHandle, int itemType, int hostVersion)
            : base(handleFinder, showWindowMessage, hideWindowMessage, minimizeWindowMessage, hostHandle, itemType, hostVersion)
        {
        }

        protected override void DoExecute(int Message)
        {
            // Same guard as the navigation pane variant: no check runs inside an open hook
            // transaction.
            if (FenveRaManager.Singleton.hookTransactionWindowHandle != IntPtr.Zero)
            {
                return;
            }

            base.DoExecute(Message);
        }

        /// <summary>
        /// Returns zero both when skipped and after the handler, so DoExecute always records the
        /// new state.
        /// </summary>
        protected override IntPtr SendShowMessage(IntPtr wParam, IntPtr lParam)
        {
            if (FenveRaManager.Singleton.hookTransactionWindowHandle != IntPtr.Zero)
            {
                return IntPtr.Zero;
            }

            using (new LogEvent(Log.AddinName + " OnCommonExplorerWindowShow"))
            {
                try
                {
                    FenveRaManager.Singleton.StartHookTransaction(_windowHandle);
                    FenveRaManager.Singleton.OnCommonExplorerWindowShow(wParam, (int)lParam);
                }
                finally
                {
                    FenveRaManager.Singleton.EndHookTransaction(_windowHandle);
                }
            }
            return IntPtr.Zero;
        }

        protected override IntPtr SendHideMessage(IntPtr wParam, IntPtr lParam)
        {
            if (FenveRaManager.Singleton.hookTransactionWindowHandle != IntPtr.Zero)
            {
                return IntPtr.Zero;
            }

            using (new LogEvent(Log.AddinName + " OnCommonExplorerWindowHide"))
            {
                try
                {
                    FenveRaManager.Singleton.StartHookTransaction(_windowHandle);
                    FenveRaManager.Singleton.OnCommonExplorerWindowHide(wParam, (int)lParam);
                }
                finally
                {
                    FenveRaManager.Singleton.EndHookTransaction(_windowHandle);
                }
            }
            return IntPtr.Zero;
        }

        protected override IntPtr SendMinimizeMessage(IntPtr wParam, IntPtr lParam)
        {
            if (FenveRaManager.Singleton.hookTransactionWindowHandle != IntPtr.Zero)
            {
                return IntPtr.Zero;
            }

            using (new LogEvent(Log.AddinName + " OnCommonExplorerWindowMinimize"))
            {
                try
                {
                    FenveRaManager.Singleton.StartHookTransaction(_windowHandle);
                    FenveRaManager.Singleton.OnCommonExplorerWindowMinimize(wParam, (int)lParam);
                }
                finally
                {
                    FenveRaManager.Singleton.EndHookTransaction(_windowHandle);
                }
            }
            return IntPtr.Zero;
        }

        /// <summary>
        /// Same redraw bookkeeping as the navigation pane variant, keyed on _windowHandle.
        /// </summary>
        public override void START_WM_SETREDRAW(IntPtr window)
        {
            if (FenveRaManager.Singleton.OutlookVersion == OBDELIXOutlookVersion.v2010 && _windowHandle == window)
            {
                SetRedrawWindow = window;
                Log.AddMessage(String.Format("{0}.START_WM_SETREDRAW {1:X}", GetType().Name, (long)window));
            }
        }
        public override void END_WM_SETREDRAW(IntPtr window)
        {
            if (FenveRaManager.Singleton.OutlookVersion == OBDELIXOutlookVersion.v2010 && SetRedrawWindow == window)
            {
                SetRedrawWindow = IntPtr.Zero;
                Log.AddMessage(String.Format("{0}.END_WM_SETREDRAW {1:X}", GetType().Name, (long)window));
            }
        }
    }

    class TodoBarOutlook2010WatchObject : HostHandleWatchObject, IProcessHookEvent
    {
        public TodoBarOutlook2010WatchObject(IntPtr hostHandle)
        {
            this.hostHandle = hostHandle;
        }

        /// <summary>
        /// Show opens its transaction on the newly found window.
        /// </summary>
        protected void Show()
        {
            if (FenveRaManager.Singleton.hookTransactionWindowHandle != IntPtr.Zero)
            {
                return;
            }

            using (new LogEvent(Log.AddinName + " OnCommonExplorerWindowShow"))
            {

                try
                {
                    FenveRaManager.Singleton.StartHookTransaction(CurrentWindowHandle);
                    FenveRaManager.Singleton.OnCommonExplorerWindowShow(hostHandle, (int)CommonExplorerWindowType.Tdb);
                }
                finally
                {
                    FenveRaManager.Singleton.EndHookTransaction(CurrentWindowHandle);
                }
            }
        }

        /// <summary>
        /// Hide and Minimize open the transaction on PriorWindowHandle, or on the host when none is
        /// recorded. DoExecute usually calls UpdatePriorInformation first, so this is the current
        /// window. The Hide before a window switch uses the old window.
        /// </summary>
        protected void Hide()
        {
            IntPtr windowHandle = PriorWindowHandle;
            if (PriorWindowHandle == IntPtr.Zero)
            {
                windowHandle = hostHandle;
            }

            if (FenveRaManager.Singleton.hookTransactionWindowHandle != IntPtr.Zero)
            {
                return;
            }

            using (new LogEvent(Log.AddinName + " OnCommonExplorerWindowHide"))
            {
                try
                {
                    FenveRaManager.Singleton.StartHookTransaction(windowHandle);
                    FenveRaManager.Singleton.OnCommonExplorerWindowHide(hostHandle, (int)CommonExplorerWindowType.Tdb);
                }
                finally
                {
                    FenveRaManager.Singleton.EndHookTransaction(windowHandle);
                }
            }
        }

        /// <summary>
        /// Uses the same handle choice as Hide.
        /// </summary>
        protected void Minimize()
        {
            IntPtr windowHandle = PriorWindowHandle;
            if (PriorWindowHandle == IntPtr.Zero)
            {
                windowHandle = hostHandle;
            }

            if (FenveRaManager.Singleton.hookTransactionWindowHandle != IntPtr.Zero)
            {
                return;
            }

            using (new LogEvent(Log.AddinName + " OnCommonExplorerWindowMinimize"))
            {
                try
                {
                    FenveRaManager.Singleton.StartHookTransaction(windowHandle);
                    FenveRaManager.Singleton.OnCommonExplorerWindowMinimize(hostHandle, (int)CommonExplorerWindowType.Tdb);
                }
                finally
                {
                    FenveRaManager.Singleton.EndHookTransaction(windowHandle);
                }
            }
        }
        /// <summary>
        /// Same latch as the base class's 2010/2013 branch. A host that has never been visible
        /// counts while it exists; once it has been visible, hiding it stops the watch.
        /// </summary>
        protected virtual bool ExistsHostHandle()
        {
            if (!Host2010WasShowed)
            {
                Host2010WasShowed = WindowsAPI.IsWindow(hostHandle) && WindowsAPI.IsWindowVisible(hostHandle);
            }
            return (WindowsAPI.IsWindow(hostHandle) && (!Host2010WasShowed || WindowsAPI.IsWindowVisible(hostHandle)));
        }

        /// <summary>
        /// Each helper tests one flag bit, so a location may satisfy several. DoExecute checks
        /// minimized first, then off, then normal.
        /// </summary>
        private bool MinimizedToDoBar(ToDoBarFinder.ToDoBar2010Location Location)
        {
            return ((Location & ToDoBarFinder.ToDoBar2010Location.MinimizedToDoBar) == ToDoBarFinder.ToDoBar2010Location.MinimizedToDoBar);
        }
        private bool OffToDoBar(ToDoBarFinder.ToDoBar2010Location Location)
        {
            return ((Location & ToDoBarFinder.ToDoBar2010Location.OffToDoBar) == ToDoBarFinder.ToDoBar2010Location.OffToDoBar);
        }
        private bool NormalToDoBar(ToDoBarFinder.ToDoBar2010Location Location)
        {
            return ((Location & ToDoBarFinder.ToDoBar2010Location.NormalToDoBar) == ToDoBarFinder.ToDoBar2010Location.NormalToDoBar);
        }
        private bool NoWindowForSubclasiing(ToDoBarFinder.ToDoBar2010Location Location)
        {
            return ((Location & ToDoBarFinder.ToDoBar2010Location.NoWindowForSubclasing) == ToDoBarFinder.ToDoBar2010Location.NoWindowForSubclasing);
        }

        /// <summary>
        /// Copies the current location and window into the prior fields. If this is skipped,
        /// locationWasChanged stays true and the branch runs again on the next event.
        /// </summary>
        private void UpdatePriorInformation()
        {
            this.PriorLocation = CurrentLocation;
            this.PriorWindowHandle = CurrentWindowHandle;
        }

        protected override void DoExecute(int Message)
        {
            if (FenveRaManager.Singleton.hookTransactionWindowHandle != IntPtr.Zero)
            {
                return;
            }

            if (!ExistsHostHandle())
            {
                this.StopWatch = true;
                return;
            }
            // The finder also reports the location flags through CurrentLocation. SetRedrawWindow
            // is passed along to it.
            CurrentWindowHandle = finder.FindToDoBar2010(hostHandle, SetRedrawWindow, out CurrentLocation);

            // Only a change in the location value triggers work. A new window at the same location
            // is not detected here.
            bool locationWasChanged = (PriorLocation != CurrentLocation);

            if (locationWasChanged)
            {
                // Holds the NetUI host window found under the HostHandle window; zero means none
                // was found.
                IntPtr netUIHostHandle = finder.FindNetUINativeHWNDHost(this.HostHandle);
                if (MinimizedToDoBar(CurrentLocation))
                {
                    UpdatePriorInformation();
                    Minimize();
                    // PriorEvent removes duplicate manager events independently of Show, Hide and
                    // Minimize. A second location with the same flag still calls the handler but
                    // raises no second event.
                    if (PriorEvent != ToDoBarFinder.ToDoBar2010Location.MinimizedToDoBar)
                    {
                        FenveRaManager.Singleton.RaiseTodoBarMinimizeEvent();
                        PriorEvent = ToDoBarFinder.ToDoBar2010Location.MinimizedToDoBar;
                    }
                }
                else if (OffToDoBar(CurrentLocation))
                {
                    UpdatePriorInformation();
                    Hide();
                    if (PriorEvent != ToDoBarFinder.ToDoBar2010Location.OffToDoBar)
                    {
                        FenveRaManager.Singleton.RaiseTodoBarHideEvent();
                        PriorEvent = ToDoBarFinder.ToDoBar2010Location.OffToDoBar;
                    }
                }
                else if (NormalToDoBar(CurrentLocation))
                {
                    // The show event is raised before the NetUI visibility check, so it can fire
                    // even when the early return below skips Show.
                    if (PriorEvent != ToDoBarFinder.ToDoBar2010Location.NormalToDoBar)
                    {
                        FenveRaManager.Singleton.RaiseOBDELIXTodoBarShowEvent();
                        PriorEvent = ToDoBarFinder.ToDoBar2010Location.NormalToDoBar;
                    }

                    // A normal location with no window to subclass is handled as a hide.
                    if (NoWindowForSubclasiing(CurrentLocation))
                    {
                        UpdatePriorInformation();
                        Hide();
                    }
                    else
                    {
                        // Returns without updating prior information. The location still differs
                        // on the next event, so this branch is retried until the NetUI host
                        // becomes visible.
                        if (netUIHostHandle != IntPtr.Zero && !WindowsAPI.IsWindowVisible(netUIHostHandle))
                        {
                            return;
                        }

                        // Both the old and new locations carry the Normal flag here, so they
                        // differ only in other flags. If the window also changed, Hide still sees
                        // the old PriorWindowHandle and hides that window before the new one is
                        // shown.
                        bool lastTimeLocationWasNormalAndCurrentToDoBarWindowWasChanged = NormalToDoBar(PriorLocation) && (CurrentWindowHandle != PriorWindowHandle);
                        if (lastTimeLocationWasNormalAndCurrentToDoBarWindowWasChanged)
                        {
                            Hide();
                        }

                        UpdatePriorInformation();
                        Show();
                    }
                }
            }
        }

        /// <summary>
        /// CurrentLocation, PriorLocation and PriorEvent all start at the enum's default value.
        /// </summary>
        private ToDoBarFinder.ToDoBar2010Location CurrentLocation;
        private ToDoBarFinder.ToDoBar2010Location PriorLocation;
        private bool Host2010WasShowed;
        private ToDoBarFinder.ToDoBar2010Location PriorEvent;
        /// <summary>
        /// Each watcher has its own finder, configured for v2010.
        /// </summary>
        private ToDoBarFinder finder = new ToDoBarFinder(OBDELIXHostVersion.v2010);

        private IntPtr CurrentWindowHandle = IntPtr.Zero;
        private IntPtr PriorWindowHandle = IntPtr.Zero;
        /// <summary>
        /// The window whose redraw is in progress, passed to FindToDoBar2010. It is set and cleared
        /// by the WM_SETREDRAW methods below.
        /// </summary>
        protected IntPtr SetRedrawWindow = IntPtr.Zero;

        /// <summary>
        /// Same two trigger messages as the base watcher. Other messages are ignored.
        /// </summary>
        public void ProcessHookEvent(IntPtr hWnd, int Message, IntPtr wParam, IntPtr lParam)
        {
            switch (Message)
            {
                case (int)WM.SHOWWINDOW:
                case (int)WM.WINDOWPOSCHANGED:
                    {
                        DoExecute(Message);
                        break;
                    }
            }
        }

        public IntPtr WindowHandle
        {
            get { return IntPtr.Zero; }
        }

        /// <summary>
        /// Records the redraw window only when it is the current To-Do Bar window under 2010.
        /// </summary>
        public virtual void START_WM_SETREDRAW(IntPtr window)
        {
            if (FenveRaManager.Singleton.OutlookVersion == OBDELIXOutlookVersion.v2010 && window == CurrentWindowHandle)
            {
                SetRedrawWindow = window;
                Log.AddMessage(String.Format("{0}.START_WM_SETREDRAW {1:X}", GetType().Name, (long)window));
            }
        }
        /// <summary>
        /// Under 2010, every redraw end re-runs DoExecute, even for a window that does not match
        /// SetRedrawWindow, so the location is read again once redrawing stops.
        /// </summary>
        public virtual void END_WM_SETREDRAW(IntPtr window)
        {
            if (FenveRaManager.Singleton.OutlookVersion == OBDELIXOutlookVersion.v2010)
            {
                if (window == SetRedrawWindow)
                {
                    SetRedrawWindow = IntPtr.Zero;
                    Log.AddMessage(String.Format("{0}.END_WM_SETREDRAW {1:X}", GetType().Name, (long)window));
                }
                DoExecute((int)WM.SETREDRAW);
            }
        }
    }
}
