/*
 * Records how a message differs between two versions. The current item is wrapped, so inherited
 * members read it, and the updated item is kept beside it. The difference is computed once in the
 * constructor, so later edits to either item leave Changes stale.
 */
using System;
using Vallenex.Core;

namespace Vallenex.Business.Mail
{
    public class ChangedMessageItem : WrappedMessageItem
    {
        public ChangedMessageItem(IMessageItem pCurrentMessageItem, IMessageItem pUpdatedMessageItem)
            : base(pCurrentMessageItem)
        {
            if (pCurrentMessageItem == null)
            {
                throw new ArgumentNullException("pOldMessageItem");
            }
            UpdatedMessage = pUpdatedMessageItem;
            Changes = GetMessageChanges(pCurrentMessageItem, pUpdatedMessageItem);
        }

        /// <summary>
        /// ORs in one flag for each aspect that differs. Status goes through the derived getter, so
        /// flag status 1 against 2 (Done against Think) sets Status. Two items with no status
        /// metadata both read Priority and count as equal.
        /// </summary>
        public static MessageChange GetMessageChanges(IMessageItem current, IMessageItem updated)
        {
            MessageChange changes = MessageChange.None;

            int currentStatus = (int)current.Status;
            int updatedStatus = (int)updated.Status;

            if (currentStatus != updatedStatus)
            {
                changes |= MessageChange.Status;
            }

            if (current.IsRead != updated.IsRead)
            {
                changes |= MessageChange.Read;
            }

            if (current.Folder != updated.Folder)
            {
                changes |= MessageChange.Folder;
            }

            return changes;
        }

        public MessageChange Changes
        {
            get;
            private set;
        }

        public IMessageItem UpdatedMessage
        {
            get;
            private set;
        }
    }
}
