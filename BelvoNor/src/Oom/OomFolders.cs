/*
 * Wraps an Outlook Folders collection as a node in the Oom object tree and exposes it through the
 * Folders property.
 */
using NetOffice.OutlookApi;

namespace BelvoNor.Oom
{
    /// <summary>
    /// Folders O.O.M object
    /// </summary>
    public class OomFolders : OomObjectWrapper<Folders>
    {
        public OomFolders(OomObject parent, Folders folders)
            : base(parent, folders)
        {
        }

        public Folders Folders
        {
            get { return WrappedObject; }
        }

        private void HandleFolderRemove()
        {
        }

        private void HandleFolderChange(MAPIFolder Folder)
        {
        }

        private void HandleFolderAdd(MAPIFolder Folder)
        {
        }
    }
}
