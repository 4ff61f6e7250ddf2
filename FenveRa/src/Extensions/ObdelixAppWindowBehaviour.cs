using System;

namespace FenveRa.Extensions
{
    /// <summary>
    /// What a subclassed host window does on the host-specific messages; the host's own behaviour
    /// is set as Singleton at start-up. The base does nothing.
    /// </summary>
    internal class ObdelixAppWindowBehaviour
    {
        private static ObdelixAppWindowBehaviour singleton;

        public static ObdelixAppWindowBehaviour Singleton
        {
            get { return singleton; }
            set { singleton = value; }
        }

        public static void DisposeSingleton()
        {
            singleton = null;
        }

        internal virtual void WM_DESTROY(IntPtr hwnd, int uMsg, IntPtr wParam, IntPtr lParam, ObdelixAppWindow appWindow)
        {
        }

        internal virtual void WM_SHOWWINDOW_HIDE(IntPtr hwnd, int uMsg, IntPtr wParam, IntPtr lParam, ObdelixAppWindow appWindow)
        {
        }

        internal virtual void WM_SHOWWINDOW_SHOW(IntPtr hwnd, int uMsg, IntPtr wParam, IntPtr lParam, ObdelixAppWindow appWindow)
        {
        }

        internal virtual void WM_PARENTNOTIFY_DESTROY(IntPtr hwnd, int uMsg, IntPtr wParam, IntPtr lParam, ObdelixAppWindow appWindow)
        {
        }

        internal virtual void SHOW_WHEN_WINDOWPOSCHANGING(ObdelixAppWindow appWindow)
        {
        }

        internal virtual void HIDE_WHEN_WINDOWPOSCHANGING(ObdelixAppWindow appWindow)
        {
        }
    }

    /// <summary>
    /// In the mail host, a host window that is destroyed, or that loses a child window, tells the
    /// manager's receiver (msgObdelixDestroyEmbededWindow: host handle, destroyed window) so the
    /// forms embedded there are hidden. Showing and hiding are followed by the watch objects.
    /// </summary>
    internal class ObdelixOutlookAppWindowBehaviour : ObdelixAppWindowBehaviour
    {
        private static void SendDestroyEmbededWindow(IntPtr embededWindow, ObdelixAppWindow appWindow)
        {
            FenveRaManager manager = FenveRaManager.Singleton;
            if (manager == null || manager.ReceiverWindowHandle == IntPtr.Zero || appWindow.Owner == null)
                return;
            SubclassMessages.msgObdelixDestroyEmbededWindow.SendMessage(manager.ReceiverWindowHandle, appWindow.Owner.HostHandle, embededWindow);
        }

        internal override void WM_DESTROY(IntPtr hwnd, int uMsg, IntPtr wParam, IntPtr lParam, ObdelixAppWindow appWindow)
        {
            SendDestroyEmbededWindow(hwnd, appWindow);
        }

        internal override void WM_PARENTNOTIFY_DESTROY(IntPtr hwnd, int uMsg, IntPtr wParam, IntPtr lParam, ObdelixAppWindow appWindow)
        {
            SendDestroyEmbededWindow(lParam, appWindow);
        }
    }
}
