/*
 * Builds and keeps alive a live Outlook search over an account's mail, plus the classes that turn
 * filter trees into DASL strings. OomMailSearch combines summarizer version, cutoff date and, when
 * instant search is on, message class into an AND filter, scoped to the store's root mail folders
 * and their subfolders. It starts the search through the application and saves it as a search
 * folder, rebuilding that folder when it stops responding. OomSearch wraps one Search, registers
 * for its completion by tag and tracks its status. Each filter class renders a DASL fragment: And
 * and Or join their children inside parentheses, and Not wraps a single inner filter.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using Vallenex.Business.Mail;
using BelvoNor.Helpers;
using BelvoNor.Model;

using Bratatra.Framework.Core.Log.Interface;
using NetOffice.OutlookApi;
using NetOffice.OutlookApi.Enums;
using Vallenex.Core.Common.Helper;
using Bratatra.Core.Helper;

namespace BelvoNor.Oom
{
    /// <summary>
    /// Class representing a (live) search using the OOM Search object
    /// </summary>
    public class OomMailSearch : OomDelayedLoadSearchMonitor
    {
        private readonly OomAccount _account;
        private readonly OomStore _store;
        /// <summary>
        /// Built once in the constructor and reused whenever the search or its folder has to be
        /// recreated.
        /// </summary>
        private readonly OomSearchArgs _args;
        private OomSearchFolder _searchFolder;
        private OomSearch _search;

        public OomMailSearch(OomAccount account, OomStore store)
            :base(account)
        {
            _account = account;
            _store = store;
            // CreateSearchArgs reads _store, so _store must be assigned before this call.
            _args = CreateSearchArgs(account);
            Name = "Mail Search";

            // Remove the old search folder.
            try
            {
                // Any leftover search folder named "Vallenex" is deleted before the new search
                // starts; a failure is only logged, so construction still goes ahead.
                using (var folder = OomFolderHelper.FindFolderByName(store.SearchFolders.Folders, "Vallenex"))
                {
                    if (folder != null)
                        folder.Delete();
                }
            }
            catch (Exception e)
            {
                LogManager.Log(e, "Unable to delete the mail search folder");
            }

            // The search starts as soon as the object is constructed, not when the folder is first
            // requested.
            CreateSearch(_args);
        }

        public OomSearchFolder SearchFolder
        {
            get
            {
                // Need to check for folder existance.
                if (_searchFolder != null)
                {
                    try
                    {
                        // Reading Items serves as a liveness probe; if it throws, the cached
                        // folder is no longer usable and is dropped so the block below rebuilds
                        // it. The collection is disposed at once because only the probe matters.
                        var items = _searchFolder.Folder.Items;
                        items.Dispose();
                    }
                    catch (Exception e)
                    {
                        ObjectHelper.NOOP(e);
                        _searchFolder = null;
                    }
                }

                if (_searchFolder == null)
                {
                    if (Search == null) CreateSearch(_args);
                    // The search is saved under the same name the constructor deleted, so there is
                    // at most one such folder per store.
                    _searchFolder = Search.CreateSearchFolder("Vallenex");

                    // hook up UI restore search folder functionality
                    if (_searchFolder != null)
                    {
                        InitializeSearchFolderProperties(_searchFolder);
                        // The move hook cancels any move, so the folder stays where it is.
                        _searchFolder.Folder.BeforeFolderMoveEvent += OnSearchFolderMoved;
                    }
                    else
                    {
                        // On failure an error notification that blocks the UI is pushed and null
                        // is returned; the next access tries again.
                        var n = new ZoominNotification
                            {
                                Style = ZoominNotificationStyle.Error,
                                Flags = ZoominNotificationFlag.BlockUI,
                                Text = "Unable to create main search folder."
                            };
                        n.Push(ZoominNotificationType.Standard);
                    }
                }
                return _searchFolder;
            }
        }

        public OomSearch Search
        {
            get { return _search; }
            private set
            {
                _search = value;
            }
        }

        private void OnSearchFolderMoved(MAPIFolder moveTo, ref bool cancel)
        {
            // The move is always canceled, so the folder and the cached reference stay valid.
            cancel = true;
        }
        
        private void CreateSearch(OomSearchArgs args)
        {
            // The application creates the underlying search from the stored arguments, and the
            // OomSearch wrapper registers its completion callback.
            var search = this._account.OomApplication.CreateSearch(args);
            this.Search = new OomSearch(this, search);
            MonitorSearch(this.Search);
        }

        private void InitializeSearchFolderProperties(OomSearchFolder sfolder)
        {
            if (sfolder == null)
                return;
            
            // For now, the search folder is the console and does not actually display mail items
            // because it would be too slow right now (each item not being pre-filtered).
            OomFolderHelper.SetCustomIcon(sfolder.Folder, Properties.Resources.ZI_16);

            // Disable the 'unread mail' display.
            sfolder.Folder.ShowItemCount = OlShowItemCount.olNoItemCount;
        }

        private Table GetTable()
        {
            if (Search != null)
                return Search.Search.GetTable();
            // Without a live search, the table comes from the search folder, which may trigger the
            // folder rebuild logic above.
            return SearchFolder.Folder.GetTable();
        }

        private OomSearchArgs CreateSearchArgs(OomAccount account)
        {
            OomFilterAnd filter = new OomFilterAnd();
            // The three possible conditions are ANDed into one string of the form "(version AND
            // received AND class)"; the received date goes through FormatValue(DateTime), so a
            // local cutoff is converted to UTC.
            filter.Filters.Add(new OomFilterProp(MetadataProperty.WellKnownId.SummarizerVersion.MAPIProperty, OomFilterCondition.Equal, (int)ZoominSettings.SummarizerVersion));
            filter.Filters.Add(new OomFilterProp(MAPIProperties.EMailDateTimeReceived, OomFilterCondition.GreaterEq, account.SettingsFolder.Setting.CutoffDate));
            
            // Instant search clutters the results
            if(_store.IsInstantSearchEnabled)
                filter.Filters.Add(new OomFilterStartsWith(MAPIProperties.MessageClass, "IPM.Note"));
                
            OomSearchArgs args = new OomSearchArgs();
            // Scopes cover each root mail folder together with all of its subfolders.
            args.SearchSubFolders = true;
            args.Filter = filter;

            foreach (Folder folder in _store.EnumRootMailFolders())
            {
                // Each root folder is added as a scope and its wrapper disposed straight after.
                args.AddScope(folder);
                folder.Dispose();
            }

            return args;
        }
    }

    public class OomSearch : OomObjectWrapper<Search>
    {
        private OomSearchStatus _status;
        private OomSearchResults _results;

        /// <summary>
        /// Initializes a new instance of the OomSearch class.
        /// </summary>
        public OomSearch(OomObject parent, Search search)
            :base(parent, search)
        {
            // Completion callbacks are keyed by the search's Tag; the status stays InProgress
            // until a matching callback arrives.
            OomApplication.SetSearchCompletionCallback(SearchId, HandleSearchComplete);
            _status = OomSearchStatus.InProgress;
        }

        public Search Search
        {
            get { return WrappedObject; }
        }

        public string SearchId
        {
            get { return Search.Tag; }
        }
        
        public OomSearchStatus Status
        {
            get { return _status; }
            private set
            {
                // Assigning the current value does nothing, so PropertyChanged and
                // SearchStatusChanged fire only on a real change, with the old and new status
                // passed in that order.
                if (_status == value) return;
                
                var oldstatus = _status;
                _status = value;
                RaisePropertyChanged(() => Status);
                SearchStatusChanged(oldstatus, value);
            }
        }

        public OomSearchResults Results
        {
            // Results are wrapped on first access and the same wrapper is returned afterwards.
            get { return _results ?? (_results = new OomSearchResults(this, new Results(Search.Results))); }
        }
      
        #region Methods

        public OomSearchFolder CreateSearchFolder(string name)
        {
            // A null or empty name returns null without saving anything.
            if (string.IsNullOrEmpty(name)) return null;
            
            try
            {
                // A null result from Save and any exception are both logged and turn into a null
                // return; nothing propagates to the caller.
                var folder = Search.Save(name);
                
                if(folder == null)
                {
                    LogManager.Log("Saving Search Folder {0} Failed", name);
                    return null;
                }
                
                Folder searchfolder = new Folder(folder);
                return new OomSearchFolder(this, searchfolder);
            }
            catch(Exception e)
            {
                LogManager.Log("Error while saving Search Folder: {1} {0}", e, name);
                ObjectHelper.NOOP(e);
            }

            return null;
        }
        
        public Vallenex.Core.Common.Model.ZoominStringSet GetAllEntryIDs()
        {
            // The live search table is first restricted by the account's cutoff date, and entry
            // IDs are collected only from the remaining rows.
            var restricted = OomMailTableHelper.GetRestrictedTable(Search.GetTable(), GetOomAccount().SettingsFolder.Setting.CutoffDate);
            return OomMailTableHelper.GetAllEntryIDs(restricted);
        }

        #endregion

        #region Event handling
    
        protected void HandleSearchComplete(Search search, OomSearchStatus status)
        {
            // The callback can fire for other searches, so anything whose Tag differs from this
            // search's Tag is ignored.
            if (search.Tag != Search.Tag) return;
            Status = status;
        }

        /// <summary>
        /// Empty by default; derived classes override it to react after Status has already changed.
        /// </summary>
        protected virtual void SearchStatusChanged(OomSearchStatus oldstatus, OomSearchStatus newstatus)
        {
        }

        #endregion
    }

    /// <summary>
    /// Not filter
    /// </summary>
    public class OomFilterNot : OomFilterBase
    {
        private OomFilterBase _inner;
        public OomFilterNot(OomFilterBase inner)
        {
            _inner = inner;
        }

        public OomFilterBase Inner { get { return _inner; } }
        public override string GetFilterStringDASL()
        {
            // A null inner filter renders as an empty string rather than "NOT()".
            if (_inner == null) return string.Empty;
            return string.Format("NOT({0})", _inner.GetFilterStringDASL());
        }
    }
    /// <summary>
    /// Or filter
    /// </summary>
    public class OomFilterOr : OomFilterBase
    {
        private List<OomFilterBase> _filters;

        public List<OomFilterBase> Filters
        {
            get { return _filters ?? (_filters = new List<OomFilterBase>()); }
        }

        public override string GetFilterStringDASL()
        {
            // An empty list renders as an empty string; otherwise children are joined, for example
            // "a" and "b" give "(a OR b)", and a single child gives "(a)".
            if (Filters.Count == 0) return string.Empty;

            var result = new System.Text.StringBuilder();

            foreach (OomFilterBase filter in Filters)
            {
                if (result.Length != 0) result.Append(" OR ");
                result.Append(filter.GetFilterStringDASL());
            }

            return string.Format("({0})", result.ToString());
        }
    }
    /// <summary>
    /// And filter
    /// </summary>
    public class OomFilterAnd : OomFilterBase
    {
        private List<OomFilterBase> _filters;

        public List<OomFilterBase> Filters
        {
            get { return _filters ?? (_filters = new List<OomFilterBase>()); }
        }

        public override string GetFilterStringDASL()
        {
            // Skip over empty collections
            if (Filters.Count == 0) return string.Empty;

            // Children are joined with " AND " and wrapped once, for example "x", "y", "z" give
            // "(x AND y AND z)".
            var result = new System.Text.StringBuilder();

            foreach (OomFilterBase filter in Filters)
            {
                if (result.Length != 0) result.Append(" AND ");
                result.Append(filter.GetFilterStringDASL());
            }
            
            return string.Format("({0})", result.ToString());
        }
    }
    /// <summary>
    /// Filtering a property based on a phrase
    /// </summary>
    public class OomFilterPhraseMatch : OomFilterPropBase
    {
        private string _phrase;
        public OomFilterPhraseMatch(MAPIProperty prop, string phrase)
            : base(prop)
        {
            _phrase = phrase;
        }
        /// <summary>
        /// ci_phrasematch is the DASL content-index operator that matches whole words or phrases.
        /// </summary>
        public override string GetFilterCondition()
        {
            return "ci_phrasematch";
        }
        public override string GetFilterValue()
        {
            return _phrase;
        }
    }
    /// <summary>
    /// Filtering based on the full property of a contact name, just startswith instead of phrase
    /// </summary>
    public class OomFilterStartsWith : OomFilterPropBase
    {
        private string _with;
        public OomFilterStartsWith(MAPIProperty prop, string with)
            : base(prop)
        {
            _with = with;
        }
        public override string GetFilterCondition()
        {
            // ci_startswith is the DASL content-index prefix operator; OomMailSearch uses it with
            // "IPM.Note" to keep results to mail messages.
            return "ci_startswith";
        }
        public override string GetFilterValue()
        {
            return _with;
        }
    }
    /// <summary>
    /// Filtering a property based on a null restriction
    /// </summary>
    public class OomFilterIsNull : OomFilterPropBase
    {
        public OomFilterIsNull(MAPIProperty prop)
            : base(prop)
        { }

        public override string GetFilterCondition()
        {
            return "IS";
        }
        public override string GetFilterValue()
        {
            return "NULL";
        }

        /// <summary>
        /// Overrides the shared rendering and ignores the condition and value members, producing
        /// "&lt;property&gt; IS NULL".
        /// </summary>
        public override string GetFilterStringDASL()
        {
            // Use a different approach, based on 'IS NULL'
            string prop = GetPropertyString();
            return string.Format("{0} IS NULL", prop);
        }
    }
    /// <summary>
    /// Simple filterable property, each of these filters can be used in a chained mType with a whole bunch of other search filters to build out
    /// some high-performance (both client and OOM) search
    /// </summary>
    public class OomFilterProp : OomFilterPropBase
    {
        private OomFilterCondition _cnd;
        private string _value;
        
        public OomFilterProp(MAPIProperty prop, OomFilterCondition cnd, string value)
            : base(prop)
        {
            _cnd = cnd;
            _value = value;
        }

        /// <summary>
        /// The typed constructors format the value to a string and delegate to the string
        /// constructor.
        /// </summary>
        public OomFilterProp(MAPIProperty prop, OomFilterCondition cnd, DateTime value)
            : this(prop, cnd, FormatValue(value))
        { }

        public OomFilterProp(MAPIProperty prop, OomFilterCondition cnd, int value)
            : this(prop, cnd, FormatValue(value))
        { }

        public OomFilterProp(MAPIProperty prop, OomFilterCondition cnd, bool value)
            : this(prop, cnd, FormatValue(value))
        { }

        /// <summary>
        /// Only Local values are converted to UTC; Utc and Unspecified values are left unchanged.
        /// The "g" format gives short date plus short time in the current culture, so seconds are
        /// dropped.
        /// </summary>
        public static string FormatValue(DateTime value)
        {
            // The search expects a UTC datetime
            if (value.Kind == DateTimeKind.Local)
                value = value.ToUniversalTime();
            return value.ToString("g");
        }
        public static string FormatValue(bool value)
        {
            return value == false ? "0" : "1";
        }
        public static string FormatValue(int value)
        {
            // Uses the current culture's integer formatting.
            return value.ToString();
        }
        public override string GetFilterCondition()
        {
            // Contains maps to LIKE, and the value is passed through unchanged, so any wildcards
            // must already be in it; a condition with no case returns null.
            switch (_cnd)
            {
                case OomFilterCondition.Equal: return "=";
                case OomFilterCondition.NotEqual: return "<>";
                case OomFilterCondition.Greater: return ">";
                case OomFilterCondition.GreaterEq: return ">=";
                case OomFilterCondition.Lower: return "<";
                case OomFilterCondition.LowerEq: return "<=";
                case OomFilterCondition.Contains: return "LIKE";
            }
            return null;
        }
        public override string GetFilterValue()
        {
            return _value;
        }
    }
}
