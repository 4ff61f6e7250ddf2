using System;

namespace Bratatra.Core
{
	public enum CollectionContentChangedAction
	{
		/// <summary>
		/// Add is 0 and therefore the default action value.
		/// </summary>
		Add, 
		Remove,
		Sort
	}

	public interface ICollectionContentChanged<TItem>
	{
		/// <summary>
		/// Raised when a the collection content changed (an item added, removed or changed).
		/// </summary>
		event EventHandler<CollectionContentChangedEventArgs<TItem>> CollectionContentChanged;
	}
}
