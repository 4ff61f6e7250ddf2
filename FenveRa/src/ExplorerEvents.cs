/*
 * Relays explorer window events from COM to the forms layer through two sink classes, one for the
 * plain interface and one for the _10 interface, whose older methods return Int32. Most working
 * handlers follow the same path: open a LogEvent, hold the object from
 * Mutexes.GetOutlookEventInstance, wrap the sink's explorer in OBDELIXOlExplorerArguments, call
 * the matching FormsManager method, then dispose the arguments, the mutex object and the log in
 * that order. Activate and Close call the base DoExplorerActivate and DoExplorerClose instead of
 * building arguments. Exceptions go to ExceptionManager.ProcessError and are not rethrown.
 * Deactivate and the window and clipboard events only log.
 */
using System;
using FenveRa.Extensions;

namespace FenveRa
{
    /// <summary>
    /// Both sinks get the owning OlExplorersEvents_SinkHelper through the base class. Handlers
    /// reach the manager as owner.Owner and the explorer as _Explorer, and this class declares
    /// neither of them.
    /// </summary>
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
    public class OlExplorerEvents_SinkHelper : OlExplorerEvents_BaseLogic, IExplorerEvents
    {
        public OlExplorerEvents_SinkHelper(OlExplorersEvents_SinkHelper owner)
            : base(owner)
        {
        }

        /// <summary>
        /// The finalizer calls Dispose on the finalizer thread when the collector finalizes the
        /// object.
        /// </summary>
        ~OlExplorerEvents_SinkHelper()
        {
            Dispose();
        }

        #region "IExplorerEvents Members"

        void IExplorerEvents.Activate()
        {
            // The log object is created before the try, so a failure in its constructor reaches
            // the COM caller; once it exists, the finally disposes it after any caught exception
            // has been processed.
            FenveRa.Extensions.LogEvent ttLog = new FenveRa.Extensions.LogEvent("IExplorerEvents.Activate");
            try
            {
                // The using disposes the object from GetOutlookEventInstance when the block exits,
                // on an exception too, so it is let go before the catch below runs.
                using (Mutexes.GetOutlookEventInstance("IExplorerEvents.Activate"))
                {
                    // Activation needs no argument object; the base class does the work while the
                    // mutex object is held.
                    DoExplorerActivate();
                }
            }
            catch (Exception ex)
            {
                // The label joins the runtime type name with the current method name, so a
                // subclass reports under its own type name. The exception stops here, and the
                // event source sees a normal return.
                ExceptionManager.ProcessError(ex, this, this.GetType().Name + "." + System.Reflection.MethodBase.GetCurrentMethod().Name);
            }
            finally
            {
                if (ttLog != null)
                    ttLog.Dispose();
            }
        }

        /// <summary>
        /// The arguments are created inside the mutex block, and the inner using disposes them
        /// before the mutex object, so FormsManager can use them only during the call.
        /// </summary>
        void IExplorerEvents.FolderSwitch()
        {
            FenveRa.Extensions.LogEvent ttLog = new FenveRa.Extensions.LogEvent("IExplorerEvents.FolderSwitch");
            try
            {
                using (Mutexes.GetOutlookEventInstance("IExplorerEvents.FolderSwitch"))
                {
                    using (OBDELIXOlExplorerArguments ttExplorerArguments = new OBDELIXOlExplorerArguments(owner.Owner, _Explorer, OBDELIXOlCodeContext.FolderEvent))
                    {
                        FormsManager.DoExplorerFolderSwitch(ttExplorerArguments);
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionManager.ProcessError(ex, this, this.GetType().Name + "." + System.Reflection.MethodBase.GetCurrentMethod().Name);
            }
            finally
            {
                if (ttLog != null)
                    ttLog.Dispose();
            }
        }

        /// <summary>
        /// Both argument objects are disposed in the finally even when FormsManager throws. cancel
        /// is never written, so this handler never blocks the folder switch.
        /// </summary>
        void IExplorerEvents.BeforeFolderSwitch(object newFolder, ref bool cancel)
        {
            FenveRa.Extensions.LogEvent ttLog = new FenveRa.Extensions.LogEvent("IExplorerEvents.BeforeFolderSwitch");
            try
            {
                using (Mutexes.GetOutlookEventInstance("IExplorerEvents.BeforeFolderSwitch"))
                {
                    // explorerArgs describes the explorer as it is now. newFolderExplorerArgs is
                    // built with newFolder, the folder being switched to. Both use the FolderEvent
                    // context.
                    OBDELIXOlExplorerArguments explorerArgs = new OBDELIXOlExplorerArguments(owner.Owner, _Explorer, OBDELIXOlCodeContext.FolderEvent);
                    OBDELIXOlExplorerArguments newFolderExplorerArgs = OBDELIXOlExplorerArguments.NewWithFolder(owner.Owner, _Explorer, newFolder, OBDELIXOlCodeContext.FolderEvent);

                    try
                    {
                        // FormsManager gets both views, the explorer as it is and the explorer
                        // with newFolder, so it can compare the source and target of the switch.
                        FormsManager.DoExplorerBeforeFolderSwitch(explorerArgs, newFolderExplorerArgs);
                    }
                    finally
                    {
                        explorerArgs.Dispose();
                        explorerArgs = null;
                        newFolderExplorerArgs.Dispose();
                        newFolderExplorerArgs = null;
                    }
                    // This runs only when the forms manager call returns normally. If it throws,
                    // the catch runs and newFolder is not released here. When it does run,
                    // newFolderExplorerArgs, which was built from newFolder, has already been
                    // disposed.
                    Globals.ReleaseComObject(newFolder);
                }
            }
            catch (Exception ex)
            {
                // An exception from building either argument object, from the FormsManager call or
                // from disposing them ends here.
                ExceptionManager.ProcessError(ex, this, this.GetType().Name + "." + System.Reflection.MethodBase.GetCurrentMethod().Name);
            }
            finally
            {
                if (ttLog != null)
                    ttLog.Dispose();
            }
        }

        /// <summary>
        /// In each class this is the only handler that builds arguments with
        /// OBDELIXOlCodeContext.ViewSwich instead of FolderEvent.
        /// </summary>
        void IExplorerEvents.ViewSwitch()
        {
            FenveRa.Extensions.LogEvent ttLog = new FenveRa.Extensions.LogEvent("IExplorerEvents.ViewSwitch");
            try
            {
                using (Mutexes.GetOutlookEventInstance("IExplorerEvents.ViewSwitch"))
                {
                    using (OBDELIXOlExplorerArguments ttExplorerArguments = new OBDELIXOlExplorerArguments(owner.Owner, _Explorer, OBDELIXOlCodeContext.ViewSwich))
                    {
                        FormsManager.DoExplorerViewSwitch(ttExplorerArguments);
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionManager.ProcessError(ex, this, this.GetType().Name + "." + System.Reflection.MethodBase.GetCurrentMethod().Name);
            }
            finally
            {
                if (ttLog != null)
                    ttLog.Dispose();
            }
        }

        /// <summary>
        /// newView is neither forwarded nor passed to ReleaseComObject, and cancel is left as it
        /// was. FormsManager receives only the arguments for the current explorer.
        /// </summary>
        void IExplorerEvents.BeforeViewSwitch(object newView, ref bool cancel)
        {
            FenveRa.Extensions.LogEvent ttLog = new FenveRa.Extensions.LogEvent("IExplorerEvents.BeforeViewSwitch");
            try
            {
                using (Mutexes.GetOutlookEventInstance("IExplorerEvents.BeforeViewSwitch"))
                {
                    using (OBDELIXOlExplorerArguments ttExplorerArguments = new OBDELIXOlExplorerArguments(owner.Owner, _Explorer, OBDELIXOlCodeContext.FolderEvent))
                    {
                        FormsManager.DoExplorerBeforeViewSwitch(ttExplorerArguments);
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionManager.ProcessError(ex, this, this.GetType().Name + "." + System.Reflection.MethodBase.GetCurrentMethod().Name);
            }
            finally
            {
                if (ttLog != null)
                    ttLog.Dispose();
            }

        }

        /// <summary>
        /// Deactivate only records a LogEvent, which the using disposes at once. There is no mutex
        /// object and no forms call.
        /// </summary>
        void IExplorerEvents.Deactivate()
        {
            using (FenveRa.Extensions.LogEvent ttLog = new FenveRa.Extensions.LogEvent("IExplorerEvents.Deactivate"))
            {
            }
        }

        /// <summary>
        /// Fresh arguments are built on every call and disposed right after the FormsManager call,
        /// so this handler keeps nothing from an earlier selection.
        /// </summary>
        void IExplorerEvents.SelectionChange()
        {
            FenveRa.Extensions.LogEvent ttLog = new FenveRa.Extensions.LogEvent("IExplorerEvents.SelectionChange");
            try
            {
                using (Mutexes.GetOutlookEventInstance("IExplorerEvents.SelectionChange"))
                {
                    using (OBDELIXOlExplorerArguments ttExplorerArguments = new OBDELIXOlExplorerArguments(owner.Owner, _Explorer, OBDELIXOlCodeContext.FolderEvent))
                    {
                        FormsManager.DoExplorerSelectionChange(ttExplorerArguments);
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionManager.ProcessError(ex, this, this.GetType().Name + "." + System.Reflection.MethodBase.GetCurrentMethod().Name);
            }
            finally
            {
                if (ttLog != null)
                    ttLog.Dispose();
            }

        }

        void IExplorerEvents.Close()
        {
            FenveRa.Extensions.LogEvent ttLog = new FenveRa.Extensions.LogEvent("IExplorerEvents.SelectionChange");
            try
            {
                using (Mutexes.GetOutlookEventInstance("IExplorerEvents.SelectionChange"))
                {
                    // The base class does the closing work while the mutex object is held.
                    DoExplorerClose();
                }
            }
            catch (Exception ex)
            {
                ExceptionManager.ProcessError(ex, this, this.GetType().Name + "." + System.Reflection.MethodBase.GetCurrentMethod().Name);
            }
            finally
            {
                if (ttLog != null)
                    ttLog.Dispose();
            }
        }


        #endregion
        #region "IHelper"
        protected override System.String GetGUID()
        {
            return GuidConsts.ExplorerEventsID;
        }
        #endregion
    }

    /// <summary>
    /// The _10 sink has the same handlers as the plain one. It also handles the window size and
    /// move events and the clipboard events, and the methods from the older set return Int32.
    /// </summary>
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
    public class OlExplorerEvents_10_SinkHelper : OlExplorerEvents_BaseLogic, IExplorerEvents_10
    {
        public OlExplorerEvents_10_SinkHelper(OlExplorersEvents_SinkHelper owner)
            : base(owner)
        {
        }

        ~OlExplorerEvents_10_SinkHelper()
        {
            Dispose();
        }

        #region "IExplorerEvents_10_Event Members"

        /// <summary>
        /// Each Int32 handler returns 0 after its try block, both when it succeeds and when an
        /// exception was caught and processed.
        /// </summary>
        Int32 IExplorerEvents_10.Activate()
        {
            FenveRa.Extensions.LogEvent ttLog = new FenveRa.Extensions.LogEvent("Event IExplorerEvents_10.Activate");
            try
            {
                using (Mutexes.GetOutlookEventInstance("Event IExplorerEvents_10.Activate"))
                {
                    DoExplorerActivate();
                }
            }
            catch (Exception ex)
            {
                ExceptionManager.ProcessError(ex, this, this.GetType().Name + "." + System.Reflection.MethodBase.GetCurrentMethod().Name);
            }
            finally
            {
                if (ttLog != null)
                    ttLog.Dispose();
            }
            return 0;
        }

        Int32 IExplorerEvents_10.FolderSwitch()
        {
            FenveRa.Extensions.LogEvent ttLog = new FenveRa.Extensions.LogEvent("IExplorerEvents_10.FolderSwitch");
            try
            {
                using (Mutexes.GetOutlookEventInstance("IExplorerEvents_10.FolderSwitch"))
                {
                    using (OBDELIXOlExplorerArguments ttExplorerArguments = new OBDELIXOlExplorerArguments(owner.Owner, _Explorer, OBDELIXOlCodeContext.FolderEvent))
                    {
                        FormsManager.DoExplorerFolderSwitch(ttExplorerArguments);
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionManager.ProcessError(ex, this, this.GetType().Name + "." + System.Reflection.MethodBase.GetCurrentMethod().Name);
            }
            finally
            {
                if (ttLog != null)
                    ttLog.Dispose();
            }
            return 0;
        }

        /// <summary>
        /// Here ReleaseComObject sits inside the try, while the plain sink calls it after the
        /// finally. In both sinks the release is skipped when FormsManager throws.
        /// </summary>
        Int32 IExplorerEvents_10.BeforeFolderSwitch(object newFolder, ref bool cancel)
        {
            FenveRa.Extensions.LogEvent ttLog = new FenveRa.Extensions.LogEvent("Event IExplorerEvents_10.BeforeFolderSwitch");
            try
            {
                using (Mutexes.GetOutlookEventInstance("Event IExplorerEvents_10.BeforeFolderSwitch"))
                {
                    OBDELIXOlExplorerArguments explorerArgs = new OBDELIXOlExplorerArguments(owner.Owner, _Explorer, OBDELIXOlCodeContext.FolderEvent);
                    OBDELIXOlExplorerArguments newFolderExplorerArgs = OBDELIXOlExplorerArguments.NewWithFolder(owner.Owner, _Explorer, newFolder, OBDELIXOlCodeContext.FolderEvent);

                    try
                    {
                        FormsManager.DoExplorerBeforeFolderSwitch(explorerArgs, newFolderExplorerArgs);

                        // This runs only when the forms manager call returns normally, and before
                        // the finally disposes explorerArgs and newFolderExplorerArgs.
                        Globals.ReleaseComObject(newFolder);
                    }
                    finally
                    {
                        explorerArgs.Dispose();
                        explorerArgs = null;
                        newFolderExplorerArgs.Dispose();
                        newFolderExplorerArgs = null;
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionManager.ProcessError(ex, this, this.GetType().Name + "." + System.Reflection.MethodBase.GetCurrentMethod().Name);
            }
            finally
            {
                if (ttLog != null)
                    ttLog.Dispose();
            }
            return 0;
        }

        /// <summary>
        /// Like the plain sink, this handler uses the ViewSwich context, not FolderEvent.
        /// </summary>
        Int32 IExplorerEvents_10.ViewSwitch()
        {
            FenveRa.Extensions.LogEvent ttLog = new FenveRa.Extensions.LogEvent("IExplorerEvents_10.ViewSwitch");
            try
            {
                using (Mutexes.GetOutlookEventInstance("IExplorerEvents_10.ViewSwitch"))
                {
                    using (OBDELIXOlExplorerArguments ttExplorerArguments = new OBDELIXOlExplorerArguments(owner.Owner, _Explorer, OBDELIXOlCodeContext.ViewSwich))
                    {
                        FormsManager.DoExplorerViewSwitch(ttExplorerArguments);
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionManager.ProcessError(ex, this, this.GetType().Name + "." + System.Reflection.MethodBase.GetCurrentMethod().Name);
            }
            finally
            {
                if (ttLog != null)
                    ttLog.Dispose();
            }
            return 0;
        }

        /// <summary>
        /// newView is not forwarded or released here either, and cancel stays as passed in.
        /// </summary>
        Int32 IExplorerEvents_10.BeforeViewSwitch(object newView, ref bool cancel)
        {
            FenveRa.Extensions.LogEvent ttLog = new FenveRa.Extensions.LogEvent("IExplorerEvents_10.BeforeViewSwitch");
            try
            {
                using (Mutexes.GetOutlookEventInstance("IExplorerEvents_10.BeforeViewSwitch"))
                {
                    using (OBDELIXOlExplorerArguments ttExplorerArguments = new OBDELIXOlExplorerArguments(owner.Owner, _Explorer, OBDELIXOlCodeContext.FolderEvent))
                    {
                        FormsManager.DoExplorerBeforeViewSwitch(ttExplorerArguments);
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionManager.ProcessError(ex, this, this.GetType().Name + "." + System.Reflection.MethodBase.GetCurrentMethod().Name);
            }
            finally
            {
                if (ttLog != null)
                    ttLog.Dispose();
            }
            return 0;
        }

        /// <summary>
        /// Like the plain sink, Deactivate only logs and returns 0, with no mutex object.
        /// </summary>
        Int32 IExplorerEvents_10.Deactivate()
        {
            using (FenveRa.Extensions.LogEvent ttLog = new FenveRa.Extensions.LogEvent("IExplorerEvents_10.Deactivate"))
            {
            }
            return 0;
        }

        Int32 IExplorerEvents_10.SelectionChange()
        {
            FenveRa.Extensions.LogEvent ttLog = new FenveRa.Extensions.LogEvent("IExplorerEvents_10.SelectionChange");
            try
            {
                using (Mutexes.GetOutlookEventInstance("IExplorerEvents_10.SelectionChange"))
                {
                    using (OBDELIXOlExplorerArguments ttExplorerArguments = new OBDELIXOlExplorerArguments(owner.Owner, _Explorer, OBDELIXOlCodeContext.FolderEvent))
                    {
                        FormsManager.DoExplorerSelectionChange(ttExplorerArguments);
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionManager.ProcessError(ex, this, this.GetType().Name + "." + System.Reflection.MethodBase.GetCurrentMethod().Name);
            }
            finally
            {
                if (ttLog != null)
                    ttLog.Dispose();
            }
            return 0;
        }

        /// <summary>
        /// The flow matches the plain Close: log, hold the mutex object, call the base
        /// DoExplorerClose, then return 0 even if an exception was processed.
        /// </summary>
        Int32 IExplorerEvents_10.Close()
        {
            FenveRa.Extensions.LogEvent ttLog = new FenveRa.Extensions.LogEvent("IExplorerEvents_10.Close");
            try
            {
                using (Mutexes.GetOutlookEventInstance("IExplorerEvents_10.Close"))
                {
                    DoExplorerClose();
                }
            }
            catch (Exception ex)
            {
                ExceptionManager.ProcessError(ex, this, this.GetType().Name + "." + System.Reflection.MethodBase.GetCurrentMethod().Name);
            }
            finally
            {
                if (ttLog != null)
                    ttLog.Dispose();
            }
            return 0;
        }

        /// <summary>
        /// The four window-change handlers only log and return 0. cancel is never set, so none of
        /// them blocks a maximize, minimize, move or resize.
        /// </summary>
        Int32 IExplorerEvents_10.BeforeMaximize(ref bool cancel)
        {
            using (FenveRa.Extensions.LogEvent ttLog = new FenveRa.Extensions.LogEvent("IExplorerEvents_10.BeforeMaximize"))
            {
            }
            return 0;
        }

        Int32 IExplorerEvents_10.BeforeMinimize(ref bool cancel)
        {
            using (FenveRa.Extensions.LogEvent ttLog = new FenveRa.Extensions.LogEvent("IExplorerEvents_10.BeforeMinimize"))
            {
            }
            return 0;
        }

        Int32 IExplorerEvents_10.BeforeMove(ref bool cancel)
        {
            using (FenveRa.Extensions.LogEvent ttLog = new FenveRa.Extensions.LogEvent("IExplorerEvents_10.BeforeMove"))
            {
            }
            return 0;
        }

        Int32 IExplorerEvents_10.BeforeSize(ref bool cancel)
        {
            using (FenveRa.Extensions.LogEvent ttLog = new FenveRa.Extensions.LogEvent("IExplorerEvents_10.BeforeSize"))
            {
            }
            return 0;
        }

        /// <summary>
        /// The clipboard events return void even in the _10 interface. They only log, and cancel
        /// stays as passed in.
        /// </summary>
        void IExplorerEvents_10.BeforeItemCopy(ref bool cancel)
        {
            using (FenveRa.Extensions.LogEvent ttLog = new FenveRa.Extensions.LogEvent("IExplorerEvents_10.BeforeItemCopy"))
            {
            }
        }

        void IExplorerEvents_10.BeforeItemCut(ref bool cancel)
        {
            using (FenveRa.Extensions.LogEvent ttLog = new FenveRa.Extensions.LogEvent("IExplorerEvents_10.BeforeItemCut"))
            {
            }
        }

        /// <summary>
        /// clipboardContent and folder are not read.
        /// </summary>
        void IExplorerEvents_10.BeforeItemPaste(object clipboardContent, object folder, ref bool cancel)
        {
            using (FenveRa.Extensions.LogEvent ttLog = new FenveRa.Extensions.LogEvent("IExplorerEvents_10.BeforeItemPaste"))
            {
            }
        }

        #endregion
        #region "IHelper"
        /// <summary>
        /// Supplies the _10 explorer id; the plain sink returns ExplorerEventsID instead.
        /// </summary>
        protected override System.String GetGUID()
        {
            return GuidConsts.ExplorerEventsID_10;
        }
        #endregion

    }
}
