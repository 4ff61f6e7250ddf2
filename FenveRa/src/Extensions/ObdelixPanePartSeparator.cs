/*
 * A stretching, non-floating separator with a default width of 1 in the new design and 2 in the
 * old, drawn through the owner's DrawSeparator.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace FenveRa.Extensions
{
  ///<summary>合成コントローラパートSeparatorクラス</summary>
  internal class ObdelixPanePartSeparator : ObdelixPanePart
  {
    public ObdelixPanePartSeparator(ObdelixContainerPane AOwner, ObdelixPanePart AParent, int APriority) :
      base(AOwner, AParent, APriority) {
    }

    internal override void Initialize() {
      base.Initialize();
      fFloating = false;
      fStretching = true;
      if (Owner.NewDesign) {
        fDefaultWidth = 1;
      } else {
        fDefaultWidth = 2;
      }
    }

    internal override void Paint(Graphics dc) {
      // New design adds one pixel to the height in vertical layout or to the width in horizontal;
      // old design insets one pixel on the left and right in vertical layout or top and bottom in
      // horizontal, e.g. old vertical (0,10,20,2) becomes (1,10,18,2).
      if (Owner.NewDesign) {
        Rectangle Rct = fBounds;
        if (Owner.PaneLayout == ObdelixPaneLayout.plVertical) {
          Rct.Height += 1;
        } else {
          Rct.Width += 1;
        }
        Owner.DrawSeparator(dc, Rct);
      } else {
        Rectangle Rct = fBounds;
        if (Owner.PaneLayout == ObdelixPaneLayout.plVertical) {
          Rct.Inflate(-1, 0);
        } else {
          Rct.Inflate(0, -1);
        }
        Owner.DrawSeparator(dc, Rct);
      }
    }
  }
};
