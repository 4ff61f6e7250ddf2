/*
 * Defines the base classes for objects that receive window-hook events. HookWatchObject only logs
 * its runtime type name on Dispose and offers empty redraw bracketing methods.
 * ControlHandleHookWatchObject adds a host handle and a window handle fixed at construction, and
 * an empty ProcessHookEvent for subclasses to override. It also carries two flags: StopWatch,
 * which a subclass raises to ask its owner to stop watching, and WatchEngineIsHook, which is true
 * by default.
 */
using System;
using System.Windows.Forms;

namespace FenveRa.Extensions
{
    internal class HookWatchObject : IDisposable
    {
        public HookWatchObject()
        {
        }

        virtual public void Dispose()
        {
            GC.SuppressFinalize(this);

            Log.AddMessage(this.GetType().Name + ".dispose");
        }

        public virtual void START_WM_SETREDRAW(IntPtr window)
        {
        }

        public virtual void END_WM_SETREDRAW(IntPtr window)
        {
        }

    }

    internal class ControlHandleHookWatchObject : HookWatchObject, IProcessHookEvent
    {
        private IntPtr _hostHandle = IntPtr.Zero;

        private IntPtr _windowHandle = IntPtr.Zero;

        private bool _stopWatch = false;

        private bool watchEngineIsHook = true;

        public ControlHandleHookWatchObject(IntPtr hostHandle, IntPtr windowHandle)
        {
            _hostHandle = hostHandle;
            _windowHandle = windowHandle;
        }

        public IntPtr HostHandle
        {
            get { return _hostHandle; }
        }

        public IntPtr WindowHandle
        {
            get { return _windowHandle; }
        }

        public virtual void ProcessHookEvent(IntPtr hWnd, int Message, IntPtr wParam, IntPtr lParam)
        {
        }

        public bool StopWatch
        {
            get { return _stopWatch; }
            set { _stopWatch = value; }
        }

        /// <summary>
        /// Zeroes both handles, so HostHandle and WindowHandle read IntPtr.Zero afterwards.
        /// </summary>
        override public void Dispose()
        {
            _hostHandle = IntPtr.Zero;
            _windowHandle = IntPtr.Zero;
        }

        public bool WatchEngineIsHook
        {
            get { return watchEngineIsHook; }
            set { watchEngineIsHook = value; }
        }

        public override void START_WM_SETREDRAW(IntPtr window)
        {
        }

        public override void END_WM_SETREDRAW(IntPtr window)
        {
        }
    }
}
