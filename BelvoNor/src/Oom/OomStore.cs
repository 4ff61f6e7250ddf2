using Bratatra.Framework.Core.Log.Interface;
using NetOffice.OutlookApi;
using NetOffice.OutlookApi.Enums;
using BelvoNor.Helpers.PictureFinder;
using Vallenex.Business.Mail;

namespace BelvoNor.Oom
{
    /// <summary>
    /// Outlook wrapper store object
    /// </summary>
    public class OomStore : OomObjectWrapper<Store>
    {
        // Specific code for the store / outlook root object
        private OomFolder _root;
        private OomFolder _inbox;
        private OomFolder _contacts;
        private OomFolder _sentItems;
        private OomSearchFolders _searchfolders;
        private OomStockFolderCollection _stockfolders;

        /// <summary>
        /// Initializes the outlook store
        /// </summary>
        /// <param name="parent"></param>
        /// <param name="store"></param>
        public OomStore(OomObject parent, Store store) : base(parent, store)
        {
            // Reading RootFolder here builds and caches the root wrapper during construction, so
            // the store must already be usable when this object is created.
            OutlookPictureFinder.SetContactsFolder(RootFolder);
        }

        /// <summary>
        /// Gets the store object
        /// </summary>
        public Store Store { get { return WrappedObject; } }

        /// <summary>
        /// Gets the store ID
        /// </summary>
        public string StoreId { get { return Store.StoreID; } }

        /// <summary>
        /// Gets the store display name
        /// </summary>
        public string DisplayName { get { return Store.DisplayName; } }

        /// <summary>
        /// Gets the store exchange type
        /// </summary>
        public OlExchangeStoreType ExchangeStoreType { get { return Store.ExchangeStoreType; } }

        /// <summary>
        /// Gets if instant search is enabled on the store
        /// </summary>
        public bool IsInstantSearchEnabled { get { return Store.IsInstantSearchEnabled; } }
        
        /// <summary>
        /// Gets the store root folder
        /// </summary>
        public OomFolder RootFolder
        {
            get
            {
                // The root wrapper is created on first access and reused for the life of this
                // object.
                if (_root == null)
                {
                    var outlookRoot = new Folder(Store.GetRootFolder());
                    if (outlookRoot == null)
                    {
                        return null;
                    }

                    _root = new OomFolder(this, outlookRoot);
                }

                return _root;
            }
        }

        /// <summary>
        /// Gets the store inbox folder
        /// </summary>
        public OomFolder InboxFolder { get { return _inbox ?? (_inbox = GetDefaultFolder(OlDefaultFolders.olFolderInbox)); } }

        /// <summary>
        /// Gets the store contacts folder
        /// </summary>
        public OomFolder ContactsFolder { get { return _contacts ?? (_contacts = GetDefaultFolder(OlDefaultFolders.olFolderContacts)); } }

        /// <summary>
        /// Gets the sent items folder
        /// </summary>
        public OomFolder SentItems { get { return _sentItems ?? (_sentItems = GetDefaultFolder(OlDefaultFolders.olFolderSentMail)); } }

        /// <summary>
        /// Gets the store search folders
        /// </summary>
        public OomSearchFolders SearchFolders { get { return _searchfolders ?? (_searchfolders = new OomSearchFolders(this, new Folders(Store.GetSearchFolders()))); } }

        /// <summary>
        /// Gets the store stock folders
        /// </summary>
        public OomStockFolderCollection StockFolders { get { return _stockfolders ?? (_stockfolders = OomStockFolderCollection.LoadStockFolders(Store)); } }
        
        /// <summary>
        /// Returns all the reachable mail folders for the current store.
        /// Containing the user's inbox and all direct child folders of the root folder.
        /// </summary>
        /// <returns></returns>
        public System.Collections.Generic.IEnumerable<Folder> EnumRootMailFolders()
        {
            // The inbox is always yielded first and is not put through the stock, hidden or name
            // filters applied to the root's children below.
            var inbox = OomStoreHelper.GetDefaultFolder(Store, OlDefaultFolders.olFolderInbox);
            yield return inbox;

            // Outlook folder collections are 1-based, so the loop runs from 1 to Count inclusive.
            // Count is read again on each pass.
            for (var i = 1; i <= RootFolder.Folders.Count; ++i)
            {
                var subFolder = RootFolder.Folders[i];
                // A rejected child is disposed before each continue, because only yielded folders
                // reach the caller.
                if (StockFolders.TryGetStockFolder(subFolder) != null)
                {
                    // this is a real system folder
                    // skip it now
                    subFolder.Dispose();
                    continue;
                }

                // The property accessor is released in the finally block, so it is disposed even
                // when the hidden check leaves the iteration with continue.
                var subFolderProperties = subFolder.PropertyAccessor;
                try
                {
                    var isHidden = false;
                    // A folder is skipped only when the hidden property can be read and is true. A
                    // folder whose property cannot be read is treated as visible.
                    if (OomPropertyHelper.TryGetValue(subFolderProperties, MAPIProperties.PR_ATTR_HIDDEN, out isHidden) && isHidden)
                    {
                        // skip hidden folders
                        subFolder.Dispose();
                        continue;
                    }
                }
                finally
                {
                    subFolderProperties?.Dispose();
                }

                // The match is ordinal, so it is exact and case-sensitive. A folder named with
                // different casing is not skipped.
                if (string.Compare(subFolder.Name, "Zoomin Central", System.StringComparison.Ordinal) == 0)
                {
                    // skip Zoomin Central that has no interest
                    subFolder.Dispose();
                    continue;
                }

                LogManager.Log(LogSeverityType.Debug, "Will also search folder \"{0}\" for emails", subFolder.FolderPath);

                // The child is wrapped and handed to the caller undisposed. Disposing what the
                // enumeration yields is left to the caller.
                yield return new Folder(subFolder);
            }
        }

        /// <summary>
        /// Returns a default folder from it's enumeration value
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        private OomFolder GetDefaultFolder(OlDefaultFolders type)
        {
            // The result is null when the store has no folder of that kind. Because null is not
            // cached, the lazy properties above call this again on every later access.
            var folder = OomStoreHelper.GetDefaultFolder(Store, type);
            if (folder == null)
            {
                return null;
            }

            return new OomFolder(this, folder);
        }
    }
}
