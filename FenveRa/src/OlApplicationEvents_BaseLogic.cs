/*
 * Subscribes an object to the COM events of an application object through a connection point and
 * forwards a quit notification to the owning FenveRaManager. ConnectTo stores the application and
 * finds the connection point whose interface ID the derived class returns from GetGUID. It then
 * registers this object as the sink and keeps the returned cookie, and a nonzero cookie means
 * connected. RemoveConnection unadvises with that cookie and releases both COM references. Dispose
 * releases the same references without unadvising, so the sink stays registered with the source
 * unless RemoveConnection runs first.
 */
namespace FenveRa
{
	using System;
	using System.Reflection;
	using System.Runtime.InteropServices;
	using System.Runtime.InteropServices.ComTypes;
    using FenveRa.Extensions;

	/// <summary>
	/// With no class interface, COM sees this object only through the interfaces it implements, and
	/// the connection point asks for one of those when Advise is called.
	/// </summary>
	[System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
	public abstract class OlApplicationEvents_BaseLogic: IDisposable
	{
		private bool            disposed               = false;
		private IConnectionPoint m_oConnectionPoint         = null;
		private int              m_Cookie                   = 0;
		protected FenveRaManager formsManager;
        private object _application = null;
		/// <summary>
		/// ConnectTo parses this string with new Guid, so a malformed value throws there, is
		/// caught, and makes ConnectTo return false.
		/// </summary>
		protected abstract string GetGUID();
	
		public OlApplicationEvents_BaseLogic(FenveRaManager owner, string hostVersion)
		{
            Log.AddMessage("OlApplicationEvents_BaseLogic");
			m_oConnectionPoint         = null;
			m_Cookie                   = 0;
			formsManager                   = owner;			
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
                if (_application != null)
                {
                    Marshal.ReleaseComObject(_application);
                    _application = null;
                }
				formsManager = null;
				// Take this object off the the Finalization queue
				// and prevent finalization code for this object
				// from executing a second time.
				GC.SuppressFinalize(this);
			}
		}
		#endregion
		
        internal FenveRaManager FormsManager
        {
            get
            {
                return formsManager;
            }
        }

        internal object _Application
        {
            get { return _application;}
        }

        #region Connection
		/// <summary>
		/// Returns false without changes when a cookie is already held. It also returns false on
		/// any exception, such as a failed cast to IConnectionPointContainer, or when no cookie is
		/// obtained. A null application or a null connection point leaves the cookie at zero, so
		/// the result is false.
		/// </summary>
		internal bool ConnectTo(object application)
		{
			Log.AddMessage("OlApplicationEvents_BaseLogic.ConnectTo");
			if(m_Cookie != 0)
			{
                Log.AddWarning("m_Cookie != 0"); 
				return false;
			}
			try
			{
				if(application != null)
				{
                    this._application = application;
					Guid oGuid                                  = new Guid(GetGUID());
					IConnectionPointContainer oConnectionPtrCon = (IConnectionPointContainer)this._application;

					oConnectionPtrCon.FindConnectionPoint(ref oGuid,out m_oConnectionPoint);
					if(m_oConnectionPoint != null)
					{
						m_oConnectionPoint.Advise( this,out m_Cookie);
					}
					oConnectionPtrCon = null;
				}
			}
			catch(Exception exception)
			{
				Log.AddWarning(exception.Message);
				return false;
			}
			return m_Cookie > 0;
		}

		/// <summary>
		/// Acts only when both a cookie and a connection point exist. A failed Unadvise is
		/// reported, but the references are still released and the cookie is reset to zero, so a
		/// later ConnectTo can advise again.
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
					if (_application != null)
					{
						Marshal.ReleaseComObject(_application);
						_application = null;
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
		/// Exceptions from the manager, including the NullReferenceException raised once Dispose
		/// has cleared formsManager, are reported rather than propagated.
		/// </summary>
		internal void DoQuit()
		{
			Log.AddMessage("OlApplicationEvents_BaseLogic.DoQuit");
            try
            {
                formsManager.DoApplicationQuit(this);
            }
            catch (Exception exception)
            {
                ExceptionManager.ProcessError(exception, this, GetType().Name + "." + MethodInfo.GetCurrentMethod().Name);
            }
		}


	}
}
