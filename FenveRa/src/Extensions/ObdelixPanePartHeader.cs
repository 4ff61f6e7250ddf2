/*
 * Builds and paints the header strip that the main part uses when the owner's minimize region is
 * enabled. Its children depend on state: when minimized it holds a gallery plus an optional
 * minimize button and separator; otherwise it holds navigation buttons, a menu-and-caption part,
 * and optional close and minimize buttons, with separators only in the new design. The pane
 * background is painted before the base paint, and outside the minimized state the header reports
 * itself as the highlight part for any handle.
 */
using System;


using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace FenveRa.Extensions
{
  ///<summary>合成コントローラパートHeaderクラス</summary>
  internal class ObdelixPanePartHeader : ObdelixPanePart
  {
    public ObdelixPanePartHeader(ObdelixContainerPane AOwner, ObdelixPanePart AParent, int APriority) :
      base(AOwner, AParent, APriority) {
    }

    internal override void Initialize() {
      base.Initialize();
      // Margins come from the owner's skin offset for the header, and children are packed with no
      // gap between them.
      Point Offset = Owner.GetSkinPartOffset(ObdelixSkinPartKind.Header);
      SetBoundsOffset(Offset.X, Offset.Y);
      fIntervalOffset = 0;
    }

    protected override void CreateParts() {
      base.CreateParts();

      bool IsSep = Owner.EnableSeparator();

      //minimized state
      if (Owner.IsMinimizedState()) {
        // Both layouts use the same priorities (gallery 0, separator 1, button 2) but add the
        // parts in opposite order; the separator is added only alongside the minimize button.
        switch (Owner.PaneLayout) {
          case ObdelixPaneLayout.plVertical:
            if (Owner.EnableMinimizeButton()) {
              AddPart(typeof(ObdelixPanePartMinimizeButton), 2);
              if (IsSep) AddPart(typeof(ObdelixPanePartSeparator), 1);
            }
            AddPart(typeof(ObdelixPanePartGallery), 0);
            break;

          case ObdelixPaneLayout.plHorizontal:
            AddPart(typeof(ObdelixPanePartGallery), 0);
            if (Owner.EnableMinimizeButton()) {
              if (IsSep) AddPart(typeof(ObdelixPanePartSeparator), 1);
              AddPart(typeof(ObdelixPanePartMinimizeButton), 2);
            }
            break;
        }

        // Returns early so a minimized header never gets navigation, caption or close parts.
        return;
      }

      //Control form
      if (Owner.EnableNavigation()) {
        AddPart(typeof(ObdelixPanePartNavigateButtons), 0);
        if (Owner.NewDesign) {
          if (IsSep) AddPart(typeof(ObdelixPanePartSeparator), 4);
        }
      }

      AddPart(typeof(ObdelixPanePartMenuAndCaptionEx), 3);

      if (Owner.EnableClose()) {
        if (Owner.NewDesign) {
          if (IsSep) AddPart(typeof(ObdelixPanePartSeparator), 5);
        }
        AddPart(typeof(ObdelixPanePartCloseButton), 1);
      }

      if (Owner.EnableMinimizeButton()) {
        if (Owner.NewDesign) {
          if (IsSep) AddPart(typeof(ObdelixPanePartSeparator), 6);
        }
        AddPart(typeof(ObdelixPanePartMinimizeButton), 2);
      }
    }

    internal override void Paint(Graphics dc) {
      // Fills the whole header with the pane drawing before the base paint runs.
      Owner.DrawPane(dc, fBounds);

      base.Paint(dc);
    }

    internal override ObdelixPanePart GetHighlightPart(IntPtr formHandle) {
      if (Owner.IsMinimizedState()) {
        return base.GetHighlightPart(formHandle);
      }

      return this;
    }
  }
};
