using System;
using System.Runtime.InteropServices;

namespace FenveRa.Extensions
{
    // The host's task-pane factory, handed to the add-in by the host.
    [ComImport, Guid("000C033D-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface ICTPFactory
    {
        [DispId(1)]
        [return: MarshalAs(UnmanagedType.IDispatch)]
        object CreateCTP([In, MarshalAs(UnmanagedType.BStr)] string CTPAxID, [In, MarshalAs(UnmanagedType.BStr)] string CTPTitle, [In, Optional, MarshalAs(UnmanagedType.Struct)] object CTPParentWindow);
    }

    // The host's values; ObdelixDockPosition holds the same numbers.
    public enum CTPDockPosition
    {
    }

    public enum CTPDockPositionRestrict
    {
        ctpDockPositionRestrictNone = 0
    }

    // The task pane's event dispinterface (the IID _CustomTaskPaneEvents_EventProvider connects to).
    [ComImport, Guid("000C033C-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface _CustomTaskPaneEvents
    {
        [DispId(1)] void VisibleStateChange([In, MarshalAs(UnmanagedType.Interface)] CustomTaskPane CustomTaskPaneInst);
        [DispId(2)] void DockPositionStateChange([In, MarshalAs(UnmanagedType.Interface)] CustomTaskPane CustomTaskPaneInst);
    }

    // One sink per handler: it forwards the host's call to the delegate it holds.
    [ClassInterface(ClassInterfaceType.None)]
    public sealed class _CustomTaskPaneEvents_SinkHelper : _CustomTaskPaneEvents
    {
        public VisibleStateChangeEventHandler m_VisibleStateChangeDelegate;
        public DockPositionStateChangeEventHandler m_DockPositionStateChangeDelegate;
        public int m_dwCookie;

        public void VisibleStateChange(CustomTaskPane CustomTaskPaneInst)
        {
            if (m_VisibleStateChangeDelegate != null)
                m_VisibleStateChangeDelegate(CustomTaskPaneInst);
        }

        public void DockPositionStateChange(CustomTaskPane CustomTaskPaneInst)
        {
            if (m_DockPositionStateChangeDelegate != null)
                m_DockPositionStateChangeDelegate(CustomTaskPaneInst);
        }
    }
}
