/*
 * A stretching container with bounds offsets of 4 and 1 that holds exactly one icon part,
 * recreated each time its parts are built.
 */
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace FenveRa.Extensions
{
  ///<summary>合成コントローラパートIconPlaceクラス</summary>
  internal class ObdelixPanePartIconPlace : ObdelixPanePart
  {
    public ObdelixPanePartIconPlace(ObdelixContainerPane AOwner, ObdelixPanePart AParent, int APriority) :
      base(AOwner, AParent, APriority) {
    }

    internal override void Initialize() {
      base.Initialize();
      fStretching = true;
      SetBoundsOffset(4, 1);
    }

    protected override void CreateParts() {
      base.CreateParts();
      AddPart(typeof(ObdelixPanePartIcon), 0);
    }
  }
};
