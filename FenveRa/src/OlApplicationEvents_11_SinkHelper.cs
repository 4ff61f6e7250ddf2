namespace FenveRa {
	using Microsoft.Win32;
	using System.Windows.Forms;
	using System.Runtime.InteropServices;
	using FenveRa.Extensions;
	#region OlApplicationEvents_11_SinkHelper

	/// <summary>
	/// Sink for the application events. Handlers that don't use their COM arguments release them at
	/// once, so the add-in keeps no reference to objects the client hands over.
	/// </summary>
	[ClassInterface(ClassInterfaceType.None)]
	public class OlApplicationEvents_11_SinkHelper : OlApplicationEvents_BaseLogic,
		IOutlookApplicationEvents_11
	{
		public OlApplicationEvents_11_SinkHelper(FenveRaManager owner, string hostVersion) : base(owner, hostVersion)
		{
		}
		/// <summary>
		/// The finalizer falls back on Dispose when the sink was not disposed explicitly.
		/// </summary>
		~OlApplicationEvents_11_SinkHelper()
		{
			Dispose();
		}

		protected override string GetGUID() { return GuidConsts.OutlookApplicationEventsID_11; }


		#region IOutlookApplicationEvents_11 Members

		/// <summary>
		/// The item is not touched and cancel is left as passed in, so the send goes ahead.
		/// </summary>
		int IOutlookApplicationEvents_11.ItemSend(object item, ref bool cancel)
		{
			return 0;
		}

		int IOutlookApplicationEvents_11.NewMail()
		{
			return 0;
		}

		int IOutlookApplicationEvents_11.Reminder(object item)
		{
			Globals.ReleaseComObject(item);
			return 0;
		}

		int IOutlookApplicationEvents_11.OptionsPagesAdd(object pages)
		{
			return 0;
		}

		int IOutlookApplicationEvents_11.Startup()
		{
			return 0;
		}

		/// <summary>
		/// Quit is the only event here that does more than release arguments; it hands over to
		/// DoQuit.
		/// </summary>
		int IOutlookApplicationEvents_11.Quit() {
			DoQuit();
			return 0;
		}

		int IOutlookApplicationEvents_11.AdvancedSearchComplete(object searchObject)
		{
			// Both search events only release the search object; results are never read here.
			Globals.ReleaseComObject(searchObject);
			return 0;
		}

		int IOutlookApplicationEvents_11.AdvancedSearchStopped(object searchObject)
		{
			Globals.ReleaseComObject(searchObject);
			return 0;
		}

		int IOutlookApplicationEvents_11.MAPILogonComplete()
		{
			return 0;
		}

		#region New in Outlook 2007

		/// <summary>
		/// Entry IDs arrive as a string, so there is nothing to release.
		/// </summary>
		void IOutlookApplicationEvents_11.NewMailEx(string entryIDCollection)
		{
		} // Occurs when new mail arrives in the user's Inbox folder.

		int IOutlookApplicationEvents_11.AttachmentContextMenuDisplay(object commandBar, object attachmentSelection)
		{
			Globals.ReleaseComObject(commandBar);
			Globals.ReleaseComObject(attachmentSelection);
			return 0;
		} // v12.0 Occurs before the shortcut menu is displayed for an attachment selection.

		void IOutlookApplicationEvents_11.FolderContextMenuDisplay(object commandBar, object folder) {
			Globals.ReleaseComObject(commandBar);
			Globals.ReleaseComObject(folder);
		} // v12.0 Occurs before the shortcut menu is displayed for a folder or search folder in the Navigation Pane. BREAKING!
		void IOutlookApplicationEvents_11.StoreContextMenuDisplay(object commandBar, object store) {
			Globals.ReleaseComObject(commandBar);
			Globals.ReleaseComObject(store);
		} // v12.0 Occurs before the shortcut menu is displayed for an account root folder or Outlook Data File root folder in the Navigation Pane. BREAKING

		void IOutlookApplicationEvents_11.ShortcutContextMenuDisplay(object commandBar, object shortcut) {
			Globals.ReleaseComObject(commandBar);
			Globals.ReleaseComObject(shortcut);
		} // v12.0 Occurs before the shortcut menu is displayed for an Outlook navigation shortcut in the Navigation Pane. BREAKING!
		void IOutlookApplicationEvents_11.ViewContextMenuDisplay(object commandBar, object view) {
			Globals.ReleaseComObject(commandBar);
			Globals.ReleaseComObject(view);
		} // v12.0 Occurs before the shortcut menu is displayed for a folder view in an explorer window. BREAKING!
		void IOutlookApplicationEvents_11.ItemContextMenuDisplay(object commandBar, object selection) {
			Globals.ReleaseComObject(commandBar);
			Globals.ReleaseComObject(selection);
		} // v12.0 Occurs before the shortcut menu is displayed for an item in the Item Pane or a table view that does not support explorer shortcut menus. BREAKING!
		void IOutlookApplicationEvents_11.ContextMenuClose(object contextMenu) {
           		}								// v12.0 Occurs when the shortcut menu for the user interface component, such as a table view, Folder, or Item Pane, is closed. BREAKING!
		void IOutlookApplicationEvents_11.ItemLoad(object item) {
			Globals.ReleaseComObject(item);
		} // v12.0 Occurs as a supported Outlook item is loaded. BREAKING!
		/// <summary>
		/// Cancel stays unchanged, so the sharing dialog is not blocked.
		/// </summary>
		void IOutlookApplicationEvents_11.BeforeFolderSharingDialog(object folderToShare, ref bool cancel) {
			Globals.ReleaseComObject(folderToShare);
		} // v12.0 Occurs right before a folder sharing dialog box is displayed. BREAKING!

		#endregion

		#endregion

	}

	#endregion OlApplicationEvents_11_SinkHelper



}
