/*
 * A collection of wrapped views that can be looked up by view name.
 */
using Bratatra.Core;

namespace BelvoNor.Oom
{
    public class OomViewCollection : ObservableKeyedCollection<string, OomView>
    {
        protected override string GetKeyForItem(OomView item)
        {
            return item.Name;
        }
    }
}
