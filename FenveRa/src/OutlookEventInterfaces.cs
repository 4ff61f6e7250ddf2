using System;
using System.Runtime.InteropServices;

namespace FenveRa
{
    // The mail client's event dispinterfaces, as the sink helpers implement them. The DispIds are
    // the client's own; a sink answers only the events declared here.

    [ComImport, Guid(GuidConsts.OutlookApplicationEventsID), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IOutlookApplicationEvents
    {
        [DispId(0xF002)] void ItemSend([In, MarshalAs(UnmanagedType.IDispatch)] object item, [In, Out] ref bool cancel);
        [DispId(0xF003)] void NewMail();
        [DispId(0xF004)] void Reminder([In, MarshalAs(UnmanagedType.IDispatch)] object item);
        [DispId(0xF005)] void OptionsPagesAdd([In, MarshalAs(UnmanagedType.Interface)] object pages);
        [DispId(0xF006)] void Startup();
        [DispId(0xF007)] void Quit();
    }

    [ComImport, Guid(GuidConsts.OutlookApplicationEventsID_10), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IOutlookApplicationEvents_10
    {
        [DispId(0xF002)] Int32 ItemSend([In, MarshalAs(UnmanagedType.IDispatch)] object item, [In, Out] ref bool cancel);
        [DispId(0xF003)] Int32 NewMail();
        [DispId(0xF004)] Int32 Reminder([In, MarshalAs(UnmanagedType.IDispatch)] object item);
        [DispId(0xF005)] Int32 OptionsPagesAdd([In, MarshalAs(UnmanagedType.Interface)] object pages);
        [DispId(0xF006)] Int32 Startup();
        [DispId(0xF007)] Int32 Quit();
        [DispId(0xFA6A)] void AdvancedSearchComplete([In, MarshalAs(UnmanagedType.Interface)] object searchObject);
        [DispId(0xFA6B)] void AdvancedSearchStopped([In, MarshalAs(UnmanagedType.Interface)] object searchObject);
        [DispId(0xFA90)] void MAPILogonComplete();
    }

    [ComImport, Guid(GuidConsts.OutlookApplicationEventsID_11), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IOutlookApplicationEvents_11
    {
        [DispId(0xF002)] int ItemSend([In, MarshalAs(UnmanagedType.IDispatch)] object item, [In, Out] ref bool cancel);
        [DispId(0xF003)] int NewMail();
        [DispId(0xF004)] int Reminder([In, MarshalAs(UnmanagedType.IDispatch)] object item);
        [DispId(0xF005)] int OptionsPagesAdd([In, MarshalAs(UnmanagedType.Interface)] object pages);
        [DispId(0xF006)] int Startup();
        [DispId(0xF007)] int Quit();
        [DispId(0xFA6A)] int AdvancedSearchComplete([In, MarshalAs(UnmanagedType.Interface)] object searchObject);
        [DispId(0xFA6B)] int AdvancedSearchStopped([In, MarshalAs(UnmanagedType.Interface)] object searchObject);
        [DispId(0xFA90)] int MAPILogonComplete();
        [DispId(0xFAB5)] void NewMailEx([In, MarshalAs(UnmanagedType.BStr)] string entryIDCollection);
        [DispId(0xFB3E)] int AttachmentContextMenuDisplay([In, MarshalAs(UnmanagedType.Interface)] object commandBar, [In, MarshalAs(UnmanagedType.Interface)] object attachmentSelection);
        [DispId(0xFB42)] void FolderContextMenuDisplay([In, MarshalAs(UnmanagedType.Interface)] object commandBar, [In, MarshalAs(UnmanagedType.Interface)] object folder);
        [DispId(0xFB43)] void StoreContextMenuDisplay([In, MarshalAs(UnmanagedType.Interface)] object commandBar, [In, MarshalAs(UnmanagedType.Interface)] object store);
        [DispId(0xFB44)] void ShortcutContextMenuDisplay([In, MarshalAs(UnmanagedType.Interface)] object commandBar, [In, MarshalAs(UnmanagedType.Interface)] object shortcut);
        [DispId(0xFB40)] void ViewContextMenuDisplay([In, MarshalAs(UnmanagedType.Interface)] object commandBar, [In, MarshalAs(UnmanagedType.Interface)] object view);
        [DispId(0xFB41)] void ItemContextMenuDisplay([In, MarshalAs(UnmanagedType.Interface)] object commandBar, [In, MarshalAs(UnmanagedType.Interface)] object selection);
        [DispId(0xFBA6)] void ContextMenuClose([In] object contextMenu);
        [DispId(0xFBA7)] void ItemLoad([In, MarshalAs(UnmanagedType.IDispatch)] object item);
        [DispId(0xFBA8)] void BeforeFolderSharingDialog([In, MarshalAs(UnmanagedType.Interface)] object folderToShare, [In, Out] ref bool cancel);
    }

    [ComImport, Guid(GuidConsts.ExplorerEventsID), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IExplorerEvents
    {
        [DispId(0xF001)] void Activate();
        [DispId(0xF002)] void FolderSwitch();
        [DispId(0xF003)] void BeforeFolderSwitch([In, MarshalAs(UnmanagedType.IDispatch)] object newFolder, [In, Out] ref bool cancel);
        [DispId(0xF004)] void ViewSwitch();
        [DispId(0xF005)] void BeforeViewSwitch([In] object newView, [In, Out] ref bool cancel);
        [DispId(0xF006)] void Deactivate();
        [DispId(0xF007)] void SelectionChange();
        [DispId(0xF008)] void Close();
    }

    [ComImport, Guid(GuidConsts.ExplorerEventsID_10), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IExplorerEvents_10
    {
        [DispId(0xF001)] Int32 Activate();
        [DispId(0xF002)] Int32 FolderSwitch();
        [DispId(0xF003)] Int32 BeforeFolderSwitch([In, MarshalAs(UnmanagedType.IDispatch)] object newFolder, [In, Out] ref bool cancel);
        [DispId(0xF004)] Int32 ViewSwitch();
        [DispId(0xF005)] Int32 BeforeViewSwitch([In] object newView, [In, Out] ref bool cancel);
        [DispId(0xF006)] Int32 Deactivate();
        [DispId(0xF007)] Int32 SelectionChange();
        [DispId(0xF008)] Int32 Close();
        [DispId(0xFA11)] Int32 BeforeMaximize([In, Out] ref bool cancel);
        [DispId(0xFA12)] Int32 BeforeMinimize([In, Out] ref bool cancel);
        [DispId(0xFA13)] Int32 BeforeMove([In, Out] ref bool cancel);
        [DispId(0xFA14)] Int32 BeforeSize([In, Out] ref bool cancel);
        [DispId(0xFA0E)] void BeforeItemCopy([In, Out] ref bool cancel);
        [DispId(0xFA0F)] void BeforeItemCut([In, Out] ref bool cancel);
        [DispId(0xFA10)] void BeforeItemPaste([In] object clipboardContent, [In, MarshalAs(UnmanagedType.Interface)] object folder, [In, Out] ref bool cancel);
    }

    [ComImport, Guid(GuidConsts.ExplorersEventsID), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IExplorersEvents
    {
        [DispId(0xF001)] void NewExplorer([In, MarshalAs(UnmanagedType.Interface)] object explorer);
    }

    [ComImport, Guid(GuidConsts.InspectorEventsID), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IInspectorEvents
    {
        [DispId(0xF001)] void Activate();
        [DispId(0xF006)] void Deactivate();
        [DispId(0xF008)] void Close();
    }

    [ComImport, Guid(GuidConsts.InspectorEventsID_10), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IInspectorEvents_10
    {
        [DispId(0xF001)] int Activate();
        [DispId(0xF006)] int Deactivate();
        [DispId(0xF008)] int Close();
        [DispId(0xFA11)] int BeforeMaximize([In, Out] ref bool cancel);
        [DispId(0xFA12)] int BeforeMinimize([In, Out] ref bool cancel);
        [DispId(0xFA13)] int BeforeMove([In, Out] ref bool cancel);
        [DispId(0xFA14)] int BeforeSize([In, Out] ref bool cancel);
    }

    [ComImport, Guid(GuidConsts.InspectorsEventsID), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IInspectorsEvents
    {
        [DispId(0xF001)] void NewInspector([In, MarshalAs(UnmanagedType.Interface)] object inspector);
    }

    // The inspector object, late bound through IDispatch; only the member the add-in reads.
    [ComImport, Guid(GuidConsts.OlInspectorID), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IOlInspector
    {
        [DispId(0x2100)] object CommandBars { [return: MarshalAs(UnmanagedType.Interface)] get; }
    }
}
