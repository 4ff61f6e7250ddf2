/*
 * Decides whether and where add-in forms appear inside Outlook explorer and inspector windows, and
 * removes them on shutdown or when the add-in is disabled. Showing goes through DoExplorerFormShow
 * or DoInspectorFormShow. Each one checks that the context is supported, fills an
 * AppWindowProperty for the host window and shows any service form for the layout. It then finds
 * an existing form instance, or creates one after raising BeforeFormInstanceCreate. Dock layouts
 * use custom task panes, which are registered, updated and removed through _outlookHook with their
 * parameters marshalled into unmanaged memory. All members share Items, explorersEvents,
 * _outlookHook, ctpFactory and the State flags.
 */
using System;
using System.Runtime.InteropServices;
using System.Reflection;
using System.ComponentModel;
using FenveRa.Extensions;

namespace FenveRa
{
    public sealed partial class FenveRaManager : Component
    {
    #region Declare
        /// <summary>
        /// Scans the registered explorers in list order and passes the first one whose window
        /// handle matches to the layout overload. Returns null when explorersEvents is null or no
        /// registered explorer has that handle.
        /// </summary>
        internal OBDELIXOlServiceForm GetServiceForm(OBDELIXOlExplorerLayout explorerLayout, IntPtr explorerWindowHandle)
        {
            OBDELIXOlServiceForm serviceForm = null;
            int i;
            OlExplorerEvents_BaseLogic explorerLogic;

            if (explorersEvents != null)
            {
                for (i = 0; i <= explorersEvents.ExplorerList.Count - 1; i++)
                {
                    explorerLogic = explorersEvents.ExplorerList[i] as OlExplorerEvents_BaseLogic;
                    if (explorerLogic.ExplorerWindowHandle == explorerWindowHandle)
                    {
                        serviceForm = GetServiceForm(explorerLayout, explorerLogic);
                        break; 
                    }
                }
            }
            return serviceForm;
        }
        
        /// <summary>
        /// Picks which of the explorer's two service-form slots applies to the layout. The five
        /// reading-pane layouts map to ReadingPaneServiceForm. FolderView and the four subpanes map
        /// to FolderViewServiceForm. Any other layout, such as a dock layout, leaves the result
        /// null, and so does a null explorerLogic.
        /// </summary>
        internal OBDELIXOlServiceForm GetServiceForm(OBDELIXOlExplorerLayout explorerLayout, OlExplorerEvents_BaseLogic explorerLogic)
        {
            OBDELIXForm serviceForm = null;

            if (explorerLogic != null)
            {
                switch (explorerLayout)
                {
                    case OBDELIXOlExplorerLayout.ReadingPane:
                    case OBDELIXOlExplorerLayout.BottomReadingPane:
                    case OBDELIXOlExplorerLayout.TopReadingPane:
                    case OBDELIXOlExplorerLayout.LeftReadingPane:
                    case OBDELIXOlExplorerLayout.RightReadingPane:
                        serviceForm = explorerLogic.ReadingPaneServiceForm;
                        break;
                    case OBDELIXOlExplorerLayout.FolderView:
                    case OBDELIXOlExplorerLayout.TopSubpane:
                    case OBDELIXOlExplorerLayout.BottomSubpane:
                    case OBDELIXOlExplorerLayout.RightSubpane:
                    case OBDELIXOlExplorerLayout.LeftSubpane:
                        serviceForm = explorerLogic.FolderViewServiceForm;
                        break;
                }
            }
            // The slot may hold a plain OBDELIXForm. Anything that is not an OBDELIXOlServiceForm is
            // reported as null rather than cast.
            return serviceForm as OBDELIXOlServiceForm;
        }

        /// <summary>
        /// Each Outlook-version block either returns a verdict or breaks out of its switch and
        /// falls through to the next block. Any case that reaches the end returns true.
        /// </summary>
        internal bool IsContextSupport(OBDELIXOlExplorerLayout ExplorerLayout, OBDELIXOlExplorerArguments ExplorerArgs)
        {
            Log.AddMessage("IsContextSupport");
            // Before 2007, the four Dock layouts are rejected. Other layouts continue to the
            // checks below, which don't match this version, so they end up returning true.
            if(OutlookVersion < OBDELIXOutlookVersion.v2007)
            {
                switch (ExplorerLayout)
                {
                    case OBDELIXOlExplorerLayout.DockTop:
                    case OBDELIXOlExplorerLayout.DockBottom:
                    case OBDELIXOlExplorerLayout.DockLeft:
                    case OBDELIXOlExplorerLayout.DockRight:
                        Log.AddMessage("Skip Dock layouts when.");
                        return false;
                }
            }

            // For 2010, folder views and subpanes are rejected only when the explorer shows
            // appointment items. The listed web-view and navigation-pane cases break out of the
            // switch and still reach the final true, and the default case returns true at once.
            // So, for example, FolderView with mail items is accepted, and the only rejection is a
            // folder view or subpane showing appointment items.
            if (OutlookVersion == OBDELIXOutlookVersion.v2010)
            {
                switch(ExplorerLayout)
                {
                    case OBDELIXOlExplorerLayout.FolderView:
                    case OBDELIXOlExplorerLayout.TopSubpane:
                    case OBDELIXOlExplorerLayout.BottomSubpane:
                    case OBDELIXOlExplorerLayout.RightSubpane:
                    case OBDELIXOlExplorerLayout.LeftSubpane:
                        if (ExplorerArgs.ExplorerItemType == OBDELIXOlExplorerItemTypes.olAppointmentItem)
                        {
                            Log.AddMessage("Skip Explorer layouts for the Outlook 2010: " + ExplorerArgs.ExplorerItemType.ToString());
                            return false;
                        }
                        break;
                    case OBDELIXOlExplorerLayout._ViewObsolete_WebViewPane:
                    case OBDELIXOlExplorerLayout.WebViewPane:
                    case OBDELIXOlExplorerLayout._ViewObsolete_SharepointList:
                    case OBDELIXOlExplorerLayout.BottomNavigationPane:
                        break;
                    default:
                        return true;
                }
            }

            // For 2013, the appointment rule for folder views and subpanes is the same as for
            // 2010. Reading panes return true explicitly and BottomTodoBar returns false. Unlisted
            // layouts, such as the Dock layouts, fall through to true.
            if (OutlookVersion == OBDELIXOutlookVersion.v2013)
            {
                switch (ExplorerLayout)
                {
                    case OBDELIXOlExplorerLayout.FolderView:
                    case OBDELIXOlExplorerLayout.TopSubpane:
                    case OBDELIXOlExplorerLayout.BottomSubpane:
                    case OBDELIXOlExplorerLayout.RightSubpane:
                    case OBDELIXOlExplorerLayout.LeftSubpane:
                        if (ExplorerArgs.ExplorerItemType == OBDELIXOlExplorerItemTypes.olAppointmentItem)
                        {
                            Log.AddMessage("Skip Explorer layouts for the Outlook 2013: " + ExplorerArgs.ExplorerItemType.ToString());
                            return false;
                        }
                        break;
                    case OBDELIXOlExplorerLayout._ViewObsolete_WebViewPane:
                    case OBDELIXOlExplorerLayout.WebViewPane:
                    case OBDELIXOlExplorerLayout._ViewObsolete_SharepointList:
                    case OBDELIXOlExplorerLayout.BottomNavigationPane:
                        break;
                    case OBDELIXOlExplorerLayout.TopReadingPane:
                    case OBDELIXOlExplorerLayout.BottomReadingPane:
                    case OBDELIXOlExplorerLayout.LeftReadingPane:
                    case OBDELIXOlExplorerLayout.RightReadingPane:
                    case OBDELIXOlExplorerLayout.ReadingPane:
                        return true;
                    case OBDELIXOlExplorerLayout.BottomTodoBar:
                        return false;
                }

            }


            return true;
        }

        /// <summary>
        /// Clears IsHiddenByDeveloper on every explorer form, across all items, whose Outlook
        /// window is the explorer in ExplorerArgs. DoExplorerFormShow skips forms with that flag
        /// set, so clearing it lets those forms be shown again in that explorer.
        /// </summary>
        private void CancelIsHiddenByDeveloperFlagForExplorerForms(OBDELIXOlExplorerArguments ExplorerArgs)
        {
            Log.AddMessage("CancelIsHiddenByDeveloperFlagForExplorerForms");
            OBDELIXOlForm form;
            OBDELIXOlFormsCollectionItem item;

            int i;
            int j;

            for (i = 0; i <= Items.Count - 1; i++)
            {
                item = Items[i];
                for (j = 0; j <= item.FormInstanceCount - 1; j++)
                {
                    form = item.formInstances[j];
                    if (form.IsExplorerForm && form.outlookWindowHandle == ExplorerArgs.ExplorerWindowHandle)
                    {
                        if (form.IsHiddenByDeveloper)
                        {
                            form.IsHiddenByDeveloper = false;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Ends early with only a log entry when IsContextSupport rejects the context. It also ends
        /// early for a dock layout when dock layouts are not supported or ctpFactory is still null,
        /// because dock forms are hosted in task panes created through that factory.
        /// </summary>
        private void DoExplorerFormShow(OBDELIXOlFormsCollectionItem Item, OBDELIXOlExplorerArguments ExplorerArgs)
        {
            Log.AddMessage("DoExplorerFormShow");

            if (!IsContextSupport(Item.ExplorerLayout, ExplorerArgs))
            {
                Log.AddMessage("Context is not supported.");
                return;
            }

            if (Item.IsDockLayout)
            {
                if (!DockLayoutIsSupported)
                {
                    Log.AddMessage("IsDockLayout: !DockLayoutIsSupported");
                    return;
                }
                if (ctpFactory == null)
                {
                    Log.AddMessage("IsDockLayout: ctpFactory == null");
                    return;
                }
            }

            try
            {
                AppWindowProperty appWindowProperty = new AppWindowProperty();
                // The item fills in the host window handle and placement for this explorer. The
                // receiver handle is set afterwards, so whatever the item wrote to that field is
                // replaced with this manager's receiver window.
                Item.SetExplorerAppWindowProperty(ExplorerArgs, ref appWindowProperty);
                appWindowProperty.ReceiverHandle = ReceiverWindowHandle;

                // A dock layout goes on even with a zero window handle. Other layouts need a real
                // host window to attach to.
                if (appWindowProperty.WindowHandle != IntPtr.Zero || Item.IsDockLayout)
                {
                    // hostType
                    int hostType = (int)WindowsAPI.SendMessage(appWindowProperty.WindowHandle, (int)SubclassMessages.msgGetTypeSublass, IntPtr.Zero, IntPtr.Zero);
                    bool availableWindowHandle = appWindowProperty.WindowHandle != IntPtr.Zero;

                    if (availableWindowHandle || Item.IsDockLayout)
                    {
                        // Service forms for the reading pane or folder view are shown before the
                        // item's own form is found or created.
                        if (Item.IsReadingPaneClientLayout)
                        {
                            DoShowReadingPaneServiceForm(Item, ExplorerArgs, appWindowProperty.WindowHandle);
                        }

                        if (Item.IsFolderViewClientLayout)
                        {
                            DoShowFolderViewServiceForm(Item, ExplorerArgs, appWindowProperty.WindowHandle);
                        }

                        OBDELIXOlForm form;
                        form = Item.FindExplorerForm(ExplorerArgs);
                        // A new instance is created only when the item has no form for this
                        // explorer yet. Handlers of BeforeFormInstanceCreate can set Cancel or
                        // choose FormClassType, and GetForm receives both.
                        if (form == null)
                        {
                            using (var e = new BeforeFormInstanceCreateEventArgs(Item, ExplorerArgs))
                            {
                                RaiseOBDELIXBeforeFormInstanceCreate(e);
                                form = Item.GetForm(e.Cancel, e.FormClassType);
                            }
                        }

                        if (form != null)
                        {
                            // A form that is already visible, was hidden by the developer or is
                            // injected is left untouched. This makes repeated calls for the same
                            // explorer harmless.
                            if ((!form.Visible) && !form.IsHiddenByDeveloper && !form.Injected)
                            {
                                form.InitializeForm(ExplorerArgs, appWindowProperty);
                                form.ObdelixOlShow(appWindowProperty, true);
                                // After a reading-pane form is shown, a refresh is posted only
                                // when the form reports support for an adjacent window.
                                if (Item.IsReadingPaneClientLayout && form.IsSupportAdjacentWindow())
                                {
                                    form.PostRefresh();
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception from the steps above is handed to ExceptionManager.ProcessError
                // under the name of this type and method, so it does not reach the caller.
                ExceptionManager.ProcessError(ex, this, this.GetType().Name + "." + MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// Searches every instance of every item in order and returns the first form whose Handle
        /// equals formHandle. Returns null when none matches.
        /// </summary>
        internal OBDELIXOlForm FindFormByHandle(System.IntPtr formHandle)
        {
            OBDELIXOlFormsCollectionItem item;
            OBDELIXOlForm form;
            int i;
            int j;

            for (i = 0; i <= Items.Count - 1; i++)
            {
                item = Items[i];
                for (j = 0; j <= item.FormInstanceCount - 1; j++)
                {
                    if (item.FormInstances(j).Handle == formHandle)
                    {
                        return item.FormInstances(j);
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Registers a hidden task pane at each of the four dock positions for the window. The loop
        /// index 0 to 3 is cast directly to ObdelixDockPosition, so the order of that enum sets which
        /// positions are covered.
        /// </summary>
        internal void ShowAllCTP(object window)
        {
            using (new LogIndent("OBDELIXOlFormsManager.ShowAllCTP"))
            {
                ADXCTPParams CTPParams = new ADXCTPParams();
                // One unmanaged buffer sized for ADXCTPParams is used for all four positions.
                // StructureToPtr overwrites it before each AddCTP call, and it is freed once after
                // the loop.
                IntPtr ptr = Marshal.AllocHGlobal(Marshal.SizeOf(CTPParams));

                for (int i = 0; i <= 3; i++)
                {
                    // Every pane is registered with size 0 and visible set to false. Only the
                    // position changes between iterations, and the host version and theme come
                    // from the manager's current values.
                    CTPParams.pType = 0;
                    CTPParams.splitter = 0;
                    CTPParams.position = (ObdelixDockPosition)i;
                    CTPParams.size = 0;
                    CTPParams.hostVersion = (int)outlookVersion;
                    CTPParams.visible = false;
                    CTPParams.themeIndex = (short)OfficeThemeIndex;
                    CTPParams.splitterSize = 4; /* splitter */
                    Marshal.StructureToPtr(CTPParams, ptr, false);
                    _outlookHook.AddCTP(ctpFactory, window, ptr);
                }

                Marshal.FreeHGlobal(ptr);
            }
        }

        /// <summary>
        /// Copies the caller's parameters into ADXCTPParams, takes the host version from the
        /// manager instead of the caller and forces visible to true. The structure is marshalled to
        /// unmanaged memory and registered through _outlookHook with ctpFactory.
        /// </summary>
        internal void ShowCTP(object window, OBDELIXOlCTPParams param)
        {
            using (new LogIndent("OBDELIXOlFormsManager.ShowCTP"))
            {
                ADXCTPParams CTPParams = new ADXCTPParams();
                CTPParams.pType = param.pType;
                CTPParams.splitter = param.splitter;
                CTPParams.position = param.position;
                CTPParams.size = param.size;
                CTPParams.hostVersion = (int)outlookVersion;
                CTPParams.visible = true;
                CTPParams.themeIndex = param.themeIndex;
                CTPParams.splitterSize = param.splitterSize;

                IntPtr ptr = Marshal.AllocHGlobal(Marshal.SizeOf(CTPParams));
                Marshal.StructureToPtr(CTPParams, ptr, false);

                // The buffer is freed in finally, so it is released when AddCTP throws and also
                // when _outlookHook is null and nothing is registered.
                try
                {
                    if (this._outlookHook != null)
                    {
                        _outlookHook.AddCTP(ctpFactory, window, ptr);
                    }
                }
                finally
                {
                    Marshal.FreeHGlobal(ptr);
                }
            }
        }

        /// <summary>
        /// The view ID is always kept in currentViewID. It is passed on to OutlookHook only when a
        /// hook exists.
        /// </summary>
        internal void SetCurrentView(int view)
        {
            this.currentViewID = view;
            if (OutlookHook != null)
            {
                OutlookHook.CurrentView = this.currentViewID;
            }
        }

        /// <summary>
        /// Builds the same structure as ShowCTP, with visible forced to true. It calls UpdateCTP on
        /// the existing pane for the window and does not pass ctpFactory. The unmanaged buffer is
        /// freed in finally.
        /// </summary>
        internal void UpdateCTP(Object window, OBDELIXOlCTPParams param)
        {
            using (new LogIndent("OBDELIXOlFormsManager.UpdateCTP"))
            {

                ADXCTPParams CTPParams = new ADXCTPParams();
                CTPParams.pType = param.pType;
                CTPParams.splitter = param.splitter;
                CTPParams.position = param.position;
                CTPParams.size = param.size;
                CTPParams.hostVersion = (int)outlookVersion;
                CTPParams.visible = true;
                CTPParams.themeIndex = param.themeIndex;
                CTPParams.splitterSize = param.splitterSize;
                IntPtr ptr = Marshal.AllocHGlobal(Marshal.SizeOf(CTPParams));
                Marshal.StructureToPtr(CTPParams, ptr, false);

                try
                {
                    if (this._outlookHook != null)
                    {
                        _outlookHook.UpdateCTP(window, ptr);
                    }
                }
                finally
                {
                    Marshal.FreeHGlobal(ptr);
                }
            }
        }

        /// <summary>
        /// Removes the panes at all four dock positions, passing the explorer object from
        /// ExplorerArgs as the window.
        /// </summary>
        internal void HideAllCTP(OBDELIXOlExplorerArguments ExplorerArgs)
        {
            HideCTP(ObdelixDockPosition.dockBottom, ExplorerArgs.ExplorerObj);
            HideCTP(ObdelixDockPosition.dockLeft, ExplorerArgs.ExplorerObj);
            HideCTP(ObdelixDockPosition.dockRight, ExplorerArgs.ExplorerObj);
            HideCTP(ObdelixDockPosition.dockTop, ExplorerArgs.ExplorerObj);
        }

        /// <summary>
        /// The dock position is cast to its int value for DeleteCTP. Nothing happens when
        /// _outlookHook is null.
        /// </summary>
        internal void HideCTP(ObdelixDockPosition dockPosition, object window)
        {
            if (this._outlookHook != null)
            {
                if (this._outlookHook != null)
                {
                    this._outlookHook.DeleteCTP((int)dockPosition, window);
                }
            }
        }

        /// <summary>
        /// Resolves the window handle to a form through FindFormByHandle. When no form matches,
        /// null is passed on, and the exception it raises in the form overload is passed to
        /// ExceptionManager.ProcessError.
        /// </summary>
        internal void DoRegionCloseButtonClick(IntPtr formHandle)
        {
            DoRegionCloseButtonClick(FindFormByHandle(formHandle));
        }

        /// <summary>
        /// Only a wParam of 299 does anything: LockWindowUpdate is called with a zero handle, which
        /// removes the current window lock. lParam is ignored, and the result is always
        /// IntPtr.Zero.
        /// </summary>
        internal IntPtr DoManagerCommandReceive(IntPtr wParam, IntPtr lParam)
        {
            /*
                Unlock windows
            */
            if (wParam == (IntPtr)299)
            {
                WindowsAPI.APILockWindowUpdate(IntPtr.Zero);
            }
            return IntPtr.Zero;
        }

        /// <summary>
        /// Raises the form's close-button event and then acts on the flags the handlers set.
        /// CloseForm hides the form and DisableItem sets Enabled to false on the form's collection
        /// item. When both are set, both actions run, hide first.
        /// </summary>
        internal void DoRegionCloseButtonClick(OBDELIXOlForm form)
        {
            try
            {
                using (var e = new OBDELIXOlForm.OBDELIXCloseButtonClickEventArgs())
                {
                    form.OnOBDELIXCloseButtonClick(e);

                    if (e.CloseForm)
                    {
                        form.Hide();
                    }

                    if (e.DisableItem)
                    {
                        form.Item.Enabled = false;
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionManager.ProcessError(ex, this, this.GetType().Name + "." + MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// Builds a watch object for the host, emulated and form windows plus this manager's
        /// receiver window and adds it to _watchEngine. The object is returned so the caller can
        /// keep a reference to it.
        /// </summary>
        internal ControlResizeWindowWatchObject AddWindowForResizeControlToWatchEngine(System.IntPtr HostHandle, System.IntPtr EmulateWindowHandle, System.IntPtr WindowHandle)
        {
            ControlResizeWindowWatchObject o;
            Log.AddMessage("AddWindowForResizeControlToWatchEngine");
            o = new ControlResizeWindowWatchObject(HostHandle, EmulateWindowHandle, WindowHandle, _receiverWindow.Handle);
            _watchEngine.Add(o);
            return o;
        }

        /// <summary>
        /// Acts only for inspector-region layouts. It shows a service form only when none exists
        /// yet for the relevant window. For a Word mail inspector that window is the emulated
        /// window handle, and otherwise it is the inspector's own window.
        /// </summary>
        private void DoShowInspectorServiceForm(OBDELIXOlFormsCollectionItem Item, OBDELIXOlInspectorArguments InspectorArgs, IntPtr EmulateWindowHandle, IntPtr WindowHandle)
        {
            if (Item.IsInspectorRegionClientLayout)
            {
                bool result;

                // service form visiblity for mailinspector
                if (InspectorArgs.IsWordMailInspector)
                {
                    result = !ExistsServiceForm(EmulateWindowHandle);
                }
                else
                {
                    result = !ExistsServiceForm(WindowHandle);
                }

                if (result)
                {
                    // The service form gets a fixed-single border, a splitter button and no close
                    // button. Its caption is built from the inspector's item-type caption and the
                    // item's inspector layout.
                    AppWindowProperty appWindowProperty = new AppWindowProperty();

                    Item.SetInspectorAppWindowProperty(InspectorArgs, ref appWindowProperty);
                    appWindowProperty.Splitter = 0;
                    appWindowProperty.Caption = GetInspectorServiceFormCaption(InspectorArgs.InspectorItemTypeCaption, Item.InspectorLayout);
                    appWindowProperty.CloseButton = false;
                    appWindowProperty.SplitterButton = true;
                    appWindowProperty.RegionBorder = OBDELIXInternalRegionBorderStyle.FixedSingle;
                    appWindowProperty.AlwaysShowHeader = false;
                    appWindowProperty.EmulateWindowHandle = EmulateWindowHandle;
                    appWindowProperty.ReceiverHandle = ReceiverWindowHandle;

                    // A null service form is only logged as a warning, and nothing is shown.
                    OBDELIXForm serviceForm = InspectorArgs.GetServiceForm(Item.InspectorLayout);
                    
                    if (serviceForm != null)
                    {
                        serviceForm.InitProperties(appWindowProperty);
                        serviceForm.ShowInternal();

                        if (EmulateWindowHandle == IntPtr.Zero)
                        {
                            return;
                        }
                    }
                    else
                    {
                        Log.AddWarning("serviceForm == null");
                    }
                }
            }
        }

        /// <summary>
        /// AddIndent here is paired with RemoveIndent in the finally block, so the log indentation
        /// is restored on every exit path, including exceptions.
        /// </summary>
        private void DoInspectorFormShow(OBDELIXOlFormsCollectionItem Item, OBDELIXOlInspectorArguments InspectorArgs, bool WithoutFormCreating, OBDELIXOlCauseInspectorFormShowing Cause)
        {
            Log.AddMessage("DoInspectorFormShow");

            try
            {
                Log .AddIndent();

                AppWindowProperty appWindowProperty = new AppWindowProperty();
                appWindowProperty.ReceiverHandle = ReceiverWindowHandle;
                // The receiver handle is set before the item fills the property, so the item's own
                // write, if any, is kept. This is the reverse of the order in DoExplorerFormShow.
                Item.SetInspectorAppWindowProperty(InspectorArgs, ref appWindowProperty);

                // new behaviour for tabpages
                if ((!WindowsAPI.IsWindowVisible(appWindowProperty.WindowHandle)) &&
                    Cause == OBDELIXOlCauseInspectorFormShowing.ChangingItemLayout)
                {
                    // When the host window found by the item is not visible and the call comes
                    // from a layout change, another window of the same item type under the
                    // inspector is searched for. The search requires that window to be visible and
                    // larger than a pixel.
                    appWindowProperty.WindowHandle = FindWindowFactory.Find(InspectorArgs.ContextInspectorObdelixItemType,
                                            InspectorArgs.InspectorWindowHandle, FindWindowCondition.WindowMustVisibleAndMorePixel);
                }

                if (appWindowProperty.WindowHandle != IntPtr.Zero)
                {
                    // hostType
                    int hostType = (int)WindowsAPI.SendMessage(appWindowProperty.WindowHandle, (int)SubclassMessages.msgGetTypeSublass,
                                            IntPtr.Zero, IntPtr.Zero);

                    // For Word mail inspectors, the inspector's event logic is looked up by window
                    // handle and asked to set up an emulated window for the host. Its
                    // emulateWindowHandle is then copied into the property so later steps use it.
                    if (InspectorArgs.IsWordMailInspector)
                    {
                        OlInspectorEvents_BaseLogic inspectorLogic;
                        inspectorLogic = null;
                        GetRegisterInspectorEvents(InspectorArgs.InspectorWindowHandle, ref inspectorLogic);
                        inspectorLogic.DoEmulateWindowHandle(appWindowProperty.WindowHandle);
                        appWindowProperty.EmulateWindowHandle = inspectorLogic.emulateWindowHandle;
                    }
                    else
                    {
                        Log.AddMessage("Not IsWordMail");
                    }

                    if (appWindowProperty.WindowHandle != IntPtr.Zero)
                    {
                        OBDELIXOlForm form;
                        // A missing form is created only when WithoutFormCreating is false. The
                        // log line in the other branch also runs when a form was already found.
                        form = Item.FindInspectorForm(InspectorArgs);
                        if (form == null && (!WithoutFormCreating))
                        {
                            using (var e = new BeforeFormInstanceCreateEventArgs(Item, InspectorArgs))
                            {
                                RaiseOBDELIXBeforeFormInstanceCreate(e);
                                form = Item.GetForm(e.Cancel, e.FormClassType);
                            }
                        }
                        else
                        {
                            Log.AddMessage("WithoutFormCreating = " + WithoutFormCreating);
                        }


                        // The service form is shown before the item's own form is initialised and
                        // shown, using the same emulated and host handles.
                        if (form != null && (!form.Visible) && !form.IsHiddenByDeveloper && !form.Injected)
                        {
                            DoShowInspectorServiceForm(Item, InspectorArgs, appWindowProperty.EmulateWindowHandle, appWindowProperty.WindowHandle);
                            form.InitializeForm(InspectorArgs, appWindowProperty);
                            // When the inspector's window handle is changing, ObdelixOlShow is
                            // told not to check custom task panes.
                            bool checkCTPs = !InspectorArgs.ChangingInspectorWindowHandle;
                            form.ObdelixOlShow(appWindowProperty, checkCTPs);
                        }
                        else
                        {
                            // This branch only logs why the form was not shown. Its own try block
                            // keeps a failure while logging from reaching the outer handler.
                            try
                            {
                                Log.AddMessage("Skip ObdelixOlShow Form is not null = " + (!(form == null)));
                                if (form != null)
                                {
                                    Log.AddMessage("Skip ObdelixOlShow Form.Visible = " + form.Visible);
                                    Log.AddMessage("Skip ObdelixOlShow Form.IsHiddenByDeveloper = " + form.IsHiddenByDeveloper);
                                }
                            }
                            catch (Exception ex)
                            {
                                Log.AddWarning(ex.Message);
                            }
                        }
                    }
                    else
                    {
                        Log.AddWarning("DoInspectorFormShow:  Window not found. ");
                    }
                }
                else
                {
                    Log.AddWarning("appWindowProperty.WindowHandle == 0");
                }
            }
            catch (Exception ex)
            {
                ExceptionManager.ProcessError(ex, this, this.GetType().Name + "." + MethodBase.GetCurrentMethod().Name);
            }
            finally
            {
                Log.RemoveIndent();
            }
        }

        /// <summary>
        /// Acts only on an invisible inspector form. It builds temporary inspector arguments that
        /// are disposed at the end of the block.
        /// </summary>
        internal void TryShowInInspector(OBDELIXOlForm Form, object InspectorObj, IntPtr InspectorWindowHandle, OBDELIXOlCauseInspectorFormShowing Cause)
        {
            if ((!Form.Visible) && Form.IsInspectorForm)
            {
                using (OBDELIXOlInspectorArguments InspectorArgs = new OBDELIXOlInspectorArguments(this, InspectorObj, null, InspectorWindowHandle, OBDELIXOlCodeContext.NewInspector))
                {
                    // Check item type
                    if ((Form.Item.FindInspectorForm(InspectorArgs) == Form) &&
                        (Form.Item.CorrespondInspectorContext(InspectorArgs)))
                    {
                        // This runs only when the item would pick this same form for the inspector
                        // and the inspector's context matches the item. Because FindInspectorForm
                        // then returns Form, no new instance is created even though
                        // WithoutFormCreating is false.
                        DoInspectorFormShow(Form.Item, InspectorArgs, false, Cause);
                    }
                }
            }
        }
        /// <summary>
        /// Same pattern as TryShowInInspector. The form must be invisible and an explorer form,
        /// must be the item's form for the new explorer arguments and must match the explorer
        /// context before DoExplorerFormShow runs.
        /// </summary>
        internal void TryShowInExplorer(OBDELIXOlForm Form, object ExplorerObj, IntPtr ExplorerWindowHandle)
        {
            if ((!Form.Visible) && Form.IsExplorerForm)
            {
                using (OBDELIXOlExplorerArguments ExplorerArgs = new OBDELIXOlExplorerArguments(this, ExplorerObj, OBDELIXOlCodeContext.NewExplorer))
                {
                    // Check item type
                    if ((Form.Item.FindExplorerForm(ExplorerArgs) == Form) &&
                        (Form.Item.CorrespondExplorerContext(ExplorerArgs)))
                    {
                        DoExplorerFormShow(Form.Item, ExplorerArgs);
                    }
                }
            }
        }
        /// <summary>
        /// Re-runs showing for one item in every registered explorer. First it hides that item's
        /// visible explorer forms hosted there, their task panes and the item's service form. Then
        /// it shows the invisible explorer forms hosted there again through TryShowInExplorer.
        /// </summary>
        internal void ExplorerFormsHideShow(OBDELIXOlFormsCollectionItem item)
        {
            if (explorersEvents == null)
            {
                return;
            }
            object explorerObj = null;
            OBDELIXOlServiceForm serviceForm = null;
            foreach (OlExplorerEvents_BaseLogic explorerLogic in explorersEvents.ExplorerList)
            {
                // Window updates for the explorer stay locked during the hide-and-show pass. The
                // unlock in finally runs even when a step throws.
                WindowsAPI.LockWindowUpdate(explorerLogic.ExplorerWindowHandle);
                try
                {
                    if (item.formInstances != null && item.formInstances.Count > 0)
                    {
                        foreach (OBDELIXOlForm form in item.formInstances)
                        {
                            if (form != null)
                            {
                                if (form.IsExplorerForm && form.Visible && form.HostHandle == explorerLogic.ExplorerWindowHandle)
                                {
                                    form.HideByManager();
                                }
                            }

                            if (form != null)
                            {
                                // Task panes are hidden for every non-null instance of the item,
                                // whatever explorer it is hosted in.
                                form.InternalHideCTP(form.ObdelixLayout);
                            }
                        }

                        // The service form chosen for the item's explorer layout is hidden. It can
                        // be shown again when DoExplorerFormShow runs for the forms below.
                        serviceForm = GetServiceForm(item.ExplorerLayout, explorerLogic);
                        if(serviceForm != null)
                        {
                            serviceForm.Hide();
                        }

                        foreach (OBDELIXOlForm form in item.formInstances)
                        {
                            if (form != null)
                            {
                                if (form.IsExplorerForm && !form.Visible)
                                {
                                    try
                                    {
                                        // A new COM reference to the explorer is made for each
                                        // form. It is released in finally whether or not the form
                                        // qualifies for showing.
                                        explorerObj = OutlookUtils.NewRefObj(explorerLogic._Explorer);
                                        // Only forms hosted in this explorer whose Outlook window
                                        // is still visible are shown again.
                                        if (form.HostHandle == explorerLogic.ExplorerWindowHandle &&
                                            WindowsAPI.IsWindowVisible(form.outlookWindowHandle))
                                        {
                                            TryShowInExplorer(form, explorerObj, form.outlookWindowHandle);
                                        }
                                    }
                                    finally
                                    {
                                        if (explorerObj != null)
                                        {
                                            Marshal.ReleaseComObject(explorerObj);
                                        }
                                        explorerObj = null;
                                    }
                                }
                            }
                        }
                    }
                }
                finally
                {
                    WindowsAPI.LockWindowUpdate(IntPtr.Zero);
                }
            }
        }
        /// <summary>
        /// The using block only opens and closes a LogEvent scope, and nothing else runs.
        /// </summary>
        internal void DoAddinFinalize(object sender, System.EventArgs e)
        {
            using (new LogEvent("DoAddinFinalize"))
            {
            }
        }

        /// <summary>
        /// The web-view folder settings are restored and all explorers' current folders are
        /// refreshed, but only when a web view pane is in use. After that, forms in dock layouts
        /// are closed.
        /// </summary>
        private void DoPreparationDisableAddinInCOMAddinsDialog()
        {
            Log.AddMessage("DoPreparationDisableAddinInCOMAddinsDialog");
            if (HasWebViewPane)
            {
                RestoreWebViewFolderSettings();
                RefreshCurrentFolderForAllExplorers();
            }
            DoCloseAllFormsInDockLayoutsWhenDisableAddinInCOMAddinsDialog();
        }

        /// <summary>
        /// Close all forms in dock layouts in all explorers before disabling addin in COMAddinDialog.
        /// </summary>
        private void DoCloseAllFormsInDockLayoutsWhenDisableAddinInCOMAddinsDialog()
        {
            using (LogIndent apiLog = new LogIndent("CloseAllFormsInDockLayouts", true))
            {
                int i;
                OBDELIXOlFormsCollectionItem item;
                int j;
                OBDELIXOlForm form;
                AppWindowProperty explorerAppWindowProperty;
                IntPtr explorerWindowHandle;

                for (i = 0; i <= Items.Count - 1; i++)
                {
                    item = Items[i];
                    if (item.IsDockLayout)
                    {
                        for (j = 0; j <= item.FormInstanceCount - 1; j++)
                        {
                            form = item.FormInstances(j);
                            if (form.IsExplorerForm && form.Visible)
                            {
                                // The explorer window handle is read from the form's stored
                                // property before the form is hidden. It is then used to hide all
                                // add-ins' forms in that window.
                                explorerAppWindowProperty = form.fAppWindowProperty;
                                explorerWindowHandle = explorerAppWindowProperty.WindowHandle;
                                form.HideByManager();

                                HideAllFormsInAllAddins(explorerWindowHandle);

                                // The broadcast asking add-ins to show the matching dock position
                                // is sent once for each visible dock form. Two visible forms
                                // therefore cause two broadcasts.
                                DoInformAddinsToShowDockLayouts(ConvertOBDELIXOlExplorerLayoutToObdelixDockPosition(item.ExplorerLayout));
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sends msgInformToShowDockLayout, starting from the desktop window, to windows whose
        /// caption is the shared receiver caption, with the dock position as wParam. This manager's
        /// own receiver handle is passed as an argument of the call.
        /// </summary>
        internal void DoInformAddinsToShowDockLayouts(ObdelixDockPosition DockPosition)
        {
            Log.AddMessage("DoInformAddinsToShowDockLayouts");
            Utils.SendMessageFindWindows(WindowsAPI.GetDesktopWindow(),
                ReceiverWindowHandle,
                Globals.OBDELIXOlReceiverWindowCaption,
                string.Empty, (int)WatchEngineMessages.msgInformToShowDockLayout, (IntPtr)((int)DockPosition), IntPtr.Zero, false);
        }

        /// <summary>
        ///  On addin disable dialog box, Outlook closes all CTP, 
        ///  After closing dialog box we need to show CTP forms.
        /// </summary>
        internal void DoProcessInformAddinsToShowDockLayouts(ObdelixDockPosition DockPosition)
        {
            using (LogIndent apiLog = new LogIndent("DoProcessInformAddinsToShowDockLayouts", true))
            {
                OBDELIXOlExplorerLayout explorerLayout;
                int i;
                OBDELIXOlFormsCollectionItem item;
                int j;
                OBDELIXOlForm form;

                // Converts the received dock position back into an explorer layout. Invisible
                // explorer forms of items with that layout are then shown with Show, not
                // ObdelixOlShow.
                explorerLayout = ConvertObdelixDockPositionToOBDELIXOlExplorerLayout(DockPosition);
                for (i = 0; i <= Items.Count - 1; i++)
                {
                    item = Items[i];
                    if (item.ExplorerLayout == explorerLayout)
                    {
                        for (j = 0; j <= item.FormInstanceCount - 1; j++)
                        {
                            form = item.FormInstances(j);
                            if (form.IsExplorerForm && !form.Visible)
                            {
                                form.Show();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// isShutdown is true for the whole teardown and is reset in finally, together with the
        /// add-in-dialog flag. base.Dispose then runs even when a step throws, and that exception
        /// still reaches the caller because there is no catch.
        /// </summary>
        internal void DoShutdown()
        {
            using (LogEvent logEvent = new LogEvent("DoShutdown"))
            {
                FenveRaManager.State.isShutdown = true;
                
                try
                {
                    bool hasOpenExplorers;
                    // Open explorers at shutdown mark the disable-while-Outlook-runs case. Dock
                    // forms are closed and web-view settings restored before the general teardown.
                    hasOpenExplorers = OutlookUtils.ExplorersCount(this.OutlookApplication) > 0;

                    if (hasOpenExplorers)
                    {
                        FenveRaManager.State.DisableInCOMAddinsDialogWhenOutlookIsOpened = true;
                        DoPreparationDisableAddinInCOMAddinsDialog();
                    }

                    // The watch engine is stopped before forms are deleted and events
                    // disconnected. The items collection is disposed and cleared, and the calling
                    // assembly is released last.
                    StopWatchEngine();
                    DeleteAllForms();
                    ReleaseDefaultFolders();
                    RestoreWebViewFolderSettings();
                    DisconnectOutlookEvents();
                    DisconnectAddinModuleEvents();

                    if (items != null)
                    {
                        items.Dispose();
                        items = null;
                    }

                    ReleaseCallingAssembly();
                }
                finally
                {
                    FenveRaManager.State.DisableInCOMAddinsDialogWhenOutlookIsOpened = false;
                    FenveRaManager.State.isShutdown = false;
                    base.Dispose();
                }
            }

        }        
        internal void DoAddinBeginShutdown(object sender, System.EventArgs e)
        {
            using (new LogEvent("DoAddinBeginShutdown"))
            {
                // DoShutdown runs from here only when State.WasShutdownInApplicationQuit is false.
                if (!FenveRaManager.State.WasShutdownInApplicationQuit)
                {
                    DoShutdown();
                }
            }
        }

        /// <summary>
        /// Does nothing until the add-in has been initialised. The factory is set up before dock
        /// layouts are processed, because DoExplorerFormShow skips dock layouts while ctpFactory is
        /// null.
        /// </summary>
        internal void DoCTPFactoryAvailable()
        {
            if (FenveRaManager.State.WasAddinInitialize)
            {
                using (new LogEvent("DoCTPFactoryAvailable"))
                {
                    TryInitCtpFactory();
                    ProcessDockLayoutForAllExplorers();
                }
            }
        }

        internal string HTMLFullFileName
        {
            get
            {
                // Store for better performance
                if (_HTMLFullFileName == string.Empty)
                {
                    // The value is computed on first read and kept in _HTMLFullFileName. It is
                    // computed again on a later read only while the stored value is still empty.
                    _HTMLFullFileName = Globals.HTMLFullFileName(null);
                }
                return _HTMLFullFileName;
            }
        }

        internal string HostVersion
        {
            get
            {
                return hostVersion;
            }
        }

        internal OBDELIXOutlookVersion OutlookVersion
        {
            get
            {
                return outlookVersion;
            }
        }

        internal void ReleaseOwner()
        {
            owner = null;
        }

        internal IntPtr WordThreadID
        {
            get
            {
                return wordThreadID;
            }
        }

        internal void SetWordThreadID(IntPtr ThreadID)
        {
            this.wordThreadID = ThreadID;
        }

        /// <summary>
        /// A zero handle or a missing explorersEvents gives false. Otherwise the registered
        /// explorers are scanned for a matching window handle.
        /// </summary>
        internal bool IsRegisterExplorer(System.IntPtr ExplorerWindowHandle)
        {
            if (ExplorerWindowHandle == IntPtr.Zero)
            {
                return false;
            }

            if (explorersEvents == null)
            {
                return false;
            }

            for (int i = 0; i <= explorersEvents.ExplorerList.Count - 1; i++)
            {
                if ((explorersEvents.ExplorerList[i] as OlExplorerEvents_BaseLogic).ExplorerWindowHandle == ExplorerWindowHandle)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// A null object or a missing explorersEvents gives false. Otherwise explorersEvents
        /// decides, by object, whether the explorer is in its list.
        /// </summary>
        internal bool IsRegisterExplorer(object ExplorerObj)
        {
            if (ExplorerObj == null)
            {
                return false;
            }
            if (explorersEvents == null)
            {
                return false;
            }

            return explorersEvents.ExistsInListAtObj(ExplorerObj);
        }

        /// <summary>
        /// For versions above 2010 this returns true without calling the API, because ||
        /// short-circuits. For example, 2013 skips the lock, while 2010 or earlier returns
        /// APILockWindowUpdate's result.
        /// </summary>
        private bool ObdelixLockWindowUpdate(IntPtr HwndLock)
        {
            return this.OutlookVersion > OBDELIXOutlookVersion.v2010 || WindowsAPI.APILockWindowUpdate(HwndLock);
        }
    #endregion Declare
    }
}
