/*
 * Wraps one Outlook explorer window and turns its selection, activation, folder-switch and close
 * events into OomEvents, which pass through this object's own dispatcher before the base class. It
 * can also move the explorer to an account's mail search folder and apply a locked table view,
 * named per explorer instance, that shows one stack's items with one box status. During that
 * navigation BlockFolderSwitchEvent suppresses the folder-switch event the navigation causes. If
 * the search folder is not selected yet, the request is stored and retried from the next
 * folder-switch handler, posted to the add-in thread.
 */
using System;
using System.Collections.Generic;
using NO = NetOffice.OutlookApi;
using NOE = NetOffice.OutlookApi.Enums;
using Vallenex.Core.Common.Helper;
using Bratatra.Core.Helper;
using Vallenex.Core.Common.Model;
using Vallenex.Business.Mail;
using BelvoNor.Model;

namespace BelvoNor.Oom
{
	public class OomExplorer : OomObjectWrapper<NO.Explorer>
	{
		/// <summary>
		/// View applied whenever the user enters a folder named "Vallenex".
		/// </summary>
		public const string ResetViewName = "Compact";
		public const string EmptyViewName = "Empty";

		private Guid _expid = Guid.NewGuid();
		/// <summary>
		/// Taken from Globals when the wrapper is built; it feeds ZoominViewName, so different
		/// instance numbers give different view names.
		/// </summary>
		private int _instance = Globals.AssignExplorerInstanceNumber();
		private OomEventDispatcher _evtdisp;
		/// <summary>
		/// Navigation waiting for the search folder to become selected; NavigateToStack clears it
		/// first and sets it again only when it has to defer.
		/// </summary>
		private OomExplorerStackSwitchEvent _pendingnavtostack;
		private string _vwname;

		public OomExplorer(OomObject parent, NO.Explorer explorer)
			: base(parent, explorer)
		{
		}

		public NO.Explorer						Explorer				{ get { return WrappedObject; } }
		public Guid								ExplorerID				{ get { return _expid; } }
		/// <summary>
		/// Created on first use; HandleOomEvent consults it before the base handling.
		/// </summary>
		public OomEventDispatcher				EventDispatcher			{ get { return _evtdisp ?? (_evtdisp = new OomEventDispatcher()); } }

		/// <summary>
		/// Folder captured just before a switch and reported as OldFolder by the next folder-switch
		/// event.
		/// </summary>
		private NO.Folder BeforeFolderSwitchFolder { get; set; }
		/// <summary>
		/// True only inside NavigateToStack's try block; while set, HandleAfterFolderSwitch returns
		/// at once.
		/// </summary>
		private bool BlockFolderSwitchEvent { get; set; }

		public ReadingPaneVisibility ReadingPaneVisibility
		{
			get
			{
				// Reports Off only when the preview pane is hidden; in every other case Visible.
				return (Explorer.IsPaneVisible(NOE.OlPane.olPreview) == false) ? ReadingPaneVisibility.Off : ReadingPaneVisibility.Visible;	
			}
		}

		public int InstanceNumber
		{
			get { return _instance; }
		}

		/// <summary>
		/// Instance 0 gives "Vallenex" and instance 2 gives "Vallenex (2)". The name is built once
		/// and cached.
		/// </summary>
		public string ZoominViewName
		{
			get
			{
				if (_vwname == null)
				{
					if (_instance == 0) _vwname = "Vallenex";
					else _vwname = string.Format("Vallenex ({0})", _instance);
				}

				return _vwname;
			}
		}

		public bool ExplorerEquals(NO.Explorer explorer)
		{
			// Reference identity, so a different wrapper object for the same explorer compares
			// unequal.
			return ReferenceEquals(explorer, Explorer);
		}

		public NO.Folder GetSelectedFolder()
		{
			if (Explorer.CurrentFolder == null) return null;
			// Hands back a new Folder wrapper on each call, or null when the explorer has no
			// current folder.
			return new NO.Folder(Explorer.CurrentFolder);
		}

		public static bool NavigateToStack(ZoominExplorer ziexplorer, ZoominAccount ziaccount, ZoominBox box, ZoominStack stack)
		{
			OomExplorer oom = Globals.ThisAddIn.GetOomExplorer(ziexplorer);
			if (oom == null) return false;
			return oom.NavigateToStack(ziaccount, box, stack);
		}

		/// <summary>
		/// Returns false only when the account has no OomAccount; a deferred navigation and a
		/// swallowed exception both still return true.
		/// </summary>
		public bool NavigateToStack(ZoominAccount ziaccount, ZoominBox box, ZoominStack stack)
		{
			_pendingnavtostack = null;

			OomAccount oomacc = Globals.ThisAddIn.GetOomAccount(ziaccount);
			if (oomacc == null) return false;

			try
			{
				// Set before CurrentFolder changes so this switch does not raise a folder-switch
				// event; the finally block clears it on every path.
				BlockFolderSwitchEvent = true;

				NO.Folder inbox = oomacc.Store.InboxFolder.Folder;
				NO.Folder search = oomacc.MailSearchFolder.Folder;

				Explorer.CurrentFolder = search;

				//if not there already, we need to wait for the folderswitch event async be/c the view thing doesn't work here in mail view
				//so we'll try again in the folder switch event
				if (!Explorer.IsFolderSelected(search))
				{
					_pendingnavtostack = new OomExplorerStackSwitchEvent(this)
					{
						ZoominAccount = ziaccount,
						ZoominBox = box,
						ZoominStack = stack
					};

					return true;
				}

				// The view is based on the inbox's current view, not on the search folder's.
				Explorer.CurrentView = CreateVallenexView(search, box, stack, inbox.CurrentView);

				OomExplorerStackSwitchEvent stkevt = new OomExplorerStackSwitchEvent(this)
				{
					ZoominAccount = ziaccount,
					ZoominBox = box,
					ZoominStack = stack
				};

				// The stack-switch event is raised only after the view has been applied.
				RaiseOomEvent(stkevt);
			}
			catch (Exception ex)
			{
				ObjectHelper.NOOP(ex);
			}
			finally
			{
				BlockFolderSwitchEvent = false;
			}
			return true;
		}
		
		public static bool NavigateToInbox(ZoominExplorer ziexplorer, ZoominAccount ziaccount)
		{
			OomExplorer oom = Globals.ThisAddIn.GetOomExplorer(ziexplorer);
			if (oom == null) return false;
			return oom.NavigateToInbox(ziaccount);
		}

		/// <summary>
		/// BlockFolderSwitchEvent is not set here, so this switch is reported like one made by the
		/// user.
		/// </summary>
		public bool NavigateToInbox(ZoominAccount ziaccount)
		{
			OomAccount oomacc = Globals.ThisAddIn.GetOomAccount(ziaccount);
			if (oomacc == null) return false;
			Explorer.CurrentFolder = oomacc.Store.InboxFolder.Folder;
			return true;
		}

		/// <summary>
		/// Reuses the view named ZoominViewName in the folder or adds one for this folder and user
		/// only. A table-view base supplies its XML; otherwise unread auto-preview and the reading
		/// pane are switched on. The filter then ANDs stack membership LIKE the stack ID with
		/// status equal to (int)box, written in DASL, before the view is locked and saved.
		/// </summary>
		private NO.View CreateVallenexView(NO.Folder folder, ZoominBox box, ZoominStack stack, NO.View basedon)
		{
			NO.View view;
			NO._Views views = folder.Views;

			view = views[ZoominViewName];
			if (view == null) //create a new view otherwise
				view = views.Add(ZoominViewName, NOE.OlViewType.olTableView, NOE.OlViewSaveOption.olViewSaveOptionThisFolderOnlyMe);

			NO.TableView tableview = new NO.TableView(null, view.UnderlyingObject);
			if (tableview == null) return null;

			if (basedon != null && basedon.ViewType == NOE.OlViewType.olTableView)
			{
				// The stack filter below is assigned after this XML copy.
				tableview.XML = (string)basedon.XML;
			}
			else
			{
				tableview.AutoPreview = NOE.OlAutoPreview.olAutoPreviewUnread;
				tableview.ShowReadingPane = true;
			}

			OomFilterAnd filterand = new OomFilterAnd();
			filterand.Filters.Add(new OomFilterLike(MetadataProperty.WellKnownId.StackMembership.MAPIProperty, stack.StackID.ToString()));
			filterand.Filters.Add(new OomFilterProp(MetadataProperty.WellKnownId.Status.MAPIProperty, OomFilterCondition.Equal, (int)box));

			tableview.Filter = filterand.GetFilterString(OomQueryLanguage.DASL);
			tableview.LockUserChanges = true;
			tableview.Save();

			return view;
		}

		/// <summary>
		/// Returns the existing View when the name is already taken, otherwise the new TableView,
		/// or null when Add gives null; the new view filters on a status of -1, hiding auto-preview
		/// and the reading pane.
		/// </summary>
		private object GetEmptyView(NO.Folder folder)
		{
			NO.View view;

			//create if necessary
			view = folder.Views[EmptyViewName];
			if (view != null) return view; //already exists? we're done

			view = folder.Views.Add(EmptyViewName, NOE.OlViewType.olTableView, NOE.OlViewSaveOption.olViewSaveOptionThisFolderOnlyMe);
			if (view == null) return null;

			NO.TableView tableview = new NO.TableView(null, view.UnderlyingObject);
			if (tableview == null) return null;

			tableview.AutoPreview = NOE.OlAutoPreview.olAutoPreviewNone;
			tableview.ShowReadingPane = false;

			OomFilterProp nonefilter = new OomFilterProp(MetadataProperty.WellKnownId.Status.MAPIProperty, OomFilterCondition.Equal, -1);
			tableview.Filter = nonefilter.GetFilterString(OomQueryLanguage.DASL);
			tableview.LockUserChanges = true;
			tableview.Save();

			return tableview;
		}

		/// <summary>
		/// Replays activation, folder switch and selection in that order; OldFolder holds whatever
		/// the before-switch handler last captured, null if it has not run.
		/// </summary>
		internal void RaiseInitialActive()
		{
			HandleActivate();
			HandleAfterFolderSwitch();
			HandleSelectionChange();
		}

		protected override bool HandleOomEvent(OomEvent evt)
		{
			// A false from the dispatcher stops the event here and skips the base handling.
			if (EventDispatcher.DispatchEvent(evt) == false) return false;
			return base.HandleOomEvent(evt);
		}
		
		/// <summary>
		/// Starts the four explorer monitors before the base start; EnumEventMonitors lists the
		/// same four.
		/// </summary>
		public override void StartUsing()
		{
			StartMonitor(typeof(OomExplorerSelectionEvent));
			StartMonitor(typeof(OomExplorerActivateEvent));
			StartMonitor(typeof(OomExplorerFolderSwitchEvent));
			StartMonitor(typeof(OomExplorerCloseEvent));
			base.StartUsing();
		}
		
		public override void StopUsing()
		{
			base.StopUsing();
		}
		
		public override IEnumerable<Type> EnumEventMonitors()
		{
			yield return typeof(OomExplorerSelectionEvent);
			yield return typeof(OomExplorerActivateEvent);
			yield return typeof(OomExplorerFolderSwitchEvent);
			yield return typeof(OomExplorerCloseEvent);

			foreach (Type evttype in base.EnumEventMonitors())
				yield return evttype;
		}
		
		/// <summary>
		/// Attaches or detaches this explorer's handlers; the folder-switch type covers both the
		/// before and after events, and any other type goes to the base class.
		/// </summary>
		protected override bool EnableMonitor(Type evttype, bool enable)
		{
			NO.Explorer exp = Explorer;

			if (evttype == typeof(OomExplorerSelectionEvent))
			{
				if (enable) exp.SelectionChangeEvent += HandleSelectionChange;
				else exp.SelectionChangeEvent -= HandleSelectionChange;
				return true;
			}

			if (evttype == typeof(OomExplorerActivateEvent))
			{
				if (enable) exp.ActivateEvent += HandleActivate;
				else exp.ActivateEvent -= HandleActivate;
				return true;
			}

			if (evttype == typeof(OomExplorerFolderSwitchEvent))
			{
				if (enable)
				{
					exp.BeforeFolderSwitchEvent += HandleBeforeFolderSwitch;
					exp.FolderSwitchEvent += HandleAfterFolderSwitch;
				}
				else
				{
					exp.BeforeFolderSwitchEvent -= HandleBeforeFolderSwitch;
					exp.FolderSwitchEvent -= HandleAfterFolderSwitch;
				}

				return true;
			}

			if (evttype == typeof(OomExplorerCloseEvent))
			{
				if (enable)
				{
					exp.CloseEvent += HandleClose;
				}
				else
				{
					exp.CloseEvent -= HandleClose;
				}

				return true;
			}

			return base.EnableMonitor(evttype, enable);
		}

		private void HandleActivate()
		{
			OomExplorerActivateEvent evt = new OomExplorerActivateEvent(this);
			RaiseOomEvent(evt);
		}

		/// <summary>
		/// Only records the folder being left; the switch is never cancelled.
		/// </summary>
		private void HandleBeforeFolderSwitch(object NewFolder, ref bool cancel)
		{
			BeforeFolderSwitchFolder = GetSelectedFolder();
		}

		private void HandleAfterFolderSwitch()
		{
			// While navigation blocks the event, nothing below runs, including the view reset and
			// the pending retry.
			if (BlockFolderSwitchEvent) return;

			OomExplorerFolderSwitchEvent evt = new OomExplorerFolderSwitchEvent(this);
			evt.OldFolder = BeforeFolderSwitchFolder;
			evt.NewFolder = GetSelectedFolder();

			RaiseOomEvent(evt);

			try
			{
				// Entering a folder named "Vallenex" resets the view to "Compact". Any failure
				// here is ignored.
				if (evt.NewFolder != null && evt.NewFolder.Name == "Vallenex")
				{
					Explorer.CurrentView = ResetViewName;
				}
			}
			catch (Exception ex) { ObjectHelper.NOOP(ex); }

			// The retry is posted rather than run here, and the lambda checks the pending request
			// again because a later NavigateToStack may have cleared it by then.
			if (_pendingnavtostack != null)
				Globals.AddinThreadPost(state => { if (_pendingnavtostack != null) NavigateToStack(_pendingnavtostack.ZoominAccount, _pendingnavtostack.ZoominBox, _pendingnavtostack.ZoominStack); }, null);
		}

		private void HandleSelectionChange()
		{
			OomExplorerSelectionEvent evt = new OomExplorerSelectionEvent(this);
			RaiseOomEvent(evt);
		}

		private void HandleClose()
		{
			OomExplorerCloseEvent evt = new OomExplorerCloseEvent(this);
			RaiseOomEvent(evt);
		}
	}
}
