using System.Collections;

namespace FenveRa
{
    /// <summary>A list of folders; each folder added learns its collection.</summary>
    internal sealed class OBDELIXOlFolders : CollectionBase
    {
        protected override void OnInsertComplete(int index, object value)
        {
            base.OnInsertComplete(index, value);
            ((OBDELIXOlFolder)value).SetCollection(this);
        }
    }
}
