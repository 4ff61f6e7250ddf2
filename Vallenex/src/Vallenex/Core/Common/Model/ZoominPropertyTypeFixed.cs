/*
 * A set of strings that can be reset and that is saved to or loaded from one comma-separated
 * string through the ZoominStringProperty contract. The HashSet behind it is created lazily on
 * first access through Strings, and Reset drops it, so the set reads as empty until it is next
 * used.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Vallenex.Core.Utilities;

namespace Vallenex.Core.Common.Model {
    public abstract class ZoominStringProperty {

        public abstract void Reset();
        public abstract bool LoadFromString(string str);
        public abstract string SaveToString();
    }

    public class ZoominStringSet : ZoominStringProperty, IEnumerable<string> {

        HashSet<string> _strings;

        public ZoominStringSet() {

        }
        /// <summary>
        /// A null sequence leaves the set empty; duplicates collapse, since the HashSet keeps one
        /// copy of each string.
        /// </summary>
        public ZoominStringSet(IEnumerable<string> strings) {

            if (strings == null)
                return;

            foreach (var s in strings) {
                this.AddString(s);
            }
        }

        public HashSet<string> Strings {
            get {
                return _strings ?? (_strings = new HashSet<string>());
            }
        }
        public int Count {
            get {
                // Reads the field so that counting does not create the set.
                if (_strings == null)
                    return 0;

                return _strings.Count;
            }
        }

        #region METHODS
        public bool AddString(string str) {
            return this.Strings.Add(str);
        }
        public bool ContainsString(string str) {
            return this.Strings.Contains(str);
        }
        public bool RemoveString(string str) {
            return this.Strings.Remove(str);
        }

        public List<string> ToList() {

            return this.Strings.ToList();
        }

        /// <summary>
        /// Splits the strings into sets holding at most count strings each.
        /// </summary>
        /// <returns></returns>
        public List<ZoominStringSet> BreakInBatches(int count) {

            if (count < 1)
                throw new ArgumentOutOfRangeException("Count must be a positive value");

            List<ZoominStringSet> sets = new List<ZoominStringSet>();

            ZoominStringSet batch = null;
            foreach (string email in this.Strings) {

                // A new batch starts when none exists or the current one is full: five strings
                // with count 2 give batches of 2, 2 and 1, and an empty set gives an empty list.
                // Which strings share a batch follows HashSet enumeration order, which is not
                // defined.
                if (batch == null || batch.Strings.Count >= count) {
                    batch = new ZoominStringSet();
                    sets.Add(batch);
                }

                batch.AddString(email);
            }

            return sets;
        }

        public bool ContentEquals(ZoominStringSet set) {

            if (set == null)
                return false;

            // Equal counts plus containment of every string decide equality, using the HashSet
            // default comparer, which is ordinal and case-sensitive.
            if (set.Strings.Count != this.Strings.Count)
                return false;

            foreach (var str in this.Strings) {
                if (!set.ContainsString(str))
                    return false;
            }

            foreach (var str in set.Strings) {
                if (!this.ContainsString(str))
                    return false;
            }

            return true;
        }
        #endregion METHODS

        public override void Reset() {
            this._strings = null;
        }

        public override bool LoadFromString(string str) {

            // Loaded strings are added to whatever is already present; call Reset first to replace
            // the contents.
            foreach (var i in str.CommaSeparatedStringToList())
                this.AddString(i);

            return true;
        }

        public override string SaveToString() {
            return this.Strings.ToList().ListToCommaSeparatedString();
        }

        #region IENUMERABLE
        public IEnumerator<string> GetEnumerator() {
            // The HashSet's struct enumerator is boxed and cast to the generic interface it
            // implements.
            return (IEnumerator<string>)this.Strings.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() {
            return this.Strings.GetEnumerator();
        }
        #endregion IENUMERABLE
    }
}
