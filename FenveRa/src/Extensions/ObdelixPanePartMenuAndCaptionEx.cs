/*
 * Composite header part that builds child parts for an optional icon, the caption and an optional
 * menu button, draws a plain button background behind them, and answers hit tests for its whole
 * area itself. Clicking anywhere on it opens the owner's menu, and its hover state and top edge
 * depend on the owner's navigation, design and minimized settings.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
namespace FenveRa.Extensions {
    #region class ObdelixPanePartMenuAndCaptionEx

    internal class ObdelixPanePartMenuAndCaptionEx : ObdelixPanePart {
        public ObdelixPanePartMenuAndCaptionEx(ObdelixContainerPane AOwner, ObdelixPanePart AParent, int APriority): base (AOwner, AParent, APriority) {
        }

        internal override void Initialize() {
            base.Initialize();
            fIntervalOffset = 0;
            fBoundsOffsetWidth = 0;
            fStretching = true;
            if (Owner.NewDesign) {
                // The new design passes 0 as the second bounds offset and the old design passes 1.
                SetBoundsOffset(4, 0);
            }
            else {
                SetBoundsOffset(4, 1);
            }
            fFloating = true;
            this.OnClick += new EventHandler(Owner.DoActionMenuOpen);
        }

        internal override void Paint(Graphics dc) {
            // The background is drawn first, so base painting lands on top of it.
            Owner.DrawPaneButton(dc, Bounds, (int)ObdelixTaskPaneButton.None, State, DockStyle.None);
            base.Paint(dc);
        }

        protected override void CreateParts() {
            base.CreateParts();
            // Children are added with priorities 0, 1 and 2. The icon depends on EnableIcon(-1)
            // and the menu button on EnableNavigation; the caption is always added.
            if (Owner.EnableIcon(-1)) {
                AddPart(typeof(ObdelixPanePartIconPlace), 0);
            }
            AddPart(typeof(ObdelixPanePartCaption), 1);
            if (Owner.EnableNavigation()) {
                AddPart(typeof(ObdelixPanePartMenuButton), 2);
            }
        }

        internal override ObdelixTaskPaneButtonState State {
            get {
                return base.State;
            }
            set {
                // State changes are accepted only while the part is not disposed and navigation is
                // enabled; otherwise the old state stays.
                if (!(Disposed || !(Owner.EnableNavigation()))) {
                    base.State = value;
                }
            }
        }

        internal override System.Drawing.Rectangle Bounds {
            get {
                return base.Bounds;
            }
            set {
                if ((Owner.NewDesign || Owner.IsMinimizedState())) {
                    base.Bounds = value;
                } else {
                    // In the old design, when not minimized, the part starts one pixel lower and
                    // loses one pixel of height. Example: value (0, 10, 200, 24) becomes (0, 11,
                    // 200, 23).
                    base.Bounds = new Rectangle(value.Left, value.Top + 1, value.Width, value.Height - 1);
                }
            }
        }

        internal override ObdelixPanePart FindPart(System.Drawing.Point ACursorPos) {
            ObdelixPanePart Result = null;
            // Any point inside the bounds returns this part itself and any other point returns
            // null, so children are never hit-tested separately and a click goes to the handler
            // attached in Initialize.
            if (fBounds.Contains(ACursorPos)) {
                Result = this;
            }
            return Result;
        }
    }

    #endregion class ObdelixPanePartMenuAndCaptionEx
}
