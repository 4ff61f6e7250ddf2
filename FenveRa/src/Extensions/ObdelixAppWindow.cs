/*
 * Subclasses a host window so that WndProc sees its messages first. It handles standard window
 * messages and a set of custom SubclassMessages that other subclassers on the same window use to
 * find each other, splice the window-procedure chain, swap positions and share form containers.
 * Anything not consumed is passed on to OldWindowProc. MainPos holds the window's last known
 * rectangle and is shared between WndProc, ObdelixRefresh and InitMainPos.
 * SetCurrentProcToOldWindowProc, SetNewWindowProc and the restore methods must keep OldWindowProc
 * and NewWindowProc in step with what is really stored in GWL_WNDPROC.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections.Generic;
namespace FenveRa.Extensions
{
  /// <summary>
  /// Uses the inherited fHandle, Parent, OldWindowProc, NewWindowProc and NewWindowProcDelegate,
  /// none of which are declared in this class.
  /// </summary>
  class ObdelixAppWindow : ObdelixAppWindowCustom
  {
    /// <summary>
    /// Standard Win32 message, SetWindowPos flag and GetWindow command values, declared locally for
    /// use in WndProc and SetClippingStyle.
    /// </summary>
    private const int WM_THEMECHANGED = 0x031A;
    private const int WM_UPDATEUISTATE = 0x0128;
    private const int SWP_NOREDRAW = 0x0008;
    private const int SWP_FRAMECHANGED = 0x0020;
    private const int GW_HWNDNEXT = 2;

    /// <summary>
    /// Pairs a window handle with the value returned by SetClipStyles, so that RestoreClippingStyle
    /// can hand the same value back for that handle.
    /// </summary>
    private struct ClipWindow
    {
      internal IntPtr handle;
      internal WindowsAPI.WindowStyles styles;
    }
    /// <summary>
    /// Each SetClippingStyle call appends entries here. Only RestoreClippingStyle empties the list.
    /// </summary>
    private List<ClipWindow> clipWindows = new List<ClipWindow>();

    private OBDELIXForm fOwner;
    private ObdelixContainerPane fPane;

    /// <summary>
    /// Last known window rectangle relative to the parent's client area (see InitMainPos). It is
    /// updated from WM_WINDOWPOSCHANGING, msgSetContainer and msgSetMainPos, and it is the fallback
    /// position in ObdelixRefresh.
    /// </summary>
    internal WindowsAPI.WINDOWPOS MainPos = new WindowsAPI.WINDOWPOS();
    /// <summary>
    /// Written over the caller's WINDOWPOS in WM_WINDOWPOSCHANGING, so the window ends up at
    /// ScreenPos rather than at the requested rectangle.
    /// </summary>
    internal WindowsAPI.WINDOWPOS ScreenPos = new WindowsAPI.WINDOWPOS();
    /// <summary>
    /// Snapshot of ScreenPos, taken just before the container pane recalculates the screen
    /// position.
    /// </summary>
    internal WindowsAPI.WINDOWPOS OldScreenPos = new WindowsAPI.WINDOWPOS();
    /// <summary>
    /// Recomputed from IsWindowUnicode every time Handle is assigned.
    /// </summary>
    internal bool WindowUnicode = true;

    /// <summary>
    /// While true, WndProc forwards every message to OldWindowProc without inspecting it.
    /// </summary>
    public bool GettingAddress = false;

    /// <summary>
    /// Item types that ObdelixRefresh repositions even while the host window is not visible.
    /// </summary>
    private int[] RefreshItems = new int[] { 12, 14, 16, 33, 15, 17, 19, 32, 4, 1, 2, 3, 11, 5, 6, 7, 8, 9, 21, 41, 51, 110 };
      /// <summary>
      /// Handler for negotiation messages. DoNegotiateWindowMessage returns its result, or 0 when
      /// no handler is attached.
      /// </summary>
      internal event AppWindowMessageHandler OnNegotiateWindowMessage;
    #region Свойства
      internal override IntPtr Handle
      {
       get
        {
          return fHandle;
        }
        set
        {
          // Assigning a handle also refreshes Parent and WindowUnicode, so these two never
          // describe an earlier window.
          fHandle = value;
          Parent = WindowsAPI.GetParent(fHandle);
          WindowUnicode = WindowsAPI.IsWindowUnicode(fHandle);
        }
      }
      internal ObdelixContainerPane Pane
      {
        get
        {
          // Lazily cached. Once the owner's ContainerPane is non-null it is kept, even if the
          // owner later replaces it. While it is null, each access tries again.
          if (fPane == null && fOwner != null)
            fPane = fOwner.ContainerPane;

          return fPane;
        }
      }
      internal OBDELIXForm Owner
      {
        get
        {
          return fOwner; 
        }
      }
    #endregion Свойства
    public ObdelixAppWindow(OBDELIXForm owner)
    {
      fOwner = owner;
    }

    /// <summary>
    /// After this, Owner is null. WndProc branches that test fOwner then skip their work.
    /// </summary>
    public override void Dispose()
    {
        fOwner = null;
        
        base.Dispose();
    }

    /// <summary>
    /// Requires fOwner to be set. Resizes without the flag that DoResize accepts.
    /// </summary>
    internal void ResizeTaskPane()
    {
      if (fOwner.ContainerPane != null)
        fOwner.ContainerPane.DoResize(false);
    }
    /// <summary>
    /// Handles each message and either returns early, which consumes it, or falls through to the
    /// final CallWindowProc to OldWindowProc. Any exception is logged and answered by
    /// DefWindowProc, which bypasses the rest of the chain.
    /// </summary>
    internal override int WndProc(IntPtr hwnd, int uMsg, IntPtr wParam, IntPtr lParam)
    {
      int retVal = 0;
      int res = 0;
      try
      {
#region Пустое сообщение. Здесь ничего нет...
        // A zero message is logged and passed straight down the chain.
        if (uMsg == 0)
        {
            Log.AddMessage("AppWindow.WndProc: Message = NULL");
            return (int)WindowsAPI.CallWindowProc(OldWindowProc, hwnd, uMsg, wParam, lParam);
        }
#endregion Проверка сообщения

#region Окно находится в режиме запроса адреса
        if (GettingAddress)
         return (int)WindowsAPI.CallWindowProc(OldWindowProc, hwnd, uMsg, wParam, lParam);
#endregion

#region Работа с сообщениями
#region WM_DESTROY
        // The behaviour singleton is notified, and the message still falls through to
        // OldWindowProc at the end.
        if (uMsg == WindowsAPI.WM_DESTROY)
        {
            Log.AddMessage("AppWindow.WM_DESTROY: send msgObdelixDestroyEmbededWindow");
            ObdelixAppWindowBehaviour.Singleton.WM_DESTROY(hwnd, uMsg, wParam, lParam, this);
        }
#endregion
#region WM_SHOWWINDOW
        else if (uMsg == WindowsAPI.WM_SHOWWINDOW)
        {
          // For WM_SHOWWINDOW, a zero wParam means the window is being hidden.
          bool hideSender = (int)wParam == 0;
          if (hideSender)
            ObdelixAppWindowBehaviour.Singleton.WM_SHOWWINDOW_HIDE(hwnd, uMsg, wParam, lParam, this);
          else
            ObdelixAppWindowBehaviour.Singleton.WM_SHOWWINDOW_SHOW(hwnd, uMsg, wParam, lParam, this);
          Log.AddMessage("AppWindow.WM_SHOWWINDOW " + wParam.ToString());
        }
#endregion
#region WM_SETREDRAW
        else if (uMsg == WindowsAPI.WM_SETREDRAW)
        {
          // A "redraw off" request is swallowed, returning 0 without forwarding, only for the
          // reading-pane item type on hosts older than the v2010 enum member. Every other case is
          // forwarded.
          if (wParam == IntPtr.Zero && fOwner.ItemType == (int)ObdelixItemType.OlReadingPane && fOwner.HostVersion < (int)OBDELIXHostVersion.v2010)
            return 0;
        }
#endregion
#region WM_PARENTNOTIFY
        else if (uMsg == WindowsAPI.WM_PARENTNOTIFY)
        {

          // Shifting left and then arithmetically right by 16 keeps the low word, sign-extended.
          // For example, 0x00050002 becomes 2, the WM_DESTROY code, so a child's destruction is
          // detected.
          int code = ((int)wParam << 16) >> 16;
          if (code == WindowsAPI.WM_DESTROY && ObdelixAppWindowBehaviour.Singleton !=null)
            ObdelixAppWindowBehaviour.Singleton.WM_PARENTNOTIFY_DESTROY(hwnd, uMsg, wParam, lParam, this);
        }
#endregion
#region msgRemovingWndProc
        else if (uMsg == (int) SubclassMessages.msgRemovingWndProc)
        {
          // Another subclasser is removing itself and passes its own procedure in lParam and its
          // predecessor in wParam. If we chain to it, we chain to its predecessor instead and
          // return 1 to confirm. SwapWndProc and RestoreWndProc test for that 1.
          if (lParam == OldWindowProc)
          {
            OldWindowProc = wParam;
            return 1;
          }
        }
#endregion
#region msgNegotiateWindowPane
        else if (uMsg == (int)SubclassMessages.msgNegotiateWindowPane)
        {
          // Consumed only when the owner supports an adjacent window. Otherwise it is forwarded.
          if (fOwner != null && fOwner.IsSupportAdjacentWindow())
            return DoNegotiateWindowMessage(uMsg, wParam, lParam);
        }
#endregion
#region msgUpdateClipRegion
        else if (uMsg == (int)SubclassMessages.msgUpdateClipRegion)
        {
          // The region update is passed down the chain as well, so lower subclassers also update.
          // The chain's own result is ignored, and Changed is reported.
          if (Owner != null)
            Owner.UpdateRegion(wParam, lParam); 

          WindowsAPI.CallWindowProc(OldWindowProc, hwnd, uMsg, wParam, lParam);
        
          return (int)SubclassResult.Changed;
          
        }
#endregion
#region WM_WINDOWPOSCHANGING
        else if (uMsg == WindowsAPI.WM_WINDOWPOSCHANGING)
        {
          
          // Work on a managed copy of the WINDOWPOS. Only the non-negotiating path writes back
          // into lParam.
          WindowsAPI.WINDOWPOS updatePos = ObdelixMarshal.PtrToWINDOWPOS(lParam);
          bool negotiate = false;
          if (fOwner != null)
            negotiate = fOwner.IsSupportAdjacentWindow();

#region Окно сворачивается или показывается???
          // A zero or negative cx+cy counts as not a resize. MainPos is still recorded unless both
          // SWP_NOSIZE and SWP_NOMOVE are set. For example, cx=0, cy=0 with only SWP_NOSIZE set
          // updates MainPos.
          bool sizedApp = updatePos.cx + updatePos.cy > 0;
          if ( updatePos.cx + updatePos.cy <= 0 )
          {
            if ( (updatePos.flags & WindowsAPI.SWP_NOSIZE) <= 0 || (updatePos.flags & WindowsAPI.SWP_NOMOVE) <= 0 )
            {
              MainPos = updatePos;
            }
          }
          // False only when SWP_NOREDRAW and SWP_FRAMECHANGED are both set. For example, flags
          // 0x0028 give false, and 0x0008 alone gives true.
          bool redrawApp = (updatePos.flags & SWP_NOREDRAW) <= 0 || !((updatePos.flags & SWP_FRAMECHANGED) > 0);
#endregion Окно сворачивается или показывается???

          // Either a real resize that will redraw, or any move while an adjacent window
          // negotiates. Both paths forward the message themselves and return.
          if (sizedApp && redrawApp || negotiate)
          {
            if (negotiate)
            {
              DoNegotiateWindowMessage(uMsg, wParam, lParam);
            }
            else
            {
              // The requested rectangle becomes MainPos. The pane then recomputes ScreenPos, which
              // replaces the request in lParam before the rest of the chain sees it.
              MainPos = updatePos;
              OldScreenPos = ScreenPos;
              if (fOwner.ContainerPane != null)
                  fOwner.ContainerPane.RecalcScreenPosition();

              ObdelixMarshal.SaveToExistsPtr(ScreenPos, lParam);

              ResizeTaskPane();
            }
            // If no lower subclasser answers msgExists with Changed, the chain is asked to apply
            // ScreenPos through msgWMISetPos. The unmanaged copy is freed even if that call
            // throws.
            res = (int)WindowsAPI.CallWindowProc(OldWindowProc, hwnd, uMsg, wParam, lParam);
            {
              IntPtr screenPtr = ObdelixMarshal.NewPtr(ScreenPos);
              try
              {
                if ((int)WindowsAPI.CallWindowProc(OldWindowProc, hwnd, (int)SubclassMessages.msgExists, IntPtr.Zero, IntPtr.Zero) != (int)SubclassResult.Changed)
                {
                  // Пытаемся задать такое же положение, что и родителя
                  WindowsAPI.CallWindowProc(OldWindowProc, hwnd, (int)SubclassMessages.msgWMISetPos, IntPtr.Zero, screenPtr);
                }
              }
              finally
              {
                Marshal.FreeHGlobal(screenPtr);
              }
            }
            return res;
          }

          // Reached when the move is not handled above. Show and hide flags only notify the
          // behaviour singleton, and the message is still forwarded at the end.
          bool showSender = (updatePos.flags & WindowsAPI.SWP_SHOWWINDOW) > 0;
          bool hideSender = (updatePos.flags & WindowsAPI.SWP_HIDEWINDOW) > 0;
          if (ObdelixAppWindowBehaviour.Singleton !=null)
          {
            if (showSender)
              ObdelixAppWindowBehaviour.Singleton.SHOW_WHEN_WINDOWPOSCHANGING(this);

            if (hideSender)
              ObdelixAppWindowBehaviour.Singleton.HIDE_WHEN_WINDOWPOSCHANGING(this);
          }
        }
#endregion
#region WM_WINDOWPOSCHANGED
        else if (uMsg == WindowsAPI.WM_WINDOWPOSCHANGED)
        {
          // Forwarded first so that the window already has its new position when the pane adjusts
          // itself afterwards.
          res = (int)WindowsAPI.CallWindowProc(OldWindowProc, hwnd, uMsg, wParam, lParam);

          if (Pane != null)
            Pane.DoAfterResize();
          
          return res;
        }
#endregion
#region WM_THEMECHANGED
        else if (uMsg == WM_THEMECHANGED)
        { 
          // Requires fOwner. The theme is refreshed, and the message is then forwarded.
          fOwner.fTheme.Refresh();
        }
#endregion
#region msgUpdateFormParam
        else if (uMsg == (int)SubclassMessages.msgUpdateFormParam)
        {
          // The parameter block in lParam is handed to the container form, and the message is
          // still forwarded.
          if (fOwner.Container != null)
            fOwner.ContainerForm.UpdateParam(lParam);
        }
#endregion
#region msgObdelixCommand
        else if (uMsg == (int)SubclassMessages.msgObdelixCommand)
        {
          // wParam selects a command and lParam carries its argument. A command that is not
          // recognised, or not answered with Changed, is forwarded.
          if ((int)wParam == 166)
          {
            if (Pane!=null)
              if (Pane.HighlightRequest(lParam))
                return (int)SubclassResult.Changed;
          }
          else if ((int)wParam == 177)
          {
            if (Pane.ContainerForm.ActivateClientLayout())
              return (int)SubclassResult.Changed;
          }
          else if ((int)wParam == (int)ADXCTPCommandParamType.CanResizingCustomTaskPane)
          {
            // For this command, lParam points to a POINT, which is checked against the owner's
            // size constraints.
            var p = (WindowsAPI.POINT)Marshal.PtrToStructure(lParam, typeof(WindowsAPI.POINT));
            if (Owner.VerifyConstraints(WindowsAPI.GetNetPoint(p)))
              return (int)SubclassResult.Changed;
          }
          else if ((int)wParam == 311)
          {
            // lParam packs two signed 16-bit values. For example, 0x0003FFFE gives low word -2 and
            // high word 3.
            long l = (long)lParam;
            Pane.SetSplitterMove((short)(l & 0xffff), (short)((l & 0xffff0000) >> 16));
          }
        }
#endregion
#region msgExists
        else if (uMsg == (int)SubclassMessages.msgExists)
        {
          // Answers Changed to announce this subclasser. A non-zero wParam asks about one item
          // type, and a mismatch answers 0. This message is never forwarded.
          retVal = (int)SubclassResult.Changed;
          if (wParam != IntPtr.Zero && (int)wParam != Owner.ItemType)
            retVal = 0;
          return retVal;
        }
#endregion
#region msgExistsLayout
        else if (uMsg == (int)SubclassMessages.msgExistsLayout)
        {
          // wParam is the layout being asked about. A match is reported only for non-client
          // layouts, and the pane's handle is written to lParam when a buffer is supplied.
          if ((int)wParam == (int)fOwner.ObdelixLayout && !Owner.IsClientLayout)
          {
            if (lParam != IntPtr.Zero)
              Marshal.WriteIntPtr(lParam, Pane.ObdelixHandle);
            return (int)SubclassResult.Changed;
          }
        }
#endregion
#region msgExistServiceForm
        else if (uMsg == (int)SubclassMessages.msgExistServiceForm)
        { // Для того, чтобы узнать о существовании еще какой-нибудь служебной формы
          // Confirms that a client-layout service form exists in this owner's container form.
          // Otherwise the query moves on down the chain.
          if ( fOwner.ObdelixLayout == OBDELIXWindowLayout.Client && fOwner.ContainerForm != null && fOwner.ContainerForm.ExistClientLayout() )
            return (int)SubclassResult.Changed;
        }
#endregion
#region msgHideAllRegionForms
        else if (uMsg == (int)SubclassMessages.msgHideAllRegionForms)
        {
            // The chain runs first so that lower subclassers hide their forms as well. This
            // window's forms are hidden afterwards, and the chain's result is returned.
            retVal = (int)WindowsAPI.CallWindowProc(OldWindowProc, hwnd, uMsg, wParam, lParam);
            
            if (fOwner.ContainerForm != null)
                fOwner.ContainerForm.HideAllForm();
            
            return retVal;
        }
#endregion
#region msgGetTypeSublass
        else if (uMsg == (int)SubclassMessages.msgGetTypeSublass)
        {
            // Identifies this subclasser's type to anyone querying the chain.
            return (int)SubclassResult.Obdelix;
        }
#endregion
#region msgAddForm
        else if (uMsg == (int)SubclassMessages.msgAddForm)
        {
          // Only the owner with the same item type and layout handles this message. Any other
          // owner forwards it.
          ObdelixFormParam param = ObdelixMarshal.PtrToObdelixFormParam(lParam);
          if (fOwner.ItemType == param.ItemType && fOwner.ObdelixLayout == param.Layout)
          {
            if (fOwner.fContainer == null)
              fOwner.fContainer = new ObdelixContainer(fOwner);

            fOwner.InitFormParamStructure();
            
            // An empty container is seeded with the owner's own form first, so the owner always
            // occupies the first entry.
            if (fOwner.fContainer.Count <= 0)
              fOwner.fContainer.AddForm(fOwner.FormParam);
            
            // A request carrying our own form handle adds nothing and returns 0. A foreign form is
            // added, the item list and dock layout are refreshed, and Changed is returned.
            if (param.FormHandle != fOwner.Handle)
            {
              fOwner.fContainer.AddForm(param);
              fOwner.fContainerPane.SetItemsList();
              fOwner.UpdateDockLayout();
              
              res = (int)SubclassResult.Changed;
            }
            return res;
          }
        }
#endregion
#region msgSetActivate
        else if (uMsg == (int)SubclassMessages.msgSetActivate)
        {
          ObdelixFormParam value = ObdelixMarshal.PtrToObdelixFormParam(lParam);
          // Activation needs a matching item type and layout and an existing container holding the
          // form. Otherwise the message is forwarded.
          if (fOwner.ItemType == value.ItemType && fOwner.ObdelixLayout == value.Layout && fOwner.fContainer != null)
          {
            int index = fOwner.fContainer.GetIndex(value);
            if (index >= 0)
            {
              fOwner.FormRegion.fState = ObdelixInternalRegionState.ssNormal;
              fOwner.ObdelixExtract(index);
              return (int)SubclassResult.Changed;
            }
          }
        }
#endregion
#region msgSetContainer
        else if (uMsg == (int)SubclassMessages.msgSetContainer)
        {
            // These initial values are immediately replaced by the structure read from lParam.
            var param = new ObdelixFormParam();
            param.MainPos = new WindowsAPI.WINDOWPOS();

            param = ObdelixMarshal.PtrToObdelixFormParam(lParam);
            if (fOwner.ItemType == param.ItemType && fOwner.ObdelixLayout == param.Layout)
            {
                // The form list is moved into the container only when it reaches the owner's
                // minimum count for showing a header. The injected flag, MainPos and layout
                // updates apply in either case.
                if (param.Count >= fOwner.MinFormOnContainerWhenShowHeader)
                {
                    if (fOwner.fContainer == null)
                        fOwner.fContainer = new ObdelixContainer(fOwner);
                    
                    fOwner.ContainerForm.MoveList(param.List, param.Count);
                    
                    fOwner.fContainerPane.Show();
                }
                fOwner.fInjected = true;
                res = (int)SubclassResult.Changed;
                
                MainPos = param.MainPos;

                if (wParam != IntPtr.Zero)
                {
                    // wParam optionally points to region parameters. The state is masked to its
                    // two low bits, so a State of 6 becomes 2.
                    var regionParam = (ObdelixRegionParam)Marshal.PtrToStructure(wParam, typeof(ObdelixRegionParam));
                    if (!fOwner.EnableSize)
                     fOwner.SetUserSize(regionParam.Size);
                    
                    fOwner.FormRegion.Size = regionParam.Size;

                    fOwner.FormRegion.fState = (ObdelixInternalRegionState)((int)regionParam.State & 3);
                }

                Owner.UpdateDockLayout(true);

                fOwner.ShowOnTop();

                return res;
            }
        }
#endregion
#region msgDeleteForm
        else if (uMsg == (int)SubclassMessages.msgDeleteForm)
        {
          // Needs a matching item type and layout and a non-empty container. After the delete, the
          // pane's item list is rebuilt.
          ObdelixFormParam param = ObdelixMarshal.PtrToObdelixFormParam(lParam);
          if (fOwner.ItemType == param.ItemType && fOwner.ObdelixLayout == param.Layout && 
              fOwner.fContainer != null && fOwner.ContainerForm.Count > 0)
          {
            fOwner.ContainerForm.DeleteForm(param);
            fOwner.ContainerPane.SetItemsList();
            
            return (int)SubclassResult.Changed;
          }
        }
#endregion
#region msgGetAppWindowPos
        else if (uMsg == (int)SubclassMessages.msgGetAppWindowPos)
        {
          // A non-zero wParam asks for a specific non-client layout. A zero wParam is answered
          // only if this procedure is the window's current top-level procedure, so the outermost
          // subclasser replies.
          if (wParam != IntPtr.Zero)
          {
            if (!fOwner.IsClientLayout && (int)wParam == (int)fOwner.ObdelixLayout)
            {
              ObdelixMarshal.SaveToExistsPtr(MainPos, lParam);
              return (int)SubclassResult.Changed;
            }
          }
          else
          { 
            if (WindowsAPI.GetWindowLongCheckUnicode(Handle, WindowsAPI.GWL_WNDPROC) == NewWindowProc) 
            {
              ObdelixMarshal.SaveToExistsPtr(MainPos, lParam);
              return (int)SubclassResult.Changed;
            }

          }
        }
#endregion
#region msgGetRegionParam
        else if (uMsg == (int)SubclassMessages.msgGetRegionParam)
        {
            // lParam carries the layout and wParam the output buffer. Region parameters are
            // refreshed first only when user sizing is disabled.
            if ((int)fOwner.ObdelixLayout == (int)lParam && wParam != IntPtr.Zero)
            {
                var param = new ObdelixRegionParam();

                if (!fOwner.EnableSize)
                    fOwner.FormRegion.UpdateParam();

                param.State = fOwner.FormRegion.State;
                param.Size = fOwner.FormRegion.Size;

                Marshal.StructureToPtr(param, wParam, false);
                return (int)SubclassResult.Changed;
            }
        }
#endregion
#region msgSetRegionParam
        else if (uMsg == (int)SubclassMessages.msgSetRegionParam)
        {
          // Changed is returned for a matching layout even when the owner is not injected and the
          // values are ignored.
          if ((int)fOwner.ObdelixLayout == (int)lParam && wParam != IntPtr.Zero)
          {
            ObdelixRegionParam param = new ObdelixRegionParam();

            param = (ObdelixRegionParam)Marshal.PtrToStructure(wParam, typeof(ObdelixRegionParam));
            if (fOwner.Injected)
            {
              fOwner.FormRegion.State = param.State;
              fOwner.FormRegion.Size = param.Size;
            }
            return (int)SubclassResult.Changed;
          }
        }
#endregion
#region msgGetRegionSize
        else if (uMsg == (int)SubclassMessages.msgGetRegionSize)
        {
          // The pane getter caches into fPane, so fPane is non-null below. For top and bottom
          // layouts a visible header is added to the size; for example, a user size of 120 with a
          // header height of 20 reports 140.
          if ((int)fOwner.ObdelixLayout == (int)lParam && Pane != null && wParam != IntPtr.Zero)
          {
            var param = new ObdelixRegionParam();

            fOwner.FormRegion.UpdateParam();
            if (Pane != null)
                fPane.GetUserSize(ref param.Size);
            
            if(fOwner.ObdelixLayout == OBDELIXWindowLayout.Top || fOwner.ObdelixLayout == OBDELIXWindowLayout.Bottom ||  
                fOwner.ObdelixLayout == OBDELIXWindowLayout.DockTop || fOwner.ObdelixLayout == OBDELIXWindowLayout.DockBottom )
            {
                if (fPane.IsHeaderVisible())
                    param.Size += fPane.HeaderHeight;
            }
            
            param.State = fOwner.FormRegion.State;
            Marshal.StructureToPtr(param, wParam, false);
            return (int)SubclassResult.Changed;
          }
        }
#endregion
#region msgSetLatestProc
        else if (uMsg == (int) SubclassMessages.msgSetLatestProc)
        {
          // For the client layout, wParam and lParam point to procedure slots. Our procedure is
          // written into the lParam slot, and the window is then asked to adopt it through
          // msgSetNewProc. If that fails, both slots are restored and 0 is returned.
          if (fOwner.ObdelixLayout == OBDELIXWindowLayout.Client)
          {
            IntPtr wLatestProc = Marshal.ReadIntPtr(wParam);

            IntPtr wCurrentProc = Marshal.ReadIntPtr(lParam);
            Marshal.WriteIntPtr(lParam, NewWindowProc);

            try
            {
              IntPtr param = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(IntPtr)));
              Marshal.WriteIntPtr(param, NewWindowProc);

              if ((int)WindowsAPI.SendMessage(hwnd, (int)SubclassMessages.msgSetNewProc, param, wParam) != (int)SubclassResult.Changed)
                throw new Exception("SendMessage(WM_ADXSETNEWPROC)");

              Marshal.FreeHGlobal(param);
            }
            catch 
            { 
              Marshal.WriteIntPtr(wParam, wLatestProc);
              Marshal.WriteIntPtr(lParam, wCurrentProc);
              return 0;
            }

            return (int)SubclassResult.Changed;
          }
          else
          {
            // For other layouts, the splice happens only when no lower subclasser answers
            // msgExists. The current next procedure is handed back through lParam, and the one in
            // wParam becomes our next procedure.
            if ((int)WindowsAPI.CallWindowProc(OldWindowProc, hwnd, (int)SubclassMessages.msgExists, IntPtr.Zero, IntPtr.Zero) != (int)SubclassResult.Changed)
            {
              Marshal.WriteIntPtr(lParam, OldWindowProc);
              OldWindowProc = Marshal.ReadIntPtr(wParam);
              return (int)SubclassResult.Changed;
            }
          }
        }
#endregion
#region msgSetMainPos
        else if (uMsg == (int)SubclassMessages.msgSetMainPos)
        {
            // Overwrites MainPos with the WINDOWPOS in lParam and does not forward.
            MainPos = ObdelixMarshal.PtrToWINDOWPOS(lParam);
            return (int)SubclassResult.Changed;
        }
#endregion
#region msgGetContainerForm
        else if (uMsg == (int)SubclassMessages.msgGetContainerForm)
        {
          if (fOwner != null)
          {
            var p = ObdelixMarshal.PtrToObdelixFormParam(lParam);
            if (fOwner.ItemType == p.ItemType && fOwner.ObdelixLayout == p.Layout)
            {
              // A matching owner answers 99, or 55 once its container holds forms. A non-matching
              // owner forwards the message.
              res = 99;
              if (fOwner.fContainer != null && fOwner.fContainer.Count > 0)
                res = 55;

              return res;
            }
          }
        }
#endregion
#region msgDelProc
        else if (uMsg == (int)SubclassMessages.msgDelProc)
        {
          // If we chain to the procedure that wParam points to, we chain to the procedure that
          // lParam points to instead. This is how IntSwapWndProc replaces a link.
          IntPtr newProc = Marshal.ReadIntPtr(wParam);
          if (OldWindowProc == newProc)
          {
            OldWindowProc = Marshal.ReadIntPtr(lParam);
            return (int)SubclassResult.Changed;
          }
        }
#endregion
#region msgSetNewProc
        else if (uMsg == (int)SubclassMessages.msgSetNewProc)
        {
          // Same replacement rule as msgDelProc: a matching next procedure is swapped for the one
          // in lParam.
          IntPtr delProc = Marshal.ReadIntPtr(wParam);
          if (OldWindowProc == delProc)
          {
            OldWindowProc = Marshal.ReadIntPtr(lParam);
            return (int)SubclassResult.Changed;
          }
        }
#endregion
#region msgContainerRefresh
        else if (uMsg == (int)SubclassMessages.msgContainerRefresh)
        {
          // The low byte of wParam is the layout and the next byte is the refresh kind, left
          // unshifted. For example, 0x0203 gives layout 3 and kind 0x0200.
          if ((int)fOwner.ObdelixLayout == ((int)wParam & 0xFF))
          {
            if (Pane != null)
                Pane.ContainerRefresh((ObdelixRefreshKind)((int)wParam & 0xFF00), false, lParam);
         
            return (int)SubclassResult.Changed;
          }
        }
#endregion
#region WM_UPDATEUISTATE
        else if (uMsg == WM_UPDATEUISTATE)
        {
          // For UIS_CLEAR the pane may veto the update, which returns 0 unforwarded. Every other
          // action is forwarded.
          switch ((int)wParam & 0xFF)
          {
            // UIS_CLEAR - каждый раз при ReDraw 
            case WindowsAPI.UIS_CLEAR:
              if (Pane != null)
                if (!Pane.EnableUpdateUIState())
                  return 0;
              
              break;
          }
        }
#endregion
#endregion Работа с сообщениями

        // Default path for every message not consumed above.
        res = (int)WindowsAPI.CallWindowProc(OldWindowProc, hwnd, uMsg, wParam, lParam);
        return res;
      }
      catch (Exception ex)
      {
        // The message and its parameters are logged in hex before falling back to DefWindowProc.
        Log.AddException(ex.Message
                    , string.Format("AppWindow.WndProc({0:x}; {1:x}; {2:x})"
                          , uMsg, wParam.ToInt64(), lParam.ToInt64()));
        return (int)WindowsAPI.DefWindowProc(hwnd, uMsg, wParam, lParam);
      }
    }


    /// <summary>
    /// Puts the subclassed window back at its computed position and invalidates it. Nothing happens
    /// while Handle is zero.
    /// </summary>
    public void ObdelixRefresh()
    {
      using (LogIndent i = new LogIndent("ObdelixRefresh"))
      {
        try
        {
#region проверка дополнительных "обстоятельств" наличия адаптированного окна
          // For the reading-pane item on the three listed host versions, and for the item types in
          // RefreshItems, the refresh runs even while the host window is hidden.
          bool executeRedraw = fOwner.fItemType == (int)ObdelixItemType.OlReadingPane && (fOwner.HostVersion == (int)OBDELIXHostVersion.v2003 || fOwner.HostVersion == (int)OBDELIXHostVersion.v2007 || fOwner.HostVersion == (int)OBDELIXHostVersion.v2010);
          bool exceptBringWindowItem = executeRedraw || Array.IndexOf<int>(RefreshItems, fOwner.fItemType) >= 0;
#endregion
          if (Handle != IntPtr.Zero)
          {
            if (WindowsAPI.IsWindowVisible(fOwner.HostHandle) || exceptBringWindowItem)
            {
                WindowsAPI.WINDOWPOS refreshPoss = new WindowsAPI.WINDOWPOS();
                var pane = Pane;
                if (pane != null)
                    pane.NeedResize();

                // На всякй случай отправляем сообщение сожительствующему action pane
                if (fOwner != null && fOwner.IsSupportAdjacentWindow())
                    if (DoNegotiateWindowMessage((int)SubclassMessages.msgNegotiateWindowPane, (IntPtr)6, IntPtr.Zero) > 0)
                    {
                        if (fOwner.HostVersion < (int)OBDELIXHostVersion.v2013)
                            WindowsAPI.Invalidate(fOwner.HostHandle);
                        return;
                    }

                try
                {
                    // A position from GetRefreshPos is preferred. Otherwise MainPos is applied,
                    // and it is also sent to an emulated window through msgWMISetPos.
                    if (Utils.GetRefreshPos(Handle, ref refreshPoss))
                        WindowsAPI.SetWindowPosAndRestoreStyle(Handle, IntPtr.Zero, refreshPoss.x, refreshPoss.y,
                                                refreshPoss.cx, refreshPoss.cy, WindowsAPI.SWP_NOACTIVATE |
                                                WindowsAPI.SWP_NOZORDER);
                    else
                    {
                        WindowsAPI.SetWindowPosAndRestoreStyle(Handle, IntPtr.Zero, MainPos.x, MainPos.y,
                                                MainPos.cx, MainPos.cy, WindowsAPI.SWP_NOACTIVATE |
                                                WindowsAPI.SWP_NOZORDER);
                        if (fOwner.fEmulateWindow != IntPtr.Zero)
                        {
                            var mainPos = ObdelixMarshal.NewPtr(MainPos);
                            WindowsAPI.SendMessage(Handle, (int)SubclassMessages.msgWMISetPos, IntPtr.Zero, mainPos);
                            Marshal.FreeHGlobal(mainPos);
                        }

                    }
                }
                catch (Exception ex) { Log.AddException(ex.Message, "AppWindow.ObdelixRefresh (SetWindowPos)"); }

                // Runs even when the SetWindowPos attempt above threw, because that exception is
                // only logged.
                WindowsAPI.Invalidate(Handle);
            }
          }
        }
        catch(Exception ex)
        {
          Log.AddException(ex.Message, "AppWindow.ObdelixRefresh");
          // Outer failures are logged and then rethrown to the caller.
          throw(ex);
        }
      }//LogIndent: ObdelixRefresh
    }//ObdelixRefresh

    /// <summary>
    /// Changes the clip styles on this window and, for dock layouts, on each visible child of the
    /// host, recording each handle's returned value for RestoreClippingStyle.
    /// </summary>
    internal void SetClippingStyle()
    {
      ClipWindow cw = new ClipWindow();
      cw.handle = fHandle;
      cw.styles = WindowsAPI.SetClipStyles(fHandle);
      clipWindows.Add(cw);

      if (fOwner != null && fOwner.IsDockLayout())
      { 
        // Найдем клиентское окно, в котором точно нужно убрать индекс WS_CLIPSIBLINGS
        IntPtr clientWindow = WindowsAPI.GetWindow(fOwner.HostHandle, WindowsAPI.GW_CHILD);

        // The sibling walk starts at the host's first child and ends when GetWindow returns a zero
        // handle.
        while (clientWindow.ToInt32() > 0)
        {
          if (WindowsAPI.IsWindowVisible(clientWindow))
          {
            ClipWindow cwChild = new ClipWindow();
            cwChild.handle = clientWindow;
            cwChild.styles = WindowsAPI.SetClipStyles(clientWindow);
            clipWindows.Add(cwChild);
          }
          clientWindow = WindowsAPI.GetWindow(clientWindow, GW_HWNDNEXT);
        }
      }
    }
    
    /// <summary>
    /// Windows destroyed in the meantime are skipped. The list is cleared afterwards in every case,
    /// so each recorded entry is restored at most once.
    /// </summary>
    internal void RestoreClippingStyle()
    {
      if (clipWindows != null && clipWindows.Count > 0)
      {
        foreach (ClipWindow cw in clipWindows)
          if (WindowsAPI.IsWindow(cw.handle))
            WindowsAPI.SetClipStyles(cw.handle, cw.styles);
          
          clipWindows.Clear();
      }
    }

    /// <summary>
    /// Both structs hold one field of the same size. Marshalling the delegate field writes a native
    /// function pointer, which FunctionPtr then reads back as an IntPtr.
    /// </summary>
    private struct DelegatePtr
    {
        public System.Delegate addr;
    }
    private struct FunctionPtr
    {
        public IntPtr addr;
    }

    /// <summary>
    /// Turns NewWindowProcDelegate into a native address through a temporary unmanaged buffer,
    /// stores it in NewWindowProc and returns it. The buffer is freed even if marshalling throws.
    /// </summary>
    public IntPtr SetAddress(IntPtr AnyWindowHandle)
    {
      DelegatePtr del;
      FunctionPtr ptr = new FunctionPtr();
      ptr.addr = IntPtr.Zero;
 
      del.addr = NewWindowProcDelegate;
      
      IntPtr alloc = IntPtr.Zero;
      alloc = Marshal.AllocHGlobal(Marshal.SizeOf(del));
      try
      {
        Marshal.StructureToPtr(del, alloc, false);
        ptr = (FunctionPtr)Marshal.PtrToStructure(alloc, typeof(FunctionPtr));
        NewWindowProc = ptr.addr;
      }
      finally
      { Marshal.FreeHGlobal(alloc); }

      return NewWindowProc;
    }
    /// <summary>
    /// Used only when both handles are set and GetRefreshPos fails. The window's screen rectangle
    /// is shifted by the parent's client origin; for example, a left edge of 300 with a client left
    /// of 100 gives x = 200.
    /// </summary>
    internal void InitMainPos()
    {
      if ((int)(Handle) > 0 && (int)(Parent) > 0 && !Utils.GetRefreshPos(Handle, ref MainPos))
      { // Не всегда хендл окна установлены. И если это не Embedded, то указатель Embedded может включиться рано...
        WindowsAPI.RECT rc;
        WindowsAPI.GetWindowRect(Handle, out rc);

        WindowsAPI.WINDOWINFO info;
        WindowsAPI.GetWindowInfo(Parent, out info);

        WindowsAPI.OffsetRect(ref rc, -info.rcClient.Left, -info.rcClient.Top);
        WindowsAPI.RectToWindowPos(rc, ref MainPos);
      }
    }
    
    /// <summary>
    /// Returns true when a subclasser in the chain confirmed the swap with 1. Otherwise GWL_WNDPROC
    /// is set to newProc directly and false is returned.
    /// </summary>
    internal bool SwapWndProc(IntPtr newProc, IntPtr oldProc)
    {
      bool changed = true;

      if (SubclassMessages.msgRemovingWndProc.SendMessage(Handle, newProc, oldProc) != (IntPtr)1)
      {
        changed = false;
        WindowsAPI.SetWindowLongCheckUnicode(Handle, WindowsAPI.GWL_WNDPROC, newProc);
      }

      return changed;
    }
    /// <summary>
    /// If no subclasser confirms msgRemovingWndProc, msgDelProc is sent so that a subclasser
    /// chaining to NewWindowProc switches to OldWindowProc. SendMessage is synchronous, so the
    /// buffers can be freed right after it.
    /// </summary>
    internal void IntSwapWndProc()
    {
      if (SubclassMessages.msgRemovingWndProc.SendMessage(Handle, OldWindowProc, NewWindowProc) != (IntPtr)1)
      {
        IntPtr wp = Marshal.AllocHGlobal(Marshal.SizeOf(NewWindowProc));
        Marshal.WriteIntPtr(wp, NewWindowProc);

        IntPtr op = Marshal.AllocHGlobal(Marshal.SizeOf(OldWindowProc));
        Marshal.WriteIntPtr(op, OldWindowProc);

        // Здесь сказалось, что в OldWindowProc сидит уже не WNDPROC оригинального окна. Заменили местами...
        SubclassMessages.msgDelProc.SendMessage(Handle, wp, op); 
        
        Marshal.FreeHGlobal(wp);
        Marshal.FreeHGlobal(op);
      }
    }
    /// <summary>
    /// If we are the top procedure, the original is restored directly. Otherwise the chain is
    /// asked, and a direct overwrite is still done when nobody confirms.
    /// </summary>
    internal void RestoreWndProc()
    {
      bool restore = WindowsAPI.GetWindowLongCheckUnicode(Handle, WindowsAPI.GWL_WNDPROC) == NewWindowProc;
      if (!restore)
        restore = SubclassMessages.msgRemovingWndProc.SendMessage(Handle, OldWindowProc, NewWindowProc) != (IntPtr)1;

      if (restore)
        WindowsAPI.SetWindowLongCheckUnicode(Handle, WindowsAPI.GWL_WNDPROC, OldWindowProc);
    }

    /// <summary>
    /// A copy of the event is taken so the null check and the call use the same handler list.
    /// </summary>
    internal int DoNegotiateWindowMessage(int uMsg, IntPtr wParam, IntPtr lParam)
    {
      AppWindowMessageHandler e = OnNegotiateWindowMessage;
      if (e != null)
        return e(uMsg, wParam, lParam);

      return 0;
    }
    public bool CurrentProcEqualMyNewProc()
    {
      return WindowsAPI.GetWindowLongCheckUnicode(Handle, WindowsAPI.GWL_WNDPROC) == NewWindowProc;
    }
    public void RestoreOldWindowProc()
    {
      Log.AddMessage("RestoreOldWindowProc");
      WindowsAPI.SetWindowLongCheckUnicode(Handle, WindowsAPI.GWL_WNDPROC, OldWindowProc);
    }
    /// <summary>
    /// The stored value is read back, so later comparisons with GWL_WNDPROC in this class match
    /// exactly.
    /// </summary>
    public void SetNewWindowProc()
    {
      Log.AddMessage("SetNewWindowProc");
      WindowsAPI.SetWindowProcCheckUnicode(Handle, WindowsAPI.GWL_WNDPROC, NewWindowProcDelegate);
      NewWindowProc = WindowsAPI.GetWindowLongCheckUnicode(Handle, WindowsAPI.GWL_WNDPROC);
    }
    /// <summary>
    /// Must run before SetNewWindowProc. Otherwise OldWindowProc would capture our own procedure
    /// and forwarding would loop back to WndProc.
    /// </summary>
    public void SetCurrentProcToOldWindowProc()
    {
      Log.AddMessage("SetCurrentProcToOldWindowProc");
      OldWindowProc = WindowsAPI.GetWindowLongCheckUnicode(Handle, WindowsAPI.GWL_WNDPROC);
    }
  }
}
