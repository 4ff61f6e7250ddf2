/*
 * Implements the splitter strip of a pane and the small button that sits on it. The strip creates
 * its button only when not minimized and either the split button is visible or the pane is hidden.
 * Hit-testing checks the button first, with its bounds grown by one pixel, before the strip.
 * Hovering the strip sets a split cursor by layout, pressing it asks the owner for a splitter
 * ruler, and both a click on the button and a double-click on the strip are tied to the owner's
 * DoActionHide. In the hidden state the button covers the whole strip.
 */
using System;


using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace FenveRa.Extensions
{
  /// <summary>
  /// ドッキングクラス
  /// </summary>
  internal class ObdelixPanePartSplitterButton : ObdelixPanePart
  {
    /// <summary>
    /// ドッキングクラスのインスタンスを初期化する
    /// </summary>
    public ObdelixPanePartSplitterButton(ObdelixContainerPane AOwner, ObdelixPanePart AParent, int APriority) :
      base(AOwner, AParent, APriority) {
    }

    /// <summary>
    /// 初期化
    /// </summary>
    internal override void Initialize() {
      base.Initialize();
      fEnableDrag = false;
      // A single click here calls DoActionHide, the same handler the strip attaches to
      // double-click.
      OnClick += new System.EventHandler(this.Owner.DoActionHide);
    }

    /// <summary>
    /// 描画
    /// </summary>
    /// <param name="dc"></param>
    internal override void Paint(Graphics dc) {
      Owner.DrawSplitterButton(dc, fBounds, fState);
    }

    internal override void DoMouseHover(object Sender, int Param, System.Drawing.Point MousePt) {
      base.DoMouseHover(Sender, Param, MousePt);
      // Resets the cursor to the default on mouse move, whereas the strip shows a split cursor.
      if (Param == (int)Messages.WM_MOUSEMOVE) {
        Owner.SetMouseCursor(Cursors.Default);
      }
    }
  }


  /// <summary>
  /// ドッキングクラス
  /// </summary>
  internal class ObdelixPanePartSplitter : ObdelixPanePart
  {
    /// <summary>
    /// スプリッタ ボタン
    /// </summary>
    private ObdelixPanePartSplitterButton fSplitterButton;

    /// <summary>
    /// ドッキングクラスのインスタンスを初期化する
    /// </summary>
    public ObdelixPanePartSplitter(ObdelixContainerPane AOwner, ObdelixPanePart AParent, int APriority) :
      base(AOwner, AParent, APriority) {
    }

    internal override void Initialize() {
      base.Initialize();
      fEnableDrag = false;
      // DoMouseDblClick forwards to the base only when a button exists.
      OnDblClick += new System.EventHandler(Owner.DoActionHide);
    }

    protected override void CreateParts() {
      base.CreateParts();

      // Reset before rebuilding; the field stays null when minimized or when neither condition
      // holds.
      fSplitterButton = null;

      if (!Owner.IsMinimizedState()) {
        if (Owner.IsSplitButtonVisible() || Owner.IsHiddenState()) {
          fSplitterButton = new ObdelixPanePartSplitterButton(Owner, this, 0);
          AddPart(fSplitterButton);
        }
      }
    }

    protected override void DeleteParts() {
      base.DeleteParts();
      fSplitterButton = null;
    }

    /// <summary>
    /// E.g. button (10,40,5,36) grows to (9,39,7,38) and accepts x from 9 to 15 and y from 39 to
    /// 76.
    /// </summary>
    internal override ObdelixPanePart FindPart(Point ACursorPos) {
      ObdelixPanePart Result = null;

      if (fSplitterButton != null) {
        Rectangle ButtonBounds = fSplitterButton.Bounds;
        ButtonBounds.Inflate(1, 1);
        if (ButtonBounds.Contains(ACursorPos)) {
          Result = fSplitterButton;
        }
      }

      // Falls back to the strip itself, and returns null when the point is outside both.
      if (Result == null) {
        if (fBounds.Contains(ACursorPos)) {
          Result = this;
        }
      }

      return Result;
    }

    internal override ObdelixTaskPaneButtonState State {
      get {
        return base.State;
      }

      // Writes fState directly without the base setter; setting the same state again does nothing,
      // and a change to Normal restores the default cursor.
      set {
        if (fState != value) {
          fState = value;
          if (fState == ObdelixTaskPaneButtonState.Normal) {
            Owner.SetMouseCursor(Cursors.Default);
          }
        }
      }
    }

    internal override void DoMouseHover(object Sender, int Param, System.Drawing.Point MousePt) {
      base.DoMouseHover(Sender, Param, MousePt);
      if (Param == (int)Messages.WM_MOUSEMOVE) {
        // Left and Right show VSplit, Top and Bottom HSplit; dock and any other layouts keep the
        // default cursor.
        Cursor FCursor = Cursors.Default;
        switch (Owner.FormLayout) {
          case OBDELIXWindowLayout.Left:
          case OBDELIXWindowLayout.Right:
            FCursor = Cursors.VSplit;
            break;

          case OBDELIXWindowLayout.Top:
          case OBDELIXWindowLayout.Bottom:
            FCursor = Cursors.HSplit;
            break;
        }
        Owner.SetMouseCursor(FCursor);
      }
    }

    internal override void DoMouseDown(object Sender, int Param, Point MousePt) {
      base.DoMouseDown(Sender, Param, MousePt);
      // After the base handling, passes the strip's current bounds to the owner to create the
      // splitter ruler.
      Owner.CreateSplitterRuler(fBounds);
    }

    /// <summary>
    /// マウスダブルクリック
    /// </summary>
    internal override void DoMouseDblClick(object Sender, int Param, Point MousePt) {
      // Double-clicks on a strip without a button are dropped before reaching the base.
      if (fSplitterButton != null) {
        base.DoMouseDblClick(Sender, Param, MousePt);
      }
    }

    /// <summary>
    /// The button is 36 long and SplitterDepth.Normal thick, centred along the strip and placed at
    /// its start across it; e.g. Left with strip height 400 at top 50 gives Y = 400/2 - 18 + 50 =
    /// 232.
    /// </summary>
    protected override void UpdateBounds() {
      if (fSplitterButton != null) {
        Rectangle ButtonBounds;
        if (Owner.IsHiddenState()) {
          ButtonBounds = fBounds;
        } else {
          int FW = fBounds.Width;
          int FH = fBounds.Height;

          switch (Owner.FormLayout) {
            case OBDELIXWindowLayout.Left:
            case OBDELIXWindowLayout.Right:
              ButtonBounds = new Rectangle(0, FH / 2 - 18,
                Owner.SplitterDepth.Normal, 36);
              break;

            case OBDELIXWindowLayout.Top:
            case OBDELIXWindowLayout.Bottom:
              ButtonBounds = new Rectangle(FW / 2 - 18, 0,
                36, Owner.SplitterDepth.Normal);
              break;

            default:
              // Other layouts get an empty rectangle that is still moved to the strip's top-left
              // corner.
              ButtonBounds = new Rectangle(0, 0, 0, 0);
              break;
          }

          ButtonBounds.X += fBounds.Left;
          ButtonBounds.Y += fBounds.Top;
        }
        fSplitterButton.Bounds = ButtonBounds;
      }
    }

    internal override void Paint(Graphics dc) {
      // The strip is drawn first, then its button over it.
      Owner.DrawSplitter(dc, fBounds);
      if (fSplitterButton != null) {
        fSplitterButton.Paint(dc);
      }
    }
  }
};
