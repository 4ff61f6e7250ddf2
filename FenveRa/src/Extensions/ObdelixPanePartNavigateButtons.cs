/*
 * A stretching container with no width offset that holds a Back button at priority 0 and a Next
 * button at priority 1, both recreated each time its parts are built.
 */
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace FenveRa.Extensions
{
  ///<summary>合成コントローラパートNavigateボタンクラス</summary>
  internal class ObdelixPanePartNavigateButtons : ObdelixPanePart
  {
    public ObdelixPanePartNavigateButtons(ObdelixContainerPane AOwner, ObdelixPanePart AParent, int APriority) :
      base(AOwner, AParent, APriority) {
    }

    internal override void Initialize() {
      base.Initialize();
      fStretching = true;
      fBoundsOffsetWidth = 0;
    }

    protected override void CreateParts() {
      base.CreateParts();
      AddPart(typeof(ObdelixPanePartBackButton), 0);
      AddPart(typeof(ObdelixPanePartNextButton), 1);
    }
  }
};
