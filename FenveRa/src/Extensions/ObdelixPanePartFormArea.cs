/*
 * Represents the area of the pane taken by the hosted form. On each bounds update it shrinks its
 * bounds into an inner client rectangle, according to design mode, border size and header
 * visibility, and hands that rectangle to the owner's UpdateFormPosition. Unless the pane is
 * minimized, the same rectangle, shifted by the given offset, is cut out of the region passed to
 * UpdateRegion. Hit-testing never returns this part.
 */
using System.Drawing;
using System.Drawing.Drawing2D;

namespace FenveRa.Extensions
{
  ///<summary>合成コントローラパートFormAreaクラス</summary>
  internal class ObdelixPanePartFormArea : ObdelixPanePart
  {
    private Rectangle fClientBounds = new Rectangle(0, 0, 0, 0);

    internal Rectangle ClientBounds {
      get { return fClientBounds; }
    }

    public ObdelixPanePartFormArea(ObdelixContainerPane AOwner, ObdelixPanePart AParent, int APriority) :
      base(AOwner, AParent, APriority) {
    }

    internal override void Initialize() {
      base.Initialize();
      fEnableDrag = false;
    }

    internal override ObdelixPanePart FindPart(Point ACursorPos) {
      return null;
    }

    protected override void UpdateBounds() {
      int RegionBorderSize = Owner.RegionBorderSize;

      // Starts from the full bounds; e.g. old design with border 2 turns (0,0,100,50) into
      // (2,2,96,46), and with no border but a visible header it drops only the top pixel.
      fClientBounds = fBounds;

      if (Owner.NewDesign) {
        if (RegionBorderSize > 0) {
          Utils.SetRect(ref fClientBounds, fBounds.Left + 1, fBounds.Top, fBounds.Right - 1, fBounds.Bottom - 1);
        }
      } else {
        if (RegionBorderSize > 0) {
          fClientBounds.Inflate(-RegionBorderSize, -RegionBorderSize);
        } else if (Owner.IsHeaderVisible()) {
          fClientBounds.Height -= 1;
          fClientBounds.Y += 1;
        }
      }
      Owner.UpdateFormPosition(fClientBounds);
    }

    internal override void UpdateRegion(Region ARegion, int X, int Y) {
      if (!Owner.IsMinimizedState() && (ARegion != null)) {
        ARegion.Exclude(new Rectangle(fClientBounds.Left + X, fClientBounds.Top + Y,
          fClientBounds.Width, fClientBounds.Height));
      }
    }

    internal override void Paint(Graphics dc) {
      // The border is drawn one pixel short on the right and bottom, over the full bounds rather
      // than the client rectangle.
      Owner.DrawBorder(dc, new Rectangle(fBounds.Left, fBounds.Top, fBounds.Width - 1, fBounds.Height - 1), 1);
    }
  }
};
