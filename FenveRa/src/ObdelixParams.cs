using System;
using System.Runtime.InteropServices;

using FenveRa.Extensions;

namespace FenveRa
{
    // What a region needs to know about the window it is placed in. Globals.NewAppWindowProperty
    // sets the "not set" values.
    public struct AppWindowProperty
    {
        public IntPtr WindowHandle;
        public IntPtr EmulateWindowHandle;
        public IntPtr ReceiverHandle;
        public IntPtr HostHandle;
        public int Offset;
        public int Layout;
        public int ItemType;
        public int ContainerType;
        public int HostVersion;
        public int Splitter;
        public string Caption;
        public bool CloseButton;
        public bool SplitterButton;
        public bool AlwaysShowHeader;
        public OBDELIXInternalRegionBorderStyle RegionBorder;
    }

    // Passed by pointer to AddCTP and UpdateCTP.
    [StructLayout(LayoutKind.Sequential)]
    public struct ADXCTPParams
    {
        public int pType;
        public int splitter;
        public ObdelixDockPosition position;
        public int size;
        public int hostVersion;
        public bool visible;
        public short themeIndex;
        public int splitterSize;
    }

    // A caller's task-pane settings, copied into ADXCTPParams by ShowCTP and UpdateCTP.
    public struct OBDELIXOlCTPParams
    {
        public int pType;
        public int splitter;
        public ObdelixDockPosition position;
        public int size;
        public short themeIndex;
        public int splitterSize;
    }

    // Sent by a task pane with msgCTPVisibleChanged.
    [StructLayout(LayoutKind.Sequential)]
    public struct ADXCTPVisibleParams
    {
        public int position;
        public int appHandle;
        public bool visible;
    }

    // One form in a region container, as the forms send it with msgAddForm, msgDeleteForm and
    // msgUpdateFormParam, and as arrays of it are read by ObdelixMarshal. With msgSetContainer it
    // also carries the container's position and its form list (Count entries at List).
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    internal struct ObdelixFormParam
    {
        public IntPtr FormHandle;
        public IntPtr AppHandle;
        public int ItemType;
        public OBDELIXWindowLayout Layout;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
        public string Caption;
        public WindowsAPI.WINDOWPOS MainPos;
        public int Count;
        public IntPtr List;
    }

    // Size and state of a region, exchanged with msgGetRegionParam and msgSetRegionParam.
    [StructLayout(LayoutKind.Sequential)]
    public struct ObdelixRegionParam
    {
        public int Size;
        public ObdelixInternalRegionState State;
    }

    // Exchanged with msgGetDragLaoyoutParams: the form may fill in size and enable the target.
    [StructLayout(LayoutKind.Sequential)]
    public struct ObdelixDragLayoutParams
    {
        [MarshalAs(UnmanagedType.Bool)]
        public bool Disabled;
        public ObdelixItemType ItemType;
        public OBDELIXWindowLayout Layout;
        public int LayoutSize;
        public IntPtr AppHandle;
    }

    // A request to blink a form's gallery item, sent with msgObdelixCommand 166.
    [StructLayout(LayoutKind.Sequential)]
    public struct ObdelixBlinkingParam
    {
        public IntPtr FormHandle;
        public OBDELIXWindowLayout Layout;
        public uint Interval;
        public uint Period;
    }

    // Sent to the receiver window with msgObdelixCommand 88 when an audited window shows or hides.
    [StructLayout(LayoutKind.Sequential)]
    public struct OBDELIXAuditWindowParam
    {
        public ObdelixItemType itemType;
        public IntPtr Handle;
        public IntPtr HostHandle;
        public bool Visible;
    }
}
