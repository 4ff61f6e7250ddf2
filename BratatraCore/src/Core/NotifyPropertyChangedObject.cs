using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.ComponentModel;

namespace Bratatra.Core
{
	public class NotifyPropertyChangedObject : INotifyPropertyChanged
	{
        #region Private Fields

        /// <summary>
        /// Null while nobody is subscribed; written only through compare-exchange.
        /// </summary>
        private PropertyChangedEventHandler _PropertyChangedEvent;

        #endregion

        #region Public Events

        /// <summary>
        /// Event raised when a property is changed on a component
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged
        {
            add
            {

                PropertyChangedEventHandler oldHandler;
                PropertyChangedEventHandler currentHandler = this._PropertyChangedEvent;

                do
                {
                    oldHandler = currentHandler;
                    // Combine builds a new invocation list and leaves the old one, which another
                    // thread may be raising, unchanged.
                    PropertyChangedEventHandler newHandler = (PropertyChangedEventHandler)Delegate.Combine(oldHandler, value);
                    // A failed exchange means another thread changed the list since it was read;
                    // the returned newer list is retried, so no concurrent subscription is lost.
                    currentHandler = System.Threading.Interlocked.CompareExchange<PropertyChangedEventHandler>(ref _PropertyChangedEvent, newHandler, oldHandler);
                } while (currentHandler != oldHandler);
            }
            remove
            {
                PropertyChangedEventHandler oldHandler;
                PropertyChangedEventHandler currentHandler = this._PropertyChangedEvent;

                do
                {
                    oldHandler = currentHandler;
                    // Removing an unknown handler leaves the list as is; removing the last handler
                    // yields null.
                    PropertyChangedEventHandler newHandler = (PropertyChangedEventHandler)Delegate.Remove(oldHandler, value);
                    currentHandler = System.Threading.Interlocked.CompareExchange<PropertyChangedEventHandler>(ref _PropertyChangedEvent, newHandler, oldHandler);
                } while (currentHandler != oldHandler);
            }
        }

        #endregion


        #region Public Methods

        /// <summary>
        /// Raise the property change event handler for a property
        /// </summary>
        /// <param name="propexp">Property to raise property change for</param>
        /// <returns>success</returns>
        /// <example>
        /// Raising a property change event in a property set:
        /// RaisePropertyChanged(() => this.PropertyName);
        /// </example>
        public bool RaisePropertyChanged(Expression<Func<object>> propexp)
        {
            // send value
         return   Helpers.PropertyHelper.RaisePropertyChanged(_PropertyChangedEvent, this, propexp);
        }

        #endregion



      
	}
}
