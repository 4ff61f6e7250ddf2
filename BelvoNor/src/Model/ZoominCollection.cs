/*
 * Abstract base for observable collections of TVal, adding nothing to ObservableCollection.
 */
using System.Collections.ObjectModel;
using Vallenex.Core.Common.Model;

namespace BelvoNor.Model
{
    public abstract class ZoominCollection<TVal> : ObservableCollection<TVal>
    {
        public ZoominCollection()
        {
        }
    }

}
