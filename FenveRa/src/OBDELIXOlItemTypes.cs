using System;

namespace FenveRa
{
    // A folder's item kinds, one bit for each of the client's default item types 0 to 7.
    [Flags]
    public enum OBDELIXOlExplorerItemTypes
    {
        olUnknownItem = 0,
        olMailItem = 0x1,
        olAppointmentItem = 0x2,
        olContactItem = 0x4,
        olTaskItem = 0x8,
        olJournalItem = 0x10,
        olNoteItem = 0x20,
        olPostItem = 0x40,
        olDistributionListItem = 0x80
    }

    // An inspector's item kinds, one bit for each item class (see Globals.ConvertItemClassToOlInspectorItemTypes).
    [Flags]
    public enum OBDELIXOlInspectorItemTypes
    {
        olUnknown = 0,
        olRecipient = 0x1,
        olAppointment = 0x2,
        olMeetingRequest = 0x4,
        olMeetingCancellation = 0x8,
        olMeetingResponseNegative = 0x10,
        olMeetingResponsePositive = 0x20,
        olMeetingResponseTentative = 0x40,
        olContact = 0x80,
        olJournal = 0x100,
        olMail = 0x200,
        olPost = 0x400,
        olTask = 0x800,
        olTaskRequest = 0x1000,
        olTaskRequestUpdate = 0x2000,
        olTaskRequestAccept = 0x4000,
        olTaskRequestDecline = 0x8000,
        olDistributionList = 0x10000,
        olReport = 0x20000,
        olSharing = 0x40000,
        olMobile = 0x80000
    }

    public enum OBDELIXOlMailPostInspectorType
    {
        Standard = 0,
        WordEditor = 1
    }

    // The client's OlDefaultFolders values.
    public enum OBDELIXOlDefaultFolders
    {
        olFolderOutbox = 4,
        olFolderInbox = 6,
        olPublicFoldersAllPublicFolders = 18,
        olFolderSyncIssues = 20
    }

    public enum OBDELIXOlCodeContext
    {
        Unknown = 0,
        Initialize,
        NewExplorer,
        ExplorerClose,
        FolderEvent,
        ViewSwich,
        WebViewProcess,
        NewInspector,
        InspectorActivate,
        InspectorClose,
        ChangingInspectorWindowHandle,
        RefreshInspectorTab
    }

    public enum OBDELIXOlCauseInspectorFormShowing
    {
        NewInspector = 0,
        InspectorActivate,
        RefreshInspectorTab,
        PreviewOff,
        ChangingWordInspectorHandle,
        ChangingItemLayout,
        FormShowMethod
    }

    public enum OBDELIXOlVisualStyle
    {
        Default = 0
    }
}
