/*
 * Wraps one Outlook mail account and lazily builds the per-account objects the add-in relies on:
 * its delivery store, a hidden central folder, stacks and settings folders under Contacts, a live
 * mail search and a message store. OomAccounts.StartUsing creates one OomAccount per Outlook
 * account and adds each to a collection keyed by lowercased SMTP address. It raises a created
 * event per account and a loaded event once all are added. An account's own StartUsing does its
 * setup at most once, and only in cached Exchange mode: it registers inbox properties, builds the
 * search and folder monitor, loads stacks and starts stack monitors. Events reaching an account
 * are tagged with it and passed through its dispatcher, whose stack handlers tell the search and
 * monitor they may load.
 */
using System;
using System.Linq;
using NetOffice.OutlookApi;
using Vallenex.Business.Mail;
using BelvoNor.Model;

using Bratatra.Framework.Core.Log.Interface;
using NetOffice.OutlookApi.Enums;
using BelvoNor.Properties;
using System.ComponentModel;
using Vallenex.Core.Common.Helper;

namespace BelvoNor.Oom
{
    /// <summary>
    /// OomAccount class.
    /// </summary>
    public class OomAccount : OomObjectWrapper<NetOffice.OutlookApi.Account>
    {
        private OomStore _store;
        private OomFolder _zoomincentral;
        private OomLegacyStacksFolder _stackfolder;
        private OomSettingsFolder _settingsfolder;

        private OomMailSearch _mailsearch;
        /// <summary>
        /// Assigned only in LoadMailSearches, so it stays null until StartUsing has passed the
        /// cached-mode check; StartMonitoringChanges and OnStacksLoadingDone read it directly.
        /// </summary>
        private FolderMonitor _folderMonitor;

        private OomEventDispatcher _evtdisp;
        private bool _firstEncounter;

        public OomAccount(OomObject parent, NetOffice.OutlookApi.Account account)
            : base(parent, account)
        {
        }

        public NetOffice.OutlookApi.Account Account
        {
            get { return WrappedObject; }
        }

        public string AccountID
        {
            get { return SmtpAddress; }
        }
        /// <summary>
        /// Falls back to the current user's address when the account reports no SMTP address, and
        /// lowercases either one, so the value can serve as a case-insensitive key.
        /// </summary>
        public string SmtpAddress
        {
            get
            {
                if (string.IsNullOrEmpty(Account.SmtpAddress))
                    return Account.CurrentUser.Address.ToLowerInvariant();
                return Account.SmtpAddress.ToLowerInvariant();
            }
        }

        public string DisplayName
        {
            // Use the display name pertinent to the mail account as seen by the
            // client software.
            get { return Account.CurrentUser.Name; }
        }

        public OlAccountType Type
        {
            get { return Account.AccountType; }
        }

        public OomStore Store
        {
            // Built from the account's delivery store on first access and reused afterwards.
            get { return _store ?? (_store = new OomStore(this, Account.DeliveryStore)); }
        }

        public OomFolder VallenexCentralFolder
        {
            get
            {
                if (_zoomincentral == null)
                {

                    // The folder is located or created under the store's root folder and flagged
                    // with PR_ATTR_HIDDEN, which hides it from the normal folder list; the flag is
                    // written once per OomAccount instance, when the wrapper is first built.
                    var folder = OomFolderHelper.BuildFolderPath(Store.RootFolder.Folder, "Vallenex Central");
                    OomPropertyHelper.SetValue(folder.PropertyAccessor, MAPIProperties.PR_ATTR_HIDDEN, true);
                    _zoomincentral = new OomFolder(Store.RootFolder, folder);
                }
                return _zoomincentral;
            }
        }

        public OomLegacyStacksFolder StacksFolder
        {
            get
            {
                if (_stackfolder == null)
                {
                    // The stacks folder lives under the Contacts folder; a null result throws, and
                    // since nothing is cached the next access tries again.
                    var stackfolder = OomFolderHelper.BuildFolderPath(Store.ContactsFolder.Folder, "Vallenex Stacks");

                    if (stackfolder == null)
                        throw new Exception("Unable to create/locate the stacks definition folder");

                    _stackfolder = new OomLegacyStacksFolder(this, stackfolder);
                }
                return _stackfolder;
            }
        }

        public int StackEvaluationChecksum
        {
            get
            {
                // Not cached: every read fetches the model account again and returns its current
                // checksum.
                var account = Globals.ThisAddIn.GetModelAccount(this);
                return account.StackContentsChecksum;
            }
        }

        public OomSettingsFolder SettingsFolder
        {
            get
            {
                if (_settingsfolder == null)
                {
                    // Same pattern as StacksFolder, a named folder under Contacts; a failure
                    // throws without caching, so a later access retries.
                    var settingsfolder = OomFolderHelper.BuildFolderPath(Store.ContactsFolder.Folder, "Vallenex Settings");

                    if (settingsfolder == null)
                        throw new Exception("Unable to create/locate the settings folder");

                    _settingsfolder = new OomSettingsFolder(this, settingsfolder, null);
                }
                return _settingsfolder;
            }
        }

        public OomMailSearch MailSearch
        {
            // First access has side effects, because the OomMailSearch constructor deletes the old
            // search folder and starts a new search.
            get { return _mailsearch ?? (_mailsearch = new OomMailSearch(this, Store)); }
        }
        public OomSearchFolder MailSearchFolder
        {
            get { return MailSearch.SearchFolder; }
        }

        public OomEventDispatcher EventDispatcher
        {
            get
            {
                if (_evtdisp != null) return _evtdisp;

                _evtdisp = new OomEventDispatcher();
                // Stack loaded and stack created events both go to the same handler, so whichever
                // arrives first marks the search and folder monitor ready for loading.
                _evtdisp.SetEventHandler<OomStackLoadedEvent>(OnStacksLoadingDone);
                _evtdisp.SetEventHandler<OomStackCreatedEvent>(OnStacksLoadingDone);

                return _evtdisp;
            }
        }

        public bool FirstEncounter
        {
            get { return _firstEncounter; }
            set { _firstEncounter = value; }
        }

        public bool IsCachedMode
        {
            get
            {
                var mode = Account.ExchangeConnectionMode;
                // Cached mode here means any of the five cached connection states, including
                // disconnected and offline; online modes return false.
                return mode == OlExchangeConnectionMode.olCachedConnectedDrizzle ||
                       mode == OlExchangeConnectionMode.olCachedConnectedFull ||
                       mode == OlExchangeConnectionMode.olCachedConnectedHeaders ||
                       mode == OlExchangeConnectionMode.olCachedDisconnected ||
                       mode == OlExchangeConnectionMode.olCachedOffline;
            }
        }

        public bool CheckCachedMode()
        {
            // When the account is not in cached mode, an error notification is pushed; a link
            // action is attached only for the two Outlook versions that have a resource link.
            if (!IsCachedMode)
            {
                var notification = new ZoominNotification { Style = ZoominNotificationStyle.Error, Text = Properties.Resources.CachedBaseMessage };
                string cachelink = null;
                switch (OomApplication.Version)
                {
                    case OutlookVersion.Outlook2007:
                        cachelink = Properties.Resources.Cached2007Link;
                        break;
                    case OutlookVersion.Outlook2010:
                        cachelink = Properties.Resources.Cached2010Link;
                        break;
                }
                if (!string.IsNullOrEmpty(cachelink))
                    notification.Action = new ZoominNotificationAction(Properties.Resources.CachedTrailer, (i) =>
                        {
                            System.Diagnostics.Process.Start(cachelink);
                            return false;
                        });
                notification.Push(ZoominNotificationType.Standard);
            }
            // IsCachedMode is read a second time rather than reused, so the result reflects the
            // connection mode at return.
            return IsCachedMode;
        }

        public void ClearSettings()
        {
            // cleanup all settings and stacks.
            SettingsFolder.Clear();
            // Items is 1-based, and deleting shifts later entries down, so the loop runs
            // backwards; with 3 items it visits 3, 2, 1, whereas going forward from 1 would skip
            // the item that slid into the freed index.
            for (var i = StacksFolder.Items.Count; i >= 1; --i)
            {
                var item = StacksFolder.Items[i];
                // Every item is disposed after the check; only ContactItem entries are deleted,
                // and items of any other type stay in the folder.
                using (var disposable = item as IDisposable)
                {
                    var stack = item as ContactItem;

                    if (stack != null)
                        stack.Delete();
                }
            }
        }

        /// <summary>
        /// Folder paths are compared case-insensitively; a null folder or a missing search folder
        /// gives false. Reading MailSearchFolder can itself create the search folder.
        /// </summary>
        public bool IsMailSearchFolder(Folder folder)
        {
            if(folder == null)
                return false;
            if(MailSearchFolder == null)
                return false;
            if(String.Compare(folder.FolderPath, MailSearchFolder.Folder.FolderPath, true) != 0)
                return false;
            return true;
        }

        public void StartMonitoringChanges()
        {
            // Requires _folderMonitor to exist, meaning StartUsing must have run in cached mode
            // first.
            if (_folderMonitor.IsLoaded)
                _folderMonitor.StartMonitorChanges();
        }

        private BelvoNor.Helpers.MessageStore _messageStore;
        public BelvoNor.Helpers.MessageStore MessageStore
        {
            // Created on first access and kept for the account's lifetime.
            get { return _messageStore ?? (_messageStore = new BelvoNor.Helpers.MailItemMessageStore(this)); }
        }

        public static ZoominAccountType ToZoominAccountType(OlAccountType type)
        {
            // Any account type not listed maps to Unknown.
            switch(type)
            {
                case OlAccountType.olExchange: return ZoominAccountType.Exchange;
                case OlAccountType.olImap: return ZoominAccountType.IMAP;
                case OlAccountType.olPop3: return ZoominAccountType.POP3;
                case OlAccountType.olHttp: return ZoominAccountType.HTTP;
                case OlAccountType.olEas: return ZoominAccountType.EAS;
                default:
                    return ZoominAccountType.Unknown;
            }
        }

        #region Mail Searches

        /// <summary>
        /// Set at the end of StartUsing whether or not the cached check passed, so a failed check
        /// is not retried by later StartUsing calls.
        /// </summary>
        private bool _currentlyUsing;
        private void LoadMailSearches()
        {
            // Reading MailSearch forces its construction (old folder removed, search started)
            // before the folder monitor is built.
            var mail = MailSearch;
            _folderMonitor = new FolderMonitor(this);
        }

        protected override bool HandleOomEvent(OomEvent evt)
        {
            evt.Account = this;      // make sure the receiver knows from which account comes the event 
            // When the dispatcher returns false, the event goes no further and the base handler is
            // skipped.
            if (!EventDispatcher.DispatchEvent(evt))
                return false;

            return base.HandleOomEvent(evt);
        }

        #region Lifecycle
     
        public override void StartUsing()
        {
            if (_currentlyUsing) return;
            if(CheckCachedMode())
            {
                // The four metadata properties are registered on the inbox before the mail search
                // and stacks load.
                Store.InboxFolder.RegisterFolderProperty(MetadataProperty.WellKnownId.SummarizerVersion.MAPIProperty);
                Store.InboxFolder.RegisterFolderProperty(MetadataProperty.WellKnownId.Status.MAPIProperty);
                Store.InboxFolder.RegisterFolderProperty(MetadataProperty.WellKnownId.StackMembership.MAPIProperty);
                Store.InboxFolder.RegisterFolderProperty(MetadataProperty.WellKnownId.StackEvalChecksum.MAPIProperty);
                LoadMailSearches();
                StacksFolder.LoadStacks();
                // Separate monitors are started for the stack created, updated and deleted event
                // types.
                StacksFolder.StartMonitor(typeof(OomStackCreatedEvent));
                StacksFolder.StartMonitor(typeof(OomStackUpdatedEvent));
                StacksFolder.StartMonitor(typeof(OomStackDeletedEvent));
            }
            _currentlyUsing = true;
        }

        /// <summary>
        /// Generic so one method can be registered for both stack event types. It uses the fields
        /// directly, so LoadMailSearches must already have run; it returns true so dispatch
        /// continues to the base handler.
        /// </summary>
        private bool OnStacksLoadingDone<StackEventType>(StackEventType evt)
        {
            _mailsearch.SetReadyForLoad();
            _folderMonitor.SetReadyforLoad();
            return true;
        }

        #endregion

        #endregion
    }

    public class OomAccountCollection : Bratatra.Core.ObservableKeyedCollection<string, OomAccount>
    {
        protected override string GetKeyForItem(OomAccount item)
        {
            // The key is the lowercased SMTP address, so two accounts sharing an address map to
            // the same key.
            return item.SmtpAddress.ToLowerInvariant();
        }
    }

    public class OomAccounts : OomObjectWrapper<Accounts>
    {
        private OomAccountCollection _collection;

        public OomAccounts(OomObject parent, Accounts accounts)
            : base(parent, accounts)
        {
        }

        public Accounts Accounts
        {
            get { return WrappedObject; }
        }
       
        public OomAccountCollection Collection
        {
            get { return _collection ?? (_collection = new OomAccountCollection()); }
        }

        /// <summary>
        /// Shortcut method, retrieving an account from its ID
        /// </summary>
        /// <param name="accountid">The account identifier to retrieve</param>
        /// <returns></returns>
        public OomAccount TryGetAccount(string accountid)
        {
            // Looks up by the key that GetKeyForItem produces; the collection is only filled by
            // StartUsing.
            return Collection.TryGetValue(accountid);
        }

        public OomAccount FindAccountByStoreID(string storeid)
        {
            // Linear scan using an exact, case-sensitive store ID match; reading Store builds each
            // account's store wrapper if it does not exist yet. Returns null when nothing matches.
            foreach (var item in Collection)
                if (item.Store.StoreId == storeid)
                    return item;
            return null;
        }

        #region Message handling

        public static bool SelectVallenexAccount(ZoominAccount ziaccount)
        {
            // Returns false only for a null account or one with no OomAccount. Otherwise it
            // returns true, even when the cached-mode check fails; in that case no event is raised
            // and the account ID is not saved.
            if (ziaccount == null) return false;

            LogManager.Log("Selected account : {0}", ziaccount);
            OomAccount oomaccount = Globals.ThisAddIn.GetOomAccount(ziaccount);
            if (oomaccount == null) return false;
            if (oomaccount.CheckCachedMode())
            {
                OomAccountSelectedEvent evt = new OomAccountSelectedEvent(oomaccount);
                oomaccount.RaiseOomEvent(evt);

                // Acknowledge user is picking this account, remember it for next time...
                ZoominSettings.ZoominAccountID = ziaccount.AccountID;
            }
            return true;
        }

        #endregion

        #region OomObjectWrapper implementation

        public override void StartUsing()
        {
            // One wrapper, collection entry and created event per Outlook account, in the order
            // Outlook enumerates them.
            foreach (Account account in Accounts)
            {
                OomAccount oomaccount = new OomAccount(this, account);
                Collection.Add(oomaccount);

                OomAccountCreatedEvent accountevt = new OomAccountCreatedEvent(this);
                accountevt.Account = oomaccount;

                RaiseOomEvent(accountevt);
            }

            // Bootstrap is finished!
            OomAccountLoadedEvent evt = new OomAccountLoadedEvent(this);
            RaiseOomEvent(evt);

            base.StartUsing();
        }

        public override void StopUsing()
        {
            base.StopUsing();
        }

        #endregion //OomObjectWrapper implementation

    }
}
