using System;
using System.Runtime.InteropServices;
using FenveRa.Extensions;

namespace FenveRa
{
    [ComImport]
    [Guid("00000122-0000-0000-C000-000000000046")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IOleDropTarget
    {
        [PreserveSig]
        int OleDragEnter([In, MarshalAs(UnmanagedType.Interface)] object pDataObj, [In, MarshalAs(UnmanagedType.U4)] int grfKeyState, [In, MarshalAs(UnmanagedType.U8)] long pt, [In, Out] ref int pdwEffect);
        [PreserveSig]
        int OleDragOver([In, MarshalAs(UnmanagedType.U4)] int grfKeyState, [In, MarshalAs(UnmanagedType.U8)] long pt, [In, Out] ref int pdwEffect);
        [PreserveSig]
        int OleDragLeave();
        [PreserveSig]
        int OleDrop([In, MarshalAs(UnmanagedType.Interface)] object pDataObj, [In, MarshalAs(UnmanagedType.U4)] int grfKeyState, [In, MarshalAs(UnmanagedType.U8)] long pt, [In, Out] ref int pdwEffect);
    }

    /// <summary>
    /// Registers a container pane as an OLE drop target, so items dragged over a minimized region
    /// reach the pane; Dispose revokes the registration.
    /// </summary>
    internal class DropTarget : IOleDropTarget, IDisposable
    {
        [DllImport("ole32.dll")]
        private static extern int RegisterDragDrop(IntPtr hwnd, IOleDropTarget target);

        [DllImport("ole32.dll")]
        private static extern int RevokeDragDrop(IntPtr hwnd);

        private ObdelixContainerPane pane;
        private IntPtr handle;

        internal DropTarget(ObdelixContainerPane pane)
        {
            this.pane = pane;
            handle = pane.ObdelixHandle;
            RevokeDragDrop(handle);
            RegisterDragDrop(handle, this);
        }

        public int OleDragEnter(object pDataObj, int grfKeyState, long pt, ref int pdwEffect)
        {
            return pane.OleDragEnter(pDataObj, grfKeyState, pt, ref pdwEffect);
        }

        public int OleDragOver(int grfKeyState, long pt, ref int pdwEffect)
        {
            return pane.OleDragOver(grfKeyState, pt, ref pdwEffect);
        }

        public int OleDragLeave()
        {
            return pane.OleDragLeave();
        }

        public int OleDrop(object pDataObj, int grfKeyState, long pt, ref int pdwEffect)
        {
            return pane.OleDrop(pDataObj, grfKeyState, pt, ref pdwEffect);
        }

        public void Dispose()
        {
            RevokeDragDrop(handle);
            pane = null;
        }
    }
}
