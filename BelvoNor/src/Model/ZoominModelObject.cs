using Vallenex.Core;

namespace BelvoNor.Model
{
    /// <summary>
    /// Base of the model objects the WPF views bind to.
    /// </summary>
    public class ZoominModelObject : ZoominObject
    {
    }
}
