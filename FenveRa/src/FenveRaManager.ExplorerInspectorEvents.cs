/*
 * Routes Outlook explorer and inspector events (new window, activation, selection change, folder
 * or view switch, hide and close) to the registered form descriptors in Items, showing, hiding,
 * notifying or deleting their form instances. Shared State flags mark work in progress so that
 * reentrant or follow-up events can return early, and they pass hints between handlers. The close
 * handlers take WatchEngine.LockObject before they decide whether Outlook itself is shutting down;
 * if it is, they delete every form and restore the web view folder settings. Region sizes are read
 * from a per-user registry key. The handle lookups find the first visible form of a layout kind so
 * that a folder switch can hide everything in those panes.
 */
using System;
using System.Reflection;
using FenveRa.Extensions;
using Microsoft.Win32;

namespace FenveRa
{
	/// <summary>
	/// The central class that maintains all Outlook Explorer and Inspector forms in the AddIn.
	/// </summary>
	public sealed partial class FenveRaManager
	{
		/// <summary>
		/// Opens or creates the chain HKCU\Software\Microsoft\Office\Outlook\AddIns and then the
		/// subkey named by Globals.ADXOLForm(true). CreateSubKey opens a key that already exists,
		/// so this also works on first run. The caller owns the returned key and must close it, as
		/// the two size getters do.
		/// </summary>
		internal static RegistryKey ObdelixRegistryKey()
		{
			return Registry.CurrentUser.CreateSubKey("Software").CreateSubKey("Microsoft").CreateSubKey("Office").CreateSubKey("Outlook").CreateSubKey("AddIns").CreateSubKey(Globals.ADXOLForm(true));
		}

		internal RegistryKey ObdelixLocalRegistryKey()
		{
			// Globals.GetRegistryKey may yield null, in which case no subkey is created and
			// callers get null.
			RegistryKey key = Globals.GetRegistryKey(RegistryKey);
			if (key != null)
			{
				return key.CreateSubKey(Globals.ADXOLForm(false));
			}
			return null;
		}

		/// <summary>
		/// Returns the stored pixel size for one explorer region. The value name is the layout key
		/// built from the five arguments with OBDELIXForm.SizeKeyValue appended, and the result is
		/// 0 when nothing is stored.
		/// </summary>
		internal int GetExplorerRegionSize(OBDELIXOlExplorerLayout ExplorerLayout, bool Is106510661067Layout, OBDELIXOlExplorerItemTypes ExplorerItemType, OBDELIXOlReadingPaneLayout ReadingPaneLayout, ObdelixItemType ItemType)
		{
			int size = 0;
			RegistryKey key = null;
			try
			{
				string layoutKey = OBDELIXOlForm.GetExplorerLayoutKey(ExplorerLayout, Is106510661067Layout, ExplorerItemType, ReadingPaneLayout, ItemType);
				key = ObdelixRegistryKey();
				if (key != null)
				{
					// Passing size as the default makes a missing value come back as a boxed 0, so
					// the cast below yields 0; a stored value that is not an int makes the
					// unboxing cast throw to the caller.
					object value = key.GetValue(layoutKey + OBDELIXForm.SizeKeyValue, size);
					if (value != null)
					{
						return (int)value;
					}
				}
			}
			finally
			{
				// Closing in finally releases the key handle even when key creation or the cast
				// throws.
				if (key != null)
				{
					key.Close();
				}
			}
			return size;
		}

		/// <summary>
		/// Same lookup as GetExplorerRegionSize, but the value name depends only on the inspector
		/// layout.
		/// </summary>
		internal int GetInspectorRegionSize(OBDELIXOlInspectorLayout InspectorLayout)
		{
			int size = 0;
			RegistryKey key = null;
			try
			{
				string layoutKey = OBDELIXOlForm.GetInspectorLayoutKey(InspectorLayout);
				key = ObdelixRegistryKey();
				if (key != null)
				{
					object value = key.GetValue(layoutKey + OBDELIXForm.SizeKeyValue, size);
					if (value != null)
					{
						return (int)value;
					}
				}
			}
			finally
			{
				if (key != null)
				{
					key.Close();
				}
			}
			return size;
		}

		internal void DoExplorerNew(OBDELIXOlExplorerArguments ExplorerArgs)
		{
			Log.AddMessage("DoExplorerNew");
			// A missing watch engine is reported through ExceptionManager, but the method still
			// continues with the new explorer.
			if (_watchEngine == null)
			{
				Exception error = new Exception("A new Outlook instance was started when the currently running instance was shutting down.");
				ExceptionManager.ProcessError(error, this, GetType().Name + "." + MethodBase.GetCurrentMethod().Name);
			}
			// Stays set for the whole method and is cleared in finally, so other handlers can tell
			// that a new explorer is being set up.
			State.isNewExplorerRunning = true;
			try
			{
				// Before 2007 only this flag is set; DoExplorerBeforeFolderSwitch reads it and
				// skips its hiding work. From 2007 on, matching forms are shown at once instead.
				State.OutlookNewExplorerJustNowOccured = OutlookVersion < OBDELIXOutlookVersion.v2007;
				if (OutlookVersion >= OBDELIXOutlookVersion.v2007)
				{
					for (int i = 0; i < Items.Count; i++)
					{
						if (Items[i].CorrespondExplorerContext(ExplorerArgs))
						{
							// Only these six layout kinds are shown here; other matching layout
							// kinds are left to other handlers.
							if (Items[i].IsSuperGridLayout || Items[i].IsReadingPaneLayout || Items[i].IsNavigationPaneLayout || Items[i].IsOutlookBarLayout || Items[i].IsTodoBarLayout || Items[i].IsDockLayout)
							{
								DoExplorerFormShow(Items[i], ExplorerArgs);
							}
						}
					}
				}
				// Registers the explorer's windows for searching on every version, including when
				// no form was shown.
				AddExplorerWindowsForSearching(ExplorerArgs);
				if (State.WasAddinInitialize && OutlookVersion >= OBDELIXOutlookVersion.v2007)
				{
					// Read before ProcessFolderWebViewPane runs, so the check below reflects the
					// folder as it was when the explorer opened; a refresh happens only when it
					// had no web view URL and some web-view-pane item matches this explorer.
					bool hadWebViewUrl = ExplorerArgs.ObdelixWebViewURLForFolder;
					ProcessFolderWebViewPane(ExplorerArgs.ExplorerObj, ExplorerArgs.FolderObj);
					if (!hadWebViewUrl && HasWebViewPaneItemThatCorrespondExplorerContext(ExplorerArgs))
					{
						RefreshCurrentFolder(ExplorerArgs);
					}
				}
			}
			catch (Exception ex)
			{
				ExceptionManager.ProcessError(ex, this, GetType().Name + "." + MethodBase.GetCurrentMethod().Name);
			}
			finally
			{
				State.isNewExplorerRunning = false;
			}
		}

		/// <summary>
		/// Raises the selection-change notification on each visible form hosted in this explorer
		/// window and on every visible inspector form, whatever window that form belongs to.
		/// Nothing is raised while a folder refresh is in progress.
		/// </summary>
		internal void DoExplorerSelectionChange(OBDELIXOlExplorerArguments ExplorerArgs)
		{
			Log.AddMessage("DoExplorerSelectionChange");
			DateTime started = DateTime.Now;
			if (State.isRefreshingFolder)
			{
				return;
			}
			foreach (OBDELIXOlFormsCollectionItem item in Items)
			{
				for (int i = 0; i < item.FormInstanceCount; i++)
				{
					OBDELIXOlForm form = item.FormInstances(i);
					if (form != null)
					{
						bool isTarget = form.outlookWindowHandle == ExplorerArgs.ExplorerWindowHandle && form.Visible || form.Visible && form.IsInspectorForm;
						if (isTarget)
						{
							form.RaiseOBDELIXSelectionChange(this);
						}
					}
				}
			}
			// Elapsed time comes from the tick difference; for example 1.5 seconds logs h:0 m:0
			// s:1 ms:500.
			TimeSpan interval = new TimeSpan(DateTime.Now.Ticks - started.Ticks);
			Log.AddMessage(string.Format("DoExplorerSelectionChange interval: h:{0} m:{1} s:{2} ms:{3} ticks:{4}",
				interval.Hours, interval.Minutes, interval.Seconds, interval.Milliseconds, interval.Ticks));
		}

		internal void DoInspectorActivate(OBDELIXOlInspectorArguments InspectorArgs)
		{
			// During a tab-refresh transaction, activation is ignored entirely: no form is shown
			// and none is notified.
			if (State.isRefreshInspectorTabTransaction)
			{
				Log.AddMessage("Skip DoInspectorActivate");
				return;
			}
			Log.AddMessage("DoInspectorActivate");
			// For Word-editor mail inspectors on 2002 and 2003, activation continues only if the
			// envelope window exists and is visible. Otherwise the inspector is treated as being
			// in preview mode and the method returns.
			if (OutlookVersion == OBDELIXOutlookVersion.v2002 || OutlookVersion == OBDELIXOutlookVersion.v2003)
			{
				if (InspectorArgs.MailPostInspectorType == OBDELIXOlMailPostInspectorType.WordEditor)
				{
					IntPtr envelopeHandle = Utils.GetAppWindowHandle((int)OutlookVersion, ObdelixItemType.OlEnvelopeCommandBarForWordInspectorPreviwControl, InspectorArgs.InspectorWindowHandle);
					if (envelopeHandle == IntPtr.Zero || !WindowsAPI.IsWindowVisible(envelopeHandle))
					{
						Log.AddMessage("Skip preview mode");
						return;
					}
				}
			}
			// The show pass runs before the notify pass, so forms made visible here also pass the
			// Visible check below and receive the activate notification.
			for (int i = 0; i < Items.Count; i++)
			{
				if (Items[i].CorrespondInspectorContext(InspectorArgs))
				{
					DoInspectorFormShow(Items[i], InspectorArgs, true, OBDELIXOlCauseInspectorFormShowing.InspectorActivate);
				}
			}
			foreach (OBDELIXOlFormsCollectionItem item in Items)
			{
				for (int i = 0; i < item.FormInstanceCount; i++)
				{
					OBDELIXOlForm form = item.FormInstances(i);
					if (form != null)
					{
						if (form.outlookWindowHandle == InspectorArgs.InspectorWindowHandle && form.Visible)
						{
							// One args object is created per notified form and disposed as soon as
							// that form's handler returns.
							using (OBDELIXOlForm.OBDELIXInspectorActivateEventArgs args = new OBDELIXOlForm.OBDELIXInspectorActivateEventArgs(InspectorArgs.InspectorWindowHandle))
							{
								form.OnOBDELIXInspectorActivate(args);
							}
						}
					}
				}
			}
		}

		internal void DoInspectorNew(OBDELIXOlInspectorArguments InspectorArgs)
		{
			Log.AddMessage("DoInspectorNew");
			try
			{
				// Locks the inspector window briefly (the 100u argument) while stale forms are
				// removed and subscribers run.
				Utils.LockWindowTemporary(InspectorArgs.InspectorWindowHandle, ReceiverWindowHandle, 100u);
				Log.AddIndent();
				// Refreshes the stored inspector count, then removes forms left for this inspector
				// window and for inspectors that no longer exist, before subscribers are told
				// about the new inspector.
				SetLatestKnownActualInspectorsCount();
				DeleteInspectorForms(InspectorArgs);
				DeleteFormsForAbsentInspectors();
				if (newInspectorHandler != null)
				{
					// A subscriber's exception is reported here, so it does not skip the steps in
					// the outer finally.
					try
					{
						using (new OBDELIXEventRaising("OBDELIXNewInspector", EventOptions.LockRegionState))
						{
							newInspectorHandler(InspectorArgs.InspectorObj);
						}
					}
					catch (Exception ex)
					{
						ExceptionManager.ProcessError(ex, this, GetType().Name + "." + MethodBase.GetCurrentMethod().Name);
					}
				}
			}
			catch (Exception ex)
			{
				ExceptionManager.ProcessError(ex, this, GetType().Name + "." + MethodBase.GetCurrentMethod().Name);
			}
			finally
			{
				// Runs even after an error: the log indent is restored and the inspector window is
				// still registered for searching.
				Log.RemoveIndent();
				AddInspectorWindowForSearching(InspectorArgs);
				Log.AddMessage("DoInspectorNew.end " + GetType().Name + "." + MethodBase.GetCurrentMethod().Name
					+ string.Format(" {0:X}", InspectorArgs.InspectorWindowHandle.ToInt32()));
			}
		}

		/// <summary>
		/// Close and hide both go through ProcessInspectorClose, so a hidden inspector is handled
		/// the same way as a closed one.
		/// </summary>
		internal void DoWindowInspectorClose(IntPtr InspectorWindowHandle)
		{
			Log.AddMessage("DoWindowInspectorClose");
			ProcessInspectorClose(InspectorWindowHandle);
		}

		internal void DoWindowInspectorHide(IntPtr InspectorWindowHandle)
		{
			Log.AddMessage("DoWindowInspectorHide");
			ProcessInspectorClose(InspectorWindowHandle);
		}

		internal bool IsExplorerForm
		{
			get { return _isExplorerForm; }
		}

		internal bool IsInspectorForm
		{
			get { return _isInspectorForm; }
		}

		/// <summary>
		/// Used when a form is shown directly: it finds the registered explorer or inspector by the
		/// form's host window handle and tries to show the form there. If no host is registered,
		/// nothing happens.
		/// </summary>
		internal void TryProcessTheOBDELIXOlFormShowMethod(OBDELIXOlForm form)
		{
			if (form.IsExplorerForm)
			{
				object explorer = null;
				GetRegisterExplorer(form.outlookWindowHandle, ref explorer);
				if (explorer != null)
				{
					TryShowInExplorer(form, explorer, form.outlookWindowHandle);
				}
			}
			if (form.IsInspectorForm)
			{
				object inspector = null;
				GetRegisterOutlookInspector(form.outlookWindowHandle, ref inspector);
				if (inspector != null)
				{
					TryShowInInspector(form, inspector, form.outlookWindowHandle, OBDELIXOlCauseInspectorFormShowing.FormShowMethod);
				}
			}
		}

		internal void ProcessAllInspectorClose()
		{
			for (int i = 0; i < inspectorsEvents.InspectorList.Count; i++)
			{
				// Entries with a zero window handle are skipped.
				IntPtr handle = (inspectorsEvents.InspectorList[i] as OlInspectorEvents_BaseLogic).InspectorWindowHandle;
				if (handle != IntPtr.Zero)
				{
					ProcessInspectorClose(handle);
				}
			}
		}

		internal void ProcessInspectorClose(IntPtr InspectorWindowHandle)
		{
		}

		/// <summary>
		/// Each descriptor removes its own forms whose inspector no longer exists.
		/// </summary>
		internal void DeleteFormsForAbsentInspectors()
		{
			for (int i = 0; i < Items.Count; i++)
			{
				Items[i].DeleteFormsForAbsentInspectors();
			}
		}

		internal void RestoreDataForExistentInspectors()
		{
		}

		internal void DoInspectorClose(OBDELIXOlInspectorArguments InspectorArgs)
		{
			Log.AddMessage("DoInspectorClose");
			SetLatestKnownActualInspectorsCount();
			IntPtr appHandle = IntPtr.Zero;
			// Finds the first form hosted in the closing inspector and takes its app window
			// handle, stopping both loops at the first match.
			foreach (OBDELIXOlFormsCollectionItem item in Items)
			{
				foreach (OBDELIXOlForm form in item.formInstances)
				{
					if (form.HostHandle == InspectorArgs.InspectorWindowHandle)
					{
						appHandle = form.fAppHandle;
						break;
					}
				}
				if (appHandle != IntPtr.Zero)
				{
					break;
				}
			}
			if (appHandle != IntPtr.Zero)
			{
				// Locks the parent of that app window, which limits repainting while the
				// inspector's forms go away.
				Utils.LockWindowTemporary(WindowsAPI.GetParent(appHandle), ReceiverWindowHandle);
			}
			// Guards against reentry: a nested call still refreshes the count and takes the window
			// lock, but returns before the hide loop.
			if (State.isAsyncWordEditorHideRunning)
			{
				return;
			}
			State.isAsyncWordEditorHideRunning = true;
			try
			{
				int result;
				int attempts = 0;
				// Sends the hide message synchronously until the receiver returns 0, and only a 0
				// reply unregisters the inspector windows. The loop is capped: when the receiver
				// keeps answering non-zero, sends 1 through 10 repeat, and the 11th send is forced
				// to 0 after its check, so the windows are never unregistered in that case.
				do
				{
					attempts++;
					result = (int)WindowsAPI.SendMessage(ReceiverWindowHandle, (int)WatchEngineMessages.msgWindowEngineHide, InspectorArgs.InspectorWindowHandle, new IntPtr((int)ObdelixItemType.OlMailInspector));
					if (result == 0)
					{
						DeleteInspectorWindowsForSearching(InspectorArgs);
					}
					if (attempts > 10)
					{
						Log.AddMessage("DoOLInspectorClose Break cycle");
						result = 0;
					}
				}
				while (result != 0);
				DeleteFormsForAbsentInspectors();
				using (new LogIndent("LOCK in DoInspectorClose", true))
				{
					// Under the watch-engine lock, if this inspector was Outlook's last window,
					// every form is deleted and the web view folder settings are restored.
					lock (WatchEngine.LockObject)
					{
						if (isClosingOutlookOnInspectorClose())
						{
							DeleteAllForms();
							RestoreWebViewFolderSettings();
						}
					}
				}
			}
			finally
			{
				State.isAsyncWordEditorHideRunning = false;
			}
		}

		/// <summary>
		/// Decides whether closing an explorer means Outlook is exiting. For 2000 this holds when
		/// at most one explorer is counted, for 2002 to 2013 only when none are, and for any other
		/// version it always does.
		/// </summary>
		internal bool isClosingOutlookOnExplorerClose()
		{
			switch (OutlookVersion)
			{
				case OBDELIXOutlookVersion.v2000:
					return OutlookUtils.ExplorersCount(OutlookApplication) <= 1;
				case OBDELIXOutlookVersion.v2002:
					return OutlookUtils.ExplorersCount(OutlookApplication) == 0;
				case OBDELIXOutlookVersion.v2003:
					return OutlookUtils.ExplorersCount(OutlookApplication) == 0;
				case OBDELIXOutlookVersion.v2007:
				case OBDELIXOutlookVersion.v2010:
				case OBDELIXOutlookVersion.v2013:
					return OutlookUtils.ExplorersCount(OutlookApplication) == 0;
				default:
					return true;
			}
		}

		/// <summary>
		/// True only when no explorers remain and the inspector count meets the version's
		/// threshold: 1 for 2000, 2003 and 2007 to 2013, and 0 for 2002. For example, 2010 with no
		/// explorers and one inspector gives true, while 2002 with the same counts gives false. Any
		/// other version leaves lastInspector false, so the result is false.
		/// </summary>
		internal bool isClosingOutlookOnInspectorClose()
		{
			bool noExplorers = OutlookUtils.ExplorersCount(OutlookApplication) == 0;
			bool lastInspector = false;
			switch (OutlookVersion)
			{
				case OBDELIXOutlookVersion.v2000:
					lastInspector = OutlookUtils.InspectorsCount(OutlookApplication) == 1;
					break;
				case OBDELIXOutlookVersion.v2002:
					lastInspector = OutlookUtils.InspectorsCount(OutlookApplication) == 0;
					break;
				case OBDELIXOutlookVersion.v2003:
					lastInspector = OutlookUtils.InspectorsCount(OutlookApplication) == 1;
					break;
				case OBDELIXOutlookVersion.v2007:
				case OBDELIXOutlookVersion.v2010:
				case OBDELIXOutlookVersion.v2013:
					lastInspector = OutlookUtils.InspectorsCount(OutlookApplication) == 1;
					break;
			}
			if (noExplorers)
			{
				return lastInspector;
			}
			return false;
		}

		internal void DoExplorerActivate(object sender)
		{
			Log.AddMessage("DoExplorerActivate");
			// Subscribers receive the manager itself; their exceptions are reported and not passed
			// on.
			if (explorerActivateHandler != null)
			{
				try
				{
					Log.AddMessage("Before OnExplorerActivate");
					explorerActivateHandler(this);
					Log.AddMessage("After OnExplorerActivate");
				}
				catch (Exception ex)
				{
					ExceptionManager.ProcessError(ex, this, GetType().Name + "." + MethodBase.GetCurrentMethod().Name);
				}
			}
		}

		internal void OnDestroyEmbededWindow(IntPtr HostHandle, IntPtr EmbededWindowHandle)
		{
			using (new LogIndent("Event OnDestroyEmbededWindow"))
			{
				// Forms in all add-ins tied to the destroyed embedded window are hidden first,
				// then each descriptor hides its own forms tied to it.
				HideAllFormsInAllAddins(EmbededWindowHandle);
				for (int i = 0; i < Items.Count; i++)
				{
					Items[i].HideFormsByEmbededWindowHandle(EmbededWindowHandle);
				}
			}
		}

		internal void DoExplorerClose(OBDELIXOlExplorerArguments ExplorerArgs)
		{
			Log.AddMessage("DoExplorerClose");
			State.isExplorerCloseRunning = true;
			try
			{
				using (new LogIndent("LOCK in DoExplorerClose", true))
				{
					lock (WatchEngine.LockObject)
					{
						bool isClosingOutlook = isClosingOutlookOnExplorerClose();
						// An open inspector overrides the explorer-count rule, so the forms stay
						// alive while any inspector remains.
						if (isClosingOutlook && OutlookUtils.InspectorsCount(OutlookApplication) > 0)
						{
							isClosingOutlook = false;
						}
						if (isClosingOutlook)
						{
							// Shutdown path: every form is deleted, all service forms and task
							// panes are hidden, and the web view folder settings are restored.
							DeleteAllForms();
							HideAllServiceForm();
							HideAllCTP(ExplorerArgs);
							RestoreWebViewFolderSettings();
						}
						else
						{
							// Otherwise only this explorer's forms and its two service forms are
							// removed or hidden.
							DeleteExplorerForms(ExplorerArgs);
							HideFolderViewServiceForm(ExplorerArgs);
							HideReadingPaneServiceForm(ExplorerArgs);
						}
					}
				}
			}
			catch (Exception ex)
			{
				ExceptionManager.ProcessError(ex, this, GetType().Name + "." + MethodBase.GetCurrentMethod().Name);
			}
			finally
			{
				State.isExplorerCloseRunning = false;
			}
		}

		internal void DoExplorerBeforeViewSwitch(OBDELIXOlExplorerArguments ExplorerArgs)
		{
			Log.AddMessage("DoExplorerBeforeViewSwitch");
			// Nothing is hidden during shutdown or a folder refresh, and the flag below is not set
			// on this early return.
			if (State.isShutdown || State.isRefreshingFolder)
			{
				return;
			}
			try
			{
				for (int i = 0; i < Items.Count; i++)
				{
					if (Items[i].IsSuperGridLayout)
					{
						Items[i].HideExplorerForms(ExplorerArgs);
					}
				}
				HideFolderViewServiceForm(ExplorerArgs);
			}
			finally
			{
				// Set in finally, so it is also set when hiding throws; other handlers read it to
				// know that a view switch has just started.
				State.BeforeViewSwitchJustNowOccured = true;
			}
		}

		/// <summary>
		/// Returns the app window of the first visible super-grid form in this explorer, or
		/// IntPtr.Zero if there is none; the folder-switch handler passes it to
		/// HideAllFormsInAllAddins.
		/// </summary>
		internal IntPtr GetSuperGridLayoutWindowHandle(OBDELIXOlExplorerArguments ExplorerArgs)
		{
			for (int i = 0; i < Items.Count; i++)
			{
				if (Items[i].IsSuperGridLayout)
				{
					OBDELIXOlForm form = Items[i].GetFirstVisibleExplorerForm(ExplorerArgs);
					if (form != null)
					{
						Log.AddMessage(string.Format("GetSuperGridLayoutWindowHandle {0:X}", form.AppWindow.Handle.ToInt32()));
						return form.AppWindow.Handle;
					}
				}
			}
			return IntPtr.Zero;
		}

		internal IntPtr GetNavigationPaneLayoutWindowHandle(OBDELIXOlExplorerArguments ExplorerArgs)
		{
			for (int i = 0; i < Items.Count; i++)
			{
				if (Items[i].IsNavigationPaneLayout)
				{
					OBDELIXOlForm form = Items[i].GetFirstVisibleExplorerForm(ExplorerArgs);
					if (form != null)
					{
						Log.AddMessage(string.Format("GetNavigationPaneLayoutWindowHandle {0:X}", form.AppWindow.Handle.ToInt64()));
						return form.AppWindow.Handle;
					}
				}
			}
			return IntPtr.Zero;
		}

		internal IntPtr GetTodoBarPaneLayoutWindowHandle(OBDELIXOlExplorerArguments ExplorerArgs)
		{
			for (int i = 0; i < Items.Count; i++)
			{
				if (Items[i].IsTodoBarLayout)
				{
					OBDELIXOlForm form = Items[i].GetFirstVisibleExplorerForm(ExplorerArgs);
					if (form != null)
					{
						Log.AddMessage(string.Format("GetTodoBarPaneLayoutWindowHandle {0:X}", form.AppWindow.Handle.ToInt64()));
						return form.AppWindow.Handle;
					}
				}
			}
			return IntPtr.Zero;
		}

		internal IntPtr GetInspectorRegionLayoutWindowHandle(OBDELIXOlInspectorArguments InspectorArgs)
		{
			for (int i = 0; i < Items.Count; i++)
			{
				if (Items[i].IsInspectorRegionClientLayout)
				{
					OBDELIXOlForm form = Items[i].GetFirstVisibleInspectorForm(InspectorArgs);
					if (form != null)
					{
						Log.AddMessage(string.Format("GetInspectorRegionLayoutWindowHandle {0:X}", form.AppWindow.Handle.ToInt64()));
						return form.AppWindow.Handle;
					}
				}
			}
			return IntPtr.Zero;
		}

		/// <summary>
		/// Finds a visible inspector-region form whose app window is the given handle, across all
		/// inspectors, and returns null if there is none. The two methods below do the same for
		/// folder-view and reading-pane layouts.
		/// </summary>
		internal OBDELIXOlForm GetFirstVisibleInspectorRegionLayoutForm(IntPtr WindowHandle)
		{
			for (int i = 0; i < Items.Count; i++)
			{
				if (Items[i].IsInspectorRegionClientLayout)
				{
					for (int j = 0; j < Items[i].FormInstanceCount; j++)
					{
						OBDELIXOlForm form = Items[i].FormInstances(j);
						if (form.Visible && form.AppWindow.Handle == WindowHandle)
						{
							return form;
						}
					}
				}
			}
			return null;
		}

		internal OBDELIXOlForm GetFirstVisibleFolderViewLayoutForm(IntPtr WindowHandle)
		{
			for (int i = 0; i < Items.Count; i++)
			{
				if (Items[i].IsFolderViewClientLayout)
				{
					for (int j = 0; j < Items[i].FormInstanceCount; j++)
					{
						OBDELIXOlForm form = Items[i].FormInstances(j);
						if (form.Visible && form.AppWindow.Handle == WindowHandle)
						{
							return form;
						}
					}
				}
			}
			return null;
		}

		internal OBDELIXOlForm GetFirstVisibleReadingPaneLayoutForm(IntPtr WindowHandle)
		{
			for (int i = 0; i < Items.Count; i++)
			{
				if (Items[i].IsReadingPaneLayout)
				{
					for (int j = 0; j < Items[i].FormInstanceCount; j++)
					{
						OBDELIXOlForm form = Items[i].FormInstances(j);
						if (form.Visible && form.AppWindow.Handle == WindowHandle)
						{
							return form;
						}
					}
				}
			}
			return null;
		}

		internal IntPtr GetWebViewPaneLayoutWindowHandle(OBDELIXOlExplorerArguments ExplorerArgs)
		{
			for (int i = 0; i < Items.Count; i++)
			{
				if (Items[i].IsWebViewPaneLayout)
				{
					OBDELIXOlForm form = Items[i].GetFirstVisibleExplorerForm(ExplorerArgs);
					if (form != null)
					{
						Log.AddMessage(string.Format("GetWebViewPaneLayoutWindowHandle {0:X}", form.AppWindow.Handle.ToInt64()));
						return form.AppWindow.Handle;
					}
				}
			}
			return IntPtr.Zero;
		}

		internal IntPtr GetReadingPaneLayoutWindowHandle(OBDELIXOlExplorerArguments ExplorerArgs)
		{
			for (int i = 0; i < Items.Count; i++)
			{
				if (Items[i].IsReadingPaneLayout)
				{
					OBDELIXOlForm form = Items[i].GetFirstVisibleExplorerForm(ExplorerArgs);
					if (form != null)
					{
						Log.AddMessage(string.Format("GetReadingPaneLayoutWindowHandle {0:X}", form.AppWindow.Handle.ToInt64()));
						return form.AppWindow.Handle;
					}
				}
			}
			return IntPtr.Zero;
		}

		internal void DoExplorerBeforeFolderSwitch(OBDELIXOlExplorerArguments ExplorerArgs, OBDELIXOlExplorerArguments NewFolderExplorerArgs)
		{
			Log.AddMessage("DoExplorerBeforeFolderSwitch");
			if (State.isShutdown || State.isRefreshingFolder)
			{
				return;
			}
			try
			{
				// After a new explorer on a pre-2007 version this flag is set, and the hiding
				// below is skipped.
				if (!State.OutlookNewExplorerJustNowOccured)
				{
					try
					{
						// Freezes drawing of the explorer while forms are hidden; the finally call
						// with IntPtr.Zero always ends the freeze, even when hiding throws.
						ObdelixLockWindowUpdate(ExplorerArgs.ExplorerWindowHandle);
						HideAllFormsInAllAddins(GetSuperGridLayoutWindowHandle(ExplorerArgs));
						HideAllFormsInAllAddins(GetWebViewPaneLayoutWindowHandle(ExplorerArgs));
						HideAllFormsInAllAddins(GetReadingPaneLayoutWindowHandle(ExplorerArgs));
						// Two passes run, one over inactive forms and then one over active forms.
						// Pane layouts (super grid, web view, reading pane) are always hidden for
						// the old folder. Side-bar layouts (navigation pane, Outlook bar, to-do
						// bar, dock) are hidden only when they do not match the new folder, so
						// they stay up when they apply to both folders.
						for (int i = 0; i < Items.Count; i++)
						{
							if (Items[i].IsSuperGridLayout || Items[i].IsWebViewPaneLayout || Items[i].IsReadingPaneLayout)
							{
								Items[i].HideNotActiveExplorerForms(ExplorerArgs);
							}
							if (Items[i].IsNavigationPaneLayout || Items[i].IsOutlookBarLayout || Items[i].IsTodoBarLayout || Items[i].IsDockLayout)
							{
								if (!Items[i].CorrespondExplorerContext(NewFolderExplorerArgs))
								{
									Items[i].HideNotActiveExplorerForms(NewFolderExplorerArgs);
								}
							}
						}
						for (int i = 0; i < Items.Count; i++)
						{
							if (Items[i].IsSuperGridLayout || Items[i].IsWebViewPaneLayout || Items[i].IsReadingPaneLayout)
							{
								Items[i].HideActiveExplorerForms(ExplorerArgs);
							}
							if (Items[i].IsNavigationPaneLayout || Items[i].IsOutlookBarLayout || Items[i].IsTodoBarLayout || Items[i].IsDockLayout)
							{
								if (!Items[i].CorrespondExplorerContext(NewFolderExplorerArgs))
								{
									Items[i].HideActiveExplorerForms(NewFolderExplorerArgs);
								}
							}
						}
						HideAllCTP(ExplorerArgs);
						HideFolderViewServiceForm(ExplorerArgs);
						HideReadingPaneServiceForm(ExplorerArgs);
					}
					finally
					{
						ObdelixLockWindowUpdate(IntPtr.Zero);
					}
					// Raised after the drawing freeze ends, with the old and new folders; the args
					// are disposed after the subscribers return.
					if (beforeFolderSwitchExHandler != null)
					{
						using (BeforeFolderSwitchExEventArgs args = new BeforeFolderSwitchExEventArgs(ExplorerArgs.FolderObj, NewFolderExplorerArgs.FolderObj))
						{
							try
							{
								using (new OBDELIXEventRaising("OBDELIXBeforeFolderSwitchEx", EventOptions.LockRegionState))
								{
									beforeFolderSwitchExHandler(this, args);
								}
							}
							catch (Exception ex)
							{
								ExceptionManager.ProcessError(ex, this, GetType().Name + "." + MethodBase.GetCurrentMethod().Name);
							}
						}
					}
					// The new folder's web view pane is processed last, after all hiding and
					// subscriber calls.
					ProcessFolderWebViewPane(NewFolderExplorerArgs.ExplorerObj, NewFolderExplorerArgs.FolderObj);
				}
				else if (OutlookVersion == OBDELIXOutlookVersion.v2003)
				{
					// On 2003, the web view pane is still processed after a new explorer, even
					// though the hiding was skipped.
					ProcessFolderWebViewPane(NewFolderExplorerArgs.ExplorerObj, NewFolderExplorerArgs.FolderObj);
				}
			}
			catch (Exception ex)
			{
				ExceptionManager.ProcessError(ex, this, GetType().Name + "." + MethodBase.GetCurrentMethod().Name);
			}
			finally
			{
				// Set even when an error occurred, but not on the early return; as the name shows,
				// it tells the following view-switch handling that it comes from this folder
				// switch.
				State.BeforeFolderSwitchJustNowOccuredAndNeedSkipViewSwitch = true;
			}
		}

		private void HideClientSubpaneServiceForm(OBDELIXOlInspectorArguments InspectorArgs)
		{
			Log.AddMessage("HideClientSubpaneServiceForm");
			// No service form exists for inspectors without a region, so the hide is skipped when
			// it is null.
			if (InspectorArgs.InspectorRegionServiceForm != null)
			{
				InspectorArgs.InspectorRegionServiceForm.HideByManager();
			}
		}

		private void HideReadingPaneServiceForm(OBDELIXOlExplorerArguments ExplorerArgs)
		{
			if (ExplorerArgs.ReadingPaneServiceForm != null)
			{
				ExplorerArgs.ReadingPaneServiceForm.HideByManager();
			}
		}

		private void HideFolderViewServiceForm(OBDELIXOlExplorerArguments ExplorerArgs)
		{
			if (ExplorerArgs.FolderViewServiceForm != null)
			{
				ExplorerArgs.FolderViewServiceForm.HideByManager();
			}
		}

		/// <summary>
		/// Hides every service form across all tracked windows: the region form of each inspector,
		/// and the reading-pane and folder-view forms of each explorer. DoExplorerClose calls it on
		/// the shutdown path.
		/// </summary>
		private void HideAllServiceForm()
		{
			for (int i = 0; i < inspectorsEvents.InspectorList.Count; i++)
			{
				OBDELIXForm regionForm = (inspectorsEvents.InspectorList[i] as OlInspectorEvents_BaseLogic).InspectorRegionServiceForm;
				if (regionForm != null)
				{
					regionForm.HideByManager();
				}
			}
			for (int i = 0; i < explorersEvents.ExplorerList.Count; i++)
			{
				OBDELIXForm readingPaneForm = (explorersEvents.ExplorerList[i] as OlExplorerEvents_BaseLogic).ReadingPaneServiceForm;
				if (readingPaneForm != null)
				{
					readingPaneForm.HideByManager();
				}
				OBDELIXForm folderViewForm = (explorersEvents.ExplorerList[i] as OlExplorerEvents_BaseLogic).FolderViewServiceForm;
				if (folderViewForm != null)
				{
					folderViewForm.HideByManager();
				}
			}
		}
	}
}
