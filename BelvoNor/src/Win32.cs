using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;

namespace BelvoNor
{
    /// <summary>
    /// The user32 calls the pane code makes.
    /// </summary>
    internal static class Win32
    {
        [StructLayout(LayoutKind.Sequential)]
        public struct RECT
        {
            public int left;
            public int top;
            public int right;
            public int bottom;

            public int Width { get { return right - left; } }
            public int Height { get { return bottom - top; } }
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
            public uint flags;
        }

        public enum WindowsMessages
        {
            WINDOWPOSCHANGING = 0x0046
        }

        public const uint SWP_NOSIZE = 0x0001;
        public const uint SWP_NOMOVE = 0x0002;

        [DllImport("user32.dll")]
        public static extern IntPtr GetParent(IntPtr hWnd);

        private delegate bool EnumWindowsProc(IntPtr hWnd, IntPtr lParam);

        [DllImport("user32.dll")]
        private static extern bool EnumChildWindows(IntPtr hWndParent, EnumWindowsProc lpEnumFunc, IntPtr lParam);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern int GetClassName(IntPtr hWnd, StringBuilder lpClassName, int nMaxCount);

        [DllImport("user32.dll")]
        public static extern bool GetClientRect(IntPtr hWnd, out RECT lpRect);

        [DllImport("user32.dll")]
        public static extern bool MoveWindow(IntPtr hWnd, int X, int Y, int nWidth, int nHeight, bool bRepaint);

        [DllImport("user32.dll")]
        public static extern int GetWindowLong(IntPtr hWnd, int nIndex);

        public static List<IntPtr> EnumChildWindows(IntPtr parent)
        {
            var children = new List<IntPtr>();
            EnumChildWindows(parent, (hWnd, lParam) => { children.Add(hWnd); return true; }, IntPtr.Zero);
            return children;
        }

        public static bool GetWindowClass(IntPtr hWnd, out string className)
        {
            var sb = new StringBuilder(256);
            int length = GetClassName(hWnd, sb, sb.Capacity);
            className = length > 0 ? sb.ToString() : null;
            return length > 0;
        }
    }
}
