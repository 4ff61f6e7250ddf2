using System;

namespace Bratatra.Core {

    /// <summary>
    /// It basically works just the same as PropertyChangedEventArgs except
    /// it also contains the item at which the property is changed.
    /// </summary>
    public class CollectionItemPropertyChangedEventArgs : EventArgs {
        /// <summary>
        /// Item is the object that raised PropertyChanged, typed as object because the args are not
        /// generic.
        /// </summary>
        private object _item;
        private string _prop;

        public CollectionItemPropertyChangedEventArgs(object item, string property) {
            _item = item;
            _prop = property;
        }

        public object Item {
            get {
                return _item;
            }
        }

        public string PropertyName {
            get {
                return _prop;
            }
        }
    }
}
