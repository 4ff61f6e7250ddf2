/*
 * Turns notifications about hosted windows into actions on the registered Outlook explorers and
 * inspectors. The OnCommonReceiver handlers sort each notification by ItemType: explorer panes
 * (outlook bar, folder list, navigation pane, to-do bar, reading pane) go one way, and form, Word
 * and inspector windows go the other. Most handlers look up a registered explorer or inspector by
 * window handle, wrap it in an arguments object for the call, hand it to a Do method and dispose
 * it in a finally block. Two transaction kinds, hook and inspector-tab refresh, are started and
 * ended by sending msgStartTransaction and msgEndTransaction to windows with the receiver caption;
 * the matching OnStart and OnEnd methods record the state when those messages arrive. Flags on
 * FenveRaManager.State block re-entry and skip explorer work while an explorer close is running,
 * and errors are passed to ExceptionManager.ProcessError rather than thrown.
 */
namespace FenveRa
{
    using System;
    using System.ComponentModel;
    using System.Windows.Forms;
    using System.Runtime.InteropServices;
    using System.Reflection;
    using FenveRa.Extensions;

    public sealed partial class FenveRaManager : Component
    {
        #region Transaction Warning

        private void OnCommonReceiverWindowShow(IntPtr HostHandle, int ItemType)
        {
            // The handle is logged in hexadecimal so that it matches window handles seen in other
            // log lines.
            Log.AddMessage("Event OnCommonReceiverWindowShow: " + String.Format("{0:X}", (long)HostHandle));
            Log.AddIndent();
            // A window that is no longer visible is not sent on. The indent is removed before the
            // early return so that the AddIndent above stays balanced.
            if (!WindowsAPI.IsWindowVisible(HostHandle))
            {
                Log.AddWarning("OnCommonReceiverWindowShow: HostHandle is unvisible.");
                Log.RemoveIndent();
                return;
            }
            try
            {
                // The two case groups split the item types into explorer panes and
                // inspector-hosted windows. An ItemType that is in neither group is only logged as
                // a warning, and nothing is shown.
                switch (ItemType)
                {
                    case (int)ObdelixItemType.obdelixOutlookBar:
                    case (int)ObdelixItemType.obdelixFolderList:
                    case (int)ObdelixItemType.obdelixNavigationPane:
                    case (int)ObdelixItemType.obdelixTodoBar:
                    case (int)ObdelixItemType.obdelixReadingPane:
                        OnCommonExplorerWindowShow(HostHandle, ItemType);
                        break;
                    case (int)ObdelixItemType.obdelixForm:
                    case (int)ObdelixItemType.obdelixGeneralViewItemWindow:
                    case (int)ObdelixItemType.obdelixViewItemBarWindow:
                    case (int)ObdelixItemType.obdelixViewItemContainerWindow:
                    case (int)ObdelixItemType.obdelixViewItemPictureWindow:
                    case (int)ObdelixItemType.obdelixContactCardWindow:
                    case (int)ObdelixItemType.obdelixTaskMessageWindow:
                    case (int)ObdelixItemType.obdelixWordEditorWindow:
                    case (int)ObdelixItemType.obdelixWordEnvelopeWindow:
                    case (int)ObdelixItemType.obdelixWordPreviewWindow:
                    case (int)ObdelixItemType.obdelixWordAttachmentWindow:
                    case (int)ObdelixItemType.obdelixInspectorWindow:
                        OnCommonInspectorWindowShow(HostHandle, ItemType);
                        break;
                    default:
                        Log.AddWarning("OnCommonReceiverWindowShow: ItemType not found: " + ItemType.ToString());
                        break;
                }
            }
            catch (Exception err)
            {
                // Errors from either branch are reported here and not rethrown, so the indent
                // below is still removed after a failure.
                ExceptionManager.ProcessError(err, this, this.GetType().Name + "." + MethodBase.GetCurrentMethod().Name);
            }
            Log.RemoveIndent();
        }

        #endregion

        #region Outlook Partial Events

        /// <summary>
        /// Runs only when the host handle belongs to a registered inspector. It builds
        /// InspectorActivate arguments for that inspector and passes them to
        /// DoWordInspectorPreviewOn.
        /// </summary>
        private void OnWordInspectorPreviewOn(IntPtr HostHandle, int ItemType)
        {
            Log.AddMessage("Event OnWordInspectorPreviewOn");
            Log.AddIndent();
            try
            {
                object inspectorObj = null;
                // The inspector is found by the host window handle. It stays null when nothing is
                // registered for that handle, and then the method only logs.
                GetRegisterOutlookInspector(HostHandle, ref inspectorObj);
                if (inspectorObj != null)
                {
                    OBDELIXOlInspectorArguments InspectorArgs = new OBDELIXOlInspectorArguments(this, inspectorObj, null, HostHandle, OBDELIXOlCodeContext.InspectorActivate);
                    try
                    {
                        DoWordInspectorPreviewOn(InspectorArgs);
                    }
                    finally
                    {
                        // The arguments are disposed even when the preview call throws. Clearing
                        // inspectorObj only drops the local reference and does not release the COM
                        // object.
                        if (InspectorArgs != null) InspectorArgs.Dispose();
                        if (inspectorObj != null) inspectorObj = null;
                    }
                }
            }
            catch (Exception err)
            {
                ExceptionManager.ProcessError(err, this, this.GetType().Name + "." + MethodBase.GetCurrentMethod().Name);
            }
            Log.RemoveIndent();
        }

        /// <summary>
        /// Mirror of OnWordInspectorPreviewOn for the preview-off notification. It uses the same
        /// lookup, the same InspectorActivate context and the same dispose-in-finally pattern, and
        /// calls DoWordInspectorPreviewOff.
        /// </summary>
        private void OnWordInspectorPreviewOff(IntPtr HostHandle, int ItemType)
        {
            Log.AddMessage("Event OnWordInspectorPreviewOff");
            Log.AddIndent();
            try
            {
                object inspectorObj = null;
                GetRegisterOutlookInspector(HostHandle, ref inspectorObj);
                if (inspectorObj != null)
                {
                    OBDELIXOlInspectorArguments InspectorArgs = new OBDELIXOlInspectorArguments(this, inspectorObj, null, HostHandle, OBDELIXOlCodeContext.InspectorActivate);
                    try
                    {
                        DoWordInspectorPreviewOff(InspectorArgs);
                    }
                    finally
                    {
                        if (InspectorArgs != null) InspectorArgs.Dispose();
                        if (inspectorObj != null) inspectorObj = null;
                    }
                }
            }
            catch (Exception err)
            {
                ExceptionManager.ProcessError(err, this, this.GetType().Name + "." + MethodBase.GetCurrentMethod().Name);
            }
            Log.RemoveIndent();
        }

        /// <summary>
        /// EmulateWindowHandle is not used. Only HostHandle decides which registered inspector is
        /// processed.
        /// </summary>
        private void OnRemoveControlledResizeWindow(IntPtr HostHandle, IntPtr EmulateWindowHandle)
        {
            Log.AddMessage("Event OnRemoveControlledResizeWindow");
            Log.AddIndent();
            try
            {
                object inspectorObj = null;
                GetRegisterOutlookInspector(HostHandle, ref inspectorObj);
                if (inspectorObj != null)
                {
                    // The arguments carry the host handle as the inspector window handle, and
                    // DoRemoveControlledResizeWindow uses that handle to match items and to look
                    // up inspector events.
                    OBDELIXOlInspectorArguments InspectorArgs = new OBDELIXOlInspectorArguments(this, inspectorObj, null, HostHandle, OBDELIXOlCodeContext.InspectorActivate);
                    try
                    {
                        DoRemoveControlledResizeWindow(InspectorArgs);
                    }
                    finally
                    {
                        if (InspectorArgs != null) InspectorArgs.Dispose();
                        if (inspectorObj != null) inspectorObj = null;
                    }
                }
            }
            catch (Exception err)
            {
                ExceptionManager.ProcessError(err, this, this.GetType().Name + "." + MethodBase.GetCurrentMethod().Name);
            }
            Log.RemoveIndent();
        }

        /// <summary>
        /// Each item in Items checks whether the arguments match its own inspector context, and
        /// only matching items hide their inspector forms. Several items can match the same
        /// inspector.
        /// </summary>
        private void DoRemoveControlledResizeWindow(OBDELIXOlInspectorArguments InspectorArgs)
        {
            Log.AddMessage("DoRemoveControlledResizeWindow");
            int i;
            // Counts from 0 up to Count - 1, so an empty Items list does nothing.
            for (i = 0; (i <= Items.Count - 1); i++)
            {
                if (Items[i].CorrespondInspectorContext(InspectorArgs))
                    Items[i].HideInspectorForms(InspectorArgs);
            }
            OlInspectorEvents_BaseLogic inspectorEvents = null;
            // This lookup only decides whether a warning is logged. The forms above have already
            // been hidden whatever it finds.
            GetRegisterInspectorEvents(InspectorArgs.InspectorWindowHandle, ref inspectorEvents);
            if (inspectorEvents != null)
                return;
            Log.AddWarning("DoRemoveControlledResizeWindow: InspectorEvents == null");
        }

        /// <summary>
        /// Handles hide notifications for inspector-hosted window types only. Explorer pane types
        /// fall into the default branch and are logged as not found.
        /// </summary>
        private void OnCommonReceiverInspectorWindowHide(IntPtr HostHandle, int ItemType)
        {
            Log.AddMessage("Event OnCommonReceiverInspectorWindowHide");
            Log.AddIndent();
            try
            {
                switch (ItemType)
                {
                    case (int)ObdelixItemType.obdelixForm:
                    case (int)ObdelixItemType.obdelixGeneralViewItemWindow:
                    case (int)ObdelixItemType.obdelixViewItemBarWindow:
                    case (int)ObdelixItemType.obdelixViewItemContainerWindow:
                    case (int)ObdelixItemType.obdelixViewItemPictureWindow:
                    case (int)ObdelixItemType.obdelixContactCardWindow:
                    case (int)ObdelixItemType.obdelixTaskMessageWindow:
                    case (int)ObdelixItemType.obdelixWordEditorWindow:
                    case (int)ObdelixItemType.obdelixWordEnvelopeWindow:
                    case (int)ObdelixItemType.obdelixWordPreviewWindow:
                    case (int)ObdelixItemType.obdelixWordAttachmentWindow:
                    case (int)ObdelixItemType.obdelixInspectorWindow:
                        OnCommonInspectorWindowHide(HostHandle, ItemType);
                        break;
                    default:
                        Log.AddWarning("OnCommonReceiverInspectorWindowHide: ItemType not found: " + ItemType.ToString());
                        break;
                }
            }
            catch (Exception err)
            {
                ExceptionManager.ProcessError(err, this, this.GetType().Name + "." + MethodBase.GetCurrentMethod().Name);
            }
            Log.RemoveIndent();
        }

        private void OnCommonReceiverWindowHide(IntPtr HostHandle, int ItemType)
        {
            // LogIndent brackets the whole handler, so the indent is undone on every exit path,
            // including the exception path.
            using (new LogIndent(String.Format("Event OnCommonReceiverWindowHide: {0:X}, {1}", (int)HostHandle, ItemType)))
            {
                try
                {
                    // Same split as OnCommonReceiverWindowShow: explorer panes go to
                    // OnCommonExplorerWindowHide and inspector windows go to
                    // OnCommonInspectorWindowHide.
                    switch (ItemType)
                    {
                        case (int)ObdelixItemType.obdelixOutlookBar:
                        case (int)ObdelixItemType.obdelixFolderList:
                        case (int)ObdelixItemType.obdelixNavigationPane:
                        case (int)ObdelixItemType.obdelixTodoBar:
                        case (int)ObdelixItemType.obdelixReadingPane:
                            OnCommonExplorerWindowHide(HostHandle, ItemType);
                            break;
                        case (int)ObdelixItemType.obdelixForm:
                        case (int)ObdelixItemType.obdelixGeneralViewItemWindow:
                        case (int)ObdelixItemType.obdelixViewItemBarWindow:
                        case (int)ObdelixItemType.obdelixViewItemContainerWindow:
                        case (int)ObdelixItemType.obdelixViewItemPictureWindow:
                        case (int)ObdelixItemType.obdelixContactCardWindow:
                        case (int)ObdelixItemType.obdelixTaskMessageWindow:
                        case (int)ObdelixItemType.obdelixWordEditorWindow:
                        case (int)ObdelixItemType.obdelixWordEnvelopeWindow:
                        case (int)ObdelixItemType.obdelixWordPreviewWindow:
                        case (int)ObdelixItemType.obdelixWordAttachmentWindow:
                        case (int)ObdelixItemType.obdelixInspectorWindow:
                            OnCommonInspectorWindowHide(HostHandle, ItemType);
                            break;
                        default:
                            Log.AddWarning("OnCommonReceiverWindowShow: ItemType not found: " + ItemType.ToString());
                            break;
                    }
                }
                catch (Exception err)
                {
                    ExceptionManager.ProcessError(err, this, this.GetType().Name + "." + MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        /// <summary>
        /// Moves an inspector's registration from its old window handle to a new one and tells
        /// every item about the change.
        /// </summary>
        private void ChangeInspectorWindowHandle(OlInspectorEvents_BaseLogic inspectorEvents, IntPtr CurrentInspectorWindowHandle)
        {
            // The old handle must be read before UpdateInspectorWindowHandle runs, because
            // inspectorEvents.InspectorWindowHandle reports the new handle afterwards and the
            // items need both values.
            IntPtr OldInspectorWindowHandle = inspectorEvents.InspectorWindowHandle;
            inspectorEvents.UpdateInspectorWindowHandle(CurrentInspectorWindowHandle);
            int j;
            for (j = 0; (j <= Items.Count - 1); j++)
            {
                // Each item gets the old and new handle pair, so state kept by handle can follow
                // the inspector to its new window.
                Items[j].ChangeInspectorWindowHandle(OldInspectorWindowHandle, CurrentInspectorWindowHandle);
            }
        }

        /// <summary>
        /// Runs when a Word editor hides. It looks for a registered inspector whose window handle
        /// has changed, moves it to the new window and shows its forms again there.
        /// </summary>
        private void OnAsyncWordEditorHide(IntPtr HostHandle, int ItemType)
        {
            Log.AddMessage("Event OnAsyncWordEditorHide");
            Log.AddIndent();
            try
            {
                // State.isAsyncWordEditorHideRunning keeps this method from running again while it
                // is already running, for example when showing forms below causes another hide
                // notification.
                if (FenveRaManager.State.isAsyncWordEditorHideRunning)
                    return;
                FenveRaManager.State.isAsyncWordEditorHideRunning = true;
                // The flag is reset in the finally block below, so an exception during the search
                // or the re-show still leaves later calls free to run.
                try
                {
                    int i;
                    // Searches the registered inspectors for the one whose current window handle
                    // equals HostHandle. At most one match is processed, because both exits from
                    // the match break the loop.
                    for (i = 0; (i <= this.inspectorsEvents.InspectorList.Count - 1); i++)
                    {
                        OlInspectorEvents_BaseLogic inspectorEvents = (OlInspectorEvents_BaseLogic)this.inspectorsEvents.InspectorList[i];
                        if (HostHandle == inspectorEvents.InspectorWindowHandle)
                        {
                            IntPtr InspectorWindowHandle = IntPtr.Zero;
                            try
                            {
                                // First tries to get the new window handle with the last argument
                                // true. If that returns zero it tries again with false. Any
                                // exception is logged and treated as zero.
                                InspectorWindowHandle = OutlookUtils.GetNewInspectorWindowHandle(inspectorEvents.inspectorObj, OutlookVersion, true);
                                if (InspectorWindowHandle == IntPtr.Zero)
                                {
                                    InspectorWindowHandle = OutlookUtils.GetNewInspectorWindowHandle(inspectorEvents.inspectorObj, OutlookVersion, false);
                                }
                            }
                            catch (System.Exception eError)
                            {
                                Log.AddWarning("GetNewInspectorWindowHandle: " + eError.Message);
                                InspectorWindowHandle = IntPtr.Zero;
                            }
                            // Stops when no handle was found or when the handle has not changed,
                            // because then there is nothing to move.
                            if ((InspectorWindowHandle == IntPtr.Zero) || (InspectorWindowHandle == inspectorEvents.InspectorWindowHandle))
                                break;
                            // The registration is moved first, so the arguments built next read
                            // the new handle from inspectorEvents.InspectorWindowHandle.
                            ChangeInspectorWindowHandle(inspectorEvents, InspectorWindowHandle);
                            using (OBDELIXOlInspectorArguments InspectorArgs = new OBDELIXOlInspectorArguments(this, inspectorEvents.inspectorObj, null, inspectorEvents.InspectorWindowHandle, OBDELIXOlCodeContext.ChangingInspectorWindowHandle))
                            {
                                Log.AddMessage("OnAsyncWordEditorHide.DoInspectorWindowShow");
                                // Marks these arguments as a Word editor inspector, so
                                // DoInspectorWindowShow treats the re-show as a mail or post form
                                // in the Word editor.
                                InspectorArgs.MailPostInspectorType = OBDELIXOlMailPostInspectorType.WordEditor;
                                DoInspectorWindowShow(InspectorArgs, OBDELIXOlCauseInspectorFormShowing.ChangingWordInspectorHandle);
                                if (_watchEngine != null)
                                {
                                    // When a watch engine exists, a watch object for the new
                                    // inspector window is added. It gets the same handle for both
                                    // of its first two arguments, the ItemType, and the receiver
                                    // window handle.
                                    ControlHideWindowWatchObject watchObject = new ControlHideWindowWatchObject(InspectorArgs.InspectorWindowHandle, InspectorArgs.InspectorWindowHandle, ItemType, _receiverWindow.Handle);
                                    _watchEngine.Add(watchObject);
                                }
                                break;
                            }
                        }
                    }
                }
                finally
                {
                    FenveRaManager.State.isAsyncWordEditorHideRunning = false;
                }
            }
            catch (Exception err)
            {
                ExceptionManager.ProcessError(err, this, this.GetType().Name + "." + MethodBase.GetCurrentMethod().Name);
            }
            Log.RemoveIndent();
        }

        /// <summary>
        /// Receiving side of msgStartTransaction for hook transactions. It records the transaction
        /// kind and the window handle it concerns.
        /// </summary>
        internal void OnStartHookTransaction(IntPtr WindowHandle)
        {
            hookTransaction = Transaction.HookTransaction;
            hookTransactionWindowHandle = WindowHandle;
        }

        /// <summary>
        /// Receiving side of msgEndTransaction. A handle that differs from the one recorded at
        /// start is only logged, and the recorded handle is cleared in every case.
        /// </summary>
        internal void OnEndHookTransaction(IntPtr WindowHandle)
        {
            if (hookTransactionWindowHandle != WindowHandle)
                Log.AddWarning("FRefreshInspectorTabTransactionWindowHandle <> WindowHandle");
            hookTransactionWindowHandle = IntPtr.Zero;
        }

        /// <summary>
        /// Starts a hook transaction for WindowHandle. A zero handle is skipped and nothing is
        /// sent.
        /// </summary>
        internal void StartHookTransaction(IntPtr WindowHandle)
        {
            Log.AddMessage("StartHookTransaction");
            if (WindowHandle != IntPtr.Zero)
            {
                // The handle is recorded here before the message is sent, so the local state is
                // already set before any reply arrives.
                hookTransactionWindowHandle = WindowHandle;
                // Searches from the desktop window for windows captioned with the receiver caption
                // and sends each one msgStartTransaction. The transaction kind, HookTransaction,
                // goes in the first message parameter and the window handle in the second.
                Utils.SendMessageFindWindows(WindowsAPI.GetDesktopWindow(), this.ReceiverWindowHandle, Globals.OBDELIXOlReceiverWindowCaption, String.Empty, (int)SubclassMessages.msgStartTransaction, (IntPtr)((long)Transaction.HookTransaction), WindowHandle, false);
            }
            else
            {
                Log.AddMessage("SKIP StartHookTransaction");
            }
        }

        /// <summary>
        /// Ends a hook transaction: sends msgEndTransaction with the same parameter layout as
        /// StartHookTransaction and then clears the recorded handle. A zero handle is skipped.
        /// </summary>
        internal void EndHookTransaction(IntPtr WindowHandle)
        {
            Log.AddMessage("EndHookTransaction");
            if (WindowHandle != IntPtr.Zero)
            {
                Utils.SendMessageFindWindows(WindowsAPI.GetDesktopWindow(), this.ReceiverWindowHandle, Globals.OBDELIXOlReceiverWindowCaption, String.Empty, (int)SubclassMessages.msgEndTransaction, (IntPtr)((long)Transaction.HookTransaction), WindowHandle, false);
                hookTransactionWindowHandle = IntPtr.Zero;
            }
            else
            {
                Log.AddMessage("SKIP EndHookTransaction");
            }
        }

        #endregion

        #region Sink Common Helpers (restore, unminimize)

        /// <summary>
        /// Only the navigation pane and the to-do bar take minimize notifications. Every other
        /// ItemType is logged as not found.
        /// </summary>
        private void OnCommonReceiverWindowMinimize(IntPtr HostHandle, int ItemType)
        {
            Log.AddMessage("Event OnCommonReceiverWindowMinimize");
            Log.AddIndent();
            try
            {
                switch (ItemType)
                {
                    case (int)ObdelixItemType.obdelixNavigationPane:
                    case (int)ObdelixItemType.obdelixTodoBar:
                        OnCommonExplorerWindowMinimize(HostHandle, ItemType);
                        break;
                    default:
                        Log.AddWarning("OnCommonReceiverWindowShow: ItemType not found: " + ItemType.ToString());
                        break;
                }
            }
            catch (System.Exception err)
            {
                ExceptionManager.ProcessError(err, this, this.GetType().Name + "." + MethodBase.GetCurrentMethod().Name);
            }
            Log.RemoveIndent();
        }

        #endregion

        #region Sink Explorer

        /// <summary>
        /// Runs when a pane of a registered explorer is shown. The ItemType selects the
        /// pane-specific Do method, and the arguments are created with the NewExplorer context.
        /// </summary>
        internal void OnCommonExplorerWindowShow(IntPtr HostHandle, int ItemType)
        {
            Log.AddMessage("Event OnCommonExplorerWindowShow");
            Log.AddIndent();
            try
            {
                object explorerObj = null;
                // The explorer is found by the host window handle. An unregistered handle leaves
                // explorerObj null, and then nothing is done.
                GetRegisterExplorer(HostHandle, ref explorerObj);
                if (explorerObj != null)
                {
                    OBDELIXOlExplorerArguments ExplorerArgs = new OBDELIXOlExplorerArguments(this, explorerObj, OBDELIXOlCodeContext.NewExplorer);
                    try
                    {
                        // An ItemType outside the five pane values matches no case. The arguments
                        // are still created and disposed, but no Do method runs.
                        switch (ItemType)
                        {
                            case (int)ObdelixItemType.obdelixOutlookBar:
                                DoOutlookBarShow(ExplorerArgs);
                                break;
                            case (int)ObdelixItemType.obdelixFolderList:
                                DoFolderListShow(ExplorerArgs);
                                break;
                            case (int)ObdelixItemType.obdelixNavigationPane:
                                DoNavigationPaneShow(ExplorerArgs);
                                break;
                            case (int)ObdelixItemType.obdelixTodoBar:
                                DoTodoBarShow(ExplorerArgs);
                                break;
                            case (int)ObdelixItemType.obdelixReadingPane:
                                DoReadingPaneShow(ExplorerArgs);
                                break;
                        }
                    }
                    finally
                    {
                        // The arguments are disposed even when the pane method throws. Setting
                        // explorerObj to null only clears the local reference.
                        if (ExplorerArgs != null) ExplorerArgs.Dispose();
                        explorerObj = null;
                    }
                }
            }
            catch (Exception err)
            {
                ExceptionManager.ProcessError(err, this, this.GetType().Name + "." + MethodBase.GetCurrentMethod().Name);
            }
            Log.RemoveIndent();
        }

        #endregion

        #region Outlook Partial Events

        /// <summary>
        /// Walks Outlook's open inspectors looking for one that is not a Word mail inspector and is
        /// not yet registered, and registers the first one it finds as an outside inspector. It
        /// returns false only when that inspector has no current item; otherwise it returns true,
        /// including when no such inspector exists.
        /// </summary>
        internal bool DoFindOutSideInspectorMessage()
        {
            Log.AddMessage("DoFindOutSideInspectorMessage");
            // The known inspector count is refreshed before the scan starts.
            SetLatestKnownActualInspectorsCount();
            int InspectorCount = OutlookUtils.GetInspectorsCount(inspectorsEvents.inspectorsObj);
            int i;
            // The inspectors collection is indexed from 1 to InspectorCount, not from 0.
            for (i = 1; i <= InspectorCount; i++)
            {
                object inspectorObj = OutlookUtils.GetInspectorItem(inspectorsEvents.inspectorsObj, i);
                bool bFinish = false;
                try
                {
                    bool IsMailInspector;
                    // In the 2000, 2002 and 2003 versions each inspector is checked for Word mail.
                    // In 2007, 2010 and 2013 every inspector counts as not Word mail. Any other
                    // version throws, and the exception goes back to the caller.
                    switch (OutlookVersion)
                    {
                        case OBDELIXOutlookVersion.v2000:
                        case OBDELIXOutlookVersion.v2002:
                        case OBDELIXOutlookVersion.v2003:
                            IsMailInspector = OutlookUtils.IsWordMailInspector(inspectorObj);
                            break;
                        case OBDELIXOutlookVersion.v2007:
                        case OBDELIXOutlookVersion.v2010:
                        case OBDELIXOutlookVersion.v2013:
                            IsMailInspector = false;
                            break;
                        default:
                            throw new Exception("DoFindOutSideInspectorMessage: Unknown Outlook Version: " + OutlookVersion.ToString());
                    }
                    if (!IsMailInspector)
                    {
                        // Non-Word inspectors are identified by their window handle.
                        // CheckRegisterOutlookInspector tells whether that handle is already
                        // registered.
                        IntPtr InspectorWindowHandle = OutlookUtils.GetNotWordInspectorWindowHandle(inspectorObj);
                        if (!CheckRegisterOutlookInspector(InspectorWindowHandle))
                        {
                            object ItemObj = OutlookUtils.GetInspectorCurrentItem(inspectorObj);
                            // An unregistered inspector without a current item ends the scan with
                            // false. bFinish is still false, so the finally below releases
                            // inspectorObj.
                            if (ItemObj == null)
                                return false;
                            try
                            {
                                bool OutsideNotWordInspector = true;
                                // Registers the inspector through the inspectors events object,
                                // with the outside flag set. Only the first unregistered inspector
                                // is handled in each call, because the method returns straight
                                // after.
                                this.inspectorsEvents.DoNewInspector(inspectorsEvents, inspectorObj, OutsideNotWordInspector);
                                // bFinish tells the finally below to keep inspectorObj: the
                                // reference was handed to DoNewInspector and must stay live.
                                bFinish = true;
                                return true;
                            }
                            finally
                            {
                                // The current item was fetched only to check that it exists, so it
                                // is released whether or not the registration succeeds.
                                if (ItemObj != null) Marshal.ReleaseComObject(ItemObj);
                            }
                        }
                    }
                }
                finally
                {
                    // Releases each inspector reference the scan took but did not hand over.
                    // Example with three inspectors, where #1 is registered and #2 is not: #1 is
                    // released, #2 is kept with bFinish true, and #3 is never fetched.
                    if (inspectorObj != null)
                    {
                        if (!bFinish) Marshal.ReleaseComObject(inspectorObj);
                        inspectorObj = null;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Hide counterpart of OnCommonExplorerWindowShow. It uses the ExplorerClose context and
        /// does nothing while an explorer close is running.
        /// </summary>
        internal void OnCommonExplorerWindowHide(IntPtr HostHandle, int ItemType)
        {
            using (new LogIndent(String.Format("Event OnCommonExplorerWindowHide {0:X}, {1}", (long)HostHandle, ItemType)))
            {
                try
                {
                    // While State.isExplorerCloseRunning is set, pane hide notifications are
                    // dropped, so pane hide handling does not run during an explorer close.
                    if (FenveRaManager.State.isExplorerCloseRunning)
                    {
                        Log.AddMessage("State.isExplorerCloseRunning");
                        return;
                    }
                    object explorerObj = null;
                    GetRegisterExplorer(HostHandle, ref explorerObj);
                    if (explorerObj != null)
                    {
                        OBDELIXOlExplorerArguments ExplorerArgs = new OBDELIXOlExplorerArguments(this, explorerObj, OBDELIXOlCodeContext.ExplorerClose);
                        try
                        {
                            // Each of the five pane types has its own hide method. Any other
                            // ItemType passes through without action.
                            switch (ItemType)
                            {
                                case (int)ObdelixItemType.obdelixOutlookBar:
                                    DoOutlookBarHide(ExplorerArgs);
                                    break;
                                case (int)ObdelixItemType.obdelixFolderList:
                                    DoFolderListHide(ExplorerArgs);
                                    break;
                                case (int)ObdelixItemType.obdelixNavigationPane:
                                    DoNavigationPaneHide(ExplorerArgs);
                                    break;
                                case (int)ObdelixItemType.obdelixTodoBar:
                                    DoTodoBarHide(ExplorerArgs);
                                    break;
                                case (int)ObdelixItemType.obdelixReadingPane:
                                    DoReadingPaneHide(ExplorerArgs);
                                    break;
                            }
                        }
                        finally
                        {
                            if (ExplorerArgs != null)
                                ExplorerArgs.Dispose();
                            explorerObj = null;
                        }
                    }
                }
                catch (Exception err)
                {
                    ExceptionManager.ProcessError(err, this, this.GetType().Name + "." + MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        /// <summary>
        /// Minimize handling for the navigation pane and the to-do bar of a registered explorer.
        /// Like the hide handler, it is skipped while an explorer close is running and uses the
        /// ExplorerClose context.
        /// </summary>
        internal void OnCommonExplorerWindowMinimize(IntPtr HostHandle, int ItemType)
        {
            Log.AddMessage("Event OnCommonExplorerWindowMinimize");
            Log.AddIndent();

            try
            {
                if (FenveRaManager.State.isExplorerCloseRunning)
                    return;
                object explorerObj = null;
                GetRegisterExplorer(HostHandle, ref explorerObj);
                if (explorerObj != null)
                {
                    OBDELIXOlExplorerArguments ExplorerArgs = new OBDELIXOlExplorerArguments(this, explorerObj, OBDELIXOlCodeContext.ExplorerClose);
                    try
                    {
                        // Only the two pane types that OnCommonReceiverWindowMinimize sends here
                        // have cases. Other values do nothing.
                        switch (ItemType)
                        {
                            case (int)ObdelixItemType.obdelixNavigationPane:
                                DoNavigationPaneMinimize(ExplorerArgs);
                                break;
                            case (int)ObdelixItemType.obdelixTodoBar:
                                DoTodoBarMinimize(ExplorerArgs);
                                break;
                        }
                    }
                    finally
                    {
                        if (ExplorerArgs != null)
                            ExplorerArgs.Dispose();
                        explorerObj = null;
                    }
                }
            }
            catch (Exception err)
            {
                ExceptionManager.ProcessError(err, this, this.GetType().Name + "." + MethodBase.GetCurrentMethod().Name);
            }
            Log.RemoveIndent();
        }

        #endregion

        #region Hide Inspector Commands

        /// <summary>
        /// Closes the inspector registered under HostHandle through its events object. An
        /// unregistered handle is only logged.
        /// </summary>
        internal void DoCloseOutsideInspector(IntPtr HostHandle)
        {
            using (new LogIndent("DoCloseOutsideInspector"))
            {
                OlInspectorEvents_BaseLogic inspectorEvents = null;
                GetRegisterInspectorEvents(HostHandle, ref inspectorEvents);
                if (inspectorEvents != null)
                {
                    inspectorEvents.DoInspectorClose();
                }
                else
                {
                    Log.AddMessage("inspectorEvents == null");
                }
            }
        }

        /// <summary>
        /// Fills activeInspectorForms with the active inspector form of each item, one slot per
        /// layout, so ShowActiveInspectorForms can show them again after a refresh. The array must
        /// have at least five slots.
        /// </summary>
        private void SaveActiveInspectorForms(OBDELIXOlForm[] activeInspectorForms, OBDELIXOlInspectorArguments InspectorArgs)
        {
            int i;
            // Every slot is cleared first, so entries from an earlier use of the array cannot be
            // shown again.
            for (i = 0; (i <= activeInspectorForms.Length - 1); i++)
            {
                activeInspectorForms[i] = null;
            }
            for (i = 0; (i <= Items.Count - 1); i++)
            {
                OBDELIXOlForm Item = Items[i].GetActiveInspectorForm(InspectorArgs);
                if (Item != null)
                {
                    // Slot map: bottom is 0, the inspector region and complete replacement share
                    // 1, left is 2, right is 3, top is 4. When two items have forms in the same
                    // slot, the later item in Items overwrites the earlier one. Any other layout
                    // is not saved.
                    switch (Item.Item.InspectorLayout)
                    {
                        case OBDELIXOlInspectorLayout.BottomSubpane:
                            activeInspectorForms[0] = Item;
                            break;
                        case OBDELIXOlInspectorLayout.InspectorRegion:
                            activeInspectorForms[1] = Item;
                            break;
                        case OBDELIXOlInspectorLayout.CompleteReplacement:
                            activeInspectorForms[1] = Item;
                            break;
                        case OBDELIXOlInspectorLayout.LeftSubpane:
                            activeInspectorForms[2] = Item;
                            break;
                        case OBDELIXOlInspectorLayout.RightSubpane:
                            activeInspectorForms[3] = Item;
                            break;
                        case OBDELIXOlInspectorLayout.TopSubpane:
                            activeInspectorForms[4] = Item;
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Shows each saved form in slot order, bottom first and top last. Empty slots are skipped,
        /// and every form is shown with the RefreshInspectorTab cause.
        /// </summary>
        private void ShowActiveInspectorForms(OBDELIXOlForm[] activeInspectorForms, OBDELIXOlInspectorArguments InspectorArgs)
        {
            int i;
            for (i = 0; (i <= activeInspectorForms.Length - 1); i++)
            {
                if (activeInspectorForms[i] != null)
                {
                    DoInspectorFormShow(activeInspectorForms[i].Item, InspectorArgs, false, OBDELIXOlCauseInspectorFormShowing.RefreshInspectorTab);
                }
            }
        }

        /// <summary>
        /// Receiving side of the refresh-tab start message. It sets the shared refresh flag and
        /// records the window handle.
        /// </summary>
        internal void OnStartRefreshInspectorTabTransaction(IntPtr WindowHandle)
        {
            FenveRaManager.State.isRefreshInspectorTabTransaction = true;
            RefreshInspectorTabTransactionWindowHandle = WindowHandle;
        }

        /// <summary>
        /// Receiving side of the refresh-tab end message. It clears the flag and the recorded
        /// handle whatever handle is passed.
        /// </summary>
        internal void OnEndRefreshInspectorTabTransaction(IntPtr WindowHandle)
        {
            FenveRaManager.State.isRefreshInspectorTabTransaction = false;
            RefreshInspectorTabTransactionWindowHandle = IntPtr.Zero;
        }

        /// <summary>
        /// The refresh flag is set before the start message is sent, so it is already true while
        /// the message is being handled.
        /// </summary>
        internal void StartRefreshInspectorTabTransaction(IntPtr WindowHandle)
        {
            Log.AddMessage("StartRefreshInspectorTabTransaction");
            FenveRaManager.State.isRefreshInspectorTabTransaction = true;
            Utils.SendMessageFindWindows(WindowsAPI.GetDesktopWindow(), this.ReceiverWindowHandle, Globals.OBDELIXOlReceiverWindowCaption, String.Empty, (int)SubclassMessages.msgStartTransaction, (IntPtr)((long)Transaction.RefreshInspectorTab), WindowHandle, false);
        }

        /// <summary>
        /// The flag is cleared only after msgEndTransaction has been sent, so it stays true while
        /// the end message is handled.
        /// </summary>
        internal void EndRefreshInspectorTabTransaction(IntPtr WindowHandle)
        {
            Log.AddMessage("EndRefreshInspectorTabTransaction");
            Utils.SendMessageFindWindows(WindowsAPI.GetDesktopWindow(), this.ReceiverWindowHandle, Globals.OBDELIXOlReceiverWindowCaption, String.Empty, (int)SubclassMessages.msgEndTransaction, (IntPtr)((long)Transaction.RefreshInspectorTab), WindowHandle, false);
            FenveRaManager.State.isRefreshInspectorTabTransaction = false;
        }

        /// <summary>
        /// Rebuilds an inspector's forms when its tab window is replaced by a new one. Active forms
        /// are saved, every form on the old window is hidden, and the saved forms are shown again
        /// with the new window handle.
        /// </summary>
        internal void OnRefreshInspectorTab(IntPtr InspectorWindowHandle, IntPtr OldWindowHandle, IntPtr NewWindowHandle, ObdelixItemType ItemType)
        {
            // Nothing happens while the guard singleton is locked. No window lock or transaction
            // has been started at that point, so returning is enough.
            if (RefreshInspectorTabStateGuard.Instance.IsLock)
            {
                Log.AddWarning("Skip OnRefreshInspectorTab: RefreshInspectorTabStateGuard is Locked");
                return;
            }
            // Window painting is locked on the inspector during the rebuild. The finally block
            // unlocks it by passing a zero handle.
            WindowsAPI.LockWindowUpdate(InspectorWindowHandle);
            // The transaction starts before the try block, and the finally always ends it with the
            // same old handle, so start and end stay paired even when the rebuild throws.
            StartRefreshInspectorTabTransaction(OldWindowHandle);
            try
            {
                using (new LogEvent("OnRefreshInspectorTab"))
                {
                    try
                    {
                        object inspectorObj = null;
                        // The inspector is looked up but not checked for null. The arguments are
                        // built either way.
                        GetRegisterOutlookInspector(InspectorWindowHandle, ref inspectorObj);
                        using (OBDELIXOlInspectorArguments InspectorArgs = new OBDELIXOlInspectorArguments(this, inspectorObj, null, InspectorWindowHandle, OBDELIXOlCodeContext.RefreshInspectorTab))
                        {
                            // The arguments keep the inspector window as InspectorWindowHandle and
                            // carry the new tab window in WindowHandle.
                            InspectorArgs.WindowHandle = NewWindowHandle;
                            {
                                // Five slots, one for each layout position
                                // SaveActiveInspectorForms fills.
                                OBDELIXOlForm[] ActiveInspectorForms = new OBDELIXOlForm[5];
                                // The forms are saved first, before anything is hidden, so the
                                // list reflects what was showing on the old tab.
                                SaveActiveInspectorForms(ActiveInspectorForms, InspectorArgs);
                                // Forms on the old window are hidden in every add-in before the
                                // inspector-level hide and the re-show.
                                HideAllFormsInAllAddins(OldWindowHandle);
                                DoInspectorWindowHide(InspectorArgs);
                                ShowActiveInspectorForms(ActiveInspectorForms, InspectorArgs);
                                // The saved forms are shown first, then the general inspector show
                                // runs, both with the RefreshInspectorTab cause.
                                DoInspectorWindowShow(InspectorArgs, OBDELIXOlCauseInspectorFormShowing.RefreshInspectorTab);
                            }
                        }
                    }
                    catch (Exception err)
                    {
                        // Errors are reported inside the LogEvent scope. The outer finally still
                        // ends the transaction and unlocks painting.
                        ExceptionManager.ProcessError(err, this, this.GetType().Name + "." + MethodBase.GetCurrentMethod().Name);
                    }
                }
            }
            finally
            {
                EndRefreshInspectorTabTransaction(OldWindowHandle);
                WindowsAPI.LockWindowUpdate(IntPtr.Zero);
            }
        }

        #endregion

        #region Close Inspector Service Form

        /// <summary>
        /// Puts back a service form for a non-Word inspector after one was closed. It acts only
        /// when a visible inspector-region form exists on WindowHandle, no service form exists
        /// there yet, and the inspector window is visible.
        /// </summary>
        internal void OnCloseServiceFormForNotWordInspector(IntPtr InspectorWindowHandle, IntPtr WindowHandle)
        {
            Log.AddMessage("OnCloseServiceFormForNotWordInspector");
            OlInspectorEvents_BaseLogic inspectorEvents = null;
            GetRegisterInspectorEvents(InspectorWindowHandle, ref inspectorEvents);
            if ((inspectorEvents != null))
            {
                // Word mail inspectors are skipped. Only other inspectors get this service form.
                if (!inspectorEvents.IsWordMailInspector)
                {
                    OBDELIXOlForm Item = GetFirstVisibleInspectorRegionLayoutForm(WindowHandle);
                    if ((Item != null))
                    {
                        // ExistsServiceForm keeps a second service form from being created on the
                        // same window.
                        if (!ExistsServiceForm(WindowHandle))
                        {
                            OBDELIXOlInspectorArguments InspectorArgs = null;
                            // A hidden inspector gets no service form. That case is only logged.
                            if (WindowsAPI.IsWindowVisible(InspectorWindowHandle) == true)
                            {
                                InspectorArgs = new OBDELIXOlInspectorArguments(this, inspectorEvents.inspectorObj, null, InspectorWindowHandle, OBDELIXOlCodeContext.InspectorActivate);
                                // The service form is shown for the first visible inspector-region
                                // form, with a zero handle in the third position and WindowHandle
                                // in the fourth.
                                DoShowInspectorServiceForm(Item.Item, InspectorArgs, IntPtr.Zero, WindowHandle);
                            }
                            else
                            {
                                Log.AddMessage("Skip ServiceForm showing");
                            }
                        }
                    }
                }
            }
        }

        #endregion

        #region Close Explorer Service Form

        /// <summary>
        /// Folder-view counterpart of OnCloseServiceFormForNotWordInspector. It needs a registered
        /// explorer, a visible folder-view form on WindowHandle, no existing service form, and a
        /// visible explorer window.
        /// </summary>
        internal void OnCloseFolderViewServiceForm(IntPtr ExplorerWindowHandle, IntPtr WindowHandle)
        {
            using (new LogEvent("OnCloseFolderViewServiceForm"))
            {
                OlExplorerEvents_BaseLogic explorerEvents = null;
                GetRegisterExplorerEvents(ExplorerWindowHandle, ref explorerEvents);
                if (explorerEvents != null)
                {
                    OBDELIXOlForm Item = GetFirstVisibleFolderViewLayoutForm(WindowHandle);
                    if ((Item != null))
                    {
                        if (!ExistsServiceForm(WindowHandle))
                        {
                            OBDELIXOlExplorerArguments ExplorerArgs = null;
                            if (WindowsAPI.IsWindowVisible(ExplorerWindowHandle) == true)
                            {
                                // These arguments wrap the explorer from the registered events
                                // object with the FolderEvent context.
                                ExplorerArgs = new OBDELIXOlExplorerArguments(this, explorerEvents._Explorer, OBDELIXOlCodeContext.FolderEvent);
                                DoShowFolderViewServiceForm(Item.Item, ExplorerArgs, WindowHandle);
                            }
                            else
                            {
                                Log.AddMessage("Skip ServiceForm showing");
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reading-pane counterpart of OnCloseFolderViewServiceForm. It uses the same registration,
        /// service-form and visibility checks, and looks for the first visible reading-pane form.
        /// </summary>
        internal void OnCloseReadingPaneServiceForm(IntPtr ExplorerWindowHandle, IntPtr WindowHandle)
        {
            Log.AddMessage("DoCloseReadingPaneServiceForm");
            OlExplorerEvents_BaseLogic explorerEvents = null;
            GetRegisterExplorerEvents(ExplorerWindowHandle, ref explorerEvents);
            if ((explorerEvents != null))
            {
                OBDELIXOlForm Item = GetFirstVisibleReadingPaneLayoutForm(WindowHandle);
                if ((Item != null))
                {
                    if (!ExistsServiceForm(WindowHandle))
                    {
                        OBDELIXOlExplorerArguments ExplorerArgs = null;
                        if (WindowsAPI.IsWindowVisible(ExplorerWindowHandle) == true)
                        {
                            // The arguments use the FolderEvent context, as in the folder-view
                            // case.
                            ExplorerArgs = new OBDELIXOlExplorerArguments(this, explorerEvents._Explorer, OBDELIXOlCodeContext.FolderEvent);
                            DoShowReadingPaneServiceForm(Item.Item, ExplorerArgs, WindowHandle);
                        }
                        else
                        {
                            Log.AddMessage("Skip ServiceForm showing");
                        }
                    }
                }
            }
        }

        #endregion

        #region Receiver OnCommon

        /// <summary>
        /// Tells whether HostHandle belongs to an inspector registered as outside and not Word. An
        /// unregistered handle returns false.
        /// </summary>
        private bool OutsideInspectorHandle(IntPtr HostHandle)
        {
            using (new LogIndent("OutsideInspectorHandle"))
            {
                OlInspectorEvents_BaseLogic inspectorEvents = null;
                GetRegisterInspectorEvents(HostHandle, ref inspectorEvents);
                if (inspectorEvents != null)
                {
                    // The flag is logged before it is returned, so the log shows which answer was
                    // given.
                    Log.AddMessage(string.Format("inspectorEvents._outsideNotWordInspector = {0}", inspectorEvents._outsideNotWordInspector));
                    return inspectorEvents._outsideNotWordInspector;
                }
                else
                {
                    Log.AddMessage("inspectorEvents == null");
                    return false;
                }
            }
        }

        /// <summary>
        /// Closes an outside inspector whose window was hidden. The true argument to LogIndent is
        /// passed as it stands, and the close itself is done by DoCloseOutsideInspector.
        /// </summary>
        internal void OnHideOutsideInspectorWindow(IntPtr hostHandle)
        {
            using (new LogIndent("Event OnHideOutsideInspectorWindow", true))
            {
                DoCloseOutsideInspector(hostHandle);
            }
        }

        /// <summary>
        /// Hides the forms of the registered inspector on HostHandle, using the InspectorClose
        /// context. Unregistered handles are ignored.
        /// </summary>
        private void OnCommonInspectorWindowHide(IntPtr HostHandle, int ItemType)
        {
            Log.AddMessage("Event OnCommonInspectorWindowHide");
            Log.AddIndent();
            try
            {
                // The known inspector count is refreshed before the lookup, as at the start of
                // DoFindOutSideInspectorMessage.
                SetLatestKnownActualInspectorsCount();
                object inspectorObj = null;
                GetRegisterOutlookInspector(HostHandle, ref inspectorObj);
                if (inspectorObj != null)
                {
                    OBDELIXOlInspectorArguments InspectorArgs = new OBDELIXOlInspectorArguments(this, inspectorObj, null, HostHandle, OBDELIXOlCodeContext.InspectorClose);
                    try
                    {
                        DoInspectorWindowHide(InspectorArgs);
                    }
                    finally
                    {
                        // The arguments are disposed even when DoInspectorWindowHide throws.
                        // Clearing inspectorObj does not release the COM object.
                        if (InspectorArgs != null)
                            InspectorArgs.Dispose();
                        if (inspectorObj != null)
                            inspectorObj = null;
                    }
                }
            }
            catch (System.Exception err)
            {
                ExceptionManager.ProcessError(err, this, this.GetType().Name + "." + MethodBase.GetCurrentMethod().Name);
            }
            Log.RemoveIndent();
        }

        #endregion
    }
}
