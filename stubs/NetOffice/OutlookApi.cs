// Stand-in for NetOffice's Outlook API: an in-memory Outlook (session, stores, folders, items, windows), no COM.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using NetOffice.OfficeApi;
using NetOffice.OutlookApi.Enums;

namespace NetOffice.OutlookApi
{
	public delegate void Application_NewMailEventHandler();
	public delegate void Application_NewMailExEventHandler(string EntryIDCollection);
	public delegate void Application_QuitEventHandler();
	public delegate void Application_StartupEventHandler();
	public delegate void Application_MAPILogonCompleteEventHandler();
	public delegate void Application_AdvancedSearchCompleteEventHandler(Search SearchObject);
	public delegate void Application_AdvancedSearchStoppedEventHandler(Search SearchObject);
	public delegate void Application_ItemSendEventHandler(object Item, ref bool Cancel);
	public delegate void Application_ItemLoadEventHandler(object Item);
	public delegate void Application_ReminderEventHandler(object Item);
	public delegate void Application_OptionsPagesAddEventHandler(PropertyPages Pages);
	public delegate void Application_ContextMenuCloseEventHandler(OlContextMenu ContextMenu);
	public delegate void Application_BeforeFolderSharingDialogEventHandler(MAPIFolder FolderToShare, ref bool Cancel);
	public delegate void Application_AttachmentContextMenuDisplayEventHandler(CommandBar CommandBar, AttachmentSelection Attachments);
	public delegate void Application_FolderContextMenuDisplayEventHandler(CommandBar CommandBar, MAPIFolder Folder);
	public delegate void Application_ItemContextMenuDisplayEventHandler(CommandBar CommandBar, Selection Selection);
	public delegate void Application_ShortcutContextMenuDisplayEventHandler(CommandBar CommandBar, OutlookBarShortcut Shortcut);
	public delegate void Application_StoreContextMenuDisplayEventHandler(CommandBar CommandBar, Store Store);
	public delegate void Application_ViewContextMenuDisplayEventHandler(CommandBar CommandBar, View View);
	public delegate void Explorer_SelectionChangeEventHandler();
	public delegate void Explorer_ActivateEventHandler();
	public delegate void Explorer_CloseEventHandler();
	public delegate void Explorer_FolderSwitchEventHandler();
	public delegate void Explorer_BeforeFolderSwitchEventHandler(object NewFolder, ref bool Cancel);
	public delegate void Explorers_NewExplorerEventHandler(_Explorer Explorer);
	public delegate void Inspectors_NewInspectorEventHandler(_Inspector Inspector);
	public delegate void Inspector_ActivateEventHandler();
	public delegate void Inspector_DeactivateEventHandler();
	public delegate void Inspector_CloseEventHandler();
	public delegate void Inspector_AttachmentSelectionChangeEventHandler();
	public delegate void Inspector_BeforeMaximizeEventHandler(ref bool Cancel);
	public delegate void Inspector_BeforeMinimizeEventHandler(ref bool Cancel);
	public delegate void Inspector_BeforeMoveEventHandler(ref bool Cancel);
	public delegate void Inspector_BeforeSizeEventHandler(ref bool Cancel);
	public delegate void Inspector_PageChangeEventHandler(ref string ActivePageName);
	public delegate void Folders_FolderAddEventHandler(MAPIFolder Folder);
	public delegate void Folders_FolderChangeEventHandler(MAPIFolder Folder);
	public delegate void Folders_FolderRemoveEventHandler();
	public delegate void Folder_BeforeFolderMoveEventHandler(MAPIFolder MoveTo, ref bool Cancel);
	public delegate void Folder_BeforeItemMoveEventHandler(object Item, MAPIFolder MoveTo, ref bool Cancel);
	public delegate void Items_ItemAddEventHandler(object Item);
	public delegate void Items_ItemChangeEventHandler(object Item);
	public delegate void Items_ItemRemoveEventHandler();

	internal static class Mem
	{
		private const string ProptagPrefix = "http://schemas.microsoft.com/mapi/proptag/0x";
		private static readonly Dictionary<string, string> Aliases = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
		{
			{ "0037", "Subject" }, { "001A", "MessageClass" }, { "1090", "FlagStatus" },
			{ "urn:schemas:httpmail:datereceived", "ReceivedTime" },
		};

		internal static string NewId() => "00000000" + Guid.NewGuid().ToString("N").ToUpperInvariant();
		internal static COMException Fail(string message) => new COMException(message, unchecked((int)0x8004010F));
		internal static string Hex(byte[] b) => b == null ? null : BitConverter.ToString(b).Replace("-", "");
		internal static byte[] Bytes(string hex) => Enumerable.Range(0, hex.Length / 2).Select(i => Convert.ToByte(hex.Substring(i * 2, 2), 16)).ToArray();

		// The property id of a proptag schema name ("0037" for .../proptag/0x0037001F), else null.
		internal static string Tag(string name) =>
			name != null && name.Length >= ProptagPrefix.Length + 4 && name.StartsWith(ProptagPrefix, StringComparison.OrdinalIgnoreCase)
				? name.Substring(ProptagPrefix.Length, 4).ToUpperInvariant() : null;

		// Proptags are keyed by id whatever their type suffix; Outlook's built-in properties by their Outlook
		// name. Dates of built-in properties are held in local time and read through schema names in UTC.
		internal static string Key(string name, out bool utc)
		{
			var tag = Tag(name);
			var known = Aliases.TryGetValue(tag ?? name ?? "", out var alias);
			utc = known && alias == "ReceivedTime";
			return known ? alias : tag != null ? ProptagPrefix + tag : name;
		}

		internal static object Value(COMObject o, string name)
		{
			try { return o.Prop(name); }
			catch (COMException) { return null; }
		}

		internal static _NameSpace Session(COMObject item) => (item.Get("Parent") as MAPIFolder)?.F.store?.session;

		internal static COMObject NewItem(MAPIFolder folder, object type)
		{
			COMObject item;
			if ((OlItemType)type == OlItemType.olMailItem)
			{
				item = new MailItem();
				item.Set("MessageClass", "IPM.Note");
				item.Set("UnRead", false);
				item.Set("ReceivedTime", DateTime.Now);
			}
			else // the add-in adds only mail and contact items
			{
				item = new ContactItem();
				item.Set("MessageClass", "IPM.Contact");
			}
			item.Set("Parent", folder.F);
			return item;
		}

		// A first save puts the item into its folder (ItemAdd, and NewMailEx for mail arriving in an
		// Inbox); later saves raise ItemChange.
		internal static void Save(COMObject item)
		{
			var k = item.K;
			var f = ((MAPIFolder)k.Get("Parent")).F;
			if (f.deleted) throw Fail("The folder has been deleted.");
			if (k.Get("EntryID") == null) k.Set("EntryID", NewId());
			if (f.list.Contains(k))
			{
				f.ItemsC.Ev<Items_ItemChangeEventHandler>("ItemChange")?.Invoke(k);
				return;
			}
			f.list.Add(k);
			f.ItemsC.Ev<Items_ItemAddEventHandler>("ItemAdd")?.Invoke(k);
			var store = f.store;
			if (k is MailItem && store != null && store.defaults.TryGetValue(OlDefaultFolders.olFolderInbox, out var inbox) && inbox == f)
				store.session?.app?.Ev<Application_NewMailExEventHandler>("NewMailEx")?.Invoke((string)k.Get("EntryID"));
		}

		// Moves the item to dest (null: deletes it), raising BeforeItemMove on the folder it leaves.
		internal static object Move(COMObject item, MAPIFolder dest)
		{
			var k = item.K;
			var src = ((MAPIFolder)k.Get("Parent")).F;
			if (src.list.Contains(k))
			{
				var cancel = false;
				src.Ev<Folder_BeforeItemMoveEventHandler>("BeforeItemMove")?.Invoke(k, dest?.F, ref cancel);
				if (cancel) return k;
				src.list.Remove(k);
				src.ItemsC.Ev<Items_ItemRemoveEventHandler>("ItemRemove")?.Invoke();
			}
			if (dest == null) return k;
			k.Set("Parent", dest.F);
			Save(k);
			return k;
		}

		internal static void Delete(COMObject item)
		{
			var f = ((MAPIFolder)item.Get("Parent")).F;
			MAPIFolder bin = null;
			f.store?.defaults.TryGetValue(OlDefaultFolders.olFolderDeletedItems, out bin);
			Move(item, bin == f ? null : bin);
		}

		internal static AddressEntry Entry(_NameSpace session, string name)
		{
			var e = session?.book.Values.FirstOrDefault(x => string.Equals(x.Address, name, StringComparison.OrdinalIgnoreCase)
				|| string.Equals(x.Name, name, StringComparison.OrdinalIgnoreCase));
			if (e != null) return e;
			e = new AddressEntry { Address = name, Name = name };
			if (session != null) session.book[e.ID] = e;
			return e;
		}

		internal static MAPIFolder Find(_NameSpace session, string path) =>
			session.Stores.list.SelectMany(s => s.root.Tree()).FirstOrDefault(f => string.Equals(f.FolderPath, path, StringComparison.OrdinalIgnoreCase))
				?? throw Fail("The folder \"" + path + "\" cannot be found.");
	}

	public class _Application : COMObject
	{
		internal _Application() { }
		public _Application(COMObject parentObject, object comProxy) : base(parentObject, comProxy) { }

		public Application Application => As<Application>();
	}

	public class Application : _Application
	{
		private _NameSpace _session;
		private Explorers _explorers;
		private Inspectors _inspectors;

		public Application()
		{
			_session = new _NameSpace { app = this };
			_explorers = new Explorers();
			_inspectors = new Inspectors();
		}
		public Application(COMObject parentObject, object comProxy) : base(parentObject, comProxy) { }

		private Application A => As<Application>();
		public _NameSpace Session => A._session;
		public Explorers Explorers => A._explorers;
		public Inspectors Inspectors => A._inspectors;
		public string Version => "15.0.0.0";

		public _Explorer ActiveExplorer() => A._explorers.list.FirstOrDefault();

		// Runs the search at once; its completion is reported later, as Outlook does, on the caller's
		// synchronization context (or a worker when there is none).
		public Search AdvancedSearch(string Scope, object Filter, object SearchSubFolders, object Tag)
		{
			var scope = (Scope ?? "").Split(',').Select(s => s.Trim().Trim('\'', '"').Replace("''", "'")).Where(s => s.Length > 0)
				.Select(p => Mem.Find(A._session, p)).ToList();
			var search = new Search(scope, new DaslFilter(Filter as string), SearchSubFolders is bool b && b, Tag as string);
			var app = A;
			void Complete() => app.Ev<Application_AdvancedSearchCompleteEventHandler>("AdvancedSearchComplete")?.Invoke(search);
			var context = SynchronizationContext.Current;
			if (context != null) context.Post(_ => Complete(), null);
			else Task.Delay(50).ContinueWith(_ => Complete());
			return search;
		}

		public event Application_NewMailEventHandler NewMailEvent { add => On("NewMail", value, true); remove => On("NewMail", value, false); }
		public event Application_NewMailExEventHandler NewMailExEvent { add => On("NewMailEx", value, true); remove => On("NewMailEx", value, false); }
		public event Application_QuitEventHandler QuitEvent { add => On("Quit", value, true); remove => On("Quit", value, false); }
		public event Application_StartupEventHandler StartupEvent { add => On("Startup", value, true); remove => On("Startup", value, false); }
		public event Application_MAPILogonCompleteEventHandler MAPILogonCompleteEvent { add => On("MAPILogonComplete", value, true); remove => On("MAPILogonComplete", value, false); }
		public event Application_AdvancedSearchCompleteEventHandler AdvancedSearchCompleteEvent { add => On("AdvancedSearchComplete", value, true); remove => On("AdvancedSearchComplete", value, false); }
		public event Application_AdvancedSearchStoppedEventHandler AdvancedSearchStoppedEvent { add => On("AdvancedSearchStopped", value, true); remove => On("AdvancedSearchStopped", value, false); }
		public event Application_ItemSendEventHandler ItemSendEvent { add => On("ItemSend", value, true); remove => On("ItemSend", value, false); }
		public event Application_ItemLoadEventHandler ItemLoadEvent { add => On("ItemLoad", value, true); remove => On("ItemLoad", value, false); }
		public event Application_ReminderEventHandler ReminderEvent { add => On("Reminder", value, true); remove => On("Reminder", value, false); }
		public event Application_OptionsPagesAddEventHandler OptionsPagesAddEvent { add => On("OptionsPagesAdd", value, true); remove => On("OptionsPagesAdd", value, false); }
		public event Application_ContextMenuCloseEventHandler ContextMenuCloseEvent { add => On("ContextMenuClose", value, true); remove => On("ContextMenuClose", value, false); }
		public event Application_BeforeFolderSharingDialogEventHandler BeforeFolderSharingDialogEvent { add => On("BeforeFolderSharingDialog", value, true); remove => On("BeforeFolderSharingDialog", value, false); }
		public event Application_AttachmentContextMenuDisplayEventHandler AttachmentContextMenuDisplayEvent { add => On("AttachmentContextMenuDisplay", value, true); remove => On("AttachmentContextMenuDisplay", value, false); }
		public event Application_FolderContextMenuDisplayEventHandler FolderContextMenuDisplayEvent { add => On("FolderContextMenuDisplay", value, true); remove => On("FolderContextMenuDisplay", value, false); }
		public event Application_ItemContextMenuDisplayEventHandler ItemContextMenuDisplayEvent { add => On("ItemContextMenuDisplay", value, true); remove => On("ItemContextMenuDisplay", value, false); }
		public event Application_ShortcutContextMenuDisplayEventHandler ShortcutContextMenuDisplayEvent { add => On("ShortcutContextMenuDisplay", value, true); remove => On("ShortcutContextMenuDisplay", value, false); }
		public event Application_StoreContextMenuDisplayEventHandler StoreContextMenuDisplayEvent { add => On("StoreContextMenuDisplay", value, true); remove => On("StoreContextMenuDisplay", value, false); }
		public event Application_ViewContextMenuDisplayEventHandler ViewContextMenuDisplayEvent { add => On("ViewContextMenuDisplay", value, true); remove => On("ViewContextMenuDisplay", value, false); }
	}

	public class _NameSpace : COMObject
	{
		internal Application app;
		internal readonly Dictionary<string, AddressEntry> book = new Dictionary<string, AddressEntry>(StringComparer.OrdinalIgnoreCase);

		internal _NameSpace() { Stores = new Stores { session = this }; }

		public Accounts Accounts { get; } = new Accounts();
		public Stores Stores { get; }

		public bool CompareEntryIDs(string FirstEntryID, string SecondEntryID) => string.Equals(FirstEntryID, SecondEntryID, StringComparison.OrdinalIgnoreCase);
		public Recipient CreateRecipient(string RecipientName) => new Recipient(Mem.Entry(this, RecipientName));
		public AddressEntry GetAddressEntryFromID(string ID) => book.TryGetValue(ID, out var e) ? e : throw Mem.Fail("The address entry cannot be found.");

		public object GetItemFromID(string EntryIDItem, object EntryIDStore = null) =>
			Stores.list.Where(s => EntryIDStore == null || string.Equals(s.StoreID, EntryIDStore as string, StringComparison.OrdinalIgnoreCase))
				.SelectMany(s => s.root.Tree()).SelectMany(f => f.list)
				.FirstOrDefault(i => string.Equals(i.Get("EntryID") as string, EntryIDItem, StringComparison.OrdinalIgnoreCase))
				?? throw Mem.Fail("The item cannot be found.");

		// Nothing to synchronize: every change is already in the stores.
		public void SendAndReceive(bool showProgressDialog) { }
	}

	public class Account : COMObject
	{
		public OlAccountType AccountType { get; set; }
		public string DisplayName { get; set; }
		public string UserName { get; set; }
		public string SmtpAddress { get; set; }
		public Store DeliveryStore { get; set; }
		public OlExchangeConnectionMode ExchangeConnectionMode { get; set; }
		public string ExchangeMailboxServerName { get; set; }
		public string ExchangeMailboxServerVersion { get; set; }
		public Recipient CurrentUser => new Recipient(new AddressEntry { Address = SmtpAddress, Name = DisplayName ?? UserName });
	}

	public class Accounts : COMObject, IEnumerable
	{
		internal readonly List<Account> list = new List<Account>();
		public void Add(Account account) => list.Add(account);
		public IEnumerator GetEnumerator() => list.GetEnumerator();
	}

	public class Stores : COMObject, IEnumerable
	{
		internal _NameSpace session;
		internal readonly List<Store> list = new List<Store>();
		public void Add(Store store) { store.session = session; list.Add(store); }
		public IEnumerator GetEnumerator() => list.GetEnumerator();
	}

	public class Store : COMObject
	{
		internal _NameSpace session;
		internal readonly Folder root, searchRoot;
		internal readonly Dictionary<OlDefaultFolders, MAPIFolder> defaults = new Dictionary<OlDefaultFolders, MAPIFolder>();

		// A new store holds its root folder, the usual default folders and the parent of its search folders.
		public Store(string displayName)
		{
			DisplayName = displayName;
			StoreID = Mem.NewId();
			root = new Folder(displayName, this, null, "IPM.Note");
			searchRoot = new Folder("Search Folders", this, root, "IPM.Note");
			var names = new[] { "Deleted Items", "Outbox", "Sent Items", "Inbox", "Calendar", "Contacts", "Drafts" };
			var kinds = new[] { OlDefaultFolders.olFolderDeletedItems, OlDefaultFolders.olFolderOutbox, OlDefaultFolders.olFolderSentMail,
				OlDefaultFolders.olFolderInbox, OlDefaultFolders.olFolderCalendar, OlDefaultFolders.olFolderContacts, OlDefaultFolders.olFolderDrafts };
			for (var i = 0; i < names.Length; i++)
				defaults[kinds[i]] = root.Folders.Add(names[i], kinds[i]);
		}

		public string DisplayName { get; }
		public string StoreID { get; }
		public OlExchangeStoreType ExchangeStoreType { get; set; } = OlExchangeStoreType.olNotExchange;
		public bool IsInstantSearchEnabled { get; }

		public MAPIFolder GetDefaultFolder(OlDefaultFolders FolderType) =>
			defaults.TryGetValue(FolderType, out var f) ? f : throw Mem.Fail("The store has no default folder " + FolderType + ".");
		public MAPIFolder GetRootFolder() => root;
		public Folders GetSearchFolders() => searchRoot.Folders;
	}

	public class Recipient : COMObject
	{
		internal Recipient(AddressEntry entry) { AddressEntry = entry; }
		public AddressEntry AddressEntry { get; }
		public string Address => AddressEntry.Address;
		public string Name => AddressEntry.Name;
		public int Type { get; } = (int)OlMailRecipientType.olTo;
	}

	public class Recipients : COMObject, IEnumerable
	{
		internal COMObject mail;
		internal readonly List<Recipient> list = new List<Recipient>();
		public Recipient Add(string Name) { var r = new Recipient(Mem.Entry(Mem.Session(mail), Name)); list.Add(r); return r; }
		public IEnumerator GetEnumerator() => list.GetEnumerator();
	}

	public class AddressEntry : COMObject
	{
		internal AddressEntry() { }
		public string ID { get; } = Mem.NewId();
		public string Address { get; set; }
		public string Name { get; set; }
		public OlAddressEntryUserType AddressEntryUserType { get; } = OlAddressEntryUserType.olSmtpAddressEntry;
		public AddressEntries Members => null;
		public PropertyAccessor PropertyAccessor => new PropertyAccessor(this);
		public ExchangeUser GetExchangeUser() => AddressEntryUserType == OlAddressEntryUserType.olSmtpAddressEntry ? null : new ExchangeUser(this);
	}

	public class AddressEntries : COMObject, IEnumerable
	{
		internal readonly List<AddressEntry> list = new List<AddressEntry>();
		public IEnumerator GetEnumerator() => list.GetEnumerator();
	}

	// The Exchange side of an address entry: its SMTP address is the entry's PR_SMTP_ADDRESS.
	public class ExchangeUser : COMObject
	{
		private readonly AddressEntry _entry;
		internal ExchangeUser(AddressEntry entry) { _entry = entry; }
		public string PrimarySmtpAddress => Mem.Value(_entry, "http://schemas.microsoft.com/mapi/proptag/0x39FE001F") as string;
		public PropertyAccessor PropertyAccessor => _entry.PropertyAccessor;
	}

	public class PropertyAccessor : COMObject
	{
		private readonly COMObject _owner;
		internal PropertyAccessor(COMObject owner) { _owner = owner.K; }

		public object GetProperty(string SchemaName) => _owner.Prop(SchemaName);
		public void SetProperty(string SchemaName, object Value) => _owner.SetProp(SchemaName, Value);
		public void DeleteProperty(string SchemaName)
		{
			if (!_owner.Bag.Remove(Mem.Key(SchemaName, out _))) throw Mem.Fail("The property \"" + SchemaName + "\" cannot be found.");
		}
		public string BinaryToString(object Value) => Mem.Hex(Value as byte[]) ?? throw new ArgumentException("Not a binary value.");
		public DateTime LocalTimeToUTC(DateTime Value) => Value.ToUniversalTime();
		public DateTime UTCToLocalTime(DateTime Value) => DateTime.SpecifyKind(Value, DateTimeKind.Utc).ToLocalTime();
	}

	public class MAPIFolder : COMObject
	{
		internal string name, messageClass;
		internal Store store;
		internal MAPIFolder parent;
		internal readonly List<COMObject> list = new List<COMObject>();
		internal Folders subs;
		internal Items items;
		internal _Views views;
		internal View current;
		internal Search search;
		internal bool deleted;
		internal object icon;
		internal OlShowItemCount showItemCount = OlShowItemCount.olShowUnreadItemCount;
		internal UserDefinedProperties udps;

		internal MAPIFolder() { }
		public MAPIFolder(COMObject parentObject, object comProxy) : base(parentObject, comProxy) { }

		internal MAPIFolder F => As<MAPIFolder>();
		internal Items ItemsC => F.items ?? (F.items = new Items(F));
		internal IEnumerable<COMObject> Contents() => F.search != null ? F.search.Matches() : F.list;
		internal IEnumerable<MAPIFolder> Tree() => new[] { F }.Concat(F.subs.list.SelectMany(s => s.Tree()));

		public string Name => F.name;
		public string EntryID => Get("EntryID") as string;
		public string StoreID => F.store.StoreID;
		public string DefaultMessageClass => F.messageClass;
		public string FolderPath => F.parent == null ? "\\\\" + F.name : F.parent.FolderPath + "\\" + F.name;
		public string FullFolderPath => FolderPath;
		public Folders Folders => F.subs;
		public Items Items => F.deleted ? throw Mem.Fail("The folder has been deleted.") : ItemsC;
		public PropertyAccessor PropertyAccessor => new PropertyAccessor(this);

		public void Delete()
		{
			var f = F;
			f.deleted = true;
			f.parent.subs.list.Remove((Folder)f);
			f.parent.subs.Ev<Folders_FolderRemoveEventHandler>("FolderRemove")?.Invoke();
		}
	}

	public class Folder : MAPIFolder
	{
		internal Folder(string name, Store store, MAPIFolder parent, string messageClass)
		{
			this.name = name;
			this.store = store;
			this.parent = parent;
			this.messageClass = messageClass;
			subs = new Folders(this);
			Set("EntryID", Mem.NewId());
		}
		public Folder(MAPIFolder replacedObject) : base(null, replacedObject) { }

		public Store Store => F.store;
		public OlShowItemCount ShowItemCount { get => F.showItemCount; set => F.showItemCount = value; }
		public _Views Views => F.views ?? (F.views = new _Views(F));
		public View CurrentView => F.current ?? Views[1];
		public Table GetTable() => new Table(Contents());
		public void SetCustomIcon(stdole.StdPicture Picture) => F.icon = Picture;
		public UserDefinedProperties UserDefinedProperties => F.udps ?? (F.udps = new UserDefinedProperties());

		public event Folder_BeforeFolderMoveEventHandler BeforeFolderMoveEvent { add => On("BeforeFolderMove", value, true); remove => On("BeforeFolderMove", value, false); }
		public event Folder_BeforeItemMoveEventHandler BeforeItemMoveEvent { add => On("BeforeItemMove", value, true); remove => On("BeforeItemMove", value, false); }
	}

	// The fields a folder declares for its items (OomFolder.RegisterFolderProperty), by name.
	public class UserDefinedProperties : COMObject
	{
		internal readonly List<UserDefinedProperty> list = new List<UserDefinedProperty>();
		public UserDefinedProperty Find(string Name) => list.FirstOrDefault(p => string.Equals(p.Name, Name, StringComparison.OrdinalIgnoreCase));
		public UserDefinedProperty Add(string Name, OlUserPropertyType Type)
		{
			var p = new UserDefinedProperty { Name = Name };
			list.Add(p);
			return p;
		}
	}

	public class UserDefinedProperty : COMObject
	{
		internal UserDefinedProperty() { }
		public string Name { get; internal set; }
	}

	public class _Folders : COMObject
	{
		internal MAPIFolder owner;
		internal readonly List<Folder> list = new List<Folder>();

		internal _Folders() { }
		public _Folders(COMObject parentObject, object comProxy) : base(parentObject, comProxy) { }

		private _Folders L => As<_Folders>();
		public int Count => L.list.Count;
		public MAPIFolder this[object Index] => L.list[(int)Index - 1];

		// Type: an OlDefaultFolders kind (Inbox, Contacts...); any other value keeps the parent's kind.
		public MAPIFolder Add(string Name, object Type)
		{
			var l = L;
			var cls = Type is OlDefaultFolders k
				? (k == OlDefaultFolders.olFolderContacts ? "IPM.Contact" : k == OlDefaultFolders.olFolderCalendar ? "IPM.Appointment" : "IPM.Note")
				: l.owner.F.messageClass;
			var f = new Folder(Name, l.owner.F.store, l.owner.F, cls);
			l.list.Add(f);
			l.Ev<Folders_FolderAddEventHandler>("FolderAdd")?.Invoke(f);
			return f;
		}
	}

	public class Folders : _Folders
	{
		internal Folders(MAPIFolder owner) { this.owner = owner; }
		public Folders(_Folders replacedObject) : base(null, replacedObject) { }

		public event Folders_FolderAddEventHandler FolderAddEvent { add => On("FolderAdd", value, true); remove => On("FolderAdd", value, false); }
		public event Folders_FolderChangeEventHandler FolderChangeEvent { add => On("FolderChange", value, true); remove => On("FolderChange", value, false); }
		public event Folders_FolderRemoveEventHandler FolderRemoveEvent { add => On("FolderRemove", value, true); remove => On("FolderRemove", value, false); }
	}

	public class _Items : COMObject
	{
		internal MAPIFolder owner;

		internal _Items() { }
		public _Items(COMObject parentObject, object comProxy) : base(parentObject, comProxy) { }

		private MAPIFolder O => As<_Items>().owner;
		public int Count => O.Contents().Count();
		public object this[object Index] => O.Contents().ElementAt((int)Index - 1);

		// The new item joins the folder when it is first saved.
		public object Add(object Type) => Mem.NewItem(O, Type);
	}

	public class Items : _Items
	{
		internal Items(MAPIFolder owner) { this.owner = owner; }
		public Items(_Items replacedObject) : base(null, replacedObject) { }

		public event Items_ItemAddEventHandler ItemAddEvent { add => On("ItemAdd", value, true); remove => On("ItemAdd", value, false); }
		public event Items_ItemChangeEventHandler ItemChangeEvent { add => On("ItemChange", value, true); remove => On("ItemChange", value, false); }
		public event Items_ItemRemoveEventHandler ItemRemoveEvent { add => On("ItemRemove", value, true); remove => On("ItemRemove", value, false); }
	}

	public class _MailItem : COMObject
	{
		private Recipients _recipients;

		internal _MailItem() { }
		public _MailItem(COMObject parentObject, object comProxy) : base(parentObject, comProxy) { }

		private _MailItem M => As<_MailItem>();
		public string EntryID => Get("EntryID") as string;
		public object Parent => Get("Parent");
		public string Subject { get => Get("Subject") as string; set => Set("Subject", value); }
		public DateTime ReceivedTime => Get("ReceivedTime") as DateTime? ?? new DateTime(4501, 1, 1);
		public bool UnRead { get => Get("UnRead") as bool? ?? false; set => Set("UnRead", value); }
		public OlFlagStatus FlagStatus => (OlFlagStatus)Convert.ToInt32(Get("FlagStatus") ?? 0);
		public OlBodyFormat BodyFormat => Get("HTMLBody") != null ? OlBodyFormat.olFormatHTML : OlBodyFormat.olFormatPlain;
		public string HTMLBody
		{
			get => Get("HTMLBody") as string;
			set { Set("HTMLBody", value); Set("Body", WebUtility.HtmlDecode(Regex.Replace(value ?? "", "<[^>]*>", ""))); }
		}
		public string Body
		{
			get => Get("Body") as string;
			set { Set("Body", value); if (Get("HTMLBody") != null) Set("HTMLBody", "<html><body>" + WebUtility.HtmlEncode(value) + "</body></html>"); }
		}
		public Recipients Recipients => M._recipients ?? (M._recipients = new Recipients { mail = K });
		public AddressEntry Sender => Get("http://schemas.microsoft.com/mapi/proptag/0x0C19") is byte[] id && Mem.Session(K) is _NameSpace s
			&& s.book.TryGetValue(Mem.Hex(id), out var e) ? e : null;
		public string SenderName => Sender?.Name;
		public PropertyAccessor PropertyAccessor => new PropertyAccessor(this);

		public void MarkAsTask(OlMarkInterval MarkInterval) => Set("FlagStatus", (int)(MarkInterval == OlMarkInterval.olMarkComplete ? OlFlagStatus.olFlagComplete : OlFlagStatus.olFlagMarked));
		public void ClearTaskFlag() => Set("FlagStatus", (int)OlFlagStatus.olNoFlag);
		public void Save() => Mem.Save(this);
		public void Delete() => Mem.Delete(this);
		public object Move(MAPIFolder DestFldr) => Mem.Move(this, DestFldr);

		// The reply is a new draft to the sender, quoting this mail.
		public MailItem Reply()
		{
			var folder = ((MAPIFolder)Parent).F;
			var drafts = folder.store != null && folder.store.defaults.TryGetValue(OlDefaultFolders.olFolderDrafts, out var d) ? d : folder;
			var reply = (MailItem)Mem.NewItem(drafts, OlItemType.olMailItem);
			reply.Subject = "RE: " + Subject;
			if (BodyFormat == OlBodyFormat.olFormatHTML) reply.HTMLBody = HTMLBody; else reply.Body = Body;
			if (Sender != null) reply.Recipients.Add(Sender.Address);
			return reply;
		}

		// ItemSend may cancel; a sent mail lands, read, in the Sent Items of its store.
		public void Send()
		{
			var cancel = false;
			Mem.Session(K)?.app?.Ev<Application_ItemSendEventHandler>("ItemSend")?.Invoke(K, ref cancel);
			if (cancel) return;
			UnRead = false;
			Set("ReceivedTime", DateTime.Now);
			var store = ((MAPIFolder)Parent).F.store;
			Mem.Move(K, store != null && store.defaults.TryGetValue(OlDefaultFolders.olFolderSentMail, out var sent) ? sent : null);
		}
	}

	public class MailItem : _MailItem
	{
		internal MailItem() { }
		public MailItem(_MailItem replacedObject) : base(null, replacedObject) { }
	}

	public class ContactItem : COMObject
	{
		private Attachments _attachments;

		internal ContactItem() { }

		public string EntryID => Get("EntryID") as string;
		public string FirstName => Get("FirstName") as string;
		public string LastName => Get("LastName") as string;
		public string FullName => string.Join(" ", new[] { FirstName, LastName }.Where(s => !string.IsNullOrEmpty(s)));
		public string CompanyName => Get("CompanyName") as string;
		public string Email1Address { get => Get("Email1Address") as string; set => Set("Email1Address", value); }
		public string Email1DisplayName { get => Get("Email1DisplayName") as string; set => Set("Email1DisplayName", value); }
		public string Email2Address => Get("Email2Address") as string;
		public string Email3Address => Get("Email3Address") as string;
		public Attachments Attachments => As<ContactItem>()._attachments ?? (As<ContactItem>()._attachments = new Attachments());
		public bool HasPicture => Attachments.list.Any(a => a.FileName == "ContactPicture.jpg");
		public PropertyAccessor PropertyAccessor => new PropertyAccessor(this);

		public void Save() => Mem.Save(this);
		public void Delete() => Mem.Delete(this);
	}

	public class Attachments : COMObject
	{
		internal readonly List<Attachment> list = new List<Attachment>();
		public Attachment this[object Index] => list.FirstOrDefault(a => string.Equals(a.FileName, Index as string, StringComparison.OrdinalIgnoreCase));
	}

	public class Attachment : COMObject
	{
		internal byte[] data;
		public string FileName { get; internal set; }
		public string PathName { get; internal set; }
		public void SaveAsFile(string Path) => System.IO.File.WriteAllBytes(Path, data);
	}

	public class AppointmentItem : COMObject { }
	public class TaskItem : COMObject { }
	public class JournalItem : COMObject { }
	public class NoteItem : COMObject { }
	public class PostItem : COMObject { }
	public class DistListItem : COMObject { }
	public class MobileItem : COMObject { }
	public class OutlookBarShortcut : COMObject { }
	public class PropertyPages : COMObject { }
	public class AttachmentSelection : COMObject { }

	public class _Views : COMObject
	{
		private readonly MAPIFolder _folder;
		internal readonly List<View> list = new List<View>();

		// Every folder starts with the standard "Compact" table view.
		internal _Views(MAPIFolder folder)
		{
			_folder = folder;
			list.Add(new TableView { name = "Compact", standard = true, views = this });
		}

		public int Count => list.Count;
		public View this[object Index] => Index is int i ? list[i - 1] : list.FirstOrDefault(v => string.Equals(v.name, Index as string, StringComparison.OrdinalIgnoreCase));
		public View Add(string Name, OlViewType ViewType, OlViewSaveOption SaveOption)
		{
			var v = new TableView { name = Name, views = this };
			list.Add(v);
			return v;
		}
		public void Remove(object Index)
		{
			var v = this[Index];
			if (v != null) v.Delete();
		}
		internal void Apply(View v) => _folder.current = v;
		internal void Drop(View v)
		{
			list.Remove(v);
			if (_folder.current == v) _folder.current = null;
		}
	}

	public class View : COMObject
	{
		internal string name, filter;
		internal object xml = "";
		internal bool standard, showReadingPane = true, lockUserChanges;
		internal OlAutoPreview autoPreview = OlAutoPreview.olAutoPreviewNone;
		internal _Views views;

		internal View() { }
		public View(COMObject parentObject, object comProxy) : base(parentObject, comProxy) { }

		internal View V => As<View>();
		public string Name => V.name;
		public bool Standard => V.standard;
		public OlViewType ViewType => OlViewType.olTableView;
		public object XML { get => V.xml; set => V.xml = value; }
		public void Apply() => V.views.Apply(V);
		public void Delete()
		{
			var v = V;
			v.views.Drop(v);
		}
	}

	public class TableView : View
	{
		internal TableView() { }
		public TableView(COMObject parentObject, object comProxy) : base(parentObject, comProxy) { }

		public OlAutoPreview AutoPreview { get => V.autoPreview; set => V.autoPreview = value; }
		public bool ShowReadingPane { get => V.showReadingPane; set => V.showReadingPane = value; }
		public string Filter { get => V.filter; set => V.filter = value; }
		public bool LockUserChanges { get => V.lockUserChanges; set => V.lockUserChanges = value; }
		// The view is kept in memory, so it is saved as it stands.
		public void Save() { }
	}

	public class _Explorer : COMObject
	{
		internal MAPIFolder folder;
		internal Selection selection;

		internal _Explorer() { }
		public _Explorer(COMObject parentObject, object comProxy) : base(parentObject, comProxy) { }

		internal _Explorer E => As<_Explorer>();
		public OlObjectClass Class => OlObjectClass.olExplorer;
		public Selection Selection => E.selection ?? (E.selection = new Selection());

		// A switch can be cancelled by BeforeFolderSwitch; FolderSwitch follows when it happens.
		public MAPIFolder CurrentFolder
		{
			get => E.folder;
			set
			{
				var cancel = false;
				Ev<Explorer_BeforeFolderSwitchEventHandler>("BeforeFolderSwitch")?.Invoke(value?.F, ref cancel);
				if (cancel) return;
				E.folder = value?.F;
				E.selection = new Selection();
				Ev<Explorer_FolderSwitchEventHandler>("FolderSwitch")?.Invoke();
			}
		}

		// Set with a View of the current folder or a view name; the view is applied there.
		public object CurrentView
		{
			set
			{
				var views = ((Folder)E.folder).Views;
				(value as View ?? views[value as string] ?? throw Mem.Fail("The view cannot be found.")).Apply();
			}
		}

		public bool IsFolderSelected(MAPIFolder Folder) => E.folder != null && Folder != null && E.folder == Folder.F;
		// No pane is hidden here.
		public bool IsPaneVisible(OlPane Pane) => true;

		public void AddToSelection(object Item)
		{
			Selection.list.Add(Item);
			Ev<Explorer_SelectionChangeEventHandler>("SelectionChange")?.Invoke();
		}
		public void ClearSelection()
		{
			Selection.list.Clear();
			Ev<Explorer_SelectionChangeEventHandler>("SelectionChange")?.Invoke();
		}
	}

	public class Explorer : _Explorer
	{
		internal Explorer() { }
		public Explorer(COMObject parentObject, object comProxy) : base(parentObject, comProxy) { }
		public Explorer(_Explorer replacedObject) : base(null, replacedObject) { }

		public event Explorer_SelectionChangeEventHandler SelectionChangeEvent { add => On("SelectionChange", value, true); remove => On("SelectionChange", value, false); }
		public event Explorer_ActivateEventHandler ActivateEvent { add => On("Activate", value, true); remove => On("Activate", value, false); }
		public event Explorer_CloseEventHandler CloseEvent { add => On("Close", value, true); remove => On("Close", value, false); }
		public event Explorer_FolderSwitchEventHandler FolderSwitchEvent { add => On("FolderSwitch", value, true); remove => On("FolderSwitch", value, false); }
		public event Explorer_BeforeFolderSwitchEventHandler BeforeFolderSwitchEvent { add => On("BeforeFolderSwitch", value, true); remove => On("BeforeFolderSwitch", value, false); }
	}

	public class _Explorers : COMObject, IEnumerable
	{
		internal readonly List<Explorer> list = new List<Explorer>();

		internal _Explorers() { }
		public _Explorers(COMObject parentObject, object comProxy) : base(parentObject, comProxy) { }

		private _Explorers X => As<_Explorers>();
		public IEnumerator GetEnumerator() => X.list.ToList().GetEnumerator();

		// Opens a window on Folder and raises NewExplorer.
		public Explorer Add(object Folder, object DisplayMode)
		{
			var x = X;
			var e = new Explorer { folder = (Folder as MAPIFolder)?.F };
			x.list.Add(e);
			Ev<Explorers_NewExplorerEventHandler>("NewExplorer")?.Invoke(e);
			return e;
		}
	}

	public class Explorers : _Explorers
	{
		internal Explorers() { }
		public Explorers(_Explorers replacedObject) : base(null, replacedObject) { }

		public event Explorers_NewExplorerEventHandler NewExplorerEvent { add => On("NewExplorer", value, true); remove => On("NewExplorer", value, false); }
	}

	public class Selection : COMObject
	{
		internal readonly List<object> list = new List<object>();

		internal Selection() { }
		public Selection(COMObject parentObject, object comProxy) : base(parentObject, comProxy) { }

		private Selection S => As<Selection>();
		public int Count => S.list.Count;
		public object this[object Index] => S.list[(int)Index - 1];
	}

	public class _Inspector : COMObject
	{
		internal object item;

		public _Inspector(COMObject parentObject, object comProxy) : base(parentObject, comProxy) { }

		private _Inspector I => As<_Inspector>();
		public OlObjectClass Class => OlObjectClass.olInspector;
		public object CurrentItem => I.item;
	}

	public class Inspector : _Inspector
	{
		public Inspector(COMObject parentObject, object comProxy) : base(parentObject, comProxy) { }
		public Inspector(_Inspector replacedObject) : base(null, replacedObject) { }

		public event Inspector_ActivateEventHandler ActivateEvent { add => On("Activate", value, true); remove => On("Activate", value, false); }
		public event Inspector_DeactivateEventHandler DeactivateEvent { add => On("Deactivate", value, true); remove => On("Deactivate", value, false); }
		public event Inspector_CloseEventHandler CloseEvent { add => On("Close", value, true); remove => On("Close", value, false); }
		public event Inspector_AttachmentSelectionChangeEventHandler AttachmentSelectionChangeEvent { add => On("AttachmentSelectionChange", value, true); remove => On("AttachmentSelectionChange", value, false); }
		public event Inspector_BeforeMaximizeEventHandler BeforeMaximizeEvent { add => On("BeforeMaximize", value, true); remove => On("BeforeMaximize", value, false); }
		public event Inspector_BeforeMinimizeEventHandler BeforeMinimizeEvent { add => On("BeforeMinimize", value, true); remove => On("BeforeMinimize", value, false); }
		public event Inspector_BeforeMoveEventHandler BeforeMoveEvent { add => On("BeforeMove", value, true); remove => On("BeforeMove", value, false); }
		public event Inspector_BeforeSizeEventHandler BeforeSizeEvent { add => On("BeforeSize", value, true); remove => On("BeforeSize", value, false); }
		public event Inspector_PageChangeEventHandler PageChangeEvent { add => On("PageChange", value, true); remove => On("PageChange", value, false); }
	}

	public class _Inspectors : COMObject, IEnumerable
	{
		internal readonly List<Inspector> list = new List<Inspector>();

		internal _Inspectors() { }
		public _Inspectors(COMObject parentObject, object comProxy) : base(parentObject, comProxy) { }

		private _Inspectors X => As<_Inspectors>();
		public IEnumerator GetEnumerator() => X.list.ToList().GetEnumerator();
	}

	public class Inspectors : _Inspectors
	{
		internal Inspectors() { }
		public Inspectors(_Inspectors replacedObject) : base(null, replacedObject) { }

		public event Inspectors_NewInspectorEventHandler NewInspectorEvent { add => On("NewInspector", value, true); remove => On("NewInspector", value, false); }
	}
}
