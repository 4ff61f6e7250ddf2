using System;

namespace FenveRa
{
    // The show state of a watched window; Unvisible is the zero value.
    public enum VisibleState
    {
        Unvisible = 0,
        Visible = 1,
        Minimize = 2,
        Unknown = 3
    }

    public enum ObdelixTaskPaneButtonState
    {
        isUp = 0,
        Normal = isUp,
        isFocused = 1,
        isPressed = 2,
        isSelected = 3,
        isDisabled = 4
    }

    // A region's state; the host keeps it in the low two bits.
    public enum ObdelixInternalRegionState
    {
        ssNormal = 0,
        ssMinimized = 1,
        ssHidden = 2,
        ssUnknown = 3
    }

    public enum ObdelixPaneLayout
    {
        plHorizontal = 0,
        plVertical = 1
    }

    public enum ObdelixSkinPartKind
    {
        BackGround = 0,
        FrameColor,
        Header,
        HeaderMinimize,
        Separator,
        Shadow,
        FloatingShadow,
        Button,
        ButtonMinimize
    }

    public enum ObdelixTaskPanePreset
    {
        tpsDefault = 0,
        taskPanePresetSimple = tpsDefault,
        tpsXP = 1,
        taskPanePresetXP = tpsXP
    }

    public enum ObdelixSplitMotion
    {
        none = 0,
        traverse,
        frame,
        dragging
    }

    // Sent in the second byte of msgContainerRefresh's wParam, above the layout in the low byte.
    public enum ObdelixRefreshKind
    {
        Picture = 0x100,
        Caption = 0x200,
        LighReset = 0x400
    }

    // The sides a drag target offers.
    public enum DragWindowLayouts
    {
        Left = 1,
        Top = 2,
        Right = 4,
        Bottom = 8,
        All = Left | Top | Right | Bottom
    }

    [Flags]
    public enum FindWindowCondition
    {
        Default = 0,
        OnlyName = 0x1,
        AnyVisibleState = 0x2,
        WindowMustVisible = 0x4,
        WindowMustVisibleAndMorePixel = 0x8,
        DockLeft = 0x10,
        DockTop = 0x20,
        DockRight = 0x40,
        DockBottom = 0x80
    }

    public enum OBDELIXIntRegionType
    {
        Unknown = 0,
        Supergrid,
        TodoBar,
        NavigationPane,
        TaskView,
        ReadingPane,
        Notes,
        Journal,
        WebView
    }

    public enum OBDELIXEnabledHooks
    {
        keyboard = 0,
        callWndProc,
        getMessage,
        retWndProc
    }

    public enum OutlookShutdownBehavior
    {
        Fast = 0,
        Slow = 1
    }

    public enum DrawMode
    {
        drwSimple = 0,
        drwThemed = 1
    }
}
