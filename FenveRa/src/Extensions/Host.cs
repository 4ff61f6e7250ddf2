/*
 * Hosts four Win32 window helpers built on raw handles and window procedures. ObdelixMSOTheme is a
 * hidden zero-width window under the desktop that listens for theme, system-colour and certain
 * broadcast messages and asks its ObdelixTheme to recompute and repaint. ObdelixWMIEmulateWindow
 * inserts itself between a control and that control's parent, fills the parent's client area,
 * adopts the control as its child and resizes it on request; Dispose puts the control back.
 * ObdelixAppWindowCustom and ObdelixAppScrollWindow replace a window's procedure with a managed
 * delegate, chain unhandled messages to the saved original, and restore it when Handle is set to
 * zero.
 */
using System;
using System.Windows.Forms;
using System.Security.Permissions;
namespace FenveRa.Extensions {
    #region class ObdelixMSOTheme

    internal class ObdelixMSOTheme : NativeWindow {
        private ObdelixTheme fObdelixTheme;

        private OBDELIXHostVersion fAppVersion;
        /// <summary>
        /// Creates the listening window immediately, with the desktop as parent, zero width and an
        /// empty caption, so it receives broadcast messages without showing anything.
        /// </summary>
        public ObdelixMSOTheme(ObdelixTheme AObdelixTheme, OBDELIXHostVersion AAppVersion) {
            fObdelixTheme = AObdelixTheme;
            fAppVersion = AAppVersion;
            System.Windows.Forms.CreateParams cp = new CreateParams();
            cp.Parent = WindowsAPI.GetDesktopWindow();
            cp.Width = 0;
            cp.Caption = "";
            CreateHandle(cp);
        }

        internal ThemeColorIndex ThemeIndex {
            get {
                // Derived on every read from the host version passed to the constructor, so it
                // never goes stale while that version stays fixed.
                return ObdelixTheme.GetThemeIndex((int)fAppVersion);
            }
        }

        protected override void WndProc(ref Message m) {
            // Default processing runs first, so the theme reacts after the window has handled the
            // message itself. The broadcast message counts only when its WParam is 72 or 118;
            // theme and system-colour changes count regardless of parameters.
            base.WndProc(ref m);
            if ((m.Msg == (int)SubclassMessages.msgMSOBroadcastChange && ((int)m.WParam == 72 | (int)m.WParam == 118)) | ((m.Msg == (int)SubclassMessages.WM_THEMECHANGED) | (m.Msg == (int)SubclassMessages.WM_SYSCOLORCHANGE))) {
                if (fObdelixTheme != null) {
                    fObdelixTheme.DoThemeChanged();
                    if (fObdelixTheme.Visible) {
                        fObdelixTheme.Invalidate();
                    }
                }
            }
        }
    }

    #endregion class ObdelixMSOTheme

    #region class ObdelixWMIEmulateWindow

    /// <summary>
    /// Sits as a visible, sibling-clipped child between the control and its original parent; custom
    /// messages let other code query the control, report layout changes and request a resize.
    /// </summary>
    internal class ObdelixWMIEmulateWindow : NativeWindow, IDisposable {
        private IntPtr fParentControlHandle = IntPtr.Zero;
        private IntPtr fControlHandle = IntPtr.Zero;
        private WindowsAPI.WINDOWPOS MainPos;
        private WindowsAPI.RECT fRect;
        private WindowsAPI.RECT fControlRect;
        private int OffsetX;
        private int OffsetY;
        /// <summary>
        /// When false, WndProc skips all custom handling and passes every message to default
        /// processing.
        /// </summary>
        internal bool fResponse;

        static private object lockObject = new object();

        public ObdelixWMIEmulateWindow(IntPtr ControlHandle) {
            Log.AddMessage("ObdelixWMIEmulateWindow"); Log.AddIndent();
            try {
                CreateParams cp = new CreateParams();
                cp.Caption = Utils.ObdelixWMIEmulateWindowCaption;
                CreateHandle(cp);
                // The style is overwritten after CreateHandle so the window becomes a visible
                // child that clips its siblings.
                WindowsAPI.SetWindowLongCheckUnicode(this.Handle, WindowsAPI.GWL_STYLE, (IntPtr)(WindowsAPI.WS_CHILD | WindowsAPI.WS_VISIBLE | WindowsAPI.WS_CLIPSIBLINGS));
                fControlHandle = ControlHandle;
                fResponse = true;
                // A zero handle leaves the window created but unparented and with zero offsets and
                // rectangles.
                if ((int)fControlHandle > 0) {
                    WindowsAPI.RECT ControlRect;
                    WindowsAPI.GetWindowRect(fControlHandle, out ControlRect);
                    Log.AddMessage("fControlHandle.Rect" + ControlRect.ToString());
                    WindowsAPI.GetWindowRect(WindowsAPI.GetParent(fControlHandle), out fRect);
                    Log.AddMessage("Parent.fControlHandle.Rect" + fRect.ToString());
                    // Offsets are the parent's outer size minus the control's outer size, less 4.
                    // Example: parent 500x400 and control 480x380 give OffsetX = 500 - 480 - 4 =
                    // 16 and OffsetY = 16.
                    OffsetX = fRect.Right - fRect.Left - (ControlRect.Right - ControlRect.Left) - 4;
                    OffsetY = fRect.Bottom - fRect.Top - (ControlRect.Bottom - ControlRect.Top) - 4;
                    // Reparenting this window happens before the control is moved, so the control
                    // always has a parent. fRect is then refetched as the parent's client area,
                    // which WndProc later treats as the last known parent size.
                    WindowsAPI.SetParent(this.Handle, WindowsAPI.GetParent(fControlHandle));
                    WindowsAPI.GetClientRect(WindowsAPI.GetParent(fControlHandle), out fRect);
                    MainPos.x = 0;
                    MainPos.y = 0;
                    MainPos.cx = fRect.Right - fRect.Left;
                    MainPos.cy = fRect.Bottom - fRect.Top;
                    WindowsAPI.SetWindowPosAndRestoreStyle(this.Handle, IntPtr.Zero, MainPos.x, MainPos.y, MainPos.cx, MainPos.cy, WindowsAPI.SWP.SWP_NOACTIVATE | WindowsAPI.SWP.SWP_NOZORDER);
                    fParentControlHandle = WindowsAPI.GetParent(fControlHandle);
                    // SetParent can move keyboard focus, so the focused window is saved and
                    // re-focused when reparenting the control changed it.
                    IntPtr Focused = WindowsAPI.GetFocus();
                    WindowsAPI.SetParent(fControlHandle, this.Handle);
                    if (Focused != WindowsAPI.GetFocus()) {
                        WindowsAPI.SetFocus(Focused);
                    }
                    WindowsAPI.ShowWindowAsync(this.Handle, (Int32)WindowsAPI.SHOWWINDOW.SW_SHOWNORMAL);
                    // Records the control's client size as the baseline that msgWMIPosChange
                    // compares against.
                    WindowsAPI.GetClientRect(fControlHandle, out fControlRect);
                }
            }
            finally {
                Log.RemoveIndent();
            }
        }

        public void Dispose() {
            // The control goes back to its original parent only while both windows still exist.
            // This window is then hidden, moved under the desktop and destroyed.
            if (WindowsAPI.IsWindow(fParentControlHandle) && WindowsAPI.IsWindow(fControlHandle)) {
                WindowsAPI.SetParent(fControlHandle, fParentControlHandle);
            }
            fParentControlHandle = IntPtr.Zero;
            WindowsAPI.ShowWindow(this.Handle, WindowsAPI.SHOWWINDOW.SW_HIDE);
            WindowsAPI.SetParent(this.Handle, WindowsAPI.GetDesktopWindow());
            DestroyHandle();
        }

        private void ProcessWMISetPos(object data) {
            lock (lockObject) {
                WindowsAPI.WINDOWPOS WP = (WindowsAPI.WINDOWPOS)data;
                WindowsAPI.SetWindowPosAndRestoreStyle(fControlHandle, IntPtr.Zero, 0, 0, WP.cx - OffsetX, WP.cy - OffsetY, WindowsAPI.SWP.SWP_FRAMECHANGED | WindowsAPI.SWP.SWP_NOREDRAW | WindowsAPI.SWP.SWP_NOMOVE | WindowsAPI.SWP.SWP_NOACTIVATE);
            }
        }

        /// <summary>
        /// Copies the handle, requested position and offsets when it is built, so the worker thread
        /// works on a snapshot and not on live fields of the window.
        /// </summary>
        private class ProcessWMISetPosClass {
            private WindowsAPI.WINDOWPOS WP;
            private int OffsetX;
            private int OffsetY;
            private IntPtr fControlHandle = IntPtr.Zero;

            public ProcessWMISetPosClass(IntPtr fControlHandle, WindowsAPI.WINDOWPOS WP, int OffsetX, int OffsetY) {
                this.fControlHandle = fControlHandle;
                this.WP = WP;
                this.OffsetX = OffsetX;
                this.OffsetY = OffsetY;
            }

            public void Work() {
                // Resizes the control to the requested size minus the offsets. SWP_NOMOVE ignores
                // the zero coordinates. Example: with OffsetX 16, a requested cx of 600 gives a
                // control width of 584.
                WindowsAPI.SetWindowPosAndRestoreStyle(fControlHandle, IntPtr.Zero, 0, 0, WP.cx - OffsetX, WP.cy - OffsetY, WindowsAPI.SWP.SWP_FRAMECHANGED | WindowsAPI.SWP.SWP_NOREDRAW | WindowsAPI.SWP.SWP_NOMOVE | WindowsAPI.SWP.SWP_NOACTIVATE);
            }
        }

        protected override void WndProc(ref Message m) {
            if (!fResponse) {
                base.WndProc(ref m);
                return;
            }
            
            try {
                // A zero message id is logged and passed to default handling.
                if (m.Msg == 0) {
                    Log.AddMessage("ObdelixWMIEmulateWindow.WndProc: Mesaage = NULL");
                    base.WndProc(ref m);
                    return;
                }

                if (m.Msg == (int)SubclassMessages.msgWMIGetControl) {
                    // Answers with the adopted control's handle and returns without default
                    // processing.
                    m.Result = fControlHandle;
                    return;
                }
                if (m.Msg == (int)SubclassMessages.msgWMIPosChange) {
                    WindowsAPI.RECT WP;
                    WindowsAPI.GetClientRect(fControlHandle, out WP);
                    // True when the control's client width plus height no longer matches the sizes
                    // recorded at fControlRect.
                    bool NeedUpdateControlRect = ((WP.Right - WP.Left - (fControlRect.Right - fControlRect.Left)) + (WP.Bottom - WP.Top - (fControlRect.Bottom - fControlRect.Top))) != 0;
                    WindowsAPI.RECT ParentRect;
                    WindowsAPI.GetClientRect(WindowsAPI.GetParent(this.Handle), out ParentRect);
                    // dx and dy measure how far the parent's client area changed since fRect was
                    // stored. Example: a parent client width going from 500 to 520 gives dx = 20,
                    // so MainPos.cx grows by 20 and this window is resized to follow.
                    int dx = (ParentRect.Right - ParentRect.Left) - (fRect.Right - fRect.Left);
                    int dy = (ParentRect.Bottom - ParentRect.Top) - (fRect.Bottom - fRect.Top);
                    if ((dx != 0) | (dy != 0)) {
                        fRect = ParentRect;
                        MainPos.cx = MainPos.cx + dx;
                        MainPos.cy = MainPos.cy + dy;
                        WindowsAPI.SetWindowPosAndRestoreStyle(this.Handle, IntPtr.Zero, 0, 0, MainPos.cx, MainPos.cy, WindowsAPI.SWP.SWP_NOACTIVATE | WindowsAPI.SWP.SWP_NOMOVE | WindowsAPI.SWP.SWP_NOZORDER);
                    }
                    else if (NeedUpdateControlRect) {
                        fControlRect = WP;
                        WindowsAPI.SetWindowPosAndRestoreStyle(this.Handle, IntPtr.Zero, 0, 0, MainPos.cx, MainPos.cy, WindowsAPI.SWP.SWP_NOACTIVATE| WindowsAPI.SWP.SWP_NOMOVE | WindowsAPI.SWP.SWP_NOZORDER);
                    }
                }

                if (m.Msg == (int)SubclassMessages.msgWMISetPos) {
                    // The requested WINDOWPOS is read from LParam, and the resize runs on a new
                    // thread so this message handler returns without waiting for it. The message
                    // still reaches default processing below.
                    WindowsAPI.WINDOWPOS WP = ObdelixMarshal.PtrToWINDOWPOS(m.LParam);
                    ProcessWMISetPosClass CSetPos = new ProcessWMISetPosClass(fControlHandle, WP, OffsetX, OffsetY);
                    System.Threading.Thread T = new System.Threading.Thread(CSetPos.Work);
                    T.Start();
                }

                if (m.Msg == (int)SubclassMessages.WM_ERASEBKGND) {
                    // Returning nonzero tells Windows the background is already erased, so default
                    // erasing is skipped.
                    m.Result = (System.IntPtr)1;
                    return;
                }
                base.WndProc(ref m);
            }
            catch (Exception e) {
                // Logs the message id and both parameters in hex, then still gives the message
                // default processing so it is not lost.
                Log.AddException(e.Message, string.Format("ObdelixWMIEmulateWindow.WndProc({0:x}; {1:x}; {2:x})", m.Msg, m.WParam.ToInt64(), m.LParam.ToInt64()));
                base.WndProc(ref m);
            }
        }
    }

    #endregion class ObdelixWMIEmulateWindow

    #region class ObdelixAppWindowCustom

    /// <summary>
    /// Base for replacing a window procedure: MainWndProc is the entry point native code calls
    /// through NewWindowProcDelegate, and it forwards to the virtual WndProc.
    /// </summary>
    internal class ObdelixAppWindowCustom : IDisposable {
        internal IntPtr NewWindowProc = IntPtr.Zero;
        internal IntPtr OldWindowProc;
        internal virtual IntPtr Handle {
            get {
                return fHandle;
            }
            set {
                fHandle = value;
            }
        }
        internal IntPtr fHandle = IntPtr.Zero;
        /// <summary>
        /// Kept in a field so the delegate given to native code stays referenced for as long as
        /// this object holds it.
        /// </summary>
        internal WindowsAPI.WindowProc NewWindowProcDelegate;
        private IntPtr fParent = IntPtr.Zero;
        internal IntPtr Parent {
            get {
                return fParent;
            }
            set {
                fParent = value;
            }
        }

        internal ObdelixAppWindowCustom() {
            fHandle = IntPtr.Zero;
            NewWindowProcDelegate = new WindowsAPI.WindowProc(MainWndProc);
        }

        public virtual void Dispose() {
            NewWindowProcDelegate = null;
            GC.SuppressFinalize(this);
        }

        internal int MainWndProc(IntPtr hwnd, int uMsg, IntPtr wParam, IntPtr lParam) {
            return WndProc(hwnd, uMsg, wParam, lParam);
        }

        internal virtual int WndProc(IntPtr hwnd, int uMsg, IntPtr wParam, IntPtr lParam) {
            // Default behaviour passes every message unchanged to the saved original procedure.
            return (int)WindowsAPI.CallWindowProc(OldWindowProc, hwnd, uMsg, wParam, lParam);
        }
    }

    #endregion class ObdelixAppWindowCustom

    #region class ObdelixAppScrollWindow

    internal class ObdelixAppScrollWindow: ObdelixAppWindowCustom {
        internal ObdelixAppScrollWindow() {}

        internal ObdelixAppScrollWindow(IntPtr AHandle) {
            Handle = AHandle;
        }

        /// <summary>
        /// Handle is cleared before base.Dispose releases the delegate, so the original procedure
        /// is restored while the delegate still exists.
        /// </summary>
        public override void Dispose() {
            Handle = IntPtr.Zero;
            base.Dispose();
        }
        
        internal override IntPtr Handle {
            get {
                return fHandle;
            }
            set {
                // Assigning the same handle again does nothing.
                if (fHandle != value) {
                    if (value != IntPtr.Zero) {
                        OldWindowProc = WindowsAPI.GetWindowLongCheckUnicode(value, WindowsAPI.GWL_WNDPROC);
                        // msgExists is sent through the window's current procedure. A reply of
                        // resOk means the window is already hooked by a procedure that answers
                        // msgExists, so the hook is not installed again, OldWindowProc is cleared
                        // and fHandle keeps its old value.
                        if ((int)WindowsAPI.CallWindowProc(OldWindowProc, value, (int)SubclassMessages.msgExists, IntPtr.Zero, IntPtr.Zero) != SubclassMessages.resOk) {
                            WindowsAPI.SetWindowProcCheckUnicode(value, WindowsAPI.GWL_WNDPROC, NewWindowProcDelegate);
                            fHandle = value;
                        }
                        else {
                            OldWindowProc = IntPtr.Zero;
                        }
                    }
                    else {
                        // Clearing the handle puts the saved original procedure back, if there was
                        // one, and then forgets both values.
                        if (fHandle != IntPtr.Zero) {
                            if (OldWindowProc != IntPtr.Zero) {
                                WindowsAPI.SetWindowLongCheckUnicode(fHandle, WindowsAPI.GWL_WNDPROC, OldWindowProc);
                            }
                        }
                        fHandle = IntPtr.Zero;
                        OldWindowProc = IntPtr.Zero;
                    }
                }
            }
        }

        internal override int WndProc(IntPtr hwnd, int uMsg, IntPtr wParam, IntPtr lParam) {
            if (uMsg == (int)SubclassMessages.WM_SETREDRAW) {
                // WM_SETREDRAW makes the window unhook itself, and the message is not forwarded to
                // the original procedure.
                Handle = IntPtr.Zero;
                return 0;
            }
            if (uMsg == (int)SubclassMessages.msgExists) {
                // This reply is what lets the Handle setter detect a window that is already
                // hooked.
                return SubclassMessages.resOk;
            }
            return base.WndProc(hwnd, uMsg, wParam, lParam);
        }
    }
    
    #endregion class ObdelixAppScrollWindow
}
