using Bratatra.Core;

namespace BelvoNor.Model
{
    /// <summary>
    /// Observable collection of model objects looked up by key.
    /// </summary>
    public abstract class ZoominKeyedCollection<TKey, TVal> : ObservableKeyedCollection<TKey, TVal>
    {
    }
}
