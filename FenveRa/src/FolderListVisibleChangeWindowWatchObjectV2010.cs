/*
 * Adapts the base visibility watcher to a folder list pane. Show and hide notifications go
 * directly to the manager's OnCommonExplorerWindowShow and OnCommonExplorerWindowHide rather than
 * through the base class's message objects. Every entry point returns early while a hook
 * transaction is open. Each manager call is bracketed by StartHookTransaction and
 * EndHookTransaction on the pane's window handle. The redraw hooks are empty, so SetRedrawWindow
 * stays zero and the base visibility test never sees a redraw window for this pane.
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
    internal class FolderListVisibleChangeWindowWatchObjectV2010 : VisibleChangeWindowWatchObject
    {
        public FolderListVisibleChangeWindowWatchObjectV2010(IHandleFinder handleFinder,
            VisibleChangeWindowMessage showWindowMessage, VisibleChangeWindowMessage hideWindowMessage,
            IntPtr hostHandle, int itemType, int hostVersion)
            : base(handleFinder, showWindowMessage, hideWindowMessage, hostHandle, itemType, hostVersion)
        { }

        protected override void DoExecute(int Message)
        {
            // Skips the whole base visibility check while a hook transaction is open, so neither
            // the handle lookup nor the state comparison runs.
            if (FenveRaManager.Singleton.hookTransactionWindowHandle != IntPtr.Zero)
            {
                return;
            }
            base.DoExecute(Message);
        }

        /// <summary>
        /// Returns zero on every path. The base DoExecute takes zero as success and records the new
        /// state, so a call skipped by the transaction guard is also recorded as done.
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
                    // The base DoExecute passes the host handle as wParam and the item type as
                    // lParam, which is cast back to int here.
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
        /// Mirrors SendShowMessageSync. The zero return makes the base record the Unvisible state
        /// whether or not the manager was called.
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

        /// <summary>
        /// Empty, so this pane never sets SetRedrawWindow.
        /// </summary>
        public override void START_WM_SETREDRAW(IntPtr window)
        {
        }
        public override void END_WM_SETREDRAW(IntPtr window)
        {
        }
    }
}
