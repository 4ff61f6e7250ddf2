/*
 * Drives the first load of one account's mail folders and then switches them to change monitoring.
 * SetReadyforLoad builds the folder tree from the account's store, then posts LoadEmails to the
 * add-in thread after a 200 ms delay. Each root folder reports back through OnFolderLoadCompleted,
 * which sets IsLoaded and calls StartMonitorChanges when no summarization queue is running. A
 * background-work notifier opened in the constructor stays open until StartMonitorChanges runs its
 * body and then disposes it.
 */
using System;
using System.Collections.Generic;
using Vallenex.Core;
using Vallenex.Core.Common.Helper;
using Bratatra.Core.Helper;
using Vallenex.Core.Common.Model;
using OlObjectClass = NetOffice.OutlookApi.Enums.OlObjectClass;
using DateTime = System.DateTime;
using BelvoNor.Helpers;
using BelvoNor.Model;
using Bratatra.Framework.Core.Log.Interface;

namespace BelvoNor.Oom
{
    public class FolderMonitor : OomObject
    {
        /// <summary>
        /// Same object as the base parent; it gives access to the Store that seeds the tree and the
        /// MessageStore used for known entry IDs.
        /// </summary>
        OomAccount _account;
        /// <summary>
        /// SetReadyforLoad adds one store-level folder here, and HandleOomEvent drops a root folder
        /// when its removal event arrives.
        /// </summary>
        List<OomMailSourceFolder> RootFolders = new List<OomMailSourceFolder>();
        /// <summary>
        /// Opened in the constructor; StartMonitorChanges sets it to null before disposing it, so
        /// the body of that method runs at most once per monitor.
        /// </summary>
        BackgroundWork.Notifier _searchLoad;
        /// <summary>
        /// Used by StartMonitorChanges to log how long the load took, measured from construction.
        /// </summary>
        DateTime _searchCreationTime;

        public FolderMonitor(OomAccount parent) : base (parent)
        {
            _account = parent;
            IsLoaded = false;

            _searchLoad = Globals.ThisAddIn.BackgroundWork.StartWork(String.Format("Folders load", this.GetType().Name), "");
            _searchCreationTime = DateTime.UtcNow;
        }

        public bool IsLoaded { get; private set; }
        
        /// <summary>
        /// The empty-list check keeps repeated calls from rebuilding the tree. Subfolders are
        /// listed synchronously inside the timed block, while email loading is deferred.
        /// </summary>
        public void SetReadyforLoad()
        {
            if (RootFolders.Count == 0)
            {
                using (new Vallenex.Core.TimeLogger("Listing mailbox folders"))
                {
                    RootFolders.Add(new OomStoreMailFolders(this, _account.Store));

                    foreach (var fld in RootFolders)
                        fld.LoadSubFolders();
                }

                // The checksum is read when the posted action runs, not when it is queued.
                Globals.DelayAddinThreadPost(() =>
                {
                    this.LoadEmails(GetOomAccount().StackEvaluationChecksum);
                }, 200);
            }
        }
        

        /// <summary>
        /// Seeds the folder loaders with the entry IDs the message store already knows when it
        /// supports alternate loading, otherwise with an empty set. It then starts every root
        /// folder with OnFolderLoadCompleted as the callback.
        /// </summary>
        public void LoadEmails(int stackEvaluationChecksum)
        {
            using (new Vallenex.Core.TimeLogger("Loading all emails"))
            {
                try
                {
                    ZoominStringSet loadedMails = new ZoominStringSet();
                    if (_account.MessageStore.SupportsAlternateEmailLoading())
                        loadedMails = _account.MessageStore.LoadExistingEmails(this);

                    foreach (OomMailSourceFolder x in RootFolders)
                        x.LoadEmails(loadedMails, stackEvaluationChecksum, OnFolderLoadCompleted);
                }
                catch (Exception x)
                {
                    // Marking the monitor loaded even on failure lets the IsLoaded guard in
                    // StartMonitorChanges pass later, although no folder completed.
                    IsLoaded = true;
                    if (Globals.AddinEnabled)
                    {
                        Globals.ThisAddIn.PushDebugErrorNotification("An error occurred while Zoomin was loading. You may need to restart outlook for zoomin to reload emails", x);
                    }
                    else
                    {
                        // With the add-in disabled the error is dropped without a notification.
                        return;
                    }
                    ObjectHelper.NOOP(x);   // debug safebreak
                }
            }
        }

        void OnFolderLoadCompleted(OomMailSourceFolder folder)
        {
            // Reached when a root folder and its whole subtree have finished. SetReadyforLoad adds
            // one root folder, so this runs once the full tree has loaded.
            this.IsLoaded = true;
            if (!Globals.AddinEnabled)
                return;

            var zoominAccount = Globals.ThisAddIn.GetModelAccount(this._account);
            var summQueue = Globals.ThisAddIn.GetSummarizationQueue(zoominAccount);
            // Monitoring starts here only if no summarization is running. Otherwise the queue size
            // is logged and monitoring is not started by this method.
            if (summQueue == null || summQueue.IsRunning == false)
            {
                LogManager.Log("Loading emails finished. No summarization left.");                
                StartMonitorChanges();
            }
            else if (summQueue != null)
            {
                LogManager.Log("Loading emails finished. Summarization is still running");
                LogManager.Log("{0} mails in summarization Queue", summQueue.Count);
            }

        }


        /// <summary>
        /// The notifier is moved to a local and the field is set to null before any work, so
        /// repeated or reentrant calls fall through. Each root folder then snapshots its items and
        /// subscribes to changes. A ready notification is shown on the account's first encounter,
        /// the notifier is disposed, and an all-loaded event is raised.
        /// </summary>
        public void StartMonitorChanges()
        {
            if (IsLoaded && _searchLoad != null)
            {
                var loader = _searchLoad;
                _searchLoad = null;
                using (new Vallenex.Core.TimeLogger("StartMonitorChanges reload"))
                    foreach (var folder in RootFolders)
                        folder.StartMonitorChanges();
                LogManager.Log("Folder Loading completed in {0}", DateTime.UtcNow - _searchCreationTime);
                if (GetOomAccount().FirstEncounter)
                {
                    var n = new ZoominNotification()
                    {
                        Style = ZoominNotificationStyle.Info,
                        Flags = ZoominNotificationFlag.AutoClose,
                        NotificationID = "FirstLoadFinished",
                        Text = Properties.Resources.ZoominReadyMessage
                    };
                    n.Push(ZoominNotificationType.Standard);
                }
                loader.Dispose();
                this.RaiseOomEvent(new OomMailAllLoadedEvent(this));
            }
        }
        /// <summary>
        /// A removal event whose source is one of the root folders removes it and returns false
        /// without calling the base. Returning straight after Remove keeps the loop from continuing
        /// over the changed list.
        /// </summary>
        protected override bool HandleOomEvent(OomEvent evt)
        {
            var removedEvt = evt as OomFolderRemovedEvent;
            if (removedEvt != null)
            {
                foreach (var fld in RootFolders)
                {
                    if (removedEvt.Source == fld)
                    {
                        RootFolders.Remove(fld);
                        return false;
                    }
                }
            }
            return base.HandleOomEvent(evt);
        }

    }
}
