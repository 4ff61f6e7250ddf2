using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Text;
using System.Windows.Forms;

namespace FenveRa.Extensions
{
    internal static class WindowsAPI
    {
        public static readonly IntPtr NULL = IntPtr.Zero;
        public const int S_OK = 0;

        public const int GWL_WNDPROC = -4;
        public const int GWL_STYLE = -16;
        public const int GW_HWNDNEXT = 2;
        public const int GW_CHILD = 5;

        public const int WS_CHILD = 0x40000000;
        public const int WS_VISIBLE = 0x10000000;
        public const int WS_CLIPSIBLINGS = 0x04000000;

        public const int SWP_NOSIZE = 0x0001;
        public const int SWP_NOMOVE = 0x0002;
        public const int SWP_NOZORDER = 0x0004;
        public const int SWP_NOACTIVATE = 0x0010;
        public const int SWP_SHOWWINDOW = 0x0040;
        public const int SWP_HIDEWINDOW = 0x0080;

        public const int WM_DESTROY = 0x0002;
        public const int WM_SETREDRAW = 0x000B;
        public const int WM_CLOSE = 0x0010;
        public const int WM_SHOWWINDOW = 0x0018;
        public const int WM_WINDOWPOSCHANGING = 0x0046;
        public const int WM_WINDOWPOSCHANGED = 0x0047;
        public const int WM_PARENTNOTIFY = 0x0210;
        public const int UIS_CLEAR = 2;

        public const int PATINVERT = 0x005A0049;
        public const int ULW_ALPHA = 2;

        internal const int RDW_INVALIDATE = 0x0001;
        internal const int RDW_ERASE = 0x0004;
        internal const int RDW_ALLCHILDREN = 0x0080;
        internal const int RDW_UPDATENOW = 0x0100;
        internal const int RDW_FRAME = 0x0400;
        private const uint GA_ROOT = 2;

        public static class SWP
        {
            public const int SWP_NOMOVE = 0x0002;
            public const int SWP_NOZORDER = 0x0004;
            public const int SWP_NOREDRAW = 0x0008;
            public const int SWP_NOACTIVATE = 0x0010;
            public const int SWP_FRAMECHANGED = 0x0020;
        }

        public enum WindowPosFlags
        {
            SWP_NOSIZE = 0x0001,
            SWP_NOMOVE = 0x0002,
            SWP_NOZORDER = 0x0004,
            SWP_NOACTIVATE = 0x0010,
            SWP_FRAMECHANGED = 0x0020
        }

        [Flags]
        public enum WindowStyles : uint
        {
            WS_CLIPCHILDREN = 0x02000000,
            WS_CLIPSIBLINGS = 0x04000000,
            WS_DISABLED = 0x08000000,
            WS_CHILD = 0x40000000
        }

        public enum WindowLongFlags
        {
            WNDPROC = -4,
            ID = -12
        }

        public enum WindowsMessages
        {
            WM_PAINT = 0x000F,
            WM_ERASEBKGND = 0x0014,
            WM_SETCURSOR = 0x0020,
            WM_WINDOWPOSCHANGING = 0x0046,
            WM_MOUSEMOVE = 0x0200,
            WM_LBUTTONDOWN = 0x0201,
            WM_LBUTTONUP = 0x0202,
            WM_LBUTTONDBLCLK = 0x0203,
            WM_CAPTURECHANGED = 0x0215,
            WM_MOUSELEAVE = 0x02A3
        }

        public enum SHOWWINDOW
        {
            SW_HIDE = 0,
            SW_SHOWNORMAL = 1
        }

        public enum HookType
        {
            WH_CALLWNDPROC = 4,
            WH_MOUSE = 7
        }

        public enum SysColor
        {
            scShadowColor = 16
        }

        public enum NCFont
        {
            ncMenuFont
        }

        public enum LogFontStyles
        {
            FW_NORMAL = 400,
            FW_BOLD = 700
        }

        public enum TernaryRasterOperations
        {
            SRCCOPY = 0x00CC0020,
            PATINVERT = 0x005A0049
        }

        public enum ModifierKeys
        {
            MK_LBUTTON = 0x0001
        }

        [Flags]
        public enum TMEventFlags : uint
        {
            TME_LEAVE = 0x00000002
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct RECT
        {
            public int Left;
            public int Top;
            public int Right;
            public int Bottom;

            public override string ToString()
            {
                return string.Format("({0}, {1}, {2}, {3})", Left, Top, Right, Bottom);
            }
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct POINT
        {
            public int X;
            public int Y;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct WINDOWPOS
        {
            public IntPtr hwnd;
            public IntPtr hwndInsertAfter;
            public int x;
            public int y;
            public int cx;
            public int cy;
            public int flags;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct WINDOWINFO
        {
            public uint cbSize;
            public RECT rcWindow;
            public RECT rcClient;
            public uint dwStyle;
            public uint dwExStyle;
            public uint dwWindowStatus;
            public uint cxWindowBorders;
            public uint cyWindowBorders;
            public ushort atomWindowType;
            public ushort wCreatorVersion;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct MOUSEHOOKSTRUCT
        {
            public POINT pt;
            public IntPtr hwnd;
            public uint wHitTestCode;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct CWPSTRUCT
        {
            public IntPtr lParam;
            public IntPtr wParam;
            public int message;
            public IntPtr hWnd;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct CWPRETSTRUCT
        {
            public nint result;
            public IntPtr lParam;
            public IntPtr wParam;
            public int message;
            public IntPtr hWnd;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct MSG
        {
            public IntPtr hwnd;
            public int message;
            public IntPtr wParam;
            public IntPtr lParam;
            public int time;
            public POINT pt;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct TRACKMOUSEEVENT
        {
            public int cbSize;
            public uint dwFlags;
            public IntPtr hwndTrack;
            public int dwHoverTime;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct BLENDFUNCTION
        {
            public byte BlendOp;
            public byte BlendFlags;
            public byte SourceConstantAlpha;
            public byte AlphaFormat;

            public BLENDFUNCTION(byte op, byte flags, byte alpha, byte format)
            {
                BlendOp = op;
                BlendFlags = flags;
                SourceConstantAlpha = alpha;
                AlphaFormat = format;
            }
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        public class LOGFONT
        {
            public int lfHeight;
            public int lfWidth;
            public int lfEscapement;
            public int lfOrientation;
            public int lfWeight;
            public byte lfItalic;
            public byte lfUnderline;
            public byte lfStrikeOut;
            public byte lfCharSet;
            public byte lfOutPrecision;
            public byte lfClipPrecision;
            public byte lfQuality;
            public byte lfPitchAndFamily;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string lfFaceName;
        }

        [ComImport, Guid("00000114-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        public interface IOLEWindow
        {
            void GetWindow(out IntPtr phwnd);
            void ContextSensitiveHelp([MarshalAs(UnmanagedType.Bool)] bool fEnterMode);
        }

        public delegate int WindowProc(IntPtr hwnd, int uMsg, IntPtr wParam, IntPtr lParam);
        public delegate int SubclassProc(IntPtr hwnd, int uMsg, IntPtr wParam, IntPtr lParam, ref bool handled);
        public delegate int HookProc(IntPtr wParam, IntPtr lParam, ref bool handled);
        private delegate IntPtr NativeHookProc(int code, IntPtr wParam, IntPtr lParam);
        internal delegate void TimerProc(IntPtr hWnd, int uMsg, IntPtr nIDEvent, int dwTime);
        private delegate bool EnumWindowsProc(IntPtr hwnd, IntPtr lParam);

        #region user32

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern IntPtr SendMessage(IntPtr hWnd, int Msg, IntPtr wParam, IntPtr lParam);
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern bool PostMessage(IntPtr hWnd, int Msg, IntPtr wParam, IntPtr lParam);
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern IntPtr CallWindowProc(IntPtr lpPrevWndFunc, IntPtr hWnd, int Msg, IntPtr wParam, IntPtr lParam);
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern IntPtr DefWindowProc(IntPtr hWnd, int Msg, IntPtr wParam, IntPtr lParam);
        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        public static extern uint RegisterWindowMessage(string lpString);
        [DllImport("user32.dll")]
        public static extern bool PeekMessageA(out MSG lpMsg, HandleRef hWnd, uint wMsgFilterMin, uint wMsgFilterMax, uint wRemoveMsg);
        [DllImport("user32.dll")]
        public static extern bool PeekMessageW(out MSG lpMsg, HandleRef hWnd, uint wMsgFilterMin, uint wMsgFilterMax, uint wRemoveMsg);
        [DllImport("user32.dll")]
        public static extern IntPtr DispatchMessageA(ref MSG lpmsg);
        [DllImport("user32.dll")]
        public static extern IntPtr DispatchMessageW(ref MSG lpmsg);

        [DllImport("user32.dll")]
        public static extern bool IsWindow(IntPtr hWnd);
        [DllImport("user32.dll")]
        public static extern bool IsWindowVisible(IntPtr hWnd);
        [DllImport("user32.dll")]
        public static extern bool IsWindowUnicode(IntPtr hWnd);
        [DllImport("user32.dll")]
        public static extern IntPtr GetParent(IntPtr hWnd);
        [DllImport("user32.dll")]
        public static extern IntPtr SetParent(IntPtr hWndChild, IntPtr hWndNewParent);
        [DllImport("user32.dll")]
        public static extern IntPtr GetWindow(IntPtr hWnd, int uCmd);
        [DllImport("user32.dll")]
        private static extern IntPtr GetAncestor(IntPtr hwnd, uint gaFlags);
        [DllImport("user32.dll")]
        public static extern IntPtr GetDesktopWindow();
        [DllImport("user32.dll")]
        public static extern IntPtr GetActiveWindow();
        [DllImport("user32.dll")]
        public static extern IntPtr GetForegroundWindow();
        [DllImport("user32.dll")]
        public static extern IntPtr GetFocus();
        [DllImport("user32.dll")]
        public static extern IntPtr SetFocus(IntPtr hWnd);
        [DllImport("user32.dll")]
        public static extern bool EnableWindow(IntPtr hWnd, bool bEnable);
        [DllImport("user32.dll")]
        public static extern bool ShowWindow(IntPtr hWnd, SHOWWINDOW nCmdShow);
        [DllImport("user32.dll")]
        public static extern bool ShowWindowAsync(IntPtr hWnd, int nCmdShow);
        [DllImport("user32.dll")]
        public static extern bool LockWindowUpdate(IntPtr hWndLock);
        [DllImport("user32.dll", EntryPoint = "LockWindowUpdate")]
        public static extern bool APILockWindowUpdate(IntPtr hWndLock);
        [DllImport("user32.dll")]
        private static extern bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int X, int Y, int cx, int cy, int uFlags);
        [DllImport("user32.dll")]
        internal static extern bool RedrawWindow(IntPtr hWnd, IntPtr lprcUpdate, IntPtr hrgnUpdate, int flags);
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        private static extern int GetClassName(IntPtr hWnd, StringBuilder lpClassName, int nMaxCount);
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        private static extern int GetWindowText(IntPtr hWnd, StringBuilder lpString, int nMaxCount);
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        private static extern int GetWindowTextLength(IntPtr hWnd);
        [DllImport("user32.dll")]
        internal static extern IntPtr SetTimer(IntPtr hWnd, IntPtr nIDEvent, uint uElapse, TimerProc lpTimerFunc);
        [DllImport("user32.dll")]
        internal static extern bool KillTimer(IntPtr hWnd, IntPtr uIDEvent);
        [DllImport("user32.dll")]
        private static extern bool EnumChildWindows(IntPtr hWndParent, EnumWindowsProc lpEnumFunc, IntPtr lParam);

        [DllImport("user32.dll", EntryPoint = "GetWindowLongW")]
        private static extern IntPtr GetWindowLongW(IntPtr hWnd, int nIndex);
        [DllImport("user32.dll", EntryPoint = "GetWindowLongA")]
        private static extern IntPtr GetWindowLongA(IntPtr hWnd, int nIndex);
        [DllImport("user32.dll", EntryPoint = "GetWindowLongPtrW")]
        private static extern IntPtr GetWindowLongPtrW(IntPtr hWnd, int nIndex);
        [DllImport("user32.dll", EntryPoint = "GetWindowLongPtrA")]
        private static extern IntPtr GetWindowLongPtrA(IntPtr hWnd, int nIndex);
        [DllImport("user32.dll", EntryPoint = "SetWindowLongW")]
        private static extern IntPtr SetWindowLongW(IntPtr hWnd, int nIndex, IntPtr dwNewLong);
        [DllImport("user32.dll", EntryPoint = "SetWindowLongA")]
        private static extern IntPtr SetWindowLongA(IntPtr hWnd, int nIndex, IntPtr dwNewLong);
        [DllImport("user32.dll", EntryPoint = "SetWindowLongPtrW")]
        private static extern IntPtr SetWindowLongPtrW(IntPtr hWnd, int nIndex, IntPtr dwNewLong);
        [DllImport("user32.dll", EntryPoint = "SetWindowLongPtrA")]
        private static extern IntPtr SetWindowLongPtrA(IntPtr hWnd, int nIndex, IntPtr dwNewLong);

        [DllImport("user32.dll")]
        public static extern bool GetWindowRect(IntPtr hWnd, out RECT lpRect);
        [DllImport("user32.dll")]
        public static extern bool GetClientRect(IntPtr hWnd, out RECT lpRect);
        [DllImport("user32.dll", EntryPoint = "GetWindowInfo")]
        private static extern bool GetWindowInfoApi(IntPtr hwnd, ref WINDOWINFO pwi);
        [DllImport("user32.dll")]
        public static extern bool ClientToScreen(IntPtr hWnd, ref Point lpPoint);
        [DllImport("user32.dll")]
        public static extern bool ScreenToClient(IntPtr hWnd, ref Point lpPoint);
        [DllImport("user32.dll")]
        public static extern bool GetCursorPos(out POINT lpPoint);
        [DllImport("user32.dll")]
        public static extern bool OffsetRect(ref RECT lprc, int dx, int dy);
        [DllImport("user32.dll")]
        public static extern bool InflateRect(ref RECT lprc, int dx, int dy);
        [DllImport("user32.dll")]
        public static extern bool SetRectEmpty(out RECT lprc);
        [DllImport("user32.dll")]
        public static extern bool IsRectEmpty(ref RECT lprc);
        [DllImport("user32.dll")]
        public static extern bool EqualRect(ref RECT lprc1, ref RECT lprc2);
        [DllImport("user32.dll")]
        public static extern bool PtInRect(ref RECT lprc, POINT pt);

        [DllImport("user32.dll")]
        public static extern IntPtr GetDC(IntPtr hWnd);
        [DllImport("user32.dll")]
        public static extern IntPtr GetWindowDC(IntPtr hWnd);
        [DllImport("user32.dll")]
        public static extern int ReleaseDC(IntPtr hWnd, IntPtr hDC);
        [DllImport("user32.dll")]
        public static extern bool UpdateLayeredWindow(IntPtr hwnd, IntPtr hdcDst, ref Point pptDst, ref Size psize, IntPtr hdcSrc, ref Point pptSrc, int crKey, ref BLENDFUNCTION pblend, int dwFlags);
        [DllImport("user32.dll")]
        public static extern bool TrackPopupMenuEx(HandleRef hmenu, int fuFlags, int x, int y, HandleRef hwnd, IntPtr lptpm);
        [DllImport("user32.dll")]
        public static extern bool TrackMouseEvent(ref TRACKMOUSEEVENT lpEventTrack);
        [DllImport("user32.dll")]
        public static extern IntPtr SetCapture(IntPtr hWnd);
        [DllImport("user32.dll")]
        public static extern bool ReleaseCapture();
        [DllImport("user32.dll")]
        public static extern IntPtr SetCursor(IntPtr hCursor);
        [DllImport("user32.dll")]
        public static extern short GetKeyState(int nVirtKey);
        [DllImport("user32.dll")]
        internal static extern int GetSysColor(int nIndex);

        [DllImport("user32.dll")]
        private static extern IntPtr SetWindowsHookEx(int idHook, NativeHookProc lpfn, IntPtr hMod, int dwThreadId);
        [DllImport("user32.dll")]
        private static extern bool UnhookWindowsHookEx(IntPtr hhk);
        [DllImport("user32.dll")]
        private static extern IntPtr CallNextHookEx(IntPtr hhk, int nCode, IntPtr wParam, IntPtr lParam);

        #endregion

        #region gdi32

        [DllImport("gdi32.dll")]
        public static extern bool PatBlt(IntPtr hdc, int nXLeft, int nYLeft, int nWidth, int nHeight, int dwRop);
        [DllImport("gdi32.dll")]
        public static extern bool BitBlt(IntPtr hdc, int nXDest, int nYDest, int nWidth, int nHeight, IntPtr hdcSrc, int nXSrc, int nYSrc, int dwRop);
        [DllImport("gdi32.dll")]
        public static extern IntPtr CreateCompatibleDC(IntPtr hdc);
        [DllImport("gdi32.dll")]
        public static extern IntPtr CreateCompatibleBitmap(IntPtr hdc, int nWidth, int nHeight);
        [DllImport("gdi32.dll")]
        public static extern IntPtr SelectObject(IntPtr hdc, IntPtr hgdiobj);
        [DllImport("gdi32.dll")]
        public static extern bool DeleteObject(IntPtr hObject);
        [DllImport("gdi32.dll")]
        public static extern bool DeleteDC(IntPtr hdc);

        #endregion

        #region kernel32

        [DllImport("kernel32.dll", CharSet = CharSet.Auto)]
        public static extern IntPtr LoadLibrary(string lpFileName);
        [DllImport("kernel32.dll")]
        public static extern bool FreeLibrary(IntPtr hModule);
        [DllImport("kernel32.dll", CharSet = CharSet.Ansi)]
        public static extern IntPtr GetProcAddress(IntPtr hModule, string procName);
        [DllImport("kernel32.dll", CharSet = CharSet.Auto)]
        public static extern IntPtr GetModuleHandle(string lpModuleName);
        [DllImport("kernel32.dll", CharSet = CharSet.Auto, EntryPoint = "GetModuleFileName")]
        private static extern int GetModuleFileNameApi(IntPtr hModule, StringBuilder lpFilename, int nSize);
        [DllImport("kernel32.dll", CharSet = CharSet.Auto, EntryPoint = "GetTempPath")]
        private static extern int GetTempPathApi(int nBufferLength, StringBuilder lpBuffer);
        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, EntryPoint = "GlobalFindAtomW")]
        public static extern ushort FindAtom(string lpString);
        [DllImport("kernel32.dll", EntryPoint = "GlobalDeleteAtom")]
        public static extern ushort DeleteAtom(ushort nAtom);
        [DllImport("kernel32.dll")]
        public static extern uint GetTickCount();
        [DllImport("kernel32.dll")]
        private static extern int GetCurrentThreadId();

        #endregion

        #region ole32

        [DllImport("ole32.dll")]
        public static extern int GetRunningObjectTable(int reserved, out IRunningObjectTable pprot);
        [DllImport("ole32.dll")]
        public static extern int CreateBindCtx(int reserved, out IBindCtx ppbc);
        [DllImport("ole32.dll", CharSet = CharSet.Unicode)]
        public static extern int CreateItemMoniker(string lpszDelim, string lpszItem, out IMoniker ppmk);

        #endregion

        #region helpers

        public static bool x64
        {
            get { return IntPtr.Size == 8; }
        }

        public static string GetClassName(IntPtr hWnd)
        {
            StringBuilder sb = new StringBuilder(256);
            GetClassName(hWnd, sb, sb.Capacity);
            return sb.ToString();
        }

        public static string GetWindowText(IntPtr hWnd)
        {
            StringBuilder sb = new StringBuilder(GetWindowTextLength(hWnd) + 1);
            GetWindowText(hWnd, sb, sb.Capacity);
            return sb.ToString();
        }

        public static string GetModuleFileName(IntPtr hModule)
        {
            StringBuilder sb = new StringBuilder(1024);
            GetModuleFileNameApi(hModule, sb, sb.Capacity);
            return sb.ToString();
        }

        public static string GetTempPath()
        {
            StringBuilder sb = new StringBuilder(1024);
            GetTempPathApi(sb.Capacity, sb);
            return sb.ToString();
        }

        public static bool GetWindowInfo(IntPtr hwnd, out WINDOWINFO info)
        {
            info = new WINDOWINFO();
            info.cbSize = (uint)Marshal.SizeOf(typeof(WINDOWINFO));
            return GetWindowInfoApi(hwnd, ref info);
        }

        public static IntPtr GetWindowLongCheckUnicode(IntPtr hWnd, int nIndex)
        {
            bool unicode = IsWindowUnicode(hWnd);
            if (x64)
                return unicode ? GetWindowLongPtrW(hWnd, nIndex) : GetWindowLongPtrA(hWnd, nIndex);
            return unicode ? GetWindowLongW(hWnd, nIndex) : GetWindowLongA(hWnd, nIndex);
        }

        public static IntPtr SetWindowLongCheckUnicode(IntPtr hWnd, int nIndex, IntPtr dwNewLong)
        {
            bool unicode = IsWindowUnicode(hWnd);
            if (x64)
                return unicode ? SetWindowLongPtrW(hWnd, nIndex, dwNewLong) : SetWindowLongPtrA(hWnd, nIndex, dwNewLong);
            return unicode ? SetWindowLongW(hWnd, nIndex, dwNewLong) : SetWindowLongA(hWnd, nIndex, dwNewLong);
        }

        // The delegate must be kept alive by the caller for as long as the window uses it.
        public static IntPtr SetWindowProcCheckUnicode(IntPtr hWnd, int nIndex, WindowProc proc)
        {
            return SetWindowLongCheckUnicode(hWnd, nIndex, Marshal.GetFunctionPointerForDelegate(proc));
        }

        // The window procedures on the way may change the style while the window moves; the style
        // from before is written back, apart from the visible bit that the flags may switch.
        public static bool SetWindowPosAndRestoreStyle(IntPtr hWnd, IntPtr hWndInsertAfter, int x, int y, int cx, int cy, int flags)
        {
            long before = (long)GetWindowLongCheckUnicode(hWnd, GWL_STYLE);
            bool result = SetWindowPos(hWnd, hWndInsertAfter, x, y, cx, cy, flags);
            long after = (long)GetWindowLongCheckUnicode(hWnd, GWL_STYLE);
            long restored = (before & ~(long)WS_VISIBLE) | (after & WS_VISIBLE);
            if (restored != after)
                SetWindowLongCheckUnicode(hWnd, GWL_STYLE, new IntPtr(restored));
            return result;
        }

        // While a parent is under WM_SETREDRAW(FALSE) its visible bit is cleared, so for the window
        // recorded as being redrawn only its own visible style bit counts.
        public static bool IsWindowVisibleSetRedraw(IntPtr hWnd, IntPtr setRedrawWindow)
        {
            if (hWnd != IntPtr.Zero && hWnd == setRedrawWindow)
                return IsWindow(hWnd) && ((long)GetWindowLongCheckUnicode(hWnd, GWL_STYLE) & WS_VISIBLE) != 0;
            return IsWindowVisible(hWnd);
        }

        public static bool ExistsChildWindow(IntPtr hWnd)
        {
            return GetWindow(hWnd, GW_CHILD) != IntPtr.Zero;
        }

        public static IntPtr GetAppHandle(IntPtr hWnd)
        {
            return GetAncestor(hWnd, GA_ROOT);
        }

        public static IntPtr GetMainHandle(IntPtr hWnd)
        {
            IntPtr parent = GetParent(hWnd);
            while (parent != IntPtr.Zero)
            {
                hWnd = parent;
                parent = GetParent(hWnd);
            }
            return hWnd;
        }

        public static IntPtr GetOLEWindow(object obj)
        {
            IntPtr hwnd = IntPtr.Zero;
            IOLEWindow window = obj as IOLEWindow;
            if (window != null)
                window.GetWindow(out hwnd);
            return hwnd;
        }

        public static IntPtr GetExplorerWindowHandle(object explorerObj)
        {
            return GetOLEWindow(explorerObj);
        }

        public static void Invalidate(IntPtr hWnd)
        {
            RedrawWindow(hWnd, IntPtr.Zero, IntPtr.Zero, RDW_INVALIDATE | RDW_ERASE | RDW_FRAME | RDW_ALLCHILDREN);
        }

        // Grows the window by one pixel and puts it back, which makes it lay out its panes again.
        public static void RefreshWindowThroughDistortion(IntPtr hWnd)
        {
            RECT r;
            GetWindowRect(hWnd, out r);
            int flags = SWP_NOMOVE | SWP_NOZORDER | SWP_NOACTIVATE;
            SetWindowPos(hWnd, IntPtr.Zero, 0, 0, r.Right - r.Left + 1, r.Bottom - r.Top, flags);
            SetWindowPos(hWnd, IntPtr.Zero, 0, 0, r.Right - r.Left, r.Bottom - r.Top, flags);
        }

        // Adds WS_CLIPCHILDREN and removes WS_CLIPSIBLINGS; returns the styles before the change.
        public static WindowStyles SetClipStyles(IntPtr hWnd)
        {
            WindowStyles old = (WindowStyles)(uint)(long)GetWindowLongCheckUnicode(hWnd, GWL_STYLE);
            SetClipStyles(hWnd, (old | WindowStyles.WS_CLIPCHILDREN) & ~WindowStyles.WS_CLIPSIBLINGS);
            return old;
        }

        public static void SetClipStyles(IntPtr hWnd, WindowStyles styles)
        {
            SetWindowLongCheckUnicode(hWnd, GWL_STYLE, new IntPtr(unchecked((int)styles)));
        }

        public static bool IncludesFlag(int flags, int flag)
        {
            return (flags & flag) == flag;
        }

        public static void RectToWindowPos(RECT r, ref WINDOWPOS pos)
        {
            pos.x = r.Left;
            pos.y = r.Top;
            pos.cx = r.Right - r.Left;
            pos.cy = r.Bottom - r.Top;
        }

        public static void RectToWindowPos(Rectangle r, ref WINDOWPOS pos)
        {
            pos.x = r.X;
            pos.y = r.Y;
            pos.cx = r.Width;
            pos.cy = r.Height;
        }

        public static void WindowPosToRect(WINDOWPOS pos, ref RECT r)
        {
            r.Left = pos.x;
            r.Top = pos.y;
            r.Right = pos.x + pos.cx;
            r.Bottom = pos.y + pos.cy;
        }

        // The window's rectangle relative to the client area of host.
        public static RECT GetClientPos(IntPtr host, IntPtr hWnd)
        {
            RECT r;
            WINDOWINFO info;
            GetWindowRect(hWnd, out r);
            GetWindowInfo(host, out info);
            OffsetRect(ref r, -info.rcClient.Left, -info.rcClient.Top);
            return r;
        }

        public static POINT GetApiPoint(int x, int y)
        {
            POINT p = new POINT();
            p.X = x;
            p.Y = y;
            return p;
        }

        public static POINT GetApiPoint(Point pt)
        {
            return GetApiPoint(pt.X, pt.Y);
        }

        public static Point GetNetPoint(POINT p)
        {
            return new Point(p.X, p.Y);
        }

        public static Rectangle GetNetRect(RECT r)
        {
            return Rectangle.FromLTRB(r.Left, r.Top, r.Right, r.Bottom);
        }

        public static Size TextExtent(string text, Graphics graphics, Font font, out Size size)
        {
            size = TextRenderer.MeasureText(graphics, text, font, Size.Empty, TextFormatFlags.NoPadding | TextFormatFlags.SingleLine);
            return size;
        }

        public static LOGFONT GetSystemFont(NCFont kind, LogFontStyles weight)
        {
            LOGFONT lf = new LOGFONT();
            SystemFonts.MenuFont.ToLogFont(lf);
            lf.lfWeight = (int)weight;
            return lf;
        }

        #endregion

        #region nested classes

        // What Mutexes.GetOutlookEventInstance hands to a using block (it hands none).
        internal class MutexBlock : IDisposable
        {
            public void Dispose()
            {
            }
        }

        // Collects the descendants of a window (all windows when parent is zero) that match a
        // class name, a caption and a control id; an empty string or a zero id matches any.
        internal class FindWindowUtil
        {
            private List<IntPtr> handles = new List<IntPtr>();
            private int controlId;
            private string className;
            private string caption;

            public FindWindowUtil(IntPtr parent, int controlId, string className, string caption)
            {
                this.controlId = controlId;
                this.className = className;
                this.caption = caption;
                EnumChildWindows(parent == IntPtr.Zero ? GetDesktopWindow() : parent, Check, IntPtr.Zero);
            }

            private bool Check(IntPtr hwnd, IntPtr lParam)
            {
                if ((string.IsNullOrEmpty(className) || GetClassName(hwnd) == className) &&
                    (string.IsNullOrEmpty(caption) || GetWindowText(hwnd) == caption) &&
                    (controlId == 0 || (int)GetWindowLongCheckUnicode(hwnd, (int)WindowLongFlags.ID) == controlId))
                {
                    handles.Add(hwnd);
                }
                return true;
            }

            public List<IntPtr> Handles
            {
                get { return handles; }
            }
        }

        // Replaces the window procedure of Handle; OnCallWndProc sees each message first and the
        // message goes on to the old procedure unless a handler sets handled.
        internal class CustomSubclass
        {
            protected IntPtr handle = IntPtr.Zero;
            private IntPtr oldProc = IntPtr.Zero;
            private WindowProc newProc;

            public event SubclassProc OnCallWndProc;

            public CustomSubclass()
            {
                newProc = new WindowProc(WndProc);
            }

            public virtual IntPtr Handle
            {
                get { return handle; }
                set
                {
                    SetProc(value);
                    handle = value;
                }
            }

            protected void SetProc(IntPtr value)
            {
                if (handle != IntPtr.Zero && oldProc != IntPtr.Zero && IsWindow(handle))
                    SetWindowLongCheckUnicode(handle, GWL_WNDPROC, oldProc);
                oldProc = IntPtr.Zero;
                if (value != IntPtr.Zero)
                    oldProc = SetWindowProcCheckUnicode(value, GWL_WNDPROC, newProc);
            }

            public IntPtr DefaultWndProc(IntPtr hwnd, int uMsg, IntPtr wParam, IntPtr lParam)
            {
                if (oldProc == IntPtr.Zero)
                    return DefWindowProc(hwnd, uMsg, wParam, lParam);
                return CallWindowProc(oldProc, hwnd, uMsg, wParam, lParam);
            }

            private int WndProc(IntPtr hwnd, int uMsg, IntPtr wParam, IntPtr lParam)
            {
                bool handled = false;
                int result = 0;
                SubclassProc e = OnCallWndProc;
                if (e != null)
                    result = e(hwnd, uMsg, wParam, lParam, ref handled);
                if (!handled)
                    result = (int)DefaultWndProc(hwnd, uMsg, wParam, lParam);
                return result;
            }
        }

        // A hook of the given type on the current thread; OnCallHook gets wParam and lParam of
        // every call with a non-negative code.
        internal class CustomHook : IDisposable
        {
            private IntPtr hook;
            private NativeHookProc proc;

            public event HookProc OnCallHook;

            public CustomHook(HookType type)
            {
                proc = new NativeHookProc(CallHook);
                hook = SetWindowsHookEx((int)type, proc, IntPtr.Zero, GetCurrentThreadId());
            }

            private IntPtr CallHook(int code, IntPtr wParam, IntPtr lParam)
            {
                if (code >= 0)
                {
                    HookProc e = OnCallHook;
                    bool handled = false;
                    if (e != null)
                    {
                        int result = e(wParam, lParam, ref handled);
                        if (handled)
                            return (IntPtr)result;
                    }
                }
                return CallNextHookEx(hook, code, wParam, lParam);
            }

            public void Dispose()
            {
                if (hook != IntPtr.Zero)
                {
                    UnhookWindowsHookEx(hook);
                    hook = IntPtr.Zero;
                }
            }
        }

        #endregion
    }
}
