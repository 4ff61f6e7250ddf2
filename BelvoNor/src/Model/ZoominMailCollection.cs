/*
 * Stores emails keyed by EntryID and keeps NewestEMail, the latest ReceivedTime present, current
 * as items are inserted, removed or cleared, raising a change notification when it moves. It is
 * DateTime.MinValue when the collection is empty.
 */
using System;
using Bratatra.Core.Log;
using Bratatra.Framework.Core.Log.Interface;
using Vallenex.Core.Utilities;

namespace BelvoNor.Model
{
    public class ZoominMailCollection : ZoominKeyedCollection<String, ZoominMail>
    {
        private String _title;


        public ZoominMailCollection(String title)
        {
            _title = title;
        }
        

        public String Title
        {
            get
            {
                return (_title);
            }
        }


        private DateTime _newestemail;
        public DateTime NewestEMail
        {
            get
            {
                return (_newestemail);
            }
            private set
            {
                if (_newestemail == value)
                {
                    return;
                }
                _newestemail = value;
                RaisePropertyChanged(() => NewestEMail);
            }
        }


        /// <summary>
        /// Scans every email except the one skipped, matched by reference. For example, with times
        /// 10:00 and 11:00, skipping the 11:00 mail gives 10:00, and an empty result stays
        /// MinValue.
        /// </summary>
        private DateTime GetNewestEMailTime(ZoominMail skip)
        {
            var result = (DateTime.MinValue);
            foreach (var email in this)
            {
                if ((skip != null) && (Object.ReferenceEquals(skip, email)))
                {
                    continue;
                }
                if (email.ReceivedTime > result) { result = email.ReceivedTime; }
            }
            return (result);
        }
        

        protected override String GetKeyForItem(ZoominMail item)
        {
            return (item.EntryID);
        }

        protected override void ClearItems()
        {
            NewestEMail = DateTime.MinValue;
            base.ClearItems();
        }

        protected override void InsertItem(int index, ZoominMail item)
        {
            if (item.ReceivedTime > NewestEMail) { NewestEMail = item.ReceivedTime; }
            base.InsertItem(index, item);
        }

        protected override void RemoveItem(int index)
        {
            var email = this[index];
            // Runs before the base removal while the email is still present, which is why it must
            // be skipped by reference. A scan is needed only when the removed email held the
            // newest time.
            if (email.ReceivedTime == NewestEMail) { NewestEMail = GetNewestEMailTime(email); }
            base.RemoveItem(index);
        }
    }
}
