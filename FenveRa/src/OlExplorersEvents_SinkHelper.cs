/*
 * Connects to the host application's Explorers event source through a COM connection point, keeps
 * one event sink object per explorer, and forwards new-explorer and explorer-close events to
 * FenveRaManager. ConnectTo advises this object as the sink and stores the cookie.
 * RemoveConnection disconnects and disposes the explorer sinks, then unadvises. A NewExplorer
 * callback from COM takes a named mutex and goes through DoNewExplorer, which registers a
 * per-explorer sink before notifying the owner. Dispose releases the COM references and clears the
 * owner, but unadvising and emptying the explorer list happen only in RemoveConnection.
 */
using System;
using System.Windows.Forms;
using System.Collections;
using System.Runtime.InteropServices.ComTypes;
using System.Runtime.InteropServices;
using FenveRa.Extensions;
using System.Reflection;

namespace FenveRa
{
    /// <summary>
    /// Cancel is the only writable member, so a handler can change it after the arguments are
    /// built.
    /// </summary>
    [ComVisible(false)]
    internal class OBDELIXOlExplorerBeforeFolderSwitchEventArgs : EventArgs
    {
        private object explorer;
        private object newFolder;
        private bool cancel;

        public OBDELIXOlExplorerBeforeFolderSwitchEventArgs(object explorer, object newFolder, bool cancel)
        {
            this.explorer = explorer;
            this.newFolder = newFolder;
            this.cancel = cancel;
        }

        public object Explorer
        {
            get { return this.explorer; }
        }

        public object NewFolder
        {
            get { return this.newFolder; }
        }

        public bool Cancel
        {
            get { return this.cancel; }
            set
            {
                this.cancel = value;
            }
        }
    }


    /// <summary>
    /// With ClassInterfaceType.None, COM sees only the implemented interfaces, here
    /// IExplorersEvents.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None)]
    public class OlExplorersEvents_SinkHelper : IExplorersEvents, IDisposable
    {
        private bool disposed = false;
        private IConnectionPoint m_oConnectionPoint;
        /// <summary>
        /// Zero means no active advise. ConnectTo refuses to run and RemoveConnection skips work
        /// unless this is nonzero.
        /// </summary>
        private int m_Cookie;
        protected FenveRaManager owner;

        /// <summary>
        /// Holds the OlExplorerEvents_BaseLogic sinks that connected successfully in
        /// RegisterExplorer.
        /// </summary>
        private System.Collections.ArrayList explorerList;
        private object _explorers;

        /// <summary>
        /// Searched for version substrings in RegisterExplorer to pick the sink type.
        /// </summary>
        private string hostVersion;

        public OlExplorersEvents_SinkHelper(FenveRaManager owner, string hostVersion)
        {
            Log.AddMessage("OlExplorersEvents_SinkHelper");
            m_oConnectionPoint = null;
            m_Cookie = 0;
            this.owner = owner;
            explorerList = new System.Collections.ArrayList();
            this.hostVersion = hostVersion;
        }

        ~OlExplorersEvents_SinkHelper()
        {
            Log.AddMessage("~OlExplorersEvents_SinkHelper");
            // The finalizer reuses Dispose, and the disposed flag keeps the COM objects from being
            // released twice.
            Dispose();
        }

        public void Dispose()
        {
            Log.AddMessage("OlExplorersEvents_SinkHelper.Dispose");

            try
            {
                if (!this.disposed)
                {
                    this.disposed = true;
                    // Clearing the owner makes DoExplorerClose skip its work after disposal.
                    this.owner = null;


                    if (this.m_oConnectionPoint != null)
                    {
                        Marshal.ReleaseComObject(this.m_oConnectionPoint);
                        this.m_oConnectionPoint = null;
                    }

                    if (this._explorers != null)
                    {
                        Marshal.ReleaseComObject(this._explorers);
                        this._explorers = null;
                    }

                    // Runs only on the first disposal, so a finalizer is not queued for an object
                    // that already cleaned up.
                    GC.SuppressFinalize(this);
                }
            }
            catch (Exception e)
            {
                // Errors go to ExceptionManager instead of propagating, including when Dispose is
                // called from the finalizer.
                ExceptionManager.ProcessError(e, this, GetType().Name + "." + MethodBase.GetCurrentMethod().Name);
            }
        }

        internal FenveRaManager FormsManager
        {
            get
            {
                return Owner;
            }
        }

        internal FenveRaManager Owner
        {
            get
            {
                return owner;
            }
        }

        internal ArrayList ExplorerList
        {
            get
            {
                return explorerList;
            }
        }

        /// <summary>
        /// Reads the Explorers property by late-bound reflection, finds the connection point for
        /// GuidConsts.ExplorersEventsID and advises this object. It returns true only if a positive
        /// cookie came back, and false if a cookie already exists or any step throws.
        /// </summary>
        internal bool ConnectTo(object app)
        {
            Log.AddMessage("OlExplorersEvents_SinkHelper.ConnectTo");

            if (m_Cookie != 0)
            {
                Log.AddWarning("m_Cookie != 0");
                return false;
            }

            try
            {
                _explorers = app.GetType().InvokeMember("Explorers", BindingFlags.GetProperty, null, app, null);
                if (_explorers != null)
                {
                    Guid guid = new Guid(GuidConsts.ExplorersEventsID);
                    IConnectionPointContainer oPointCont = (IConnectionPointContainer)_explorers;
                    oPointCont.FindConnectionPoint(ref guid, out m_oConnectionPoint);

                    if (m_oConnectionPoint != null)
                    {
                        m_oConnectionPoint.Advise(this, out m_Cookie);
                    }
                    oPointCont = null;
                }
            }
            catch (Exception e)
            {
                Log.AddWarning(e.Message);
                return false;
            }

            return (m_Cookie > 0);
        }

        internal void RemoveConnection()
        {
            Log.AddMessage("OlExplorersEvents_SinkHelper.RemoveConnection");

            // Both a cookie and a connection point are required; otherwise only a warning is
            // logged.
            if (m_Cookie != 0 && m_oConnectionPoint != null)
            {
                try
                {
                    Log.AddMessage("explorerList.Count = " + explorerList.Count.ToString());
                    // Each sink is disconnected and disposed before the collection-level unadvise,
                    // so no explorer sink outlives the connection.
                    for (int i = 0; i < explorerList.Count; i++)
                    {
                        Log.AddMessage("item: " + i.ToString());
                        (explorerList[i] as OlExplorerEvents_BaseLogic).RemoveConnection();
                        (explorerList[i] as OlExplorerEvents_BaseLogic).Dispose();
                    }

                    m_oConnectionPoint.Unadvise(m_Cookie);

                    explorerList.Clear();

                    if (this.m_oConnectionPoint != null)
                    {
                        Marshal.ReleaseComObject(this.m_oConnectionPoint);
                        this.m_oConnectionPoint = null;
                        // Resetting the cookie lets ConnectTo run again. If an earlier step
                        // throws, the cookie keeps its value.
                        m_Cookie = 0;
                    }
                }
                catch (Exception e)
                {
                    ExceptionManager.ProcessError(e, this, GetType().Name + "." + MethodBase.GetCurrentMethod().Name);
                }
            }
            else
            {
                Log.AddWarning("m_Cookie == 0 || m_oConnectionPoint == null");
            }
        }

        internal bool ExistsInList(OlExplorerEvents_BaseLogic expl)
        {
            if (ExplorerList == null)
            {
                return false;
            }

            // Matches by the list's Equals/reference lookup on the sink object itself.
            return ExplorerList.Contains(expl);
        }

        internal void UnregisterExplorer(OlExplorerEvents_BaseLogic expl)
        {
            Log.AddMessage("OlExplorersEvents_SinkHelper.UnregisterExplorer");

            if (ExplorerList != null)
            {
                int i = ExplorerList.IndexOf(expl);
                ExplorerList.RemoveAt(i);
            }
        }

        /// <summary>
        /// Matches by explorer window handle rather than by object, so any list entry whose
        /// ExplorerWindowHandle equals the handle found for ExplorerObj counts, whatever wrapper
        /// was passed.
        /// </summary>
        internal bool ExistsInListAtObj(object ExplorerObj)
        {
            if (ExplorerObj == null)
            {
                return false;
            }

            IntPtr hWnd = WindowsAPI.GetExplorerWindowHandle(ExplorerObj);

            for (int i = 0; i < ExplorerList.Count; i++)
            {
                if ((ExplorerList[i] is OlExplorerEvents_BaseLogic) && 
                    ((ExplorerList[i] as OlExplorerEvents_BaseLogic).ExplorerWindowHandle == hWnd))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Host versions containing "15.0", "14.0", "12.0", "11.0" or "10.0" get
        /// OlExplorerEvents_10_SinkHelper; any other version gets OlExplorerEvents_SinkHelper. For
        /// example, "14.0.0.1234" takes the second branch. The sink is returned even if ConnectTo
        /// fails, but it is listed only on success. A null ExplorerObj returns null.
        /// </summary>
        internal OlExplorerEvents_BaseLogic RegisterExplorer(object ExplorerObj)
        {
            OlExplorerEvents_BaseLogic explorer = null;

            if (ExplorerObj != null)
            {
                if (Globals.IndexOfOBDELIXString(hostVersion, "15.0") >= 0)
                {
                    explorer = new OlExplorerEvents_10_SinkHelper(this);
                }
                else if (Globals.IndexOfOBDELIXString(hostVersion, "14.0") >= 0)
                {
                    explorer = new OlExplorerEvents_10_SinkHelper(this);
                }
                else if (Globals.IndexOfOBDELIXString(hostVersion, "12.0") >= 0)
                {
                    explorer = new OlExplorerEvents_10_SinkHelper(this);
                }
                else if (Globals.IndexOfOBDELIXString(hostVersion, "11.0") >= 0)
                {
                    explorer = new OlExplorerEvents_10_SinkHelper(this);
                }
                else if (Globals.IndexOfOBDELIXString(hostVersion, "10.0") >= 0)
                {
                    explorer = new OlExplorerEvents_10_SinkHelper(this);
                }
                else
                {
                    explorer = new OlExplorerEvents_SinkHelper(this);
                }

                if (explorer != null)
                {
                    if (explorer.ConnectTo(ExplorerObj))
                    {
                        explorerList.Add(explorer);
                    }
                }
            }
            return explorer;
        }

        internal void DoNewExplorer(object sender, object explorer)
        {
            Log.AddMessage("OlExplorerEvents_BaseLogic.DoNewExplorer");
            Log.AddIndent();

            try
            {
                // Registration comes first, so the new sink is already listed when DoExplorerNew
                // runs. The owner is notified even if the connection failed.
                RegisterExplorer(explorer);

                using (OBDELIXOlExplorerArguments explorerArgs = new OBDELIXOlExplorerArguments(owner, 
                    explorer, OBDELIXOlCodeContext.NewExplorer))
                {
                    owner.DoExplorerNew(explorerArgs);
                }
            }
            catch (Exception e)
            {
                ExceptionManager.ProcessError(e, this, GetType().Name + "." + MethodBase.GetCurrentMethod().Name);
            }

            Log.RemoveIndent();
        }

        /// <summary>
        /// The owner is told about the close while the sink is still listed. The sink is then
        /// unregistered, and the same arguments are reused to drop the explorer's search windows
        /// before they are disposed.
        /// </summary>
        internal void DoExplorerClose(OlExplorerEvents_BaseLogic expl)
        {
            Log.AddMessage("OlExplorerEvents_BaseLogic.DoExplorerClose");
            Log.AddIndent();

            try
            {
                if (owner != null)
                {
                    using (OBDELIXOlExplorerArguments explorerArgs = new OBDELIXOlExplorerArguments(owner,
                        expl._Explorer, OBDELIXOlCodeContext.ExplorerClose))
                    {
                        FormsManager.DoExplorerClose(explorerArgs);

                        UnregisterExplorer(expl);

                        FormsManager.DeleteExplorerWindowsForSearching(explorerArgs);
                    }
                }
            }
            catch (Exception e)
            {
                ExceptionManager.ProcessError(e, this, GetType().Name + "." + MethodBase.GetCurrentMethod().Name);
            }

            Log.RemoveIndent();
        }

        #region IExplorersEvents Members

        /// <summary>
        /// The mutex is held for the whole DoNewExplorer call, and every exception is caught so
        /// none reach the COM caller.
        /// </summary>
        void IExplorersEvents.NewExplorer(object explorer)
        {
            using (LogEvent logEvent = new LogEvent("IExplorersEvents.NewExplorer"))
            {
                try
                {
                    using (Mutexes.GetOutlookEventInstance("IExplorersEvents.NewExplorer"))
                    {
                        this.DoNewExplorer(this, explorer);
                    }
                }
                catch (Exception e)
                {
                    ExceptionManager.ProcessError(e, this, GetType().Name + "." + MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        #endregion
    }
}
