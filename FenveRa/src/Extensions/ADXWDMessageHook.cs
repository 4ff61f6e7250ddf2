using System;

namespace FenveRa.Extensions
{
    /// <summary>
    /// Watches sent messages in the word-processor host to follow the active add-in form and the
    /// menu or ribbon state.
    /// </summary>
    internal class ADXWDMessageHook: OBDELIXMessageHook
    {
        private const int SC_KEYMENU = 0xF100;
        private const int MSGF_MENU = 2;

        private ADXWDHook fParent;

        public ADXWDMessageHook(ADXWDHook parent)
        {
            fParent = parent;
        }


        protected IntPtr HostHandle = IntPtr.Zero;

        protected IntPtr ActiveControl = IntPtr.Zero;
        protected IntPtr ActiveFocus = IntPtr.Zero;
        protected IntPtr FormHandle = IntPtr.Zero;
        protected IntPtr LastFocus = IntPtr.Zero;

        protected override void DefaultHandler(WindowsAPI.CWPSTRUCT msg)
        {
            IntPtr obdelixHandle = IntPtr.Zero;
            string classN, ccN;
            switch (msg.message)
            {
                case (int)WindowsMessages.WM_SETFOCUS:
                    ActiveFocus = msg.hWnd;
                    if (Utils.IsObdelixFormHandle(ActiveFocus,ref obdelixHandle))
                        fParent.ActiveFormHandle = obdelixHandle;
                    else
                        fParent.ActiveFormHandle = IntPtr.Zero;                    
                    break;
                case (int)WindowsMessages.WM_KILLFOCUS:                    
                    // In v2007 and v2010, ribbon pane focus marks the menu as active. When the
                    // ribbon gives up focus, focus returns to the stored add-in form.
                    if ((fParent.HostVersion == OBDELIXHostVersion.v2007) ||
                        (fParent.HostVersion == OBDELIXHostVersion.v2010))
                    {
                        if (WindowsAPI.GetClassName(msg.hWnd) == "NetUIHWND")
                        {
                            classN = WindowsAPI.GetClassName(WindowsAPI.GetParent(msg.hWnd));
                            if (classN == "NUIPane")
                            {
                                fParent.MenuActive = false;
                                // Unlike the spreadsheet hook, this sets focus directly and does
                                // not check whether LastFocus is visible.
                                if (Utils.IsObdelixFormHandle(LastFocus, ref obdelixHandle))
                                    WindowsAPI.SetFocus(LastFocus);                                    
                            }
                        }
                        else
                        {
                            if (WindowsAPI.GetClassName(msg.wParam) == "NetUIHWND")
                            {
                                ccN = WindowsAPI.GetClassName(WindowsAPI.GetParent(msg.wParam));
                                if (ccN == "NUIPane")
                                {
                                    fParent.MenuActive = true;
                                    LastFocus = msg.hWnd;
                                }
                            }
                        }
                    }
                    // wParam is the window gaining focus, so the active form follows it.
                    if (Utils.IsObdelixFormHandle(msg.wParam, ref obdelixHandle))
                        fParent.ActiveFormHandle = obdelixHandle;
                    else
                        fParent.ActiveFormHandle = IntPtr.Zero;
                    break;
                case (int)WindowsMessages.WM_SYSCOMMAND:                    
                    // применимо только к 2003 версии и ниже
                    if ((fParent.HostVersion == OBDELIXHostVersion.v2000 || fParent.HostVersion == OBDELIXHostVersion.v2002
                        || fParent.HostVersion == OBDELIXHostVersion.v2003) &&
                        msg.wParam.ToInt32() == SC_KEYMENU)
                        fParent.MenuActive = true;
                    break;
                case (int)WindowsMessages.WM_ENTERIDLE:
                    // применимо только к 2003 версии и ниже
                    if ((fParent.HostVersion == OBDELIXHostVersion.v2000 || fParent.HostVersion == OBDELIXHostVersion.v2002
                        || fParent.HostVersion == OBDELIXHostVersion.v2003) &&
                        !fParent.MenuActive)
                    {
                        classN = WindowsAPI.GetClassName(msg.hWnd);
                        // Menu idle is taken into account only when the owner is the main document
                        // frame.
                        if (classN == "OpusApp" &&
                            msg.wParam.ToInt32() == MSGF_MENU)
                        {
                            fParent.MenuActive = true;
                        }
                    }
                    break;
                case (int)WindowsMessages.WM_CAPTURECHANGED:
                    // применимо только к 2003 версии и ниже
                    if ((fParent.HostVersion == OBDELIXHostVersion.v2000 || fParent.HostVersion == OBDELIXHostVersion.v2002
                        || fParent.HostVersion == OBDELIXHostVersion.v2003) &&
                        fParent.MenuActive &&
                        (WindowsAPI.GetClassName(msg.hWnd) == "MsoCommandBar") &&
                        msg.lParam == IntPtr.Zero)
                    {
                        // Capture released with no new owner from a command bar ends the menu
                        // loop.
                        fParent.MenuActive = false;
                    }
                    break;                    
                    
            }
        }
    }
}
