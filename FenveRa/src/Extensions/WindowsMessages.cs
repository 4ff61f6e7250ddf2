using System;

namespace FenveRa.Extensions
{
    internal enum WindowsMessages
    {
        WM_DESTROY = 0x0002,
        WM_ACTIVATE = 0x0006,
        WM_SETFOCUS = 0x0007,
        WM_KILLFOCUS = 0x0008,
        WM_SETREDRAW = 0x000B,
        WM_CLOSE = 0x0010,
        WM_SHOWWINDOW = 0x0018,
        WM_MOUSEACTIVATE = 0x0021,
        WM_WINDOWPOSCHANGING = 0x0046,
        WM_WINDOWPOSCHANGED = 0x0047,
        WM_NCDESTROY = 0x0082,
        WM_SYSCOMMAND = 0x0112,
        WM_ENTERIDLE = 0x0121,
        WM_LBUTTONDOWN = 0x0201,
        WM_RBUTTONDOWN = 0x0204,
        WM_MBUTTONDOWN = 0x0207,
        WM_PARENTNOTIFY = 0x0210,
        WM_CAPTURECHANGED = 0x0215,
        WM_EXITSIZEMOVE = 0x0232
    }

    internal enum WM
    {
        SETREDRAW = 0x000B,
        SHOWWINDOW = 0x0018,
        WINDOWPOSCHANGED = 0x0047
    }

    internal enum Messages
    {
        WM_MOUSEMOVE = 0x0200
    }

    internal static class message
    {
        public const int WM_SHOWWINDOW = 0x0018;
        public const int WM_WINDOWPOSCHANGED = 0x0047;
    }

    internal enum WindowLongFlags
    {
        GWL_WNDPROC = -4,
        GWL_STYLE = -16
    }

    [Flags]
    internal enum WindowStyles : uint
    {
        WS_VISIBLE = 0x10000000
    }

    [Flags]
    internal enum WindowPlacementFlags
    {
        SWP_FRAMECHANGED = 0x0020,
        SWP_SHOWWINDOW = 0x0040,
        SWP_HIDEWINDOW = 0x0080
    }

    // Replies of a subclassed window: Changed (77) tells the sender the message was taken,
    // Obdelix answers msgGetTypeSublass for a window subclassed by this library.
    internal enum SubclassResult
    {
        Changed = 77,
        Obdelix = 78
    }
}
