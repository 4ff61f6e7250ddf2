using System.Collections;

namespace FenveRa
{
    /// <summary>The items of a FenveRaManager; each item learns its manager when added.</summary>
    public sealed class OBDELIXOlFormsCollection : CollectionBase
    {
        private FenveRaManager owner;

        internal OBDELIXOlFormsCollection(FenveRaManager owner)
        {
            this.owner = owner;
        }

        public OBDELIXOlFormsCollectionItem this[int index]
        {
            get { return (OBDELIXOlFormsCollectionItem)List[index]; }
        }

        public int Add(OBDELIXOlFormsCollectionItem item)
        {
            return List.Add(item);
        }

        protected override void OnInsertComplete(int index, object value)
        {
            base.OnInsertComplete(index, value);
            ((OBDELIXOlFormsCollectionItem)value).SetOwner(owner);
        }

        internal void Dispose()
        {
            foreach (OBDELIXOlFormsCollectionItem item in List)
                item.Dispose();
            List.Clear();
        }
    }
}
