/*
 * Changes how a container pane draws its frame and reports its header height when the hosting
 * control is an inspector whose item type is not the word-mail inspector. The drawing adjustment
 * also requires client layout, while the header adjustment does not.
 */
using System.Drawing;
using System.Windows.Forms;

namespace FenveRa.Extensions
{
    internal class ObdelixContainerPaneOLService : ObdelixContainerPane
    {


        public ObdelixContainerPaneOLService(ObdelixContainer owner)
            : base(owner)
        {

        }

        internal override void DrawPaneFrame(System.Drawing.Graphics dc, System.Drawing.Rectangle rect, int width, DrawMode mode)
        {
            Rectangle rect2 = new Rectangle(rect.Location, rect.Size);
            // The copied rectangle gets one extra pixel of height, and the next check takes it
            // back. A 100-pixel rect is drawn 101 high, except for client-layout inspectors other
            // than word-mail, which stay at 100.
            rect2.Height += 1;
            if (base.ObdelixControl.IsClientLayout && ObdelixControl.IsInspector() && base.ObdelixControl.fItemType != (int)ObdelixItemType.OlWordMailInspector)
            {
                rect2.Height -= 1;
            }
            // Draw modes other than simple and themed fall through, so no frame is drawn.
            switch(mode)
            {
                case DrawMode.drwSimple:
                    DrawFrame3D(dc, rect2, width, Border3DStyle.RaisedInner, Border3DSide.Left | Border3DSide.Top | Border3DSide.Right | Border3DSide.Bottom);
                    break;
                case DrawMode.drwThemed:
                    DrawFrame(dc, rect2, width, base.fWndColor.Border);
                    break;
            }
        }

        internal override int HeaderHeight
        {
            get
            {
                int result = base.HeaderHeight;
                // Adds one pixel to the base header height for the same non-word-mail inspector
                // case. A null ObdelixControl keeps the base value.
                if(ObdelixControl != null && ObdelixControl.IsInspector() && ObdelixControl.fItemType != (int)ObdelixItemType.OlWordMailInspector)
                {
                    result = result + 1;
                }
                return result;
            }
            set
            {
                base.HeaderHeight = value;
            }
        }
    }
}
