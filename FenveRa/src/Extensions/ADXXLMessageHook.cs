using System;
using System.Runtime.InteropServices;

namespace FenveRa.Extensions
{
    /// <summary>
    /// Watches sent messages in the spreadsheet host, tracking menu state, the start and end of
    /// cell editing, the active add-in form and main window visibility for the parent hook.
    /// </summary>
    internal class ADXXLMessageHook: OBDELIXMessageHook
    {
        private const int SC_KEYMENU = 0xF100;
        private const int MSGF_MENU = 2;

        private ADXXLHook fParent;
        /// <summary>
        /// True between a detected start of cell editing and its end, so DoBeforeCellEdit and
        /// DoAfterCellEdit each fire once per edit.
        /// </summary>
        private bool fEditMode;

        public ADXXLMessageHook(IntPtr ObdelixHostHandle, ADXXLHook parent)
        {
            HostHandle = ObdelixHostHandle;
            fParent = parent;
        }
        
        protected IntPtr HostHandle = IntPtr.Zero;

        protected IntPtr ActiveControl = IntPtr.Zero;
        protected IntPtr ActiveFocus = IntPtr.Zero;
        protected IntPtr FormHandle = IntPtr.Zero;
        protected IntPtr LastFocus = IntPtr.Zero;
        
        protected override void DefaultHandler(WindowsAPI.CWPSTRUCT msg)
        {
            string classN = "";
            IntPtr obdelixHandle = IntPtr.Zero;
            switch (msg.message)
            {
                case (int)WindowsMessages.WM_WINDOWPOSCHANGING:
                    // Only hosts of v2007 or later report visibility changes this way; earlier
                    // versions skip the whole case.
                    if (fParent.HostVersion >= OBDELIXHostVersion.v2007)
                    {
                        WindowsAPI.WINDOWPOS wPos = (WindowsAPI.WINDOWPOS)Marshal.PtrToStructure(msg.lParam, typeof(WindowsAPI.WINDOWPOS));
                        if (WindowsAPI.GetClassName(msg.hWnd) == "XLMAIN")
                        {
                            // A show without a frame change means the main window is becoming
                            // visible. A show that comes with a frame change is not reported as
                            // visible.
                            if (((wPos.flags & (int)WindowPlacementFlags.SWP_SHOWWINDOW) > 0) &&
                                ((wPos.flags & (int)WindowPlacementFlags.SWP_FRAMECHANGED) == 0))
                            {
                                // wParam 1 means visible, and the sending window is passed as
                                // lParam.
                                Utils.SendMessageFindWindows(WindowsAPI.GetDesktopWindow(), IntPtr.Zero,
                                   Utils.OBDELIXXlReceiverWindowCaption, "",
                                  (int)SubclassMessages.msgHostVisibleChanging,
                                  (IntPtr)1, msg.hWnd, true);                                
                            }
                            // A hide is reported with wParam zero, and this checks on its own, so
                            // a show and a hide in one call send both notices.
                            if ((wPos.flags & (int)WindowPlacementFlags.SWP_HIDEWINDOW) > 0)
                            {
                                Utils.SendMessageFindWindows(WindowsAPI.GetDesktopWindow(), IntPtr.Zero,
                                Utils.OBDELIXXlReceiverWindowCaption, "",
                                (int)SubclassMessages.msgHostVisibleChanging,
                                IntPtr.Zero, msg.hWnd, false);                                                            
                            }
                        }
                    }
                    break;
                // SC_KEYMENU means keyboard menu activation (Alt or F10), so the menu counts as
                // active before any menu window appears.
                case (int)WindowsMessages.WM_SYSCOMMAND:                    
                    // применимо только к 2003 версии и ниже
                    if ((fParent.HostVersion == OBDELIXHostVersion.v2000 || fParent.HostVersion == OBDELIXHostVersion.v2002
                        || fParent.HostVersion == OBDELIXHostVersion.v2003) &&
                        msg.wParam.ToInt32() == SC_KEYMENU)
                    {
                        fParent.MenuActive = true;                        
                    }
                    break;
                // MSGF_MENU in wParam means the owner is idling while a menu loop runs. The flag
                // is set only if it was not already set.
                case (int)WindowsMessages.WM_ENTERIDLE:
                    // применимо только к 2003 версии и ниже
                    if ((fParent.HostVersion == OBDELIXHostVersion.v2000 || fParent.HostVersion == OBDELIXHostVersion.v2002
                        || fParent.HostVersion == OBDELIXHostVersion.v2003) &&
                        !fParent.MenuActive)
                    {
                        if (WindowsAPI.GetClassName(msg.hWnd) == "XLMAIN" &&
                            msg.wParam.ToInt32() == MSGF_MENU)
                        {
                            fParent.MenuActive = true;
                        }
                    }
                    break;
                // Capture released with no new owner (lParam zero) from a command bar or its popup
                // ends the menu loop.
                case (int)WindowsMessages.WM_CAPTURECHANGED:
                    // применимо только к 2003 версии и ниже
                    if ((fParent.HostVersion == OBDELIXHostVersion.v2000 || fParent.HostVersion == OBDELIXHostVersion.v2002
                        || fParent.HostVersion == OBDELIXHostVersion.v2003) && fParent.MenuActive &&
                        msg.lParam == IntPtr.Zero)
                    {                        
                        classN = WindowsAPI.GetClassName(msg.hWnd);
                        if ((classN == "MsoCommandBar") ||
                            (classN == "MsoCommandBarPopup"))
                        {
                            fParent.MenuActive = false;
                        }
                     }
                     break;
                case (int)WindowsMessages.WM_SETFOCUS:
                    // Remembered so a later WM_ACTIVATE can find the add-in form that held focus
                    // when the host was deactivated.
                    ActiveFocus = msg.hWnd;
                    if (Utils.IsObdelixFormHandle(ActiveFocus,ref obdelixHandle))
                        fParent.ActiveFormHandle = obdelixHandle;
                    else
                        fParent.ActiveFormHandle = IntPtr.Zero;

                    classN = WindowsAPI.GetClassName(msg.hWnd);
                    // Editing starts when focus moves from the grid window to the in-cell editor,
                    // or lands on the formula-bar editor. fEditMode stops a repeat notice.
                    if (!fEditMode &&
                        (((WindowsAPI.GetClassName(msg.wParam) == "EXCEL7") && (classN == "EXCEL6")) ||
                         (classN == "EXCEL<")))
                    {
                        fParent.DoBeforeCellEdit();
                        fEditMode = true;
                    }
                    break;
                case (int)WindowsMessages.WM_KILLFOCUS:

                    // In v2007 and v2010, focus moving into a ribbon pane counts as menu
                    // activation, and focus leaving it counts as the end.
                    if ((fParent.HostVersion == OBDELIXHostVersion.v2007) ||
                        (fParent.HostVersion == OBDELIXHostVersion.v2010))
                    {
                        if (WindowsAPI.GetClassName(msg.hWnd) == "NetUIHWND")
                        {
                            classN = WindowsAPI.GetClassName(WindowsAPI.GetParent(msg.hWnd));
                            if (classN == "NUIPane")
                            {
                                fParent.MenuActive = false;
                                // When the ribbon loses focus, the add-in form that had focus
                                // before is asked, by command 44, to take it back, but only if
                                // that form is still visible.
                                if (Utils.IsObdelixFormHandle(LastFocus, ref obdelixHandle) &&
                                    WindowsAPI.IsWindowVisible(LastFocus))
                                    WindowsAPI.PostMessage(
                                        obdelixHandle, (int)SubclassMessages.msgObdelixCommand,
                                        (IntPtr)44, LastFocus);
                            }
                        }
                        else
                        {
                            if (WindowsAPI.GetClassName(msg.wParam) == "NetUIHWND")
                            {
                                classN = WindowsAPI.GetClassName(WindowsAPI.GetParent(msg.wParam));
                                if (classN == "NUIPane")
                                {
                                    fParent.MenuActive = true;
                                    // The window losing focus to the ribbon is stored so focus can
                                    // go back to it later.
                                    LastFocus = msg.hWnd;
                                }
                            }
                        }
                    }

                    // For WM_KILLFOCUS, wParam is the window receiving focus, so the active form
                    // follows the new focus target.
                    if (Utils.IsObdelixFormHandle(msg.wParam, ref obdelixHandle))
                        fParent.ActiveFormHandle = obdelixHandle;
                    else
                        fParent.ActiveFormHandle = IntPtr.Zero;
                    
                    string cname = WindowsAPI.GetClassName(msg.wParam);
                    classN = WindowsAPI.GetClassName(msg.hWnd);
                    // Editing ends when focus goes back to the grid window from the cell editor,
                    // the formula-bar editor or the main frame.
                    if (fEditMode &&
                        (cname == "EXCEL7") &&
                        ((classN == "EXCEL6") || (classN == "EXCEL<") || (classN == "XLMAIN")))
                    {
                        fParent.DoAfterCellEdit();
                        fEditMode = false;
                    }
                    break;
                case (int)WindowsMessages.WM_ACTIVATE:                   
                    if (WindowsAPI.GetClassName(msg.hWnd) == "XLMAIN")
                    {
                        // Low word is the activation state and high word is the minimized flag.
                        // For example, 0x00010001 is active but minimized, which does not count as
                        // a restore.
                        int activeState = msg.wParam.ToInt32() & 0xffff;
                        int minimized = msg.wParam.ToInt32() >> 16;
                        if (activeState != 0 && minimized == 0)
                        {
                            // ActiveControl is set only on deactivation, while an add-in form has
                            // focus. On the next real activation that form gets command 44 once,
                            // and then the field is cleared.
                            if (ActiveControl != IntPtr.Zero)
                            {

                                IntPtr p = msg.hWnd;
                                // From v2013 on, the saved form must be a descendant of this main
                                // window. Otherwise it belongs to another top-level window and is
                                // not signalled.
                                if (fParent.HostVersion >= OBDELIXHostVersion.v2013)
                                {
                                    p = WindowsAPI.GetParent(ActiveControl);
                                    // Walks up the parent chain until it reaches this window or
                                    // runs out of parents (zero).
                                    while (p != msg.hWnd && p.ToInt32() > 0)
                                        p = WindowsAPI.GetParent(p);
                                }
                                if (p == msg.hWnd)
                                    WindowsAPI.PostMessage(ActiveControl, 
                                        (int)SubclassMessages.msgObdelixCommand, 
                                        (IntPtr)44, IntPtr.Zero);

                                ActiveControl = IntPtr.Zero;
                            }
                        }
                        else
                            if (Utils.IsObdelixFormHandle(ActiveFocus, ref FormHandle))
                                ActiveControl = FormHandle;
                    }
                    break;
                case (int)WindowsMessages.WM_PARENTNOTIFY:
                    // The low word of wParam holds the event that caused the notice. For a click
                    // it is the mouse button message.
                    short ch = (short)msg.wParam.ToInt32();
                    if ((ch == (int)WindowsMessages.WM_LBUTTONDOWN) ||
                        (ch == (int)WindowsMessages.WM_RBUTTONDOWN) ||
                        (ch == (int)WindowsMessages.WM_MBUTTONDOWN))
                    {
                        // A click on the workbook area while an add-in form is active moves focus
                        // back to the area's visible parent window.
                        if ((fParent.ActiveFormHandle != IntPtr.Zero) &&
                            (WindowsAPI.GetClassName(msg.hWnd) == "XLDESK"))
                        {
                            IntPtr p = WindowsAPI.GetParent(msg.hWnd);
                            if (WindowsAPI.IsWindowVisible(p))
                            {
                                WindowsAPI.SetFocus(p);
                            }
                        }
                    }
                    break;
            }
        }
    }
}
