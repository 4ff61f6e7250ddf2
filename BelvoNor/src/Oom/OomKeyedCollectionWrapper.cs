/*
 * Lazily builds a dictionary of wrappers keyed by GetKeyForItem. It is filled on first access from
 * EnumInitialContent, which yields nothing unless overridden. Add and TryGetValue both go through
 * Items, so the initial content is loaded before any later addition or lookup.
 */
using System.Collections.Generic;
using System.Linq.Expressions;
using NetOffice;
using NetOffice.OutlookApi;
using Vallenex.Core.Common.Attr;
using NetOffice.OutlookApi.Enums;

namespace BelvoNor.Oom
{
    [NotFrameworkType]
    public abstract class OomKeyedCollectionWrapper<TOomColl, TKey, TOom> : OomObjectWrapper<TOomColl>
    {
        private Dictionary<TKey, OomObjectWrapper<TOom>> _dictionary = null;
        /// <summary>
        /// The first read fills the dictionary. Items that PrivateAdd rejects are skipped silently.
        /// </summary>
        public Dictionary<TKey, OomObjectWrapper<TOom>> Items
        {
            get
            {
                if (_dictionary == null)
                {
                    _dictionary = new Dictionary<TKey, OomObjectWrapper<TOom>>();
                    foreach (TOom oomitem in EnumInitialContent())
                    {
                        PrivateAdd(_dictionary, oomitem);
                    }
                }
                return _dictionary;
            }
        }

        public abstract TKey GetKeyForItem(TOom oom);
        public abstract OomObjectWrapper<TOom> CreateObjectWrapper(TOom oom);

        public OomKeyedCollectionWrapper(OomObject parent, TOomColl oomcoll)
            : base(parent, oomcoll)
        { }

        /// <summary>
        /// Returns false for a null item, a null key or a null wrapper. A key already present makes
        /// Dictionary.Add throw rather than return false.
        /// </summary>
        public bool PrivateAdd(Dictionary<TKey, OomObjectWrapper<TOom>> dictionary, TOom oom)
        {
            if (oom == null)
                return false;

            TKey key = GetKeyForItem(oom);
            if (key == null)
                return false;

            OomObjectWrapper<TOom> wrapper = CreateObjectWrapper(oom);
            if (wrapper == null)
                return false;

            dictionary.Add(key, wrapper);
            return true;
        }

        public bool Add(TOom oom)
        {
            return PrivateAdd(Items, oom);
        }

        /// <summary>
        /// Returns null for a missing key. A null key makes Dictionary.TryGetValue throw.
        /// </summary>
        public OomObjectWrapper<TOom> TryGetValue(TKey key)
        {
            OomObjectWrapper<TOom> result;
            if (!Items.TryGetValue(key, out result))
                return null;

            return result;
        }

        protected virtual IEnumerable<TOom> EnumInitialContent()
        {
            yield break;
        }
    }
}
