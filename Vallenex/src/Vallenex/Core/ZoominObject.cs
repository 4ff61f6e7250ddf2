using Bratatra.Core;

namespace Vallenex.Core
{
    /// <summary>
    /// Base class for all zoomin objects that can be bound to WPF
    /// </summary>
    public class ZoominObject : NotifyPropertyChangedObject
    {
    }
}
