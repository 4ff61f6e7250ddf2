/*
 * Defines an abstract filter that decides whether a log entry is included, and lets listeners
 * subscribe to its property changes. Subclasses put their test in FilterEntry. Handlers are added
 * and removed without locks, and RaisePropertyChanged passes the stored handlers to
 * PropertyHelper.
 */
#region Using directives
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using System.Linq.Expressions;
using Bratatra.Core.Helpers;

#endregion
namespace Bratatra.Core.Log {
    /// <summary>
    /// Abstraction of a filter for an entry
    /// </summary>
    public abstract class VLogFilter : INotifyPropertyChanged {
        /// <summary>
        /// Holds the combined handlers. The accessors below replace the whole delegate with a new
        /// one instead of changing it in place.
        /// </summary>
        private PropertyChangedEventHandler f_PropertyChanged;
        public event PropertyChangedEventHandler PropertyChanged {
            add {
                PropertyChangedEventHandler w_handler = f_PropertyChanged;
                PropertyChangedEventHandler w_newHandler;
                do {
                    w_newHandler = w_handler;
                    PropertyChangedEventHandler w_changed = (PropertyChangedEventHandler)System.Delegate.Combine(
                            w_newHandler, value);
                    // CompareExchange stores the new delegate only if the field still holds the
                    // snapshot, and returns the field's value either way. A different value means
                    // another thread changed the field first, so the loop retries.
                    w_handler = Interlocked.CompareExchange(ref f_PropertyChanged, w_changed, w_newHandler);
                } while (w_handler!=w_newHandler);
            }
            remove {
                PropertyChangedEventHandler w_handler = f_PropertyChanged;
                PropertyChangedEventHandler w_newHandler;
                do {
                    w_newHandler = w_handler;
                    // Delegate.Remove returns null when the last handler goes, which leaves the
                    // field null.
                    PropertyChangedEventHandler w_changed = (PropertyChangedEventHandler)System.Delegate.Remove(
                            w_newHandler, value);
                    w_handler = Interlocked.CompareExchange(ref f_PropertyChanged, w_changed, w_newHandler);
                } while (w_handler!= w_newHandler);
            }
        }

        /// <summary>
        /// Determine if the filter will include the entry
        /// </summary>
        public abstract bool FilterEntry(VLogEntry entry);

        /// <summary>
        /// Helper for PropertyChange using expression
        /// </summary>
        public bool RaisePropertyChanged(Expression<Func<Object>> propexp) {
            // Passes the current handlers, which may be null when no handler is attached, and
            // returns whatever bool PropertyHelper returns.
            return PropertyHelper.RaisePropertyChanged(f_PropertyChanged,this,propexp);
        }

    }
}
