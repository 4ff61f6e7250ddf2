/*
 * Builds, once at construction, a snapshot of one explorer window's state for event handling: the
 * explorer COM object and its window handle, the current folder and its properties, the reading
 * pane layout, and the two service forms registered for that window. Both constructors follow the
 * same order: keep the manager, take the explorer, resolve its window handle, take the folder,
 * then fill folder properties, reading pane layout and service forms. Each later step reads fields
 * set by earlier ones. The results are exposed through read-only properties. Dispose releases the
 * explorer and folder COM objects and drops the form and manager references.
 */
using System;
using FenveRa.Extensions;
using System.Reflection;
using System.Runtime.InteropServices;

namespace FenveRa
{
    internal class OBDELIXOlExplorerArguments : IDisposable
    {
        //ReadingPaneLayout
        private const int unknownReadingPaneLayout = 99;
        //ReadingPaneLayout
        //parameters
        private FenveRaManager formsManager;
        public OBDELIXForm ReadingPaneServiceForm;
        public OBDELIXForm FolderViewServiceForm;
        /// <summary>
        /// Starts as IntPtr.Zero and changes only through SetWindowHandle; it is separate from
        /// explorerWindowHandle, which the constructors resolve.
        /// </summary>
        private System.IntPtr _windowHandle = IntPtr.Zero;
        private int _readingPaneLayout = unknownReadingPaneLayout;

        private object explorerObj;
        private System.IntPtr explorerWindowHandle = IntPtr.Zero;
        /// <summary>
        /// Stays 0 unless InitCurrentView reads a view, which only the public constructor does, and
        /// only for ViewSwich or Unknown contexts.
        /// </summary>
        private int currentView;
        private object folderObj;
        /// <summary>
        /// The string fields start empty and folderDefaultItemType starts at 0; they keep these
        /// values when there is no folder or CheckPossibilityOpenFolder rejects it.
        /// </summary>
        private string folderEntryID = string.Empty;
        private string fullFolderName = string.Empty;
        private string messageClass = string.Empty;
        private bool obdelixWebViewURLForFolder;
        private int folderDefaultItemType = 0;
        private OBDELIXOlExplorerItemTypes explorerItemType;
        private bool _webViewOn;
        //parameters

        public static OBDELIXOlExplorerArguments New(FenveRaManager FormsManager, object ExplorerObj, OBDELIXOlCodeContext CodeContext)
        {
            Log.AddMessage("OBDELIXOlExplorerArguments.New");
            return new OBDELIXOlExplorerArguments(FormsManager, ExplorerObj, CodeContext);
        }

        public static OBDELIXOlExplorerArguments NewWithFolder(FenveRaManager FormsManager, object ExplorerObj, object ForderObj, OBDELIXOlCodeContext CodeContext)
        {
            Log.AddMessage("OBDELIXOlExplorerArguments.NewWithFolder");
            return new OBDELIXOlExplorerArguments(FormsManager, ExplorerObj, ForderObj, CodeContext);
        }

        public OBDELIXOlExplorerArguments(FenveRaManager FormsManager, object ExplorerObj, OBDELIXOlCodeContext CodeContext)
        {
            Log.AddMessage("OBDELIXOlExplorerArguments 1 " + CodeContext.ToString());
            formsManager = FormsManager;
            explorerObj = OutlookUtils.NewRefObj(ExplorerObj);
            explorerWindowHandle = WindowsAPI.GetExplorerWindowHandle(explorerObj);

            // On ExplorerClose no current folder is read, so folderObj stays null and
            // InitFolderProperties leaves every folder field at its default.
            if (CodeContext != OBDELIXOlCodeContext.ExplorerClose)
            {
                folderObj = OutlookUtils.GetCurrentFolder(explorerObj);
            }
            else
            {
                folderObj = null;
            }
            //certain events do not provide total arguments, so need restoring it
            if ((CodeContext == OBDELIXOlCodeContext.ViewSwich) || (CodeContext == OBDELIXOlCodeContext.Unknown))
            {
                InitCurrentView();
            }
            // Must run after folderObj is set; the two calls below need explorerWindowHandle,
            // which is resolved above.
            InitFolderProperties(FormsManager);
            InitReadingPaneLayout(FormsManager);
            InitializeServiceForms(FormsManager, explorerWindowHandle);
        }

        /// <summary>
        /// Used by NewWithFolder: the caller supplies the folder, so no current-folder lookup or
        /// view refresh happens and currentView stays 0.
        /// </summary>
        private OBDELIXOlExplorerArguments(FenveRaManager FormsManager, object ExplorerObj, object ForderObj, OBDELIXOlCodeContext CodeContext)
        {
            Log.AddMessage("OBDELIXOlExplorerArguments 2 " + CodeContext.ToString());
            formsManager = FormsManager;
           explorerObj = OutlookUtils.NewRefObj(ExplorerObj);
            explorerWindowHandle = WindowsAPI.GetExplorerWindowHandle(explorerObj);
            folderObj = OutlookUtils.NewRefObj(ForderObj);
            InitFolderProperties(FormsManager);
            InitReadingPaneLayout(FormsManager);
            InitializeServiceForms(FormsManager, explorerWindowHandle);
        }

        /// <summary>
        /// Reads the folder's CurrentView through late-bound COM property access, then that view's
        /// Class property cast to int, stores it and passes it to the manager. Any exception is
        /// logged and leaves currentView unchanged.
        /// </summary>
        private void InitCurrentView()
        {
            if (folderObj != null)
            {
                try
                {
                    object currentViewObj = folderObj.GetType().InvokeMember("CurrentView", BindingFlags.GetProperty | BindingFlags.Instance,
                                null, folderObj, null);
                    if (currentViewObj != null)
                    {
                        currentView = (int)currentViewObj.GetType().InvokeMember("Class", BindingFlags.GetProperty | BindingFlags.Instance,
                                null, currentViewObj, null);
                        if (formsManager != null)
                        {
                            formsManager.SetCurrentView(currentView);
                        }
                        // The view object is a COM reference obtained within this method, so it is
                        // released once its Class has been read.
                        Marshal.ReleaseComObject(currentViewObj);
                    }
                }
                catch (Exception e)
                {
                    Log.AddException(e.Message, "InitCurrentView: ");
                }
            }
        }

        /// <summary>
        /// Scans the manager's explorer list for the entry whose ExplorerWindowHandle equals the
        /// given handle and copies that entry's two service forms. With no match both forms stay
        /// null; the loop does not stop at a match, so the last matching entry wins.
        /// </summary>
        private void InitializeServiceForms(FenveRaManager FormsManager, System.IntPtr ExplorerWindowHandle)
        {
            for (int i = 0; i < FormsManager.explorersEvents.ExplorerList.Count; i++)
            {
                if ((FormsManager.explorersEvents.ExplorerList[i] as OlExplorerEvents_BaseLogic).ExplorerWindowHandle.Equals(ExplorerWindowHandle))
                {
                    ReadingPaneServiceForm = (FormsManager.explorersEvents.ExplorerList[i] as OlExplorerEvents_BaseLogic).ReadingPaneServiceForm;
                    FolderViewServiceForm = (FormsManager.explorersEvents.ExplorerList[i] as OlExplorerEvents_BaseLogic).FolderViewServiceForm;
                }
            }
        }


        /// <summary>
        /// Returns null for any layout other than FolderView or ReadingPane, and also when
        /// InitializeServiceForms found no matching form.
        /// </summary>
        public OBDELIXForm GetServiceForm(OBDELIXOlExplorerLayout ExplorerLayout)
        {
            switch (ExplorerLayout)
            {
                case OBDELIXOlExplorerLayout.FolderView:
                    return this.FolderViewServiceForm;
                case OBDELIXOlExplorerLayout.ReadingPane:
                    return this.ReadingPaneServiceForm;
                default:
                    return null;
            }
        }
        
        public System.IntPtr WindowHandle
        {
            get
            {
                return _windowHandle;
            }
        }

        public void SetWindowHandle(System.IntPtr windowHandle)
        {
            _windowHandle = windowHandle;
        }

        /// <summary>
        /// The null checks and resets make a second call skip the COM releases. After this,
        /// ExplorerObj and FolderObj return null.
        /// </summary>
        public void Dispose()
        {
            formsManager = null;
            ReadingPaneServiceForm = null;
            FolderViewServiceForm = null;
            if (explorerObj != null)
            {
                Marshal.ReleaseComObject(explorerObj);
                explorerObj = null;
            }
            if (folderObj != null)
            {
                Marshal.ReleaseComObject(folderObj);
                folderObj = null;
            }
        }

        #region ReadingPaneLayout

        /// <summary>
        /// Kept as an int so the sentinel can mark an unset value; the setter casts the enum
        /// straight in and the getter casts back after the sentinel check.
        /// </summary>
        internal OBDELIXOlReadingPaneLayout ReadingPaneLayout
        {
            get 
            {
                if (_readingPaneLayout == unknownReadingPaneLayout)
                {
                    throw new Exception("OBDELIXOlExplorerArguments: Unknown ReadingPaneLayout.");
                }
                return (OBDELIXOlReadingPaneLayout)_readingPaneLayout; 
            }
            set { this._readingPaneLayout = (int)value; }
        }
        #endregion ReadingPaneLayout

        #region additionalProperties
        /// <summary>
        /// Fills the folder fields only when a folder exists and CheckPossibilityOpenFolder accepts
        /// it; the manager argument is not read here.
        /// </summary>
        private void InitFolderProperties(FenveRaManager AFormsManager)
        {
            Log.AddMessage("InitFolderProperties");
            if ((folderObj != null) && OutlookUtils.CheckPossibilityOpenFolder(folderObj))
            {
                folderEntryID = OutlookUtils.GetFolderEntryID(folderObj);
                fullFolderName = OutlookUtils.GetFullFolderName(folderObj);
                folderDefaultItemType = OutlookUtils.GetDefaultItemType(folderObj);
                explorerItemType = OutlookUtils.GetExplorerItemType(folderObj);
                messageClass = OutlookUtils.GetFolderMessageClass(folderObj);
                _webViewOn = OutlookUtils.GetWebViewOn(folderObj);
                string webViewURL = OutlookUtils.GetWebViewURL(folderObj);
                // True only when the web view is on and Globals.ContainsOBDELIXStrings accepts the
                // web view URL together with Globals.GeneralHTMLFileName(); with the web view off,
                // the && skips that call.
                obdelixWebViewURLForFolder = _webViewOn && Globals.ContainsOBDELIXStrings(webViewURL, Globals.GeneralHTMLFileName());
            }
        }

        /// <summary>
        /// Finds the reading pane window and, from v2010 on, the dock-top window under the explorer
        /// window, then lets MoveReadingPaneWindowWatchObject.CurrentLayout derive the layout from
        /// the two handles. Below v2010 the dock handle passed is IntPtr.Zero.
        /// </summary>
        private void InitReadingPaneLayout(FenveRaManager AFormsManager)
        {
            System.IntPtr HReadWindow = AFormsManager.outlookHandleFinder.GetAppWindowHandle((int)AFormsManager.OutlookVersion,
                                                                                             (int)ObdelixItemType.OlReadingPane,
                                                                                             ExplorerWindowHandle);
            System.IntPtr MsoDockTopHandle = IntPtr.Zero;
            if (AFormsManager.OutlookVersion >= OBDELIXOutlookVersion.v2010)
            {
                MsoDockTopHandle = AFormsManager.outlookHandleFinder.GetMsoDockTopWindowHandle((int)AFormsManager.OutlookVersion,
                                                                                                ExplorerWindowHandle);
            }
            else
            {
                MsoDockTopHandle = IntPtr.Zero;
            }
            this.ReadingPaneLayout = MoveReadingPaneWindowWatchObject.CurrentLayout((int)AFormsManager.OutlookVersion, HReadWindow, MsoDockTopHandle);
        }
        #endregion additionalProperties
        #region get/set

        public object ExplorerObj
        {
            get { return explorerObj; }
        }

        public System.IntPtr ExplorerWindowHandle
        {
            get { return explorerWindowHandle; }
        }

        public int CurrentView
        {
            get { return currentView; }
        }

        public object FolderObj
        {
            get { return folderObj; }
        }

        public bool ObdelixWebViewURLForFolder
        {
            get { return obdelixWebViewURLForFolder; }
        }

        public string FolderEntryID
        {
            get { return folderEntryID; }
        }

        public string FullFolderName
        {
            get { return fullFolderName; }
        }

        public int FolderDefaultItemType
        {
            get { return folderDefaultItemType; }
        }

        public string MessageClass
        {
            get { return messageClass; }
        }

        public OBDELIXOlExplorerItemTypes ExplorerItemType
        {
            get { return explorerItemType; }
        }

        public bool WebViewOn
        {
            get { return _webViewOn; }
        }


        #endregion
    }
}
