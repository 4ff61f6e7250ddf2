using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace FenveRa.Extensions
{
    /// <summary>
    /// Names shared with the host and helpers to find, measure and repaint host windows.
    /// </summary>
    internal static class Utils
    {
        public const string OBDELIXOlReceiverWindowCaption = Globals.OBDELIXOlReceiverWindowCaption;
        public const string OBDELIXXlReceiverWindowCaption = Globals.OBDELIXXlReceiverWindowCaption;
        public const string OBDELIXOeReceiverWindowCaption = "OBDELIXOeReceiverWindowCaption";
        public const string ObdelixWMIEmulateWindowCaption = "ObdelixWMIEmulateWindowCaption";
        public const string ServiceCTPCaption = "ADXXServicePane";
        public const string ServiceCTPProgID = "ADXXServicePane.ProgID";
        public const string ServiceCTPPath = @"Software\Classes\CLSID";
        public const string ObdelixResourceLib = "ObdelixIntResource.dll";
        public const string StartIntResourceNETAtomName = "OBDELIXStartIntResourceNET";

        private static WindowsAPI.TimerProc unlockTimerProc = new WindowsAPI.TimerProc(UnlockWindowTimer);

        public static string GetResourcePath()
        {
            return "FenveRa.Resources";
        }

        public static IntPtr GetAppWindowHandle(int hostVersion, ObdelixItemType itemType, IntPtr hostHandle)
        {
            return FindWindowFactory.Find(itemType, hostHandle, FindWindowCondition.Default);
        }

        // Sends (or posts) the message to every window below parent with the caption and class
        // (an empty string matches any), except the window except.
        public static void SendMessageFindWindows(IntPtr parent, IntPtr except, string windowName, string className,
            int msg, IntPtr wParam, IntPtr lParam, bool post)
        {
            WindowsAPI.FindWindowUtil f = new WindowsAPI.FindWindowUtil(parent, 0, className, windowName);
            foreach (IntPtr h in f.Handles)
            {
                if (h == except)
                    continue;
                if (post)
                    WindowsAPI.PostMessage(h, msg, wParam, lParam);
                else
                    WindowsAPI.SendMessage(h, msg, wParam, lParam);
            }
        }

        public static IntPtr FindChildWindow(IntPtr parent, string windowName, string windowClass, string excludeChildWindowClass, bool detail)
        {
            return FindChildWindowV(parent, windowName, windowClass, excludeChildWindowClass, detail, false);
        }

        // The first child matching name and class (empty matches any) that has no child of
        // excludeChildWindowClass and, with visible, is visible. With detail the subtrees of the
        // children are searched when no direct child matches.
        public static IntPtr FindChildWindowV(IntPtr parent, string windowName, string windowClass, string excludeChildWindowClass, bool detail, bool visible)
        {
            for (IntPtr h = WindowsAPI.GetWindow(parent, WindowsAPI.GW_CHILD); h != IntPtr.Zero; h = WindowsAPI.GetWindow(h, WindowsAPI.GW_HWNDNEXT))
            {
                if ((string.IsNullOrEmpty(windowClass) || WindowsAPI.GetClassName(h) == windowClass) &&
                    (string.IsNullOrEmpty(windowName) || WindowsAPI.GetWindowText(h) == windowName) &&
                    (!visible || WindowsAPI.IsWindowVisible(h)) &&
                    (string.IsNullOrEmpty(excludeChildWindowClass) || FindChildWindowV(h, string.Empty, excludeChildWindowClass, string.Empty, false, false) == IntPtr.Zero))
                    return h;
            }
            if (detail)
            {
                for (IntPtr h = WindowsAPI.GetWindow(parent, WindowsAPI.GW_CHILD); h != IntPtr.Zero; h = WindowsAPI.GetWindow(h, WindowsAPI.GW_HWNDNEXT))
                {
                    IntPtr found = FindChildWindowV(h, windowName, windowClass, excludeChildWindowClass, true, visible);
                    if (found != IntPtr.Zero)
                        return found;
                }
            }
            return IntPtr.Zero;
        }

        // The first window at any depth below parent matching name and class.
        public static IntPtr FindAnyChildWindow(IntPtr parent, string windowName, string windowClass, bool visible)
        {
            return FindChildWindowV(parent, windowName, windowClass, string.Empty, true, visible);
        }

        public static IntPtr GetInternetExplorerServerWindow(int hostVersion, IntPtr hostHandle)
        {
            return FindAnyChildWindow(hostHandle, string.Empty, "Internet Explorer_Server", false);
        }

        // The emulate window of an add-in below the inspector that holds control, found by caption
        // and class and asked for its control.
        public static IntPtr FindEmulateWindow(IntPtr inspectorHandle, string windowName, string windowClass, IntPtr control)
        {
            WindowsAPI.FindWindowUtil f = new WindowsAPI.FindWindowUtil(inspectorHandle, 0, windowClass, windowName);
            foreach (IntPtr h in f.Handles)
            {
                if (SubclassMessages.msgWMIGetControl.SendMessage(h, IntPtr.Zero, IntPtr.Zero) == control)
                    return h;
            }
            return IntPtr.Zero;
        }

        // Follows a path of class names or captions separated by '\' from parent, whose own class
        // or caption may start the path; with detail a step may be matched at any depth.
        public static IntPtr FindWindowFromPath(IntPtr parent, string path, ref string foundClassName, bool detail)
        {
            string[] steps = path.Split(new char[] { '\\' }, StringSplitOptions.RemoveEmptyEntries);
            IntPtr current = parent;
            for (int i = 0; i < steps.Length && current != IntPtr.Zero; i++)
            {
                if (i == 0 && (WindowsAPI.GetClassName(parent) == steps[0] || WindowsAPI.GetWindowText(parent) == steps[0]))
                    continue;
                IntPtr found = FindChildWindowV(current, string.Empty, steps[i], string.Empty, detail, false);
                if (found == IntPtr.Zero)
                    found = FindChildWindowV(current, steps[i], string.Empty, string.Empty, detail, false);
                current = found;
            }
            if (current != IntPtr.Zero && current != parent)
                foundClassName = WindowsAPI.GetClassName(current);
            return current == parent ? IntPtr.Zero : current;
        }

        // The class names from root (or the top-level ancestor when root is zero) down to the
        // window, joined with '\'.
        public static string GetWindowPath(IntPtr root, IntPtr hWnd)
        {
            string path = WindowsAPI.GetClassName(hWnd);
            IntPtr h = hWnd;
            while (h != root)
            {
                h = WindowsAPI.GetParent(h);
                if (h == IntPtr.Zero)
                    break;
                path = WindowsAPI.GetClassName(h) + "\\" + path;
            }
            return path;
        }

        public static string GetWindowClassName(IntPtr hWnd)
        {
            return WindowsAPI.GetClassName(hWnd);
        }

        // True when the window or one of its parents is a form of this library in this process.
        public static bool IsObdelixFormHandle(IntPtr hWnd, ref IntPtr obdelixHandle)
        {
            for (IntPtr h = hWnd; h != IntPtr.Zero; h = WindowsAPI.GetParent(h))
            {
                if (Control.FromHandle(h) is OBDELIXForm)
                {
                    obdelixHandle = h;
                    return true;
                }
            }
            return false;
        }

        // The position of the app window as kept by the subclass on top of its chain.
        public static bool GetRefreshPos(IntPtr hWnd, ref WindowsAPI.WINDOWPOS pos)
        {
            IntPtr ptr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(WindowsAPI.WINDOWPOS)));
            try
            {
                Marshal.StructureToPtr(pos, ptr, false);
                if ((int)SubclassMessages.msgGetAppWindowPos.SendMessage(hWnd, IntPtr.Zero, ptr) != (int)SubclassResult.Changed)
                    return false;
                pos = (WindowsAPI.WINDOWPOS)Marshal.PtrToStructure(ptr, typeof(WindowsAPI.WINDOWPOS));
                return true;
            }
            finally
            {
                Marshal.FreeHGlobal(ptr);
            }
        }

        // The size of the region form of the layout on the window, or -1 when there is none.
        public static int GetSize(IntPtr hWnd, OBDELIXWindowLayout layout)
        {
            IntPtr ptr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(ObdelixRegionParam)));
            try
            {
                if ((int)SubclassMessages.msgGetRegionSize.SendMessage(hWnd, ptr, (IntPtr)(int)layout) != (int)SubclassResult.Changed)
                    return -1;
                return ((ObdelixRegionParam)Marshal.PtrToStructure(ptr, typeof(ObdelixRegionParam))).Size;
            }
            finally
            {
                Marshal.FreeHGlobal(ptr);
            }
        }

        // Locks the window's painting and unlocks it after interval milliseconds, by a timer of the
        // receiver window's thread.
        public static void LockWindowTemporary(IntPtr hWnd, IntPtr receiver, uint interval = 100u)
        {
            if (WindowsAPI.LockWindowUpdate(hWnd))
                WindowsAPI.SetTimer(receiver, (IntPtr)0x0BDE, interval, unlockTimerProc);
        }

        private static void UnlockWindowTimer(IntPtr hWnd, int uMsg, IntPtr nIDEvent, int dwTime)
        {
            WindowsAPI.KillTimer(hWnd, nIDEvent);
            WindowsAPI.LockWindowUpdate(IntPtr.Zero);
        }

        public static void PaintAll(IntPtr hWnd)
        {
            WindowsAPI.RedrawWindow(hWnd, IntPtr.Zero, IntPtr.Zero, WindowsAPI.RDW_INVALIDATE | WindowsAPI.RDW_ERASE |
                WindowsAPI.RDW_FRAME | WindowsAPI.RDW_ALLCHILDREN | WindowsAPI.RDW_UPDATENOW);
        }

        public static void SetRect(ref Rectangle rect, int left, int top, int right, int bottom)
        {
            rect = Rectangle.FromLTRB(left, top, right, bottom);
        }

        public static Color GetSystemColor(WindowsAPI.SysColor color)
        {
            return ColorTranslator.FromWin32(WindowsAPI.GetSysColor((int)color));
        }

        // Each channel reduced by percent.
        public static Color DarkerColor(Color color, int percent)
        {
            int k = Math.Max(0, Math.Min(100, 100 - percent));
            return Color.FromArgb(color.A, color.R * k / 100, color.G * k / 100, color.B * k / 100);
        }

        public static string DockPositionToString(ObdelixDockPosition position)
        {
            switch (position)
            {
                case ObdelixDockPosition.dockLeft: return "Left";
                case ObdelixDockPosition.dockTop: return "Top";
                case ObdelixDockPosition.dockRight: return "Right";
                case ObdelixDockPosition.dockBottom: return "Bottom";
            }
            return string.Empty;
        }

        public static string WindowLayoutToString(OBDELIXWindowLayout layout)
        {
            switch (layout)
            {
                case OBDELIXWindowLayout.DockLeft: return "Left";
                case OBDELIXWindowLayout.DockTop: return "Top";
                case OBDELIXWindowLayout.DockRight: return "Right";
                case OBDELIXWindowLayout.DockBottom: return "Bottom";
            }
            return layout.ToString();
        }
    }
}
