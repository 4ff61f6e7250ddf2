/*
 * Adapts the base visibility watcher to the bar pane. Show and hide notifications are routed
 * straight to the manager's OnCommonExplorerWindowShow and OnCommonExplorerWindowHide. Every entry
 * point returns early while a hook transaction is open. Each manager call is wrapped in
 * StartHookTransaction and EndHookTransaction on the pane's window handle, with the end in a
 * finally block. The redraw hooks are empty, so SetRedrawWindow stays zero for this pane.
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
    internal class OutlookBarVisibleChangeWindowWatchObjectV2010 : VisibleChangeWindowWatchObject
    {
        public OutlookBarVisibleChangeWindowWatchObjectV2010(IHandleFinder handleFinder,
            VisibleChangeWindowMessage showWindowMessage, VisibleChangeWindowMessage hideWindowMessage,
            IntPtr hostHandle, int itemType, int hostVersion)
            : base(handleFinder, showWindowMessage, hideWindowMessage, hostHandle, itemType, hostVersion)
        { }
        protected override void DoExecute(int Message)
        {
            // Skips the base visibility check entirely while a hook transaction is open.
            if (FenveRaManager.Singleton.hookTransactionWindowHandle != IntPtr.Zero)
            {
                return;
            }
            base.DoExecute(Message);
        }

        /// <summary>
        /// Returns zero on every path. The base DoExecute takes zero as success and records
        /// Visible, even if the guard skipped the manager call.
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
                    // wParam is the host handle; lParam is the item type, cast back to int.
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
        /// Mirrors the show path, so the base records Unvisible after this returns.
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
