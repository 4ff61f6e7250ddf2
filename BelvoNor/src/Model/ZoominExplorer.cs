using System;
using Vallenex.Core.Common.Model;

namespace BelvoNor.Model
{
    /// <summary>
    /// Model side of an Outlook explorer window: the account, box and stack it shows.
    /// </summary>
    public class ZoominExplorer : ZoominModelObject
    {
        private bool _isactive;
        private ZoominAccount _account;
        private ZoominBox _box;
        private ZoominStack _stack;
        private bool _searchfolder;

        public ZoominExplorer(Guid explorerid)
        {
            ExplorerID = explorerid;
        }

        public Guid ExplorerID { get; private set; }

        public bool IsActive
        {
            get { return _isactive; }
            set { _isactive = value; RaisePropertyChanged(() => IsActive); }
        }

        public ZoominAccount ActiveAccount
        {
            get { return _account; }
            set { _account = value; RaisePropertyChanged(() => ActiveAccount); }
        }

        public ZoominBox ActiveBox
        {
            get { return _box; }
            set { _box = value; RaisePropertyChanged(() => ActiveBox); }
        }

        public ZoominStack ActiveStack
        {
            get { return _stack; }
            set { _stack = value; RaisePropertyChanged(() => ActiveStack); }
        }

        public bool IsSearchFolderSelected
        {
            get { return _searchfolder; }
            set { _searchfolder = value; RaisePropertyChanged(() => IsSearchFolderSelected); }
        }
    }

    /// <summary>
    /// Explorers keyed by id; setting ActiveExplorer marks it active and the previous one not.
    /// </summary>
    public class ZoominExplorerCollection : ZoominKeyedCollection<Guid, ZoominExplorer>
    {
        private ZoominExplorer _active;

        public ZoominExplorer ActiveExplorer
        {
            get { return _active; }
            set
            {
                if (_active == value)
                    return;
                if (_active != null)
                    _active.IsActive = false;
                _active = value;
                if (_active != null)
                    _active.IsActive = true;
                RaisePropertyChanged(() => ActiveExplorer);
            }
        }

        protected override Guid GetKeyForItem(ZoominExplorer item)
        {
            return item.ExplorerID;
        }
    }
}
