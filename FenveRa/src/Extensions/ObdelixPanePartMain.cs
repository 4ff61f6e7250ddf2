/*
 * Top-level part of a pane that decides which of three children exist (header, splitter and form
 * area) and computes their rectangles from the owner's window layout, state and pane offsets. In
 * the hidden state only a splitter is created. Otherwise a header of the newer or older kind
 * appears when the header is visible, a splitter when the splitter is visible, and a form area
 * unless the pane is minimized or in client layout. The three child fields are reset whenever
 * parts are created or deleted, so UpdateBounds and Paint touch only children that exist. Painting
 * draws an optional shadow, then the header, splitter and form area in that order.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace FenveRa.Extensions
{
  ///<summary>合成コントローラパートMainクラス</summary>
  internal class ObdelixPanePartMain : ObdelixPanePart
  {
    /// <summary>
    /// Direct references to children also held in the base part list; each is null when that child
    /// was not created.
    /// </summary>
    private ObdelixPanePart fFormAreaPart;

    private ObdelixPanePart fSplitterPart;

    private ObdelixPanePart fHeaderPart;

    public ObdelixPanePartMain(ObdelixContainerPane AOwner, ObdelixPanePart AParent, int APriority) :
      base(AOwner, AParent, APriority) {
    }

    internal override void Initialize() {
      base.Initialize();
      // All defaults and offsets are zero, so the only inset applied to the children comes from
      // the owner's PaneOffset in UpdateBounds.
      fDefaultWidth = 0;
      fDefaultHeight = 0;
      fBoundsOffsetWidth = 0;
      fBoundsOffsetHeight = 0;
      fIntervalOffset = 0;
    }

    protected override void CreateParts() {
      base.CreateParts();

      // Cleared first so no reference to a child from an earlier build survives.
      fFormAreaPart = null;
      fSplitterPart = null;
      fHeaderPart = null;

      if (Owner.IsHiddenState()) {
        // Priorities used here: splitter 0, header 1, form area 2.
        fSplitterPart = new ObdelixPanePartSplitter(Owner, this, 0);
        AddPart(fSplitterPart);
      } else {
        if (Owner.IsHeaderVisible()) {
          // EnableMinimizeRegion chooses between ObdelixPanePartHeader and
          // ObdelixPanePartHeaderOlder.
          if (Owner.EnableMinimizeRegion()) {
            fHeaderPart = new ObdelixPanePartHeader(Owner, this, 1);
          } else {
            fHeaderPart = new ObdelixPanePartHeaderOlder(Owner, this, 1);
          }

          AddPart(fHeaderPart);
        }

        if (Owner.IsSplitterVisible()) {
          fSplitterPart = new ObdelixPanePartSplitter(Owner, this, 0);
          AddPart(fSplitterPart);
        }

        // No form area exists while minimized or in client layout, so the form area bounds
        // computed below are then unused.
        if ((!Owner.IsMinimizedState()) && (!Owner.IsClientLayout())) {
          fFormAreaPart = new ObdelixPanePartFormArea(Owner, this, 2);
          AddPart(fFormAreaPart);
        }
      }
    }

    /// <summary>
    /// Fields are cleared after base deletion so later bounds or paint calls skip the released
    /// children.
    /// </summary>
    protected override void DeleteParts() {
      base.DeleteParts();

      fFormAreaPart = null;
      fSplitterPart = null;
      fHeaderPart = null;
    }

    protected override void UpdateBounds() {
      OBDELIXWindowLayout Layout = Owner.FormLayout;
      OBDELIXRect PaneOffset = Owner.PaneOffset;

      //設定
      int Depth = 4;
      // Depth is 4 for the minimized strip and is replaced by the owner's SplitterDepth.Normal
      // otherwise; HeaderHeight stays 0 when the header is hidden, so every header shift below
      // collapses.
      int HeaderHeight = 0;
      if (Owner.IsHeaderVisible()) {
        HeaderHeight = Owner.HeaderHeight;
      }

      //Pane全体のバウンド
      Rectangle BaseBounds = new Rectangle(fBounds.Left + PaneOffset.Left, fBounds.Top + PaneOffset.Top,
          fBounds.Width - (PaneOffset.Left + PaneOffset.Right), fBounds.Height - (PaneOffset.Top + PaneOffset.Bottom));

      //分割線
      Rectangle SplitterBounds = BaseBounds;

      //ヘッダーのバウンド
      Rectangle HeaderBounds = BaseBounds;

      //最小枠
      if (Owner.IsHiddenState()) {
        //do nothing
      } else {
        // Minimized: the header becomes a strip HeaderHeight thick, and for Left, Right, Top and
        // Bottom a Depth-thick splitter sits beside it; e.g. Left with zero offsets, HeaderHeight
        // 24 and bounds (0,0,200,400) gives header (0,0,24,400) and splitter (24,0,4,400).
        if (Owner.IsMinimizedState()) {
          switch (Layout) {
            case OBDELIXWindowLayout.Left:
              HeaderBounds.Width = HeaderHeight;
              SplitterBounds.X = HeaderBounds.Right;
              SplitterBounds.Width = Depth;
              break;

            case OBDELIXWindowLayout.Right:
              // Right keeps the splitter at the left edge of the base bounds and puts the header
              // just after it; Bottom does the same vertically.
              HeaderBounds.X = HeaderBounds.X + Depth;
              HeaderBounds.Width = HeaderHeight;
              SplitterBounds.Width = Depth;
              break;

            case OBDELIXWindowLayout.Top:
              HeaderBounds.Height = HeaderHeight;
              SplitterBounds.Y = HeaderBounds.Bottom;
              SplitterBounds.Height = Depth;
              break;

            case OBDELIXWindowLayout.Bottom:
              HeaderBounds.Y = HeaderBounds.Y + Depth;
              HeaderBounds.Height = HeaderHeight;
              SplitterBounds.Height = Depth;
              break;

            // Dock layouts change only the header; DockRight and DockBottom align it to the far
            // edge, and the splitter keeps the full base bounds.
            case OBDELIXWindowLayout.DockLeft:
              HeaderBounds.Width = HeaderHeight;
              break;

            case OBDELIXWindowLayout.DockRight:
              HeaderBounds.X = HeaderBounds.Right - HeaderHeight;
              HeaderBounds.Width = HeaderHeight;
              break;

            case OBDELIXWindowLayout.DockTop:
              HeaderBounds.Height = HeaderHeight;
              break;

            case OBDELIXWindowLayout.DockBottom:
              HeaderBounds.Y = HeaderBounds.Bottom - HeaderHeight;
              HeaderBounds.Height = HeaderHeight;
              break;
          }
        } else {
          // Normal state; e.g. Left with Depth 5, HeaderHeight 24, zero offsets and bounds
          // (0,0,200,400) gives header (0,0,195,24), form area (0,24,195,376) and splitter
          // (195,0,5,400).
          Depth = Owner.SplitterDepth.Normal;
          switch (Layout) {
            case OBDELIXWindowLayout.Client:
              // In client layout the base bounds are not shrunk and the splitter takes the bottom
              // Depth rows; otherwise the base bounds start below the header.
              if (Owner.IsClientLayout()) {
                HeaderBounds.Height = HeaderHeight;
                SplitterBounds.Y = SplitterBounds.Bottom - Depth;
                SplitterBounds.Height = Depth;
              } else {
                HeaderBounds.Height = HeaderHeight;
                BaseBounds.Height -= HeaderHeight;
                BaseBounds.Y += HeaderHeight;
              }
              break;

            case OBDELIXWindowLayout.DockLeft:
              HeaderBounds.Height = HeaderHeight;
              // DockLeft trims the header by Depth but gives back the right pane offset, and the
              // form area ends at the header's right edge.
              HeaderBounds.Width = HeaderBounds.Width - Depth + PaneOffset.Right;
              BaseBounds = Rectangle.FromLTRB(BaseBounds.Left, BaseBounds.Y + HeaderHeight, HeaderBounds.Right, BaseBounds.Bottom);
              break;

            case OBDELIXWindowLayout.DockTop:
              HeaderBounds.Height = HeaderHeight;
              // DockTop keeps the full width and removes Depth minus the bottom offset from the
              // bottom of the form area.
              BaseBounds = Rectangle.FromLTRB(BaseBounds.Left, BaseBounds.Y + HeaderHeight, HeaderBounds.Right, BaseBounds.Bottom - (Depth - PaneOffset.Bottom));
              break;

            case OBDELIXWindowLayout.DockRight:
              // DockRight moves the left edge of both header and form area in by Depth minus the
              // left offset.
              HeaderBounds = Rectangle.FromLTRB(HeaderBounds.Left + (Depth - PaneOffset.Left), HeaderBounds.Top, HeaderBounds.Right, HeaderBounds.Top + HeaderHeight);
              BaseBounds = Rectangle.FromLTRB(HeaderBounds.Left, BaseBounds.Y + HeaderHeight, HeaderBounds.Right, BaseBounds.Bottom);
              break;

            case OBDELIXWindowLayout.DockBottom:
              // DockBottom shifts both header and form area down by Depth minus the top offset.
              HeaderBounds = new Rectangle(HeaderBounds.Left, HeaderBounds.Top + (Depth - PaneOffset.Top), HeaderBounds.Width, HeaderHeight);
              BaseBounds = Rectangle.FromLTRB(HeaderBounds.Left, BaseBounds.Y + (Depth - PaneOffset.Top) + HeaderHeight, HeaderBounds.Right, BaseBounds.Bottom);
              break;

            case OBDELIXWindowLayout.Left:
              HeaderBounds.Width -= Depth;
              HeaderBounds.Height = HeaderHeight;
              BaseBounds.Height -= HeaderHeight;
              BaseBounds.Y += HeaderHeight;
              BaseBounds.Width -= Depth;
              SplitterBounds.X = SplitterBounds.Right - Depth;
              SplitterBounds.Width = Depth;
              break;

            // Right mirrors Left: the splitter stays at the left edge, and the header and form
            // area start Depth pixels to its right.
            case OBDELIXWindowLayout.Right:
              HeaderBounds.Width -= Depth;
              HeaderBounds.X += Depth;
              HeaderBounds.Height = HeaderHeight;
              BaseBounds.Height -= HeaderHeight;
              BaseBounds.Y += HeaderHeight;
              BaseBounds.Width -= Depth;
              BaseBounds.X += Depth;
              SplitterBounds.Width = Depth;
              break;

            // Top reserves the bottom Depth rows for the splitter and removes them, with the
            // header, from the form area.
            case OBDELIXWindowLayout.Top:
              HeaderBounds.Height = HeaderHeight;
              BaseBounds.Height -= (HeaderHeight + Depth);
              BaseBounds.Y += HeaderHeight;
              SplitterBounds.Y = SplitterBounds.Bottom - Depth;
              SplitterBounds.Height = Depth;
              break;

            // Bottom puts the splitter at the top and pushes the header and form area below it.
            case OBDELIXWindowLayout.Bottom:
              SplitterBounds.Height = Depth;
              HeaderBounds.Y = HeaderBounds.Y + Depth;
              HeaderBounds.Height = HeaderHeight;
              BaseBounds.Height -= (HeaderHeight + Depth);
              BaseBounds.Y += Depth + HeaderHeight;
              break;

            // Any layout not listed leaves all three rectangles at the offset base bounds.
            default:
              break;
          }
        }
      }

      if (fFormAreaPart != null) fFormAreaPart.Bounds = BaseBounds;
      if (fHeaderPart != null) fHeaderPart.Bounds = HeaderBounds;
      if (fSplitterPart != null) fSplitterPart.Bounds = SplitterBounds;
    }

    internal override void Paint(Graphics dc) {
      // New design with a dock layout only: the shadow surrounds the header, or the form area when
      // there is no header, and extends down to the form area's bottom.
      if (Owner.NewDesign && Owner.IsDockLayout()) {
        OBDELIXRect POffset = Owner.PaneOffset;

        Rectangle RctHeader = Rectangle.Empty;
        if (fHeaderPart != null) {
          RctHeader = fHeaderPart.fBounds;
        } else if (fFormAreaPart != null) {
          RctHeader = fFormAreaPart.fBounds;
        }

        int shadowBottom = RctHeader.Bottom;
        if (fFormAreaPart != null) {
          shadowBottom = fFormAreaPart.fBounds.Bottom;
        }
        Rectangle SdcRect = Rectangle.FromLTRB(RctHeader.Left, RctHeader.Top, RctHeader.Right, shadowBottom);
        // E.g. header (10,0,180,24) with a form area bottom of 400 gives a shadow from (6,-4) to
        // (194,404).
        SdcRect.Inflate(4, 4);
        Owner.DrawShadow(dc, SdcRect, ObdelixSkinPartKind.Shadow);
      }

      // Children are painted after the shadow, in the order header, splitter, form area.
      if (fHeaderPart != null) fHeaderPart.Paint(dc);
      if (fSplitterPart != null) fSplitterPart.Paint(dc);
      if (fFormAreaPart != null) fFormAreaPart.Paint(dc);
    }
  }
};
