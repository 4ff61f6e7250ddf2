/*
 * Button-style pane part that draws a right-docked menu button across its bounds, places the task
 * caption in the space left of it, and opens the owner's menu on click.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Security.Permissions;
namespace FenveRa.Extensions {
    #region class ObdelixPanePartMenuAndCaption

    internal class ObdelixPanePartMenuAndCaption : ObdelixPanePartButton {
        public ObdelixPanePartMenuAndCaption(ObdelixContainerPane AOwner, ObdelixPanePart AParent, int APriority) : base(AOwner, AParent, APriority) {
        }

        internal override void Initialize() {
            base.Initialize();
            fBoundsOffsetWidth = 2;
            fFloating = true;
            fPaneButton = ObdelixTaskPaneButton.Menu;
            fIntervalOffset = 4;
            this.OnClick += new EventHandler(Owner.DoActionMenuOpen);
        }

        internal override void Paint(Graphics dc) {
            Rectangle BoundRect;
            Owner.DrawPaneButton(dc, Bounds, (Int32)fPaneButton, State, DockStyle.Right);
            // Text is drawn only if room is left after DefaultWidth, the 4-pixel interval and both
            // 2-pixel offsets. Example: width 100 with a DefaultWidth of 16 leaves 100 - 16 - 4 -
            // 4 = 76, so text is drawn in a rectangle moved 2 pixels right and 100 - (16 + 4 + 2)
            // = 78 wide.
            if ((Bounds.Width - DefaultWidth - fIntervalOffset - fBoundsOffsetWidth * 2) > 0) {
                BoundRect = Bounds;
                BoundRect.X += fBoundsOffsetWidth;
                BoundRect.Width -= DefaultWidth + fIntervalOffset + fBoundsOffsetWidth;
                Owner.DrawPaneText(dc, BoundRect, Owner.TaskCaption, fState);
            }
        }
    }

    #endregion class ObdelixPanePartMenuAndCaption
}
