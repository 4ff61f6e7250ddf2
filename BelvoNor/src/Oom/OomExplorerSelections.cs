using System;
using System.Collections;
using System.Collections.Generic;
using NetOffice.OutlookApi;
using Vallenex.Core.Common.Model;

namespace BelvoNor.Oom
{
    /// <summary>
    /// One selected mail: its entry id and the box its follow-up flag stands for.
    /// </summary>
    public class OomExplorerSelection
    {
        public OomExplorerSelection(string entryid, ZoominBox box)
        {
            EntryID = entryid;
            Box = box;
        }

        public string EntryID { get; private set; }
        public ZoominBox Box { get; private set; }
    }

    /// <summary>
    /// The mails of an explorer selection or of an inspector; items that are not mails are left
    /// out. The Outlook items are read when added and released at once.
    /// </summary>
    public class OomExplorerSelections : IEnumerable<OomExplorerSelection>, IDisposable
    {
        private readonly List<OomExplorerSelection> _items = new List<OomExplorerSelection>();

        public static OomExplorerSelections FromOutlookSelection(Selection selection)
        {
            var result = new OomExplorerSelections();
            // Outlook collections are 1-based.
            for (int i = 1; i <= selection.Count; i++)
                result.Add(selection[i]);
            return result;
        }

        public int Count
        {
            get { return _items.Count; }
        }

        public bool Add(object item)
        {
            using (item as IDisposable)
            {
                var mail = item as MailItem;
                if (mail == null)
                    return false;
                _items.Add(new OomExplorerSelection(mail.EntryID, OomMailItem.StatusFlagToBox(mail.FlagStatus)));
                return true;
            }
        }

        /// <summary>
        /// False for an empty selection or for mails in different boxes.
        /// </summary>
        public bool GetCommonBox(out ZoominBox box)
        {
            box = ZoominBox.Undefined;
            if (_items.Count == 0)
                return false;

            box = _items[0].Box;
            foreach (var item in _items)
            {
                if (item.Box != box)
                    return false;
            }
            return true;
        }

        public IEnumerator<OomExplorerSelection> GetEnumerator()
        {
            return _items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public void Dispose()
        {
            _items.Clear();
        }
    }
}
