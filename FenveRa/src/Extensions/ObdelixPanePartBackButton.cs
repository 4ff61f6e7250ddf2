/*
 * A Back button part for the pane: it stretches, cannot be dragged, sends clicks to the owner's
 * DoActionSelectBack, and is disabled when backward scrolling is unavailable.
 */
using System;


using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace FenveRa.Extensions
{
  ///<summary>合成コントローラパートBackボタンクラス</summary>
  internal class ObdelixPanePartBackButton : ObdelixPanePartButton
  {
    public ObdelixPanePartBackButton(ObdelixContainerPane AOwner, ObdelixPanePart AParent, int APriority) :
      base(AOwner, AParent, APriority) {
    }

    internal override void Initialize() {
      base.Initialize();
      fStretching = true;
      fEnableDrag = false;
      fPaneButton = ObdelixTaskPaneButton.Back;
      OnClick += new System.EventHandler(Owner.DoActionSelectBack);
    }

    /// <summary>
    /// Passes false to ask about the backward direction; the Next button passes true.
    /// </summary>
    protected override bool Disabled() {
      return !Owner.EnableScroll(false);
    }
  }
};
