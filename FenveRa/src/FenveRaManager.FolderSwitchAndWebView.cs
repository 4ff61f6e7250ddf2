using System;
using System.Reflection;
using System.Runtime.InteropServices;
using Microsoft.Win32;

using FenveRa.Extensions;

namespace FenveRa
{
	public sealed partial class FenveRaManager
	{
		#region Event fields

		private ExplorerActivate_EventHandler explorerActivateHandler;
		private BeforeFolderSwitchEx_EventHandler beforeFolderSwitchExHandler;
		private FolderSwitch_EventHandler folderSwitchHandler;
		private FolderSwitchEx_EventHandler folderSwitchExHandler;
		private OnComponentInitialize_EventHandler onComponentInitializeHandler;
		private NewInspector_EventHandler newInspectorHandler;
		private BeforeFormInstanceCreate_EventHandler beforeFormInstanceCreateHandler;
		private NavigationPaneHide_EventHandler navigationPaneHideHandler;
		private NavigationPaneMinimize_EventHandler navigationPaneMinimizeHandler;
		private NavigationPaneShow_EventHandler navigationPaneShowHandler;
		private ReadingPaneHide_EventHandler readingPaneHideHandler;
		private ReadingPaneShow_EventHandler readingPaneShowHandler;
		private ReadingPaneMove_EventHandler readingPaneMoveHandler;
		private TodoBarHide_EventHandler todoBarHideHandler;
		private TodoBarMinimize_EventHandler todoBarMinimizeHandler;
		private TodoBarShow_EventHandler todoBarShowHandler;
		private Error_EventHandler errorHandler;

		#endregion Event fields

		#region Calling assembly

		/// <summary>The add-in assembly that called Initialize; form classes are created from it.</summary>
		internal Assembly CallingAssembly
		{
			get { return callingAssembly; }
		}

		internal void SetCallingAssembly(Assembly assembly)
		{
			callingAssembly = assembly;
		}

		internal void ReleaseCallingAssembly()
		{
			callingAssembly = null;
		}

		#endregion Calling assembly

		/// <summary>Handlers may cancel the creation or choose another form class.</summary>
		private void RaiseOBDELIXBeforeFormInstanceCreate(BeforeFormInstanceCreateEventArgs e)
		{
			if (beforeFormInstanceCreateHandler != null)
			{
				try
				{
					using (new OBDELIXEventRaising("OBDELIXBeforeFormInstanceCreate", EventOptions.LockRegionState))
					{
						beforeFormInstanceCreateHandler(this, e);
					}
				}
				catch (Exception ex)
				{
					ExceptionManager.ProcessError(ex, this, GetType().Name + "." + MethodBase.GetCurrentMethod().Name);
				}
			}
		}

		#region Folder and view switch

		/// <summary>
		/// After Outlook shows a new folder: raises OBDELIXFolderSwitch (whose ShowForm may keep the
		/// forms hidden) and OBDELIXFolderSwitchEx, then shows the forms of the items matching it.
		/// </summary>
		internal void DoExplorerFolderSwitch(OBDELIXOlExplorerArguments ExplorerArgs)
		{
			Log.AddMessage("DoExplorerFolderSwitch");
			if (State.isShutdown || State.isRefreshingFolder)
			{
				return;
			}
			try
			{
				State.OutlookNewExplorerJustNowOccured = false;
				bool showForm = true;
				if (folderSwitchHandler != null)
				{
					using (FolderSwitchEventArgs args = new FolderSwitchEventArgs(ExplorerArgs.ExplorerObj,
						OBDELIXOlCompatibilityVersion1.FindItemByFolder(this, ExplorerArgs.FolderObj), ExplorerArgs.FolderObj))
					{
						try
						{
							using (new OBDELIXEventRaising("OBDELIXFolderSwitch", EventOptions.LockRegionState))
							{
								folderSwitchHandler(this, args);
							}
						}
						catch (Exception ex)
						{
							ExceptionManager.ProcessError(ex, this, GetType().Name + "." + MethodBase.GetCurrentMethod().Name);
						}
						showForm = args.ShowForm;
					}
				}
				if (folderSwitchExHandler != null)
				{
					using (FolderSwitchExEventArgs args = new FolderSwitchExEventArgs(ExplorerArgs.ExplorerObj, ExplorerArgs.FolderObj, ExplorerArgs.ExplorerWindowHandle))
					{
						try
						{
							using (new OBDELIXEventRaising("OBDELIXFolderSwitchEx", EventOptions.LockRegionState))
							{
								folderSwitchExHandler(this, args);
							}
						}
						catch (Exception ex)
						{
							ExceptionManager.ProcessError(ex, this, GetType().Name + "." + MethodBase.GetCurrentMethod().Name);
						}
					}
				}
				if (showForm)
				{
					CancelIsHiddenByDeveloperFlagForExplorerForms(ExplorerArgs);
					ShowExplorerForms(ExplorerArgs);
				}
			}
			catch (Exception ex)
			{
				ExceptionManager.ProcessError(ex, this, GetType().Name + "." + MethodBase.GetCurrentMethod().Name);
			}
			finally
			{
				State.isFirstFolderSwitch = false;
				State.BeforeFolderSwitchJustNowOccuredAndNeedSkipViewSwitch = false;
			}
		}

		/// <summary>
		/// A view switch right after a folder switch is skipped; otherwise the grid forms hidden by
		/// DoExplorerBeforeViewSwitch are shown again.
		/// </summary>
		internal void DoExplorerViewSwitch(OBDELIXOlExplorerArguments ExplorerArgs)
		{
			Log.AddMessage("DoExplorerViewSwitch");
			if (State.isShutdown || State.isRefreshingFolder || State.BeforeFolderSwitchJustNowOccuredAndNeedSkipViewSwitch)
			{
				return;
			}
			try
			{
				ShowExplorerForms(ExplorerArgs);
			}
			catch (Exception ex)
			{
				ExceptionManager.ProcessError(ex, this, GetType().Name + "." + MethodBase.GetCurrentMethod().Name);
			}
			finally
			{
				State.BeforeViewSwitchJustNowOccured = false;
			}
		}

		private void ShowExplorerForms(OBDELIXOlExplorerArguments ExplorerArgs)
		{
			for (int i = 0; i < Items.Count; i++)
			{
				if (Items[i].CorrespondExplorerContext(ExplorerArgs))
				{
					DoExplorerFormShow(Items[i], ExplorerArgs);
				}
			}
		}

		#endregion Folder and view switch

		#region Layout groups

		private void HideContextedExplorerForms(OBDELIXOlExplorerArguments ExplorerArgs, OBDELIXOlExplorerLayoutGroups LayoutGroup)
		{
			for (int i = 0; i < Items.Count; i++)
			{
				if (Items[i].IsInLayoutGroup(LayoutGroup) && Items[i].CorrespondExplorerContext(ExplorerArgs))
				{
					Items[i].HideExplorerForms(ExplorerArgs);
				}
			}
		}

		private void DeleteContextedNotCachedExplorerForms(OBDELIXOlExplorerArguments ExplorerArgs, OBDELIXOlExplorerLayoutGroups LayoutGroup)
		{
			for (int i = 0; i < Items.Count; i++)
			{
				if (Items[i].IsInLayoutGroup(LayoutGroup) && Items[i].CorrespondExplorerContext(ExplorerArgs))
				{
					Items[i].DeleteNotCachedExplorerForms(ExplorerArgs);
				}
			}
		}

		#endregion Layout groups

		#region Web view pane

		private const string WebViewFoldersKey = "WebViewFolders";

		internal bool HasWebViewPane
		{
			get
			{
				for (int i = 0; i < Items.Count; i++)
				{
					if (Items[i].IsWebViewPaneLayout)
						return true;
				}
				return false;
			}
		}

		/// <summary>
		/// Shows the web-view pane in a folder matching a web-view item: its own web-view settings are
		/// stored first so RestoreWebViewFolderSettings can put them back.
		/// </summary>
		internal void ProcessFolderWebViewPane(object ExplorerObj, object FolderObj)
		{
			if (!HasWebViewPane)
				return;
			using (OBDELIXOlExplorerArguments ExplorerArgs = OBDELIXOlExplorerArguments.NewWithFolder(this, ExplorerObj, FolderObj, OBDELIXOlCodeContext.WebViewProcess))
			{
				for (int i = 0; i < Items.Count; i++)
				{
					if (Items[i].IsWebViewPaneLayout && Items[i].CorrespondExplorerContext(ExplorerArgs) && !ExplorerArgs.ObdelixWebViewURLForFolder)
					{
						StoreFolderSettingsInRegistry(FolderObj);
						OutlookUtils.SetWebView(FolderObj, HTMLFullFileName, true);
						break;
					}
				}
			}
		}

		/// <summary>Processes a folder and, recursively, all its subfolders.</summary>
		internal void ProcessFoldersWebViewPane(object ExplorerObj, object FolderObj)
		{
			ProcessFolderWebViewPane(ExplorerObj, FolderObj);
			object folders = FolderObj.GetType().InvokeMember("Folders", BindingFlags.GetProperty, null, FolderObj, null);
			try
			{
				int count = Convert.ToInt32(folders.GetType().InvokeMember("Count", BindingFlags.GetProperty, null, folders, null));
				for (int i = 1; i <= count; i++)
				{
					object folder = folders.GetType().InvokeMember("Item", BindingFlags.InvokeMethod, null, folders, new object[] { i });
					try
					{
						ProcessFoldersWebViewPane(ExplorerObj, folder);
					}
					finally
					{
						Marshal.ReleaseComObject(folder);
					}
				}
			}
			finally
			{
				Marshal.ReleaseComObject(folders);
			}
		}

		/// <summary>Keeps the folder's web-view URL and state, once, under its entry ID.</summary>
		internal void StoreFolderSettingsInRegistry(object FolderObj)
		{
			RegistryKey key = ObdelixLocalRegistryKey();
			if (key == null)
				return;
			try
			{
				using (RegistryKey folders = key.CreateSubKey(WebViewFoldersKey))
				{
					string entryID = OutlookUtils.GetFolderEntryID(FolderObj);
					if (entryID == string.Empty || Array.IndexOf(folders.GetSubKeyNames(), entryID) >= 0)
						return;
					using (RegistryKey folder = folders.CreateSubKey(entryID))
					{
						folder.SetValue("WebViewURL", OutlookUtils.GetWebViewURL(FolderObj));
						folder.SetValue("WebViewOn", OutlookUtils.GetWebViewOn(FolderObj) ? 1 : 0);
					}
				}
			}
			finally
			{
				key.Close();
			}
		}

		/// <summary>Puts back the stored web-view settings of every folder and forgets them.</summary>
		internal void RestoreWebViewFolderSettings()
		{
			RegistryKey key = ObdelixLocalRegistryKey();
			if (key == null)
				return;
			try
			{
				using (RegistryKey folders = key.OpenSubKey(WebViewFoldersKey, true))
				{
					if (folders == null)
						return;
					foreach (string entryID in folders.GetSubKeyNames())
					{
						using (RegistryKey stored = folders.OpenSubKey(entryID))
						{
							object folder = OutlookUtils.FolderFromEntryID(OutlookApplication, entryID);
							if (folder != null)
							{
								OutlookUtils.SetWebView(folder, Convert.ToString(stored.GetValue("WebViewURL", string.Empty)),
									Convert.ToInt32(stored.GetValue("WebViewOn", 0)) != 0);
								Marshal.ReleaseComObject(folder);
							}
						}
						folders.DeleteSubKeyTree(entryID);
					}
				}
			}
			finally
			{
				key.Close();
			}
		}

		#endregion Web view pane

		/// <summary>Shows the forms of a registered inspector as for a new one.</summary>
		private void ProcessNewInspector(object InspectorObj, IntPtr InspectorWindowHandle)
		{
			using (OBDELIXOlInspectorArguments InspectorArgs = new OBDELIXOlInspectorArguments(this, InspectorObj, null, InspectorWindowHandle, OBDELIXOlCodeContext.NewInspector))
			{
				DoInspectorWindowShow(InspectorArgs, OBDELIXOlCauseInspectorFormShowing.NewInspector);
			}
		}
	}
}
