/*
 * Builds and paints the header that the main part uses when the minimize region is disabled. With
 * navigation it holds the navigate buttons plus either a separate caption and menu button (simple
 * preset) or a combined menu-and-caption part; without navigation it holds only a caption. A close
 * button is added when enabled, and the pane background is drawn before the base paint.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace FenveRa.Extensions
{
  ///<summary>合成コントローラパートHeaderOlderクラス</summary>
  internal class ObdelixPanePartHeaderOlder : ObdelixPanePart
  {
    public ObdelixPanePartHeaderOlder(ObdelixContainerPane AOwner, ObdelixPanePart AParent, int APriority) :
      base(AOwner, AParent, APriority) {
    }

    internal override void Initialize() {
      base.Initialize();
    }

    protected override void CreateParts() {
      base.CreateParts();

      if (Owner.EnableNavigation()) {
        AddPart(typeof(ObdelixPanePartNavigateButtons), 1);
        if (Owner.Preset == ObdelixPresetStyle.psSimple) {
          AddPart(typeof(ObdelixPanePartCaption), 3);
          AddPart(typeof(ObdelixPanePartMenuButton), 4);
        } else {
          AddPart(typeof(ObdelixPanePartMenuAndCaption), 3);
        }
      } else {
        AddPart(typeof(ObdelixPanePartCaption), 3);
      }

      if (Owner.EnableClose()) {
        AddPart(typeof(ObdelixPanePartCloseButton), 0);
      }
    }

    internal override void Paint(Graphics dc) {
      Owner.DrawPane(dc, fBounds);

      base.Paint(dc);
    }
  }
};
