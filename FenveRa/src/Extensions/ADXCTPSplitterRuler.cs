/*
 * Draws and tracks one splitter drag for an ADXCTPItem. DoMouseDown shifts the splitter strip from
 * screen coordinates to host-window coordinates and draws an inverted bar. Each accepted move
 * inverts the bar again at the old offset to erase it, then draws it at the new one. DoMouseUp
 * erases the last bar, keeps the final offset along the resize axis and passes it to
 * ADXCTPItem.UpdateSize. The pane's app window is asked to accept each move before it is drawn.
 */
using System;
using System.Windows.Forms;

using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace FenveRa.Extensions {
  // контрол для перемещения по сплиттеру управляет методами рисования элементов
  internal class ADXCTPSplitterRuler {

    private ADXCTPItem owner;

    private Rectangle splitterBounds;
    private Point splitterPos = new Point(0, 0);
    private Point oldPos = new Point(0, 0);
    private Point downPos = new Point(0, 0);
    private Rectangle moveRect = new Rectangle(0, 0, 0, 0);

    /// <summary>
    /// mouseDown and splitMove are set on press; mouseDown is cleared on release, and moves need
    /// both flags.
    /// </summary>
    private bool mouseDown;
    private bool splitMove;


    internal ADXCTPSplitterRuler(ADXCTPItem AOwner, Rectangle ASplitterBounds) {
      owner = AOwner;
      splitterBounds = ASplitterBounds;
    }

    internal void Dispose() {
    }


    // перемещение сплиттера
    internal virtual void DrawMoveSplitter(Point aPos, Rectangle ARect, bool MoveSplitter) {

      // A window DC covers the non-client area, matching moveRect, which is measured from the
      // window rectangle.
      IntPtr hdc = WindowsAPI.GetWindowDC(owner.HostHandle);

      Size rectEx = new Size(ARect.Width, ARect.Height);
      switch (owner.Position) {
        case ObdelixDockPosition.dockLeft:
        case ObdelixDockPosition.dockRight:
          // PATINVERT XORs the area, so drawing the same bar twice restores the pixels; this is
          // how the bar is erased.
          WindowsAPI.PatBlt(hdc, ARect.Left + aPos.X, ARect.Top, rectEx.Width + 1, rectEx.Height, WindowsAPI.PATINVERT);
          // Only the mouse-up draw records the offset, keeping just the component along the resize
          // axis.
          if (MoveSplitter)
            splitterPos = new Point(aPos.X, 0);
          break;
        case ObdelixDockPosition.dockTop:
        case ObdelixDockPosition.dockBottom:
          WindowsAPI.PatBlt(hdc, ARect.Left, ARect.Top + aPos.Y, rectEx.Width, rectEx.Height + 1, WindowsAPI.PATINVERT);
          if (MoveSplitter)
            splitterPos = new Point(0, aPos.Y);
          break;
      }

      WindowsAPI.ReleaseDC(owner.HostHandle, hdc);
    }


    // проверка разрешения на перемещение сплиттерра
    internal bool VerifyConstrains(Point pt) {
      // pt is the offset from the press point. It is copied into unmanaged memory and sent
      // synchronously, then freed. Any reply other than resOk rejects the move; with no owner,
      // moves are allowed.
      bool ret = true;
      if (owner != null) {
        WindowsAPI.POINT point = WindowsAPI.GetApiPoint(pt);
        IntPtr ptr = Marshal.AllocHGlobal(Marshal.SizeOf(point));
        Marshal.StructureToPtr(point, ptr, false);

        int resValue = (int)SubclassMessages.msgObdelixCommand.SendMessage(owner.AppHandle, (IntPtr)ADXCTPCommandParamType.CanResizingCustomTaskPane, ptr);
        if (resValue != SubclassMessages.resOk) {
          ret = false;
        }

        Marshal.FreeHGlobal(ptr);
      }

      return ret;
    }


    internal void DoMouseDown(int AParam, Point AMousePt) {
      oldPos = new Point(0, 0);
      splitterPos = new Point(0, 0);
      mouseDown = true;
      downPos = AMousePt;
      moveRect = splitterBounds;

      //приведение окна
      WindowsAPI.RECT rect;
      WindowsAPI.GetWindowRect(owner.HostHandle, out rect);
      // Example: a strip at screen (300,100) on a host window at (50,40) becomes (250,60).
      moveRect.Offset(-rect.Left, -rect.Top);

      //начать работу с сплиттером
      splitMove = true;

      //освободить управление
      DrawMoveSplitter(oldPos, moveRect, false);

    }

    internal void DoMouseMove(int AParam, Point AMousePt) {
      // AParam is the hook's hit-test code; only 1 is tracked.
      if (AParam == 1) {
        if (mouseDown && splitMove) {
          // Example: pressed at X = 300 and now at 260 gives an offset of -40.
          Point newPos = new Point(AMousePt.X - downPos.X, AMousePt.Y - downPos.Y);

          //проверить возможность перемещения
          if (VerifyConstrains(newPos)) {
            //стереть старое положение
            DrawMoveSplitter(oldPos, moveRect, false);
            //провести отрисовку
            DrawMoveSplitter(newPos, moveRect, false);
            oldPos = newPos;
          }
        }
      }
    }

    internal void DoMouseUp(int AParam, Point AMousePt) {
      if (splitMove) {
        mouseDown = false;
        //освободить сплитер стереть контрол
        DrawMoveSplitter(oldPos, moveRect, true);
        owner.UpdateSize(splitterPos);
        splitterPos = new Point(0, 0);
      }
    }

  }
}
