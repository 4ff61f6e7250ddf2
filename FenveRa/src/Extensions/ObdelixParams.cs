using System;
using System.Runtime.InteropServices;

namespace FenveRa.Extensions
{
    // The parameter block of the register/unregister main-loop handler commands.
    [StructLayout(LayoutKind.Sequential)]
    public struct OBDELIXPeekMessageHandlerParam
    {
        public int hostType;
        public int hostVersion;
    }

    // A pane controller's neighbours and areas, handed over when the controller is replaced.
    [StructLayout(LayoutKind.Sequential)]
    internal struct AppWindowControllerParam
    {
        public IntPtr PrevHandle;
        public IntPtr NextHandle;
        public WindowsAPI.RECT FullClientAreaRect;
        public WindowsAPI.RECT PreviewAreaRect;
    }

    // One drag target of a form, an element of the list msgSetDragItems hands over.
    [StructLayout(LayoutKind.Sequential)]
    public struct ObdelixDragItemParams
    {
        public DragWindowLayouts DragLayout;
        public ObdelixItemType ItemType;
        public IntPtr ItemHandle;
    }

    // Sent with msgDragOverMinimized; the receiver may set Effect and Expand.
    [StructLayout(LayoutKind.Sequential)]
    internal struct ObdelixDragOverMinimizedParams
    {
        public IntPtr DataObject;
        public int KeyState;
        public WindowsAPI.POINT pt;
        public int Effect;
        [MarshalAs(UnmanagedType.Bool)]
        public bool Expand;
    }
}
