/*
 * Subscribes to the events of a host application's Inspectors collection through a COM connection
 * point, and for each new inspector window creates, connects and keeps a per-inspector event sink.
 * ConnectTo must run first and fetches the collection by late-bound property access.
 * RemoveConnection disconnects and disposes every kept inspector sink, unadvises this sink, and
 * resets all state so ConnectTo can run again. Each NewInspector event is serialized by a mutex,
 * then RegisterInspector builds the sink and DoNewInspector passes an arguments object to the
 * owning manager and fires activation.
 */
namespace FenveRa {
	using System;
	using System.Collections;
	using System.Runtime.InteropServices;
	using System.Runtime.InteropServices.ComTypes;
	using System.Reflection;
	using System.Threading;
	using FenveRa.Extensions;
	using static FenveRa.Extensions.WindowsAPI;


	#region OlInspectorsEvents_SinkHelper
	[ClassInterface(ClassInterfaceType.None)]
	public class OlInspectorsEvents_SinkHelper : IInspectorsEvents, IDisposable
	{
		/// <summary>
		/// Guards the COM releases in Dispose, which can run both explicitly and from the
		/// finalizer.
		/// </summary>
		private bool disposed = false;
		private System.Runtime.InteropServices.ComTypes.IConnectionPoint m_oConnectionPoint;
		/// <summary>
		/// Zero means not advised; ConnectTo refuses to run while it is nonzero, and
		/// RemoveConnection only unadvises when it is nonzero.
		/// </summary>
		private int m_Cookie;
		protected FenveRaManager owner = null;
		/// <summary>
		/// Holds the connected per-inspector sinks; RemoveConnection casts every entry to
		/// OlInspectorEvents_BaseLogic.
		/// </summary>
		private ArrayList inspectorList;
		internal object inspectorsObj;

		public OlInspectorsEvents_SinkHelper(FenveRaManager owner) {
			inspectorList = new ArrayList();
			m_oConnectionPoint = null;
			m_Cookie = 0;
			this.owner = owner;
		}

		~OlInspectorsEvents_SinkHelper()
		{
			Dispose();
		}

		public void Dispose()
		{
			Log.AddMessage("OlInspectorsEvents_SinkHelper.Dispose");
			try
			{
				if (!this.disposed)
				{
					disposed = true;
					// Dispose only releases the references and does not call Unadvise;
					// RemoveConnection is the path that disconnects.
					if (inspectorsObj != null) Marshal.ReleaseComObject(inspectorsObj);
					if (m_oConnectionPoint != null) Marshal.ReleaseComObject(m_oConnectionPoint);
				}
				// Runs on every call, even after the first, so an explicitly disposed instance
				// skips its finalizer.
				GC.SuppressFinalize(this);
			}
			catch (Exception ex) { Extensions.ExceptionManager.ProcessError(ex,this, this.GetType().Name + "." + MethodInfo.GetCurrentMethod().Name); }
		}

		internal FenveRaManager Owner {
			get { return owner; }
		}
		internal FenveRaManager FormsManager {
			get { return Owner; }
		}
		internal ArrayList InspectorList
		{
			get { return inspectorList; }
		}

		internal bool ConnectTo(object app) {
			Log.AddMessage("OlInspectorsEvents_SinkHelper.ConnectTo");
			if (m_Cookie != 0) { //Уже зарегистрирован
				Log.AddWarning("m_Cookie != 0");
				return false;
			}
			try {
				// The Inspectors property is read by name through reflection, so no typed interop
				// object for the host is needed.
				inspectorsObj = app.GetType().InvokeMember("Inspectors", BindingFlags.GetProperty, null, app, null);
				if (inspectorsObj != null) {
					Guid connectionPointGuid = new Guid(GuidConsts.InspectorsEventsID);
					// Get the connection point container -- QI for IConnectionPointContainer interface
					IConnectionPointContainer cpc = (IConnectionPointContainer)inspectorsObj;
					// Now find the connection point
					cpc.FindConnectionPoint(ref connectionPointGuid,out m_oConnectionPoint);
					// If no connection point is found, the cookie stays 0 and the method returns
					// false.
					if (m_oConnectionPoint != null)
					{
						// Advise will start passing event notifications to us.  It returns a cookie which we 
						// need in order to disconnect from the source interface.
						m_oConnectionPoint.Advise(this, out m_Cookie);
					}
					cpc = null;
				}
			}
			catch (Exception ex) {
				Log.AddWarning(ex.Message); 
				return false;
			}
			// Success is judged only by Advise having produced a positive cookie.
			return m_Cookie > 0;
		}

		internal void RemoveConnection() {
			Log.AddMessage("OlInspectorsEvents_SinkHelper.RemoveConnection");
			try
			{
				if ((m_Cookie != 0) && (m_oConnectionPoint != null))
				{
					OlInspectorEvents_BaseLogic insp;
					// Inspector sinks are disconnected before this sink unadvises; an entry of
					// another type makes insp null, the exception is logged and the finally block
					// still resets everything.
					for (int i = 0; i < this.inspectorList.Count; i++)
					{
						insp = inspectorList[i] as OlInspectorEvents_BaseLogic;
						insp.RemoveConnection();
						insp.Dispose();
					}

					// Disconnect ourselves as a source to the given connection point
					m_oConnectionPoint.Unadvise(m_Cookie);
					Marshal.ReleaseComObject(m_oConnectionPoint);
					Marshal.ReleaseComObject(inspectorsObj);
				}
			}
			catch (Exception ex) { Log.AddWarning(ex.Message); }
			finally
			{
				// The reset runs even after a failure, so a later ConnectTo is not blocked by a
				// stale cookie.
				m_Cookie = 0;
				this.inspectorsObj = null;
				this.m_oConnectionPoint = null;
				this.inspectorList.Clear();
			}
		}

		internal OlInspectorEvents_BaseLogic RegisterInspector(object InspectorObj, bool outsideNotWordInspector)
		{
			Log.AddMessage("OlInspectorsEvents_SinkHelper.RegisterInspector");
			try { 
				OlInspectorEvents_BaseLogic inspProcessor = null;
 
				if (InspectorObj == null) {
					Log.AddWarning("InspectorObj == null");
					return null; 
				}
				IntPtr inspectorWindowHandle = IntPtr.Zero;

				try { 
					// Lookup is retried with the last flag set to true when the first attempt
					// gives a zero handle; a zero handle is still passed on to ConnectTo.
					inspectorWindowHandle = OutlookUtils.GetNewInspectorWindowHandle(InspectorObj, this.Owner.OutlookVersion, false);
					if (inspectorWindowHandle == IntPtr.Zero) { 
					  inspectorWindowHandle = OutlookUtils.GetNewInspectorWindowHandle(InspectorObj, this.Owner.OutlookVersion, true);
					}
				} 
				catch(Exception ex) { Log.AddWarning(ex.Message); }

				int itemClass = -1;

				object currentItem = null;
				try { 
					if (outsideNotWordInspector)
					{
						Log.AddMessage("RegisterInspector: Thread.Sleep(100)");
						// Inspectors flagged as outside and not Word get a 100 ms pause before
						// their current item is read.
						Thread.Sleep(100);
					}
					currentItem = OutlookUtils.GetInspectorCurrentItem(InspectorObj);
					if (currentItem != null)
					{
						// Class stays -1 when the item is missing or the call throws, which makes
						// registration stop below.
						itemClass = Convert.ToInt32(currentItem.GetType().InvokeMember("Class", BindingFlags.GetProperty, null, currentItem, null));
					}
					else 
					{
						Log.AddWarning("currentItem == null");
					}
				} 
				catch(Exception ex) { Log.AddWarning(ex.Message); }
				finally {
					// The item is released at once; only its class number is kept.
					if (currentItem != null) { 
						Marshal.ReleaseComObject(currentItem);
						currentItem = null;
					}
				}
	    
				if (itemClass == -1)
				{
					Log.AddWarning("itemClass == -1");
					return null; 
				}
				// Int32.MaxValue >> 7 is 16777215, the low 24 bits set, used as a mask of all item
				// types.
				OBDELIXOlInspectorItemTypes allTypes = (OBDELIXOlInspectorItemTypes)(Int32.MaxValue >> 7);
				object cmdBars;
				if (Globals.CheckOlInspectorItemTypes(allTypes, itemClass))
				{
					cmdBars = null;
					try
					{
						// CommandBars is read and released straight away; any failure is ignored.
						cmdBars = (InspectorObj as IOlInspector).CommandBars;
					}
					catch { }
					if (cmdBars != null) { Marshal.ReleaseComObject(cmdBars); }
    
					// Versions v2007, v2003 and v2002 get the _10 sink; any other version gets
					// OlInspectorEvents_SinkHelper.
					if (this.Owner.OutlookVersion == OBDELIXOutlookVersion.v2007) {inspProcessor = new OlInspectorEvents_10_SinkHelper(this, outsideNotWordInspector); }
					else if (this.Owner.OutlookVersion == OBDELIXOutlookVersion.v2007) {inspProcessor = new OlInspectorEvents_10_SinkHelper(this, outsideNotWordInspector); }
					else if (this.Owner.OutlookVersion == OBDELIXOutlookVersion.v2003) {inspProcessor = new OlInspectorEvents_10_SinkHelper(this, outsideNotWordInspector); }
					else if (this.Owner.OutlookVersion == OBDELIXOutlookVersion.v2002) {inspProcessor = new OlInspectorEvents_10_SinkHelper(this, outsideNotWordInspector); }
					else inspProcessor = new OlInspectorEvents_SinkHelper(this, outsideNotWordInspector);
					// Only a connected sink is kept and returned; a failed one is disposed and
					// null is returned.
					if (inspProcessor.ConnectTo(InspectorObj, inspectorWindowHandle))
					{ 
						InspectorList.Add(inspProcessor);
					}
					else {
						inspProcessor.Dispose();
						inspProcessor = null;
					}

				}

				return inspProcessor;
			}
			catch (Exception ex) { Extensions.ExceptionManager.ProcessError(ex,this, this.GetType().Name + "." + MethodInfo.GetCurrentMethod().Name);return null; }
		}

		internal void DoNewInspector(object sender, object inspector, bool outsideNotWordInspector) {
			Log.AddMessage("OlInspectorsEvents_ShinkHelper.DoNewInspector");
			try
			{
				// A null result means no sink took the inspector, so the else branch releases the
				// raw reference itself.
				OlInspectorEvents_BaseLogic inspProcessor = this.RegisterInspector(inspector, outsideNotWordInspector);
				if (inspProcessor != null)
				{

					using (OBDELIXOlInspectorArguments e = new OBDELIXOlInspectorArguments(this.Owner, inspProcessor.inspectorObj, null, inspProcessor.InspectorWindowHandle, OBDELIXOlCodeContext.NewInspector))
					{
						// The Word-mail flag is set before the owner's handler runs, and
						// activation follows it, all before the arguments object is disposed.
						inspProcessor.SetWordMailInspectorFlag(e.IsWordMailInspector);
						FormsManager.DoInspectorNew(e); //обработчик события
						inspProcessor.DoInspectorActivate();
					}
				}
				else {
				   Log.AddWarning("insp == null "); 
				   Globals.ReleaseComObject(inspector);
				}
			}
			catch (Exception ex) { ExceptionManager.ProcessError(ex, this, this.GetType().Name + "." + MethodInfo.GetCurrentMethod().Name); }
		}   
		#region IInspectorsEvents Members

		void IInspectorsEvents.NewInspector(object inspector)
		{
			using(LogEvent le1 = new LogEvent("IInspectorsEvents.NewInspector"))
			{
				try
				{
					// The mutex block serializes this handler with other host events sharing the
					// instance and is released when the using block exits, even on exceptions.
					using (MutexBlock mb1 = Mutexes.GetOutlookEventInstance("IInspectorsEvents.NewInspector"))
					{
						DoNewInspector(this, inspector, false);
					}
				}
				catch (Exception ex)
				{
					ExceptionManager.ProcessError(ex, this, this.GetType().Name + "." + MethodInfo.GetCurrentMethod().Name);
				}
			}
		}
		#endregion
	}
	#endregion

}
