/*
 * Connects the manager to its Outlook host and turns host notifications into form updates and
 * public events. The host's Version string sets the version, which then picks the application sink
 * and decides which paths run. The explorer, inspector and add-in-module sinks are attached in a
 * fixed order and detached again. Handlers for reading pane, navigation pane, to-do bar and dock
 * changes first delete or hide the forms in Items that match the explorer's context, then show
 * matching forms or raise the event. Folder refreshes, add-in notification and COM add-in checks
 * go through late-bound COM calls and release each reference they obtain.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ComponentModel.Design.Serialization;
using System.ComponentModel;
using System.Windows.Forms;
using System.ComponentModel.Design;
using System.IO;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using FenveRa.Extensions;

namespace FenveRa
{
    /// <summary>
    /// Component that hosts the OBDELIXOlForms collection
    /// </summary>
    public sealed partial class FenveRaManager : Component
    {
		/// <summary>
		/// Does nothing until State.WasAddinInitialize is set. Subscribers get the event before any
		/// forms are shown, so the loop below sees whatever state their handlers left. Only items
		/// whose context matches this explorer and whose layout is the navigation pane are passed
		/// to DoExplorerFormShow.
		/// </summary>
		private void DoNavigationPaneShow(OBDELIXOlExplorerArguments ExplorerArgs)
		{
            Log.AddMessage("DoNavigationPaneShow");
            if (!State.WasAddinInitialize)
                return;
			if (navigationPaneShowHandler != null)
			{
                using (NavigationPaneShowEventArgs eventArgs = new NavigationPaneShowEventArgs(false))
				{
                    // The event is raised inside an OBDELIXEventRaising scope with
                    // EventOptions.LockRegionState, the same wrapper every event raised in this
                    // class uses, and the scope is disposed even if a handler throws.
                    using (new Extensions.OBDELIXEventRaising("OBDELIXNavigationPaneShow", Extensions.EventOptions.LockRegionState))
                    {
                        navigationPaneShowHandler(this, eventArgs);
                    }
				}
			}
			for (int i = 0; i < Items.Count; i++)
			{
				if (((Items[i].CorrespondExplorerContext(ExplorerArgs))) 
                    && (Items[i].IsNavigationPaneLayout))
				{
					DoExplorerFormShow(Items[i], ExplorerArgs);
				}
			}
		}

        /// <summary>
        /// Runs ExplorerFormsHideShow for each item that matches the explorer's context and has
        /// Is106510661067Layout set, except items whose ExplorerLayout is the reading-pane layout.
        /// The window is locked for the whole loop, so the explorer window is updated once rather
        /// than once per form.
        /// </summary>
        private void Refresh10651066Layout(OBDELIXOlExplorerArguments ExplorerArgs)
		{
            ObdelixLockWindowUpdate(ExplorerArgs.ExplorerWindowHandle);
            try
            {
                for (int i = 0; i < this.Items.Count; i++)
                {
                    if (((Items[i].CorrespondExplorerContext(ExplorerArgs)))
                        &&
                        (Items[i].Is106510661067Layout)
                        &&
                        (Items[i].ExplorerLayout != OBDELIXOlExplorerLayout.OBDELIXReadingPaneLayout)
                        )
                    {
                        Items[i].ExplorerFormsHideShow();
                    }
                }
            }
            finally
            {
                // This call with IntPtr.Zero pairs with the lock taken above, and the finally
                // makes it run even when a form throws.
                ObdelixLockWindowUpdate(IntPtr.Zero);
            }
		}

		/// <summary>
		/// A zero handle is skipped, so nothing is sent. Otherwise msgHideAllRegionForms goes to
		/// the window, and a second message check through msgExists only decides whether a warning
		/// is logged. No result is returned to the caller.
		/// </summary>
		internal void HideAllFormsInAllAddins(IntPtr WindowHandle)
		{
			if (WindowHandle != IntPtr.Zero)
			{
				Extensions.SubclassMessages.msgHideAllRegionForms.SendMessage(WindowHandle, IntPtr.Zero, IntPtr.Zero);
				if (Extensions.SubclassMessages.msgExists.CheckMessageResult(WindowHandle, IntPtr.Zero, IntPtr.Zero, 77))
				{
					Log.AddWarning("CheckOBDELIXMessageResult Error");
				}
			}
		}
		
		/// <summary>
		/// The order is fixed: the stored layout becomes Off, non-cached reading-pane forms are
		/// deleted, the remaining ones are hidden, the service form is hidden, the layout is
		/// refreshed, and only then is ReadingPaneHide raised. An exception in the early steps
		/// skips the event.
		/// </summary>
		private void DoReadingPaneHide(OBDELIXOlExplorerArguments ExplorerArgs)
		{
			Log.AddMessage("DoReadingPaneHide");
			try
			{
				_readingPaneLayout = OBDELIXOlReadingPaneLayout.Off;

				DeleteContextedNotCachedExplorerForms(ExplorerArgs, OBDELIXOlExplorerLayoutGroups.ReadingPane);
				HideContextedExplorerForms(ExplorerArgs, OBDELIXOlExplorerLayoutGroups.ReadingPane);

				HideReadingPaneServiceForm(ExplorerArgs);

				Refresh10651066Layout(ExplorerArgs);

				if (readingPaneHideHandler != null)
				{
                    using (ReadingPaneHideEventArgs eventArgs = new ReadingPaneHideEventArgs())
					{
						// A handler exception is caught here and passed to ExceptionManager. It
						// does not reach the outer catch, so both catches report under the same
						// method name.
						try
						{
							Log.AddMessage("Before OBDELIXReadingPaneHide");
                            using (new Extensions.OBDELIXEventRaising("OBDELIXReadingPaneHide", Extensions.EventOptions.LockRegionState))
                            {
                                readingPaneHideHandler(this, eventArgs);
                            }
							Log.AddMessage("After OBDELIXReadingPaneHide");
						}
						catch (Exception exc)
						{
							Extensions.ExceptionManager.ProcessError(exc, 
								this, 
								GetType().Name + "." + MethodBase.GetCurrentMethod().Name);
						}
					}
				}
			}
			catch (Exception exc)
			{
				Extensions.ExceptionManager.ProcessError(exc, 
					this, 
					GetType().Name + "." + MethodBase.GetCurrentMethod().Name);
			}
		}

		/// <summary>
		/// Does nothing without subscribers. Handler exceptions are passed to ExceptionManager and
		/// not rethrown. DoTodoBarHide calls this only for hosts older than 2010, but the method is
		/// internal and may be called from elsewhere.
		/// </summary>
		internal void RaiseTodoBarHideEvent()
		{
            if (todoBarHideHandler != null)
            {
            	using (var eventArgs = new TodoBarHideEventArgs())
                {
                    try
                    {
                        using (new Extensions.OBDELIXEventRaising("OBDELIXTodoBarHide", Extensions.EventOptions.LockRegionState))
                        {
                            todoBarHideHandler(this, eventArgs);
                        }
                    }
                    catch (Exception exc)
                    {
                    	Extensions.ExceptionManager.ProcessError(exc, 
							this, 
							GetType().Name + "." + MethodBase.GetCurrentMethod().Name);
                    }
                }
            }
		}
		/// <summary>
		/// Deletes non-cached to-do bar forms and hides the rest before the hide event, so handlers
		/// run after the forms are gone. On 2010 and later hosts no event is raised from here.
		/// </summary>
		private void DoTodoBarHide(OBDELIXOlExplorerArguments ExplorerArgs)
		{
			Log.AddMessage("DoTodoBarHide");
			try
			{
				DeleteContextedNotCachedExplorerForms(ExplorerArgs, OBDELIXOlExplorerLayoutGroups.TodoBar);
				HideContextedExplorerForms(ExplorerArgs, OBDELIXOlExplorerLayoutGroups.TodoBar);
				if (OutlookVersion < OBDELIXOutlookVersion.v2010)
					RaiseTodoBarHideEvent();
			}
			catch (Exception exc)
			{
				Extensions.ExceptionManager.ProcessError(exc,
					this,
					GetType().Name + "." + MethodBase.GetCurrentMethod().Name);
			}
		}

		/// <summary>
		/// Same pattern as RaiseTodoBarHideEvent: skipped when there are no subscribers, and
		/// exceptions are reported, not rethrown.
		/// </summary>
		internal void RaiseTodoBarMinimizeEvent()
		{
			if (todoBarMinimizeHandler != null)
			{
				using (TodoBarMinimizeEventArgs eventArgs = new TodoBarMinimizeEventArgs())
				{
					try
					{
                        using (new Extensions.OBDELIXEventRaising("OBDELIXTodoBarMinimize", Extensions.EventOptions.LockRegionState))
                        {
                            todoBarMinimizeHandler(this, eventArgs);
                        }
					}
					catch (Exception exc)
					{
						Extensions.ExceptionManager.ProcessError(
							exc, 
							this, 
							GetType().Name + "." + MethodBase.GetCurrentMethod().Name);
					}
				}
			}
		}
		private void DoTodoBarMinimize(OBDELIXOlExplorerArguments ExplorerArgs)
		{
            Log.AddMessage("DoTodoBarMinimize");
			try
			{
				DeleteContextedNotCachedExplorerForms(ExplorerArgs, OBDELIXOlExplorerLayoutGroups.TodoBar);
				HideContextedExplorerForms(ExplorerArgs, OBDELIXOlExplorerLayoutGroups.TodoBar);
				if (OutlookVersion < OBDELIXOutlookVersion.v2010)
					RaiseTodoBarMinimizeEvent();
			}
			catch(Exception exc)
			{
				Extensions.ExceptionManager.ProcessError(exc, 
					this, 
					GetType().Name + "." + MethodBase.GetCurrentMethod().Name);
			}
		}

		/// <summary>
		/// Raises the to-do bar show event under the same locking scope. Handler exceptions are
		/// reported through ExceptionManager.
		/// </summary>
		internal void RaiseOBDELIXTodoBarShowEvent()
		{
			if (todoBarShowHandler != null)
			{
				using (TodoBarShowEventArgs eventArgs = new TodoBarShowEventArgs())
				{
					try
					{
                        using (new Extensions.OBDELIXEventRaising("OBDELIXTodoBarShow", Extensions.EventOptions.LockRegionState))
                        {
                            todoBarShowHandler(this, eventArgs);
                        }
					}
					catch (Exception exc)
					{
						Extensions.ExceptionManager.ProcessError(exc, 
							this, 
							GetType().Name + "." + MethodBase.GetCurrentMethod().Name);
					}
				}
			}
		}
		/// <summary>
		/// Unlike the hide path, the event is raised before any form is shown. The uninitialized
		/// check sits inside the try, so an early return happens before either step. Each item that
		/// matches the context and has the to-do bar layout goes through DoExplorerFormShow.
		/// </summary>
		private void DoTodoBarShow(OBDELIXOlExplorerArguments ExplorerArgs)
		{
            Log.AddMessage("DoTodoBarShow");
			try
			{
				if (!State.WasAddinInitialize)
					return;
				if (OutlookVersion < OBDELIXOutlookVersion.v2010)
					RaiseOBDELIXTodoBarShowEvent();

				for (int i = 0; i < Items.Count; i++)
				{
					if ((Items[i].CorrespondExplorerContext(ExplorerArgs)) 
						&& (Items[i].IsTodoBarLayout))
					{
						DoExplorerFormShow(Items[i], ExplorerArgs);
					}
				}
			}
			catch (Exception exc)
			{
				Extensions.ExceptionManager.ProcessError(exc,
					this, 
					GetType().Name + "." + MethodBase.GetCurrentMethod().Name);
			}
		}

		/// <summary>
		/// The new layout is stored in _readingPaneLayout before the refresh and the event, so the
		/// ReadingPaneLayout property already returns it while handlers run. The event args carry
		/// the same value taken from ExplorerArgs.
		/// </summary>
		private void DoReadingPaneMove(OBDELIXOlExplorerArguments ExplorerArgs)
		{
            Log.AddMessage("DoReadingPaneMove");
			try
			{
				_readingPaneLayout = ExplorerArgs.ReadingPaneLayout;

				Refresh10651066Layout(ExplorerArgs);
				if (readingPaneMoveHandler != null)
				{
                    using (ReadingPaneMoveEventArgs eventArgs = new ReadingPaneMoveEventArgs(ExplorerArgs.ReadingPaneLayout))
					{
						try
						{
                            using (new Extensions.OBDELIXEventRaising("OBDELIXReadingPaneMove", Extensions.EventOptions.LockRegionState))
                            {
                                readingPaneMoveHandler(this, eventArgs);
                            }
						}
						catch (Exception exc)
						{
							Extensions.ExceptionManager.ProcessError(exc, 
								this, 
								GetType().Name + "." + MethodBase.GetCurrentMethod().Name);
						}
					}
				}
			}
			catch (Exception exc)
			{
				Extensions.ExceptionManager.ProcessError(exc, 
					this, 
					GetType().Name + "." + MethodBase.GetCurrentMethod().Name);
			}
		}

		/// <summary>
		/// Returns the last value set by DoReadingPaneMove, or Off after DoReadingPaneHide.
		/// </summary>
		internal OBDELIXOlReadingPaneLayout ReadingPaneLayout
		{
			get { return (_readingPaneLayout); }
		}

		/// <summary>
		/// Sends a Synchronize extension event carrying key to every connected COM add-in that
		/// exposes DoExtensionEvent. State.isNotifyAddin stays true for the whole call and is
		/// cleared in the outer finally. Every failure ends as a warning in the log and nothing
		/// reaches the caller. Because the per-add-in try has no catch, one add-in that throws
		/// stops the loop, and later add-ins are not notified.
		/// </summary>
		private void NotifyAddins(string key)
		{
			try
			{
				State.isNotifyAddin = true;
				object AddInsReference = null;
				try
				{
					AddInsReference = OutlookApplication.GetType().InvokeMember("COMAddIns",
						BindingFlags.GetProperty, null, OutlookApplication, new object[0]);

					if (AddInsReference == null)
						Extensions.ExceptionManager.ProcessError(
                            new System.Exception("COM AddIns have not been determined."), 
                            this, 
                            GetType().Name + "." + MethodBase.GetCurrentMethod().Name);
					
					// Count is read once before the loop. The COM collection is indexed from 1, so
					// with Count 3 the loop asks for Item(1), Item(2) and Item(3).
					Object c = AddInsReference.GetType().InvokeMember("Count", 
						BindingFlags.GetProperty, null, AddInsReference, new object[0]);
                    for (int i = 1; i <= Convert.ToInt32(c); i++)
                    {
					    Object tmpAddinReference = null;
						Object tmpObjectToNotify = null;
						try
						{
							tmpAddinReference = AddInsReference.GetType().InvokeMember("Item",
						                    BindingFlags.InvokeMethod, null, AddInsReference, new object[1] {i});

							bool connect = 
								Convert.ToBoolean(tmpAddinReference.GetType().InvokeMember("Connect",
								BindingFlags.GetProperty, null, tmpAddinReference, new object[0]));
						
							if (connect)
							{
								tmpObjectToNotify = tmpAddinReference.GetType().InvokeMember("Object",
								BindingFlags.GetProperty, null, tmpAddinReference, new object[0]);
								if(tmpObjectToNotify != null)
								{
									// A remoting proxy is notified through
									// Globals.CallRemoteMethod only when its proxied type name
									// matches OBDELIXRemoteObject. Any other proxy is skipped.
									if (RemotingServices.IsTransparentProxy(tmpObjectToNotify))
									{
										RealProxy realProxy = RemotingServices.GetRealProxy(tmpObjectToNotify);
                                        Type type = realProxy.GetProxiedType();
                                        if (Globals.CompareOBDELIXStrings(type.Name, "OBDELIXRemoteObject"))
                                        {
											Globals.CallRemoteMethod(
												tmpObjectToNotify, 
												"DoExtensionEvent", 
												new object[] { Globals.extID, "Synchronize", new object[] { key, new object[0] } });
                                        }
									}
									else
									{
										// For a local object, DoExtensionEvent is looked up on the
										// base type, including non-public instance methods. An
										// object whose base type has no such method is skipped
										// without error. The argument layout is the same as in the
										// remote call: extID, "Synchronize", then an array holding
										// key and an empty array.
										if (tmpObjectToNotify.GetType().BaseType != null)
										{
                                            MethodInfo met = tmpObjectToNotify.GetType().BaseType.GetMethod(
                                                "DoExtensionEvent", 
                                                BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
										    if(met != null)
								            {
												met.Invoke(tmpObjectToNotify, 
													new object[] { Globals.extID, "Synchronize", new object[] { key, new object[0] } });
								            }
										}
									}
								}
							}
						}
						finally
						{
							// Each add-in reference is released once per iteration, even when the
							// notification throws.
							if (tmpAddinReference != null)
							{
								Marshal.ReleaseComObject(tmpAddinReference);
							}
							if (tmpObjectToNotify != null)
							{
								tmpObjectToNotify = null;
							}
						}
					}
				}
				finally
				{
					if (AddInsReference != null)
					{
						Marshal.ReleaseComObject(AddInsReference);
					}
				}
			}
			catch (Exception exc)
			{
				Log.AddWarning("NotifyAddins: " + exc.Message);
			}
			finally
			{
				State.isNotifyAddin = false;
			}

		}

        //to know if SocialConnector exist
        internal bool SocialConnectorAddinConnected
		{
			// The check runs only while the state is Unknown. CheckSocialConnectorAddinConnection
			// sets the state to Inactive before doing anything else, so after the first access the
			// result is cached, including after a failed check.
			get
			{
                if (socialConnectorAddinState == Extensions.AddinConnectedState.Unknown)
                    CheckSocialConnectorAddinConnection();
				return socialConnectorAddinState == Extensions.AddinConnectedState.Active;
			}
		}

		/// <summary>
		/// Returns true only when the add-in key exists under root and its LoadBehavior value is 3.
		/// A missing value falls back to 0, which gives false. A value that is not an int makes the
		/// cast throw, and the caller's catch turns that into a warning.
		/// </summary>
		private bool CheckAddinConnection(string progID, Microsoft.Win32.RegistryKey root)
		{
			bool result = false;
            if (root != null)
            {
                Microsoft.Win32.RegistryKey rootKey =
                    root.OpenSubKey(@"Software\Microsoft\Office\Outlook\Addins\" + progID);

				if (rootKey != null)
					result = (int)rootKey.GetValue("LoadBehavior", 0) == 3;
            }
            return result;
		}

		/// <summary>
		/// Resets the state to Inactive first, so every path that does not prove the add-in
		/// connected, including exceptions, leaves it Inactive.
		/// </summary>
		private void CheckSocialConnectorAddinConnection()
		{
			string progId = "OscAddin.Connect";
			socialConnectorAddinState = Extensions.AddinConnectedState.Inactive;

			try
			{
				// Hosts up to 2007 are checked through the registry: LocalMachine first, then
				// CurrentUser only if the first gave false. Later hosts look up the add-in by
				// ProgID in COMAddIns and read its Connect property.
				if(OutlookVersion <= OBDELIXOutlookVersion.v2007)
                {
                    bool ks = CheckAddinConnection(progId, Microsoft.Win32.Registry.LocalMachine);
                    if (ks == false)
                        ks = CheckAddinConnection(progId, Microsoft.Win32.Registry.CurrentUser);
                    if (ks)
                        socialConnectorAddinState = Extensions.AddinConnectedState.Active;
                }
                else if (OutlookApplication != null)
                {
                    object COMAddinsObject = null;
                    COMAddinsObject = OutlookApplication.GetType().InvokeMember("COMAddIns",
                        BindingFlags.GetProperty, null, OutlookApplication, new object[] { });

					    if (COMAddinsObject != null)
					    {
						    object tmp = COMAddinsObject.GetType().InvokeMember("Item",
						        BindingFlags.InvokeMethod, null, COMAddinsObject, new object[1] { progId });
						    if (tmp != null)
						    {
							    try
							    {
								if (Convert.ToBoolean(tmp.GetType().InvokeMember("Connect",
									BindingFlags.GetProperty, null, tmp, null)))
								    socialConnectorAddinState = Extensions.AddinConnectedState.Active;
							    }
							    finally
							    {
								    Marshal.ReleaseComObject(tmp);
							    }
						    }
						    Marshal.ReleaseComObject(COMAddinsObject);
					    }
                }
			}
			catch(Exception exc)
			{
				Log.AddWarning("CheckSocialConnectorAddinConnection error: " + exc.Message);
			}
            // Logged on every call, whether the check succeeded or hit an exception.
            Log.AddSystemInfo("SocialConnectorAddin state = " + socialConnectorAddinState.ToString());
		}

		/// <summary>
		/// Runs ProcessNewInspector again for each tracked inspector that still has both a COM
		/// object and a nonzero window handle. Inspectors missing either are skipped.
		/// </summary>
		private void RefreshAllInspectors()
		{
			for (int i = 0; i < inspectorsEvents.InspectorList.Count; i++)
			{
				IntPtr inspectorHandle = 
					(inspectorsEvents.InspectorList[i] as OlInspectorEvents_BaseLogic).InspectorWindowHandle;
				object inspectorReference= 
					(inspectorsEvents.InspectorList[i] as OlInspectorEvents_BaseLogic).inspectorObj;

				if (inspectorReference != null && inspectorHandle != IntPtr.Zero)
				{
					ProcessNewInspector(inspectorReference, inspectorHandle);
				}
			}
		}

		/// <summary>
		/// Builds FolderEvent arguments for each open explorer, indexed from 1, and refreshes its
		/// current folder. Every explorer reference and argument object is released per iteration.
		/// An exception stops the loop, goes to ExceptionManager, and the Explorers collection is
		/// still released in finally.
		/// </summary>
		private void RefreshCurrentFolderForAllExplorers()
		{
            if (OutlookApplication == null)
                return;

			object explorers = null;
			try
			{
				explorers = OutlookApplication.GetType().InvokeMember("Explorers",
					BindingFlags.GetProperty, null, OutlookApplication, new object[0]);

				if (explorers != null)
				{
					int count = 0;
					count = Convert.ToInt32(explorers.GetType().InvokeMember("Count",
							BindingFlags.GetProperty, null, explorers, new object[0]));
                    for (int i = 1; i <= count; i++)
					{
						object explorerReference = null;
						try
						{
							explorerReference = explorers.GetType().InvokeMember("Item",
								BindingFlags.GetProperty,
								null, explorers, new object[1] { i });
							OBDELIXOlExplorerArguments args = 
								new OBDELIXOlExplorerArguments(this, explorerReference, OBDELIXOlCodeContext.FolderEvent);
							try
							{
								RefreshCurrentFolder(args);
							}
							finally
							{
								if (args != null)
									args.Dispose();
							}
						}
						finally
						{
							if (explorerReference != null)
							{
								Marshal.ReleaseComObject(explorerReference);
								explorerReference = null;
							}
						}
					}
				}
			}
			catch (Exception exc)
			{
				Extensions.ExceptionManager.ProcessError(exc, 
					this, 
					GetType().Name + "." + MethodBase.GetCurrentMethod().Name);
			}
			finally
			{
				if (explorers != null)
				{
					Marshal.ReleaseComObject(explorers);
				}
			}
		}

		/// <summary>
		/// Same as the all-explorers variant, but only for the explorer that
		/// OutlookUtils.GetActiveExplorer returns. That reference is released in finally.
		/// </summary>
		private void RefreshCurrentFolderForActiveExplorer()
		{
			object targetExplorer = null;
			try
			{

				targetExplorer = OutlookUtils.GetActiveExplorer(OutlookApplication);

				using (OBDELIXOlExplorerArguments ExplorerArgs = 
					new OBDELIXOlExplorerArguments(this, targetExplorer, OBDELIXOlCodeContext.FolderEvent))
				{
					RefreshCurrentFolder(ExplorerArgs);
				}
			}
			catch (Exception exc)
			{
				Extensions.ExceptionManager.ProcessError(exc, 
					this, 
					GetType().Name + "." + MethodBase.GetCurrentMethod().Name);
			}
			finally
			{
				if (targetExplorer != null)
				{
					Marshal.ReleaseComObject(targetExplorer);
					targetExplorer = null;
				}
			}
		}
		/// <summary>
		/// Refreshes the folder view by switching the explorer to the Outbox. Hosts from 2007 on
		/// take an early-return path: the old references are released, the current folder and the
		/// Outbox are stored in fields, and the explorer is switched to the Outbox. When the method
		/// returns on that path, State.isRefreshingFolder is still true and the window lock taken
		/// here is still held.
		/// </summary>
		private void RefreshCurrentFolder(OBDELIXOlExplorerArguments ExplorerArgs)
		{
            Log.AddMessage("RefreshCurrentFolder");
			if (ExplorerArgs == null)
				return;
			if (ExplorerArgs.FolderObj == null)
				return;
            if (OutlookVersion >= OBDELIXOutlookVersion.v2007)
            {
				if (_refreshCurrentFolderObj != null)
				{
					Marshal.ReleaseComObject(_refreshCurrentFolderObj);
					_refreshCurrentFolderObj = null;
				}
				if (_refreshSecondaryFolderObj != null)
				{
					Marshal.ReleaseComObject(_refreshSecondaryFolderObj);
					_refreshSecondaryFolderObj = null;
				}
				_refreshCurrentFolderObj = OutlookUtils.NewRefObj(ExplorerArgs.FolderObj);
				_refreshSecondaryFolderObj = OutlookUtils.GetDefaultFolder(
                                 OutlookApplication, OBDELIXOlDefaultFolders.olFolderOutbox);

				State.isRefreshingFolder = true;
				ObdelixLockWindowUpdate(ExplorerArgs.ExplorerWindowHandle);
                OutlookUtils.SetExplorerFolder(ExplorerArgs.ExplorerObj, _refreshSecondaryFolderObj, OutlookVersion);
                return;
            }
			// Older hosts do the whole round trip here: switch to the Outbox, let DoEvents process
			// pending messages, then switch back to the original folder. The window lock is
			// released and the flag cleared in the finally blocks.
			try
			{
				State.isRefreshingFolder = true;
				{
					if ((ExplorerArgs.FolderObj != null) && (OutboxFolderObj != null))
					{
						try
						{
							ObdelixLockWindowUpdate(ExplorerArgs.ExplorerWindowHandle);
							OutlookUtils.SetExplorerFolder(ExplorerArgs.ExplorerObj, OutboxFolderObj, OutlookVersion);
							System.Windows.Forms.Application.DoEvents();
							OutlookUtils.SetExplorerFolder(ExplorerArgs.ExplorerObj, ExplorerArgs.FolderObj, OutlookVersion);
						}
						finally
						{
							ObdelixLockWindowUpdate(IntPtr.Zero);
						}
					}
				}
			}
			catch (Exception exc)
			{
				Extensions.ExceptionManager.ProcessError(exc,
					this,
					GetType().Name + "." + MethodBase.GetCurrentMethod().Name);
			}
			finally
			{
				State.isRefreshingFolder = false;
			}
		}
		/// <summary>
		/// Each pattern is tested in turn, and a later match overwrites an earlier one, so the last
		/// matching check wins. For example, "12.0.6665.5000" matches only "12.0" and gives v2007
		/// with outlookVersionString "12.0". If no check changes outlookVersion from v0, the method
		/// throws. It also throws when there is no host application.
		/// </summary>
		private void SetOutlookVersion()
		{
			if (OutlookApplication != null)
			{
				hostVersion = Convert.ToString(OutlookApplication.GetType().InvokeMember("Version",
								BindingFlags.GetProperty, null, OutlookApplication, new object[0]));

				if (Globals.IndexOfOBDELIXString(hostVersion, "9.0") >= 0)
				{
					outlookVersion = OBDELIXOutlookVersion.v2000;
					outlookVersionString = "9.0";
				}
				if (Globals.IndexOfOBDELIXString(hostVersion, "10.0") >= 0)
				{
					outlookVersion = OBDELIXOutlookVersion.v2002;
					outlookVersionString = "10.0";
				}
				if (Globals.IndexOfOBDELIXString(hostVersion, "11.0") >= 0)
				{
					outlookVersion = OBDELIXOutlookVersion.v2003;
					outlookVersionString = "11.0";
				}
                if (Globals.IndexOfOBDELIXString(hostVersion, "12.0") >= 0)
                {
					outlookVersion = OBDELIXOutlookVersion.v2007;
					outlookVersionString = "12.0";
                }
                if (Globals.IndexOfOBDELIXString(hostVersion, "14.0") >= 0)
                {
					outlookVersion = OBDELIXOutlookVersion.v2010;
					outlookVersionString = "14.0";
                }
                if (Globals.IndexOfOBDELIXString(hostVersion, "15.0") >= 0)
                {
					outlookVersion = OBDELIXOutlookVersion.v2013;
					outlookVersionString = "15.0";
                }
				if (outlookVersion == OBDELIXOutlookVersion.v0)
					throw new System.Exception("Outlook version is not defined. SetOutlookVersion.");
			}
			else
			{
				throw new System.Exception("Unable get OutlookHost");
			}

			Log.AddSystemInfo("Outlook version: " + hostVersion);
            // Copies the version to OutlookUtils so its helpers, such as SetExplorerFolder, can
            // branch on it.
            OutlookUtils.OutlookVersion = outlookVersion; 
		}

		/// <summary>
		/// Steps must run in this order: mutexes, version detection, mail options for the detected
		/// version string, the application sink chosen by version, then the explorers and
		/// inspectors sinks. Any exception skips the remaining steps and goes to ExceptionManager.
		/// </summary>
		private void ConnectOutlookEvents()
		{
            using (Extensions.LogIndent li = new Extensions.LogIndent("ConnectOutlookEvents"))
            {
                try
                {
                    if (OutlookApplication == null)
                    {
                        throw new System.Exception("Unable get OutlookHost");
                    }

                    if (OutlookApplication != null)
                    {
						Mutexes.Create();
						SetOutlookVersion();

						mailOptions = new OutlookMailOptions(outlookVersionString);

                        // Every version from 2003 up shares the _11_ sink. v0 cannot reach this
                        // point because SetOutlookVersion throws for it.
                        switch (outlookVersion)
						{
							case OBDELIXOutlookVersion.v2000:
								// Outlook 2000
								applicationEvents = new OlApplicationEvents_SinkHelper(this, hostVersion);
								break;
							case OBDELIXOutlookVersion.v2002:
								// Outlook XP
								applicationEvents = new OlApplicationEvents_10_SinkHelper(this, hostVersion);
								break;
							case OBDELIXOutlookVersion.v2003:
							case OBDELIXOutlookVersion.v2007:
							case OBDELIXOutlookVersion.v2010:
							case OBDELIXOutlookVersion.v2013:
								// Outlook 2003 and above
								applicationEvents = new OlApplicationEvents_11_SinkHelper(this, hostVersion);
								break;
						}

						applicationEvents.ConnectTo(OutlookApplication);

						explorersEvents = new OlExplorersEvents_SinkHelper(this, hostVersion);
						if (explorersEvents.ConnectTo(OutlookApplication) == false)
						{
							throw new System.Exception("ConnectOutlookEvents: explorersEvents.ConnectTo");
						}
						inspectorsEvents = new OlInspectorsEvents_SinkHelper(this);
						if (inspectorsEvents.ConnectTo(OutlookApplication) == false)
						{
							throw new System.Exception("ConnectOutlookEvents: inspectorsEvents.ConnectTo");
						}

					    // An inspector that is already open when the sinks attach gets no
					    // NewInspector event of its own, so the active one is passed to the sink
					    // by hand. A failure while reading ActiveInspector is ignored.
					    object ActiveInspectorObj = null;
					    try
					    {
						    ActiveInspectorObj = OutlookApplication.GetType().InvokeMember("ActiveInspector",
								BindingFlags.GetProperty, null, OutlookApplication, null);
					    }
					    catch
					    {
					    }
					    if (ActiveInspectorObj != null)
					    {
						    ((IInspectorsEvents)inspectorsEvents).NewInspector(ActiveInspectorObj);
					    }
                    }
                }
                catch (System.Exception exc)
                {
                    Extensions.ExceptionManager.ProcessError(exc,
                        this,
                        GetType().Name + "." + MethodBase.GetCurrentMethod().Name);
                }
            }
		}

		/// <summary>
		/// Detaches explorers, then inspectors, then the application sink, disposing each one and
		/// setting its field to null, so a second call skips them. A failure in Mutexes.Close is
		/// only logged. Any other exception goes to ExceptionManager.
		/// </summary>
		private void DisconnectOutlookEvents()
		{
            using (Extensions.LogIndent li = new Extensions.LogIndent("DisconnectOutlookEvents"))
            {
                try
                {
                    if (explorersEvents != null)
                    {
                        explorersEvents.RemoveConnection();
                        explorersEvents.Dispose();
                        explorersEvents = null;
                    }
                    if (inspectorsEvents != null)
                    {
                        inspectorsEvents.RemoveConnection();
                        inspectorsEvents.Dispose();
                        inspectorsEvents = null;
                    }
                    if (applicationEvents != null)
                    {
                        applicationEvents.RemoveConnection();
                        applicationEvents.Dispose();
                        applicationEvents = null;
                    }

					try
					{
						Mutexes.Close();
					}
					catch (Exception exc)
					{
						Log.AddWarning(exc.Message);
					}
				}
                catch (System.Exception exc)
                {
                    Extensions.ExceptionManager.ProcessError(exc,
                        this,
                        GetType().Name + "." + MethodBase.GetCurrentMethod().Name);
                }
            }
		}
		/// <summary>
		/// Skipped in design mode. The cast of owner is a direct cast, so an owner that does not
		/// implement IConnectionPointContainer throws instead of reaching the null check. The
		/// cookie from Advise is kept in m_Cookie for DisconnectAddinModuleEvents.
		/// </summary>
		private void ConnectAddinModuleEvents()
		{
            using (Extensions.LogIndent li = new Extensions.LogIndent("ConnectAddinModuleEvents", true))
            {
                if (!DesignMode)
                {
                    Guid AddInEventsGuid = new Guid("441D6D15-71C6-43f7-89AF-B56EA1516DAE");
                    System.Runtime.InteropServices.ComTypes.IConnectionPointContainer oConnPointContainer =
                        (System.Runtime.InteropServices.ComTypes.IConnectionPointContainer)owner;
                    if (oConnPointContainer != null)
                    {
                        oConnPointContainer.FindConnectionPoint(ref AddInEventsGuid, out m_oConnectionPoint);
                        if (m_oConnectionPoint != null)
                        {
                            Log.AddMessage("Before connection Point Advise");
                            m_oConnectionPoint.Advise(addinModuleEvents, out m_Cookie);
                        }
                        else
                        {
                            Log.AddWarning("m_oConnectionPoint is null");
                        }
                    }
                    else
                    {
                        Log.AddWarning("oConnPointContainer is null");
                    }
                }
            }
		}
		/// <summary>
		/// A zero cookie means nothing is advised. Resetting it to 0 after Unadvise makes a
		/// repeated call do nothing.
		/// </summary>
		private void DisconnectAddinModuleEvents()
		{
			using (new Extensions.LogIndent("DisconnectAddinModuleEvents"))
			{
				if (m_Cookie != 0)
				{
					Log.AddMessage("Unadvise: " + m_Cookie.ToString());
					m_oConnectionPoint.Unadvise(m_Cookie);
					m_Cookie = 0;
				}
			}
		}

		/// <summary>
		/// Does nothing until CTPFactoryAvailable has stored a factory. Items that match the
		/// context and use the dock layout are shown while the explorer window is locked, and the
		/// lock is released in finally.
		/// </summary>
		internal void ProcessDockLayout(OBDELIXOlExplorerArguments ExplorerArgs)
		{
            if (ctpFactory == null)
                return;

            try
            {
                ObdelixLockWindowUpdate(ExplorerArgs.ExplorerWindowHandle);

                for (int i = 0; i < Items.Count; i++)
                {
                    if ((Items[i].CorrespondExplorerContext(ExplorerArgs)) 
                        && (Items[i].IsDockLayout))
                    {
                        DoExplorerFormShow(Items[i], ExplorerArgs);
                    }
                }
            }
            finally
            {
                ObdelixLockWindowUpdate(IntPtr.Zero);
            }
		}

		/// <summary>
		/// True for 2007 and later hosts.
		/// </summary>
		internal bool DockLayoutIsSupported
		{
			get 
			{
				return (OutlookVersion >= OBDELIXOutlookVersion.v2007); 
			}
		}

		/// <summary>
		/// Only the first factory is kept; later calls are ignored.
		/// </summary>
		internal void CTPFactoryAvailable(Extensions.ICTPFactory CTPFactoryInst)
        {
            if (ctpFactory == null)
            {
                ctpFactory = CTPFactoryInst;
            }
        }

		internal void TryInitCtpFactory()
		{
		}

		/// <summary>
		/// Runs ProcessDockLayout for every explorer with Initialize-context arguments. The loop
		/// bound comes from OutlookUtils.ExplorersCount, not from the collection object obtained
		/// just above. Each explorer reference is released per iteration and the collection in
		/// finally.
		/// </summary>
		internal void ProcessDockLayoutForAllExplorers()
		{
            if (ctpFactory == null)
                return;

			object explorersReference = OutlookUtils.GetExplorers(OutlookApplication);
            int count = OutlookUtils.ExplorersCount(OutlookApplication);

			try
            {
			    for (int i = 1; i <= count; i++)
			    {
				    object explorerReference =
						explorersReference.GetType().InvokeMember("Item",
					    BindingFlags.GetProperty,
					    null, explorersReference, new object[1] { i });

                    OBDELIXOlExplorerArguments ExplorerArgs =
					    new OBDELIXOlExplorerArguments(this, explorerReference,
                            OBDELIXOlCodeContext.Initialize);
                    try
                    {
                        ProcessDockLayout(ExplorerArgs);
					}
                    finally
                    {
                        ExplorerArgs.Dispose();
                        if (explorerReference != null)
						{
							Marshal.ReleaseComObject(explorerReference);
							explorerReference = null;
						}
                    }
                }
            }
            finally
            {
                if (explorersReference != null)
                {
                    Marshal.ReleaseComObject(explorersReference);
                    explorersReference = null;
                }
            }
		}

		/// <summary>
		/// Creates a Form and disposes it at once, then runs dock processing for all explorers.
		/// That processing does nothing if no CTP factory has been supplied yet.
		/// </summary>
		internal void DoAddinStartupComplete(object sender, System.EventArgs ea)
		{
			using (Extensions.LogEvent logEvent = new Extensions.LogEvent("DoAddinStartupComplete"))
			{
                Form form;
                form = new Form();
                form.Dispose();

                TryInitCtpFactory();
                ProcessDockLayoutForAllExplorers();
			}
		}

		/// <summary>
		/// The flag is set only after DoShutdown returns, so it stays false if shutdown throws.
		/// </summary>
		internal void DoApplicationQuit(object sender)
        {
            using (Extensions.LogEvent logEvent = new Extensions.LogEvent("DoApplicationQuit"))
            {
                DoShutdown();
                State.WasShutdownInApplicationQuit = true;
			}
        }

		/// <summary>
		/// The Outbox reference is fetched on first access and cached. A null result is not cached,
		/// so it is requested again on the next access.
		/// </summary>
		internal object OutboxFolderObj
		{
			get
			{
				if (_outboxFolderObj == null)
					_outboxFolderObj = OutlookUtils.GetOutboxFolder(OutlookApplication);
				return _outboxFolderObj;
			}
		}
    }

}
