/*
 * Tracks whether the reading pane is laid out to the Right, at the Bottom or Off, and tells the
 * host when that changes. The constructor records the starting layout through SetLayout. DoExecute
 * runs both as a watch step and from ProcessHookEvent when the pane window receives
 * WM_WINDOWPOSCHANGED. If the pane is gone, hidden or has no size, the watch stops. Otherwise,
 * while the host window is in the foreground, the layout is recomputed, and a change to anything
 * other than Off is sent synchronously to the host through MoveReadingPaneWindowMessage. The
 * static SetRedrawWindow, set and cleared by START_WM_SETREDRAW and END_WM_SETREDRAW, is shared by
 * every instance and fed into each visibility check.
 */
using System;
using System.Windows.Forms;
using FenveRa.Extensions;

namespace FenveRa
{
	internal class MoveReadingPaneWindowWatchObject : WatchObject, IProcessHookEvent
	{
        private const int WM_WINDOWPOSCHANGED = 0x0047;

        private IntPtr _hostHandle = IntPtr.Zero;
        private IntPtr _readingPaneWindowHandle = IntPtr.Zero;
        private IntPtr _msoDockTopWindowHandle = IntPtr.Zero;

        /// <summary>
        /// Created without a handler, so here it is used only through SendMessageSync.
        /// </summary>
        private MoveReadingPaneWindowMessage _moveReadingPaneWindowMessage;
        /// <summary>
        /// Last reported layout. It stays Off until SetLayout runs, and it is never replaced by Off
        /// through a change notice.
        /// </summary>
        private OBDELIXOlReadingPaneLayout readingPaneLayout = OBDELIXOlReadingPaneLayout.Off;
        private int _hostVersion;
        /// <summary>
        /// Set to true by SetLayout, which the constructor already calls. The re-initialisation
        /// branch in DoExecute only runs if the flag is false.
        /// </summary>
        private bool ReadingPaneLayoutInitialized = false;


		public MoveReadingPaneWindowWatchObject(int hostVersion, IntPtr receiverHandle, IntPtr hostHandle,
            IntPtr readingPaneWindowHandle, IntPtr MsoDockTopWindowHandle)
		{
            this._hostVersion = hostVersion;
			_moveReadingPaneWindowMessage	= new MoveReadingPaneWindowMessage(receiverHandle, null);
			_hostHandle	= hostHandle;
            _readingPaneWindowHandle = readingPaneWindowHandle;
            _msoDockTopWindowHandle = MsoDockTopWindowHandle;
            SetLayout();
			Log.AddMessage(String.Format("MoveReadingPaneWindowWatchObject {0:X} ", (int)_readingPaneWindowHandle));
		}
        
        public override void Dispose()
        {
            Log.AddMessage(String.Format("MoveReadingPaneWindowWatchObject.Dispose {0:X} ", (int)_readingPaneWindowHandle));

            if (_moveReadingPaneWindowMessage != null)
            {
                _moveReadingPaneWindowMessage.Dispose();
                _moveReadingPaneWindowMessage = null;
            }

            base.Dispose();
        }

        private void SetLayout()
        {
            this.readingPaneLayout = CurrentLayout(this._hostVersion, this._readingPaneWindowHandle, this._msoDockTopWindowHandle);
            this.ReadingPaneLayoutInitialized = true;
            Log.AddMessage("MoveReadingPaneWindowWatchObject.SetLayout " + this.readingPaneLayout.ToString());
        }

        /// <summary>
        /// Uses two strategies chosen by version. Below v2010, a pane whose top is within 100
        /// pixels of its parent's top counts as Right; for example, a pane top of 120 against a
        /// parent top of 100 gives 20, so Right, while 400 gives 300, so Bottom. From v2010 on, the
        /// pane top is compared with the bottom of the dock-top window minus the thumbnail height:
        /// top 150, dock bottom 100 and thumbnail 40 give 50-40 = 10, which is under 20, so Right.
        /// </summary>
        public static OBDELIXOlReadingPaneLayout CurrentLayout(int HostVersion, IntPtr readingPaneWindowHandle, IntPtr msoDockTopWindowHandle)
        {
            WindowsAPI.RECT rr = new WindowsAPI.RECT();
            WindowsAPI.GetWindowRect(readingPaneWindowHandle, out rr);
            
            if (HostVersion < (int)OBDELIXOutlookVersion.v2010)
            {
                if (!WindowsAPI.IsWindow(readingPaneWindowHandle))
                {
                    return OBDELIXOlReadingPaneLayout.Off;
                }

                IntPtr hh = WindowsAPI.GetParent(readingPaneWindowHandle);
                WindowsAPI.RECT rh = new WindowsAPI.RECT();
                WindowsAPI.GetWindowRect(hh, out rh);
                // The parent rectangle is already read by this point, but it is only used once a
                // parent handle has been found.
                if (hh == IntPtr.Zero)
                {
                    return OBDELIXOlReadingPaneLayout.Off;
                }
                if (Math.Abs(rr.Top - rh.Top) < 100)
                {
                    return OBDELIXOlReadingPaneLayout.Right;
                }
                return OBDELIXOlReadingPaneLayout.Bottom;
            }
            else
            {
                if (msoDockTopWindowHandle == IntPtr.Zero)
                {
                    return OBDELIXOlReadingPaneLayout.Off;
                }

                // Visibility is judged through IsWindowVisibleSetRedraw with the shared static
                // window, not through plain IsWindowVisible.
                if (!WindowsAPI.IsWindowVisibleSetRedraw(readingPaneWindowHandle, SetRedrawWindow))
                {
                    return OBDELIXOlReadingPaneLayout.Off;
                }

                WindowsAPI.RECT rmso = new WindowsAPI.RECT();
                WindowsAPI.GetWindowRect(msoDockTopWindowHandle, out rmso);


                int thumbnailHeight = 0;
                thumbnailHeight = Utils.GetSize(readingPaneWindowHandle, OBDELIXWindowLayout.Top);

                // A negative size from Utils.GetSize is clamped to 0, so it cannot enlarge the
                // measured distance.
                if (thumbnailHeight < 0)
                {
                    thumbnailHeight = 0;
                }

                if (Math.Abs(rr.Top - rmso.Bottom) - thumbnailHeight < 20)
                {
                    return OBDELIXOlReadingPaneLayout.Right;
                }

                return OBDELIXOlReadingPaneLayout.Bottom;
            }
        }

        /// <summary>
        /// Treats a window as empty when width plus height is zero or less, or when the handle is
        /// no longer a window. For example, 0x0 gives true, but width 0 with height 10 gives 10, so
        /// false.
        /// </summary>
        private bool EmptySize(IntPtr handle)
        {
            bool result = false;
            if (WindowsAPI.IsWindow(handle))
            {
                WindowsAPI.RECT r = new WindowsAPI.RECT();
                WindowsAPI.GetWindowRect(handle, out r);
                result = ((r.Right - r.Left) + (r.Bottom - r.Top)) <= 0;

                if (result)
                {
                    Log.AddMessage(String.Format("MoveReadingPaneWindowWatchObject.EmptySize: Right - Left = {0}, Bottom - Top = {1}", r.Right - r.Left, r.Bottom - r.Top));
                }
            }
            else
            {
                Log.AddMessage(String.Format("MoveReadingPaneWindowWatchObject.EmptySize: IsNotWindow {0:X}", (int)handle));
                result = true;
            }
            return result;
        }

		protected override void DoExecute(int Message)
		{
            if (!WindowsAPI.IsWindow(_readingPaneWindowHandle) ||
                !WindowsAPI.IsWindowVisibleSetRedraw(_readingPaneWindowHandle, SetRedrawWindow) ||
                EmptySize(_readingPaneWindowHandle))
			{
                // The log line re-evaluates each check, so EmptySize may run and log a second
                // time.
                Log.AddMessage(String.Format("MoveReadingPaneWindowWatchObject StopWatch IsWindow = {0}, IsWindowVisible = {1}, EmptySize = {2}", WindowsAPI.IsWindow(_readingPaneWindowHandle).ToString(), WindowsAPI.IsWindowVisible(_readingPaneWindowHandle).ToString(), EmptySize(_readingPaneWindowHandle).ToString()));
				// stop watching
				this.StopWatch = true;
			}
            else
            {
                if (!ReadingPaneLayoutInitialized)
                {
                    SetLayout();
                }
                else
                {
                    IntPtr hFG = WindowsAPI.GetForegroundWindow();
                    // Layout changes are only checked while the host is the foreground window. A
                    // change made while it is not is picked up on a later call once it is.
                    if (hFG == this._hostHandle)
                    {
                        OBDELIXOlReadingPaneLayout layoutNow = MoveReadingPaneWindowWatchObject.CurrentLayout(this._hostVersion, this._readingPaneWindowHandle, this._msoDockTopWindowHandle);
                        // A move to Off is neither reported nor stored. So Right, then Off, then
                        // Right again produces no message, because the stored layout stays Right
                        // throughout.
                        if (readingPaneLayout != layoutNow && layoutNow != OBDELIXOlReadingPaneLayout.Off)
                        {
                            Log.AddMessage("MoveReadingPaneWindowWatchObject: " + readingPaneLayout.ToString() + "->" + layoutNow.ToString());
                            // The host handle travels as wParam and the new layout as lParam,
                            // matching how MoveReadingPaneWindowMessage.ProcessMessage decodes
                            // them.
                            this._moveReadingPaneWindowMessage.SendMessageSync(this._hostHandle, (IntPtr)(int)layoutNow, Mutexes.ADXOLWatchEngineSendMessage, WatchEngineIsHook);
                            // The layout is recomputed rather than copying layoutNow, so the
                            // stored value comes from a second read of the windows.
                            SetLayout();
                        }
                    }
                }
			}
		}

        /// <summary>
        /// Only WM_WINDOWPOSCHANGED addressed to this pane window runs a watch step. All other hook
        /// messages are ignored.
        /// </summary>
        public void ProcessHookEvent(IntPtr hWnd, int Message,
            IntPtr wParam, IntPtr lParam)
        {
            switch(Message)
            {
                case WM_WINDOWPOSCHANGED:
                    if (this._readingPaneWindowHandle == hWnd)
                    {
                        this.DoExecute(Message);
                    }
                    break;
                default:
                    break;

            }
        }

        public IntPtr HostHandle
        {
            get
            {
                return _hostHandle;
            }
        }

        public IntPtr WindowHandle
        {
            get
            {
                // Always zero for this watch object.
                return IntPtr.Zero;
            }
        }
        #region upgrade to 2.3.2140.2198
        #region METHODS
        /// <summary>
        /// Acts only for v2010 and only while no instance has claimed the static SetRedrawWindow.
        /// It records the pane's parent, and if the redraw is for that parent, it publishes the
        /// pane handle to every instance.
        /// </summary>
        public void START_WM_SETREDRAW(IntPtr window)
        {
            if (FenveRaManager.Singleton.OutlookVersion == OBDELIXOutlookVersion.v2010)
            {
                if (MoveReadingPaneWindowWatchObject.SetRedrawWindow == IntPtr.Zero)
                {
                    if (WindowsAPI.x64)
                    {
                        ReadingPaneHandleThatGetWMSETREDRAW = WindowsAPI.GetParent(_readingPaneWindowHandle);
                    }
                    else
                    {
                        ReadingPaneHandleThatGetWMSETREDRAW = WindowsAPI.GetParent(_readingPaneWindowHandle);
                    }
                    if (window == ReadingPaneHandleThatGetWMSETREDRAW)
                    {
                        MoveReadingPaneWindowWatchObject.SetRedrawWindow = _readingPaneWindowHandle;
                        Log.AddMessage(String.Format("{0}.START_WM_SETREDRAW {1:X}", this.GetType().Name, (long)window));
                    }
                }
            }
        }
        public void END_WM_SETREDRAW(IntPtr window)
        {
            if (FenveRaManager.Singleton.OutlookVersion == OBDELIXOutlookVersion.v2010)
            {
                // Clears the shared state only when the redraw end comes from the parent this
                // instance recorded, so another instance's claim is left alone.
                if (window == ReadingPaneHandleThatGetWMSETREDRAW)
                {
                    ReadingPaneHandleThatGetWMSETREDRAW = IntPtr.Zero;
                    MoveReadingPaneWindowWatchObject.SetRedrawWindow = IntPtr.Zero;
                    Log.AddMessage(String.Format("{0}.END_WM_SETREDRAW {1:X}", this.GetType().Name, (long)window));
                }
            }
        }
        /// <summary>
        /// Per-instance parent recorded by START_WM_SETREDRAW. The static field below is shared
        /// across all instances.
        /// </summary>
        protected IntPtr ReadingPaneHandleThatGetWMSETREDRAW = IntPtr.Zero;
        public static IntPtr SetRedrawWindow = IntPtr.Zero;
        #endregion
        #endregion
    }
}
