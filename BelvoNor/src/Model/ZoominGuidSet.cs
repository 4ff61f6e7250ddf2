using System;
using System.Collections.Generic;
using System.Linq;
using Vallenex.Core.Common.Model;
using Vallenex.Core.Utilities;

namespace BelvoNor.Model
{
    /// <summary>
    /// Unordered set of distinct Guids, stored in the comma-separated form of ZoominStringSet.
    /// </summary>
    public class ZoominGuidSet : ZoominStringProperty, IEnumerable<Guid>
    {
        HashSet<Guid> _guids;

        public HashSet<Guid> Guids
        {
            get { return _guids ?? (_guids = new HashSet<Guid>()); }
        }

        public bool AddGuid(Guid guid)
        {
            return Guids.Add(guid);
        }

        public bool ContentEquals(ZoominGuidSet set)
        {
            if (set == null)
                return false;
            return Guids.SetEquals(set.Guids);
        }

        public override void Reset()
        {
            _guids = null;
        }

        /// <summary>
        /// Adds the Guids of the string; false when a part is not a Guid.
        /// </summary>
        public override bool LoadFromString(string str)
        {
            foreach (var s in str.CommaSeparatedStringToList())
            {
                Guid guid;
                if (!Guid.TryParse(s, out guid))
                    return false;
                AddGuid(guid);
            }
            return true;
        }

        public override string SaveToString()
        {
            return Guids.Select(g => g.ToString()).ToList().ListToCommaSeparatedString();
        }

        public IEnumerator<Guid> GetEnumerator()
        {
            return Guids.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
