/*
 * A Close button part for the pane header: it stretches, cannot be dragged, and each click is
 * forwarded to the owner's DoActionCloseForm handler after base initialization has run.
 */
using System;


using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace FenveRa.Extensions
{
  ///<summary>合成コントローラパートCloseボタンクラス</summary>
  internal class ObdelixPanePartCloseButton : ObdelixPanePartButton
  {
    public ObdelixPanePartCloseButton(ObdelixContainerPane AOwner, ObdelixPanePart AParent, int APriority) :
      base(AOwner, AParent, APriority) {
    }

    internal override void Initialize() {
      base.Initialize();
      fStretching = true;
      fEnableDrag = false;
      fPaneButton = ObdelixTaskPaneButton.Close;
      OnClick += new System.EventHandler(Owner.DoActionCloseForm);
    }
  }
};
