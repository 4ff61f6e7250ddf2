/*
 * Watches a host window for a full-page child window appearing or disappearing and reports each
 * change to the singleton manager as a backstage show or hide. ProcessHookEvent routes show-window
 * and position-change messages into DoExecute. DoExecute compares the cached BackStageVisible flag
 * with what it finds in the host's child windows and calls DoShowBackStage or DoHideBackStage when
 * they differ. Each of those wraps the manager call between StartHookTransaction and
 * EndHookTransaction. Every method first returns early while the manager's
 * hookTransactionWindowHandle is non-zero.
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
    internal class BackStageVisibleChangeWindowWatchObjectV2010 : HostHandleWatchObject, IProcessHookEvent
    {
        int hostVersion;
        /// <summary>
        /// Last state reported to the manager. It starts false, so the first time the full-page
        /// window is found it is reported as a show.
        /// </summary>
        bool BackStageVisible = false;

        public BackStageVisibleChangeWindowWatchObjectV2010(IntPtr hostHandle, int hostVersion)
        {
            this.hostHandle = hostHandle;
            this.hostVersion = hostVersion;
        }

        protected override void DoExecute(int Message)
        {
            // Does nothing while any hook transaction is open, so messages raised during the
            // manager's own work do not start a second show or hide.
            if (FenveRaManager.Singleton.hookTransactionWindowHandle != IntPtr.Zero)
            {
                return;
            }
            bool isActive = WindowsAPI.IsWindow(hostHandle);
            // Once the host window no longer exists, watching ends through the inherited StopWatch
            // flag.
            if (!isActive)
            {
                StopWatch = true;
                return;
            }

            // A non-zero result means the full-page window is present, which this class treats as
            // the backstage being shown.
            var fullpageUIHost = Utils.FindChildWindowV(hostHandle, string.Empty, "FullpageUIHost",
                    string.Empty, true, true);

            if (BackStageVisible)
            {
                // A hide needs two things: the full-page window is gone, and the ribbon is visible
                // again. If the full-page window is gone but the ribbon is not yet visible, the
                // flag stays true and a later message checks again.
                if (fullpageUIHost == IntPtr.Zero)
                {
                    IntPtr ribbonDock = Utils.FindChildWindow(hostHandle, "MsoDockTop", "MsoCommandBarDock",
                        string.Empty, false);
                    IntPtr ribbon = IntPtr.Zero;
                    // The ribbon is searched only inside the top dock, and only while that dock is
                    // visible. Otherwise ribbon stays zero and counts as not visible.
                    if (ribbonDock != IntPtr.Zero && WindowsAPI.IsWindowVisible(ribbonDock))
                    {
                        ribbon = Utils.FindChildWindowV(ribbonDock, "Ribbon", "MsoCommandBar", string.Empty, true, true);
                    }
                    var ribbomVisible = ribbon != IntPtr.Zero && WindowsAPI.IsWindowVisible(ribbon);

                    if (ribbomVisible)
                    {
                        BackStageVisible = false;
                        DoHideBackStage(hostHandle);
                        return;
                    }
                }
            }
            else
            {
                if (fullpageUIHost != IntPtr.Zero)
                {
                    BackStageVisible = true;
                    DoShowBackStage(hostHandle);
                }
            }
        }
        protected void DoShowBackStage(IntPtr ExplorerHandle)
        {
            if (FenveRaManager.Singleton.hookTransactionWindowHandle != IntPtr.Zero)
            {
                return;
            }


            using (new LogEvent(Log.AddinName + " DoShowBackStage"))
            {
                // EndHookTransaction runs in finally, so every transaction that was started is
                // ended even if DoBackStageShow throws.
                try
                {
                    FenveRaManager.Singleton.StartHookTransaction(hostHandle);
                    FenveRaManager.Singleton.DoBackStageShow(hostHandle);
                }
                finally
                {
                    FenveRaManager.Singleton.EndHookTransaction(hostHandle);
                }
            }

        }
        protected void DoHideBackStage(IntPtr ExplorerHandle)
        {
            if (FenveRaManager.Singleton.hookTransactionWindowHandle != IntPtr.Zero)
            {
                return;
            }

            using (new LogEvent(Log.AddinName + " DoHideBackStage"))
            {
                // Same bracketing as in DoShowBackStage: the transaction is ended even if
                // DoBackStageHide throws.
                try
                {
                    FenveRaManager.Singleton.StartHookTransaction(hostHandle);
                    FenveRaManager.Singleton.DoBackStageHide(hostHandle);

                }
                finally
                {
                    FenveRaManager.Singleton.EndHookTransaction(hostHandle);
                }
            }
        }
        /// <summary>
        /// Only WM_SHOWWINDOW and WM_WINDOWPOSCHANGED trigger a recheck. Other messages and the
        /// handle and parameter arguments are ignored.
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
        /// Always zero; this watcher tracks its state through hostHandle and window lookups, not
        /// through a single window it exposes.
        /// </summary>
        public IntPtr WindowHandle
        {
            get { return IntPtr.Zero; }
        }


        /// <summary>
        /// Redraw notifications have no effect on this watcher.
        /// </summary>
        public void START_WM_SETREDRAW(IntPtr window)
        {
        }

        public void END_WM_SETREDRAW(IntPtr window)
        {
        }
    }
}
