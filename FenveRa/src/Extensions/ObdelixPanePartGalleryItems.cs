/*
 * Lays out a row or column of gallery items along the pane's layout direction, one per entry in
 * the owner's PaneItems, or a single item for the owner's control when that list is empty. On each
 * bounds update it drops items from the front while the rest overflow and the owner's StartIndex
 * allows it, then drops trailing items that do not fit, and writes the number skipped back to the
 * owner. It then gives each remaining item a rectangle and removes any item smaller than 17 pixels
 * on either side. Painting draws each item with a 2-pixel separator after every item but the last.
 */
using System;

using System.Collections;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace FenveRa.Extensions
{
  ///<summary>合成コントローラパートGallery要素コレクションクラス</summary>
  internal class ObdelixPanePartGalleryItems : ObdelixPanePart
  {
    /// <summary>
    /// Number of leading items removed in the last layout pass; copied to the owner's fStartIndex.
    /// </summary>
    int fStartIndex;
    /// <summary>
    /// Index of the last remaining item that fits; if even the first item fails at its default
    /// width, it stays Int32.MaxValue and no trailing item is trimmed.
    /// </summary>
    int fEndIndex;

    public ObdelixPanePartGalleryItems(ObdelixContainerPane AOwner, ObdelixPanePart AParent, int APriority) :
      base(AOwner, AParent, APriority) {
    }

    /// <summary>
    /// Sums widths from AIndex to the end, using DefaultWidth for the part whose IndexOf is the
    /// last position and RequiredWidth for the rest; e.g. required 40 and 40 plus a default of 20
    /// give 100. Interval offsets are not included.
    /// </summary>
    private int RequiredWidthFromIndex(int AIndex) {
      int Result = 0;
      for (int I = AIndex; I < fParts.Count; I++) {
        ObdelixPanePart Part = (ObdelixPanePart)fParts[I];
        if (Part.IndexOf() == fParts.Count - 1) {
          Result += Part.DefaultWidth;
        } else {
          Result += Part.RequiredWidth;
        }
      }
      return Result;
    }

    private void UpdateVisibleItemBounds() {
      fStartIndex = 0;
      fEndIndex = Int32.MaxValue;

      // Subtracts the margins at both ends of the layout direction: the height offset in vertical
      // layout, the width offset in horizontal.
      int AvailableWidth = Width;
      switch (Owner.PaneLayout) {
        case ObdelixPaneLayout.plVertical:
          AvailableWidth -= fBoundsOffsetHeight * 2;
          break;

        case ObdelixPaneLayout.plHorizontal:
          AvailableWidth -= fBoundsOffsetWidth * 2;
          break;
      }

      int TotalWidth = RequiredWidthFromIndex(0);

      // Removes and disposes the first item at most Owner.StartIndex times, and only while the
      // rest still overflow; e.g. a StartIndex of 3 where everything fits after two removals
      // leaves fStartIndex at 2.
      while ((fStartIndex < Owner.StartIndex) && (fParts.Count > 0) && (TotalWidth > AvailableWidth)) {
        fStartIndex++;
        ((ObdelixPanePart)fParts[0]).Dispose();
        fParts.RemoveAt(0);
        TotalWidth = RequiredWidthFromIndex(0);
      }

      int StartOffset = 0;
      // Each item takes its required width plus the interval. The first one that overflows is
      // retried at its default width and kept as the last visible item only if that fits. E.g.
      // available 100, interval 2, required 40 each: item 0 ends at 42 and item 1 at 84; item 2
      // needs 124 and then 104 at a default of 20, so fEndIndex is 1.
      for (int I = 0; I < fParts.Count; I++) {
        ObdelixPanePart Part = (ObdelixPanePart)fParts[I];
        int Width = Part.RequiredWidth;
        if (StartOffset + Width > AvailableWidth) {
          Width = Part.DefaultWidth;
          if (StartOffset + Width > AvailableWidth) break;

          fEndIndex = I;
          break;
        }
        StartOffset += Width + fIntervalOffset;
        fEndIndex = I;
      }

      //可視範囲外アイテムを破棄
      while ((fParts.Count > 0) && ((fParts.Count - 1) > fEndIndex)) {
        ((ObdelixPanePart)fParts[fParts.Count - 1]).Dispose();
        fParts.RemoveAt(fParts.Count - 1);
      }

      // Can be less than the owner's requested StartIndex when fewer removals were enough to fit.
      Owner.fStartIndex = fStartIndex;

      // Placement cursors, starting inside the margins.
      int FX = fBounds.Left + fBoundsOffsetWidth;
      int FY = fBounds.Top + fBoundsOffsetHeight;

      if (fParts.Count > 0) {
        for (int I = 0; I < fParts.Count; I++) {
          ObdelixPanePart Part = (ObdelixPanePart)fParts[I];
          int Width, Height;
          // In vertical layout the measured size is used transposed: the required width becomes
          // the rectangle's height down the column, and the required height becomes its width
          // across it.
          Part.GetRequiredSize(out Width, out Height);
          Rectangle PartBounds = new Rectangle(0, 0, 0, 0);
          switch (Owner.PaneLayout) {
            case ObdelixPaneLayout.plVertical:
              // Stretching parts fill the cross extent minus both width margins; others are
              // centred, e.g. bounds width 30 and a size of 20 give an X offset of 5 past FX.
              if (Part.fStretching) {
                Height = fBounds.Width - fBoundsOffsetWidth * 2;
                PartBounds.X = FX;
              } else {
                PartBounds.X = FX + (fBounds.Width - Height) / 2;
              };
              PartBounds.Y = FY;
              PartBounds.Width = Height;
              // New design clips each item to the space left before the bottom margin; old design
              // makes the last item take all of it, whatever its measured size.
              if (Owner.NewDesign) {
                PartBounds.Height = Width;
                if ((fBounds.Bottom - fBoundsOffsetHeight - PartBounds.Top) < Width) {
                  PartBounds.Height = fBounds.Bottom - fBoundsOffsetHeight - PartBounds.Top;
                }
              } else {
                if (I == fParts.Count - 1) {
                  PartBounds.Height = fBounds.Bottom - fBoundsOffsetHeight - PartBounds.Top;
                } else {
                  PartBounds.Height = Width;
                }
              }

              // The cursor only advances for a positive extent, so an item clipped to zero leaves
              // the next position unchanged.
              if (PartBounds.Height > 0) {
                FY = PartBounds.Bottom + fIntervalOffset;
              }
              break;

            // Mirror of the vertical case with X and Y exchanged and no transposing of the
            // measured size.
            case ObdelixPaneLayout.plHorizontal:
              PartBounds.X = FX;
              if (Part.fStretching) {
                Height = fBounds.Height - fBoundsOffsetHeight * 2;
                PartBounds.Y = FY;
              } else {
                PartBounds.Y = FY + (fBounds.Height - Height) / 2;
              };
              PartBounds.Height = Height;
              if (Owner.NewDesign) {
                PartBounds.Width = Width;
                if ((fBounds.Right - fBoundsOffsetWidth - PartBounds.Left) < Width) {
                  PartBounds.Width = fBounds.Right - fBoundsOffsetWidth - PartBounds.Left;
                }
              } else {
                if (I == fParts.Count - 1) {
                  PartBounds.Width = fBounds.Right - fBoundsOffsetWidth - PartBounds.Left;
                } else {
                  PartBounds.Width = Width;
                }
              }

              if (PartBounds.Width > 0) {
                FX = PartBounds.Right + fIntervalOffset;
              }
              break;
          }

          // Items narrower or shorter than 17 pixels are removed and disposed instead of being
          // given bounds.
          if ((PartBounds.Width < 17) || (PartBounds.Height < 17)) {
            fParts.Remove(Part);
            Part.Dispose();
          } else {
            Part.Bounds = PartBounds;
          }
        }
      }
    }

    protected override void UpdateBounds() {
      UpdateVisibleItemBounds();
    }

    /// <summary>
    /// With items, the result is the first item's default width plus the margins at both ends
    /// (height offsets in vertical layout, width offsets in horizontal); with no items, the stored
    /// default.
    /// </summary>
    public override int DefaultWidth {
      get {
        int Result = 0;
        if (fParts.Count > 0) {
          if (Owner.PaneLayout == ObdelixPaneLayout.plVertical) {
            Result = fBoundsOffsetHeight * 2 + Parts[0].DefaultWidth;
          } else {
            Result = fBoundsOffsetWidth * 2 + Parts[0].DefaultWidth;
          }
        } else {
          Result = fDefaultWidth;
        }
        return Result;
      }
    }

    internal override void Initialize() {
      base.Initialize();

      // Floating and stretching with zero margins, and a default height five pixels less than the
      // owner's header height.
      fFloating = true;
      fStretching = true;
      SetBoundsOffset(0, 0);
      fDefaultHeight = Owner.HeaderHeight - 5;
      // Items are spaced 1 pixel apart in the new design and 2 in the old.
      if (Owner.NewDesign) {
        fIntervalOffset = 1;
      } else {
        fIntervalOffset = 2;
      }
    }

    protected override void CreateParts() {
      base.CreateParts();

      System.Collections.ArrayList PaneItems = Owner.PaneItems;

      if ((PaneItems != null) && (PaneItems.Count > 0)) {
        //CreateParts from Pane items
        ObdelixPanePartGalleryItem P = null;

        // One item per pane entry, with a priority counting down from PaneItems.Count to 1, e.g.
        // 3, 2, 1 for three entries; each item gets that form's handle and its index.
        for (int I = 0; I < PaneItems.Count; I++) {
          ObdelixContainerForm ObdelixForm = (ObdelixContainerForm)PaneItems[I];
          P = (ObdelixPanePartGalleryItem)AddPart(typeof(ObdelixPanePartGalleryItem), PaneItems.Count - I);
          P.FormHandle = ObdelixForm.Param.FormHandle;
          P.IntCreateParts(I);
        }
      } else {
        //Control form OBDELIX form pane
        ObdelixPanePartGalleryItem P = (ObdelixPanePartGalleryItem)AddPart(typeof(ObdelixPanePartGalleryItem), 1);
        // Without pane items a single item is created; its handle stays zero unless the owner has
        // a control, whose handle is used instead.
        P.FormHandle = IntPtr.Zero;
        if (Owner.ObdelixControl != null) {
          P.FormHandle = Owner.ObdelixControl.ObdelixHandle;
        };
        P.IntCreateParts(0);
      }
    }

    internal override void Paint(Graphics dc) {
      for (int I = 0; I < fParts.Count; I++) {
        ObdelixPanePart Part = (ObdelixPanePart)fParts[I];
        Part.Paint(dc);

        // A 2-pixel separator is drawn just past each item except the last: below it in vertical
        // layout, to its right in horizontal.
        if (I < fParts.Count - 1) {
          Rectangle SeparatorBounds = Part.Bounds;
          switch (Owner.PaneLayout) {
            case ObdelixPaneLayout.plVertical:
              Utils.SetRect(ref SeparatorBounds, SeparatorBounds.Left, SeparatorBounds.Bottom,
                SeparatorBounds.Right, SeparatorBounds.Bottom + 2);
              break;

            case ObdelixPaneLayout.plHorizontal:
              Utils.SetRect(ref SeparatorBounds, SeparatorBounds.Right, SeparatorBounds.Top,
                SeparatorBounds.Right + 2, SeparatorBounds.Bottom);
              break;
          }
          Owner.DrawSeparator(dc, SeparatorBounds);
        }
      }

      // The base paint runs only after all items and separators are drawn.
      base.Paint(dc);
    }
  }
};
