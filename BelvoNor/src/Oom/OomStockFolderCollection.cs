/*
 * Records which folders of one store are Outlook default folders, keyed by folder EntryID. A
 * folder can then be looked up by identity or by default folder type and mapped to a folder kind.
 */
#region

using System;
using NetOffice.OutlookApi;
using NetOffice.OutlookApi.Enums;
using Bratatra.Core;
using Vallenex.Core.Common.Model;

#endregion

namespace BelvoNor.Oom
{
	#region

	#endregion

	public class OomStockFolderCollection : ObservableKeyedCollection<string, OomStockFolder>
	{
		#region Static Methods

		public static OomStockFolderCollection LoadStockFolders(Store store)
		{
			var collection = new OomStockFolderCollection();
			if (store == null)
				return collection;

			// Every OlDefaultFolders value is tried; values for which no folder is returned are
			// skipped, and each folder is disposed once its EntryID is read.
			var values = Enum.GetValues(typeof (OlDefaultFolders));
			foreach (OlDefaultFolders enumvalue in values)
			{
				using (var folder = OomStoreHelper.GetDefaultFolder(store, enumvalue))
				{
					if (folder == null)
						continue;

					collection.Add(new OomStockFolder(folder.EntryID, enumvalue));
				}
			}

			return collection;
		}

		#endregion

		#region Methods

		public OomStockFolder TryGetStockFolder(MAPIFolder folder)
		{
			if (folder == null)
				return null;

			OomStockFolder result;

			// Folders that are not default folders of the store are missing from the keys and give
			// null.
			if (!TryGetValue(folder.EntryID, out result))
				return null;

			return result;
		}

		public OomStockFolder TryGetStockFolder(OlDefaultFolders type)
		{
			// A linear scan that returns the first entry of that type, or null.
			foreach (var match in this)
			{
				if (match.Type == type)
					return match;
			}

			return null;
		}

		protected override string GetKeyForItem(OomStockFolder item)
		{
			return item.EntryID;
		}

		#endregion
	}

	public class OomStockFolder
	{
		#region Properties

		public string EntryID { get; private set; }

		public OlDefaultFolders Type { get; private set; }

		#endregion

		#region Constructors

		public OomStockFolder(string entryid, OlDefaultFolders type)
		{
			EntryID = entryid;
			Type = type;
		}

		#endregion

		#region Methods

		public ZoominFolderKind ToFolderKind()
		{
			// Only the Inbox maps to EmailInbox; any other type, such as sent mail, becomes
			// EmailOther.
			switch (Type)
			{
				case OlDefaultFolders.olFolderInbox:
					return ZoominFolderKind.EmailInbox;

				default:
					return ZoominFolderKind.EmailOther;
			}
		}

		#endregion
	}
}
