/*
 * Lets a collection raise an event telling listeners that items were added, removed or sorted.
 */
using System;

namespace Bratatra.Core.Collection
{
	public enum CollectionContentChangedAction
	{
		Add,
		Remove,
		Sort,
	}

	public interface ICollectionContentChanged<TItem>
	{
		event EventHandler<CollectionContentChangedEventArgs<TItem>> CollectionContentChanged;
	}
}
