/*
 * Composite drop target: the constructor adds five ObdelixDragControl children, one each for Left,
 * Right, Top, Bottom and Client, with this control as their parent. Because they have a parent,
 * the children do not draw their own images. Instead, this control's Paint draws the single
 * Client-layout image and then calls base.Paint.
 */
namespace FenveRa.Extensions {
    using System;
    using System.Drawing;

    internal class ObdelixDragControlTotal : ObdelixDragCustomControl {
        public ObdelixDragControlTotal(ObdelixDragCustomControl AParent, ObdelixRegionDragContainer AOwner, ObdelixItemType AItemType,
            IntPtr AHandle) : base(AParent, AOwner, AItemType, OBDELIXWindowLayout.Client, AHandle) {
            Controls.Add(new ObdelixDragControl(this, AOwner, AItemType, OBDELIXWindowLayout.Left, AHandle));
            Controls.Add(new ObdelixDragControl(this, AOwner, AItemType, OBDELIXWindowLayout.Right, AHandle));
            Controls.Add(new ObdelixDragControl(this, AOwner, AItemType, OBDELIXWindowLayout.Top, AHandle));
            Controls.Add(new ObdelixDragControl(this, AOwner, AItemType, OBDELIXWindowLayout.Bottom, AHandle));
            Controls.Add(new ObdelixDragControl(this, AOwner, AItemType, OBDELIXWindowLayout.Client, AHandle));
        }

        protected override void SetBounds() {
            if (!subClassRect.IsEmpty) {
                // Centres the Client bitmap in subClassRect, the same square the parented children
                // align their markers to.
                bounds = owner.GetResourceBitmapRect(layout);
                bounds.X = subClassRect.X + (subClassRect.Width - bounds.Width)/2;
                bounds.Y = subClassRect.Y + (subClassRect.Height - bounds.Height)/2;
            }
        }

        internal override void Paint(Graphics ACanvas) {
            owner.DrawResourceImage(ACanvas, bounds.X, bounds.Y, layout);
            base.Paint(ACanvas);
        }
    }
}
