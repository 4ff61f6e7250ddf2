/*
 * Event argument types for collection notifications: one reports that an item was added to or
 * removed from a collection (as given by the action value), the other reports that a named
 * property changed on an item in a collection.
 */
using System;
using Bratatra.Core;

namespace Bratatra.Core.Collection
{
    /// <summary>
    /// Carries the change action together with the item it applies to; both are fixed when the
    /// argument is constructed.
    /// </summary>
    public class CollectionContentChangedEventArgs<TItem> : EventArgs
    {
        #region Data Member
        private CollectionContentChangedAction _action;
        private TItem _item;
        #endregion

        #region Constructor
        public CollectionContentChangedEventArgs(CollectionContentChangedAction action, TItem item)
        {
            _action = action;
            _item = item;
        }
        #endregion

        #region Accessor
        public CollectionContentChangedAction Action
        {
            get { return _action; }
        }

        public TItem Item
        {
            get { return _item; }
        }
        #endregion
    }

    /// <summary>
    /// The item is typed as object, so handlers must cast it themselves.
    /// </summary>
    public class CollectionItemPropertyChangedEventArgs : EventArgs
    {
        #region Data Member
        private object _item;
        private string _prop;
        #endregion

        #region Constructor
        public CollectionItemPropertyChangedEventArgs(object item, string property)
        {
            _item = item;
            _prop = property;
        }
        #endregion

        #region Accessor
        public object Item
        {
            get { return _item; }
        }

        public string PropertyName
        {
            get { return _prop; }
        }
        #endregion
    }
}
