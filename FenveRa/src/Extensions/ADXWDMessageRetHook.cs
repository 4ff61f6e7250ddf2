using System;
using System.Drawing;

using System.Windows.Forms;

namespace FenveRa.Extensions
{
    /// <summary>
    /// After-call hook that replays a click the host swallowed on mouse activation.
    /// </summary>
    internal class ADXWDMessageRetHook: OBDELIXMessageRetHook
    {
        private const int MA_ACTIVATEANDEAT = 2;

        private ADXWDHook fParent;
        public ADXWDMessageRetHook(ADXWDHook parent):base()
        {
            fParent = parent;
        }
        protected override void DefaultHandler(WindowsAPI.CWPRETSTRUCT msg)
        {
            Point p;
            if (msg.message != (int)WindowsMessages.WM_MOUSEACTIVATE) return;
            // The hook acts only when the host's answer was MA_ACTIVATEANDEAT, which drops the
            // activating click.
            if (msg.result == MA_ACTIVATEANDEAT)
            {
                p = Control.MousePosition;
                // Converts the screen position to client-relative. For example, a cursor at
                // (500,300) over a window whose client area starts at (400,200) gives (100,100).
                WindowsAPI.ScreenToClient(msg.hWnd, ref p);
                // Packs the coordinates as lParam (X in the low word, Y in the high word) and
                // posts the click again with the button-down flag.
                WindowsAPI.PostMessage(msg.hWnd, (int)WindowsMessages.WM_LBUTTONDOWN, new IntPtr((int)WindowsAPI.ModifierKeys.MK_LBUTTON), new IntPtr(p.X + (p.Y << 16)));
            }
        }
    }
}
