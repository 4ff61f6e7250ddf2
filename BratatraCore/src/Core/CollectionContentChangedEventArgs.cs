using System;

namespace Bratatra.Core {

    /// <summary>
    /// Whereas the changed of the INotifyCollectionChanged notifies
    /// of the operation that happened on the notifyable collection, it doesn't tell what items were added
    /// or removed. This args do.
    /// 
    /// In this case, we notify if an item was added or removed, and what item it is.
    /// 
    /// This event is raised from the ObservableKeyedCollection itself, thus not
    /// relying on outside code raising it.
    /// </summary>
    /// <typeparam name="TItem"></typeparam>
    public class CollectionContentChangedEventArgs<TItem> : EventArgs {
        /// <summary>
        /// Action is Add, Remove or Sort; Item holds default(TItem) for Sort.
        /// </summary>
        private CollectionContentChangedAction _action;
        private TItem _item;

        public CollectionContentChangedEventArgs(CollectionContentChangedAction action, TItem item) {
            _action = action;
            _item = item;
        }

        public CollectionContentChangedAction Action {
            get {
                return _action;
            }
        }

        public TItem Item {
            get {
                return _item;
            }
        }
    }
}
