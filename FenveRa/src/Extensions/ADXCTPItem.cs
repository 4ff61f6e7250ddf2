/*
 * Wraps one custom task pane docked on one edge of a host window, sizing it from the given
 * parameters and following its show and hide through pane events. When the pane is hidden, its
 * state is marshalled into unmanaged memory and passed to Utils.SendMessageFindWindows, and the
 * item then removes itself from the owning ADXCTPItems list and disposes. The owner's mouse hook
 * drives the DoSplitter methods, which create an ADXCTPSplitterRuler lazily for one drag and
 * dispose it on button-up; the ruler feeds the drag offset back into UpdateSize.
 * ADXCTPSplitterSubclass is attached to a window just long enough to answer one WM_SETCURSOR with
 * a split cursor.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

using System.Windows.Forms;
using System.Drawing;

namespace FenveRa.Extensions {
  internal class ADXCTPSplitterSubclass : WindowsAPI.CustomSubclass {
    internal ADXCTPSplitterSubclass() : base() {
    }

    public override IntPtr Handle {
      get {
        return base.Handle;
      }
      set {
        // Re-subclasses only when the handle actually changes and the new value is a live window
        // or zero; OnMessageHandler sets zero to detach after a single message.
        if (value != handle) {
          if (WindowsAPI.IsWindow(value) || value == IntPtr.Zero) {
            SetProc(value);
            handle = value;
          }
        }
      }
    }



  }


  internal class ADXCTPItem {


    private ADXCTPItems owner;
    private ADXCTPSplitterRuler splitterRuller;
    private ADXCTPSplitterSubclass spltSubclass;
    private CustomTaskPane Intf;
    private ObdelixDockPosition position;
    /// <summary>
    /// Window the pane was created for; ADXCTPItems.GetItem matches items by this handle together
    /// with the dock position.
    /// </summary>
    private IntPtr hostHandle = IntPtr.Zero;
    /// <summary>
    /// Cached by the AppHandle getter once it finds a nonzero window; a zero result is searched for
    /// again on the next read.
    /// </summary>
    private IntPtr appHandle = IntPtr.Zero;
    private int defaultSize;
    private bool enableSplitter;

    /// <summary>
    /// Refreshed on every read of SplitterRect; SplitterRuller passes the last computed value, so
    /// it is zero-sized until SplitterRect has been read at least once.
    /// </summary>
    private Rectangle splitterRect = new Rectangle(0, 0, 0, 0);



    internal ADXCTPItem(ADXCTPItems AOwner, CustomTaskPane AIntf, IntPtr AHostHandle, ADXCTPParams ctpParam) {
      Intf = AIntf;
      owner = AOwner;
      hostHandle = AHostHandle;
      position = ctpParam.position;
      // Any nonzero splitter value enables dragging.
      enableSplitter = (ctpParam.splitter != 0);
      defaultSize = ctpParam.size;


      if (Intf != null) {
        // The dock position is cast by value, so ObdelixDockPosition and CTPDockPosition must
        // share numeric values.
        Intf.DockPosition = (CTPDockPosition)ctpParam.position;
        Intf.DockPositionRestrict = CTPDockPositionRestrict.ctpDockPositionRestrictNone;
        // The default size becomes the width for side docks and the height for top or bottom
        // docks; any other position leaves the size untouched.
        switch (position) {
          case ObdelixDockPosition.dockLeft:
          case ObdelixDockPosition.dockRight:
            Intf.Width = defaultSize;
            break;
          case ObdelixDockPosition.dockTop:
          case ObdelixDockPosition.dockBottom:
            Intf.Height = defaultSize;
            break;
        }

        // Handlers are attached before the pane is made visible so the visibility change below can
        // reach DoVisibleStateChange.
        ConnectEvents();
        Intf.Visible = true;
      }
    }

    internal void Dispose() {
      try {
        // Errors from Delete are swallowed so the rest of the cleanup still runs.
        if (Intf != null) Intf.Delete();
      } catch { };

      // Must come before Intf is cleared, because DisconnectEvents only unhooks while Intf is set.
      DisconnectEvents();
      Intf = null;

      WindowsAPI.Invalidate(HostHandle);
      if (splitterRuller != null) {
        splitterRuller.Dispose();
        splitterRuller = null;
      }
    }

    internal bool EnableSplitter {
      get {
        return enableSplitter;
      }
      set {
        enableSplitter = value;
      }
    }

    internal IntPtr HostHandle {
      get {
        return hostHandle;
      }
    }

    internal IntPtr AppHandle {
      get {
        if (appHandle == IntPtr.Zero) {
          // Looks under the host for a child named "MsoDock" plus the position string, then for
          // the service pane caption inside that child.
          IntPtr panel = Utils.FindAnyChildWindow(hostHandle, "MsoDock" + Utils.DockPositionToString(position), "", false);
          if (panel != IntPtr.Zero) {
            appHandle = Utils.FindAnyChildWindow(panel, Utils.ServiceCTPCaption, "", false);
          }
        }

        return appHandle;
      }
    }

    internal ObdelixDockPosition Position {
      get {
        return position;
      }
    }

    internal bool Visible {
      get {
        bool ret = false;
        try {
          if (Intf != null) ret = Intf.Visible;
        } catch { }
        return ret;
      }
      set {
        try {

          if (Intf != null && Intf.Visible != value) {

            // A hide is refused, and the pane stays visible, when the app window answers msgExists
            // with resOk.
            if (value == false && AppHandle != IntPtr.Zero) {
              IntPtr msg = SubclassMessages.msgExists.SendMessage(AppHandle, IntPtr.Zero, IntPtr.Zero);
              if ((int)msg == SubclassMessages.resOk) {
                return;
              }
            }

            Intf.Visible = value;
          } else {
            Intf.Visible = value;
          }
        } catch { }
      }
    }

    /// <summary>
    /// Width and Height read as 0 when there is no pane or the pane throws.
    /// </summary>
    internal int Width {
      get {
        int ret = 0;
        try {
          if (Intf != null) ret = Intf.Width;
        } catch { }
        return ret;
      }
      set {
        try {
          if (Intf != null) Intf.Width = value;
        } catch { }
      }
    }

    internal int Height {
      get {
        int ret = 0;
        try {
          if (Intf != null) ret = Intf.Height;
        } catch { }
        return ret;
      }
      set {
        try {
          if (Intf != null) Intf.Height = value;
        } catch { }
      }
    }



    /// <summary>
    /// Builds a 4-pixel strip just outside the pane's inner edge, in screen coordinates. Example: a
    /// left-docked pane at (0,100)-(300,700) gives (300,100,4,600); docked right at the same rect
    /// gives (-4,100,4,600).
    /// </summary>
    internal Rectangle SplitterRect {
      get {
        WindowsAPI.RECT rect;
        WindowsAPI.GetWindowRect(AppHandle, out rect);
        switch (position) {
          case ObdelixDockPosition.dockLeft:
            splitterRect = new Rectangle(rect.Right, rect.Top, 4, rect.Bottom - rect.Top);
            break;
          case ObdelixDockPosition.dockTop:
            splitterRect = new Rectangle(rect.Left, rect.Bottom, rect.Right - rect.Left, 4);
            break;
          case ObdelixDockPosition.dockRight:
            splitterRect = new Rectangle(rect.Left - 4, rect.Top, 4, rect.Bottom - rect.Top);
            break;
          case ObdelixDockPosition.dockBottom:
            splitterRect = new Rectangle(rect.Left, rect.Top - 4, rect.Right - rect.Left, 4);
            break;
          default:
            splitterRect = new Rectangle(0, 0, 0, 0);
            break;
        }
        return splitterRect;
      }
    }

    /// <summary>
    /// Created on first use with the cached strip and kept until DoSplitterUp disposes it.
    /// </summary>
    internal ADXCTPSplitterRuler SplitterRuller {
      get {
        if (splitterRuller == null) {
          splitterRuller = new ADXCTPSplitterRuler(this, splitterRect);
        }

        return splitterRuller;
      }
    }


    /// <summary>
    /// ASplitterPos is the drag offset. For left and top docks it adds to the size; for right and
    /// bottom docks it subtracts, because dragging toward the window's centre moves away from those
    /// edges. Example: a right pane 300 wide dragged by X = -50 becomes 350.
    /// </summary>
    internal void UpdateSize(Point ASplitterPos) {
      // Locks repainting of the host while the size changes; the finally block unlocks with zero
      // even if a setter throws.
      WindowsAPI.APILockWindowUpdate(hostHandle);

      try {
        switch (position) {
          case ObdelixDockPosition.dockLeft:
            Width = Width + ASplitterPos.X;
            break;
          case ObdelixDockPosition.dockRight:
            Width = Width - ASplitterPos.X;
            break;
          case ObdelixDockPosition.dockTop:
            Height = Height + ASplitterPos.Y;
            break;
          case ObdelixDockPosition.dockBottom:
            Height = Height - ASplitterPos.Y;
            break;
        }
      } finally {
        WindowsAPI.APILockWindowUpdate(IntPtr.Zero);
      }
    }

    /// <summary>
    /// Delta is signed and added the same way for every edge, unlike the Point overload, which
    /// flips the sign for right and bottom docks.
    /// </summary>
    internal void UpdateSize(int Delta) {
      WindowsAPI.APILockWindowUpdate(hostHandle);

      try {
        switch (position) {
          case ObdelixDockPosition.dockLeft:
          case ObdelixDockPosition.dockRight:
            Width = Width + Delta;
            break;
          case ObdelixDockPosition.dockTop:
          case ObdelixDockPosition.dockBottom:
            Height = Height + Delta;
            break;
        }
      } finally {
        WindowsAPI.APILockWindowUpdate(IntPtr.Zero);
      }
    }

    internal void SetSize(int ASize) {
      WindowsAPI.APILockWindowUpdate(hostHandle);

      try {
        switch (position) {
          case ObdelixDockPosition.dockLeft:
          case ObdelixDockPosition.dockRight:
            Width = ASize;
            break;
          case ObdelixDockPosition.dockTop:
          case ObdelixDockPosition.dockBottom:
            Height = ASize;
            break;
        }
      } finally {
        WindowsAPI.APILockWindowUpdate(IntPtr.Zero);
      }
    }



    internal void SendVisibleState(bool AVisible) {

      ADXCTPVisibleParams data = new ADXCTPVisibleParams();
      data.position = (int)position;
      // The window handle is narrowed to int to fit the struct field.
      data.appHandle = (int)AppHandle;
      data.visible = AVisible;

      IntPtr ptr = IntPtr.Zero;
      // The block is not freed here; it goes into owner.lostPointers, which ADXCTPItems.Dispose
      // frees.
      ptr = Marshal.AllocHGlobal(Marshal.SizeOf(data));
      Marshal.StructureToPtr(data, ptr, false);

      Utils.SendMessageFindWindows(WindowsAPI.GetDesktopWindow(), IntPtr.Zero,
        Utils.OBDELIXOlReceiverWindowCaption, "", (int)SubclassMessages.msgCTPVisibleChanged, IntPtr.Zero, ptr, true);

      //pointers should be released befor that exit
      owner.lostPointers.Add(ptr);
    }


    /// <summary>
    /// Removes the item from the owner's list first, then tears down the pane, its events and its
    /// ruler.
    /// </summary>
    internal void Release() {
      // удалить UI элемент с панели
      owner.Panes.Remove(this);
      //освободить ресурсы
      Dispose();
    }



    // начать работу с событиями
    internal void ConnectEvents() {
      try {
        if (Intf != null) {
          Intf.VisibleStateChange += new VisibleStateChangeEventHandler(DoVisibleStateChange);
          Intf.DockPositionStateChange += new DockPositionStateChangeEventHandler(DockPositionStateChange);
        }
      } catch { }
    }

    void DockPositionStateChange(CustomTaskPane pane) {
    }

    /// <summary>
    /// A hide ends in DoHide, which releases this item, so a hidden pane never comes back through
    /// this item.
    /// </summary>
    private void DoVisibleStateChange(CustomTaskPane pane) {
      if (pane != null) {
        try {
          if (pane.Visible) {
            DoShow();
          } else {
            DoHide();
          }
        } catch { }
      }
    }


    // отключитсья
    internal void DisconnectEvents() {
      try {
        if (Intf != null) {
          Intf.VisibleStateChange -= new VisibleStateChangeEventHandler(DoVisibleStateChange);
          Intf.DockPositionStateChange -= new DockPositionStateChangeEventHandler(DockPositionStateChange);
        }
      } catch { }
    }



    // произошло открытие окна
    internal void DoShow() {
      SendVisibleState(true);
    }

    // произошло закрытие окна
    internal void DoHide() {
      // Notifies before Release, while the item and its AppHandle are still usable.
      SendVisibleState(false);

      //надо удалить окна
      Release();
    }


    // перемещение по сплиттеру, произошло нажатие
    internal void DoSplitterDown(int param, Point mousePt) {
      if (enableSplitter) {
        SplitterRuller.DoMouseDown(param, mousePt);
      }
    }

    // перемещение по сплиттеру, движение мыши
    internal void DoSplitterMove(int param, Point mousePt) {
      if (enableSplitter) {
        SplitterRuller.DoMouseMove(param, mousePt);
      }
    }


    // перемещение по сплиттеру, кнопка отпущена
    internal void DoSplitterUp(int param, Point mousePt) {
      // The ruler lives for one drag only, so the next press starts from a fresh strip.
      if (enableSplitter) {
        SplitterRuller.DoMouseUp(param, mousePt);
        //именно тут можно делать последние манипуляции по очистке
        splitterRuller.Dispose();
        splitterRuller = null;
      }
    }


    // установка курсора над сплиттером
    internal void DoSplitterSetCursor(IntPtr MsgHandle) {
      if (enableSplitter) {

        // One subclass object is created and reused; each call re-points it at the window under
        // the cursor.
        if (spltSubclass == null) {
          spltSubclass = new ADXCTPSplitterSubclass();
          spltSubclass.OnCallWndProc += OnMessageHandler;
        }

        spltSubclass.Handle = MsgHandle;


      }
    }

    /// <summary>
    /// On WM_SETCURSOR, runs the default window procedure first and then overrides the cursor by
    /// dock edge: VSplit for side docks, HSplit for top or bottom docks. It marks the message
    /// handled and detaches by setting Handle to zero, so the subclass covers one message. It
    /// returns the default procedure's result; any other message returns 0.
    /// </summary>
    private int OnMessageHandler(IntPtr hwnd, int uMsg, IntPtr wParam, IntPtr lParam, ref bool handled) {
      int ret = 0;
      if (uMsg == (int)WindowsAPI.WindowsMessages.WM_SETCURSOR) {

        ret = (int)spltSubclass.DefaultWndProc(hwnd, uMsg, wParam, lParam);

        handled= true;
        switch (position) {
          case ObdelixDockPosition.dockLeft:
          case ObdelixDockPosition.dockRight:
            WindowsAPI.SetCursor(Cursors.VSplit.Handle);
            break;
          case ObdelixDockPosition.dockTop:
          case ObdelixDockPosition.dockBottom:
            WindowsAPI.SetCursor(Cursors.HSplit.Handle);
            break;
        }
        if(spltSubclass!= null) spltSubclass.Handle = IntPtr.Zero;
      }
      return ret;
    }


  }
}
