/*
 * A Next button part: it stretches, cannot be dragged, sends clicks to the owner's
 * DoActionSelectNext, and is disabled when forward scrolling is unavailable.
 */
using System;


using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace FenveRa.Extensions
{
  ///<summary>合成コントローラパートNextボタンクラス</summary>
  internal class ObdelixPanePartNextButton : ObdelixPanePartButton
  {
    public ObdelixPanePartNextButton(ObdelixContainerPane AOwner, ObdelixPanePart AParent, int APriority) :
      base(AOwner, AParent, APriority) {
    }

    internal override void Initialize() {
      base.Initialize();
      fStretching = true;
      fEnableDrag = false;
      fPaneButton = ObdelixTaskPaneButton.Next;
      OnClick += new System.EventHandler(Owner.DoActionSelectNext);
    }

    /// <summary>
    /// Passes true to ask about the forward direction; the Back button passes false.
    /// </summary>
    protected override bool Disabled() {
      return !Owner.EnableScroll(true);
    }
  }
};
