/*
 * A keyed collection that reports inserts, removes, replaces, clears and sorts on three channels:
 * CollectionChanged for bound views, PropertyChanged for Count, and CollectionContentChanged,
 * which names each item added or removed. Base Add, Insert, Remove, indexer set and Clear all pass
 * through the overridden KeyedCollection hooks, so the events fire whichever of them is used.
 * While CollectionItemPropertyChanged has subscribers, the collection also listens to items that
 * implement INotifyPropertyChanged and re-raises their changes with the item attached;
 * PropertyChangedHooked is the shared state deciding whether per-item subscriptions are made or
 * released.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;

using Bratatra.Core.Helpers;

namespace Bratatra.Core {

    public abstract class ObservableKeyedCollection<TKey, TVal> : KeyedCollection<TKey, TVal>,
        INotifyCollectionChanged, INotifyPropertyChanged, ICollectionContentChanged<TVal> {

        /// <summary>
        /// True while the CollectionItemPropertyChanged event has subscribers.
        /// Only then does the collection subscribe to the PropertyChanged events
        /// of its items. Items already in the collection are hooked when the
        /// first handler subscribes.
        /// </summary>
        public bool PropertyChangedHooked { get; private set; }

        #region NOTIFYCOLLECTIONCHANGED

        public bool TryGetValue(TKey key, out TVal item) {

            // KeyedCollection can leave its lookup dictionary null, for example before any item is
            // added, so that case is reported as a miss instead of being dereferenced.
            if (this.Dictionary == null) {
                item = default(TVal);

                return false;
            }

            return this.Dictionary.TryGetValue(key, out item);

        }

        /// <summary>
        /// A miss returns default(TVal), which is null for reference types, so callers test the
        /// result for null.
        /// </summary>
        public TVal TryGetValue(TKey key) {
            TVal val;
            if (!TryGetValue(key, out val))
                return default(TVal);

            return val;
        }

        /// <summary>
        /// It assumes the Items are a List. Sorts it.
        /// </summary>
        /// <param name="comparer"></param>
        /// <returns></returns>
        public bool Sort(IComparer<TVal> comparer) {

            if (comparer == null)
                return false;

            var list = this.Items as List<TVal>;
            if (list == null)
                return false;

            // Reordering the inner list directly bypasses SetItem, so no per-item events occur;
            // the key lookup stays valid because only positions move.
            list.Sort(comparer);

            // The content event and a CollectionChanged Reset are raised, so bound views are
            // told the order changed.
            this.RaiseCollectionContentChanged(new CollectionContentChangedEventArgs<TVal>(CollectionContentChangedAction.Sort, default(TVal)));
            this.RaiseCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));

            return true;
        }


        /// <summary>
        /// Adds an item to collection sorted. Assumes the inner collection is a List. With comparer specified
        /// this is the most safe way to insert sorted items.
        /// </summary>
        /// <param name="item"></param>
        /// <param name="comparer"></param>
        /// <returns></returns>
        public bool AddSorted(TVal item, IComparer<TVal> comparer) {

            if (comparer == null)
                return false;

            var list = this.Items as List<TVal>;
            if (list == null)
                return false;

            // The list must already be ordered by the same comparer. BinarySearch returns the
            // bitwise complement of the insertion point when the item is absent: for [a, c, e] and
            // d it returns ~2, which becomes index 2. When an equal item is found, its index is
            // used and the new item goes in front of it.
            var indexOf = list.BinarySearch(item, comparer);
            if (indexOf < 0)
                indexOf = ~indexOf;

            // Insert goes through InsertItem, so the key is registered and all events fire; a key
            // already present makes KeyedCollection throw.
            this.Insert(indexOf, item);

            return true;
        }


        protected override void ClearItems() {

            // Items are announced as removed and unhooked before base.ClearItems runs, because
            // afterwards they can no longer be enumerated.
            foreach (var item in this) {

                this.RaiseCollectionContentChanged(new CollectionContentChangedEventArgs<TVal>(CollectionContentChangedAction.Remove, item));
                this.HookItemPropertyChanged(item, false);
            }

            base.ClearItems();

            this.RaisePropertyChanged(() => this.Count);
            this.RaiseCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        protected override void InsertItem(int index, TVal item) {

            // The base call runs first so that Count, the key lookup and the item's index are
            // current when listeners react.
            base.InsertItem(index, item);

            this.RaisePropertyChanged(() => this.Count);

            this.RaiseCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, item, index));

            this.RaiseCollectionContentChanged(new CollectionContentChangedEventArgs<TVal>(CollectionContentChangedAction.Add, item));

            this.HookItemPropertyChanged(item, true);
        }

        protected override void RemoveItem(int index) {

            // The item is read before removal because afterwards the index points at another item
            // or past the end.
            var removedItem = this[index];

            base.RemoveItem(index);

            this.RaisePropertyChanged(() => this.Count);

            this.RaiseCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, removedItem));

            this.RaiseCollectionContentChanged(new CollectionContentChangedEventArgs<TVal>(CollectionContentChangedAction.Remove, removedItem));

            this.HookItemPropertyChanged(removedItem, false);
        }

        protected override void SetItem(int index, TVal item) {

            var replacedItem = this[index];

            base.SetItem(index, item);

            // Count is unchanged by a replace, so no Count notification is raised; content
            // listeners see the swap as a Remove of the old item followed by an Add of the new
            // one.
            this.RaiseCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace, item, replacedItem, index));

            this.RaiseCollectionContentChanged(new CollectionContentChangedEventArgs<TVal>(CollectionContentChangedAction.Remove, replacedItem));
            this.RaiseCollectionContentChanged(new CollectionContentChangedEventArgs<TVal>(CollectionContentChangedAction.Add, item));

            // The outgoing item is unhooked so its later changes are no longer forwarded.
            this.HookItemPropertyChanged(replacedItem, false);
            this.HookItemPropertyChanged(item, true);
        }


        public event NotifyCollectionChangedEventHandler CollectionChanged;
        protected virtual void RaiseCollectionChanged(NotifyCollectionChangedEventArgs args) {

            // Copying the delegate to a local keeps the null check and the call on the same
            // invocation list if a handler unsubscribes in between.
            var handler = this.CollectionChanged;
            if (handler != null)
                handler(this, args);
        }
        #endregion NOTIFYCOLLECTIONCHANGED

        #region PROPERTYCHANGED

        public event PropertyChangedEventHandler PropertyChanged;
        public bool RaisePropertyChanged(Expression<Func<object>> propexp) {
            return PropertyHelper.RaisePropertyChanged(this.PropertyChanged, this, propexp);
        }
        #endregion PROPERTYCHANGED

        #region COLLECTIONCONTENTCHANGED

        public event EventHandler<CollectionContentChangedEventArgs<TVal>> CollectionContentChanged;
        protected virtual void RaiseCollectionContentChanged(CollectionContentChangedEventArgs<TVal> args) {

            var handler = this.CollectionContentChanged;
            if (handler != null)
                handler(this, args);
        }
        #endregion COLLECTIONCONTENTCHANGED

        #region COLLECTIONITEMPROPERTYCHANGED

        /// <summary>
        /// Backing delegate for CollectionItemPropertyChanged; null means no subscribers, which is
        /// the test the accessors use to hook or unhook all items.
        /// </summary>
        private event EventHandler<CollectionItemPropertyChangedEventArgs> _collectionitempropertychanged;
        public event EventHandler<CollectionItemPropertyChangedEventArgs> CollectionItemPropertyChanged {
            add {
                
                // If not hooked, hook
                if (this._collectionitempropertychanged == null) {

                    // The flag is set before hooking because HookItemPropertyChanged returns early
                    // while it is false.
                    this.PropertyChangedHooked = true;
                    this.HookAllItemsPropertyChanged(true);
                }

                this._collectionitempropertychanged += value;
            }
            remove {

                this._collectionitempropertychanged -= value;

                if (this._collectionitempropertychanged == null) {
                    
                    // For the same reason, unhooking runs while the flag is still true, and the
                    // flag is cleared only afterwards.
                    this.HookAllItemsPropertyChanged(false);
                    this.PropertyChangedHooked = false;
                }
            }
        }
        #endregion COLLECTIONITEMPROPERTYCHANGED

        #region HOOKING

        private void HookItemPropertyChanged(TVal item, bool hook) {

            // If it wasn't already hooked prior to any item being added, we check if we should hook
            if (!this.PropertyChangedHooked) {
                return;
            }

            // Items that do not implement INotifyPropertyChanged stay in the collection without
            // any subscription.
            var @inpc = item as INotifyPropertyChanged;

            if (@inpc == null)
                return;

            if (hook)
                @inpc.PropertyChanged += this.HandleItemPropertyChanged;
            else
                @inpc.PropertyChanged -= this.HandleItemPropertyChanged;
        }

        private void HookAllItemsPropertyChanged(bool hook) {

            foreach (var item in this) {
                this.HookItemPropertyChanged(item, hook);
            }

        }


        private void HandleItemPropertyChanged(object sender, PropertyChangedEventArgs args) {

            var collectionitempropertychangedhandler = this._collectionitempropertychanged;
            if (collectionitempropertychangedhandler == null)
                return;

            // The item that raised the change is passed on as Item, with its property name
            // unchanged.
            collectionitempropertychangedhandler(this, new CollectionItemPropertyChangedEventArgs(sender, args.PropertyName));
        }        
        #endregion HOOKING
    }
}
