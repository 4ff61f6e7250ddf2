/*
 * Wraps one Outlook mail folder and its subtree for loading existing mail and then tracking
 * changes. LoadEmails runs a restricted-table load as foreground work for this folder and recurses
 * into subfolders; completion is counted per level and passed up through a callback.
 * StartMonitorChanges snapshots the current items, queues a sync pass and subscribes to item
 * changes. Add, change and move events are collected into entry-ID batches and flushed by delayed
 * posts to the add-in thread. A folder that is moved away raises a removal event, reports all its
 * items as deleted and releases its Outlook objects.
 */
using NetOffice.OutlookApi;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Bratatra.Framework.Core.Log.Interface;
using DateTime = System.DateTime;

namespace BelvoNor.Oom
{
    public class OomMailSourceFolder : OomFolder
    {
        /// <summary>
        /// Keyed by EntryID; Dictionary.Add throws ArgumentException on a duplicate key.
        /// </summary>
        Dictionary<string, OomMailSourceFolder> _subFolders;
        /// <summary>
        /// Callback given to LoadEmails, invoked by OnSubfolderLoaded once nothing is left to load
        /// at this level.
        /// </summary>
        Action<OomMailSourceFolder> _onFolderLoadedAction;
        /// <summary>
        /// Holds this folder plus each direct subfolder; each entry is removed when it reports
        /// completion.
        /// </summary>
        List<OomMailSourceFolder> _foldersToLoad;
        /// <summary>
        /// Lets StartMonitorChanges run once; StopUsing clears it, and the change handlers ignore
        /// events while it is false.
        /// </summary>
        bool _monitoringChanges = false;
        /// <summary>
        /// Pending batch for ReportItemsChange; null means no batch is open.
        /// </summary>
        Vallenex.Core.Common.Model.ZoominStringSet _updatedemails;
        /// <summary>
        /// Pending batch for ReportItemsMoved; null means no batch is open.
        /// </summary>
        Vallenex.Core.Common.Model.ZoominStringSet _deletedEmails;

        /// <summary>
        /// lastAddedTime, addingSpan and createdEmails detect bursts of new mail: an add within 200
        /// ms of the previous one opens a batch instead of being processed at once.
        /// </summary>
        DateTime lastAddedTime = default(DateTime);
        TimeSpan addingSpan = TimeSpan.FromMilliseconds(200);
        Vallenex.Core.Common.Model.ZoominStringSet createdEmails = null;

        public OomMailSourceFolder(OomObject parent, Folder folder)
            : base(parent, folder)
        {
        }

        /// <summary>
        /// Lists children on first access only if LoadSubFolders has not already created the map.
        /// </summary>
        public IEnumerable<OomMailSourceFolder> SubFolders
        {
            get
            {
                if (_subFolders == null)
                {
                    _subFolders = new Dictionary<string, OomMailSourceFolder>();
                    ListSubFolders();
                }
                return _subFolders.Values;
            }
        }

        /// <summary>
        /// Raises the added event with this folder as source, then recurses into the child, so the
        /// tree is built depth first.
        /// </summary>
        protected void AddFolder(OomMailSourceFolder folder)
        {
            _subFolders.Add(folder.EntryID, folder);
            var fae = new OomFolderAddedEvent(this);
            fae.Folder = folder;
            RaiseOomEvent(fae);
            folder.LoadSubFolders();
        }

        /// <summary>
        /// Outlook collections are 1-based, so the index runs from 1 to Count inclusive.
        /// </summary>
        protected virtual void ListSubFolders()
        {
            for (int i = 1; i <= Folders.Count; i++)
            {
                var fld = Folders[i];
                if (fld != null)
                    AddFolder(new OomMailSourceFolder(this, new Folder(fld)));
                else
                    LogManager.Log("Unable to load subfolders!");
            }
        }

        /// <summary>
        /// Starts from a new empty map and subscribes to folder and move events before listing the
        /// children.
        /// </summary>
        public void LoadSubFolders()
        {
            _subFolders = new Dictionary<string, OomMailSourceFolder>();
            TrackFolderEvents();
            ListSubFolders();
        }

        private void TrackFolderEvents()
        {
            Folders.FolderAddEvent += new Folders_FolderAddEventHandler(HandleSubFolderAdd);
            Folders.FolderRemoveEvent += new Folders_FolderRemoveEventHandler(HandleSubFolderRemove);
            Folders.FolderChangeEvent += new Folders_FolderChangeEventHandler(HandleSubFolderChange);
            Folder.BeforeFolderMoveEvent += new Folder_BeforeFolderMoveEventHandler(HandleBeforeFolderMove);
            Folder.BeforeItemMoveEvent += new Folder_BeforeItemMoveEventHandler(HandleBeforeItemMove);
        }

        /// <summary>
        /// Example: a folder with subfolders A and B starts with pending {this, A, B}; the third
        /// completion empties the list and calls the parent's callback with this folder.
        /// </summary>
        void OnSubfolderLoaded(OomMailSourceFolder folder)
        {
            _foldersToLoad.Remove(folder);
            if (_foldersToLoad.Count == 0)
                _onFolderLoadedAction(this);
        }

        /// <summary>
        /// Loads existing mail of this folder and, recursively, its subfolders; onCompletedAction
        /// fires once this folder's table work and every subfolder's subtree have completed.
        /// </summary>
        public void LoadEmails(Vallenex.Core.Common.Model.ZoominStringSet loadedMails,
            int stackEvaluationChecksum,
            Action<OomMailSourceFolder> onCompletedAction)
        {
            _onFolderLoadedAction = onCompletedAction;
            _foldersToLoad = new List<OomMailSourceFolder>();
            // Adding itself first keeps the parent from being notified before this folder's own
            // table load finishes.
            _foldersToLoad.Add(this);
            bool tableLoadFailed = false;

            if (Items != null)
            {
                try
                {
                    string debug = this.Folder.Name;
                    var table = RestrictedTable();
                    var summEvent = new OomMailSummarizeEvent(this);
                    var loadEvent = new OomMailLoadedEvent(this);

                    var work = new FolderLoadingWork();
                    // Add and remove handlers are attached only after the existing items are
                    // loaded, so new-item events do not overlap the initial load.
                    work.Completed += (sender, args) =>
                    {
                        Items.ItemAddEvent += new Items_ItemAddEventHandler(HandleItemAdd);
                        Items.ItemRemoveEvent += new Items_ItemRemoveEventHandler(HandleItemRemoved);
                        OnSubfolderLoaded(this);
                    };
                    // TakeDisposables hands the table and related objects to the work item, which
                    // disposes them when it completes.
                    work.SetDisposableObjects(TakeDisposables());
                    work.Start(OomMailTableHelper.LoadExistingEmails(this, table, CutoffDate, loadedMails, stackEvaluationChecksum, loadEvent, summEvent, DebugPath));
                }
                catch (Exception ex)
                {
                    Bratatra.Core.Helper.ObjectHelper.NOOP(ex);
                    if (Globals.AddinEnabled)
                    {
                        Globals.ThisAddIn.PushDebugErrorNotification("An error occurred while Zoomin was loading folder " + DebugPath + ". " + Environment.NewLine + "You may need to restart outlook for Zoomin to reload emails", ex);
                        // The failure flag is set only with the add-in enabled; when it is
                        // disabled the method returns before any subfolder is loaded.
                        tableLoadFailed = true;
                    }
                    else
                    {
                        return;
                    }
                }
            }

            // Subfolders are added before any of them starts, so a child that completes at once
            // cannot empty the list early.
            _foldersToLoad.AddRange(SubFolders);
            // A failed table load counts as this folder being done, so the parent still completes
            // once the subfolders finish.
            if (tableLoadFailed)
                OnSubfolderLoaded(this);
            foreach (var folder in SubFolders)
            {
                try
                {
                    folder.LoadEmails(loadedMails, stackEvaluationChecksum, OnSubfolderLoaded);
                }
                catch (Exception ex)
                {
                    Bratatra.Core.Helper.ObjectHelper.NOOP(ex);
                }
            }
        }

        /// <summary>
        /// Takes the entry IDs currently in the restricted table; if there are any they are queued
        /// through ReportItemsChange. It then subscribes to item changes, recurses into subfolders
        /// and disposes the table objects.
        /// </summary>
        public void StartMonitorChanges()
        {
            if (_monitoringChanges)
                return;
            _monitoringChanges = true;

            using (var logger = new BelvoNor.Helpers.NetOfficeLeakLogger("OomFolder.StartMonitorChanges"))
            {
                Table table = RestrictedTable();
                _updatedemails = OomMailTableHelper.GetAllEntryIDs(table);
                if (_updatedemails.Count > 0)
                    ReportItemsChange();
                else
                    _updatedemails = null;
                Items.ItemChangeEvent += new Items_ItemChangeEventHandler(HandleItemChange);
                foreach (var f in SubFolders)
                    f.StartMonitorChanges();
                DisposeObjects();
            }
        }

        #region Table Processing
        /// <summary>
        /// Read from the account's settings folder on every access.
        /// </summary>
        DateTime CutoffDate
        {
            get
            {
                return GetOomAccount().SettingsFolder.Setting.CutoffDate;
            }
        }

        /// <summary>
        /// The raw table is registered for disposal before it is restricted; callers either take
        /// the disposables or call DisposeObjects.
        /// </summary>
        Table RestrictedTable()
        {
            var cutoffDate = this.CutoffDate;
            var table = Folder.GetTable();
            AddDisposableObject(table);
            return OomMailTableHelper.GetRestrictedTable(table, cutoffDate);
        }

        #endregion

        #region Sub folders events handling
        /// <summary>
        /// The new folder is listed and loaded with an empty known-ID set; its monitoring starts in
        /// the completion callback only if this folder is already monitoring.
        /// </summary>
        void HandleSubFolderAdd(MAPIFolder subFolder)
        {
            var newFolder = new OomMailSourceFolder(this, new Folder(subFolder));
            LogManager.Log("New Folder:" + subFolder.FullFolderPath);
            _subFolders.Add(subFolder.EntryID, newFolder);
            newFolder.LoadSubFolders();

            var existingIds = new Vallenex.Core.Common.Model.ZoominStringSet();
            var checksum = GetOomAccount().StackEvaluationChecksum;
            newFolder.LoadEmails(existingIds, checksum, folder =>
            {
                if (_monitoringChanges)
                    folder.StartMonitorChanges();
            });
        }

        void HandleSubFolderChange(MAPIFolder subFolder)
        {
            // Only releases the wrapper passed by the event; folder changes are not otherwise
            // handled.
            using (subFolder) { }
        }

        void HandleSubFolderRemove()
        {
        }

        #endregion


        /// <summary>
        /// The field is cleared before raising, so moves that happen during the raise start a new
        /// batch.
        /// </summary>
        void ReportItemsMoved()
        {
            if (_deletedEmails != null)
            {
                var evt = new OomMailDeletedEvent(this);
                evt.EntryIDs = _deletedEmails;
                _deletedEmails = null;
                RaiseOomEvent(evt);
            }
        }

        /// <summary>
        /// The first mail moved opens a batch and schedules ReportItemsMoved 100 ms later; later
        /// moves before that post runs join the same batch. Non-mail items are ignored, and the
        /// item wrapper is disposed when the using block ends.
        /// </summary>
        void HandleBeforeItemMove(object item, MAPIFolder moveto, ref bool cancel)
        {
            using (item as IDisposable)
            {
                var mail = OomItemHelper.AsMailItem(item);
                if (mail == null)
                    return;
                if (_deletedEmails == null)
                {
                    _deletedEmails = new Vallenex.Core.Common.Model.ZoominStringSet();
                    Globals.DelayAddinThreadPost(ReportItemsMoved, 100);
                }
                _deletedEmails.AddString(mail.EntryID);
            }
        }

        /// <summary>
        /// Raises a removal event so the parent drops this folder, reports every item of its
        /// restricted table as deleted, then unsubscribes, detaches from the parent and releases
        /// its Outlook objects.
        /// </summary>
        void HandleBeforeFolderMove(MAPIFolder moveto, ref bool cancel)
        {
            if (moveto == null)
                LogManager.Log("Before Folder Move {0} to (null) : ", DebugPath);
            else
                LogManager.Log("Before Folder Move {0} to {1} : ", DebugPath, moveto.FullFolderPath);

            var evt = new OomFolderRemovedEvent(this);
            evt.Folder = this;
            RaiseOomEvent(evt);

            Table table = RestrictedTable();
            // Replaces any pending batch, and the direct ReportItemsMoved call raises it at once;
            // an already scheduled post then finds null and does nothing.
            _deletedEmails = OomMailTableHelper.GetAllEntryIDs(table);
            ReportItemsMoved();

            StopUsing();
            DetachFromParent();
            SetWrappedObject(null);

            DisposeObjects();

            if (moveto != null)
                moveto.Dispose();
        }


        /// <summary>
        /// Example: a mail at t=0 is handled at once; one at t=50 ms falls inside the 200 ms span,
        /// opens a batch and schedules DispatchNewItems 1000 ms later; further mails join the batch
        /// until it is dispatched.
        /// </summary>
        void HandleItemAdd(object item)
        {
            using (item as IDisposable)
            {
                var mail = item as MailItem;
                if (mail == null)
                    return;

                var nowUtc = DateTime.UtcNow;
                try
                {
                    try
                    {
                        string eid = mail.EntryID;

                        // Mail received before the account's cutoff is skipped; the comparison is
                        // made in UTC.
                        if (mail.ReceivedTime.ToUniversalTime() < CutoffDate)
                            return;
                        if (createdEmails != null)
                        {
                            createdEmails.AddString(eid);
                            return;
                        }
                        if (nowUtc - lastAddedTime < addingSpan)
                        {
                            createdEmails = new Vallenex.Core.Common.Model.ZoominStringSet();
                            createdEmails.AddString(eid);
                            Globals.DelayAddinThreadPost(DispatchNewItems, 1000);
                        }
                        else
                        {
                            OomMailSummarizeEvent summEvent = null;
                            OomMailLoadedEvent loadEvent = null;
                            FillNewMailEvent(mail, ref loadEvent, ref summEvent);
                            if (loadEvent != null)
                                RaiseOomEvent(loadEvent);
                            if (summEvent != null)
                                RaiseOomEvent(summEvent);
                        }
                    }
                    catch (Exception x)
                    {
                        LogManager.Log(x, "When handling new items in folder " + DebugPath);
                    }

                }
                finally
                {
                    // Set in finally, so every add, including skipped or failed ones, restarts the
                    // 200 ms window.
                    lastAddedTime = nowUtc;
                }
            }
        }
        
        /// <summary>
        /// The batch is detached before the work starts, so mails arriving meanwhile open a new
        /// batch; events are raised on completion only when they hold entries.
        /// </summary>
        private void DispatchNewItems()
        {
            var itemsIds = createdEmails;
            createdEmails = null;   // Next batch will start here;
            var summEvent = new OomMailSummarizeEvent(this);
            var loadEvent = new OomMailLoadedEvent(this);

            var work = new Helpers.ForegroundWork(Helpers.ForegroundWork.Priority.NewMailEvents);
            work.Completed += (sender, args) =>
            {
                if (summEvent.Count > 0)
                    RaiseOomEvent(summEvent);
                if (loadEvent.Count > 0)
                    RaiseOomEvent(loadEvent);
            };
            work.Start(DispatchNewItems(itemsIds, loadEvent, summEvent));
        }

        /// <summary>
        /// Yields 0 before any work, then the fraction done: four IDs give 0.25, 0.5, 0.75 and 1.
        /// IDs that no longer resolve to a mail are skipped but still counted.
        /// </summary>
        IEnumerable<double> DispatchNewItems(Vallenex.Core.Common.Model.ZoominStringSet itemsIds, OomMailLoadedEvent loadEvent, OomMailSummarizeEvent summEvent)
        {
            yield return 0;
            double count = itemsIds.Count;
            double current = 0;
            using (new Vallenex.Core.TimeLogger(String.Format("Loading {0} new emails in folder {1}", itemsIds.Count, this.Folder.Name)))
                foreach (string entryid in itemsIds)
                {
                    var mail = Globals.GetItemFromId(entryid) as MailItem;
                    if (mail != null)
                        using (mail)
                            FillNewMailEvent(mail, ref loadEvent, ref summEvent);
                    ++current;
                    yield return current/count;
                }
        }

        /// <summary>
        /// Summarization is needed unless the mail's stored summarizer version equals the current
        /// one; a missing property also counts as needed. Each event is created through its ref
        /// parameter on first use, so one event gathers a whole batch.
        /// </summary>
        private void FillNewMailEvent(MailItem mail, ref OomMailLoadedEvent loadEvent, ref OomMailSummarizeEvent summEvent)
        {
            var properties = mail.PropertyAccessor;

            Vallenex.Core.Common.Model.ZoominSummarizerVersion mailVersion;
            bool needsSummarization = true;
            if (OomPropertyHelper.TryGetValue(properties, Vallenex.Business.Mail.MetadataProperty.WellKnownId.SummarizerVersion.MAPIProperty, out mailVersion))
                needsSummarization = (mailVersion != ZoominSettings.SummarizerVersion);

            if (needsSummarization)
            {
                //use generic summarization queue;
                if (summEvent == null)
                    summEvent = new OomMailSummarizeEvent(this);
                var param = new Helpers.SummarizationQueue.SummarizationParameters(mail.EntryID);
                param.Request = OomMailItem.GetSummarizerRequest(mail, ZoominSettings.SummarizerVersion);
                param.EvaluationRequest = new Helpers.SummarizationQueue.EvaluationRequest(mail.EntryID);

                string addressEntryId;
                // Both the sender and the sent-representing address are added, so a mail sent on
                // behalf of someone carries both.
                if (OomPropertyHelper.TryGetValue(properties, Vallenex.Business.Mail.MAPIProperties.PR_SENDER_ENTRYID, out addressEntryId))
                    param.EvaluationRequest.Params.AddSenders(OomAddressHelper.GetSmtpAddress(addressEntryId));
                if (OomPropertyHelper.TryGetValue(properties, Vallenex.Business.Mail.MAPIProperties.PR_SENT_REPRESENTING_ENTRYID, out addressEntryId))
                    param.EvaluationRequest.Params.AddSenders(OomAddressHelper.GetSmtpAddress(addressEntryId));

                param.loadedMail = OomMailItem.ReadZoominMail(mail);
                summEvent.RequestParameters.Add(param);
            }
            else
            {
                var zmail = OomMailItem.ReadZoominMail(mail);
                if (zmail != null)
                {
                    string oreid;
                    OomPropertyHelper.TryGetValue(properties, Vallenex.Business.Mail.MetadataProperty.WellKnownId.OriginalEntryId.MAPIProperty, out oreid);

                    if (loadEvent == null)
                        loadEvent = new OomMailLoadedEvent(this);
                    loadEvent.LoadedMails.Add(zmail);
                }
            }

            // Disposed only on normal exit; an exception in the steps above skips it.
            properties.Dispose();
        }

        /// <summary>
        /// Does nothing once monitoring has stopped. Otherwise it detaches the batch and runs a
        /// sync pass over a fresh restricted table at mail-change priority, with the table disposed
        /// by the work item.
        /// </summary>
        void ReportItemsChange()
        {
            if (!_monitoringChanges)
                return;

            var ids = _updatedemails;
            _updatedemails = null;

            var work = new FolderLoadingWork();
            work.WorkPriority = Helpers.ForegroundWork.Priority.MailChangeEvents;
            Table table = RestrictedTable();
            work.SetDisposableObjects(TakeDisposables());
            work.Start(OomMailTableHelper.ReportSyncEvents(table, ids, this));
        }

        /// <summary>
        /// Changes are collected for 3000 ms before ReportItemsChange runs; a COMException while
        /// reading the item drops that change.
        /// </summary>
        void HandleItemChange(object item)
        {
            using (item as IDisposable)
            {
                if (!_monitoringChanges)
                    return;

                var mail = item as MailItem;
                if (mail == null)
                    return;

                try
                {
                    if (mail.ReceivedTime.ToUniversalTime() < CutoffDate)
                        return;

                    string entryid = mail.EntryID;
                    if (_updatedemails == null)
                    {
                        _updatedemails = new Vallenex.Core.Common.Model.ZoominStringSet();
                        Globals.DelayAddinThreadPost(ReportItemsChange, 3000);
                    }
                    _updatedemails.AddString(entryid);
                }
                catch (COMException x)
                {
                    Bratatra.Core.Helper.ObjectHelper.NOOP(x);
                }
            }
        }

        /// <summary>
        /// Foreground work at mail-loading priority that disposes the objects it was handed when it
        /// completes.
        /// </summary>
        private class FolderLoadingWork : Helpers.ForegroundWork
        {
            //
            // summary
            //  keep track of prefetched collections of items while event handlers are still getting items. it gets destroyed
            //  when all loading is completed.
            //
            List<IDisposable> _disposableObjects = new List<IDisposable>();

            public FolderLoadingWork() : base(Helpers.ForegroundWork.Priority.MailLoading)
            {
                Completed += DisposeObjects;
            }

            /// <summary>
            /// Replaces the list outright, so the objects to dispose are the ones passed last.
            /// </summary>
            public void SetDisposableObjects(List<IDisposable> disposableObjects)
            {
                _disposableObjects = disposableObjects;
            }

            private void DisposeObjects(object sender, EventArgs args)
            {
                foreach (var disp in _disposableObjects)
                    disp.Dispose();

                _disposableObjects.Clear();
            }
        }

        void HandleItemRemoved() {}

        /// <summary>
        /// OomMailDeletedEvent is the one event type this folder can monitor on demand.
        /// </summary>
        public override IEnumerable<Type> EnumEventMonitors()
        {
            yield return typeof(OomMailDeletedEvent);
        }

        /// <summary>
        /// Attaches or detaches the before-move handler for deleted-mail events and returns true;
        /// other types return false.
        /// </summary>
        protected override bool EnableMonitor(Type evttype, bool enable)
        {
            if (evttype == typeof(OomMailDeletedEvent))
            {
                if (enable)
                    Folder.BeforeItemMoveEvent += new Folder_BeforeItemMoveEventHandler(HandleBeforeItemMove);
                else
                    Folder.BeforeItemMoveEvent -= new Folder_BeforeItemMoveEventHandler(HandleBeforeItemMove);
                return true;
            }
            return false;
        }

        /// <summary>
        /// The flag is cleared first so delayed change reports and change handlers return early;
        /// every subscription is removed before the wrapped folder is released and the base cleanup
        /// runs.
        /// </summary>
        public override void StopUsing()
        {
            _monitoringChanges = false;

            _folders.FolderAddEvent -= new Folders_FolderAddEventHandler(HandleSubFolderAdd);
            _folders.FolderRemoveEvent -= new Folders_FolderRemoveEventHandler(HandleSubFolderRemove);
            _folders.FolderChangeEvent -= new Folders_FolderChangeEventHandler(HandleSubFolderChange);
            Folder.BeforeFolderMoveEvent -= new Folder_BeforeFolderMoveEventHandler(HandleBeforeFolderMove);
            Folder.BeforeItemMoveEvent -= new Folder_BeforeItemMoveEventHandler(HandleBeforeItemMove);

            Items.ItemAddEvent -= new Items_ItemAddEventHandler(HandleItemAdd);
            Items.ItemRemoveEvent -= new Items_ItemRemoveEventHandler(HandleItemRemoved);
            SetWrappedObject(null);

            base.StopUsing();
        }

        /// <summary>
        /// A removed subfolder is dropped from the map by its EntryID, and the event still goes on
        /// to the base handler.
        /// </summary>
        protected override bool HandleOomEvent(OomEvent evt)
        {
            var removedEvt = evt as OomFolderRemovedEvent;
            if (removedEvt != null)
            {
                if (_subFolders.ContainsKey(removedEvt.Folder.EntryID))
                    _subFolders.Remove(removedEvt.Folder.EntryID);
            }
            return base.HandleOomEvent(evt);
        }
    }            
}
