/*
 * Wraps the Outlook Application as a wrapper with no parent and subscribes to new-mail,
 * advanced-search and item-send events in the constructor. The session, accounts, explorers,
 * inspectors, event dispatcher and search table are each created on first read. StartUsing reads
 * Explorers and Inspectors so that they are built and started, then starts the accounts and
 * finally the base. A search is started by CreateSearch, and its callback is stored under the
 * search id; when Outlook reports that the search completed or stopped, the callback is found by
 * the search's Tag, removed and invoked. ZoominModelEvents subscribes a set of virtual handlers to
 * application events, and nearly all of them are empty.
 */
using System;
using System.Collections.Generic;
using Bratatra.Core;
using Bratatra.Core.Log;
using Bratatra.Framework.Core.Log.Interface;

using NetOffice.OutlookApi;
using NetOffice.OutlookApi.Enums;
using Vallenex.Core.Common.Helper;
using Bratatra.Core.Helper;
using Vallenex.Core.Common.Model;
using BelvoNor.Model;
using Vallenex.Business.Mail;


namespace BelvoNor.Oom
{
    public class OomApplication : OomObjectWrapper<Application>
    {
        private ThisAddIn _addin;
        private _NameSpace _appSession;
        private OomAccounts _accounts;
        private OomEventDispatcher _evtdisp;
        private OomExplorers _explorers;
        private OomInspectors _inspectors;
        /// <summary>
        /// Holds the pending completion callbacks, keyed by search id. The id doubles as the Tag
        /// handed to AdvancedSearch, which is how SetSearchResult matches them up.
        /// </summary>
        private Dictionary<string, OomSearchCompletionCallback> _searches;
        private int _BackgroundWorkCount;

        /// <summary>
        /// Passes null as the parent and wraps the static ThisAddIn.Application rather than
        /// anything taken from the addin argument. Because the handlers are attached here, Outlook
        /// events can arrive before StartUsing has run.
        /// </summary>
        public OomApplication(ThisAddIn addin)
            : base(null, ThisAddIn.Application)
        {
            _addin = addin;
            _BackgroundWorkCount = 0;

            Application.NewMailExEvent += HandleNewMailEx;
            Application.AdvancedSearchCompleteEvent += HandleAdvancedSearchComplete;
            Application.AdvancedSearchStoppedEvent += HandleAdvancedSearchStopped;
            Application.ItemSendEvent += HandleItemSend;
        }

        public Application Application
        {
            get { return WrappedObject; }
        }

        public ThisAddIn ZoominAddin
        {
            get { return _addin; }
        }

        /// <summary>
        /// Maps the major-version prefix of the version string to the enum. For example,
        /// "14.0.7268.5000" starts with "14.0" and gives Outlook2010, while a prefix that is not
        /// listed, such as "16.0", gives Unknown.
        /// </summary>
        public OutlookVersion Version
        {
            get
            {
                string v = Application.Version;

                if (v.StartsWith("11.0"))
                    return OutlookVersion.Outlook2003;
                else if (v.StartsWith("12.0"))
                    return OutlookVersion.Outlook2007;
                else if (v.StartsWith("14.0"))
                    return OutlookVersion.Outlook2010;
                else if (v.StartsWith("15.0"))
                    return OutlookVersion.Outlook2013;
                else
                    return OutlookVersion.Unknown;
            }
        }

        public _NameSpace ApplicationSession
        {
            // The session is fetched once and cached. Accounts and HandleNewMailEx both go through
            // this cached object.
            get { return _appSession ?? (_appSession = Application.Session); }
        }

        public OomAccounts Accounts
        {
            // Built lazily from the cached session's Accounts. It is started in this class's
            // StartUsing, not here.
            get { return _accounts ?? (_accounts = new OomAccounts(this, ApplicationSession.Accounts)); }
        }

        public OomEventDispatcher EventDispatcher
        {
            get
            {
                if (_evtdisp == null)
                    _evtdisp = new OomEventDispatcher();
                return _evtdisp;
            }
        }

        /// <summary>
        /// On first read this creates the explorers wrapper and starts it immediately, so reading
        /// the property has a side effect; StartUsing relies on that side effect.
        /// </summary>
        public OomExplorers Explorers
        {
            get
            {
                if (_explorers == null)
                {
                    _explorers = new OomExplorers(this, new Explorers(Application.Explorers));
                    _explorers.StartUsing();
                }
                return _explorers;
            }
        }

        /// <summary>
        /// Follows the same create-then-start pattern as Explorers. OomInspectors.StartUsing wraps
        /// each inspector that is already open and begins watching for new ones.
        /// </summary>
        public OomInspectors Inspectors
        {
            get
            {
                if (_inspectors == null)
                {
                    _inspectors = new OomInspectors(this, new Inspectors(Application.Inspectors));
                    _inspectors.StartUsing();
                }
                return _inspectors;
            }
        }

        public Dictionary<string, OomSearchCompletionCallback> Searches
        {
            get { return _searches ?? (_searches = new Dictionary<string, OomSearchCompletionCallback>()); }
        }

        private bool IsBusy
        {
            get { return _BackgroundWorkCount > 0; }
        }

        /// <summary>
        /// Forwards show to the session's SendAndReceive, where it controls whether Outlook shows
        /// its progress dialog.
        /// </summary>
        public void SynchronizeNow(bool show)
        {
            Application.Session.SendAndReceive(show);
        }

        /// <summary>
        /// Delegates to Explorers, so the explorers wrapper is created and started here if this is
        /// its first use.
        /// </summary>
        public OomExplorer GetOomExplorer(Explorer explorer)
        {
            return Explorers.GetOomExplorer(explorer);
        }

        /// <summary>
        /// Starts an Outlook advanced search over the quoted, comma-separated folder list and the
        /// DASL filter. It passes SearchId as the Tag so that SetSearchResult can later match the
        /// completion event to a registered callback. If anything throws, it logs and returns null,
        /// so callers must check the result before using it.
        /// </summary>
        public Search CreateSearch(OomSearchArgs args)
        {
            args.GetFiltersString(OomQueryLanguage.DASL);
            try
            {
                return Application.AdvancedSearch(
                    args.GetScopeString(),
                    args.GetFiltersString(OomQueryLanguage.DASL),
                    args.SearchSubFolders,
                    args.SearchId);
            }
            catch (Exception ex)
            {
                ObjectHelper.NOOP(ex);

                // The placeholders are ordered so that the message shows the scope first, then the
                // filter, then the exception.
                LogManager.Log("Error while creating search on Store \"{0}\"\n{2}\n{1}",
                               args.GetScopeString(), ex, args.GetFiltersString(OomQueryLanguage.DASL));
                return null;
            }
        }

        /// <summary>
        /// A null callback unregisters the id, and a non-null one replaces any earlier callback for
        /// that id. If the completion event arrives before registration, no callback runs for that
        /// search.
        /// </summary>
        public void SetSearchCompletionCallback(string searchid, OomSearchCompletionCallback callback)
        {
            if (callback != null)
                Searches[searchid] = callback;
            else
                Searches.Remove(searchid);
        }

        private void HandleNewMailEx(string EntryIDCollection)
        {
            // Outlook delivers one or more entry ids as a single comma-separated string. Each id
            // is then resolved through the cached session.
            string[] ids = EntryIDCollection.Split(new char[] { ',' });
            MailItem item;

            foreach (var id in ids)
            {
                item = ApplicationSession.GetItemFromID(id) as MailItem;
            }
        }


        private void HandleAdvancedSearchStopped(Search search)
        {
            // Both end states share SetSearchResult; only the reported status differs.
            SetSearchResult(search, OomSearchStatus.Aborted);
        }

        private void HandleAdvancedSearchComplete(Search search)
        {           
            SetSearchResult(search, OomSearchStatus.Completed);
        }

        /// <summary>
        /// Ignores searches that have no Tag or no registered callback. The entry is removed before
        /// the callback runs, so each registration fires at most once, and the callback can
        /// register a new one under the same id without losing it.
        /// </summary>
        private void SetSearchResult(Search search, OomSearchStatus status)
        {
            if (string.IsNullOrEmpty(search.Tag))
                return;
           
            OomSearchCompletionCallback callback;
            if (!Searches.TryGetValue(search.Tag, out callback))
                return;

            Searches.Remove(search.Tag);

            if (callback != null)
            {
                callback(search, status);
            }
        }

        /// <summary>
        /// Runs only when the license is valid and the outgoing item is a mail that carries the
        /// OriginalReplyEntryId property. In that case it loads the message being replied to. If
        /// that message is not yet in Done and it sits in a stack whose visibility fits its current
        /// box, the message is moved to Done and a notification for one moved message is pushed.
        /// Cancel is never set, so the send always goes ahead.
        /// </summary>
        private void HandleItemSend(object Item, ref bool Cancel)
        {
            if (!ZoominAddin.ZoominModel.License.IsValid)
                return;

            MailItem mailitem = Item as MailItem;
            // The as-cast gives null for items that are not MailItem, so those skip all of this.
            if (mailitem is MailItem)
            {
                NetOffice.OutlookApi.PropertyAccessor properties = mailitem.PropertyAccessor;
                string entryid;
                if (OomPropertyHelper.TryGetValue(properties, MetadataProperty.WellKnownId.OriginalReplyEntryId.MAPIProperty, out entryid))
                {
                    MailItem original = Globals.GetItemFromId(entryid) as MailItem;

                    ZoominBox oldbox = OomMailItem.StatusFlagToBox(original.FlagStatus);
                    if (oldbox != ZoominBox.Done)
                    {
                        OomAccount account = Globals.ThisAddIn.GetOomAccount(original);
                        if (account != null)
                        {
                            ZoominAccount zaccount = Globals.ThisAddIn.GetModelAccount(account);
                            if (zaccount != null)
                            {
                                // Starts from Invisible and ORs in each stack's visibility flags,
                                // so viz ends up as the union over every stack that holds this
                                // message.
                                StackVisibility viz = StackVisibility.Invisible;
                                foreach (ZoominStack zstack in zaccount.EnumEMailStackMembership(entryid))
                                {
                                    viz |= zstack.Visibility;
                                }

                                // Only two pairings move the message: Coming visibility with the
                                // Later box, and Normal visibility with the Normal box. For
                                // example, a Later message that appears only in Normal-visible
                                // stacks is left where it is.
                                if ((viz.HasFlag(StackVisibility.Coming) && oldbox == ZoominBox.Later) ||
                                    (viz.HasFlag(StackVisibility.Normal) && oldbox == ZoominBox.Normal))
                                {
                                    OomMailItem.ChangeMessageBox(original, ZoominBox.Done, true);
                                    ZoominNotification.MovedToDoneBox(1).Push(ZoominNotificationType.Standard);
                                }
                            }
                        }
                    }
                    // The original message is released whether or not its box changed; the
                    // property accessor is released just after.
                    original.Dispose();
                }
                properties.Dispose();
            }
        }

        /// <summary>
        /// Passes the event through three stages in order: this object's dispatcher, then the base
        /// handling, then the add-in. It returns false at the first stage that refuses, and later
        /// stages are skipped.
        /// </summary>
        protected override bool HandleOomEvent(OomEvent evt)
        {
            if (!EventDispatcher.DispatchEvent(evt))
                return false;
            if (!base.HandleOomEvent(evt))
                return false;
            return ZoominAddin.HandleOomEvent(evt);
        }

        /// <summary>
        /// Reading Explorers and Inspectors creates and starts them. The accounts are started next,
        /// and the base comes last.
        /// </summary>
        public override void StartUsing()
        {
            // Touching the property initializes them:
            object dummy;
            dummy = Explorers;
            dummy = Inspectors;

            Accounts.StartUsing();

            base.StartUsing();
        }

        public override void StopUsing()
        {
            base.StopUsing();
        }
    }

    // Handle events relevant to the Zoomin Model
    // override the methods below to add or have subset of outlook events
    public class ZoominModelEvents
    {
        NetOffice.OutlookApi.Application _app;

        /// <summary>
        /// An alias for the application passed to the constructor. All subscriptions go through it.
        /// </summary>
        private NetOffice.OutlookApi.Application m_evt
        {
            get { return _app; }
        }

        /// <summary>
        /// Every handler is attached in the constructor through delegates to virtual methods. A
        /// derived class's overrides therefore receive events from construction onward.
        /// </summary>
        public ZoominModelEvents(NetOffice.OutlookApi.Application app)
        {
            _app = app;

            m_evt.NewMailEvent += new Application_NewMailEventHandler(OnNewMail);
            m_evt.NewMailExEvent += new Application_NewMailExEventHandler(OnNewMailEx);
            m_evt.QuitEvent += new Application_QuitEventHandler(OnQuit);
            m_evt.AdvancedSearchCompleteEvent += new Application_AdvancedSearchCompleteEventHandler(OnAdvancedSearchComplete);
            m_evt.AdvancedSearchStoppedEvent += new Application_AdvancedSearchStoppedEventHandler(OnAdvancedSearchStopped);
            m_evt.AttachmentContextMenuDisplayEvent += new Application_AttachmentContextMenuDisplayEventHandler(OnAttachmentContextMenuDisplay);
            m_evt.BeforeFolderSharingDialogEvent += new Application_BeforeFolderSharingDialogEventHandler(OnBeforeFolderSharingDialog);
            m_evt.ContextMenuCloseEvent += new Application_ContextMenuCloseEventHandler(OnContextMenuClose);
            m_evt.FolderContextMenuDisplayEvent += new Application_FolderContextMenuDisplayEventHandler(OnFolderContextMenuDisplay);
            m_evt.ItemContextMenuDisplayEvent += new Application_ItemContextMenuDisplayEventHandler(OnItemContextMenuDisplay);
            m_evt.ItemLoadEvent += new Application_ItemLoadEventHandler(OnItemLoad);
            m_evt.ItemSendEvent += new Application_ItemSendEventHandler(OnItemSend);
            m_evt.MAPILogonCompleteEvent += new Application_MAPILogonCompleteEventHandler(OnMAPILogonComplete);
            m_evt.OptionsPagesAddEvent += new Application_OptionsPagesAddEventHandler(OnOptionsPagesAdd);
            m_evt.ReminderEvent += new Application_ReminderEventHandler(OnReminder);
            m_evt.ShortcutContextMenuDisplayEvent += new Application_ShortcutContextMenuDisplayEventHandler(OnShortcutContextMenuDisplay);
            m_evt.StartupEvent += new Application_StartupEventHandler(OnStartup);
            m_evt.StoreContextMenuDisplayEvent += new Application_StoreContextMenuDisplayEventHandler(OnStoreContextMenuDisplay);
            m_evt.ViewContextMenuDisplayEvent += new Application_ViewContextMenuDisplayEventHandler(OnViewContextMenuDisplay);
        }


        protected virtual void OnStartup()
        {

        }

        protected virtual void OnQuit()
        {
        }

        protected virtual void OnViewContextMenuDisplay(NetOffice.OfficeApi.CommandBar CommandBar, NetOffice.OutlookApi.View View)
        {

        }

        protected virtual void OnStoreContextMenuDisplay(NetOffice.OfficeApi.CommandBar CommandBar, NetOffice.OutlookApi.Store Store)
        {

        }

        protected virtual void OnShortcutContextMenuDisplay(NetOffice.OfficeApi.CommandBar CommandBar, NetOffice.OutlookApi.OutlookBarShortcut Shortcut)
        {

        }

        protected virtual void OnReminder(object Item)
        {

        }

        protected virtual void OnOptionsPagesAdd(NetOffice.OutlookApi.PropertyPages Pages)
        {

        }

        // scenario for processing a mail before Outlook does
        protected virtual void OnNewMailEx(string EntryIDCollection)
        {
            string[] ids = EntryIDCollection.Split(new char[] { ',' });
            foreach (var id in ids)
            {
                m_evt.Session.GetItemFromID(id);
            }
        }

        protected virtual void OnNewMail()
        {

        }

        protected virtual void OnMAPILogonComplete()
        {

        }

        /// <summary>
        /// An override may set Cancel to true, which stops Outlook from sending the item.
        /// </summary>
        protected virtual void OnItemSend(object Item, ref bool Cancel)
        {

        }

        protected virtual void OnItemLoad(object Item)
        {

        }

        protected virtual void OnItemContextMenuDisplay(NetOffice.OfficeApi.CommandBar CommandBar, NetOffice.OutlookApi.Selection Selection)
        {

        }

        protected virtual void OnFolderContextMenuDisplay(NetOffice.OfficeApi.CommandBar CommandBar, NetOffice.OutlookApi.MAPIFolder Folder)
        {

        }

        protected virtual void OnContextMenuClose(NetOffice.OutlookApi.Enums.OlContextMenu ContextMenu)
        {

        }

        /// <summary>
        /// Setting Cancel to true in an override stops Outlook from showing the sharing dialog.
        /// </summary>
        protected virtual void OnBeforeFolderSharingDialog(NetOffice.OutlookApi.MAPIFolder FolderToShare, ref bool Cancel)
        {

        }

        protected virtual void OnAttachmentContextMenuDisplay(NetOffice.OfficeApi.CommandBar CommandBar, NetOffice.OutlookApi.AttachmentSelection Attachments)
        {

        }

        protected virtual void OnAdvancedSearchStopped(NetOffice.OutlookApi.Search SearchObject)
        {

        }

        protected virtual void OnAdvancedSearchComplete(NetOffice.OutlookApi.Search SearchObject)
        {

        }
    }
}
