using System;
using System.Collections.ObjectModel;

namespace Bratatra.Core.Log
{
	/// <summary>
	/// The user's choice of entries that listeners pass on: an entry passes when its level is
	/// chosen both in LevelFilter and in the filter of its log type. Everything is chosen at first.
	/// </summary>
	public class VLogUserFilter : VLogFilter
	{
		private VLogLevelFilter _levels;
		private VLogTypeFilterCollection _types;

		public VLogLevelFilter LevelFilter
		{
			get { return _levels ?? (_levels = new VLogLevelFilter()); }
		}

		public VLogTypeFilterCollection TypeFilters
		{
			get { return _types ?? (_types = new VLogTypeFilterCollection()); }
		}

		/// <summary>
		/// The filter of a log type, added (all levels chosen) the first time the type is seen.
		/// </summary>
		public VLogTypeLevelFilter GetTypeFilter(Type type)
		{
			string name = type.FullName;
			VLogTypeLevelFilter filter = TypeFilters.TryGetValue(name);
			if (filter == null)
			{
				filter = new VLogTypeLevelFilter { TypeName = name };
				TypeFilters.Add(filter);
			}
			return filter;
		}

		public override bool FilterEntry(VLogEntry entry)
		{
			return LevelFilter.FilterEntry(entry) && GetTypeFilter(entry.Type).FilterEntry(entry);
		}
	}

	/// <summary>
	/// Chosen levels; an entry passes when its level is chosen.
	/// </summary>
	public class VLogLevelFilter : VLogFilter
	{
		private bool _debug = true, _info = true, _warning = true, _error = true;

		public bool Debug { get { return _debug; } set { _debug = value; RaisePropertyChanged(() => Debug); } }
		public bool Info { get { return _info; } set { _info = value; RaisePropertyChanged(() => Info); } }
		public bool Warning { get { return _warning; } set { _warning = value; RaisePropertyChanged(() => Warning); } }
		public bool Error { get { return _error; } set { _error = value; RaisePropertyChanged(() => Error); } }

		public void SetAll(bool value)
		{
			Debug = Info = Warning = Error = value;
		}

		public override bool FilterEntry(VLogEntry entry)
		{
			switch (entry.Level)
			{
				case VLogLevel.Debug: return Debug;
				case VLogLevel.Info: return Info;
				case VLogLevel.Warning: return Warning;
				case VLogLevel.Error: return Error;
			}
			return true;
		}
	}

	/// <summary>
	/// Chosen levels of one log type, named by the type's full name.
	/// </summary>
	public class VLogTypeLevelFilter : VLogLevelFilter
	{
		public string TypeName { get; set; }
	}

	public class VLogTypeFilterCollection : ObservableKeyedCollection<string, VLogTypeLevelFilter>
	{
		protected override string GetKeyForItem(VLogTypeLevelFilter item)
		{
			return item.TypeName;
		}
	}

	/// <summary>
	/// The entries shown in the log viewer.
	/// </summary>
	public class VLogEntries : ObservableCollection<VLogEntry>
	{
	}
}
