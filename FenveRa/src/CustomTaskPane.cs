using System;
using System.Runtime.InteropServices;

using FenveRa.Extensions;

namespace FenveRa
{
    // The host's custom task pane, reached through IDispatch with the host's DispIds; only the
    // members the add-in calls.
    [ComImport, Guid("000C033B-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface CustomTaskPane : CustomTaskPaneEvents_Event
    {
        [DispId(3)] bool Visible { get; set; }
        [DispId(5)] int Height { get; set; }
        [DispId(6)] int Width { get; set; }
        [DispId(7)] CTPDockPosition DockPosition { get; set; }
        [DispId(8)] CTPDockPositionRestrict DockPositionRestrict { get; set; }
        [DispId(9)] void Delete();
    }

    [ComEventInterface(typeof(_CustomTaskPaneEvents), typeof(_CustomTaskPaneEvents_EventProvider))]
    [ComVisible(false)]
    public interface CustomTaskPaneEvents_Event
    {
        event VisibleStateChangeEventHandler VisibleStateChange;
        event DockPositionStateChangeEventHandler DockPositionStateChange;
    }

    public delegate void VisibleStateChangeEventHandler(CustomTaskPane CustomTaskPaneInst);

    public delegate void DockPositionStateChangeEventHandler(CustomTaskPane CustomTaskPaneInst);
}
