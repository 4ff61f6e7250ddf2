/*
 * Adapts the base visibility watcher to the navigation pane. Show and hide notifications go to the
 * manager's OnCommonExplorerWindowShow and OnCommonExplorerWindowHide inside a hook transaction.
 * Each entry point returns early while a transaction is open. Unlike the folder list and bar
 * watchers, this class tracks redraw suspension. On a 2010 host, START_WM_SETREDRAW records the
 * pane window in SetRedrawWindow and END_WM_SETREDRAW clears it. The base GetVisibleState hands
 * that window to IsWindowVisibleSetRedraw, so the visibility test can take the redraw into
 * account.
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
    internal class NavigationPaneVisibleChangeWindowWatchObjectV2010 : VisibleChangeWindowWatchObject
    {
        public NavigationPaneVisibleChangeWindowWatchObjectV2010(IHandleFinder handleFinder,
            VisibleChangeWindowMessage showWindowMessage, VisibleChangeWindowMessage hideWindowMessage,
            IntPtr hostHandle, int itemType, int hostVersion)
            : base(handleFinder, showWindowMessage, hideWindowMessage, hostHandle, itemType, hostVersion)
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
        /// Always returns zero, which the base DoExecute takes as success. It then stores Visible
        /// even when the transaction guard skipped the manager call.
        /// </summary>
        protected override IntPtr SendShowMessageSync(IntPtr wParam, IntPtr lParam)
        {
            if (FenveRaManager.Singleton.hookTransactionWindowHandle != IntPtr.Zero)
            {
                return IntPtr.Zero;
            }

            using (new LogEvent(Log.AddinName + "OnCommonExplorerWindowShow"))
            {
                try
                {
                    FenveRaManager.Singleton.StartHookTransaction(_windowHandle);
                    // lParam carries the item type and is cast back to int; wParam is the host
                    // handle.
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
        /// Same pattern as SendShowMessageSync, for hiding.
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
            // Only on a 2010 host, and only when the redraw targets this pane's own window. A
            // redraw of any other window is ignored.
            if (FenveRaManager.Singleton.OutlookVersion == OBDELIXOutlookVersion.v2010 &&
                window == _windowHandle)
            {
                SetRedrawWindow = window;

                // The handle is written in hexadecimal.
                Log.AddMessage(string.Format("{0}.START_WM_SETREDRAW {1:X}", this.GetType().Name, window.ToInt64()));
            }
        }
        public override void END_WM_SETREDRAW(IntPtr window)
        {
            // The recorded window is cleared only when the end arrives for that same window. An
            // end for any other window leaves SetRedrawWindow unchanged.
            if (FenveRaManager.Singleton.OutlookVersion == OBDELIXOutlookVersion.v2010 &&
                window == SetRedrawWindow)
            {
                SetRedrawWindow = IntPtr.Zero;

                Log.AddMessage(string.Format("{0}.END_WM_SETREDRAW {1:X}", this.GetType().Name, window.ToInt64()));
            }
        }
    }
}
