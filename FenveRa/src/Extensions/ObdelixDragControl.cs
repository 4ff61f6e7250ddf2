/*
 * Places and paints one drop-target marker for an edge or the centre of a region. SetBounds starts
 * from the size of the resource bitmap for its layout and positions it within subClassRect. A
 * control with a parent is aligned to the inner edge of a Client-sized square centred in
 * subClassRect. A control without a parent sits 20 pixels inside the matching edge of
 * subClassRect. Paint draws the marker's own image only when there is no parent, and draws a white
 * outline when the control is focused.
 */
namespace FenveRa.Extensions {
    using System;
    using System.Drawing;
    using System.Windows.Forms;

    internal class ObdelixDragControl : ObdelixDragCustomControl {
        public ObdelixDragControl(ObdelixDragCustomControl AParent, ObdelixRegionDragContainer AOwner, ObdelixItemType AItemType,
            OBDELIXWindowLayout ALayout, IntPtr AHandle) : base(AParent, AOwner, AItemType, ALayout, AHandle) {
        }

        /// <summary>
        /// Leaves all fields unset; subclasses such as ObdelixDragControlCTP assign parent, owner,
        /// layout and the rectangles themselves before calling SetBounds.
        /// </summary>
        public ObdelixDragControl() {
        }

        protected override void SetBounds() {
            // When subClassRect is empty, bounds is left exactly as it was.
            if (!subClassRect.IsEmpty) {
                bounds = owner.GetResourceBitmapRect(layout);
                if (parent != null) {
                    // Worked example: if subClassRect is (0,0,200,200) and the Client bitmap is
                    // 88x88, rect.X = 0 + (200-88)/2 = 56. A 30-pixel-high Left marker then gets X
                    // = 56 and Y = 56 + (88-30)/2 = 85.
                    var rect = owner.GetResourceBitmapRect(OBDELIXWindowLayout.Client);
                    rect.X = subClassRect.X + (subClassRect.Width - rect.Width)/2;
                    rect.Y = subClassRect.Y + (subClassRect.Height - rect.Height)/2;
                    switch (layout) {
                        case OBDELIXWindowLayout.Left:
                            bounds.X = rect.X;
                            bounds.Y = rect.Y + (rect.Height - bounds.Height)/2;
                            break;

                        case OBDELIXWindowLayout.Right:
                            bounds.X = rect.X + rect.Width - bounds.Width;
                            bounds.Y = rect.Y + (rect.Height - bounds.Height)/2;
                            break;

                        case OBDELIXWindowLayout.Top:
                            bounds.X = rect.X + (rect.Width - bounds.Width)/2;
                            bounds.Y = rect.Y;
                            break;

                        case OBDELIXWindowLayout.Bottom:
                            bounds.X = rect.X + (rect.Width - bounds.Width)/2;
                            bounds.Y = rect.Y + rect.Height - bounds.Height;
                            break;

                        case OBDELIXWindowLayout.Client:
                            // Shrinks the Client bitmap by 28 on each side, so width and height
                            // each lose 56 before it is centred. The centre marker therefore comes
                            // out smaller than its bitmap.
                            bounds.Inflate(-28, -28);
                            bounds.X = rect.X + (rect.Width - bounds.Width)/2;
                            bounds.Y = rect.Y + (rect.Height - bounds.Height)/2;
                            break;
                        default:
                            break;
                    }
                }
                else {
                    switch (layout) {
                        case OBDELIXWindowLayout.Left:
                            // Without a parent, edge markers are inset a fixed 20 pixels from the
                            // matching side of subClassRect and centred along that side.
                            bounds.X = subClassRect.X + 20;
                            bounds.Y = subClassRect.Y + (subClassRect.Height - bounds.Height)/2;
                            break;

                        case OBDELIXWindowLayout.Right:
                            bounds.X = subClassRect.X + subClassRect.Width - 20 - bounds.Width;
                            bounds.Y = subClassRect.Y + (subClassRect.Height - bounds.Height)/2;
                            break;

                        case OBDELIXWindowLayout.Top:
                            bounds.X = subClassRect.X + (subClassRect.Width - bounds.Width)/2;
                            bounds.Y = subClassRect.Y + 20;
                            break;

                        case OBDELIXWindowLayout.Bottom:
                            bounds.X = subClassRect.X + (subClassRect.Width - bounds.Width)/2;
                            bounds.Y = subClassRect.Y + subClassRect.Height - 20 - bounds.Height;
                            break;

                        case OBDELIXWindowLayout.Client:
                            bounds.X = subClassRect.X + (subClassRect.Width - bounds.Width)/2;
                            bounds.Y = subClassRect.Y + (subClassRect.Height - bounds.Height)/2;
                            break;
                        default:
                            break;
                    }
                }

                // This runs after positioning, so X and Y are unchanged and only the right and
                // bottom edges move in by one pixel.
                bounds.Width -= 1;
                bounds.Height -= 1;
            }
        }

        internal override void Paint(Graphics ACanvas) {
            if (parent == null) {
                owner.DrawResourceImage(ACanvas, bounds.X, bounds.Y, layout);
            }

            // The focus outline is bounds inset by 4 pixels on every side, then shifted one pixel
            // right and one pixel down.
            if (State == ObdelixTaskPaneButtonState.isFocused) {
                var focusedBounds = bounds;
                focusedBounds.Inflate(-4, -4);
                focusedBounds.Offset(1, 1);
                var penFocusedRect = new Pen(Color.White);
                ACanvas.DrawRectangle(penFocusedRect, focusedBounds);
                penFocusedRect.Dispose();
            }
        }
    }
}
