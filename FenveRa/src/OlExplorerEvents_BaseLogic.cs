/*
 * Attaches an object to one COM explorer's event interface through a connection point and keeps
 * two service forms for that explorer. The constructor creates a reading-pane form and a
 * folder-view form, reaching FenveRaManager through the owning OlExplorersEvents_SinkHelper.
 * ConnectTo records the explorer, its window handle and the event cookie. On close,
 * DoExplorerClose lets the owner handle the explorer, unadvises and disposes. Dispose hides each
 * visible form, sends a close message naming the explorer window and the form window, and disposes
 * the forms.
 */
namespace FenveRa
{
	using System;
	
	using System.Windows.Forms;
	using System.Reflection;
	using System.Runtime.InteropServices;
	using System.Runtime.InteropServices.ComTypes;
    using FenveRa.Extensions;
	
	/// <summary>
	/// With no class interface, COM reaches this object only through the interfaces it implements,
	/// which is what the connection point asks for in Advise.
	/// </summary>
	[System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
	public abstract class OlExplorerEvents_BaseLogic: IDisposable
	{
		private bool disposed                                         = false;
		private IConnectionPoint m_oConnectionPoint                   = null;
		private int m_Cookie                                          = 0;
		protected OlExplorersEvents_SinkHelper owner;
        private      object _explorer                                   = null;        

        /// <summary>
        /// Created in the constructor and disposed and set to null in Dispose, after a close
        /// message is sent if it was visible.
        /// </summary>
        internal OBDELIXForm ReadingPaneServiceForm = null;

        internal OBDELIXForm FolderViewServiceForm = null;

        /// <summary>
        /// Parsed by ConnectTo with new Guid, so a malformed value is caught there and makes
        /// ConnectTo return false.
        /// </summary>
        protected abstract string GetGUID();
	
		public OlExplorerEvents_BaseLogic(OlExplorersEvents_SinkHelper owner)
		{
			using(new LogIndent("OlExplorerEvents_BaseLogic"))
			{


				m_oConnectionPoint                   = null;
				m_Cookie                             = 0;
				this.owner                           = owner;
                Log.AddMessage("Create ReadingPaneServiceForm");
                // FormsManager reads owner.Owner, so this.owner must already be set before these
                // forms are created. With a null owner, the manager passed is null.
                ReadingPaneServiceForm               = OBDELIXOlForm.CreateInstanceForClientLayout(FormsManager, "ReadingPaneServiceForm");
                Log.AddMessage("Create FolderViewServiceForm");
                FolderViewServiceForm = OBDELIXOlForm.CreateInstanceForClientLayout(FormsManager, "FolderViewServiceForm");
			}
		}

		#region IDisposable Members

		public void Dispose()
		{
			Log.AddMessage("OlExplorerEvents_BaseLogic.Dispose");
			if(!disposed)
			{
				disposed = true;
				if(m_oConnectionPoint != null)
				{
					Marshal.ReleaseComObject(m_oConnectionPoint);
					m_oConnectionPoint = null;
				}

                if (_explorer != null)
                {
                    Marshal.ReleaseComObject(_explorer);
                    _explorer = null;
                }

                // The window handle is captured before HideByManager and passed to the close
                // message. A form that is not visible is disposed without sending one.
                if (ReadingPaneServiceForm != null)
                {
                    if (ReadingPaneServiceForm.Visible == true)
                    {
                        IntPtr prevFormHandle = ReadingPaneServiceForm.AppWindow.Handle;
                        ReadingPaneServiceForm.HideByManager();
                        DoCloseReadingPaneServiceForm(prevFormHandle);
                    }
                    ReadingPaneServiceForm.Dispose();
                    ReadingPaneServiceForm = null;
                }

                if (FolderViewServiceForm != null)
                {
                    if (FolderViewServiceForm.Visible == true)
                    {
                        IntPtr prevFormHandle = FolderViewServiceForm.AppWindow.Handle;
                        FolderViewServiceForm.HideByManager();
                        DoCloseFolderViewServiceForm(prevFormHandle);
                    }
                    FolderViewServiceForm.Dispose();
                    FolderViewServiceForm = null;
                }


                // Cleared only after the forms are handled, because the close methods reach the
                // manager through owner. If owner were null at that point, they would only log a
                // warning.
                owner = null;
 
				// Take this object off the the Finalization queue
				// and prevent finalization code for this object
				// from executing a second time.
				GC.SuppressFinalize(this);
			}
		}
		#endregion


        /// <summary>
        /// Sends msgCloseReadingPaneServiceForm, carrying the explorer window handle and the given
        /// form handle, to the window located through the manager's receiver handle and the
        /// receiver caption. With no manager, it only logs a warning.
        /// </summary>
        internal void DoCloseReadingPaneServiceForm(IntPtr WindowHandle)
        {
            if (FormsManager != null)
            {
                Utils.SendMessageFindWindows(WindowsAPI.GetDesktopWindow(), FormsManager.ReceiverWindowHandle, Globals.OBDELIXOlReceiverWindowCaption, String.Empty, (int)WatchEngineMessages.msgCloseReadingPaneServiceForm, ExplorerWindowHandle, WindowHandle, false);
            }
            else
            {
                Log.AddWarning("DoCloseReadingPaneServiceForm: FormsManager == null");
            }
        }

        /// <summary>
        /// Same as DoCloseReadingPaneServiceForm, but sends msgCloseSuperGridServiceForm for the
        /// folder-view form.
        /// </summary>
        internal void DoCloseFolderViewServiceForm(IntPtr WindowHandle)
        {
            if (FormsManager != null)
            {
                Utils.SendMessageFindWindows(WindowsAPI.GetDesktopWindow(), FormsManager.ReceiverWindowHandle, Globals.OBDELIXOlReceiverWindowCaption, String.Empty, (int)WatchEngineMessages.msgCloseSuperGridServiceForm, ExplorerWindowHandle, WindowHandle, false);
            }
            else
            {
                Log.AddWarning("DoCloseFolderViewServiceForm: FormsManager == null");
            }

        }

        internal OlExplorersEvents_SinkHelper Owner 
        {
            get { return owner; }
        }

        /// <summary>
        /// Recomputed from owner on every read, so it becomes null once Dispose clears owner.
        /// </summary>
        internal FenveRaManager FormsManager
        {
            get
            {
                if (Owner == null)
                {
                    return null;
                }

                return owner.Owner;
            }
        }


        /// <summary>
        /// Stays IntPtr.Zero if GetExplorerWindowHandle fails in ConnectTo, and the close messages
        /// then carry a zero explorer handle.
        /// </summary>
        private IntPtr explorerWindowHandle = IntPtr.Zero;
        internal IntPtr ExplorerWindowHandle
        {
            get { return explorerWindowHandle; }
        }

        private IntPtr readingPaneHandle = IntPtr.Zero;
        internal IntPtr ReadingPaneHandle
        {
            get { return readingPaneHandle; }
        }

        internal object _Explorer
        {
            get { return _explorer; }
        }
        #region connection
        /// <summary>
        /// Returns false when a cookie is already held, on any exception, or when no cookie is
        /// obtained.
        /// </summary>
        internal bool ConnectTo(object explorer)
        {
            Log.AddMessage("OlExplorerEvents_BaseLogic.ConnectTo");
            if(m_Cookie != 0)
            {
                Log.AddWarning("m_Cookie != 0"); 
                return false;
            }
            try
            {
                if(explorer != null)
                {
                    this._explorer = explorer;

                    // A separate try block, so a failed window-handle lookup is only logged and
                    // the subscription still proceeds.
                    try
                    {
                        explorerWindowHandle = WindowsAPI.GetExplorerWindowHandle(explorer);
                    }
                    catch (Exception ex)
                    {
                        Log.AddWarning("GetExplorerWindowHandle: " + ex.Message);
                    }
          
                    Guid oGuid                                  = new Guid(GetGUID());
                    IConnectionPointContainer oConnectionPtrCon = (IConnectionPointContainer)this._explorer;

                    oConnectionPtrCon.FindConnectionPoint(ref oGuid,out m_oConnectionPoint);
                    if(m_oConnectionPoint != null)
                    {
                        m_oConnectionPoint.Advise( this,out m_Cookie);
                    }
                    oConnectionPtrCon = null;
                }
            }
            catch(Exception ex)
            {
                Log.AddWarning(ex.Message);
                return false;
            }
            return m_Cookie > 0;
        }

        /// <summary>
        /// Acts only with both a cookie and a connection point. A failed Unadvise is reported, but
        /// the references are still released and the cookie is reset so ConnectTo can run again.
        /// </summary>
        internal void RemoveConnection()
        {
            Log.AddMessage("OlExplorerEvents_BaseLogic.RemoveConnection");
            try
            {
                if(m_Cookie != 0 && m_oConnectionPoint != null)
                {
                    try
                    {
                        m_oConnectionPoint.Unadvise(m_Cookie);
                    }
                    catch(Exception exception)
                    {
						ExceptionManager.ProcessError(exception, this,  GetType().Name + "." + MethodInfo.GetCurrentMethod().Name);
                    }
                    if(m_oConnectionPoint != null)
                    {
                        Marshal.ReleaseComObject(m_oConnectionPoint);
                        m_oConnectionPoint = null;
                        m_Cookie = 0;
                    }

                    if (_explorer != null)
                    {
                        Marshal.ReleaseComObject(_explorer);
                        _explorer = null;
                    }
                }
            }
            catch(Exception exception)
            {
				ExceptionManager.ProcessError(exception, this,  GetType().Name + "." + MethodInfo.GetCurrentMethod().Name);
            }
        }


		
		#endregion

		/// <summary>
		/// Acts only while the owner lists this object. The owner handles the explorer first, then
		/// the sink is detached, then the forms and COM references are released. After Dispose,
		/// owner is null, so a repeated call throws NullReferenceException, which is reported.
		/// </summary>
		internal void DoExplorerClose()
		{
			Log.AddMessage("OlExplorerEvents_BaseLogic.DoExplorerClose");
            try
            {
                if (owner.ExistsInList(this) == true)
                {
                    owner.DoExplorerClose(this);
                    RemoveConnection();
                    Dispose();
                }
            }
            catch (Exception exception)
            {
                ExceptionManager.ProcessError(exception, this, GetType().Name + "." + MethodInfo.GetCurrentMethod().Name);
            }
		}

		/// <summary>
		/// Forwards only while both the owner and its manager are present, so a call after Dispose
		/// does nothing.
		/// </summary>
		internal void DoExplorerActivate()
		{
			Log.AddMessage("OlExplorerEvents_BaseLogic.DoExplorerActivate");
            try
            {
                if (owner != null && owner.Owner != null)
                {
                    FormsManager.DoExplorerActivate(this);
                }
            }
            catch (Exception exception)
            {
                ExceptionManager.ProcessError(exception, this, GetType().Name + "." + MethodInfo.GetCurrentMethod().Name);
            }
		}
	}
}
