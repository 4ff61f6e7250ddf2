/*
 * An icon part sized to the owner's task icon width and height with no width offset; it is
 * disabled when the owner's EnableIcon(-1) returns false, and it draws the owner's icon after the
 * base paint.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace FenveRa.Extensions
{
  ///<summary>合成コントローラパートIconクラス</summary>
  internal class ObdelixPanePartIcon : ObdelixPanePart
  {
    public ObdelixPanePartIcon(ObdelixContainerPane AOwner, ObdelixPanePart AParent, int APriority) :
      base(AOwner, AParent, APriority) {
    }

    internal override void Initialize() {
      base.Initialize();
      fBoundsOffsetWidth = 0;
      fDefaultWidth = Owner.TaskIconWidth;
      fDefaultHeight = Owner.TaskIconHeight;
    }

    protected override bool Disabled() {
      return !Owner.EnableIcon(-1);
    }

    internal override void Paint(Graphics dc) {
      base.Paint(dc);
      Owner.DrawIcon(dc, fBounds);
    }
  }
};
