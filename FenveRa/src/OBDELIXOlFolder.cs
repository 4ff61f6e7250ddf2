/*
 * Holds the values that describe one folder: entry ID, names, web view URL and flag, and default
 * item type. They are fixed at construction and exposed through read-only properties, alongside a
 * link to an owning OBDELIXOlFolders collection that is set afterwards through SetCollection.
 */
using FenveRa.Extensions;

namespace FenveRa
{
    internal sealed class OBDELIXOlFolder
    {
        /// <summary>
        /// Set to true only by Dispose; no member of this class checks it.
        /// </summary>
        internal bool disposed = false;
        private OBDELIXOlFolders collection;
        private string entryID;
        private string name;
        private string shortName;
        private string webViewURL;
        private bool webViewOn;
        private int defaultItemType;

        internal string EntryID
        {
            get { return entryID; }
        }

        internal string Name
        {
            get { return name; }
        }

        internal string ShortName
        {
            get { return shortName; }
        }

        internal string WebViewURL
        {
            get { return webViewURL; }
        }
        internal bool WebViewOn
        {
            get { return webViewOn; }
        }
        internal int DefaultItemType
        {
            get { return defaultItemType; }
        }

        /// <summary>
        /// Returns webViewURLFile, which starts as an empty string and is not set by the
        /// constructor.
        /// </summary>
        internal string WebViewURLFile
        {
            get
            {
                return webViewURLFile;
            }
        }

        internal void SetCollection(OBDELIXOlFolders collection)
        {
            this.collection = collection;
        }

        string webViewURLFile = "";

        public OBDELIXOlFolder(string entryID,
            string name,
            string shortName,
            string webViewURL,
            bool webViewOn,
            int defaultItemType)
        {
            this.entryID = entryID;
            this.name = name;
            this.shortName = shortName;
            this.webViewURL = webViewURL;
            this.webViewOn = webViewOn;
            this.defaultItemType = defaultItemType;
        }

        /// <summary>
        /// Marks the instance disposed and drops the collection link; the stored folder values stay
        /// readable afterwards.
        /// </summary>
        public void Dispose()
        {
            this.disposed = true;
            this.collection = null;
        }
    }
}
