/*
 * Keeps the loaded accounts keyed by their lower-cased SMTP address, logs each insert, and finds
 * which accounts are Exchange-compatible.
 */
using System;
using Bratatra.Core.Log;
using Vallenex.Core.Common.Helper;

namespace BelvoNor.Model
{
    public class ZoominAccountCollection : ZoominKeyedCollection<String, ZoominAccount>
    {
        public ZoominAccountCollection()
        {
        }
        

        protected override String GetKeyForItem(ZoominAccount item)
        {
            return (item.AccountID);
        }


        protected override void InsertItem(int index, ZoominAccount item)
        {
            // Logs through the account's ToString, which shows its address, type and server
            // version.
            VLog.Debug(GetType(), "New account added to the model: {0}", item);
            base.InsertItem(index, item);
        }
        
        
        /// <summary>
        /// Returns how many accounts are compatible and gives the first one in collection order, or
        /// null when the count is 0.
        /// </summary>
        public int CountCompatibleZoominAccounts(out ZoominAccount first)
        {
            first = null;
            var counter = 0;
            foreach (var account in this)
            {
                if (account.IsZoominCompatible)
                {
                    if (first == null)
                    {
                        first = account;
                    }
                    ++counter;
                }
            }
            return (counter);
        }
    }
}
