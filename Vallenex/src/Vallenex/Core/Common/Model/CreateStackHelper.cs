/*
 * Builds candidate filters for a new stack from a message's sender, its from-address and its
 * keyword phrases, and merges chosen candidates into one root filter. FromFilters and AboutFilters
 * are each built on first read and then cached, so later edits to the keywords list passed in are
 * not picked up. Each candidate pairs a filter with a display title through AddStackFilter. The
 * static MergeFilters takes at most one from-filter plus any number of about-filters and pools
 * their keywords into a single sorted keyword filter under an AND root.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Mail;

namespace Vallenex.Core.Common.Model
{
    public class CreateStackHelper
    {
        SmtpAddress _sender;
        SmtpAddress _from;
        List<string> _keywords;

        List<AddStackFilter> _fromflts;
        List<AddStackFilter> _aboutflts;


        /// <summary>
        /// The sender must be non-null because FromFilters reads its display name, address and
        /// host, while from may be null.
        /// </summary>
        public CreateStackHelper(SmtpAddress sender, SmtpAddress from, List<string> keywords)
        {
            _sender = sender;
            _from = from;
            _keywords = keywords;
        }

        public List<AddStackFilter> FromFilters
        {
            get
            {
                // The list is built once, and later reads return the same instance, so changes a
                // caller makes to it persist.
                if (_fromflts == null)
                {
                    _fromflts = new List<AddStackFilter>();

                    //add sender filter
                    AddStackFilter f = new AddStackFilter(
                        new FromMessageFilter(_sender, string.Empty, string.Empty, string.Empty), _sender.DisplayName);
                    _fromflts.Add(f);

                    //add from filter
                    if (_from != null && !_from.Equals(_sender))
                    {
                        string fromTitle = _from.DisplayName;
                        if (!fromTitle.Equals(_from.Address))
                        {
                            fromTitle = string.Format("{0} ({1})", fromTitle, _from.Address);
                        }
                        if (!_sender.DisplayName.Equals(_sender.Address))
                        {
                            f.Title = string.Format("{0} ({1})", f.Title, _sender.Address);
                        }
                        _fromflts.Add(new AddStackFilter(
                            new FromMessageFilter(_from, string.Empty, string.Empty, string.Empty), fromTitle));
                    }

                    //add sender host filter
                    _fromflts.Add(new AddStackFilter(
                        new FromHostMessageFilter(_sender),
                        _sender.Host));

                    //add from host filter
                    if (_from != null && !_from.Equals(_sender) && !object.Equals(_from.Host, _sender.Host))
                    {
                        // The from-host entry is skipped when both hosts are equal, so no host
                        // appears twice; object.Equals also handles null hosts.
                        _fromflts.Add(new AddStackFilter(
                            new FromHostMessageFilter(_from),
                            _from.Host));
                    }
                }
                return _fromflts;
            }
        }

        public List<AddStackFilter> AboutFilters
        {
            get
            {
                if (_aboutflts == null)
                {
                    _aboutflts = new List<AddStackFilter>();
                    // Each phrase becomes one filter: "red  apple" splits into ["red","apple"],
                    // with runs of spaces dropped, while the whole phrase stays as its title.
                    foreach (string kw in _keywords)
                    {
                        string[] kw_list = kw.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                        AddStackFilter f = new AddStackFilter(
                            new ContainsKeywordMessageFilter(kw_list), kw);
                        _aboutflts.Add(f);
                    }
                }
                return _aboutflts;
            }
        }

        public static StackFilterBase MergeFilters(
            List<StackFilterBase> from,
            List<StackFilterBase> about)
        {
            // Returns null when either list is null or holds more than one from-filter, since the
            // merged result carries at most one from condition.
            if (from == null || about == null)
            {
                return null;
            }

            if (from.Count > 1)
            {
                return null;
            }

            MessageFilterAnd filter = MessageFilterHelper.CreateRootInstance();
            // An empty from list is allowed and gives a keyword-only filter.
            if (from.Count > 0)
            {
                filter.Add(from[0]);
            }

            List<string> kws = new List<string>();
            foreach (StackFilterBase f in about)
            {
                // Filters in about that are not keyword filters are ignored.
                ContainsKeywordMessageFilter keywordFilter =
                    f as ContainsKeywordMessageFilter;
                if (keywordFilter != null)
                {
                    foreach (string kw in keywordFilter.Keywords)
                    {
                        // Duplicates are dropped with case-sensitive comparison, e.g. ["b","a"]
                        // and ["a","c"] give ["a","b","c"] after sorting.
                        if (!kws.Contains(kw))
                        {
                            kws.Add(kw);
                        }
                    }
                }
            }

            // With no keywords, the root holds only the from-filter, or nothing at all if from was
            // empty too.
            if (kws.Count > 0)
            {
                kws.Sort();
                filter.Add(new ContainsKeywordMessageFilter(kws));
            }
            return filter;
        }
    }

    /// <summary>
    /// Title has a setter because FromFilters rewrites the sender title after the object has been
    /// added.
    /// </summary>
    public class AddStackFilter
    {
        StackFilterBase _filter;
        string _title;
        public AddStackFilter(StackFilterBase filter, string title)
        {
            _filter = filter;
            _title = title;
        }

        public StackFilterBase Filter
        {
            get { return _filter; }
        }

        public string Title
        {
            get { return _title; }
            set { _title = value; }
        }
    }
}
