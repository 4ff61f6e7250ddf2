/*
 * Adapts the base visibility watcher to the reading pane. Show and hide go to the manager inside a
 * hook transaction, and every entry point returns early while a transaction is open. Redraw
 * suspension is detected on the pane window's parent rather than on the pane itself. On a 2010
 * host, a start for that parent records the pane window both in SetRedrawWindow and in the static
 * MoveReadingPaneWindowWatchObject.SetRedrawWindow. A matching end clears both, so the two
 * watchers share the same redraw state.
 */
using System;
using Microsoft.Win32;
using Diagnostics = System.Diagnostics;
using Net = System.Net;
using IO = System.IO;
using Threading = System.Threading;
using System.Windows.Forms;
using FenveRa.Extensions;

namespace FenveRa
{
    internal class ReadingPaneVisibleChangeWindowWatchObjectV2010 : VisibleChangeWindowWatchObject
    {
        /// <summary>
        /// Parent of the pane window captured at the start of a redraw. END_WM_SETREDRAW compares
        /// against this value, and it is zero when no redraw is tracked.
        /// </summary>
        protected IntPtr ReadingPaneHandleThatGetWMSETREDRAW = IntPtr.Zero;

        public ReadingPaneVisibleChangeWindowWatchObjectV2010(IHandleFinder handleFinder,
            VisibleChangeWindowMessage showWindowMessage, VisibleChangeWindowMessage hideWindowMessage,
            IntPtr hostHandle, int itemType, int hostVersion) : base(handleFinder, showWindowMessage, hideWindowMessage, hostHandle, itemType, hostVersion)
        { }

        protected override void DoExecute(int Message)
        {
            // Skips the base visibility check while a hook transaction is open.
            if (FenveRaManager.Singleton.hookTransactionWindowHandle != IntPtr.Zero)
            {
                return;
            }
            base.DoExecute(Message);
        }

        /// <summary>
        /// Returns zero on every path, which the base DoExecute takes as success and uses to store
        /// Visible.
        /// </summary>
        protected override IntPtr SendShowMessageSync(IntPtr wParam, IntPtr lParam)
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

                    // wParam is the host handle and lParam the item type, cast back to int.
                    FenveRaManager.Singleton.OnCommonExplorerWindowShow(wParam, (int)lParam);

                }
                finally
                {
                    FenveRaManager.Singleton.EndHookTransaction(_windowHandle);
                }
            }
            return IntPtr.Zero;
        }
        /// <summary>
        /// Same transaction bracketing as the show path, calling the hide handler instead.
        /// </summary>
        protected override IntPtr SendHideMessageSync(IntPtr wParam, IntPtr lParam)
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
        public override void START_WM_SETREDRAW(IntPtr window)
        {
            // Only on a 2010 host, and only while no redraw is tracked. A second start before the
            // matching end does not replace the recorded window.
            if (FenveRaManager.Singleton.OutlookVersion == OBDELIXOutlookVersion.v2010 &&
                SetRedrawWindow == IntPtr.Zero)
            {
                if (WindowsAPI.x64)
                {
                    // The parent is read at each start because the base DoExecute may have
                    // replaced _windowHandle with a newly found window.
                    ReadingPaneHandleThatGetWMSETREDRAW = WindowsAPI.GetParent(_windowHandle);
                }
                else
                {
                    ReadingPaneHandleThatGetWMSETREDRAW = WindowsAPI.GetParent(_windowHandle);
                }
                // Example: the pane window is W and its parent is P. A start for P sets
                // SetRedrawWindow to W, not P, so the base GetVisibleState tests W against the
                // pane itself. A start for any other window records nothing, but the parent value
                // stays stored until a matching end.
                if (window == ReadingPaneHandleThatGetWMSETREDRAW)
                {
                    SetRedrawWindow = _windowHandle;
                    MoveReadingPaneWindowWatchObject.SetRedrawWindow = _windowHandle;

                    Log.AddMessage(string.Format("{0}.START_WM_SETREDRAW {1:X}", this.GetType().Name, window.ToInt64()));
                }
            }
        }
        public override void END_WM_SETREDRAW(IntPtr window)
        {
            // The end must match the parent captured at start. All three handles are then reset to
            // zero, so the next start can record again.
            if (FenveRaManager.Singleton.OutlookVersion == OBDELIXOutlookVersion.v2010 &&
                window == ReadingPaneHandleThatGetWMSETREDRAW)
            {
                ReadingPaneHandleThatGetWMSETREDRAW = IntPtr.Zero;
                SetRedrawWindow = IntPtr.Zero;
                MoveReadingPaneWindowWatchObject.SetRedrawWindow = IntPtr.Zero;

                Log.AddMessage(string.Format("{0}.END_WM_SETREDRAW {1:X}", this.GetType().Name, window.ToInt64()));
            }
        }
    }
}
