/*
 * Follows which child window of an inspector host currently shows an item of a given type and
 * tells the manager once that window is replaced by a different visible one. The constructor gets
 * a finder from FindWindowFactory and resolves the first window. It prefers a visible, sized
 * window and falls back to the default search. ProcessHookEvent feeds show and position-change
 * messages into DoExecute. DoExecute searches for a replacement only while the tracked window is
 * not visible, stops watching, then calls OnRefreshInspectorTab. Dispose releases the finder
 * before the base.
 */
using System;
using Microsoft.Win32;
using System.IO;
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
    internal class RefreshInspectorTabWatchObject : HostHandleWatchObject, IProcessHookEvent
    {
        /// <summary>
        /// Unique per instance, so Create and Dispose log lines of one watcher can be paired.
        /// </summary>
        string ID = System.Guid.NewGuid().ToString();

        protected FindWindowObject finder;
        protected ObdelixItemType ItemType;

        protected IntPtr currentWindowHandle = IntPtr.Zero;

        public RefreshInspectorTabWatchObject(
            IntPtr receiverHandle,
            IntPtr hostHandle,
            ObdelixItemType ItemType)
        {
            Log.AddMessage("RefreshInspectorTabWatchObject.Create(" + ID + ")");

            this.hostHandle = hostHandle;
            this.ItemType = ItemType;

            finder = FindWindowFactory.CreateFindWindowObject(ItemType);

            // The first search accepts only a window that is visible and larger than a minimum
            // size.
            currentWindowHandle = finder.Find(hostHandle,
                FindWindowCondition.WindowMustVisibleAndMorePixel);

            // Falls back to the default condition. If both searches fail, the handle stays zero.
            if (currentWindowHandle == IntPtr.Zero)
            {
                currentWindowHandle = finder.Find(hostHandle, FindWindowCondition.Default);
            }
        }

        public override void Dispose()
        {
            Log.AddMessage("RefreshInspectorTabWatchObject.Dispose(" + ID + ")");

            if (finder != null)
            {
                finder.Dispose();
                finder = null;
            }

            base.Dispose();
        }

        /// <summary>
        /// Converts the manager's OutlookVersion into the host version enum by its numeric value.
        /// </summary>
        protected OBDELIXHostVersion HostVersion
        {
            get
            {
                return (OBDELIXHostVersion)FenveRaManager.Singleton.OutlookVersion;
            }
        }
        protected IntPtr CurrentWindowHandle
        {
            get
            {
                return currentWindowHandle;
            }
            set
            {
                if (value != currentWindowHandle)
                {
                    currentWindowHandle = value;
                }
            }
        }

        protected override void DoExecute(int Message)
        {
            // Does nothing while a refresh is already in progress.
            if ( FenveRaManager.State.isRefreshInspectorTabTransaction)
            {
                return;
            }

            if (StopWatch)
            {
                Log.AddWarning("RefreshInspectorTabWatchObject.DoExecute.StopWatch");
                return;
            }

            // Both a destroyed host and a hidden host end watching.
            bool isActive = WindowsAPI.IsWindow(hostHandle) && WindowsAPI.IsWindowVisible(hostHandle);
            if (!isActive)
            {
                StopWatch = true;
                return;
            }

            if (!WindowsAPI.IsWindowVisible(currentWindowHandle))
            {
                var hWnd = finder.Find(hostHandle,
                    FindWindowCondition.WindowMustVisibleAndMorePixel);

                // The transaction flag is checked again just before reporting. Only a non-zero
                // window that differs from the tracked one counts as a replacement.
                if (hWnd != IntPtr.Zero && hWnd != currentWindowHandle && !FenveRaManager.State.isRefreshInspectorTabTransaction)
                {
                    var old = currentWindowHandle;
                    currentWindowHandle = hWnd;
                    // StopWatch is set before the manager is notified, so later DoExecute calls
                    // return at the StopWatch check.
                    StopWatch = true;

                    // Passes both the replaced handle and the new one, along with the host handle
                    // and item type.
                    FenveRaManager.Singleton.OnRefreshInspectorTab(
                        hostHandle, old, currentWindowHandle, ItemType);
                }

            }
        }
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

        public IntPtr WindowHandle
        {
            get { return IntPtr.Zero; }
        }

        /// <summary>
        /// Virtual no-ops that subclasses may override.
        /// </summary>
        public virtual void START_WM_SETREDRAW(IntPtr window)
        {
        }

        public virtual void END_WM_SETREDRAW(IntPtr window)
        {
        }
    }
}
