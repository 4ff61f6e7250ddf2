using OlObjectClass = NetOffice.OutlookApi.Enums.OlObjectClass;

namespace BelvoNor.Oom
{
    /// <summary>
    /// Top of a store's tree: its children are the store's root mail folders instead of the root
    /// folder's own Folders collection.
    /// </summary>
    public class OomStoreMailFolders : OomMailSourceFolder
    {
        OomStore _store;

        public OomStoreMailFolders(OomObject parent, OomStore store) : base(parent, store.RootFolder.Folder)
        {
            _store = store;
        }

        protected override void ListSubFolders()
        {
            foreach (var fld in _store.EnumRootMailFolders())
            {
                // Each root mail folder carries its stock-folder info, which may be null.
                AddFolder(new OomRootMailFolder(this, fld, _store.StockFolders.TryGetStockFolder(fld)));
            }
        }

    }

    // Root Mail Folders.
    //Manageble subfolder accross a digital store
    public class OomRootMailFolder : OomMailSourceFolder
    {
        OomStockFolder _sfi;

        public OomRootMailFolder(OomObject parent, NetOffice.OutlookApi.Folder folder, OomStockFolder sfi)
            : base(parent, folder)
        {
            _sfi = sfi;
        }

        //if null active outlook profile has no write permission on this folder (can be inside or outside the mailbox). mean no one can bookmark inside it.
        public OomStockFolder StockFolderInfo
        {
            get { return _sfi; }
        }

        /// <summary>
        /// Walks up the hierarchy to the enclosing root mail folder; a null source yields null.
        /// </summary>
        public static OomRootMailFolder GetRootMailFolder(OomObject source)
        {
            if (source == null)
                return null;
            return source.FindHierarchy<OomRootMailFolder>();
        }

    }

}
