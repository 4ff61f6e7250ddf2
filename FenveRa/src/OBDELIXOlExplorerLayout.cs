using System;

namespace FenveRa
{
    // Where a form sits in an explorer window. The aliases name the same region.
    public enum OBDELIXOlExplorerLayout
    {
        Unknown = 0,
        olUnknownLayout = Unknown,
        TopSubpane = 1,
        BottomSubpane = 2,
        LeftSubpane = 3,
        RightSubpane = 4,
        FolderView = 5,
        WebViewPane = 6,
        BottomNavigationPane = 7,
        BottomTodoBar = 8,
        TopReadingPane = 9,
        BottomReadingPane = 10,
        LeftReadingPane = 11,
        RightReadingPane = 12,
        ReadingPane = 13,
        OlReadingPane = 14,
        OBDELIXReadingPaneLayout = OlReadingPane,
        Ol10651066 = 15,
        Ol1067 = 16,
        DockTop = 17,
        DockBottom = 18,
        DockLeft = 19,
        DockRight = 20,
        _ViewObsolete_WebViewPane = 21,
        _ViewObsolete_SharepointList = 22
    }

    // The explorer regions a form may be dropped on; an item holds a mask of them.
    [Flags]
    public enum OBDELIXOlExplorerAllowedDropRegions
    {
        Unknown = 0,
        TopSubpane = 0x1,
        BottomSubpane = 0x2,
        LeftSubpane = 0x4,
        RightSubpane = 0x8,
        FolderView = 0x10,
        BottomNavigationPane = 0x20,
        BottomTodoBar = 0x40,
        TopReadingPane = 0x80,
        BottomReadingPane = 0x100,
        LeftReadingPane = 0x200,
        RightReadingPane = 0x400,
        ReadingPane = 0x800,
        DockTop = 0x1000,
        DockBottom = 0x2000,
        DockLeft = 0x4000,
        DockRight = 0x8000
    }

    public enum OBDELIXOlInspectorLayout
    {
        Unknown = 0,
        TopSubpane = 1,
        BottomSubpane = 2,
        LeftSubpane = 3,
        RightSubpane = 4,
        InspectorRegion = 5,
        CompleteReplacement = 6
    }

    [Flags]
    public enum OBDELIXOlInspectorAllowedDropRegions
    {
        Unknown = 0,
        TopSubpane = 0x1,
        BottomSubpane = 0x2,
        LeftSubpane = 0x4,
        RightSubpane = 0x8,
        InspectorRegion = 0x10
    }

    public enum OBDELIXOlReadingPaneLayout
    {
        Off = 0,
        Right = 1,
        Bottom = 2
    }
}
