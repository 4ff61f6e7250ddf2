/*
 * A stretching, non-draggable Minimize button whose default size comes from the owner's
 * GetButtonSize and whose clicks call DoActionMinimize. In the new design it is drawn with the
 * button kind's index unchanged. In the old design that index is shifted by 0 to 3 according to
 * the window layout and whether the pane is minimized, so the owner's DrawButtonMinimize receives
 * a different index for each direction.
 */
using System;


using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace FenveRa.Extensions
{
  ///<summary>合成コントローラパートMinimizeボタンクラス</summary>
  internal class ObdelixPanePartMinimizeButton : ObdelixPanePartButton
  {
    public ObdelixPanePartMinimizeButton(ObdelixContainerPane AOwner, ObdelixPanePart AParent, int APriority) :
      base(AOwner, AParent, APriority) {
    }

    internal override void Initialize() {
      base.Initialize();
      fEnableDrag = false;
      fStretching = true;
      fPaneButton = ObdelixTaskPaneButton.Minimize;
      // Fills the default width and height by reference after base initialization, replacing
      // whatever the base set.
      Owner.GetButtonSize(ObdelixTaskPaneButton.Minimize, ref fDefaultWidth, ref fDefaultHeight);
      OnClick += new System.EventHandler(Owner.DoActionMinimize);
    }

    internal override void Paint(Graphics dc) {
      int ButtonIndex = (int)fPaneButton;
      if (Owner.NewDesign) {
        Owner.DrawButtonMinimize(dc, fBounds, ButtonIndex, State, 1f);
      } else {
        // Minimized: Left or DockLeft adds 1, Bottom 2, Top 3. Normal: Right adds 1, Top 2, Bottom
        // 3. Other layouts add nothing; e.g. minimized Top gives the base index plus 3.
        if (Owner.IsMinimizedState()) {
          switch (Owner.FormLayout) {
            case OBDELIXWindowLayout.Left:
            case OBDELIXWindowLayout.DockLeft:
              ButtonIndex += 1;
              break;

            case OBDELIXWindowLayout.Top:
            case OBDELIXWindowLayout.DockTop:
              ButtonIndex += 3;
              break;

            case OBDELIXWindowLayout.Bottom:
            case OBDELIXWindowLayout.DockBottom:
              ButtonIndex += 2;
              break;

            default:
              break;
          }
        } else {
          switch (Owner.FormLayout) {
            case OBDELIXWindowLayout.Right:
            case OBDELIXWindowLayout.DockRight:
              ButtonIndex += 1;
              break;

            case OBDELIXWindowLayout.Top:
            case OBDELIXWindowLayout.DockTop:
              ButtonIndex += 2;
              break;

            case OBDELIXWindowLayout.Bottom:
            case OBDELIXWindowLayout.DockBottom:
              ButtonIndex += 3;
              break;

            default:
              break;
          }
        }
        Owner.DrawButtonMinimize(dc, fBounds, ButtonIndex, State, 1f);
      }
    }
  }
};
