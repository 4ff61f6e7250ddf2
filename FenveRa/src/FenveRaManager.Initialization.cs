/*
 * Caches the Outlook special folders and their entry IDs, keeps those IDs in the add-in's per-user
 * registry key, and runs the add-in's startup sequence. The folder getters share the cached fields
 * with the registry loader, the saver and the release method. A wasGetting* flag marks a folder
 * whose lookup has been attempted or whose ID came from the registry, which stops further Outlook
 * queries for it. The registry key is found by matching the add-in assembly's directory against
 * the manifest paths registered under Outlook's AddIns key. DoAddinInitialize registers the
 * receiver-window messages, loads settings and layouts, raises OnInitialize, reads the stored
 * folder IDs, sets up each open explorer and finally starts the watch engine.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design.Serialization;
using System.ComponentModel.Design;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using FenveRa.Extensions;

namespace FenveRa
{
	public sealed partial class FenveRaManager : System.ComponentModel.Component
	{
		/// <summary>
		/// Looks up the public folders root at most once. The flag is set before the query, so a
		/// null result is not retried. LoadDefaultFoldersEntryIDFromRegistry also sets the flag
		/// when it finds a usable stored ID, so in that case this getter returns null and never
		/// queries Outlook. The time the lookup took is logged.
		/// </summary>
		internal object PublicFoldersObj {
			get {
				if ((!wasGettingPublicFoldersObj && _publicFoldersObj == null)) {
					wasGettingPublicFoldersObj = true;
					DateTime DT1 = DateTime.Now;
					Log.AddMessage("GetPublicFolders: " + DateTime.Now);
					
					_publicFoldersObj = OutlookUtils.GetPublicFolders(OutlookApplication);
					if (_publicFoldersObj == null) {
						Log.AddMessage("PublicFolders == null");
					} else {
						Log.AddMessage(string.Format("PublicFolders EntryID: {0}", OutlookUtils.GetFolderEntryID(_publicFoldersObj)));
					}
					
					DateTime DT2 = DateTime.Now;
					// The span comes from the difference in ticks. For example, 1.5 seconds logs
					// s:1 ms:500 ticks:15000000.
					TimeSpan DTSpan = new TimeSpan(DT2.Ticks - DT1.Ticks);
					Log.AddMessage(string.Format("Getting PublicFolders interval: h:{0} m:{1} s:{2} ms:{3} ticks:{4}", DTSpan.Hours, DTSpan.Minutes, DTSpan.Seconds, DTSpan.Milliseconds, DTSpan.Ticks));
				}
				return _publicFoldersObj;
            }
		}
		
		/// <summary>
		/// Uses the same once-only pattern as PublicFoldersObj. Its flag can also be preset by a
		/// stored registry ID.
		/// </summary>
		internal object PublicFoldersAllPublicFoldersObj {
			get {
				if (!wasGettingpublicFoldersAllPublicFoldersObj && (_publicFoldersAllPublicFoldersObj == null)) {
					wasGettingpublicFoldersAllPublicFoldersObj = true;
					DateTime DT1 = DateTime.Now;
					Log.AddMessage("GetPublicFoldersAllPublicFolders: " + DateTime.Now);
					
					_publicFoldersAllPublicFoldersObj = OutlookUtils.GetPublicFoldersAllPublicFolders(OutlookApplication);
					if (_publicFoldersAllPublicFoldersObj == null) {				
						Log.AddMessage("PublicFoldersAllPublicFoldersObj == null");
					} else {
						Log.AddMessage(string.Format("PublicFoldersAllPublicFolders EntryID: {0}", OutlookUtils.GetFolderEntryID(_publicFoldersAllPublicFoldersObj)));
					}

					DateTime DT2 = DateTime.Now;
					TimeSpan DTSpan = new TimeSpan(DT2.Ticks - DT1.Ticks);
					Log.AddMessage(string.Format("Getting PublicFoldersAllPublicFolders interval: h:{0} m:{1} s:{2} ms:{3} ticks:{4}", DTSpan.Hours, DTSpan.Minutes, DTSpan.Seconds, DTSpan.Milliseconds, DTSpan.Ticks));
				}
				return _publicFoldersAllPublicFoldersObj;
			}
		}

        internal object FolderSyncIssuesObj
        {
            get {
                // Before version 11 the flag is left unset and nothing is queried, so each call
                // returns null. From version 11 on, the lookup runs once.
                if ((OutlookVersion >= OBDELIXOutlookVersion.OBDELIXOutlookVersion11) && !wasGettingfolderSyncIssuesObj && (_folderSyncIssuesObj == null)) {
                    wasGettingfolderSyncIssuesObj = true;
                    DateTime DT1 = DateTime.Now;
                    Log.AddMessage("GetFolderSyncIssues: " + DateTime.Now);

                    _folderSyncIssuesObj = OutlookUtils.GetDefaultFolder(OutlookApplication, OBDELIXOlDefaultFolders.olFolderSyncIssues);

                    if (_folderSyncIssuesObj == null) {
                        Log.AddMessage("FolderSyncIssuesObj == null");
                    } else {
                        Log.AddMessage(string.Format("FolderSyncIssues EntryID: {0}", OutlookUtils.GetFolderEntryID(_folderSyncIssuesObj)));
                    }

                    DateTime DT2 = DateTime.Now;
                    TimeSpan DTSpan = new TimeSpan(DT2.Ticks - DT1.Ticks);
                    Log.AddMessage(string.Format("Getting FolderSyncIssues interval: h:{0} m:{1} s:{2} ms:{3} ticks:{4}", DTSpan.Hours, DTSpan.Minutes, DTSpan.Seconds, DTSpan.Milliseconds, DTSpan.Ticks));
                }
                return _folderSyncIssuesObj;
            }
        }
		
		/// <summary>
		/// The ID is cached on the first call that finds a non-empty cache and a non-null folder.
		/// If GetFolderEntryID returns an empty string, the next call tries again. The field must
		/// never be null, because its Length is read.
		/// </summary>
		internal string OutboxFolderEntryID
		{
			get {
				if ((_outboxFolderEntryID.Length == 0) && (OutboxFolderObj != null))
				{
					_outboxFolderEntryID = OutlookUtils.GetFolderEntryID(OutboxFolderObj);
				}
				return _outboxFolderEntryID;
			}
		}
		
		internal string PublicFoldersEntryID {
			get {
				// An ID already loaded from the registry short-circuits the check, so the folder
				// object is never requested. Otherwise reading PublicFoldersObj may start the
				// one-time lookup.
				if ((_publicFoldersEntryID.Length == 0) && (PublicFoldersObj != null)) {
					_publicFoldersEntryID = OutlookUtils.GetFolderEntryID(PublicFoldersObj);
				}
				return _publicFoldersEntryID;
			}
		}
		
		internal string PublicFoldersAllPublicFoldersEntryID {
			get {
				// Works like PublicFoldersEntryID. A stored registry ID avoids the lookup of the
				// all-public-folders object.
				if ((_publicFoldersAllPublicFoldersEntryID.Length == 0) && (PublicFoldersAllPublicFoldersObj != null)) {
					_publicFoldersAllPublicFoldersEntryID = OutlookUtils.GetFolderEntryID(PublicFoldersAllPublicFoldersObj);
				}
				return _publicFoldersAllPublicFoldersEntryID;
			}
		}
		
		internal string FolderSyncIssuesEntryID
		{
			get {
				// Works like PublicFoldersEntryID. Before version 11 FolderSyncIssuesObj is null,
				// so the result stays empty unless the registry supplied an ID.
				if ((_folderSyncIssuesEntryID.Length == 0) && (FolderSyncIssuesObj != null)) {
					_folderSyncIssuesEntryID = OutlookUtils.GetFolderEntryID(FolderSyncIssuesObj);
				}
				return _folderSyncIssuesEntryID;
			}
		}
		
		/// <summary>
		/// Builds an HKCU-relative path. For example, pID "A.B" gives
		/// Software\Microsoft\Office\Common\VSTOUserData\A.B, and an empty pID gives the
		/// VSTOUserData key itself (with a trailing separator).
		/// </summary>
		internal string GetVSTORegKey(string pID)
		{
			return string.Format(@"Software\Microsoft\Office\Common\VSTOUserData\{0}", pID);
		}
		
		/// <summary>
		/// Returns the name of the Outlook AddIns subkey whose manifest sits in the same directory
		/// as the add-in assembly. It returns an empty string when nothing matches or when anything
		/// throws. No value is cached, so each call scans the registry again.
		/// </summary>
		internal string GetVSTOProgID()
		{
			string _progIDValue = string.Empty;
			string result = string.Empty;

			try
			{
				if (_progIDValue == string.Empty)
				{
					string VSTOAssemblyCodeBase = vstoAddin.GetType().Assembly.CodeBase;
					// Reduces the assembly CodeBase to a plain directory path and encodes "#" as
					// "%23". The manifest path gets the same treatment at the later step, so both
					// sides compare in the same form.
					VSTOAssemblyCodeBase = VSTOAssemblyCodeBase.Replace("file:///", string.Empty);
  					VSTOAssemblyCodeBase = System.IO.Path.GetDirectoryName(VSTOAssemblyCodeBase);
  					VSTOAssemblyCodeBase = VSTOAssemblyCodeBase.Replace("#", "%23");
  					
			        // If any key in the chain Software\Microsoft\Office\Outlook\AddIns is missing,
			        // the chained OpenSubKey calls throw. The outer catch then turns that into an
			        // empty result.
			        using (Microsoft.Win32.RegistryKey rk = Microsoft.Win32.Registry.CurrentUser.OpenSubKey("Software").OpenSubKey("Microsoft").OpenSubKey("Office").OpenSubKey("Outlook").OpenSubKey("AddIns", false))
					{
						if (rk != null)
						{
							string[] addinKeys = rk.GetSubKeyNames();
							string ManifestLocation;
							for (int i = 0; i < addinKeys.Length; i++)
							{
      					        using (Microsoft.Win32.RegistryKey rkVSTOAddin = rk.OpenSubKey(addinKeys[i], false))
								{
									try {
										if (rkVSTOAddin != null)
										{
									  		// ManifestLocation is preferred. The Manifest value is
									  		// read only when ManifestLocation is absent or empty.
									  		ManifestLocation = Convert.ToString(rkVSTOAddin.GetValue("ManifestLocation", string.Empty));
									        if (ManifestLocation == string.Empty) {
												ManifestLocation = Convert.ToString(rkVSTOAddin.GetValue("Manifest", string.Empty));
											}
				
											if (ManifestLocation != string.Empty)
											{
												ManifestLocation = ManifestLocation.Replace("file:///", string.Empty);
												// Removes the "|vstolocal" suffix, makes the path
												// absolute and keeps only its directory.
												string s = System.IO.Path.GetDirectoryName(System.IO.Path.GetFullPath(ManifestLocation.Replace("|vstolocal", string.Empty)));
												s = s.Replace("#", "%23");
												
									  			// The first matching subkey wins, and the loop stops
									  			// there.
									  			if (Globals.CompareOBDELIXStrings(VSTOAssemblyCodeBase, s))
									  			{
									  				result = addinKeys[i];
									  				break; //for
									  			}
											}
										}
									} catch {}
								} //using rkVSTOAddin
							} //for addinKeys
						} //rk
					} //using rk
				}
			}
			catch {}
  			return result;
		} //GetVSTOProgID
		
		internal string RegistryKey
		{
			get {
      			// Each access runs GetVSTOProgID again. With no match, the result is the
      			// VSTOUserData parent key.
      			return GetVSTORegKey(GetVSTOProgID());
			} //get
		} //RegistryKey
		
		/// <summary>
		/// Reads the saved folder entry IDs from the add-in key, under the form subkey and then the
		/// excluded-folders subkey. Creates the add-in key if it is missing. Each usable ID fills
		/// the cache and sets the matching flag, so the lazy Outlook lookup for that folder is
		/// skipped.
		/// </summary>
		private void LoadDefaultFoldersEntryIDFromRegistry()
		{
			Log.AddMessage("LoadDefaultFoldersEntryIDFromRegistry");
			Log.AddIndent();  	
			
			Microsoft.Win32.RegistryKey addinKey = null;
			Microsoft.Win32.RegistryKey formsKey = null;
			Microsoft.Win32.RegistryKey excludedFoldersKey = null;
			
			try {
				string s = RegistryKey;
				addinKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(s, true);
				if (addinKey == null) {
					// If the add-in's own key is missing, it is created under VSTOUserData. When
					// the parent key is missing, addinKey is null here and the outer catch only logs a
					// warning.
					addinKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(GetVSTORegKey(string.Empty), true);  //Software\Microsoft\Office\Common\VSTOUserData\
					// Calls GetVSTOProgID a second time, which means another registry scan. If the
					// parent VSTOUserData key is missing, the CreateSubKey call on null throws,
					// and the outer catch handles it.
					addinKey = addinKey.CreateSubKey(GetVSTOProgID());
				}
				
				if (addinKey != null) {	
					// The form and excluded-folders subkeys are opened, not created. If either is
					// missing, nothing is loaded and the lazy lookups run as usual.
					formsKey = addinKey.OpenSubKey(Globals.ADXOLForm(false), true);
					if (formsKey != null) {		
						excludedFoldersKey = formsKey.OpenSubKey(Globals.FoldersForExcludingFromUseWebViewPaneLayout, true);
						if (excludedFoldersKey != null) {
                            string[] valueNames = excludedFoldersKey.GetValueNames();			
							for (int i = 0; i < valueNames.Length; i++) {														
								// Value names are matched through CompareOBDELIXStrings. Values
								// with other names are ignored.
								if (Globals.CompareOBDELIXStrings(valueNames[i], Globals.PublicFolders)) {
									string publicFoldersEntryID = Convert.ToString(excludedFoldersKey.GetValue(valueNames[i]));
									// A temporary ID is only logged. The cache stays empty and the
									// flag stays unset, so the folder is still looked up from
									// Outlook later.
									if (! IsTemporaryEntryID(publicFoldersEntryID)) {								
	                        			_publicFoldersEntryID = publicFoldersEntryID;
	                        			// Marks the lookup as done so PublicFoldersObj will not
	                        			// query Outlook.
	                        			wasGettingPublicFoldersObj = true;
				                    	Log.AddMessage("PublicFoldersEntryID from registry: " + _publicFoldersEntryID);
			                    	} else {	
			                    		Log.AddWarning("PublicFoldersEntryID from Registry is Temporary: " + publicFoldersEntryID);
			                    	}
			                    } else if (Globals.CompareOBDELIXStrings(valueNames[i], Globals.PublicFoldersAllPublicFolders)) {
			                    	string publicFoldersAllPublicFoldersEntryID = Convert.ToString(excludedFoldersKey.GetValue(valueNames[i]));
									if (! IsTemporaryEntryID(publicFoldersAllPublicFoldersEntryID)) {
				                    	_publicFoldersAllPublicFoldersEntryID = publicFoldersAllPublicFoldersEntryID;
				                    	wasGettingpublicFoldersAllPublicFoldersObj = true;
				                    	Log.AddMessage("PublicFoldersAllPublicFoldersEntryID from registry: " + _publicFoldersAllPublicFoldersEntryID);
				                    } else {
			                    		Log.AddWarning("PublicFoldersAllPublicFoldersEntryID from Registry is Temporary: " + publicFoldersAllPublicFoldersEntryID);
			                    	}
			                    } else if (Globals.CompareOBDELIXStrings(valueNames[i], Globals.FolderSyncIssues)) {
			                    	string folderSyncIssuesEntryID = Convert.ToString(excludedFoldersKey.GetValue(valueNames[i]));
									if (! IsTemporaryEntryID(folderSyncIssuesEntryID)) {
				                    	_folderSyncIssuesEntryID = folderSyncIssuesEntryID;
				                    	wasGettingfolderSyncIssuesObj = true;
				                    	Log.AddMessage("FolderSyncIssuesEntryID from registry: " + _folderSyncIssuesEntryID);
				                    } else {
			                    		Log.AddWarning("FolderSyncIssuesEntryID from Registry is Temporary: " + folderSyncIssuesEntryID);
			                    	}
			                    }
							} //valueNames
						}
					}
				}
			} catch (Exception exc) {
				// A registry failure is logged as a warning and never stops initialization.
				Log.AddWarning("LoadDefaultFoldersEntryIDFromRegistry: " + exc.Message);
			} finally {
				Log.RemoveIndent();
				// All three keys are closed here whether or not loading succeeded. Each key is
				// checked for null first.
				if (addinKey != null) { addinKey.Close(); }
				if (excludedFoldersKey != null) { excludedFoldersKey.Close(); }
				if (formsKey != null) { formsKey.Close(); }
			}
		}
		
		/// <summary>
		/// Writes the current entry IDs to the same registry location that
		/// LoadDefaultFoldersEntryIDFromRegistry reads. Reading the ID properties here may start
		/// the lazy Outlook lookups. The add-in key is not created, so if it is missing nothing is
		/// written. The two subkeys are created when needed. There is no catch, so a write error
		/// reaches the caller, but the keys are still closed.
		/// </summary>
		internal void SaveDefaultFoldersEntryIDToRegistry()
		{
			Log.AddMessage("SaveDefaultFoldersEntryIDToRegistry");
			
			Microsoft.Win32.RegistryKey addinKey = null;
			Microsoft.Win32.RegistryKey formsKey = null;
			Microsoft.Win32.RegistryKey excludedFoldersKey = null;

            string s = RegistryKey;
			try {
				addinKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(s, true);
				if (addinKey != null) {
					formsKey = addinKey.CreateSubKey(Globals.ADXOLForm(false));
					if (formsKey != null) {
						excludedFoldersKey = formsKey.CreateSubKey(Globals.FoldersForExcludingFromUseWebViewPaneLayout);
						if (excludedFoldersKey != null) {
							// Only non-empty IDs are written, so an empty ID leaves any value
							// already stored in place.
							if (PublicFoldersEntryID.Length > 0) {
								excludedFoldersKey.SetValue(Globals.PublicFolders, PublicFoldersEntryID);
							}
							if (PublicFoldersAllPublicFoldersEntryID.Length > 0) {
								excludedFoldersKey.SetValue(Globals.PublicFoldersAllPublicFolders, PublicFoldersAllPublicFoldersEntryID);
							}
							if (FolderSyncIssuesEntryID.Length > 0) {
								excludedFoldersKey.SetValue(Globals.FolderSyncIssues, FolderSyncIssuesEntryID);
							}
						}
					}
				}
			} finally {
				if (addinKey != null) { addinKey.Close(); }
				if (excludedFoldersKey != null) { excludedFoldersKey.Close(); }
				if (formsKey != null) { formsKey.Close(); }
			}
		}
		
		/// <summary>
		/// Reads the first two hex digits of the ID as a byte and reports whether bit 0x20 is set.
		/// For example, "20000000…" gives 0x20 &amp; 0x20 = 0x20, so true, while "00000000…" gives
		/// false. IDs shorter than 8 characters return false. Non-hex leading characters are logged
		/// and also return false.
		/// </summary>
		private bool IsTemporaryEntryID(string entryID)
		{
			if (entryID.Length < 8) {
				return false;
			}
			bool result = false;
			try {
				string s = entryID.Substring(0, 2);
				// Convert.ToInt32 with base 16 accepts the "0x" prefix, so "0x" + "2A" parses to
				// 42.
				int i = Convert.ToInt32("0x" + s, 16);
				result = ((i & 0x20) == 0x20);
			} catch (Exception exc) {
				Log.AddWarning(string.Format("IsTemporaryEntryID {0}: {1}", entryID, exc.Message));
			}
			return result;
		}

        /// <summary>
        /// Releases each cached COM folder and clears its field. The wasGetting* flags stay set, so
        /// the getters afterwards return null instead of querying Outlook again. The cached entry
        /// ID strings are kept.
        /// </summary>
        private void ReleaseDefaultFolders()
		{
			Log.AddMessage("ReleaseDefaultFolders");
			
			if (_outboxFolderObj != null) {
                System.Runtime.InteropServices.Marshal.ReleaseComObject(OutboxFolderObj);
				_outboxFolderObj = null;
			}
			if (_folderSyncIssuesObj != null)
			{
                // The field is non-null at this point, so the property getter skips its lookup and
                // returns that same field.
                System.Runtime.InteropServices.Marshal.ReleaseComObject(FolderSyncIssuesObj);
				_folderSyncIssuesObj = null;
			}
			if (_publicFoldersObj != null)
			{
				System.Runtime.InteropServices.Marshal.ReleaseComObject(PublicFoldersObj);
				_publicFoldersObj = null;
			}
			if (_publicFoldersAllPublicFoldersObj != null) {
				System.Runtime.InteropServices.Marshal.ReleaseComObject(PublicFoldersAllPublicFoldersObj);
				_publicFoldersAllPublicFoldersObj = null;
            }
		}
		
		/// <summary>
		/// Stops and disposes the watch engine while holding WatchEngine.LockObject, then clears
		/// the field. Because of the null check, a second call does nothing. The outer log indent
		/// also covers the time spent waiting for the lock.
		/// </summary>
		private void StopWatchEngine()
		{
			using(new LogIndent("LOCK StopWatchEngine", true)) {
				lock(WatchEngine.LockObject) {
					using(new LogIndent("StopWatchEngine", true)) {
						if (_watchEngine != null)
						{
							_watchEngine.Stop();
							_watchEngine.Dispose();
							_watchEngine = null;
						}
					} //using(new LogIndent
				} //lock
			} //using(new LogIndent("LOCK StopWatchEngine",
		}
		
		/// <summary>
		/// Only items that allow drag and drop get their explorer and inspector layouts loaded from
		/// the registry.
		/// </summary>
		internal void LoadLayoutsFromRegistry()
		{
            foreach (OBDELIXOlFormsCollectionItem Item in Items) {
                if (Item.IsDragDropAllowed) {
                    Item.LoadExplorerLayoutFromRegistry();
                    Item.LoadInspectorLayoutFromRegistry();
                }
            }
		}

		internal bool WasAddinInitialize
		{
			get {
		        return State.WasAddinInitialize;
		    }
		}
		
		/// <summary>
		/// Runs the add-in startup. If there is no Outlook application it returns early, before
		/// State.Restore, and WasAddinInitialize is not set. Otherwise the finally block always
		/// marks initialization as finished, even when an exception was handled along the way.
		/// </summary>
		internal void DoAddinInitialize(object sender, EventArgs ea)
		{
            using(new LogEvent("DoAddinInitialize")) {
                try {
					// Names the log after the add-in assembly. If this fails, the default name is
					// kept.
					FenveRa.Extensions.Log.AddinName = vstoAddin.GetType().Assembly.GetName().Name;
				} catch {}
				
				if (OutlookApplication == null) {
					Log.AddMessage("OutlookApplication == null");
					return;
				}
				
				// OutlookVersion must be known before the hook, the folder getters and the version
				// checks below use it.
				SetOutlookVersion();
				
				State.Restore();
				try {
	                try {					
	                    Window_EventHandler CommonReceiverWindowShow = OnCommonReceiverWindowShow;
	                    Window_EventHandler CommonReceiverWindowHide = OnCommonReceiverWindowHide;
	                    Window_EventHandler CommonReceiverInspectorHide = OnCommonReceiverInspectorWindowHide;
	                    Window_EventHandler AsyncWordEditorHide = OnAsyncWordEditorHide;
	                    DeleteEmulateWindow_EventHandler HandleDeleteEmulateWindow = OnDeleteEmulateWindowEvent;
	
	                    // Creates the receiver window and registers its custom messages. Each
	                    // message is bound to ReceiverWindowHandle and to either a handler
	                    // delegate or this manager.
	                    _receiverWindow = new ADXXReceiverWindow(Globals.OBDELIXOlReceiverWindowCaption);
	                    ShowSearchWindowMessage msgCommonReceiverWindowShow = new ShowSearchWindowMessage(ReceiverWindowHandle, CommonReceiverWindowShow);
	                    _receiverWindow.AddReceiverCustomMessage(msgCommonReceiverWindowShow);
	
	                    HideSearchWindowMessage msgCommonReceiverWindowHide = new HideSearchWindowMessage(ReceiverWindowHandle, CommonReceiverWindowHide);
	                    _receiverWindow.AddReceiverCustomMessage(msgCommonReceiverWindowHide);
	
	                    DeleteEmulateWindowMessage msgDeleteEmulateWindow = new DeleteEmulateWindowMessage(ReceiverWindowHandle, HandleDeleteEmulateWindow);
	                    _receiverWindow.AddReceiverCustomMessage(msgDeleteEmulateWindow);
	                    
	                    HideWindowMessage msgCommonInspectorHide = new HideWindowMessage(ReceiverWindowHandle, CommonReceiverInspectorHide);
	                    _receiverWindow.AddReceiverCustomMessage(msgCommonInspectorHide);
	
	                    WordEditorHideMessage msgAsyncWordEditorHide = new WordEditorHideMessage(ReceiverWindowHandle, AsyncWordEditorHide);
	                    _receiverWindow.AddReceiverCustomMessage(msgAsyncWordEditorHide);
	
	                    RegionCloseButtonClickMessage msgRegionCloseButtonClick = new RegionCloseButtonClickMessage(ReceiverWindowHandle, this);
	                    _receiverWindow.AddReceiverCustomMessage(msgRegionCloseButtonClick);
	
	                    StartTransactionMessage msgStartTransaction = new StartTransactionMessage(ReceiverWindowHandle, this);
	                    _receiverWindow.AddReceiverCustomMessage(msgStartTransaction);
	
	                    EndTransactionMessage msgEndTransaction = new EndTransactionMessage(ReceiverWindowHandle, this);
	                    _receiverWindow.AddReceiverCustomMessage(msgEndTransaction);
	
	                    CTPVisibleChangedMessage msgCTPVisibleChanged = new CTPVisibleChangedMessage(ReceiverWindowHandle, this);
	                    _receiverWindow.AddReceiverCustomMessage(msgCTPVisibleChanged);
	
	                    AddSearchEngineMessage msgAddSearchEngine = new AddSearchEngineMessage(ReceiverWindowHandle, AddExplorerWindowsForSearching);
	                    _receiverWindow.AddReceiverCustomMessage(msgAddSearchEngine);
	
	                    ManagerCommandMessage msgManagerCommand = new ManagerCommandMessage(ReceiverWindowHandle, this);
	                    _receiverWindow.AddReceiverCustomMessage(msgManagerCommand);
	
	                    // Loads settings from the add-in registry key, which means another ProgID
	                    // scan through RegistryKey.
	                    RegistrySettings.Load(RegistryKey);
	                    _outlookHook = new ADXOLHook((int)OutlookVersion);
	
	                    // isAddinInitialize stays true for the whole startup and is cleared in the
	                    // outer finally.
	                    State.isAddinInitialize = true;
	
	                    bool hasNoExplorers = (OutlookUtils.ExplorersCount(OutlookApplication) == 0);
	
	                    // Layouts are loaded before OnInitialize and again after it. Any item that
	                    // allows drag and drop only after the handler runs therefore still gets
	                    // its stored layouts.
	                    LoadLayoutsFromRegistry();
	
	                    if (onComponentInitializeHandler != null)
	                    {
	                        try
	                        {
	                            // An exception from the user's OnInitialize handler is passed to
	                            // ExceptionManager and does not stop the rest of initialization.
	                            using (new OBDELIXEventRaising("OnInitialize", EventOptions.LockRegionState))
	                            {
	                                onComponentInitializeHandler();
	                            }
	                        }
	                        catch (Exception exc)
	                        {
	                            ExceptionManager.ProcessError(exc, this, this.GetType().Name + "." + System.Reflection.MethodInfo.GetCurrentMethod().Name);
	                        }
	                    }
	
	                    LoadLayoutsFromRegistry();
	
	                    // The watch engine is created here but started only at the end, after
	                    // every explorer has been set up.
	                    _watchEngine = new WatchEngine(ReceiverWindowHandle);
	
	                    // The HTML file is written only when it does not exist, so an existing
	                    // file is left untouched.
	                    if (! System.IO.File.Exists(HTMLFullFileName)) {
	                        Globals.SaveHTMLFile(HTMLFullFileName);
	                    }
	
	                    // This must run before the web-view block below, which reads the entry
	                    // IDs. Stored IDs then spare those reads the Outlook lookups.
	                    LoadDefaultFoldersEntryIDFromRegistry();
	
	                    ConnectOutlookEvents();
	
	                    SetLatestKnownActualInspectorsCount();
	                    AddInformToShowDockLayoutMessageToReceiver();
	                    AddCloseServiceFormsMessagesToReceiver();
	                    AddGetActualInspectorsCountMessageToReceiver();
	                    AddUpdateLatestKnownActualInspectorsCountMessageToReceiver();
	
	                    AddFindingOutsideInspectorWatchObject();
	                    AddFindOutsideInspectorMessageToReceiver();
	                    AddDestroyEmbededWindowMessageToReceiver();
	                    AddRemoveControlledResizeWindowMessageToReceiver();
	
	                    RestoreWebViewFolderSettings();
	
	                    if (HasWebViewPane) {
	                        Log.AddMessage("HasWebViewPane.PublicFoldersEntryID: " + PublicFoldersEntryID);
	                        Log.AddMessage("HasWebViewPane.PublicFoldersAllPublicFoldersEntryID: " + PublicFoldersAllPublicFoldersEntryID);
	                        Log.AddMessage("HasWebViewPane.FolderSyncIssuesEntryID: " + FolderSyncIssuesEntryID);
	
	                        OutlookUtils.GetExchangeConnectionMode(OutlookApplication, OutlookVersion);
	
                            object Explorer = null;
                            Explorer = OutlookUtils.GetActiveExplorer(OutlookAppObj);

		                    OBDELIXOlExplorerArguments ExplorerArgs = null;

                            try
                            {
	                            // Before version 11, the root folders are processed. From version
	                            // 11 on, only the current folder is checked: the first
	                            // web-view-pane item whose context matches, while the folder lacks
	                            // the add-in's URL, stores the folder's settings and points its
	                            // web view at the HTML file.
	                            if (outlookVersion < OBDELIXOutlookVersion.OBDELIXOutlookVersion11) {
                                    ProcessRootFoldersWebViewPane(Explorer);
                                } else {
                                    object CurrentFolder = OutlookUtils.GetCurrentFolder(Explorer);
                                    if (CurrentFolder != null)
                                    {
                                        try
                                        {
            		                        ExplorerArgs = OBDELIXOlExplorerArguments.NewWithFolder(this, Explorer, CurrentFolder, OBDELIXOlCodeContext.WebViewProcess);
		                    	            if (ExplorerArgs != null)
			                                {
	                                            try
	                                            {
			                                        for (int i = 0; i < Items.Count; i++)
			                                        {
				                                        if (Items[i].IsWebViewPaneLayout &&
                                                            Items[i].CorrespondExplorerContext(ExplorerArgs) &&
                                                            ! ExplorerArgs.ObdelixWebViewURLForFolder)
				                                        {
					                                        StoreFolderSettingsInRegistry(CurrentFolder);
					                                        OutlookUtils.SetWebView(CurrentFolder, HTMLFullFileName, true);
					                                        break;
				                                        }
			                                        }
	                                            }
	                                            finally {
	                                                ExplorerArgs.Dispose();
	                                                ExplorerArgs = null;
	                                            }
			                                }
                                        }
                                        finally {
                                            // The current folder is released in a finally block,
                                            // so it is freed even if setting up the web view
                                            // throws.
                                            System.Runtime.InteropServices.Marshal.ReleaseComObject(CurrentFolder);
                                        }
                                    }
                                }

                                // A second argument object for the Initialize context is created
                                // after the first one has been disposed and cleared.
                                ExplorerArgs = new OBDELIXOlExplorerArguments(this, Explorer, OBDELIXOlCodeContext.Initialize);
		                        
		                        if (!State.WasWebViewLoad) {
			                        // The folder is refreshed in two cases. Either it carries the
			                        // add-in's URL but no web view window exists yet, or it lacks
			                        // the URL while a matching web-view-pane item exists. From
			                        // version 14 on, the explorer window is also forced to redraw.
			                        if ((ExplorerArgs.ObdelixWebViewURLForFolder && ! HasWebViewWindow(ExplorerArgs)) ||
			                            (!ExplorerArgs.ObdelixWebViewURLForFolder && HasWebViewPaneItemThatCorrespondExplorerContext(ExplorerArgs))) 
			                        {
			                        	RefreshCurrentFolder(ExplorerArgs);
			                        	if (OutlookVersion >= OBDELIXOutlookVersion.OBDELIXOutlookVersion14) {
			                        		FenveRa.Extensions.WindowsAPI.RefreshWindowThroughDistortion(ExplorerArgs.ExplorerWindowHandle);
			                        	}
			                        }
		                        }
	                        } finally {
                                if (ExplorerArgs != null) {
	                                ExplorerArgs.Dispose();
	                            }
                                if (Explorer != null) {
                                    System.Runtime.InteropServices.Marshal.ReleaseComObject(Explorer);
                                    Explorer = null;
                                }
                            }
                        }
	
	                    // Explorers are read through the late-bound Item property with indexes
	                    // from 1 to n, as the Outlook collection expects.
	                    object Explorers = OutlookUtils.GetExplorers(OutlookApplication);
	                    
	                    int n = OutlookUtils.ExplorersCount(OutlookApplication);
	                    try {
		                    for (int i = 1; i <= n; i++) {
			                    object Explorer = Explorers.GetType().InvokeMember(
			                    					                              "Item",
			                    					                              System.Reflection.BindingFlags.GetProperty,
			                    					                              null,
			                    					                              Explorers,
			                    					                              new object[] { i } );			                	
			                    // Every explorer is registered for events, even when
			                    // State.WasWebViewLoad skips its form setup.
			                    explorersEvents.RegisterExplorer(Explorer);
	
			                    OBDELIXOlExplorerArguments ExplorerArgs = new OBDELIXOlExplorerArguments(this, Explorer, OBDELIXOlCodeContext.Initialize);
	                            // The field is overwritten for each explorer, so the last
	                            // explorer's reading pane layout is the one kept.
	                            _readingPaneLayout = ExplorerArgs.ReadingPaneLayout;
			                    
			                    if (!State.WasWebViewLoad) {
			                        try {
			                            try {
				                            // Window updates are locked while the forms are shown.
				                            // The lock is released with IntPtr.Zero in the finally
				                            // block, even if showing a form throws.
				                            ObdelixLockWindowUpdate(ExplorerArgs.ExplorerWindowHandle);
				                            for (int j = 0; j < Items.Count; j++)
				                            {
					                            if (Items[j].CorrespondExplorerContext(ExplorerArgs))
					                            {
						                            // Super grid layouts are shown only when the
						                            // explorer's web view is off. Reading pane,
						                            // navigation pane, Outlook bar, to-do bar and web
						                            // view pane layouts are shown whenever the item's
						                            // context matches.
						                            if ((Items[j].IsSuperGridLayout && !ExplorerArgs.WebViewOn) ||
						                                (Items[j].IsReadingPaneLayout ||
						                                 Items[j].IsNavigationPaneLayout ||
						                                 Items[j].IsOutlookBarLayout  ||
						                                 Items[j].IsTodoBarLayout  ||
						                                 Items[j].IsWebViewPaneLayout))
						                            {
							                            DoExplorerFormShow(Items[j], ExplorerArgs);
						                            }
					                            }
				                            }
			                            } finally {
				                            ObdelixLockWindowUpdate(System.IntPtr.Zero);
			                            }
			
			                            AddExplorerWindowsForSearching(ExplorerArgs);
			                        } finally {
			                            ExplorerArgs.Dispose();
			                            if (Explorer != null) {
			                                Explorer = null;
			                            }
			                        }
			                    }
		                    } //for Explorers
	                    } finally {
	                        if (Explorers != null) {
	                            System.Runtime.InteropServices.Marshal.ReleaseComObject(Explorers);
	                        }
	                    }
	
	                    // The watch engine starts only after all explorers are set up.
	                    _watchEngine.Start();
	
	                } catch (Exception exc) {
						// Any failure during setup is passed to ExceptionManager. The finally
						// block still marks initialization as finished.
						ExceptionManager.ProcessError(exc, this, this.GetType().Name + "." + System.Reflection.MethodInfo.GetCurrentMethod().Name);
	                }
				} finally {
					State.isAddinInitialize = false;
					State.WasAddinInitialize = true;
				}
            }
        }

        /// <summary>
        /// Returns true as soon as one web-view-pane item matches the explorer context. It returns
        /// false for an empty Items collection.
        /// </summary>
        private bool HasWebViewPaneItemThatCorrespondExplorerContext(OBDELIXOlExplorerArguments ExplorerArgs)
        {
            for (int i = 0; i < Items.Count; i++)
            {
                if (Items[i].IsWebViewPaneLayout && Items[i].CorrespondExplorerContext(ExplorerArgs))
                {
                    return true;
                }
            }
            return false;
        }
        
        /// <summary>
        /// Builds the watcher for inspectors opened outside the add-in, with three receiver
        /// messages that have no handlers, and attaches it to _outlookHook. DoAddinInitialize
        /// creates the hook before calling this.
        /// </summary>
        private void AddFindingOutsideInspectorWatchObject()
        {
			GetActualInspectorsCountMessage getActualInspectorsCountMsg = new GetActualInspectorsCountMessage(this.ReceiverWindowHandle, null);
			UpdateLatestKnownActualInspectorsCountMessage updateActualInspectorsCountMsg = new UpdateLatestKnownActualInspectorsCountMessage(this.ReceiverWindowHandle, null);
			FindOutsideInspectorMessage findOutsideInspectorMsg = new FindOutsideInspectorMessage(this.ReceiverWindowHandle, null);
			_findOutsideInspectorWatchObject = new FindOutsideInspectorWatchObject(inspectorsEvents.inspectorsObj, this, getActualInspectorsCountMsg,updateActualInspectorsCountMsg, findOutsideInspectorMsg);
			_outlookHook.AddHandleHookWatchObject(_findOutsideInspectorWatchObject);
        }
        
		/// <summary>
		/// Returns true when the explorer window contains an Internet Explorer server window for
		/// this Outlook version.
		/// </summary>
		private bool HasWebViewWindow(OBDELIXOlExplorerArguments ExplorerArgs)
		{
			nint webViewWindow = Utils.GetInternetExplorerServerWindow((int)OutlookVersion, ExplorerArgs.ExplorerWindowHandle);
			return (webViewWindow != IntPtr.Zero);
		}

        /// <summary>
        /// Asks the window, through a subclass message, whether its service form is visible, and
        /// returns the result of that check.
        /// </summary>
        private bool ExistsServiceForm(nint WindowHandle)
        {
            return SubclassMessages.msgExistServiceForm.CheckMessageResult(WindowHandle, IntPtr.Zero, IntPtr.Zero, (int)AvailableMessages.GetServiceFormVisibleState);
        }

        /// <summary>
        /// Maps the folder view and reading pane layouts to their captions. Any other layout gets a
        /// fixed placeholder caption.
        /// </summary>
        private string GetExplorerServiceFormCaption(OBDELIXOlExplorerLayout ExplorerLayout)
        {
            switch (ExplorerLayout)
            {
                case OBDELIXOlExplorerLayout.FolderView:
                    return "Folder View";
                case OBDELIXOlExplorerLayout.ReadingPane:
                    return "Reading Pane";
				default:
					return "unknown service caption";
            }
        }

        /// <summary>
        /// Both known inspector layouts use the item-type caption unchanged. Any other layout gets
        /// " [unknown]" appended.
        /// </summary>
        private string GetInspectorServiceFormCaption(string InspectorItemTypeCaption, OBDELIXOlInspectorLayout InspectorLayout)
        {
            switch(InspectorLayout)
            {
                case OBDELIXOlInspectorLayout.InspectorRegion:
                    return InspectorItemTypeCaption;
                case OBDELIXOlInspectorLayout.CompleteReplacement:
                    return InspectorItemTypeCaption;
				default:
					return InspectorItemTypeCaption + " [unknown]";
            }
        }
        
        /// <summary>
        /// Shows the service form only for a folder-view client layout and only when the window has
        /// no service form yet. The form gets no splitter size, no close button, a fixed single
        /// border and this manager's receiver handle.
        /// </summary>
        private void DoShowFolderViewServiceForm(OBDELIXOlFormsCollectionItem Item, OBDELIXOlExplorerArguments ExplorerArgs, nint WindowHandle)
        {
            if (Item.IsFolderViewClientLayout && !ExistsServiceForm(WindowHandle)) {
                AppWindowProperty awp = new AppWindowProperty();
                Item.SetExplorerAppWindowProperty(ExplorerArgs, ref awp);
                awp.Splitter = 0;
                awp.Caption = GetExplorerServiceFormCaption(Item.ExplorerLayout);
                awp.CloseButton = false;
                awp.SplitterButton = true;
                awp.RegionBorder = OBDELIXInternalRegionBorderStyle.FixedSingle;
                awp.AlwaysShowHeader = false;
                awp.ReceiverHandle = this.ReceiverWindowHandle;
                
                OBDELIXForm ServiceForm = ExplorerArgs.GetServiceForm(Item.ExplorerLayout);
                if (ServiceForm != null) {
                    ServiceForm.InitProperties(awp);
                    ServiceForm.ShowInternal();
                } else {
                	Log.AddWarning("serviceForm == null");
                }
            }
        }
        
        /// <summary>
        /// Works like DoShowFolderViewServiceForm, but for reading-pane client layouts. It also
        /// posts a refresh when the form supports an adjacent window.
        /// </summary>
        internal void DoShowReadingPaneServiceForm(OBDELIXOlFormsCollectionItem Item, OBDELIXOlExplorerArguments ExplorerArgs, nint WindowHandle)
        {
                if (Item.IsReadingPaneClientLayout && !ExistsServiceForm(WindowHandle))
                {
                    AppWindowProperty awp = new AppWindowProperty();
                    Item.SetExplorerAppWindowProperty(ExplorerArgs, ref awp);
                    awp.Splitter = 0;
                    awp.Caption = GetExplorerServiceFormCaption(Item.ExplorerLayout);
                    awp.CloseButton = false;
                    awp.SplitterButton = true;
                    awp.RegionBorder = OBDELIXInternalRegionBorderStyle.FixedSingle;
                    awp.AlwaysShowHeader = false;
                    awp.ReceiverHandle = this.ReceiverWindowHandle;

                    OBDELIXForm ServiceForm = ExplorerArgs.GetServiceForm(Item.ExplorerLayout);
                    if (ServiceForm != null)
                    {
                        ServiceForm.InitProperties(awp);
                        ServiceForm.ShowInternal();

                        if (ServiceForm.IsSupportAdjacentWindow())
                        {
                            ServiceForm.PostRefresh();
                        }
                    } else {
                        Log.AddWarning("ServiceForm == null");
                    }
                }
            
        }
        
        
        /// <summary>
        /// Hides the service form for this layout and explorer handle. When no form is found, it
        /// does nothing.
        /// </summary>
        internal void DoHideServiceForm(OBDELIXOlExplorerLayout layout, nint explorerHandle)
        {
            OBDELIXOlServiceForm frm = GetServiceForm(layout, explorerHandle);

            if (frm != null)
            {
                frm.Hide();
            }
        }
	}
}
