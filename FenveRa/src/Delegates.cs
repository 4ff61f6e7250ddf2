using System;
using System.Runtime.InteropServices;

using FenveRa.Extensions;

namespace FenveRa
{
    public delegate void VisibleChangeWindow_EventHandler(IntPtr HostHandle, int ItemType);

    public delegate void HideReadingPaneWindow_EventHandler(IntPtr HostHandle, int ItemType);

    public delegate void Window_EventHandler(IntPtr WindowHandle, int Param);

    public delegate void RemoveControlledResizeWindow_EventHandler(IntPtr HostHandle, IntPtr EmulateWindowHandle);

    public delegate void DeleteEmulateWindow_EventHandler(IntPtr HostHandle, IntPtr EmulateWindowHandle);

    public delegate void MoveReadingPaneWindow_EventHandler(IntPtr HostHandle, int ItemType, OBDELIXOlReadingPaneLayout ReadingPaneLayout);

    public delegate int AppWindowMessageHandler(int uMsg, IntPtr wParam, IntPtr lParam);

    public delegate void ObdelixXLCellEventHandler();

    // The exports of the native region library (see OBDELIXIntResource).
    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    internal delegate void IntUpdateOLExplorerParamProc(IntPtr ARegionHandle, WindowsAPI.WINDOWPOS ARegionPos);

    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    internal delegate int IntAddCTPProc([MarshalAs(UnmanagedType.IDispatch)] object CTPFactory, [MarshalAs(UnmanagedType.IDispatch)] object CTPParentWindow, IntPtr pCTPParam);

    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    internal delegate int IntDeleteCTPProc(int position, [MarshalAs(UnmanagedType.IDispatch)] object CTPParentWindow);

    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    internal delegate int IntUpdateCTPProc([MarshalAs(UnmanagedType.IDispatch)] object CTPParentWindow, IntPtr pCTPParam);

    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    internal delegate int IntAdvancedCommandProc(uint cfunc, IntPtr pcParam);
}
