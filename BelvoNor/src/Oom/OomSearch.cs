/*
 * Describes an Outlook advanced search. OomSearchArgs gathers folder paths as the scope, an
 * optional filter and a fresh search id, and renders them into the scope and filter strings that
 * OomApplication.CreateSearch passes to Outlook. OomSearchFolders deletes a search folder found by
 * name and ignores any failure.
 */
using System;
using System.Collections.Generic;
using System.Text;
using NetOffice.OutlookApi.Enums;
using Bratatra.Core.Log;

using NetOffice.OutlookApi;
using Vallenex.Core.Common.Helper;
using Bratatra.Core.Helper;

namespace BelvoNor.Oom
{
    public class OomSearchArgs
    {
        List<string> _scope;
        OomFilterBase _filter;
        /// <summary>
        /// A new GUID for each instance, so every args object has a distinct id to serve as the
        /// search Tag and the callback key.
        /// </summary>
        string _searchid = Guid.NewGuid().ToString();

        public OomSearchArgs()
        {
        }

        public string SearchId
        {
            get { return _searchid; }
        }

        public bool SearchSubFolders { get; set; }

        public List<string> Scope
        {
            get { return _scope ?? (_scope = new List<string>()); }
        }

        public OomFilterBase Filter
        {
            get { return _filter; }
            set { _filter = value; }
        }

        /// <summary>
        /// Rejects a null folder by returning false. Otherwise it appends the folder's full path,
        /// even if that path is already in the list.
        /// </summary>
        public bool AddScope(Folder folder)
        {
            if (folder == null)
            {
                return false;
            }

            Scope.Add(folder.FolderPath);
            return true;
        }

        public string GetScopeString()
        {
            StringBuilder sb = new StringBuilder();
            foreach (string folder in Scope)
            {
                AddScopeFolder(sb, folder);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Returns null when no filter is set, and that null reaches ToString and the search call.
        /// </summary>
        public string GetFiltersString(OomQueryLanguage language)
        {
            if (_filter == null)
            {
                return null;
            }
            return _filter.GetFilterString(language);
        }

        public override string ToString()
        {
            return string.Format("Search: {0} | {1}", GetFiltersString(OomQueryLanguage.DASL), GetScopeString());
        }

        /// <summary>
        /// Separates entries with commas and wraps each path in single quotes, doubling any quote
        /// inside it. For example, the paths \Inbox and \It's become '\Inbox','\It''s'.
        /// </summary>
        private void AddScopeFolder(StringBuilder sb, string folder)
        {
            if (sb.Length != 0)
            {
                sb.Append(",");
            }
            sb.Append(string.Format("'{0}'", folder.Replace("'", "''")));
        }

        private void AddFilterString(StringBuilder sb, string filter)
        {
            if (sb.Length != 0)
            {
                sb.Append(" ");
            }
            sb.Append(filter);
        }
    }

    public class OomSearchFolder : OomFolder
    {
        public OomSearchFolder(OomObject parent, Folder folder)
            : base(parent, folder)
        {
        }
    }

    public class OomSearchFolders : OomFolders
    {
        public OomSearchFolders(OomObject parent, Folders folders)
            : base(parent, folders)
        {
        }

        /// <summary>
        /// Looks the folder up by name among this wrapper's folders and returns quietly if there is
        /// none. Any exception from Delete is swallowed, and the using block disposes the folder
        /// either way.
        /// </summary>
        public void DeleteSearchFolder(string name)
        {
            using (Folder folder = OomFolderHelper.FindFolderByName(Folders, name))
            {
                if (folder == null)
                    return;
                try
                {
                    folder.Delete();
                }
                catch (Exception ex)
                {
                    ObjectHelper.NOOP(ex);
                }
            }
        }
    }
}
