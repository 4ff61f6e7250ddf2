/*
 * A Menu button part that keeps the base button's stretch and drag settings and sends each click
 * to the owner's DoActionMenuOpen handler.
 */
using System;


using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace FenveRa.Extensions
{
  ///<summary>合成コントローラパートMenuボタンクラス</summary>
  internal class ObdelixPanePartMenuButton : ObdelixPanePartButton
  {
    public ObdelixPanePartMenuButton(ObdelixContainerPane AOwner, ObdelixPanePart AParent, int APriority) :
      base(AOwner, AParent, APriority) {
    }

    internal override void Initialize() {
      base.Initialize();
      fPaneButton = ObdelixTaskPaneButton.Menu;
      OnClick += new System.EventHandler(Owner.DoActionMenuOpen);
    }
  }

};
