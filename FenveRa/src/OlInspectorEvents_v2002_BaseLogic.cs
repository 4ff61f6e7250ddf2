/*
 * Receives Outlook inspector events over a COM connection point and manages helper windows for one
 * inspector window. ConnectTo advises this object on the connection point whose GUID a subclass
 * supplies, and stores the inspector window handle and the full name of the active explorer's
 * current folder. Activate and Close callbacks in the two sink subclasses take a named mutex and
 * call DoInspectorActivate or DoInspectorClose, which pass an arguments object to the manager.
 * Close also removes the object from the owner's inspector list, unadvises and disposes.
 * DoEmulateWindowHandle finds or creates an emulate window and registers watch objects with the
 * manager, and those objects report back through StoppingWatchObject so the matching field is
 * cleared.
 */
using System;
using Microsoft.Win32;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using FenveRa.Extensions;
using System.Reflection;

namespace FenveRa
{
    /// <summary>
    /// ClassInterfaceType.None means COM generates no class interface, so clients reach these
    /// objects only through the interfaces they implement, such as the event interfaces of the
    /// subclasses.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None)]
    public abstract class OlInspectorEvents_BaseLogic : IDisposable
    {
        /// <summary>
        /// Set at the start of Dispose, so a second call, for example from a finalizer after
        /// DoInspectorClose, skips all the release work.
        /// </summary>
        private bool disposed;

        /// <summary>
        /// Connection point found in ConnectTo and released in RemoveConnection or Dispose.
        /// </summary>
        private System.Runtime.InteropServices.ComTypes.IConnectionPoint m_oConnectionPoint;
        /// <summary>
        /// Advise cookie; zero means this object is not advised, and ConnectTo refuses to connect
        /// again while it is nonzero.
        /// </summary>
        private int m_Cookie;

        protected OlInspectorsEvents_SinkHelper owner;
        /// <summary>
        /// Full name of the active explorer's current folder at the time ConnectTo ran, not
        /// necessarily the folder of the inspector's item.
        /// </summary>
        private string folderName;

        internal IOlInspector inspectorObj;
        internal WordInspectorPreviewWatchObject wordInspectorPreviewWatchObject;
        internal ControlResizeWindowWatchObject controlResizeWindowWatchObject;
        private ObdelixWMIEmulateWindow emulateWindow;
        internal bool _outsideNotWordInspector = false;
        private bool _isWordMailInspector = false;

        /// <summary>
        /// Inspector window handle given to ConnectTo or UpdateInspectorWindowHandle; both watch
        /// objects and the window messages are keyed on it.
        /// </summary>
        private IntPtr inspectorWindowHandle = IntPtr.Zero;

        /// <summary>
        /// Handle of the emulate window in use, either found under the inspector window or created
        /// here; zero makes DoEmulateWindowHandle run its full setup again.
        /// </summary>
        internal IntPtr emulateWindowHandle = IntPtr.Zero;
        /// <summary>
        /// The window handle passed to the last full run of DoEmulateWindowHandle;
        /// FindEmulateWindow reads this field rather than a parameter.
        /// </summary>
        internal IntPtr windowHandle = IntPtr.Zero;

        internal OBDELIXForm InspectorRegionServiceForm;

        protected abstract string GetGUID();

        /// <summary>
        /// The owner must be assigned before the form is created, because FormsManager reads it and
        /// returns null while it is unset.
        /// </summary>
        public OlInspectorEvents_BaseLogic(OlInspectorsEvents_SinkHelper owner, bool outsideNotWordInspector)
        {
            Log.AddMessage("OlInspectorEvents_BaseLogic");

            _outsideNotWordInspector = outsideNotWordInspector;

            m_oConnectionPoint = null;
            m_Cookie = 0;

            this.owner = owner;
            InspectorRegionServiceForm = OBDELIXOlForm.CreateInstanceForClientLayout(FormsManager, "InspectorRegionServiceForm");
        }

        /// <summary>
        /// Dispose does not unadvise; DoInspectorClose calls RemoveConnection first, while the
        /// cookie is still set, because m_Cookie is zeroed here.
        /// </summary>
        public void Dispose()
        {
            Log.AddMessage("OlInspectorEvents_BaseLogic.Dispose");

            if (!disposed)
            {
                disposed = true;

                m_Cookie = 0;

                DeleteEmulateWindow();

                if (inspectorObj != null)
                {
                    Marshal.ReleaseComObject(inspectorObj);
                    inspectorObj = null;
                }

                if (m_oConnectionPoint != null)
                {
                    Marshal.ReleaseComObject(m_oConnectionPoint);
                    m_oConnectionPoint = null;
                }

                if (InspectorRegionServiceForm != null)
                {
                    // The handle is read before the form is hidden and disposed so that the close
                    // message below can still name the window afterwards.
                    IntPtr handleInspectorRegionService = InspectorRegionServiceForm.AppWindow.Handle;

                    InspectorRegionServiceForm.HideByManager();

                    if (!this.IsWordMailInspector)
                    {
                        // For non Word inspectors the close message goes out only when this
                        // manager state flag is set; otherwise a log line records the skip.
                        if (FenveRaManager.State.DisableInCOMAddinsDialogWhenOutlookIsOpened)
                            DoCloseInspectorRegionServiceFormForNotWordInspector(handleInspectorRegionService);
                        else
                            Log.AddMessage("Skip DoCloseInspectorRegionServiceFormForNotWordInspector");
                    }

                    InspectorRegionServiceForm.Dispose();
                    InspectorRegionServiceForm = null;
                }
            }
            // Runs on every call, including repeated ones, so the subclass finalizers do not run
            // once Dispose has been called.
            GC.SuppressFinalize(this);
        }

        internal OlInspectorsEvents_SinkHelper Owner
        {
            get
            {
                return owner;
            }
        }

        /// <summary>
        /// Returns null when there is no owner, otherwise the owner's own Owner; callers below
        /// dereference it without checking.
        /// </summary>
        internal FenveRaManager FormsManager
        {
            get
            {
                if (this.Owner == null)
                    return null;
                else
                    return owner.Owner;
            }
        }

        internal IntPtr InspectorWindowHandle
        {
            get
            {
                return inspectorWindowHandle;
            }
        }

        internal string FolderName
        {
            get
            {
                return folderName;
            }
        }

        internal bool IsWordMailInspector
        {
            get
            {
                return _isWordMailInspector;
            }
        }

        internal void SetWordMailInspectorFlag(bool value)
        {
            _isWordMailInspector = value;
        }

        /// <summary>
        /// Posts the close request through the receiver window found by caption under the desktop,
        /// passing the inspector handle and the given window handle; it does nothing for Word mail
        /// inspectors.
        /// </summary>
        internal void DoCloseInspectorRegionServiceFormForNotWordInspector(IntPtr WindowHandle)
        {
            if (!this.IsWordMailInspector)
            {
                Utils.SendMessageFindWindows(WindowsAPI.GetDesktopWindow(), FormsManager.ReceiverWindowHandle, Globals.OBDELIXOlReceiverWindowCaption, string.Empty, (int)WatchEngineMessages.msgCloseServiceFormForNotWordInspector, this.InspectorWindowHandle, WindowHandle, false);
            }
        }

        /// <summary>
        /// Callback handed to both watch objects; it compares by reference and clears whichever
        /// field holds the stopping object, so the next update or emulate setup creates a fresh
        /// one.
        /// </summary>
        internal void StoppingWatchObject(WatchObject watchObject)
        {
            if (this.wordInspectorPreviewWatchObject == watchObject)
            {
                wordInspectorPreviewWatchObject = null;
            }
            if (this.controlResizeWindowWatchObject == watchObject)
            {
                controlResizeWindowWatchObject = null;
            }
        }

        /// <summary>
        /// The field is assigned first because CreateWordInspectorPreviewWatchObject reads
        /// InspectorWindowHandle for the new watch object. The resize watch object is only
        /// retargeted here and never created.
        /// </summary>
        internal void UpdateInspectorWindowHandle(IntPtr inspectorWindowHandle)
        {
            Log.AddMessage("OlInspectorEvents_BaseLogic.UpdateInspectorWindowHandle");

            this.inspectorWindowHandle = inspectorWindowHandle;

            if (wordInspectorPreviewWatchObject != null)
            {
                wordInspectorPreviewWatchObject.UpdateHostHandle(inspectorWindowHandle);
            }
            else
            {
                CreateWordInspectorPreviewWatchObject();
            }

            if (controlResizeWindowWatchObject != null)
            {
                controlResizeWindowWatchObject.UpdateHostHandle(inspectorWindowHandle);
            }

        }

        internal bool HasEmulateWindow
        {
            get
            {
                return emulateWindow != null;
            }
        }

        private void ClearEmulateDataWordInspectorPreviewWatchObject()
        {
            if (wordInspectorPreviewWatchObject != null)
            {
                wordInspectorPreviewWatchObject.ClearEmulateData();
            }
        }

        /// <summary>
        /// Tears down emulate state in a fixed order: preview data cleared, resize watching
        /// stopped, handles zeroed, then the emulate window is announced to the receiver and
        /// disposed. Any exception goes to ExceptionManager instead of the caller.
        /// </summary>
        internal void DeleteEmulateWindow()
        {
            Log.AddMessage("OlInspectorEvents_BaseLogic.DeleteEmulateWindow");
            try
            {
                ClearEmulateDataWordInspectorPreviewWatchObject();

                if (controlResizeWindowWatchObject != null)
                {
                    // A resize watch object that is already stopped keeps its reference here;
                    // StoppingWatchObject is the path that clears it.
                    if (!controlResizeWindowWatchObject.StopWatch)
                    {
                        controlResizeWindowWatchObject.StopWatch = true;
                        controlResizeWindowWatchObject = null;
                    }
                }

                // Zeroing emulateWindowHandle makes the next DoEmulateWindowHandle search for or
                // create an emulate window again.
                emulateWindowHandle = IntPtr.Zero;
                windowHandle = IntPtr.Zero;

                if (HasEmulateWindow)
                {
                    // fResponse is turned off before the delete message is sent, and the message
                    // carries the emulate window handle and the inspector handle.
                    emulateWindow.fResponse = false;
                    Utils.SendMessageFindWindows(WindowsAPI.GetDesktopWindow(), FormsManager.ReceiverWindowHandle, Globals.OBDELIXOlReceiverWindowCaption, string.Empty, (int)WatchEngineMessages.msgDeleteEmulateWindow, emulateWindow.Handle, InspectorWindowHandle, false);
                    emulateWindow.Dispose();
                    emulateWindow = null;
                }
            }
            catch (Exception e)
            {
                ExceptionManager.ProcessError(e, this, GetType().Name + "." + MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// If an emulate window already exists, only its handle is copied back into
        /// emulateWindowHandle.
        /// </summary>
        private void CreateEmulateWindow(IntPtr WindowHandle)
        {
            Log.AddMessage("OlInspectorEvents_BaseLogic.CreateEmulateWindow");

            if (emulateWindow == null)
            {
                Log.AddMessage("Creating ObdelixWMIEmulateWindow");
                // emulateWindow must be set before the next call, because
                // CreateWindowForResizeControlToWatchEngine does nothing while it is null.
                emulateWindow = new ObdelixWMIEmulateWindow(WindowHandle);

                CreateWindowForResizeControlToWatchEngine(WindowHandle);

                emulateWindowHandle = emulateWindow.Handle;
            }
            else
            {
                emulateWindowHandle = emulateWindow.Handle;
            }
        }

        /// <summary>
        /// Registers resize watching only when none exists and this object owns an emulate window.
        /// When the emulate window was found under the inspector window rather than created here,
        /// no resize watch object is made.
        /// </summary>
        internal void CreateWindowForResizeControlToWatchEngine(IntPtr WindowHandle)
        {
            Log.AddMessage("CreateWindowForResizeControlToWatchEngine");

            if (controlResizeWindowWatchObject == null && emulateWindow != null)
            {
                controlResizeWindowWatchObject = FormsManager.AddWindowForResizeControlToWatchEngine(InspectorWindowHandle, emulateWindow.Handle, WindowHandle);

                controlResizeWindowWatchObject.StoppingWatchObject = StoppingWatchObject;
            }
        }

        private void SetExistsEmulateWindowHandleFromOtherAddin(IntPtr WindowHandle)
        {
            // Looks under the inspector window for a window with the emulate caption, using the
            // windowHandle field; the result stays zero when none is found.
            emulateWindowHandle = Utils.FindEmulateWindow(inspectorWindowHandle, Utils.ObdelixWMIEmulateWindowCaption, string.Empty, windowHandle);
        }

        /// <summary>
        /// Requires wordInspectorPreviewWatchObject to be non null; DoEmulateWindowHandle creates
        /// it first.
        /// </summary>
        private void SetEmulateDataToWordInspectorPreviewWatchObject(IntPtr WindowHandle)
        {
            Log.AddMessage("SetEmulateDataToWordInspectorPreviewWatchObject");
            wordInspectorPreviewWatchObject.SetEmulateData(emulateWindowHandle, WindowHandle);
        }

        /// <summary>
        /// Full setup runs only while emulateWindowHandle is zero: reuse an emulate window found
        /// under the inspector, otherwise create one, then for the 2002 and 2003 versions feed the
        /// preview watch object. The resize registration at the end runs on every call and is a no
        /// op once it exists.
        /// </summary>
        internal void DoEmulateWindowHandle(IntPtr WindowHandle)
        {
            Log.AddMessage("OlInspectorEvents_BaseLogic.DoEmulateWindowHandle");
            try
            {
                if (emulateWindowHandle == IntPtr.Zero)
                {
                    // Stored before the search because SetExistsEmulateWindowHandleFromOtherAddin
                    // reads the field, not its argument.
                    windowHandle = WindowHandle;

                    SetExistsEmulateWindowHandleFromOtherAddin(WindowHandle);

                    if (emulateWindowHandle == IntPtr.Zero)
                    {
                        CreateEmulateWindow(WindowHandle);
                    }

                    if (FormsManager.OutlookVersion == OBDELIXOutlookVersion.v2002 || FormsManager.OutlookVersion == OBDELIXOutlookVersion.v2003)
                    {
                        if (wordInspectorPreviewWatchObject == null)
                        {
                            CreateWordInspectorPreviewWatchObject();
                        }
                        SetEmulateDataToWordInspectorPreviewWatchObject(WindowHandle);
                    }
                }

                CreateWindowForResizeControlToWatchEngine(WindowHandle);

            }
            catch (Exception e)
            {
                ExceptionManager.ProcessError(e, this, GetType().Name + "." + MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// Idempotent: a preview watch object is created only when none is held, and it gets
        /// StoppingWatchObject as its stop callback.
        /// </summary>
        internal void CreateWordInspectorPreviewWatchObject()
        {
            Log.AddMessage("CreateWordInspectorPreviewWatchObject");
            if (wordInspectorPreviewWatchObject == null)
            {
                wordInspectorPreviewWatchObject = FormsManager.AddWindowForWordInspectorPreviewSearching(InspectorWindowHandle);
                wordInspectorPreviewWatchObject.StoppingWatchObject = StoppingWatchObject;
            }
        }

        internal void HideInspectorRegionServiceForm()
        {
            if (InspectorRegionServiceForm != null)
            {
                InspectorRegionServiceForm.HideByManager();
            }
        }

        /// <summary>
        /// Returns true only when Advise produced a positive cookie. It returns false when a cookie
        /// is already held, when the inspector is not an IOlInspector or has no matching connection
        /// point, or when any step throws.
        /// </summary>
        internal bool ConnectTo(object inspector, IntPtr InspectorWindowHandle)
        {
            Log.AddMessage("OlInspectorEvents_BaseLogic.ConnectTo");

            if (m_Cookie != 0)
            {
                Log.AddWarning("m_Cookie != 0");
                return false;
            }
            try
            {
                inspectorObj = inspector as IOlInspector;
                inspectorWindowHandle = InspectorWindowHandle;

                OutlookUtils.IsWordMailInspector(inspector);

                if (inspectorObj != null)
                {

                    // The GUID comes from the subclass, so the two sink helpers attach to
                    // different event interfaces of the same inspector.
                    System.Guid eventGUID = new System.Guid(GetGUID());
                    System.Runtime.InteropServices.ComTypes.IConnectionPointContainer pCPC = (System.Runtime.InteropServices.ComTypes.IConnectionPointContainer)inspector;

                    pCPC.FindConnectionPoint(ref eventGUID, out m_oConnectionPoint);

                    if (m_oConnectionPoint != null)
                    {
                        // After Advise, inspector events start arriving on the interface methods
                        // of the subclass.
                        m_oConnectionPoint.Advise(this, out m_Cookie);

                        object oActiveExplorer = null;
                        object oFolder = null;

                        try
                        {

                            // ActiveExplorer is read through late bound reflection on the
                            // application object. It may return null, in which case folderName
                            // keeps its previous value.
                            oActiveExplorer = Owner.Owner.OutlookApplication.GetType().InvokeMember("ActiveExplorer",
                                                                                              BindingFlags.GetProperty,
                                                                                              null,
                                                                                              Owner.Owner.OutlookApplication,
                                                                                              null);
                            if (oActiveExplorer != null)
                            {
                                oFolder = OutlookUtils.GetCurrentFolder(oActiveExplorer);
                                folderName = OutlookUtils.GetFullFolderName(oFolder);
                            }
                        }
                        finally
                        {
                            // The explorer and folder COM objects are released even if reading the
                            // folder name throws.
                            if (oActiveExplorer != null)
                                Marshal.ReleaseComObject(oActiveExplorer);
                            if (oFolder != null)
                                Marshal.ReleaseComObject(oFolder);
                        }
                    }

                    pCPC = null;
                }
            }
            catch (Exception e)
            {
                Log.AddWarning(e.Message);
                return false;
            }
            return (m_Cookie > 0);
        }

        /// <summary>
        /// Write only; setting it when no resize watch object exists does nothing.
        /// </summary>
        internal bool ControlResizeWindowWatchObjectPause
        {
            set
            {
                if (controlResizeWindowWatchObject != null)
                    controlResizeWindowWatchObject.Pause = value;
            }
        }

        /// <summary>
        /// Unadvises and releases only when both a cookie and a connection point are held. The
        /// finally block clears all three fields even when Unadvise or a release throws, and those
        /// exceptions are only logged.
        /// </summary>
        internal void RemoveConnection()
        {
            Log.AddMessage("OlInspectorEvents_BaseLogic.RemoveConnection");
            try
            {
                if ((m_Cookie != 0) && (m_oConnectionPoint != null))
                {
                    m_oConnectionPoint.Unadvise(m_Cookie);
                    Marshal.ReleaseComObject(m_oConnectionPoint);
                    Marshal.ReleaseComObject(inspectorObj);
                }
            }
            catch (Exception e)
            {
                Log.AddWarning(e.Message);
            }
            finally
            {
                m_Cookie = 0;
                inspectorObj = null;
                m_oConnectionPoint = null;
            }
        }

        /// <summary>
        /// Nothing happens while the inspector window is hidden. The arguments object is disposed
        /// as soon as the manager call returns.
        /// </summary>
        internal void DoInspectorActivate()
        {
            Log.AddMessage("OlInspectorEvents_BaseLogic.DoInspectorActivate");

            if (WindowsAPI.IsWindowVisible(InspectorWindowHandle))
            {
                using (OBDELIXOlInspectorArguments inspectorArguments = new OBDELIXOlInspectorArguments(Owner.Owner, inspectorObj, null, InspectorWindowHandle, OBDELIXOlCodeContext.InspectorActivate))
                {
                    FormsManager.DoInspectorActivate(inspectorArguments);
                }
            }
        }

        internal void DoInspectorClose()
        {
            Log.AddMessage("OlInspectorEvents_BaseLogic.DoInspectorClose");

            try
            {
                WindowsAPI.IsWindowVisible(InspectorWindowHandle);

                // An inspector that is not in the owner's list is ignored, so a second Close on
                // the same object does nothing.
                int i = Owner.InspectorList.IndexOf(this);
                if (i >= 0)
                {
                    using (OBDELIXOlInspectorArguments inspectorArguments = new OBDELIXOlInspectorArguments(Owner.Owner, inspectorObj, null, InspectorWindowHandle, OBDELIXOlCodeContext.InspectorClose))
                    {
                        FormsManager.DoInspectorClose(inspectorArguments);
                    }

                    Log.AddMessage(string.Format("InspectorList.Count = {0}", Owner.InspectorList.Count));

                    // The close handler in FormsManager runs first and may change InspectorList.
                    // The index is therefore looked up again before RemoveAt.
                    i = Owner.InspectorList.IndexOf(this);
                    if (i >= 0)
                    {
                        Owner.InspectorList.RemoveAt(i);
                    }

                    // Unadvise must come before Dispose, because Dispose zeroes the cookie that
                    // RemoveConnection checks.
                    RemoveConnection();
                    Dispose();
                }
            }
            catch (Exception e)
            {
                ExceptionManager.ProcessError(e, this, GetType().Name + "." + MethodBase.GetCurrentMethod().Name);
            }
        }
    }

    /// <summary>
    /// Sink for the plain inspector event interface, whose methods return void.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None)]
    public class OlInspectorEvents_SinkHelper : OlInspectorEvents_BaseLogic, IInspectorEvents
    {
        public OlInspectorEvents_SinkHelper(OlInspectorsEvents_SinkHelper owner, bool outsideNotWordInspector)
            : base(owner, outsideNotWordInspector)
        {
            Log.AddMessage("OlInspectorEvents_SinkHelper");
        }

        /// <summary>
        /// The finalizer relies on Dispose to release the COM objects if DoInspectorClose never
        /// ran.
        /// </summary>
        ~OlInspectorEvents_SinkHelper()
        {
            Log.AddMessage("~OlInspectorEvents_SinkHelper");
            Dispose();
        }

        protected override string GetGUID()
        {
            return GuidConsts.InspectorEventsID;
        }

        /// <summary>
        /// The named mutex is held for the whole activate handling. Exceptions are reported to
        /// ExceptionManager and do not reach the calling COM event source.
        /// </summary>
        void IInspectorEvents.Activate()
        {
            using (new LogEvent("IInspectorEvents.Activate"))
                try
                {
                using (Mutexes.GetOutlookEventInstance("IInspectorEvents.Activate"))
                {
                    DoInspectorActivate();
        
                }
            }
                catch (Exception e)
                {
                    ExceptionManager.ProcessError(e, this, GetType().Name + "." + MethodBase.GetCurrentMethod().Name);
                }
            }

        /// <summary>
        /// Deactivate is only logged.
        /// </summary>
        void IInspectorEvents.Deactivate()
        {
            using (new LogEvent("IInspectorEvents.Deactivate"))
            {
               
            }
        }

        /// <summary>
        /// Close handling runs under its own named mutex and ends with this object removed from the
        /// list, unadvised and disposed.
        /// </summary>
        void IInspectorEvents.Close()
        {
            using (new LogEvent("IInspectorEvents.Close"))
                try
                {
                using (Mutexes.GetOutlookEventInstance("IInspectorEvents.Close"))
                {
                    DoInspectorClose();
                }
            }
                catch (Exception e)
                {
                    ExceptionManager.ProcessError(e, this, GetType().Name + "." + MethodBase.GetCurrentMethod().Name);
                }
            }
    }

    /// <summary>
    /// Sink for the _10 event interface, whose methods return an int; every handler returns 0,
    /// including when an exception was caught.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None)]
    public class OlInspectorEvents_10_SinkHelper : OlInspectorEvents_BaseLogic, IInspectorEvents_10
    {
        public OlInspectorEvents_10_SinkHelper(OlInspectorsEvents_SinkHelper owner, bool outsideNotWordInspector)
            : base(owner, outsideNotWordInspector)
        {
            Log.AddMessage("OlInspectorEvents_10_SinkHelper");
        }

        ~OlInspectorEvents_10_SinkHelper()
        {
            Log.AddMessage("~OlInspectorEvents_10_SinkHelper");
            Dispose();
        }

        /// <summary>
        /// Selects the _10 event interface GUID, so ConnectTo advises on that connection point
        /// instead.
        /// </summary>
        protected override string GetGUID()
        {
            return GuidConsts.InspectorEventsID_10;
        }

        /// <summary>
        /// Same activate path as the plain sink, under a mutex name specific to this interface.
        /// </summary>
        int IInspectorEvents_10.Activate()
        {
            using (new LogEvent("IInspectorEvents_10.Activate"))
                try
                {
                using (Mutexes.GetOutlookEventInstance("IInspectorEvents_10.Activate"))
                {
                    DoInspectorActivate();
                }
                }
                catch (Exception e)
                {
                    ExceptionManager.ProcessError(e, this, GetType().Name + "." + MethodBase.GetCurrentMethod().Name);
                }
            return 0;
        }

        /// <summary>
        /// Deactivate is only logged.
        /// </summary>
        int IInspectorEvents_10.Deactivate()
        {
            using (new LogEvent("IInspectorEvents_10.Deactivate"))
            return 0;
        }

        /// <summary>
        /// Close handling matches the plain sink, including removal from the inspector list and
        /// disposal.
        /// </summary>
        int IInspectorEvents_10.Close()
        {
            using (new LogEvent("IInspectorEvents_10.Close"))
                try
                {
                using (Mutexes.GetOutlookEventInstance("IInspectorEvents_10.Close"))
                {
                    DoInspectorClose();
                }
            }
                catch (Exception e)
                {
                    ExceptionManager.ProcessError(e, this, GetType().Name + "." + MethodBase.GetCurrentMethod().Name);
                }
            return 0;
        }

        /// <summary>
        /// The Before handlers only log. cancel is never assigned, so maximize, minimize, move and
        /// resize are never cancelled here.
        /// </summary>
        int IInspectorEvents_10.BeforeMaximize(ref bool cancel)
        {
            using (new LogEvent("IInspectorEvents_10.BeforeMaximize"))
            return 0;
        }

        int IInspectorEvents_10.BeforeMinimize(ref bool cancel)
        {
            using (new LogEvent("IInspectorEvents_10.BeforeMinimize"))
            return 0;
        }

        int IInspectorEvents_10.BeforeMove(ref bool cancel)
        {
            using (new LogEvent("IInspectorEvents_10.BeforeMove"))
            return 0;
        }

        int IInspectorEvents_10.BeforeSize(ref bool cancel)
        {
            using (new LogEvent("IInspectorEvents_10.BeforeSize"))
            return 0;
        }
    }
}
