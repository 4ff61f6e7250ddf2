/*
 * Holds the list of ADXCTPItem panes and the two hooks that drive their splitters. A WH_MOUSE hook
 * picks the pane whose splitter strip contains the cursor on a left-button press, captures the
 * mouse and forwards down, move and up to that pane, which is kept in fItem between calls. A
 * WH_CALLWNDPROC hook watches WM_SETCURSOR so the strip shows a resize cursor. AddCTP, DeleteCTP
 * and UpdateCTP create, hide and resize panes, keyed by dock position and host window handle.
 * Unmanaged buffers from items collect in lostPointers and are freed only in Dispose.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;

using System.Windows.Forms;
using System.Drawing;

namespace FenveRa.Extensions {

  // Элементы управления для работы с панелями
  internal class ADXCTPItems {
    private ArrayList panes;

    private WindowsAPI.CustomHook mouseHook;
    private WindowsAPI.CustomHook messageHook;

    /// <summary>
    /// Pane being dragged: set on button-down when the press hits a splitter strip, cleared on
    /// button-up.
    /// </summary>
    private ADXCTPItem fItem;
    /// <summary>
    /// While AddCTP runs, holds the position being added; 255 is the idle value set at construction
    /// and after every AddCTP.
    /// </summary>
    private int updatingPosition = 255;

    private ADXCTPIntercept ctpIntercept;

    internal ArrayList lostPointers;


    internal ADXCTPItems() {
      panes = new ArrayList();
      lostPointers = new ArrayList();

      mouseHook = new WindowsAPI.CustomHook(WindowsAPI.HookType.WH_MOUSE);
      mouseHook.OnCallHook += OnCallMouseHook;

      messageHook = new WindowsAPI.CustomHook(WindowsAPI.HookType.WH_CALLWNDPROC);
      messageHook.OnCallHook += OnCallWndProcHook;

      ctpIntercept = new ADXCTPIntercept();

      updatingPosition = 255;
    }

    internal void Dispose() {
      if (ctpIntercept != null) {
        ctpIntercept.Dispose();
        ctpIntercept = null;
      }

      // Each hook is unsubscribed before it is disposed; every nonzero buffer in lostPointers is
      // freed and both lists are dropped.
      if (messageHook != null) {
        messageHook.OnCallHook -= OnCallWndProcHook;
        messageHook.Dispose();
        messageHook = null;
      }
      if (mouseHook != null) {
        mouseHook.OnCallHook -= OnCallMouseHook;
        mouseHook.Dispose();
        mouseHook = null;
      }

      if (panes != null) {
        foreach (ADXCTPItem item in panes) {
          if (item != null) item.Dispose();
        }
        panes.Clear();
        panes = null;
      }

      if (lostPointers != null) {
        foreach (IntPtr i in lostPointers) {
          if (i != IntPtr.Zero) {
            Marshal.FreeHGlobal(i);
          }
        }
        lostPointers.Clear();
        lostPointers = null;
      }

    }


    //панели управления
    internal ArrayList Panes {
      get {
        return panes;
      }
    }


    //возвращает указатель найденной панели
    internal ADXCTPItem GetItem(ObdelixDockPosition position, IntPtr hostHandle) {
      ADXCTPItem ret = null;
      //поиск элемента
      foreach (ADXCTPItem item in panes) {
        if (item != null && item.HostHandle == hostHandle && position == item.Position) {
          ret = item;
          break;
        }
      }

      return ret;
    }


    /// <summary>
    /// Strips are computed from live window rectangles in screen coordinates, matching
    /// Control.MousePosition.
    /// </summary>
    internal ADXCTPItem GetItem(Point mousePt, IntPtr hostHandle) {
      ADXCTPItem ret = null;
      //поиск элемента
      Rectangle rect;
      foreach (ADXCTPItem item in panes) {
        if (item != null && item.HostHandle == hostHandle) {
          rect = item.SplitterRect;
          if (rect.Contains(mousePt)) {
            ret = item;
            break;
          }
        }
      }
      return ret;
    }


    internal int OnCallMouseHook(IntPtr wParam, IntPtr lParam, ref bool handled) {
      WindowsAPI.MOUSEHOOKSTRUCT hookStruct;
      Point mousePt = new Point(0, 0);

      if (lParam != IntPtr.Zero) {
        hookStruct = (WindowsAPI.MOUSEHOOKSTRUCT)Marshal.PtrToStructure(lParam, typeof(WindowsAPI.MOUSEHOOKSTRUCT));

        switch ((int)wParam) {
          case (int)WindowsAPI.WindowsMessages.WM_LBUTTONDOWN:
          // A double-click is treated like a press, so it can also start a drag.
          case (int)WindowsAPI.WindowsMessages.WM_LBUTTONDBLCLK:

            mousePt = Control.MousePosition;

            fItem = GetItem(mousePt, WindowsAPI.GetActiveWindow());
            if (fItem != null) {
              // Directs mouse input to the pressed window so the hook keeps seeing moves and the
              // release while dragging.
              WindowsAPI.SetCapture(hookStruct.hwnd);
              fItem.DoSplitterDown(0, mousePt);
            }
            break;

          case (int)WindowsAPI.WindowsMessages.WM_MOUSEMOVE:
            mousePt = Control.MousePosition;

            if (fItem != null) {
              // The hit-test code is passed through; the ruler tracks moves only when it equals 1.
              fItem.DoSplitterMove((int)hookStruct.wHitTestCode, mousePt);
            }
            break;

          case (int)WindowsAPI.WindowsMessages.WM_LBUTTONUP:
            if (fItem != null) {
              // The point passed here is not updated; the resize uses the offset the ruler stored
              // during the moves.
              fItem.DoSplitterUp(0, mousePt);
              fItem = null;
              WindowsAPI.ReleaseCapture();
            }
            break;
        }

      }

      return 0;
    }


    internal int OnCallWndProcHook(IntPtr wParam, IntPtr lParam, ref bool handled) {
      if (lParam != IntPtr.Zero) {
        WindowsAPI.CWPSTRUCT s = (WindowsAPI.CWPSTRUCT)Marshal.PtrToStructure(lParam, typeof(WindowsAPI.CWPSTRUCT));

        if (s.message == (int)WindowsAPI.WindowsMessages.WM_SETCURSOR) {
          // Only a hit-test code of 1 in the low word of lParam leads to a pane lookup.
          int uiHit = (int)s.lParam & 0xFFFF;
          if (uiHit == 1) {
            Point mousePt = Control.MousePosition;
            ADXCTPItem pane = GetItem(mousePt, WindowsAPI.GetActiveWindow());
            if (pane != null) {
              pane.DoSplitterSetCursor(s.hWnd);
            }
          }
        }
      }

      return 0;
    }



    internal int AddCTP(object CTPFactory, object CTPParentWindow, ADXCTPParams CTPParam) {
      // This initial value is returned when the position is already being added, the factory is
      // null or a pane already exists.
      int result = -2147467262;

      // Prevents a re-entrant add for the same position; the finally block always restores the
      // idle value.
      if (updatingPosition != (int)CTPParam.position) {
        try {
          updatingPosition = (int)CTPParam.position;

          if (CTPFactory != null) {

            // The host key is the parent's OLE window, or the active window when that is zero.
            IntPtr handle = WindowsAPI.GetOLEWindow(CTPParentWindow);
            if (handle == IntPtr.Zero) {
              handle = WindowsAPI.GetActiveWindow();
            }

            ADXCTPItem item = GetItem(CTPParam.position, handle);
            if (item == null) {

              CustomTaskPane ctp = null;

              // The intercept is active only around CreateCTP and is removed in the finally block
              // even if creation throws.
              ctpIntercept.SetHook();
              try {
                object res = (CTPFactory as ICTPFactory).CreateCTP(Utils.ServiceCTPProgID, Utils.ServiceCTPCaption, CTPParentWindow);

                // Getting a unique wrapper gives this item its own object; Release balances the
                // reference added by GetIUnknownForObject.
                IntPtr ip = Marshal.GetIUnknownForObject(res);
                try {
                  ctp = (CustomTaskPane)Marshal.GetUniqueObjectForIUnknown(ip);
                } finally {
                  Marshal.Release(ip);
                }


              } finally {
                ctpIntercept.UnSetHook();
              }

              if (ctp != null) {
                panes.Add(new ADXCTPItem(this, ctp, handle, CTPParam));
                result = WindowsAPI.S_OK;
              } else {
                result = -2147467261;
              }
            }
          }
        } finally {
          updatingPosition = 255;
        }
      }
      return result;
    }

    /// <summary>
    /// Hides the pane instead of deleting it. The resulting visibility event runs DoHide, which
    /// releases the item, unless the app window refuses the hide. The method always returns 0.
    /// </summary>
    internal int DeleteCTP(ObdelixDockPosition position, object CTPParentWindow) {
      IntPtr handle = WindowsAPI.GetOLEWindow(CTPParentWindow);
      if (handle == IntPtr.Zero) {
        handle = WindowsAPI.GetActiveWindow();
      }

      ADXCTPItem item = GetItem(position, handle);
      if (item != null) {
        item.Visible = false;
      }

      return 0;
    }

    /// <summary>
    /// Unlike AddCTP and DeleteCTP, there is no fallback to the active window. An unknown update
    /// type leaves the item unchanged but still returns S_OK.
    /// </summary>
    internal int UpdateCTP(object CTPParentWindow, ADXCTPParams CTPParam) {
      int result = -2147467262;

      IntPtr handle = WindowsAPI.GetOLEWindow(CTPParentWindow);
      if (handle == IntPtr.Zero) {
        return -2147024890;
      }

      ADXCTPItem item = GetItem(CTPParam.position, handle);
      if (item != null) {
        switch ((ADXCTPUpdateParamType)CTPParam.pType) {
          // задание размера панели относительно текущего
          case ADXCTPUpdateParamType.UpdateSize:
            item.UpdateSize(CTPParam.size);
            break;

          // задание размера панели в пикселах
          case ADXCTPUpdateParamType.SetSize:
            item.SetSize(CTPParam.size);
            break;

          // доступ к сплиттеру
          case ADXCTPUpdateParamType.SetSplitter:
            item.EnableSplitter = (CTPParam.splitter != 0);
            break;
        }
        result = WindowsAPI.S_OK;
      }

      return result;
    }

  }



}
