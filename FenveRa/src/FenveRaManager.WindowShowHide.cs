/*
 * Handles show and hide events for Outlook inspector and explorer windows by showing, hiding or
 * deleting the add-in forms of each matching collection item. When an inspector opens, it
 * registers watch and hook objects on the window, finds the registered inspector object and builds
 * argument objects that are disposed after use. Lookup helpers scan inspectorsEvents.InspectorList
 * or explorersEvents.ExplorerList in order and return the first entry whose window handle matches
 * through a ref parameter, leaving it unchanged when nothing matches. Explorer pane show handlers
 * return early until State.WasAddinInitialize is set, while the hide handlers run regardless.
 * Subscriber events are raised inside OBDELIXEventRaising with LockRegionState, and several
 * methods send exceptions to ExceptionManager.ProcessError instead of rethrowing.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.ComponentModel.Design.Serialization;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using System.Resources;
using System.Windows.Forms;

using FenveRa.Extensions;

namespace FenveRa
{
	/// <summary>
	///		FenveRaManager - presents managed add-in forms on Outlook Inspector or Explorer windows
	/// </summary>
	public sealed partial class FenveRaManager : Component
	{
		#region WorkFunctions

		/// <summary>
		/// Entry point when an inspector window appears: registers watch objects, builds inspector
		/// arguments and shows matching forms. Returns false only when a watch engine exists and no
		/// application window handle is found for ItemType; otherwise true, even if a later step
		/// throws and is logged.
		/// </summary>
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification="Nothing")]
		private bool OnCommonInspectorWindowShow(nint HostHandle, int ItemType)
		{
			// Stays true when _watchEngine is null, because the handle check below is then
			// skipped.
			bool bResult = true;
			object InspectorObj;
			ControlHideOutsideInspectorWindowHookWatchObject hook;
			nint h;

			using (new LogIndent("Event OnCommonInspectorWindowShow " + ItemType.ToString()))
			{				
				try
				{
					InspectorObj = null;

					if (_watchEngine != null)
					{				
						// The host handle is passed twice, together with the receiver window
						// handle, so the watch engine can report this window's hiding back to the
						// receiver window.
						ControlHideWindowWatchObject controlHideWindowWatchObject = new ControlHideWindowWatchObject (HostHandle, HostHandle, ItemType, _receiverWindow.Handle);
					    _watchEngine.Add(controlHideWindowWatchObject);

					    h = System.IntPtr.Zero;
					    h = Utils.GetAppWindowHandle((int)OutlookVersion, (ObdelixItemType)ItemType, HostHandle);
					    // Only this first lookup decides the result; the later reassignments of h
					    // inside the mail branch do not change bResult.
					    bResult = h != System.IntPtr.Zero;

					    // Only standard mail inspectors for which OutsideInspectorHandle returns
					    // true get the extra hook; Word mail and other item types stop at the
					    // watch object above.
					    if ((ItemType == (int)ObdelixItemType.OlMailInspector) && OutsideInspectorHandle(HostHandle))
					    {
						    Log.AddMessage("Add ControlHideOutsideInspectorWindowWatchObject");

						    // For 2000 and 2002 the hook watches the inspector window itself; for
						    // 2003 and 2007 to 2013 it watches that window's first child of class
						    // #32770. Any other version throws, and the outer catch logs it, so no
						    // forms are shown for this event.
						    switch(outlookVersion)
						    {							    
							    case OBDELIXOutlookVersion.v2000: 
								    h = Utils.GetAppWindowHandle((int)OutlookVersion, ObdelixItemType.OlMailInspector, HostHandle);
								    break;
							    case OBDELIXOutlookVersion.v2002: 
								    h = Utils.GetAppWindowHandle((int)OutlookVersion, ObdelixItemType.OlMailInspector, HostHandle);
								    break;
							    case OBDELIXOutlookVersion.v2003: 
								    h = Utils.GetAppWindowHandle((int)OutlookVersion, ObdelixItemType.OlMailInspector, HostHandle);					
								    h = Utils.FindChildWindow(h, string.Empty, "#32770", string.Empty, false);
								    break;
							    case OBDELIXOutlookVersion.v2007: 
							    case OBDELIXOutlookVersion.v2010: 
							    case OBDELIXOutlookVersion.v2013:
									h = Utils.GetAppWindowHandle((int)OutlookVersion, ObdelixItemType.OlMailInspector, HostHandle);					
									h = Utils.FindChildWindow(h, string.Empty, "#32770", string.Empty, false);
									break;
							    default:
								    throw new Exception("OnCommonInspectorWindowShow: Unknown Outlook Version: " + OutlookVersion);
						    }

						    // The hook is registered only when a target window was found and the
						    // Outlook hook exists; otherwise the inspector opens without it.
						    if (h != System.IntPtr.Zero && _outlookHook != null)
						    {
							    hook = new ControlHideOutsideInspectorWindowHookWatchObject(HostHandle, h, this);
							    _outlookHook.AddHandleHookWatchObject(hook);
						    }									
					    }
					}

					// InspectorObj stays null when the handle is not yet in the inspector list,
					// and the arguments are then built from null.
					GetRegisterOutlookInspector(HostHandle, ref InspectorObj);
					
					OBDELIXOlInspectorArguments InspectorArgs = new OBDELIXOlInspectorArguments(this, InspectorObj, null, HostHandle, OBDELIXOlCodeContext.NewInspector);
					// Only mail or post items get a MailPostInspectorType, and only these two item
					// types set it; other values leave the default from the arguments object.
					if (InspectorArgs.IsMailPost)
					{
						switch ((ObdelixItemType)ItemType)
						{
							case ObdelixItemType.OlMailInspector: 
								InspectorArgs.MailPostInspectorType = OBDELIXOlMailPostInspectorType.Standard;
								break;
							case ObdelixItemType.OlWordMailInspector: 
								InspectorArgs.MailPostInspectorType = OBDELIXOlMailPostInspectorType.WordEditor;
								break;
						}
					}
					
					// The inner finally disposes the arguments even when showing throws; the
					// exception then reaches the outer catch and is logged.
					try
					{
						DoInspectorWindowShow(InspectorArgs, OBDELIXOlCauseInspectorFormShowing.NewInspector);
					}
					finally
					{
        				if (InspectorArgs != null) InspectorArgs.Dispose();
						InspectorObj = null;
					}
				}
				catch(System.Exception Error)
				{
					FenveRa.Extensions.ExceptionManager.ProcessError(Error, this, this.GetType().Name+"."+MethodInfo.GetCurrentMethod().Name);
				}
			}

			return bResult;
		}

		/// <summary>
		/// Called when an emulate window is deleted. First every collection item hides its forms
		/// bound to that emulate window, then the owning inspector's region service form is hidden
		/// and its emulate window deleted. If no inspector owns the handle, only the form hiding
		/// happens.
		/// </summary>
		private void OnDeleteEmulateWindowEvent(nint HostHandle, nint EmulateWindowHandle)
		{
			Log.AddMessage("Event OnDeleteEmulateWindowEvent");
			for (int i=0; i < Items.Count; i++)
			{
				Items[i].HideFormsByEmulateWindowHandle(EmulateWindowHandle);
			}

			OlInspectorEvents_BaseLogic inspectorEvents=null;
			GetRegisterInspectorEventsByEmulateWindowHandle(EmulateWindowHandle, ref inspectorEvents);
			if (inspectorEvents != null)
			{
				inspectorEvents.HideInspectorRegionServiceForm();
				inspectorEvents.DeleteEmulateWindow();
			}
		}

		/// <summary>
		/// Returns both the inspector object and its window handle for the first entry whose
		/// emulate window matches. Every list entry must be an OlInspectorEvents_BaseLogic, since
		/// the as cast gives null otherwise and the field access throws.
		/// </summary>
		private void GetRegisterOutlookInspectorByEmulateWindowHandle(System.IntPtr EmulateWindowHandle, ref object InspectorObj, ref nint InspectorWindowHandle)
		{			
			for (int i =0; i < inspectorsEvents.InspectorList.Count; i++)
			{
				if ((inspectorsEvents.InspectorList[i] as OlInspectorEvents_BaseLogic).emulateWindowHandle == EmulateWindowHandle)
				{
					InspectorObj = (inspectorsEvents.InspectorList[i] as OlInspectorEvents_BaseLogic).inspectorObj;
					InspectorWindowHandle = (inspectorsEvents.InspectorList[i] as OlInspectorEvents_BaseLogic).InspectorWindowHandle;
					return;
				}
			}
		}

		/// <summary>
		/// Same scan as above, keyed by inspector window handle; InspectorObj is left as passed in
		/// when no entry matches.
		/// </summary>
		private void GetRegisterOutlookInspector(System.IntPtr InspectorWindowHandle, ref object InspectorObj)
		{			
			for (int i =0; i < inspectorsEvents.InspectorList.Count; i++)
			{
				if ((inspectorsEvents.InspectorList[i] as OlInspectorEvents_BaseLogic).InspectorWindowHandle == InspectorWindowHandle)
				{
					InspectorObj = (inspectorsEvents.InspectorList[i] as OlInspectorEvents_BaseLogic).inspectorObj;
					return;
				}
			}
		}

		/// <summary>
		/// True when any registered inspector has this window handle; an empty list gives false.
		/// </summary>
		private bool CheckRegisterOutlookInspector(System.IntPtr InspectorWindowHandle)
		{			
			for (int i =0; i < inspectorsEvents.InspectorList.Count; i++)
			{
				if ((inspectorsEvents.InspectorList[i] as OlInspectorEvents_BaseLogic).InspectorWindowHandle == InspectorWindowHandle)
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Returns the events object itself instead of its inspector, for callers that need its
		/// emulate window or resize watch object.
		/// </summary>
		internal void GetRegisterInspectorEvents(System.IntPtr InspectorWindowHandle, ref OlInspectorEvents_BaseLogic InspectorEvents)
		{			
			for (int i =0; i < inspectorsEvents.InspectorList.Count; i++)
			{
				if ((inspectorsEvents.InspectorList[i] as OlInspectorEvents_BaseLogic).InspectorWindowHandle == InspectorWindowHandle)
				{
					InspectorEvents = inspectorsEvents.InspectorList[i] as OlInspectorEvents_BaseLogic;
					return;
				}
			}
		}

		/// <summary>
		/// Emulate-window counterpart of GetRegisterInspectorEvents, used when only the emulate
		/// handle is known.
		/// </summary>
		private void GetRegisterInspectorEventsByEmulateWindowHandle(System.IntPtr EmulateWindowHandle, ref OlInspectorEvents_BaseLogic InspectorEvents)
		{			
			for (int i =0; i < inspectorsEvents.InspectorList.Count; i++)
			{
				if ((inspectorsEvents.InspectorList[i] as OlInspectorEvents_BaseLogic).emulateWindowHandle == EmulateWindowHandle)
				{
					InspectorEvents = inspectorsEvents.InspectorList[i] as OlInspectorEvents_BaseLogic;
					return;
				}
			}
		}

		/// <summary>
		/// Returns the _Explorer field of the first explorer entry whose window handle matches;
		/// ExplorerObj stays unchanged when none matches.
		/// </summary>
		internal void GetRegisterExplorer(System.IntPtr ExplorerWindowHandle, ref object ExplorerObj)
		{			
			for (int i =0; i < explorersEvents.ExplorerList.Count; i++)
			{
				if ((explorersEvents.ExplorerList[i] as OlExplorerEvents_BaseLogic).ExplorerWindowHandle == ExplorerWindowHandle)
				{
					ExplorerObj = (explorersEvents.ExplorerList[i] as OlExplorerEvents_BaseLogic)._Explorer;
					return;
				}
			}
		}

		/// <summary>
		/// Returns the matching explorer events object, or leaves the ref unchanged.
		/// </summary>
		internal void GetRegisterExplorerEvents(System.IntPtr ExplorerWindowHandle, ref OlExplorerEvents_BaseLogic ExplorerEvents)
		{			
			for (int i =0; i < explorersEvents.ExplorerList.Count; i++)
			{
				if ((explorersEvents.ExplorerList[i] as OlExplorerEvents_BaseLogic).ExplorerWindowHandle == ExplorerWindowHandle)
				{
					ExplorerEvents = explorersEvents.ExplorerList[i] as OlExplorerEvents_BaseLogic;
					return;
				}
			}
		}

		/// <summary>
		/// Adds one RefreshInspectorTabWatchObject to the Outlook hook for selected inspector item
		/// types. Outlook 2010 covers 18 item types whatever the social connector state; 2007 and
		/// 2003 cover 8 types and only when SocialConnectorAddinConnected is true, and 2003 also
		/// skips Word mail inspectors. The version branches exclude each other, so one call adds at
		/// most one watch object. _outlookHook must be set when a case matches.
		/// </summary>
		private void CheckAndRunRefreshInspectorTabWatchObject(OBDELIXOlInspectorArguments InspectorArgs)
		{
			if (OutlookVersion == OBDELIXOutlookVersion.v2010)
			{
				switch(InspectorArgs.InspectorItemTypes)
				{			
					case OBDELIXOlInspectorItemTypes.olMail:
					case OBDELIXOlInspectorItemTypes.olAppointment:
					case OBDELIXOlInspectorItemTypes.olMeetingRequest:
					case OBDELIXOlInspectorItemTypes.olMeetingResponsePositive:
					case OBDELIXOlInspectorItemTypes.olMeetingResponseNegative:
					case OBDELIXOlInspectorItemTypes.olMeetingResponseTentative:
					case OBDELIXOlInspectorItemTypes.olContact:
					case OBDELIXOlInspectorItemTypes.olJournal:
					case OBDELIXOlInspectorItemTypes.olPost:
					case OBDELIXOlInspectorItemTypes.olTask:
					case OBDELIXOlInspectorItemTypes.olTaskRequest:
					case OBDELIXOlInspectorItemTypes.olTaskRequestUpdate:
					case OBDELIXOlInspectorItemTypes.olTaskRequestAccept:
					case OBDELIXOlInspectorItemTypes.olTaskRequestDecline:
					case OBDELIXOlInspectorItemTypes.olDistributionList:
					case OBDELIXOlInspectorItemTypes.olReport:
					case OBDELIXOlInspectorItemTypes.olSharing:
					case OBDELIXOlInspectorItemTypes.olMobile:
						RefreshInspectorTabWatchObject refreshInspectorTabWatchObject = new RefreshInspectorTabWatchObject(ReceiverWindowHandle, InspectorArgs.InspectorWindowHandle, InspectorArgs.ContextInspectorObdelixItemType);
						_outlookHook.AddHandleHookWatchObject(refreshInspectorTabWatchObject);
						break;
				}
			}
				
			if (OutlookVersion == OBDELIXOutlookVersion.v2007 && SocialConnectorAddinConnected)
			{
				switch(InspectorArgs.InspectorItemTypes)
				{			
					case OBDELIXOlInspectorItemTypes.olMail:
					case OBDELIXOlInspectorItemTypes.olAppointment:
					case OBDELIXOlInspectorItemTypes.olMeetingRequest:
					case OBDELIXOlInspectorItemTypes.olMeetingResponsePositive:
					case OBDELIXOlInspectorItemTypes.olMeetingResponseNegative:
					case OBDELIXOlInspectorItemTypes.olMeetingResponseTentative:
					case OBDELIXOlInspectorItemTypes.olContact:
					case OBDELIXOlInspectorItemTypes.olPost:
						RefreshInspectorTabWatchObject refreshInspectorTabWatchObject = new RefreshInspectorTabWatchObject(ReceiverWindowHandle, InspectorArgs.InspectorWindowHandle, InspectorArgs.ContextInspectorObdelixItemType);
						_outlookHook.AddHandleHookWatchObject(refreshInspectorTabWatchObject);
						break;
				}
			}
			
			if (OutlookVersion == OBDELIXOutlookVersion.v2003 && SocialConnectorAddinConnected)
			{
				if (!InspectorArgs.IsWordMailInspector)
				{
					switch(InspectorArgs.InspectorItemTypes)
					{			
						case OBDELIXOlInspectorItemTypes.olMail:
						case OBDELIXOlInspectorItemTypes.olAppointment:
						case OBDELIXOlInspectorItemTypes.olMeetingRequest:
						case OBDELIXOlInspectorItemTypes.olMeetingResponsePositive:
						case OBDELIXOlInspectorItemTypes.olMeetingResponseNegative:
						case OBDELIXOlInspectorItemTypes.olMeetingResponseTentative:
						case OBDELIXOlInspectorItemTypes.olContact:
						case OBDELIXOlInspectorItemTypes.olPost:
							RefreshInspectorTabWatchObject refreshInspectorTabWatchObject = new RefreshInspectorTabWatchObject(ReceiverWindowHandle, InspectorArgs.InspectorWindowHandle, InspectorArgs.ContextInspectorObdelixItemType);
							_outlookHook.AddHandleHookWatchObject(refreshInspectorTabWatchObject);
							break;
					}
				}
			}
		}

		/// <summary>
		/// Shows forms in three steps: each item matching the inspector context shows its forms,
		/// then for a new inspector the forms already visible on it are notified, then the tab
		/// refresh watch is checked.
		/// </summary>
		private void DoInspectorWindowShow(OBDELIXOlInspectorArguments InspectorArgs, OBDELIXOlCauseInspectorFormShowing Cause)
		{
			Log.AddMessage("***");
			using (new LogEvent("DoInspectorWindowShow"))
			{
				//show form in inspector
				for(int i=0; i<Items.Count; i++)
				{
					// Matching is decided per item, so items for other item types or contexts are
					// skipped here and keep their forms as they are.
					if (Items[i].CorrespondInspectorContext(InspectorArgs))
					{		
						DoInspectorFormShow(Items[i], InspectorArgs, false, Cause);
					}
				}

				// For a new inspector, forms already visible on this inspector window get
				// OnOBDELIXNewInspector. Forms on other windows or hidden forms are skipped. The args
				// are disposed right after each call.
				if (Cause == OBDELIXOlCauseInspectorFormShowing.NewInspector)
				{
					// notify OBDELIXForm for inspector form visible, for form allready shown
					foreach(OBDELIXOlFormsCollectionItem item in Items)
					{
						for (int i=0; i<item.FormInstanceCount; i++)
						{
							OBDELIXOlForm form = item.FormInstances(i);
							if (form != null)
							{
								bool visible = (form.outlookWindowHandle == InspectorArgs.InspectorWindowHandle) && form.Visible;
								if (visible)
								{
									using (var args=new OBDELIXOlForm.OBDELIXNewInspectorEventArgs(InspectorArgs.InspectorWindowHandle))
									{
										form.OnOBDELIXNewInspector(args);
									}
								}								
							}

						}
					}
				}

				// Runs on every call, whatever the cause, so each call may add another refresh
				// watch object for the same window.
				CheckAndRunRefreshInspectorTabWatchObject(InspectorArgs);				
			}
		}

		/// <summary>
		/// Hides forms when a Word mail inspector switches to preview. Nothing happens when the
		/// inspector window is not registered. The resize watch object is paused while sizes are
		/// sent to the emulate window and the matching items hide their forms; the finally clears
		/// the pause even when hiding throws, so resize tracking resumes.
		/// </summary>
		private void DoWordInspectorPreviewOn(OBDELIXOlInspectorArguments InspectorArgs)
		{
			Log.AddMessage("DoWordInspectorPreviewOn");
			
			//hide form in word inspector
			OlInspectorEvents_BaseLogic inspectorEvents = null;
			GetRegisterInspectorEvents(InspectorArgs.InspectorWindowHandle, ref inspectorEvents);
			if (inspectorEvents != null)
			{
				inspectorEvents.ControlResizeWindowWatchObjectPause = true;
				try
				{
					if (inspectorEvents.controlResizeWindowWatchObject!=null)
					{
						inspectorEvents.controlResizeWindowWatchObject.SendSizeToEmulateWindow(false);
					}
					for (int i=0; i<Items.Count; i++)
					{
						if (Items[i].CorrespondInspectorContext(InspectorArgs))
						{
							Items[i].HideInspectorForms(InspectorArgs);
						}
					}
				}
				finally
				{
					inspectorEvents.ControlResizeWindowWatchObjectPause = false;
				}					
			}
		}

		/// <summary>
		/// After the backstage view closes, re-runs the dock layout for a registered explorer. A
		/// zero handle or an unregistered explorer does nothing.
		/// </summary>
		internal void DoBackStageHide(nint ExplorerWindowHandle)
		{
			if (ExplorerWindowHandle != System.IntPtr.Zero)
			{	
				object ExplorerObj = null;
				GetRegisterExplorer(ExplorerWindowHandle, ref ExplorerObj);              
				if (ExplorerObj != null)
				{
					OBDELIXOlExplorerArguments ExplorerArgs = new OBDELIXOlExplorerArguments(this, ExplorerObj, OBDELIXOlCodeContext.NewExplorer);
					ProcessDockLayout(ExplorerArgs);
				}
			}
		}

		internal void DoBackStageShow(nint ExplorerWindowHandle)
		{
		}

		/// <summary>
		/// Acts only for versions whose enum value is v2010 or above. When a task pane becomes
		/// visible, the top application window is found from param.appHandle and, if it is a
		/// registered explorer, its dock layout is rebuilt. When it is hidden, forms are hidden
		/// only if the application window itself is no longer visible, so a pane closed in a still
		/// visible window leaves forms in place.
		/// </summary>
		internal void DoCTPVisibleChanged(ADXCTPVisibleParams param)
		{
			if (OutlookVersion >= OBDELIXOutlookVersion.v2010)
			{
				if (param.visible)
				{
					nint h = WindowsAPI.GetAppHandle((System.IntPtr)param.appHandle);
					if (h != System.IntPtr.Zero)
					{	
						object ExplorerObj = null;
						GetRegisterExplorer(h, ref ExplorerObj);              
						if (ExplorerObj != null)
						{
							OBDELIXOlExplorerArguments ExplorerArgs = new OBDELIXOlExplorerArguments(this, ExplorerObj, OBDELIXOlCodeContext.NewExplorer);
							ProcessDockLayout(ExplorerArgs);
						}
					}
				}
				else
				{
					if (!WindowsAPI.IsWindowVisible((System.IntPtr)param.appHandle))
					{
						HideAllFormsInAllAddins((System.IntPtr)param.appHandle);
					}
				}
			}
		}

		/// <summary>
		/// Counterpart of DoWordInspectorPreviewOn: matching items show their inspector forms again
		/// with the flag set to true and cause PreviewOff. Unlike DoInspectorWindowShow, it sends
		/// no new-inspector notices and adds no tab refresh watch.
		/// </summary>
		private void DoWordInspectorPreviewOff(OBDELIXOlInspectorArguments InspectorArgs)
		{
			Log.AddMessage("DoWordInspectorPreviewOff");

			for(int i=0; i<Items.Count; i++)
			{
				if (Items[i].CorrespondInspectorContext(InspectorArgs))
				{		
					DoInspectorFormShow(Items[i], InspectorArgs, true, OBDELIXOlCauseInspectorFormShowing.PreviewOff);
				}
			}
		}

		/// <summary>
		/// Order matters: forms in the inspector region layout window are hidden first, then the
		/// inspector forms and the client subpane service form, and the emulate window is deleted
		/// last, once nothing is shown in it.
		/// </summary>
		private void DoInspectorWindowHide(OBDELIXOlInspectorArguments InspectorArgs)
		{
			Log.AddMessage("***");
			using (new LogEvent("DoInspectorWindowHide"))
			{	
				HideAllFormsInAllAddins(GetInspectorRegionLayoutWindowHandle(InspectorArgs));

				if (InspectorArgs.IsWordMailInspector)
				{
					HideInspectorForms(InspectorArgs);
				}
				else
				{
					HideInspectorForms(InspectorArgs);
				}
				
				HideClientSubpaneServiceForm(InspectorArgs);

				OlInspectorEvents_BaseLogic inspectorEvents = null;
				GetRegisterInspectorEvents(InspectorArgs.InspectorWindowHandle, ref inspectorEvents);
				if (inspectorEvents != null)
					inspectorEvents.DeleteEmulateWindow();
			}
		}

		/// <summary>
		/// Raises the navigation pane show event with true, then shows forms for items matching the
		/// explorer context with an Outlook bar layout. Before add-in initialization it does
		/// nothing. Subscriber exceptions are caught on their own, so forms are still shown after a
		/// failing handler.
		/// </summary>
		private void DoOutlookBarShow(OBDELIXOlExplorerArguments ExplorerArgs)
		{
			Log.AddMessage("DoOutlookBarShow");
			try
			{
				if (!FenveRaManager.State.WasAddinInitialize)
				{
					return;
				}

				if (navigationPaneShowHandler != null)
				{	
					using (NavigationPaneShowEventArgs e = new NavigationPaneShowEventArgs(true))
					{
						try
						{
							using (new OBDELIXEventRaising("OBDELIXNavigationPaneShow", EventOptions.LockRegionState))
							{
								navigationPaneShowHandler(this, e);
							}
						}
						catch (System.Exception Error)
						{
							FenveRa.Extensions.ExceptionManager.ProcessError(Error, this, this.GetType().Name+"."+MethodInfo.GetCurrentMethod().Name);
						}
					}
				}
			
				for(int i=0; i<Items.Count; i++)
				{								
					if (Items[i].CorrespondExplorerContext(ExplorerArgs) && Items[i].IsOutlookBarLayout)
					{
						DoExplorerFormShow(Items[i], ExplorerArgs);
					}
				}
			}
			catch (System.Exception Error)
			{
				FenveRa.Extensions.ExceptionManager.ProcessError(Error, this, this.GetType().Name+"."+MethodInfo.GetCurrentMethod().Name);
			}
		}

		/// <summary>
		/// Folder list version of DoOutlookBarShow: the event gets false and only navigation pane
		/// layout items are shown. There is no catch here, so a subscriber exception reaches the
		/// caller and no forms are shown.
		/// </summary>
		private void DoFolderListShow(OBDELIXOlExplorerArguments ExplorerArgs)
		{
		    Log.AddMessage("DoFolderListShow");

		    if (!FenveRaManager.State.WasAddinInitialize)
		    {
			    return;
		    }

		    if (navigationPaneShowHandler != null)
		    {	
			    using (NavigationPaneShowEventArgs e = new NavigationPaneShowEventArgs(false))
			    {
				    using (new OBDELIXEventRaising("OBDELIXNavigationPaneShow", EventOptions.LockRegionState))
				    {
					    navigationPaneShowHandler(this, e);
				    }
			    }
		    }
		
		    for(int i=0; i<Items.Count; i++)
		    {			
			    if (Items[i].CorrespondExplorerContext(ExplorerArgs) && Items[i].IsNavigationPaneLayout)
			    {
				    DoExplorerFormShow(Items[i], ExplorerArgs);
			    }
		    }
		}

		/// <summary>
		/// Outlook 2000 and 2002 return at once. For later versions, when a reading pane window is
		/// found, the receiver's move message is registered once per receiver window, while each
		/// call adds a new watch object for that reading pane. The Mso dock top handle is looked up
		/// only for 2010 and later and is zero otherwise.
		/// </summary>
		private void ReceiverAddMoveReadingPaneWindowMessage(OBDELIXOlExplorerArguments ExplorerArgs)
		{
			if (OutlookVersion == OBDELIXOutlookVersion.v2000 || OutlookVersion == OBDELIXOutlookVersion.v2002)
			{
				return;
			}
			
			nint ReadingPaneHandle = outlookHandleFinder.GetAppWindowHandle((int)OutlookVersion, (int)ObdelixItemType.OlReadingPane, ExplorerArgs.ExplorerWindowHandle);
			nint MsoDockTopHandle = System.IntPtr.Zero;
			if (OutlookVersion >= OBDELIXOutlookVersion.v2010)
			{
				MsoDockTopHandle = outlookHandleFinder.GetMsoDockTopWindowHandle((int)OutlookVersion, ExplorerArgs.ExplorerWindowHandle);
			}
			else
			{
				MsoDockTopHandle = System.IntPtr.Zero;
			}

			if (ReadingPaneHandle != System.IntPtr.Zero) 
			{
				if (!_receiverWindow.Exists(typeof(MoveReadingPaneWindowMessage)))
				{
					_receiverWindow.AddReceiverCustomMessage(new MoveReadingPaneWindowMessage(ReceiverWindowHandle, new MoveReadingPaneWindow_EventHandler(OnMoveReadingPaneWindow)));
				}

				MoveReadingPaneWindowWatchObject moveReadingPaneWindowWatchObject = new MoveReadingPaneWindowWatchObject((int)OutlookVersion, ReceiverWindowHandle, ExplorerArgs.ExplorerWindowHandle, ReadingPaneHandle, MsoDockTopHandle);
				_watchEngine.Add(moveReadingPaneWindowWatchObject);
			}
		}

		/// <summary>
		/// _readingPaneLayout is stored before the initialization check, so it is updated even when
		/// nothing else runs. It keeps the layout passed in, while ExplorerArgs.ReadingPaneLayout
		/// is then replaced by the layout measured from the reading pane and dock windows, which is
		/// what subscribers and forms see.
		/// </summary>
		private void DoReadingPaneShow(OBDELIXOlExplorerArguments ExplorerArgs)
		{
			Log.AddMessage("DoReadingPaneShow");
			try
			{
				_readingPaneLayout = ExplorerArgs.ReadingPaneLayout;

				if (!FenveRaManager.State.WasAddinInitialize)
				{
					return;
				}

				nint ReadingPaneHandle = outlookHandleFinder.GetAppWindowHandle((int)OutlookVersion, (int)ObdelixItemType.OlReadingPane, ExplorerArgs.ExplorerWindowHandle);
				nint MsoDockTopHandle = System.IntPtr.Zero;
				if (OutlookVersion >= OBDELIXOutlookVersion.v2010)
				{
					MsoDockTopHandle = outlookHandleFinder.GetMsoDockTopWindowHandle((int)OutlookVersion, ExplorerArgs.ExplorerWindowHandle);
				}
				else
				{
					MsoDockTopHandle = System.IntPtr.Zero;
				}
				
				ExplorerArgs.ReadingPaneLayout = MoveReadingPaneWindowWatchObject.CurrentLayout((int)OutlookVersion, ReadingPaneHandle, MsoDockTopHandle);

				if (readingPaneShowHandler != null)
				{	
					using (ReadingPaneShowEventArgs e = new ReadingPaneShowEventArgs(ExplorerArgs.ReadingPaneLayout))
					{
						try
						{
							using (new OBDELIXEventRaising("OBDELIXReadingPaneShow", EventOptions.LockRegionState))
							{
								readingPaneShowHandler(this, e);
							}
						}
						catch (System.Exception Error)
						{
							FenveRa.Extensions.ExceptionManager.ProcessError(Error, this, this.GetType().Name+"."+MethodInfo.GetCurrentMethod().Name);
						}
					}
				}
			
				// Forms are shown after the event, so handlers run before any reading pane form
				// appears; the layout refresh and move watch follow once the forms exist.
				for(int i=0; i<Items.Count; i++)
				{			
					if (Items[i].CorrespondExplorerContext(ExplorerArgs) && Items[i].IsReadingPaneLayout)
					{
						DoExplorerFormShow(Items[i], ExplorerArgs);
					}
				}

				Refresh10651066Layout(ExplorerArgs);

				ReceiverAddMoveReadingPaneWindowMessage(ExplorerArgs);
			}
			catch (System.Exception Error)
			{
				FenveRa.Extensions.ExceptionManager.ProcessError(Error, this, this.GetType().Name+"."+MethodInfo.GetCurrentMethod().Name);
			}
		}

		/// <summary>
		/// Forms that are not cached are deleted before the remaining Outlook bar forms are hidden,
		/// so the hide step only touches forms that will be reused. The hide event then gets true
		/// to mark the Outlook bar.
		/// </summary>
		private void DoOutlookBarHide(OBDELIXOlExplorerArguments ExplorerArgs)
		{
			Log.AddMessage("DoOutlookBarHide");
			try
			{
				DeleteContextedNotCachedExplorerForms(ExplorerArgs, OBDELIXOlExplorerLayoutGroups.OutlookBar);

				HideContextedExplorerForms(ExplorerArgs, OBDELIXOlExplorerLayoutGroups.OutlookBar);
            
				if (navigationPaneHideHandler != null)
				{	
					using (NavigationPaneHideEventArgs e = new NavigationPaneHideEventArgs(true))
					{
						try
						{
							using (new OBDELIXEventRaising("OBDELIXNavigationPaneHide", EventOptions.LockRegionState))
							{
								navigationPaneHideHandler(this, e);
							}
						}
						catch (System.Exception Error)
						{
							FenveRa.Extensions.ExceptionManager.ProcessError(Error, this, this.GetType().Name+"."+MethodInfo.GetCurrentMethod().Name);
						}
					}
				}
			}
			catch (System.Exception Error)
			{
				FenveRa.Extensions.ExceptionManager.ProcessError(Error, this, this.GetType().Name+"."+MethodInfo.GetCurrentMethod().Name);
			}
		}

		/// <summary>
		/// Navigation pane version of DoOutlookBarHide: the event gets false, and a subscriber
		/// exception reaches the caller because nothing catches it.
		/// </summary>
		private void DoFolderListHide(OBDELIXOlExplorerArguments ExplorerArgs)
		{
			Log.AddMessage("DoFolderListHide");

			DeleteContextedNotCachedExplorerForms(ExplorerArgs, OBDELIXOlExplorerLayoutGroups.NavigationPane);

			HideContextedExplorerForms(ExplorerArgs, OBDELIXOlExplorerLayoutGroups.NavigationPane);
            
			if (navigationPaneHideHandler != null)
			{	
				using (NavigationPaneHideEventArgs e = new NavigationPaneHideEventArgs(false))
				{
					using (new OBDELIXEventRaising("OBDELIXNavigationPaneHide", EventOptions.LockRegionState))
					{
						navigationPaneHideHandler(this, e);
					}
				}
			}
		}

		/// <summary>
		/// Differs from DoFolderListHide only by first hiding every add-in form in the navigation
		/// pane layout window; the event argument is false as well.
		/// </summary>
		private void DoNavigationPaneHide(OBDELIXOlExplorerArguments ExplorerArgs)
		{
			Log.AddMessage("DoNavigationPaneHide");            
			HideAllFormsInAllAddins(GetNavigationPaneLayoutWindowHandle(ExplorerArgs));                        

			DeleteContextedNotCachedExplorerForms(ExplorerArgs, OBDELIXOlExplorerLayoutGroups.NavigationPane);

			HideContextedExplorerForms(ExplorerArgs, OBDELIXOlExplorerLayoutGroups.NavigationPane);
            
			if (navigationPaneHideHandler != null)
			{	
				using (NavigationPaneHideEventArgs e = new NavigationPaneHideEventArgs(false))
				{
					using (new OBDELIXEventRaising("OBDELIXNavigationPaneHide", EventOptions.LockRegionState))
					{
						navigationPaneHideHandler(this, e);
					}
				}
			}
		}

		/// <summary>
		/// Same hiding sequence as DoNavigationPaneHide, but it raises the minimize event instead.
		/// Subscriber exceptions are caught on their own, so a failing handler does not skip the
		/// outer log path.
		/// </summary>
		private void DoNavigationPaneMinimize(OBDELIXOlExplorerArguments ExplorerArgs)
		{
			Log.AddMessage("DoNavigationPaneMinimize");
			try
			{
				HideAllFormsInAllAddins(GetNavigationPaneLayoutWindowHandle(ExplorerArgs));                        

				DeleteContextedNotCachedExplorerForms(ExplorerArgs, OBDELIXOlExplorerLayoutGroups.NavigationPane);

				HideContextedExplorerForms(ExplorerArgs, OBDELIXOlExplorerLayoutGroups.NavigationPane);
            
				if (navigationPaneMinimizeHandler != null)
				{	
					using (NavigationPaneMinimizeEventArgs e = new NavigationPaneMinimizeEventArgs())
					{
						try
						{
							using (new OBDELIXEventRaising("OBDELIXNavigationPaneMinimize", EventOptions.LockRegionState))
							{
								navigationPaneMinimizeHandler(this, e);
							}
						}
						catch (System.Exception Error)
						{
							FenveRa.Extensions.ExceptionManager.ProcessError(Error, this, this.GetType().Name+"."+MethodInfo.GetCurrentMethod().Name);
						}
					}
				}
			}
			catch (System.Exception Error)
			{
				FenveRa.Extensions.ExceptionManager.ProcessError(Error, this, this.GetType().Name+"."+MethodInfo.GetCurrentMethod().Name);
			}
		}

		#endregion

	}
}
