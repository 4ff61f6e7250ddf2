/*
 * Sets up and tears down the manager component that ties add-in forms to the host's window tree.
 * InitializeClass creates the forms collection and, outside design mode, the process-wide
 * exception manager, window-behaviour and window-finder services; VSTOInitialize binds the host
 * object by reflection. For each explorer or inspector window, the Add methods register message
 * types on the receiver window, each bound to a handler in this class, and then give watch objects
 * to either the hook or the watch engine. Each watch object gets handler-less copies of the same
 * message types, carrying the receiver handle. FinalizeClass undoes this setup in a fixed order
 * and clears the singleton last.
 */
namespace FenveRa
{
    using System;
    using System.IO;
    using System.ComponentModel;
    using System.ComponentModel.Design;
    using System.ComponentModel.Design.Serialization;
    using System.Security.Permissions;
    using System.Reflection;
    using System.Windows.Forms;
    using System.Runtime.InteropServices;
    using Microsoft.Win32;

    using FenveRa.Extensions;
    using OBDELIXMessage = FenveRa.CustomWindowMessage;

    using System.Diagnostics.CodeAnalysis;

    using System.Runtime.InteropServices.ComTypes;

	[OBDELIXToolBoxItem(typeof(FenveRaManager), 
        "Resources.OBDELIXOlFormsManager.ico",
        "Resources.OBDELIXOlFormsManager-11.ico"
        )]

    [Designer("FenveRa.Design.OBDELIXOlFormsManagerDesigner, FenveRa.VSTO.2005.Design")]
    [DesignerSerializer("FenveRa.Design.OBDELIXOlFormsManagerCodeDomSerializer, FenveRa.VSTO.2005.Design", "System.ComponentModel.Design.Serialization.CodeDomSerializer, System.Design")]

    [ComVisible(false)]
    [Guid("7CA64AEA-83D9-4E8E-9C17-10572B54827A")]
    [DefaultProperty("Items")]
    public sealed partial class FenveRaManager 
        : Component
    {
        /// <summary>
        /// Holds child components; Dispose disposes it only when disposing is true and it has been
        /// assigned.
        /// </summary>
        private System.ComponentModel.Container components = null;

        /// <summary>
        /// Created only outside design mode, by InitializeClass, and set to null by FinalizeClass.
        /// Every watch object built in this class receives it, so the Add methods rely on it being
        /// set.
        /// </summary>
        internal OutlookHandleFinder outlookHandleFinder = null;

        #region Theme indices

        /// <summary>
        /// Cached theme index. Unknown means it has not been computed yet, and OfficeThemeIndex
        /// fills it on first read.
        /// </summary>
        private ThemeColorIndex _officeThemeIndex = ThemeColorIndex.Unknown;

        #endregion Theme indices

        #region outlookHook

        /// <summary>
        /// Both handles start as IntPtr.Zero, meaning no window.
        /// </summary>
        internal IntPtr hookTransactionWindowHandle = IntPtr.Zero;
        internal IntPtr RefreshInspectorTabTransactionWindowHandle = IntPtr.Zero;

        internal Transaction hookTransaction;

        #endregion outlookHook



        #region ReadingPane

        /// <summary>
        /// The reading pane layout starts as Off.
        /// </summary>
        private OBDELIXOlReadingPaneLayout _readingPaneLayout = OBDELIXOlReadingPaneLayout.Off;

        #endregion ReadingPane


        #region RefreshFolders

        /// <summary>
        /// Entry IDs start as string.Empty rather than null.
        /// </summary>
        private string _outboxFolderEntryID = string.Empty;
        private string _publicFoldersEntryID = string.Empty;
        private string _publicFoldersAllPublicFoldersEntryID = string.Empty;
        private string _folderSyncIssuesEntryID = string.Empty;

        /// <summary>
        /// COM folder objects. FinalizeClass releases the two refresh folders with
        /// Marshal.ReleaseComObject and sets them to null; ReleaseDefaultFolders handles the
        /// others.
        /// </summary>
        private object _refreshCurrentFolderObj;
        private object _refreshSecondaryFolderObj;
        private object _outboxFolderObj;
        private bool wasGettingPublicFoldersObj;
        private object _publicFoldersObj;
        private bool wasGettingpublicFoldersAllPublicFoldersObj;
        private object _publicFoldersAllPublicFoldersObj;
        private bool wasGettingfolderSyncIssuesObj;
        private object _folderSyncIssuesObj;

        #endregion RefreshFolders

        #region LockUpdates

        private string _HTMLFullFileName = string.Empty;

        private bool isLockUpdates;

        #endregion LockUpdates

        #region OutlookVersion

        private string hostVersion = "";
        private string outlookVersionString = string.Empty;

        /// <summary>
        /// AddWindowForSearching compares this with &lt;, &gt;= and == against version values, so
        /// the enum's numeric order has to follow release order. For example, v2013 passes the
        /// &gt;= v2010 test and fails the &lt; v2010 test.
        /// </summary>
        private OBDELIXOutlookVersion outlookVersion;

        #endregion OutlookVersion

        #region Word

        private IntPtr wordThreadID = IntPtr.Zero;

        #endregion Word

        #region Singleton

        /// <summary>
        /// Exposes the protected Component.DesignMode to other types in the assembly.
        /// </summary>
        internal bool DesignModeInternal {
            get { return DesignMode; }
        }

        /// <summary>
        /// Returns the instance that InitializeClass assigned most recently. A later manager
        /// therefore replaces an earlier one. Outside design mode, FinalizeClass resets it to null,
        /// so it reads null after disposal.
        /// </summary>
        internal static FenveRaManager Singleton
        {
            get
            {
                return singleton;
            }
        }

        #endregion Singleton

        /// <summary>
        /// Both constructors call this. The singleton and the forms collection are assigned even in
        /// design mode; everything else runs only at runtime. Each global service is created only
        /// when it is unset. If one already exists, it is kept and a warning is logged, so a second
        /// manager reuses the first manager's services instead of replacing them.
        /// </summary>
        private void InitializeClass()
        {
            using (new LogIndent("InitializeClass"))
            {
                // Assigned first, so Singleton already returns this instance while the collection
                // and services below are constructed.
                singleton = this;

                items = new OBDELIXOlFormsCollection(this);

                if (!DesignMode)
                {
                    // The exception manager is created before the other services, so it is set by
                    // the time anything later can report an error.
                    if (ExceptionManager.Instance == null)
                    {
                        ExceptionManager.Instance = new ADXXOlExceptionManager(this);
                    }
                    else
                    {
                        Log.AddWarning("ExceptionManager.Instance != null");
                    }

                    if (ObdelixAppWindowBehaviour.Singleton == null)
                    {
                        ObdelixAppWindowBehaviour.Singleton = new ObdelixOutlookAppWindowBehaviour();
                    }
                    else
                    {
                        Log.AddWarning("ObdelixAppWindowBehaviour.Singleton != null");
                    }

                    if (FindWindowFactory.Singleton == null)
                    {
                        FindWindowFactory.Singleton = new FindOutlookWindowFactory();
                    }
                    else
                    {
                        Log.AddWarning("FindWindowFactory.Singleton != null");
                    }

                    // Created after the global services. FinalizeClass disposes it near the end of
                    // teardown.
                    addinModuleEvents = new AddinEvents(this);

                    outlookHandleFinder = new OutlookHandleFinder();
                }
            }
		}


		/// <summary>
		/// Leaves the host binding empty; VSTOInitialize can supply the host object later.
		/// </summary>
		public FenveRaManager()
		{
			this.InitializeClass();
		}


        /// <summary>
        /// Initializes the class and binds the host object in one step. With a null argument, this
        /// ends in the same state as the parameterless constructor.
        /// </summary>
        public FenveRaManager(object application)
        {
			this.InitializeClass();

			this.VSTOInitialize(application);
		}

		/// <summary>
		/// Takes effect only on the first call with a non-null argument; later calls and null
		/// arguments do nothing. The binding flags accept a field or a property, static or
		/// instance, public or non-public, so an Application member is found in any of these forms.
		/// If no such member exists, InvokeMember throws. vstoAddin is already stored at that
		/// point, but VSTOInitialized stays false, so a later call can try again.
		/// </summary>
		internal void VSTOInitialize(object application)
		{
			if (!this.VSTOInitialized && application != null)
			{
				vstoAddin = application;
				vstoOutlookApplicationObject = application.GetType().InvokeMember("Application", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.GetField | System.Reflection.BindingFlags.GetProperty | System.Reflection.BindingFlags.NonPublic, null, application, null);

				this.VSTOInitialized = true;
			}
		}

		/// <summary>
		/// Guards VSTOInitialize so that it binds only once.
		/// </summary>
		private bool VSTOInitialized = false;


        /// <summary>
        /// Set at the start of the first Dispose, so later Dispose calls skip all teardown.
        /// </summary>
        internal bool disposed;

		/// <summary>
		/// FinalizeClass and the optional log save run only at runtime, and they run for both
		/// disposing values. The components container is disposed only when disposing is true. The
		/// base class always receives true.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
            using(new LogIndent( "Dispose("+disposing.ToString()+")" ))
            {
		    	if (!disposed)
                {
		    		// Set before any teardown step, so a Dispose call reached from inside
		    		// FinalizeClass returns without repeating the work.
		    		disposed = true;
                    if (!DesignMode)
                    {
					    FinalizeClass();
                        // The log is saved only when the log class's flag requests it, and only
                        // after FinalizeClass has written its own entries.
                        if (Log.SaveLogToFilebyDefaultWhenManagerIsDisposed)
                            Log.Save(Log.LogFileByDefault); 
                    }
						
					if(disposing && components != null)
					    components.Dispose();
					base.Dispose(true);
			    }
            }
		}

        /// <summary>
        /// Null until assigned. The two option properties below read it directly, so it must be set
        /// before either of them is used.
        /// </summary>
        private OutlookMailOptions mailOptions = null;
       

        internal bool UseWordToReadRichTextEmailMessagesOption
        {
            get { return mailOptions.UseWordToReadRichTextEmailMessages; }
        }

        internal bool UseWordToEditEmailMessagesOption
        {
            get { return mailOptions.UseWordToEditEmailMessages; }
        }

        internal int CurrentViewID
        {
            get { return currentViewID; }
        }

        /// <summary>
        /// Starts at 0.
        /// </summary>
        private int currentViewID = 0;

        // ----------------------------------- Outlook Hook ---------------------------------

        private ADXOLHook _outlookHook;

        // ReceiverWindow
        private ADXXReceiverWindow _receiverWindow;

        // ActiveInspectorChange
        private int _latestKnownActualInspectorsCount;

        // WatchEngine
        private WatchEngine _watchEngine;

        internal ADXOLHook OutlookHook
        {
            get
            {
                return _outlookHook;
            }
        }

		/// <summary>
		/// Computed lazily. The first read passes OutlookVersion as an int to GetThemeIndex and
		/// caches the result. Because Unknown is the "not computed" marker, a GetThemeIndex call
		/// that returns Unknown is repeated on every read.
		/// </summary>
		internal ThemeColorIndex OfficeThemeIndex
		{
			get
			{
                if (_officeThemeIndex == ThemeColorIndex.Unknown)
				    _officeThemeIndex = ObdelixTheme.GetThemeIndex((int)OutlookVersion);
				return _officeThemeIndex;
			}
		}

        /// <summary>
        /// Returns IntPtr.Zero when no receiver window exists. All message registrations and posts
        /// in this class take their target handle from here.
        /// </summary>
        internal IntPtr ReceiverWindowHandle
        {
            get 
            { 
                if ( _receiverWindow == null )
                    return IntPtr.Zero;
                return _receiverWindow.Handle; 
               
            }
        }

        /// <summary>
        /// Live count read from the inspectors COM collection. It returns -1, not 0, when either
        /// the inspectors sink or its collection is missing, so callers can tell "unavailable" from
        /// "no inspectors open".
        /// </summary>
        internal int ActualInspectorsCount 
        {
            get 
            {
                if (inspectorsEvents == null)
                    return -1;
                if (inspectorsEvents.inspectorsObj == null)
                    return -1;

                return OutlookUtils.GetInspectorsCount(inspectorsEvents.inspectorsObj);
            }
        }

        /// <summary>
        /// Counts the inspectors tracked in the sink's own list, with the same -1 marker for a
        /// missing sink or list. Comparing it with ActualInspectorsCount shows whether the tracked
        /// list and the live collection disagree.
        /// </summary>
        internal int RegisterInspectorsCount
        {
            get 
            {
                if (inspectorsEvents == null)
                    return -1;

                if (inspectorsEvents.InspectorList == null)
                    return -1;

                return inspectorsEvents.InspectorList.Count;
            }
        }

        /// <summary>
        /// Takes a snapshot of the live count for later comparison. Unlike ActualInspectorsCount,
        /// it dereferences inspectorsEvents without checking it, so inspectorsEvents must already
        /// be set.
        /// </summary>
        internal void SetLatestKnownActualInspectorsCount()
        {
            _latestKnownActualInspectorsCount = OutlookUtils.GetInspectorsCount(inspectorsEvents.inspectorsObj);
        }

        internal int LatestKnownActualInspectorsCount 
        {
            get 
            {
                return _latestKnownActualInspectorsCount;
            }
        }

        // -------------------------------- SBarForms CTP -----------------------------------
        private object _ctpFactory;

        private AddinEvents addinModuleEvents;
        private AddinConnectedState socialConnectorAddinState;
        /// <summary>
        /// Event sinks for the application, the explorers and the inspectors. The inspector-count
        /// properties above read inspectorsEvents.
        /// </summary>
        internal OlApplicationEvents_BaseLogic applicationEvents;
        internal OlExplorersEvents_SinkHelper explorersEvents;
        internal OlInspectorsEvents_SinkHelper inspectorsEvents;
        /// <summary>
        /// m_Cookie holds the value returned by IConnectionPoint.Advise on m_oConnectionPoint; the
        /// same cookie is needed to call Unadvise.
        /// </summary>
        private int m_Cookie;
        private IConnectionPoint m_oConnectionPoint;
        private FindOutsideInspectorWatchObject _findOutsideInspectorWatchObject;
        private bool _isExplorerForm;
        private bool _isInspectorForm;
        private Assembly callingAssembly;
        private object owner;
        /// <summary>
        /// VSTOInitialize sets these two together: the add-in object, and the Application member
        /// read from it.
        /// </summary>
        private object vstoAddin;
        private object vstoOutlookApplicationObject;
        /// <summary>
        /// Created in InitializeClass in every mode; disposed and set to null in FinalizeClass.
        /// </summary>
        private OBDELIXOlFormsCollection items;
        private OBDELIXOlVisualStyle visualStyle;

        
        internal object ctpFactory
        {
            get { return _ctpFactory; }
            set { _ctpFactory = value; }
        }

        /// <summary>
        /// Runtime-only teardown in this order: watch engine, receiver window, hook, COM folder
        /// references, owner, event sinks, add-in module events, forms collection, calling
        /// assembly, handle finder, exception manager, the two window services, and finally the
        /// singleton. The steps share one try block, so the first exception skips all remaining
        /// steps. That exception goes to ExceptionManager.ProcessError, and the finally block still
        /// closes the log scope.
        /// </summary>
        private void FinalizeClass()
        {

            LogIndent aLogIndent = new LogIndent("FinalizeClass");
            try
            {
                if (!this.DesignMode)
                {
                    // Stopped before the receiver window and hook are disposed, because its watch
                    // objects were given the receiver handle.
                    StopWatchEngine();

                    if (_receiverWindow != null)
                    {
                        _receiverWindow.Dispose();
                        _receiverWindow = null;
                    }

                    if (_outlookHook != null)
                    {
                        _outlookHook.Dispose();
                        _outlookHook = null;
                    }

                    if (_refreshCurrentFolderObj != null)
                    {
                        // Marshal.ReleaseComObject decrements the runtime callable wrapper's
                        // reference count. Setting the field to null afterwards means a second
                        // pass skips this release.
                        Marshal.ReleaseComObject(_refreshCurrentFolderObj);
                        _refreshCurrentFolderObj = null;
                    }
                    if (_refreshSecondaryFolderObj != null)
                    {
                        Marshal.ReleaseComObject(_refreshSecondaryFolderObj);
                        _refreshSecondaryFolderObj = null;
                    }

                    ReleaseDefaultFolders();

                    ReleaseOwner();

                    // Outlook events

                    DisconnectOutlookEvents();

                    // AddinModuleEvents.

                    DisconnectAddinModuleEvents();

                    if (items != null)
                    {
                        items.Dispose();
                        items = null;
                    }

                    ReleaseCallingAssembly();

                    this.outlookHandleFinder = null;


                    if (addinModuleEvents != null)
                    {
                        addinModuleEvents.Dispose();
                        addinModuleEvents = null;
                    }

                    // Disposed after the other teardown steps, so the exception manager is still
                    // set while those steps run.
                    if (ExceptionManager.Instance != null)
                    {
                        ExceptionManager.Instance.Dispose();
                        ExceptionManager.Instance = null;
                    }

                    // Unlike InitializeClass, which keeps an existing instance, teardown disposes
                    // these services unconditionally, whether or not this manager created them.
                    ObdelixAppWindowBehaviour.DisposeSingleton();

                    FindWindowFactory.DisposeSingleton();

                    // Cleared last, so Singleton still returns this instance while teardown runs.
                    singleton = null;
                }
            }
            catch (Exception ex)
            {
                // The location string combines the class and method names, e.g.
                // "FenveRaManager.FinalizeClass".
                ExceptionManager.ProcessError(ex, this, this.GetType().Name + "." + MethodInfo.GetCurrentMethod().Name);
            }
            finally
            {
                if (aLogIndent != null)
                    aLogIndent.Dispose();
            }
        }

        /// <summary>
        /// Gives the Error event subscriber the first chance to handle the error. If the subscriber
        /// sets Handled, the default DoError path is skipped. With no subscriber, or with Handled
        /// left false, DoError runs. The arguments object is disposed after both steps.
        /// </summary>
        internal void ProcessError(Exception e, object sender, string whereHappened)
        {
            Log.AddWarning(string.Format("ProcessError {0}", whereHappened));

            using (ErrorEventArgs ea = new ErrorEventArgs(e))
            {
                if (errorHandler != null)
                {
                    // The subscriber runs inside an event-raising scope named OnError with the
                    // LockRegionState option.
                    using (new OBDELIXEventRaising("OnError", EventOptions.LockRegionState))
                    {
                        errorHandler(this, ea);
                    }
                }
                if (!ea.Handled)
                {
                    OBDELIXExceptionManager.DoError(e, this, whereHappened);
                }
            }
        }

        /// <summary>
        /// Each Add...ToReceiver method registers its message type only when Exists reports it
        /// absent, so calling it for many windows leaves one registration per type. These methods
        /// dereference _receiverWindow, so the receiver window must already exist.
        /// </summary>
        private void AddInformToShowDockLayoutMessageToReceiver()
        {
            if (!_receiverWindow.Exists(typeof(InformToShowDockLayoutMessage)))
            {
                OBDELIXMessage theReceivedMessage = new InformToShowDockLayoutMessage(ReceiverWindowHandle, this);
                _receiverWindow.AddReceiverCustomMessage(theReceivedMessage);
            }
        }

        /// <summary>
        /// The hide-reading-pane message is bound to the shared OnCommonReceiverWindowHide handler,
        /// the same handler the pane hide messages use.
        /// </summary>
        private void ReceiverAddHideReadingPaneWindowMessage()
        {
            if (!_receiverWindow.Exists(typeof(HideReadingPaneWindowFromSBCLSMessage)))
            {
                HideReadingPaneWindow_EventHandler HideReadingPaneWindowHandler = new HideReadingPaneWindow_EventHandler(OnCommonReceiverWindowHide);
                OBDELIXMessage theReceivedMessage = new HideReadingPaneWindowFromSBCLSMessage(ReceiverWindowHandle, HideReadingPaneWindowHandler);

                _receiverWindow.AddReceiverCustomMessage(theReceivedMessage);
            }
        }

        /// <summary>
        /// Three close messages, each registered separately and each given this manager instead of
        /// a delegate.
        /// </summary>
        private void AddCloseServiceFormsMessagesToReceiver()
        {
            if (!_receiverWindow.Exists(typeof(CloseServiceFormForNotWordInspectorMessage)))
            {
                OBDELIXMessage theReceivedMessage = new CloseServiceFormForNotWordInspectorMessage(ReceiverWindowHandle, this);
                _receiverWindow.AddReceiverCustomMessage(theReceivedMessage);
            }

            if (!_receiverWindow.Exists(typeof(CloseReadingPaneServiceFormMessage)))
            {
                OBDELIXMessage theReceivedMessage = new CloseReadingPaneServiceFormMessage(ReceiverWindowHandle, this);
                _receiverWindow.AddReceiverCustomMessage(theReceivedMessage);
            }

            if (!_receiverWindow.Exists(typeof(CloseFolderViewServiceFormMessage)))
            {
                OBDELIXMessage theReceivedMessage = new CloseFolderViewServiceFormMessage(ReceiverWindowHandle, this);
                _receiverWindow.AddReceiverCustomMessage(theReceivedMessage);
            }
        }

        private void AddGetActualInspectorsCountMessageToReceiver()
        {
            if (!_receiverWindow.Exists(typeof(GetActualInspectorsCountMessage)))
            {
                OBDELIXMessage theReceivedMessage = new GetActualInspectorsCountMessage(ReceiverWindowHandle, this);
                _receiverWindow.AddReceiverCustomMessage(theReceivedMessage);
            }
        }

        private void AddUpdateLatestKnownActualInspectorsCountMessageToReceiver()
        {
            if (!_receiverWindow.Exists(typeof(UpdateLatestKnownActualInspectorsCountMessage)))
            {
                OBDELIXMessage theReceivedMessage = new UpdateLatestKnownActualInspectorsCountMessage(ReceiverWindowHandle, this);
                _receiverWindow.AddReceiverCustomMessage(theReceivedMessage);
            }
        }

        private void AddFindOutsideInspectorMessageToReceiver()
        {
            if (!_receiverWindow.Exists(typeof(FindOutsideInspectorMessage)))
            {
                OBDELIXMessage theReceivedMessage = new FindOutsideInspectorMessage(ReceiverWindowHandle, this);
                _receiverWindow.AddReceiverCustomMessage(theReceivedMessage);
            }
        }

        private void AddDestroyEmbededWindowMessageToReceiver()
        {
            if (!_receiverWindow.Exists(typeof(DestroyEmbededWindowMessage)))
            {
                OBDELIXMessage theReceivedMessage = new DestroyEmbededWindowMessage(ReceiverWindowHandle, this);
                _receiverWindow.AddReceiverCustomMessage(theReceivedMessage);
            }
        }

        private void AddRemoveControlledResizeWindowMessageToReceiver()
        {
            if (!_receiverWindow.Exists(typeof(RemoveControlledResizeWindowMessage)))
            {
                RemoveControlledResizeWindow_EventHandler RemoveControlledResizeWindowHandler = new RemoveControlledResizeWindow_EventHandler(OnRemoveControlledResizeWindow);
                OBDELIXMessage theReceivedMessage = new RemoveControlledResizeWindowMessage(ReceiverWindowHandle, RemoveControlledResizeWindowHandler);
                _receiverWindow.AddReceiverCustomMessage(theReceivedMessage);
            }
        }

        /// <summary>
        /// Chooses which panes to watch for each version. v2000 and v2002 watch the outlook bar,
        /// folder list and reading pane. v2003 watches the navigation pane and reading pane. v2007
        /// and v2010 also watch the to-do bar and the backstage. v2013 watches the navigation pane,
        /// reading pane and backstage. Any other version gets only the hide-reading-pane message.
        /// </summary>
        internal void AddExplorerWindowsForSearching(IntPtr ExplorerWindowHandle, int param)
        {
            // Registered before the switch, so every version gets it.
            ReceiverAddHideReadingPaneWindowMessage();

            switch (OutlookVersion)
            {
                case OBDELIXOutlookVersion.v2000:
                    AddExplorerWindowForSearching(ExplorerWindowHandle, ObdelixItemType.OlOutlookBar);
                    AddExplorerWindowForSearching(ExplorerWindowHandle, ObdelixItemType.OlFolderList);
                    AddExplorerWindowForSearching(ExplorerWindowHandle, ObdelixItemType.OlReadingPane);
                    break;
                case OBDELIXOutlookVersion.v2002:
                    AddExplorerWindowForSearching(ExplorerWindowHandle, ObdelixItemType.OlOutlookBar);
                    AddExplorerWindowForSearching(ExplorerWindowHandle, ObdelixItemType.OlFolderList);
                    AddExplorerWindowForSearching(ExplorerWindowHandle, ObdelixItemType.OlReadingPane);
                    break;
                case OBDELIXOutlookVersion.v2003:
                    AddExplorerWindowForSearching(ExplorerWindowHandle, ObdelixItemType.OlNavigationPane);
                    AddExplorerWindowForSearching(ExplorerWindowHandle, ObdelixItemType.OlReadingPane);
                    break;
                case OBDELIXOutlookVersion.v2007:
                case OBDELIXOutlookVersion.v2010:
                {
                    AddExplorerWindowForSearching(ExplorerWindowHandle, ObdelixItemType.OlNavigationPane);
					AddExplorerWindowForSearching(ExplorerWindowHandle, ObdelixItemType.OlTodoBar);
					AddExplorerWindowForSearching(ExplorerWindowHandle, ObdelixItemType.OlReadingPane);
                    AddBackStageWatchObject(ExplorerWindowHandle);
                    break;
                }
                case OBDELIXOutlookVersion.v2013:
                {
                    AddExplorerWindowForSearching(ExplorerWindowHandle, ObdelixItemType.OlNavigationPane);
                    AddExplorerWindowForSearching(ExplorerWindowHandle, ObdelixItemType.OlReadingPane);
                    AddBackStageWatchObject(ExplorerWindowHandle);
                    break;
                }
            }
        }

        /// <summary>
        /// Registers nothing itself. It posts msgAddSearchEngine to the receiver window, with the
        /// explorer handle as wParam. PostMessage returns without waiting, so whatever the receiver
        /// does with the message happens later, on the thread that owns that window.
        /// </summary>
        internal void AddExplorerWindowsForSearching(OBDELIXOlExplorerArguments ExplorerArgs)
        {
           WindowsAPI.PostMessage(ReceiverWindowHandle, (int)WatchEngineMessages.msgAddSearchEngine, ExplorerArgs.ExplorerWindowHandle, IntPtr.Zero);
        }

        /// <summary>
        /// Asks the watch engine to drop the watch objects keyed to this explorer's window handle.
        /// Nothing happens when no engine exists.
        /// </summary>
        internal void DeleteExplorerWindowsForSearching(OBDELIXOlExplorerArguments ExplorerArgs)
        {
            if (_watchEngine != null)
                _watchEngine.DeleteByHostHandle(ExplorerArgs.ExplorerWindowHandle);
        }

        /// <summary>
        /// Same as the explorer case, keyed to the inspector's window handle.
        /// </summary>
        internal void DeleteInspectorWindowsForSearching(OBDELIXOlInspectorArguments InspectorArgs)
        {
            if (_watchEngine != null)
                _watchEngine.DeleteByHostHandle(InspectorArgs.InspectorWindowHandle);
        }

        /// <summary>
        /// Returns null, with a warning logged, when the watch engine or the receiver window is
        /// missing. Otherwise it registers the preview on and off messages once, then adds a new
        /// watch object on every call. The watch object gets handler-less copies of both message
        /// types, which carry only the receiver handle; the handlers exist only on the registered
        /// instances.
        /// </summary>
        internal WordInspectorPreviewWatchObject AddWindowForWordInspectorPreviewSearching(IntPtr HostHandle)
        {
            Log.AddMessage("AddWindowForWordInspectorPreviewSearching");
            if (_watchEngine == null)
            {
                Log.AddWarning("_watchEngine = null");
                return null;
            }

            if (_receiverWindow == null)
            {
                Log.AddWarning("_receiverWindow = null");
                return null;
            }

            if (!_receiverWindow.Exists(typeof(WordInspectorPreviewOnMessage)))
            {
                VisibleChangeWindow_EventHandler WordInspectorPreviewOnHandler = new VisibleChangeWindow_EventHandler(OnWordInspectorPreviewOn);
                OBDELIXMessage theReceivedMessage = new WordInspectorPreviewOnMessage(ReceiverWindowHandle, WordInspectorPreviewOnHandler);
                _receiverWindow.AddReceiverCustomMessage(theReceivedMessage);
            }

            if (!_receiverWindow.Exists(typeof(WordInspectorPreviewOffMessage)))
            {
                VisibleChangeWindow_EventHandler WordInspectorPreviewOffHandler = new VisibleChangeWindow_EventHandler(OnWordInspectorPreviewOff);
                OBDELIXMessage theReceivedMessage = new WordInspectorPreviewOffMessage(ReceiverWindowHandle, WordInspectorPreviewOffHandler);
                _receiverWindow.AddReceiverCustomMessage(theReceivedMessage);
            }

            WatchObject theWatchObject = new WordInspectorPreviewWatchObject(this.outlookHandleFinder, new WordInspectorPreviewOnMessage(ReceiverWindowHandle, null), new WordInspectorPreviewOffMessage(ReceiverWindowHandle, null), HostHandle, (int)OutlookVersion);
            _watchEngine.Add(theWatchObject);

            // The as-cast cannot give null here, because the object was constructed as this exact
            // type.
            return theWatchObject as WordInspectorPreviewWatchObject;
        }


        /// <summary>
        /// Registers show and hide messages, plus minimize for the to-do bar and navigation pane,
        /// once per type, then attaches a watch object for the host window to _outlookHook rather
        /// than to the watch engine. Because each ItemType branch is independent, one call handles
        /// exactly one type. The method returns without doing anything when the engine or receiver
        /// window is missing, but it does not check _outlookHook.
        /// </summary>
        private void AddWindowForSearching(IntPtr HostHandle, ObdelixItemType ItemType)
        {
            Log.AddMessage("AddWindowForSearching");
            if (_watchEngine == null)
                return;

            if (_receiverWindow == null)
                return;

            if (ItemType == ObdelixItemType.OlTodoBar)
            {
                if (!_receiverWindow.Exists(typeof(ShowTodoBarMessage)))
                {
                    VisibleChangeWindow_EventHandler ShowTodoBarHandler = new VisibleChangeWindow_EventHandler(OnCommonReceiverWindowShow);
                    OBDELIXMessage theReceivedMessage = new ShowTodoBarMessage(ReceiverWindowHandle, ShowTodoBarHandler);
                    _receiverWindow.AddReceiverCustomMessage(theReceivedMessage);
                }

                if (!_receiverWindow.Exists(typeof(HideTodoBarMessage)))
                {
                    VisibleChangeWindow_EventHandler HideTodoBarHandler = new VisibleChangeWindow_EventHandler(OnCommonReceiverWindowHide);
                    OBDELIXMessage theReceivedMessage = new HideTodoBarMessage(ReceiverWindowHandle, HideTodoBarHandler);
                    _receiverWindow.AddReceiverCustomMessage(theReceivedMessage);
                }

                if (!_receiverWindow.Exists(typeof(MinimizeTodoBarMessage)))
                {
                    VisibleChangeWindow_EventHandler MinimizeTodoBarHandler = new VisibleChangeWindow_EventHandler(OnCommonReceiverWindowMinimize);
                    OBDELIXMessage theReceivedMessage = new MinimizeTodoBarMessage(ReceiverWindowHandle, MinimizeTodoBarHandler);
                    _receiverWindow.AddReceiverCustomMessage(theReceivedMessage);
                }

                if (OutlookVersion == OBDELIXOutlookVersion.v2007)
                {
                    WatchObject theWatchObject = new TodoBarVisibleMinimizeUnvisibleChangeWatchObjectV2010(outlookHandleFinder, new ShowTodoBarMessage(ReceiverWindowHandle, null), new HideTodoBarMessage(ReceiverWindowHandle, null), new MinimizeTodoBarMessage(ReceiverWindowHandle, null), HostHandle, (int)ItemType, (int)OutlookVersion);
                    _outlookHook.AddHandleHookWatchObject(theWatchObject as IProcessHookEvent);
                }

                if (OutlookVersion >= OBDELIXOutlookVersion.v2010)
                {
                    WatchObject theWatchObject = new TodoBarOutlook2010WatchObject(HostHandle);

                    _outlookHook.AddHandleHookWatchObject(theWatchObject as IProcessHookEvent);
                }
            }

            if (ItemType == ObdelixItemType.OlNavigationPane)
            {
                if (!_receiverWindow.Exists(typeof(ShowNavigationPaneMessage)))
                {
                    VisibleChangeWindow_EventHandler ShowNavigationPaneHandler = new VisibleChangeWindow_EventHandler(OnCommonReceiverWindowShow);
                    OBDELIXMessage theReceivedMessage = new ShowNavigationPaneMessage(ReceiverWindowHandle, ShowNavigationPaneHandler);
                    _receiverWindow.AddReceiverCustomMessage(theReceivedMessage);
                }

                if (!_receiverWindow.Exists(typeof(HideNavigationPaneMessage)))
                {
                    VisibleChangeWindow_EventHandler HideNavigationPaneHandler = new VisibleChangeWindow_EventHandler(OnCommonReceiverWindowHide);
                    OBDELIXMessage theReceivedMessage = new HideNavigationPaneMessage(ReceiverWindowHandle, HideNavigationPaneHandler);
                    _receiverWindow.AddReceiverCustomMessage(theReceivedMessage);
                }

                if (!_receiverWindow.Exists(typeof(MinimizeNavigationPaneMessage)))
                {
                    VisibleChangeWindow_EventHandler MinimizeNavigationPaneHandler = new VisibleChangeWindow_EventHandler(OnCommonReceiverWindowMinimize);
                    OBDELIXMessage theReceivedMessage = new MinimizeNavigationPaneMessage(ReceiverWindowHandle, MinimizeNavigationPaneHandler);
                    _receiverWindow.AddReceiverCustomMessage(theReceivedMessage);
                }

                // Navigation pane: from v2007 on, the watcher also receives the minimize message.
                // Earlier versions, e.g. v2003, get a watcher built with only the show and hide
                // messages, even though the minimize message is registered.
                if (OutlookVersion >= OBDELIXOutlookVersion.v2007)
                {
                    WatchObject theWatchObject = new NavigationPaneVisibleMinimizeUnvisibleChangeWatchObjectV2010(outlookHandleFinder, new ShowNavigationPaneMessage(ReceiverWindowHandle, null), new HideNavigationPaneMessage(ReceiverWindowHandle, null), new MinimizeNavigationPaneMessage(ReceiverWindowHandle, null), HostHandle, (int)ItemType, (int)OutlookVersion);
                    _outlookHook.AddHandleHookWatchObject(theWatchObject as IProcessHookEvent);
                }
                else
                {
                    WatchObject theWatchObject = new NavigationPaneVisibleChangeWindowWatchObjectV2010(outlookHandleFinder, new ShowNavigationPaneMessage(ReceiverWindowHandle, null), new HideNavigationPaneMessage(ReceiverWindowHandle, null), HostHandle, (int)ItemType, (int)OutlookVersion);
                    _outlookHook.AddHandleHookWatchObject(theWatchObject as IProcessHookEvent);
                }
            }

            if (ItemType == ObdelixItemType.OlReadingPane)
            {
                if (!_receiverWindow.Exists(typeof(ShowReadingPaneMessage)))
                {
                    VisibleChangeWindow_EventHandler ShowReadingPaneHandler = new VisibleChangeWindow_EventHandler(OnCommonReceiverWindowShow);
                    OBDELIXMessage theReceivedMessage = new ShowReadingPaneMessage(ReceiverWindowHandle, ShowReadingPaneHandler);
                    _receiverWindow.AddReceiverCustomMessage(theReceivedMessage);
                }

                if (!_receiverWindow.Exists(typeof(HideReadingPaneMessage)))
                {
                    VisibleChangeWindow_EventHandler HideReadingPaneHandler = new VisibleChangeWindow_EventHandler(OnCommonReceiverWindowHide);
                    OBDELIXMessage theReceivedMessage = new HideReadingPaneMessage(ReceiverWindowHandle, HideReadingPaneHandler);
                    _receiverWindow.AddReceiverCustomMessage(theReceivedMessage);
                }  

                // Reading pane: a watch object is added only for versions before v2010. For v2010
                // and v2013, only the two messages are registered.
                if (OutlookVersion < OBDELIXOutlookVersion.v2010)
                {
                    WatchObject theWatchObject = new ReadingPaneVisibleChangeWindowWatchObjectV2010(outlookHandleFinder, new ShowReadingPaneMessage(ReceiverWindowHandle, null), new HideReadingPaneMessage(ReceiverWindowHandle, null), HostHandle, (int)ItemType, (int)OutlookVersion);
                    _outlookHook.AddHandleHookWatchObject(theWatchObject as IProcessHookEvent);
                }
            }

            if (ItemType == ObdelixItemType.OlFolderList)
            {
                if (!_receiverWindow.Exists(typeof(ShowFolderListMessage)))
                {
                    VisibleChangeWindow_EventHandler ShowFolderListHandler = new VisibleChangeWindow_EventHandler(OnCommonReceiverWindowShow);
                    OBDELIXMessage theReceivedMessage = new ShowFolderListMessage(ReceiverWindowHandle, ShowFolderListHandler);
                    _receiverWindow.AddReceiverCustomMessage(theReceivedMessage);
                }

                if (!_receiverWindow.Exists(typeof(HideFolderListMessage)))
                {
                    VisibleChangeWindow_EventHandler HideFolderListHandler = new VisibleChangeWindow_EventHandler(OnCommonReceiverWindowHide);
                    OBDELIXMessage theReceivedMessage = new HideFolderListMessage(ReceiverWindowHandle, HideFolderListHandler);
                    _receiverWindow.AddReceiverCustomMessage(theReceivedMessage);
                }

                // For the folder list, a watch object is added on every call, whatever the
                // version.
                WatchObject theWatchObject = new FolderListVisibleChangeWindowWatchObjectV2010(outlookHandleFinder, new ShowFolderListMessage(ReceiverWindowHandle, null), new HideFolderListMessage(ReceiverWindowHandle, null), HostHandle, (int)ItemType, (int)OutlookVersion);
                _outlookHook.AddHandleHookWatchObject(theWatchObject as IProcessHookEvent);
            }

            if (ItemType == ObdelixItemType.OlOutlookBar)
            {
                if (!_receiverWindow.Exists(typeof(ShowOutlookBarMessage)))
                {
                    VisibleChangeWindow_EventHandler ShowOutlookBarHandler = new VisibleChangeWindow_EventHandler(OnCommonReceiverWindowShow);
                    OBDELIXMessage theReceivedMessage = new ShowOutlookBarMessage(ReceiverWindowHandle, ShowOutlookBarHandler);
                    _receiverWindow.AddReceiverCustomMessage(theReceivedMessage);
                }

                if (!_receiverWindow.Exists(typeof(HideOutlookBarMessage)))
                {
                    VisibleChangeWindow_EventHandler HideOutlookBarHandler = new VisibleChangeWindow_EventHandler(OnCommonReceiverWindowHide);
                    OBDELIXMessage theReceivedMessage = new HideOutlookBarMessage(ReceiverWindowHandle, HideOutlookBarHandler);
                    _receiverWindow.AddReceiverCustomMessage(theReceivedMessage);
                }

                // For the outlook bar, as with the folder list, a watch object is added on every
                // call, whatever the version.
                WatchObject theWatchObject = new OutlookBarVisibleChangeWindowWatchObjectV2010(outlookHandleFinder, new ShowOutlookBarMessage(ReceiverWindowHandle, null), new HideOutlookBarMessage(ReceiverWindowHandle, null), HostHandle, (int)ItemType, (int)OutlookVersion);
                _outlookHook.AddHandleHookWatchObject(theWatchObject as IProcessHookEvent);
            }
        }

        /// <summary>
        /// The backstage watcher gets only the host handle and the version; it receives no receiver
        /// handle and no message instances.
        /// </summary>
        private void AddBackStageWatchObject(IntPtr HostHandle)
        {
            WatchObject theWatchObject = new BackStageVisibleChangeWindowWatchObjectV2010(HostHandle, (int)OutlookVersion);
            _outlookHook.AddHandleHookWatchObject(theWatchObject as IProcessHookEvent);
        }


        private void AddExplorerWindowForSearching(IntPtr HostHandle, ObdelixItemType ItemType)
        {
            AddWindowForSearching(HostHandle, ItemType);
        }

        /// <summary>
        /// Does nothing when the watch engine is missing. Mail and post inspectors get
        /// ShowChildWindowWatchObjectInAnyMailInspector and return early. Other inspectors get a
        /// ShowChildWindowWatchObject, configured with the item type from
        /// GetInspectorObdelixItemType and with the Word-mail flag. In both paths, the
        /// ShowChildWindowMessage is added on every call without an Exists check, and it carries
        /// the inspector's handle.
        /// </summary>
        private void AddInspectorWindowForSearching(OBDELIXOlInspectorArguments InspectorArgs)
        {
            if (_watchEngine != null)
            {
                if (InspectorArgs.IsMailPost)
                {
                    ShowChildWindow_EventHandler MailPostShowChildWindowHandler = new ShowChildWindow_EventHandler(OnCommonReceiverWindowShow);
                    OBDELIXMessage theMailPostMessage = new ShowChildWindowMessage(ReceiverWindowHandle, InspectorArgs.InspectorWindowHandle, MailPostShowChildWindowHandler);
                    _receiverWindow.AddReceiverCustomMessage(theMailPostMessage);

                    WatchObject theWatchObjectIMP = new ShowChildWindowWatchObjectInAnyMailInspector(
                                                                    outlookHandleFinder,
                                                                    ReceiverWindowHandle,
                                                                    InspectorArgs.InspectorWindowHandle,
                                                                    (int)OutlookVersion);
                    _watchEngine.Add(theWatchObjectIMP);
                    return;
                }

                ShowChildWindow_EventHandler ShowChildWindowHandler = new ShowChildWindow_EventHandler(OnCommonReceiverWindowShow);
                OBDELIXMessage theReceivedMessage = new ShowChildWindowMessage(ReceiverWindowHandle, InspectorArgs.InspectorWindowHandle, ShowChildWindowHandler);
                _receiverWindow.AddReceiverCustomMessage(theReceivedMessage);

                WatchObject theWatchObject = new ShowChildWindowWatchObject(outlookHandleFinder, ReceiverWindowHandle, InspectorArgs.InspectorWindowHandle, (int)OutlookVersion, (int)GetInspectorObdelixItemType(InspectorArgs.InspectorItemTypes, InspectorArgs.MailPostInspectorType), InspectorArgs.IsWordMailInspector);
                _watchEngine.Add(theWatchObject);
            }
        }

        /// <summary>
        /// Adds a refresh message tied to one explorer handle. It is added on each call, without an
        /// Exists check.
        /// </summary>
        private void AddNeedRefreshFoldersMessageToReceiver(OBDELIXOlExplorerArguments ExplorerArgs)
        {
            NeedRefreshFolders_EventHandler NeedRefreshFoldersHandler = new NeedRefreshFolders_EventHandler(OnCommonNeedRefreshFolders);
            OBDELIXMessage theReceivedMessage = new NeedRefreshFoldersMessage(ReceiverWindowHandle, ExplorerArgs.ExplorerWindowHandle, NeedRefreshFoldersHandler);
            _receiverWindow.AddReceiverCustomMessage(theReceivedMessage);
        }

        /// <summary>
        /// Does nothing while an explorer close is in progress. Otherwise it looks up the explorer
        /// registered for HostHandle. When one is found, it wraps that explorer in arguments
        /// carrying the new layout, runs DoReadingPaneMove, and disposes the arguments. When no
        /// explorer is registered for the handle, the method does nothing.
        /// </summary>
        private void OnMoveReadingPaneWindow(IntPtr HostHandle, int ItemType, OBDELIXOlReadingPaneLayout ReadingPaneLayout)
        {
            using (LogEvent aLogEvent = new LogEvent("OnMoveReadingPaneWindow" + ReadingPaneLayout.ToString()))
            {
                if (FenveRaManager.State.isExplorerCloseRunning)
                {
                    Log.AddMessage("State.isExplorerCloseRunning");
                    return;
                }

                object theExplorerObj = null;

                GetRegisterExplorer(HostHandle, ref theExplorerObj);
  
                if (theExplorerObj != null)
                {
                    OBDELIXOlExplorerArguments aExplorerArgs = new OBDELIXOlExplorerArguments(this, theExplorerObj, OBDELIXOlCodeContext.NewExplorer);
                    aExplorerArgs.ReadingPaneLayout = ReadingPaneLayout;
                    using (aExplorerArgs)
                    {
                        DoReadingPaneMove(aExplorerArgs);
                        theExplorerObj = null;
                    }
                }
            }
        }


        #region Common

        /// <summary>
        /// Refreshes the current folder of whichever explorer is active.
        /// </summary>
        private void OnCommonNeedRefreshFolders(IntPtr ExplorerHandle)
        {
            RefreshCurrentFolderForActiveExplorer();
        }

        #endregion Common
    }
}
