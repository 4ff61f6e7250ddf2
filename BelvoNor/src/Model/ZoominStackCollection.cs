/*
 * Keeps ZoominStack items keyed by their StackID. It finds a stack by filter key without regard to
 * case, and logs each insertion at debug level before handing it to the base collection.
 */
using System;
using System.Linq;

using Bratatra.Core;
using Bratatra.Core.Log;

using Vallenex;
using Vallenex.Core.Common.Helper;
using Vallenex.Core.Common.Model;

using NetOffice.OutlookApi;

namespace BelvoNor.Model
{
    public class ZoominStackCollection : ZoominKeyedCollection<Guid, ZoominStack>
    {
        public ZoominStackCollection() : base()
        {
        }

        /// <summary>
        /// Compares ordinally and ignores case, so "Inbox" matches "INBOX". Returns the first
        /// match, or null when no stack matches.
        /// </summary>
        public ZoominStack FindStackWithFilterKey(string filterKey)
        {
            return this.FirstOrDefault(stack => string.Compare(stack.FilterKey, filterKey, StringComparison.OrdinalIgnoreCase) == 0);
        }

        protected override Guid GetKeyForItem(ZoominStack item)
        {
            return item.StackID;
        }

        protected override void InsertItem(int index, ZoominStack item)
        {
            VLog.Debug(GetType(), "New stack added to the model: {0}", item);
            base.InsertItem(index, item);
        }
    }
}
