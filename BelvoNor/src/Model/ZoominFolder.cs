using System;
using Vallenex.Core.Common.Model;

namespace BelvoNor.Model
{
    /// <summary>
    /// A mail folder of the account: its kind and whether it is a root mail folder.
    /// </summary>
    public class ZoominFolder : ZoominModelObject
    {
        public ZoominFolder(string entryid, ZoominFolderKind kind, bool isroot)
        {
            EntryID = entryid;
            Kind = kind;
            IsRoot = isroot;
        }

        public string EntryID { get; private set; }
        public ZoominFolderKind Kind { get; private set; }
        public bool IsRoot { get; private set; }
        public string Pathname { get; set; }

        public override string ToString()
        {
            return string.Format("{0} ({1})", Pathname, Kind);
        }
    }

    /// <summary>
    /// Folders keyed by folder entry id.
    /// </summary>
    public class ZoominFolderCollection : ZoominKeyedCollection<string, ZoominFolder>
    {
        protected override string GetKeyForItem(ZoominFolder item)
        {
            return item.EntryID;
        }
    }
}
