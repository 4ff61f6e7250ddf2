/*
 * Pane part that draws the task caption text and is set up to stretch and float with no width of
 * its own; the owner pane does the actual text drawing.
 */
using System.Windows.Forms;
using System.Drawing;
using System.Security.Permissions;
namespace FenveRa.Extensions {
    #region class ObdelixPanePartCaption

    internal class ObdelixPanePartCaption : ObdelixPanePart {
        public ObdelixPanePartCaption(ObdelixContainerPane AOwner, ObdelixPanePart AParent, int APriority) : base(AOwner, AParent, APriority) {
        }

        internal override void Initialize() {
            base.Initialize();
            fStretching = true;
            fBoundsOffsetWidth = 0;
            fDefaultWidth = 0;
            fFloating = true;
        }

        internal override void Paint(Graphics dc) {
            base.Paint(dc);
            // Text is drawn only when the width exceeds twice the offset; with the offset of 0 set
            // in Initialize, any positive width qualifies. Only X is shifted; the width keeps its
            // full value.
            if ((Bounds.Width - fBoundsOffsetWidth * 2) > 0) {
                Rectangle BoundRect = Bounds;
                BoundRect.X = BoundRect.Left + fBoundsOffsetWidth;
                Owner.DrawPaneText(dc, BoundRect, Owner.TaskCaption, fState);
            }
        }
    }

    #endregion class ObdelixPanePartCaption
}
