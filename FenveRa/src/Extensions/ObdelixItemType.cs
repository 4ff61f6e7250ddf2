using System;

namespace FenveRa.Extensions
{
    // The kind of window a region is attached to. The receiver window reports a window by its
    // obdelix* name, which is the same number as the region kind it hosts (for example
    // obdelixWordEditorWindow is OlWordMailInspector).
    public enum ObdelixItemType
    {
        OlUnknown = 0,
        OlMail = 1,
        OlAppointment = 2,
        OlContact = 3,
        OlTask = 4,
        OlJournal = 5,
        OlNote = 6,
        OlFolderList = 7,
        OlOutlookBar = 8,
        OlNavigationPane = 9,
        OlReadingPane = 10,
        OlTodoBar = 11,
        OlMailInspector = 12,
        OlWordMailInspector = 13,
        OlAppointmentInspector = 14,
        OlMeetingInspector = 15,
        OlContactInspector = 16,
        OlJournalInspector = 17,
        OlReportInspector = 18,
        OlTaskInspector = 19,
        OlSharingInspector = 20,
        OlWebViewPane = 21,
        OlDistributionListInspector = 32,
        OlDefaultInspector = 33,
        OlMobileInspector = 34,
        OlEnvelopeCommandBarForWordInspectorPreviwControl = 35,
        OfficeTaskPane = 41,
        OlExplorerDock = OfficeTaskPane,
        Ol10651066 = 51,
        Ol1067 = 110,

        obdelixFolderList = OlFolderList,
        obdelixOutlookBar = OlOutlookBar,
        obdelixNavigationPane = OlNavigationPane,
        obdelixReadingPane = OlReadingPane,
        obdelixTodoBar = OlTodoBar,
        obdelixForm = OlMailInspector,
        obdelixWordEditorWindow = OlWordMailInspector,
        obdelixGeneralViewItemWindow = OlAppointmentInspector,
        obdelixViewItemBarWindow = OlMeetingInspector,
        obdelixContactCardWindow = OlContactInspector,
        obdelixViewItemContainerWindow = OlJournalInspector,
        obdelixViewItemPictureWindow = OlReportInspector,
        obdelixTaskMessageWindow = OlTaskInspector,
        obdelixWordEnvelopeWindow = OlSharingInspector,
        obdelixWordPreviewWindow = OlDistributionListInspector,
        obdelixInspectorWindow = OlDefaultInspector,
        obdelixWordAttachmentWindow = OlMobileInspector
    }

    // Explorer windows reported to OnCommonExplorerWindowShow by kind.
    internal enum CommonExplorerWindowType
    {
        Tdb = ObdelixItemType.OlTodoBar
    }

    // A region's side. A dock side is the plain side shifted left by 8 bits (see
    // ObdelixDragControlCTP.GetLayoutParams); the plain sides fit in the low byte.
    public enum OBDELIXWindowLayout
    {
        Left = 1,
        Top = 2,
        Right = 3,
        Bottom = 4,
        Client = 5,
        DockLeft = Left << 8,
        DockTop = Top << 8,
        DockRight = Right << 8,
        DockBottom = Bottom << 8
    }

    // In the order of the host's task-pane dock positions (0 to 3).
    public enum ObdelixDockPosition
    {
        dockLeft = 0,
        dockTop = 1,
        dockRight = 2,
        dockBottom = 3
    }

    public enum AppNegotiateFunctionCode
    {
        GetFullClientArea = 1,
        GetReservedRect,
        PlaceWindowAdjacentToRect,
        ReplaceNextWindow,
        ReplacePrevWindow,
        RecalcPaneLayout,
        UnmatchedDetachWindow,
        AddCustomWindowToTop
    }

    public enum OBDELIXHostType
    {
        Outlook = 0,
        Word = 1,
        Excel = 2
    }

    public enum AddinConnectedState
    {
        Unknown = 0,
        Active = 1,
        Inactive = 2
    }

    [Flags]
    public enum EventOptions
    {
        None = 0,
        LockRegionState = 1
    }

    public enum OBDELIXInternalRegionBorderStyle
    {
        None = 0,
        FixedSingle = 1
    }

    // Commands in wParam of msgObdelixCommand; they share it with the numbered commands
    // (44, 88, 133, 166, 177, 188, 211, 222, 311), so they keep clear of those.
    public enum TObdelixOperation
    {
        obdelixContainerRedraw = 55,
        obdelixAllowRedrawPane = 66,
        obdelixResSetPropsInitializeExplorer = 99
    }

    public enum ADXCTPCommandParamType
    {
        // Asks the pane whether a point may be a new splitter position, as command 211 does.
        CanResizingCustomTaskPane = 211
    }

    public enum TObdelixInteop
    {
        adxiInteropVersion = 1
    }

    public enum ADXCTPUpdateParamType
    {
        UpdateSize = 1,
        SetSize = 2,
        SetSplitter = 3
    }

    public enum AuditKeyState
    {
        csReleased = 0,
        csPressed = 1
    }

    public enum ObdelixVisualStyle
    {
        Office2007Plus = 1
    }

    // The older spelling of the simple header preset.
    internal static class ObdelixPresetStyle
    {
        internal const ObdelixTaskPanePreset psSimple = ObdelixTaskPanePreset.tpsDefault;
    }
}
